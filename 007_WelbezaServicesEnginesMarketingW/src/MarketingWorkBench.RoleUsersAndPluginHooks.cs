/*
 * Builds group-and-member listings, stamps last-reminder dates on facets, copies template
 * documents between template vault sections, removes workflow dependencies and serves plugin
 * callbacks for status changes and facet lookups. Each method creates its own engine or interface
 * object from the session values on the base engine and talks to it through XML strings: search
 * requests, operation queues or facet fragments. CopyTemplateDocuments relies on CopySectionItems
 * to move the assets once the target section exists. RemoveDependencies calls itself once at
 * project level when a deliverable's owning project is still new or a draft. The two
 * GetAssociatedAdditionalFacets methods share the same selection logic and differ only in the XML
 * shape they emit.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Framework;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using System.Xml.Serialization;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using Welbeza.Services.Engines.DAMEngine;
using System.Threading;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
public partial class MarketingWorkBench : ALBaseEngine
{
# region GetGroupsAndUsersForRoles

/// <summary>
/// Gets the active users under their respective groups
/// </summary>
public string GetGroupsAndUsersForRoles(string GroupIDList, out string OutputXML)
{
    string[] arr_tempGroupIDList = null;
    string str_TempSearchOutPutXML = null;
    string str_ErrorXML = null;
    System.Xml.XPath.XPathDocument xpdoc_RoleNames = null;
    System.Xml.XPath.XPathNavigator xpNav_Role = null;
    System.Xml.XPath.XPathNavigator xpNavSrch_Task = null;
    System.Xml.XPath.XPathNavigator xpNavSrch_TaskEntity = null;
    System.Xml.XPath.XPathNodeIterator xpNodeItertor_Task = null;
    System.IO.StringReader sr_Callback = null;
    StringBuilder sb_groupRolesXML = null;
    string str_temp = null;
    string[] arr_GroupIDList = null;
    string str_GroupID = null;
    string[] arr_member = null;
    StringBuilder sb_searchInput = null;
    Welbeza.Framework.OMInterface objOMInterface = null;
    System.Xml.XPath.XPathExpression xpExp = null;
    System.Xml.XPath.XPathNodeIterator xpNodeItertor_Sorted = null;
    string[] arr_GrpNames = null;
    int count = 0;
    string str_Names = null;
    try
    {
        // The interface is built from the engine's own user, language and tenant, so the search
        // runs under the current session identity.
        objOMInterface = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);

        sb_groupRolesXML = new StringBuilder(250);
        sb_searchInput = new StringBuilder(250);
        // GroupIDList holds entries separated by "$AL$", each shaped "resourceId$RID$groupName";
        // for example "12$RID$Editors$AL$15$RID$Reviewers" gives two entries. RemoveEmptyEntries
        // drops empty pieces left by leading, trailing or doubled separators.
        arr_tempGroupIDList = new string[] { "$AL$" };
        arr_GroupIDList = GroupIDList.Split(arr_tempGroupIDList, StringSplitOptions.RemoveEmptyEntries);

        // This first pass writes an unsorted document; it is re-parsed, sorted by RESOURCENAME and
        // rebuilt after the loop.
        sb_groupRolesXML.Append("<SEARCHOUTPUTXML>");
        sb_groupRolesXML.Append("<RESOURCECOLLECTION>");

        arr_tempGroupIDList = null;
        // The "$RID$" separator stays in this variable and is reused by the second loop's split,
        // so both loops split entries the same way.
        arr_tempGroupIDList = new string[] { "$RID$" };
        arr_GrpNames = new string[arr_GroupIDList.Length];
        // Collects only the group-name half of each entry for the IN filter. An entry without a
        // "$RID$" part has no index 1 and throws IndexOutOfRangeException, which is rethrown to
        // the caller.
        for (int i = 0; i < arr_GroupIDList.Length; i++)
        {
            str_temp = arr_GroupIDList[i];
            arr_member = str_temp.Split(arr_tempGroupIDList, StringSplitOptions.RemoveEmptyEntries);
            arr_GrpNames[count++] = arr_member[1];
        }

        // The prepared name list goes into EXPRESSIONVALUE of the GROUPNAME IN filter below.
        str_Names = Welbeza.ALCommon.PrepareFilterValueForINClause(arr_GrpNames);

       // Asks for GROUP entities whose name is in the list and whose ISDELETED is 0, with no
       // authorization check. It follows GROUP_MEMBERUSER to select seven user fields, kept only
       // when STATUS equals ACTIVE (case-insensitive). Session values fill the SESSIONINFO
       // attributes.
       sb_searchInput.AppendFormat(@"<SEARCH>
	                                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
	                                            <TARGETOBJECT>GROUP</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
													<PRIVILEGENAME>READ</PRIVILEGENAME>
													<FILTERLIST>
			                                            <FILTER>
				                                            <FILTERID>1</FILTERID>
				                                            <EXPRESSION>GROUPNAME</EXPRESSION>
				                                            <OPERATOR>IN</OPERATOR>
				                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            </FILTER>
														<FILTER>
				                                            <FILTERID>2</FILTERID>
				                                            <EXPRESSION>ISDELETED</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            </FILTER>
		                                            </FILTERLIST>                                                    
													<RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>USERID</FIELDNAME>
		                                                        <ALIAS>USERID</ALIAS>
	                                                        </EXPRESSION>
															<EXPRESSION>
		                                                        <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                        <ALIAS>LOGINNAME</ALIAS>
	                                                        </EXPRESSION>
															<EXPRESSION>
		                                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
		                                                        <ALIAS>FIRSTNAME</ALIAS>
	                                                        </EXPRESSION>
															<EXPRESSION>
		                                                        <FIELDNAME>LASTNAME</FIELDNAME>
		                                                        <ALIAS>LASTNAME</ALIAS>
	                                                        </EXPRESSION>
															<EXPRESSION>
		                                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                        <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                        </EXPRESSION>
															<EXPRESSION>
		                                                        <FIELDNAME>EMAILID</FIELDNAME>
		                                                        <ALIAS>EMAILID</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
						                                    <FILTERLIST>
			                                                <FILTER>				                                            
				                                                <EXPRESSION>STATUS</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>ACTIVE</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>														
		                                                </FILTERLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>", SessionID, UserID, TenantName, Language, str_Names);

        // Returns error XML, or null on success; the result document comes back through the ref
        // parameter.
        str_ErrorXML = objOMInterface.GetHierarchialData(sb_searchInput.ToString(), ref str_TempSearchOutPutXML);
        // Work continues only with no error and some output. Otherwise OutputXML is set to null
        // and the error is returned, which is null when the search gave neither error nor output.
        if (str_ErrorXML == null && str_TempSearchOutPutXML != null)
        {
            sr_Callback = new System.IO.StringReader(str_TempSearchOutPutXML);
            xpdoc_RoleNames = new System.Xml.XPath.XPathDocument(sr_Callback);
            xpNavSrch_Task = xpdoc_RoleNames.CreateNavigator();            
            
            // Walks the caller's entries, not the search result, so each RESOURCE keeps the
            // caller's resource ID. Groups the search did not return (deleted or unknown names)
            // are skipped without a trace.
            for (int iIndex = 0; iIndex < arr_GroupIDList.Length; iIndex++)
            {
                str_temp = arr_GroupIDList[iIndex];
                arr_member = str_temp.Split(arr_tempGroupIDList, StringSplitOptions.RemoveEmptyEntries);
                // GetXpathValueString turns the name into an XPath literal so it can sit inside
                // the predicate.
                xpNavSrch_TaskEntity = xpNavSrch_Task.SelectSingleNode("GROUPCOLLECTION/GROUP[GROUPNAME=" + Welbeza.ALXmlUtil.GetXpathValueString(arr_member[1]) + "]");
                if (xpNavSrch_TaskEntity != null)
                {
                    // The resource ID is XML-escaped; the name goes through
                    // TrimAndReplaceSpecialChars before it is written into RESOURCENAME.
                    sb_groupRolesXML.AppendFormat("<RESOURCE><RESOURCEID>{0}</RESOURCEID><RESOURCENAME>", System.Security.SecurityElement.Escape(arr_member[0]));
                    str_GroupID = ALCommon.TrimAndReplaceSpecialChars(arr_member[1]);
                    sb_groupRolesXML.Append(str_GroupID);
                    sb_groupRolesXML.Append("</RESOURCENAME>");
                    // Each active member's USER element is copied whole through OuterXml, so its
                    // fields keep the aliases set in the search request.
                    xpNodeItertor_Task = xpNavSrch_TaskEntity.Select("GROUP_MEMBERUSER/USER");
                    while (xpNodeItertor_Task.MoveNext())
                    {
                        xpNav_Role = xpNodeItertor_Task.Current;
                        sb_groupRolesXML.Append(xpNav_Role.OuterXml);
                    }
                    sb_groupRolesXML.Append("</RESOURCE>");

                }

            }
        }
        else
        {
            OutputXML = null;
            return str_ErrorXML;
        }
        sb_groupRolesXML.Append("</RESOURCECOLLECTION>");
        sb_groupRolesXML.Append("</SEARCHOUTPUTXML>");

        // The built document is parsed again so XPath can sort RESOURCE nodes by RESOURCENAME as
        // ascending text in the current UI culture; for example, Reviewers then Editors comes out
        // as Editors, Reviewers.
        xpdoc_RoleNames = new XPathDocument(new StringReader(sb_groupRolesXML.ToString()));
        xpExp = XPathExpression.Compile("SEARCHOUTPUTXML/RESOURCECOLLECTION/RESOURCE");
        xpExp.AddSort("RESOURCENAME", System.Xml.XPath.XmlSortOrder.Ascending,
                System.Xml.XPath.XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text
                );
        xpNodeItertor_Sorted = xpdoc_RoleNames.CreateNavigator().Select(xpExp);
        // The builder is cleared and reused to hold the sorted copy; the wrapper literals keep
        // their embedded whitespace.
        sb_groupRolesXML.Remove(0, sb_groupRolesXML.Length);
        sb_groupRolesXML.Append(@"<SEARCHOUTPUTXML>
                                        <RESOURCECOLLECTION>");
        foreach (System.Xml.XPath.XPathNavigator xpNavSrch_sort in xpNodeItertor_Sorted)
        {
            sb_groupRolesXML.Append(xpNavSrch_sort.OuterXml);
	    }
        sb_groupRolesXML.Append(@"</RESOURCECOLLECTION>
                                    </SEARCHOUTPUTXML>");
        OutputXML = sb_groupRolesXML.ToString();
        // On this path str_ErrorXML is null, so success returns null with the result in OutputXML.
        return str_ErrorXML;
    }
    catch (System.Exception ex)
    {
        // Any exception goes back to the caller; nothing is logged here.
        throw ex;
    }
}
#endregion 
/// <summary>
/// Writes the current server-local day, month and year into the last-reminder field of one facet
/// and runs it as a single FACET UPDATE. For a FacetType other than the two handled, the builder
/// stays empty and the operation is still queued with an empty INPUTXML.
/// </summary>
public string UpdateLastReminderSent(string FacetID, string FacetType)
{
    OperationQueue objOperationCueue = null;
    Operation objUpdateFacetOperation = null;
    Welbeza.Framework.OMInterface objOMInterface = null;
    string str_Output = null;
    StringBuilder sbPrepareUpdateFacetXML = null;
    string str_InputXML = null;
    string str_FinalOutPutXML;
    try
    {
        sbPrepareUpdateFacetXML = new StringBuilder(250);

        // The type match ignores case through ToUpper, so "ActivityInformation" also matches.
        if (FacetType.ToUpper() == "ACTIVITYINFORMATION")
        {
            // Modified='True' flags the facet element for update. Day, month and year are written
            // without padding, so day five becomes "5", not "05". The facet ID is XML-escaped.
            sbPrepareUpdateFacetXML.AppendFormat(@"<ACTIVITYINFORMATION Modified='True'>
	                                                <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>
	                                                <LASTREMINDERTOCONTRIBUTOR>
                                                        <DAY>{1}</DAY>
                                                        <MONTH>{2}</MONTH>
                                                        <YEAR>{3}</YEAR>
                                                    </LASTREMINDERTOCONTRIBUTOR>	
                                                </ACTIVITYINFORMATION>",
                 System.Security.SecurityElement.Escape(FacetID), DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString());
        }
        else if (FacetType.ToUpper() == "WORKFLOWPROCESSINFO")
        {
            // The workflow variant writes the same date parts into LASTREMINDERSENT, keyed by
            // WORKFLOWPROCESSINFOID.
            sbPrepareUpdateFacetXML.AppendFormat(@"<WORKFLOWPROCESSINFO Modified='True'>
	                                                <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
	                                                <LASTREMINDERSENT>
                                                        <DAY>{1}</DAY>
                                                        <MONTH>{2}</MONTH>
                                                        <YEAR>{3}</YEAR>
                                                    </LASTREMINDERSENT>	
                                                </WORKFLOWPROCESSINFO>",
              System.Security.SecurityElement.Escape(FacetID), DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString());
        }

        // The queue carries exactly one operation; its serialized Xml is what Execute receives.
        objOperationCueue = new OperationQueue(false);

        objUpdateFacetOperation = new Operation("FACET", "UPDATE");
        objUpdateFacetOperation.AddParameter("INPUTXML", sbPrepareUpdateFacetXML.ToString());
        objOperationCueue.AddOperation(objUpdateFacetOperation);

        str_InputXML = objOperationCueue.Xml;

        objOMInterface = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
        // Execute takes the request by ref; its return value is passed back unchanged as the
        // result.
        str_Output = objOMInterface.Execute(ref str_InputXML);

        str_FinalOutPutXML = str_Output;
    }
    catch (System.Exception ex)
    {
        throw ex;
    }

    return str_FinalOutPutXML;
}

# region CopyTemplateDocuments
/// <summary>
/// CopyTemplateDocuments
/// </summary>
public string CopyTemplateDocuments(string OldandNewProcessDefIds)
{
    string str_FinalOutPutXML = null;
    string str_oldPDID = null;
    string str_newPDID = null;
    string str_OldUDID = null;
    string[] arr_CommaSeperator = null;
    string[] arr_PDIds = null;
    string[] arr_TildaSeperator = null;
    StringBuilder sb_sectPath = null;
    bool bln_TDVaultExist = false;
    ulong ulUDID = 0;
    int iLoopCount = 0;
    Section objSectionEngine = null;

    try
    {

        // One Section engine and one path builder are shared across all ID pairs; the builder is
        // cleared before each use.
        sb_sectPath = new StringBuilder();
        objSectionEngine = new Section(base.UserID, base.Language, base.TenantName);

        // Input is a comma-separated list of "oldId$AL$newId" pairs; for example
        // "101$AL$202,103$AL$204" gives two pairs. The split caps at two parts, so anything after
        // a second "$AL$" stays in the new ID.
        arr_TildaSeperator = new string[] { "$AL$" };
        arr_CommaSeperator = OldandNewProcessDefIds.Split(',');
        iLoopCount = arr_CommaSeperator.Length;
        for (int iIndex = 0; iIndex < iLoopCount; iIndex++)
        {
            // A pair without "$AL$" yields a single part, and reading index 1 throws
            // IndexOutOfRangeException, which is rethrown.
            arr_PDIds = arr_CommaSeperator[iIndex].Split(arr_TildaSeperator, 2, StringSplitOptions.RemoveEmptyEntries);

            str_oldPDID = arr_PDIds[0];
            str_newPDID = arr_PDIds[1];
            // Reports whether the old process definition has a template vault and sets str_OldUDID
            // to its section ID; "0" is treated as having no section to copy.
            bln_TDVaultExist = CheckForTemplateDocuments(str_oldPDID, ref str_OldUDID);

            if (bln_TDVaultExist)
            {
                if (str_OldUDID != "0")
                {
                    sb_sectPath.Remove(0, sb_sectPath.Length);
                    // The target path is "Template Vault\<newId>"; for the pair above it becomes
                    // "Template Vault\202".
                    sb_sectPath.AppendFormat(@"Template Vault\{0}", str_newPDID);
                    // Creates any missing sections on the path and returns error XML, empty on
                    // success, with the section ID in ulUDID. Items are copied only when there is
                    // no error and the ID is non-zero.
                    str_FinalOutPutXML = objSectionEngine.CreateSectionsOnPath(sb_sectPath.ToString(), ref ulUDID);
                    if (string.IsNullOrEmpty(str_FinalOutPutXML) && ulUDID != 0)
                    {
                        str_FinalOutPutXML = CopySectionItems(str_OldUDID, ulUDID.ToString());
                    }
                }
            }

        }
        // Holds the result of the last pair that reached section creation or copying. Pairs
        // skipped earlier leave the previous value in place, and null is returned when no pair got
        // that far.
        return str_FinalOutPutXML;
    }
    catch (System.Exception ex)
    {
        throw ex;
    }
}

/// <summary>
/// Copies every digital asset found in one section into another by searching the source section and
/// creating a new asset for each hit in the target.
/// </summary>
public string CopySectionItems(string FromSectionID, string ToSectionID)
{
    string str_CallBack = null;
    string strAssetResult = null;
    string str_finalOutputXml = null;
    WelbezaSearch objWelbezaSearchEngine = null;
    DigitalAsset objDigitalAssetEngine = null;
    System.Xml.XmlNodeList xnl_digitalAssetCollection = null;
    System.Xml.XmlDocument objXMLDOMAssetResult = null;

    try
    {
        objWelbezaSearchEngine = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
        objDigitalAssetEngine = new Welbeza.Services.Engines.DAMEngine.DigitalAsset(base.UserID, base.Language, base.TenantName);
        // When either ID is null or empty, nothing is searched and null is returned.
        if (!string.IsNullOrEmpty(FromSectionID) && !string.IsNullOrEmpty(ToSectionID))
        {
            // strAssetResult first holds the search request, then is reused for each asset's
            // create input.
            strAssetResult = PrepareSearchXMLForCopySection(FromSectionID);
            // An empty return means success; the found assets come back through str_CallBack.
            str_finalOutputXml = objWelbezaSearchEngine.GetHierarchialData(strAssetResult, ref str_CallBack);

            if (string.IsNullOrEmpty(str_finalOutputXml))
            {
                objXMLDOMAssetResult = new System.Xml.XmlDocument();
                objXMLDOMAssetResult.LoadXml(str_CallBack);
                // Each DIGITALASSET under the root collection is copied on its own.
                xnl_digitalAssetCollection = objXMLDOMAssetResult.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");
                foreach (System.Xml.XmlNode xnd_Asset in xnl_digitalAssetCollection)
                {
                    // Builds the create input that places this asset under ToSectionID; an empty
                    // result skips the asset.
                    strAssetResult = PrepareInputXMLForDigitalAsset(xnd_Asset, ToSectionID);
                    if (!string.IsNullOrEmpty(strAssetResult))
                    {
                        // Each create overwrites the result, so only the last asset's outcome is
                        // returned.
                        str_finalOutputXml = objDigitalAssetEngine.CreateDigitalAsset(false, ref strAssetResult);

                    }

                }

            }
        }

        return str_finalOutputXml;
    }
    catch (System.Exception ex)
    {
        throw ex;
    }
}
#endregion


# region RemoveDependencies
/// <summary>
/// Removes the dependent transitions of a workflow process at the given level. Below project level,
/// it then repeats the removal for the owning project when that project is still NEW or DRAFT,
/// recalculating its timeline.
/// </summary>
public string RemoveDependencies(
    string WFProcessID,
    string UpdateLevel,
    bool bool_CalculateTimeLine
    )
{
    string FinalOutput = null;
    System.Xml.XPath.XPathNavigator xpNavOutPutXML = null;
    string outPutXML = null;
    string str_ProjectId = null;
    string str_ProjectStatus = null;
    try
    {
        // Returns the transition XML and sets a navigator by ref; the navigator is read for
        // WORKFLOWPROCESSID and STATUS child nodes, which identify the owning project.
        outPutXML = GetDependentTransitions(WFProcessID, ref xpNavOutPutXML);
        if (outPutXML != null && !string.IsNullOrEmpty(outPutXML) && xpNavOutPutXML != null)
        {
            FinalOutput = UpdateProcessforDependencies(outPutXML, xpNavOutPutXML, UpdateLevel, bool_CalculateTimeLine);
            // Escalation happens only when the update returned no error and the level is not
            // project. The recursive call passes "Project", which upper-cases to "PROJECT", so
            // recursion goes at most one level deep.
            if (string.IsNullOrEmpty(FinalOutput) && UpdateLevel.ToUpper() != "PROJECT")
            {
                str_ProjectId = xpNavOutPutXML.SelectSingleNode("WORKFLOWPROCESSID").Value;
                str_ProjectStatus = xpNavOutPutXML.SelectSingleNode("STATUS").Value;

                // Status compares ignore case; "Draft" and "DRAFT" both allow the project-level
                // pass.
                if (str_ProjectStatus.ToUpper() == "NEW" || str_ProjectStatus.ToUpper() == "DRAFT")
                {
                    FinalOutput = RemoveDependencies(str_ProjectId, "Project", true);
                }
            }
        }
        else
        {
            // A deliverable with no dependent transitions still passes its project on for
            // processing if the navigator came back; other levels with nothing to remove return
            // null.
            if (UpdateLevel.ToUpper() == "DELIVERABLE" && (string.IsNullOrEmpty(outPutXML)) && xpNavOutPutXML != null)
            {
                str_ProjectId = xpNavOutPutXML.SelectSingleNode("WORKFLOWPROCESSID").Value;
                str_ProjectStatus = xpNavOutPutXML.SelectSingleNode("STATUS").Value;

                if (str_ProjectStatus.ToUpper() == "NEW" || str_ProjectStatus.ToUpper() == "DRAFT")
                {
                    FinalOutput = RemoveDependencies(str_ProjectId, "Project", true);
                }
            }
        }

        return FinalOutput;
    }
    catch (System.Exception ex)
    {
        // Exceptions are not rethrown. The error is added to the engine's error collection, the
        // exception XML is logged under the tenant, and the collected error XML is returned
        // instead.
        ALEngineErrorObj.AppendError("MWBENGINE_TASK_REMOVEDEPENDENCIESFAILD", this.GetType().ToString(), "RemoveDependencies", ex, null);
        FinalOutput = ALEngineError.PrepareExceptionXML(ex);
        ExceptionTracing.LogError(TenantName, FinalOutput);
        FinalOutput = ALEngineErrorObj.ErrorCollectionXML;
        return FinalOutput;
    }
}

#endregion



#region MWB BAL Methods for Plugin Stubs

/// <summary>
/// Sets the page culture from the session language and tenant, then sends the change to the process
/// or activity handler. InstanceType must match "WORKFLOWPROCESS" or "ACTIVITY" exactly, including
/// case; any other type does nothing. Extra info goes only to the process handler and the activity
/// definition ID only to the activity handler.
/// </summary>
public void StatusModified(string InstanceID, string InstanceType, string PrevStatus, string NewStatus, string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID, string str_ExtraInfo)
{
    try
    {
        Welbeza.Localization.SetCultureForPage(Language, TenantName);

        switch (InstanceType.ToString())
        {
            case "WORKFLOWPROCESS":
                ProcessStatusModified(InstanceID, PrevStatus, NewStatus, str_PackageDefID, str_ProcessDefID, str_ExtraInfo);
                break;
            case "ACTIVITY":
                ActivityStatusModified(InstanceID, PrevStatus, NewStatus, str_PackageDefID, str_ProcessDefID, str_ActivityDefID);
                break;
        }
    }
    catch (System.Exception systemException)
    {
        throw systemException;
    }
}


/// <summary>
/// Reads the process definition and builds root-less XML fragments naming the relations to fetch:
/// two fixed process relations plus each related process facet, and optionally two fixed activity
/// relations plus the activity facets. It returns the process manager's error XML, which is null or
/// empty on success.
/// </summary>
public string GetAssociatedAdditionalFacets(string str_PackageDefinitionID, string str_ProcessDefinitionID, string str_ActivityDefinitionID, bool bool_ActivityFacetsReq, out string str_ProcessAssocatedFacets, out string str_ActivityAssociatedFacets)
{
    string strErrorXML = null;
    System.Xml.XPath.XPathDocument xpdcDoc = null;
    System.Xml.XPath.XPathNavigator xpnProcess = null;
    System.Xml.XPath.XPathNavigator xpnActivity = null;
    System.Xml.XPath.XPathNodeIterator xpIterator = null;
    System.Xml.XPath.XPathNodeIterator xpActivitiesIterator = null;
    System.Xml.XPath.XPathNodeIterator xpActivityRelatedFacetsIterator = null;
    StringBuilder sbProcessAssocatedFacets = null;
    StringBuilder sbActivityAssociatedFacets = null;
    string strProcessAttributes = null;
    Welbeza.Framework.ProcessManagerInterfaceClass objProcessManager = null;

    try
    {
        // Both outputs start as null, so they stay null when the definition cannot be read or a
        // section is skipped.
        str_ProcessAssocatedFacets = null;
        str_ActivityAssociatedFacets = null;

        sbActivityAssociatedFacets = new StringBuilder(100);
        sbProcessAssocatedFacets = new StringBuilder(100);

        objProcessManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
        // The package ID must parse as an unsigned 64-bit number; otherwise Convert throws, and
        // the exception is rethrown.
        strErrorXML = objProcessManager.GetProcessDefinitionByID( Convert.ToUInt64(str_PackageDefinitionID), str_ProcessDefinitionID, out strProcessAttributes);

        if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(strProcessAttributes))
        {
            xpdcDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(strProcessAttributes));
            xpnProcess = xpdcDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
            if (xpnProcess != null)
            {
                // The two fixed process relations always lead the fragment, ahead of any
                // facet-derived entries.
                sbProcessAssocatedFacets.Append("<PROCESS_INFORMATION Type='RELATION' />\r\n                                                                <WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION' />");
                xpIterator = xpnProcess.Select("PROCESS_RELATEDFACETS/FACET");
                while (xpIterator.MoveNext())
                {
                    // Facets with a missing or empty RELATIONSHIPNAME are left out.
                    if (xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME") != null && !string.IsNullOrEmpty(xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                    {
                        // Each relationship name becomes the element name itself, with
                        // GetAllFacets='TRUE' so every facet under that relation is requested.
                        sbProcessAssocatedFacets.Append("<" + xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='TRUE' />");
                    }
                }
                str_ProcessAssocatedFacets = sbProcessAssocatedFacets.ToString();
            }
            // Activity facets are gathered only on request, either for one named activity or for
            // all Task activities.
            if (bool_ActivityFacetsReq)
            {
                sbActivityAssociatedFacets.Append("<ACTIVITY_INFORMATION Type='RELATION' />\r\n                                                             <ACTIVITY_WEBSERVICE Type='RELATION' />");
                if (!string.IsNullOrEmpty(str_ActivityDefinitionID))
                {
                    // Matches the activity by ACTIVITYID; when none matches, the output holds just
                    // the two fixed activity relations.
                    xpnActivity = xpnProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityDefinitionID) + "]");
                    if (xpnActivity != null)
                    {
                        xpActivityRelatedFacetsIterator = xpnActivity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpActivityRelatedFacetsIterator.MoveNext())
                        {
                            // For a single activity each facet is appended as found, with no
                            // duplicate check.
                            sbActivityAssociatedFacets.Append("<" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='TRUE' />");
                        }
                    }
                }
                else
                {
                    // With no activity ID, only activities whose IMPLEMENTATIONTYPE is exactly
                    // 'Task' contribute facets.
                    xpActivitiesIterator = xpnProcess.Select("PROCESS_ACTIVITY/ACTIVITY[IMPLEMENTATIONTYPE = 'Task']");

                    while (xpActivitiesIterator.MoveNext())
                    {
                        xpnActivity = xpActivitiesIterator.Current;
                        xpActivityRelatedFacetsIterator = xpnActivity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpActivityRelatedFacetsIterator.MoveNext())
                        {
                            // The Contains check stops a relation from repeating across
                            // activities; if two tasks both list X, one X element is written. The
                            // check covers the name plus " Type='RELATION'", so X does not match
                            // XY, and a facet named like a fixed relation is not added again.
                            if (!sbActivityAssociatedFacets.ToString().Contains("<" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION'"))
                            {
                                sbActivityAssociatedFacets.Append("<" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='TRUE' />");
                            }
                        }
                    }
                }
                str_ActivityAssociatedFacets = sbActivityAssociatedFacets.ToString();
            }
        }

        return strErrorXML;
    }
    catch (Exception sysException)
    {
        throw sysException;
    }
}


/// <summary>
/// Same selection as GetAssociatedAdditionalFacets, but each relation is written as a RELATIONSHIP
/// element whose NAME attribute carries the relation name, instead of an element named after it.
/// </summary>
public string GetAssociatedAdditionalFacets_Ex(string str_PackageDefinitionID, string str_ProcessDefinitionID, string str_ActivityDefinitionID, bool bool_ActivityFacetsReq, out string str_ProcessAssocatedFacets, out string str_ActivityAssociatedFacets)
{
    string strErrorXML = null;
    System.Xml.XPath.XPathDocument xpdcDoc = null;
    System.Xml.XPath.XPathNavigator xpnProcess = null;
    System.Xml.XPath.XPathNavigator xpnActivity = null;
    System.Xml.XPath.XPathNodeIterator xpIterator = null;
    System.Xml.XPath.XPathNodeIterator xpActivitiesIterator = null;
    System.Xml.XPath.XPathNodeIterator xpActivityRelatedFacetsIterator = null;
    StringBuilder sbProcessAssocatedFacets = null;
    StringBuilder sbActivityAssociatedFacets = null;
    string strProcessAttributes = null;
    Welbeza.Framework.ProcessManagerInterfaceClass objProcessManager = null;

    try
    {
        // Outputs start as null so they stay null on the error path or when a section is skipped.
        str_ProcessAssocatedFacets = null;
        str_ActivityAssociatedFacets = null;

        sbActivityAssociatedFacets = new StringBuilder(100);
        sbProcessAssocatedFacets = new StringBuilder(100);

        objProcessManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
        // The package ID must parse as an unsigned 64-bit number; a bad value throws and is
        // rethrown.
        strErrorXML = objProcessManager.GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefinitionID), str_ProcessDefinitionID, out strProcessAttributes);

        if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(strProcessAttributes))
        {
            xpdcDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(strProcessAttributes));
            xpnProcess = xpdcDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
            if (xpnProcess != null)
            {
                // The two fixed process relations come first, in RELATIONSHIP NAME form.
                sbProcessAssocatedFacets.Append("<RELATIONSHIP NAME='PROCESS_INFORMATION'/>\r\n                                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'/>");
                xpIterator = xpnProcess.Select("PROCESS_RELATEDFACETS/FACET");
                while (xpIterator.MoveNext())
                {
                    // Facets with a missing or empty RELATIONSHIPNAME are skipped.
                    if (xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME") != null && !string.IsNullOrEmpty(xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                    {
                        sbProcessAssocatedFacets.Append("<RELATIONSHIP NAME='" + xpIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                    }
                }
                str_ProcessAssocatedFacets = sbProcessAssocatedFacets.ToString();
            }
            if (bool_ActivityFacetsReq)
            {
                // The fixed activity relations come first, so the duplicate check below also
                // catches facets that repeat them.
                sbActivityAssociatedFacets.Append("<RELATIONSHIP NAME='ACTIVITY_INFORMATION'/>\r\n                                                             <RELATIONSHIP NAME='ACTIVITY_WEBSERVICE'/>");
                if (!string.IsNullOrEmpty(str_ActivityDefinitionID))
                {
                    // Looks up one activity by ACTIVITYID; if none matches, only the fixed
                    // activity relations are returned.
                    xpnActivity = xpnProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityDefinitionID) + "]");
                    if (xpnActivity != null)
                    {
                        xpActivityRelatedFacetsIterator = xpnActivity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpActivityRelatedFacetsIterator.MoveNext())
                        {
                            // No duplicate check is made for a single activity's facets.
                            sbActivityAssociatedFacets.Append("<RELATIONSHIP NAME='" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                        }
                    }
                }
                else
                {
                    // Without an activity ID, facets from every activity whose IMPLEMENTATIONTYPE
                    // is 'Task' are merged.
                    xpActivitiesIterator = xpnProcess.Select("PROCESS_ACTIVITY/ACTIVITY[IMPLEMENTATIONTYPE = 'Task']");

                    while (xpActivitiesIterator.MoveNext())
                    {
                        xpnActivity = xpActivitiesIterator.Current;
                        xpActivityRelatedFacetsIterator = xpnActivity.Select("ACTIVITY_RELATEDFACETS/FACET");
                        while (xpActivityRelatedFacetsIterator.MoveNext())
                        {
                            // The check includes the closing quote after the name, so relation X
                            // does not match an existing XY; a relation shared by several tasks is
                            // written once.
                            if (!sbActivityAssociatedFacets.ToString().Contains("<RELATIONSHIP NAME='" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "'"))
                            {
                                sbActivityAssociatedFacets.Append("<RELATIONSHIP NAME='" + xpActivityRelatedFacetsIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value + "' GetAllFacets='TRUE' />");
                            }
                        }
                    }
                }
                // Set only when activity facets were requested; otherwise the output stays null.
                str_ActivityAssociatedFacets = sbActivityAssociatedFacets.ToString();
            }
        }

        return strErrorXML;
    }
    catch (Exception sysException)
    {
        throw sysException;
    }
}
#endregion


}

}
