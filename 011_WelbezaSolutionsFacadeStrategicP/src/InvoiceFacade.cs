/*
 * Wraps the strategic planner web service's invoice calls for one user session, and adds local
 * work around some of them: reading fiscal and expense settings from the solution configuration
 * file, checking budgets before an update, and building SEARCH XML for role-based invoice lists.
 * Each constructor builds one service header from the session, user, tenant and language and
 * attaches it to a single proxy, so every later call on the instance carries that identity.
 * UpdateInvoice runs BudgetCheckForInvoice first and calls the service only when that check
 * returns nothing. GetInvoiceListAsPerRole reshapes the caller's filters, asks
 * getAssociatedLineItems for a line-item filter, and hands the finished SEARCH document to
 * SearchConfiguration.GetHierarchialData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Welbeza.WebServices.ALStrategicPlannerWS;

using Welbeza.Solutions.Facade.CommonFacade;

using System.Xml.XPath;
using System.IO;
using System.Security;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// The session values inherited from BaseFacade (SessionID, UserID, TenantName,
    /// CurrentLanguage, SolutionName) are read again by the methods that build SEARCH XML or a
    /// second service header. They must therefore match what the constructors put into
    /// RequestHeader.
    /// </summary>
    public class InvoiceFacade : BaseFacade
    {
        /// <summary>
        /// Built once per instance. The proxy keeps it through ALServiceHeaderValue, so every
        /// pass-through call sends the same session identity.
        /// </summary>
        ALServiceHeader RequestHeader;
        /// <summary>
        /// Shared by all pass-through methods. GetAutoGeneratedInvoiceNumber and the search-based
        /// methods use other service objects instead.
        /// </summary>
        ALStrategicPlannerWS PlannerServiceObj;
        /// <summary>
        /// Null when no URL is found for the service name. In that case the proxy keeps its own
        /// default endpoint.
        /// </summary>
        string PlannerWSURL;

        #region Constructors

        /// <summary>
        /// After the base constructor runs, SolutionName is fixed to "StrategicPlanner". That value
        /// decides which configuration file CreateInvoice, IsInvoiceNumberAutoGenerated and
        /// BudgetCheckForInvoice read.
        /// </summary>
        public InvoiceFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) : base (SessionID, UserID, TenantName, CurrentLanguage)
        {
            SolutionName = "StrategicPlanner";
            RequestHeader = new ALServiceHeader();
            // Convert.ToUInt64 throws FormatException for non-numeric text and OverflowException
            // for negative values, so a bad session or user ID makes construction fail. A null
            // string converts to 0.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj = new ALStrategicPlannerWS();
            // The endpoint is only overridden when a URL was actually found.
            if (PlannerWSURL != null)
                PlannerServiceObj.Url = PlannerWSURL;

            // The header must be fully filled before this point, because the same object is sent
            // on every request made through the proxy.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }

        /// <summary>
        /// Same setup as the first constructor, except that SolutionName comes from the caller
        /// through the base constructor and is not overwritten here.
        /// </summary>
        public InvoiceFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage,string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage,SolutionName)
        {
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj = new ALStrategicPlannerWS();
            if (PlannerWSURL != null)
                PlannerServiceObj.Url = PlannerWSURL;

            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }
        #endregion

        /// <summary>
        /// Sends the invoice XML to the service together with three fiscal settings copied from the
        /// solution configuration file. The service may rewrite InvoiceXML through the ref
        /// parameter. No budget check runs on this path, unlike UpdateInvoice.
        /// </summary>
        public string CreateInvoice(ref string InvoiceXML)
        {
            String ReturnVal = null;
            string strFilePath = null;
            StringBuilder strConfiguration = null;
            XPathDocument xPathDocPath;
            XPathNavigator xPathNav;
            XPathNavigator xPathNode;
            StrategicPlanner_Helper objHelper = null;
            try
            {
                objHelper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage, SolutionName);
                // The configuration path is resolved through StrategicPlanner_Helper using the
                // current SolutionName. IsInvoiceNumberAutoGenerated and BudgetCheckForInvoice
                // resolve it through ALSolutionCommon instead.
                strFilePath = objHelper.GetConfigurationXMLPath(SolutionName, "", "SolutionConfiguration");

                strConfiguration = new StringBuilder(1000);

                // The file is parsed again on every call. Nothing is cached between invoices.
                xPathDocPath = new XPathDocument(strFilePath);
                xPathNav = xPathDocPath.CreateNavigator();
                // Every later lookup is relative to the SolutionConfiguration root. If that
                // element is absent, xPathNav becomes null and the next SelectSingleNode throws.
                xPathNav = xPathNav.SelectSingleNode("SolutionConfiguration");

                strConfiguration.Append("<CONFIGURATION>");

                // OuterXml copies each element with its own tags, so the service receives
                // <CONFIGURATION><FISCALYEARREQUIRED>…</FISCALYEARREQUIRED><FISCALMONTH>…</FISCALMONTH><FISCALMONTHFORPREVIOUSYEAR>…</FISCALMONTHFORPREVIOUSYEAR></CONFIGURATION>.
                // A missing element yields null, and reading OuterXml then throws
                // NullReferenceException, so all three elements must exist.
                xPathNode = xPathNav.SelectSingleNode("FISCALYEARREQUIRED");
                strConfiguration.Append(xPathNode.OuterXml);

                xPathNode = xPathNav.SelectSingleNode("FISCALMONTH");
                strConfiguration.Append(xPathNode.OuterXml);

                xPathNode = xPathNav.SelectSingleNode("FISCALMONTHFORPREVIOUSYEAR");
                strConfiguration.Append(xPathNode.OuterXml);

                strConfiguration.Append("</CONFIGURATION>");

                // The service's result string is returned unchanged. InvoiceXML now holds whatever
                // the service wrote back.
                ReturnVal = PlannerServiceObj.CreateInvoice(ref InvoiceXML, strConfiguration.ToString());
                return ReturnVal;
            }
            catch (Exception ex)
            {
                // Configuration, parsing and service failures all reach the caller as exceptions.
                // This method never turns them into a return value.
                throw ex;
            }
        }

        /// <summary>
        /// Forwards the ID to the service and returns its string unchanged. Exceptions propagate to
        /// the caller.
        /// </summary>
        public string DeleteInvoice(ulong InvoiceID)
        {
            String ReturnVal = null;
            try
            {
                ReturnVal = PlannerServiceObj.DeleteInvoice(InvoiceID);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetInvoice(ulong SourceEntityID, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceDetailsXML)
        {
            String ReturnVal = null;
            try
            {
                // The out parameter is filled directly by the forwarded service call, so nothing
                // is post-processed here.
                ReturnVal = PlannerServiceObj.GetInvoice(SourceEntityID, InvoiceAttributesXML, AssociationListXML, out ReturnInvoiceDetailsXML);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetInvoiceList(string InputFilterXML, string InvoiceAttributesXML, string AssociationListXML, out string ReturnInvoiceListXML)
        {
            String ReturnVal = null;
            try
            {
                // Filter, attribute and association XML are passed through as given. The list XML
                // comes back only through the out parameter.
                ReturnVal = PlannerServiceObj.GetInvoiceList(InputFilterXML, InvoiceAttributesXML, AssociationListXML, out ReturnInvoiceListXML);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Budget check in Edit mode, then save. A non-empty check result is returned as-is and the
        /// service is never called, leaving InvoiceXML untouched. That result can be ALErrorCommon
        /// error XML, a search error, or an exception message.
        /// </summary>
        public string UpdateInvoice(ref string InvoiceXML)
        {
            String ReturnVal = null;
            try
            {
                // Mode "Edit" sends BudgetCheckForInvoice down its non-Create branch. That branch
                // charges only the change in paid amount against the budget, not the full amount.
                ReturnVal = BudgetCheckForInvoice(InvoiceXML, "Edit");
                if (!String.IsNullOrEmpty(ReturnVal))
                    return ReturnVal;

                // Reached only when the check returned null or an empty string.
                ReturnVal = PlannerServiceObj.UpdateInvoice(ref InvoiceXML);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Pass-through. The service may rewrite InvoicesXML through the ref parameter.
        /// </summary>
        public string ReconcileBatch(ref string InvoicesXML)
        {
            String ReturnVal = null;
            try
            {
                ReturnVal = PlannerServiceObj.ReconcileBatch(ref InvoicesXML);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetInvoiceEx(string FilterXML, out string InvoicesXML)
        {
            String ReturnVal = null;
            try
            {
                // Pass-through. InvoicesXML is filled by the service call.
                ReturnVal = PlannerServiceObj.GetInvoiceEx(FilterXML, out InvoicesXML);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds a SEARCH document on MARKETINGACTIVITY whose invoice relationships carry the
        /// caller's filters, then runs it through SearchConfiguration. Filters are sorted by
        /// FILTERID: 'ParentFilter' entries go on the target entity, entries whose ID contains 9
        /// become a line-item filter, and all others apply to the invoice relationships. The flags
        /// decide whether a user filter through BUDGETMANAGER and an approval filter are added.
        /// With all defaults false, the user filter is added and the approval filter is not.
        /// </summary>
        public string GetInvoiceListAsPerRole(string SearchFilters, out string InvoiceList, Boolean BMGroupAccessReq = false, Boolean BMGroupAccess = false, Boolean ShowAllBudgets = false, Boolean CompAccessReq = false, Boolean CompAccess = false, Boolean bApprovalFilter = false)
        {
            SearchConfiguration objSearch = null;
            StringBuilder strSearchCommnetsXml = null;
            String strReturnVal = null;
            StringBuilder strTargetEntityInvoiceFilterXML = null;
            StringBuilder sbSelectStmtTargetEntity = null;
            String strInvoiceList = null;
            String associatedLineItems = null;
            String strInvoiceListXML = null;
            try
            {
                // A new SearchConfiguration is created per call from the facade's session values.
                // It is separate from the planner proxy.
                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);//Get the Invoices based on the filters
                strSearchCommnetsXml = new StringBuilder();

                strTargetEntityInvoiceFilterXML = new StringBuilder();
                sbSelectStmtTargetEntity = new StringBuilder();

                
                // With null or empty SearchFilters nothing is parsed. Both invoice relationships
                // then get an empty FILTERLIST, and only the flag-driven filters below apply.
                if (!string.IsNullOrEmpty(SearchFilters))
                {
                    XPathDocument xPathDoc = new XPathDocument(new StringReader(SearchFilters));
                    XPathNavigator xPathNav = xPathDoc.CreateNavigator();
                    // Picks the plain filters: everything except ParentFilter and an ID of exactly
                    // 9. An ID such as 19 is taken here, and the contains('9') query below takes
                    // it as well.
                    XPathNodeIterator projectFilterListIter = xPathNav.Select("FILTERLIST/FILTER [FILTERID/text()!='ParentFilter' and FILTERID/text() !='9']");
                    XPathNodeIterator parentFilterListIter = null;

                    while (projectFilterListIter.MoveNext())
                    {
                        // Copied verbatim, FILTERID included. The same text later fills both
                        // invoice relationships' FILTERLIST.
                        sbSelectStmtTargetEntity.Append(projectFilterListIter.Current.OuterXml);
                    }
         
                    //To get LINE ITEMS Associated with Commitment and Invoice to filter the Invoices
                    parentFilterListIter = xPathNav.Select("//FILTERLIST/FILTER[contains(FILTERID,'9')]");
                    // The line-item query above searches from the document root with //, while the
                    // other two selections are relative. getAssociatedLineItems returns one FILTER
                    // with ID 9, or null when no such filters exist or its search failed.
                    // Appending null to a StringBuilder adds nothing, so invoices are then not
                    // narrowed by line item.
                    associatedLineItems = getAssociatedLineItems(parentFilterListIter);
                    sbSelectStmtTargetEntity.Append(associatedLineItems);

                    // ParentFilter entries decide which branch builds the final SEARCH. When at
                    // least one exists, strTargetEntityInvoiceFilterXML becomes non-empty and all
                    // target-level filters are written here, not further down.
                    parentFilterListIter = xPathNav.Select("FILTERLIST/FILTER[contains(FILTERID,'ParentFilter')]");
                    if (parentFilterListIter.Count != 0)
                    {
                        strTargetEntityInvoiceFilterXML.AppendFormat("<FILTERLIST>");//Since FilterID 9 changes the structure of the filters, they are reconstructed here.
                        // The user filter is skipped when BMGroupAccessReq, BMGroupAccess and
                        // ShowAllBudgets are all true, or when CompAccessReq and CompAccess are
                        // both true. Otherwise the current UserID must match through BUDGETMANAGER
                        // with ID 1.
                        if (!(BMGroupAccessReq && BMGroupAccess && ShowAllBudgets))
                        {
                            if(!(CompAccessReq && CompAccess))
                            {
                                strTargetEntityInvoiceFilterXML.AppendFormat("<FILTER>\r\n\t\t\t\t                                                <FILTERID>1</FILTERID>\r\n\t\t\t\t                                                <EXPRESSION>USERID</EXPRESSION>\r\n\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                                <RELATIONSHIPNAME>BUDGETMANAGER</RELATIONSHIPNAME>\r\n\t\t\t                                                </FILTER>", UserID);
                            }
                        }
                        // The approval filter always uses ID 2 and does not depend on the access
                        // flags.
                        if (bApprovalFilter)
                        {
                            strTargetEntityInvoiceFilterXML.Append(
                                 @"<FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>BUDGETAPPROVED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>		                                                       
                                                    </FILTER>");
                        }
                        // Parent filters are renumbered starting at 3, so they never reuse IDs 1
                        // and 2, which the user and approval filters may hold. For example, two
                        // ParentFilter entries become FILTERIDs 3 and 4 whether or not filters 1
                        // and 2 were written.
                        int count = 3;
                        while (parentFilterListIter.MoveNext())
                        {
                            strTargetEntityInvoiceFilterXML.Append("<FILTER>");
                            XPathNodeIterator childNode = parentFilterListIter.Current.SelectChildren(XPathNodeType.Element);
                            while (childNode.MoveNext())
                            {
                                // Every child element except the original FILTERID is copied, so
                                // the 'ParentFilter' marker itself never reaches the search.
                                if (!childNode.Current.Name.Equals("FILTERID"))
                                {
                                    strTargetEntityInvoiceFilterXML.Append(childNode.Current.OuterXml);
                                }
                            }
                            // The new FILTERID is appended after the copied children, not in its
                            // original position.
                            strTargetEntityInvoiceFilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", count.ToString());
                            count++;
                            strTargetEntityInvoiceFilterXML.Append("</FILTER>");

                        }
                        strTargetEntityInvoiceFilterXML.Append("</FILTERLIST>");
                    }
                }

                // The same filter text {0} goes into both INVOICE_LIST and
                // MARKETINGACTIVITY_INVOICES. Both relationships request identical invoice fields
                // plus vendor and line-item IDs, so they differ only in relationship name.
                strInvoiceList = String.Format(@"<RELATIONSHIP NAME='INVOICE_LIST'>  
                                                            <FILTERLIST>
                                                                {0}    
                                                            </FILTERLIST>
                                                             <SELECTLIST>
                                                                <EXPRESSION>
					                                                    <FIELDNAME>INVOICEID</FIELDNAME>
					                                                    <ALIAS>INVOICEID</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>INVOICENUMBER</FIELDNAME>
					                                                    <ALIAS>INVOICENUMBER</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>INVOICEPAIDON</FIELDNAME>
					                                                    <ALIAS>INVOICEPAIDON</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>STATUS</FIELDNAME>
					                                                    <ALIAS>STATUS</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>PAIDAMOUNT</FIELDNAME>
					                                                    <ALIAS>PAIDAMOUNT</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
					                                                    <FIELDNAME>RECONCILEDAMOUNT</FIELDNAME>
					                                                    <ALIAS>RECONCILEDAMOUNT</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
					                                                    <FIELDNAME>TITLE</FIELDNAME>
					                                                    <ALIAS>TITLE</ALIAS>                                                 
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>CURRENCYTYPE</FIELDNAME>
                                                                    <ALIAS>CURRENCYTYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='INVOICE_FROM_VENDOR'>
                                                                  <SELECTLIST>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>VENDORSID</FIELDNAME>
					                                                            <ALIAS>VENDORSID</ALIAS>
			                                                            </EXPRESSION>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>NAME</FIELDNAME>
					                                                            <ALIAS>NAME</ALIAS>
			                                                            </EXPRESSION>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>VENDORTYPE</FIELDNAME>
					                                                            <ALIAS>VENDORTYPE</ALIAS>
			                                                            </EXPRESSION>
                                                                 </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='INVOICE_LINEITEM'>  
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>LINEITEMSID</FIELDNAME>
                                                                        <ALIAS>LINEITEMSID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>        
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='MARKETINGACTIVITY_INVOICES'>  
                                                            <FILTERLIST>
                                                                {0}    
                                                            </FILTERLIST>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
					                                                    <FIELDNAME>INVOICEID</FIELDNAME>
					                                                    <ALIAS>INVOICEID</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>INVOICENUMBER</FIELDNAME>
					                                                    <ALIAS>INVOICENUMBER</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>INVOICEPAIDON</FIELDNAME>
					                                                    <ALIAS>INVOICEPAIDON</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>STATUS</FIELDNAME>
					                                                    <ALIAS>STATUS</ALIAS>
			                                                    </EXPRESSION>
                                                               <EXPRESSION>
					                                                    <FIELDNAME>PAIDAMOUNT</FIELDNAME>
					                                                    <ALIAS>PAIDAMOUNT</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
					                                                    <FIELDNAME>RECONCILEDAMOUNT</FIELDNAME>
					                                                    <ALIAS>RECONCILEDAMOUNT</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
					                                                    <FIELDNAME>TITLE</FIELDNAME>
					                                                    <ALIAS>TITLE</ALIAS>
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>CURRENCYTYPE</FIELDNAME>
                                                                    <ALIAS>CURRENCYTYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='INVOICE_FROM_VENDOR'>
                                                                  <SELECTLIST>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>VENDORSID</FIELDNAME>
					                                                            <ALIAS>VENDORSID</ALIAS>
			                                                            </EXPRESSION>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>NAME</FIELDNAME>
					                                                            <ALIAS>NAME</ALIAS>
			                                                            </EXPRESSION>
                                                                    <EXPRESSION>
					                                                            <FIELDNAME>VENDORTYPE</FIELDNAME>
					                                                            <ALIAS>VENDORTYPE</ALIAS>
			                                                            </EXPRESSION>
                                                                 </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='INVOICE_LINEITEM'>  
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>LINEITEMSID</FIELDNAME>
                                                                        <ALIAS>LINEITEMSID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>                                                            
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>", sbSelectStmtTargetEntity.ToString());
                // An empty builder means no ParentFilter was supplied or SearchFilters was empty.
                // In that case this branch must write the flag-driven filters itself.
                if (strTargetEntityInvoiceFilterXML.Length == 0)
                {
                    // SESSIONINFO is filled from the facade's own session values, not from
                    // RequestHeader.
                    strSearchCommnetsXml.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
					                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
					                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
			                                                </EXPRESSION>                                                            
                                                        </SELECTLIST>
                                                        ", CurrentLanguage, TenantName, UserID, SessionID);

                    // This condition is true exactly when at least one of the two filters below
                    // will be written, so an empty FILTERLIST is never emitted. Example: with
                    // BMGroupAccessReq, BMGroupAccess and ShowAllBudgets all true and
                    // bApprovalFilter false, no FILTERLIST is written and the target entity is
                    // unfiltered.
                    if ((!(BMGroupAccessReq && BMGroupAccess && ShowAllBudgets) && !(CompAccessReq && CompAccess)) || bApprovalFilter)
                    {
                        strSearchCommnetsXml.AppendFormat("   <FILTERLIST>");
                        if (!(BMGroupAccessReq && BMGroupAccess && ShowAllBudgets))
                        {
                            if (!(CompAccessReq && CompAccess))
                            {
                                // Same user filter as in the ParentFilter branch, with the same ID
                                // 1, so both branches filter by user identically.
                                strSearchCommnetsXml.AppendFormat("<FILTER>\r\n\t\t\t\t                                                <FILTERID>1</FILTERID>\r\n\t\t\t\t                                                <EXPRESSION>USERID</EXPRESSION>\r\n\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                                <RELATIONSHIPNAME>BUDGETMANAGER</RELATIONSHIPNAME>\r\n\t\t\t                                                </FILTER>", UserID);
                            }
                        }
                        if (bApprovalFilter)
                        {
                            strSearchCommnetsXml.Append(
                                 @"<FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>BUDGETAPPROVED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>		                                                       
                                                    </FILTER>");
                        }
                        strSearchCommnetsXml.AppendFormat("</FILTERLIST>");
                    }
                    // Only {3} is used; the first three arguments just fill the lower indexes.
                    // strInvoiceList is passed as an argument, so braces inside it are not read as
                    // format items.
                    strSearchCommnetsXml.AppendFormat(@"   {3}                                                        
                                                     </TARGETENTITY>
                                                  </SEARCH>", CurrentLanguage, TenantName, UserID, strInvoiceList);

                }
                else
                {
                    // Here the rebuilt FILTERLIST ({3}) already holds the user and approval
                    // filters, so it goes directly onto the target entity ahead of the invoice
                    // relationships ({4}). SessionID moves to index 5.
                    strSearchCommnetsXml.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{5}'/>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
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
                                                  </SEARCH>", CurrentLanguage, TenantName, UserID,strTargetEntityInvoiceFilterXML.ToString(), strInvoiceList, SessionID);
                }

                // The result XML comes back through strInvoiceListXML and is copied to the out
                // parameter. The returned string is the search call's own result, passed back
                // unchanged.
                strReturnVal = objSearch.GetHierarchialData(strSearchCommnetsXml.ToString(), ref strInvoiceListXML);//Get the Invoices based on the filters
                InvoiceList = strInvoiceListXML;
                return strReturnVal;

            }
            catch (Exception ex)
            {
                // Parsing failures in SearchFilters and search failures reach the caller as
                // exceptions.
                throw ex;
            }
        }

        #region BUDGETPLANNERINTEGRATION

        /// <summary>
        /// True only when SolutionConfiguration/EXPENSESCONFIGURATION/AUTOGENERATEINVOICENUMBER
        /// exists and its text is YES in any letter case. A missing element or any other value
        /// gives false. A missing or unreadable configuration file throws.
        /// </summary>
        public bool IsInvoiceNumberAutoGenerated()
        {
            bool retVal = false;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            String xPathReturnVal = null;
            try
            {

                // The path is resolved through ALSolutionCommon with the tenant name, unlike
                // CreateInvoice, which asks StrategicPlanner_Helper.
                xPathDoc = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration"));
                xPathNav = xPathDoc.CreateNavigator();
                xPathNav = xPathNav.SelectSingleNode("SolutionConfiguration/EXPENSESCONFIGURATION/AUTOGENERATEINVOICENUMBER");
                if (xPathNav != null)
                {
                    xPathReturnVal = xPathNav.Value;
                    // The comparison uses the current culture and ignores case, so "yes" and "Yes"
                    // also count.
                    if (!string.IsNullOrEmpty(xPathReturnVal) && xPathReturnVal.Equals("YES", StringComparison.CurrentCultureIgnoreCase))
                        retVal = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Asks the infrastructure service for the next value of the "Invoice Series" sequence and
        /// returns it as text. It uses a separate proxy and header type from the SolreVo namespace,
        /// built fresh on every call from the same session values as the constructors.
        /// </summary>
        public string GetAutoGeneratedInvoiceNumber()
        {
            Welbeza.WebServices.SolreVo.ALServiceHeader objALServiceHeader = null;
            Welbeza.WebServices.SolreVo.InfrastructureService objInfraWS = null;
            Exception ex = null;
            string nextId = null;
            string errorXml = null;

            try
            {
                // The same UInt64 conversion rules as in the constructors apply, so a non-numeric
                // session or user ID throws here.
                objALServiceHeader = new Welbeza.WebServices.SolreVo.ALServiceHeader();
                objALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
                objALServiceHeader.UserID = Convert.ToUInt64(UserID);
                objALServiceHeader.TenantName = TenantName;
                objALServiceHeader.Language = CurrentLanguage;

                objInfraWS = new Welbeza.WebServices.SolreVo.InfrastructureService();
                objInfraWS.ALServiceHeaderValue = objALServiceHeader;
                // Unlike the constructors, the URL is assigned without a null check.
                objInfraWS.Url = Welbeza.ALCommon.GetWebServiceURL("SolreVo");

                // nextId is filled through the ref parameter. The returned string is checked only
                // for emptiness, and any non-empty value is treated as failure.
                errorXml = objInfraWS.GetNextIDInSeries("Invoice Series", ref nextId);

                if (!string.IsNullOrEmpty(errorXml))
                {
                    // The service's error XML becomes the inner exception's message, wrapped by a
                    // generic outer exception. Callers must read InnerException to see the
                    // service's text.
                    ex = new Exception(errorXml);
                    throw new Exception("Error while retrieving commitments.", ex);
                }
            }
            catch (Exception ex2)
            {
                throw ex2;
            }

            return nextId;
        }

        /// <summary>
        /// Decides whether saving this invoice would take the linked commitment or marketing
        /// activity budget below zero. It returns null when the check passes or is skipped, and
        /// ALErrorCommon XML (INVOICE_NEGATIVE_AMOUNT or UNSPENT_NEGATIVE_AMOUNT) when it fails. A
        /// failed lookup returns the search's string, and any exception returns its message, so the
        /// method never throws. Mode "Create" checks the full paid amount; any other Mode checks
        /// only the increase over the stored invoice.
        /// </summary>
        public string BudgetCheckForInvoice(string InvoiceXML, string Mode)
        {
            XmlDocument dom = null;
            XPathDocument xPathDoc;
            XPathNavigator objNav;
            String strDomNode = null;
            String strLoadMarActXML = null;
            String strBudgetXML = null;
            String strFilePath = null;
            String strRetValue = null;
            String BudgetCheckForInvoice = null;
            Decimal PaidAmount = 0;
            Decimal dblCommObligatedAmt = 0;
            Decimal dblCustUnspent = 0;
            Decimal dblCustBudget = 0;
            StringBuilder sbBudgetXML = null;
            SearchConfiguration SearchConfigurationObj = null;
            try
            {
                dom = new XmlDocument();
                dom.LoadXml(InvoiceXML);
                objNav = dom.CreateNavigator();

                // decimal.Parse uses the current culture and throws on malformed text. A missing
                // PAIDAMOUNT/AMOUNT node throws NullReferenceException. Either way, the outer
                // catch returns the message.
                PaidAmount = decimal.Parse(objNav.SelectSingleNode("INVOICE/PAIDAMOUNT/AMOUNT").Value);
                // A negative paid amount skips every check and passes. Zero still goes through the
                // checks.
                if (PaidAmount < 0)
                    return null;

                strFilePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration");

                xPathDoc = new XPathDocument(strFilePath);
                objNav = xPathDoc.CreateNavigator();
                // A missing BUDGETCHECKFORINVOICE element throws here. The method then returns an
                // exception message, which UpdateInvoice treats as a failure.
                BudgetCheckForInvoice = objNav.SelectSingleNode("SolutionConfiguration//EXPENSESCONFIGURATION//BUDGETCHECKFORINVOICE").Value;

                // The checks run only when the setting, upper-cased, equals NO. Any other value,
                // YES included, reaches the else below and returns null.
                if (string.Equals(BudgetCheckForInvoice.ToUpper(), "NO"))
                {
                    // Mode is compared case-sensitively, so "create" takes the edit branch.
                    if (Mode.Equals("Create"))
                    {
                        //Load the INVOICEXML to get the MarketingActivityID
                        dom = new XmlDocument();
                        // The invoice is reloaded because objNav was pointed at the configuration
                        // file above.
                        dom.LoadXml(InvoiceXML);
                        objNav = dom.CreateNavigator();

                        //Get the Paid amount
                        PaidAmount = decimal.Parse(objNav.SelectSingleNode("INVOICE/PAIDAMOUNT/AMOUNT").Value);

                        //Searching for Invoice which is associated with commitment
                        try { strDomNode = SecurityElement.Escape(objNav.SelectSingleNode("INVOICE/COMMITMENT_TO_INVOICE").Value); }
                        catch (Exception ex)
                        { strLoadMarActXML = SecurityElement.Escape(objNav.SelectSingleNode("INVOICE/INVOICE_LIST").Value); }

                        //If Invoice is associated with commitment
                        if (!string.IsNullOrEmpty(strDomNode))
                        {
                            //Query To Get the Outstanding Committed Amount
                            sbBudgetXML = new StringBuilder(200);
                            // Commitment path, taken when COMMITMENT_TO_INVOICE exists and has
                            // text. If that node is missing, reading its Value throws and the
                            // inner catch reads INVOICE_LIST instead. If INVOICE_LIST is missing
                            // too, the outer catch returns the message. Both values pass through
                            // SecurityElement.Escape, so characters such as < and & are written as
                            // entities inside the query.
                            sbBudgetXML.AppendFormat(@"<SEARCH>
							                              <TARGETOBJECT>COMMITMENT</TARGETOBJECT>
							                               <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
								                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
								                                            <TARGETENTITY>
								                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
																				<SELECTLIST>
						                                                            <EXPRESSION>
						                                                                <FIELDNAME>OUTSTANDINGCOMMITTEDAMOUNT</FIELDNAME>
						                                                                <ALIAS>OUTSTANDINGCOMMITTEDAMOUNT</ALIAS>
						                                                            </EXPRESSION>
																				</SELECTLIST>
																				<FILTERLIST>
						                                                           <FILTER>
																						<FILTERID>1</FILTERID>
																						<EXPRESSION>COMMITMENTID</EXPRESSION>
																						<OPERATOR>EQUALTO</OPERATOR>
																						<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
																						<ISCASESENSITIVE>False</ISCASESENSITIVE>				                                                
									                                                </FILTER>
						                                                        </FILTERLIST>
																			</TARGETENTITY>
						                                                  </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, strDomNode);

                            SearchConfigurationObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                            // Any non-null result, even an empty string, ends the check and is
                            // returned. strBudgetXML is read only when the search returned null.
                            strRetValue = SearchConfigurationObj.GetHierarchialData(sbBudgetXML.ToString(), ref strBudgetXML);
                            if (strRetValue != null)
                                return strRetValue;

                            //Check for -ve amount
                            dom.LoadXml(strBudgetXML);
                            objNav = dom.CreateNavigator();
                            // Example: an outstanding committed amount of 500 and a paid amount of
                            // 600 give −100, so INVOICE_NEGATIVE_AMOUNT is returned. A paid amount
                            // of exactly 500 gives 0 and passes.
                            dblCommObligatedAmt = decimal.Parse(objNav.SelectSingleNode("COMMITMENTCOLLECTION/COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").Value);
                            if ((dblCommObligatedAmt - PaidAmount) < 0)
                            {
                                // commitment budget minus
                                ALErrorCommon objALErrorCommon = new ALErrorCommon();
                                // The error records this class's type name and the method name as
                                // its source. ErrorCollectionXML is the string handed back to the
                                // caller.
                                objALErrorCommon.AppendError("INVOICE_NEGATIVE_AMOUNT", this.GetType().ToString(), "BudgetCheckForInvoice");
                                return objALErrorCommon.ErrorCollectionXML;
                            }
                        }
                        //If Invoice is not associated with commitment
                        else if (!string.IsNullOrEmpty(strLoadMarActXML))
                        {
                            //Query To Get the Spentable/unspent Amount
                            sbBudgetXML = new StringBuilder(200);
                            // Marketing activity path. The INVOICE_LIST text is the
                            // MARKETINGACTIVITYID filter value, and only the financial summary's
                            // AVAILABLE amount is requested.
                            sbBudgetXML.AppendFormat(@"<SEARCH>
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
																			  </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, strLoadMarActXML);

                            SearchConfigurationObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                            // The same rule as the commitment path applies: any non-null search
                            // result is returned as the outcome.
                            strRetValue = SearchConfigurationObj.GetHierarchialData(sbBudgetXML.ToString(), ref strBudgetXML);
                            if (strRetValue != null)
                                return strRetValue;

                            //Check for -ve amount
                            dom.LoadXml(strBudgetXML);
                            objNav = dom.CreateNavigator();
                            dblCustBudget = decimal.Parse(objNav.SelectSingleNode("//*/MARKETINGACTIVITY_FINANCIALSUMMARY//FINANCIALSUMMARY//AVAILABLE//AMOUNT").Value);

                            if ((dblCustBudget - PaidAmount) < 0)
                            {
                                //custom budget minus
                                ALErrorCommon objALErrorCommon = new ALErrorCommon();
                                objALErrorCommon.AppendError("UNSPENT_NEGATIVE_AMOUNT", this.GetType().ToString(), "BudgetCheckForInvoice");
                                return objALErrorCommon.ErrorCollectionXML;
                            }
                        }
                    }
                    else
                    {
                        //Load the INVOICEXML to get the INVOICEID
                        dom = new XmlDocument();
                        // In this branch the invoice must carry INVOICEID. A missing INVOICEID
                        // throws, and the exception message is returned.
                        dom.LoadXml(InvoiceXML);
                        objNav = dom.CreateNavigator();

                        // strLoadMarActXML is reused here to hold the escaped INVOICEID, not an
                        // activity ID.
                        strLoadMarActXML = SecurityElement.Escape(objNav.SelectSingleNode("INVOICE/INVOICEID").Value);

                        //Get the Paid amount
                        PaidAmount = decimal.Parse(objNav.SelectSingleNode("INVOICE/PAIDAMOUNT/AMOUNT").Value);

                        //Query To Get the Commitment/SpentableBudget Details for Invoice
                        sbBudgetXML = new StringBuilder(200);
                        // One query fetches the stored invoice's PAIDAMOUNT together with both
                        // possible budget sources: the commitment's outstanding amount and the
                        // marketing activity's available amount. The branch below can then use
                        // whichever relationship the stored invoice has.
                        sbBudgetXML.AppendFormat(@"<SEARCH>
					                                            <TARGETOBJECT>INVOICE</TARGETOBJECT>
								                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
								                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
								                                            <TARGETENTITY>
								                                          <PRIVILEGENAME>READ</PRIVILEGENAME>
																		<SELECTLIST>
																			<EXPRESSION>
																				<FIELDNAME>PAIDAMOUNT</FIELDNAME>
																				<ALIAS>PAIDAMOUNT</ALIAS>
																			</EXPRESSION>
																		</SELECTLIST>
																		<FILTERLIST>
																			<FILTER>
																				<FILTERID>1</FILTERID>
																				<EXPRESSION>INVOICEID</EXPRESSION>
																				<OPERATOR>EQUALTO</OPERATOR>
																				<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
																				<ISCASESENSITIVE>False</ISCASESENSITIVE>				                                                
									                                        </FILTER>
																		</FILTERLIST>
																		<RELATIONSHIP NAME='INVOICE_LIST'>
																		<RELATIONSHIP NAME='MARKETINGACTIVITY_FINANCIALSUMMARY'>
																			<SELECTLIST>
																				<EXPRESSION>
																					<FIELDNAME>AVAILABLE</FIELDNAME>
																					<ALIAS>AVAILABLE</ALIAS>
																				</EXPRESSION>
																			</SELECTLIST>
																			</RELATIONSHIP>
																			</RELATIONSHIP>
																		<RELATIONSHIP NAME='COMMITMENT_TO_INVOICE'>
																				<SELECTLIST>
																					<EXPRESSION>
																						<FIELDNAME>OUTSTANDINGCOMMITTEDAMOUNT</FIELDNAME>
																						<ALIAS>OUTSTANDINGCOMMITTEDAMOUNT</ALIAS>
																					</EXPRESSION>
																				</SELECTLIST>
																			</RELATIONSHIP>
																			</TARGETENTITY>
																			  </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, strLoadMarActXML);

                        SearchConfigurationObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                        // A non-null search result is returned as the check's outcome, as in the
                        // Create branch.
                        strRetValue = SearchConfigurationObj.GetHierarchialData(sbBudgetXML.ToString(), ref strBudgetXML);
                        if (strRetValue != null)
                            return strRetValue;

                        //Check for -ve amount
                        dom.LoadXml(strBudgetXML);
                        objNav = dom.CreateNavigator();
                        // The amount already recorded for this invoice. Only the difference
                        // between the new and stored amounts is charged against the budget.
                        Decimal dblRecordPaidamount = decimal.Parse(objNav.SelectSingleNode("INVOICECOLLECTION/INVOICE/PAIDAMOUNT/AMOUNT").Value);

                        XmlNode domNode = dom.SelectSingleNode("INVOICECOLLECTION/INVOICE/COMMITMENT_TO_INVOICE");
                        XmlNode domLoadMarActNode = dom.SelectSingleNode("INVOICECOLLECTION/INVOICE/INVOICE_LIST");
                        // A linked commitment takes precedence over the marketing activity. If
                        // neither relationship came back, no check runs and null is returned at
                        // the end.
                        if (domNode != null)
                        {
                            dblCommObligatedAmt = decimal.Parse(domNode.SelectSingleNode("COMMITMENT/OUTSTANDINGCOMMITTEDAMOUNT/AMOUNT").InnerText);
                            // Example: stored 300, new 450 and outstanding 100 give an increase of
                            // 150, and 100 − 150 = −50, so INVOICE_NEGATIVE_AMOUNT is returned.
                            // Lowering the amount makes the increase negative, which raises the
                            // margin.
                            Decimal intTotalPaidamount = PaidAmount - dblRecordPaidamount;
                            if ((dblCommObligatedAmt - intTotalPaidamount) < 0)
                            {
                                //commitment budget minus
                                ALErrorCommon objALErrorCommon = new ALErrorCommon();
                                objALErrorCommon.AppendError("INVOICE_NEGATIVE_AMOUNT", this.GetType().ToString(), "BudgetCheckForInvoice");
                                return objALErrorCommon.ErrorCollectionXML;
                            }
                        }
                        else if (domLoadMarActNode != null)
                        {
                            // Example: available 80, stored 200 and new 250 give an increase of
                            // 50, and 80 − 50 = 30, so the update passes.
                            dblCustUnspent = decimal.Parse(domLoadMarActNode.SelectSingleNode("MARKETINGACTIVITY/MARKETINGACTIVITY_FINANCIALSUMMARY/FINANCIALSUMMARY/AVAILABLE/AMOUNT").InnerText);
                            Decimal dblTotalPaidamount = PaidAmount - dblRecordPaidamount;
                            if ((dblCustUnspent - dblTotalPaidamount) < 0)
                            {
                                //custome budget minus
                                ALErrorCommon objALErrorCommon = new ALErrorCommon();
                                objALErrorCommon.AppendError("UNSPENT_NEGATIVE_AMOUNT", this.GetType().ToString(), "BudgetCheckForInvoice");
                                return objALErrorCommon.ErrorCollectionXML;
                            }
                        }
                    }
                }//if Budget Check for Invoice configiuration is YES
                else
                {
                    // The budget check is disabled by configuration, so the invoice passes without
                    // any lookup.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes its message text. Callers see the failure as a non-empty
                // result instead of an exception.
                return ex.Message;
            }
            // Reached when a check passed, or when the edit branch found neither budget source.
            return null;
        }
        #endregion

        //To Get the Line items associated with Budget, to filter Invoices
        private string getAssociatedLineItems(XPathNodeIterator FilterListNode)
        {
            // Turns the caller's ID-9 filters, which are run against COSTCATEGORY, into one FILTER
            // with ID 9 that limits invoices to the line items under the matching categories.
            // Returns null when no such filters were passed or when the cost category search
            // reports an error.
            StringBuilder sbLineItemsFilter = new StringBuilder(50);
            StringBuilder strLinetemsQueryXML = new StringBuilder(100);
            SearchConfiguration objSearch = null;
            String LineItemXML = null;
            XPathDocument xPathDoc;
            XPathNavigator xPathNav;
            XPathNodeIterator LineItemsIter;
            StringBuilder sbInvoiceLineItemsIter = null;
            // Reading Count does not move the iterator, so the loop below still starts at the
            // first node.
            if (FilterListNode.Count != 0)
            {
                while (FilterListNode.MoveNext())
                {
                    // Filters are copied verbatim, FILTERID included, into the COSTCATEGORY query,
                    // so they are evaluated against cost categories, not invoices.
                    sbLineItemsFilter.Append(FilterListNode.Current.OuterXml);
                }
            }
            else
            {
                return null;
            }

            //query to get the LineItems corresponding to the CostCategoryS// For Path: MarketingActivity->FinancialSummary ->CostCategory->LineItems
            strLinetemsQueryXML.Append(@"<SEARCH>
                            <TARGETOBJECT>COSTCATEGORY</TARGETOBJECT>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO ");
            strLinetemsQueryXML.AppendFormat("Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>", CurrentLanguage, TenantName, UserID,SessionID);
            strLinetemsQueryXML.Append(@"<TARGETENTITY>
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
            strLinetemsQueryXML.Append(sbLineItemsFilter.ToString());
            strLinetemsQueryXML.Append(@"</FILTERLIST><RELATIONSHIP NAME='COSTCATEGORY_LINEITEMS'>
					         <SELECTLIST>
						            <EXPRESSION>
							            <FIELDNAME>LINEITEMSID</FIELDNAME>
							            <ALIAS>LINEITEMSID</ALIAS>
						            </EXPRESSION>
					            </SELECTLIST>
				            </RELATIONSHIP>");
            strLinetemsQueryXML.Append(@"</TARGETENTITY>
                             </SEARCH>");

            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

            string strReturnVal = objSearch.GetHierarchialData(strLinetemsQueryXML.ToString(), ref LineItemXML);
            // The builder is emptied and reused to hold the resulting FILTER, so the input filters
            // are not echoed back to the caller.
            sbLineItemsFilter.Remove(0, sbLineItemsFilter.Length);
            // A search error drops the line-item filter entirely. The invoice list is then built
            // without it instead of failing.
            if (string.IsNullOrEmpty(strReturnVal) == false)
            {
                return null;
            }

            xPathDoc = new XPathDocument(new StringReader(LineItemXML));
            xPathNav = xPathDoc.CreateNavigator();
            // Collects every LINEITEMSID under every returned cost category. Duplicates are kept
            // in the order they come.
            LineItemsIter = xPathNav.Select("COSTCATEGORYCOLLECTION/COSTCATEGORY/COSTCATEGORY_LINEITEMS/LINEITEMS/LINEITEMSID");            
            sbInvoiceLineItemsIter = new StringBuilder();
            // Builds an IN filter through INVOICE_LINEITEM. For example, line items 11 and 12 give
            // <EXPRESSIONVALUE>(11,12)</EXPRESSIONVALUE>.
            sbLineItemsFilter.Append(@"<FILTER>
                                    <FILTERID>9</FILTERID>
                                    <EXPRESSION>LINEITEMSID</EXPRESSION>
                                    <RELATIONSHIPNAME>INVOICE_LINEITEM</RELATIONSHIPNAME>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <OPERATOR>IN</OPERATOR>
                                    <EXPRESSIONVALUE>(");
            // When no line items are found, the list becomes (1) instead of empty, so the IN
            // expression always holds at least one value.
            if (LineItemsIter.Count == 0)
                sbInvoiceLineItemsIter.Append("1,");
            while (LineItemsIter.MoveNext())
            {
                sbInvoiceLineItemsIter.Append(LineItemsIter.Current.InnerXml);
                sbInvoiceLineItemsIter.Append(",");
            }
            // Drops the trailing comma, so "11,12," becomes "11,12" and "1," becomes "1".
            if (sbInvoiceLineItemsIter.Length > 0)
                sbInvoiceLineItemsIter.Remove(sbInvoiceLineItemsIter.Length - 1, 1);
            sbLineItemsFilter.Append(sbInvoiceLineItemsIter.ToString());
            sbLineItemsFilter.Append(")</EXPRESSIONVALUE></FILTER>");
            // The caller appends this FILTER to the invoice relationships' filter text alongside
            // the plain filters.
            return sbLineItemsFilter.ToString();
        }
    }
}
