/*
 * Builds the parent-path XML that the strategic-planner pages show above a marketing activity, and
 * wraps a few planner web-service calls, fiscal-year settings and per-session cache updates.
 * GetParentHierarchy builds a nested search request for an activity and its parent activities up
 * to the plan. GetParentHierarchy_SourceAttributesFormat walks that result to emit one
 * SOURCEATTRIBUTES_FOR_ACTIVITY block per level, each with an encrypted edit link and an
 * ACCESSALLOWED flag. CheckAcessForPlan works out the user's plan roles, reusing a plan search
 * result cached under "PlanRO_" plus the plan ID through SyncCache. It then reads the solution
 * configuration to decide whether complete-access groups also apply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Web-service proxy shared by CheckChildsObjectives and
        /// UpdateMarketingActivityForObjectives. Both set its Timeout before every call, so it has
        /// to be created before either method runs.
        /// </summary>
        ALStrategicPlannerWS PlannerServiceObj;
        public bool IsStatusField;
        public bool FetchObsoleteValues;
        ALServiceHeader RequestHeader;
        private string PlannerWSURL;      
        /// <summary>
        /// Returns one SOURCEENTITY block for the plan that owns the activity described in the XML
        /// at ROActivityXMLPath. It returns null when that XML has no plan relationship node, and
        /// an empty string when the plan has no TITLE or PLANID.
        /// </summary>
        public string GetParentEntity_SourceXML(Dictionary<string, bool> BooleanFlags, Dictionary<string, string> StringData, string[] AccessRoleCol, string ROActivityXMLPath)
        {
            System.Text.StringBuilder SourceIndentitySB = null;
            System.Text.StringBuilder returnValue = null;
            System.Text.StringBuilder businessUnitLink = null;
            System.Xml.XPath.XPathDocument InputXPathDoc = null;
            System.Xml.XPath.XPathNavigator SourceEntityNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityTitleNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityBUNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityBUIDNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityIDNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityForumNav = null;
            System.Xml.XPath.XPathNavigator TempNav = null;
            ALSolutionCommon oSolutionCommmon = null;
            System.Xml.XPath.XPathNavigator InputXPathNavigator = null;
            bool b_HasAccess = false;

            SourceIndentitySB = new System.Text.StringBuilder();
            returnValue = new System.Text.StringBuilder();
            businessUnitLink = new System.Text.StringBuilder();
            returnValue.Append("<FILTERLIST>");

            oSolutionCommmon = new ALSolutionCommon();

            // The input is read from a path or URI rather than from an XML string, unlike the
            // search results parsed further down.
            InputXPathDoc = new System.Xml.XPath.XPathDocument(ROActivityXMLPath.ToString());

            InputXPathNavigator = InputXPathDoc.CreateNavigator();
            InputXPathNavigator.MoveToRoot();
            // The selection is relative to the root, so the activity XML must start with
            // MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY.
            SourceEntityNav = InputXPathNavigator.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETING_ACTIVITIES_FOR_PLAN");

            if (SourceEntityNav != null)
            {
                // Access is granted outright only when both COMPLETEACCESSREQUIRED and
                // COMPLETEACCESS are present and true. A missing key counts as false, so the code
                // falls through to the role scan.
                if (BooleanFlags.ContainsKey("COMPLETEACCESSREQUIRED") && BooleanFlags["COMPLETEACCESSREQUIRED"] && BooleanFlags.ContainsKey("COMPLETEACCESS") && BooleanFlags["COMPLETEACCESS"])
                {
                    b_HasAccess = true;
                }
                else
                {
                    // Each role name is an element under PLAN that lists USER entries. Any role
                    // holding the current user's ID sets access, and later roles cannot clear it.
                    // An empty role array leaves access FALSE.
                    foreach (string roleName in AccessRoleCol)
                    {
                        TempNav = SourceEntityNav.SelectSingleNode("PLAN/" + roleName + "/USER[USERID='" + this.UserID + "']/USERID");
                        if (TempNav != null)
                        {
                            b_HasAccess = true;
                        }
                    }
                }

                SourceEntityTitleNav = SourceEntityNav.SelectSingleNode("PLAN/TITLE");
                SourceEntityIDNav = SourceEntityNav.SelectSingleNode("PLAN/PLANID");
                SourceEntityForumNav = SourceEntityNav.SelectSingleNode("PLAN/PLAN_FORUM/FORUM/FORUMID");
                SourceEntityBUNav = SourceEntityNav.SelectSingleNode("PLAN/BUSINESSUNIT_FOR_PLAN/BUSINESSUNIT/NAME");
                SourceEntityBUIDNav = SourceEntityNav.SelectSingleNode("PLAN/BUSINESSUNIT_FOR_PLAN/BUSINESSUNIT/BUSINESSUNITID");
                StringBuilder sUri = null;
                // Title and ID are checked here, but the forum and business-unit nodes below are
                // read without checks. Those nodes must exist whenever title and ID do, or a
                // NullReferenceException is thrown.
                if (SourceEntityTitleNav != null && SourceEntityIDNav != null)
                {
                    sUri = new StringBuilder();
                    // The query string is passed through EncryptURL and appended as Param. With
                    // TenantName T1 and STARTURL Start.aspx, the link is
                    // /T1/StrategicPlanner/ASPX/Start.aspx?Param= followed by the encrypted text.
                    sUri.AppendFormat("TenantName={0}&SessionID={1}&UserID={2}&Language={3}&MODE={4}&PLANID={5}", TenantName, SessionID, UserID, CurrentLanguage, "Edit", SourceEntityIDNav.InnerXml);
                    businessUnitLink.AppendFormat("/{0}/StrategicPlanner/ASPX/{2}?Param={1}", this.TenantName, oSolutionCommmon.EncryptURL(sUri.ToString()), StringData["STARTURL"]);


                    SourceIndentitySB.AppendFormat("<SOURCEENTITY SAVEDFOR='{0}'>", StringData["SAVEDFOR"]);

                    SourceIndentitySB.Append("<SOURCEATTRIBUTES_FOR_ACTIVITY>");
                    SourceIndentitySB.AppendFormat("<SOURCEENTITYLABEL>{0}</SOURCEENTITYLABEL>", "Parent Path");
                    // Text values go through TrimAndReplaceSpecialChars before being placed in
                    // markup. IDs are copied as InnerXml without that step.
                    SourceIndentitySB.AppendFormat("<SOURCEENTITYNAME><a href='{0}'>{1}</a></SOURCEENTITYNAME>", businessUnitLink.ToString(), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceEntityTitleNav.Value));
                    SourceIndentitySB.AppendFormat("<LEVEL>{0}</LEVEL>", "1");

                    SourceIndentitySB.AppendFormat("<SOURCEENTITYID>{0}</SOURCEENTITYID>", SourceEntityIDNav.InnerXml);
                    SourceIndentitySB.AppendFormat("<FORUMID>{0}</FORUMID>", SourceEntityForumNav.InnerXml);

                    SourceIndentitySB.AppendFormat("<PARENTBUISNESSUNIT>{0}</PARENTBUISNESSUNIT>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceEntityBUNav.Value));
                    SourceIndentitySB.AppendFormat("<PARENTBUSINESSUNITID>{0}</PARENTBUSINESSUNITID>", SourceEntityBUIDNav.InnerXml);
                    // bool.ToString gives "True" or "False", so upper-casing yields the same
                    // TRUE/FALSE values the other methods write literally.
                    SourceIndentitySB.AppendFormat("<ACCESSALLOWED>{0}</ACCESSALLOWED>", b_HasAccess.ToString().ToUpper());
                    SourceIndentitySB.Append("</SOURCEATTRIBUTES_FOR_ACTIVITY>");

                    SourceIndentitySB.Append("</SOURCEENTITY>");
                }
                return SourceIndentitySB.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns the hierarchy for a selected activity
        /// </summary>
        public string GetParentHierarchy(string ActivityID, ulong ActivityLevel, string SearchForActivities, string SearchForPlan, string SearchForActivity, out string SearchResult)
        {
            string returnValue = null;
            System.Text.StringBuilder SearchXML;
            System.Text.StringBuilder SearchDownXML;
            string strSearchResult = null;

            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration searchconfig = null;
            try
            {
                SearchXML = new System.Text.StringBuilder();

                searchconfig = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(this.SessionID, UserID, TenantName, CurrentLanguage);

                int i_ActivityLevel = (int)ActivityLevel;
                System.Text.StringBuilder SearchForActivity_TopDown = null;
                System.Text.StringBuilder SearchForActivity_BottomUp = null;

                SearchForActivity_TopDown = new System.Text.StringBuilder();
                SearchForActivity_BottomUp = new System.Text.StringBuilder();

                // The top-down relationship holds the caller's plan search fragment and closes the
                // hierarchy at the plan.
                SearchForActivity_TopDown.AppendFormat(@"<RELATIONSHIP NAME='MARKETING_ACTIVITIES_FOR_PLAN'>
                                                {0}
                                            </RELATIONSHIP>", SearchForPlan);

                // Each bottom-up relationship holds the activity search fragment plus a $AL$
                // marker. The marker is later replaced by the next level up.
                SearchForActivity_BottomUp.AppendFormat(@"<RELATIONSHIP NAME='MARKETINGACTIVITY_HIERARCHY' HIERARCHY='BOTTOMUP' >
                                                   {0}
                                                    $AL$                                                       
                                            </RELATIONSHIP>", SearchForActivities);

                // A level-1 activity sits directly under its plan, so only the plan relationship
                // is searched.
                if (ActivityLevel == 1)
                {
                    SearchXML.AppendFormat("{0}", SearchForActivity_TopDown.ToString());
                }
                else
                {
                    SearchXML.AppendFormat("{0}", SearchForActivity_BottomUp.ToString());
                }

                // For ActivityLevel 3, SearchXML starts as one bottom-up block. The loop runs once
                // (i = 2), replacing $AL$ with a second bottom-up block, and the step below puts
                // the plan block in the last $AL$. In general, level N yields N-1 bottom-up
                // relationships ending in the plan relationship.
                for (int i = i_ActivityLevel - 1; i > 1; i--)
                {
                    SearchXML = SearchXML.Replace("$AL$", SearchForActivity_BottomUp.ToString());
                }
                // A level of 0 also takes the bottom-up branch above. Because neither replacement
                // then runs, its $AL$ marker is left in the request.
                if (ActivityLevel > 1)
                {
                    SearchXML = SearchXML.Replace("$AL$", SearchForActivity_TopDown.ToString());
                }


                SearchDownXML = new System.Text.StringBuilder();

                // Format slot {4} (the activity's own search fragment) is placed before slot {3}
                // (the nested relationships). The search asks for READ privilege with
                // authorization on.
                SearchDownXML.AppendFormat(@"<SEARCH>
                                                <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{5}'/>
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    {4}                                             
                                                    {3}
                                               </TARGETENTITY>
                                             </SEARCH>", CurrentLanguage, TenantName, UserID, SearchXML.ToString(), SearchForActivity, SessionID);
                // GetHierarchialData hands its XML back through strSearchResult. A non-null return
                // value is passed up to the caller with SearchResult set to null, and only a null
                // return releases the XML.
                returnValue = searchconfig.GetHierarchialData(SearchDownXML.ToString(), ref strSearchResult);
                if (returnValue != null)
                {
                    SearchResult = null;
                    return returnValue;
                }
                else
                {
                    SearchResult = strSearchResult;
                    return null;
                }
            }
            catch (Exception e)
            {
                // Rethrowing here means callers see every search or XML error unchanged. Nothing
                // is logged or converted.
                throw e;
            }

        }

        /// <summary>
        /// Turns the hierarchy search into one SOURCEENTITY: one block per activity level, numbered
        /// from ACTIVITYLEVEL + 1 downwards, followed by a plan block with LEVEL 1. It returns null
        /// when GetParentHierarchy returns a non-null value.
        /// </summary>
        public string GetParentHierarchy_SourceAttributesFormat(string ActivityID, ulong ActivityLevel, Dictionary<string, bool> BooleanFlags, Dictionary<string, string> StringData, string[] AccessRoleCol, string SearchForActivities, string SearchForPlan, string SearchForActivity)
        {
            System.Xml.XPath.XPathDocument ParentHierarchyXPathDoc = null;
            System.Xml.XPath.XPathNavigator SourceActivityNavigator = null;
            System.Xml.XPath.XPathNavigator ParentHierarchyNavigator = null;
            System.Xml.XPath.XPathNavigator NameNav = null;
            System.Xml.XPath.XPathNavigator MarketingActivityIDNav = null;
            System.Xml.XPath.XPathNavigator TempNav = null;
            System.Xml.XPath.XPathNavigator ActivityNav = null;
            System.Xml.XPath.XPathNavigator PlanNav = null;

            System.Text.StringBuilder UriBuilder = null;
            System.Text.StringBuilder LinkText = null;
            System.Text.StringBuilder ParentHierarchyXML = null;

            string strActivityLevel = "Parent Path";
            string strParentAttributes = null;

            System.Xml.XPath.XPathNavigator SourceEntityTitleNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityIDNav = null;
            System.Xml.XPath.XPathNavigator SourceEntityForumNav = null;
            uint ParentCount = 0;
            uint IncreasingActivityLevel = 0;
            int b_HasAccess = 0;
            ALSolutionCommon oSolutionCommmon = null;

            string returnValue = null;
            bool IsCompleteAccess = false;
            bool IsBMGroupAccess = false;

            try
            {
                // A non-null value means no hierarchy XML came back in strParentAttributes, so
                // there is nothing to format.
                returnValue = GetParentHierarchy(ActivityID, ActivityLevel, SearchForActivities, SearchForPlan, SearchForActivity, out strParentAttributes);
                if (returnValue != null)
                {
                    return null;
                }

                oSolutionCommmon = new ALSolutionCommon();


                ParentHierarchyXML = new System.Text.StringBuilder();

                UriBuilder = new System.Text.StringBuilder();
                LinkText = new System.Text.StringBuilder();

                // Complete access needs both COMPLETEACCESSREQUIRED and COMPLETEACCESS. Once set,
                // it grants access at every activity level that is checked, and at the plan.
                if (BooleanFlags.ContainsKey("COMPLETEACCESSREQUIRED") && BooleanFlags["COMPLETEACCESSREQUIRED"] && BooleanFlags.ContainsKey("COMPLETEACCESS") && BooleanFlags["COMPLETEACCESS"])
                {
                    b_HasAccess = 1;
                    IsCompleteAccess = true;
                }
                // BM group access needs three flags to be true. It only takes effect at activity
                // levels where CHECKBMACCESS is also true, and it is never applied to the plan
                // block.
                if (BooleanFlags.ContainsKey("BMGROUPACCESSREQUIRED") && BooleanFlags["BMGROUPACCESSREQUIRED"] && BooleanFlags.ContainsKey("BMGROUPACCESS") && BooleanFlags["BMGROUPACCESS"] && BooleanFlags.ContainsKey("SHOWALLBUDGETS") && BooleanFlags["SHOWALLBUDGETS"])
                {
                    IsBMGroupAccess = true;
                }

                // The root MARKETINGACTIVITY is the searched activity. Its ACTIVITYLEVEL must
                // exist and parse as an unsigned number, because it sets how many activity blocks
                // are written.
                ParentHierarchyXPathDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(strParentAttributes));
                ParentHierarchyNavigator = ParentHierarchyXPathDoc.CreateNavigator();
                ActivityNav = ParentHierarchyNavigator.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
                TempNav = ActivityNav.SelectSingleNode("ACTIVITYLEVEL");
                ParentCount = Convert.ToUInt32(TempNav.InnerXml);

                if (StringData.ContainsKey("SAVEDFOR"))
                {
                    ParentHierarchyXML.AppendFormat("<SOURCEENTITY SAVEDFOR='{0}'>", StringData["SAVEDFOR"]);
                }

                // The loop counts ParentCount down and moves one MARKETINGACTIVITY_HIERARCHY step
                // per pass. For ACTIVITYLEVEL 3 it writes LEVEL 4, 3 and 2 and moves twice, ending
                // on the level-1 activity whose plan is read afterwards. For 0 no activity block
                // is written and the plan is read from the root activity.
                for (SourceActivityNavigator = ActivityNav; ParentCount > 0; ParentCount--)
                {
                    b_HasAccess = 0;
                    IncreasingActivityLevel = ParentCount + 1;
                    NameNav = SourceActivityNavigator.SelectSingleNode("NAME");
                    MarketingActivityIDNav = SourceActivityNavigator.SelectSingleNode("MARKETINGACTIVITYID");

                    // && binds tighter than ||, so every level except the last is checked. The
                    // last (ParentCount 1) is checked only when CHECKFIRSTLEVELACCESS is true;
                    // otherwise it is always written with ACCESSALLOWED FALSE.
                    if (ParentCount != 1 || BooleanFlags.ContainsKey("CHECKFIRSTLEVELACCESS") && BooleanFlags["CHECKFIRSTLEVELACCESS"])
                    {
                        // The per-user role scan runs only when neither complete access nor BM
                        // group access with CHECKBMACCESS applies. In those two cases access is
                        // granted without looking at the roles.
                        if (!IsCompleteAccess && (!(IsBMGroupAccess && BooleanFlags.ContainsKey("CHECKBMACCESS") && BooleanFlags["CHECKBMACCESS"])))
                        {
                            foreach (string roleName in AccessRoleCol)
                            {
                                TempNav = SourceActivityNavigator.SelectSingleNode(roleName + "/USER[USERID='" + this.UserID + "']/USERID");
                                if (TempNav != null)
                                {
                                    b_HasAccess = 1;
                                }
                            }
                        }
                        else
                        {
                            b_HasAccess = 1;
                        }
                    }
                    // The two builders are reused on every pass, so they are emptied first.
                    // Otherwise each link would carry the previous level's query string.
                    UriBuilder.Remove(0, UriBuilder.Length);
                    LinkText.Remove(0, LinkText.Length);

                    ParentHierarchyXML.Append("<SOURCEATTRIBUTES_FOR_ACTIVITY>");
                    ParentHierarchyXML.AppendFormat("<SOURCEENTITYLABEL>{0}</SOURCEENTITYLABEL>", strActivityLevel);

                    // ParentCount is sent as ACTIVITYLEVEL, which assumes each hierarchy step is
                    // exactly one level up from the one before.
                    UriBuilder.AppendFormat("TenantName={0}&SessionID={1}&UserID={2}&Language={3}&MODE={4}&ACTIVITYLEVEL={5}&ACTIVITYID={6}", TenantName, SessionID, UserID, CurrentLanguage, "Edit", ParentCount.ToString(), MarketingActivityIDNav.InnerXml);

                    LinkText.AppendFormat("/{0}/StrategicPlanner/ASPX/{2}?Param={1}", this.TenantName, oSolutionCommmon.EncryptURL(UriBuilder.ToString()), StringData["ACTIVITYURL"]);

                    ParentHierarchyXML.AppendFormat("<SOURCEENTITYNAME><a href='{0}'>{1}</a></SOURCEENTITYNAME>", LinkText.ToString(), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(NameNav.Value));
                    ParentHierarchyXML.AppendFormat("<SOURCEENTITYID>{0}</SOURCEENTITYID>", MarketingActivityIDNav.InnerXml);
                    // The displayed LEVEL is shifted up by one so that LEVEL 1 stays free for the
                    // plan block written after the loop.
                    ParentHierarchyXML.AppendFormat("<LEVEL>{0}</LEVEL>", IncreasingActivityLevel.ToString());
                    // ACTIVITYTYPE is optional in the search result and is written only when
                    // present.
                    if (SourceActivityNavigator.SelectSingleNode("ACTIVITYTYPE") != null)
                    {
                        ParentHierarchyXML.Append("<ACTIVITYTYPE>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceActivityNavigator.SelectSingleNode("ACTIVITYTYPE").Value) + "</ACTIVITYTYPE>");
                    }

                    if (b_HasAccess == 1)
                    {
                        ParentHierarchyXML.AppendFormat("<ACCESSALLOWED>TRUE</ACCESSALLOWED>");
                        b_HasAccess = 0;
                    }
                    else
                    {
                        ParentHierarchyXML.AppendFormat("<ACCESSALLOWED>FALSE</ACCESSALLOWED>");
                    }

                    ParentHierarchyXML.Append("</SOURCEATTRIBUTES_FOR_ACTIVITY>");
                    // After the level-1 activity there is no further parent, so the navigator
                    // stays put. The plan is then read from that activity.
                    if (ParentCount != 1)
                    {
                        SourceActivityNavigator = SourceActivityNavigator.SelectSingleNode("MARKETINGACTIVITY_HIERARCHY/MARKETINGACTIVITY");
                    }
                }

                //business unit

                PlanNav = SourceActivityNavigator.SelectSingleNode("MARKETING_ACTIVITIES_FOR_PLAN/PLAN");

                // PlanNav and its TITLE, PLANID and FORUMID nodes are dereferenced without checks,
                // so the search result must contain them.
                SourceEntityTitleNav = PlanNav.SelectSingleNode("TITLE");
                SourceEntityIDNav = PlanNav.SelectSingleNode("PLANID");
                SourceEntityForumNav = PlanNav.SelectSingleNode("PLAN_FORUM/FORUM/FORUMID");

                // On the plan only complete access or a direct role entry grants access.
                // b_HasAccess is 0 here after the loop, because every pass resets it.
                if (IsCompleteAccess)
                {
                    b_HasAccess = 1;
                }
                else
                {
                    foreach (string roleName in AccessRoleCol)
                    {
                        TempNav = PlanNav.SelectSingleNode(roleName + "/USER[USERID='" + this.UserID + "']/USERID");
                        if (TempNav != null)
                        {
                            b_HasAccess = 1;
                        }
                    }
                }
                System.Xml.XPath.XPathNavigator SourceEntityBUNav = null;
                System.Xml.XPath.XPathNavigator SourceEntityBUIDNav = null;
                System.Xml.XPath.XPathNavigator FiscalYearNav = null;
                SourceEntityBUNav = PlanNav.SelectSingleNode("BUSINESSUNIT_FOR_PLAN/BUSINESSUNIT/NAME");
                SourceEntityBUIDNav = PlanNav.SelectSingleNode("BUSINESSUNIT_FOR_PLAN/BUSINESSUNIT/BUSINESSUNITID");
                // FISCALYEAR appears only in this method's plan block, not in the one built by
                // GetParentEntity_SourceXML.
                FiscalYearNav = PlanNav.SelectSingleNode("FISCALYEAR");

                UriBuilder.Remove(0, UriBuilder.Length);
                LinkText.Remove(0, LinkText.Length);

                UriBuilder.AppendFormat("TenantName={0}&SessionID={1}&UserID={2}&Language={3}&MODE={4}&PLANID={5}", TenantName, SessionID, UserID, CurrentLanguage, "Edit", SourceEntityIDNav.InnerXml);
                // The plan link uses the page named by STARTURL, while activity links above use
                // ACTIVITYURL. Both keys must be present in StringData, or the indexer throws.
                LinkText.AppendFormat("/{0}/StrategicPlanner/ASPX/{2}?Param={1}", this.TenantName, oSolutionCommmon.EncryptURL(UriBuilder.ToString()), StringData["STARTURL"]);


                ParentHierarchyXML.Append("<SOURCEATTRIBUTES_FOR_ACTIVITY>");
                ParentHierarchyXML.AppendFormat("<SOURCEENTITYLABEL>{0}</SOURCEENTITYLABEL>", "Parent Path");
                ParentHierarchyXML.AppendFormat("<SOURCEENTITYNAME><a href='{0}'>{1}</a></SOURCEENTITYNAME>", LinkText.ToString(), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceEntityTitleNav.Value));
                ParentHierarchyXML.AppendFormat("<SOURCEENTITYID>{0}</SOURCEENTITYID>", SourceEntityIDNav.InnerXml);
                ParentHierarchyXML.Append("<LEVEL>1</LEVEL>");
                ParentHierarchyXML.Append("<FISCALYEAR>" + FiscalYearNav.Value + "</FISCALYEAR>");

                ParentHierarchyXML.AppendFormat("<FORUMID>{0}</FORUMID>", SourceEntityForumNav.InnerXml);

                if (b_HasAccess == 1)
                {
                    ParentHierarchyXML.AppendFormat("<ACCESSALLOWED>TRUE</ACCESSALLOWED>");
                    b_HasAccess = 0;
                }
                else
                {
                    ParentHierarchyXML.AppendFormat("<ACCESSALLOWED>FALSE</ACCESSALLOWED>");
                }


                ParentHierarchyXML.AppendFormat("<PARENTBUISNESSUNIT>{0}</PARENTBUISNESSUNIT>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(SourceEntityBUNav.Value));
                ParentHierarchyXML.AppendFormat("<PARENTBUSINESSUNITID>{0}</PARENTBUSINESSUNITID>", SourceEntityBUIDNav.InnerXml);
                ParentHierarchyXML.Append("</SOURCEATTRIBUTES_FOR_ACTIVITY>");
                ParentHierarchyXML.Append("</SOURCEENTITY>");

                return ParentHierarchyXML.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Shows or hides the activity-type field in a form definition by setting its FieldVisible
        /// attribute. The updated XML is returned through the same ref string.
        /// </summary>
        public void HideActivityTypeSelection(ref string FormInputXML, bool HideField)
        {
            System.Xml.XmlDocument XmlDoc = null;
            System.Xml.XmlElement Field = null;

            try
            {
                XmlDoc = new System.Xml.XmlDocument();
                XmlDoc.LoadXml(FormInputXML);

                // Only a Field element that is a direct child of the document element is matched.
                Field = (System.Xml.XmlElement)XmlDoc.DocumentElement.SelectSingleNode("Field[@Name='MARKETINGACTIVITY_ACTIVITYTYPE']");

                if (Field != null)
                {
                    if (HideField)
                    {
                        Field.SetAttribute("FieldVisible", "false");
                    }
                    else
                    {
                        Field.SetAttribute("FieldVisible", "true");
                    }
                }

                // The document is written back even when the field is absent, so the caller always
                // receives re-serialised XML.
                FormInputXML = XmlDoc.InnerXml;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Passes the activity XML and objective count straight to the planner service. Both ref
        /// values come back as the service leaves them.
        /// </summary>
        public string CheckChildsObjectives(ref string MarketingActivityXML, ref int i_ObjectiveCount, string ParentEntity)
        {
            string returnValue = null;
            try
            {
                // The timeout is assigned on every call because the proxy is shared with
                // UpdateMarketingActivityForObjectives.
                PlannerServiceObj.Timeout = 90000000;
                returnValue = PlannerServiceObj.CheckChildsObjectives(ref MarketingActivityXML, ref i_ObjectiveCount,ParentEntity);
                return returnValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Thin pass-through to the planner service. The activity XML and objective info are
        /// updated in place through the ref parameters.
        /// </summary>
        public string UpdateMarketingActivityForObjectives(ref string MarketingActivityXML, ref string ObjectiveInfo, string ParentEntity)
        {
            string returnValue = null;
            try
            {
                PlannerServiceObj.Timeout = 90000000;
                returnValue = PlannerServiceObj.UpdateMarketingActivityForObjectives(ref MarketingActivityXML, ref ObjectiveInfo, ParentEntity);
                return returnValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Adjusts the caller's date parts to the fiscal-year start defined in the solution
        /// configuration. When FISCALYEARREQUIRED is missing or not YES, all three values are left
        /// unchanged.
        /// </summary>
        public void GetFiscalYearStartDate(ref int Day, ref int Month, ref int Year)
        {
            System.Xml.XPath.XPathDocument doc = null;
            System.Xml.XPath.XPathNavigator configNav = null;
            string SolConfigFilePath = null;

            System.Xml.XPath.XPathNavigator NavForFiscalYear = null;
            System.Xml.XPath.XPathNavigator NavForFiscalMonth = null;
            System.Xml.XPath.XPathNavigator NavForFiscalReduction = null;
            
            // This reads the configuration for this.SolutionName through the base facade.
            // CheckAcessForPlan instead names StrategicPlanner explicitly.
            SolConfigFilePath = base.GetConfigurationXMLPath(this.SolutionName,"", "SolutionConfiguration"); 
            doc = new System.Xml.XPath.XPathDocument(SolConfigFilePath);
            configNav = doc.CreateNavigator();

            NavForFiscalYear = configNav.SelectSingleNode("/SolutionConfiguration/FISCALYEARREQUIRED");
            if (NavForFiscalYear != null && NavForFiscalYear.Value.ToUpper().Equals("YES"))
            {
                NavForFiscalMonth = configNav.SelectSingleNode("/SolutionConfiguration/FISCALMONTH");
                NavForFiscalReduction = configNav.SelectSingleNode("/SolutionConfiguration/FISCALMONTHFORPREVIOUSYEAR");
                // The year is moved back only when the fiscal year starts in a month other than
                // January and the start month belongs to the previous year. For example,
                // FISCALMONTH APRIL with FISCALMONTHFORPREVIOUSYEAR YES turns a Year of Y into
                // Y-1.
                if (NavForFiscalReduction != null && NavForFiscalReduction.Value.ToUpper().Equals("YES") && NavForFiscalMonth!=null && !NavForFiscalMonth.Value.ToUpper().Equals("JANUARY"))
                {
                    Year = Year - 1;
                }
                // FISCALMONTH must exist once FISCALYEARREQUIRED is YES, because its value is read
                // here without a null check.
                Month = GetMonthNumeric(NavForFiscalMonth.Value);
                Day = 1;
            }
        }
        /// <summary>
        /// This function uses the Keyname, gets the data xml from the cache
        /// checks whether an element of the cache is present or not and does
        /// the operation ( currently only as replace or append ) according to
        /// the operation specified.
        /// All individual facades can call this function to get statically defiened
        /// xml fragments so that there is no need to cache full xml at start
        /// of solutions
        /// </summary>
        public void SyncCache(string KeyName, string DataPath, SPCacheOperations OperationType, ref string DataToCache)
        {

            string cacheddata = null;
            System.Xml.XmlDocument xd = null;
            System.Xml.XPath.XPathNavigator xpNav = null;
            System.Xml.XPath.XPathNavigator path = null;
            System.Collections.Generic.Stack<String> NodeStack = null;
            string[] Separator = new string[] { "/" };
            string CurrentPath = null;
            string node = null;
            string[] pathtouse = null;
            // The cached string is read once, and every branch below works from this copy.
            cacheddata = Welbeza.ALPersistentCache.Get(TenantName, SessionID, KeyName);
            // For Get, DataPath is ignored and the raw cached text, possibly null, is returned
            // unchanged.
            if (OperationType == SPCacheOperations.Get)
            {
                DataToCache = cacheddata;
                return;
            }
            if (!string.IsNullOrEmpty(cacheddata))
            {
                xd = new System.Xml.XmlDocument();
                xd.LoadXml(cacheddata);

                xpNav = xd.CreateNavigator();
                // DataPath is an XPath evaluated on the whole cached document.
                path = xpNav.SelectSingleNode(DataPath);
                if(path==null)
                {
                    CurrentPath = DataPath;
                    NodeStack = new System.Collections.Generic.Stack<string>();
                    // The loop strips the last path segment until an existing ancestor is found.
                    // For "/ROOT/A/B" with only ROOT present, it pushes B, then A, and stops at
                    // "/ROOT". The document element must exist, or the loop ends with no node to
                    // append under.
                    while (!string.IsNullOrEmpty(CurrentPath) && path == null)
                    {
                        node = CurrentPath.Substring(CurrentPath.LastIndexOf("/") + 1);
                        CurrentPath = CurrentPath.Substring(0, CurrentPath.LastIndexOf("/"));
                        NodeStack.Push(node);
                        path = xpNav.SelectSingleNode(CurrentPath);
                    }
                    // Popping restores top-down order, so A is created under ROOT before B under
                    // A. Each new element becomes the parent for the next.
                    while(NodeStack.Count>0)
                    {
                        node = NodeStack.Pop();
                        path.AppendChild("<" + node + "/>");
                        path = path.SelectSingleNode(node);
                    }
                }
                // OverWrite replaces the node's children with DataToCache. Append adds DataToCache
                // as a parsed fragment after the existing children, so in both cases it must be
                // well-formed XML.
                if (path != null)
                {
                    switch (OperationType)
                    {
                        case SPCacheOperations.OverWrite:
                            path.InnerXml = DataToCache;
                            break;
                        case SPCacheOperations.Append:
                            path.AppendChild(DataToCache);
                            break;
                    }
                }
                // DataToCache now holds the whole updated document, and that is what is stored and
                // returned to the caller.
                DataToCache = xd.OuterXml;
            }
            else
            {
                // With nothing cached, the path segments become nested elements around the data,
                // whatever the operation type. For "ROOT/A" the text becomes
                // "<ROOT><A>data</A></ROOT>". An empty path stores the data unchanged.
                pathtouse = DataPath.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
                cacheddata = "$PLACEHOLDER$";
                foreach (string element in pathtouse)
                {
                    cacheddata = cacheddata.Replace("$PLACEHOLDER$", "<" + element + ">$PLACEHOLDER$</" + element + ">");
                }
                DataToCache = cacheddata.Replace("$PLACEHOLDER$", DataToCache);
            }
            // Every non-Get call stores the result under KeyName for this tenant and session,
            // replacing any earlier text.
            Welbeza.ALPersistentCache.Add(TenantName, SessionID, KeyName, DataToCache);
           
        }
        /// <summary>
        /// This function checks the access to plan.
        /// if the user is plan creator or author then it doesnot does any thing
        /// else checks for group access. if the RO xml is cached it uses the cached version
        /// else it ranslates into server search
        /// </summary>
        public void CheckAcessForPlan(string PlanID, string SuppliedUserID, string[] UserRelationshipList, string[] GroupRelationshipList, ref System.Collections.Generic.List<string> AccessRoles)
        {
            string ROxml = null;
            // This key must match the one used when the search result is cached further down.
            string planroCachekey = string.Concat("PlanRO_", PlanID);
            string ROPath = null;
            System.Text.StringBuilder ROXmlbuilder = null;
            string solconfigpath = null;
            System.Xml.XPath.XPathDocument solconfigdoc = null;
            System.Xml.XPath.XPathNavigator solconfignav = null;
            System.Xml.XPath.XPathNavigator node = null;
            bool CacheNotPresent = true;

            System.Text.StringBuilder GroupFilterList = null;
            System.Text.StringBuilder UserFilterList = null;
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration s_Config = null;
            string searchResult = null;
            System.Xml.XPath.XPathDocument ResultXml = null;
            System.Xml.XPath.XPathNavigator ResultnavRoot = null;
            System.Xml.XPath.XPathNavigator ResultnavSub = null;

            System.Text.StringBuilder GroupIDSB = null;
            System.Xml.XPath.XPathNodeIterator itr = null;
            string SourceAuthorPartialAccess = string.Empty;
            string LimitGroupProfileData = string.Empty;
            bool UserRole = true;
            bool CompleteAccess = false;

            // The caller's list is replaced, so any roles it held before the call are lost.
            AccessRoles = new List<string>();

            GroupFilterList = new System.Text.StringBuilder(500);
            UserFilterList = new System.Text.StringBuilder(500);
            
            // ROPath is null, which SyncCache ignores for Get.
            SyncCache(planroCachekey, ROPath, SPCacheOperations.Get, ref ROxml);
            // Without cached plan data, group and user filters are built and the server search
            // below always runs.
            if (string.IsNullOrEmpty(ROxml))
            {
                GetGroupFilters(SuppliedUserID, GroupRelationshipList, GroupFilterList);
                GetUserFilters(SuppliedUserID, UserRelationshipList, UserFilterList);
            }
            else
            {
                CacheNotPresent = false;
                ResultXml = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(ROxml));
                ResultnavRoot = ResultXml.CreateNavigator();
                ResultnavSub = ResultnavRoot.SelectSingleNode("PLANCOLLECTION/PLAN");
                GetUserAccessRoles(SuppliedUserID, ResultnavSub, UserRelationshipList, ref AccessRoles);
                // Creators and authors found in the cached data skip the server search. Other
                // users get filters built and a fresh search.
                if (!AccessRoles.Contains("PLAN_AUTHORS") && !AccessRoles.Contains("PLAN_CREATOR"))
                {
                    GetGroupFilters(SuppliedUserID, GroupRelationshipList, GroupFilterList);
                    GetUserFilters(SuppliedUserID, UserRelationshipList, UserFilterList);
                    UserRole = true;
                }
                else
                {
                    UserRole = false;
                }
            }

            if (UserRole)
            {
                ROXmlbuilder = new StringBuilder(1500);
                // PlanID is escaped before being placed in the request. The group and user filter
                // fragments are inserted as built, and authorization is turned off for this
                // search.
                ROXmlbuilder.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>PLAN</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>PLANID</FIELDNAME>
                                                            <ALIAS>PLANID</ALIAS>
                                                        </EXPRESSION>	                                                        		                                            
                                                    </SELECTLIST>                                                          
                                                    <FILTERLIST>			                                            
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>PLANID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                            
                                                        </FILTER>
                                                    </FILTERLIST>  
                                                    {5}
                                                    {6}                                                                                                           
                                               </TARGETENTITY>
                                             </SEARCH>"
                                            , CurrentLanguage, TenantName, UserID, SessionID, System.Security.SecurityElement.Escape(PlanID), GroupFilterList.ToString(), UserFilterList.ToString());

                s_Config = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(this.SessionID, UserID, TenantName, CurrentLanguage);

                // As in GetParentHierarchy, a null return means searchResult holds the plan XML.
                // Roles are then collected from both user and group relationships.
                ROxml = s_Config.GetHierarchialData(ROXmlbuilder.ToString(), ref searchResult);
                if (ROxml == null)
                {
                    ResultXml = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(searchResult));
                    ResultnavRoot = ResultXml.CreateNavigator();
                    ResultnavSub = ResultnavRoot.SelectSingleNode("PLANCOLLECTION/PLAN");
                    GetUserAccessRoles(SuppliedUserID, ResultnavSub, UserRelationshipList, ref AccessRoles);
                    GetGroupAccessRoles(SuppliedUserID, ResultnavSub, GroupRelationshipList, ref AccessRoles);

                    // The raw result is cached only when nothing was cached before. The empty path
                    // stores it verbatim under the same key read above.
                    if (CacheNotPresent)
                    {
                        SyncCache("PlanRO_" + PlanID, "", SPCacheOperations.OverWrite, ref searchResult);
                    }
                }
            }
            // The configuration is located by tenant and the fixed StrategicPlanner solution name.
            solconfigpath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, "StrategicPlanner", "", "Solutionconfiguration");
            solconfigdoc = new System.Xml.XPath.XPathDocument(solconfigpath);
            solconfignav = solconfigdoc.CreateNavigator();
            solconfignav = solconfignav.SelectSingleNode("SolutionConfiguration");

            // An author, either directly or through a group, who is not the creator gets
            // complete-access treatment only when PLANAUTHORACCESS is PARTIAL. A user with none of
            // the three roles always gets it, and a creator never does.
            if ((AccessRoles.Contains("PLAN_AUTHORS") || AccessRoles.Contains("PLAN_AUTHOR_GROUP")) && AccessRoles.Contains("PLAN_CREATOR") == false)
            {
                node = solconfignav.SelectSingleNode("PLANAUTHORACCESS");
                if (node != null)
                {
                    SourceAuthorPartialAccess = node.Value;
                }
                if (SourceAuthorPartialAccess.ToUpper().Equals("PARTIAL"))
                {
                    CompleteAccess = true;
                }
            }
            else if (AccessRoles.Contains("PLAN_AUTHORS") == false && AccessRoles.Contains("PLAN_AUTHOR_GROUP") == false && AccessRoles.Contains("PLAN_CREATOR") == false)
            {
                CompleteAccess = true;
            }
            if (CompleteAccess)
            {
                // Complete-access groups are applied only when COMPLELETEACCESSREQUIRED reads
                // TRUE, compared case-insensitively. A missing node leaves an empty string and
                // skips this step.
                node = solconfignav.SelectSingleNode("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");
                if (node != null)
                {
                    LimitGroupProfileData = node.Value;
                }
                if (LimitGroupProfileData.ToUpper().Equals("TRUE"))
                {
                    itr = solconfignav.Select("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST/FilterCollection/RestrictedGroupList/GROUPID");
                    GroupIDSB = new StringBuilder(500);
                    // The configured group IDs are collected first and then checked against the
                    // user. CheckForCompleteAccessGroup may add to AccessRoles.
                    GetCompleteAccessGropuList(itr, GroupIDSB);
                    CheckForCompleteAccessGroup(GroupIDSB, SuppliedUserID, ref AccessRoles);
                }

            }

        }

        /// <summary>
        /// Returns the configured complete-access group IDs as built by GetCompleteAccessGropuList.
        /// It returns an empty string when the feature is off or its setting is missing.
        /// </summary>
        public string GetCompleteAccessGroupsList()
        {
            System.Xml.XPath.XPathNavigator node = null;
            System.Xml.XPath.XPathNavigator node1 = null;
            string LimitGroupProfileData = "";
            System.Xml.XPath.XPathNodeIterator itr = null;
            System.Text.StringBuilder GroupIDSB = new StringBuilder();

            // The navigator from GetSolutionConfigNav is expected to have SolutionConfiguration as
            // its top element. The selection below depends on it.
            node = GetSolutionConfigNav();
            node = node.SelectSingleNode("SolutionConfiguration");
            node1 = node.SelectSingleNode("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");
            if (node1 != null)
            {
                LimitGroupProfileData = node1.Value;
            }
            if (LimitGroupProfileData.ToUpper().Equals("TRUE"))
            {
                itr = node.Select("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST/FilterCollection/RestrictedGroupList/GROUPID");
                GetCompleteAccessGropuList(itr, GroupIDSB);
            }
            // When COMPLELETEACCESSREQUIRED is not TRUE, the builder is never filled, so an empty
            // string is returned rather than null.
            return GroupIDSB.ToString();
        }

    }
}
