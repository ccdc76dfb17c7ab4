/*
 * Builds search-request XML for the platform's search layer and reworks returned brief XML. The
 * transition search selects, for each transition of a process, the target activity ID and the
 * source activity's ID, due date, start flag, status and actual end date. Those are exactly the
 * fields GetMaxDueFromPredecessors reads when it picks the latest predecessor date for one
 * activity. The copy-brief search and AddBriefDeliverableRelatedFacets both query one BRIEF by ID,
 * taking session language, tenant and user from the engine. AddBriefDeliverableRelatedFacets needs
 * brief XML still wrapped in BRIEFCOLLECTION; the first RemovePrimaryKeys overload strips that
 * wrapper, so the facet call has to come first.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Resources;
using System.Diagnostics;

using Welbeza.Framework;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Private method to return search XML to get all the transitions with references to 'From'/'To' 
        /// activities based on the Process ID.
        /// </summary>
        /// <param name="ProcessID">The process id for which to get the transition / activity details</param>
        /// <returns>search XML</returns>
        private string GetSearchXMLForTransitionsOfProcess(string ProcessID)
        {
            StringBuilder str_SearchXML = null;

            try
            {
                str_SearchXML = new StringBuilder();

                // The header targets TRANSITION entities, turns authorization off and carries the
                // engine's Language, TenantName and UserID as single-quoted attributes; these
                // values are written verbatim, so they must already be valid inside such an
                // attribute.
                str_SearchXML.Append("<SEARCH>");
                str_SearchXML.Append("<TARGETOBJECT>TRANSITION</TARGETOBJECT>");
                str_SearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                str_SearchXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                // SESSIONINFO is written here with an explicit end tag, while the brief searches
                // below use a self-closing tag; in XML both forms are the same empty element.
                str_SearchXML.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'></SESSIONINFO>", Language, TenantName, UserID);
                str_SearchXML.Append("<SEARCHALLFACETS>TRUE</SEARCHALLFACETS>");

                str_SearchXML.Append("<TARGETENTITY>");

                // Only the transition's own ID is selected at the top level; all activity data
                // comes from the two relationship blocks that follow.
                str_SearchXML.Append("<SELECTLIST>");
                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>TRANSITIONID</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>TRANSITIONID</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");
                str_SearchXML.Append("</SELECTLIST>");

                // get all the activities to which this transition goes
                str_SearchXML.Append("<RELATIONSHIP NAME='TOACTIVITY'>");

                // TOACTIVITY needs only ACTIVITYID, because GetMaxDueFromPredecessors uses it
                // solely in its XPath predicate to find the transitions that enter a given
                // activity.
                str_SearchXML.Append("<SELECTLIST>");
                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>ACTIVITYID</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>ACTIVITYID</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");
                str_SearchXML.Append("</SELECTLIST>");

                str_SearchXML.Append("</RELATIONSHIP>");

                // get all the activities from which this transition is coming
                str_SearchXML.Append("<RELATIONSHIP NAME='FROMACTIVITY'>");

                // FROMACTIVITY carries every field GetMaxDueFromPredecessors reads for each
                // predecessor. STATUS decides whether ACTUALENDDATE or DUEDATE is used, ACTIVITYID
                // records the winner, and STARTACTIVITY decides whether the result is pushed
                // forward. Dropping STATUS or STARTACTIVITY would make that method throw on a
                // missing node.
                str_SearchXML.Append("<SELECTLIST>");

                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>ACTIVITYID</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>ACTIVITYID</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");

                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>DUEDATE</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>DUEDATE</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");

                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>STARTACTIVITY</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>STARTACTIVITY</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");

                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>STATUS</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>STATUS</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");

                str_SearchXML.Append("<EXPRESSION>");
                str_SearchXML.Append("<FIELDNAME>ACTUALENDDATE</FIELDNAME>");
                str_SearchXML.Append("<ALIAS>ACTUALENDDATE</ALIAS>");
                str_SearchXML.Append("</EXPRESSION>");

                str_SearchXML.Append("</SELECTLIST>");

                str_SearchXML.Append("</RELATIONSHIP>");

                // The single filter keeps transitions whose WORKFLOWPROCESSID, reached through the
                // PROCESS_TRANSITION relationship, equals ProcessID without regard to case;
                // ProcessID is inserted verbatim as element text.
                str_SearchXML.Append("<FILTERLIST>");

                str_SearchXML.Append("<FILTER>");

                str_SearchXML.Append("<EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>");
                str_SearchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                str_SearchXML.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", ProcessID);
                str_SearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                str_SearchXML.Append("<RELATIONSHIPNAME>PROCESS_TRANSITION</RELATIONSHIPNAME>");

                str_SearchXML.Append("</FILTER>");

                str_SearchXML.Append("</FILTERLIST>");

                str_SearchXML.Append("</TARGETENTITY>");

                str_SearchXML.Append("</SEARCH>");

                // Every fragment is appended back to back, so the result is one XML document with
                // no whitespace between elements.
                return str_SearchXML.ToString();
            }
            catch (Exception exp)
            {
                // Any exception goes back to the caller; no partial search XML is ever returned.
                throw (exp);
            }
        }//GetSearchXmlForTransitionsOfProcess

        /// <summary>
        /// Private method to get the maximum due date of all the predecessors of an activity
        /// </summary>
        /// <param name="ReturnTransitionXML">Return XML from the GetSearchXMLForTransitionsOfProcess</param>
        /// <param name="ToActivityID">The ToActivityID to track back and get the predecessors of</param>
        /// <returns>DateTime</returns>
        private System.DateTime GetMaxDueFromPredecessors(string ReturnTransitionXML, string ToActivityID, out DateTime DateWithTime)
        {
            XPathDocument xpd_ProcessXmlDocument = null;
            XPathNavigator xpn_ProcessNavigator = null;
            XPathNavigator xpn_Navigater = null;
            XPathNodeIterator xpni_NodeIterator = null;
            StringReader strreader_XMLReader = null;
            string str_Status = null;
            string str_ActivityID = null;
            ProcessManagerInterfaceClass objProcess = null;

            int i = 1;
            int int_FinalDateTimeYear = 0;
            int int_FinalDateTimeMonth = 0;
            int int_FinalDateTimeDay = 0;
            int int_FinalDateTimeHour = 0;
            int int_FinalDateTimeMinute = 0;
            int int_FinalDateTimeSecond = 0;

            try
            {
                // The process manager is built from the engine's session values on every call, but
                // it is only used at the end, when the winning predecessor is not a start
                // activity.
                objProcess = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                // ReturnTransitionXML is expected to be the result of the search built by
                // GetSearchXMLForTransitionsOfProcess; it is parsed into a read-only XPathDocument
                // for querying.
                strreader_XMLReader = new System.IO.StringReader(ReturnTransitionXML);
                xpd_ProcessXmlDocument = new XPathDocument(strreader_XMLReader);
                xpn_ProcessNavigator = xpd_ProcessXmlDocument.CreateNavigator();

                // These defaults are what comes back when no predecessor supplies a date node with
                // children. The result is then today at midnight and DateWithTime is the current
                // time, and no shift follows, because str_ActivityID stays null.
                System.DateTime dt_FinalDate = System.DateTime.Today;
                System.DateTime dt_tempDate = System.DateTime.Today;
                DateWithTime = System.DateTime.Now;

                // Selects the source activity of each transition whose target activity ID equals
                // ToActivityID, searching the whole document. An activity with several incoming
                // transitions yields several nodes here. ToActivityID goes verbatim into a
                // single-quoted XPath literal.
                xpni_NodeIterator = xpn_ProcessNavigator.Select("descendant::TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ToActivityID + "']/FROMACTIVITY/ACTIVITY");
                while (xpni_NodeIterator.MoveNext())
                {
                    // STATUS is read without a null check, so each source activity in the input
                    // must carry it; ToUpper makes the comparison ignore case.
                    str_Status = xpni_NodeIterator.Current.SelectSingleNode("STATUS").Value;
                    // Completed or cancelled work is measured by its actual end date, anything
                    // else by its planned due date.
                    if (str_Status.ToUpper() == "COMPLETED" || str_Status.ToUpper() == "CANCELLED")
                    {
                        xpn_Navigater = xpni_NodeIterator.Current.SelectSingleNode("ACTUALENDDATE");
                    }
                    else
                    {
                        xpn_Navigater = xpni_NodeIterator.Current.SelectSingleNode("DUEDATE");
                    }

                    // A missing or empty date node is skipped without advancing i, so it neither
                    // sets the baseline nor takes part in the comparison.
                    if (xpn_Navigater != null && xpn_Navigater.HasChildren)
                    {
                        if (i == 1)
                        {
                            // The date node must hold YEAR, MONTH, DAY, HOUR, MINUTE and SECOND
                            // children with integer text. A missing child or non-numeric text
                            // throws, and an impossible combination such as month 13 makes the
                            // DateTime constructor throw.
                            int_FinalDateTimeYear = Convert.ToInt32(xpn_Navigater.SelectSingleNode("YEAR").Value);
                            int_FinalDateTimeMonth = Convert.ToInt32(xpn_Navigater.SelectSingleNode("MONTH").Value);
                            int_FinalDateTimeDay = Convert.ToInt32(xpn_Navigater.SelectSingleNode("DAY").Value);
                            int_FinalDateTimeHour = Convert.ToInt32(xpn_Navigater.SelectSingleNode("HOUR").Value);
                            int_FinalDateTimeMinute = Convert.ToInt32(xpn_Navigater.SelectSingleNode("MINUTE").Value);
                            int_FinalDateTimeSecond = Convert.ToInt32(xpn_Navigater.SelectSingleNode("SECOND").Value);

                            // The comparison value keeps only the calendar day, while DateWithTime
                            // keeps the full timestamp of the same predecessor.
                            dt_tempDate = new DateTime(int_FinalDateTimeYear, int_FinalDateTimeMonth, int_FinalDateTimeDay);
                            DateWithTime = new DateTime(int_FinalDateTimeYear, int_FinalDateTimeMonth, int_FinalDateTimeDay, int_FinalDateTimeHour, int_FinalDateTimeMinute, int_FinalDateTimeSecond);
                            // The first usable predecessor takes the baseline unconditionally, so
                            // a real date earlier than today can still be the result. Its
                            // ACTIVITYID is recorded so the start-activity check below knows which
                            // node won.
                            dt_FinalDate = dt_tempDate;
                            str_ActivityID = xpni_NodeIterator.Current.SelectSingleNode("ACTIVITYID").Value;
                        }
                        else
                        {
                            int_FinalDateTimeYear = Convert.ToInt32(xpn_Navigater.SelectSingleNode("YEAR").Value);
                            int_FinalDateTimeMonth = Convert.ToInt32(xpn_Navigater.SelectSingleNode("MONTH").Value);
                            int_FinalDateTimeDay = Convert.ToInt32(xpn_Navigater.SelectSingleNode("DAY").Value);
                            int_FinalDateTimeHour = Convert.ToInt32(xpn_Navigater.SelectSingleNode("HOUR").Value);
                            int_FinalDateTimeMinute = Convert.ToInt32(xpn_Navigater.SelectSingleNode("MINUTE").Value);
                            int_FinalDateTimeSecond = Convert.ToInt32(xpn_Navigater.SelectSingleNode("SECOND").Value);

                            dt_tempDate = new DateTime(int_FinalDateTimeYear, int_FinalDateTimeMonth, int_FinalDateTimeDay);

                            // Only a strictly later day replaces the current winner, so a tie
                            // keeps the predecessor seen first and its time of day. Example: the
                            // first predecessor ends on day 10 at 09:00 and the second on day 10
                            // at 17:00; the result is day 10 and DateWithTime stays 09:00. A third
                            // on day 11 at 08:00 would replace both values and the recorded
                            // activity.
                            if (dt_tempDate > dt_FinalDate)
                            {
                                dt_FinalDate = dt_tempDate;
                                str_ActivityID = xpni_NodeIterator.Current.SelectSingleNode("ACTIVITYID").Value;
                                DateWithTime = new DateTime(int_FinalDateTimeYear, int_FinalDateTimeMonth, int_FinalDateTimeDay, int_FinalDateTimeHour, int_FinalDateTimeMinute, int_FinalDateTimeSecond);
                            }
                        }
                        // i grows only for predecessors that supplied a date, so the first usable
                        // one always takes the baseline branch, whatever its position in the
                        // iteration.
                        i = i + 1;
                    }
                }

                // str_ActivityID is set only when some predecessor supplied a date, so the shift
                // below happens only in that case.
                if (!string.IsNullOrEmpty(str_ActivityID))
                {
                    // Finds the winning activity by ID anywhere under FROMACTIVITY and uses the
                    // first match in document order. The navigator variable is reused, so the root
                    // navigator is gone after this line.
                    xpn_ProcessNavigator = xpn_ProcessNavigator.SelectSingleNode("descendant::FROMACTIVITY/ACTIVITY[ACTIVITYID='" + str_ActivityID + "']");
                    // STARTACTIVITY is compared to FALSE without regard to case; any other value
                    // leaves both dates as they are. A found node without a STARTACTIVITY child
                    // throws here.
                    if (xpn_ProcessNavigator != null && xpn_ProcessNavigator.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE")
                    {
                        // A duration of 2 days is converted to minutes by ConvertDaysToMinutes and
                        // passed as text to GetDueDate, which writes its result back through the
                        // ref argument. The day-only value and the full timestamp go through
                        // separate calls with the same duration.
                        long long_DurationInMinutes = objProcess.ConvertDaysToMinutes(2);
                        objProcess.GetDueDate(dt_FinalDate, long_DurationInMinutes.ToString(), ref dt_FinalDate);
                        objProcess.GetDueDate(DateWithTime, long_DurationInMinutes.ToString(), ref DateWithTime);
                    }
                }

                // The return value is either the day-only value built above or whatever GetDueDate
                // produced; callers that need the time of day read DateWithTime.
                return dt_FinalDate;
            }
            catch (Exception exp)
            {
                // Exceptions from parsing, missing nodes, number conversion or the process manager
                // all reach the caller unchanged.
                throw (exp);
            }
        }//GetMaxDueFromPredecessors
		
        /// <summary>
        /// Get copy brief search XML
        /// </summary>
        /// <param name="str_BriefID">Brief ID</param>
        /// <param name="bool_GetBriefDetails">Get breif details</param>
        private string GetCopyBriefSearchXML(string str_BriefID, bool bool_GetBriefDetails)
        {
            StringBuilder sb_SearchXML = null;
            string str_SearchXML = null;

            try
            {
                // The capacity of 1000 is only an initial size; the builder grows as the appends
                // below need.
                sb_SearchXML = new StringBuilder(1000);
                // The header targets BRIEF entities without authorization and with SEARCHALLFACETS
                // set to FALSE. Whitespace from the verbatim literals lands only between elements,
                // never inside a value.
                sb_SearchXML.Append(@"<SEARCH>
	                                        <TARGETOBJECT>BRIEF</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SESSIONINFO Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + "'/><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>" +
                                                "<TARGETENTITY>");

                // When bool_GetBriefDetails is false the brief's own BRIEFID is selected; when it
                // is true no top-level select list is written at all.
                if (!bool_GetBriefDetails)
                {
                    sb_SearchXML.Append(@"<SELECTLIST>
	                                            <EXPRESSION>
		                                            <FIELDNAME>BRIEFID</FIELDNAME>
		                                            <ALIAS>BRIEFID</ALIAS>
	                                            </EXPRESSION>
                                            </SELECTLIST>");
                }

                // The initiator's SELECTLIST is opened here and closed by the next unconditional
                // append. The optional expressions must be appended in between for the XML to stay
                // well-formed.
                sb_SearchXML.Append(@"<RELATIONSHIP NAME='BRIEFINITIATOR'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
			                                                <FIELDNAME>USERID</FIELDNAME>
			                                                <ALIAS>USERID</ALIAS>
			                                            </EXPRESSION>");
                // Name, login, email and status of the initiator are added only when
                // bool_GetBriefDetails is false; otherwise the initiator relationship returns just
                // USERID.
                if (!bool_GetBriefDetails)
                {
                    sb_SearchXML.Append(@"<EXPRESSION>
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
		                                                </EXPRESSION>");
                }

                // This block closes the initiator relationship, then adds the deliverable
                // processes with their process information and workflow information, the active
                // readers, the non-deleted reader groups, and last the BRIEFID filter.
                // PROCESS_INFORMATION and WORKFLOWPROCESS_WORKFLOWINFORMATION sit inside
                // BRIEF_DELIVERABLE, while both reader relationships sit directly under the brief.
                // str_BriefID is inserted verbatim between the EXPRESSIONVALUE tags.
                sb_SearchXML.Append(@"</SELECTLIST>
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
                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
					                                            <ALIAS>COMPLETEDDURATION</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PERCENTDONE</FIELDNAME>
					                                            <ALIAS>PERCENTDONE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DURATIONUNIT</FIELDNAME>
					                                            <ALIAS>DURATIONUNIT</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>DURATION</FIELDNAME>
					                                            <ALIAS>DURATION</ALIAS>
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
					                                            <FIELDNAME>NOTIFYONRESPONSE</FIELDNAME>
					                                            <ALIAS>NOTIFYONRESPONSE</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
					                                            <ALIAS>STARTDATELOCKED</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NOTIFYCONTRIBUTORSONRESPONSE</FIELDNAME>
					                                            <ALIAS>NOTIFYCONTRIBUTORSONRESPONSE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
					                                            <ALIAS>WORKFLOWCATEGORY</ALIAS>
				                                            </EXPRESSION>				                                            
				                                            <EXPRESSION>
					                                            <FIELDNAME>REMINDERFREQUENCY</FIELDNAME>
					                                            <ALIAS>REMINDERFREQUENCY</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>CCTOOWNER</FIELDNAME>
					                                            <ALIAS>CCTOOWNER</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NOTIFYIFJOBDELAYED</FIELDNAME>
					                                            <ALIAS>NOTIFYIFJOBDELAYED</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>APPROVALSJOBID</FIELDNAME>
					                                            <ALIAS>APPROVALSJOBID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>REVISIONNUMBER</FIELDNAME>
					                                            <ALIAS>REVISIONNUMBER</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                    </RELATIONSHIP>                                                    
		                                        </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='BRIEF_READERS'>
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
                                                    <RELATIONSHIP NAME='BRIEF_READER_GROUPS'>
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
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>BRIEFID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + str_BriefID + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                        @"</FILTER>
		                                        </FILTERLIST>
	                                        </TARGETENTITY>
                                        </SEARCH>");

                // The string is produced only when every append succeeded; on an exception it is
                // rethrown and nothing is returned.
                str_SearchXML = sb_SearchXML.ToString();
            }
            catch (Exception exp)
            {
                throw (exp);
            }

            return str_SearchXML;
        }//GetCopyBriefSearchXML

        /// <summary>
        /// Removes Primary Keys from the BRIEF XML
        /// </summary>
        private void RemovePrimaryKeys(ref string xml_BriefReturnXML)
        {
            int int_Start = 0;
            int int_End = 0;

            try
            {
                // If the collection wrapper carries the xsi namespace declaration, the wrapper is
                // dropped and the declaration is copied onto every plain BRIEF start tag. Any
                // xsi-prefixed attributes inside each brief then keep a bound prefix once the
                // briefs stand without the wrapper.
                if (xml_BriefReturnXML.Contains("<BRIEFCOLLECTION xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"))
                {
                    xml_BriefReturnXML = xml_BriefReturnXML.Replace("<BRIEFCOLLECTION xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">", "");
                    xml_BriefReturnXML = xml_BriefReturnXML.Replace("<BRIEF>", "<BRIEF xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                }
                else
                {
                    // Without the declaration only the bare start tag is removed; the end tag
                    // below is removed in both cases.
                    xml_BriefReturnXML = xml_BriefReturnXML.Replace("<BRIEFCOLLECTION>", "");
                }
                xml_BriefReturnXML = xml_BriefReturnXML.Replace("</BRIEFCOLLECTION>", "");

                // Each key element is cut from its start tag through the first '>' found after
                // that tag. The offsets 9, 19, 23 and 23 equal the lengths of the four start tags.
                // Example: in <BRIEFID>42</BRIEFID> the search starts just after <BRIEFID>, finds
                // the '>' that ends </BRIEFID>, and the whole element goes.
                int_Start = xml_BriefReturnXML.IndexOf("<BRIEFID>");
                if (int_Start != -1)
                {
                    int_End = xml_BriefReturnXML.IndexOf(">", int_Start + 9);
                    xml_BriefReturnXML = xml_BriefReturnXML.Remove(int_Start, int_End + 1 - int_Start);
                }

                // Only the first occurrence of each of the four keys is removed in one pass.
                int_Start = xml_BriefReturnXML.IndexOf("<WORKFLOWPROCESSID>");
                if (int_Start != -1)
                {
                    int_End = xml_BriefReturnXML.IndexOf(">", int_Start + 19);
                    xml_BriefReturnXML = xml_BriefReturnXML.Remove(int_Start, int_End + 1 - int_Start);
                }

                int_Start = xml_BriefReturnXML.IndexOf("<WORKFLOWPROCESSINFOID>");
                if (int_Start != -1)
                {
                    int_End = xml_BriefReturnXML.IndexOf(">", int_Start + 23);
                    xml_BriefReturnXML = xml_BriefReturnXML.Remove(int_Start, int_End + 1 - int_Start);
                }

                int_Start = xml_BriefReturnXML.IndexOf("<WORKFLOWINFORMATIONID>");
                if (int_Start != -1)
                {
                    int_End = xml_BriefReturnXML.IndexOf(">", int_Start + 23);
                    xml_BriefReturnXML = xml_BriefReturnXML.Remove(int_Start, int_End + 1 - int_Start);
                }

                // The method calls itself while any WORKFLOWPROCESSID start tag remains, so XML
                // holding three such elements takes three passes. Each pass also removes one more
                // of each other key that is still present, and the recursion ends once no
                // WORKFLOWPROCESSID tag is left.
                if (xml_BriefReturnXML.Contains("<WORKFLOWPROCESSID>"))
                {
                    RemovePrimaryKeys(ref xml_BriefReturnXML);
                }
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// Removes Primary Keys from the BRIEF XML
        /// </summary>
        private void RemovePrimaryKeys(ref string xml_BriefReturnXML, string str_PrimaryKey)
        {
            int int_Start = 0;
            int int_End = 0;
            string str_PrimaryKeyStart = null;

            try
            {
                // A null or empty key name leaves the XML untouched and, because
                // str_PrimaryKeyStart stays null, ends without recursing.
                if (!string.IsNullOrEmpty(str_PrimaryKey))
                {
                    // The search for the closing '>' starts just after the start tag. For key
                    // DIGITALASSETID the start tag is 16 characters long, and the cut runs to the
                    // end of the matching closing tag.
                    str_PrimaryKeyStart = "<" + str_PrimaryKey + ">";
                    int_Start = xml_BriefReturnXML.IndexOf(str_PrimaryKeyStart);
                    if (int_Start != -1)
                    {
                        int_End = xml_BriefReturnXML.IndexOf(">", int_Start + str_PrimaryKeyStart.Length);
                        xml_BriefReturnXML = xml_BriefReturnXML.Remove(int_Start, int_End + 1 - int_Start);
                    }
                }

                // Recurses once per remaining occurrence, so n elements with that name take n
                // calls. Unlike the first overload, this one leaves the collection wrapper and the
                // namespace declaration alone.
                if (str_PrimaryKeyStart != null && xml_BriefReturnXML.Contains(str_PrimaryKeyStart))
                {
                    RemovePrimaryKeys(ref xml_BriefReturnXML, str_PrimaryKey);
                }
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// To add facets to template
        /// </summary>
        /// <param name="str_BriefID">Brief ID to get related brief facets in search XML</param>
        /// <param name="str_AdditionalRelationship">Additional relationship based on the insturction</param>
        /// <param name="bool_GetBriefRelatedFacets">Get related facets</param>
        /// <param name="xml_BriefReturnXML">Return Brief XML in ref parameter</param>
        /// <param name="str_PrimaryKeys">String of primary key returned that need to be removed from the XML</param>
        /// <param name="str_BriefTypeID">BriefTypeID returned from the method</param>
        /// <returns>Returns the error string</returns>
        public string AddBriefDeliverableRelatedFacets(string str_BriefID, string str_AdditionalRelationship, bool bool_GetBriefRelatedFacets, ref string xml_BriefReturnXML, out string str_PrimaryKeys, out string str_BriefTypeID)
        {
            string str_ReturnString = null;
            StringBuilder sb_SearchXML = null;
            XPathDocument xpd_BriefReturnXML = null;
            XPathNavigator xpn_BriefRootNavigator = null;
            string str_Deliverables = null;
            string str_ReturnCode = null;
            OMInterface omi_OMInterface = null;

            try
            {
                // Both out values start as null. str_PrimaryKeys is then passed by ref to both
                // facet helpers and finally handed to MeargeRelatedFacetsWithBriefXML.
                str_PrimaryKeys = null;
                str_BriefTypeID = null;

                sb_SearchXML = new StringBuilder(1000);

                // The search interface is bound to the engine's user, language and tenant and runs
                // the search built below.
                omi_OMInterface = new OMInterface(UserID, Language, TenantName);

                // The header targets BRIEF entities without authorization and with SEARCHALLFACETS
                // set to FALSE, like the copy-brief search.
                sb_SearchXML.Append(@"<SEARCH>
                                        <TARGETOBJECT>BRIEF</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + "'/><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>" +
                                        @"<TARGETENTITY>");
                // With bool_GetBriefRelatedFacets set, the brief's own ATTACHMENTS field is
                // requested, carrying the FileRequired='YES' attribute.
                if (bool_GetBriefRelatedFacets)
                {
                    sb_SearchXML.Append(@"<SELECTLIST>
                                                <EXPRESSION>
									                <FIELDNAME FileRequired='YES'>ATTACHMENTS</FIELDNAME>
										            <ALIAS>ATTACHMENTS</ALIAS>
									            </EXPRESSION>
                                            </SELECTLIST>");
                }

                // xml_BriefReturnXML must still have the BRIEFCOLLECTION root, and only the first
                // BRIEF under it is read. If that path matches nothing the navigator is null, and
                // reading BRIEFTYPEID from it throws.
                xpd_BriefReturnXML = new XPathDocument(new System.IO.StringReader(xml_BriefReturnXML));
                xpn_BriefRootNavigator = xpd_BriefReturnXML.CreateNavigator();
                xpn_BriefRootNavigator = xpn_BriefRootNavigator.SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                if (bool_GetBriefRelatedFacets)
                {
                    // BRIEFTYPEID is read from the caller's brief XML, returned through
                    // str_BriefTypeID and used to ask for that brief type's facets. The fragment
                    // returned in str_Deliverables is appended directly inside TARGETENTITY.
                    str_BriefTypeID = xpn_BriefRootNavigator.SelectSingleNode("BRIEFTYPEID").Value;
                    str_ReturnString = GetRelatedFacetsForBriefType(str_BriefID, str_BriefTypeID, true, out str_Deliverables, ref str_PrimaryKeys);

                    if (!string.IsNullOrEmpty(str_Deliverables))
                    {
                        sb_SearchXML.Append(str_Deliverables);
                    }
                }

                // Deliverable facets are requested from the same BRIEF node on every call,
                // whatever bool_GetBriefRelatedFacets is. str_Deliverables is reused as the out
                // value, so any brief-type fragment is overwritten here, but that fragment is
                // already in the builder.
                str_ReturnString = GetRelatedFacetsForDeliverables(xpn_BriefRootNavigator, true, out str_Deliverables, ref str_PrimaryKeys);
                if (!string.IsNullOrEmpty(str_Deliverables))
                {
                    // A deliverable fragment is placed inside BRIEF_DELIVERABLE, after that
                    // relationship's select list and before its asset references, so it nests
                    // under the deliverable relationship.
                    sb_SearchXML.Append(@"<RELATIONSHIP NAME='BRIEF_DELIVERABLE'>
	                                        <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                        </EXPRESSION>
		                                        <EXPRESSION>
			                                        <FIELDNAME FileRequired='YES'>ATTACHMENTS</FIELDNAME>
			                                        <ALIAS>ATTACHMENTS</ALIAS>
		                                        </EXPRESSION>
                                          </SELECTLIST>" + str_Deliverables +
                                          @"<RELATIONSHIP NAME='PROCESS_ASSETREFERENCES'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
					                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                    </RELATIONSHIP>
                                        </RELATIONSHIP>");
                }
                else
                {
                    // Without a fragment the same deliverable block is written with only the
                    // process ID, the attachments and the asset references.
                    sb_SearchXML.Append(@"<RELATIONSHIP NAME='BRIEF_DELIVERABLE'>
	                                        <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                        </EXPRESSION>
		                                        <EXPRESSION>
			                                        <FIELDNAME FileRequired='YES'>ATTACHMENTS</FIELDNAME>
			                                        <ALIAS>ATTACHMENTS</ALIAS>
		                                        </EXPRESSION>
                                          </SELECTLIST>
                                          <RELATIONSHIP NAME='PROCESS_ASSETREFERENCES'>
                                            <SELECTLIST>
                                                <EXPRESSION>
		                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
	                                            </EXPRESSION>
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                     </RELATIONSHIP>");
                }

                // Asset references of the brief itself are requested on every call.
                sb_SearchXML.Append("<RELATIONSHIP NAME='BRIEF_ASSETREFERENCES'><SELECTLIST><EXPRESSION><FIELDNAME>DIGITALASSETID</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>");

                // The BRIEFID filter closes the search, and str_BriefID is inserted verbatim as
                // the value.
                sb_SearchXML.Append(@"<FILTERLIST>
                                        <FILTER>
	                                        <EXPRESSION>BRIEFID</EXPRESSION>
	                                        <OPERATOR>EQUALTO</OPERATOR>
	                                        <EXPRESSIONVALUE>" + str_BriefID + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                        @"</FILTER>
                                    </FILTERLIST>
                                </TARGETENTITY>
                            </SEARCH>");

                // A non-empty return string from GetHierarchialData is treated as failure.
                // str_ReturnCode, filled through ref, is what gets passed to the merge as the
                // search result.
                str_ReturnString = omi_OMInterface.GetHierarchialData(sb_SearchXML.ToString(), ref str_ReturnCode);
                if (!string.IsNullOrEmpty(str_ReturnString))
                {
                    // The failure is recorded under MWBENGINE_BRIEF_GETBRIEFFAILED with the
                    // returned text, and the engine's whole error collection XML is returned
                    // instead. xml_BriefReturnXML stays as the caller passed it.
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", GetType().ToString(), "AddRelatedFacets", null, str_ReturnString);
                    str_ReturnString = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    // On success the search result, the extra relationship and the collected key
                    // names go to MeargeRelatedFacetsWithBriefXML, which receives
                    // xml_BriefReturnXML by ref.
                    MeargeRelatedFacetsWithBriefXML(ref xml_BriefReturnXML, str_AdditionalRelationship, str_ReturnCode, str_PrimaryKeys);
                }
            }
            catch (Exception exp)
            {
                throw (exp);
            }

            // A null or empty return means the search succeeded; the merged brief is then read
            // from xml_BriefReturnXML.
            return str_ReturnString;
        }
    }
}
