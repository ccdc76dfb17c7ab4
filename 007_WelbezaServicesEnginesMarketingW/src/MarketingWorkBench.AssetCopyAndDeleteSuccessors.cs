using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Management;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        /// <summary>
        /// Leaves the output null unless the process holds at least one DIGITALASSET/DIGITALASSETID
        /// somewhere below it and all four values from GetComponentFacetTypeDetails are non-empty.
        /// The navigator must be editable, for example one created over an XmlDocument, because
        /// matched nodes are deleted from it. As a result, the caller's process XML changes as a
        /// side effect of building the request.
        /// </summary>
        private void PrepareCopyAssetsXml(string str_ProcessDefID, string str_PrimaryKeys, XPathNavigator xpathNav_WFProcess, out string str_CopyDigitalAssetsXml)
        {
            string str_FacetTypePath = null;
            string str_ComponentFacetTypeName = null;
            string str_ComponentInstanceName = null;
            string str_CopyAssetsPath = null;
            XPathNodeIterator xpathNI_DigitalAssetNodes = null;
            XPathNodeIterator xpathNI_CopyAssetIDsNodes = null;
            XPathNavigator xpathNav_DigitalAssetCollection = null;
            StringBuilder sb_CopyAssetInputXml = null;
            string str_AssetNodeXML = null;

            try
            {
                str_CopyDigitalAssetsXml = null;
                // The descendant test searches the whole process, not only the facet-type path. A
                // request holding only its header elements can therefore come out when no instance
                // under that path qualifies.
                if (xpathNav_WFProcess.SelectSingleNode("descendant::DIGITALASSET/DIGITALASSETID") != null)
                {
                    // The second out value is used as the XPath of the facet-type container and
                    // the fourth as the facet element name inside each component instance. The
                    // third is only tested for being non-empty.
                    GetComponentFacetTypeDetails(str_ProcessDefID, str_PrimaryKeys, out str_ComponentInstanceName, out str_FacetTypePath, out str_CopyAssetsPath, out str_ComponentFacetTypeName);

                    if (!string.IsNullOrEmpty(str_ComponentInstanceName) && !string.IsNullOrEmpty(str_FacetTypePath) &&
                        !string.IsNullOrEmpty(str_ComponentFacetTypeName) && !string.IsNullOrEmpty(str_CopyAssetsPath))
                    {
                        sb_CopyAssetInputXml = new StringBuilder(200);
                        // EXCLUDERELATION carries the component facet element name and
                        // ISCOPYCOMMENT is fixed to TRUE. One DIGITALASSET entry per qualifying
                        // component instance is appended after these.
                        sb_CopyAssetInputXml.Append("<INPUTXML>\r\n\t                                                        <DIGITALASSETCOLLECTION>\r\n\t\t                                                        <EXCLUDERELATION>" + str_ComponentFacetTypeName + "</EXCLUDERELATION>\r\n\t\t                                                        <ISCOPYCOMMENT>TRUE</ISCOPYCOMMENT>");

                        //This code is for adding all the digital asset ids of the sub instance to a single component instance digital asset tag
                        xpathNI_DigitalAssetNodes = xpathNav_WFProcess.Select(str_FacetTypePath + "/" + str_ComponentInstanceName + "[" + str_ComponentFacetTypeName + "/DIGITALASSET/DIGITALASSETID]");

                        // Each pass handles the first matching instance, deletes it and
                        // re-selects. The loop therefore ends once no instance under the facet
                        // path still has a facet element holding asset IDs.
                        while (xpathNI_DigitalAssetNodes.MoveNext())
                        {
                            // Collects every asset ID inside this one instance's facet element, so
                            // they can be merged into a single DIGITALASSETID value.
                            xpathNI_CopyAssetIDsNodes = xpathNI_DigitalAssetNodes.Current.Select(str_ComponentFacetTypeName + "/DIGITALASSET/DIGITALASSETID");

                            sb_CopyAssetInputXml.Append("<DIGITALASSET><DIGITALASSETID>");
                            // j only records whether the first ID has been written, so the IDs are
                            // comma-separated with no leading comma. For example, IDs 10 and 11
                            // give 10,11.
                            int j = 0;
                            while (xpathNI_CopyAssetIDsNodes.MoveNext())
                            {
                                if (j == 0)
                                {
                                    sb_CopyAssetInputXml.Append(xpathNI_CopyAssetIDsNodes.Current.Value);
                                    j++;
                                }
                                else
                                {
                                    sb_CopyAssetInputXml.Append("," + xpathNI_CopyAssetIDsNodes.Current.Value);
                                }
                            }

                            // The instance's own markup goes into the request without its facet
                            // element, so the asset IDs are not carried twice.
                            str_AssetNodeXML = xpathNI_DigitalAssetNodes.Current.OuterXml;
                            int nStartIndex = str_AssetNodeXML.IndexOf("<" + str_ComponentFacetTypeName + ">");
                            // The end index is the closing tag's position plus the name length
                            // plus 3 for the characters of "</" and ">", which lands just past the
                            // closing tag. For a facet named FACET, "</FACET>" is 8 characters,
                            // that is 5 + 3. The opening tag is matched only in its bare form
                            // without attributes.
                            int nEndIndex = str_AssetNodeXML.IndexOf("</" + str_ComponentFacetTypeName + ">") + (str_ComponentFacetTypeName.Length + 3);

                            // The cut is skipped when the opening tag is not found, because
                            // IndexOf gives -1, and also when it sits at position 0.
                            if (nStartIndex > 0 && (nEndIndex - nStartIndex) > 0)
                            {
                                // Replace removes every occurrence of the cut-out facet markup
                                // within the instance XML, not only the first one.
                                str_AssetNodeXML = str_AssetNodeXML.Replace(str_AssetNodeXML.Substring(nStartIndex, nEndIndex - nStartIndex), "");
                            }

                            // The stripped instance XML is wrapped in an element named after the
                            // facet and marked TYPE='RELATION', inside this instance's
                            // DIGITALASSET entry.
                            sb_CopyAssetInputXml.Append("</DIGITALASSETID><" + str_ComponentFacetTypeName + " TYPE='RELATION'>" + str_AssetNodeXML + "</" + str_ComponentFacetTypeName + ">");
                            sb_CopyAssetInputXml.Append("</DIGITALASSET>");

                            // Deleting the processed instance is what lets the re-select below
                            // move on to the next one. It also removes that instance from the
                            // caller's document.
                            xpathNI_DigitalAssetNodes.Current.DeleteSelf();
                            //Current implementation of the xpathnodeiterator does not loop through the nested moves.  We have to do a re-select in order to loop
                            //through the final nodes that qualify the criteria as decribed above.
                            xpathNI_DigitalAssetNodes = xpathNav_WFProcess.Select(str_FacetTypePath + "/" + str_ComponentInstanceName + "[" + str_ComponentFacetTypeName + "/DIGITALASSET/DIGITALASSETID]");
                        }

                        // After all qualifying instances are gone, the facet-type container is
                        // removed as well if nothing is left under it, so the process XML is not
                        // left with an empty container.
                        xpathNav_DigitalAssetCollection = xpathNav_WFProcess.SelectSingleNode(str_FacetTypePath);
                        if (xpathNav_DigitalAssetCollection != null && !xpathNav_DigitalAssetCollection.HasChildren)
                        {
                            xpathNav_DigitalAssetCollection.DeleteSelf();
                        }

                        sb_CopyAssetInputXml.Append("</DIGITALASSETCOLLECTION>\r\n                                                    </INPUTXML>");

                        str_CopyDigitalAssetsXml = sb_CopyAssetInputXml.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Returns the CreateSectionsOnPath string when it is non-empty, and in that case no copy
        /// is attempted. Otherwise it returns whatever Section.Copy gives back. The deliverable XML
        /// must contain WORKFLOWPROCESS/WORKFLOWPROCESSID, or reading its Value throws.
        /// </summary>
        private string CopyComponentFacetDigitalAssets(string str_CopyDigitalAssetsXml, string str_DeliverableXml, string str_PrimaryKeys, string str_ProcessDefID)
        {
            string str_sSectionName = null;
            string str_FacetTypePath = null;
            string str_ComponentFacetTypeName = null;
            string str_TargetFacetID = null;
            string str_DAPath = null;
            string str_ComponentInstanceName = null;
            string str_CompleteFacetTypePath = null;
            Section sec_Section = null;
            ulong iFacetTypeInstanceID = 0;

            XPathDocument xpathDoc_Deliverables = null;
            try
            {
                xpathDoc_Deliverables = new XPathDocument(new StringReader(str_DeliverableXml));

                str_TargetFacetID = xpathDoc_Deliverables.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                // The vault path combines the target process ID and the current user. For example,
                // process 55 and user 7 give MWB Vault\55\Compoents\7.
                str_DAPath = @"MWB Vault\" + str_TargetFacetID + @"\Compoents\" + base.UserID;

                sec_Section = new Section(base.UserID, base.Language, base.TenantName);
                // CreateSectionsOnPath fills iFacetTypeInstanceID by ref. An empty or null return
                // counts as success, and that ID then becomes the target of the copy.
                str_sSectionName = sec_Section.CreateSectionsOnPath(str_DAPath, ref iFacetTypeInstanceID);
                if (string.IsNullOrEmpty(str_sSectionName))
                {
                    // Only the first and third out values are used below: the first as the
                    // component instance tag name and the third as the relation element name.
                    GetComponentFacetTypeDetails(str_ProcessDefID, str_PrimaryKeys, out str_ComponentInstanceName, out str_FacetTypePath, out str_ComponentFacetTypeName, out str_CompleteFacetTypePath);
                    // Inserts a relation element carrying the target process ID just before every
                    // closing instance tag. For example, with instance COMP, relation REL and
                    // target 55, "</COMP>" becomes "<REL TYPE='RELATION'>55</REL></COMP>".
                    str_CopyDigitalAssetsXml = str_CopyDigitalAssetsXml.Replace("</" + str_ComponentInstanceName + ">", "<" + str_ComponentFacetTypeName + " TYPE='RELATION'>" + str_TargetFacetID + "</" + str_ComponentFacetTypeName + "></" + str_ComponentInstanceName + ">");
                    // Copy receives the new section's instance ID and the edited request, with
                    // null as its second argument.
                    str_sSectionName = sec_Section.Copy(iFacetTypeInstanceID, null, str_CopyDigitalAssetsXml);
                }
                return str_sSectionName;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Keys of HT_DeliverableActivites are deliverable process IDs. After the parent-activity
        /// search, each deliverable whose subflow activity appears in str_ProjectAcivities is
        /// removed from the table in place. ReturnXML keeps the raw search result for later
        /// lookups, and the return value is the search's error XML. The table must hold at least
        /// one key: with none, the trailing-comma Remove is given index -1 and throws.
        /// </summary>
        private string GetFinalActivityListForDelete(string str_ProjectAcivities, ref Hashtable HT_DeliverableActivites, out string ReturnXML)
        {
            string m_sErrXml = null;
            IDictionaryEnumerator iEnumerate = null;
            StringBuilder sb_DeliverableActivites = null;
            string str_ActivityID = null;
            XPathDocument xDoc_DeliverableActivitiesXML = null;
            XPathNodeIterator xPI_DeliverableActivitiesXML = null;
            try
            {
                sb_DeliverableActivites = new StringBuilder(100);
                iEnumerate = HT_DeliverableActivites.GetEnumerator();
                while (iEnumerate.MoveNext())
                {
                    // Keys are joined as "a,b,c," in the hashtable's own enumeration order, which
                    // is unspecified, and the trailing comma is cut on the next line.
                    sb_DeliverableActivites.Append(iEnumerate.Key + ",");
                }

                sb_DeliverableActivites.Remove((sb_DeliverableActivites.Length - 1), 1);
                m_sErrXml = GetParentActivites(sb_DeliverableActivites.ToString(), out ReturnXML);

                // Filtering happens only when the search succeeded, returned data and a project
                // activity list was given. In every other case the table is left as it was.
                if (string.IsNullOrEmpty(m_sErrXml) && !string.IsNullOrEmpty(ReturnXML) && !string.IsNullOrEmpty(str_ProjectAcivities))
                {
                    xDoc_DeliverableActivitiesXML = new XPathDocument(new StringReader(ReturnXML));
                    xPI_DeliverableActivitiesXML = xDoc_DeliverableActivitiesXML.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    foreach (XPathNavigator navDeliverable in xPI_DeliverableActivitiesXML)
                    {
                        // Wrapping the ID in commas prevents partial matches, so ",12," is not
                        // found in ",112,". It also means str_ProjectAcivities needs leading and
                        // trailing commas for its first and last IDs to match, as in ",12,34,". A
                        // returned process without a SUBFLOWACTIVITY ID makes this Value read
                        // throw.
                        str_ActivityID = "," + navDeliverable.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value + ",";
                        if (str_ProjectAcivities.Contains(str_ActivityID))
                        {
                            // The entry is removed only when a key equals this WORKFLOWPROCESSID
                            // string. If no key matches, Remove does nothing.
                            HT_DeliverableActivites.Remove(navDeliverable.SelectSingleNode("WORKFLOWPROCESSID").Value);
                        }
                    }
                }

                return m_sErrXml;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Searches WORKFLOWPROCESS entities whose ID is in the comma-separated list, returning
        /// each process ID with the ACTIVITYID under its SUBFLOWACTIVITY relationship. The result
        /// arrives in ReturnXML as a WORKFLOWPROCESSCOLLECTION, which is the shape
        /// GetFinalActivityListForDelete and AddDeliverableParentActivities read.
        /// </summary>
        private string GetParentActivites(string str_DeliverableProcessIDs, out string ReturnXML)
        {
            string m_sErrXml = null;
            StringBuilder sb_GetParentActivitiesXML = null;
            OMInterface om_ObjectManager = null;
            try
            {
                ReturnXML = null;
                sb_GetParentActivitiesXML = new StringBuilder(500);
                // The ID list is placed as-is inside the parentheses of the IN filter, so it must
                // already be comma-separated with no trailing comma. Session attributes come from
                // the base engine, and authorization is switched off for this search.
                sb_GetParentActivitiesXML.Append("<SEARCH>\r\n                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n                                        <SESSIONINFO SessionID='" + base.SessionID.ToString() + "' Language='" + base.Language + "' TenantName='" + base.TenantName + "' UserID='" + base.UserID.ToString() + "'/><TARGETENTITY>\r\n                                             <SELECTLIST>\r\n\t\t                                        <EXPRESSION>\r\n\t\t\t                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                        </EXPRESSION>\r\n                                            </SELECTLIST>\r\n                                            <FILTERLIST>\r\n                                                    <FILTER>\r\n                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n                                                        <OPERATOR>IN</OPERATOR>\r\n                                                        <EXPRESSIONVALUE>(" + str_DeliverableProcessIDs + ")</EXPRESSIONVALUE>\r\n                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                    </FILTER>\r\n                                            </FILTERLIST>\r\n                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>\r\n                                                <SELECTLIST>\r\n\t                                                <EXPRESSION>\r\n\t\t                                                <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t                                                <ALIAS>ACTIVITYID</ALIAS>\r\n\t                                                </EXPRESSION>\t\t                                            \r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n                                        </TARGETENTITY>\r\n                                    </SEARCH>");
                om_ObjectManager = new OMInterface(base.UserID, base.Language, base.TenantName);
                // GetHierarchialData returns error XML and fills ReturnXML by ref, and both are
                // passed straight back to the caller.
                m_sErrXml = om_ObjectManager.GetHierarchialData(sb_GetParentActivitiesXML.ToString(), ref ReturnXML);

                return m_sErrXml;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Loads the project's activities and transitions in one search. Then, for each activity in
        /// the comma-separated str_ProjectAcivities, it collects the nearest surviving successors
        /// into ActivityInfoObj. The same full list doubles as the deleted set used by the
        /// recursion, so the comma-wrapping rule applies there too.
        /// </summary>
        private string GetSuccessorsForActivities(string ProjectID, string str_ProjectAcivities, ref List<ActivityInfo> ActivityInfoObj)
        {
            string m_sErrXml = null;
            StringBuilder sb_ActivitiesXML = null;
            string[] strA_ProjectActivities = null;
            string str_OutputXml = null;
            OMInterface om_ObjectManager = null;
            XPathDocument xpathDoc_ActivityTransition = null;
            XPathNavigator navProcessActivities = null;
            XPathNavigator navActivityTransitions = null;
            try
            {
                sb_ActivitiesXML = new StringBuilder(500);
                om_ObjectManager = new OMInterface(base.UserID, base.Language, base.TenantName);
                // Transitions come back nested as PROCESS_TRANSITION/TRANSITION, with FROMACTIVITY
                // and TOACTIVITY relationships each holding an ACTIVITYID. This is the layout the
                // transition XPath in FindSuccessorsOfActivity expects.
                sb_ActivitiesXML.Append("<SEARCH>\r\n                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n                                        <SESSIONINFO SessionID='" + base.SessionID.ToString() + "' Language='" + base.Language + "' TenantName='" + base.TenantName + "' UserID='" + base.UserID.ToString() + "'/><TARGETENTITY>\r\n                                             <SELECTLIST>\r\n\t\t                                        <EXPRESSION>\r\n\t\t\t                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                        </EXPRESSION>\r\n                                            </SELECTLIST>\r\n                                            <FILTERLIST>\r\n                                                    <FILTER>\r\n                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n                                                        <OPERATOR>EQUALTO</OPERATOR>\r\n                                                        <EXPRESSIONVALUE>" + ProjectID + "</EXPRESSIONVALUE>\r\n                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                    </FILTER>\r\n                                            </FILTERLIST>\r\n                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>\r\n                                                <SELECTLIST>\r\n\t                                                <EXPRESSION>\r\n\t\t                                                <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t                                                <ALIAS>ACTIVITYID</ALIAS>\r\n\t                                                </EXPRESSION>\t\r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>\r\n                                                <SELECTLIST>\r\n\t                                                <EXPRESSION>\r\n\t\t                                                <FIELDNAME>TRANSITIONID</FIELDNAME>\r\n\t\t                                                <ALIAS>TRANSITIONID</ALIAS>\r\n\t                                                </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                                <RELATIONSHIP NAME='FROMACTIVITY'>\r\n                                                    <SELECTLIST>\r\n\t                                                    <EXPRESSION>\r\n\t\t                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t                                                    <ALIAS>ACTIVITYID</ALIAS>\r\n\t                                                    </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                </RELATIONSHIP>\r\n                                                <RELATIONSHIP NAME='TOACTIVITY'>\r\n                                                    <SELECTLIST>\r\n\t                                                    <EXPRESSION>\r\n\t\t                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t                                                    <ALIAS>ACTIVITYID</ALIAS>\r\n\t                                                    </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                </RELATIONSHIP>                                                 \r\n                                            </RELATIONSHIP>\r\n                                        </TARGETENTITY>\r\n                                    </SEARCH>");
                
                m_sErrXml = om_ObjectManager.GetHierarchialData(sb_ActivitiesXML.ToString(), ref str_OutputXml);
                if (string.IsNullOrEmpty(m_sErrXml) && !string.IsNullOrEmpty(str_OutputXml))
                {
                    xpathDoc_ActivityTransition = new XPathDocument(new StringReader(str_OutputXml));
                    navProcessActivities = xpathDoc_ActivityTransition.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY");
                    // Transitions are read from the first WORKFLOWPROCESS only. The project filter
                    // uses EQUALTO, so a single process is expected.
                    navActivityTransitions = xpathDoc_ActivityTransition.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_TRANSITION");
                    // Splitting a comma-wrapped list such as ",12,34," also yields empty strings
                    // at both ends. These are passed to the successor search like any other ID.
                    strA_ProjectActivities = str_ProjectAcivities.Split(',');
                    foreach (string ActivityID in strA_ProjectActivities)
                    {
                        // Each activity starts with a fresh visited set through the four-argument
                        // overload, so a successor shared by two deleted activities is walked once
                        // for each. The List.Contains check, which relies on ActivityInfo's
                        // equality, is what keeps it from being added twice.
                        FindSuccessorsOfActivity(ActivityID, navActivityTransitions, str_ProjectAcivities, ref ActivityInfoObj);
                    }
                }
                return m_sErrXml;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Starts the recursive walk for one activity with an empty visited set.
        /// </summary>
        private void FindSuccessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, string str_DeletedActivityIDs, ref List<ActivityInfo> SuccessorActivityInfo)
        {
            FindSuccessorsOfActivity(str_ActivityID, nav_ProcessTransition, str_DeletedActivityIDs, ref SuccessorActivityInfo, new HashSet<string>());
        }

        /// <summary>
        /// Walks the outgoing transitions of str_ActivityID. Targets not in the deleted list are
        /// added as successors, while deleted targets are followed further only when every target
        /// of this activity is deleted. For example, with deleted ",A,B,": if A leads to B and C,
        /// then C is added and B is not followed. If A leads only to B and B leads to D, then B is
        /// followed and D is added.
        /// </summary>
        private void FindSuccessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, string str_DeletedActivityIDs, ref List<ActivityInfo> SuccessorActivityInfo, HashSet<string> visitedActivityIDs)
        {
            XPathNodeIterator nodesTransition = null;
            ActivityInfo tempActivityInfo = null;
            bool bool_CheckForActivities = false;
            StringBuilder sb_DeletedActivityIDs = null;
            string str_CheckActivityID = null;
            try
            {
                // HashSet.Add returns false for an ID already seen in this walk. This stops a
                // cycle such as A to B to A from recursing forever.
                if (!visitedActivityIDs.Add(str_ActivityID))
                    return;
                sb_DeletedActivityIDs = new StringBuilder(100);
                // Selects the TOACTIVITY IDs of every transition whose FROMACTIVITY matches,
                // relative to the PROCESS_TRANSITION node.
                nodesTransition = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/TOACTIVITY/ACTIVITY/ACTIVITYID");
                if (nodesTransition.Count > 0)
                {
                    // Computed once per activity. A mix of deleted and surviving targets therefore
                    // blocks recursion into all of the deleted ones.
                    bool_CheckForActivities = CheckForActivities(nodesTransition, str_DeletedActivityIDs);
                    foreach (XPathNavigator navActivityID in nodesTransition)
                    {
                        str_CheckActivityID = "," + navActivityID.Value + ",";
                        if (!str_DeletedActivityIDs.Contains(str_CheckActivityID))
                        {
                            // Successors are added with the second value "1", the same value
                            // AddDeliverableParentActivities uses.
                            tempActivityInfo = new ActivityInfo(navActivityID.Value, "1");
                            if (!SuccessorActivityInfo.Contains(tempActivityInfo))
                            {
                                SuccessorActivityInfo.Add(tempActivityInfo);
                            }
                        }
                        else if (bool_CheckForActivities)
                        {
                            // The recursion passes the same visited set and deleted list down, so
                            // the all-targets-deleted rule is applied again at each level.
                            FindSuccessorsOfActivity(navActivityID.Value, nav_ProcessTransition, str_DeletedActivityIDs, ref SuccessorActivityInfo, visitedActivityIDs);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Returns true only when every node in the iterator has a comma-wrapped ID present in the
        /// deleted list, and stops at the first surviving ID. An iterator with no nodes would yield
        /// true, but the caller only calls this when Count is positive.
        /// </summary>
        private bool CheckForActivities(XPathNodeIterator iter_ActivityIDNodes, string str_DeletedActivityIDs)
        {
            string str_CheckActivityID = null;

            try
            {
                foreach (XPathNavigator navActivityID in iter_ActivityIDNodes)
                {
                    str_CheckActivityID = "," + navActivityID.Value + ",";
                    if (!str_DeletedActivityIDs.Contains(str_CheckActivityID))
                        return false;
                }

                return true;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Adds the SUBFLOWACTIVITY activity of each deliverable still keyed in the table, read
        /// from a WORKFLOWPROCESSCOLLECTION like the one GetParentActivites returns. Nothing
        /// happens when the XML is null or empty, and deliverables with no match in it are skipped.
        /// </summary>
        private void AddDeliverableParentActivities(Hashtable HT_DeliverableActivities, string DeliverableProcessXML, ref List<ActivityInfo> ActivityInfoObj)
        {
            IDictionaryEnumerator iEnumerate = null;
            XPathDocument xpathDoc_DeliverableXML = null;
            XPathNavigator nav_DeliverableActivityID = null;
            ActivityInfo tempActivityInfo = null;
            try
            {
                if (!string.IsNullOrEmpty(DeliverableProcessXML))
                {
                    xpathDoc_DeliverableXML = new XPathDocument(new StringReader(DeliverableProcessXML));
                    iEnumerate = HT_DeliverableActivities.GetEnumerator();
                    while (iEnumerate.MoveNext())
                    {
                        // The key is inserted without quotes, so XPath compares WORKFLOWPROCESSID
                        // as a number and keys are expected to be numeric. For example, key 42
                        // matches an ID text of "42" or "042" alike.
                        nav_DeliverableActivityID = xpathDoc_DeliverableXML.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID =" + iEnumerate.Key.ToString() + "]/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID");
                        if (nav_DeliverableActivityID != null)
                        {
                            tempActivityInfo = new ActivityInfo(nav_DeliverableActivityID.Value, "1");
                            if (!ActivityInfoObj.Contains(tempActivityInfo))
                            {
                                ActivityInfoObj.Add(tempActivityInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// strA_SolutionConfig is read as two parallel rows, with names in [0] and values in [1].
        /// CANCELAPPROVALIFREJECTED is matched case-insensitively, and if it appears more than once
        /// the last match wins. TRUE in any case gives "1" and anything else "0". With no matching
        /// name, str_IsReject stays null and each activity gets an empty CANCELAPPROVALIFREJECTED
        /// element.
        /// </summary>
        private string GetRouteActivityInputXML(XmlNode SubProcessNode, string[][] strA_SolutionConfig)
        {
            StringBuilder sb_UpdateActInputXML = null;
            XmlNodeList processActivityNodes = null;
            string str_IsReject = null;
            int index;
            try
            {
                for (index = 0; index < strA_SolutionConfig[0].Length; index++)
                {
                    if (strA_SolutionConfig[0][index].ToString().ToUpper() == "CANCELAPPROVALIFREJECTED")
                    {
                        if (strA_SolutionConfig[1][index].ToUpper() == "TRUE")
                        {
                            str_IsReject = "1";
                        }
                        else
                        {
                            str_IsReject = "0";
                        }
                    }
                }
                sb_UpdateActInputXML = new StringBuilder(100);
                sb_UpdateActInputXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");
                // In XPath, != against a missing child is false. So an activity lacking a
                // STARTACTIVITY or ENDACTIVITY element is left out, as are the start and end
                // activities themselves.
                processActivityNodes = SubProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY != 'True' and ENDACTIVITY != 'True']");
                foreach (XmlNode processActNode in processActivityNodes)
                {
                    // Each kept activity needs ACTIVITYID and
                    // ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID children, or
                    // InnerText on a null node throws. The cancel flag is the same for every
                    // activity.
                    sb_UpdateActInputXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                            <ACTIVITYID>" + processActNode.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID>   \r\n" +
                                                "                                            <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n\t\t\t                                    <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n" +
                                                "                                                    <ACTIVITYINFORMATIONID>" + processActNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText + "</ACTIVITYINFORMATIONID>\r\n" +
                                                "                                                    <CANCELAPPROVALIFREJECTED>" + str_IsReject + "</CANCELAPPROVALIFREJECTED>\r\n" +
                                                "                                                </ACTIVITYINFORMATION>\r\n                                        </ACTIVITY_INFORMATION>\r\n                                    </ACTIVITY>");
                }

                sb_UpdateActInputXML.Append("</PROCESS_ACTIVITY>");

                return sb_UpdateActInputXML.ToString();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Returns the result of GetProcessDefinitionByID, where null means the definition was
        /// read. The UPDATEDATA request in str_InputXML is built either way, but only a null result
        /// can supply the ResponseBreadCrumbs transition name. The return value therefore tells
        /// whether the request was built with the definition's data.
        /// </summary>
        private string CreateDefaultActivity(XmlNode WFProcessNode, string str_DMID, out string str_InputXML)
        {
            bool bool_IsTrackingProcess = false;
            string str_SubCategory = null;
            string str_changeTransitionName = null;
            string str_processdefinitionID = null;
            string str_packagedefinitionID = null;
            ProcessManagerInterfaceClass objPM = null;
            StringBuilder sb_CreateActivityInputXML = null;
            string strChangeActivityID = null;
            string str_ErrorXml = null;
            string str_WFProcessInformation = null;
            str_InputXML = null;
            XPathDocument xpathDoc_TransitionChange = null;
            XPathNavigator xpathNav_TransitionChange = null;
            string strChangeActivityActName = null;

            try
            {

                objPM = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                sb_CreateActivityInputXML = new StringBuilder(100);

                // WFProcessNode must carry the workflow information and process information
                // children read here, or InnerText on a missing node throws. The sub-category
                // counts as tracking when it equals TRACKING in any case.
                str_SubCategory = WFProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").InnerText;
                bool_IsTrackingProcess = (str_SubCategory.ToUpper() == "TRACKING") ? true : false;
                OMInterface om_ObjectManager = new OMInterface(base.UserID, base.Language, base.TenantName);
                str_processdefinitionID = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                str_packagedefinitionID = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
                // The package definition ID must parse as an unsigned 64-bit number, or
                // Convert.ToUInt64 throws. The process definition XML comes back through the out
                // parameter.
                strChangeActivityActName = objPM.GetProcessDefinitionByID(Convert.ToUInt64(str_packagedefinitionID), str_processdefinitionID, out str_WFProcessInformation);

                if (strChangeActivityActName == null)
                {
                    xpathDoc_TransitionChange = new XPathDocument(new StringReader(str_WFProcessInformation));
                    xpathNav_TransitionChange = xpathDoc_TransitionChange.CreateNavigator();
                    xpathNav_TransitionChange = xpathNav_TransitionChange.SelectSingleNode("WORKFLOWPROCESS");

                    // ResponseBreadCrumbs is optional. Without it, str_changeTransitionName stays
                    // null and is passed on to PrepareActivityXMLForTI as null.
                    if (xpathNav_TransitionChange.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']") != null)
                    {
                        str_changeTransitionName = xpathNav_TransitionChange.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']").SelectSingleNode("VALUE").Value;
                    }
                }

                // PrepareActivityXMLForTI produces two fragments. The first goes inside
                // PROCESS_ACTIVITY and the second follows it inside WORKFLOWPROCESS, both
                // unchanged.
                PrepareActivityXMLForTI(WFProcessNode, bool_IsTrackingProcess, str_DMID, str_changeTransitionName, out strChangeActivityID, out str_ErrorXml);
                sb_CreateActivityInputXML.AppendFormat("<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>\r\n" +
                                "                                            <PROCESS_ACTIVITY TYPE='RELATION'>{1}</PROCESS_ACTIVITY>{2}</WORKFLOWPROCESS>",
                                                                            WFProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText, strChangeActivityID, str_ErrorXml);

                // The fragment is wrapped as an ENTITY UPDATEDATA operation for the caller to run;
                // nothing is saved in this method.
                str_InputXML = "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'>" + sb_CreateActivityInputXML.ToString() + "</PARAM></OPERATION>";

                return strChangeActivityActName;
            }
            catch (Exception err)
            {
                throw err;
            }

        }

        /// <summary>
        /// Acts only when the activity information has a STARTMODE of AUTOMATIC in any case;
        /// otherwise it returns null without calling the object manager. The new mode is MANUAL
        /// when neither flag is set and AUTOMANUAL when either is, so AUTOMATIC with
        /// bool_UpdateProject true becomes AUTOMANUAL. There is no try block here, so exceptions
        /// reach the caller directly.
        /// </summary>
        private string UpdateParentActivityStartMode(XPathNavigator xp_nav_ActivityInfo, bool bool_UpdateProject, bool bool_UpdateDeliverable)
        {
            string str_ErrorXml = null;
            StringBuilder sb_UpdateParentAct = null;
            string str_OutputXml = null;
            OMInterface om_ObjectManager = null;
            if (xp_nav_ActivityInfo.SelectSingleNode("STARTMODE") != null &&
                xp_nav_ActivityInfo.SelectSingleNode("STARTMODE").Value.ToUpper() == "AUTOMATIC")
            {
                sb_UpdateParentAct = new StringBuilder(50);
                // ACTIVITYINFORMATIONID must be present under the navigator, or reading its Value
                // throws.
                sb_UpdateParentAct.Append("<INPUTXML>\r\n                                        <OPERATION>\r\n                                            <OBJECTNAME>FACET</OBJECTNAME>\r\n                                            <METHOD>UPDATE</METHOD>\r\n" +
                                                                "                                            <PARAM Name='INPUTXML'>                                                    \r\n                " +
                                                                "                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    " +
                                                                "<ACTIVITYINFORMATIONID>" + xp_nav_ActivityInfo.SelectSingleNode("ACTIVITYINFORMATIONID").Value + "</ACTIVITYINFORMATIONID>");
                if (!bool_UpdateProject && !bool_UpdateDeliverable)
                {
                    sb_UpdateParentAct.Append("<STARTMODE>MANUAL</STARTMODE>");
                }
                else
                {
                    sb_UpdateParentAct.Append("<STARTMODE>AUTOMANUAL</STARTMODE>");
                }
                sb_UpdateParentAct.Append("</ACTIVITYINFORMATION>\r\n                                            </PARAM>\r\n                                        </OPERATION>\r\n                                      </INPUTXML>");

                om_ObjectManager = new OMInterface(base.UserID, base.Language, base.TenantName);
                str_OutputXml = sb_UpdateParentAct.ToString();

                // Execute takes the request by ref and returns error XML, which is handed back.
                // Whatever the call leaves in str_OutputXml is not read.
                str_ErrorXml = om_ObjectManager.Execute(ref str_OutputXml);
                return str_ErrorXml;
            }

            return str_ErrorXml;
        }

        /// <summary>
        /// Returns the tenant's CONFIGURATION/APPROVALSETTINGS/PDFPROCESSOR text exactly as stored,
        /// or an empty string when that node is missing or blank.
        /// </summary>
        private string GetAnnotationSettings()
        {   
            XmlNode tenantSettingNode = null;
            string str_PdfProcesser = "";

            // retrieve tenant settings
            ALCommon.GetTenantSettingNode(base.TenantName, "CONFIGURATION/APPROVALSETTINGS/PDFPROCESSOR", ref tenantSettingNode);

            // check response is not empty nor null
            if (tenantSettingNode != null && !String.IsNullOrEmpty(tenantSettingNode.InnerText))
            {
                // store the pdf processer value 
                str_PdfProcesser = tenantSettingNode.InnerText;
            }

            return str_PdfProcesser;
        }

        /// <summary>
        /// Builds the same PROCESS_ACTIVITY update as the array overload, but looks
        /// CANCELAPPROVALIFREJECTED up by exact key in the table. It starts at "0", so a missing
        /// key yields 0 rather than an empty element. The value's ToString is compared
        /// case-insensitively with TRUE, so a boolean true gives "True" and therefore "1".
        /// </summary>
        private string GetRouteActivityInputXML(XmlNode SubProcessNode, Hashtable HT_SolutionConfig)
        {
            StringBuilder sb_UpdateActInputXML = null;
            XmlNodeList processActivityNodes = null;
            string str_IsReject = "0";
          
            try
            {
                if (HT_SolutionConfig["CANCELAPPROVALIFREJECTED"] != null)
                {
                    str_IsReject = HT_SolutionConfig["CANCELAPPROVALIFREJECTED"].ToString().ToUpper() == "TRUE" ? "1" : "0";
                }

                sb_UpdateActInputXML = new StringBuilder(100);
                sb_UpdateActInputXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");
                // As in the array overload, activities missing a STARTACTIVITY or ENDACTIVITY
                // child are excluded along with the start and end activities.
                processActivityNodes = SubProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY != 'True' and ENDACTIVITY != 'True']");
                foreach (XmlNode processActNode in processActivityNodes)
                {
                    sb_UpdateActInputXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                            <ACTIVITYID>" + processActNode.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID>   \r\n" +
                                                "                                            <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n\t\t\t                                    <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n" +
                                                "                                                    <ACTIVITYINFORMATIONID>" + processActNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText + "</ACTIVITYINFORMATIONID>\r\n" +
                                                "                                                    <CANCELAPPROVALIFREJECTED>" + str_IsReject + "</CANCELAPPROVALIFREJECTED>\r\n" +
                                                "                                                </ACTIVITYINFORMATION>\r\n                                        </ACTIVITY_INFORMATION>\r\n                                    </ACTIVITY>");
                }

                sb_UpdateActInputXML.Append("</PROCESS_ACTIVITY>");

                return sb_UpdateActInputXML.ToString();
            }
            catch (Exception err)
            {
                throw err;
            }
        }



        /// <summary>
        /// Builds a four-parameter collection. ProjectList, DeliverableList and TaskList all
        /// receive the same IdList, because {0} appears three times, and FETCHFOR receives
        /// FetchFor. Both values are inserted as raw text, so any markup characters in them become
        /// part of the XML.
        /// </summary>
        private string GetParameterForStoredProcedure(string IdList, string FetchFor)
        {

            StringBuilder sb_ParameterForSp = null;

            sb_ParameterForSp = new StringBuilder(50);
            sb_ParameterForSp.AppendFormat("<PARAMETERCOLLECTION>\r\n                                                    <PARAMETER>\r\n                                                        <NAME>ProjectList</NAME>\r\n                                                        <TYPE>STRING</TYPE>\r\n                                                        <VALUE>{0}</VALUE>\r\n                                                    </PARAMETER>\r\n" +
            "                                                    <PARAMETER>\r\n                                                        <NAME>DeliverableList</NAME>\r\n                                                        <TYPE>STRING</TYPE>\r\n                                                        <VALUE>{0}</VALUE>\r\n                                                    </PARAMETER>\r\n" +
            "                                                    <PARAMETER>\r\n                                                        <NAME>TaskList</NAME>\r\n                                                        <TYPE>STRING</TYPE>\r\n                                                        <VALUE>{0}</VALUE>\r\n                                                    </PARAMETER>\r\n" +
            "                                                    <PARAMETER>\r\n                                                        <NAME>FETCHFOR</NAME>\r\n                                                        <TYPE>STRING</TYPE>\r\n                                                        <VALUE>{1}</VALUE>\r\n                                                    </PARAMETER>\r\n" +
           "                                                </PARAMETERCOLLECTION>", IdList, FetchFor);
            return sb_ParameterForSp.ToString();
        }


    }
}
