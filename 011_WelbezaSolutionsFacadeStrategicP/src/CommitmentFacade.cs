/*
 * Wraps the strategic planner web service for commitment records, sending the session identity in
 * a shared request header and adding budget validation and search building around the raw service
 * calls. The constructor builds the header and proxy once, and every service method afterwards
 * reuses them. Creating or updating a commitment first runs BudgetCheckForCommitment, which reads
 * the tenant's solution configuration and queries related marketing activity and invoice figures
 * through SearchConfiguration. Any text it returns stops the service call. GetCommitmentList
 * assembles a marketing activity search XML from caller filters, expanding cost category filters
 * into line item filters and combining status filters before the hierarchical search runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.WebServices.ALStrategicPlannerWS;
using Welbeza.Solutions.Facade.CommonFacade;
using SolreVo = Welbeza.WebServices.SolreVo;


namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// The constructor hands its four arguments to BaseFacade, and the methods here read SessionID,
    /// UserID, TenantName, CurrentLanguage and SolutionName back from it to fill request headers,
    /// SESSIONINFO attributes and configuration lookups.
    /// </summary>
    public class CommitmentFacade : BaseFacade
    {
        #region Declarations

        /// <summary>
        /// Proxy for the planner service, created once per facade; its URL and header are set in
        /// the constructor and every commitment call goes through it.
        /// </summary>
        ALStrategicPlannerWS PlannerServiceObj;
        /// <summary>
        /// Header carrying the numeric session and user IDs, tenant and language; attached to the
        /// proxy so each call is sent with the caller's identity.
        /// </summary>
        ALServiceHeader RequestHeader;
        /// <summary>
        /// Configured endpoint for the planner service; when it is null the proxy keeps its
        /// built-in URL.
        /// </summary>
        private string PlannerWSURL;
        #endregion
        public CommitmentFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Set before any configuration lookup, because BudgetCheckForCommitment and
            // IsCommitmentNumberAutoGenerated pass SolutionName to GetConfigurationXMLPath.
            SolutionName = "StrategicPlanner";
            #region Construct and populate the Request Header
            RequestHeader = new ALServiceHeader();
            // Convert.ToUInt64 throws on non-numeric or negative text, so no facade is built from
            // a malformed session or user ID; a null string becomes 0.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            #endregion
            #region Create an object for Strategic Planner Web Service
            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");
            PlannerServiceObj = new ALStrategicPlannerWS();
            // Only overrides the proxy address when a URL is configured for ALStrategicPlannerWS;
            // otherwise the proxy's default address stays in effect.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url = PlannerWSURL;
            }
            // The proxy sends this header with each call, so every commitment method below carries
            // the same session, user, tenant and language.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
            #endregion
        }

        #region Commitment Methods
        /// <summary>
        /// Sends the XML straight to the service with no user fields and no budget check; the
        /// service may rewrite CommitmentXML through the ref parameter, and the returned string is
        /// the service's result text.
        /// </summary>
        public string CreateCommitment(ref string CommitmentXML)
        {
            string CommitmentCreate = null;
            try
            {
                CommitmentCreate = PlannerServiceObj.CreateCommitment(ref CommitmentXML);
                return CommitmentCreate;
            }
            catch (Exception exp)
            {
                // Rethrows the same exception object, so callers see the service or SOAP failure
                // with its original type and message.
                throw exp;
            }
        }

        /// <summary>
        /// Create path with defaults and budget validation; FlagCopyCommitment true skips
        /// AddUserFields and leaves the XML as given before the budget check.
        /// </summary>
        public string CreateCommitment(bool FlagCopyCommitment, ref string CommitmentXML)
        {
            string CommitmentCreate = null;
            try
            {
                if (!FlagCopyCommitment)
                {
                    // Runs before the budget check, so CommitmentXML gains modifier, status and
                    // creator elements even when the check later stops the creation, and the
                    // caller receives that enriched XML through ref.
                    AddUserFields("Create", ref CommitmentXML);
                }
                // Any non-empty result, whether error XML, a search error or an exception message,
                // keeps the commitment from reaching the service; null or empty lets creation
                // proceed.
                CommitmentCreate = this.BudgetCheckForCommitment(CommitmentXML, "Create");
                if (!string.IsNullOrEmpty(CommitmentCreate))
                {
                    return CommitmentCreate;
                }
                // Reached only when the budget check passed or was switched off in configuration.
                CommitmentCreate = PlannerServiceObj.CreateCommitment(ref CommitmentXML);
                return CommitmentCreate;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Deletes the commitment.
        /// </summary>
        /// <param name="CommitmentID">The commitment ID.</param>
        /// <returns>Error XML if any error occurred during the process</returns>
        public string DeleteCommitment(ulong CommitmentID)
        {
            string CommitmentDelete = null;
            try
            {
                // Deletion goes straight to the service; no budget figures are recalculated in
                // this facade.
                CommitmentDelete = PlannerServiceObj.DeleteCommitment(CommitmentID);
                return CommitmentDelete;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets the commitment based on Commitment ID
        /// </summary>
        /// <param name="SourceEntityID">The commitment ID.</param>
        /// <param name="CommitmentAttributesXML">The commitment attributes XML.</param>
        /// <param name="AssociationListXML">The association list XML.</param>
        /// <param name="ReturnCommitmentDetailsXML">The return commitment details XML.</param>
        /// <returns>Error XML if any error occurred during the process</returns>
        public string GetCommitment(ulong SourceEntityID, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML)
        {
            string CommitmentGet = null;
            try
            {
                // ReturnCommitmentDetailsXML is assigned through the service's out parameter, so
                // it is set whenever the call returns normally.
                CommitmentGet = PlannerServiceObj.GetCommitment(SourceEntityID, CommitmentAttributesXML, AssociationListXML, out ReturnCommitmentDetailsXML);
                return CommitmentGet;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets the commitment list using the filters specified in the input xml 
        /// The output will contain details like commitment number, commitment type, total commitment amount
        /// vendor and so forth.
        /// </summary>
        /// <param name="InputFilterXML">The input filter XML.</param>
        /// <param name="CommitmentAttributesXML">The commitment attributes XML.</param>
        /// <param name="AssociationListXML">The association list XML.</param>
        /// <param name="ReturnCommitmentDetailsXML">The return commitment details XML.</param>
        /// <returns>Error XML if any error occurred during the process</returns>
        public string GetCommitmentList(string InputFilterXML, string CommitmentAttributesXML, string AssociationListXML, out string ReturnCommitmentDetailsXML)
        {
            string CommitmentListGet = null;
            try
            {
                // Passes filters and attribute lists through unchanged; unlike the overload
                // further down, no search XML is built here.
                CommitmentListGet = PlannerServiceObj.GetCommitmentList(InputFilterXML, CommitmentAttributesXML, AssociationListXML, out ReturnCommitmentDetailsXML);
                return CommitmentListGet;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Updates the commitment.
        /// </summary>
        /// <param name="CommitmentXML">The commitment XML.</param>
        /// <returns>Error XML if any error occured during the process for every record.</returns>
        public string UpdateCommitment(ref string CommitmentXML, bool BudgetCheckRequired = true)
        {
            string CommitmentUpdateResult = null;
            try
            {
                // With the default true, the Edit branch of BudgetCheckForCommitment compares the
                // new amount against the stored commitment before updating; false sends the XML
                // straight to the service.
                if (BudgetCheckRequired)
                {
                    CommitmentUpdateResult = BudgetCheckForCommitment(CommitmentXML, "Edit");
                    if (!string.IsNullOrEmpty(CommitmentUpdateResult))
                    {
                        return CommitmentUpdateResult;
                    }
                }
                // The service may rewrite CommitmentXML through ref, and the caller then sees that
                // version.
                CommitmentUpdateResult = PlannerServiceObj.UpdateCommitment(ref CommitmentXML);
                return CommitmentUpdateResult;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets the commitment.
        /// </summary>
        /// <param name="FilterXML">The filter XML.</param>
        /// <param name="CommitmentXML">The commitment XML.</param>
        public string GetCommitmentEx(string FilterXML, out string CommitmentXML)
        {
            string Result = null;
            try
            {
                // CommitmentXML is filled through the service's out parameter; the return value is
                // the service's result string.
                Result = PlannerServiceObj.GetCommitmentEx(FilterXML, out CommitmentXML);
                return Result;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets the commitment process.
        /// </summary>
        /// <param name="PackageName">Name of the package.</param>
        /// <param name="CommitmentProcessList">The commitment process list.</param>
        public string GetCommitmentProcess(string PackageName, out string CommitmentProcessList)
        {
            string Result = null;
            // The service takes this argument by ref, so it needs a definite value before the
            // call; null goes in and the service fills it.
            CommitmentProcessList = null;
            try
            {
                Result = PlannerServiceObj.GetCommitmentProcess(PackageName, ref CommitmentProcessList);
                return Result;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Marks the commitment as void.
        /// </summary>
        /// <param name="CommitmentXML">The commitment XML.</param>
        public string MarkCommitmentAsVoid(string CommitmentXML)
        {
            string MarkVoid = null;
            try
            {
                // Voiding is delegated entirely to the service with no budget check, and the XML
                // is passed by value so the caller's string is not replaced.
                MarkVoid = PlannerServiceObj.MarkCommitmentAsVoid(CommitmentXML);
                return MarkVoid;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Sends field updates to the service without AddUserFields or a budget check; the result
        /// is the string that service call returns, and CommitmentXML may come back changed through
        /// ref.
        /// </summary>
        public string UpdateCommitmentFields(ref string CommitmentXML)
        {
            string MarkVoid = null;
            try
            {
                MarkVoid = PlannerServiceObj.UpdateCommitmentFields(ref CommitmentXML);
                return MarkVoid;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Adds the user fields in case of creation,updation,creation of copy..
        /// </summary>
        /// <param name="OperationMode">The operation mode.</param>
        /// <param name="CommitmentXML">The commitment XML.</param>
        public void AddUserFields(string OperationMode, ref string CommitmentXML)
        {
            XmlDocument doc = null;
            XmlNode node = null;
            XmlElement RootNode = null;
            XmlElement NewElement = null;
            try
            {
                doc = new XmlDocument();
                // LoadXml throws XmlException on malformed input; the catch rethrows it before the
                // final assignment, so CommitmentXML is left unchanged on failure.
                doc.LoadXml(CommitmentXML);

                RootNode = doc.DocumentElement;

                // The path is relative to the root, so only a direct child named
                // COMMITMENT_MODIFIER counts; an existing modifier is kept as it is, not
                // overwritten with the current user.
                node = RootNode.SelectSingleNode("COMMITMENT_MODIFIER");
                if (node == null)
                {
                    NewElement = doc.CreateElement("COMMITMENT_MODIFIER");
                    NewElement.SetAttribute("TYPE", "RELATION");
                    // InnerXml parses UserID as markup; a numeric user ID becomes plain text
                    // content.
                    NewElement.InnerXml = UserID;
                    RootNode.AppendChild(NewElement);
                }

                // The mode match ignores case through ToUpper, so Create and CREATE both add
                // status and creator; every other mode, such as Edit, adds only the modifier.
                if (OperationMode.ToUpper().Equals("CREATE"))
                {
                    // A commitment that already has a status keeps it; only a missing STATUS gets
                    // the value New.
                    node = RootNode.SelectSingleNode("STATUS");
                    if (node == null)
                    {
                        NewElement = doc.CreateElement("STATUS");
                        NewElement.InnerXml = "New";
                        RootNode.AppendChild(NewElement);
                    }

                    // doc.DocumentElement is the same element as RootNode, so this checks the
                    // root's direct children like the lookups above.
                    node = doc.DocumentElement.SelectSingleNode("COMMITMENT_CREATOR");
                    if (node == null)
                    {
                        NewElement = doc.CreateElement("COMMITMENT_CREATOR");
                        NewElement.InnerXml = UserID;
                        NewElement.SetAttribute("TYPE", "RELATION");
                        RootNode.AppendChild(NewElement);
                    }
                }
                // Serializes the whole document back into the ref argument with any added
                // elements; even when nothing was missing the XML is reserialized.
                CommitmentXML = doc.InnerXml;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Budget checks for commitment.
        /// OperationMode="Create"  means both create
        /// OperationMode="Edit"  means both Update or Modify
        /// </summary>
        /// <param name="CommitmentXML">The commitment XML.</param>
        /// <param name="OperationMode">The operation mode.</param>
        public string BudgetCheckForCommitment(string CommitmentXML, string OperationMode)
        {
            XmlDocument doc = null;
            XPathDocument SolConfigXMLDoc = null;
            XPathNavigator nav = null;
            string strmktActivityID = null;
            string strCommitmentID = null;
            // Defaults to NO, so when the configuration has no BUDGETCHECKFORCOMMITMENT node the
            // budget check runs.
            string flagOverrideBudgetCheck = "NO";
            decimal totCommittedAmount = 0;
            decimal UnspentBudgetOrAvailable = 0;
            decimal OldOutsatndingComAmount = 0;
            decimal invoicepaidamounttotal = 0;
            try
            {
                doc = new XmlDocument();
                doc.LoadXml(CommitmentXML);
                nav = doc.CreateNavigator();
                // A negative outstanding amount ends the check with null, meaning pass, before
                // configuration is read; a missing AMOUNT node leaves the total at 0 and the check
                // continues.
                if (nav.SelectSingleNode("//COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT") != null)
                {
                    // decimal.Parse uses the current culture and throws on empty or non-numeric
                    // text; such exceptions land in the catch below and come back as the message
                    // string.
                    totCommittedAmount = decimal.Parse(nav.SelectSingleNode("//COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);
                    if (totCommittedAmount < 0)
                    {
                        return null;
                    }
                }
                // Reads the tenant's SolutionConfiguration file on every call; the descendant
                // steps (//) find the flag at any depth below EXPENSESCONFIGURATION.
                SolConfigXMLDoc = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration"));
                nav = SolConfigXMLDoc.CreateNavigator();
                if (nav.SelectSingleNode("SolutionConfiguration//EXPENSESCONFIGURATION//BUDGETCHECKFORCOMMITMENT") != null)
                {
                    flagOverrideBudgetCheck = nav.SelectSingleNode("SolutionConfiguration//EXPENSESCONFIGURATION//BUDGETCHECKFORCOMMITMENT").Value;
                }
                // Validation runs only when the flag is NO in any letter case; any other value,
                // such as YES, returns null at once and the commitment is saved unchecked.
                if (string.Equals(flagOverrideBudgetCheck.ToUpper(), "NO"))
                {
                    // This mode match is exact and case-sensitive: only Create takes the creation
                    // branch, and every other value, including create in lower case, is handled as
                    // an edit.
                    if (OperationMode.Equals("Create"))
                    {
                        // Reparses the commitment because nav now points at the configuration
                        // document.
                        doc = new XmlDocument();
                        doc.LoadXml(CommitmentXML);
                        nav = doc.CreateNavigator();
                        // The value of COMMITMENT_LIST is used as the marketing activity ID in the
                        // search filter; a missing node makes .Value throw, which the catch turns
                        // into a message.
                        strmktActivityID = nav.SelectSingleNode("//COMMITMENT/COMMITMENT_LIST").Value;
                        totCommittedAmount = decimal.Parse(nav.SelectSingleNode("//COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);
                        StringBuilder strBudgetDetailsSearch = new StringBuilder(200);
                        // Builds a search for that one marketing activity, reading AVAILABLE from
                        // its financial summary; the session values fill the SESSIONINFO
                        // attributes as arguments {0} to {3}.
                        strBudgetDetailsSearch.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
														<FILTERLIST>
															<FILTER>
																<FILTERID>1</FILTERID>
																<EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
																<OPERATOR>EQUALTO</OPERATOR>
																<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
																<ISCASESENSITIVE>False</ISCASESENSITIVE>
															</FILTER>
														</FILTERLIST>
												<RELATIONSHIP NAME='MARKETINGACTIVITY_FINANCIALSUMMARY'>
												<SELECTLIST>
													<EXPRESSION>
														<FIELDNAME>AVAILABLE</FIELDNAME>
														<ALIAS>AVAILABLE</ALIAS>
													</EXPRESSION>
												</SELECTLIST>
												</RELATIONSHIP>
												</TARGETENTITY>
											  </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, strmktActivityID);
                        SearchConfiguration SearchConfigurationFacadeObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                        string BudgetDetailsResultXML = null;
                        string SearchResult = null;
                        // GetHierarchialData fills BudgetDetailsResultXML through ref; a non-null
                        // return is handed back as the check's failure text.
                        SearchResult = SearchConfigurationFacadeObj.GetHierarchialData(strBudgetDetailsSearch.ToString(), ref BudgetDetailsResultXML);
                        if (SearchResult != null)
                        {
                            return SearchResult;
                        }
                        doc.LoadXml(BudgetDetailsResultXML);
                        nav = doc.CreateNavigator();
                        // The descendant path takes the first AVAILABLE amount found under the
                        // activity's financial summary; a missing node throws and is reported
                        // through the catch.
                        UnspentBudgetOrAvailable = decimal.Parse(nav.SelectSingleNode("//*/MARKETINGACTIVITY_FINANCIALSUMMARY//FINANCIALSUMMARY//AVAILABLE//AMOUNT").Value);

                        XPathNodeIterator commitmentfilterIterator = nav.Select("//*/COMMITMENT_LIST/COMMITMENT");
                        while (commitmentfilterIterator.MoveNext())
                        {
                            if (strCommitmentID.Equals(commitmentfilterIterator.Current.SelectSingleNode("COMMITMENTID").Value))
                            {
                                OldOutsatndingComAmount = decimal.Parse(commitmentfilterIterator.Current.SelectSingleNode("OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);
                                break;
                            }
                        }
                        // Blocks creation when the commitment exceeds the available budget: 500
                        // available against a commitment of 600 gives -100 and an
                        // UNSPENT_NEGATIVE_AMOUNT error, while 600 against 600 gives 0 and passes.
                        if (UnspentBudgetOrAvailable - totCommittedAmount < 0)
                        {
                            ALErrorCommon objErrorTemp = new ALErrorCommon();
                            objErrorTemp.AppendError("UNSPENT_NEGATIVE_AMOUNT",
                                                        this.GetType().ToString(),
                                                        "BudgetCheckForCommitment"
                                                        , null
                                                        , null);
                            // ErrorCollectionXML becomes the result, so the caller sees a
                            // non-empty string and does not call the service.
                            return objErrorTemp.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        doc = new XmlDocument();
                        doc.LoadXml(CommitmentXML);
                        nav = doc.CreateNavigator();
                        // The commitment's own ID drives the search, because the edit path
                        // compares against the saved record's outstanding amount and invoices.
                        strCommitmentID = nav.SelectSingleNode("//COMMITMENT/COMMITMENTID").Value;
                        totCommittedAmount = decimal.Parse(nav.SelectSingleNode("//COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);
                        StringBuilder strBudgetDetailsSearch = new StringBuilder(200);
                        // Searches the saved commitment, pulling PAIDAMOUNT from each related
                        // invoice and AVAILABLE from the financial summary of the marketing
                        // activity reached through COMMITMENT_LIST.
                        strBudgetDetailsSearch.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>COMMITMENT</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
														<FILTERLIST>
															<FILTER>
																<FILTERID>1</FILTERID>
																<EXPRESSION>COMMITMENTID</EXPRESSION>
																<OPERATOR>EQUALTO</OPERATOR>
																<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
																<ISCASESENSITIVE>False</ISCASESENSITIVE>
															</FILTER>
														</FILTERLIST>
													<RELATIONSHIP NAME='COMMITMENT_TO_INVOICE'>
															<SELECTLIST>
																<EXPRESSION>
																	<FIELDNAME>PAIDAMOUNT</FIELDNAME>
																	<ALIAS>PAIDAMOUNT</ALIAS>
																</EXPRESSION>
															</SELECTLIST>
													</RELATIONSHIP>
													<RELATIONSHIP NAME='COMMITMENT_LIST'>
														<RELATIONSHIP NAME='MARKETINGACTIVITY_FINANCIALSUMMARY'>
															<SELECTLIST>
																<EXPRESSION>
																	<FIELDNAME>AVAILABLE</FIELDNAME>
																	<ALIAS>AVAILABLE</ALIAS>
																</EXPRESSION>
															</SELECTLIST>
														</RELATIONSHIP>
												</RELATIONSHIP>
												</TARGETENTITY>
											  </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, strCommitmentID);
                        SearchConfiguration SearchConfigurationFacadeObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                        string BudgetDetailsResultXML = null;
                        string SearchResult = null;
                        SearchResult = SearchConfigurationFacadeObj.GetHierarchialData(strBudgetDetailsSearch.ToString(), ref BudgetDetailsResultXML);
                        if (SearchResult != null)
                        {
                            return SearchResult;
                        }
                        doc.LoadXml(BudgetDetailsResultXML);
                        nav = doc.CreateNavigator();
                        // An absolute path from the COMMITMENTCOLLECTION root; it needs exactly
                        // this nesting in the search result, and any missing level makes .Value
                        // throw.
                        UnspentBudgetOrAvailable = decimal.Parse(nav.SelectSingleNode("COMMITMENTCOLLECTION/COMMITMENT/COMMITMENT_LIST/MARKETINGACTIVITY/MARKETINGACTIVITY_FINANCIALSUMMARY/FINANCIALSUMMARY/AVAILABLE/AMOUNT").Value);

                        // Sums the paid amounts over every invoice linked to the commitment; with
                        // no invoices the total stays 0.
                        XPathNodeIterator filterIterator = nav.Select("//*/COMMITMENT_TO_INVOICE/INVOICE");
                        while (filterIterator.MoveNext())
                        {
                            invoicepaidamounttotal += decimal.Parse(filterIterator.Current.SelectSingleNode("PAIDAMOUNT/AMOUNT").Value);
                        }

                        // The edited amount may not fall below what has already been paid: a new
                        // total of 300 with invoices paying 400 returns
                        // ERR_SP_COMMITMENT_NEGATIVE_AMOUNT.
                        if (totCommittedAmount < invoicepaidamounttotal)
                        {
                            ALErrorCommon objErrorTemp = new ALErrorCommon();
                            objErrorTemp.AppendError("ERR_SP_COMMITMENT_NEGATIVE_AMOUNT",
                                                        this.GetType().ToString(),
                                                        "BudgetCheckForCommitment"
                                                        , null
                                                        , null);
                            return objErrorTemp.ErrorCollectionXML;
                        }
                        // The outstanding amount as currently stored, read from the search result
                        // rather than from the incoming XML, so it holds the value before this
                        // edit.
                        OldOutsatndingComAmount = decimal.Parse(nav.SelectSingleNode("COMMITMENTCOLLECTION/COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);

                        // Extra budget this edit would use: new total 1000, stored outstanding 700
                        // and paid 200 give 1000 - (700 + 200) = 100; lowering the amount gives a
                        // negative value, which adds to the headroom below.
                        decimal NewOutStngComAmt = totCommittedAmount - (OldOutsatndingComAmount + invoicepaidamounttotal);
                        // With that 100 and 80 available, 80 - 100 = -20 and the edit is refused
                        // with UNSPENT_NEGATIVE_AMOUNT; with 150 available it passes.
                        if (UnspentBudgetOrAvailable - NewOutStngComAmt < 0)
                        {
                            ALErrorCommon objErrorTemp = new ALErrorCommon();
                            objErrorTemp.AppendError("UNSPENT_NEGATIVE_AMOUNT",
                                                        this.GetType().ToString(),
                                                        "BudgetCheckForCommitment"
                                                        , null
                                                        , null);
                            return objErrorTemp.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exp)
            {
                // Any failure, such as malformed XML, a missing node or an unparsable amount,
                // returns the exception message instead of throwing, and the create and update
                // callers stop on it as on error XML.
                return exp.Message;
            }
            // Null means the check passed.
            return null;
        }

        #endregion


        /// <summary>
        /// Gets the commitment list.
        /// </summary>
        /// <param name="SearchFilters">The search filters.</param>
        /// <param name="CommitmentList_For_Activity">The commitment list for activity.</param>
        /// <param name="BMGroupAccessReq">if set to <c>true</c> [BM group access req].</param>
        /// <param name="BMGroupAccess">if set to <c>true</c> [BM group access].</param>
        /// <param name="ShowAllBudgets">if set to <c>true</c> [show all budgets].</param>
        /// <param name="CompAccessReq">if set to <c>true</c> [comp access req].</param>
        /// <param name="CompAccess">if set to <c>true</c> [comp access].</param>
        /// <param name="bApprovalFilter">if set to <c>true</c> [B approval filter].</param>
        public string GetCommitmentList(string SearchFilters, ref string CommitmentList_For_Activity, bool BMGroupAccessReq = false,
                                                                        bool BMGroupAccess = false,
                                                                        bool ShowAllBudgets = false,
                                                                        bool CompAccessReq = false,
                                                                        bool CompAccess = false, bool bApprovalFilter = false)
        {
            SearchConfiguration objSearchConfiguration = null;
            StringBuilder sb = null;
            string strTransResult = null;
            StringBuilder sb_RelationshipFilters = null;
            StringBuilder PassthroughSearch = null;
            string strLineItemFilters = null;
            string strPassthroughSearch = null;

            try
            {
                // sb_RelationshipFilters stays empty unless the caller supplies ParentFilter
                // entries, and its length later chooses which search template is used.
                sb_RelationshipFilters = new StringBuilder();
                PassthroughSearch = new StringBuilder();
                // Null or empty SearchFilters skips all filter splitting, leaving only the fixed
                // status filter on the commitment relationship.
                if (!string.IsNullOrEmpty(SearchFilters))
                {
                    XPathDocument doc = null;
                    XPathNavigator nav = null;
                    XPathNodeIterator ParentNodeFilterListIder = null;
                    // SearchFilters needs FILTERLIST as its root element, since the selections
                    // below are relative to the document root.
                    doc = new XPathDocument(new System.IO.StringReader(SearchFilters));
                    nav = doc.CreateNavigator();
                    // Filters whose FILTERID is neither ParentFilter nor 7 are copied unchanged
                    // into the commitment relationship's filter list.
                    ParentNodeFilterListIder = nav.Select("FILTERLIST/FILTER [FILTERID/text()!='ParentFilter' and FILTERID/text() !='7']");
                    if (ParentNodeFilterListIder.Count > 0)
                    {
                        while (ParentNodeFilterListIder.MoveNext())
                        {
                            PassthroughSearch.Append(ParentNodeFilterListIder.Current.OuterXml);
                        }
                    }

                    // Filters whose FILTERID contains 7 describe cost categories;
                    // getAssociatedLineItems turns them into one line item IN filter, or returns
                    // null when there are none, and appending null adds nothing.
                    ParentNodeFilterListIder = nav.Select("FILTERLIST/FILTER[contains(FILTERID,'7')]");
                    strLineItemFilters = getAssociatedLineItems(ParentNodeFilterListIder);
                    PassthroughSearch.Append(strLineItemFilters);

                    // ParentFilter entries become filters on the marketing activity itself rather
                    // than on its commitments.
                    ParentNodeFilterListIder = nav.Select("FILTERLIST/FILTER[contains(FILTERID,'ParentFilter')]");
                    if (ParentNodeFilterListIder.Count != 0)
                    {
                        sb_RelationshipFilters.AppendFormat("<FILTERLIST>");

                        // Group access with ShowAllBudgets, or compensation access, leaves out the
                        // budget manager filter so all activities are listed; otherwise only
                        // activities where the current user is BUDGETMANAGER are returned.
                        if (BMGroupAccessReq == true && BMGroupAccess == true && ShowAllBudgets == true)//For BM group access
                        {
                        }
                        else if (CompAccessReq == true && CompAccess == true)//For Compensation Admn Access
                        {
                        }
                        else
                        {
                            sb_RelationshipFilters.AppendFormat(@"<FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>USERID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                <RELATIONSHIPNAME>BUDGETMANAGER</RELATIONSHIPNAME>
			                                                </FILTER>
                                                           "
                                                              , UserID);
                        }

                        // Adds the condition that BUDGETAPPROVED equals 1 on the activity.
                        if (bApprovalFilter)
                        {
                            sb_RelationshipFilters.Append(@"<FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>BUDGETAPPROVED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>		                                                       
                                                    </FILTER>");
                        }

                        // Parent filters are renumbered from 3 because IDs 1 and 2 belong to the
                        // user and approval filters above.
                        int ParentChildFiterCount = 3;
                        while (ParentNodeFilterListIder.MoveNext())
                        {
                            sb_RelationshipFilters.Append("<FILTER>");
                            // Copies every child except FILTERID, then writes the new ID, so two
                            // parent filters get IDs 3 and 4 whatever IDs they arrived with.
                            XPathNodeIterator ChildNodesIter = ParentNodeFilterListIder.Current.SelectChildren(XPathNodeType.Element);
                            while (ChildNodesIter.MoveNext())
                            {
                                if (!(ChildNodesIter.Current.Name.Equals("FILTERID")))
                                {
                                    sb_RelationshipFilters.Append(ChildNodesIter.Current.OuterXml);
                                }
                            }
                            sb_RelationshipFilters.AppendFormat("<FILTERID>{0}</FILTERID>", ParentChildFiterCount.ToString());
                            ParentChildFiterCount++;
                            sb_RelationshipFilters.Append("</FILTER>");
                        }
                        sb_RelationshipFilters.Append("</FILTERLIST>");
                    }
                }

                ListFacade objListFacade = new ListFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                sb = new StringBuilder();
                StringBuilder sbSearch = new StringBuilder();

                // Commitment relationship template: selects commitment fields, always excludes
                // Continued status with filter 1, inserts the passthrough and line item filters at
                // {0}, and nests vendor ID and name.
                sb.AppendFormat(@"        <RELATIONSHIP NAME='COMMITMENT_LIST'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>COMMITMENTID</FIELDNAME>
	                                                            <ALIAS>COMMITMENTID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>COMMITMENTNUMBER</FIELDNAME>
	                                                            <ALIAS>COMMITMENTNUMBER</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>DUEON</FIELDNAME>
	                                                            <ALIAS>DUEON</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>COMMITTEDON</FIELDNAME>
	                                                            <ALIAS>COMMITTEDON</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>STATUS</FIELDNAME>
	                                                            <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>INITIALCOMMITTEDAMOUNT</FIELDNAME>
	                                                            <ALIAS>INITIALCOMMITTEDAMOUNT</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>OUTSTANDINGCOMMITTEDAMOUNT</FIELDNAME>
	                                                            <ALIAS>OUTSTANDINGCOMMITTEDAMOUNT</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>TITLE</FIELDNAME>
	                                                            <ALIAS>TITLE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>STATUS</EXPRESSION>
				                                                <OPERATOR>NOTEQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>Continued</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                            {0}
                                                        </FILTERLIST>
                                                        <SORTLIST>
                                                            <SORTEXPRESSION>
                                                                <SORTORDER>DESC</SORTORDER>
                                                                <COLUMNNAME>TITLE</COLUMNNAME>
                                                            </SORTEXPRESSION>
                                                            <SORTEXPRESSION>
                                                                <SORTORDER>ASC</SORTORDER>
                                                                <COLUMNNAME>TITLE</COLUMNNAME>
                                                            </SORTEXPRESSION>
                                                        </SORTLIST>                                                                                                             
                                                        <RELATIONSHIP NAME='COMMITMENT_TO_VENDOR'>  
                                                               <SELECTLIST>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>VENDORSID</FIELDNAME>
	                                                                    <ALIAS>VENDORSID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>NAME</FIELDNAME>
	                                                                    <ALIAS>NAME</ALIAS>
                                                                    </EXPRESSION>                                                                                                                                     
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>                                                        
                                                      </RELATIONSHIP>", PassthroughSearch.ToString());

                // Without ParentFilter entries the activity filter list is built here instead, and
                // it is written only when at least one filter goes into it.
                if (sb_RelationshipFilters.Length == 0)
                {
                    sbSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
				                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
				                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>"
                                                        , CurrentLanguage, TenantName, UserID, SessionID);

                    // && binds tighter than ||, so this reads as (no group access and no
                    // compensation access) or approval filter; with group access and no approval
                    // filter the FILTERLIST is left out entirely rather than written empty.
                    if (!(BMGroupAccessReq == true && BMGroupAccess == true && ShowAllBudgets == true) && !(CompAccessReq == true && CompAccess == true) || bApprovalFilter)
                    {
                        sbSearch.AppendFormat("   <FILTERLIST>");
                        if (BMGroupAccessReq == true && BMGroupAccess == true && ShowAllBudgets == true)//For BM group access
                        {
                        }
                        else if (CompAccessReq == true && CompAccess == true)//For Compensation Admn Access
                        {
                        }
                        else
                        {
                            sbSearch.AppendFormat(@"<FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>USERID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                <RELATIONSHIPNAME>BUDGETMANAGER</RELATIONSHIPNAME>
			                                                </FILTER>"
                                                            , UserID);
                        }

                        if (bApprovalFilter)
                        {
                            sbSearch.Append(@"<FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>BUDGETAPPROVED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>		                                                       
                                                    </FILTER>");
                        }

                        sbSearch.AppendFormat("</FILTERLIST>");
                    }

                    // The commitment relationship follows the activity filter list inside
                    // TARGETENTITY.
                    sbSearch.AppendFormat(@"    {0}
                                                    </TARGETENTITY>
                                                  </SEARCH>", sb.ToString());
                }
                else
                {
                    // Parent filters exist, so the prebuilt activity filter list goes in at {3}
                    // and the commitment relationship at {4}; SessionID is argument {5} in this
                    // template.
                    sbSearch.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{5}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
				                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
				                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>                                                        
                                                           {3}   
                                                           {4}                                                     
                                                     </TARGETENTITY>
                                                  </SEARCH>", CurrentLanguage, TenantName, UserID, sb_RelationshipFilters.ToString(), sb.ToString(), SessionID);
                }
                strPassthroughSearch = sbSearch.ToString();
                // When more than one filter on the commitment relationship tests STATUS, adds a
                // FILTERCOMBINATION that ANDs them together with the remaining filters.
                AddFilterCombinationInSearchXML(ref strPassthroughSearch, "SEARCH/TARGETENTITY/RELATIONSHIP[@NAME='COMMITMENT_LIST']", "STATUS");

                // CommitmentList_For_Activity receives the hierarchical result through ref; the
                // return value is the search's error text.
                strTransResult = objSearchConfiguration.GetHierarchialData(strPassthroughSearch, ref CommitmentList_For_Activity);
                return strTransResult;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Determines whether [is commitment number auto generated].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is commitment number auto generated]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCommitmentNumberAutoGenerated()
        {
            XPathDocument SolnConfigXmlDocNav = null;
            XPathNavigator CommitmentNumberNav = null;
            string CommitmentNumberAuto = null;

            try
            {
                SolnConfigXmlDocNav = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration"));
                // Unlike the budget flag lookup, this path uses direct child steps, so the element
                // must sit immediately under EXPENSESCONFIGURATION.
                CommitmentNumberNav = SolnConfigXmlDocNav.CreateNavigator().SelectSingleNode("SolutionConfiguration/EXPENSESCONFIGURATION/AUTOGENERATECOMMITMENTNUMBER");

                if (CommitmentNumberNav != null)
                {
                    CommitmentNumberAuto = CommitmentNumberNav.Value;
                    // True only for YES in any letter case; a missing node, empty text or any
                    // other value gives false.
                    if (!string.IsNullOrEmpty(CommitmentNumberAuto) && CommitmentNumberAuto.Equals("YES", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return false;
        }

        /// <summary>
        /// Gets the auto generated commitment number.
        /// </summary>
        public string GetAutoGeneratedCommitmentNumber()
        {
            // A separate header type from the SolreVo proxy namespace, filled from the same
            // session values as the planner header.
            SolreVo.ALServiceHeader RequestHeader = null;
            SolreVo.InfrastructureService ServiceObj = null;
            Exception exception = null;
            string NextId = null;
            string SeriesResult = null;

            try
            {
                #region Construct and populate the Request Header
                RequestHeader = new SolreVo.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = CurrentLanguage;
                #endregion

                #region Create an object for Infrastructure Web Service
                ServiceObj = new SolreVo.InfrastructureService();
                ServiceObj.ALServiceHeaderValue = RequestHeader;
                // The endpoint comes from ALCommon under the SolreVo key rather than from this
                // facade's GetWebServiceURL.
                ServiceObj.Url = ALCommon.GetWebServiceURL("SolreVo");
                #endregion
                // Asks for the next value of the Commitment Series; the number comes back through
                // ref in NextId, and a non-empty return string holds an error message.
                SeriesResult = ServiceObj.GetNextIDInSeries("Commitment Series", ref NextId);
                if (!string.IsNullOrEmpty(SeriesResult))
                {
                    // The service message becomes the inner exception, so callers see a general
                    // message with the detail beneath it.
                    exception = new Exception(SeriesResult);
                    throw new Exception("Error while retrieving commitments.", exception);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            // Reached only when the series call reported no error.
            return NextId;
        }

        #region Private Functions

        /// <summary>
        /// Adds or replaces a FILTERCOMBINATION in the filter list under str_Xpath when several
        /// filters share the expression str_ExpressionText, ANDing them with all other filters of
        /// that list; with zero or one match the XML is left untouched.
        /// </summary>
        private void AddFilterCombinationInSearchXML(ref string str_SearchXML, string str_Xpath, string str_ExpressionText)
        {
            XmlDocument doc = null;
            doc = new XmlDocument();
            doc.LoadXml(str_SearchXML);
            XPathNavigator objXPathNavigator = doc.CreateNavigator();
            StringBuilder sb = new StringBuilder(50);
            // str_ExpressionText is placed between single quotes in the XPath, so it must not
            // itself contain a quote.
            XPathNodeIterator filterIterator = objXPathNavigator.Select(str_Xpath + "/FILTERLIST/FILTER[EXPRESSION/text()='" + str_ExpressionText + "']");
            if (filterIterator.Count > 1)
            {
                // For matching IDs 1 and 3 the loop builds ((1)AND(3)); the length test skips AND
                // before the first entry because only the opening parenthesis is present then.
                sb.Append("(");
                foreach (XPathNavigator item in filterIterator)
                {
                    if (sb.Length > 1)
                    {
                        sb.Append("AND");
                    }
                    sb.AppendFormat("({0})", item.SelectSingleNode("FILTERID").InnerXml);
                }
                sb.Append(")");
                // Each remaining filter is appended with AND, so a further filter 4 gives
                // ((1)AND(3))AND(4).
                filterIterator = objXPathNavigator.Select(str_Xpath + "/FILTERLIST/FILTER[EXPRESSION/text()!='" + str_ExpressionText + "']");
                foreach (XPathNavigator item in filterIterator)
                {
                    sb.Append("AND");
                    sb.AppendFormat("({0})", item.SelectSingleNode("FILTERID").InnerXml);
                }
                XmlElement eleFilterCombination;
                XmlElement eleRoot;
                eleRoot = (XmlElement)doc.SelectSingleNode(str_Xpath + "/FILTERLIST");
                if (eleRoot != null)
                {
                    eleFilterCombination = (XmlElement)eleRoot.SelectSingleNode("FILTERCOMBINATION");
                    if (eleFilterCombination != null)
                    {
                        // The whole expression is wrapped once more, so the stored value is
                        // (((1)AND(3))AND(4)); an existing combination is replaced, not merged.
                        eleFilterCombination.InnerXml = "(" + sb.ToString() + ")";
                    }
                    else
                    {
                        // Rewriting InnerXml reparses the list's existing children together with
                        // the new element, which comes last.
                        eleRoot.InnerXml = eleRoot.InnerXml + "<FILTERCOMBINATION>(" + sb.ToString() + ")</FILTERCOMBINATION>";
                    }
                }
                // Written back only when a combination was built.
                str_SearchXML = doc.InnerXml;
            }
        }

        /// <summary>
        /// Gets the associated line items.
        /// </summary>
        /// <param name="FilterListNode"></param>
        private String getAssociatedLineItems(XPathNodeIterator FilterListNode)
        {
            StringBuilder sb = null;
            StringBuilder sbInnerFilters = null;
            SearchConfiguration objSearchConFacade = null;
            string strTransResult = null;
            string SearchResult = null;
            XPathDocument XDoc = null;
            XPathNavigator Xnav = null;
            XPathNodeIterator iterator = null;
            StringBuilder sbLineItems = null;

            sbInnerFilters = new StringBuilder(50);
            sb = new StringBuilder(100);
            sbLineItems = new StringBuilder(50);

            // Returns null when there are no cost category filters, which the caller appends as
            // nothing.
            if (FilterListNode.Count == 0)
                return null;

            // The caller's cost category filters are reused unchanged as the COSTCATEGORY search
            // filters.
            while (FilterListNode.MoveNext())
            {
                sbInnerFilters.Append(FilterListNode.Current.OuterXml);
            }

            // Searches cost categories matching those filters and selects the IDs of their line
            // items.
            sb.Append(@"<SEARCH>
                            <TARGETOBJECT>COSTCATEGORY</TARGETOBJECT>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO ");
            sb.AppendFormat("Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>",
                                                                    CurrentLanguage, TenantName, UserID, SessionID);
            sb.Append(@"<TARGETENTITY>
                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                             <SELECTLIST>
                             <EXPRESSION>
							<FIELDNAME>COSTCATEGORYID</FIELDNAME>
							<ALIAS>COSTCATEGORYID</ALIAS>
						    </EXPRESSION>
						    <EXPRESSION>
							    <FIELDNAME>NAME</FIELDNAME>
							    <ALIAS>NAME</ALIAS>
						    </EXPRESSION>
                             </SELECTLIST>
                            <FILTERLIST>");
            sb.Append(sbInnerFilters.ToString());
            sb.Append(@"</FILTERLIST><RELATIONSHIP NAME='COSTCATEGORY_LINEITEMS'>
					         <SELECTLIST>
						            <EXPRESSION>
							            <FIELDNAME>LINEITEMSID</FIELDNAME>
							            <ALIAS>LINEITEMSID</ALIAS>
						            </EXPRESSION>
					            </SELECTLIST>
				            </RELATIONSHIP>");
            sb.Append(@"</TARGETENTITY>
                             </SEARCH>");
            objSearchConFacade = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            SearchResult = objSearchConFacade.GetHierarchialData(sb.ToString(), ref strTransResult);
            // Empties the buffer so it can hold the resulting line item filter.
            sbInnerFilters.Remove(0, sbInnerFilters.Length);
            // A search error drops the line item filter altogether by returning null.
            if (!string.IsNullOrEmpty(SearchResult))
            {
                return null;
            }
            else
            {
                XDoc = new XPathDocument(new System.IO.StringReader(strTransResult));
                Xnav = XDoc.CreateNavigator();
                iterator = Xnav.Select("COSTCATEGORYCOLLECTION/COSTCATEGORY/COSTCATEGORY_LINEITEMS/LINEITEMS/LINEITEMSID");
                sbLineItems = new StringBuilder(50);
                // The new filter keeps ID 7 and matches commitments through COMMITMENT_LINEITEM
                // whose line item ID is in the list.
                sbInnerFilters.Append(@"<FILTER>
                                    <FILTERID>7</FILTERID>
                                    <EXPRESSION>LINEITEMSID</EXPRESSION>
                                    <RELATIONSHIPNAME>COMMITMENT_LINEITEM</RELATIONSHIPNAME>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <OPERATOR>IN</OPERATOR>
                                    <EXPRESSIONVALUE>(");
                // With no line items found, the list holds just 1.
                if (iterator.Count == 0)
                {
                    sbLineItems.Append("1,");
                }
                else
                {
                    // IDs 12 and 15 give 12,15 once the trailing comma is removed below, so the
                    // value reads (12,15).
                    while (iterator.MoveNext())
                    {
                        sbLineItems.Append(iterator.Current.InnerXml);
                        sbLineItems.Append(",");
                    }
                }
                if (sbLineItems.Length > 0)
                    sbLineItems.Remove(sbLineItems.Length - 1, 1);
                sbInnerFilters.Append(sbLineItems.ToString());

                sbInnerFilters.Append(@")</EXPRESSIONVALUE></FILTER>");
                return sbInnerFilters.ToString();
            }
        }
        #endregion
    }
}
