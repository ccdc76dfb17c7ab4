/*
 * Expands a workflow's "ALL" selected-components marker into a concrete list of component IDs, and
 * looks up component-facet settings and component-lock data for the marketing workbench engine.
 * UpdateSelectedComponentsXML reads the facet settings with GetComponentFacetDetails, which
 * fetches the process definition and then calls GetComponentFacetData to run a hierarchical search
 * from the task up to its deliverable. From that search result it builds a FACET UPDATE request
 * with the collected primary keys. GetDeliverableComponentDetails calls
 * GetDeliverableDefinitionIDs to find the deliverable's and the task's definition IDs, then reads
 * facet field order, relationship names and keys from those definitions. Failures are reported
 * through non-empty return strings and the shared ALEngineErrorObj collection.
 */
#region Using Directives
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Text;
using Welbeza.Diagnostic;



#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// This class contains methods for the marketing workbench functionality.
    /// </summary>
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Private Methods

        /// <summary>
        /// Replaces the literal "ALL" in the workflow information's IDLIST with a comma-separated
        /// list of the facet primary keys found under the parent deliverable, and sends that list
        /// as a FACET UPDATE. It returns nothing: errors are appended to ALEngineErrorObj and
        /// logged. xp_ProcessNav must be positioned so that the path
        /// WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION resolves beneath
        /// it.
        /// </summary>
        private void UpdateSelectedComponentsXML(string str_WorkflowProcessID, string str_PackageDefID, string str_ProcessDefID, XPathNavigator xp_ProcessNav)
        {
            string str_ReturnXML = null;
            string str_RelationshipName = null;
            string str_FacetTypeName = null;
            string str_FacetPrimayKey = null;
            string str_MFRoute = null;
            XPathNavigator xp_SelectedComponents = null;
            XPathDocument xDoc = null;
            XPathNavigator xp_Proc = null;
            XPathNavigator xp_CompIDs = null;
            XPathNavigator xp_Process = null;
            XPathNodeIterator xp_ProcessIterator = null;
            string str_AssetIDs = null;
            StringBuilder sb = null;
            string str_WorkflowInformationID = null;
            OperationQueue opQueue = null;
            Operation op = null;
            Framework.OMInterface objOMInterface = null;

            try
            {
                // The OM interface is created before any checks, using the engine's user, language
                // and tenant, so that the update at the end runs in the same context.
                objOMInterface = new Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                sb = new StringBuilder(700);
                xp_Proc = xp_ProcessNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION");
                // The workflow information ID keys the update record built below. If it is empty,
                // no update is sent.
                str_WorkflowInformationID = xp_Proc.SelectSingleNode("WORKFLOWINFORMATIONID").Value;
                xp_CompIDs = xp_Proc.SelectSingleNode("SELECTEDCOMPONENTS/COMPONENTS/IDLIST");

                // Only the "ALL" marker, in any letter case, triggers the expansion. An explicit
                // ID list, an empty list or a missing IDLIST node leaves the workflow untouched.
                if (xp_CompIDs != null && !string.IsNullOrEmpty(xp_CompIDs.Value) && xp_CompIDs.Value.ToUpper() == "ALL")
                {
                    if (!string.IsNullOrEmpty(str_PackageDefID) && !string.IsNullOrEmpty(str_ProcessDefID))
                    {
                        // The out parameters receive the facet's relationship name, facet type
                        // name and primary-key field from the process definition. str_MFRoute
                        // receives, by ref, the XML returned by the hierarchical search. The
                        // return value is an error string, or empty on success.
                        str_ReturnXML = GetComponentFacetDetails(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, out str_RelationshipName, out str_FacetTypeName, out str_FacetPrimayKey, ref str_MFRoute);
                    }

                    // Work continues only when no error came back and the search produced XML. If
                    // either definition ID was empty, str_MFRoute is still null and the method
                    // ends without changes.
                    if (string.IsNullOrEmpty(str_ReturnXML) && !string.IsNullOrEmpty(str_MFRoute))
                    {
                        xDoc = new XPathDocument(new StringReader(str_MFRoute));
                        // This path matches the shape of the search in GetComponentFacetData: the
                        // root process, then its parent deliverable, which is reached through
                        // DELIVERABLE_TASK in bottom-up order.
                        xp_ProcessNav = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS");
                        // The relationship and facet type names from the definition form a
                        // relative path. For example, relationship R with facet type F selects
                        // every F node under R beneath the deliverable.
                        xp_ProcessIterator = xp_ProcessNav.Select(str_RelationshipName + "/" + str_FacetTypeName);

                        while (xp_ProcessIterator.MoveNext())
                        {
                            xp_Process = xp_ProcessIterator.Current;
                            // Each facet's primary-key value is appended with a trailing comma.
                            // Keys 101 and 102 produce "101,102,".
                            str_AssetIDs = str_AssetIDs + xp_Process.SelectSingleNode(str_FacetPrimayKey).Value + ",";                            
                        }

                        // If no facets matched, or the workflow information ID is missing, nothing
                        // is written.
                        if (!string.IsNullOrEmpty(str_AssetIDs) && !string.IsNullOrEmpty(str_WorkflowInformationID))
                        {
                            // This drops the final trailing comma, so "101,102," becomes
                            // "101,102".
                            str_AssetIDs = str_AssetIDs.Substring(0, str_AssetIDs.LastIndexOf(","));
                            // A single WORKFLOWINFORMATION record is built, keyed by the ID read
                            // earlier. Its IDLIST now holds the concrete key list in place of
                            // "ALL".
                            sb.Append("<WORKFLOWINFORMATION MODIFIED='TRUE'><WORKFLOWINFORMATIONID>" + str_WorkflowInformationID + "</WORKFLOWINFORMATIONID><SELECTEDCOMPONENTS><COMPONENTS><IDLIST>" + str_AssetIDs + "</IDLIST></COMPONENTS></SELECTEDCOMPONENTS></WORKFLOWINFORMATION>");
                            // The queue carries one FACET UPDATE operation, and the record is
                            // passed as its INPUTXML parameter. The queue's Xml property is the
                            // request text handed to Execute.
                            opQueue = new OperationQueue(false);
                            op = new Operation("FACET", "UPDATE");
                            op.AddParameter("INPUTXML", sb.ToString());
                            opQueue.AddOperation(op);
                            string strInputXML = opQueue.Xml;
                            str_ReturnXML = objOMInterface.Execute(ref strInputXML);

                            // Execute returns an empty string on success. Any returned text is
                            // recorded as the failure detail.
                            if (!string.IsNullOrEmpty(str_ReturnXML))
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATESELECTEDCOMPONENTSXMLFAILED",
                                                             this.GetType().ToString(),
                                                             "UpdateSelectedComponentsXML",
                                                             null,
                                                             str_ReturnXML);

                            }
                        }
                    }
                }
            }
            catch (Exception objException)
            {
                // Any exception lands here, including one rethrown by GetComponentFacetDetails. It
                // is recorded under the same error code and logged for the tenant. Because the
                // method is void, the caller only sees it through ALEngineErrorObj.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATESELECTEDCOMPONENTSXMLFAILED",
                                        this.GetType().ToString(),
                                        "UpdateSelectedComponentsXML",
                                        objException,
                                        null);

                str_ReturnXML = ALEngineError.PrepareExceptionXML(objException);

                ExceptionTracing.LogError(this.TenantName, str_ReturnXML);
            }
        }

        /// <summary>
        /// Loads the process definition for the given package and process definition IDs and reads
        /// its PROCESS_COMPONENTFACET/FACET settings. When the relationship name, facet type name
        /// and primary key are all present, it runs GetComponentFacetData for the workflow process,
        /// which places the search XML in str_ReturnXML. It returns an empty value on success. On
        /// error it returns the raw definition-lookup error or the error collection XML, and on an
        /// exception it logs and rethrows.
        /// </summary>
        private string GetComponentFacetDetails(string str_WorkflowProcessID, string str_PackageDefID, string str_ProcessDefID, out string str_RelationshipName, out string str_FacetTypeName, out string str_FacetPrimayKey, ref string str_ReturnXML)
        {
            string str_ReturnValue = null;
            Framework.ProcessManagerInterfaceClass objProcessInterface = null;
            string str_ProcessDefinitionDetails = null;
            XPathDocument xDoc = null;
            XPathNavigator xpn_Proc = null;
            XPathNavigator xpn_RelationshipName = null;


            try
            {
                // The out parameters are cleared first, so each one stays null when its node is
                // missing or the definition lookup fails.
                str_RelationshipName = null;
                str_FacetTypeName = null;
                str_FacetPrimayKey = null;

                objProcessInterface = new Framework.ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // The package definition ID must parse as an unsigned 64-bit number. A non-numeric
                // or empty value throws, and the catch below logs and rethrows it.
                str_ReturnValue = objProcessInterface.GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefID), str_ProcessDefID, out str_ProcessDefinitionDetails);

                // If the definition lookup returns an error, that error string is returned
                // unchanged without being appended, because the error handling below sits inside
                // this block.
                if (string.IsNullOrEmpty(str_ReturnValue) && !string.IsNullOrEmpty(str_ProcessDefinitionDetails))
                {
                    xDoc = new XPathDocument(new StringReader(str_ProcessDefinitionDetails));
                    xpn_Proc = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/PROCESS_COMPONENTFACET/FACET");

                    if (xpn_Proc != null)
                    {
                        // RELATIONSHIPNAME and FACETTYPENAME are read directly, so the FACET node
                        // is expected to contain both. PRIMARYKEY, by contrast, is checked for
                        // null first.
                        str_RelationshipName = xpn_Proc.SelectSingleNode("RELATIONSHIPNAME").Value;
                        str_FacetTypeName = xpn_Proc.SelectSingleNode("FACETTYPENAME").Value;
                        xpn_RelationshipName = xpn_Proc.SelectSingleNode("PRIMARYKEY");

                        if (xpn_RelationshipName != null)
                        {
                            str_FacetPrimayKey = xpn_RelationshipName.Value;
                        }
                    }

                    // The search runs only when all three settings are non-empty. Otherwise the
                    // empty definition-lookup result is returned, and str_ReturnXML keeps the
                    // caller's value.
                    if (!string.IsNullOrEmpty(str_RelationshipName) && !string.IsNullOrEmpty(str_FacetTypeName) && !string.IsNullOrEmpty(str_FacetPrimayKey))
                    {
                        // Only the workflow ID and relationship name are passed. The null
                        // component-asset, key, ID-list and filter arguments make the search
                        // select just the deliverable path and the facet relationship.
                        str_ReturnValue = GetComponentFacetData(str_WorkflowProcessID, str_RelationshipName, null, null, null, null, ref str_ReturnXML);
                    }

                    if (!string.IsNullOrEmpty(str_ReturnValue))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATESELECTEDCOMPONENTSXMLFAILED",
                                                    this.GetType().ToString(),
                                                    "GetComponentFacetDetails",
                                                    null,
                                                    str_ReturnValue);

                        // The returned value becomes the whole accumulated error collection, not
                        // just this one error.
                        str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                return str_ReturnValue;
            }
            catch (Exception objException)
            {
                // The exception is recorded and logged here and then rethrown, so the caller's
                // catch records it a second time under its own method name.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATESELECTEDCOMPONENTSXMLFAILED",
                                        this.GetType().ToString(),
                                        "GetComponentFacetDetails",
                                        objException,
                                        null);

                str_ReturnValue = ALEngineError.PrepareExceptionXML(objException);

                ExceptionTracing.LogError(this.TenantName, str_ReturnValue);
                str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                throw objException;

            }
        }

        /// <summary>
        /// Builds and runs a hierarchical search. The search starts at the workflow process with
        /// the given ID, climbs DELIVERABLE_TASK bottom-up to the parent deliverable, then descends
        /// into str_RelationshipName. It can optionally descend further into a component-asset
        /// relationship filtered to selected IDs. The result XML goes to str_ReturnXML. The return
        /// value is empty on success or the error collection XML on failure, including on
        /// exceptions, which are not rethrown.
        /// </summary>
        private string GetComponentFacetData(string str_WorkflowProcessID, string str_RelationshipName, string str_ComponentAssetRShipName, string str_FacetPrimaryKey, string str_SelectedComponentIDs, string str_FilterList, ref string str_ReturnXML)
        {
            string str_ReturnValue = null;
            StringBuilder sbSearchQuery = null;
            WelbezaSearch ObjSearch = null;
            try
            {
                // The ref output is reset first, so a failed search never leaves the caller's
                // earlier XML in place.
                str_ReturnXML = null;
                sbSearchQuery = new StringBuilder(500);

                // The query opens with session attributes taken from the engine, targets
                // WORKFLOWPROCESS entities with authorization checks off, and always selects
                // WORKFLOWPROCESSID.
                sbSearchQuery.Append(@"<SEARCH>
	                                        <SESSIONINFO UserID='" + this.UserID.ToString() +
	                                        "' TenantName='" + TenantName + "' Language='" + Language + @"'/><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                        </EXPRESSION>");

                // PROCESSFILE is added to the root select list only when a component-asset
                // relationship is being followed.
                if (!string.IsNullOrEmpty(str_ComponentAssetRShipName))
                {
                    sbSearchQuery.Append(@"<EXPRESSION>
				                                        <FIELDNAME>PROCESSFILE</FIELDNAME>
				                                        <ALIAS>PROCESSFILE</ALIAS>
			                                       </EXPRESSION>");
                }

                // The root is filtered to exactly one workflow process ID. The DELIVERABLE_TASK
                // relationship is then walked bottom-up to reach the parent deliverable, under
                // which the facet relationship is opened. Its element is left open here and closed
                // after the optional inner block.
                sbSearchQuery.Append(@"</SELECTLIST>
                                                <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + str_WorkflowProcessID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
                                                <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='" + str_RelationshipName + @"'>");

                // The inner component block needs all three values: the asset relationship, the
                // key field and the ID list. If any one is empty, the facet relationship is
                // queried without a key filter.
                if (!string.IsNullOrEmpty(str_ComponentAssetRShipName) && !string.IsNullOrEmpty(str_FacetPrimaryKey) && !string.IsNullOrEmpty(str_SelectedComponentIDs))
                {
                    // The key field is both selected and filtered with IN. The ID list is wrapped
                    // in parentheses, so "101,102" becomes "(101,102)". The nested asset
                    // relationship element is opened at the end of this fragment.
                    sbSearchQuery.Append(@"<SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>" + str_FacetPrimaryKey + @"</FIELDNAME>
				                                                    <ALIAS>" + str_FacetPrimaryKey + @"</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
                                                            <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>" + str_FacetPrimaryKey + @"</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>(" + str_SelectedComponentIDs + @")</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                    <FILTERID>2</FILTERID>
			                                                    </FILTER>
		                                                    </FILTERLIST>
                                                            <RELATIONSHIP NAME='" + str_ComponentAssetRShipName + @"'>");

                    if (!string.IsNullOrEmpty(str_FilterList))
                    {
                        // The caller's filter text is inserted verbatim inside the asset
                        // relationship, so it must already be well-formed search XML.
                        sbSearchQuery.Append(str_FilterList);
                    }

                    // This adds the preview-rendition relationship and then closes the asset
                    // relationship opened above.
                    sbSearchQuery.Append(@"<RELATIONSHIP NAME='DIGITALASSET_CURRENTPREVIEWRENDITION'/></RELATIONSHIP>");
                }

                // The two closing RELATIONSHIP tags close the facet relationship and
                // DELIVERABLE_TASK, in that order, followed by the target entity and the search
                // element.
                sbSearchQuery.Append(@"</RELATIONSHIP>
                                              </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>");

                ObjSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);


                  // GetHierarchialData returns an error string, with empty meaning success, and
                  // writes the result XML through the ref parameter.
                  str_ReturnValue = ObjSearch.GetHierarchialData(sbSearchQuery.ToString(), ref str_ReturnXML);
                  if (!string.IsNullOrEmpty(str_ReturnValue))
                  {
                      ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED",
                                                   this.GetType().ToString(),
                                                   "GetComponentFacetData",
                                                   null,
                                                   str_ReturnValue);

                      str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                  }

                  return str_ReturnValue;

            }
            catch (Exception objException)
            {
                // Unlike GetComponentFacetDetails, this catch returns the error collection rather
                // than rethrowing, so callers must check the return value.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED",
                                          this.GetType().ToString(),
                                          "GetComponentFacetData",
                                          objException,
                                          null);

                str_ReturnValue = ALEngineError.PrepareExceptionXML(objException);

                ExceptionTracing.LogError(this.TenantName, str_ReturnValue);

                str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;

                return str_ReturnValue; 
            }          
        }

        /// <summary>
        /// Finds workflow processes whose workflow information is locked by the current session and
        /// whose component-system lock belongs to the current user. It returns the hierarchical
        /// search XML, or null when the search reports an error or finds nothing.
        /// </summary>
        string GetComponentsForCurrentSession()
        {
            string ErrorMessageToBeReturned = null;

            StringBuilder sbComponentSearch = null;
            string ReturnXML = null;
            WelbezaSearch ObjSearch = null;

            try
            {
                sbComponentSearch = new StringBuilder(500);
                ObjSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

                // Placeholder {0} is the session ID. It fills both the SESSIONINFO attribute and
                // the COMPLOCKEDSESSION filter value, and {1} likewise serves as both the session
                // user and the USERID filter. Each filter names the relationship it applies to.
                // Because this is a format string, any literal brace added to the XML would have
                // to be doubled.
                sbComponentSearch.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <FILTERID>1</FILTERID>
	                                                            <EXPRESSION>COMPLOCKEDSESSION</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>
                                                            </FILTER>
                                                            <FILTER>
	                                                            <FILTERID>2</FILTERID>
	                                                            <EXPRESSION>USERID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>COMPONENTSYSTEM_LOCKEDBY</RELATIONSHIPNAME>
                                                            </FILTER>                                                    
                                                        </FILTERLIST>                                                
                                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
		                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
	                                                        </EXPRESSION>                                                    
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                            <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>COMPLOCKEDSESSION</FIELDNAME>
			                                                        <ALIAS>COMPLOCKEDSESSION</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>                                                        
                                                    </TARGETENTITY>
                                                </SEARCH>", this.SessionID, this.UserID, this.TenantName, this.Language) ;

                ErrorMessageToBeReturned = ObjSearch.GetHierarchialData(sbComponentSearch.ToString(), ref ReturnXML);

                // Success requires the error return to be exactly null, not just empty, together
                // with non-empty result XML. Every other outcome yields null.
                if (ErrorMessageToBeReturned == null && !string.IsNullOrEmpty(ReturnXML))
                    return ReturnXML;
                else
                    return null;

            }
            catch (Exception objException)
            {
                // Exceptions are not recorded here. They are rethrown for the caller to handle.
                throw objException;
            }
        }

        /// <summary>
        /// Collects component-facet settings for a process. From the parent deliverable's
        /// definition it reads the relationship name, the primary key, and the unique-identifier
        /// field names in numeric ORDER. When bool_FetchMFDetails is set, it also reads the task
        /// definition's multi-file route relationship name. Each output is null when its source is
        /// missing.
        /// </summary>
        void GetDeliverableComponentDetails(string str_ProcessID, bool bool_FetchMFDetails, out string str_ComponentFacetRShipName, out string str_ComponentFacetPKey, out string[] strA_UniqueIdentifier, out string str_ComponentFactRShipNameForMultiFile)
        {
            string str_Del_PackageDefID = null;
            string str_Del_ProcessDefID = null;
            string str_Task_PackageDefID = null;
            string str_Task_ProcessDefID = null;
            string str_ProcessDefinitionXML = null;
            string str_TaskDefinitionXML = null;
            XPathDocument xDoc = null;
            XPathNavigator xp_CompFacetNav = null;
            XPathExpression xp_SortExp = null;
            XPathNodeIterator xCompFacetFieldIterator = null;
            int i = 0;
            XElement xpn_TypeComponentFacets = null;
            XElement xpn_Proc = null;
            try
            {
                // Outputs are cleared up front, so every lookup that finds nothing leaves its
                // output null.
                str_ComponentFacetRShipName = null;
                str_ComponentFacetPKey = null;
                strA_UniqueIdentifier = null;
                str_ComponentFactRShipNameForMultiFile = null;


                // Fills the deliverable's package and process definition IDs from the parent
                // reached through DELIVERABLE_TASK. The task's own IDs are filled only when
                // bool_FetchMFDetails is true.
                GetDeliverableDefinitionIDs(str_ProcessID, bool_FetchMFDetails, out str_Del_PackageDefID, out str_Del_ProcessDefID, out str_Task_PackageDefID, out str_Task_ProcessDefID);

                // The deliverable definition is read only when both of its IDs were found.
                if (!string.IsNullOrEmpty(str_Del_PackageDefID) && !string.IsNullOrEmpty(str_Del_ProcessDefID))
                {

                    GetDeliverableType(str_Del_PackageDefID, str_Del_ProcessDefID, out str_ProcessDefinitionXML);

                    if (!string.IsNullOrEmpty(str_ProcessDefinitionXML))
                    {
                        xDoc = new XPathDocument(new StringReader(str_ProcessDefinitionXML));
                        // XPathDocument's navigator starts at the document node, so the path
                        // includes the root WORKFLOWPROCESS element.
                        xp_CompFacetNav = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/PROCESS_COMPONENTFACET/FACET");
                        if (xp_CompFacetNav != null)
                        {
                            xp_SortExp = XPathExpression.Compile("FIELD/ORDER");
                            // Sorting as numbers with the current culture places ORDER 10 after 9,
                            // not after 1 as a text sort would.
                            xp_SortExp.AddSort("text()", XmlSortOrder.Ascending, XmlCaseOrder.None, Welbeza.ALCommon.GetCurrentCulture(), XmlDataType.Number);

                            if (xp_CompFacetNav.SelectSingleNode("UNIQUEIDENTIFIER") != null)
                            {
                                // Each selected node is a FIELD's ORDER value, taken in sorted
                                // order.
                                xCompFacetFieldIterator = xp_CompFacetNav.SelectSingleNode("UNIQUEIDENTIFIER").Select(xp_SortExp);
                                // The array is sized from the iterator's count, so it holds one
                                // entry per ORDER node found.
                                strA_UniqueIdentifier = new string[xCompFacetFieldIterator.Count];

                                foreach (XPathNavigator xp_CompFacetField in xCompFacetFieldIterator)
                                {
                                    // The position moves from ORDER up to its FIELD, so FIELDNAME
                                    // can be read as a sibling. For example, fields ordered 2 (B)
                                    // and 1 (A) yield {A, B}.
                                    xp_CompFacetField.MoveToParent();
                                    strA_UniqueIdentifier[i++] = xp_CompFacetField.SelectSingleNode("FIELDNAME").Value;
                                }
                            }

                            if (xp_CompFacetNav.SelectSingleNode("RELATIONSHIPNAME") != null)
                            {
                                str_ComponentFacetRShipName = xp_CompFacetNav.SelectSingleNode("RELATIONSHIPNAME").Value;
                            }

                            if (xp_CompFacetNav.SelectSingleNode("PRIMARYKEY") != null)
                            {
                                str_ComponentFacetPKey = xp_CompFacetNav.SelectSingleNode("PRIMARYKEY").Value;
                            }
                        }
                    }
                }

                // Task IDs are only set when bool_FetchMFDetails was true, so the multi-file
                // relationship name is looked up only in that case.
                if (!string.IsNullOrEmpty(str_Task_PackageDefID) && !string.IsNullOrEmpty(str_Task_ProcessDefID))
                {
                    GetTaskType(str_Task_PackageDefID, str_Task_ProcessDefID, out str_TaskDefinitionXML);
                    if (!string.IsNullOrEmpty(str_TaskDefinitionXML))
                    {
                        // XElement.Load returns the root element itself, so the path on the next
                        // line begins below the root, unlike the XPathDocument path above.
                        xpn_TypeComponentFacets = XElement.Load(XmlReader.Create(new StringReader(str_TaskDefinitionXML)));
                        xpn_Proc = xpn_TypeComponentFacets.XPathSelectElement("PROCESS_COMPONENTFACET/FACET");
                        if (xpn_Proc != null)
                        {
                            // Only the multi-file route relationship name is taken from the task
                            // definition. If absent, it stays null.
                            if (xpn_Proc.XPathSelectElement("RELATIONSHIPNAMEFORMULTIFILEROUTE") != null)
                            {
                                str_ComponentFactRShipNameForMultiFile = xpn_Proc.XPathSelectElement("RELATIONSHIPNAMEFORMULTIFILEROUTE").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception objException)
            {
                // Exceptions are rethrown without being recorded in ALEngineErrorObj.
                throw objException;
            }
        }

        /// <summary>
        /// Searches for one workflow process by ID and reads PACKAGEDEFINITIONID and
        /// PROCESSDEFINITIONID from the PROCESS_INFORMATION of its parent deliverable. When
        /// bool_FetchMFDetails is true, it also reads them from the process's own
        /// PROCESS_INFORMATION. IDs that are not found stay null, and a search error leaves all
        /// four null.
        /// </summary>
        void GetDeliverableDefinitionIDs(string str_ProcessID, bool bool_FetchMFDetails, out string str_Del_PackageDefID, out string str_Del_ProcessDefID, out string str_Task_PackageDefID, out string str_Task_ProcessDefID)
        {
            string str_ReturnXML = null;
            StringBuilder sbSearchQuery = null;
            WelbezaSearch ObjSearch = null;
            string strReturnValue = null;
            XPathDocument xDoc = null;
            XPathNavigator xp_Proc = null;
            XPathNavigator xp_ProcDef = null;

            try
            {
                str_Del_PackageDefID = null;
                str_Del_ProcessDefID = null;
                str_Task_PackageDefID = null;
                str_Task_ProcessDefID = null;

                sbSearchQuery = new StringBuilder(500);
                // The root is filtered to the single process ID and selects only
                // WORKFLOWPROCESSID.
                sbSearchQuery.Append(@"<SEARCH>
	                                        <SESSIONINFO UserID='" + this.UserID.ToString() + "' TenantName='" + this.TenantName + "' Language='" + this.Language + "'" + @"/><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                        </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>");

                if (bool_FetchMFDetails)
                {
                    // This relationship sits directly under the root, so in the result its
                    // definition IDs appear at WORKFLOWPROCESS/PROCESS_INFORMATION, the path read
                    // for the task IDs below.
                    sbSearchQuery.Append(@"<RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                        <SELECTLIST>
				                                       <EXPRESSION>
					                                       <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                       <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                       </EXPRESSION>
                                                       <EXPRESSION>
					                                       <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                       <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                       </EXPRESSION>
                                                    </SELECTLIST>
                                                 </RELATIONSHIP>");
                }

                // The search is always extended bottom-up through DELIVERABLE_TASK to the parent
                // deliverable and its PROCESS_INFORMATION. These supply the deliverable IDs.
                sbSearchQuery.Append(@"<RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                            <SELECTLIST>
				                                           <EXPRESSION>
					                                           <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                           <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                           </EXPRESSION>
                                                           <EXPRESSION>
					                                           <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                           <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                           </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
	                                    </TARGETENTITY>
                                    </SEARCH>");

                ObjSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);


                strReturnValue = ObjSearch.GetHierarchialData(sbSearchQuery.ToString(), ref str_ReturnXML);

                // An empty return means success. Otherwise the method returns with every output
                // still null.
                if (string.IsNullOrEmpty(strReturnValue))
                {
                    xDoc = new XPathDocument(new StringReader(str_ReturnXML));
                    // SelectSingleNode takes the first match, so if several parents or information
                    // records come back, only the first one's IDs are used.
                    xp_Proc = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID");
                    if (xp_Proc != null)
                    {
                        str_Del_PackageDefID = xp_Proc.Value;
                    }

                    xp_ProcDef = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID");
                    if (xp_ProcDef != null)
                    {
                        str_Del_ProcessDefID = xp_ProcDef.Value;
                    }

                    if (bool_FetchMFDetails)
                    {
                        xp_Proc = null;
                        xp_ProcDef = null;

                        // These paths omit DELIVERABLE_TASK, so they read the PROCESS_INFORMATION
                        // attached to the searched process itself, which exists only when the
                        // optional relationship was requested.
                        xp_Proc = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID");
                        if (xp_Proc != null)
                        {
                            str_Task_PackageDefID = xp_Proc.Value;
                        }

                        xp_ProcDef = xDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID");
                        if (xp_ProcDef != null)
                        {
                            str_Task_ProcessDefID = xp_ProcDef.Value;
                        }
                    }

                }
            }
            catch (Exception objException)
            {
                // Exceptions propagate to the caller unchanged and are not recorded in
                // ALEngineErrorObj here.
                throw objException;
            }

        }
        #endregion
    }
}
