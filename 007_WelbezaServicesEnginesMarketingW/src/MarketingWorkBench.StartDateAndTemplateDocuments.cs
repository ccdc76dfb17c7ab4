/*
 * Four private helpers of MarketingWorkBench build XML search or create requests, run them through
 * WelbezaSearch where needed, and read the results with XPath. GetAllowedStartDateForProcess loads
 * a parent workflow process with its transitions and activities. It finds the activity that runs
 * the given sub-process and derives that sub-process's start date from the activities that lead
 * into it. The other three deal with template documents. CheckForTemplateDocuments finds a
 * SECTIONID under a template vault path; PrepareSearchXMLForCopySection builds a query for the
 * live assets of such a section; PrepareInputXMLForDigitalAsset turns one returned DIGITALASSET
 * node into create XML for a target section. Every request embeds the instance's UserID, Language
 * and TenantName, and all but the first also embed SessionID.
 */
#region Using Directives
using Welbeza.Services.Engines.UGMEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using Welbeza.Framework;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region Private_Method

        /// <summary>
        /// This method gets the Allowed start Date for the process
        /// </summary>
        /// <param name="ProcessID">processId</param>
        /// <param name="ParentProcessID">parentProcessId</param>
        /// <param name="StartDateForProc">StartDateForProc</param>
        /// <returns>ReturnValue of StartDateForProc</returns>
        
        private string GetAllowedStartDateForProcess(string ProcessID, string ParentProcessID, out DateTime StartDateForProc)
        {
            #region Method_Variables
            // Holds the string the search call returns. A null value is treated as success, and
            // the same value is handed back to the caller, so null means the out date was
            // computed.
            string ReturnValue = null;
            string outXML = null;
            DateTime TempDate;
            string ActivityID = null;
            string Status = null;
            StringBuilder XPath = null;
            StringBuilder InputXml = null;
            WelbezaSearch objSearch = null;
            StringReader sr = null;
            XPathDocument xpathDoc = null;
            XPathNavigator objNavigator = null;
            XPathNavigator TransNavigator = null;
            XPathNavigator FromActNavigator = null;
            XPathNavigator DateNavigator = null;
            XPathNavigator SubProcessNavigator = null;
            XPathNodeIterator TransNodeIterator = null;
            // Starts true and is cleared only when a predecessor activity is a lone start activity
            // or is completed or cancelled. Together with isDueDateUsed it decides whether the
            // two-day offset is applied before GetDueDate.
            bool isProcessNotStarted = true;
            // Set when any predecessor is still open, meaning its planned due date was used
            // instead of a real end date.
            bool isDueDateUsed = false;
            // Stays 0 when every predecessor has finished, so GetDueDate then receives "0" as its
            // offset.
            long dueDatetime = 0;
            ProcessManagerInterfaceClass objProcessManager = null;
            #endregion Method_Variables

            try
            {
                // DateTime(1, 1, 1) equals DateTime.MinValue. Any date read in the loop is later
                // and replaces it, and callers get this value when the search reports an error.
                StartDateForProc = new DateTime(1, 1, 1);
                InputXml = new StringBuilder(500);
                // Asks for the parent process (filtered by ParentProcessID) with its transitions
                // and their from and to activity IDs. It also asks for each activity's status, due
                // date, actual end date, start flag and the sub-process that activity runs. The
                // XPath reads below depend on exactly these relationship and alias names.
                InputXml.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <FILTERID>1</FILTERID>
				                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>STATUS</FIELDNAME>
				                                                    <ALIAS>STATUS</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>STARTDATE</FIELDNAME>
				                                                    <ALIAS>STARTDATE</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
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
		                                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                                    <ALIAS>ACTIVITYID</ALIAS>
				                                                    </EXPRESSION>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>STATUS</FIELDNAME>
					                                                    <ALIAS>STATUS</ALIAS>
				                                                    </EXPRESSION>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>DUEDATE</FIELDNAME>
					                                                    <ALIAS>DUEDATE</ALIAS>
				                                                    </EXPRESSION>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>ACTUALENDDATE</FIELDNAME>
					                                                    <ALIAS>ACTUALENDDATE</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                                    <ALIAS>STARTACTIVITY</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
			                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                                    <SELECTLIST>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
					                                                    </EXPRESSION>
				                                                    </SELECTLIST>
			                                                    </RELATIONSHIP>
		                                                    </RELATIONSHIP>
	                                                    </TARGETENTITY>
                                                    </SEARCH>", UserID, TenantName, Language, ParentProcessID);
                objSearch = new WelbezaSearch(UserID, Language, TenantName);
                // The result XML comes back through the ref argument, and the return value carries
                // only an error indication.
                ReturnValue = objSearch.GetHierarchialData(InputXml.ToString(), ref outXML);
                if (ReturnValue == null)
                {
                    sr = new StringReader(outXML);
                    xpathDoc = new XPathDocument(sr);
                    objNavigator = xpathDoc.CreateNavigator();
                    // The search filters on one process ID, so the first WORKFLOWPROCESS element
                    // is the parent process.
                    SubProcessNavigator = objNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    XPath = new StringBuilder(100);
                    // Finds the parent activity whose SUBFLOWACTIVITY points at ProcessID. If no
                    // activity does, SelectSingleNode returns null and .Value throws
                    // NullReferenceException, which reaches the catch block below.
                    XPath.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID='{0}']/ACTIVITYID", ProcessID);
                    ActivityID = SubProcessNavigator.SelectSingleNode(XPath.ToString()).Value;
                    // Empties the builder so the next path is not appended to the previous one.
                    XPath.Remove(0, XPath.Length);
                    // Selects every transition that ends at that activity, one per predecessor
                    // activity.
                    XPath.AppendFormat("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='{0}']", ActivityID);
                    TransNodeIterator = SubProcessNavigator.Select(XPath.ToString());
                    while (TransNodeIterator.MoveNext())
                    {
                        TransNavigator = TransNodeIterator.Current;
                        XPath.Remove(0, XPath.Length);
                        // A transition carries only the from-activity's ID, so the full activity
                        // node with status and dates is looked up under PROCESS_ACTIVITY.
                        XPath.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='{0}']", TransNavigator.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value);
                        FromActNavigator = SubProcessNavigator.SelectSingleNode(XPath.ToString());
                        Status = FromActNavigator.SelectSingleNode("STATUS").Value;
                        // TransNodeIterator.Count is the total number of incoming transitions, not
                        // the loop position. The start-activity branch applies only when the start
                        // activity is the sole predecessor. A start activity among several
                        // predecessors falls through to the status checks.
                        if (FromActNavigator.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "TRUE" && TransNodeIterator.Count == 1)
                        {
                            DateNavigator = FromActNavigator.SelectSingleNode("DUEDATE");
                            isProcessNotStarted = false;
                        }
                        else if (Status.ToUpper() == "COMPLETED" || Status.ToUpper() == "CANCELLED")
                        {
                            DateNavigator = FromActNavigator.SelectSingleNode("ACTUALENDDATE");
                            isProcessNotStarted = false;
                        }
                        else
                        {
                            // An open predecessor contributes its due date and leaves
                            // isProcessNotStarted unchanged.
                            DateNavigator = FromActNavigator.SelectSingleNode("DUEDATE");
                            isDueDateUsed = true;
                        }
                        // Only YEAR, MONTH and DAY are read, so the date is at midnight.
                        // Convert.ToInt32 throws on non-numeric text, and the DateTime constructor
                        // throws when the values do not form a valid date. A missing DUEDATE or
                        // ACTUALENDDATE element gives a null navigator and a
                        // NullReferenceException.
                        TempDate = new DateTime(Convert.ToInt32(DateNavigator.SelectSingleNode("YEAR").Value), Convert.ToInt32(DateNavigator.SelectSingleNode("MONTH").Value), Convert.ToInt32(DateNavigator.SelectSingleNode("DAY").Value));
                        // Keeps the latest date over all predecessors, so the sub-process cannot
                        // start before any of them.
                        if (StartDateForProc < TempDate)
                        {
                            StartDateForProc = TempDate;
                        }
                    }
                    // The net rule is that isProcessNotStarted ends true when there was no
                    // finished or lone-start predecessor, or when any predecessor used a due date.
                    // For example, one COMPLETED and one open predecessor first clear the flag,
                    // then this block sets it back because isDueDateUsed is true. With no incoming
                    // transitions, the loop never runs, the flag stays true, and StartDateForProc
                    // stays at DateTime.MinValue.
                    if (!isProcessNotStarted)
                    {
                        if (isDueDateUsed)
                        {
                            isProcessNotStarted = true;
                        }
                    }
                    // Created after the XML walk because it is needed only to compute the final
                    // date.
                    objProcessManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                    if (isProcessNotStarted)
                    {
                        // Applies a two-day offset, expressed in whatever unit
                        // ConvertDaysToMinutes returns, when the start is based on due dates
                        // rather than finished work.
                        dueDatetime = objProcessManager.ConvertDaysToMinutes(2);
                    }
                    // The same variable is both input and ref result, so the computed start date
                    // replaces the maximum found above.
                    objProcessManager.GetDueDate(StartDateForProc, dueDatetime.ToString(), ref StartDateForProc);

                }
                // On a non-null search result, StartDateForProc is still DateTime.MinValue and
                // GetDueDate is never called.
                return ReturnValue;
            }
            catch (Exception ex)
            {
                // Any failure leaves the out date at DateTime.MinValue before the exception is
                // thrown again to the caller.
                StartDateForProc = new DateTime(1, 1, 1);
                throw ex;
            }
        }

        /*Checks whether the template vault folder of the selected template holds documents.*/
        private bool CheckForTemplateDocuments(string OldProcessDefId, ref string SectionID)
        {
            #region Variables

            StringBuilder InputXML = null;
            StringBuilder XPath = null;
            StringReader SReader = null;
            XPathDocument Xdoc = null;
            XPathNavigator Xnav = null;
            XPathNodeIterator Xnode = null;
            WelbezaSearch assetSearch = null;
            string OutXml = null;
            bool Result = false;
            // Receives the search call's status string; empty or null counts as success here.
            string str = null;


            #endregion Variables
            try
            {
                InputXML = new StringBuilder();
                XPath = new StringBuilder();
                // Uses the instance's user, language and tenant for the search session.
                assetSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

                // Preset so that the caller gets "0" whenever no live document is found or the
                // search reports an error.
                SectionID = "0";
                // Despite its name, this builder holds a folder path, not an XPath expression. The
                // escaped backslash yields one backslash, so an OldProcessDefId of P1 gives
                // Template Vault\P1.
                XPath.AppendFormat("Template Vault\\{0}", OldProcessDefId);

                // Matches digital assets whose section, through SECTION_DIGITALASSET, has that
                // PATH and that are not marked as deleted. It returns only asset IDs plus the
                // owning SECTIONID. The format arguments follow placeholder numbers, not the
                // attribute order in SESSIONINFO.
                InputXML.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}' />
                                                <TARGETENTITY>
	                                                <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>PATH</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
		                                                </FILTER>
                                                        <FILTER>
			                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                            <ALIAS>DIGITALASSETID</ALIAS>
                                                        </EXPRESSION>                                                    
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>SECTIONID</FIELDNAME>
                                                                <ALIAS>SECTIONID</ALIAS>
                                                            </EXPRESSION>                                                    
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                           </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), XPath.ToString());

                str = assetSearch.GetHierarchialData(InputXML.ToString(), ref OutXml);
                // Unlike GetAllowedStartDateForProcess, which tests only for null, this check also
                // treats an empty string as success.
                if (string.IsNullOrEmpty(str))
                {
                    SReader = new StringReader(OutXml);
                    Xdoc = new XPathDocument(SReader);
                    Xnav = Xdoc.CreateNavigator();
                    // The node set is used only for its Count; any match at all means the folder
                    // holds documents.
                    Xnode = Xnav.Select("DIGITALASSETCOLLECTION/DIGITALASSET");
                    if (Xnode.Count > 0)
                    {
                        // Reads the SECTIONID of the first returned asset only; any further assets
                        // are ignored here.
                        SectionID = Xnav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID").Value;
                        Result = true;
                    }
                }

                // False either when the search fails or when the path has no live assets, and
                // SectionID is then still "0".
                return Result;
            }
            catch (Exception Ex)
            {
                // The exception propagates to the caller; SectionID may already be "0" by then.
                throw Ex;
            }
        }

        /// <summary>
        /// For creating digital Asset in Project DIGITALASSET/Template_Vault for documents pulled from Project.

        /// Prepare a XML to Copy digital Asset. 
        /// Get everything(i.e. Name,Description, File Details(FileName,Display Name and Path etc. ,and Version info etc.) related to that digital Asset.
        /// </summary>
        /// <param name="FromSectionID">
        /// It will contain SectionID, of Template_Vault/'Old Section Id' / DigitalAsset /
        /// </param>
        /// <returns>It will generate a XML for fill the resultant XML.</returns>
        private string PrepareSearchXMLForCopySection(string FromSectionID)
        {
            #region Variables

            StringBuilder InputXML = null;
            string Result = null;

            #endregion Variables

            try
            {
                // The query is only built here, not run; the caller sends it to a search.
                InputXML = new StringBuilder();

                // Selects non-deleted assets of section FromSectionID with their basic fields and
                // current revision. Under that revision it selects each rendition's type, file
                // name and the ACTUALFILE field, which alone carries FileRequired='Yes'.
                // PrepareInputXMLForDigitalAsset walks the same element names,
                // DIGITALASSET_CURRENTREVISION, CONTENTREVISION_RENDITION and RENDITIONTYPE, so
                // changing these relationships means changing that method too.
                InputXML.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
	                                                <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>SECTIONID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
		                                                </FILTER>
                                                        <FILTER>
			                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                            <ALIAS>DIGITALASSETID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>CREATEDON</FIELDNAME>
                                                            <ALIAS>CREATEDON</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>MARKEDASDELETED</FIELDNAME>
                                                            <ALIAS>MARKEDASDELETED</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
                                                                <ALIAS>CONTENTREVISIONID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>VERSIONNUMBER</FIELDNAME>
                                                                <ALIAS>VERSIONNUMBER</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                                    <ALIAS>ASSETRENDITIONID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>NAME</FIELDNAME>
                                                                    <ALIAS>NAME</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>RENDITIONTYPE</FIELDNAME>
                                                                    <ALIAS>RENDITIONTYPE</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>FILENAME</FIELDNAME>
                                                                    <ALIAS>FILENAME</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>MEDIACREATEDIN</FIELDNAME>
                                                                    <ALIAS>MEDIACREATEDIN</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                                    <ALIAS>ACTUALFILE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                           </SEARCH>
                                        ", TenantName, Language, UserID.ToString(), SessionID.ToString(), FromSectionID);

                // FromSectionID is inserted as given, so it must already be a plain section ID
                // value.
                Result = InputXML.ToString();
            }
            catch (Exception Ex)
            {

                // Only string formatting runs in the try block; any exception is passed straight
                // to the caller.
                throw Ex;
            }
            return Result;
        }

        /// <summary>
        /// For creating digital Asset in Project DIGITALASSET/Template_Vault for documents pulled from Project.

        /// Prepare an input XML with the given values.
        /// </summary>
        /// <param name="DigitalAsset">
        /// It will contain the name of the selected digital assets, File Name, File path and Display Name, VersionNumber
        /// </param>
        /// <param name="SectionID">
        /// Section ID where documents will move
        /// </param>
        /// <returns>XML containing digitalAsset data</returns>
        private string PrepareInputXMLForDigitalAsset(XmlNode DigitalAsset, string SectionID)
        {
            #region Variables

            // Built from one DIGITALASSET node and returned as create XML; nothing is sent from
            // here.
            StringBuilder InputXML = null;

            string AssetName = null;
            string FileName = null;
            string DisplayName = null;
            string FilePath = null;
            XmlNode DANode = null;

            #endregion Variables

            try
            {
                InputXML = new StringBuilder();

                // Every value read from the source node goes through
                // ALSpecialCharHandling.TrimAndReplaceSpecialChars before it is placed into the
                // XML text. A missing NAME element gives a null node and a NullReferenceException.
                AssetName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(DigitalAsset.SelectSingleNode("NAME").InnerText);
                // Only the rendition whose RENDITIONTYPE is 'Original' is copied; other renditions
                // of the current revision are skipped.
                DANode = DigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE = 'Original']");
                // Without an Original rendition, the file fields stay null. String.Format writes
                // null arguments as empty text, so the XML still gets built, with empty FILENAME,
                // NAME and PATH.
                if (DANode != null)
                {
                    // FileName and FilePath feed the file elements of the new rendition.
                    FileName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(DANode.SelectSingleNode("FILENAME").InnerText);
                    DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(DANode.SelectSingleNode("FILESYSTEM/FILE/DISPLAYNAME").InnerText);
                    FilePath = ALSpecialCharHandling.TrimAndReplaceSpecialChars(DANode.SelectSingleNode("FILESYSTEM/FILE/PATH").InnerText);
                }
                // The asset name fills NAME, both descriptions and DISPLAYNAME. CREATEDON takes
                // today's day, month and year from the local clock instead of the source asset's
                // date. The version number is fixed at 1, the rendition type at Original and
                // MEDIACREATEDIN at Printer. SectionID becomes the parent section through
                // SECTION_DIGITALASSET with PARENTID='TRUE'.
                InputXML.AppendFormat(@"<DIGITALASSET>
	                                        <NAME>{0}</NAME>
	                                        <DESCRIPTION>Asset Created For {0}</DESCRIPTION>
	                                        <MARKEDASDELETED>0</MARKEDASDELETED>
	                                        <CREATEDON>
		                                        <DAY>{1}</DAY>
		                                        <MONTH>{2}</MONTH>
		                                        <YEAR>{3}</YEAR>
	                                        </CREATEDON>
	                                        <DIGITALASSET_CONTENTREVISION TYPE='RELATION'>
		                                        <CONTENTREVISION>
			                                        <VERSIONNUMBER>1</VERSIONNUMBER>
			                                        <CONTENTREVISION_RENDITION TYPE='RELATION'>
				                                        <ASSETRENDITION>
					                                        <NAME>{0}</NAME>
					                                        <RENDITIONTYPE>Original</RENDITIONTYPE>
					                                        <FILENAME>{4}</FILENAME>
					                                        <FILEFORMAT/>
					                                        <MEDIACREATEDIN>Printer</MEDIACREATEDIN>
					                                        <FILESYSTEM>
						                                        <FILE>
							                                        <FIELDNAME>ACTUALFILE</FIELDNAME>
							                                        <DESCRIPTION>File For {0}</DESCRIPTION>
							                                        <NAME>{4}</NAME>
							                                        <DISPLAYNAME>{0}</DISPLAYNAME>
							                                        <PATH>{5}</PATH>
						                                        </FILE>
					                                        </FILESYSTEM>
				                                        </ASSETRENDITION>				                                       			                                       
			                                        </CONTENTREVISION_RENDITION>
		                                        </CONTENTREVISION>
	                                        </DIGITALASSET_CONTENTREVISION>
	                                        <SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>{6}</SECTION_DIGITALASSET>
                                        </DIGITALASSET>", AssetName, System.DateTime.Now.Day.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), FileName, FilePath, SectionID);

            }
            catch (Exception Ex)
            {
                // Lets lookup or formatting errors reach the caller unchanged.
                throw Ex;
            }
            // Reached only when formatting succeeded, so InputXML is not null here.
            return InputXML.ToString();

        }

        #endregion Private_Method

    }
}
