using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Xml.XPath;
using Welbeza.Framework;
using System.IO;
using Welbeza.Services.Engines.DirectoryEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// This method does the GROUP/USER selection validation for the task activities
        /// ex - if the selected user in a particular activity is a DISABLED or DELETED user THEN 
        /// we need to give an error stating the same. so, the service "CheckUserGroupSelectionforActivity" which is calling
        /// the service (RUNPROCESS/GETPAGEDATA/GETPROCESSDATA) will give an out param called InValidErrorCode
        /// </summary>
        /// <param name="ht_ActivityGrpUsr"></param>
        /// <param name="InValidErrorCode"></param>
       
        private void CheckUserGroupSelectionforActivity(Hashtable ht_ActivityGrpUsr, ref string InValidErrorCode)
        {
            
            IDictionaryEnumerator ienum;
            OMInterface OMInterfaceObj;
            StringBuilder sbTempInput;
            // Each hashtable value is read as three parts joined by $AL$: object type, group or
            // category ID, and user ID. Splitting drops empty parts, so all three must be
            // non-empty or the index reads below throw IndexOutOfRangeException.
            string[] arrDelimStrActivityGrp = { "$AL$" };
            string InputXML = null;
            string GroupID;
            string UserID;
            string strResult;
            XDocument xUsrGrpDoc;
            XElement xEle = null;
            XElement xEleGrpUsrRel = null;
            XElement xEleResCat = null;
            StringBuilder sbTempGroupInput;
            StringBuilder sbTempUserInput;
            StringBuilder sbTempResCatInput;
            string objtype;
            // With an empty hashtable nothing is searched and InValidErrorCode is left exactly as
            // the caller passed it.
            if (ht_ActivityGrpUsr.Count > 0)
            {

            // The first pass only collects distinct IDs into three comma-terminated buffers so a
            // single search can cover every entry; the second pass below reads the result.
            ienum = ht_ActivityGrpUsr.GetEnumerator();
            sbTempGroupInput = new StringBuilder();
            sbTempUserInput = new StringBuilder();
            sbTempResCatInput = new StringBuilder();

            while (ienum.MoveNext())
            {
                // The value is split again for each part; index 0 is the type, 1 the group or
                // category ID, 2 the user ID (for resource categories this can itself be a
                // comma-separated user list, see the second pass).
                objtype = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[0];
                GroupID = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[1];
                UserID = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[2];

                // Any type other than RESOURCECATEGORY (compared case-insensitively) contributes
                // its ID to the group list; RESOURCECATEGORY entries go to the category list
                // instead.
                if (objtype.ToUpper() != "RESOURCECATEGORY")
                {
                    // "*" stands for no specific group and is never sent as a filter value.
                    // Duplicates are skipped by wrapping the buffer in commas: with buffer
                    // "G1,G2," the test string is ",G1,G2," which contains ",G2," so G2 is not
                    // added twice, while "G" alone would not match.
                    if (GroupID != "*" && ("," + sbTempGroupInput.ToString()).Contains("," + GroupID + ",") == false)
                    {
                        sbTempGroupInput.Append(GroupID + ",");
                    }
                }
                else if (objtype.ToUpper() == "RESOURCECATEGORY" && ("," + sbTempResCatInput.ToString()).Contains("," + GroupID + ",") == false)
                {
                    // Same comma-wrapped duplicate test as for groups, applied to resource
                    // category IDs.
                    sbTempResCatInput.Append(GroupID + ",");
                }
                // Every entry contributes its user ID here regardless of type, so the USER search
                // always covers all selected users, including whole comma-separated lists from
                // resource category entries.
                if (("," + sbTempUserInput.ToString()).Contains("," + UserID + ",") == false)
                {
                    sbTempUserInput.Append(UserID + ",");
                }
            }
            // The trailing comma of each buffer is trimmed when it is placed into an IN (...)
            // filter, so "U1,U2," becomes (U1,U2).
            if (sbTempUserInput.Length > 0)
            {
                #region Build xml
               
                // The SEARCH is built in pieces: the opening part leaves TARGETENTITY open so the
                // optional group and resource relationships can be appended inside it before it is
                // closed.
                sbTempInput = new StringBuilder(400);
                char[] charArrComma = { ',' };
                // Targets USER entities filtered by USERID IN the collected users, returning
                // USERID and STATUS; AUTHORIZATIONREQUIRED is FALSE, and the session attributes
                // come from the engine's own SessionID, UserID, TenantName and Language.
                sbTempInput.AppendFormat(@"<SEARCH>
				                    <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                    <TARGETOBJECT>USER</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>USERID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>                                        
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>USERID</FIELDNAME>
                                                <ALIAS>USERID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>STATUS</FIELDNAME>
                                                <ALIAS>STATUS</ALIAS>
                                            </EXPRESSION>                                          
                                        </SELECTLIST>", SessionID.ToString(), base.UserID, TenantName, Language, sbTempUserInput.ToString().TrimEnd(charArrComma));
                // if groups are available in users
                if (sbTempGroupInput.Length > 0)
                {
                    // Adds, under each user, the GROUP_MEMBERUSER rows for the collected groups
                    // only, with GROUPID and ISDELETED; the second pass relies on this filter when
                    // it treats a missing relationship as "not in group".
                    sbTempInput.AppendFormat(@"<RELATIONSHIP NAME='GROUP_MEMBERUSER' HIERARCHY='BOTTOMUP'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>GROUPID</FIELDNAME>
                                                        <ALIAS>GROUPID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ISDELETED</FIELDNAME>
                                                        <ALIAS>ISDELETED</ALIAS>
                                                    </EXPRESSION>	                                                
                                                </SELECTLIST>
                                                <FILTERLIST>			                                            
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>GROUPID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                    </FILTER>                                                    
                                                </FILTERLIST>
                                            </RELATIONSHIP>", sbTempGroupInput.ToString().TrimEnd(charArrComma));

                }
                // Only added when at least one RESOURCECATEGORY entry exists; it nests
                // RESOURCEDEF_USER and then RESOURCECAT_RESOURCE filtered by category ID,
                // returning ISOBSOLETE at both levels.
                if (sbTempResCatInput.Length > 0)
                {
                    sbTempInput.AppendFormat(@"<RELATIONSHIP NAME='RESOURCEDEF_USER'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                <ALIAS>RESOURCEDEFID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                <ALIAS>ISOBSOLETE</ALIAS>
                                            </EXPRESSION>	                                                
                                        </SELECTLIST>
                                            <RELATIONSHIP NAME='RESOURCECAT_RESOURCE'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
                                                        <ALIAS>RESOURCECATID</ALIAS>
                                                    </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                    <ALIAS>ISOBSOLETE</ALIAS>
                                                </EXPRESSION>	                                                	                                                
                                                </SELECTLIST>
                                                <FILTERLIST>			                                            
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>RESOURCECATID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                    </FILTER>                                                    
                                                </FILTERLIST>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>", sbTempResCatInput.ToString().TrimEnd(charArrComma));

                }
                // Closes TARGETENTITY and SEARCH; this must stay after every relationship append
                // or the fragments would fall outside the target entity.
                sbTempInput.AppendFormat(@"</TARGETENTITY></SEARCH>");
                // GetHierarchial data is the method used because the input xml has group/user relationships 
                // OMInterface Initilise
               
                #endregion

                #region Get the group/user
                OMInterfaceObj = new OMInterface(base.UserID, Language, TenantName);
                // GetHierarchialData returns an error text (empty on success) and hands back the
                // result document through the ref InputXML, which starts as null.
                strResult = OMInterfaceObj.GetHierarchialData(sbTempInput.ToString(), ref InputXML);
                #endregion
                #region Check the group/user and construct the errorxml
                // if No error while calling GetHierarchialData Service
                if (string.IsNullOrEmpty(strResult))
                {
                    // Only reached on success; if the call failed, no codes are appended and the
                    // caller cannot tell a failed search from a clean check.
                    xUsrGrpDoc = XDocument.Parse(InputXML);
                    // The first enumerator is exhausted after the collection pass, so a fresh one
                    // is taken to walk the same entries again.
                    ienum = ht_ActivityGrpUsr.GetEnumerator();

                    while (ienum.MoveNext())
                    {
                        // The three lookups are cleared per entry so a match found for an earlier
                        // entry cannot trigger an error for this one.
                        xEle = null;
                        xEleGrpUsrRel = null;
                        xEleResCat = null;
                        objtype = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[0];
                        GroupID = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[1];
                        UserID = ienum.Value.ToString().Split(arrDelimStrActivityGrp, StringSplitOptions.RemoveEmptyEntries)[2];

                        // When the response holds no USER element at all, no entry is checked and
                        // no codes are added.
                        if (xUsrGrpDoc.XPathSelectElement("USERCOLLECTION/USER") != null)
                        {
                            if (objtype.ToUpper() != "RESOURCECATEGORY")
                            {
                                // User IDs are matched by exact text inside XPath, so the ID must
                                // match the returned USERID character for character.
                                xEle = xUsrGrpDoc.XPathSelectElement("USERCOLLECTION/USER[USERID/text() = '" + UserID + "']");
                            }
                            // Only the type "GROUP" looks up the group row; other non-resource
                            // types get only the user status and membership checks below.
                            if (objtype.ToUpper() == "GROUP")
                            {
                                // The // search finds the group row anywhere in the response, not
                                // just under this entry's user, so a group that is deleted is
                                // reported for every GROUP entry that names it.
                                xEleGrpUsrRel = xUsrGrpDoc.XPathSelectElement("//GROUP_MEMBERUSER[GROUP/GROUPID/text() = '" + GroupID + "']");
                            }
                            else if (objtype.ToUpper() == "RESOURCECATEGORY")
                            {
                                // Same document-wide search for the category row returned by the
                                // RESOURCECAT_RESOURCE relationship.
                                xEleResCat = xUsrGrpDoc.XPathSelectElement("//RESOURCECAT_RESOURCE/RESOURCECAT[RESOURCECATID/text() = '" + GroupID + "']");
                            }

                            // The branches are exclusive and checked in order: deleted group, then
                            // obsolete category, then user status and membership, then resource
                            // checks, so each non-resource entry adds at most one code.
                            if (xEleGrpUsrRel != null && xEleGrpUsrRel.XPathSelectElement("GROUP/ISDELETED").Value == "1")
                            {
                                // Codes are appended to whatever the caller passed, each followed
                                // by $AL$; two failing entries give for example
                                // "GROUPDELETED$AL$USERDISABLED$AL$".
                                InValidErrorCode = InValidErrorCode + "GROUPDELETED" + "$AL$";
                            }
                            else if (xEleResCat != null && xEleResCat.XPathSelectElement("ISOBSOLETE").Value == "1")
                            {
                                InValidErrorCode = InValidErrorCode + "RESOURCECATEGORYOBSOLETE" + "$AL$";
                            }
                            else if (xEle != null && objtype.ToUpper() != "RESOURCECATEGORY")
                            {
                                // STATUS is compared after ToUpper, so "Disabled" and "DISABLED"
                                // both count.
                                if (xEle.Element("STATUS").Value.ToUpper() == "DISABLED")
                                {
                                    InValidErrorCode = InValidErrorCode + "USERDISABLED" + "$AL$";
                                }
                                else if (xEle.Element("STATUS").Value.ToUpper() == "DELETED")
                                {
                                    InValidErrorCode = InValidErrorCode + "USERDELETED" + "$AL$";
                                }
                                else if (!string.IsNullOrEmpty(GroupID) && GroupID != "*")
                                {
                                    // Because the relationship was filtered to the requested
                                    // groups, a user with no GROUP_MEMBERUSER child is in none of
                                    // them.
                                    if (xEle.XPathSelectElement("GROUP_MEMBERUSER") == null)
                                    {
                                        InValidErrorCode = InValidErrorCode + "USERNOTINGROUP" + "$AL$";
                                    }
                                    else if (xEle.XPathSelectElement("GROUP_MEMBERUSER[GROUP/GROUPID/text() = '" + GroupID + "']") == null)
                                    {
                                        InValidErrorCode = InValidErrorCode + "USERNOTINGROUP" + "$AL$";
                                    }
                                }
                            }
                            else if (objtype.ToUpper() == "RESOURCECATEGORY")
                            {
                                // The user part of a resource category entry can list several
                                // users separated by commas; empty pieces such as after a trailing
                                // comma are skipped.
                                string[] strUsr = UserID.Split(new Char[] { ',' });
                                foreach (string usr in strUsr)
                                {
                                    if (!string.IsNullOrEmpty(usr))
                                    {
                                        xEle = xUsrGrpDoc.XPathSelectElement("USERCOLLECTION/USER[USERID/text() = '" + usr + "']");
                                        // A deleted user is reported as an obsolete resource
                                        // rather than as a deleted user.
                                        if (xEle.XPathSelectElement("STATUS").Value.ToUpper() == "DELETED")
                                        {
                                            InValidErrorCode = InValidErrorCode + "RESOURCEOBSOLETE" + "$AL$";
                                        }
                                        else if (xEle.XPathSelectElement("RESOURCEDEF_USER/RESOURCEDEF") != null && xEle.XPathSelectElement("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE").Value == "1")
                                        {
                                            InValidErrorCode = InValidErrorCode + "RESOURCEOBSOLETE" + "$AL$";
                                        }
                                        else if (xEle.XPathSelectElement("RESOURCEDEF_USER/RESOURCEDEF/RESOURCECAT_RESOURCE[RESOURCECAT/RESOURCECATID/text() = '" + GroupID + "']") == null)
                                        {
                                            InValidErrorCode = InValidErrorCode + "RESOURCENOTBELONGINGTOCATEGORY" + "$AL$";
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                #endregion
            }
           }
        }

        /// <summary>
        /// To check if the Allocations' dates for a Workflow task & its activities 
        /// are same as StepDate or not
        /// </summary>
        /// <param name="xEltTaskProcess"></param>
        /// <param name="TaskType"></param>
        /// <returns></returns>
        private bool CheckIfAllocationdatesmathchStepDate(XElement xEltTaskProcess, string TaskType)
        {
            DateTime dtStepDate;
            DateTime dtActivityDate;
            DateTime dtAllocationDate;
            XElement xEltStepDate = null;
            XElement xEltAllocationDate = null;
            XElement xEltActivityStartDate = null;
            IEnumerable<XElement> xEltActivities = null;
            IEnumerable<XElement> xEltAllocations = null;

            // Get StepDate
            xEltStepDate = xEltTaskProcess.Element("STARTDATE");
            // Every step needs STARTDATE with non-empty YEAR, MONTH and DAY; otherwise the method
            // returns false without looking at any activity.
            if (xEltStepDate != null && !string.IsNullOrEmpty(xEltStepDate.Element("YEAR").Value) &&
                    !string.IsNullOrEmpty(xEltStepDate.Element("MONTH").Value) && !string.IsNullOrEmpty(xEltStepDate.Element("DAY").Value))
            {
                // Convert.ToInt32 throws FormatException on non-numeric parts, and DateTime throws
                // ArgumentOutOfRangeException on an impossible date such as month 13.
                dtStepDate = new DateTime(Convert.ToInt32(xEltStepDate.Element("YEAR").Value), Convert.ToInt32(xEltStepDate.Element("MONTH").Value), Convert.ToInt32(xEltStepDate.Element("DAY").Value));
                // An empty TaskType, or any value not listed in the switch, also ends in false;
                // the case labels are compared exactly, so the type must arrive in this upper-case
                // form.
                if (!string.IsNullOrEmpty(TaskType))
                {
                    switch (TaskType)
                    {
                        // TaskType = GatherInformation or Discussion or Route-Simultaneous or Multifile Route-Simultaneous
                        case "GATHERINFORMATION":
                        case "DISCUSSION":
                        case "ROUTE-SIMULTANEOUS":
                        case "MULTI-FILEROUTE-SIMULTANEOUS":
                            // For these types the parsed STARTDATE only acts as a gate: the
                            // reference becomes today's local date with no time, and every
                            // allocation FROMDATE must equal it. Example: today the 10th, an
                            // allocation FROM the 12th, so the method returns true at once.
                            dtStepDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            // for each activity
                            xEltActivities = xEltTaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY");
                            // With no activities or no allocations, or only allocations without a
                            // complete FROMDATE, the loops end and the method returns false.
                            foreach (XElement xEltActivity in xEltActivities)
                            {
                                xEltAllocations = xEltActivity.XPathSelectElements("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESREQUEST_ALLOCATION/ALLOCATION");
                                foreach (XElement xEltAllocation in xEltAllocations)
                                {
                                    // for each allocationdate
                                    xEltAllocationDate = xEltAllocation.Element("FROMDATE");
                                    if (xEltAllocationDate != null && !string.IsNullOrEmpty(xEltAllocationDate.Element("YEAR").Value) &&
                                     !string.IsNullOrEmpty(xEltAllocationDate.Element("MONTH").Value) && !string.IsNullOrEmpty(xEltAllocationDate.Element("DAY").Value))
                                    {
                                        // Convert allocationdate to dateformat
                                        dtAllocationDate = new DateTime(Convert.ToInt32(xEltAllocationDate.Element("YEAR").Value), Convert.ToInt32(xEltAllocationDate.Element("MONTH").Value), Convert.ToInt32(xEltAllocationDate.Element("DAY").Value));
                                        // compare whether allocationdate = StepDate or not
                                        if (dtAllocationDate != dtStepDate)
                                        {
                                            // Returns on the first differing allocation; later
                                            // activities are not examined.
                                            return true;
                                        }
                                    }
                                }
                            }
                            break;

                        // TaskType = Assignment or Route-Sequential or Multifile Route-Sequential
                        case "ASSIGNMENT":
                        case "ROUTE-SEQUENTIAL":
                        case "MULTI-FILEROUTE-SEQUENTIAL":
                        // For these types each activity has its own reference date, and every
                        // allocation FROMDATE must equal that activity's date.
                        xEltActivities = xEltTaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY");
                        foreach (XElement xEltActivity in xEltActivities)
                        {
                            xEltAllocations = xEltActivity.XPathSelectElements("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESREQUEST_ALLOCATION/ALLOCATION");
                            // SEQUENCENUMBER is compared as text, so only exactly "2" takes the
                            // today branch; that activity skips the before-step-date test.
                            if (xEltActivity.XPathSelectElement("SEQUENCENUMBER") != null && xEltActivity.XPathSelectElement("SEQUENCENUMBER").Value == "2")
                            {
                                // Today's local date with no time part, matching how the other
                                // branch builds dates from YEAR, MONTH and DAY only.
                                dtActivityDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            }
                            else
                            {
                                // Get the activity StartDate
                                xEltActivityStartDate = xEltActivity.Element("STARTDATE");
                                // An activity without a complete STARTDATE is skipped, as an
                                // allocation without a complete FROMDATE is.
                                if (xEltActivityStartDate == null || string.IsNullOrEmpty(xEltActivityStartDate.Element("YEAR").Value) ||
                                    string.IsNullOrEmpty(xEltActivityStartDate.Element("MONTH").Value) || string.IsNullOrEmpty(xEltActivityStartDate.Element("DAY").Value))
                                    continue;
                                // Convert to DateFormat
                                dtActivityDate = new DateTime(Convert.ToInt32(xEltActivityStartDate.Element("YEAR").Value), Convert.ToInt32(xEltActivityStartDate.Element("MONTH").Value), Convert.ToInt32(xEltActivityStartDate.Element("DAY").Value));

                                // compare whether activity starddate < StepDate or not
                                if (dtActivityDate < dtStepDate && xEltAllocations.Count() > 0)
                                {
                                    // An activity starting before the task STARTDATE counts as a
                                    // mismatch only when it has allocations. Example: step date
                                    // the 5th, activity start the 3rd with one allocation, so the
                                    // method returns true.
                                    return true;
                                }
                            }
                            // for each allocationdate
                            foreach (XElement xEltAllocation in xEltAllocations)
                            {
                                xEltAllocationDate = xEltAllocation.Element("FROMDATE");
                                if (xEltAllocationDate != null && !string.IsNullOrEmpty(xEltAllocationDate.Element("YEAR").Value) &&
                                    !string.IsNullOrEmpty(xEltAllocationDate.Element("MONTH").Value) && !string.IsNullOrEmpty(xEltAllocationDate.Element("DAY").Value))
                                {
                                    // Convert allocationdate to dateformat
                                    dtAllocationDate = new DateTime(Convert.ToInt32(xEltAllocationDate.Element("YEAR").Value), Convert.ToInt32(xEltAllocationDate.Element("MONTH").Value), Convert.ToInt32(xEltAllocationDate.Element("DAY").Value));

                                    // compare whether allocationdate = activitystartdate or not
                                    if (dtAllocationDate != dtActivityDate)
                                    {
                                        // Example: activity start the 7th and an allocation FROM
                                        // the 8th gives true; an allocation FROM the 7th passes
                                        // and the loop goes on.
                                        return true;
                                    }
                                }
                            }

                        }
                        break;

                    }

                }
            }
            // Reached when no mismatch is found, and also when the step date or task type stops
            // the check early.
            return false;
        }

        /// <summary>
        /// Get the filesystem xml for the delivarable object for approval comments
        /// </summary>
        /// <param name="xpNav_DigitalAsset"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>       
        private string GetFileSystemXML(XPathNavigator xpNav_DigitalAsset, out string FileName)
        {
            #region Declaration
            // The XmlDocument and media server objects are only created when the chosen file is
            // flagged as on a media server.
            XmlDocument xmlDoc = null;
            XmlNode xmlNode;

            // Stays null when neither rendition or no ACTUALFILE entry exists, which makes the
            // method return null with FileName null.
            XPathNavigator xpnav_File = null;
            XPathNavigator xpNav_CurrRendXPath;

            StringBuilder sb_FileSystemXML;
            Welbeza.Services.Engines.DirectoryEngine.MediaServerOperations objMediaServerOperations;

            string strRes;
            string strAssetFileName;
            string strFileNameWithoutExtension;
            string strActFileName;
            string strOrigFileName;
            #endregion

            #region Instantiating
            FileName = null;
            sb_FileSystemXML = new StringBuilder(50);
            #endregion

            #region Get the FileSystem Xml for the Preview File Rendition
            //Check if asset has preview rendition
            xpNav_CurrRendXPath = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");

            //Else, Check if asset has an original rendition
            if (xpNav_CurrRendXPath == null)
            {
                // Falls back to the original rendition only when there is no current preview
                // rendition.
                xpNav_CurrRendXPath = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
            }
            #endregion

            #region Update src attribute based on whether file is hosted on a file system or media server
            if (xpNav_CurrRendXPath != null)
            {
                //Get the file system xml
                xpnav_File = xpNav_CurrRendXPath.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");

                // ONMEDIASERVER is parsed with bool.Parse, so it must read true or false (any
                // case) or the method throws FormatException.
                if (xpnav_File != null)
                {
                    //To check if the file is hosted on a media server
                    if (xpnav_File.SelectSingleNode("ONMEDIASERVER") != null && bool.Parse(xpnav_File.SelectSingleNode("ONMEDIASERVER").Value) == true)
                    {
                        //Instantiating media server operations
                        xmlDoc = new XmlDocument();
                        // Created with the engine's UserID, Language and TenantName, like the
                        // OMInterface objects in this class.
                        objMediaServerOperations = new Services.Engines.DirectoryEngine.MediaServerOperations(UserID, Language, TenantName);

                        //Load file system node
                        xmlDoc.LoadXml(xpnav_File.OuterXml);
                        // The FILE element is copied into its own XmlDocument so a node of that
                        // copy can be passed by ref to PullFileFromMediaServer, which may change
                        // or replace it.
                        xmlNode = xmlDoc.DocumentElement;

                        //Call the method which allows the pulling of files from the media server onto application server
                        strRes = objMediaServerOperations.PullFileFromMediaServer(ref xmlNode);

                        //If File System element was modified as part of the pull from media server SUCCESSFUL operation
                        if (string.IsNullOrEmpty(strRes) == true)
                        {
                            // Only on an empty result is the navigator switched to the node
                            // returned by the pull, so NAME and PATH below are read from it; on
                            // failure the asset's own FILE values are used.
                            xpnav_File = xmlNode.CreateNavigator();
                        }
                    }
                }
            }
            #endregion

            #region construct filesystem xml
            if (xpnav_File != null)
            {
                // Path.GetExtension gives the dot and extension of the asset NAME, for example
                // ".docx", or an empty string when there is none.
                strOrigFileName = xpNav_DigitalAsset.SelectSingleNode("NAME").Value;
                strFileNameWithoutExtension = System.IO.Path.GetExtension(strOrigFileName);

                strActFileName = xpnav_File.SelectSingleNode("NAME").Value;
                // Same for the actual file name, so the test below can tell whether the rendition
                // is a PDF.
                strAssetFileName = System.IO.Path.GetExtension(strActFileName);

                // When the rendition is a PDF but the asset name carries another extension, the
                // display name gets "_Preview.pdf" appended: "Brochure.docx" becomes
                // "Brochure.docx_Preview.pdf". An asset name with no extension or already ending
                // in .pdf is left as is.
                if (!string.IsNullOrEmpty(strAssetFileName) && strAssetFileName.ToUpper().Equals(".PDF") && !string.IsNullOrEmpty(strFileNameWithoutExtension) && !strFileNameWithoutExtension.ToUpper().Equals(".PDF"))
                {
                    strOrigFileName += "_Preview.pdf";
                }
                //Construct the file system for the preview file
                sb_FileSystemXML.Append(
                  @"<FILESYSTEM>
                                                    <FILE Operation='Create'>
                                                        <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>
                                                        <DISPLAYNAME>" + strOrigFileName.TrimAndReplaceSpecialChars() + @"</DISPLAYNAME>
                                                        <NAME>" + xpnav_File.SelectSingleNode("NAME").Value.TrimAndReplaceSpecialChars() + @"</NAME>
                                                        <PATH>" + xpnav_File.SelectSingleNode("PATH").Value.TrimAndReplaceSpecialChars() + @"</PATH>
                                                        <FILESIZE>" + xpNav_CurrRendXPath.SelectSingleNode("FILESIZE").Value + @"</FILESIZE>
                                                        <DESCRIPTION>" + xpNav_DigitalAsset.SelectSingleNode("DESCRIPTION").Value.TrimAndReplaceSpecialChars() + @"</DESCRIPTION>
                                                    </FILE>
                                                </FILESYSTEM>");
                // FileName gets the actual file's NAME, from the media server node when that pull
                // succeeded, not the display name built above.
                FileName = xpnav_File.SelectSingleNode("NAME").Value;
            }
            #endregion
            //Set root element of fragments xml
            if (sb_FileSystemXML.Length > 0)
            {
                // The builder is only filled when a file was found, so a non-empty builder means a
                // fragment was written.
                return sb_FileSystemXML.ToString();
            }
            else
            {
                return null;
            }
        }
        #region MRD_Changes
        /// <summary>
        /// If the corresponding task is cancelled on click of OK button of SPS Simulator 
        /// the Delivarable being baselined should be removed
        /// </summary>
        /// <param name="DeliverableID"></param>
        /// <param name="OutputXML"></param>
        /// <returns></returns>
        private string GetDeliverableForBaseline(string DeliverableID, out string OutputXML)
        {
            StringBuilder sb_GetWorkflow;
            OMInterface objOM;
            string strResult;

            // The out value must be set on every path; it starts null and is then filled through
            // the ref argument of GetHierarchialData.
            OutputXML = null;
            #region Instantiating
            // The search reads one WORKFLOWPROCESS by WORKFLOWPROCESSID equal to DeliverableID,
            // with its STATUS, STARTDATE and DUEDATE, its PROCESS_ACTIVITY rows whose STATUS is
            // New or Draft (filters 1 OR 2, not case-sensitive), the PROCESS_ACTIVITY rows under
            // each of those activities' SUBFLOWACTIVITY with no status filter, and the process's
            // own SUBFLOWACTIVITY rows.
            sb_GetWorkflow = new StringBuilder(100);
            // A new OMInterface is built on each call from the engine's UserID, Language and
            // TenantName; nothing is kept between calls.
            objOM = new OMInterface(UserID, Language, TenantName);

            #endregion
            // Input XML to get the respective Deliverable and info directly pertaining to it


            sb_GetWorkflow.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}' /><TARGETENTITY>
                                                <SELECTLIST>                                                    
                                                    <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
			                                            <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>STARTDATE</FIELDNAME>
			                                            <ALIAS>STARTDATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DUEDATE</FIELDNAME>
			                                            <ALIAS>DUEDATE</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <FILTERLIST>
                                                        <FILTERCOMBINATION>((1)OR(2))</FILTERCOMBINATION>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>STATUS</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>New</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>STATUS</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>Draft</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                                <ALIAS>STARTDATE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                                <ALIAS>DUEDATE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
			                                                    <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                                        <SELECTLIST>                                                            
                                                            <EXPRESSION>
                                                                <FIELDNAME>STARTDATE</FIELDNAME>
			                                                    <ALIAS>STARTDATE</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>DUEDATE</FIELDNAME>
			                                                    <ALIAS>DUEDATE</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
			                                                    <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <SELECTLIST>                                                                
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STARTDATE</FIELDNAME>
			                                                        <ALIAS>STARTDATE</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>DUEDATE</FIELDNAME>
			                                                        <ALIAS>DUEDATE</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STATUS</FIELDNAME>
			                                                        <ALIAS>STATUS</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                                        <SELECTLIST>                                                           
                                                            <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
			                                                    <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>STARTDATE</FIELDNAME>
			                                                    <ALIAS>STARTDATE</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>DUEDATE</FIELDNAME>
			                                                    <ALIAS>DUEDATE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                          </SEARCH>", SessionID, Language, TenantName, UserID, DeliverableID);
            // As the Input XML has both subflow and process relation, GetHierarchialData is the recommended one to use. Although there is no hierarchy here.
            strResult = objOM.GetHierarchialData(sb_GetWorkflow.ToString(), ref OutputXML);

            // The error text from GetHierarchialData is passed back unchanged, empty on success;
            // the fetched data is only in OutputXML.
            return strResult;
        }

        /// <summary>
        /// If the corresponding task is cancelled on click of OK button of SPS Simulator 
        /// the Delivarable being baselined should be removed
        /// </summary>
        /// <param name="BaselineXML"></param>        
        /// <returns></returns>
        private string UpdateBaseline(string BaselineXML)
        {
            string strResult;
            OperationQueue objOpQueue;
            Operation objOperation;
            string strOpsQueueXml;
            OMInterface objOM;

            // Built per call like the other OMInterface users here; no state is kept between
            // updates.
            objOM = new OMInterface(UserID, Language, TenantName);

            // Update the baseline data
            objOpQueue = new OperationQueue(false);
            // The whole baseline document goes in as the INPUTXML parameter of one ENTITY
            // UPDATEDATA operation, so BaselineXML must already be in the form that operation
            // takes.
            objOperation = new Operation("ENTITY", "UPDATEDATA");
            objOperation.AddParameter("INPUTXML", BaselineXML);


            // The queue holds just this one operation before it is turned into XML.
            objOpQueue.AddOperation(objOperation);
            // The queue is serialized first because Execute takes the queue XML as a string by
            // ref.
            strOpsQueueXml = objOpQueue.Xml;

            // Execute receives the queue XML by ref and returns its result text, which the method
            // hands back without checking it.
            strResult = objOM.Execute(ref strOpsQueueXml);

            // The caller decides whether the update succeeded; the other OMInterface results in
            // this class are treated as success when empty.
            return strResult;
        }

        #endregion
    }
}
