/*
 * Two jobs run from here, each turning input XML into searches, then data moves and then
 * notifications. After a brief update, the brief id from the input drives a search for the brief's
 * type and its deliverables' process definitions. For each distinct definition that has a
 * data-transfer configuration, the transferred workflow processes are written back to the brief as
 * one UPDATEDATA operation. For a project event, project and definition ids are cut out of the
 * event text and used to search the project's complete-access groups, direct users and managers.
 * Groups are expanded to users, direct users are merged in, and each distinct user other than the
 * caller gets one email notification with an encoded link. Searches and updates are hand-built XML
 * strings, and the called services report success with an empty return while their data comes back
 * through ref or out parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Linq;

using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.NotificationEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench: ALBaseEngine
    {
        /// <summary>
        /// Expects InputXML rooted at EXTRAINFORMATION with a BRIEFID child. Runs one search, loops
        /// over the process definitions it found, and may call UpdateRecord once per definition.
        /// Nothing is returned, and the result of each update only overwrites outputXML_LookUp.
        /// </summary>
        private void DataTransferForUpdateBrief(string InputXML)
        {
            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            XPathDocument objXPathDocumentTrans = null;
            XPathNavigator objXPathNavigatorTrans = null;
            XPathNavigator objXPathNavigatorTransTemp = null;
            XPathNodeIterator objXPathNodeIteratorTrans = null;

            string brief_Id = null;
            string brief_Type_Id = null;
            // Collects ";id;" tokens across the loop through IsDeliverableTypeExist, so each
            // process definition id is handled once even if several deliverables share it.
            string deliverableTypeIDList = null;
            StringBuilder strBuildSourceFilter = null;
            OMInterface objOMInterface = null;
            string outputXML_LookUp = null;
            string OuputXml_DataTransfer = null;
            DataTransfer dataTransfer = null;
            StringBuilder strBuildSourceTargetFilter = null;
            StringBuilder strBuildDestinationTargetFilter = null;
            string cultureList = null;
            XPathDocument objXPathDocumentEntities = null;
            XPathNavigator objXPathNavigatorEntities = null;
            XPathNodeIterator objXPathNodeIteratorEntities = null;
            StringBuilder strBuildUpdateRecord = null;

            // XPathDocument parses the whole string up front, and malformed InputXML throws
            // XmlException here before any search runs.
            objXPathDocument = new XPathDocument(new StringReader(InputXML));
            objXPathNavigator = objXPathDocument.CreateNavigator();

            // If BRIEFID is absent, brief_Id stays null, SecurityElement.Escape passes the null
            // through, and AppendFormat renders it as an empty EXPRESSIONVALUE.
            objXPathNavigator = objXPathNavigator.SelectSingleNode("EXTRAINFORMATION/BRIEFID");
            if ( objXPathNavigator != null )
            {
                brief_Id = objXPathNavigator.Value;
            }
            // Escape turns <, >, &, quotes and apostrophes into entities so the id cannot break
            // the hand-built XML. The escaped value is reused in the search, the source filter,
            // the destination filter and the update record.
            string brief_IdXml = System.Security.SecurityElement.Escape(brief_Id);

            //Target Object
            strBuildSourceFilter = new StringBuilder(50);
            // Selects the brief's id and type. Through BRIEF_DELIVERABLE it also selects each
            // workflow process id, and through PROCESS_INFORMATION each process info and
            // definition id. The loop below reads these back at
            // BRIEF_DELIVERABLE/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID.
            // The template has no literal braces, so only the five placeholders are substituted.
            strBuildSourceFilter.AppendFormat(@"<SEARCH>
				                                <TARGETOBJECT>BRIEF</TARGETOBJECT>
				                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
				                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
				                                <TARGETENTITY>
					                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
							                            <EXPRESSION>
								                            <FIELDNAME>BRIEFID</FIELDNAME>
								                            <ALIAS>BRIEFID</ALIAS>
							                            </EXPRESSION>
							                            <EXPRESSION>
								                            <FIELDNAME>BRIEFTYPEID</FIELDNAME>
								                            <ALIAS>BRIEFTYPEID</ALIAS>
							                            </EXPRESSION>
                                                    </SELECTLIST>
					                                <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>BRIEFID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>	                                                
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='BRIEF_DELIVERABLE'>
                                                        <SELECTLIST>
							                                <EXPRESSION>
								                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
								                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
							                                </EXPRESSION>							            
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                                            <SELECTLIST>
							                                    <EXPRESSION>
								                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
								                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
							                                    </EXPRESSION>
                                                                <EXPRESSION>
								                                    <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
								                                    <ALIAS>PROCESSDEFINITIONID</ALIAS>
							                                    </EXPRESSION>							            
                                                            </SELECTLIST>    
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
				                                </TARGETENTITY>
                                                <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'>
                                                </SESSIONINFO>
			                                </SEARCH>", brief_IdXml,SessionID.ToString(), UserID.ToString(), TenantName, Language);

            objOMInterface = new OMInterface(UserID, Language, TenantName);
            outputXML_LookUp = objOMInterface.GetHierarchialData(strBuildSourceFilter.ToString(), ref cultureList);

            // GetHierarchialData reports failure through its return value, so an empty return
            // means success, and the result XML arrives in the ref parameter. Despite its name,
            // cultureList holds the BRIEFCOLLECTION result here.
            if (string.IsNullOrEmpty(outputXML_LookUp))
            {
                objXPathDocumentTrans = new XPathDocument(new StringReader(cultureList));
                objXPathNavigatorTrans = objXPathDocumentTrans.CreateNavigator();

                // Nothing is transferred when the search returned no BRIEF element. BRIEFTYPEID may
                // still be missing, and then the configuration names start with "_".
                objXPathNavigatorTrans = objXPathNavigatorTrans.SelectSingleNode("BRIEFCOLLECTION/BRIEF");
                if (objXPathNavigatorTrans == null)
                {
                    return;
                }

                objXPathNavigatorTransTemp = objXPathNavigatorTrans.SelectSingleNode("BRIEFTYPEID");
                if (objXPathNavigatorTransTemp != null)
                {
                    brief_Type_Id = objXPathNavigatorTransTemp.Value;
                }
                ulong ulSessionId = SessionID;
                // One DataTransfer serves every definition in the loop. Its ConfigurationName and
                // both filters are set again on each pass before GetTransferredDataXML is called.
                dataTransfer = new DataTransfer(ulSessionId.ToString(), UserID.ToString(), TenantName, Language, "MARKETINGWORKBENCH");

                // The builders are created once and cleared with Remove(0, Length) before each
                // reuse, so text from an earlier definition never carries into the next filter or
                // update.
                strBuildSourceTargetFilter = new StringBuilder(30);
                strBuildDestinationTargetFilter = new StringBuilder(30);
                strBuildUpdateRecord = new StringBuilder(50);

                // Yields one node per definition under every deliverable, so the same definition
                // id can appear more than once.
                objXPathNodeIteratorTrans = objXPathNavigatorTrans.Select("BRIEF_DELIVERABLE/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID");
                while (objXPathNodeIteratorTrans.MoveNext())
                {
                    // Example: ids 12, 15, 12 give false (list ";12;"), then false (list
                    // ";12;;15;"), then true, so the second 12 is skipped.
                    if (!IsDeliverableTypeExist(ref deliverableTypeIDList, objXPathNodeIteratorTrans.Current.Value))
                    {
                        // Example: brief type 7 and definition 12 give configuration name "7_12".
                        // Definitions with no matching configuration are passed over silently.
                        dataTransfer.ConfigurationName = brief_Type_Id + "_" + objXPathNodeIteratorTrans.Current.Value;
                        if (dataTransfer.IsConfigurationExist())
                        {
                            strBuildSourceTargetFilter.Remove(0, strBuildSourceTargetFilter.Length);
                            // The source side of the transfer reads from the brief itself, matched
                            // by id without regard to case.
                            strBuildSourceTargetFilter.AppendFormat(@"<FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>BRIEFID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>	                                                
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                        </FILTERLIST>",brief_IdXml);
                            dataTransfer.AddSourceFilter("SRC_TARGET_FILTER", strBuildSourceTargetFilter.ToString());

                            strBuildDestinationTargetFilter.Remove(0, strBuildDestinationTargetFilter.Length);
                            // The destination is narrowed twice: to this brief through the
                            // BRIEF_DELIVERABLE relation, and to the current process definition
                            // through PROCESS_INFORMATION. Only that definition's workflow
                            // processes receive the transferred data, and the definition id is
                            // escaped like the brief id.
                            strBuildDestinationTargetFilter.AppendFormat(@"<FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>BRIEFID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>BRIEF_DELIVERABLE</RELATIONSHIPNAME>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                            <FILTER>
                                                                <EXPRESSION>PROCESSDEFINITIONID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>PROCESS_INFORMATION</RELATIONSHIPNAME>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                        </FILTERLIST>", brief_IdXml, System.Security.SecurityElement.Escape(objXPathNodeIteratorTrans.Current.Value));
                            dataTransfer.AddDestinationFilter("DEST_TARGET_FILTER", strBuildDestinationTargetFilter.ToString());

                            // Runs the configured transfer in EDIT mode. An empty return marks
                            // success, and the produced XML arrives in the out parameter.
                            outputXML_LookUp = dataTransfer.GetTransferredDataXML("EDIT", out OuputXml_DataTransfer);

                            // The update is built only when the transfer succeeded and actually
                            // produced data. A successful but empty transfer writes nothing.
                            if (string.IsNullOrEmpty(outputXML_LookUp) && !string.IsNullOrEmpty(OuputXml_DataTransfer))
                            {
                                strBuildUpdateRecord.Remove(0, strBuildUpdateRecord.Length);
                                // Builds <BRIEF><BRIEFID>id</BRIEFID><BRIEF_DELIVERABLE
                                // TYPE='RELATION'> followed by one WORKFLOWPROCESS per transferred
                                // process, then the closing tags, as the INPUTXML for
                                // UpdateRecord.
                                strBuildUpdateRecord.AppendFormat(@"<BRIEF><BRIEFID>{0}</BRIEFID>", brief_IdXml);

                                objXPathDocumentEntities = new XPathDocument(new StringReader(OuputXml_DataTransfer));
                                objXPathNavigatorEntities = objXPathDocumentEntities.CreateNavigator();
                                // The transferred XML must have a WORKFLOWPROCESSCOLLECTION root.
                                // SelectSingleNode returns null otherwise, and the Select on the
                                // next line would throw.
                                objXPathNavigatorEntities = objXPathNavigatorEntities.SelectSingleNode("WORKFLOWPROCESSCOLLECTION");
                                objXPathNodeIteratorEntities = objXPathNavigatorEntities.Select("WORKFLOWPROCESS");

                                strBuildUpdateRecord.Append(@"<BRIEF_DELIVERABLE TYPE='RELATION'>");                                

                                while (objXPathNodeIteratorEntities.MoveNext())
                                {
                                    // InnerXml copies only the children of each transferred
                                    // WORKFLOWPROCESS into a new element marked MODIFIED='TRUE',
                                    // so attributes on the source element are not carried. Braces
                                    // inside the argument are safe because only the format string
                                    // is parsed for placeholders.
                                    strBuildUpdateRecord.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>{0}</WORKFLOWPROCESS>", objXPathNodeIteratorEntities.Current.InnerXml);
                                }

                                strBuildUpdateRecord.Append("</BRIEF_DELIVERABLE>");

                                // With no arguments, AppendFormat just appends the closing tag.
                                strBuildUpdateRecord.AppendFormat(@"</BRIEF>");

                                // A brief whose deliverables use two configured definitions gets
                                // two separate updates, one per definition.
                                outputXML_LookUp = UpdateRecord(strBuildUpdateRecord.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the id is already recorded, and otherwise records it and returns
        /// false. The surrounding semicolons force whole-token matches: "1" is not found in ";12;".
        /// Appending gives doubled separators such as ";12;;15;", which does not affect the lookup.
        /// A first empty id records ";;", and a second empty id is then reported as existing.
        /// </summary>
        private bool IsDeliverableTypeExist(ref string DeliverableTypeIDList, string DeliverableTypeID)
        {
            if (string.IsNullOrEmpty(DeliverableTypeIDList))
            {
                DeliverableTypeIDList = ";" + DeliverableTypeID + ";";
                return false;
            }
            if (DeliverableTypeIDList.IndexOf(";" + DeliverableTypeID + ";") < 0)
            {
                DeliverableTypeIDList = DeliverableTypeIDList + ";" + DeliverableTypeID + ";";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps InputXML as the INPUTXML parameter of a single ENTITY/UPDATEDATA operation. The
        /// queue is serialised through its Xml property and run by OMInterface.Execute. Execute
        /// takes the request by ref, but only its return value is passed back to the caller.
        /// </summary>
        private string UpdateRecord(string InputXML)
        {
            OMInterface om = new OMInterface(UserID, Language, TenantName);
            OperationQueue operationQueue = new OperationQueue(false);

            Operation operation = new Operation("ENTITY", "UPDATEDATA");
            operation.AddParameter("INPUTXML", InputXML);
            operationQueue.AddOperation(operation);


            string opInputXML = operationQueue.Xml;
            string outputXML = om.Execute(ref opInputXML);

            return outputXML;
        }

        /// <summary>
        /// Reads three ids from the event text, searches the project's access data, builds one
        /// USERCOLLECTION from group members and direct users, then notifies each distinct user
        /// once. Each stamp result overwrites str_OutputXML, and nothing is returned.
        /// </summary>
        private void SendProjectCompleteAccessUGNotification(string str_EventDetailsXml)
        {
            XPathDocument objXPathDoc = null;
            XmlDocument objXmlDocument = null;
            XPathNavigator objNavigator = null;
            XPathNodeIterator objNavIterator_UG = null;
            XPathNodeIterator objNavIterator_User = null;
            string str_OutputXML = null;
            string str_UserCollXML = null;
            string str_GroupUsersXML = null;
            string str_ProjectID = null;
            string str_PackageDefID = null;
            string str_ProcessDefID = null;
            string strtmpUsers = "";
            UserEngine objUserEngine = null;
            OMInterface objOMInt = null;
            int nStartIndex = 0;
            int nEndIndex = 0;
            // Plain string search, not XML parsing. Example:
            // "<X><WORKFLOWPROCESSID>42</WORKFLOWPROCESSID></X>" finds the tag at 3, so the start
            // is 22, the end is 24 and the id is "42". If the tag is missing, IndexOf gives -1 and
            // the start becomes 18, but LastIndexOf also gives -1, so the length is negative and
            // the id stays null. An empty element gives length 0 and also leaves null.
            nStartIndex = str_EventDetailsXml.IndexOf("<WORKFLOWPROCESSID>") + "<WORKFLOWPROCESSID>".Length;
            nEndIndex = str_EventDetailsXml.LastIndexOf("</WORKFLOWPROCESSID>");
            if (nStartIndex > 0 && nEndIndex - nStartIndex > 0)
            {
                str_ProjectID = str_EventDetailsXml.Substring(nStartIndex, nEndIndex - nStartIndex);
            }

            // Same extraction for PROCESSDEFID: the tag is 14 characters, so a missing tag puts
            // the start at 13 and the end at -1, and the id stays null.
            nStartIndex = str_EventDetailsXml.IndexOf("<PROCESSDEFID>") + "<PROCESSDEFID>".Length;
            nEndIndex = str_EventDetailsXml.LastIndexOf("</PROCESSDEFID>");
            if (nStartIndex > 0 && nEndIndex - nStartIndex > 0)
            {
                str_ProcessDefID = str_EventDetailsXml.Substring(nStartIndex, nEndIndex - nStartIndex);
            }

            // Same extraction for PACKAGEDEFID, whose value goes only into the facet lookup made
            // while the search is built.
            nStartIndex = str_EventDetailsXml.IndexOf("<PACKAGEDEFID>") + "<PACKAGEDEFID>".Length;
            nEndIndex = str_EventDetailsXml.LastIndexOf("</PACKAGEDEFID>");
            if (nStartIndex > 0 && nEndIndex - nStartIndex > 0)
            {
                str_PackageDefID = str_EventDetailsXml.Substring(nStartIndex, nEndIndex - nStartIndex);
            }


            objOMInt = new OMInterface(UserID, Language, TenantName);
            // The search is accepted only when the call returns empty and the result XML is
            // non-empty. Otherwise nothing is sent.
            str_OutputXML = objOMInt.GetHierarchialData(PrepareGetProjectCompleteAccessUGSearchXml(str_ProjectID, str_PackageDefID, str_ProcessDefID), ref str_UserCollXML);
            if (string.IsNullOrEmpty(str_OutputXML) && !string.IsNullOrEmpty(str_UserCollXML))
            {
                StringBuilder stbr_UGs = new StringBuilder(15);
                // Removes the WORKFLOWPROCESSCOLLECTION wrapper so WORKFLOWPROCESS becomes the
                // document root. When the wrapper declared the xsi namespace, that declaration
                // moves onto the bare WORKFLOWPROCESS tag so xsi-prefixed attributes stay bound.
                // LoadXml needs a single root, so this relies on the id filter returning one
                // WORKFLOWPROCESS.
                if (str_UserCollXML.Contains("<WORKFLOWPROCESSCOLLECTION xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"))
                {
                    str_UserCollXML = str_UserCollXML.Replace("<WORKFLOWPROCESSCOLLECTION xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">", "");
                    str_UserCollXML = str_UserCollXML.Replace("<WORKFLOWPROCESS>", "<WORKFLOWPROCESS xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                }
                else
                {
                    str_UserCollXML = str_UserCollXML.Replace("<WORKFLOWPROCESSCOLLECTION>", "");
                }
                str_UserCollXML = str_UserCollXML.Replace("</WORKFLOWPROCESSCOLLECTION>", "");
                objXmlDocument = new XmlDocument();
                objXmlDocument.LoadXml(str_UserCollXML);
                //removing the file system nodes
                objNavIterator_UG = objXmlDocument.CreateNavigator().Select("descendant::" + "FILESYSTEM");
                while (objNavIterator_UG.MoveNext())
                {
                    objNavigator = objNavIterator_UG.Current;
                    objNavigator.DeleteSelf();
                    objNavIterator_UG = objXmlDocument.CreateNavigator().Select("descendant::" + "FILESYSTEM");
                }

                // Count does not move the iterator, so MoveNext below still starts at the first
                // GROUPID. The UserEngine is created only when at least one group is present.
                objNavIterator_User = objXmlDocument.CreateNavigator().Select("WORKFLOWPROCESS" + "/" + "PROCESSCOMPLETEACCESS_GROUP/" + "GROUP" + "/" + "GROUPID");
                if (objNavIterator_User.Count > 0)
                {
                    objUserEngine = new UserEngine(UserID, Language, TenantName);
                    stbr_UGs.Remove(0, stbr_UGs.Length);
                    // The request takes the form
                    // <GROUPLIST><GROUPID>g1</GROUPID><GROUPID>g2</GROUPID></GROUPLIST>, one entry
                    // per group id found.
                    stbr_UGs.Append("<" + "GROUPLIST" + ">");
                    while (objNavIterator_User.MoveNext())
                    {
                        stbr_UGs.Append("<" + "GROUPID" + ">" + objNavIterator_User.Current.Value + "</" + "GROUPID" + ">");
                    }
                    stbr_UGs.Append("</" + "GROUPLIST" + ">");
                    // Passing true asks for users through the group hierarchy. The user XML comes
                    // back in the ref parameter, and the return value is not checked here.
                    str_OutputXML = objUserEngine.GetAllUsersFromGroupHierarchyByGroupID(stbr_UGs.ToString(), true, ref str_GroupUsersXML);
                }

                // Copies the raw inner text of the first PROCESSCOMPLETEACCESS_USER element, which
                // holds the directly assigned users. The tag is 28 characters, so a missing tag
                // puts the start at 27 and the end at -1, and the nEndIndex > 0 check leaves
                // strtmpUsers empty.
                nStartIndex = str_UserCollXML.IndexOf("<PROCESSCOMPLETEACCESS_USER>") + "<PROCESSCOMPLETEACCESS_USER>".Length;
                nEndIndex = str_UserCollXML.IndexOf("</PROCESSCOMPLETEACCESS_USER>");
                if (nStartIndex > 0 && nEndIndex > 0 && nEndIndex - nStartIndex > 0)
                {
                    strtmpUsers = str_UserCollXML.Substring(nStartIndex, nEndIndex - nStartIndex);
                }

                // When groups produced a collection, the direct users are spliced in just before
                // its closing tag. Otherwise a new collection holds the direct users alone, or
                // nothing at all, as "<USERCOLLECTION></USERCOLLECTION>".
                if (!string.IsNullOrEmpty(str_GroupUsersXML))
                {
                    if (!string.IsNullOrEmpty(strtmpUsers))
                    {
                        str_GroupUsersXML = str_GroupUsersXML.Replace("</USERCOLLECTION>", strtmpUsers + "</USERCOLLECTION>");
                    }
                }
                else
                {
                    str_GroupUsersXML = "<USERCOLLECTION>";
                    if (!string.IsNullOrEmpty(strtmpUsers))
                    {
                        str_GroupUsersXML += strtmpUsers;
                    }
                    str_GroupUsersXML += "</USERCOLLECTION>";
                }

                // This buffer is reused as the list of users already notified. After the group
                // step it still begins with the GROUPLIST text, and the check below matches a
                // whole comma-delimited id among the ids that follow.
                objNavIterator_User = null;
                if (!string.IsNullOrEmpty(str_GroupUsersXML))
                {
                    objXPathDoc = new XPathDocument(new StringReader(str_GroupUsersXML));
                    // Each USER needs a USERID child, because SelectSingleNode would return null
                    // and .Value would then throw.
                    objNavIterator_User = objXPathDoc.CreateNavigator().Select("/USERCOLLECTION/USER");
                    while (objNavIterator_User.MoveNext())
                    {
                        string strUserID = objNavIterator_User.Current.SelectSingleNode("USERID").Value;

                        if (("," + stbr_UGs.ToString() + ",").Contains("," + strUserID + ","))
                        {
                            continue;
                        }
                        else
                        {
                            // Example without groups: the first user is appended as "5", then
                            // ",9". A later 9 is found as ",9," inside ",5,9," and skipped, while
                            // 59 is not matched. When groups were present, the first user is
                            // appended with a leading comma after the GROUPLIST text.
                            if (stbr_UGs.Length == 0)
                            {
                                stbr_UGs.Append(strUserID);
                            }
                            else
                            {
                                stbr_UGs.Append("," + strUserID);
                            }

                            // The same XmlDocument is passed for every user, so the manager
                            // attributes set during the first call stay on it for later calls. The
                            // stamp method itself skips the current user.
                            str_OutputXML = stampNotificationPrjCompleteAccessUG(objNavIterator_User.Current.SelectSingleNode("USERID").Value, ALCommon.FormatUserName(objNavIterator_User.Current.OuterXml, TenantName, Language), objXmlDocument, str_ProjectID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To stamp the "Project Complete access is Updated" notification.
        /// </summary>
        private string stampNotificationPrjCompleteAccessUG(string str_UserID, string str_UserName, XmlDocument xmlDoc_ProjectXml, string str_ProjectID)
        {
            // Builds and stamps one email notification addressed TO a single user and returns the
            // stamping result. If the target is the calling user, if building fails, or if the
            // search found no manager elements to annotate, the return is as described below.
            string str_OutputXml = null;
            NotificationEngine.NotificationEngine objNotificationEngine = null;
            NotificationHelper objNotificationHelper = null;
            EmailChannel objEmailChannel = null;
            StringBuilder stbr_Message = null;
            StringBuilder stbr_Subject = null;
            XmlNode objNode = null;

            // The user ids are compared without regard to case. When the target is the current
            // user, nothing is sent and null is returned.
            if (string.Compare(str_UserID, UserID.ToString(), true) != 0)
            {
                //For manager
                objNode = xmlDoc_ProjectXml.SelectSingleNode("WORKFLOWPROCESS/PROJECTMANAGER");
                // Adds an attribute holding the trimmed, formatted name from the manager's USER
                // child, which must exist or the call would throw. The attribute is set on the
                // caller's shared document, so message and subject both show it.
                if (objNode != null)
                {
                    ((XmlElement)objNode).SetAttribute("ProjectManager", ALCommon.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(objNode.SelectSingleNode("USER").OuterXml, TenantName, Language)));
                }
                //For acting manager
                objNode = xmlDoc_ProjectXml.SelectSingleNode("WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (objNode != null)
                {
                    ((XmlElement)objNode).SetAttribute("ActingProjectManager", ALCommon.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(objNode.SelectSingleNode("USER").OuterXml, TenantName, Language)));
                }

                // The helper is initialised first, the email channel is registered, and then the
                // single TO recipient is added to that channel. Message, subject and link are
                // added before GetNotificationXML assembles them.
                objNotificationHelper = new NotificationHelper(UserID, SessionID, Language, TenantName);
                objNotificationHelper.Init("5034", UserID.ToString());
                objEmailChannel = new EmailChannel(PriorityType.Normal, false);
                objNotificationHelper.AddChannel(objEmailChannel);
                objEmailChannel.AddRecipient("TO", str_UserID, false);

                stbr_Message = new StringBuilder(300);
                stbr_Subject = new StringBuilder(300);
                // Message and subject carry the same full project XML, with the manager attributes
                // set above and without the FILESYSTEM nodes the caller removed.
                stbr_Message.Append("<MESSAGE>" + xmlDoc_ProjectXml.OuterXml + "</MESSAGE>");
                stbr_Subject.Append("<SUBJECT>" + xmlDoc_ProjectXml.OuterXml + "</SUBJECT>");

                objNotificationHelper.AddMessage(stbr_Message.ToString());
                objNotificationHelper.AddSubject(stbr_Subject.ToString());
                // Links to the project screen in manage mode. The third argument is null because
                // the PROJECT branch of GetEmailScreenURL does not read it.
                objNotificationHelper.AddLink("RO_ProjectScreenURL", GetEmailScreenURL(str_ProjectID, "PROJECT", null));

                // The ref parameter reuses str_UserName as the buffer for the notification XML.
                // The display name passed in is not read after this point.
                str_OutputXml = objNotificationHelper.GetNotificationXML(ref str_UserName);
                // Stamping happens only after the notification XML was built without error.
                // Otherwise the build result itself is returned.
                if (string.IsNullOrEmpty(str_OutputXml))
                {
                    objNotificationEngine = new NotificationEngine.NotificationEngine(SessionID, UserID, Language, TenantName);
                    str_OutputXml = objNotificationEngine.StampNotification(str_UserName);

                }
            }
            return str_OutputXml;
        }

        /// <summary>
        /// URL used in notifications to take to respective screens with "Manage" mode
        /// </summary>
        private string GetEmailScreenURL(string str_ObjectID, string str_Object, string str_ProjectID)
        {
            // Builds protocol + address + "/" + tenant + "/default.aspx?" with Language,
            // Mode=EMAIL, SolutionPage set to the workbench link handler URL, and Param set to the
            // encrypted screen parameters. Every & is then encoded, so the result is one string
            // meant to be placed inside the notification link.
            string str_Mode = null;
            string str_Protocol = null;
            string str_InternetAddress = null;
            StringBuilder stbr_Params = null;
            StringBuilder stbr_ParamsEnc = null;
            StringBuilder stbr_HyperLink = null;
            StringBuilder stbr_URL = null;
            string str_ForumID = "";
            string str_ForumStatus = "";

            str_Mode = "EMAIL";

            str_Protocol = ALCommon.GetCommunicationProtocol();
            str_InternetAddress = ALCommon.GetInternetAddress();
            stbr_URL = new StringBuilder(50);
            stbr_URL.Append(str_Protocol + str_InternetAddress + @"/" + TenantName + @"/MarketingWorkbench/ASPX/WorkBenchLinkHandler.ashx");

            stbr_Params = new StringBuilder(20);
            // ToUpper makes the object match case-insensitive, so "project" also selects this
            // branch. An unknown or empty object leaves the parameters empty, and the empty string
            // is what gets encrypted.
            if (!string.IsNullOrEmpty(str_Object) && str_Object.ToUpper() == "PROJECT")
            {
                // Example: object PROJECT with id 42 gives
                // "Mode=MANAGE&SourceID=42&SourceType=PROJECT" before encryption.
                stbr_Params.Append("Mode=MANAGE&SourceID=" + str_ObjectID + "&SourceType=" + "PROJECT");
            }
            else if (!string.IsNullOrEmpty(str_Object) && str_Object.ToUpper() == "DELIVERABLE")
            {
                stbr_Params.AppendFormat(@"Mode=MANAGE&FromEmail=Yes&SourceID={0}&SourceType={1}", str_ObjectID,"DELIVERABLE");
            }
            else if (!string.IsNullOrEmpty(str_Object) && str_Object.ToUpper() == "TOPIC")
            {
                // Only the TOPIC branch fetches forum details, and it uses str_ProjectID as the
                // source with the object id as TopicID, so callers must supply the project id for
                // topics.
                str_ForumID = GetForumID(out str_ForumStatus);
                stbr_Params.AppendFormat(@"Mode=MANAGE&SourceID={0}&SourceType={1}&ForumID={2}&ForumStatus={3}&ScreenMode={4}&TopicID={5}", str_ProjectID, "PROJECTTOPIC", str_ForumID, str_ForumStatus, "EDIT", str_ObjectID);
            }

            stbr_HyperLink = new StringBuilder(50);
            stbr_HyperLink.Append("Language" + "=" + Language + "&" + "Mode" + "=" + str_Mode + "&" + "SolutionPage" + "=" + stbr_URL + "&" + "Param" + "=" + ALCommon.Encrypt(stbr_Params.ToString()));
            stbr_ParamsEnc = new StringBuilder(100);
            stbr_ParamsEnc.AppendFormat(str_Protocol + str_InternetAddress + @"/" + TenantName + @"/default.aspx?" + stbr_HyperLink.ToString());
            // Example: "default.aspx?Language=en&Mode=EMAIL&SolutionPage=…" becomes
            // "default.aspx?Language=en%26Mode=EMAIL%26SolutionPage=…". The separators inside the
            // handler URL were already hidden inside the encrypted Param value.
            stbr_ParamsEnc = stbr_ParamsEnc.Replace("&", "%26");
            return stbr_ParamsEnc.ToString();
        }

        /// <summary>
        /// Search for a single WORKFLOWPROCESS by id, extended with the project's facet
        /// relationships. It also selects group ids from undeleted PROCESSCOMPLETEACCESS_GROUP
        /// rows, name, login, email and status of active PROCESSCOMPLETEACCESS_USER rows, and the
        /// same fields for the manager and acting manager. The ids and session values are
        /// concatenated in without escaping, and a null project id yields an empty EXPRESSIONVALUE.
        /// </summary>
        private string PrepareGetProjectCompleteAccessUGSearchXml(string str_ProjectID, string str_PackageDefID, string str_ProcessDefID)
        {
            string strProjectRelFacets = null;
            StringBuilder objStrBuilderSearch = null;
            objStrBuilderSearch = new StringBuilder(500);
            objStrBuilderSearch.Append(@"<SEARCH>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SESSIONINFO SessionID='" + SessionID + @"' Language='" + Language + @"' TenantName='" + TenantName + @"' UserID='" + UserID + @"'></SESSIONINFO>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
	                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
	                                            <OPERATOR>EQUALTO</OPERATOR>
	                                            <EXPRESSIONVALUE>" + str_ProjectID + @"</EXPRESSIONVALUE>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>");
            // The facet text always contains at least the two fixed relationships, so the check on
            // the next line only guards a null or empty return.
            strProjectRelFacets = GetProjectRelatedFacets(str_PackageDefID, str_ProcessDefID);
            if (!string.IsNullOrEmpty(strProjectRelFacets))     //  Rel Facet is stamped     
            {
                objStrBuilderSearch.Append(strProjectRelFacets);
            }
            objStrBuilderSearch.Append(@"<RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_GROUP'>          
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
                                        <RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_USER'>          
                                            <SELECTLIST>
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
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='PROJECTMANAGER'>          
                                            <SELECTLIST>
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
                                        <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>          
                                            <SELECTLIST>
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
                                    </TARGETENTITY>
                                </SEARCH>");
            return objStrBuilderSearch.ToString();
        }

        /// <summary>
        /// Always begins with empty PROCESS_INFORMATION and WORKFLOWPROCESS_WORKFLOWINFORMATION
        /// relationship elements. When GetProjectType succeeds with details, one more element is
        /// added per FACET's RELATIONSHIPNAME. Example: facets naming X and Y give four elements,
        /// and a failed lookup gives just the two fixed ones. A FACET without RELATIONSHIPNAME
        /// would throw on .Value, and any exception is rethrown to the caller.
        /// </summary>
        private string GetProjectRelatedFacets(string str_PackageDefID, string str_ProcessDefID)
        {
            string strOutputXML = null;
            string strProjectDetails = null;
            XPathDocument objXPathDocument = null;
            XPathNodeIterator objXPathNodeIterator = null;
            string strFacetsRelName = null;
            StringBuilder stbr_relFacet = null;
            try
            {
                stbr_relFacet = new StringBuilder(100);
                stbr_relFacet.Append("<RELATIONSHIP NAME='PROCESS_INFORMATION' />");
                stbr_relFacet.Append("<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION' />");
                strOutputXML = GetProjectType(str_PackageDefID, str_ProcessDefID, out strProjectDetails);
                if (string.IsNullOrEmpty(strOutputXML) && !string.IsNullOrEmpty(strProjectDetails))
                {
                    objXPathDocument = new XPathDocument(new StringReader(strProjectDetails));
                    objXPathNodeIterator = objXPathDocument.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_RELATEDFACETS/FACET");
                    while (objXPathNodeIterator.MoveNext())
                    {
                        strFacetsRelName = objXPathNodeIterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                        stbr_relFacet.Append("<RELATIONSHIP NAME='" + strFacetsRelName + "' />");
                    }
                }
                return stbr_relFacet.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
