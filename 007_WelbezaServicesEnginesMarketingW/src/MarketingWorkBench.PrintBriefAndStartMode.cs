/*
 * Builds the XML requests and updates used to print a marketing brief and to change how workflow
 * tasks start. One search document fetches a brief with its groups, assignees, deliverable
 * processes, activities and offers. A second, narrower search fetches only the facet elements
 * named in a delimited primary-key string; it runs through OMInterface.GetHierarchialData, and the
 * merge method copies its result into the caller's brief XML. The start-mode helpers read
 * ACTIVITYINFORMATION values through XPath navigators and emit FACET or ENTITY UPDATE OPERATION
 * fragments. GetRouteMethod classifies a process from activity and transition counts, and
 * GetComponentFacetTypeDetails slices four names out of a marker-delimited key string.
 */
#region 

using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Xml.XPath;
using System.Security;
using Welbeza.Framework;
using System.IO;


using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.InfrastructureEngine;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {


        /// <summary>
        /// Returns a fixed SEARCH document for one brief; only the session attributes and the brief
        /// ID change between calls, and no search is run here. PROCESS_INFORMATION,
        /// COMPONENT_LOCKEDBY and the two deny-access relationships are nested inside
        /// BRIEF_DELIVERABLE, not at brief level, and FOLDER_OFFER is nested under BRIEF_OFFER with
        /// a BOTTOMUP hierarchy.
        /// </summary>
        private string GetPrintBriefSearchXML(string str_BriefID)
        {
            StringBuilder sb_Search = null;
            string str_FinalSearch = null;

            try
            {

                // The capacity of 1000 is only an initial size; the literal is longer and the
                // builder grows to fit it.
                sb_Search = new StringBuilder(1000);


                // Of the inserted values, only the brief ID goes through SecurityElement.Escape,
                // which turns ampersands, angle brackets, quotes and apostrophes into entities so
                // that the EXPRESSIONVALUE text stays well formed. The deny-access relationships
                // carry their own filters: groups with ISDELETED equal to 0 and users whose STATUS
                // is Active, both compared case-insensitively. Offers are sorted ascending by
                // OFFERNAME.
                sb_Search.Append(@"<SEARCH>
                                            <TARGETOBJECT>BRIEF</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SESSIONINFO Language='" + Language + @"' TenantName='" + TenantName + @"' UserID='" + UserID + @"'></SESSIONINFO><TARGETENTITY>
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
                                            <RELATIONSHIP NAME='BRIEF_ASSETREFERENCES'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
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
                                            <RELATIONSHIP NAME='BRIEFINITIATOR'>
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
			                                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
			                                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
		                                                 </EXPRESSION>
		                                                 <EXPRESSION>
			                                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
			                                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
		                                                  </EXPRESSION>
                                                          <EXPRESSION>
		                                                    <FIELDNAME>COMPONENTUSERSTATUS</FIELDNAME>
		                                                    <ALIAS>COMPONENTUSERSTATUS</ALIAS>
		                                                  </EXPRESSION>
                                                          <EXPRESSION>
		                                                    <FIELDNAME>COMPONENTLOCKEDON</FIELDNAME>
		                                                    <ALIAS>COMPONENTLOCKEDON</ALIAS>
		                                                  </EXPRESSION>
                                                     </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='COMPONENT_LOCKEDBY'>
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
                                                            <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='BRIEF_RESPONSE'>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='MARKETINGACTIVITY_BRIEF'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NAME</FIELDNAME>
                                                        <ALIAS>NAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYLEVEL</FIELDNAME>
                                                        <ALIAS>ACTIVITYLEVEL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYPATH</FIELDNAME>
                                                        <ALIAS>ACTIVITYPATH</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='BRIEF_OFFER'>
                                                <SORTLIST>
			                                        <SORTEXPRESSION>
				                                        <SORTORDER>ASC</SORTORDER>
				                                        <COLUMNNAME>OFFERNAME</COLUMNNAME>
			                                        </SORTEXPRESSION>
		                                        </SORTLIST>
                                                <RELATIONSHIP NAME='FOLDER_OFFER' HIERARCHY='BOTTOMUP'/>
                                            </RELATIONSHIP>		                
                                            <FILTERLIST>                            
                                                <FILTER>                                
                                                    <EXPRESSION>BRIEFID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>" + SecurityElement.Escape(str_BriefID) + @"</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                    
                                                </FILTER>                                
                                            </FILTERLIST>                            
                                        </TARGETENTITY>
                                </SEARCH>");
                str_FinalSearch = sb_Search.ToString();

                return str_FinalSearch;
            }
            catch (Exception ex)
            {
                // Any failure propagates to the caller; throw ex rethrows the same exception
                // object but restarts its stack trace at this method, and the empty finally block
                // does nothing.
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Builds and runs a second BRIEF search that selects BRIEFID plus the facet selections
        /// produced by the two GetRelatedFacets helpers, then splices the returned facet elements
        /// into ReturnXML. str_FinalSearch is overwritten three times, so the method returns only
        /// what GetHierarchialData returned and the helpers' own results are dropped. ReturnXML
        /// must parse as XML, because XPathDocument loads it here, and it is replaced by the merged
        /// document only when the merge runs.
        /// </summary>
        private string GetBriefAndDeliverableFacetsForPrintBrief(string str_BriefID, string str_BriefTypeID, ref string ReturnXML)
        {
            string str_FinalSearch = null;
            string str_BriefFacetDetailsXML = null;
            StringBuilder sb_Search = null;
            string str_RelatedFacetRelationShip = null;
            string str_RelatedFacetSelectList = null;
            // Starts null and is filled through ref by both helper calls; the merge later parses
            // it using the "$ALSEP$" and "$AL$" separators.
            string str_RelatedFacetPK = null;
            XPathDocument xmldoc = null;
            XPathNavigator Nav_Brief = null;
            OMInterface objOMInterface_Search = null;
            try
            {
                sb_Search = new StringBuilder(1000);
                // Unlike the print-brief search, this one starts with BRIEFID as its only
                // selection and sets SEARCHALLFACETS to FALSE; the facet selections are appended
                // after it.
                sb_Search.Append(@"<SEARCH>
                                        <TARGETOBJECT>BRIEF</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='" + Language + @"' TenantName='" + TenantName + @"' UserID='" + UserID + @"'/><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                        <TARGETENTITY>
                                        <SELECTLIST>
                                            <EXPRESSION>
									        <FIELDNAME>BRIEFID</FIELDNAME>
									        <ALIAS>BRIEFID</ALIAS>
								        </EXPRESSION>
                                        </SELECTLIST>");

                //Getting Default and Extended Attributes for given Brief Type
                str_FinalSearch = GetRelatedFacetsForBriefType(str_BriefID, str_BriefTypeID, false, out str_RelatedFacetSelectList, ref str_RelatedFacetPK);

                // Brief-level facet selections are appended inside TARGETENTITY after the BRIEFID
                // select list; a null or empty list adds nothing. The same str_RelatedFacetPK is
                // passed by ref to this helper and to the deliverable helper, and the merge then
                // reads it, so both calls have to run before the merge.
                if (!String.IsNullOrEmpty(str_RelatedFacetSelectList))
                {
                    sb_Search.Append(str_RelatedFacetSelectList);
                }

                //Getting BriefXML
                xmldoc = new XPathDocument(new StringReader(ReturnXML));
                // Locates the brief node in the caller's XML so it can be handed to the
                // deliverable helper; if that path is absent, the navigator is null and is passed
                // on as it is.
                Nav_Brief = xmldoc.CreateNavigator().SelectSingleNode("BRIEFCOLLECTION/BRIEF");
                //Getting Primary Keys for Deliverable Smart Object. Processd returned XML is not send, since facets for PB is not based on the XML
                str_FinalSearch = GetRelatedFacetsForDeliverables(Nav_Brief, false, out str_RelatedFacetRelationShip, ref str_RelatedFacetPK);
                // The deliverable relationship is emitted only when the helper returned
                // relationship XML. It always selects WORKFLOWPROCESSID because the merge matches
                // processes in both documents by that element.
                if (!String.IsNullOrEmpty(str_RelatedFacetRelationShip))
                {
                    sb_Search.Append(@"<RELATIONSHIP NAME='BRIEF_DELIVERABLE'>
	                                        <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                        </EXPRESSION>
                                          </SELECTLIST>"
                                     + str_RelatedFacetRelationShip
                                     + "</RELATIONSHIP>");
                }
                // The brief-ID filter closes TARGETENTITY and SEARCH, so this has to be the last
                // append before the string is sent.
                sb_Search.Append(@"<FILTERLIST>
                                        <FILTER>
	                                        <EXPRESSION>BRIEFID</EXPRESSION>
	                                        <OPERATOR>EQUALTO</OPERATOR>
	                                        <EXPRESSIONVALUE>" + SecurityElement.Escape(str_BriefID) + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>
                                    </FILTERLIST>
                                </TARGETENTITY>
                            </SEARCH>");

                // A new OMInterface is created for each call from the same session values used in
                // SESSIONINFO. GetHierarchialData takes the search string and writes its result
                // XML into str_BriefFacetDetailsXML through the ref parameter.
                objOMInterface_Search = new OMInterface(UserID, Language, TenantName);
                str_FinalSearch = objOMInterface_Search.GetHierarchialData(sb_Search.ToString(), ref str_BriefFacetDetailsXML);

                // The merge runs only when GetHierarchialData returned an empty string and also
                // produced result XML. A non-empty return goes back to the caller with ReturnXML
                // left untouched.
                if (String.IsNullOrEmpty(str_FinalSearch) && !String.IsNullOrEmpty(str_BriefFacetDetailsXML))
                {
                    MergeRelatedFacetsWithBriefXMLForPB(ref ReturnXML, str_BriefFacetDetailsXML, str_RelatedFacetPK);
                }
                return str_FinalSearch;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Copies selected facet elements from the search result into the brief XML, as directed by
        /// str_PrimaryKeys. Entries are separated by "$ALSEP$" and their fields by "$AL$". Field 0
        /// is BRIEF or WORKFLOWPROCESS in any case, field 1 is a process ID, and field 2 names the
        /// child element to copy. For example, "WORKFLOWPROCESS$AL$P7$AL$COLOR$AL$X" copies the
        /// first COLOR child of process P7 in the result into process P7 of the brief.
        /// </summary>
        private void MergeRelatedFacetsWithBriefXMLForPB(ref string ReturnXML, string FacetDetailsXML, string str_PrimaryKeys)
        {
            XmlDocument ResultantXMLDoc = null;
            XmlNode Node_Brief = null;
            XmlNode Node_Process = null;
            XPathDocument FacetXMLDoc = null;
            XPathNavigator Node_FacetXML_Brief = null;
            XPathNavigator Node_FacetXML_Process = null;
            XPathNavigator Nav_Facet = null;
            string str_ProcessID = null;
            string str_PKName = null;
            string[] saPK = null;
            string[] saKeywords = null;
            // String.Split with string separators takes an array, so each separator is held in a
            // one-element array.
            string[] spPrimaryKeys = { "$ALSEP$" };
            string[] spKeyWords = { "$AL$" };

            try
            {
                // With a null or empty key string nothing is parsed and ReturnXML is not
                // reassigned.
                if (!string.IsNullOrEmpty(str_PrimaryKeys))
                {
                    ResultantXMLDoc = new XmlDocument();
                    // ReturnXML is loaded into an editable XmlDocument because nodes are appended
                    // to it; the facet result is only read, so an XPathDocument is enough.
                    ResultantXMLDoc.LoadXml(ReturnXML);
                    Node_Brief = ResultantXMLDoc.SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                    FacetXMLDoc = new XPathDocument(new StringReader(FacetDetailsXML));
                    Node_FacetXML_Brief = FacetXMLDoc.CreateNavigator().SelectSingleNode("BRIEFCOLLECTION/BRIEF");

                    // RemoveEmptyEntries here, and in the field split that follows, drops empty
                    // pieces, so an empty field shifts every later field to a lower index.
                    foreach (string str_PK in str_PrimaryKeys.Split(spPrimaryKeys, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Both branches read saPK[3], so each entry needs at least four non-empty
                        // fields. A shorter entry throws IndexOutOfRangeException, which the catch
                        // rethrows, and the whole merge stops before ReturnXML is reassigned.
                        saPK = str_PK.Split(spKeyWords, StringSplitOptions.RemoveEmptyEntries);

                        // Entries whose first field is neither BRIEF nor WORKFLOWPROCESS fall
                        // through both branches and are ignored.
                        if (saPK[0].ToUpper() == "BRIEF")
                        {
                            str_PKName = saPK[2];
                            string str_PKValue = saPK[3];
                            // Field 2 is evaluated as an XPath relative to the result's BRIEF
                            // node; only the first match is copied, and a missing one is skipped.
                            Nav_Facet = Node_FacetXML_Brief.SelectSingleNode(str_PKName);
                            if (Nav_Facet != null)
                            {
                                // Appending to InnerXml reparses the brief's inner markup with the
                                // copied element added after the existing children. An element of
                                // the same name that is already present stays, so the brief can
                                // end up holding two.
                                Node_Brief.InnerXml += Nav_Facet.OuterXml;
                            }
                        }
                        else if (saPK[0].ToUpper() == "WORKFLOWPROCESS")
                        {
                            // The process ID is placed inside a single-quoted XPath literal, and
                            // both documents are searched for a WORKFLOWPROCESS under
                            // BRIEF_DELIVERABLE whose WORKFLOWPROCESSID equals it.
                            str_ProcessID = saPK[1];
                            str_PKName = saPK[2];
                            string str_PKValue = saPK[3];
                            Node_FacetXML_Process = Node_FacetXML_Brief.SelectSingleNode("BRIEF_DELIVERABLE/WORKFLOWPROCESS[WORKFLOWPROCESSID ='" + str_ProcessID + "']");
                            Node_Process = Node_Brief.SelectSingleNode("BRIEF_DELIVERABLE/WORKFLOWPROCESS[WORKFLOWPROCESSID ='" + str_ProcessID + "']");
                            // The facet is copied only when the process exists both in the result
                            // and in the brief; otherwise the entry has no effect.
                            if (Node_FacetXML_Process != null && Node_Process != null)
                            {
                                Nav_Facet = Node_FacetXML_Process.SelectSingleNode(str_PKName);
                                if (Nav_Facet != null)
                                {
                                    Node_Process.InnerXml += Nav_Facet.OuterXml;
                                }
                            }
                        }
                    }
                    //changing the reference which is sent return to the caller
                    ReturnXML = ResultantXMLDoc.OuterXml;
                }
            }
            catch (Exception ex)
            {
                // An exception from parsing or merging leaves here before ReturnXML is reassigned,
                // so the caller's string is never left partly merged.
                throw ex;
            }
        }

        /// <summary>
        /// gets the update xml to change the start mode of a process and its corresponding data start date based on the boolean values
        /// </summary>
        /// <param name="ProcessID">process which needs to be updated</param>
        /// <param name="ChangeProcessDate">bool to indicate the start date of process needs to be updated or not</param>
        /// <param name="ChangeActivityDate">bool to indicate the start date of data activity needs to be updated or not</param>
        /// <param name="XpNav_Task">xml which holds the start and data activity</param>
        private string getUpdateXMLtoChangeStartModeAndDates(string ProcessID, bool ChangeProcessDate, bool ChangeActivityDate,
                                                             XPathNavigator XpNav_Task, bool b_GetDelAct, bool b_GetTaskAct)
        {
            // Looks at the first task ACTIVITY under WORKFLOWPROCESS/SUBFLOWACTIVITY and, when
            // b_GetDelAct is set, at the first ACTIVITY one process level below it; the data
            // activity is examined only when the task activity exists. Each activity yields at
            // most one FACET UPDATE. A MANUAL start mode becomes AUTOMATIC with STARTDATELOCKED
            // set to 0; otherwise a STARTDATELOCKED of exactly "1" becomes 0. All operations share
            // one INPUTXML envelope closed with TRANSACTION TRUE. For example, a MANUAL task plus
            // a data activity locked at "1" gives two OPERATIONs in one envelope.
            StringBuilder sb_XMLBuilder = null;
            XPathNavigator xpNav_StartMode = null;
            XPathNavigator xpNav_DataActivity = null;
            string str_StartMode = null;
            string str_ActivityID = null;
            try
            {
                sb_XMLBuilder = new StringBuilder(100);
                // SelectSingleNode returns only the first matching activity; if there is none, the
                // method returns an empty string.
                xpNav_StartMode = XpNav_Task.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                if (xpNav_StartMode != null)
                {
                    // The task activity is skipped when b_GetTaskAct is false or it has no
                    // STARTMODE. The envelope opens as soon as STARTMODE exists, so a task that is
                    // neither MANUAL nor locked, with nothing added by the data activity, still
                    // yields an INPUTXML that holds only the TRANSACTION element.
                    if (b_GetTaskAct && xpNav_StartMode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE") != null)
                    {
                        sb_XMLBuilder.Append("<INPUTXML>");
                        str_StartMode = xpNav_StartMode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                        // ACTIVITYINFORMATIONID is read without a null check, so an activity
                        // without it throws NullReferenceException here.
                        str_ActivityID = xpNav_StartMode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                        // ToUpper makes the MANUAL test case-insensitive, whereas the lock test
                        // compares against "1" exactly.
                        if (str_StartMode.ToUpper() == "MANUAL")
                        {
                            sb_XMLBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityID + @"</ACTIVITYINFORMATIONID><STARTMODE>AUTOMATIC</STARTMODE><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION>                                                         
                                                    </PARAM></OPERATION>");
                        }
                        else if (xpNav_StartMode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED") != null &&
                                xpNav_StartMode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "1")
                        {
                            // Reached for an activity that is not MANUAL but is locked; only the
                            // lock is cleared and the start mode stays as it is.
                            sb_XMLBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityID + @"</ACTIVITYINFORMATIONID><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION>                                                         
                                                    </PARAM></OPERATION>");
                        }
                    }

                    if (b_GetDelAct)
                    {
                        // The data activity is the first ACTIVITY of the subprocess reached
                        // through the task activity's PROCESS_ACTIVITY. Unlike the task branch,
                        // its STARTMODE is read without checking that it exists, so a missing
                        // STARTMODE throws NullReferenceException.
                        xpNav_DataActivity = XpNav_Task.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                        if (xpNav_DataActivity != null)
                        {
                            str_StartMode = xpNav_DataActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                            str_ActivityID = xpNav_DataActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            if (str_StartMode.ToUpper() == "MANUAL")
                            {
                                // The task branch may already have opened the envelope; testing
                                // the builder's text for the tag keeps to a single INPUTXML
                                // opening.
                                if (!sb_XMLBuilder.ToString().Contains("<INPUTXML>"))
                                {
                                    sb_XMLBuilder.Append("<INPUTXML>");
                                }
                                // Same AUTOMATIC-and-unlock update as the task branch, applied to
                                // the data activity's own ACTIVITYINFORMATIONID.
                                sb_XMLBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityID +
                                                       @"</ACTIVITYINFORMATIONID><STARTMODE>AUTOMATIC</STARTMODE><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION>
                                                     </PARAM></OPERATION>");

                            }
                            else if (xpNav_DataActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED") != null &&
                                    xpNav_DataActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "1")
                            {
                                if (!sb_XMLBuilder.ToString().Contains("<INPUTXML>"))
                                {
                                    sb_XMLBuilder.Append("<INPUTXML>");
                                }
                                sb_XMLBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityID + @"</ACTIVITYINFORMATIONID><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION>                                                         
                                                    </PARAM></OPERATION>");
                            }
                        }
                    }
                    // Closing uses the same text test as opening, so the envelope is closed
                    // exactly when it was opened.
                    if (sb_XMLBuilder.ToString().Contains("<INPUTXML>"))
                    {
                        sb_XMLBuilder.Append(@"<TRANSACTION>TRUE</TRANSACTION></INPUTXML>");
                    }
                }
                // Returns an empty string, not null, when no task activity was found or nothing
                // was appended.
                return sb_XMLBuilder.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// gets the operation xml to change the start mode of a task to manual/automatic and start date locked to yes/no 
        /// </summary>
        /// <param name="xpNav_ActInfo">xpath navigator for the task activity information</param>
        /// <param name="ChangeLock">bool indicating the start date locked needs to be changed or not</param>
        private string getOperationXMLToChangeStartModeAndLock(XPathNavigator xpNav_ActInfo, bool ChangeLock)
        {
            // Produces a single bare OPERATION for the activity that xpNav_ActInfo points at, with
            // no INPUTXML envelope and no TRANSACTION element. A MANUAL start mode in any case
            // becomes AUTOMANUAL, and STARTDATELOCKED is also set to 0 when ChangeLock is set. A
            // non-manual activity is changed only when ChangeLock is set and STARTDATELOCKED is
            // exactly "1". For example, STARTMODE "Manual" with ChangeLock false gives an update
            // that sets AUTOMANUAL and leaves the lock alone.
            string str_ActivityInfoID = null;
            string str_StartMode = null;
            string str_StartLocked = null;
            StringBuilder sb_OperationBuilder = null;
            try
            {
                if (xpNav_ActInfo != null)
                {
                    sb_OperationBuilder = new StringBuilder(100);
                    // ACTIVITYINFORMATIONID and STARTMODE are both read unconditionally, so an
                    // activity missing either element throws NullReferenceException.
                    str_ActivityInfoID = xpNav_ActInfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                    str_StartMode = xpNav_ActInfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                    if (str_StartMode.ToUpper() == "MANUAL")
                    {
                        // The opening tags are left unclosed here so that the optional lock
                        // element can follow; the closing tags are appended after both branches.
                        sb_OperationBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityInfoID + @"</ACTIVITYINFORMATIONID><STARTMODE>AUTOMANUAL</STARTMODE>");
                        if (ChangeLock)
                        {
                            sb_OperationBuilder.Append("<STARTDATELOCKED>0</STARTDATELOCKED>");
                        }
                    }
                    else if (ChangeLock)
                    {
                        // STARTDATELOCKED is read only on this path, and without a null check.
                        str_StartLocked = xpNav_ActInfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value;
                        if (str_StartLocked == "1")
                        {
                            sb_OperationBuilder.Append(@"<OPERATION>
                                                    <OBJECTNAME>FACET</OBJECTNAME>
                                                    <METHOD>UPDATE</METHOD>
                                                    <PARAM Name='INPUTXML'>                                                    
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + str_ActivityInfoID + @"</ACTIVITYINFORMATIONID><STARTDATELOCKED>0</STARTDATELOCKED>");
                        }
                    }
                    // The closing tags are appended only when one of the branches opened an
                    // operation; an empty builder means no change and falls through to the null
                    // return.
                    if (sb_OperationBuilder != null && sb_OperationBuilder.Length > 0)
                    {
                        sb_OperationBuilder.Append("</ACTIVITYINFORMATION></PARAM></OPERATION>");
                        return sb_OperationBuilder.ToString();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// gets the xml to change the start date of a process and its corresponding data activity  based on the boolean values
        /// </summary>
        /// <param name="ChangeActivityDate">bool which says the start date of data activity also needs to be changed</param>
        /// <param name="ActivityID">data activity id</param>
        /// <param name="ProcessID">process id</param>
        /// <param name="Dt_NewDate">the date to be set for updation</param>
        private string getOperationXMLtoChangeDate(bool ChangeActivityDate, string ActivityID, string ProcessID, DateTime Dt_NewDate)
        {
            // Always emits one ENTITY UPDATE for the WORKFLOWPROCESS start date and, when
            // ChangeActivityDate is set, a second one for the ACTIVITY, both with the same date.
            // ActivityID is used only in that second case. Only the calendar date is written: Day,
            // Month and Year become separate DAY, MONTH and YEAR elements with no zero padding, so
            // day 5 of month 3 gives a DAY of 5 and a MONTH of 3, and the time of day is dropped.
            // No INPUTXML envelope is added.
            StringBuilder sb_OperationBuilder = null;
            string str_OperationXML = null;
            try
            {
                sb_OperationBuilder = new StringBuilder(100);
                #region process

                // The process update is not conditional, so the result always holds at least one
                // OPERATION.
                sb_OperationBuilder.Append(@"<OPERATION>
                                      <OBJECTNAME>ENTITY</OBJECTNAME>
                                      <METHOD>UPDATE</METHOD>
                                      <PARAM Name='INPUTXML'>
                                        <WORKFLOWPROCESS MODIFIED='TRUE'>
                                        <WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><STARTDATE><DAY>" + Dt_NewDate.Day.ToString() + "</DAY><MONTH>" + Dt_NewDate.Month.ToString() + "</MONTH><YEAR>" + Dt_NewDate.Year.ToString() + @"</YEAR></STARTDATE></WORKFLOWPROCESS></PARAM></OPERATION>");

                #endregion

                #region activity

                if (ChangeActivityDate)
                {
                    sb_OperationBuilder.Append(@"<OPERATION>
                                      <OBJECTNAME>ENTITY</OBJECTNAME>
                                      <METHOD>UPDATE</METHOD>
                                      <PARAM Name='INPUTXML'>
                                        <ACTIVITY MODIFIED='TRUE'>
                                        <ACTIVITYID>" + ActivityID + "</ACTIVITYID><STARTDATE><DAY>" + Dt_NewDate.Day.ToString() + "</DAY><MONTH>" + Dt_NewDate.Month.ToString() + "</MONTH><YEAR>" + Dt_NewDate.Year.ToString() + @"</YEAR></STARTDATE></ACTIVITY></PARAM></OPERATION>");
                }
                #endregion

                str_OperationXML = sb_OperationBuilder.ToString();

                return str_OperationXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// method determines whether process has the route method as simultaneous or sequential
        /// </summary>
        /// <param name="node_Process">xml which holds the process information</param>
        /// <param name="IsPredefinedStepsExists">bool indicating predefined steps exists for the process</param>
        /// <returns>string indicaitng the route method</returns>
        private string GetRouteMethod(XPathNavigator node_Process, ref bool IsPredefinedStepsExists)
        {
            // SIMULTANEOUS is the default. It is kept when the process is null, when it has fewer
            // than two custom steps, or when no start or end activity with an ACTIVITYID value is
            // found.
            string str_RouteReturn = "SIMULTANEOUS";
            string str_StartActivityID = null;
            string str_EndActivityID = null;
            XPathNavigator xpNav_ProcessActivity = null;
            XPathNodeIterator xpI_CustomProcessSteps = null;
            XPathNodeIterator xpI_FromActivity = null;
            XPathNodeIterator xpI_ToActivity = null;
            try
            {
                if (node_Process != null)
                {
                    // A custom step is an ACTIVITY whose STARTACTIVITY and ENDACTIVITY are not
                    // 'True'. Under XPath rules a comparison against a missing element is false,
                    // so an activity that lacks either element is not counted.
                    xpI_CustomProcessSteps = node_Process.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY != 'True' and ENDACTIVITY != 'True']");
                    if (xpI_CustomProcessSteps.Count > 0)
                    {
                        // Set from whether any custom step exists; because the parameter is ref,
                        // it keeps the caller's value when node_Process is null.
                        IsPredefinedStepsExists = true;
                    }
                    else
                    {
                        IsPredefinedStepsExists = false;
                    }
                    if (xpI_CustomProcessSteps.Count > 1)
                    {
                        xpNav_ProcessActivity = node_Process.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY = 'True']");
                        if (xpNav_ProcessActivity != null)
                        {
                            // Only the first start activity and the first end activity are used,
                            // and ACTIVITYID is read with .Value directly, so one without
                            // ACTIVITYID throws NullReferenceException.
                            str_StartActivityID = xpNav_ProcessActivity.SelectSingleNode("ACTIVITYID").Value;
                        }
                        xpNav_ProcessActivity = node_Process.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY = 'True']");
                        if (xpNav_ProcessActivity != null)
                        {
                            str_EndActivityID = xpNav_ProcessActivity.SelectSingleNode("ACTIVITYID").Value;
                        }
                        if (!String.IsNullOrEmpty(str_StartActivityID) && !String.IsNullOrEmpty(str_EndActivityID))
                        {
                            xpI_FromActivity = node_Process.Select("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID = '" + str_StartActivityID + "']");
                            xpI_ToActivity = node_Process.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITYID = '" + str_EndActivityID + "']");


                            // The route stays SIMULTANEOUS only when the number of transitions
                            // leaving the start activity and the number entering the end activity
                            // both equal the step count. For example, steps A, B and C each wired
                            // from start and into end give 3 and 3 against 3. A chain from start
                            // through A, B and C to end gives 1 and 1, which makes it SEQUENTIAL.
                            // Only counts are compared, not which steps the transitions reach.
                            if (xpI_FromActivity.Count != xpI_CustomProcessSteps.Count || xpI_ToActivity.Count != xpI_CustomProcessSteps.Count)
                            {
                                str_RouteReturn = "SEQUENTIAL";
                            }
                        }
                    }
                }

                return str_RouteReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetComponentFacetTypeDetails(string str_ProcessDefID, string str_PrimaryKeys,
                                                  out string str_ComponentFacetName, out string str_ComponentFacetRelationShipName,
                                                  out string str_ComponentFacetPKName, out string str_ComponentFacetAssetRelShipName)
        {
            // Extracts four names for one process definition from str_PrimaryKeys. They sit
            // between "COMPONENTFACET_" plus the ID and the ID plus "_COMPONENTFACET", separated
            // by "$AL$". For example, with ID D1, the text
            // "COMPONENTFACET_D1$AL$R$AL$F$AL$K$AL$A$AL$D1_COMPONENTFACET" slices to
            // "$AL$R$AL$F$AL$K$AL$A$AL$". That splits into R as the relationship name, F as the
            // facet name, K as the primary-key name and A as the asset relationship name.
            string str_Temp = null;
            string[] spTemp = null;
            int iStartIndex;
            int iLength;

            // The start index is just past the opening marker: its position plus 15 characters for
            // "COMPONENTFACET_" plus the ID length. In the example above, with the marker at
            // position 0 and ID "D1", that gives 17. A null str_PrimaryKeys throws
            // NullReferenceException here.
            iStartIndex = str_PrimaryKeys.IndexOf("COMPONENTFACET_" + str_ProcessDefID) + "COMPONENTFACET_".Length + str_ProcessDefID.Length;
            // Despite its name, iLength holds the index of the first occurrence of the closing
            // marker, and the substring length is that index minus the start. If the closing
            // marker is absent, IndexOf gives -1, the length is negative and Substring throws
            // ArgumentOutOfRangeException.
            iLength = str_PrimaryKeys.IndexOf(str_ProcessDefID + "_COMPONENTFACET");

            str_Temp = str_PrimaryKeys.Substring(iStartIndex, iLength - iStartIndex);

            spTemp = str_Temp.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

            // Only an empty slice sets all four outputs to null. A slice with one to three fields
            // throws IndexOutOfRangeException at the indexing below, and nothing in this method
            // catches it.
            if (spTemp.Length > 0)
            {
                str_ComponentFacetRelationShipName = spTemp[0];
                str_ComponentFacetName = spTemp[1];
                str_ComponentFacetPKName = spTemp[2];
                str_ComponentFacetAssetRelShipName = spTemp[3];
            }
            else
            {
                str_ComponentFacetRelationShipName = null;
                str_ComponentFacetName = null;
                str_ComponentFacetPKName = null;
                str_ComponentFacetAssetRelShipName = null;
            }
        }
    }
}
