/*
 * Prepares the XML for copying a Brief and handles events raised for the marketing workbench.
 * GetRelatedFacetsForBriefType and GetRelatedFacetsForDeliverables walk the facets configured on
 * the brief type and on each deliverable's process type. For each facet,
 * GetSearchXMLandPrimaryKeys builds a RELATIONSHIP search fragment and appends $ALSEP$/$AL$
 * delimited entries to a primary-key string that is passed by ref through all of them.
 * MeargeRelatedFacetsWithBriefXML takes facet return XML, a string in that primary-key format and
 * extra relationship XML, and folds the related data into the brief. It also resets copy fields,
 * marks copied links with TYPE='RELATION', strips primary keys through RemovePrimaryKeys and
 * deletes every BINDERID. ProcessEvent routes an event type and its listed actions to handler
 * methods, and asks CheckMAAssociation before sending the project-complete notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

/// <summary> Importing the System.Xml namespaces. </summary>
using System.Xml;
using System.Xml.XPath;

/// <summary> Importing the framework namespaces. </summary>
using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.AuditsEngine;
using System.Xml.Linq;
using System.IO;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>	This class contains methods to handle events under Marketing Workbench. </summary>
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Methods

        #region Private Methods

        /// -----------------------------------------------------------------------------
        /// <summary> This function merges the Facets related to a Brief's Deliverable to the Brief XML. </summary>
        /// <param name="xml_BriefReturnXML"> A string parameter holding the XML to be updated with the related Brief Facets Data. </param>
        /// <param name="str_AdditionalRelationship"> A string holding the additional related facets in a Brief Type that are not a part of the Deliverables. </param>
        /// <param name="xml_BriefFacetReturnXML"> An XML string holding the details of the Deliverable related Facets. </param>
        /// <param name="str_PrimaryKeys"> A string holding the information for the related Deliverable's primary keys that
        /// need to be cleared while submission (in all cases except Deliverable Copy), in the format 
        /// - $ALSEP${Table/Entity Name}$AL${Entity Primary Key Value}$AL${Relationship name if it is a Brief Facet}$AL${Facet relationship field name} 
        /// </param>
        /// -----------------------------------------------------------------------------
        private void MeargeRelatedFacetsWithBriefXML(ref string xml_BriefReturnXML, string str_AdditionalRelationship, string xml_BriefFacetReturnXML, string str_PrimaryKeys)
        {
            // The node variables are looked up again after each InnerXml assignment below, because
            // assigning InnerXml re-parses the text and replaces every child node, which detaches
            // any node reference taken earlier.
            XmlDocument xdoc_BriefXML = null;
            XmlNode xn_BriefNode = null;
            XmlNode xn_WorkFlowNode = null;
            XmlNode xn_FSNode = null;
            XmlNode xn_TitleNode = null;
            XmlNode xn_StatusNode = null;
            XmlNode xn_StartDateNode = null;
            XmlNode xn_DueDateNode = null;
            XmlNode xn_TempNode = null;
            XmlNodeList xn_FileNodeList = null;
            XmlNodeList xn_WFNodeList = null;
            XPathDocument xpathdocFacetReturn = null;
            XPathNavigator nav_BriefFacetReturn = null;
            XPathNavigator nav_BriefAssociateNode = null;
            XPathNavigator nav_WorkflowNode = null;
            XPathNodeIterator xmNodeItr = null;
            XPathNodeIterator xmChildNodeItr = null;
            XPathNavigator nav_Temp = null;
            string str_WFPDefID = null;
            string str_WFPath = null;
            string str_Temp = null;
            string str_PrimaryKey = null;
            StringBuilder str_StartDate = null;
            DateTime dt_DueDate;
            string[] strPrimaries = null;
            string[] strPrimaryKeyFacets = null;
            // Entries in str_PrimaryKeys are separated by $ALSEP$ and the fields inside an entry
            // by $AL$. For example, "BRIEF$AL$42$AL$REL_A$AL$7" splits into the fields BRIEF, 42,
            // REL_A and 7.
            string[] strPrimarySplit = new string[] { "$ALSEP$" };
            string[] strPrimaryKeySplit = new string[] { "$AL$" };
            StringBuilder builder = null;
            // Holds the ObjectName placeholder value that the localization lookup substitutes into
            // the CopyOf_Object resource text.
            StringDictionary objReplace = new StringDictionary();

            try
            {
                // The brief is loaded into an editable XmlDocument, while the facet return XML is
                // only read, so a read-only XPathDocument is enough for it. Both inputs must
                // contain BRIEFCOLLECTION/BRIEF. If that node is missing, the null node makes the
                // first use below throw, and the catch rethrows the exception.
                xdoc_BriefXML = new XmlDocument();
                xdoc_BriefXML.LoadXml(xml_BriefReturnXML);
                xn_BriefNode = xdoc_BriefXML.SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                // The facet return navigator is the source for asset references, attachments and
                // relationship nodes copied into the brief below.
                xpathdocFacetReturn = new XPathDocument(new StringReader(xml_BriefFacetReturnXML));
                nav_BriefFacetReturn = xpathdocFacetReturn.CreateNavigator().SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                builder = new StringBuilder(50);

                // Each DIGITALASSETID found in the facet return becomes its own
                // BRIEF_ASSETREFERENCES element marked as a relation. For example, IDs 5 and 9
                // give two such elements, holding 5 and 9.
                xmNodeItr = nav_BriefFacetReturn.Select("BRIEF_ASSETREFERENCES/DIGITALASSET/DIGITALASSETID");
                foreach (XPathNavigator navigator in xmNodeItr)
                {
                    builder.AppendFormat("<BRIEF_ASSETREFERENCES TYPE='RELATION'>{0}</BRIEF_ASSETREFERENCES>", navigator.InnerXml);
                }
                // Appending the builder's text to InnerXml re-parses the whole brief body with the
                // new reference elements at the end.
                xn_BriefNode.InnerXml += builder;

                // The brief's attachment file system is emptied and refilled from the facet
                // return. If the facet return has no such file system, the brief keeps an empty
                // FILESYSTEM element.
                xn_FSNode = xn_BriefNode.SelectSingleNode("FILESYSTEM[BINDER/FIELDNAME = 'ATTACHMENTS']");
                if (xn_FSNode != null)
                {
                    // RemoveAll drops the node's attributes as well as its children, so only the
                    // inner content copied next survives.
                    xn_FSNode.RemoveAll();
                    nav_Temp = nav_BriefFacetReturn.SelectSingleNode("FILESYSTEM[BINDER/FIELDNAME = 'ATTACHMENTS']");
                    if (nav_Temp != null)
                    {
                        xn_FSNode.InnerXml = nav_Temp.InnerXml;
                        // BINDERID values under each FILE are removed from the copied attachments.
                        // The final pass at the end of the method removes any that remain anywhere
                        // in the brief.
                        xn_FileNodeList = xn_FSNode.SelectNodes("BINDER/FILE/BINDERID");
                        foreach (XmlNode xn_FileNode in xn_FileNodeList)
                        {
                            xn_FileNode.ParentNode.RemoveChild(xn_FileNode);
                        }
                    }
                }

                // The copy's title is produced from the localized CopyOf_Object resource, with the
                // original title passed in as ObjectName.
                xn_TitleNode = xn_BriefNode.SelectSingleNode("TITLE");
                if (xn_TitleNode != null)
                {
                    objReplace.Add("ObjectName", xn_TitleNode.InnerText);
                    xn_TitleNode.InnerText = Localization.GetStringByPath("ALResource", this.TenantName, this.Language, "CopyOf_Object", objReplace);
                }

                // The copied brief always starts in the Draft status, whatever the source brief's
                // status was.
                xn_StatusNode = xn_BriefNode.SelectSingleNode("STATUS");
                if (xn_StatusNode != null)
                {
                    xn_StatusNode.InnerText = "Draft";
                }

                // STARTDATE is rebuilt as YEAR, MONTH and DAY children from the server's local
                // date, without zero padding. For example, 5 March gives
                // <MONTH>3</MONTH><DAY>5</DAY>.
                xn_StartDateNode = xn_BriefNode.SelectSingleNode("STARTDATE");
                if (xn_StartDateNode != null)
                {
                    str_StartDate = new StringBuilder(100);
                    // Assigning InnerXml replaces the old children but keeps any attributes on
                    // STARTDATE, unlike DUEDATE below, which is cleared with RemoveAll first.
                    str_StartDate.Append("<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>" + "<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH><DAY>" + DateTime.Now.Day.ToString() + "</DAY>");
                    xn_StartDateNode.InnerXml = str_StartDate.ToString();
                }

                // The due date is set 30 days after now, so a copy made on the 20th of a 31-day
                // month is due on the 19th of the next month. This step creates its own
                // str_StartDate builder, so it does not depend on a STARTDATE node.
                xn_DueDateNode = xn_BriefNode.SelectSingleNode("DUEDATE");
                if (xn_DueDateNode != null)
                {
                    // RemoveAll clears both the attributes and the children of DUEDATE before the
                    // new date parts are written into it.
                    xn_DueDateNode.RemoveAll();
                    dt_DueDate = new DateTime();

                    dt_DueDate = DateTime.Now.AddDays(30);
                    str_StartDate = new StringBuilder(100);
                    str_StartDate.Append("<YEAR>" + dt_DueDate.Year.ToString() + "</YEAR>" + "<MONTH>" + dt_DueDate.Month.ToString() + "</MONTH><DAY>" + dt_DueDate.Day.ToString() + "</DAY>");
                    xn_DueDateNode.InnerXml = str_StartDate.ToString();
                }

                // The initiator of the copy becomes the current engine user, stored as a relation
                // value. Clearing the node first also removes any nested content that the source
                // brief held there.
                xn_TempNode = xn_BriefNode.SelectSingleNode("BRIEFINITIATOR");
                if (xn_TempNode != null)
                {
                    xn_TempNode.RemoveAll();
                    xn_TempNode.InnerText = this.UserID.ToString();
                    ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                }

                // SelectSingleNode marks only the first BRIEF_DELIVERABLE, while the loop that
                // follows covers every WORKFLOWPROCESS under any of the deliverables.
                xn_TempNode = xn_BriefNode.SelectSingleNode("BRIEF_DELIVERABLE");
                if (xn_TempNode != null)
                {
                    ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                }

                // Within each deliverable process, the process information and workflow
                // information links are marked as relations, so the copy points at the existing
                // records.
                xn_WFNodeList = xn_BriefNode.SelectNodes("BRIEF_DELIVERABLE/WORKFLOWPROCESS");
                foreach (XmlNode xn_WFNode in xn_WFNodeList)
                {
                    xn_TempNode = xn_WFNode.SelectSingleNode("PROCESS_INFORMATION");
                    if (xn_TempNode != null)
                    {
                        ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                    }

                    xn_TempNode = xn_WFNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION");
                    if (xn_TempNode != null)
                    {
                        ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                    }
                }

                // Check whether the incoming additional relationship xml contains any value.
                if (!string.IsNullOrEmpty(str_AdditionalRelationship))
                {
                    // The extra relationship text is appended as raw markup. It must therefore be
                    // a well-formed fragment, or setting InnerXml throws an XmlException.
                    xn_BriefNode.InnerXml += str_AdditionalRelationship;
                }

                // Process-level data is matched between the two documents by WORKFLOWPROCESSID.
                // Each facet return process must have that child, or the .InnerXml call on the
                // missing node throws.
                builder = new StringBuilder(50);
                xmNodeItr = nav_BriefFacetReturn.Select("BRIEF_DELIVERABLE/WORKFLOWPROCESS");
                foreach (XPathNavigator nav_WorkFlowProcessNode in xmNodeItr)
                {
                    str_WFPath = nav_WorkFlowProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerXml;
                    xmChildNodeItr = nav_WorkFlowProcessNode.Select("PROCESS_ASSETREFERENCES/DIGITALASSET/DIGITALASSETID");
                    // The attachment file system is read once per process, before its asset
                    // references are collected.
                    nav_Temp = nav_WorkFlowProcessNode.SelectSingleNode("FILESYSTEM[BINDER/FIELDNAME = 'ATTACHMENTS']");
                    foreach (XPathNavigator navigator1 in xmChildNodeItr)
                    {
                        builder.AppendFormat("<PROCESS_ASSETREFERENCES TYPE='RELATION'>{0}</PROCESS_ASSETREFERENCES>", navigator1.InnerXml);
                    }
                    // The process ID is placed inside an XPath string literal to find the same
                    // process in the brief. When no process matches, that process's collected
                    // references and attachments are dropped.
                    xn_WorkFlowNode = xn_BriefNode.SelectSingleNode("BRIEF_DELIVERABLE/WORKFLOWPROCESS[WORKFLOWPROCESSID ='" + str_WFPath + "']");
                    if (xn_WorkFlowNode != null)
                    {
                        xn_WorkFlowNode.InnerXml += builder;
                        if (nav_Temp != null)
                        {
                            // Unlike the brief-level attachments, the whole FILESYSTEM element
                            // (OuterXml) is appended here, so a process can end up with both its
                            // original FILESYSTEM and the copied one.
                            xn_WorkFlowNode.InnerXml += nav_Temp.OuterXml;

                            // BINDERID nodes are removed from every FILESYSTEM in this process,
                            // which includes one that was already present before the append.
                            xn_FileNodeList = xn_WorkFlowNode.SelectNodes("FILESYSTEM/BINDER/FILE/BINDERID");
                            foreach (XmlNode xn_FileNode in xn_FileNodeList)
                            {
                                xn_FileNode.ParentNode.RemoveChild(xn_FileNode);
                            }
                        }
                    }
                    // The builder is emptied at the end of each iteration so that one process's
                    // asset references are never appended to the next process.
                    builder.Remove(0, builder.Length);
                }

                // Each primary-key entry decides which part of the brief gets related data
                // attached and where RemovePrimaryKeys runs. The first field picks the branch,
                // compared without regard to case.
                if (!string.IsNullOrEmpty(str_PrimaryKeys))
                {
                    foreach (string strPrimarySplit1 in str_PrimaryKeys.Split(strPrimarySplit, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // RemoveEmptyEntries drops empty fields, so an entry with an empty field
                        // shifts the later fields left. Every branch reads index 3, so each entry
                        // needs at least four non-empty fields.
                        strPrimaries = strPrimarySplit1.Split(strPrimaryKeySplit, StringSplitOptions.RemoveEmptyEntries);
                        if (strPrimaries[0].ToUpper() == "BRIEF")
                        {
                            // For BRIEF entries, the third field is used as an XPath relative to
                            // the brief (a relationship element name) and the fourth is handed to
                            // RemovePrimaryKeys.
                            str_WFPath = strPrimaries[2];
                            str_PrimaryKey = strPrimaries[3];

                            // The matching relationship node from the facet return is appended as
                            // a whole element to the end of the brief body.
                            nav_BriefAssociateNode = nav_BriefFacetReturn.SelectSingleNode(str_WFPath);
                            if (nav_BriefAssociateNode != null)
                            {
                                xn_BriefNode.InnerXml = xn_BriefNode.InnerXml + nav_BriefAssociateNode.OuterXml;
                            }

                            // RemovePrimaryKeys works on text, so the brief body is serialized,
                            // changed through the ref argument, and then parsed back in.
                            str_Temp = xn_BriefNode.InnerXml;
                            RemovePrimaryKeys(ref str_Temp, str_PrimaryKey);
                            xn_BriefNode.InnerXml = str_Temp;

                            // The relationship element is looked up only after the re-parse, and
                            // only its first match is marked as a relation.
                            xn_TempNode = xn_BriefNode.SelectSingleNode(str_WFPath);
                            if (xn_TempNode != null)
                            {
                                ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                            }
                        }
                        else if (strPrimaries[0].ToUpper() == "WORKFLOWPROCESS")
                        {
                            // For WORKFLOWPROCESS entries, the second field is the process ID, the
                            // third is the relationship path inside that process and the fourth is
                            // the key passed to RemovePrimaryKeys.
                            str_WFPath = strPrimaries[1];
                            str_WFPDefID = strPrimaries[2];
                            str_PrimaryKey = strPrimaries[3];

                            // The process is located in both documents by the same ID.
                            // Relationship data is copied only when the process is found in both.
                            nav_WorkflowNode = nav_BriefFacetReturn.SelectSingleNode("BRIEF_DELIVERABLE/WORKFLOWPROCESS[WORKFLOWPROCESSID ='" + str_WFPath + "']");
                            xn_WorkFlowNode = xn_BriefNode.SelectSingleNode("BRIEF_DELIVERABLE/WORKFLOWPROCESS[WORKFLOWPROCESSID ='" + str_WFPath + "']");
                            if (nav_WorkflowNode != null && xn_WorkFlowNode != null)
                            {
                                nav_BriefAssociateNode = nav_WorkflowNode.SelectSingleNode(str_WFPDefID);
                                if (nav_BriefAssociateNode != null)
                                {
                                    xn_WorkFlowNode.InnerXml = xn_WorkFlowNode.InnerXml + nav_BriefAssociateNode.OuterXml;
                                }
                            }

                            // Here the key removal is limited to this one process's inner XML
                            // rather than the whole brief.
                            str_Temp = xn_WorkFlowNode.InnerXml;
                            RemovePrimaryKeys(ref str_Temp, str_PrimaryKey);
                            xn_WorkFlowNode.InnerXml = str_Temp;

                            // The relationship node inside the process is looked up again after
                            // the re-parse and marked as a relation.
                            xn_TempNode = xn_WorkFlowNode.SelectSingleNode(str_WFPDefID);
                            if (xn_TempNode != null)
                            {
                                ((XmlElement)xn_TempNode).SetAttribute("TYPE", "RELATION");
                            }
                        }
                        else if (!strPrimaries[0].Contains("$COMPONENTFACET_"))
                        {
                            // Entries whose first field is another name, such as the facet type
                            // name that GetSearchXMLandPrimaryKeys writes for related facet types,
                            // remove keys across the whole brief. Entries whose first field
                            // contains $COMPONENTFACET_ fall through all branches and change
                            // nothing.
                            str_WFPath = strPrimaries[2];
                            str_PrimaryKey = strPrimaries[3];
                            str_Temp = xn_BriefNode.InnerXml;
                            RemovePrimaryKeys(ref str_Temp, str_PrimaryKey);
                            xn_BriefNode.InnerXml = str_Temp;

                            // Unlike the BRIEF branch, every descendant element with this
                            // relationship name is marked, not just the first one.
                            xn_WFNodeList = xn_BriefNode.SelectNodes("descendant::" + str_WFPath);
                            foreach (XmlNode xn_WFNode in xn_WFNodeList)
                            {
                                ((XmlElement)xn_WFNode).SetAttribute("TYPE", "RELATION");
                            }
                        }
                    }
                }

                // A last pass deletes every BINDERID left anywhere in the brief, including those
                // brought in by the relationship nodes copied above.
                xn_WFNodeList = xn_BriefNode.SelectNodes("descendant::BINDERID");
                foreach (XmlNode xn_WFNode in xn_WFNodeList)
                {
                    xn_WFNode.ParentNode.RemoveChild(xn_WFNode);
                }

                // The ref string is overwritten only after all steps succeed. If any step throws,
                // the caller keeps its original brief XML.
                xml_BriefReturnXML = xdoc_BriefXML.OuterXml;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        
        /// -----------------------------------------------------------------------------
        /// <summary> 
        /// This function Fetches the required Relationship information of Deliverable or the Brief 
        /// while Copying or Replicating a Brief and Deliverable.
        /// </summary>
        /// <param name="str_BriefID"> A string parameter holding the Brief ID. </param>
        /// <param name="str_BriefTypeID"> A string parameter holding the Brief Type ID. </param>
        /// <param name="bool_CopyAttachments">A boolean parameter holding the option to copy attachments or not.</param>
        /// <param name="str_AssocationXml"> A string holding the related facets information. </param>
        /// <param name="str_PrimaryKeys"> A string holding the information for the related primary keys that
        /// need to be cleared while submission (in all cases except Deliverable Copy), in the format 
        /// - $ALSEP${Table/Entity Name}$AL${Entity Primary Key Value}$AL${Relationship name if it is a Brief Facet}$AL${Facet relationship field name} 
        /// </param>
        /// <returns> A string containing the Related Facet's Data. Returns a empty if there isn't an associated object. </returns>
        /// -----------------------------------------------------------------------------
        private string GetRelatedFacetsForBriefType(string str_BriefID, string str_BriefTypeID, bool bool_CopyAttachments, out string str_AssocationXml, ref string str_PrimaryKeys)
        {
            string str_MethodReturn = null;
            XPathDocument xpathdocTypeReturn = null;
            XPathNodeIterator nav_TypeFacets = null;
            XPathNavigator nav_Type = null;
            StringBuilder builder = null;
            string str_BriefTypeData = null;
            string str_FacetType = null;
            string str_FacetRelation = null;
            string str_SearchXML = null;

            try
            {
                // The out parameter is set first so that it is assigned even when the brief type
                // lookup fails or has no facets. In those cases it stays null.
                str_AssocationXml = null;
                // A null or empty return from GetBriefType is treated as success. Any other value
                // is passed back to the caller unchanged.
                str_MethodReturn = GetBriefType(str_BriefTypeID, out str_BriefTypeData);

                if (string.IsNullOrEmpty(str_MethodReturn))
                {
                    xpathdocTypeReturn = new XPathDocument(new StringReader(str_BriefTypeData));
                    // The facets configured for the brief type sit inside the BRIEFTYPEXML
                    // configuration. When there are none, str_AssocationXml stays null.
                    nav_TypeFacets = xpathdocTypeReturn.CreateNavigator().Select("BRIEFTYPECOLLECTION/BRIEFTYPE/BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE/RELATEDFACETS/FACET");
                    if (nav_TypeFacets.Count > 0)
                    {
                        builder = new StringBuilder(200);
                        while (nav_TypeFacets.MoveNext())
                        {
                            nav_Type = nav_TypeFacets.Current;
                            // Each configured FACET must have FACETTYPENAME and RELATIONSHIPNAME
                            // children; if either is missing, reading .Value on the null node
                            // throws.
                            str_FacetType = nav_Type.SelectSingleNode("FACETTYPENAME").Value;
                            str_FacetRelation = nav_Type.SelectSingleNode("RELATIONSHIPNAME").Value;
                            
                            // Brief facets are read without associated facet types and with BRIEF
                            // as the parent entity. Each call appends its key entries to
                            // str_PrimaryKeys through the ref parameter.
                            str_MethodReturn = GetSearchXMLandPrimaryKeys(false, str_FacetType, str_FacetRelation, "BRIEF", str_BriefID, bool_CopyAttachments, out str_SearchXML, ref str_PrimaryKeys);
                            if (!string.IsNullOrEmpty(str_SearchXML))
                            {
                                builder.Append(str_SearchXML);
                            }
                        }
                        // The association XML is the RELATIONSHIP fragments concatenated in
                        // configuration order, with no separator between them.
                        str_AssocationXml = builder.ToString();
                    }
                }
                // str_MethodReturn holds the outcome of the last call made, so an error from an
                // earlier facet is replaced by the result of later ones.
                return str_MethodReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// This function processes the Relationship information of Deliverables within the Brief 
        /// while Copying or Replicating a Brief and Deliverable.
        /// </summary>
        /// <param name="nav_Brief">A XPathNavigator parameter holding the XML of the Brief Details.</param>
        /// <param name="bool_CopyAttachments">A boolean parameter holding the option to copy attachments or not.</param>
        /// <param name="str_DeliverablesRelatedFacets">A string holding the related deliverables information.</param>
        /// <param name="str_PrimaryKeys">
        /// A string holding the information for the related Deliverable's primary keys that
        /// need to be cleared while submission (in all cases except Deliverable Copy), in the format 
        /// - $ALSEP$$COMPONENTFACET_$WFPROCESSDEFID$$AL${Encoded Relation Name}$AL${FACET Type Name}$AL${FACET Relation Name}$AL$$WFPROCESSDEFID$_COMPONENTFACET$
        /// - $ALSEP$$COMPONENTFACET_$WFPROCESSDEFID$$AL${FACETType}$AL${Encoded RelationName}$AL${Facet Relationship names}$AL$$WFPROCESSDEFID$_COMPONENTFACET$
        /// - $ALSEP$$COMPONENTFACET_$WFPROCESSDEFID$$AL${Encoded Relation Name}$AL${FACET Type Name}$AL${FACET Relation Name}$AL$$WFPROCESSDEFID$_COMPONENTFACET$
        /// </param>
        /// <returns> A string containing the Related Facet's Data. Returns a empty if there isn't an associated object.</returns>
        /// -----------------------------------------------------------------------------
        private string GetRelatedFacetsForDeliverables(XPathNavigator nav_Brief, bool bool_CopyAttachments, out string str_DeliverablesRelatedFacets, ref string str_PrimaryKeys)
        {
            string str_MethodReturn = null;
            XPathNodeIterator xpathNodeDeliverables = null;
            string str_PackageDefID = null;
            string str_ProcessDefID = null;
            string str_WFProcessID = null;
            string str_SearchXML = null;
            StringBuilder builder = null;

            try
            {
                // The result stays null unless at least one deliverable produces a search
                // fragment.
                str_DeliverablesRelatedFacets = null;
                builder = new StringBuilder(100);
                // Each WORKFLOWPROCESS must have WORKFLOWPROCESSID and the package and process
                // definition IDs under PROCESS_INFORMATION. If one is missing, reading .Value on
                // the null node throws.
                xpathNodeDeliverables = nav_Brief.Select("BRIEF_DELIVERABLE/WORKFLOWPROCESS");
                while (xpathNodeDeliverables.MoveNext())
                {
                    str_WFProcessID = xpathNodeDeliverables.Current.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    str_PackageDefID = xpathNodeDeliverables.Current.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").Value;
                    str_ProcessDefID = xpathNodeDeliverables.Current.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").Value;

                    // The deliverable's type is found from its package and process definition IDs.
                    // All deliverables share the same ref primary-key string, so their entries
                    // accumulate in order.
                    str_MethodReturn = GetDeliverableRelatedFacet(str_WFProcessID, str_PackageDefID, str_ProcessDefID, bool_CopyAttachments, out str_SearchXML, ref str_PrimaryKeys);
                    if (!string.IsNullOrEmpty(str_SearchXML))
                    {
                        // GetDeliverableRelatedFacet joins its fragments with commas, so the
                        // result is split back into single RELATIONSHIP fragments here.
                        foreach (string str_StrSearch in str_SearchXML.Split(','))
                        {
                            if (builder.Length > 0)
                            {
                                // A fragment is added only if its text is not already in the
                                // collected output. Fragments hold relationship and field names
                                // but no process ID, so two deliverables of the same type add each
                                // facet only once.
                                if (!builder.ToString().Contains(str_StrSearch))
                                {
                                    builder.Append(str_StrSearch);
                                }
                            }
                            else
                            {
                                builder.Append(str_StrSearch);
                            }
                        }
                    }
                }
                if (builder.Length > 0)
                {
                    str_DeliverablesRelatedFacets = builder.ToString();
                }

                // As in the brief type method, only the last deliverable's status is returned.
                return str_MethodReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// <summary> 
        /// This function Fetches the required Deliverable's Relationship constructs for the Search XML 
        /// while Copying or Replicating a Brief and Deliverable.
        /// </summary>
        /// <param name="str_WFProcessID"> A string parameter holding the Workflow Process ID  </param>
        /// <param name="str_PackageDefID"> A string parameter holding the Package Definition ID  </param>
        /// <param name="str_ProcessDefID"> A string parameter holding the Process Definition ID  </param>
        /// <param name="bool_CopyAttachments">A boolean parameter holding the option to copy attachments or not.</param>
        /// <param name="str_SearchXML"> A string holding the related deliverables information. </param>
        /// <param name="str_PrimaryKeys"> A string holding the information for the related Deliverable's primary keys that
        /// need to be cleared while submission (in all cases except Deliverable Copy), in the format 
        /// - $ALSEP${Table/Entity Name}$AL${Entity Primary Key Value}$AL${Relationship name if it is a Brief Facet}$AL${Facet relationship field name} 
        /// </param>
        /// <returns> A string containing the Related Facet's Data. Returns a empty if there isn't an associated object. </returns>
        /// -----------------------------------------------------------------------------
        private string GetDeliverableRelatedFacet(string str_WFProcessID, string str_PackageDefID, string str_ProcessDefID, bool bool_CopyAttachments, out string str_SearchXML, ref string str_PrimaryKeys)
        {
            string str_MethodReturn = null;
            string str_DeliverableXML = null;
            XPathDocument xpathdocReturn = null;
            XPathNodeIterator navFacetNodeIterator = null;
            XPathNavigator navFacetIterator = null;
            string str_FacetType = null;
            string str_FacetRelation = null;
            StringBuilder builder = null;

            try
            {
                // The out value stays null when the type lookup fails or returns no XML, or when
                // the type has no facets.
                str_SearchXML = null;
                builder = new StringBuilder(100);
                str_MethodReturn = GetDeliverableType(str_PackageDefID, str_ProcessDefID, out str_DeliverableXML);
                if (string.IsNullOrEmpty(str_MethodReturn) && !string.IsNullOrEmpty(str_DeliverableXML))
                {
                    xpathdocReturn = new XPathDocument(new StringReader(str_DeliverableXML));

                    // Related facets are read without associated facet types. Each resulting
                    // fragment is followed by a comma in the builder.
                    navFacetNodeIterator = xpathdocReturn.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_RELATEDFACETS/FACET");
                    while (navFacetNodeIterator.MoveNext())
                    {
                        navFacetIterator = navFacetNodeIterator.Current;
                        str_FacetType = navFacetIterator.SelectSingleNode("FACETTYPENAME").Value;
                        str_FacetRelation = navFacetIterator.SelectSingleNode("RELATIONSHIPNAME").Value;
                        str_MethodReturn = GetSearchXMLandPrimaryKeys(false, str_FacetType, str_FacetRelation, "WORKFLOWPROCESS", str_WFProcessID, bool_CopyAttachments, out str_SearchXML, ref str_PrimaryKeys);
                        if (!string.IsNullOrEmpty(str_SearchXML))
                        {
                            builder.Append(str_SearchXML + ",");
                        }
                    }

                    // Component facets are read with associated facet types, which adds a
                    // DIGITALASSET relationship and a component entry holding the $WFPROCESSDEFID$
                    // marker.
                    navFacetNodeIterator = xpathdocReturn.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_COMPONENTFACET/FACET");
                    while (navFacetNodeIterator.MoveNext())
                    {
                        navFacetIterator = navFacetNodeIterator.Current;
                        str_FacetType = navFacetIterator.SelectSingleNode("FACETTYPENAME").Value;
                        str_FacetRelation = navFacetIterator.SelectSingleNode("RELATIONSHIPNAME").Value;
                        str_MethodReturn = GetSearchXMLandPrimaryKeys(true, str_FacetType, str_FacetRelation, "WORKFLOWPROCESS", str_WFProcessID, bool_CopyAttachments, out str_SearchXML, ref str_PrimaryKeys);
                        if (!string.IsNullOrEmpty(str_SearchXML))
                        {
                            builder.Append(str_SearchXML + ",");
                        }

                        // Replace swaps every $WFPROCESSDEFID$ marker in the whole shared string
                        // for this process definition ID. This includes markers written earlier in
                        // the loop, so the component entries carry the real ID before control
                        // returns.
                        if (str_PrimaryKeys.Contains("$WFPROCESSDEFID$"))
                        {
                            str_PrimaryKeys = str_PrimaryKeys.Replace("$WFPROCESSDEFID$", str_ProcessDefID);
                        }
                    }
                    // The trailing comma is trimmed. For example, fragments A and B build "A,B,"
                    // and the method returns "A,B".
                    if (builder.Length > 0)
                    {
                        builder.Remove(builder.Length - 1, 1);
                        str_SearchXML = builder.ToString();
                    }
                }
                return str_MethodReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// <summary> 
        /// This function Generates Searchxml of Deliverables and its Related Objects
        /// while Copying or Replicating a Brief and Deliverable.
        /// </summary>
        /// <param name="b_ReadAssociatedFacetTypes">A boolean parameter holding whether to fetch the associated Facetypes or not.</param>
        /// <param name="str_FacetTypeName"> A string parameter holding the Facet Type Name.  </param>
        /// <param name="str_RelationShipName"> A string parameter holding the Relationship Name.  </param>
        /// <param name="str_ParentEntity"> A string parameter holding the Parent Entity Name. </param>
        /// <param name="str_ParentID"> A string parameter holding the Parent's Primary Key Value. </param>
        /// <param name="bool_CopyAttachments">A boolean parameter holding whether to fetch the related Attachment objects or not.</param>
        /// <param name="str_SearchXML">A string holding the primary key value and Relationship Name of the Facetype.</param>
        /// <param name="str_PrimaryKey"> A string holding the information for the related Deliverable's primary keys that
        /// need to be cleared while submission (in all cases except Deliverable Copy), in the format 
        /// - $ALSEP${Table/Entity Name}$AL${Entity Primary Key Value}$AL${Relationship name if it is a Brief Facet}$AL${Facet relationship field name} 
        /// </param>
        /// <returns> A string containing the Related Facet's Data. Returns a empty if there isn't an associated object.</returns>
        /// -----------------------------------------------------------------------------
        private string GetSearchXMLandPrimaryKeys(bool b_ReadAssociatedFacetTypes, string str_FacetTypeName, string str_RelationShipName, string str_ParentEntity, string str_ParentID, bool bool_CopyAttachments, out string str_SearchXML, ref string str_PrimaryKey)
        {
            string str_MethodReturn = null;
            XPathDocument xpathXML = null;
            XPathDocument xpathdocReturn = null;
            XPathNodeIterator navNodeIterator = null;
            XPathNodeIterator navFieldNodeIterator = null;
            XPathNodeIterator navRelationshipIterator = null;
            XPathNavigator nav = null;
            StringBuilder builder = null;
            StringBuilder stringBuilder = null;
            string str_NavValue = null;
            string str_ReturnXML = null;
            OMInterface objOMInterface = null;
            string str_FacetTypeID = null;

            try
            {
                // The OM interface is created with the engine's user, language and tenant. Both
                // type requests below go through it.
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                stringBuilder = new StringBuilder(200);
                builder = new StringBuilder(200);
                str_SearchXML = null;

                // The outer RELATIONSHIP element is opened here and closed at the end of the
                // method. The nested relationships and select lists are written inside it.
                builder.Append("<RELATIONSHIP NAME='" + str_RelationShipName + "'>");
                stringBuilder.Remove(0, stringBuilder.Length);
                // Asks for the type hierarchy of the named facet type. The reply is expected to
                // carry the type's PRIMARYKEY, TYPEID, fields and related facet types.
                stringBuilder.Append(("<INPUTXML>" +
                                        "<TRANSACTION>False</TRANSACTION>" +
                                        "<OPERATION>" +
                                            "<OBJECTNAME>RELATION</OBJECTNAME>" +
                                            "<METHOD>READTYPEHIERARCHY</METHOD>" +
                                            "<PARAM Name='OBJECTTYPE'>FACET</PARAM>" +
                                            "<PARAM Name='TYPENAME'>" + str_FacetTypeName + "</PARAM>") +
                                            "<PARAM Name='HIERARCHYLEVEL'>FACET</PARAM>" +
                                        "</OPERATION>" +
                                    "</INPUTXML>");
                // A null or empty return with a non-empty reply means success, and only then is
                // the facet's own entry written.
                str_MethodReturn = objOMInterface.GetTypeData(stringBuilder.ToString(), ref str_ReturnXML);

                if (string.IsNullOrEmpty(str_MethodReturn) && !string.IsNullOrEmpty(str_ReturnXML))
                {
                    xpathXML = new XPathDocument(new StringReader(str_ReturnXML));
                    // TYPE/PRIMARYKEY is recorded as the fourth field of the key entry. The
                    // associated-type request further down uses TYPE/TYPEID instead.
                    str_FacetTypeID = xpathXML.CreateNavigator().SelectSingleNode("TYPE/PRIMARYKEY").Value;

                    // The $ALSEP$ separator is added only when the string already has content. For
                    // example, an empty string becomes "BRIEF$AL$10$AL$REL$AL$7", and a later
                    // entry is appended as "$ALSEP$BRIEF$AL$10$AL$REL2$AL$9".
                    if (!string.IsNullOrEmpty(str_PrimaryKey))
                    {
                        str_PrimaryKey += "$ALSEP$" + str_ParentEntity + "$AL$" + str_ParentID + "$AL$" + str_RelationShipName + "$AL$" + str_FacetTypeID;
                    }
                    else
                    {
                        str_PrimaryKey = str_ParentEntity + "$AL$" + str_ParentID +"$AL$" + str_RelationShipName + "$AL$" + str_FacetTypeID;
                    }

                    // A SELECTLIST is written only when the type has at least one BINDER or FILE
                    // field. The list then names every field, not just those two kinds.
                    navFieldNodeIterator = xpathXML.CreateNavigator().Select("TYPE/FIELDCOLLECTION/FIELD[FIELDTYPE = 'BINDER' or FIELDTYPE = 'FILE']");
                    if (navFieldNodeIterator.Count > 0)
                    {
                        builder.Append("<SELECTLIST>");
                        navRelationshipIterator = xpathXML.CreateNavigator().Select("TYPE/FIELDCOLLECTION/FIELD");
                        while (navRelationshipIterator.MoveNext())
                        {
                            if (bool_CopyAttachments)
                            {
                                // Only when attachments are copied are BINDER and FILE fields
                                // flagged with FileRequired='YES'. The field name is upper-cased
                                // for both FIELDNAME and ALIAS.
                                if (navRelationshipIterator.Current.SelectSingleNode("FIELDTYPE").Value.ToUpper() == "BINDER" || navRelationshipIterator.Current.SelectSingleNode("FIELDTYPE").Value.ToUpper() == "FILE")
                                {
                                    builder.Append(("<EXPRESSION>" +
			                                                    "<FIELDNAME FileRequired='YES'>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</FIELDNAME>" +
                                                                "<ALIAS>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</ALIAS>" +
                                                            "</EXPRESSION>"));
                                }
                                else
                                {
                                    builder.Append(("<EXPRESSION>" +
			                                                    "<FIELDNAME>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</FIELDNAME>" +
                                                                "<ALIAS>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</ALIAS>" +
                                                            "</EXPRESSION>"));
                                }
                            }
                            else
                            {
                                builder.Append(("<EXPRESSION>" +
			                                                    "<FIELDNAME>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</FIELDNAME>" +
                                                                "<ALIAS>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</ALIAS>" +
                                                            "</EXPRESSION>"));
                            }
                        }
                        builder.Append("</SELECTLIST>");
                    }
                }
                
                // Each related facet type in the hierarchy reply adds its own key entry and a
                // nested RELATIONSHIP named by its RelationshipName attribute.
                navNodeIterator = xpathXML.CreateNavigator().Select("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                while (navNodeIterator.MoveNext())
                {
                    nav = navNodeIterator.Current;
                    str_NavValue = nav.GetAttribute("RelationshipName", "");

                    // This entry always starts with $ALSEP$. Its first field is the facet type
                    // name rather than BRIEF or WORKFLOWPROCESS, so the merge method handles it in
                    // its general branch.
                    str_PrimaryKey += "$ALSEP$" + str_FacetTypeName + "$AL$" + str_ParentID + "$AL$" + str_NavValue + "$AL$" + nav.SelectSingleNode("PRIMARYKEY").Value;

                    // For related types, BINDER and FILE fields are flagged FileRequired='YES'
                    // whether or not attachments are being copied.
                    navFieldNodeIterator = nav.Select("FIELDCOLLECTION/FIELD[FIELDTYPE = 'BINDER' or FIELDTYPE = 'FILE']");
                    if (navFieldNodeIterator.Count > 0)
                    {
                        builder.Append("<RELATIONSHIP NAME='" + str_NavValue + "'>" +
                                                    "<SELECTLIST>");
                        navRelationshipIterator = nav.Select("FIELDCOLLECTION/FIELD");
                        while (navRelationshipIterator.MoveNext())
                        {
                            if (navRelationshipIterator.Current.SelectSingleNode("FIELDTYPE").Value.ToUpper() == "BINDER" || navRelationshipIterator.Current.SelectSingleNode("FIELDTYPE").Value.ToUpper() == "FILE")
                            {
                                builder.Append(("<EXPRESSION>" +
			                                                    "<FIELDNAME FileRequired='YES'>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</FIELDNAME>" +
                                                                "<ALIAS>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</ALIAS>" +
                                                            "</EXPRESSION>"));
                            }
                            else
                            {
                                builder.Append(("<EXPRESSION>" +
			                                                    "<FIELDNAME>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</FIELDNAME>" +
                                                                "<ALIAS>" + navRelationshipIterator.Current.SelectSingleNode("FIELDNAME").Value.ToUpper() + "</ALIAS>" +
                                                            "</EXPRESSION>"));
                            }
                        }
                        builder.Append("</SELECTLIST>" +
                                                "</RELATIONSHIP>");
                    }
                    else
                    {
                        // A related type without binder or file fields still gets an empty
                        // relationship element, so the relation itself is searched without
                        // selecting any fields.
                        builder.Append("<RELATIONSHIP NAME='" + str_NavValue + "'/>");
                    }
                }

                // Only component facets go on to read associated facet types, using the TYPEID
                // from the hierarchy reply as the request parameter.
                if (b_ReadAssociatedFacetTypes)
                {
                    stringBuilder.Remove(0, stringBuilder.Length);
                    stringBuilder.Append(("<INPUTXML>" +
                                        "<TRANSACTION>False</TRANSACTION>" +
                                        "<OPERATION>" +
                                            "<OBJECTNAME>RELATION</OBJECTNAME>" +
                                            "<METHOD>READALLASSOCIATEDFACETTYPE</METHOD>" +
                                            "<PARAM Name='OBJECTTYPE'>FACET</PARAM>" +
                                            "<PARAM Name='FACETTYPEID'>" + xpathXML.CreateNavigator().SelectSingleNode("TYPE/TYPEID").Value + "</PARAM>") +
                                        "</OPERATION>" +
                                    "</INPUTXML>");
                    // str_ReturnXML is reused for this second reply, and str_MethodReturn now
                    // reflects this call rather than the first one.
                    str_MethodReturn = objOMInterface.GetTypeData(stringBuilder.ToString(), ref str_ReturnXML);
    
                    if (string.IsNullOrEmpty(str_MethodReturn))
                    {
                        xpathdocReturn = new XPathDocument(new StringReader(str_ReturnXML));
                        // Only the first associated relationship whose container type is
                        // DIGITALASSET is used.
                        nav = xpathdocReturn.CreateNavigator().SelectSingleNode("RELATIONSHIPTYPECOLLECTION/RELATIONSHIPTYPE[CONTAINERTYPENAME='DIGITALASSET']/RELATIONSHIPNAME");
                        if (nav != null)
                        {
                            str_NavValue = nav.Value;

                            // Appending information to the PrimaryKeys.
                            str_PrimaryKey += "$ALSEP$" + "$COMPONENTFACET_" + "$WFPROCESSDEFID$" + "$AL$" + str_RelationShipName + "$AL$" + str_FacetTypeName + "$AL$" + str_FacetTypeID + "$AL$" +  str_NavValue + "$AL$" + "$WFPROCESSDEFID$" + "_COMPONENTFACET" + "$";

                            // The digital-asset relationship selects only DIGITALASSETID, so the
                            // copy can refer to the existing assets by ID.
                            builder.Append(("<RELATIONSHIP NAME='" + str_NavValue + "' >" +
                                                            "<SELECTLIST>" +
                                                                "<EXPRESSION>" +
                                                                    "<FIELDNAME>" + "DIGITALASSETID" + "</FIELDNAME>" +
                                                                    "<ALIAS>" + "DIGITALASSETID" + "</ALIAS>" +
                                                                "</EXPRESSION>" +
                                                            "</SELECTLIST>" +
                                                      "</RELATIONSHIP>"));
                        }
                    }
                }

                // Closing the outer element completes the fragment; it is returned through
                // str_SearchXML even when the second request fails.
                builder.Append("</RELATIONSHIP>");
                str_SearchXML = builder.ToString();
                return str_MethodReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


        #region Public Methods

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// 	This function processes the events raised by other Engines.
        /// </summary>
        /// <param name="EventType"> A string parameter holding the Event Type </param>
        /// <param name="ActionListXML"> A string parameter holding the Action List for the Event </param>
        /// <param name="EventDetailsXML"> A string parameter holding the Event Detail XML which has the required information for the event to process. </param>
        /// <returns> A string holding the Return XML based on the Invoked Action. </returns>
        /// -----------------------------------------------------------------------------
        public string ProcessEvent(string EventType, string ActionListXML, string EventDetailsXML)
        {
            string str_MethodReturn = null;
            XPathDocument xpathdocIn = null;
            XPathNavigator xpathNavigator = null;
            XPathNodeIterator xpathNodeActions = null;
            bool b_MAAssociated = false;            

            // The action list is parsed in full before dispatch. Each ACTION's text is matched
            // without regard to case, and the actions run in the order they are listed.
            xpathdocIn = new XPathDocument(new StringReader(ActionListXML));
            xpathNavigator = xpathdocIn.CreateNavigator();
            xpathNodeActions = xpathNavigator.Select("ACTIONLIST/ACTION");
            // The culture is set before any handler runs, so localized text is produced in the
            // engine's language and tenant.
            Localization.SetCultureForPage(this.Language, this.TenantName);

            // Event types and actions that are not listed here are ignored. Whatever the event,
            // the method returns the null it was declared with.
            switch (EventType.ToUpper()) 
            {
                case "UPDATEBRIEF":
                    // If DATATRANSFER appears more than once in the list, the data transfer runs
                    // once for each occurrence.
                    while (xpathNodeActions.MoveNext())
                    {
                        switch (xpathNodeActions.Current.Value.ToUpper())
                        {                         
                            case "DATATRANSFER":
                                this.DataTransferForUpdateBrief(EventDetailsXML);
                                break;
                        }
                    }
                    break;

                case "SENDNOTIFICATION":
                    while (xpathNodeActions.MoveNext())
                    {
                        switch (xpathNodeActions.Current.Value.ToUpper())
                        {
                            // The project-complete notification is sent only when
                            // CheckMAAssociation finds no marketing activity linked to the event's
                            // process.
                            case "PCAUG":
                                b_MAAssociated = this.CheckMAAssociation(EventDetailsXML);
                                if (!b_MAAssociated)
                                {
                                    this.SendProjectCompleteAccessUGNotification(EventDetailsXML);
                                }
                                break;
                        }
                    }
                    break;

                // One reassign-roles event can carry several actions, and each of them triggers
                // its own notification handler in turn.
                case "REASSIGNROLESNOTIFICATIONS":
                    while (xpathNodeActions.MoveNext())
                    {
                        switch (xpathNodeActions.Current.Value.ToUpper())
                        {
                            case "NOTIFICATIONSFORPROJECT":
                                this.SendReassignRolesNotificationsForProject(EventDetailsXML);
                                break;

                            case "NOTIFICATIONSFORDELIVERABLE":
                                this.SendReassignRolesNotificationsForDeliverable(EventDetailsXML);
                                break;

                            case "NOTIFICATIONSFORBRIEFSPM":
                                this.SendReassignRolesNotificationsForBriefsPM(EventDetailsXML);
                                break;

                            case "NOTIFICATIONSFORTASK":
                                this.SendReassignRolesNotificationsForTask(EventDetailsXML);
                                break;

                            case "NOTIFICATIONSFORTOPIC":
                                this.SendReassignRolesNotificationsForTopic(EventDetailsXML);
                                break;

                            case "UPDATETOPICINITIATORANDSENDNOTIFICATION":
                                this.UpdateTopicInitiatorAndSendNotification(EventDetailsXML);
                                break;
                        }
                    }
                    break;
            }
            return str_MethodReturn;
        }

        /// <summary>
        /// Reports whether the workflow process named in the event details has a marketing activity
        /// linked through MARKETINGACTIVITY_PROJECT. Details without
        /// EXTRAINFORMATION/WORKFLOWPROCESSID give false, which lets the notification go out.
        /// </summary>
        private bool CheckMAAssociation(string ProjectDetailsXML)
        {                     
            bool b_MAAssociated = false;
            XPathDocument xpathdocIn = null;
            XPathNavigator xpathNavigator = null;
            XPathDocument xpathdocReturn = null;
            XPathNavigator xpathnavReturn = null;
            OMInterface objOMInterface = null;
            StringBuilder inputXmlBuilder = null;
            string searchResultXml = null;
            string err = null; 
 
            xpathdocIn = new XPathDocument(new StringReader(ProjectDetailsXML));
            xpathNavigator = xpathdocIn.CreateNavigator();
            // The navigator is moved to the process ID node, whose inner XML is the filter value
            // used in the search.
            xpathNavigator = xpathNavigator.SelectSingleNode("EXTRAINFORMATION/WORKFLOWPROCESSID");
            if (xpathNavigator != null)
            {                
                inputXmlBuilder = new StringBuilder(50);
                // Builds a search for the process by ID, with an EQUALTO, case-insensitive filter.
                // It reads the marketing activity IDs through the MARKETINGACTIVITY_PROJECT
                // relationship and fills the session information from this engine with
                // AppendFormat placeholders 0 to 4.
                inputXmlBuilder.AppendFormat("<SEARCH>" +
			                                    "<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>" +
			                                    "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
			                                    "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
			                                    "<TARGETENTITY>" +
				                                    "<PRIVILEGENAME>READ</PRIVILEGENAME>"+
                                                    "<SELECTLIST>"+
						                                "<EXPRESSION>"+
							                                "<FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>"+
							                                "<ALIAS>WORKFLOWPROCESSID</ALIAS>" +
						                                "</EXPRESSION>"+						                           
                                                    "</SELECTLIST>"+
                                                    "<FILTERLIST>"+
                                                            "<FILTER>"+
                                                                "<EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>"+
                                                                "<OPERATOR>EQUALTO</OPERATOR>"+
                                                                "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>"+	                                                
                                                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>"+                                                        
                                                            "</FILTER>"+
                                                    "</FILTERLIST>"+    					                                
                                                    "<RELATIONSHIP NAME='MARKETINGACTIVITY_PROJECT'>" +
                                                        "<SELECTLIST>"+
						                                    "<EXPRESSION>"+
							                                    "<FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>"+
							                                    "<ALIAS>MARKETINGACTIVITYID</ALIAS>" +
						                                    "</EXPRESSION>"+			            
                                                        "</SELECTLIST>" +
                                                    "</RELATIONSHIP>"+ 
			                                    "</TARGETENTITY>" +
                                                "<SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'>" +
                                                "</SESSIONINFO>"+
		                                    "</SEARCH>",xpathNavigator.InnerXml,this.SessionID.ToString(),this.UserID.ToString(),this.TenantName,this.Language);
                   
                
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                // The search runs through a new OM interface created with the engine's user,
                // language and tenant.
                err = objOMInterface.GetHierarchialData(inputXmlBuilder.ToString(), ref searchResultXml);

                // Here only a null error counts as success, so an empty error string also leaves
                // the result false.
                if (err == null)
                {
                    xpathdocReturn = new XPathDocument(new StringReader(searchResultXml));
                    xpathnavReturn = xpathdocReturn.CreateNavigator();

                    // Any MARKETINGACTIVITYID in the result is enough to count the process as
                    // associated.
                    xpathnavReturn = xpathnavReturn.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/MARKETINGACTIVITY_PROJECT/MARKETINGACTIVITY/MARKETINGACTIVITYID");
                    if (xpathnavReturn != null)
                    {
                        b_MAAssociated = true;
                    }
                }
            }

            return b_MAAssociated;            
        }
        #endregion

        #endregion
    }
}
