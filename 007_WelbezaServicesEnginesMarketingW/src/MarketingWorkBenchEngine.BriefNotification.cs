/*
 * Builds and sends an email notification about a single brief. StampNotificationsForBrief reads
 * the tenant's notification configuration to collect related facets for the notification type and
 * brief, assembles a SEARCH request XML for that brief, and runs it through
 * WelbezaSearch.GetHierarchialData. When the search yields brief XML, it strips FILESYSTEM nodes
 * from it, wraps the brief as both message and subject, and gets a link from
 * GetEmailScreenURLForBrief. It then hands everything, with an email channel addressed to the
 * given user, to StampNotification. GetEmailScreenURLForBrief composes a default.aspx URL whose
 * Param value carries an encrypted query naming the brief and mode.
 */
using Welbeza;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.IO;
using Welbeza.Services.Engines.NotificationEngine;
using System.Data;


using Welbeza.Services.Engines.TMSEngine;


namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
	public partial class MarketingWorkBench : ALBaseEngine
    {

        /// <summary>
        /// Returns whatever GetHierarchialData returned, unless that was empty, the out data was
        /// non-empty and the status check passed. In that case it returns StampNotification's
        /// result. So a non-empty direct search result means no notification is sent.
        /// </summary>
        private string StampNotificationsForBrief(String InputBriefID, String UserToBeReplaced, String NotificationTypeID)
        {
            StringBuilder objTargetEntity = null;
            string briefConfigPath = null;
            string xmlSourceForFacets = "";
            WelbezaSearch objWelbezaEngine = null;
            string HierarichalSearchData;
            string HierarichalSearchDataOut = null;
            XmlDocument xDocBriefCollection = null;

            XPathNavigator xNavigateSubmittedContent = null;
            XPathNodeIterator xItrator_SubmittedContentFileSystemNodes = null;
            XPathNavigator xNavigateSubmittedContentFileSystemNodes = null;
            StringBuilder strMessage = null;
            StringBuilder strSubject = null;
            string briefStatus = null;

            EmailChannel objEmailChannel;
            string URLForBrief = "";
            string NotificationTypeIDForLog;
            XDocument briefConfig = null;

            try
            {
                // The type ID is kept in its own variable and is what gets passed to
                // StampNotification at the end.
                NotificationTypeIDForLog = NotificationTypeID;
                objTargetEntity = new StringBuilder(100);
                objWelbezaEngine = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

                // The configuration file is located per tenant and solution. If it does not exist,
                // xmlSourceForFacets stays empty and the search below is built without any facet
                // elements.
                briefConfigPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(this.TenantName, this.SolutionName, "NotificationConfiguration");

                if (File.Exists(briefConfigPath))
                {
                    briefConfig = XDocument.Load(briefConfigPath);
                    // Selects the WFType whose WFTypeID equals the brief ID passed in, under the
                    // NotificationType matching the type ID. Both values are spliced straight into
                    // the XPath text.
                    XElement briefConfigNodeSets = briefConfig.XPathSelectElement("NOTIFICATIONCONFIGURATION/NotificationType[@NotificationTypeID='" + NotificationTypeID + "']/WFType[@WFTypeID='" + InputBriefID + "']");
                    if (briefConfigNodeSets != null)
                    {
                        // The matched WFType is expected to contain a RELATEDFACETS element, whose
                        // child elements are the facets copied into the search.
                        IEnumerable<XElement> relatedFacets = briefConfigNodeSets.Element("RELATEDFACETS").Elements();
                        foreach (XElement briefConfigNodeSet in relatedFacets)
                        {
                            // Skips a facet if its serialized text already occurs in the
                            // accumulated string, so repeated identical facet elements are added
                            // only once.
                            if (!xmlSourceForFacets.Contains(briefConfigNodeSet.ToString()))
                            {
                                xmlSourceForFacets += briefConfigNodeSet.ToString();
                            }
                        }
                    }
                }
                // SESSIONINFO carries the engine instance's session, language, tenant and user, so
                // the search runs in the caller's context.
                objTargetEntity.Append("<SEARCH>\r\n" +
                                        "<TARGETOBJECT>BRIEF</TARGETOBJECT>\r\n" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                        "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                        "<SESSIONINFO SessionID='" + this.SessionID + "' Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID + "' />");

                // With facets, SEARCHALLFACETS is set to FALSE and the facet elements become the
                // first children of TARGETENTITY. Without facets, TARGETENTITY is opened empty and
                // no SEARCHALLFACETS element is emitted.
                if (!String.IsNullOrEmpty(xmlSourceForFacets))
                {
                    objTargetEntity.Append("<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
	                                    "<TARGETENTITY>" + xmlSourceForFacets);
                }
                else
                {
                    objTargetEntity.Append("<TARGETENTITY>");
                }

                // Brief-level fields that end up inside the BRIEF element of the result and are
                // forwarded as the email body.
                objTargetEntity.Append("<SELECTLIST>\r\n" +
			                                "<EXPRESSION>\r\n" +
				                                "<FIELDNAME>BRIEFID</FIELDNAME>\r\n" +
				                                "<ALIAS>BRIEFID</ALIAS>\r\n" +
			                                "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>BRIEFUNIQUEID</FIELDNAME>\r\n" +
                                                "<ALIAS>BRIEFUNIQUEID</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>BRIEFTYPEID</FIELDNAME>\r\n" +
                                                "<ALIAS>BRIEFTYPEID</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>TITLE</FIELDNAME>\r\n" +
                                                "<ALIAS>TITLE</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>STARTDATE</FIELDNAME>\r\n" +
                                                "<ALIAS>STARTDATE</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>DUEDATE</FIELDNAME>\r\n" +
                                                "<ALIAS>DUEDATE</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>DESCRIPTION</FIELDNAME>\r\n" +
                                                "<ALIAS>DESCRIPTION</ALIAS>\r\n" +
                                            "</EXPRESSION>");

                //Authors Of The Brief Need To Submit The Brief When Status Is Changed to Active.(SEGM-6106)
                if (NotificationTypeID == "5011")
                {
                    // The brief's own STATUS is requested only for type 5011. For other types it
                    // is absent from the BRIEF element, so the status check further down sees null
                    // and the notification is sent.
                    objTargetEntity.Append("<EXPRESSION>\r\n" +
                                                "<FIELDNAME>STATUS</FIELDNAME>\r\n" +
                                                "<ALIAS>STATUS</ALIAS>\r\n" +
                                            "</EXPRESSION>");
                }

                // Closes the brief field list, adds initiator user fields through the
                // BRIEFINITIATOR relationship, and filters to the single brief whose BRIEFID
                // equals the escaped input ID, compared case-insensitively.
                objTargetEntity.Append("</SELECTLIST>" +
                                        "<RELATIONSHIP NAME='BRIEFINITIATOR'>\r\n" +
			                                    "<SELECTLIST>\r\n"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>USERID</FIELDNAME>\r\n"  +
					                                    "<ALIAS>USERID</ALIAS>\r\n"  +
				                                    "</EXPRESSION>"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>FIRSTNAME</FIELDNAME>\r\n"  +
					                                    "<ALIAS>FIRSTNAME</ALIAS>\r\n"  +
				                                    "</EXPRESSION>"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>MIDDLEINITIAL</FIELDNAME>\r\n"  +
					                                    "<ALIAS>MIDDLEINITIAL</ALIAS>\r\n"  +
				                                    "</EXPRESSION>"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>LASTNAME</FIELDNAME>\r\n"  +
					                                    "<ALIAS>LASTNAME</ALIAS>\r\n"  +
				                                    "</EXPRESSION>"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>LOGINNAME</FIELDNAME>\r\n"  +
					                                    "<ALIAS>LOGINNAME</ALIAS>\r\n"  +
				                                    "</EXPRESSION>"  +
				                                    "<EXPRESSION>\r\n"  +
					                                    "<FIELDNAME>EMAILID</FIELDNAME>\r\n"  +
					                                    "<ALIAS>EMAILID</ALIAS>\r\n"  +
				                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>\r\n" +      
							                            "<FIELDNAME>STATUS</FIELDNAME>\r\n" +
							                            "<ALIAS>STATUS</ALIAS>\r\n" +
						                            "</EXPRESSION>" +
			                                    "</SELECTLIST>"  +
		                                    "</RELATIONSHIP>"  +		                                    
                                            "<FILTERLIST>\r\n" +                            
								                "<FILTER>\r\n" +                            
									                "<EXPRESSION>BRIEFID</EXPRESSION>\r\n" +
									                "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
									                "<EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(InputBriefID) + "</EXPRESSIONVALUE>\r\n" +
									                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +                                    
                                                "</FILTER>" +                            
					                        "</FILTERLIST>" +                            
                                        "</TARGETENTITY>" +
                                    "</SEARCH>");

                // The useful brief XML comes back through the ref parameter; the return value is
                // kept separately and decides whether processing continues.
                HierarichalSearchData = objWelbezaEngine.GetHierarchialData(objTargetEntity.ToString(), ref HierarichalSearchDataOut);

                // Proceeds only when the direct return is empty and the out data is non-empty. Any
                // other combination skips the email and returns the direct result.
                if (string.IsNullOrEmpty(HierarichalSearchData) & !(string.IsNullOrEmpty(HierarichalSearchDataOut)))
                {
                    //<Brief> element is going to return.  Get its child elements data 
                    //i.e., <BriefXML> content
                    //Create xml navigator object to retieve the SubmittedContent and locate the Bound files there
                    //Needs to clean up the Submitted Content 

                    xDocBriefCollection = new XmlDocument();
                    // The out data is expected to be a BRIEFCOLLECTION document.
                    xDocBriefCollection.LoadXml(HierarichalSearchDataOut);//Brief Collection as input.
                    // Only the first BRIEF under BRIEFCOLLECTION is used; further BRIEF elements
                    // are ignored.
                    xNavigateSubmittedContent = xDocBriefCollection.CreateNavigator().SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                    // STATUS is read only as a direct child of BRIEF. If missing, briefStatus
                    // stays null, which the next check treats the same as SUBMITTED.
                    if (xNavigateSubmittedContent.SelectSingleNode("STATUS") != null)
                        briefStatus = xNavigateSubmittedContent.SelectSingleNode("STATUS").Value;

                    //Removal of Bound files which are r currently seating under Submitted Content
                    if (string.IsNullOrEmpty(briefStatus) || (!string.IsNullOrEmpty(briefStatus) && briefStatus.ToUpper() == "SUBMITTED"))
                    {
                        // Collects every FILESYSTEM element below the brief so they can be dropped
                        // before the brief XML is used as mail content.
                        xItrator_SubmittedContentFileSystemNodes = xNavigateSubmittedContent.Select("descendant::FILESYSTEM");
                        while (xItrator_SubmittedContentFileSystemNodes.MoveNext())
                        {
                            // Takes the node the iterator is currently positioned on.
                            xNavigateSubmittedContentFileSystemNodes = xItrator_SubmittedContentFileSystemNodes.Current;
                            // The node is removed from the document itself, since the navigator
                            // comes from an editable XmlDocument.
                            xNavigateSubmittedContentFileSystemNodes.DeleteSelf();
                            // Rather than advancing over the modified tree, the selection is
                            // rebuilt from the document root after each deletion. The loop ends
                            // only when no FILESYSTEM element remains anywhere in the collection.
                            xItrator_SubmittedContentFileSystemNodes = xDocBriefCollection.CreateNavigator().Select("descendant::FILESYSTEM");
                        }


                        // Message and subject both wrap the full cleaned brief XML; only the
                        // wrapper element name differs.
                        strMessage = new StringBuilder(100);
                        strSubject = new StringBuilder(100);

                        //Frame Message to email - Structure Wise
                        strMessage.Append("<MESSAGE>" + xNavigateSubmittedContent.OuterXml + "</MESSAGE>");

                        //Frame Subject to email - Structure Wise
                        strSubject.Append("<SUBJECT>" + xNavigateSubmittedContent.OuterXml + "</SUBJECT>");
						
						
                        // Type 5062 links the email to the brief in REQUEST mode; every other type
                        // uses MANAGE.
                        if (NotificationTypeID == "5062")
                        {
                            URLForBrief = GetEmailScreenURLForBrief("MarketingWorkBench", InputBriefID, "REQUEST");
                        }
                        else
                        {
                            URLForBrief = GetEmailScreenURLForBrief("MarketingWorkBench", InputBriefID, "MANAGE");
                        }

						
                        //Create a Email communication object and attach user
                        //The External User Should also be a User (Defined in DBTables).
                        objEmailChannel = new EmailChannel(Welbeza.PriorityType.Normal, false);

                        // The mail has exactly one TO recipient: the user value passed in as
                        // UserToBeReplaced.
                        objEmailChannel.AddRecipient("TO", UserToBeReplaced, false);

                        // The current user's ID, the original type ID, the subject and message
                        // XML, and the brief link under the key TaskScreenURL go to
                        // StampNotification. Its result replaces HierarichalSearchData and becomes
                        // the method's return value.
                        HierarichalSearchData = this.StampNotification(this.UserID.ToString(), NotificationTypeIDForLog, strSubject.ToString(), strMessage.ToString(), "TaskScreenURL", URLForBrief, objEmailChannel, "");
                    }
                }
                // Reached with the search result when no email was sent, or with
                // StampNotification's result when one was.
                return HierarichalSearchData;
            }
            catch (Exception exc)
            {
                // Any failure from configuration loading, search, XML parsing or notification is
                // passed on to the caller.
                throw exc;
            }
        }

        /// <summary>
        /// Builds the link placed in the notification email. SolutionName here is the argument,
        /// which the caller sets to MarketingWorkBench, not the engine's own SolutionName.
        /// </summary>
        private string GetEmailScreenURLForBrief(string SolutionName, string BriefID, string Mode)
        {
            string notificationType = null;
            string communicationProtocol = null;
            string internetAddress = null;
            StringBuilder strParam = null;
            StringBuilder strQueryString = null;
            StringBuilder strPath = null;
            StringBuilder strUrl = null;
            try
            {
                notificationType = "EMAIL";
                // Protocol and address come from shared settings and are concatenated with no
                // separator between them, both here and in the final URL.
                communicationProtocol = Welbeza.ALCommon.GetCommunicationProtocol();
                internetAddress = Welbeza.ALCommon.GetInternetAddress();
                strPath = new StringBuilder();
                // For protocol P, address A and tenant T this yields
                // PA/T/MarketingWorkBench/ASPX/WorkBenchLinkHandler.ashx.
                strPath.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", communicationProtocol, internetAddress, this.TenantName, SolutionName);
                strParam = new StringBuilder();
                // For Mode MANAGE and brief 42 the inner parameter is
                // Mode=MANAGE&BriefID=42&SourceType=BRIEF, which is encrypted before use.
                strParam.AppendFormat("Mode={0}&BriefID={1}&SourceType=BRIEF", Mode, BriefID);
                strQueryString = new StringBuilder();
                // The outer Mode is always EMAIL and is distinct from the brief Mode inside Param.
                // SolutionPage carries the handler path as plain text, and Param carries the
                // encrypted inner query.
                strQueryString.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", this.Language,notificationType, strPath, Welbeza.ALCommon.Encrypt(strParam.ToString()));
                strUrl = new StringBuilder();
                // The final URL points at the tenant's default.aspx with the outer query string
                // appended.
                strUrl.AppendFormat("{0}{1}/{2}/default.aspx?{3}", communicationProtocol, internetAddress, this.TenantName, strQueryString.ToString());
                // Every ampersand in the whole URL, including those between outer query fields and
                // any inside the encrypted value, becomes %26. For example, Language=en&Mode=EMAIL
                // turns into Language=en%26Mode=EMAIL.
                strUrl = strUrl.Replace("&", "%26");
                return strUrl.ToString();
            }
            catch (Exception exc)
            {
                // Failures from the shared settings or encryption calls propagate to
                // StampNotificationsForBrief.
                throw exc;
            }
        }


    }
}
