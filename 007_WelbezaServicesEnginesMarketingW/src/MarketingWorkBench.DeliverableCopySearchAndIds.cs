/*
 * Prepares a deliverable, stored as a WORKFLOWPROCESS entity, for copying by building requests and
 * rewriting XML. One method builds the SEARCH request that reads a process by ID with its
 * activities, transitions, workflow information, asset references, deny-access lists and
 * attachments flagged FileRequired='YES'. Another asks OMInterface for an entity's facet-level
 * type hierarchy and returns error XML on failure or null on success. Two methods take a type
 * hierarchy navigator and, for each related facet type, either pass its primary key name to
 * RemovePrimaryKeys or give every matching element fresh unique IDs.
 * UpdateActivitiesAndTransitions rewrites a process node in place with new IDs and bare ID
 * references, adjusts performer and contributor choices, and returns a table of old activity IDs
 * to definition IDs.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Text;

using Welbeza;
using Welbeza.Framework;
using Welbeza.ProcessManager;
using Welbeza.Services.Engines.UGMEngine;


namespace Welbeza.Services.Engines.MarketingWorkBenchEngine 
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region "private methods"

        /// <summary>
        /// To get the search XML to be executed to fetch the complete definition of the deliverable
        /// Digiassetlist shared in deliverable to be marked as FILEREQUIRED='YES' for the embedding files
        /// </summary>
        private string getSearchXMLForCopyDeliverable(string DelID)
        {
            
            StringBuilder sbSearchXML = null;
            string strSearchXML;

            try
            {

                // The request targets the WORKFLOWPROCESS entity with authorization and all-facet
                // search switched off. It reads the process fields and the manager's USERID, plus
                // activities with their ACTIVITY_INFORMATION and the ACTIVITYID of both ends of
                // each transition. Deny-access groups are limited to ISDELETED 0 and deny-access
                // users to STATUS ACTIVE. The single top-level filter matches WORKFLOWPROCESSID to
                // DelID. The initial capacity of 100 is only a starting size, and the builder
                // grows to hold the whole template.
                sbSearchXML = new StringBuilder(100);
                // Placeholders {0} to {6} take the arguments in order, with the session values
                // from the engine's SessionID, Language, TenantName and UserID fields. The
                // template holds no other braces, so any literal brace added later must be doubled
                // as {{ or }} or AppendFormat throws a FormatException. Only DelID passes through
                // SecurityElement.Escape, so an ID such as A&B is written as A&amp;B inside
                // EXPRESSIONVALUE. The other values are inserted as they are.
                sbSearchXML.AppendFormat
                (@"<SEARCH>
                                                <TARGETOBJECT>{0}</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>{1}</TARGETOBJECTTYPE>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='{2}' Language='{3}' TenantName='{4}' UserID='{5}' />
                                                <TARGETENTITY>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                            <ALIAS>PROCESSNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                            <ALIAS>DESCRIPTION</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>STARTDATE</FIELDNAME>
			                                            <ALIAS>STARTDATE</ALIAS>
                                                    </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                                <ALIAS>DUEDATE</ALIAS>
                                                    </EXPRESSION>                                                    
                                                    <EXPRESSION>
                                                        <FIELDNAME>SOLUTIONNAME</FIELDNAME>
			                                            <ALIAS>SOLUTIONNAME</ALIAS>
                                                    </EXPRESSION>
                                                   <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME FileRequired='YES'>ATTACHMENTS</FIELDNAME>
			                                            <ALIAS>ATTACHMENTS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
			                                                <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                 </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
			                                                <ALIAS>ACTIVITYNAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                                <ALIAS>DESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
			                                                <ALIAS>STARTACTIVITY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
			                                                <ALIAS>ENDACTIVITY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                                <ALIAS>STARTDATE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                                <ALIAS>DUEDATE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
			                                                <ALIAS>ACTIVITYTYPE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
			                                                <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
			                                                <ALIAS>SEQUENCENUMBER</ALIAS>
                                                        </EXPRESSION>
                                                       <EXPRESSION>
                                                            <FIELDNAME>STATUS</FIELDNAME>
			                                                <ALIAS>STATUS</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>INSTRUCTIONS</FIELDNAME>
			                                                <ALIAS>INSTRUCTIONS</ALIAS>
                                                        </EXPRESSION>
                                                       <EXPRESSION>
                                                            <FIELDNAME>TASKTYPE</FIELDNAME>
			                                                <ALIAS>TASKTYPE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                   <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTMODE</FIELDNAME>
			                                                <ALIAS>STARTMODE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FINISHMODE</FIELDNAME>
			                                                <ALIAS>FINISHMODE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
			                                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
			                                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
			                                                <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
			                                                <ALIAS>STARTDATELOCKED</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>PERCENTDONE</FIELDNAME>
		                                                    <ALIAS>PERCENTDONE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTUALPARAMETERS</FIELDNAME>
			                                                <ALIAS>ACTUALPARAMETERS</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DURATION</FIELDNAME>
			                                                <ALIAS>DURATION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>GRAPHICSINFO</FIELDNAME>
			                                                <ALIAS>GRAPHICSINFO</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                   </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_TRANSITION'>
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
                                                <RELATIONSHIP NAME ='WORKFLOWPROCESS_WORKFLOWINFORMATION'/>
                                                <RELATIONSHIP NAME ='PROCESS_INFORMATION'/>
                                                <RELATIONSHIP NAME='PROCESS_ASSETREFERENCES'>
                                                   <SLECTLIST>
                                                       <EXPRESSION><FIELDNAME>DIGITALASSETID</FIELDNAME></EXPRESSION>
                                                   </SLECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSDENYACCESS_GROUP'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>GROUPID</FIELDNAME>
			                                                    <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>                                                            
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>ISDELETED</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSDENYACCESS_USER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>USERID</FIELDNAME>
			                                                    <ALIAS>USERID</ALIAS>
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
                                                <FILTERLIST>                                                    
                                                    <FILTER>
                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{6}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                          </SEARCH>"
                , "WORKFLOWPROCESS", "ENTITY", SessionID, Language, TenantName, UserID, System.Security.SecurityElement.Escape(DelID));

                // Reached only when formatting succeeded, so the returned string is always the
                // complete SEARCH document.
                strSearchXML = sbSearchXML.ToString();



            }
            catch (Exception Ex)
            {
                // Any formatting exception is passed on to the caller, and no partial XML is
                // returned.
                throw Ex;
            }
            return strSearchXML;
        }

        /// <summary>
        /// To get the hierarchy associated to the deliverable entity
        /// </summary>
        internal string GetAssociatedFacetTypeHierarchy(string ObjectName, string ObjectType, ref string AssociatedFacetTypeXML)
        {

            string strErr = null;
            OperationQueue objOpQueue = null;
            Operation objOp = null;
            OMInterface om = null;
            string strTypeData = null;
            string strGetTypeReqXML = null;


            try
            {

                // The interface is built from the same UserID, Language and TenantName that the
                // engine uses in its search requests.
                om = new OMInterface(UserID, Language, TenantName);

                // prepare the command to generate the ne type XML
                objOpQueue = new OperationQueue(false);
                // The queue carries a single RELATION / READTYPEHIERARCHY operation. ObjectName
                // and ObjectType go in unchanged as TYPENAME and OBJECTTYPE, and HIERARCHYLEVEL is
                // fixed to FACET.
                objOp = new Operation("RELATION", "READTYPEHIERARCHY");
                objOp.AddParameter("TYPENAME", ObjectName);
                objOp.AddParameter("OBJECTTYPE", ObjectType);
                objOp.AddParameter("HIERARCHYLEVEL", "FACET");
                objOpQueue.AddOperation(objOp);
                // The queue is serialized to request XML, which is the only input GetTypeData
                // receives.
                strGetTypeReqXML = objOpQueue.Xml;

                // get the data for the type request xml
                om = new OMInterface(UserID, Language, TenantName);
                // The hierarchy comes back through the ref argument. The return value is used only
                // as an error signal.
                strTypeData = om.GetTypeData(strGetTypeReqXML, ref AssociatedFacetTypeXML);

                // A non-null result is treated as a failure. It is wrapped by
                // ALEngineError.PrepareErrorXML and handed back to the caller instead of the
                // hierarchy.
                if (strTypeData != null)
                {
                    strErr = ALEngineError.PrepareErrorXML(strTypeData);
                    return strErr;
                }

            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            // Null means success, so a caller must test the return for null and then read
            // AssociatedFacetTypeXML.
            return null;
        }


        /// <summary>
        /// This method removes all the primary key's value based on type XML definition
        /// </summary>
        /// <param name="xpNav_Type"></param>
        /// <param name="EntityFacetXML"></param>
        private void RemovePrimaryKeyFromTypeXML(System.Xml.XPath.XPathNavigator xpNav_Type, ref string EntityFacetXML)
        {
            XPathNodeIterator xpNdItr_RelFacettype = null;
            string strPrimaryKey = null;

            try
            {

                // ****** RELATIONAL FACET TRAVERSAL ******
                xpNdItr_RelFacettype = xpNav_Type.Select("descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                // The descendant axis is taken from the navigator's current position, so only
                // related facet types beneath the node the caller placed it on are visited, in
                // document order.
                while (xpNdItr_RelFacettype.MoveNext())
                {
                    // Each TYPE must have a PRIMARYKEY child. Otherwise SelectSingleNode returns
                    // null, reading Value throws, and the catch passes the exception on.
                    strPrimaryKey = xpNdItr_RelFacettype.Current.SelectSingleNode("PRIMARYKEY").Value;
                    // EntityFacetXML is passed by ref on every pass, so each call works on the
                    // result of the previous one and the removals add up across all related facet
                    // types.
                    RemovePrimaryKeys(ref EntityFacetXML, strPrimaryKey);
                }


            }
            catch (Exception Ex)
            {
                // The exception is passed on unchanged, and EntityFacetXML keeps whatever the
                // calls that already ran left in it.
                throw Ex;
            }

        }

        /// <summary>
        /// This method assigns the new primary key's value base on type XML definition
        /// </summary>
        private void UpdatePrimaryKeyFromTypeXML(System.Xml.XPath.XPathNavigator xpNav_Type, ref string EntityFacetXML)
        {
            XmlDocument xDoc_Entity = null;
            System.Xml.XPath.XPathNavigator xpNav_Entity = null;
            XPathNodeIterator xpNdItr_RelFacettype = null;
            XPathNodeIterator xpNdItr_PrimaryKey = null;
            XPathNodeIterator xpNdItr_RelationName = null;
            string strPrimaryKey = null;
            string strRelationName = null;
            ulong iUniqueID = 0;

            try
            {

                // The entity XML must be well formed, or LoadXml throws before any ID is changed
                // and the ref string is left untouched.
                xDoc_Entity = new XmlDocument();
                xDoc_Entity.LoadXml(EntityFacetXML);
                // The navigator comes from an editable XmlDocument, so the SetValue and
                // CreateAttribute calls below change xDoc_Entity directly.
                xpNav_Entity = xDoc_Entity.CreateNavigator();

                // ****** RELATIONAL FACET TRAVERSAL ******
                xpNdItr_RelFacettype = xpNav_Type.Select("descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                // Each related facet type is handled fully, key IDs first and then relation
                // markers, before the next type is read.
                while (xpNdItr_RelFacettype.MoveNext())
                {
                    strPrimaryKey = xpNdItr_RelFacettype.Current.SelectSingleNode("PRIMARYKEY").Value;
                    // GetAttribute returns an empty string when RelationshipName is missing, which
                    // makes the later "descendant::" expression invalid and causes Select to
                    // throw.
                    strRelationName = xpNdItr_RelFacettype.Current.GetAttribute("RelationshipName", "");

                    // Quick nav to all the primary keys (most likely there will be only one)
                    xpNdItr_PrimaryKey = xpNav_Entity.Select("descendant::" + strPrimaryKey);
                    // Every element named after the key gets its own ID, including nested ones.
                    // For example, two related rows that each hold a ROWID element end up with two
                    // different new values.
                    while (xpNdItr_PrimaryKey.MoveNext())
                    {
                        // GenerateUniqueID writes the new value into iUniqueID through ref.
                        // SetValue then replaces the element's content with that number as text.
                        Welbeza.ALCommon.GenerateUniqueID(ref iUniqueID);
                        xpNdItr_PrimaryKey.Current.SetValue(iUniqueID.ToString());
                    }

                    // Quick nav to all the RELATION names
                    xpNdItr_RelationName = xpNav_Entity.Select("descendant::" + strRelationName);
                    // These are the elements named after the relationship, which are flagged as
                    // relations so they are read as references.
                    while (xpNdItr_RelationName.MoveNext())
                    {
                        // MoveToAttribute moves the iterator's current navigator onto the TYPE
                        // attribute when it exists, and an existing TYPE value is kept as it is.
                        if (xpNdItr_RelationName.Current.MoveToAttribute("TYPE", ""))
                        {
                            // Moves the navigator back from the attribute to its element before
                            // the iterator advances.
                            xpNdItr_RelationName.Current.MoveToParent();
                        }
                        else
                        {
                            // Elements without TYPE receive TYPE='RELATION', and the navigator
                            // stays on the element.
                            xpNdItr_RelationName.Current.CreateAttribute("", "TYPE", "", "RELATION");
                        }
                    }

                }

                // The edited document is written back into the ref string. This is the only way
                // the caller sees the new IDs.
                EntityFacetXML = xDoc_Entity.OuterXml;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        /// <summary>
        /// This method assigns new IDs to the activities, transitions, performer types and resource requests of the workflow process
        /// </summary>
        private void UpdateActivitiesAndTransitions(ref System.Xml.XmlNode WorkflowProcessNode, out Hashtable Ht_ActDefID)
        {
            System.Xml.XmlNodeList xmlActivityNodeList = null;
            System.Xml.XmlNode xmlTransitionNode = null;
            System.Xml.XmlNode xmlTransitionIDParentNode = null;
            System.Xml.XmlNode xmlTransitionIDNode = null;
            System.Xml.XmlNodeList xmlActivityNodeListInWF = null;
            string strOldActID = null;
            string strActDefId = null;
            ulong iNewActID = 0;
            ulong iNewTransitionID = 0;
            System.Xml.XmlNodeList xmlPerformerTypeList = null;
            System.Xml.XmlNode xmlActivityNode = null;
            System.Xml.XmlNode xmlPerformer_ResCat = null;
            System.Xml.XmlNode xmlPerformer_Group = null;
            System.Xml.XmlNode xmlPerformerType_contributor = null;
            System.Xml.XmlNode xmlImpliedResReq = null;
            ulong iNewImpliedResReqID = 0;
            ulong iNewPerformerTypeID = 0;
            string strResourceCatID = null;
            string strGroupID = null;
            string strDefaultResCat = null;
            string strDefaultPerformerType = null;
            string strFirstChildOf_PerformerType = null;
            // Set to true when the performer type being processed has ISSELECTED equal to 1.
            bool iDefaultProcess = false;
            string strDefaultPerformerTypeID = null;
            string strDefaultGroup = null;
            // The same flag is also filled from a group's ISDELETED value further down.
            bool RCDeleted = false; //The resource category had become obsolete or may have been deleted !!
            // Holds the process WORKFLOWSUBCATEGORY. A value of TRACKING later makes the current
            // user the contributor.
            string strProcessCommunicationLvl = null;

            try
            {
                // Only direct PROCESS_ACTIVITY/ACTIVITY children of the process node are
                // rewritten.
                xmlActivityNodeList = WorkflowProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");

                // SetAttribute overwrites any existing TYPE value, so the activity container
                // always ends up marked as a relation.
                if (WorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY") != null)
                    ((System.Xml.XmlElement)(WorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY"))).SetAttribute("TYPE", "RELATION");


                // Maps each activity's old ACTIVITYID to its ACTIVITYDEFINITIONID. It is assigned
                // inside the try, so it is only valid when the method returns normally.
                Ht_ActDefID = new Hashtable();

                // save the token of default resource / performer type for the process
                if (WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION") != null)
                    strProcessCommunicationLvl = WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").InnerText;
                

                // Changes inside the loop replace the children of an activity but never the
                // activity element itself, so the list gathered above stays usable.
                foreach (System.Xml.XmlNode childActivityNode in xmlActivityNodeList)
                {
                    // These values are reset for each activity so that one activity's selected
                    // performer, group or resource category does not carry over into the next.
                    iDefaultProcess = false;
                    strFirstChildOf_PerformerType = null;
                    strOldActID = null;
                    strDefaultResCat = null;
                    strActDefId = null;
                    strGroupID = null;
                    strDefaultPerformerTypeID = null;
                    strDefaultGroup = null;

                    // UniqueID.Read writes the activity's new ID into iNewActID through ref.
                    Welbeza.UniqueID.Read(ref iNewActID);

                    // The old ID must be read before ACTIVITYID is overwritten, because
                    // transitions still point to activities by their old ID. Hashtable.Add throws
                    // if two activities share an old ID.
                    strOldActID = childActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                    // Every activity needs
                    // ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID, or reading
                    // InnerText throws.
                    strActDefId = childActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID").InnerText;

                    childActivityNode.SelectSingleNode("ACTIVITYID").InnerText = iNewActID.ToString();

                    //save the reference in hashtable
                    Ht_ActDefID.Add(strOldActID, strActDefId);

                    // This is repeated for each activity, but SetAttribute leaves a single TYPE
                    // attribute.
                    if (WorkflowProcessNode.SelectSingleNode("PROCESS_TRANSITION") != null)
                        ((System.Xml.XmlElement)(WorkflowProcessNode.SelectSingleNode("PROCESS_TRANSITION"))).SetAttribute("TYPE", "RELATION");

                    // The expression matches any child of a TRANSITION, such as FROMACTIVITY or
                    // TOACTIVITY, that still holds a nested ACTIVITY with the old ID. The ID is
                    // placed inside single quotes.
                    xmlActivityNodeListInWF = WorkflowProcessNode.SelectNodes("PROCESS_TRANSITION/TRANSITION/node()/ACTIVITY[ACTIVITYID='" + strOldActID + "']");

                    foreach (System.Xml.XmlNode fromToActivityNode in xmlActivityNodeListInWF)
                    {
                        // The parent is the transition end element that holds the nested activity.
                        xmlTransitionNode = fromToActivityNode.ParentNode;

                        // The nested activity is dropped, so this end no longer matches any later
                        // old-ID query.
                        xmlTransitionNode.RemoveChild(fromToActivityNode);
                        ((System.Xml.XmlElement)(xmlTransitionNode)).SetAttribute("TYPE", "RELATION");

                        // The end becomes a bare reference. For example, a FROMACTIVITY holding an
                        // ACTIVITY with ID 10 becomes FROMACTIVITY TYPE='RELATION' with the new
                        // activity ID as text.
                        xmlTransitionNode.InnerText = iNewActID.ToString();

                        // Moves up to the TRANSITION element that owns this end.
                        xmlTransitionIDParentNode = xmlTransitionNode.ParentNode;

                        xmlTransitionIDNode = xmlTransitionIDParentNode.SelectSingleNode("TRANSITIONID");
                        // A new TRANSITIONID is generated each time one of the transition's ends
                        // is rewritten. A transition from A to B gets one ID while A is processed
                        // and another while B is processed, and the last one stays.
                        if (xmlTransitionIDNode != null)
                        {
                            Welbeza.ALCommon.GenerateUniqueID(ref iNewTransitionID);
                            xmlTransitionIDNode.InnerText = iNewTransitionID.ToString();
                        }

                    }

                    if (childActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE") != null)
                    {
                        // Marks the performer type container as a relation through a navigator
                        // over the node.
                        childActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE").CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                        xmlPerformerTypeList = childActivityNode.SelectNodes("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE");
                        // Each performer type gets a new ID, and its resource category and group
                        // are collapsed to bare references.
                        foreach (System.Xml.XmlNode childPerformerTypeNode in xmlPerformerTypeList)
                        {

                            System.Xml.XmlNode xmlPerformerTypeID = childPerformerTypeNode.SelectSingleNode("PERFORMERTYPEID");

                            // Performer types without PERFORMERTYPEID keep no ID of their own, and
                            // iNewPerformerTypeID still holds the last generated value.
                            if (xmlPerformerTypeID != null)
                            {
                                Welbeza.ALCommon.GenerateUniqueID(ref iNewPerformerTypeID);
                                xmlPerformerTypeID.InnerText = iNewPerformerTypeID.ToString();
                            }

                            // iDefaultProcess is reset for each performer type. A performer type
                            // without ISSELECTED is treated as not selected.
                            iDefaultProcess = false;
                            // Only the exact text "1" counts as selected.
                            if (childPerformerTypeNode.SelectSingleNode("ISSELECTED") != null)
                                iDefaultProcess = childPerformerTypeNode.SelectSingleNode("ISSELECTED").InnerText == "1" ? true : false;

                            // Only the first selected performer type's TYPE is recorded. It is
                            // read before the obsolete fallbacks below can change TYPE to User, so
                            // it keeps the original value.
                            if (iDefaultProcess && strFirstChildOf_PerformerType == null)
                                strFirstChildOf_PerformerType = childPerformerTypeNode.SelectSingleNode("TYPE").InnerText;


                            // The resource category reference of this performer type, if it has
                            // one.
                            xmlPerformer_ResCat = childPerformerTypeNode.SelectSingleNode("PERFORMERTYPE_RESCAT");

                            if (xmlPerformer_ResCat != null)
                            {
                                // RESOURCECAT must contain both RESOURCECATID and ISOBSOLETE, or
                                // InnerText throws on null.
                                strResourceCatID = xmlPerformer_ResCat.SelectSingleNode("RESOURCECAT/RESOURCECATID").InnerText;
                                RCDeleted = (xmlPerformer_ResCat.SelectSingleNode("RESOURCECAT/ISOBSOLETE").InnerText == "1" ? true : false);

                                // RemoveAll removes both the children and the attributes, so the
                                // node is rebuilt as bare ID text with TYPE='RELATION'.
                                xmlPerformer_ResCat.RemoveAll();
                                xmlPerformer_ResCat.InnerText = strResourceCatID;
                                xmlPerformer_ResCat.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                // A selected and still-valid category is copied into a
                                // PERFORMERTYPE_SELECTEDRESCAT element.
                                if (iDefaultProcess && !RCDeleted)
                                {
                                    // Appending through InnerXml re-parses all children of the
                                    // performer type, so node references fetched earlier no longer
                                    // sit in the tree. The group node is therefore looked up only
                                    // afterwards.
                                    childPerformerTypeNode.InnerXml += "<PERFORMERTYPE_SELECTEDRESCAT TYPE='RELATION'>" + strResourceCatID + "</PERFORMERTYPE_SELECTEDRESCAT>";
                                }
                                else if (iDefaultProcess)
                                {
                                    // A selected but obsolete category falls back to a plain User
                                    // performer when ALLOWEDTYPE is ALL. Otherwise the performer
                                    // type is deselected.
                                    if (childPerformerTypeNode.SelectSingleNode("ALLOWEDTYPE").InnerText == "ALL")
                                    {
                                        childPerformerTypeNode.SelectSingleNode("TYPE").InnerText = "User";
                                        childPerformerTypeNode.RemoveChild(xmlPerformer_ResCat);
                                    }
                                    else
                                    {
                                        childPerformerTypeNode.SelectSingleNode("ISSELECTED").InnerText = "0";
                                    }

                                    // The activity's whole resource request is removed in this
                                    // case, so the resource request block below is skipped for
                                    // this activity.
                                    System.Xml.XmlNode xmlResourceRequestNode = childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST");
                                    if (xmlResourceRequestNode != null)
                                        childActivityNode.RemoveChild(xmlResourceRequestNode);
                                }

                                // The first performer type that has a resource category sets the
                                // activity's default performer type ID, using the last generated
                                // performer type ID.
                                if (string.IsNullOrEmpty(strDefaultPerformerTypeID))
                                    strDefaultPerformerTypeID = iNewPerformerTypeID.ToString();

                                // A selected category becomes the category written into the
                                // resource request, even when it is obsolete.
                                if (iDefaultProcess)
                                    strDefaultResCat = strResourceCatID;
                            }

                            // This lookup comes after any InnerXml rebuild above, so it finds the
                            // node that is in the tree now.
                            xmlPerformer_Group = childPerformerTypeNode.SelectSingleNode("PERFORMERTYPE_GROUP");

                            if (xmlPerformer_Group != null)
                            {
                                strGroupID = xmlPerformer_Group.SelectSingleNode("GROUP/GROUPID").InnerText;
                                // The flag now reflects whether the group is deleted.
                                RCDeleted = (xmlPerformer_Group.SelectSingleNode("GROUP/ISDELETED").InnerText == "1" ? true : false);

                                // The group reference is collapsed to bare ID text in the same way
                                // as the resource category.
                                xmlPerformer_Group.RemoveAll();
                                xmlPerformer_Group.InnerText = strGroupID;
                                xmlPerformer_Group.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                // A selected, non-deleted group is recorded as strDefaultGroup,
                                // which the contributor check uses.
                                if (iDefaultProcess && !RCDeleted)
                                {
                                    childPerformerTypeNode.InnerXml += "<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>" + strGroupID + "</PERFORMERTYPE_SELECTEDGROUP>";
                                    strDefaultGroup = strGroupID;
                                }
                                else if (iDefaultProcess)
                                {
                                    // This is the same fallback as for an obsolete category,
                                    // except that the resource request is kept.
                                    if (childPerformerTypeNode.SelectSingleNode("ALLOWEDTYPE").InnerText == "ALL")
                                    {
                                        childPerformerTypeNode.SelectSingleNode("TYPE").InnerText = "User";
                                        childPerformerTypeNode.RemoveChild(xmlPerformer_Group);
                                    }
                                    else
                                    {
                                        childPerformerTypeNode.SelectSingleNode("ISSELECTED").InnerText = "0";
                                    }
                                }
                            }

                        } //for each performer type node

                    } //If ACTIVITY_PERFORMERTYPE node exists.


                    // Contributors are reworked only when some performer type was selected and its
                    // original TYPE, compared in upper case, is not RESOURCECATEGORY.
                    if (!string.IsNullOrEmpty(strFirstChildOf_PerformerType) && strFirstChildOf_PerformerType.ToUpper() != "RESOURCECATEGORY")
                    {
                        xmlPerformerType_contributor = childActivityNode.SelectSingleNode("ACTIVITY_CONTRIBUTOR");

                        if (xmlPerformerType_contributor != null)
                        {
                            // This path handles contributors with no USER/RESOURCEDEF_USER
                            // element.
                            if (xmlPerformerType_contributor.SelectSingleNode("USER/RESOURCEDEF_USER") == null)
                            {
                                // When a valid selected group exists, the contributor is kept only
                                // if the user is a member of that group.
                                if (!string.IsNullOrEmpty(strDefaultGroup))
                                {
                                    // The group ID is placed inside single quotes in the XPath
                                    // literal.
                                    var selNode = xmlPerformerType_contributor.SelectSingleNode("USER/GROUP_MEMBERUSER/GROUP[GROUPID='" + strDefaultGroup + "']");
                                    if (selNode != null)
                                    {
                                        // The contributor is collapsed to its USERID, and the same
                                        // user is added as the activity's primary contributor.
                                        strDefaultPerformerType = xmlPerformerType_contributor.SelectSingleNode("USER/USERID").InnerText;

                                        xmlPerformerType_contributor.RemoveAll();
                                        xmlPerformerType_contributor.InnerText = strDefaultPerformerType;
                                        xmlPerformerType_contributor.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                        // InnerXml on the activity re-parses all its children,
                                        // which is why the lookups below select their nodes again
                                        // by path.
                                        childActivityNode.InnerXml += "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>" + strDefaultPerformerType + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                    }
                                    else
                                        childActivityNode.RemoveChild(xmlPerformerType_contributor);
                                }
                                else if (strFirstChildOf_PerformerType.ToUpper() == "USER")
                                {
                                    // For a USER performer type with no selected group, the
                                    // contributor's own USERID is kept as both contributor and
                                    // primary contributor.
                                    strDefaultPerformerType = xmlPerformerType_contributor.SelectSingleNode("USER/USERID").InnerText;

                                    xmlPerformerType_contributor.RemoveAll();
                                    xmlPerformerType_contributor.InnerText = strDefaultPerformerType;
                                    xmlPerformerType_contributor.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                    childActivityNode.InnerXml += "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>" + strDefaultPerformerType + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                }
                                else if (strFirstChildOf_PerformerType.ToUpper() == "DEFAULT")
                                {
                                    // For a DEFAULT performer type, the contributor is replaced by
                                    // the current engine user.
                                    xmlPerformerType_contributor.RemoveAll();
                                    xmlPerformerType_contributor.InnerText = UserID.ToString();
                                    xmlPerformerType_contributor.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                    childActivityNode.InnerXml += "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>" + UserID.ToString() + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                }
                                else
                                {
                                    // For any other performer type, the contributor is removed.
                                    childActivityNode.RemoveChild(xmlPerformerType_contributor);
                                }
                            }
                            else
                            {
                                // A contributor that has RESOURCEDEF_USER is replaced by the
                                // current user only for TRACKING processes. Otherwise it is left
                                // as it is, nested content included.
                                if (!string.IsNullOrEmpty(strProcessCommunicationLvl) && strProcessCommunicationLvl.ToUpper() == "TRACKING")
                                {
                                    xmlPerformerType_contributor.RemoveAll();
                                    xmlPerformerType_contributor.InnerText = UserID.ToString();
                                    xmlPerformerType_contributor.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                                    childActivityNode.InnerXml += "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>" + UserID.ToString() + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                }
                            }
                        }

                    }


                    // Only activities whose resource request survived the obsolete-category step
                    // reach this block.
                    if (childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST") != null)
                    {
                        childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST").CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");

                        // The request gets a new ID only if it already had RESOURCEREQUESTID.
                        xmlImpliedResReq = childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID");
                        if (xmlImpliedResReq != null)
                        {
                            Welbeza.ALCommon.GenerateUniqueID(ref iNewImpliedResReqID);
                            xmlImpliedResReq.InnerText = iNewImpliedResReqID.ToString();
                        }


                        if (childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST") != null)
                        {
                            // A null category or performer type ID concatenates as an empty
                            // string, which produces an empty reference element. Each append
                            // re-parses the request's children, so the node is selected again for
                            // each line.
                            childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST").InnerXml += "<RESCAT_RESREQUEST TYPE='RELATION' PARENTID='True'>" + strDefaultResCat + "</RESCAT_RESREQUEST>";
                            childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST").InnerXml += "<PERFORMERTYPE_RESREQUEST TYPE='RELATION' PARENTID='True'>" + strDefaultPerformerTypeID + "</PERFORMERTYPE_RESREQUEST>";
                        }


                        xmlActivityNode = childActivityNode.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS");
                        if (xmlActivityNode != null)
                        {
                            // The copied request always starts as DRAFT.
                            xmlActivityNode.InnerText = "DRAFT";
                        }
                    }
                }//Read each node of xmlActivityNodeList

            }
            catch (Exception Ex)
            {
                // The exception is passed on. Nodes rewritten before the failure stay changed in
                // the caller's document.
                throw Ex;
            }

        }



        #endregion
    }
}
