/*
 * Private helpers of ProcessManagerClass that turn an activity definition and the caller's
 * activity start XML into XML fragments and activity update requests. The Update* helpers and
 * CreateResources wrap content in an ACTIVITY element headed by the ACTIVITYID and pass it by ref
 * to UpdateActivity with the same four flags. Where they need results, they treat a null message
 * as success and parse the ref string back as XML. The Get* helpers read defaults from the
 * definition navigator and let matching nodes under the input root override them. They then delete
 * the input nodes they consumed, so the caller's input XML changes, and return their results as
 * strings through out parameters.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Welbeza.Services.Engines.UGMEngine;
using log4net;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Summary description for ProcessManagerClass.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region "Old Code"

        /// <summary>
        /// Puts the response node, its own tags included, after the ACTIVITYID inside an ACTIVITY
        /// element and returns UpdateActivity's message unchanged. ActivityID is concatenated as
        /// is, so it must already be valid element text. Example: ID 42 gives an ACTIVITY element
        /// holding ACTIVITYID 42 followed by the response node's OuterXml.
        /// </summary>
        private string UpdateActivityResponse(string ActivityID, XPathNavigator nav_ActivityResponse)
        {
            string message;

            StringBuilder sbACTIVITYINPUT = null;
            string strACTIVITYINPUT;

            sbACTIVITYINPUT = new StringBuilder(100);
            // The line breaks and indentation in the literal become whitespace text inside the
            // ACTIVITY element; the only element content is ACTIVITYID and the response node.
            sbACTIVITYINPUT.Append("<" + Constants.ACTIVITY + ">  \r\n                                        <" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + ">" + nav_ActivityResponse.OuterXml + "\r\n                                    </" + Constants.ACTIVITY + ">");
            strACTIVITYINPUT = sbACTIVITYINPUT.ToString();
            message = UpdateActivity(ref strACTIVITYINPUT, true, false, false, false);

            return message;
        }
        
        /// <summary>
        /// Sends the contributor node under the activity only when it has no USERID child.
        /// Otherwise nothing is sent and null is returned, the same value the other helpers treat
        /// as success, so a skipped call and a successful one look alike to the caller.
        /// </summary>
        private string UpdateActivityContributor(string ActivityID, XPathNavigator nav_ActivityContributor)
        {
            string message = null;

            StringBuilder sbACTIVITYINPUT = null;
            string strACTIVITYINPUT;

            sbACTIVITYINPUT = new StringBuilder(100);
            //Update only if there is no contributor mapped for the activity
            if (!nav_ActivityContributor.MoveToChild(Constants.USERID, ""))
            {
                sbACTIVITYINPUT.Append("<" + Constants.ACTIVITY + ">  \r\n                                            <" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + ">" + nav_ActivityContributor.OuterXml + "\r\n                                        </" + Constants.ACTIVITY + ">");
                strACTIVITYINPUT = sbACTIVITYINPUT.ToString();
                message = UpdateActivity(ref strACTIVITYINPUT, true, false, false, false);
            }


            return message;
        }
        
        /// <summary>
        /// Moves every RELATION-typed child of AdditionalFacetsNav that is not on the list of
        /// facets handled elsewhere into a new ACTIVITY document. It saves that document through
        /// UpdateActivity and rebuilds OutPutXML from the RELATION children of the result.
        /// OutPutXML is null when nothing was moved, when the update returns a message, when the
        /// result has no ACTIVITY element, or when that element has no RELATION children. The
        /// message is returned in every case.
        /// </summary>
        private string UpdateAdditionalFacets(string ActivityID, XPathNavigator AdditionalFacetsNav, out string OutPutXML)
        {
            string message = null;
            string xmlActivity;
            XmlDocument xmlAdditionalFacets;
            XPathDocument xPathAdditionalFacets;
            System.IO.StringReader sReader;
            XPathNavigator xPathNavigator;

            XPathNavigator nav_Relation;
            XPathNodeIterator nodeIterator;
            XPathNodeIterator iter_Relation;
            XmlNode node_AdditionalFacets;
            XmlNode node_Facet;
            XmlNode node_Value;
            XmlAttribute attb_Type;
            bool isAnyAdditionalFacetsExists = false;
            XPathNavigator xPathNavigatorResult;

            // The request starts as ACTIVITY with an ACTIVITYID child, and moved facets are
            // appended after it in the order they are found.
            xmlAdditionalFacets = new XmlDocument();
            node_AdditionalFacets = xmlAdditionalFacets.CreateElement("ACTIVITY");
            xmlAdditionalFacets.AppendChild(node_AdditionalFacets);

            node_Value = xmlAdditionalFacets.CreateElement("ACTIVITYID");
            node_Value.InnerText = ActivityID;
            node_AdditionalFacets.AppendChild(node_Value);

            //iterate through all the facets
            iter_Relation = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");
            // After each move the iterator is replaced by a fresh selection, because the current
            // node was deleted. The fresh selection starts again at the first match, so excluded
            // facets are skipped on every pass, and the loop ends once a full pass finds nothing
            // left to move. Example: RELATION children ACTIVITY_ITEM, A and B take three passes:
            // move A, move B, then skip ACTIVITY_ITEM and stop.
            while (iter_Relation.MoveNext())
            {
                //current facet
                nav_Relation = iter_Relation.Current;

                //check for those additionals facets which are not explicitly set in the activity start xml
                if (nav_Relation.Name.ToUpper() != "ACTIVITY_INFORMATION" && nav_Relation.Name.ToUpper() != "ACTIVITY_PERFORMERTYPE" && nav_Relation.Name.ToUpper() != "ACTIVITY_CONTRIBUTOR" && nav_Relation.Name.ToUpper() != "ACTIVITY_RESPONSE" && nav_Relation.Name.ToUpper() != "ACTIVITY_ITEM" && nav_Relation.Name.ToUpper() != "ACTIVITY_TOPIC" && nav_Relation.Name.ToUpper() != "ACTIVITY_WSDL" && nav_Relation.Name.ToUpper() != "SUBFLOWACTIVITY" && nav_Relation.Name.ToUpper() != "FROMACTIVITY" && nav_Relation.Name.ToUpper() != "PROCESS_ACTIVITY" && nav_Relation.Name.ToUpper() != "TOACTIVITY" && nav_Relation.Name.ToUpper() != "ACTIVITY_WEBSERVICE" && nav_Relation.Name.ToUpper() != "TRANSITIONRESTRICTIONSFORACTIVITY")
                {
                    // Names are upper-cased before comparison, so the exclusion list matches any
                    // casing. Both TYPE spellings are selected, and each moved copy is written
                    // with the upper-case RELATION spelling.
                    isAnyAdditionalFacetsExists = true;

                    //create sample elements in additional facets xml document
                    node_Facet = xmlAdditionalFacets.CreateElement(nav_Relation.Name);
                    // Only the TYPE attribute is set on the copy. Because just the InnerXml of the
                    // source is copied, any other attributes of the source facet are not carried
                    // over.
                    attb_Type = xmlAdditionalFacets.CreateAttribute("TYPE");
                    attb_Type.InnerText = "RELATION";
                    node_Facet.Attributes.Append(attb_Type);

                    //pass the name, type values pair to the additional facets xml document
                    node_Facet.InnerXml = nav_Relation.InnerXml;

                    //append the element in additional facets xml
                    node_AdditionalFacets.AppendChild(node_Facet);

                    //delete the facet from the activity start xml
                    nav_Relation.DeleteSelf();

                    //get the reference of relation facets from teh activity start xml to start the iteration again
                    iter_Relation = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");
                }
            }

            //if the additional facets are present in the activity start xml
            if (isAnyAdditionalFacetsExists)
            {
                //update the activity xml with olny additional facets
                xmlActivity = xmlAdditionalFacets.OuterXml;
                // The request string is passed by ref. On a null message it is parsed below as the
                // result XML, so the content the call leaves in it is what OutPutXML is built
                // from.
                message = UpdateActivity(ref xmlActivity, true, false, false, false);
                // On success the reused ACTIVITY element is emptied with RemoveAll, which clears
                // the ACTIVITYID child and the moved facets alike. The rebuilt element therefore
                // holds only the RELATION children copied from the result.
                if (message == null)
                {
                    //remove all the childs from the xml created to insert in the activity xml
                    node_AdditionalFacets.RemoveAll();

                    //get xml document from the xml returned by the engine processing the update sample request
                    sReader = new System.IO.StringReader(xmlActivity);
                    // XPathDocument throws if the string left by UpdateActivity is not well-formed
                    // XML.
                    xPathAdditionalFacets = new XPathDocument(sReader);
                    xPathNavigator = xPathAdditionalFacets.CreateNavigator();
                    // Selecting descendant:: from the document node finds the first ACTIVITY
                    // element at any depth, including the root element itself.
                    xPathNavigatorResult = xPathNavigator.SelectSingleNode(@"descendant::ACTIVITY");

                    //if the update sample call is sucessful
                    if (xPathNavigatorResult != null)
                    {
                        nodeIterator = xPathNavigatorResult.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");

                        // Count walks a clone of the iterator, so the MoveNext loop below still
                        // starts from the first match.
                        if (nodeIterator.Count > 0)
                        {
                            while (nodeIterator.MoveNext())
                            {
                                nav_Relation = nodeIterator.Current;

                                //create a sample element in additional facets xml document
                                node_Facet = xmlAdditionalFacets.CreateElement(nav_Relation.Name);
                                attb_Type = xmlAdditionalFacets.CreateAttribute("TYPE");
                                attb_Type.InnerText = "RELATION";
                                node_Facet.Attributes.Append(attb_Type);

                                //pass the name, type values pair to the additional facets xml document
                                node_Facet.InnerXml = nav_Relation.InnerXml;

                                //append the element in additional facets xml
                                node_AdditionalFacets.AppendChild(node_Facet);
                            }
                            // OutPutXML is the ACTIVITY element with RELATION children only and no
                            // ACTIVITYID. Example: a result holding facets A and B yields ACTIVITY
                            // containing A and B, each with TYPE RELATION.
                            OutPutXML = node_AdditionalFacets.OuterXml;
                        }
                        else
                            OutPutXML = null;
                    }
                    else
                        OutPutXML = null;
                }
                else
                    OutPutXML = null;
            }
            else
                OutPutXML = null;
            // A null message together with a null OutPutXML means either that nothing qualified to
            // be moved or that the result held no RELATION children.
            return message;
        }
        

        /// <summary>
        /// Wraps the performer XML text under ACTIVITY with the ACTIVITYID and saves it through
        /// UpdateActivity. The performer text is inserted unparsed, so it must be well-formed
        /// markup. On a null message it returns in OutPutXML the inner XML of the first element
        /// named by Constants.ACTIVITY_PERFORMERTYPE in the result. OutPutXML is null when the
        /// update returns a message or when that element is absent.
        /// </summary>
        private string CreateResources(string ActivityPerformer, string ActivityID, out string OutPutXML)
        {
            string message;
            string xmlActivity;
            XPathDocument xPathExpNavigatorDoc;

            StringBuilder sbACTIVITYPERFORMERINPUT;
            System.IO.StringReader sReader;
            XPathNavigator xPathNavigator;
            XPathNavigator xPathNavigatorResult;

            sbACTIVITYPERFORMERINPUT = new StringBuilder();
            sbACTIVITYPERFORMERINPUT.Append("<" + Constants.ACTIVITY + ">\r\n                                        <" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + ">" + ActivityPerformer + "\r\n                                    </" + Constants.ACTIVITY + ">");
            xmlActivity = sbACTIVITYPERFORMERINPUT.ToString();
            message = UpdateActivity(ref xmlActivity, true, false, false, false);
            if (message == null)
            {
                // xmlActivity now holds whatever UpdateActivity left in it, and it is parsed here
                // as the result document; a string that is not XML makes XPathDocument throw.
                sReader = new System.IO.StringReader(xmlActivity);
                xPathExpNavigatorDoc = new XPathDocument(sReader);
                xPathNavigator = xPathExpNavigatorDoc.CreateNavigator();
                // InnerXml leaves out the wrapper element itself, so OutPutXML is just the
                // sequence of its children.
                xPathNavigatorResult = xPathNavigator.SelectSingleNode("descendant::" + Constants.ACTIVITY_PERFORMERTYPE + "");

                if (xPathNavigatorResult != null)
                {
                    OutPutXML = xPathNavigatorResult.InnerXml;
                }
                else
                    OutPutXML = null;
            }
            else
                OutPutXML = null;
            return message;
        }

        /// <summary>
        /// Builds one PERFORMERTYPE element per PERFORMER under the definition's
        /// ACTIVITY_PERFORMER. Each starts from the definition's type, ID, hours and comments, and
        /// an input PERFORMERTYPE whose ResourceDefinitionID equals that performer ID overrides
        /// them. TaskInformation receives all the elements concatenated without a root.
        /// ContributorInformation and ResourceRequestInformation can be non-empty only when exactly
        /// one performer is defined; otherwise they are empty strings. The return value is the ID
        /// of the last performer processed, or null when there are none.
        /// </summary>
        private string GetPerformerInformation(XPathNavigator ActivityDefNode, ref XPathNavigator InputXMLRootNode, out string TaskInformation,
            out string ContributorInformation, out string ResourceRequestInformation)
        {
            XmlDocument rootDoc = null;
            XmlNode newRootNode = null;
            string performerID = null;
            XPathNavigator xPathNavigatorPerformerDefinition = null;
            XPathNavigator xPathNavigatorPerformerRequestDefinition = null;
            XPathNavigator xPathNavigatorSelectedPerformerRequestDefinition = null;
            XPathNodeIterator xPathPerformerNodeIterator = null;


            string temp_Performer = null;
            string temp_Contributor = null;

            StringBuilder sbTempPerformerRequest = null;
            string performerType = null;
            string hours = null;
            string _elementName = null;
            string _selectedElementName = null;
            string comments = null;
            string isSelected = "0";
            string performerTypeID = string.Empty;
            XPathNodeIterator Performer_Relations_Iterator = null;
            bool isOnlyOnePerformerExists = false;

            
            StringBuilder additionalTask = null;
            string userID = null;
            string userName = null;
            GroupEngine groupEngine;
            StringBuilder taskRequest;

            ContributorInformation = null;
            ResourceRequestInformation = null;
            

            sbTempPerformerRequest = new StringBuilder(100);
            additionalTask = new StringBuilder();
            rootDoc = new XmlDocument();
            StringBuilder _stringBuilder = new StringBuilder();
            rootDoc = new XmlDocument();
            StringBuilder testSB = new StringBuilder();
            groupEngine = new GroupEngine(this.UserID, this.CurrentLanguage, this.TenantName);
            taskRequest = new StringBuilder();

            newRootNode = rootDoc.CreateElement("Root");
            rootDoc.AppendChild(newRootNode);

            xPathPerformerNodeIterator = ActivityDefNode.Select(Constants.ACTIVITY_PERFORMER + "/" + Constants.PERFORMER);
            // With exactly one performer, its ISSELECTED is forced to 1, and the selected relation
            // and contributor or resource request XML may be generated. With two or more
            // performers, selection comes only from the input and defaults to 0.
            if (xPathPerformerNodeIterator != null && xPathPerformerNodeIterator.Count == 1)
                isOnlyOnePerformerExists = true;
            while (xPathPerformerNodeIterator.MoveNext())
            {
                xPathNavigatorPerformerDefinition = xPathPerformerNodeIterator.Current;
                // Each PERFORMER is expected to carry all four of these children. SelectSingleNode
                // returns null for a missing child, and reading Value on that null throws.
                performerType = xPathNavigatorPerformerDefinition.SelectSingleNode(Constants.PERFORMERTYPE).Value;
                performerID = xPathNavigatorPerformerDefinition.SelectSingleNode(Constants.PERFORMERID).Value;
                hours = xPathNavigatorPerformerDefinition.SelectSingleNode(Constants.HOURS).Value;
                comments = xPathNavigatorPerformerDefinition.SelectSingleNode(Constants.COMMENTS).Value;

                xPathNavigatorPerformerDefinition = xPathPerformerNodeIterator.Current;
                // Per-performer values are reset here so that an override or relations matched for
                // the previous performer do not carry over to this one.
                isSelected = "0";
                performerTypeID = string.Empty;
                Performer_Relations_Iterator = null;
                if (InputXMLRootNode != null)
                {
                    // This lookup finds the same input node for every performer. It is kept in a
                    // variable that outlives the loop so it can be deleted once after the loop
                    // ends.
                    xPathNavigatorSelectedPerformerRequestDefinition = InputXMLRootNode.SelectSingleNode(Constants.ACTIVITY_PERFORMERTYPE);
                    if (xPathNavigatorSelectedPerformerRequestDefinition != null)
                    {
                        // Each child present in the matched input node replaces the definition
                        // value, and a missing child leaves the definition value in place.
                        // Example: definition hours 8 and input HOURS 4 give 4, while the comments
                        // stay those of the definition if the input has none.
                        xPathNavigatorPerformerRequestDefinition = xPathNavigatorSelectedPerformerRequestDefinition.SelectSingleNode("" + Constants.PERFORMERTYPE + "[@ResourceDefinitionID = '" + performerID + "']");
                        if (xPathNavigatorPerformerRequestDefinition != null)
                        {
                            if (xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.TYPE) != null)
                                performerType = xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.TYPE).Value;

                            if (xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.HOURS) != null)
                                hours = xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.HOURS).Value;

                            if (xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.COMMENTS) != null)
                                comments = xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.COMMENTS).Value;

                            if (xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.ISSELECTED) != null)
                                isSelected = xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.ISSELECTED).Value;

                            if (xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.PERFORMERTYPEID) != null)
                                performerTypeID = xPathNavigatorPerformerRequestDefinition.SelectSingleNode(Constants.PERFORMERTYPEID).Value;

                            // RELATION children of the matched input node are kept so they can be
                            // copied verbatim in place of the generated relations below.
                            Performer_Relations_Iterator = xPathNavigatorPerformerRequestDefinition.Select(@"child::node()[@TYPE='RELATION']");
                        }
                    }
                }
                  
                // Only the resource category type selects the RESCAT element names. Every other
                // type value, whether group or not, uses the GROUP names.
                if (performerType.ToUpper() == Constants.RESOURCECATEGORY)
                {
                    _elementName = Constants.PERFORMERTYPE_RESCAT;
                    _selectedElementName = Constants.PERFORMERTYPE_SELECTEDRESCAT;
                }
                else
                {
                    _elementName = Constants.PERFORMERTYPE_GROUP;
                    _selectedElementName = Constants.PERFORMERTYPE_SELECTEDGROUP;
                }

                // The PERFORMERTYPE element is left open here and closed after its relations are
                // appended. Comments pass through TrimAndReplaceSpecialChars before insertion,
                // while type and hours are inserted as they are.
                sbTempPerformerRequest.AppendFormat(@"<" + Constants.PERFORMERTYPE + @">
                                                <" + Constants.TYPE + @">{0}</" + Constants.TYPE + @">                                                
                                                <" + Constants.COMMENTS + @">{1}</" + Constants.COMMENTS + @">
                                                <" + Constants.HOURS + @">{2}</" + Constants.HOURS + @">
                                                <" + Constants.ISSELECTED + ">{3}</" + Constants.ISSELECTED + @">",
                                                performerType, ALSpecialCharHandling.TrimAndReplaceSpecialChars(comments), hours, isOnlyOnePerformerExists ? "1" : isSelected);

                // A PERFORMERTYPEID supplied by the input is reused. Without one, GetUniqueId
                // provides a new ID, and the resource request below references that same ID.
                if (String.IsNullOrEmpty(performerTypeID)) performerTypeID = GetUniqueId();

                sbTempPerformerRequest.AppendFormat("<" + Constants.PERFORMERTYPEID + ">{0}</" + Constants.PERFORMERTYPEID + ">", performerTypeID);

                // When the input supplied relations, they replace every generated one. In that
                // case this performer gets no selected relation, contributor or resource request
                // XML, even if it is the only performer.
                if (Performer_Relations_Iterator != null && Performer_Relations_Iterator.Count > 0)
                {
                    foreach (XPathNavigator performerRelationRequest in Performer_Relations_Iterator)
                    {
                        sbTempPerformerRequest.Append(performerRelationRequest.OuterXml);
                    }
                }
                else
                {
                    // The relation element name comes from the type branch above, and its text is
                    // the performer ID.
                    sbTempPerformerRequest.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", _elementName, performerID);

                    if (isOnlyOnePerformerExists)
                    {
                        sbTempPerformerRequest.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", _selectedElementName, performerID);
                        
                        if (performerType.ToUpper() == Constants.GROUP)
                        {
                            // Contributor relations are produced only when the group check reports
                            // a single user. That user's ID is then used as both contributor and
                            // primary contributor; userID and userName are filled by reference.
                            if (groupEngine.checkIfSingleUserExistsforGroup(performerID, ref userID, ref userName))
                            {
                                additionalTask.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + userID + @"</ACTIVITY_CONTRIBUTOR>
              <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>" + userID + "</ACTIVITY_PRIMARYCONTRIBUTOR>");
                            }
                        }
                        else if (performerType.ToUpper() == Constants.RESOURCECATEGORY)
                        {
                            // The request covers the current day only, because FROMDATE and TODATE
                            // both take today's day, month and year. ALLOCATION is the hours value
                            // measured in HOURS. Example: hours 6 gives a one-day DRAFT request
                            // for 6 hours, linked to the performer ID and to the PERFORMERTYPEID
                            // chosen above.
                            taskRequest.Append(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                    <RESOURCEREQUEST>
                                                                        <FROMDATE>
                                                                            <DAY>" + DateTime.Today.Day.ToString() + "</DAY>" + @"
                                                                            <MONTH>" + DateTime.Today.Month.ToString() + "</MONTH>" + @"
                                                                            <YEAR>" + DateTime.Today.Year.ToString() + "</YEAR>" + @"
                                                                        </FROMDATE>
                                                                        <TODATE>                                
                                                                            <DAY>" + DateTime.Today.Day.ToString() + "</DAY>" + @"
                                                                            <MONTH>" + DateTime.Today.Month.ToString() + "</MONTH>" + @"
                                                                            <YEAR>" + DateTime.Today.Year.ToString() + "</YEAR>" + @"
                                                                        </TODATE>
                                                                        <ALLOCATION>" + hours + @"</ALLOCATION>
                                                                        <UNITOFMEASURE>HOURS</UNITOFMEASURE>
                                                                        <STATUS>DRAFT</STATUS>
                                                                        <REQUESTTYPE>WORKBENCH_EXECUTION</REQUESTTYPE>
                                                                        <COMMENTS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(comments) + @"</COMMENTS>
                                                                        <RESCAT_RESREQUEST TYPE='RELATION' PARENTID='True'>" + performerID + @"</RESCAT_RESREQUEST>                                
                                                                        <PERFORMERTYPE_RESREQUEST TYPE='RELATION' PARENTID='True'>" + performerTypeID + @"</PERFORMERTYPE_RESREQUEST>                                
                                                                    </RESOURCEREQUEST>
                                                                </ACTIVITY_RESOURCEREQUEST>");
                        }
                    }
                }
                // Closes the PERFORMERTYPE element opened before the relations, so every performer
                // produces one complete element.
                sbTempPerformerRequest.Append(@"</" + Constants.PERFORMERTYPE + @">");
            }

            // The input ACTIVITY_PERFORMERTYPE node is removed only after all performers are
            // processed, so the caller's input no longer contains it. Deleting it inside the loop
            // would stop later performers from finding their overrides.
            if (InputXMLRootNode != null)
            {
                if (xPathNavigatorSelectedPerformerRequestDefinition != null)
                {
                    xPathNavigatorSelectedPerformerRequestDefinition.DeleteSelf();
                }
            }

            // TaskInformation is a root-less run of PERFORMERTYPE elements; for example, two
            // performers give two sibling elements.
            TaskInformation = sbTempPerformerRequest.ToString();
            ContributorInformation = additionalTask.ToString();
            ResourceRequestInformation = taskRequest.ToString();
            return performerID;
        }

        /// <summary>
        /// Builds the WORKFLOWPROCESS document for a subflow activity. It reads the package and
        /// process reference IDs and the activity name from the definition, and takes the process
        /// XML from the input's SUBFLOWACTIVITY when present. It then sets the start date and adds
        /// a process name and a new process ID when they are missing. The reference IDs and the
        /// serialized document are handed back through the out parameters.
        /// </summary>
        private string GetSubFlowInformation(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, string ActStartDate,
             out string SubFlowPackageDefID, out string SubFlowProcessDefID, out string SubFlowProcess)
        {
            string subFlowProcessID = null;
            string subFlowPackageDefID = null;
            string subFlowProcessDefID = null;
            XPathNavigator xPathNav = null;
            string temp = null;
            string subFlowProcessName = null;
            string subFlowProcess = null;
            XmlDocument subFlowProcessDoc = null;
            XmlNode workflowProcess = null;
            XmlNode xmlnode = null;
            XmlNode xmlnode1 = null;
            XmlAttribute xmlAttribute = null;

            subFlowProcessDoc = new XmlDocument();
            // A missing package or process reference leaves the matching output null rather than
            // failing.
            xPathNav = ActivityDefNode.SelectSingleNode(Constants.ACTIVITY_SUBFLOWINFORMATION + "/" + Constants.SUBFLOWINFORMATION + "/" + Constants.PACKAGEREFID);
            if (xPathNav != null)
            {
                subFlowPackageDefID = xPathNav.Value;
            }
            xPathNav = ActivityDefNode.SelectSingleNode(Constants.ACTIVITY_SUBFLOWINFORMATION + "/" + Constants.SUBFLOWINFORMATION + "/" + Constants.PROCESSREFID);
            if (xPathNav != null)
            {
                subFlowProcessDefID = xPathNav.Value;
            }
            // The activity name becomes the subflow's PROCESSNAME, but only when the subflow XML
            // does not already contain one.
            xPathNav = ActivityDefNode.SelectSingleNode("" + Constants.ACTIVITYNAME + "");
            if (xPathNav != null)
            {
                subFlowProcessName = xPathNav.Value;
                xPathNav = null;
            }


            if (InputXMLRootNode != null)
            {
                // SUBFLOWACTIVITY is removed from the input once read. Its inner XML must be a
                // single well-formed element named WORKFLOWPROCESS, or LoadXml or the lookups
                // below fail.
                xPathNav = InputXMLRootNode.SelectSingleNode("SUBFLOWACTIVITY");
                if (xPathNav != null)
                {
                    subFlowProcess = xPathNav.InnerXml;
                    xPathNav.DeleteSelf();
                    subFlowProcessDoc.LoadXml(subFlowProcess);
                    workflowProcess = subFlowProcessDoc.SelectSingleNode("" + Constants.WORKFLOWPROCESS + "");

                    // An existing STARTDATE is reused whether or not it has children, and a
                    // missing one is appended. Either way its content is replaced with
                    // ActStartDate, which is set as InnerXml and so may contain child elements.
                    // Example: an empty STARTDATE element is filled, not duplicated.
                    xmlnode = workflowProcess.SelectSingleNode("" + Constants.STARTDATE + "");
                    if (xmlnode != null && xmlnode.HasChildNodes)
                    {
                        xmlnode.InnerXml = ActStartDate;
                    }
                    else
                    {
                        xmlnode = xmlnode ?? workflowProcess.AppendChild(subFlowProcessDoc.CreateElement("" + Constants.STARTDATE + ""));
                        xmlnode.InnerXml = ActStartDate;
                    }
                }
                else
                {
                    // Without a SUBFLOWACTIVITY the document is built from the definition: a
                    // WORKFLOWPROCESS root whose ProcessDefinitionID attribute is the definition's
                    // process reference ID, holding only STARTDATE.
                    workflowProcess = subFlowProcessDoc.CreateElement("" + Constants.WORKFLOWPROCESS + "");
                    xmlAttribute = subFlowProcessDoc.CreateAttribute("ProcessDefinitionID");
                    xmlAttribute.InnerText = subFlowProcessDefID;
                    workflowProcess.Attributes.Append(xmlAttribute);
                    subFlowProcessDoc.AppendChild(workflowProcess);

                    xmlnode = workflowProcess.AppendChild(subFlowProcessDoc.CreateElement("" + Constants.STARTDATE + ""));
                    xmlnode.InnerXml = ActStartDate;
                }
            }
            else
            {
                // With no input root at all, the same definition-based document is built as in the
                // branch above.
                workflowProcess = subFlowProcessDoc.CreateElement("" + Constants.WORKFLOWPROCESS + "");
                xmlAttribute = subFlowProcessDoc.CreateAttribute("ProcessDefinitionID");
                xmlAttribute.InnerText = subFlowProcessDefID;
                workflowProcess.Attributes.Append(xmlAttribute);
                subFlowProcessDoc.AppendChild(workflowProcess);


                xmlnode = workflowProcess.AppendChild(subFlowProcessDoc.CreateElement("" + Constants.STARTDATE + ""));
                xmlnode.InnerXml = ActStartDate;
            }
            // The root is selected again so that the checks below work on the document whichever
            // of the three branches produced it.
            workflowProcess = subFlowProcessDoc.SelectSingleNode("" + Constants.WORKFLOWPROCESS + "");
            xmlnode1 = workflowProcess.SelectSingleNode("" + Constants.PROCESSNAME + "");
            if (xmlnode1 == null)
            {
                xmlnode1 = subFlowProcessDoc.CreateElement("" + Constants.PROCESSNAME + "");
                xmlnode1.InnerText = subFlowProcessName;
                workflowProcess.AppendChild(xmlnode1);
            }
            // A WORKFLOWPROCESSID already present in the input subflow XML is kept; otherwise a
            // fresh unique ID is added on every call.
            xmlnode1 = workflowProcess.SelectSingleNode("" + Constants.WORKFLOWPROCESSID + "");
            if (xmlnode1 == null)
            {
                xmlnode1 = subFlowProcessDoc.CreateElement("" + Constants.WORKFLOWPROCESSID + "");
                xmlnode1.InnerText = GetUniqueId();
                workflowProcess.AppendChild(xmlnode1);
            }



            SubFlowPackageDefID = subFlowPackageDefID;
            SubFlowProcessDefID = subFlowProcessDefID;
            // SubFlowProcess is the whole serialized document, including any elements the input
            // subflow XML carried beyond those handled here.
            SubFlowProcess = subFlowProcessDoc.OuterXml;
            return subFlowProcessID;
        }

        /// <summary>
        /// Produces up to two TRANSITIONRESTRICTION elements, Join first and then Split, each
        /// naming its kind and holding the TYPE value from its source. They are returned
        /// concatenated without a root, and an empty string means neither was found. The input's
        /// TRANSITIONRESTRICTIONSFORACTIVITY node is deleted afterwards.
        /// </summary>
        private string GetTransitionRestriction(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, out string TransRestriction,
            ref bool IsParentID)
        {
            string ExpressionID = null;
            XPathNavigator xPathNav, TransResNode;
            StringBuilder sbTransResInfo = new StringBuilder();

            // For Join, an input root with children is searched first, and the definition is used
            // when the input has no JOIN. A null or childless input root goes straight to the
            // definition.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                xPathNav = InputXMLRootNode.SelectSingleNode("" + "TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/JOIN" + "");
                if (xPathNav != null)
                {
                    sbTransResInfo.Append("<" + Constants.TRANSITIONRESTRICTION + ">");
                    sbTransResInfo.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                    // A JOIN without a TYPE child still yields an element, holding only the type
                    // name.
                    TransResNode = xPathNav.SelectSingleNode("" + Constants.TYPE + "");
                    if (TransResNode != null)
                    {
                        sbTransResInfo.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", TransResNode.Value);
                    }
                    sbTransResInfo.Append("</TRANSITIONRESTRICTION>");
                    TransResNode = null;
                    xPathNav = null;
                }
                else
                {
                    xPathNav = ActivityDefNode.SelectSingleNode("" + Constants.ACTIVITY_TRANSITIONRESTRICTIONS + "/" + Constants.TRANSITIONRESTRICTION + "/" + Constants.JOIN + "");
                    if (xPathNav != null)
                    {
                        sbTransResInfo.Append("<TRANSITIONRESTRICTION>");
                        sbTransResInfo.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                        TransResNode = xPathNav.SelectSingleNode("" + Constants.TYPE + "");
                        if (TransResNode != null)
                        {
                            sbTransResInfo.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", TransResNode.Value);
                        }
                        sbTransResInfo.Append("</TRANSITIONRESTRICTION>");
                        TransResNode = null;
                        xPathNav = null;
                    }
                }
            }
            else
            {
                // With no usable input, the Join restriction comes from the definition's
                // ACTIVITY_TRANSITIONRESTRICTIONS.
                xPathNav = ActivityDefNode.SelectSingleNode("" + Constants.ACTIVITY_TRANSITIONRESTRICTIONS + "/" + Constants.TRANSITIONRESTRICTION + "/" + Constants.JOIN + "");
                if (xPathNav != null)
                {
                    sbTransResInfo.Append("<TRANSITIONRESTRICTION>");
                    sbTransResInfo.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                    TransResNode = xPathNav.SelectSingleNode("" + Constants.TYPE + "");
                    if (TransResNode != null)
                    {
                        sbTransResInfo.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", TransResNode.Value);
                    }
                    sbTransResInfo.Append("</TRANSITIONRESTRICTION>");
                    TransResNode = null;
                    xPathNav = null;
                }
            }
            // For Split, an input root with children is the only source, with no fallback to the
            // definition. Example: an input with children but no SPLIT, and a definition holding
            // JOIN AND and SPLIT XOR, give only the Join element with AND.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                xPathNav = InputXMLRootNode.SelectSingleNode("" + "TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/SPLIT" + "");
                if (xPathNav != null)
                {
                    sbTransResInfo.Append("<TRANSITIONRESTRICTION>");
                    sbTransResInfo.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");
                    TransResNode = xPathNav.SelectSingleNode("" + Constants.TYPE + "");
                    if (TransResNode != null)
                    {
                        sbTransResInfo.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", TransResNode.Value);
                    }
                    sbTransResInfo.Append("</TRANSITIONRESTRICTION>");
                    TransResNode = null;
                    xPathNav = null;
                }
            }
            else
            {
                // A null or childless input root takes the Split restriction from the definition
                // instead.
                xPathNav = ActivityDefNode.SelectSingleNode("" + Constants.ACTIVITY_TRANSITIONRESTRICTIONS + "/" + Constants.TRANSITIONRESTRICTION + "/" + Constants.SPLIT + "");
                if (xPathNav != null)
                {
                    sbTransResInfo.Append("<TRANSITIONRESTRICTION>");
                    sbTransResInfo.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");
                    TransResNode = xPathNav.SelectSingleNode("" + Constants.TYPE + "");
                    if (TransResNode != null)
                    {
                        sbTransResInfo.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", TransResNode.Value);
                    }
                    sbTransResInfo.Append("</TRANSITIONRESTRICTION>");
                    TransResNode = null;
                    xPathNav = null;
                }
            }
            // The deletion comes after both lookups because both read from the node removed here.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                xPathNav = InputXMLRootNode.SelectSingleNode("" + Constants.TRANSITIONRESTRICTIONSFORACTIVITY + "");
                if (xPathNav != null)
                {
                    xPathNav.DeleteSelf();
                }
            }


            // TransRestriction is empty when neither source held a JOIN or SPLIT.
            TransRestriction = sbTransResInfo.ToString();
            return ExpressionID;
        } 
        #endregion
    }
}
