/*
 * Copies a brief and reassigns the brief-initiator relation, and also holds helpers that find an
 * activity's file store and build search request XML. The copy reads the source brief as one
 * hierarchical XML document, adds deliverable facets to it, and strips its keys. It then gives the
 * copy a fresh unique id from a series and turns reader containers into flat relation elements
 * before creating the new brief. The reassignment sends one transactional batch of updates for a
 * comma-separated list of briefs, then stamps a notification for each brief. The private helpers
 * pick the closest earlier workflow activity that holds files, and build search requests for brief
 * types, the current user's briefs, one brief with its related people and topic, and transitions
 * by id. Both public methods catch every exception and report failure as error XML, while the
 * private helpers rethrow to their callers.
 */
#region Namespaces
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Text;
using System.Diagnostics;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.MarketingWorkBenchEngine;
#endregion
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// Applies business rules during CRUD operations on MarketingWorkBench entities.
    /// </summary>
    /// <remarks>
    /// Processes the entities in XML format, queries the database and manipulates results as specified in the business rules.
    /// </remarks>
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Copies Brief, along with all related facets.
        /// </summary>
        /// <param name="str_BriefID">Brief ID that should be Copied</param>
        /// <param name="str_NewBriefID">BriefId of the newly copied brief</param>
        /// <param name="str_AdditionalRelationShip">creates Relationship between respective objects</param>
        /// <param name="str_BriefTypeID">gets BriefTypeID and returns it as this is used by Brief rule to check for CommunicationPublishing Wheteher its Default process or another one</param>
        /// <returns></returns>
        public string CopyBrief(string str_BriefID, string str_AdditionalRelationShip, out string str_NewBriefID, out string str_BriefTypeID)
        {
            // Result of the whole copy. It holds each step's error text and is replaced by the
            // error collection XML when a step fails. It stays null or empty when every step
            // succeeds, and that is what the caller receives.
            string strReturn = null;
            string strBriefSearchInputXML = null;
            string strBriefDetailResultXML = null;
            string strBriefUniqueID = null;
            OMInterface objOMInterface = null;
            int intIndex = 0;
            InfrastructureEngineClass objInfraEngine = null;
            string strNextID = null;
            XmlDocument xmlDocBriefDetail = null;
            XmlNode xmlNode_Brief = null;
            XmlNode xmlNode_SubmittedDate = null;
            XmlNode xmlNode_BriefUniqueID = null;
            XmlNode xmlNode_Reader = null;
            XmlNodeList xmlList_ReaderList = null;
            XmlNode xmlNode_Reader_New = null;
            try
            {
                // Both out values are cleared first so every exit leaves them defined.
                // str_BriefTypeID is filled later by the facet step and keeps that value if a
                // later step returns early, such as a failed id series call.
                str_NewBriefID = null;
                str_BriefTypeID = null;
                // The OM interface and the infrastructure engine are both built from this engine's
                // session values. The read, the id series call and the creation therefore all run
                // for the same user, language and tenant.
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                objInfraEngine = new InfrastructureEngineClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                //1. Get Entire BriefDetail from the System
                strBriefSearchInputXML = GetCopyBriefSearchXML(str_BriefID, true);
                // Reads the source brief into strBriefDetailResultXML. A non-empty return is error
                // text; the copy stops there and returns the error collection XML without creating
                // anything.
                strReturn = objOMInterface.GetHierarchialData(strBriefSearchInputXML, ref strBriefDetailResultXML);
                if (!string.IsNullOrEmpty(strReturn))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "CopyBrief", null, strReturn);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                }
                else //Invoke only when there is no error and we got something
                {
                    // Adds the brief's deliverable-related facets to the fetched XML in place and
                    // outputs the brief type id. It runs before RemovePrimaryKeys, so the added
                    // content is also passed through key removal below.
                    strReturn = AddBriefDeliverableRelatedFacets(str_BriefID, str_AdditionalRelationShip, true, ref strBriefDetailResultXML, out strBriefUniqueID, out str_BriefTypeID);

                    // Any non-empty result from the facet step skips the whole rebuild and is
                    // reported as a copy failure in the else branch at the end.
                    if (string.IsNullOrEmpty(strReturn))
                    {
                        //NOTE: PLEASE DO NOT CALL STRIPDELIVERABLEXMLNODES HERE... IT MESSES UP THE ENTIRE BRIEF OUTPUT XML
                        //2. Remove all Primary Keys (Which cannot be same for the new Brief), WorkFlow and DAM Details
                        RemovePrimaryKeys(ref strBriefDetailResultXML);

                        //3. Refresh BriefUniqueID
                        xmlDocBriefDetail = new XmlDocument();
                        // The text is parsed so nodes can be edited. The root element must be
                        // BRIEF; otherwise xmlNode_Brief is null, the next lookup throws, and the
                        // catch block turns that into a copy failure.
                        xmlDocBriefDetail.LoadXml(strBriefDetailResultXML);

                        xmlNode_Brief = xmlDocBriefDetail.SelectSingleNode("BRIEF");
                        // The unique id and submitted date nodes are looked up before any edits
                        // because either may be absent in the source.
                        xmlNode_BriefUniqueID = xmlNode_Brief.SelectSingleNode("BRIEFUNIQUEID");
                        xmlNode_SubmittedDate = xmlNode_Brief.SelectSingleNode("SUBMITTEDDATE");

                        // Draws the next value of BriefUniqueID_Series so the copy does not carry
                        // the source's unique id. An error or an empty value aborts at once with
                        // the error collection XML, before the new brief is created.
                        strReturn = objInfraEngine.GetNextIDInSeries("BriefUniqueID_Series", ref strNextID);
                        if (!string.IsNullOrEmpty(strReturn) || string.IsNullOrEmpty(strNextID))
                        {
                            ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_COPYBRIEFFAILED", this.GetType().ToString(), "CopyBrief", null, strReturn);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                        // The id is written in place only when the series call succeeded, returned
                        // a value, and the node already exists. A missing node falls to the else
                        // branch below.
                        if (string.IsNullOrEmpty(strReturn) && !string.IsNullOrEmpty(strNextID) && (xmlNode_BriefUniqueID != null))
                        {
                            // Overwrites the copied unique id in place, keeping the node's
                            // position inside BRIEF.
                            xmlNode_BriefUniqueID.InnerText = strNextID;
                        }
                        else //node not available 
                        {
                            //Add Node
                            xmlNode_BriefUniqueID = xmlDocBriefDetail.CreateElement("BRIEFUNIQUEID");
                            // When the source had no BRIEFUNIQUEID, a new element holding the
                            // fresh id is appended as the last child of BRIEF.
                            xmlNode_BriefUniqueID.InnerText = strNextID;
                            xmlNode_Brief.AppendChild(xmlNode_BriefUniqueID);
                        }

                        //4.Blank Submitted Date
                        if (xmlNode_SubmittedDate != null)
                        {
                            // The element is removed outright, so the new brief carries no
                            // SUBMITTEDDATE value at all.
                            xmlNode_Brief.RemoveChild(xmlNode_SubmittedDate);
                        }

                        //5. Update Reader's of the Brief to be existing BUT with their relationship. Since, relationship would no longer work again as its a values
                        xmlNode_Reader = xmlNode_Brief.SelectSingleNode("BRIEF_READERS");
                        // Readers arrive as a nested container. A container with no children is
                        // left untouched and passes to CreateBrief as it is.
                        if ((xmlNode_Reader != null) && (xmlNode_Reader.HasChildNodes))
                        {
                            // User ids are collected before the container is removed. For example,
                            // a container holding USER/USERID 7 and USER/USERID 9 becomes two
                            // elements, BRIEF_READERS with TYPE RELATION and text 7, and the same
                            // with 9, both appended at the end of BRIEF.
                            xmlList_ReaderList = xmlNode_Reader.SelectNodes("USER/USERID");
                            xmlNode_Brief.RemoveChild(xmlNode_Reader);
                            foreach (XmlNode objXmlNode in xmlList_ReaderList)
                            {
                                // Each id becomes its own BRIEF_READERS element with TYPE set to
                                // RELATION, the same shape UpdateReassignRolesForBriefs uses for
                                // BRIEFINITIATOR. A duplicated id produces duplicated elements.
                                xmlNode_Reader_New = xmlDocBriefDetail.CreateElement("BRIEF_READERS");
                                xmlNode_Reader_New.InnerText = objXmlNode.InnerText;
                                ((XmlElement)xmlNode_Reader_New).SetAttribute("TYPE", "RELATION");
                                xmlNode_Brief.AppendChild(xmlNode_Reader_New);
                            }
                        }
                        //Group Users
                        xmlNode_Reader = xmlNode_Brief.SelectSingleNode("BRIEF_READER_GROUPS");
                        // Group readers get the same conversion: GROUP/GROUPID values under
                        // BRIEF_READER_GROUPS become one flat BRIEF_READER_GROUPS element with
                        // TYPE RELATION per group id.
                        if ((xmlNode_Reader != null) && (xmlNode_Reader.HasChildNodes))
                        {
                            xmlList_ReaderList = xmlNode_Reader.SelectNodes("GROUP/GROUPID");
                            xmlNode_Brief.RemoveChild(xmlNode_Reader);
                            foreach (XmlNode objXmlNode in xmlList_ReaderList)
                            {
                                xmlNode_Reader_New = xmlDocBriefDetail.CreateElement("BRIEF_READER_GROUPS");
                                xmlNode_Reader_New.InnerText = objXmlNode.InnerText;
                                ((XmlElement)xmlNode_Reader_New).SetAttribute("TYPE", "RELATION");
                                xmlNode_Brief.AppendChild(xmlNode_Reader_New);
                            }
                        }

                        // Only the BRIEF element's markup is passed on, so anything else in the
                        // parsed document, such as an XML declaration, is dropped before creation.
                        strBriefDetailResultXML = xmlNode_Brief.OuterXml;
                        //6. Brief Creation
                        strReturn = CreateBrief(ref strBriefDetailResultXML);
                        // CreateBrief rewrites the XML by ref with the stored brief. Success needs
                        // both an empty return and non-empty XML; otherwise the result becomes the
                        // error collection XML.
                        if (string.IsNullOrEmpty(strReturn) && (!string.IsNullOrEmpty(strBriefDetailResultXML)))
                        {
                            // The new id is cut out of the returned text by string search, not XML
                            // parsing. Example: for "<BRIEF><BRIEFID>123</BRIEFID></BRIEF>",
                            // taking the substring after the opening tag's 9 characters gives
                            // "123</BRIEFID></BRIEF>". LastIndexOf("</BRIEFID>") then finds 3, and
                            // Remove(3) leaves "123".
                            intIndex = strBriefDetailResultXML.IndexOf("<BRIEFID>");
                            // If the returned text has no <BRIEFID> tag, str_NewBriefID stays null
                            // even though the method returns an empty, successful result.
                            if (intIndex != -1)
                            {
                                str_NewBriefID = strBriefDetailResultXML.Substring(intIndex + 9);
                                // LastIndexOf searches the remaining text, so the cut ends at the
                                // last closing BRIEFID tag it contains.
                                intIndex = str_NewBriefID.LastIndexOf("</BRIEFID>");
                                str_NewBriefID = str_NewBriefID.Remove(intIndex);
                            }
                        }
                        else
                        {
                            // Reached when CreateBrief returned error text or an empty document;
                            // no new id is set in that case.
                            ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_COPYBRIEFFAILED", this.GetType().ToString(), "CopyBrief", null, strReturn);
                            strReturn = ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_COPYBRIEFFAILED", this.GetType().ToString(), "CopyBrief", null, strReturn);
                        strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
            }
            catch (Exception objException)
            {
                // Any exception, including a missing BRIEF node or malformed XML in LoadXml, is
                // recorded and logged for the tenant as exception XML. The method then returns the
                // error collection XML.
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_COPYBRIEFFAILED", this.GetType().ToString(), "CopyBrief", objException, null);
                //Trace the Exception
                strReturn = ALEngineError.PrepareExceptionXML(objException);
                ExceptionTracing.LogError(this.TenantName, strReturn);
                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                // Both out values are reset here so callers never see a partial id or brief type
                // after an exception.
                str_NewBriefID = null;
                str_BriefTypeID = null;
            }
            return strReturn;
        }

        /// <summary>
        /// This method will get called when Admin Opt for Reassign Roles . It will reassign the roles in the brief too.
        /// </summary>
        /// <param name="BriefIDs">comma sep list of BriefIds</param>
        /// <param name="UserToBeReplaced">UserID which is to be replaced</param>
        /// <param name="BriefInitiator">userId which is brief initiator and will replace the old user</param>
        /// <returns></returns>
        public string UpdateReassignRolesForBriefs(string BriefIDs, string UserToBeReplaced, string BriefInitiator)
        {
            OMInterface objOMInterface = null;
            string strInputStr = null;
            string strReturn = null;
            StringBuilder strBuffer = null;

            try {

                // When both ids are equal, nothing is sent or stamped and the method returns null.
                if (UserToBeReplaced != BriefInitiator)
                {
                    // The builder's starting capacity is only a size hint; it grows with every
                    // appended operation.
                    strBuffer = new StringBuilder(50);
                    // Ids are split on commas only and used as given. An empty BriefIDs yields a
                    // single empty id, and any spaces around an id stay part of it.
                    string[] briefids = BriefIDs.Split(',');

                    //create inputXML for all BriefIDs
                    strBuffer.Append("<INPUTXML>");
                    foreach (string briefid in briefids)
                    {
                        // One UPDATEDATA operation on the ENTITY object is appended per brief.
                        // Going by the code, the value passed as UserToBeReplaced is written as a
                        // BRIEFINITIATOR relation, and the value passed as BriefInitiator is
                        // written with DISASSOCIATE TRUE. Example: ids "10,11" produce two
                        // OPERATION blocks inside one INPUTXML.
                        strBuffer.AppendFormat(@"<OPERATION>
                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                                    <METHOD>UPDATEDATA</METHOD>
                                                    <PARAM Name='INPUTXML'>
                                                        <BRIEF MODIFIED='TRUE'>
                                                            <BRIEFID>{0}</BRIEFID>
                                                            <BRIEFINITIATOR TYPE='RELATION'>{1}</BRIEFINITIATOR>
                                                            <BRIEFINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{2}</BRIEFINITIATOR>
                                                        </BRIEF>
                                                    </PARAM>
	                                            </OPERATION>", briefid, UserToBeReplaced, BriefInitiator);

                    }
                    // The TRANSACTION flag follows all operations, so the whole batch is submitted
                    // as a single transaction in one Execute call.
                    strBuffer.Append("<TRANSACTION>TRUE</TRANSACTION>");
                    strBuffer.Append("</INPUTXML>");

                    // The OM interface is built only when there is an update to send.
                    objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                    strInputStr = strBuffer.ToString();
                    // Execute takes the request by ref. Only an exactly null return counts as
                    // success below; any other value, empty text included, takes the error branch.
                    strReturn = objOMInterface.Execute(ref strInputStr);

                    //Notifications for all briefIDs
                    if (strReturn == null)
                    {
                        // Notifications are stamped only after the update batch succeeded, once
                        // per id in the order of the split list, always passing UserToBeReplaced
                        // as the user.
                        foreach(string briefId in briefids)
                        {

                             // strReturn is overwritten on every pass, so after the loop it holds
                             // only the last brief's outcome. A failure on an earlier brief is
                             // logged but neither stops the loop nor shows in the result.
                             strReturn = StampNotificationsForBrief(briefId, UserToBeReplaced, "5062");
                            
                            if (!string.IsNullOrEmpty(strReturn))
                            {
                                //Prepare Exception XML
                                ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORBRIEFS", this.GetType().ToString(), "SendReassignRolesNotificationsForBriefs", null, strReturn);
                                // The failure text is wrapped as error XML and written to the
                                // tenant's exception log, and the loop moves on to the next brief.
                                strReturn = ALEngineError.PrepareErrorXML(strReturn);
                                ExceptionTracing.LogError(this.TenantName, strReturn);

                            }
                        }
                    }
                    else
                    {
                        // A failed update batch skips all notifications and returns the error
                        // collection XML.
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEFREASSIGNROLES_UPDATEUSER", this.GetType().ToString(), "UpdateReassignRolesForBriefs", null, strReturn);
                        strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                // Returns null when the ids match, the error collection XML when the batch failed,
                // and otherwise whatever the last notification call produced.
                return strReturn;
            }
            catch (Exception objException) {
                // Exceptions are not rethrown; they are logged as exception XML, and the error
                // collection XML is returned instead.
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEFREASSIGNROLES_UPDATEUSER", this.GetType().ToString(), "UpdateReassignRolesForBriefs", objException, null);
                strReturn = ALEngineError.PrepareExceptionXML(objException);
                ExceptionTracing.LogError(this.TenantName, strReturn);
                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }

        }

        //----------------------------------------------------------------------------------

        /// <summary>
        /// This function fetches the last File Uploaded for a brief by a user.
        /// </summary>
        /// <param name="WorkflowProcessNav"></param>
        /// <param name="ActivitySeqNo"></param>
        /// <param name="FileSystemNav"></param>
        /// <param name="FieldName"></param>
        private void GetLastFileUploadedForApprovals(XPathNavigator WorkflowProcessNav, string ActivitySeqNo, out XPathNavigator FileSystemNav, out string FieldName)
        {
            XPathNavigator ActivitiesNav = null;
            XPathNavigator ActivityNav = null;
            XPathNavigator ActivityFileSystemNav = null;
            StringBuilder ActivityExpression = null;

            try
            {
                // Defaults are the process-level FILESYSTEM node with field name PROCESSFILE, used
                // when no earlier activity holds files. FileSystemNav is null if the process has
                // no such node.
                FileSystemNav = WorkflowProcessNav.SelectSingleNode("FILESYSTEM");
                FieldName = "PROCESSFILE";

                // The activity lookups below need a PROCESS_ACTIVITY node. If it is missing and
                // the loop runs, the first lookup throws a NullReferenceException, which is
                // rethrown to the caller.
                ActivitiesNav = WorkflowProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
                ActivityExpression = new StringBuilder();
                // Walks backwards from the activity before ActivitySeqNo down to sequence 2;
                // sequence 1 is never checked. Example: "5" checks 4, then 3, then 2, while "2" or
                // lower runs no pass. Convert.ToInt16 throws on non-numeric text or values above
                // 32767.
                for (int iSeqNo = Convert.ToInt16(ActivitySeqNo) - 1; iSeqNo > 1; iSeqNo--)
                {
                    // The sequence number is matched as text inside an XPath predicate, so it must
                    // equal the stored SEQUENCENUMBER exactly.
                    ActivityExpression.AppendFormat("ACTIVITY[SEQUENCENUMBER='{0}']", iSeqNo);
                    ActivityNav = ActivitiesNav.SelectSingleNode(ActivityExpression.ToString());
                    if (ActivityNav != null)
                    {
                        ActivityFileSystemNav = ActivityNav.SelectSingleNode("FILESYSTEM");
                        // The first activity found with a non-empty FILESYSTEM wins, so the result
                        // is the closest earlier activity with files, reported under the field
                        // name ACTIVITYFILE.
                        if (ActivityFileSystemNav != null && ActivityFileSystemNav.HasChildren)
                        {
                            FileSystemNav = ActivityFileSystemNav;
                            FieldName = "ACTIVITYFILE";
                            break;
                        }
                    }

                    // The builder is reused across passes, so it is cleared after each one;
                    // otherwise the next predicate would be appended to the previous one and the
                    // lookup would match nothing.
                    ActivityExpression.Remove(0, ActivityExpression.Length);
                }
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// Builds a search request for the BRIEFTYPE entity whose BRIEFTYPEID equals the given
        /// value, including its BRIEFTYPE_GROUP relationship. Authorization is turned off in the
        /// request.
        /// </summary>
        private string GetSearchXMLForBriefTypeEntity(string BriefTypeID)
        {
            StringBuilder strXMLBuffer = null;

            try
            {
                strXMLBuffer = new StringBuilder();

                strXMLBuffer.AppendFormat("<SEARCH>");
                strXMLBuffer.AppendFormat("<TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>");
                strXMLBuffer.AppendFormat("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                strXMLBuffer.AppendFormat("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                // Session attributes come from this engine, so the search runs under the current
                // user, language and tenant.
                strXMLBuffer.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'></SESSIONINFO>", this.Language, this.TenantName, this.UserID);
                strXMLBuffer.AppendFormat("<TARGETENTITY>");
                strXMLBuffer.AppendFormat("<RELATIONSHIP NAME='BRIEFTYPE_GROUP'/>");
                strXMLBuffer.AppendFormat("<FILTERLIST>");
                strXMLBuffer.AppendFormat("<FILTER>");
                strXMLBuffer.AppendFormat("<EXPRESSION>BRIEFTYPEID</EXPRESSION>");
                strXMLBuffer.AppendFormat("<OPERATOR>EQUALTO</OPERATOR>");
                // The id is placed into the filter exactly as given, and a case-insensitive
                // comparison is requested.
                strXMLBuffer.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", BriefTypeID);
                strXMLBuffer.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strXMLBuffer.AppendFormat("</FILTER>");
                strXMLBuffer.AppendFormat("</FILTERLIST>");
                strXMLBuffer.AppendFormat("</TARGETENTITY>");
                strXMLBuffer.AppendFormat("</SEARCH>");

                return strXMLBuffer.ToString();
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// Builds a search for briefs whose BRIEFINITIATOR relationship points to the current user,
        /// sorted newest STARTDATE first. Each result includes the WORKFLOWPROCESSID and
        /// PROCESSNAME of its related BRIEF_PROJECT.
        /// </summary>
        private string GetSearchXMLForBriefs()
        {
            StringBuilder strXMLBuffer = null;
            string strReturn;

            try
            {
                strXMLBuffer = new StringBuilder(1000);
                // The request is a verbatim literal with the session values and the user id
                // concatenated in. Whitespace and line breaks between tags become part of the
                // request text.
                strXMLBuffer.Append(@"<SEARCH>
	                                <TARGETOBJECT>BRIEF</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <SESSIONINFO Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID.ToString() + @"'/><TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>DESC</SORTORDER>
				                                <COLUMNNAME>STARTDATE</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                                <RELATIONSHIP NAME='BRIEF_PROJECT'>
			                                <SELECTLIST>
				                                <EXPRESSION>
					                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>PROCESSNAME</FIELDNAME>
					                                <ALIAS>PROCESSNAME</ALIAS>
				                                </EXPRESSION>
			                                </SELECTLIST>
		                                </RELATIONSHIP>
		                                <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>USERID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>" + this.UserID.ToString() + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                <RELATIONSHIPNAME>BRIEFINITIATOR</RELATIONSHIPNAME>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                </SEARCH>");

                // Only this assignment and the return lie on the normal path; any exception goes
                // to the catch block and is rethrown.
                strReturn = strXMLBuffer.ToString();
            }
            catch (Exception objException)
            {
                throw objException;
            }
            return strReturn;
        }

        /// <summary>
        /// Builds a search for one brief by BRIEFID with all facets. It adds selected fields from
        /// seven relationships: assigned groups, assigned individuals, deliverables, readers,
        /// reviewers, initiator and topic.
        /// </summary>
        private string GetSearchXMLForBriefEntity(string BriefID)
        {
            StringBuilder strXMLBuffer = null;
            string strReturn;

            try
            {
                strXMLBuffer = new StringBuilder(1000);
                // The four person relationships each select the same seven fields, USERID through
                // STATUS. Changing one person field list therefore leaves the others as they were
                // unless each is edited.
                strXMLBuffer.Append(@"<SEARCH>
	                                        <TARGETOBJECT>BRIEF</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SESSIONINFO Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID.ToString() + @"'/><SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                        <TARGETENTITY>
		                                        <RELATIONSHIP NAME='BRIEF_ASSIGNEDTO_GROUP'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>GROUPID</FIELDNAME>
					                                        <ALIAS>GROUPID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>GROUPNAME</FIELDNAME>
					                                        <ALIAS>GROUPNAME</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEF_ASSIGNEDTO_INDIVIDUAL'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>USERID</FIELDNAME>
					                                        <ALIAS>USERID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
					                                        <ALIAS>FIRSTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                        <ALIAS>MIDDLEINITIAL</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LASTNAME</FIELDNAME>
					                                        <ALIAS>LASTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LOGINNAME</FIELDNAME>
					                                        <ALIAS>LOGINNAME</ALIAS>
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
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEF_DELIVERABLE'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
					                                        <ALIAS>PROCESSNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>DESCRIPTION</FIELDNAME>
					                                        <ALIAS>DESCRIPTION</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEF_READERS'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>USERID</FIELDNAME>
					                                        <ALIAS>USERID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
					                                        <ALIAS>FIRSTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                        <ALIAS>MIDDLEINITIAL</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LASTNAME</FIELDNAME>
					                                        <ALIAS>LASTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LOGINNAME</FIELDNAME>
					                                        <ALIAS>LOGINNAME</ALIAS>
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
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEF_REVIEWERS'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>USERID</FIELDNAME>
					                                        <ALIAS>USERID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
					                                        <ALIAS>FIRSTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                        <ALIAS>MIDDLEINITIAL</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LASTNAME</FIELDNAME>
					                                        <ALIAS>LASTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LOGINNAME</FIELDNAME>
					                                        <ALIAS>LOGINNAME</ALIAS>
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
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEFINITIATOR'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>USERID</FIELDNAME>
					                                        <ALIAS>USERID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
					                                        <ALIAS>FIRSTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                        <ALIAS>MIDDLEINITIAL</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LASTNAME</FIELDNAME>
					                                        <ALIAS>LASTNAME</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>LOGINNAME</FIELDNAME>
					                                        <ALIAS>LOGINNAME</ALIAS>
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
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='BRIEF_TOPIC'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICID</FIELDNAME>
					                                        <ALIAS>TOPICID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICTITLE</FIELDNAME>
					                                        <ALIAS>TOPICTITLE</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICDESCRIPTION</FIELDNAME>
					                                        <ALIAS>TOPICDESCRIPTION</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICSTARTDATE</FIELDNAME>
					                                        <ALIAS>TOPICSTARTDATE</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICVALIDUPTO</FIELDNAME>
					                                        <ALIAS>TOPICVALIDUPTO</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TOPICSTATUS</FIELDNAME>
					                                        <ALIAS>TOPICSTATUS</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
		                                        </RELATIONSHIP>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>BRIEFID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + BriefID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
	                                        </TARGETENTITY>
                                        </SEARCH>");

                // The BriefID value is concatenated into the filter as given, with a
                // case-insensitive comparison.
                strReturn = strXMLBuffer.ToString();
            }
            catch (Exception objException)
            {
                throw objException;
            }
            return strReturn;
        }

        /// <summary>
        /// Builds a search over TRANSITION entities whose TRANSITIONID is in the given list. It
        /// returns each TRANSITIONID together with the ACTIVITYID of its TOACTIVITY relationship.
        /// </summary>
        private string GetSearchXMLForDeletedTransition(string TransitionID)
        {
            StringBuilder strXMLBuffer = null;

            try
            {
                strXMLBuffer = new StringBuilder();

                strXMLBuffer.Append("<SEARCH>");
                strXMLBuffer.Append("<TARGETOBJECT>TRANSITION</TARGETOBJECT>");
                strXMLBuffer.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                strXMLBuffer.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                strXMLBuffer.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'></SESSIONINFO>", this.Language, this.TenantName, this.UserID);
                strXMLBuffer.Append("<SEARCHALLFACETS>TRUE</SEARCHALLFACETS>");
                strXMLBuffer.Append("<TARGETENTITY>");
                strXMLBuffer.Append("<SELECTLIST>");
                strXMLBuffer.Append("<EXPRESSION>");
                strXMLBuffer.Append("<FIELDNAME>TRANSITIONID</FIELDNAME>");
                strXMLBuffer.Append("<ALIAS>TRANSITIONID</ALIAS>");
                strXMLBuffer.Append("</EXPRESSION>");
                strXMLBuffer.Append("</SELECTLIST>");
                strXMLBuffer.Append("<RELATIONSHIP NAME='TOACTIVITY'>");
                strXMLBuffer.Append("<SELECTLIST>");
                strXMLBuffer.Append("<EXPRESSION>");
                strXMLBuffer.Append("<FIELDNAME>ACTIVITYID</FIELDNAME>");
                strXMLBuffer.Append("<ALIAS>ACTIVITYID</ALIAS>");
                strXMLBuffer.Append("</EXPRESSION>");
                strXMLBuffer.Append("</SELECTLIST>");
                strXMLBuffer.Append("</RELATIONSHIP>");
                strXMLBuffer.Append("<FILTERLIST>");
                strXMLBuffer.Append("<FILTER>");
                strXMLBuffer.Append("<EXPRESSION>TRANSITIONID</EXPRESSION>");
                strXMLBuffer.Append("<OPERATOR>IN</OPERATOR>");
                // The value is wrapped in parentheses for the IN operator, so the caller passes a
                // comma-separated id list without them; for example, "12,15" becomes "(12,15)".
                strXMLBuffer.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", TransitionID);
                strXMLBuffer.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strXMLBuffer.Append("</FILTER>");
                strXMLBuffer.Append("</FILTERLIST>");
                strXMLBuffer.Append("</TARGETENTITY>");
                strXMLBuffer.Append("</SEARCH>");

                // The request is returned as plain text for the caller to run.
                return strXMLBuffer.ToString();
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
    }
}
