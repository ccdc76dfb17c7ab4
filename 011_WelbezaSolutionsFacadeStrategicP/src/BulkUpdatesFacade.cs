/*
 * Wraps the strategic planner web service for bulk updates of plans and marketing activities, and
 * adds local checks and bookkeeping around it. Feature switches come from the tenant's solution
 * configuration file. Lock status and lock details come from hierarchical searches built as XML
 * strings, and lock messages are assembled from localized resources. ValidateAndApplyBulkChanges
 * starts a worker thread that validates a sandbox and, when no problems are found, applies it
 * through the service. Each stage is serialized to a per-sandbox status file in the session temp
 * folder, which GetStatus reads back, so callers poll rather than wait; a per-user list of sandbox
 * IDs is kept in the same folder.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
using System.Security;
using System.Security.Policy;
using System.Security.Principal;
using System.Reflection;
using System.Globalization;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;
using Welbeza.ALSandbox;

using System.IO;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Each instance carries one session's values (session, user, tenant and language from
    /// BaseFacade) and one service proxy bound to them. The worker thread started by
    /// ValidateAndApplyBulkChanges runs on this same instance and reads those members and objWinID.
    /// </summary>
    public class BulkUpdatesFacade : BaseFacade
    {

        #region Declaration
        /// <summary>
        /// Service proxy created once in the constructor and shared by every call on this instance.
        /// A Timeout set by one method stays in force for later calls that do not set their own,
        /// such as AbortBulkUpdates and UnlockUserSandboxInstances.
        /// </summary>
        ALStrategicPlannerWS PlannerServiceObj = null;
        /// <summary>
        /// Header holding the numeric session and user IDs plus tenant and language. It is attached
        /// to the proxy once, so it accompanies every service call made through that proxy.
        /// </summary>
        ALServiceHeader RequestHeader = null;
        /// <summary>
        /// Endpoint looked up by service name at construction. When the lookup yields null, the
        /// proxy keeps the URL it already had.
        /// </summary>
        string PlannerWSURL = null;
        /// <summary>
        /// Windows identity of the thread that called ValidateAndApplyBulkChanges. It is captured
        /// there so that PerformOperations, running on its own thread, can impersonate it before
        /// writing files and calling services.
        /// </summary>
        private WindowsIdentity objWinID;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SessionID">SessionID</param>
        /// <param name="UserID">UserID</param>
        /// <param name="TenantName">TenantName</param>
        /// <param name="CurrentLanguage">CurrentLanguage</param>
        public BulkUpdatesFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // SolutionName is later handed to the BudgetForecastSandbox created in
            // PerformOperations.
            SolutionName = "StrategicPlanner";
            RequestHeader = new ALServiceHeader();
            // Both IDs must be decimal text that fits a ulong. A negative or too-large value makes
            // Convert.ToUInt64 throw OverflowException, and non-numeric text throws
            // FormatException, so construction fails before any service call; a null string
            // converts to 0.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            // create strategic planner webservice object
            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");
            PlannerServiceObj = new ALStrategicPlannerWS();
            // Without a configured URL the assignment is skipped and the proxy's own default
            // endpoint is used.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url = PlannerWSURL;
            }
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// This will Build the maketing activities based on the Configuration data.
        /// </summary>
        /// <param name="ConfigurationXML"></param>
        /// <param name="ParamXML"></param>
        /// <param name="SandboxXML"></param>
        /// <returns></returns>
        public string EditBottomUpForPlan(string ConfigurationXML, string ParamXML, out string SandboxXML)
        {
            
            String strResult = null;
            // An out parameter must be assigned before it can be passed by ref, so it starts
            // empty. The service then replaces it with the sandbox XML it built, and the caller
            // receives that value alongside the returned result string.
            SandboxXML = "";
            try
            {   
                // The timeout is set on the shared proxy and remains in force for any later call
                // on this instance that does not set its own.
                PlannerServiceObj.Timeout = 2400000; // 40 Minutes
                strResult = PlannerServiceObj.EditBottomUpForPlan(ConfigurationXML, ParamXML, ref SandboxXML);
                return strResult;
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout or a fault raised by the service, propagates to
                // the caller; nothing is logged or translated here.
                throw (ex);
            }
        }

        /// <summary>
        /// Abort the Bulk Update process
        /// </summary>
        /// <returns></returns>
        public string AbortBulkUpdates(string SandboxXML)
        {
            String strResult = null;
            try
            {
                // Passes the sandbox XML straight through to the service and hands back its result
                // unchanged. No timeout is set here, so the proxy uses its default or whatever
                // value an earlier call on this instance left.
                strResult = PlannerServiceObj.AbortBulkUpdates(SandboxXML);
                return strResult;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Check wether the Confuration has a BUDGETANDFORECASTREALLOCATION section with value as TRUE
        /// </summary>
        /// <returns></returns>
        public bool IsBudgetAndForecastReallocationConfigured()
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_ConfigurationRootNode = null;
            XPathNavigator xpNav_ConfigurationValueForBudgetAndForecastReallocation = null;
            string strConfigurationValueForBudgetAndForecastReallocation = null;
            string ConfigurationFilePath = null;

            // The configuration file is located per tenant and read from disk on every call.
            // Nothing is cached, so an edited file takes effect at the next check; a missing or
            // malformed file makes the XPathDocument constructor throw to the caller.
            ConfigurationFilePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner",
                                                                      "", "SolutionConfiguration");

            xpDoc = new XPathDocument(ConfigurationFilePath);
            xpNav_ConfigurationRootNode = xpDoc.CreateNavigator();
            // The path is relative to the document root, so the root element must be
            // SolutionConfiguration with BULKUPDATES directly beneath it. If several matching
            // nodes exist, only the first in document order is read.
            xpNav_ConfigurationValueForBudgetAndForecastReallocation = xpNav_ConfigurationRootNode.SelectSingleNode("SolutionConfiguration/BULKUPDATES/BUDGETANDFORECASTREALLOCATION");
            if (xpNav_ConfigurationValueForBudgetAndForecastReallocation != null)
            {
                // InnerXml is upper-cased so 'true', 'True' and 'TRUE' all match. Surrounding
                // whitespace or child markup is kept, so ' true ' would not match.
                strConfigurationValueForBudgetAndForecastReallocation = xpNav_ConfigurationValueForBudgetAndForecastReallocation.InnerXml.ToUpper();
            }
            // A missing node leaves the string null and the method returns false, so an absent
            // setting means the feature is off.
            if (strConfigurationValueForBudgetAndForecastReallocation != null && strConfigurationValueForBudgetAndForecastReallocation.Equals("TRUE"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same lookup as IsBudgetAndForecastReallocationConfigured, but for the MULTIYEARMA
        /// element under BULKUPDATES. It re-reads the tenant's configuration file on every call and
        /// returns true only when the element's text is TRUE in any letter case. It returns false
        /// when the element is missing or holds anything else.
        /// </summary>
        public bool IsMultiYearConfigured()
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_ConfigurationRootNode = null;
            XPathNavigator xpNav_ConfigurationValueForMultiYearConfigured = null;
            string strConfigurationValueForMultiYearConfigured = null;
            string ConfigurationFilePath = null;

            ConfigurationFilePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner",
                                                                      "", "SolutionConfiguration");

            xpDoc = new XPathDocument(ConfigurationFilePath);
            xpNav_ConfigurationRootNode = xpDoc.CreateNavigator();
            // If the element appears more than once, only the first occurrence in document order
            // decides the result.
            xpNav_ConfigurationValueForMultiYearConfigured = xpNav_ConfigurationRootNode.SelectSingleNode("SolutionConfiguration/BULKUPDATES/MULTIYEARMA");
            if (xpNav_ConfigurationValueForMultiYearConfigured != null)
            {
                strConfigurationValueForMultiYearConfigured = xpNav_ConfigurationValueForMultiYearConfigured.InnerXml.ToUpper();
            }
            if (strConfigurationValueForMultiYearConfigured != null && strConfigurationValueForMultiYearConfigured.Equals("TRUE"))
                return true;
            else
                return false;


        }
        /// <summary>
        /// This method searches for the PalnLocked flag for the given Plan ID and Returns true if it is locked.
        /// </summary>
        /// <returns></returns>
        public bool IsPlanLocked(string str_ID, string str_Type, bool FlagForGenerateError, ref string str_ErrorMessage)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_ConfigurationRootNode = null;
            XPathNavigator xpNav_ConfigurationValueForDataProModelCurrency = null;
            string strSearchXML = null;
            string strResult = null;
            bool bSandboxLocked = false;
            SearchConfiguration objSearch = null;
            // One search object serves both branches. It is built before the switch even for a
            // type matching neither case; in that case no search runs and the method returns
            // false.
            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // The type is upper-cased, so 'plan' and 'Plan' both select the PLAN branch. A null
            // type throws NullReferenceException here.
            switch (str_Type.ToUpper())
            {
                case "PLAN":
                    // The lock check asks only for BULKUPDATESFLAG of the plan with this ID. The
                    // fuller query with sandbox and user details runs later, and only when an
                    // error message is wanted.
                    strSearchXML = CreateSandboxCheckXML_Plan(str_ID);
                    // The search's return value is not examined; only the result XML in strResult
                    // is parsed. If the search leaves strResult null, the StringReader constructor
                    // throws ArgumentNullException.
                    objSearch.GetHierarchialData(strSearchXML, ref strResult);
                    xpDoc = new XPathDocument(new StringReader(strResult));
                    xpNav_ConfigurationRootNode = xpDoc.CreateNavigator();
                    // With no matching plan, or a plan without the flag, the node is null and the
                    // plan counts as unlocked.
                    xpNav_ConfigurationValueForDataProModelCurrency = xpNav_ConfigurationRootNode.SelectSingleNode("PLANCOLLECTION/PLAN/BULKUPDATESFLAG");
                    if (xpNav_ConfigurationValueForDataProModelCurrency != null)
                    {
                        // Only the exact text '1' means locked; '0', 'true' or an empty element
                        // all count as unlocked.
                        if (xpNav_ConfigurationValueForDataProModelCurrency.InnerXml.Equals("1"))
                        {
                            bSandboxLocked = true;
                        }
                        else
                        {
                            bSandboxLocked = false;
                        }
                    }
                    // The message is prepared only when the caller asked for it and the plan is
                    // locked. Otherwise str_ErrorMessage is left exactly as passed in.
                    if (FlagForGenerateError && bSandboxLocked)
                    {
                        // Runs a second, larger search for the same plan to collect sandbox type,
                        // creator, creation time and delegate for the message.
                        PrepareErrorMessageForLockPlan(str_ID, ref str_ErrorMessage);
                    }
                    break;

                case "ACTIVITY":
                    // For an activity the search still targets PLAN, matching any plan linked to
                    // the activity through either of two relationships. The flag read is therefore
                    // that of the plan holding the activity, and when several plans match only the
                    // first PLAN element is consulted.
                    strSearchXML = CreateSandboxCheckXML_Activity(str_ID);
                    objSearch.GetHierarchialData(strSearchXML, ref strResult);
                    xpDoc = new XPathDocument(new StringReader(strResult));
                    xpNav_ConfigurationRootNode = xpDoc.CreateNavigator();
                    xpNav_ConfigurationValueForDataProModelCurrency = xpNav_ConfigurationRootNode.SelectSingleNode("PLANCOLLECTION/PLAN/BULKUPDATESFLAG");
                    if (xpNav_ConfigurationValueForDataProModelCurrency != null)
                    {
                        if (xpNav_ConfigurationValueForDataProModelCurrency.InnerXml.Equals("1"))
                        {
                            bSandboxLocked = true;
                        }
                        else
                        {
                            bSandboxLocked = false;
                        }
                    }
                    // Same rule as the plan branch: a message is produced only for a locked result
                    // when errors were requested.
                    if (FlagForGenerateError)
                    {
                        if (bSandboxLocked)
                        {
                            PrepareErrorMessageForLockActivity(str_ID, ref str_ErrorMessage);
                        }
                    }
                    break;

            }
            // Returns the lock state only; the message, when produced, travels back through the
            // ref parameter. A locked result does not guarantee a non-null message, because
            // CreateLockedErrorMessage can return null.
            return bSandboxLocked;
        }


        /// <summary>
        /// This method searches for the PalnLocked flag for the given Plan ID and Returns true if it is locked.
        /// </summary>
        /// <returns></returns>
        public bool IsPlanLocked(string str_ID, string str_Type, ref string str_ErrorMessage)
        {

            // Convenience form that always asks for the error message, so a locked result comes
            // with a message whenever one can be built.
            return IsPlanLocked(str_ID, str_Type, true, ref str_ErrorMessage);
        }

        /// <summary>
        /// This method prepares the Error Message for Locked Activity
        /// </summary>
        /// <param name="str_ID"></param>
        /// <param name="str_ErrorMessage"></param>
        private void PrepareErrorMessageForLockActivity(string str_ID, ref string str_ErrorMessage)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_PlanSandboxType = null;
            XPathNavigator xpNav_PlanSandboxCreator = null;
            XPathNavigator xpNav_PlanSandboxCreatDate = null;
            XPathNavigator xpNav_PlanBudgetDelegate = null;
            String strPlanSandboxType = null;
            String strPlanCreator = null;
            String strPlanCeationDate = null;
            String strPlanBudgetDelegate = null;
            String strSearchXML = null;
            String strResult = null;
            XPathNavigator xpNav_Document = null;
            SearchConfiguration objSearch = null;
            String ret = null;

            #region Creating Search XML
            // Uses the detailed activity query, which returns the plan together with its draft
            // sandbox, the sandbox delegate and the plan creator. The XPaths below depend on the
            // relationship names and aliases in that query.
            strSearchXML = CreateSearchXML_Activity(str_ID);
            #endregion Creating Search XML
            #region Creating Search Object
            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            #endregion Creating Search Object
            #region Getting Plan Details
            // A null return from GetHierarchialData counts as success. Any other value, including
            // an empty string, skips parsing and leaves str_ErrorMessage unchanged.
            ret = objSearch.GetHierarchialData(strSearchXML, ref strResult);

            if (ret == null)
            {
                xpDoc = new XPathDocument(new StringReader(strResult));
                xpNav_Document = xpDoc.CreateNavigator();
                #region Getting Plan Locking reason
                // SANDBOXTYPE decides which localized message is chosen. If it is missing, the
                // message builder returns null.
                xpNav_PlanSandboxType = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/SANDBOXTYPE");
                if (xpNav_PlanSandboxType != null)
                {
                    strPlanSandboxType = xpNav_PlanSandboxType.InnerXml;
                }

                #endregion Getting Plan Locking reason
                #region Getting Plan Creator
                xpNav_PlanSandboxCreator = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_CREATOR/USER");
                if (xpNav_PlanSandboxCreator != null)
                {
                    // The whole USER element, not just its text, is handed to FormatUserName,
                    // which works from the user fields selected in the query.
                    strPlanCreator = ALCommon.FormatUserName(xpNav_PlanSandboxCreator.OuterXml, TenantName, CurrentLanguage);
                }
                #endregion Getting Plan Creator
                #region Getting Plan CreateDate
                xpNav_PlanSandboxCreatDate = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/CREATIONTIME");
                if (xpNav_PlanSandboxCreatDate != null)
                {
                    // CREATIONTIME holds separate DAY, MONTH, YEAR, HOUR, MINUTE and SECOND
                    // children. GetStringDateTime rebuilds a DateTime from them and formats it for
                    // the tenant's culture.
                    strPlanCeationDate = GetStringDateTime(xpNav_PlanSandboxCreatDate);
                }
                #endregion Getting Plan CreateDate
                #region Getting Plan Budget Delegate
                // The delegate sits one relationship deeper, under the sandbox. A plan with no
                // draft sandbox therefore yields no delegate and an empty BUDGETDELEGATE token.
                xpNav_PlanBudgetDelegate = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/SANDBOX_DELEGATE/USER");
                if (xpNav_PlanBudgetDelegate != null)
                {
                    strPlanBudgetDelegate = ALCommon.FormatUserName(xpNav_PlanBudgetDelegate.OuterXml, TenantName, CurrentLanguage);
                }
                #endregion Getting Plan Budget Delegate
                #region Creating Error Message
                // Missing creator, date or delegate become empty tokens inside
                // CreateLockedErrorMessage. str_ErrorMessage becomes null if the sandbox type is
                // absent or is not one of the two known types.
                str_ErrorMessage = CreateLockedErrorMessage(strPlanSandboxType, strPlanCreator, strPlanCeationDate, strPlanBudgetDelegate);
                #endregion Creating Error Message
            }
            #endregion Getting Plan Details

        }

        /// <summary>
        /// This method creates the XML for checking Locked status for Activity
        /// </summary>
        /// <param name="ActivityID"></param>
        /// <returns></returns>
        private string CreateSandboxCheckXML_Activity(string ActivityID)
        {
            StringBuilder strCreateSandboxCheckXML_Plan = null;

            // The initial capacity is only a starting size; the builder grows to fit the template.
            strCreateSandboxCheckXML_Plan = new StringBuilder(50);
            // Placeholders 4 and 5 both receive the activity ID, so each filter tests the same ID
            // through a different relationship, and FILTERCOMBINATION joins them with OR.
            // AppendFormat treats braces as placeholders, so any literal brace added to this
            // template must be doubled.
            strCreateSandboxCheckXML_Plan.AppendFormat(@"<SEARCH> 
                                        <TARGETOBJECT>PLAN</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
			                                        <ALIAS>BULKUPDATESFLAG</ALIAS>
                                                </EXPRESSION>	
                                            </SELECTLIST>                                            
                                            <FILTERLIST>			                                            
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                    <RELATIONSHIPNAME>PLAN_MARKETINGACTIVITIES</RELATIONSHIPNAME>                                                  
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>2</FILTERID>
                                                    <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>MARKETING_ACTIVITIES_FOR_PLAN</RELATIONSHIPNAME>
                                                </FILTER>
                                                <FILTERCOMBINATION>((1)OR(2))</FILTERCOMBINATION>
                                            </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, ActivityID, ActivityID);
            return strCreateSandboxCheckXML_Plan.ToString();
        }


        /// <summary>
        /// This method prepares the Error message for Lock Plan.
        /// </summary>
        /// <param name="str_ID"></param>
        /// <param name="str_ErrorMessage"></param>
        private void PrepareErrorMessageForLockPlan(string str_ID, ref string str_ErrorMessage)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_PlanSandboxType = null;
            XPathNavigator xpNav_PlanSandboxCreator = null;
            XPathNavigator xpNav_PlanSandboxCreatDate = null;
            XPathNavigator xpNav_PlanBudgetDelegate = null;
            String strPlanSandboxType = null;
            String strPlanCreator = null;
            String strPlanCeationDate = null;
            String strPlanBudgetDelegate = null;
            String strSearchXML = null;
            String strResult = null;
            XPathNavigator xpNav_Document = null;
            SearchConfiguration objSearch = null;
            String ret = null;

            #region Creating Search XML
            // Identical to the activity variant except that the plan is found directly by PLANID.
            // Keep the two in step when changing the XPaths or the query shape.
            strSearchXML = CreateSearchXML_Plan(str_ID);
            #endregion Creating Search XML
            #region Creating Search Object
            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            #endregion Creating Search Object
            #region Getting Plan Details
            // As in the activity variant, only a null return leads to parsing; any other return
            // leaves str_ErrorMessage as it was.
            ret = objSearch.GetHierarchialData(strSearchXML, ref strResult);

            if (ret == null)
            {
                xpDoc = new XPathDocument(new StringReader(strResult));
                xpNav_Document = xpDoc.CreateNavigator();
                #region Getting Plan Locking reason
                // The result root is PLANCOLLECTION with one PLAN per match, and each relationship
                // appears as an element named after it. SANDBOX is nested inside PLAN_SANDBOX.
                xpNav_PlanSandboxType = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/SANDBOXTYPE");
                if (xpNav_PlanSandboxType != null)
                {
                    strPlanSandboxType = xpNav_PlanSandboxType.InnerXml;
                }

                #endregion Getting Plan Locking reason
                #region Getting Plan Creator
                // The creator comes from the PLAN_CREATOR relationship, which is not filtered, so
                // it is present whenever the plan has a creator even without a draft sandbox.
                xpNav_PlanSandboxCreator = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_CREATOR/USER");
                if (xpNav_PlanSandboxCreator != null)
                {
                    strPlanCreator = ALCommon.FormatUserName(xpNav_PlanSandboxCreator.OuterXml, TenantName, CurrentLanguage);
                }
                #endregion Getting Plan Creator
                #region Getting Plan CreateDate
                xpNav_PlanSandboxCreatDate = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/CREATIONTIME");
                if (xpNav_PlanSandboxCreatDate != null)
                {
                    strPlanCeationDate = GetStringDateTime(xpNav_PlanSandboxCreatDate);
                }
                #endregion Getting Plan CreateDate
                #region Getting Plan Budget Delegate
                xpNav_PlanBudgetDelegate = xpNav_Document.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/SANDBOX_DELEGATE/USER");
                if (xpNav_PlanBudgetDelegate != null)
                {
                    strPlanBudgetDelegate = ALCommon.FormatUserName(xpNav_PlanBudgetDelegate.OuterXml, TenantName, CurrentLanguage);
                }
                #endregion Getting Plan Budget Delegate
                #region Creating Error Message
                // The four values may each be null at this point; CreateLockedErrorMessage
                // replaces null creator, date and delegate with empty strings before filling the
                // tokens.
                str_ErrorMessage = CreateLockedErrorMessage(strPlanSandboxType, strPlanCreator,
                                                strPlanCeationDate, strPlanBudgetDelegate);
                #endregion Creating Error Message
            }
            #endregion Getting Plan Details

        }

        /// <summary>
        /// This method creates the XML for checking Locked status for Plan
        /// </summary>
        /// <returns></returns>
        private string CreateSandboxCheckXML_Plan(string PlanID)
        {
            StringBuilder strCreateSandboxCheckXML_Plan = null;

            strCreateSandboxCheckXML_Plan = new StringBuilder(50);
            // Selects only BULKUPDATESFLAG for the plan whose PLANID equals the given ID. The
            // result has a PLANCOLLECTION root with PLAN children, which is the shape IsPlanLocked
            // reads.
            strCreateSandboxCheckXML_Plan.AppendFormat(@"<SEARCH> 
                                        <TARGETOBJECT>PLAN</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
			                                        <ALIAS>BULKUPDATESFLAG</ALIAS>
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
                                            
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, PlanID);
            return strCreateSandboxCheckXML_Plan.ToString();
        }






        /// <summary>
        /// This method calls a webservice function which creates plan sandbox for multi year activities.
        /// </summary>
        /// <param name="ConfigurationXML"></param>
        /// <param name="ParamXML"></param>
        /// <param name="SandboxXML"></param>
        /// <returns></returns>
        public string CreatePlanSandboxForMultiYearActivities(string ConfigurationXML, string ParamXML, out string SandboxXML)
        {

            String strResult = null;
            // Assigned before the call for the same reason as in EditBottomUpForPlan: the out
            // value must be initialized before it can be passed by ref to the service.
            SandboxXML = "";
            try
            {
                // Set again here because the shared proxy may hold a different value from an
                // earlier call.
                PlannerServiceObj.Timeout = 2400000; // 40 Minutes
                // The service fills SandboxXML with the sandbox it created for the multi-year
                // activities; the result string is returned to the caller unchanged.
                strResult = PlannerServiceObj.CreatePlanSandboxForMultiYearActivities(ConfigurationXML, ParamXML, ref SandboxXML);
                return strResult;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// This method will be called by screen so as to Aligh the marketing activities which are 
        /// aligned to the next fiscal year plan id.
        /// </summary>
        /// <param name="SandboxXML"></param>
        /// <param name="NextFiscalYearPlanID"></param>
        /// <returns></returns>
        public string AlignMarketingActivities(string SandboxXML, ulong NextFiscalYearPlanID)
        {
            String strResult = null;
            try
            {
                PlannerServiceObj.Timeout = 2400000; // 40 Minutes
                // NextFiscalYearPlanID is sent as a ulong, so the caller must already hold the
                // numeric ID. The sandbox XML and the result string pass through unchanged.
                strResult = PlannerServiceObj.AlignMarketingActivities(SandboxXML, NextFiscalYearPlanID);
                return strResult;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// This method creates the XML for checking Locked status for Plan
        /// </summary>
        /// <returns></returns>
        private string CreateSearchXML_Plan(string PlanID)
        {
            StringBuilder strCreateSearchXML_Plan= null;

            strCreateSearchXML_Plan = new StringBuilder(50);
            // Extends the plan lock query with three relationships: PLAN_SANDBOX restricted to
            // sandboxes whose STATUS is Draft with SANDBOX_DELEGATE nested inside it, and
            // PLAN_CREATOR. Their names become element names read by the lock-message methods, for
            // example PLANCOLLECTION/PLAN/PLAN_SANDBOX/SANDBOX/SANDBOXTYPE, so renaming a
            // relationship or alias here must be matched there. A flagged plan without a draft
            // sandbox returns no sandbox type and hence no message.
            strCreateSearchXML_Plan.AppendFormat(@"<SEARCH> 
                                        <TARGETOBJECT>PLAN</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
			                                        <ALIAS>BULKUPDATESFLAG</ALIAS>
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
                                            <RELATIONSHIP NAME='PLAN_SANDBOX'>
				                                <SELECTLIST>
					                                <EXPRESSION>
						                                <FIELDNAME>SANDBOXTYPE</FIELDNAME>
						                                <ALIAS>SANDBOXTYPE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>CREATIONTIME</FIELDNAME>
						                                <ALIAS>CREATIONTIME</ALIAS>
					                                </EXPRESSION>
				                                </SELECTLIST>
                                                <RELATIONSHIP NAME='SANDBOX_DELEGATE'>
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
                                                <FILTERLIST>			                                            
                                                    <FILTER>
	                                                    <FILTERID>1</FILTERID>
	                                                    <EXPRESSION>STATUS</EXPRESSION>
	                                                    <OPERATOR>EQUALTO</OPERATOR>
	                                                    <EXPRESSIONVALUE>Draft</EXPRESSIONVALUE>
	                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PLAN_CREATOR'>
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
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, PlanID);
            return strCreateSearchXML_Plan.ToString();
        }

        /// <summary>
        /// This method creates the XML for checking Locked status for Activity
        /// </summary>
        /// <param name="ActivityID"></param>
        /// <returns></returns>
        private string CreateSearchXML_Activity(string ActivityID)
        {
            StringBuilder strCreateSearchXML_Plan = null;

            strCreateSearchXML_Plan = new StringBuilder(50);
            // Combines the OR-joined activity filters of CreateSandboxCheckXML_Activity with the
            // sandbox, delegate and creator relationships of CreateSearchXML_Plan. The ID again
            // fills both placeholders 4 and 5.
            strCreateSearchXML_Plan.AppendFormat(@"<SEARCH> 
                                        <TARGETOBJECT>PLAN</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
		                                        <EXPRESSION>
			                                        <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
			                                        <ALIAS>BULKUPDATESFLAG</ALIAS>
                                                </EXPRESSION>	
                                            </SELECTLIST>                                            
                                            <FILTERLIST>			                                            
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                    <RELATIONSHIPNAME>PLAN_MARKETINGACTIVITIES</RELATIONSHIPNAME>                                                  
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>2</FILTERID>
                                                    <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>MARKETING_ACTIVITIES_FOR_PLAN</RELATIONSHIPNAME>
                                                </FILTER>
                                                <FILTERCOMBINATION>((1)OR(2))</FILTERCOMBINATION>
                                            </FILTERLIST>
                                            <RELATIONSHIP NAME='PLAN_SANDBOX'>
				                                <SELECTLIST>
					                                <EXPRESSION>
						                                <FIELDNAME>SANDBOXTYPE</FIELDNAME>
						                                <ALIAS>SANDBOXTYPE</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>CREATIONTIME</FIELDNAME>
						                                <ALIAS>CREATIONTIME</ALIAS>
					                                </EXPRESSION>
				                                </SELECTLIST>
                                                <RELATIONSHIP NAME='SANDBOX_DELEGATE'>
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
                                                <FILTERLIST>			                                            
                                                    <FILTER>
	                                                    <FILTERID>1</FILTERID>
	                                                    <EXPRESSION>STATUS</EXPRESSION>
	                                                    <OPERATOR>EQUALTO</OPERATOR>
	                                                    <EXPRESSIONVALUE>Draft</EXPRESSIONVALUE>
	                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PLAN_CREATOR'>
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
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, ActivityID, ActivityID);
            return strCreateSearchXML_Plan.ToString();
        }


        /// <summary>
        /// This function is used to apply bulk changes on plan forecast database
        /// </summary>
        /// <param name="SandboxXML"></param>
        /// <param name="ConfigurationXML"></param>
        /// <returns></returns>
        public string ApplyBulkChanges(string SandboxXML, string ConfigurationXML)
        {
            String strResult = null;
            try
            {
                PlannerServiceObj.Timeout = 2400000; // 40 Minutes
                // Sends the finished sandbox XML with the configuration XML. PerformOperations
                // treats an empty result as success; any other text is stored as error XML.
                strResult = PlannerServiceObj.ApplyBulkChanges(SandboxXML, ConfigurationXML);
                return strResult;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Starts validation and apply on a background thread and returns at once. Progress and
        /// outcome are read later through GetStatus with the same sandbox ID.
        /// </summary>
        public void ValidateAndApplyBulkChanges(string SandBoxID, string SandBoxName, string XSDPath, 
            string DataStructXML, string ConfigurationXML, string AdditionalInfo, string Comments, string SandboxLockedUserID)
        {
            ParameterizedThreadStart objThreadStart = null;
            Thread objThread = null;

            // The thread is created here but started only after the ID has been checked and the
            // identity captured, so PerformOperations never runs without objWinID set.
            objThreadStart = new ParameterizedThreadStart(PerformOperations);
            objThread = new Thread(objThreadStart);

            // Called for its check only: an ID that is null or contains a character not allowed in
            // file names throws ArgumentException here. That happens on the caller's thread before
            // any work starts, and the returned path is discarded.
            GetStatusFilePath(SandBoxID);

            // Captured on the calling thread, because the worker thread will impersonate this
            // identity rather than use its own.
            objWinID = WindowsIdentity.GetCurrent();

            // The order of this array is the contract with PerformOperations, which reads it by
            // index. 0 is the sandbox ID, 1 the name, 2 the XSD path, 3 the data structure XML, 4
            // the configuration XML, 5 the additional info, 6 the comments and 7 the ID of the
            // user holding the lock.
            string[] Params = { SandBoxID, SandBoxName, XSDPath, DataStructXML, ConfigurationXML, AdditionalInfo, Comments, SandboxLockedUserID };
            // A thread created this way is a foreground thread, so the process keeps running until
            // PerformOperations ends.
            objThread.Start(Params);
        }

        /// <summary>
        /// Worker body that impersonates the captured identity and validates the sandbox. Depending
        /// on the outcome, it reports the problems, prepares an unlock record when only warnings
        /// were raised, or applies the changes. Every stage is written to the status file so a
        /// poller can follow it.
        /// </summary>
        private void PerformOperations(object obj_Params)
        {
            Dictionary<string, BFRValidateError> dic_errorXML = null;
            string[] arrStr_Params = null;
            BudgetForecastSandbox objSandbox = null;
            object objError = null;
            StringBuilder sb_SandboxXML = null;
            string strDatastructXML = null;
            string strApplyResult = null;
            BulkUpdatesFacade objBulkUpdatesFacade = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_Document = null;
            XPathNavigator xpNav_PlanDocument = null;
            SPErrorObject objError2;
            SP_ProceassingStatusClass objStatus = default(SP_ProceassingStatusClass);
            string FullName = null;
            // bOnlyFlagChanged starts true and bCritical false. Each can change only once, in one
            // direction, while all validation entries are scanned, so a single offending entry
            // decides the result for the whole sandbox.
            bool bOnlyFlagChanged = true;
            bool bCritical = false;
            // The cast relies on the string array built by ValidateAndApplyBulkChanges; any other
            // argument type throws InvalidCastException before the try block.
            arrStr_Params = (string[])obj_Params;

            try
            {
                // Impersonation comes first, so the status file writes and the rest of the work on
                // this thread run under the caller's Windows identity.
                objWinID.Impersonate();
                // Status starts as PENDING with nothing marked complete.
                objStatus = new SP_ProceassingStatusClass(false, "PENDING", null, false, null, null);
                // The formatted name of the session user is written into the Unlock log entry of
                // the sandbox XML built below.
                FullName = ALSolutionCommon.GetFormattedUserName(UserID, TenantName, CurrentLanguage);

                // Writing the PENDING status creates the status file, so GetStatus has something
                // to open while validation runs.
                UpdateStatus(arrStr_Params[0], objStatus);

                objSandbox = new BudgetForecastSandbox(SessionID, UserID, TenantName,
                            CurrentLanguage, SolutionName);

                // Name, XSD path and the data structure value come from array positions 1 to 3.
                objSandbox.SandboxName = arrStr_Params[1];
                objSandbox.XSDPath = arrStr_Params[2];
                objSandbox.DatastructXMLPath = arrStr_Params[3];
                dic_errorXML = new Dictionary<string, BFRValidateError>();
                // The dictionary is passed boxed in an object so Perform can receive it through
                // the ref parameter. dic_errorXML still refers to the same dictionary, which is
                // why its Count is checked afterwards.
                objError = dic_errorXML;
                
                // An empty dictionary after this call means validation found nothing to report.
                objSandbox.Perform("", "VALIDATE", ref objError, null);
                
                // Rewrites the same PENDING status; nothing in it has changed at this point.
                UpdateStatus(arrStr_Params[0], objStatus);

                // Any entry at all, warning or error, takes the reporting branch. Only a
                // completely empty dictionary leads to applying the changes.
                if (dic_errorXML.Count > 0)
                {
                    objStatus.bValidationComplete = true;
                    objStatus.ReturnValue = new List<SPErrorObject>();

                    foreach (KeyValuePair<string, BFRValidateError> bfrValidateError in dic_errorXML)
                    {
                        objError2 = new SPErrorObject(bfrValidateError.Key, bfrValidateError.Value);

                        // Reflection inspects every public field of BFRValidateError. A field
                        // whose value equals boxed true marks the set as critical unless it is one
                        // of the two forecast warnings; fields of other types never equal true, so
                        // only boolean flags count.
                        foreach (FieldInfo field in typeof(BFRValidateError).GetFields())
                        {
                            if (field.GetValue(bfrValidateError.Value) != null && field.GetValue(bfrValidateError.Value).Equals(true) &&
                                !field.Name.Equals("ForecastedMoreThanBudgetedWarning") && !field.Name.Equals("ForecastedWhenZeroBudgetedWarning"))
                            {
                                bCritical = true;
                            }
                        }

                        // An entry with neither forecast warning set clears bOnlyFlagChanged, even
                        // if none of its fields is true.
                        if (!bfrValidateError.Value.ForecastedMoreThanBudgetedWarning && !bfrValidateError.Value.ForecastedWhenZeroBudgetedWarning)
                        {
                            bOnlyFlagChanged = false;
                        }

                            // Every entry is reported, whether it is a warning or an error.
                            objStatus.ReturnValue.Add(objError2);
                    }

                    // Example: entry A has only ForecastedMoreThanBudgetedWarning true and entry B
                    // only ForecastedWhenZeroBudgetedWarning true. That leaves bCritical false and
                    // bOnlyFlagChanged true, giving COMPLETEDWITHEWARNING; if B also had any other
                    // true flag, bCritical would become true and the result COMPLETEDWITHERROR.
                    if (bCritical || !bOnlyFlagChanged)
                    {
                        objStatus.strValidationStatus = "COMPLETEDWITHERROR";
                    }
                    else
                    {
                        // Warnings only: the changes are not applied here, and bUpdationComplete
                        // stays false. The same sandbox XML that the success path would apply is
                        // still built and stored in the status.
                        objStatus.strValidationStatus = "COMPLETEDWITHEWARNING";

                        strDatastructXML = objSandbox.GetDataStructureXML();

                        xpDoc = new XPathDocument(new StringReader(strDatastructXML));
                        xpNav_Document = xpDoc.CreateNavigator();

                        // The PLAN element may be nested under BudgetReAllocationSandbox or be the
                        // document root. If neither path matches, the navigator is null, the next
                        // use throws, and the catch block records EXCEPTIONOCCURED.
                        xpNav_PlanDocument = xpNav_Document.SelectSingleNode("/BudgetReAllocationSandbox/PLAN");
                        if (xpNav_PlanDocument == null)
                        {
                            xpNav_PlanDocument = xpNav_Document.SelectSingleNode("/PLAN");
                        }

                        // Only the PLAN element's markup is kept, so any wrapper element is
                        // dropped from the sandbox XML.
                        strDatastructXML = xpNav_PlanDocument.OuterXml;

                        sb_SandboxXML = new StringBuilder(10000);
                        // Comments and additional information are free text and are escaped with
                        // SecurityElement.Escape; the plan XML goes in as markup. The record
                        // clears the lock, with ISSANDBOXLOCKED set to 0 and SANDBOX_LOCKEDBY
                        // marked DISASSOCIATE for the lock holder, and adds an Unlock log entry
                        // stamped with local time split into fields.
                        sb_SandboxXML.Append(@"<SANDBOX>
                                                <SANDBOXID>" + arrStr_Params[0] + @"</SANDBOXID>
                                                <SANDBOX_XML>" + strDatastructXML + @"</SANDBOX_XML>
                                                <COMMENTS>" + SecurityElement.Escape(arrStr_Params[6]) + @"</COMMENTS>
                                                <ADDITIONALINFORMATION>" + SecurityElement.Escape(arrStr_Params[5]) + @"</ADDITIONALINFORMATION>
                                                <ISSANDBOXLOCKED>0</ISSANDBOXLOCKED>
                                                <SANDBOX_LOCKEDBY TYPE='RELATION' DISASSOCIATE='TRUE'>" + arrStr_Params[7] + @"</SANDBOX_LOCKEDBY>
                                                <SANDBOX_SANDBOXLOGINFO TYPE='RELATION'>
                                                    <SANDBOXLOGINFO>
                                                        <USERNAME>" + FullName + @"</USERNAME>
                                                        <OPERATION>Unlock</OPERATION>
                                                        <OPERATIONDATE>
                                                            <DAY>" + DateTime.Now.Day + @"</DAY>
                                                            <MONTH>" + DateTime.Now.Month + @"</MONTH>
                                                            <YEAR>" + DateTime.Now.Year + @"</YEAR>
                                                            <HOUR>" + DateTime.Now.Hour + @"</HOUR>
                                                            <MINUTE>" + DateTime.Now.Minute + @"</MINUTE>
                                                            <SECOND>" + DateTime.Now.Second + @"</SECOND>
                                                        </OPERATIONDATE>
                                                    </SANDBOXLOGINFO>
                                                </SANDBOX_SANDBOXLOGINFO>
                                              </SANDBOX>");
                        objStatus.strSandboxXML = sb_SandboxXML.ToString();
                    }

                    // Written once after all entries are collected, so the file never holds a
                    // partial error list.
                    UpdateStatus(arrStr_Params[0], objStatus);
                }
                else
                {
                    // No entries: validation passed and the changes are applied in this branch.
                    objStatus.bValidationComplete = true;

                    // A second facade with the same session values carries out the apply, so that
                    // call goes through a proxy of its own.
                    objBulkUpdatesFacade = new BulkUpdatesFacade(SessionID, UserID, TenantName, CurrentLanguage);

                    objStatus.strValidationStatus = "SUCCESSFUL";
                    objStatus.ReturnValue = new List<SPErrorObject>();

                    // SUCCESSFUL is published before the long apply starts, so a poller sees
                    // validation finished while bUpdationComplete is still false.
                    UpdateStatus(arrStr_Params[0], objStatus);

                    // The plan XML is extracted exactly as in the warning branch, including the
                    // fallback from the wrapped path to the root PLAN element.
                    strDatastructXML = objSandbox.GetDataStructureXML();

                    xpDoc = new XPathDocument(new StringReader(strDatastructXML));
                    xpNav_Document = xpDoc.CreateNavigator();

                    xpNav_PlanDocument = xpNav_Document.SelectSingleNode("/BudgetReAllocationSandbox/PLAN");
                    if (xpNav_PlanDocument == null)
                    {
                        xpNav_PlanDocument = xpNav_Document.SelectSingleNode("/PLAN");
                    }

                    strDatastructXML = xpNav_PlanDocument.OuterXml;

                    sb_SandboxXML = new StringBuilder(10000);
                    sb_SandboxXML.Append(@"<SANDBOX>
                                                <SANDBOXID>" + arrStr_Params[0] + @"</SANDBOXID>
                                                <SANDBOX_XML>" + strDatastructXML + @"</SANDBOX_XML>
                                                <COMMENTS>" + SecurityElement.Escape(arrStr_Params[6]) + @"</COMMENTS>
                                                <ADDITIONALINFORMATION>" + SecurityElement.Escape(arrStr_Params[5]) + @"</ADDITIONALINFORMATION>
                                                <ISSANDBOXLOCKED>0</ISSANDBOXLOCKED>
                                                <SANDBOX_LOCKEDBY TYPE='RELATION' DISASSOCIATE='TRUE'>" + arrStr_Params[7] + @"</SANDBOX_LOCKEDBY>
                                                <SANDBOX_SANDBOXLOGINFO TYPE='RELATION'>
                                                    <SANDBOXLOGINFO>
                                                        <USERNAME>" + FullName + @"</USERNAME>
                                                        <OPERATION>Unlock</OPERATION>
                                                        <OPERATIONDATE>
                                                            <DAY>" + DateTime.Now.Day + @"</DAY>
                                                            <MONTH>" + DateTime.Now.Month + @"</MONTH>
                                                            <YEAR>" + DateTime.Now.Year + @"</YEAR>
                                                            <HOUR>" + DateTime.Now.Hour + @"</HOUR>
                                                            <MINUTE>" + DateTime.Now.Minute + @"</MINUTE>
                                                            <SECOND>" + DateTime.Now.Second + @"</SECOND>
                                                        </OPERATIONDATE>
                                                    </SANDBOXLOGINFO>
                                                </SANDBOX_SANDBOXLOGINFO>
                                              </SANDBOX>");
                    objStatus.strSandboxXML = sb_SandboxXML.ToString();

                    // Position 4, the configuration XML, is sent with the sandbox XML. This call
                    // can run for up to the long timeout set inside ApplyBulkChanges.
                    strApplyResult = objBulkUpdatesFacade.ApplyBulkChanges(sb_SandboxXML.ToString(), arrStr_Params[4]);

                    // An empty result counts as success, and only then is the sandbox ID removed
                    // from the user's sandbox list. A non-empty result is kept as error XML and
                    // the ID stays listed.
                    if (string.IsNullOrEmpty(strApplyResult))
                    {
                        this.UpdateUserSandboxXml("UNLOCK", arrStr_Params[0], arrStr_Params[7]);
                    }

                    // bUpdationComplete is set whether or not the apply reported errors;
                    // strErrorXML tells the two cases apart.
                    objStatus.bUpdationComplete = true;
                    objStatus.strErrorXML = strApplyResult;
                    UpdateStatus(arrStr_Params[0], objStatus);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from impersonation through the apply, marks both phases complete
                // and puts the exception message in strErrorXML. The error list and the sandbox
                // XML are cleared.
                objStatus.bUpdationComplete = true;
                objStatus.bValidationComplete = true;
                objStatus.strValidationStatus = "EXCEPTIONOCCURED";
                objStatus.ReturnValue = null;
                objStatus.strErrorXML = ex.Message;
                objStatus.strSandboxXML = null;

                UpdateStatus(arrStr_Params[0], objStatus);
            }
        }

        /// <summary>
        /// Builds the status file path by appending the ID and a fixed suffix to the session temp
        /// path, without Path.Combine. For example, ID 42 gives the temp path followed by
        /// 42_ProcessingStatus.xml. IDs containing characters invalid in file names, such as a path
        /// separator, are rejected before any path is formed.
        /// </summary>
        private string GetStatusFilePath(string SandboxID)
        {
            if (SandboxID == null || SandboxID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid sandbox ID.", "SandboxID");
            }
            return ALSolutionCommon.GetTempPath(SessionID) + SandboxID + "_ProcessingStatus.xml";
        }

        /// <summary>
        /// Serializes the whole status object over the previous file. FileMode.Create truncates it,
        /// so the file holds only the latest state.
        /// </summary>
        private void UpdateStatus(string SandboxID, SP_ProceassingStatusClass Status)
        {
            XmlSerializer serial = null;
            FileStream stream = null;
            string statusXMLFilePath = null;

            statusXMLFilePath = GetStatusFilePath(SandboxID);
            // FileShare.ReadWrite lets GetStatus open the file while this stream is open.
            stream = new FileStream(statusXMLFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            serial = new XmlSerializer(typeof(SP_ProceassingStatusClass));
            serial.Serialize(stream, Status);
            stream.Close();
        }

        /// <summary>
        /// Keeps a per-user list of sandbox IDs in the session temp folder. LOCK adds the ID once,
        /// with the locking user's ID as an attribute, and any other operation removes it. The file
        /// is named after this facade's UserID, not after SandboxUserID.
        /// </summary>
        public void UpdateUserSandboxXml(string SandboxOperation, string SandBoxID, string SandboxUserID)
        {
            XmlDocument xmlDoc = null;
            string UsersandboxFilePath = null;

            UsersandboxFilePath = ALSolutionCommon.GetTempPath(SessionID) + UserID + "_UserSandBoxXml.xml";
            xmlDoc = new XmlDocument();

            if (File.Exists(UsersandboxFilePath))
            {
                xmlDoc.Load(UsersandboxFilePath);

                // The comparison ignores case; 'UNLOCK', 'unlock' or any other text takes the
                // removal branch.
                if (SandboxOperation.ToUpper() == "LOCK")
                {
                    // Matches an existing SANDBOXID element by its text, so locking the same ID
                    // twice leaves a single entry. The attribute of an existing entry is not
                    // updated.
                    XmlElement SandboxIdElem = (XmlElement)xmlDoc.SelectSingleNode("SANDBOXIDLIST/SANDBOXID[text() = '" + SandBoxID + "']");

                    if (SandboxIdElem == null)
                    {
                        SandboxIdElem = xmlDoc.CreateElement("SANDBOXID");
                        SandboxIdElem.InnerXml = SandBoxID;
                        SandboxIdElem.SetAttribute("SandboxUserID", SandboxUserID);

                        // Appends under the existing SANDBOXIDLIST root, the shape written by the
                        // branch below for a new file.
                        xmlDoc.SelectSingleNode("SANDBOXIDLIST").AppendChild(SandboxIdElem);
                    }
                }
                else
                {
                    XmlElement SandboxIdElem = (XmlElement)xmlDoc.SelectSingleNode("SANDBOXIDLIST/SANDBOXID[text() = '" + SandBoxID + "']");

                    if (SandboxIdElem != null)
                    {
                        // Removes the matching entry; an ID that is not listed leaves the document
                        // unchanged.
                        SandboxIdElem.ParentNode.RemoveChild(SandboxIdElem);
                    }
                }

                // Saved in both branches, even when nothing changed.
                xmlDoc.Save(UsersandboxFilePath);
            }
            else
            {
                // With no file yet, only LOCK creates one; removing from a missing list does
                // nothing and writes no file.
                if (SandboxOperation.ToUpper() == "LOCK")
                {
                    // The document is empty here, so this lookup returns null and the new list is
                    // always created.
                    XmlElement SandboxIdElem = (XmlElement)xmlDoc.SelectSingleNode("SANDBOXIDLIST/SANDBOXID[text() = '" + SandBoxID + "']");

                    if (SandboxIdElem == null)
                    {
                        XmlElement SandboxIdList = xmlDoc.CreateElement("SANDBOXIDLIST");
                        SandboxIdElem = xmlDoc.CreateElement("SANDBOXID");

                        SandboxIdElem.InnerXml = SandBoxID;
                        SandboxIdElem.SetAttribute("SandboxUserID", SandboxUserID);

                        SandboxIdList.AppendChild(SandboxIdElem);
                        // For ID 42 locked by user 7 the new file holds a SANDBOXIDLIST root
                        // containing one SANDBOXID element with text 42 and SandboxUserID 7.
                        xmlDoc.AppendChild(SandboxIdList);
                    }

                    xmlDoc.Save(UsersandboxFilePath);
                }
            }
        }

        /// <summary>
        /// Reads back the latest status that the worker thread wrote for this sandbox.
        /// </summary>
        public SP_ProceassingStatusClass GetStatus(string SandboxID)
        {
            XmlSerializer serial = null;
            FileStream stream = null;
            string statusXMLFilePath = null;
            SP_ProceassingStatusClass objStatus = default(SP_ProceassingStatusClass);
           

            statusXMLFilePath = GetStatusFilePath(SandboxID);
            // FileMode.Open requires the file to exist, so this throws FileNotFoundException until
            // the worker's first UpdateStatus has run. The ID check in GetStatusFilePath applies
            // here too.
            stream = new FileStream(statusXMLFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            serial = new XmlSerializer(typeof(SP_ProceassingStatusClass));
            objStatus = (SP_ProceassingStatusClass)serial.Deserialize(stream);
            stream.Close();
            return objStatus;
        }

        /// <summary>
        /// Turns a CREATIONTIME node with separate date and time children into localized text for
        /// the lock message.
        /// </summary>
        private string GetStringDateTime(XPathNavigator xpNav_SandboxCreatDate)
        {
            String strday = null;
            String strhour = null;
            String strminute = null;
            String strmonth = null;
            String stryear = null;
            String strsecond = null;
            String strCreationDate = null;
            Welbeza.Localization objLocalization = null;

            objLocalization = new Localization(TenantName);
            strCreationDate = xpNav_SandboxCreatDate.InnerXml;
            // GetInnerValue takes the text between the given tags; the same string is passed by
            // ref for each of the six components.
            strday = ALCommon.GetInnerValue(ref strCreationDate, "<DAY>", "</DAY>");
            strmonth = ALCommon.GetInnerValue(ref strCreationDate, "<MONTH>", "</MONTH>");
            stryear = ALCommon.GetInnerValue(ref strCreationDate, "<YEAR>", "</YEAR>");
            strhour = ALCommon.GetInnerValue(ref strCreationDate, "<HOUR>", "</HOUR>");
            strminute = ALCommon.GetInnerValue(ref strCreationDate, "<MINUTE>", "</MINUTE>");
            strsecond = ALCommon.GetInnerValue(ref strCreationDate, "<SECOND>", "</SECOND>");

            // Convert.ToInt32 turns a null component into 0, and a zero year, month or day makes
            // the DateTime constructor throw ArgumentOutOfRangeException, so all six children must
            // be present and in range.
            DateTime objDateTime = new DateTime(Convert.ToInt32(stryear), Convert.ToInt32(strmonth), Convert.ToInt32(strday),
                                                Convert.ToInt32(strhour), Convert.ToInt32(strminute), Convert.ToInt32(strsecond));

            // The value is first converted to text with the thread's current culture and then
            // passed to FormatDateTimeField with the tenant's UI culture.
            strCreationDate = objLocalization.FormatDateTimeField(objDateTime.ToString(), new CultureInfo(objLocalization.CurrentUICulture));

            return strCreationDate;
        }

        /// <summary>
        /// Helper Funtion to create Date
        /// </summary>
        /// <param name="i_Hour"></param>
        /// <param name="i_Minutes"></param>
        /// <returns></returns>
        private string CreateTime(int i_Hour, int i_Minutes)
        {
            StringBuilder objStringBuilder = null;
            DateTimeFormatInfo objFormatInfo = null;
            // AM and PM designators come from the culture reported by ALCommon.GetCurrentCulture;
            // for a culture without designators the text after the space is empty.
            objFormatInfo = DateTimeFormatInfo.GetInstance(CultureInfo.GetCultureInfo(ALCommon.GetCurrentCulture()));

            objStringBuilder = new StringBuilder(10);
            // Hour 12 gives '12:mm PM' and hour 24 gives '12:mm AM'. Hours 13 to 23 have 12
            // subtracted, so 15 becomes '3:mm PM'; anything below 12 is kept as it is with AM, so
            // 0 gives '0:mm AM'.
            if (i_Hour == 12)
            {
                // Minutes are appended as a plain integer without padding, so hour 9 and minute 5
                // give '9:5 AM'.
                objStringBuilder.Append(12 + ":" + i_Minutes + " " + objFormatInfo.PMDesignator);
            }
            else if (i_Hour == 24)
            {
                objStringBuilder.Append(12 + ":" + i_Minutes + " " + objFormatInfo.AMDesignator);
            }
            else if (i_Hour > 12)
            {
                objStringBuilder.Append(Convert.ToString(i_Hour - 12) + ":" + i_Minutes + " " + objFormatInfo.PMDesignator);
            }
            else
            {
                objStringBuilder.Append(i_Hour + ":" + i_Minutes + " " + objFormatInfo.AMDesignator);
            }
            return objStringBuilder.ToString();
        }

        /// <summary>
        /// Performs the lock check and builds the message from a PLAN node the caller already has,
        /// without running a search. The node must carry BULKUPDATESFLAG and the same relationship
        /// elements as the detailed search, because the XPaths here are relative to the PLAN
        /// element.
        /// </summary>
        public bool FetchPlanAndSandboxDetails(XPathNavigator xpNav_Plan, ref string str_ErrorMessage)
        {
            XPathNavigator xpNav_BulkUpdateFlag = null;
            XPathNavigator xpNav_PlanSandboxType = null;
            XPathNavigator xpNav_PlanSandboxCreator = null;
            XPathNavigator xpNav_PlanSandboxCreatDate = null;
            XPathNavigator xpNav_PlanBudgetDelegate = null;
            string strPlanSandboxType = null;
            string strPlanCreator = null;
            string strPlanCeationDate = null;
            string strPlanBudgetDelegate = null;
            bool bulkUpdatesFlag = false;

            // A null node returns false and leaves str_ErrorMessage unchanged.
            if (xpNav_Plan != null)
            {
                xpNav_BulkUpdateFlag = xpNav_Plan.SelectSingleNode("BULKUPDATESFLAG");
                if (xpNav_BulkUpdateFlag != null)
                {
                    // As in IsPlanLocked, only the exact text '1' counts as locked.
                    if (xpNav_BulkUpdateFlag.InnerXml.Equals("1"))
                    {
                        bulkUpdatesFlag = true;
                    }
                    else
                    {
                        bulkUpdatesFlag = false;
                    }

                }
                // The message is built only for a locked plan; an unlocked plan leaves
                // str_ErrorMessage as passed in.
                if (bulkUpdatesFlag)
                {
                    #region Getting Plan Locking reason
                    xpNav_PlanSandboxType = xpNav_Plan.SelectSingleNode("PLAN_SANDBOX/SANDBOX/SANDBOXTYPE");
                    if (xpNav_PlanSandboxType != null)
                    {
                        strPlanSandboxType = xpNav_PlanSandboxType.InnerXml;
                    }
                    #endregion Getting Plan Locking reason
                    #region Getting Plan Creator
                    xpNav_PlanSandboxCreator = xpNav_Plan.SelectSingleNode("PLAN_CREATOR/USER");
                    if (xpNav_PlanSandboxCreator != null)
                    {
                        strPlanCreator = ALCommon.FormatUserName(xpNav_PlanSandboxCreator.OuterXml, TenantName, CurrentLanguage);
                    }
                    #endregion Getting Plan Creator
                    #region Getting Plan CreateDate
                    xpNav_PlanSandboxCreatDate = xpNav_Plan.SelectSingleNode("PLAN_SANDBOX/SANDBOX/CREATIONTIME");
                    if (xpNav_PlanSandboxCreatDate != null)
                    {
                        strPlanCeationDate = GetStringDateTime(xpNav_PlanSandboxCreatDate);
                    }
                    #endregion Getting Plan CreateDate
                    #region Getting Plan Budget Delegate
                    xpNav_PlanBudgetDelegate = xpNav_Plan.SelectSingleNode("PLAN_SANDBOX/SANDBOX/SANDBOX_DELEGATE/USER");
                    if (xpNav_PlanBudgetDelegate != null)
                    {
                        strPlanBudgetDelegate = ALCommon.FormatUserName(xpNav_PlanBudgetDelegate.OuterXml, TenantName, CurrentLanguage);
                    }
                    #endregion Getting Plan Budget Delegate
                    #region Creating Error Message
                    str_ErrorMessage = CreateLockedErrorMessage(strPlanSandboxType, strPlanCreator,
                                                    strPlanCeationDate, strPlanBudgetDelegate);
                    #endregion Creating Error Message
                }
            }
            return bulkUpdatesFlag;
        }

        /// <summary>
        /// Chooses a localized lock message by sandbox type and fills its SANDBOXCREATOR,
        /// CREATIONDATETIME and BUDGETDELEGATE tokens from a StringDictionary. Returns null when
        /// the type is empty or matches neither known value.
        /// </summary>
        private string CreateLockedErrorMessage(string str_SandboxType, string
            str_PlanCreator, string str_CreationDate, string str_BudgetDelegate)
        {
            StringDictionary dicParams = null;
            string strLockedErrorTokens = null;
            // Missing details become empty strings, so a token is never filled with null.
            if (!string.IsNullOrEmpty(str_SandboxType))
            {
                if (string.IsNullOrEmpty(str_PlanCreator))
                {
                    str_PlanCreator = "";
                }
                if (string.IsNullOrEmpty(str_CreationDate))
                {
                    str_CreationDate = "";
                }
                if (string.IsNullOrEmpty(str_BudgetDelegate))
                {
                    str_BudgetDelegate = "";
                }
                dicParams = new StringDictionary();
                dicParams.Add("SANDBOXCREATOR", str_PlanCreator);
                dicParams.Add("CREATIONDATETIME", str_CreationDate);
                dicParams.Add("BUDGETDELEGATE", str_BudgetDelegate);
                // The type is compared exactly and is case-sensitive; a value such as
                // 'budget_forecast_reallocation' leaves the result null.
                if (str_SandboxType.Equals("BUDGET_FORECAST_REALLOCATION"))
                {
                    strLockedErrorTokens = Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_PlanLockedForBudgetAndForecastReallocation_Shared", dicParams);
                }
                else if (str_SandboxType.Equals("MULTIYEAR_MARKETINGACTIVITY"))
                {
                    strLockedErrorTokens = Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_PlanLockedForMultiyearMA_Shared", dicParams);
                }
            }
            return strLockedErrorTokens;
        }

        public string UnlockUserSandboxInstances(string SandboxIDXml, string UserID,string UserName)
        {
            String strResult = null;
            try
            {
                // Passes the XML list of sandbox IDs with the given user ID and name straight to
                // the service. The UserID parameter hides the inherited UserID member, so the
                // argument is sent, not the session user.
                strResult = PlannerServiceObj.UnlockUserSandboxInstances(SandboxIDXml, UserID, UserName);
                return strResult;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// This method fetches the locking deatils of sandbox
        /// </summary>
        /// <param name="SandboxID"></param>
        /// <param name="SandboxUserName"></param>
        /// <returns></returns>
        public string GetSandboxLockingDetails(string SandboxID, ref string SandboxUserName)
        {
            StringBuilder sb_Search = null;
            SearchConfiguration objSearch = null;
            string strData = null;
            string strResult = null;
            XmlDocument xDoc = null;
            XPathNavigator xPathNav_Node = null;
            XPathNavigator xPathNav_name = null;

            sb_Search = new StringBuilder();
            // Looks up the sandbox by ID and lists its log entries with the newest OPERATIONDATE
            // first. The first USERNAME read below therefore belongs to the most recent logged
            // operation, such as the Unlock entry written by PerformOperations.
            sb_Search.AppendFormat(@"<SEARCH>
		                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                                    <TARGETOBJECT>SANDBOX</TARGETOBJECT>
		                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                                    <SESSIONINFO UserID='{0}' Language='{1}' TenantName='{2}' SessionID='{3}'/>
		                                    <TARGETENTITY>
			                                    <FILTERLIST>
				                                    <FILTER>
					                                    <FILTERID>1</FILTERID>
					                                    <EXPRESSION>SANDBOXID</EXPRESSION>
					                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
					                                    <OPERATOR>EQUALTO</OPERATOR>
					                                    <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
				                                    </FILTER>
			                                    </FILTERLIST>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>SANDBOXID</FIELDNAME>
					                                    <ALIAS>SANDBOXID</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
			                                    <RELATIONSHIP NAME='SANDBOX_SANDBOXLOGINFO'>
				                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>SANDBOXLOGINFOID</FIELDNAME>
						                                    <ALIAS>SANDBOXLOGINFOID</ALIAS>
					                                    </EXPRESSION>
                                                        <EXPRESSION>
						                                    <FIELDNAME>USERNAME</FIELDNAME>
						                                    <ALIAS>USERNAME</ALIAS>
					                                    </EXPRESSION>
                                                        <EXPRESSION>
						                                    <FIELDNAME>OPERATIONDATE</FIELDNAME>
						                                    <ALIAS>OPERATIONDATE</ALIAS>
					                                    </EXPRESSION>
				                                    </SELECTLIST>
                                                    <SORTLIST>
                                                        <SORTEXPRESSION>
                                                          <SORTORDER>DESC</SORTORDER>
                                                          <COLUMNNAME>OPERATIONDATE</COLUMNNAME>
                                                        </SORTEXPRESSION>
                                                    </SORTLIST>
			                                    </RELATIONSHIP>
		                                    </TARGETENTITY>
	                                    </SEARCH>", UserID, CurrentLanguage, TenantName, SessionID, SandboxID);

            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            strData = objSearch.GetHierarchialData(sb_Search.ToString(), ref strResult);
            // An empty or null message from the search counts as success here, unlike
            // PrepareErrorMessageForLockPlan, which requires null. A non-empty message is returned
            // to the caller as the error.
            if (string.IsNullOrEmpty(strData))
            {
                xDoc = new XmlDocument();
                // LoadXml throws XmlException if the result is not well-formed XML.
                xDoc.LoadXml(strResult);
                xPathNav_Node = xDoc.CreateNavigator();
                xPathNav_name = xPathNav_Node.SelectSingleNode("SANDBOXCOLLECTION/SANDBOX/SANDBOX_SANDBOXLOGINFO/SANDBOXLOGINFO/USERNAME");
                if (xPathNav_name != null)
                {
                    // SandboxUserName changes only when a log entry exists; otherwise the caller's
                    // value is kept.
                    SandboxUserName = xPathNav_name.InnerXml;
                }
            }
            else
            {
                return strData;
            }
            // Null means the lookup succeeded, whether or not a user name was found.
            return null;
        }


        /// <summary>
        /// This method checks whether VerticalForecast allowed for purchase based upon
        /// the budge itration from the form.
        /// </summary>
        /// <param name="SandBoxID"></param>
        /// <param name="FlagVerticalCheckAllowed"></param>
        /// <returns></returns>
        public string IsVerticalForecastAllowedForSandBox(string SandBoxID, ref string FlagVerticalCheckAllowed)
        {
            SearchConfiguration objSearchConfig = null;
            StrategicPlanner_Helper objStrategicPlanner_Helper = null;

            string strErrMessage = null;
            string strPlanID = null;
            string strOptimizationType = null;
            string strBudgetIterationCount = null;
            string strpurchaseForecastIterationCount = null;
            StringBuilder strSearchXML = null;
            string strResult = null;

            try
            {
                // Set before anything else, so the flag reads FALSE whenever the sandbox or its
                // plan data cannot be found.
                FlagVerticalCheckAllowed = "FALSE";
                strSearchXML = new StringBuilder();
                // Finds the sandbox and, through PLAN_SANDBOX, the linked plan's PLANID and
                // FISCALYEAR.
                strSearchXML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <TARGETOBJECT>SANDBOX</TARGETOBJECT>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <SESSIONINFO UserID='{0}' Language='{1}' TenantName='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>SANDBOXID</EXPRESSION>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>SANDBOXID</FIELDNAME>
                                    <ALIAS>SANDBOXID</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <RELATIONSHIP NAME='PLAN_SANDBOX'>
                                <SELECTLIST>
                                    <EXPRESSION>
	                                    <FIELDNAME>PLANID</FIELDNAME>
	                                    <ALIAS>PLANID</ALIAS>
                                    </EXPRESSION>
                                    <EXPRESSION>
	                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
	                                    <ALIAS>FISCALYEAR</ALIAS>
                                    </EXPRESSION>
                                </SELECTLIST>
                            </RELATIONSHIP>
                        </TARGETENTITY>
                    </SEARCH>", UserID, CurrentLanguage, TenantName, SessionID, SandBoxID);

                objSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                strErrMessage = objSearchConfig.GetHierarchialData(strSearchXML.ToString(), ref strResult);

                // strResult is inspected whatever message the search returned; if it is empty,
                // that search message becomes the method's result.
                if (!string.IsNullOrEmpty(strResult))
                {
                    // The text between the FISCALYEAR tags is what goes into strPlanID and on to
                    // GetForecastConfigDetails.
                    strPlanID = ALCommon.GetInnerValue(ref strResult, "<FISCALYEAR>", "</FISCALYEAR>");

                    if (!string.IsNullOrEmpty(strPlanID))
                    {
                        objStrategicPlanner_Helper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                        // The helper may set FlagVerticalCheckAllowed, and its return value
                        // replaces the search message as the method's result.
                        strErrMessage = objStrategicPlanner_Helper.GetForecastConfigDetails(strPlanID, ref strOptimizationType,
                                                                    ref strBudgetIterationCount, ref strpurchaseForecastIterationCount,
                                                                    ref FlagVerticalCheckAllowed);
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return strErrMessage;
        }


        /// <summary>
        /// This function is used to apply bulk changes on plan forecast database and update SandBoxStatus
        /// </summary>
        /// <param name="SandboxXML"></param>
        /// <param name="ConfigurationXML"></param>
        /// <param name="SandboxId"></param>
        /// <param name="objStatusClass"></param>
        /// <returns></returns>
        public string ApplyBulkChanges(string SandboxXML, string ConfigurationXML, string SandboxId, SP_ProceassingStatusClass objStatusClass)
        {
            string strResult = null;
            try
            {
                PlannerServiceObj.Timeout = 2400000; // 40 Minutes
                // Delegates to the two-argument ApplyBulkChanges, which sets the same timeout
                // again. The outcome is then recorded synchronously in the status file for
                // SandboxId.
                strResult = ApplyBulkChanges(SandboxXML, ConfigurationXML);
                // Both phases are marked complete and the status set to SUCCESSFUL whatever the
                // result text; any error XML from the service is carried in strErrorXML. A null
                // objStatusClass throws here, after the changes have already been applied.
                objStatusClass.bValidationComplete = true;
				objStatusClass.bUpdationComplete = true;
				objStatusClass.strValidationStatus = "SUCCESSFUL";
                objStatusClass.strErrorXML = strResult;
                UpdateStatus(SandboxId, objStatusClass);
                return strResult;
            }
            catch (Exception ex)
            {
                // If the service call throws, nothing is written to the status file and the
                // exception reaches the caller.
                throw (ex);
            }
        }

        #endregion Methods
    }
}
