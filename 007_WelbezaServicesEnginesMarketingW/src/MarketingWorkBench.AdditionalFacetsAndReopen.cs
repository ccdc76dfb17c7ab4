/*
 * Enriches workflow-process XML with extra facet relationship data and builds the XML requests the
 * engine sends for process status updates and transition lookups. GetProcessAdditionalFacets reads
 * the package and process definition IDs from a process node and asks GetAdditionalFacets for the
 * relationship names declared on that definition. It turns those names into select lists through
 * GetFieldCollectionForFacets, runs a hierarchical search, and appends the returned child elements
 * and asset relations to the node. GetFieldCollectionForFacets keeps the fetched facet type
 * hierarchy in the shared ProcessFacetXML and ActivityFacetXML fields, so later calls can reuse
 * it. GetAdditionalFacets_Ex collects names from an already loaded package navigator instead of
 * fetching the definition. updateProcessActivityStatus sends an UPDATEDATA operation, and
 * getSearchXMLForTransitions only builds a search string; throughout, a non-empty returned string
 * stops the steps that follow.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Data;

using Welbeza.Framework;
#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region PrivateMethods

        #region CommonHelperMethods

        /// <summary>
        /// Changes ProcessNode in place through InnerXml and returns the error string from the
        /// first failing call, or null when every step succeeded or was skipped. The ref parameter
        /// is never reassigned, so the caller keeps the same node object with new children
        /// appended.
        /// </summary>
        private string GetProcessAdditionalFacets(string str_ProcessID, ref XmlNode ProcessNode)
        {
            string str_Result = null;
            string packageDefinitionID = null;
            string processDefinitionID = null;
            string strFieldCollection = null;
            string hierrachyXML = null;
            string strFacetTypeHierCollection = null;
            StringBuilder sb_WorkflowProcessXML = null;
            OMInterface objOMInterface = null;
            XPathDocument xpDoc_HierarchyXML = null;
            XPathNavigator xpNav_WFProcess = null;
            string strWFProcess = null;
            int startIndex = 0;
            int endIndex = 0;
            StringBuilder sb_Xml = null;

            XmlNodeList nodeListAssets = null;

            // Both definition IDs are optional; if either is missing or empty, the node is left
            // untouched and null is returned.
            if(ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID") != null)
            {
                packageDefinitionID = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
            }
            if (ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
            {
                processDefinitionID = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
            }
            if (!(string.IsNullOrEmpty(packageDefinitionID) || string.IsNullOrEmpty(processDefinitionID)))
            {
                // strFieldCollection is still null here, so the uniqueness test inside
                // GetAdditionalFacets is skipped and every non-empty relationship name from the
                // process definition is appended. strFacetTypeHierCollection is not used
                // afterwards.
                str_Result = GetAdditionalFacets(packageDefinitionID, processDefinitionID, null, false, true, ref strFieldCollection, ref strFacetTypeHierCollection);
                // Turns the bare RELATIONSHIP elements into relationships with their own select
                // lists; if no field can be resolved, the bare list comes back unchanged and is
                // still used in the search below.
                strFieldCollection = GetFieldCollectionForFacets(strFieldCollection, "WORKFLOWPROCESS", "ENTITY");
                // The search runs only when the definition lookup returned no error and there is
                // at least one relationship to select; otherwise only the asset references below
                // are added.
                if (string.IsNullOrEmpty(str_Result) && !string.IsNullOrEmpty(strFieldCollection))
                {
                    sb_WorkflowProcessXML = new StringBuilder(100);
                    // The request selects WORKFLOWPROCESSID plus the facet relationships and
                    // filters on str_ProcessID. Session values and the process ID are spliced in
                    // as given, so they must already be valid as XML attribute and element text.
                    sb_WorkflowProcessXML.Append(@"<SEARCH>
                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID + @"' /><TARGETENTITY>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                        </EXPRESSION> 
                                                    </SELECTLIST>"
                                + strFieldCollection + @"
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </TARGETENTITY>
                                            </SEARCH>");
                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    // hierrachyXML receives the result document, and str_Result carries any error
                    // back to the caller of this method.
                    str_Result = objOMInterface.GetHierarchialData(sb_WorkflowProcessXML.ToString(), ref hierrachyXML);
                    if (string.IsNullOrEmpty(str_Result) && !string.IsNullOrEmpty(hierrachyXML))
                    {
                        xpDoc_HierarchyXML = new XPathDocument(new StringReader(hierrachyXML));
                        // The response is expected to hold
                        // WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS, because the next line reads
                        // OuterXml from the selected node.
                        xpNav_WFProcess = xpDoc_HierarchyXML.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        strWFProcess = xpNav_WFProcess.OuterXml;
                        // The WORKFLOWPROCESSID element is cut out of the serialized record so
                        // that the content appended to ProcessNode carries only the facet
                        // relationships.
                        startIndex = strWFProcess.IndexOf("<WORKFLOWPROCESSID>");
                        endIndex = strWFProcess.IndexOf("</WORKFLOWPROCESSID>", startIndex);
                        if (startIndex != -1 && endIndex != -1)
                        {
                            // Example: for
                            // "<WORKFLOWPROCESS><WORKFLOWPROCESSID>7</WORKFLOWPROCESSID><X/></WORKFLOWPROCESS>",
                            // startIndex is 17 and endIndex is 37. The count is 37 - 17 + 20 = 40,
                            // which removes the whole ID element.
                            strWFProcess = strWFProcess.Remove(startIndex, endIndex - startIndex + ("</WORKFLOWPROCESSID>").Length);
                        }
                        // The outer element's tags are stripped by taking the text between
                        // "<WORKFLOWPROCESS>" (17 characters) and its closing tag. In the example
                        // above, startIndex is 17 and endIndex is 21, leaving "<X/>".
                        startIndex = strWFProcess.IndexOf("<WORKFLOWPROCESS>") + ("<WORKFLOWPROCESS>").Length;
                        endIndex = strWFProcess.IndexOf("</WORKFLOWPROCESS>", startIndex);
                        if ((startIndex != -1 && endIndex != -1))
                        {
                            strWFProcess = strWFProcess.Substring(startIndex, endIndex - startIndex);
                        }
                        if (!string.IsNullOrEmpty(strWFProcess))
                        {
                            // Appending to InnerXml reparses the node's whole content, so the
                            // fragment must be well formed in this context or an XmlException is
                            // raised.
                            ProcessNode.InnerXml += strWFProcess;
                        }
                    }
                }
                // The asset step runs even if the search failed or was skipped. Each
                // DIGITALASSETID becomes a PROCESS_ASSETREFERENCES TYPE='RELATION' element holding
                // that ID as text; for example, assets 11 and 12 add two such elements.
                sb_Xml = new StringBuilder(50);

                nodeListAssets = ProcessNode.SelectNodes("PROCESS_ASSETREFERENCES/DIGITALASSET/DIGITALASSETID");

                foreach (XmlNode node in nodeListAssets)
                {
                    sb_Xml.AppendFormat("<PROCESS_ASSETREFERENCES TYPE='RELATION'>{0}</PROCESS_ASSETREFERENCES>", node.InnerText);
                }
                // When there are no assets, the builder is empty and the node content is reparsed
                // without change.
                ProcessNode.InnerXml += sb_Xml;
            }
            return str_Result;
        }

        /// <summary>
        /// Input is a sequence of sibling RELATIONSHIP elements. For each name that matches a facet
        /// type in the cached hierarchy, it emits a RELATIONSHIP with a SELECTLIST of that type's
        /// fields. The built string is returned if any relationship produced fields; otherwise,
        /// including when the hierarchy fetch fails, the input is returned unchanged and no error
        /// is passed on.
        /// </summary>
        private string GetFieldCollectionForFacets(string str_AdditionalFacets, string EntityName, string Type)
        {
            string str_Result = null;
            string strFacetTypeHierXML = null;
            XPathDocument xpDoc_FacetTypeCollection = null;
            XPathDocument xpDoc_AdditionalFacets = null;
            XPathNavigator xpNav_FacetTypeCollection = null;
            XPathNavigator xpNav_FacetType = null;
            XPathNodeIterator xpNodeItr_Facets = null;
            XPathNodeIterator xpNodeItr_Fields = null;
            string str_FacetFields = null;
            StringBuilder sbField = null;
            // For WORKFLOWPROCESS, the hierarchy is fetched only while ProcessFacetXML is empty,
            // so later calls reuse the cached copy. ACTIVITY is fetched on every call. Any other
            // entity name skips the fetch and falls through to ProcessFacetXML.
            if ((EntityName == "WORKFLOWPROCESS" && string.IsNullOrEmpty(ProcessFacetXML)) || EntityName == "ACTIVITY")
            {
                str_Result = GetAssociatedFacetTypeHierarchy(EntityName, Type, ref strFacetTypeHierXML);
            }
            // A non-empty str_Result means the fetch failed; the whole block is skipped and the
            // caller gets its own input back.
            if (string.IsNullOrEmpty(str_Result))
            {
                if (EntityName == "ACTIVITY")
                {
                    if (!string.IsNullOrEmpty(strFacetTypeHierXML))
                    {
                        ActivityFacetXML = strFacetTypeHierXML;
                    }
                    // A fresh, non-empty hierarchy replaces the cached activity XML; otherwise the
                    // previous value is parsed, so ActivityFacetXML must already hold parseable
                    // XML.
                    xpDoc_FacetTypeCollection = new XPathDocument(new StringReader(ActivityFacetXML));
                }
                else
                {
                    if (!string.IsNullOrEmpty(strFacetTypeHierXML))
                    {
                        ProcessFacetXML = strFacetTypeHierXML;
                    }
                    // Any entity other than ACTIVITY uses the process cache, under the same rule:
                    // a new non-empty hierarchy replaces ProcessFacetXML, otherwise the cached
                    // text must already be parseable.
                    xpDoc_FacetTypeCollection = new XPathDocument(new StringReader(ProcessFacetXML));
                }
                xpNav_FacetTypeCollection = xpDoc_FacetTypeCollection.CreateNavigator();

                // The fragment is wrapped in a single root so XPathDocument can parse a list of
                // siblings. A null input gives an empty root, and the loop below then does
                // nothing.
                xpDoc_AdditionalFacets = new XPathDocument(new StringReader("<RELATIONSHIPCOLLECTION>" + str_AdditionalFacets + "</RELATIONSHIPCOLLECTION>"));

                xpNodeItr_Facets = xpDoc_AdditionalFacets.CreateNavigator().Select("RELATIONSHIPCOLLECTION/RELATIONSHIP");
                while (xpNodeItr_Facets.MoveNext())
                {
                    // A relationship is matched to a facet type through the RelationshipName
                    // attribute. Names with no matching type are dropped from the built string
                    // whenever at least one other name produced fields.
                    xpNav_FacetType = xpNav_FacetTypeCollection.SelectSingleNode("TYPE/RELATEDFACETTYPECOLLECTION/TYPE [@RelationshipName='" + xpNodeItr_Facets.Current.GetAttribute("NAME", "") + "']");
                    if (xpNav_FacetType != null)
                    {
                        // Fields typed BINDER or FILE are left out of the select list; every other
                        // field is selected under its own name as alias.
                        xpNodeItr_Fields = xpNav_FacetType.Select("FIELDCOLLECTION/FIELD [not(FIELDTYPE/text() = 'BINDER' or FIELDTYPE/text() = 'FILE')]");
                        sbField = new StringBuilder();
                        while (xpNodeItr_Fields.MoveNext())
                        {
                            sbField.AppendFormat(@"<EXPRESSION>
			                                        <FIELDNAME>{0}</FIELDNAME>
			                                        <ALIAS>{0}</ALIAS>
		                                        </EXPRESSION>", xpNodeItr_Fields.Current.SelectSingleNode("FIELDNAME").Value);
                        }
                        // A facet type whose fields are all BINDER or FILE adds no RELATIONSHIP at
                        // all, rather than one with an empty select list.
                        if (sbField.Length > 0)
                        {
                            str_FacetFields = str_FacetFields + "<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.GetAttribute("NAME", "") + "' GetAllFacets='TRUE'><SELECTLIST>";
                            str_FacetFields += sbField.ToString() + "</SELECTLIST></RELATIONSHIP>";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(str_FacetFields))
                {
                    return str_FacetFields;
                }
            }
            return str_AdditionalFacets;
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// Loads the process definition through ProcessManagerInterfaceClass and gathers
        /// relationship names in one of two modes. Process mode reads PROCESS_RELATEDFACETS and
        /// PROCESS_COMPONENTFACET into str_ProcessAssocatedFacets; activity mode reads one
        /// activity's ACTIVITY_RELATEDFACETS into str_ActivityAssociatedFacets. Each name becomes
        /// "&lt;RELATIONSHIP NAME='x' GetAllFacets='TRUE' /&gt;". The return value is the
        /// definition lookup's error string.
        /// </summary>
        private string GetAdditionalFacets(string str_PackageDefinitionID, string str_ProcessDefinitionID, string str_ActivityDefinationID, bool bool_OnlyActivityFacets, bool bool_GetUnique, ref string str_ProcessAssocatedFacets, ref string str_ActivityAssociatedFacets)
        {
            string str_Result = null;
            XPathDocument xpDoc_PackageDefinationProcess = null;
            XPathNavigator xpNav_WorkflowProcess = null;
            XPathNavigator xpNav_Activity = null;
            XPathNodeIterator xpNodeItr_Facets = null;
            XPathNodeIterator xpNodeItr_ActivityFacets = null;
            StringBuilder sb_ProcessFacets = null;
            StringBuilder sb_ActivityFacets = null;
            string str_Condition = null;
            string result = null;

            sb_ProcessFacets = new StringBuilder(100);
            sb_ActivityFacets = new StringBuilder(100);

            // The package ID is converted with Convert.ToUInt64, so non-numeric text raises a
            // FormatException before any lookup is made.
            ProcessManagerInterfaceClass processManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
            // Get Process defination 
            str_Result = processManager.GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefinitionID), str_ProcessDefinitionID, out result);
            // Names are collected only when the lookup reported no error and returned a definition
            // document.
            if (string.IsNullOrEmpty(str_Result) && !string.IsNullOrEmpty(result))
            {
                xpDoc_PackageDefinationProcess = new XPathDocument(new StringReader(result));
                xpNav_WorkflowProcess = xpDoc_PackageDefinationProcess.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
                // bool_OnlyActivityFacets selects exactly one mode; process facets are skipped
                // entirely when it is true.
                if (!bool_OnlyActivityFacets && xpNav_WorkflowProcess != null)
                {
                    xpNodeItr_Facets = xpNav_WorkflowProcess.Select("PROCESS_RELATEDFACETS/FACET");
                    while (xpNodeItr_Facets.MoveNext())
                    {
                        if ((xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME") != null) && !string.IsNullOrEmpty(xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                        {
                            // With bool_GetUnique set and a non-empty existing list, a name is
                            // added only if "NAME='x'" does not already occur in that list. The
                            // test reads only the list passed in, not names gathered earlier in
                            // this call. Example: with an existing list naming A, facets A and B
                            // add only B.
                            if (bool_GetUnique && !string.IsNullOrEmpty(str_ProcessAssocatedFacets))
                            {
                                str_Condition = "NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'";
                                if (!str_ProcessAssocatedFacets.Contains(str_Condition))
                                {
                                    sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                }
                            }
                            else
                            {
                                sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                            }
                        }
                    }

                    // Component facets go through the same checks and end up in the same process
                    // list as related facets.
                    xpNodeItr_Facets = xpNav_WorkflowProcess.Select("PROCESS_COMPONENTFACET/FACET");
                    while (xpNodeItr_Facets.MoveNext())
                    {
                        if ((xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME") != null) && !string.IsNullOrEmpty(xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                        {
                            if (bool_GetUnique && !string.IsNullOrEmpty(str_ProcessAssocatedFacets))
                            {
                                str_Condition = "NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'";
                                if (!str_ProcessAssocatedFacets.Contains(str_Condition))
                                {
                                    sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                }
                            }
                            else
                            {
                                sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                            }
                        }
                    }
                    if (sb_ProcessFacets.Length > 0)
                    {
                        // New names are appended, so whatever the caller passed in is kept ahead
                        // of them.
                        str_ProcessAssocatedFacets = str_ProcessAssocatedFacets + sb_ProcessFacets.ToString();
                    }
                }
                // Activity mode needs an activity definition ID. It is placed unquoted in the
                // XPath predicate, so ACTIVITYID is compared as a number and the ID must be
                // numeric text.
                if (bool_OnlyActivityFacets && !string.IsNullOrEmpty(str_ActivityDefinationID))
                {
                    xpNav_Activity = xpNav_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + str_ActivityDefinationID + "]");
                    if (xpNav_Activity != null)
                    {
                        xpNodeItr_ActivityFacets = xpNav_Activity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpNodeItr_ActivityFacets.MoveNext())
                        {
                            if ((xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME") != null) && !string.IsNullOrEmpty(xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                            {
                                if (bool_GetUnique && !string.IsNullOrEmpty(str_ActivityAssociatedFacets))
                                {
                                    str_Condition = "NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'";
                                    if (!str_ActivityAssociatedFacets.Contains(str_Condition))
                                    {
                                        sb_ActivityFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                    }
                                }
                                else
                                {
                                    sb_ActivityFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                }
                            }
                        }
                        // Activity names are appended to the caller's existing activity list in
                        // the same way as process names.
                        if (sb_ActivityFacets.Length > 0)
                        {
                            str_ActivityAssociatedFacets = str_ActivityAssociatedFacets + sb_ActivityFacets.ToString();
                        }
                    }
                }
            }
            return str_Result;
        }

        /// <summary>
        /// Gathers relationship names in the same two modes as GetAdditionalFacets, but reads them
        /// from a package navigator the caller has already loaded. In process mode it reads only
        /// PROCESS_RELATEDFACETS. str_Result is never assigned, so the return value is always null.
        /// </summary>
        private string GetAdditionalFacets_Ex(XPathNavigator xpNav_PackageProcess, string str_ProcessDefinitionID, string str_ActivityDefinationID, bool bool_OnlyActivityFacets, bool bool_GetUnique, ref string str_ProcessAssocatedFacets, ref string str_ActivityAssociatedFacets)
        {
            string str_Result = null;
            XPathNavigator xpNav_WorkflowProcess = null;
            XPathNavigator xpNav_Activity = null;
            XPathNodeIterator xpNodeItr_Facets = null;
            XPathNodeIterator xpNodeItr_ActivityFacets = null;
            StringBuilder sb_ProcessFacets = null;
            StringBuilder sb_ActivityFacets = null;
            string str_Condition = null;

            sb_ProcessFacets = new StringBuilder(100);
            sb_ActivityFacets = new StringBuilder(100);
            ProcessManagerInterfaceClass processManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
            // Get Process defination 
            xpNav_WorkflowProcess = xpNav_PackageProcess.SelectSingleNode("WORKFLOWPROCESS[WORKFLOWPROCESSID='" + str_ProcessDefinitionID + "']");
            // The process is found by comparing WORKFLOWPROCESSID text with
            // str_ProcessDefinitionID as a quoted string. If no child matches, both ref lists stay
            // as they were.
            if (xpNav_WorkflowProcess != null)
            {
                if (!bool_OnlyActivityFacets)
                {
                    xpNodeItr_Facets = xpNav_WorkflowProcess.Select("PROCESS_RELATEDFACETS/FACET");
                    while (xpNodeItr_Facets.MoveNext())
                    {
                        if ((xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME") != null) && !string.IsNullOrEmpty(xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                        {
                            if (bool_GetUnique && !string.IsNullOrEmpty(str_ProcessAssocatedFacets))
                            {
                                str_Condition = "NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'";
                                if (!str_ProcessAssocatedFacets.Contains(str_Condition))
                                {
                                    sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                }
                            }
                            else
                            {
                                sb_ProcessFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_Facets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                            }
                        }
                    }
                    // Only names that passed the uniqueness rule reach the builder; they are
                    // appended after the caller's existing process list.
                    if (sb_ProcessFacets.Length > 0)
                    {
                        str_ProcessAssocatedFacets = str_ProcessAssocatedFacets + sb_ProcessFacets.ToString();
                    }
                }

                // The activity lookup uses the same unquoted numeric predicate as
                // GetAdditionalFacets, so the activity ID must be numeric text.
                if (bool_OnlyActivityFacets && !string.IsNullOrEmpty(str_ActivityDefinationID))
                {
                    xpNav_Activity = xpNav_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + str_ActivityDefinationID + "]");
                    if (xpNav_Activity != null)
                    {
                        xpNodeItr_ActivityFacets = xpNav_Activity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpNodeItr_ActivityFacets.MoveNext())
                        {
                            if ((xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME") != null) && !string.IsNullOrEmpty(xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                            {
                                if (bool_GetUnique && !string.IsNullOrEmpty(str_ActivityAssociatedFacets))
                                {
                                    str_Condition = "NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'";
                                    if (!str_ActivityAssociatedFacets.Contains(str_Condition))
                                    {
                                        sb_ActivityFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                    }
                                }
                                else
                                {
                                    sb_ActivityFacets.Append("<RELATIONSHIP NAME='" + xpNodeItr_ActivityFacets.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                                }
                            }
                        }
                        // Activity names are appended after the caller's existing activity list,
                        // so earlier entries are kept.
                        if (sb_ActivityFacets.Length > 0)
                        {
                            str_ActivityAssociatedFacets = str_ActivityAssociatedFacets + sb_ActivityFacets.ToString();
                        }
                    }
                }
            }
            return str_Result;
        }

        /// <summary>
        /// Resets a process record and sends the change as a single UPDATEDATA operation.
        /// CurrentWFProcess is read for STATUS, ACTUALSTARTDATE, the first SUBFLOWACTIVITY activity
        /// ID and the activity named "End Activity". These are the fields
        /// getSearchXMLForTransitions requests. The method returns the output XML from
        /// OMInterface.Execute.
        /// </summary>
        private string updateProcessActivityStatus(string ProcessID, XPathNavigator CurrentWFProcess)
        {
            string outXML = null;
            StringBuilder sbProcessXML = null;
            string status = null;
            string updateProcessXML = null;
            XPathNavigator xpNav_Status = null;
            XPathNavigator xpNav_ProcessStartDate = null;
            XPathNavigator xpNav_SubProcessActivity = null;
            XPathNavigator xpNav_EndActivity = null;
            OperationQueue opQue = null;
            Operation op = null;
            OMInterface objOMInterface = null;

            // STATUS must exist on the navigator. The comparisons below upper-case it, so
            // "completed" and "Completed" are treated alike.
            xpNav_Status = CurrentWFProcess.SelectSingleNode("STATUS");

            // COMPLETED maps to Active. CANCELLED maps to Active when the process has a start date
            // and to Draft when it has none. Any other status leaves status null, which produces
            // an empty STATUS element.
            if (xpNav_Status.Value.ToUpper().Equals("COMPLETED"))
            {
                status = "Active";
            }
            else if (xpNav_Status.Value.ToUpper().Equals("CANCELLED"))
            {
                // ACTUALSTARTDATE must exist when the status is CANCELLED, because its Value is
                // read without a null check.
                xpNav_ProcessStartDate = CurrentWFProcess.SelectSingleNode("ACTUALSTARTDATE");

                if (!string.IsNullOrEmpty(xpNav_ProcessStartDate.Value))
                {
                    status = "Active";
                }
                else
                {
                    status = "Draft";
                }
            }

            // Only the first subflow activity ID is taken; if there is none, the SUBFLOWACTIVITY
            // relation is left out of the update.
            xpNav_SubProcessActivity = CurrentWFProcess.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID");
            sbProcessXML = new StringBuilder(200);
            sbProcessXML.Append("<WORKFLOWPROCESS>");
            sbProcessXML.Append("<WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID>");
            // ACTUALENDDATE is sent as an empty element next to the new status. The same pair is
            // written for the subflow activity below.
            sbProcessXML.Append("<STATUS>" + status + "</STATUS><ACTUALENDDATE></ACTUALENDDATE>");
            if (xpNav_SubProcessActivity != null)
            {
                sbProcessXML.Append("<SUBFLOWACTIVITY TYPE='RELATION'>");
                // MODIFIED='TRUE' on the related activity makes this relation carry an update to
                // that activity's own status and end date.
                sbProcessXML.Append("<ACTIVITY MODIFIED='TRUE'>");
                sbProcessXML.Append("<ACTIVITYID>" + xpNav_SubProcessActivity.Value + "</ACTIVITYID>");
                sbProcessXML.Append("<STATUS>" + status + "</STATUS>" +
                                                "<ACTUALENDDATE></ACTUALENDDATE>");
                sbProcessXML.Append("</ACTIVITY>");
                sbProcessXML.Append("</SUBFLOWACTIVITY>");
                string str_Temp = xpNav_SubProcessActivity.Value;
            }
            sbProcessXML.Append("</WORKFLOWPROCESS>");

            // The End Activity is found by exact, case-sensitive name under PROCESS_ACTIVITY; if
            // it is absent, the update has no PROCESS_ACTIVITY relation.
            xpNav_EndActivity = CurrentWFProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='End Activity']/ACTIVITYID");
            if (xpNav_EndActivity != null)
            {
                updateProcessXML = "<PROCESS_ACTIVITY TYPE='RELATION'>" +
                                    "<ACTIVITY MODIFIED='TRUE'>" +
                                        "<ACTIVITYID>" + xpNav_EndActivity.Value + "</ACTIVITYID>" +
                                        "<STATUS>New</STATUS>" +
                                    "</ACTIVITY>" +
                                 "</PROCESS_ACTIVITY>";
                 // The builder holds exactly one closing WORKFLOWPROCESS tag, because the subflow
                 // fragment has none, so Replace inserts the End Activity relation just before the
                 // end. That activity's status is set to New.
                 sbProcessXML.Replace("</WORKFLOWPROCESS>", updateProcessXML + "</WORKFLOWPROCESS>");
            }

            updateProcessXML = sbProcessXML.ToString();

            // The update is wrapped as an ENTITY/UPDATEDATA operation whose INPUTXML parameter
            // carries the built process XML.
            op = new Operation("ENTITY", "UPDATEDATA");
            opQue = new OperationQueue(true);

            objOMInterface = new OMInterface(UserID, Language, TenantName);

            op.AddParameter("INPUTXML", updateProcessXML);
            opQue.AddOperation(op);

            // The queue is serialized to XML and passed by ref to Execute; only Execute's return
            // value is given back to the caller.
            updateProcessXML = opQue.Xml;

            outXML = objOMInterface.Execute(ref updateProcessXML);
            return outXML;
        }

        /// <summary>
        /// Builds, without sending, a search request for one process. It asks for the process ID,
        /// status and start date, and for PROCESS_ACTIVITY filtered to "End Activity". It also asks
        /// for the subflow activity's process with its status, activities (including start and end
        /// flags) and transitions with their FROMACTIVITY and TOACTIVITY IDs.
        /// </summary>
        private string getSearchXMLForTransitions(string WFProcessID)
        {
            StringBuilder sbSearchXML = null;
            sbSearchXML = new StringBuilder(1000);
            // Placeholders map {0} to TenantName, {1} to Language, {2} to UserID, {3} to SessionID
            // and {4} to WFProcessID. The template has no literal braces, so AppendFormat needs no
            // escaping; values are inserted as given.
            sbSearchXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
		                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>STATUS</FIELDNAME>
		                                                <ALIAS>STATUS</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
		                                                <ALIAS>ACTUALSTARTDATE</ALIAS>
	                                                </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
	                                                <EXPRESSION>
			                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                <ALIAS>ACTIVITYID</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>        
			                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
			                                                <ALIAS>ACTIVITYNAME</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>STATUS</FIELDNAME>
			                                                <ALIAS>STATUS</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
                                                    <FILTERLIST>
	                                                    <FILTER>
		                                                    <EXPRESSION>ACTIVITYNAME</EXPRESSION>
		                                                    <OPERATOR>EQUALTO</OPERATOR>
		                                                    <EXPRESSIONVALUE>End Activity</EXPRESSIONVALUE>
		                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    <FILTERID>1</FILTERID>
	                                                    </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
	                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                <ALIAS>ACTIVITYID</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
	                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>STATUS</FIELDNAME>
				                                                <ALIAS>STATUS</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                                <ALIAS>ACTIVITYID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>        
					                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
					                                                <ALIAS>ACTIVITYNAME</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>STATUS</FIELDNAME>
					                                                <ALIAS>STATUS</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                                <ALIAS>STARTACTIVITY</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                                <ALIAS>ENDACTIVITY</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='PROCESS_TRANSITION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>TRANSITIONID</FIELDNAME>
					                                                <ALIAS>TRANSITIONID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <RELATIONSHIP NAME='FROMACTIVITY'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                                <ALIAS>ACTIVITYID</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
			                                                </RELATIONSHIP>
			                                                <RELATIONSHIP NAME='TOACTIVITY'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                                <ALIAS>ACTIVITYID</ALIAS>
					                                                </EXPRESSION>							                                            
				                                                </SELECTLIST>
			                                                </RELATIONSHIP>
		                                                </RELATIONSHIP>
	                                                </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <FILTERLIST>
	                                                <FILTER>
		                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
		                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                <FILTERID>1</FILTERID>
	                                                </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID, SessionID, WFProcessID);
            // The caller is responsible for running the search and reading the nested result.
            return sbSearchXML.ToString();
        }

        #endregion

        #endregion
    } // End Of class definition
} // End Of namespace
