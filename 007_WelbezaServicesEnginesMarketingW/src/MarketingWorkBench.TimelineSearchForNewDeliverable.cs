/*
 * Builds the search request text for one WORKFLOWPROCESS and returns it without sending it. The
 * request asks for the root process's dates and status, its process information, its transitions
 * (each a TRANSITIONID with the from and to ACTIVITYID), and its activities with their
 * information. A filter on the first SUBFLOWACTIVITY relationship compares ACTIVITYID with the
 * given id. Beneath that sub-flow, its activities' sub-flows are requested in the same shape.
 * Their activities also ask for RESOURCEREQUESTID and for only the WORKFLOWPROCESSID of any
 * further sub-flow.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Windows;   
using System.Xml.Serialization;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region "Private Methods"

        /// <summary>
        /// PrepareInputXMLForCalculateTimeLine_ForCreateDeliverable
        /// </summary>
        private string PrepareInputXMLForCalculateTimeLine_ForCreateDeliverable(string ParentProcessID, string ActivityId)
        {
            // Builds the search request that loads one workflow process for a timeline
            // recalculation after a deliverable is created. The request is only returned here;
            // nothing is sent or stored. ParentProcessID selects the root process and ActivityId
            // selects which sub-flow under its activities gets expanded. Any exception raised
            // while building the string goes to the caller, so a caller never gets back a partial
            // request.
            try
            {
                // 9000 is only the starting capacity. The template below is longer than that, so
                // the builder grows as needed, and the capacity has no effect on the result.
                StringBuilder requestXmlString = new StringBuilder(9000);
                     // AppendFormat fills two placeholders. {0} is ActivityId, used in the filter
                     // on the first SUBFLOWACTIVITY relationship. {1} is ParentProcessID, used in
                     // the root WORKFLOWPROCESSID filter near the end. The argument order after
                     // the template must stay ActivityId then ParentProcessID. Swapping them would
                     // filter the root by an activity id and the sub-flow by a process id. Because
                     // the template goes through a composite format string, any literal brace
                     // added to it must be written doubled. A single brace would make AppendFormat
                     // throw a FormatException. Any new placeholder also needs a matching
                     // argument, or it will throw as well. A null argument is formatted as an
                     // empty string. Both ids are written into the XML exactly as given, so they
                     // must be text that can stand inside an element without escaping.
                     requestXmlString .AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>PROCESSNAME</FIELDNAME>
				                                <ALIAS>PROCESSNAME</ALIAS>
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
				                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
				                                <ALIAS>ACTUALSTARTDATE</ALIAS>
			                                </EXPRESSION>
			                                <EXPRESSION>
				                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
				                                <ALIAS>ACTUALENDDATE</ALIAS>
			                                </EXPRESSION>
			                                <EXPRESSION>
				                                <FIELDNAME>STATUS</FIELDNAME>
				                                <ALIAS>STATUS</ALIAS>
			                                </EXPRESSION>
		                                </SELECTLIST>
		                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                <SELECTLIST>
				                                <EXPRESSION>
					                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
					                                <ALIAS>ACTIVITYNAME</ALIAS>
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
					                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                <ALIAS>STARTACTIVITY</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                <ALIAS>ENDACTIVITY</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>STATUS</FIELDNAME>
					                                <ALIAS>STATUS</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
					                                <ALIAS>ACTUALENDDATE</ALIAS>
				                                </EXPRESSION>
			                                </SELECTLIST>
			                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                <SELECTLIST>
					                                <EXPRESSION>
						                                <FIELDNAME>DURATION</FIELDNAME>
						                                <ALIAS>DURATION</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
						                                <ALIAS>STARTDATELOCKED</ALIAS>
					                                </EXPRESSION>
				                                </SELECTLIST>
			                                </RELATIONSHIP>
			                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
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
						                                <FIELDNAME>STARTDATE</FIELDNAME>
						                                <ALIAS>STARTDATE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>DUEDATE</FIELDNAME>
						                                <ALIAS>DUEDATE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
						                                <ALIAS>ACTUALSTARTDATE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
						                                <ALIAS>ACTUALENDDATE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>STATUS</FIELDNAME>
						                                <ALIAS>STATUS</ALIAS>
					                                </EXPRESSION>
				                                </SELECTLIST>
				                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
					                                <SELECTLIST>
						                                <EXPRESSION>
							                                <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
							                                <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>DURATION</FIELDNAME>
							                                <ALIAS>DURATION</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
							                                <ALIAS>STARTDATELOCKED</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
							                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
							                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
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
							                                <FIELDNAME>STARTDATE</FIELDNAME>
							                                <ALIAS>STARTDATE</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>DUEDATE</FIELDNAME>
							                                <ALIAS>DUEDATE</ALIAS>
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
							                                <FIELDNAME>STATUS</FIELDNAME>
							                                <ALIAS>STATUS</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
							                                <ALIAS>ACTUALENDDATE</ALIAS>
						                                </EXPRESSION>
					                                </SELECTLIST>
					                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
						                                <SELECTLIST>
							                                <EXPRESSION>
								                                <FIELDNAME>DURATION</FIELDNAME>
								                                <ALIAS>DURATION</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
								                                <ALIAS>STARTDATELOCKED</ALIAS>
							                                </EXPRESSION>
						                                </SELECTLIST>
					                                </RELATIONSHIP>
					                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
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
								                                <FIELDNAME>STARTDATE</FIELDNAME>
								                                <ALIAS>STARTDATE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>DUEDATE</FIELDNAME>
								                                <ALIAS>DUEDATE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
								                                <ALIAS>ACTUALSTARTDATE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
								                                <ALIAS>ACTUALENDDATE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>STATUS</FIELDNAME>
								                                <ALIAS>STATUS</ALIAS>
							                                </EXPRESSION>
						                                </SELECTLIST>
						                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
							                                <SELECTLIST>
								                                <EXPRESSION>
									                                <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
									                                <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>DURATION</FIELDNAME>
									                                <ALIAS>DURATION</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
									                                <ALIAS>STARTDATELOCKED</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
									                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
									                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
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
									                                <FIELDNAME>STARTDATE</FIELDNAME>
									                                <ALIAS>STARTDATE</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>DUEDATE</FIELDNAME>
									                                <ALIAS>DUEDATE</ALIAS>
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
									                                <FIELDNAME>STATUS</FIELDNAME>
									                                <ALIAS>STATUS</ALIAS>
								                                </EXPRESSION>
								                                <EXPRESSION>
									                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
									                                <ALIAS>ACTUALENDDATE</ALIAS>
								                                </EXPRESSION>
							                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
								                                <SELECTLIST>
									                                <EXPRESSION>
										                                <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
										                                <ALIAS>RESOURCEREQUESTID</ALIAS>
									                                </EXPRESSION>
								                                </SELECTLIST>
                                                            </RELATIONSHIP>
							                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
								                                <SELECTLIST>
									                                <EXPRESSION>
										                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
										                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
									                                </EXPRESSION>
								                                </SELECTLIST>
							                                </RELATIONSHIP>
							                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
								                                <SELECTLIST>
									                                <EXPRESSION>
										                                <FIELDNAME>DURATION</FIELDNAME>
										                                <ALIAS>DURATION</ALIAS>
									                                </EXPRESSION>
									                                <EXPRESSION>
										                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
										                                <ALIAS>STARTDATELOCKED</ALIAS>
									                                </EXPRESSION>
								                                </SELECTLIST>
							                                </RELATIONSHIP>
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
				                                <FILTERLIST>
					                                <FILTER>
						                                <EXPRESSION>ACTIVITYID</EXPRESSION>
						                                <OPERATOR>EQUALTO</OPERATOR>
						                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
						                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
						                                <RELATIONSHIPNAME>SUBFLOWACTIVITY</RELATIONSHIPNAME>
						                                <FILTERID>1</FILTERID>
					                                </FILTER>
				                                </FILTERLIST>
			                                </RELATIONSHIP>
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
		                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                <SELECTLIST>
				                                <EXPRESSION>
					                                <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>DURATION</FIELDNAME>
					                                <ALIAS>DURATION</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
					                                <ALIAS>STARTDATELOCKED</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                </EXPRESSION>
			                                </SELECTLIST>
		                                </RELATIONSHIP>
		                                <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                <FILTERID>1</FILTERID>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                </SEARCH>", ActivityId, ParentProcessID);
                // Returns the filled XML text.
                return requestXmlString.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


                    #endregion private methods
    }
}
