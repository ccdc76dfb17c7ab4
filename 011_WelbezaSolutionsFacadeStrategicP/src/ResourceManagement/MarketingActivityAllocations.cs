/*
 * Builds the XML behind a resource allocation chart for one marketing activity, and the localized
 * labels that chart uses. GetCategoryWiseResourceAllocationdetailsForMA first copies the caller's
 * session into the instance fields. It then sends one hierarchical search for the activity, its
 * owner, its in-progress planning resource requests, and their categories, allocations and
 * resource definitions, and flattens the answer into lists of Event elements. From the requests,
 * or else the activity's planned dates, it derives a range of whole months. It passes that range
 * to GetSTDHolidaysAndWeekends and, when allocations name resource definitions, to
 * GetUnavailabilityList. GetUnavailabilityList and GetLocalizedStringsForFlexControl read the
 * session fields instead of taking a session, so those fields have to be filled before either
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Web.Services;
using System.Runtime.Remoting;
using System.Web.Services.Protocols;

using System.Web;
using System.Xml.XPath;
using System.Globalization;

using Welbeza.Solutions.Facade.CommonFacade;

using FluorineFx;


using System.Linq;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade.ResourceManagement
{
    /// <summary>
    /// Marked as a FluorineFx remoting service. The instance keeps session values in fields, so the
    /// values set by one call stay in place for later calls on the same instance until the next
    /// call overwrites them.
    /// </summary>
    [RemotingService]
    public class MarketingActivityAllocations
    {
        /// <summary>
        /// Starts as "StrategicPlanner" and is overwritten with the session's solution name at the
        /// start of the main method. It is used only as the solution argument of the log writes in
        /// that method's catch block.
        /// </summary>
        private string m_SolutionName ="StrategicPlanner";

        /// <summary>
        /// Session identifier. It is written into the SESSIONINFO element of both searches and
        /// passed to each SearchConfiguration constructor, together with the user, tenant and
        /// language fields below.
        /// </summary>
        string m_SessionID;
        string m_UserID;
        /// <summary>
        /// Tenant name. Besides the searches, it selects the tenant's date format file, culture,
        /// localized strings and log destination in every method of this class.
        /// </summary>
        string m_TenantName;
        string m_Language;

        #region "properties"
        /// <summary>
        /// The five properties only read and write their backing fields. The main method assigns
        /// through the properties, while the search builders read the m_ fields directly, so both
        /// always see the same values.
        /// </summary>
        public string SessionID
        {
            get
            {
                return m_SessionID;
            }
            set
            {
                m_SessionID = value;
            }
        }
        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
            }
        }
        public string TenantName
        {
            get
            {
                return m_TenantName;
            }
            set
            {
                m_TenantName = value;
            }
        }
        public string Language
        {
            get
            {
                return m_Language;
            }
            set
            {
                m_Language = value;
            }
        }
        public string SolutionName
        {
            get
            {
                return m_SolutionName;
            }
            set
            {
                m_SolutionName = value;
            }
        }
        #endregion
        /// <summary>
        /// Returns a ROOT element that holds number formatting, date formatting and a Chart element
        /// for the activity whose id is str_MarketingActivityID. The Chart carries allocation,
        /// category, resource definition, request and unavailability Event lists, the activity
        /// itself, and holidays and weekends for a whole-month range. Any exception, including a
        /// search that reports an error, is logged twice under the tenant and session and then
        /// rethrown, so a value is returned only when every step succeeds.
        /// </summary>
        public string GetCategoryWiseResourceAllocationdetailsForMA(Session session, string str_MarketingActivityID)
        {
            // These assignments must come first. The search XML below and GetUnavailabilityList
            // read the m_ fields, so moving these lines later would send the previous call's
            // session values, or null on a new instance.
            SessionID = session.SessionID;
            Language = session.Language;
            TenantName = session.Tenant;
            UserID = session.UserID;
            SolutionName = session.SolutionName;

                // Accumulates the whole search request. The three Append calls below must stay in
                // this order because together they form a single SEARCH element.
                StringBuilder strSearch = new StringBuilder();
                Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration objSearchConfig = null;
                string searchResult = null;
                string strError = null;
                string strActivityData = null;
                // strResource, strResourceDef, strResourceCat and strAllocation start as null and
                // grow by string concatenation. In C#, null + "x" yields "x", so the first append
                // needs no special case, and a list that never grows turns into an empty element
                // when it is wrapped later.
                string strResource = null;
                string strResourceDef = null;
                string strResourceCat = null;
                string strAllocation = null;
                string strResCat = null;
                string strResourcedefid = null;
                string startDate = null;
                string endDate = null;
                string strActivityStartDate = null;
                string strActivityEndDate = null;
                string strRequestStartDate = null;
                string strRequestEndDate = null;
                string strStartDate = null;
                string strEndDate = null;
                string strRequestID = null;
                string strUnavailabilityInfo = null ;
                // Comma-joined resource definition ids, gathered with one entry per allocation,
                // duplicates included. A trailing comma stays until it is trimmed just before
                // GetUnavailabilityList is called.
                string ResourceDefIDs = null ;
                string strActivity = null;
                string ActivityParent = null;
                string ActivityName = null;
                string strOwner = null;
                string strComments = null;
                string strResourceCatName = null;
                string strResourceCatPath = null;
                string strResourceCatLevel = null;
                string strResourceDefName = null;
                string strIsObsolete = null;
                string strData = null;
                // Starts as an empty string, but a value is only returned after the success path
                // has assigned the full ROOT document.
                string strResult = "";
                string[] dateValue = null;
                string activityParentN = null;

                XPathDocument result=null ;
                XPathNavigator xPathNav = null;
                XPathNodeIterator xPathIter,xPathIterAllocation;
                XPathNavigator xPathNav1 = null;
                XPathNodeIterator xPathIterDateRange;

                string cultureName = "";
                // DateRangeCalculated records whether any source supplied a range.
                // isValidforCalculation records whether the first usable request has already
                // seeded the minimum and maximum.
                bool DateRangeCalculated = false;
                bool isValidforCalculation = false;
                DateTime StartDate, EndDate,derivedStartDate,derivedEndDate;

                try
                {
                    // Frame the search document                    
                    strSearch.Append("<SEARCH>\r\n                " +
                                "<TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>\r\n" +
                                "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                "<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
                                "<AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>");
                    // The session attributes come from the fields set at the top of the method.
                    strSearch.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}' />", m_SessionID, m_UserID, m_TenantName, m_Language);
                    // The top-level select list asks for the activity's id, name, path and planned
                    // start and end dates. Each alias becomes the element name that the XPath
                    // reads below look for.
                    strSearch.Append("<TARGETENTITY>" +
                                "<SELECTLIST>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>" +
                                "<ALIAS>MARKETINGACTIVITYID</ALIAS>" +
                                "</EXPRESSION>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>NAME</FIELDNAME>" +
                                "<ALIAS>NAME</ALIAS>" +
                                "</EXPRESSION>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>ACTIVITYPATH</FIELDNAME>" +
                                "<ALIAS>ACTIVITYPATH</ALIAS>" +
                                "</EXPRESSION>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>PLANNEDSTARTDATE</FIELDNAME>" +
                                "<ALIAS>PLANNEDSTARTDATE</ALIAS>" +
                                "</EXPRESSION>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>PLANNEDENDDATE</FIELDNAME>" +
                                "<ALIAS>PLANNEDENDDATE</ALIAS>" +
                                "</EXPRESSION>" +
                                "</SELECTLIST>");
                    // The only format placeholder is the activity id, run through
                    // SecurityElement.Escape so that ampersands, angle brackets and quotes stay
                    // inside EXPRESSIONVALUE. Below the filter, the owner's user fields are
                    // nested, then resource requests limited to STATUS INPROGRESS and a
                    // case-insensitive REQUESTTYPE match. Each request carries its category
                    // (TOPDOWN) and its allocations filtered by ALLOCATIONTYPE, and each
                    // allocation carries its resource definition (BOTTOMUP) with weekday
                    // availability and ISOBSOLETE. Because this is a format string, any literal
                    // brace added later must be doubled or AppendFormat throws FormatException.
                    strSearch.AppendFormat("<FILTERLIST>" +
                                "<FILTER>" +
                                "<FILTERID>1</FILTERID>" +
                                "<EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>" +
                                "<OPERATOR>EQUALTO</OPERATOR>" +
                                "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +			                                
                                "</FILTER>" +
                                "</FILTERLIST>" +
                                "<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>" +
                                "<SELECTLIST>" +
	                            "<EXPRESSION>" +
		                        "<FIELDNAME>USERID</FIELDNAME>" +
		                        "<ALIAS>USERID</ALIAS>" +
		                        "</EXPRESSION>" +
		                        "<EXPRESSION>" +
		                        "<FIELDNAME>FIRSTNAME</FIELDNAME>" +
		                        "<ALIAS>FIRSTNAME</ALIAS>" +
		                        "</EXPRESSION>" +
                                "<EXPRESSION>" +
			                        "<FIELDNAME>MIDDLEINITIAL</FIELDNAME>" +
			                        "<ALIAS>MIDDLEINITIAL</ALIAS>" +
		                        "</EXPRESSION>" +
		                        "<EXPRESSION>" +
		                        "<FIELDNAME>LASTNAME</FIELDNAME>" +
		                        "<ALIAS>LASTNAME</ALIAS>" +
		                        "</EXPRESSION>" +
		                        "<EXPRESSION>" +
		                        "<FIELDNAME>LOGINNAME</FIELDNAME>" +
		                        "<ALIAS>LOGINNAME</ALIAS>" +
		                        "</EXPRESSION>" +
                                "<EXPRESSION>" +
			                        "<FIELDNAME>EMAILID</FIELDNAME>" +
			                        "<ALIAS>EMAILID</ALIAS>" +
		                        "</EXPRESSION>" +
                                "<EXPRESSION>" +
			                        "<FIELDNAME>STATUS</FIELDNAME>" +
			                        "<ALIAS>STATUS</ALIAS>" +
		                        "</EXPRESSION>" +
		                        "</SELECTLIST>" +
                                "</RELATIONSHIP>" +
                                 "<RELATIONSHIP NAME='MA_RESOURCEREQUEST'>" +
                                        "<SELECTLIST>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>RESOURCEREQUESTID</FIELDNAME>" +
		                                    "<ALIAS>RESOURCEREQUESTID</ALIAS>" +
		                                    "</EXPRESSION>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>FROMDATE</FIELDNAME>" +
		                                    "<ALIAS>FROMDATE</ALIAS>" +
		                                    "</EXPRESSION>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>TODATE</FIELDNAME>" +
		                                    "<ALIAS>TODATE</ALIAS>" +
		                                    "</EXPRESSION>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>ALLOCATION</FIELDNAME>" +
		                                    "<ALIAS>ALLOCATION</ALIAS>" +
		                                    "</EXPRESSION>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>COMMENTS</FIELDNAME>" +
		                                    "<ALIAS>COMMENTS</ALIAS>" +
		                                    "</EXPRESSION>" +
                                            "<EXPRESSION>" +
		                                    "<FIELDNAME>UNITOFMEASURE</FIELDNAME>" +
		                                    "<ALIAS>UNITOFMEASURE</ALIAS>" +
		                                    "</EXPRESSION>" +
		                                "</SELECTLIST>" +
                                        "<FILTERLIST>" +
                                            "<FILTER>" +			                                                    
			                                    "<EXPRESSION>STATUS</EXPRESSION>" +
			                                    "<OPERATOR>EQUALTO</OPERATOR>" +
			                                    "<EXPRESSIONVALUE>INPROGRESS</EXPRESSIONVALUE>" +			                                
		                                    "</FILTER>" +
                                            "<FILTER>" +
                                                "<EXPRESSION>REQUESTTYPE</EXPRESSION>" +
                                                "<OPERATOR>EQUALTO</OPERATOR>" +
                                                "<EXPRESSIONVALUE>STRATEGICPLANNER_PLANNING</EXPRESSIONVALUE>" +
                                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                            "</FILTER>" +
                                        "</FILTERLIST>" +
                                        "<RELATIONSHIP NAME='RESCAT_RESREQUEST' HIERARCHY='TOPDOWN'>" +
                                            "<SELECTLIST>" +
                                                "<EXPRESSION>" +
		                                        "<FIELDNAME>RESOURCECATID</FIELDNAME>" +
		                                        "<ALIAS>RESOURCECATID</ALIAS>" +
		                                        "</EXPRESSION>" +
	                                            "<EXPRESSION>" +
		                                        "<FIELDNAME>RESOURCECATNAME</FIELDNAME>" +
		                                        "<ALIAS>RESOURCECATNAME</ALIAS>" +
	                                            "</EXPRESSION>" +
                                                "<EXPRESSION>" +
		                                        "<FIELDNAME>RESCATPATH</FIELDNAME>" +
		                                        "<ALIAS>RESCATPATH</ALIAS>" +
		                                        "</EXPRESSION>" +
                                                "<EXPRESSION>" +
		                                        "<FIELDNAME>RESCATLEVEL</FIELDNAME>" +
		                                        "<ALIAS>RESCATLEVEL</ALIAS>" +
		                                        "</EXPRESSION>" +
                                              "<EXPRESSION>" +
                                                  "<FIELDNAME>ISOBSOLETE</FIELDNAME>" +
                                                  "<ALIAS>ISOBSOLETE</ALIAS>" +
                                              "</EXPRESSION>" +
		                                    "</SELECTLIST>" +
                                        "</RELATIONSHIP>" +
                                        "<RELATIONSHIP NAME='RESREQUEST_ALLOCATION'>" +
                                            "<SELECTLIST>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>ALLOCATIONID</FIELDNAME>" +
	                                            "<ALIAS>ALLOCATIONID</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>FROMDATE</FIELDNAME>" +
	                                            "<ALIAS>FROMDATE</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>TODATE</FIELDNAME>" +
	                                            "<ALIAS>TODATE</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>PERCENTAGEALLOCATION</FIELDNAME>" +
	                                            "<ALIAS>PERCENTAGEALLOCATION</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>ALLOCATION</FIELDNAME>" +
	                                            "<ALIAS>ALLOCATION</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>COMMENTS</FIELDNAME>" +
	                                            "<ALIAS>COMMENTS</ALIAS>" +
                                                "</EXPRESSION>" +
                                                "<EXPRESSION>" +
	                                            "<FIELDNAME>HOURSPERDAY</FIELDNAME>" +
	                                            "<ALIAS>HOURSPERDAY</ALIAS>" +
                                                "</EXPRESSION>" +
		                                    "</SELECTLIST>" +
                                            "<FILTERLIST>" +
                                                "<FILTER>" +
                                                    "<EXPRESSION>ALLOCATIONTYPE</EXPRESSION>" +
                                                    "<OPERATOR>EQUALTO</OPERATOR>" +
                                                    "<EXPRESSIONVALUE>STRATEGICPLANNER_PLANNING</EXPRESSIONVALUE>" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                "</FILTER>" +
                                            "</FILTERLIST>" +
                                            "<RELATIONSHIP NAME='RESOURCEDEFALLOCATION' HIERARCHY='BOTTOMUP'>" +
                                                "<SELECTLIST>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>RESOURCEDEFID</FIELDNAME>" +
		                                            "<ALIAS>RESOURCEDEFID</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>RESDEFNAME</FIELDNAME>" +
                                                        "<ALIAS>RESDEFNAME</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>DESCRIPTION</FIELDNAME>" +
                                                        "<ALIAS>DESCRIPTION</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_SUNDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_SUNDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_MONDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_MONDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_TUESDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_TUESDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_WEDNESDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_WEDNESDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_THURSDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_THURSDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_FRIDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_FRIDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
		                                            "<FIELDNAME>AVAIL_ON_SATURDAY</FIELDNAME>" +
		                                            "<ALIAS>AVAIL_ON_SATURDAY</ALIAS>" +
	                                                "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>ISOBSOLETE</FIELDNAME>" +
                                                        "<ALIAS>ISOBSOLETE</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                 "</SELECTLIST>" +
                                                "</RELATIONSHIP>" +
                                        "</RELATIONSHIP>" +
                                "</RELATIONSHIP>" +
                             "</TARGETENTITY>" +
                             "</SEARCH>", System.Security.SecurityElement.Escape(str_MarketingActivityID));

                    // The search object is built from the same session fields and given the
                    // request XML. strError is passed by ref and holds the returned hierarchy when
                    // the call succeeds.
                    objSearchConfig = new Solutions.Facade.CommonFacade.SearchConfiguration(m_SessionID, m_UserID, m_TenantName, m_Language);
                    searchResult = objSearchConfig.GetHierarchialData(strSearch.ToString(), ref strError);

                    // A null searchResult is the success path, and the hierarchy is parsed from
                    // strError. A non-null searchResult is turned into an exception message in the
                    // else branch, so it reaches the catch block and its logging.
                    if (searchResult == null)
                    {
                        // The parsed document is walked with paths rooted at
                        // MARKETINGACTIVITYCOLLECTION. Malformed XML in strError makes this
                        // constructor throw into the catch block.
                        result = new XPathDocument(new System.IO.StringReader(strError));
                        xPathNav = result.CreateNavigator();
                        //Building Activity Event List
                        ALCommon.GetFormatDetails(TenantName, ref cultureName);
                        // The tenant's culture is built once and reused for every
                        // FormatDateTimeField and DateToString call in this method, and it is also
                        // handed to GetUnavailabilityList.
                        CultureInfo objCultureInfo = new CultureInfo(cultureName);
                        // The planned start is joined raw from the YEAR, MONTH and DAY node values
                        // with '/', without going through FormatDateTimeField. For example, MONTH
                        // 3 and DAY 7 give "Y/3/7", whatever padding the source uses. The range
                        // code splits on '/' and converts each part to an integer, so padding does
                        // not change the result.
                        if (xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDSTARTDATE/YEAR") != null)
                            strActivityStartDate = xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDSTARTDATE/YEAR").Value + '/' + xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDSTARTDATE/MONTH").Value + '/' + xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDSTARTDATE/DAY").Value;
                        // When the activity has no planned end YEAR node, strActivityEndDate stays
                        // null. That null decides which activity-date fallback branch is taken
                        // below when no request supplies dates.
                        if (xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDENDDATE/YEAR") != null)
                            strActivityEndDate = xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDENDDATE/YEAR").Value + '/' + xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDENDDATE/MONTH").Value + '/' + xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLANNEDENDDATE/DAY").Value;

                        // The activity id, path and name are read without null checks. A result
                        // that lacks the activity element makes .Value throw, and the catch block
                        // logs that and rethrows.
                        strActivity = xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETINGACTIVITYID").Value;
                        ActivityParent = xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/ACTIVITYPATH").Value;
                        ActivityName = xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/NAME").Value;

                        // The owner is optional. Without a USER node, strOwner stays null. When
                        // present, the whole user element's OuterXml is handed to
                        // ALCommon.FormatUserName together with the tenant and language.
                        if (xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER/USER") != null)
                        {
                            strOwner = ALCommon.FormatUserName(xPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER/USER").OuterXml, TenantName, Language);
                        }
                        // The owner, path and name pass through EncodeSpecialCharacters before
                        // they are spliced into the single-quoted attributes of the ACTIVITYLIST
                        // Event.
                        ALSolutionCommon.EncodeSpecialCharacters(ref strOwner);
                        ALSolutionCommon.EncodeSpecialCharacters(ref ActivityParent);
                        ALSolutionCommon.EncodeSpecialCharacters(ref ActivityName);
                        // A single activity Event. The name attribute carries the activity path
                        // and objectname carries the activity name. inmarketdate and startdate
                        // both receive the raw planned start, so they are in the unpadded
                        // year/month/day form built above.
                        activityParentN = "<ACTIVITYLIST><Event id='" + strActivity + "' name='" + ActivityParent + "' objectname='" + ActivityName + "' inmarketdate='" + strActivityStartDate + "' startdate='" + strActivityStartDate + "' enddate='" + strActivityEndDate + "' owner='" + strOwner + "'></Event></ACTIVITYLIST>";

                        // Every resource request returned under the activity is visited once.
                        // Categories, definitions and allocations are collected inside this loop,
                        // so they are all tied to the request being processed.
                        xPathIter = xPathNav.Select("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MA_RESOURCEREQUEST/RESOURCEREQUEST");

                        while (xPathIter.MoveNext())
                        {
                            // strResCat is reset per request. A request without a category gets
                            // an empty category id in its request and allocation events.
                            strResCat = null;
                            // Only the first category found for the request is used, because
                            // SelectSingleNode returns the first match.
                            if (xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATID") != null)
                            {
                                strResCat = xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATID").Value;
                            }
                            // Requests are de-duplicated by looking for the exact prefix "<Event
                            // id='N'" in the list built so far. The closing quote is part of the
                            // search text, so if request 12 is already listed, request 1 is still
                            // added: "<Event id='1'" does not occur inside "<Event id='12'".
                            if (xPathIter.Current.SelectSingleNode("RESOURCEREQUESTID") != null)
                            {
                                strRequestID = xPathIter.Current.SelectSingleNode("RESOURCEREQUESTID").Value;
                                if (strResource == null || (!strResource.Contains("<Event id='" + strRequestID + "'")))
                                {
                                    // Both request dates are formatted with the tenant's format
                                    // file, the tenant culture and the pattern yyyy/MM/dd. The
                                    // range scan below splits these strings on '/' and reads the
                                    // parts as year, month and day, so the pattern and that
                                    // parsing must be changed together. Every FROMDATE and TODATE
                                    // child from DAY to SECOND must exist, or .Value throws.
                                    strRequestStartDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIter.Current.SelectSingleNode("FROMDATE/DAY").Value, xPathIter.Current.SelectSingleNode("FROMDATE/MONTH").Value, xPathIter.Current.SelectSingleNode("FROMDATE/YEAR").Value, xPathIter.Current.SelectSingleNode("FROMDATE/HOUR").Value, xPathIter.Current.SelectSingleNode("FROMDATE/MINUTE").Value, xPathIter.Current.SelectSingleNode("FROMDATE/SECOND").Value, objCultureInfo, "yyyy/MM/dd");
                                    strRequestEndDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIter.Current.SelectSingleNode("TODATE/DAY").Value, xPathIter.Current.SelectSingleNode("TODATE/MONTH").Value, xPathIter.Current.SelectSingleNode("TODATE/YEAR").Value, xPathIter.Current.SelectSingleNode("TODATE/HOUR").Value, xPathIter.Current.SelectSingleNode("TODATE/MINUTE").Value, xPathIter.Current.SelectSingleNode("TODATE/SECOND").Value, objCultureInfo, "yyyy/MM/dd");
                                    // Comments are encoded before they go into the single-quoted
                                    // comments attribute. ALLOCATION and UNITOFMEASURE are copied
                                    // as read.
                                    strComments = xPathIter.Current.SelectSingleNode("COMMENTS").Value;
                                    ALSolutionCommon.EncodeSpecialCharacters(ref strComments);
                                    strResource = strResource + "<Event id='" + strRequestID + "' resourcecatid='" + strResCat + "' startdate='" + strRequestStartDate + "' enddate='" + strRequestEndDate + "' allocation='" + xPathIter.Current.SelectSingleNode("ALLOCATION").Value + "' comments='" + strComments + "' unitofmeasure='" + xPathIter.Current.SelectSingleNode("UNITOFMEASURE").Value + "' />";
                                }
                            }
                            // The category block runs only when the request has a RESOURCECAT
                            // node. It is de-duplicated by the category id read above, using the
                            // same exact-prefix match as requests, so a category shared by several
                            // requests is listed once.
                            if (xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT") != null)
                            {
                                if (strResourceCat == null || (!strResourceCat.Contains("<Event id='" + strResCat + "'")))
                                {
                                    strResourceCatName = xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATNAME").Value;
                                    strResourceCatPath = xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESCATPATH").Value;
                                    strResourceCatLevel = xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESCATLEVEL").Value;
                                    // ISOBSOLETE is optional and counts as "0" when it is absent.
                                    // Only the exact string "1" marks the category obsolete.
                                    strIsObsolete = "0";

                                    if (xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/ISOBSOLETE") != null)
                                    {
                                        strIsObsolete = xPathIter.Current.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/ISOBSOLETE").Value;
                                    }
                                    // An obsolete category gets the localized Obsolete_Shared text
                                    // in parentheses after its name. For example, a category named
                                    // Design becomes "Design (text)", where text is the tenant's
                                    // translation of that resource.
                                    if (strIsObsolete == "1")
                                    {
                                        strResourceCatName = strResourceCatName + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";
                                    }

                                    // Encoding runs after the suffix is added, so the localized
                                    // suffix is encoded along with the name. The path and level
                                    // are encoded as well because all three go into single-quoted
                                    // attributes.
                                    ALSolutionCommon.EncodeSpecialCharacters(ref strResourceCatName);
                                    ALSolutionCommon.EncodeSpecialCharacters(ref strResourceCatPath);
                                    ALSolutionCommon.EncodeSpecialCharacters(ref strResourceCatLevel);

                                    // Each category Event keeps its path, level and raw obsolete
                                    // flag, so the receiver can build the category hierarchy and
                                    // mark obsolete entries.
                                    strResourceCat = strResourceCat + "<Event id='" + strResCat + "' objectname='" + strResourceCatName + "' resourcecatpath='" + strResourceCatPath + "' resourcecatlevel='" + strResourceCatLevel + "' isobsolete='" + strIsObsolete + "' />";
                                }
                            }
                            // Allocations are read per request, so each allocation Event below
                            // takes the request's category id and the request id current in this
                            // pass.
                            xPathIterAllocation = xPathIter.Current.Select("RESREQUEST_ALLOCATION/ALLOCATION");
                            while (xPathIterAllocation.MoveNext()) // Allocation Detail
                            {
                                // Allocation dates use the same format file, culture and
                                // yyyy/MM/dd pattern as the request dates. Every date part node
                                // must be present.
                                strStartDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIterAllocation.Current.SelectSingleNode("FROMDATE/DAY").Value, xPathIterAllocation.Current.SelectSingleNode("FROMDATE/MONTH").Value, xPathIterAllocation.Current.SelectSingleNode("FROMDATE/YEAR").Value, xPathIterAllocation.Current.SelectSingleNode("FROMDATE/HOUR").Value, xPathIterAllocation.Current.SelectSingleNode("FROMDATE/MINUTE").Value, xPathIterAllocation.Current.SelectSingleNode("FROMDATE/SECOND").Value, objCultureInfo, "yyyy/MM/dd");
                                strEndDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIterAllocation.Current.SelectSingleNode("TODATE/DAY").Value, xPathIterAllocation.Current.SelectSingleNode("TODATE/MONTH").Value, xPathIterAllocation.Current.SelectSingleNode("TODATE/YEAR").Value, xPathIterAllocation.Current.SelectSingleNode("TODATE/HOUR").Value, xPathIterAllocation.Current.SelectSingleNode("TODATE/MINUTE").Value, xPathIterAllocation.Current.SelectSingleNode("TODATE/SECOND").Value, objCultureInfo, "yyyy/MM/dd");

                                strResourcedefid = null;
                                if (xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID") != null)
                                {
                                    // strResourcedefid is reset for each allocation. When an
                                    // allocation has no RESOURCEDEF node, its resourcedefid
                                    // attribute is written empty.
                                    strResourcedefid = xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID").Value;
                                }
                                // Every allocation with a definition adds its id, even when the id
                                // repeats. For example, two allocations on definition 5 and one on
                                // 9 give "5,5,9,".
                                if (xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF") != null)
                                {
                                    ResourceDefIDs = ResourceDefIDs + strResourcedefid + ",";
                                    // Definitions are de-duplicated by id. The category id
                                    // recorded is the one current when a definition is first seen,
                                    // so a definition allocated under two categories is listed
                                    // once, with the first of them.
                                    if (strResourceDef == null || (!strResourceDef.Contains("<Event id='" + strResourcedefid + "'")))
                                    {
                                        strResourceDefName = xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESDEFNAME").Value;
                                        // The obsolete flag is reset to "0" here because the same
                                        // variable was last set in the category block. Without the
                                        // reset, a definition lacking ISOBSOLETE would inherit the
                                        // category's flag.
                                        strIsObsolete = "0";
                                        if (xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/ISOBSOLETE") != null)
                                        {
                                            strIsObsolete = xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/ISOBSOLETE").Value;
                                        }
                                        if (strIsObsolete == "1")
                                        {
                                            strResourceDefName = strResourceDefName + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";
                                        }
                                        ALSolutionCommon.EncodeSpecialCharacters(ref strResourceDefName);
                                        // The seven weekday availability values are copied exactly
                                        // as returned. Each AVAIL_ON_ node must exist or .Value
                                        // throws.
                                        strResourceDef = strResourceDef + "<Event id='" + strResourcedefid + "' resourcecatid='" + strResCat + "' objectname='" + strResourceDefName + "' availsunday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_SUNDAY").Value + "' availmonday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_MONDAY").Value + "' availtuesday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_TUESDAY").Value + "' availwednesday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_WEDNESDAY").Value + "' availthursday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_THURSDAY").Value + "' availfriday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_FRIDAY").Value + "' availsaturday='" + xPathIterAllocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/AVAIL_ON_SATURDAY").Value + "' isobsolete='" + strIsObsolete + "' />";
                                    }
                                }
                                // Allocation comments are required nodes. They are encoded like
                                // request comments before going into an attribute.
                                strComments = xPathIterAllocation.Current.SelectSingleNode("COMMENTS").Value;
                                ALSolutionCommon.EncodeSpecialCharacters(ref strComments);

                                // Allocations are not de-duplicated: each ALLOCATION node yields
                                // one Event. The Event links back to its category, definition and
                                // request by id. percentcomplete carries PERCENTAGEALLOCATION, and
                                // the definition id is empty when the allocation has no
                                // definition.
                                strAllocation = strAllocation + "<Event id='" + xPathIterAllocation.Current.SelectSingleNode("ALLOCATIONID").Value + "' resourcecatid='" + strResCat + "' resourcedefid='" + strResourcedefid + "' percentcomplete='" + xPathIterAllocation.Current.SelectSingleNode("PERCENTAGEALLOCATION").Value + "' startdate='" + strStartDate + "' enddate='" + strEndDate + "' allocation='" + xPathIterAllocation.Current.SelectSingleNode("ALLOCATION").Value + "' comments='" + strComments + "' hoursperday='" + xPathIterAllocation.Current.SelectSingleNode("HOURSPERDAY").Value + "' requestid='" + strRequestID + "'/>";
                            }
                        }

                        // The requests built above are parsed again as XML to find the overall
                        // date range. With no requests, the wrapper parses as an empty
                        // RESOURCEREQUESTLIST and the loop below never runs.
                        isValidforCalculation = false;
                        DateRangeCalculated = false;
                        result = new XPathDocument(new System.IO.StringReader("<RESOURCEREQUESTLIST>" + strResource + "</RESOURCEREQUESTLIST>"));
                        xPathNav1 = result.CreateNavigator();
                        //getting date range to calculate holidays and weekends.
                        xPathIterDateRange = xPathNav1.Select("RESOURCEREQUESTLIST/Event");
                        // Both bounds start at DateTime.MinValue so that they are definitely
                        // assigned. They are replaced before use by one of the branches below.
                        StartDate = default(DateTime);
                        EndDate = default(DateTime);
                        // The scan keeps the earliest start and the latest end among requests that
                        // have both dates. For example, requests from 2/10 to 3/5 and from 1/20 to
                        // 2/28 (month/day) leave StartDate at 1/20 and EndDate at 3/5. The month
                        // snapping further down then widens that to 1/1 through 3/31.
                        while (xPathIterDateRange.MoveNext())
                        {
                            startDate = xPathIterDateRange.Current.GetAttribute("startdate", "");
                            endDate = xPathIterDateRange.Current.GetAttribute("enddate", "");

                            if (!String.IsNullOrEmpty(startDate) && !String.IsNullOrEmpty(endDate))
                            {
                                // The first usable request seeds both bounds. Later requests can
                                // only pull the start earlier or push the end later.
                                if (!isValidforCalculation)
                                {
                                    dateValue = startDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                    // Parts are read as year, month and day in that order. A
                                    // non-numeric part makes Convert.ToInt32 throw, and an
                                    // impossible date makes the DateTime constructor throw, both
                                    // into the catch block.
                                    StartDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), Convert.ToInt32(dateValue[2]));

                                    dateValue = endDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                    EndDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), Convert.ToInt32(dateValue[2]));

                                    derivedStartDate = StartDate;
                                    derivedEndDate = EndDate;
                                    isValidforCalculation = true;
                                }
                                else
                                {
                                    dateValue = startDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                    derivedStartDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), Convert.ToInt32(dateValue[2]));

                                    dateValue = endDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                    derivedEndDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), Convert.ToInt32(dateValue[2]));

                                    if (StartDate > derivedStartDate)
                                    {
                                        StartDate = derivedStartDate;
                                    }

                                    if (EndDate < derivedEndDate)
                                    {
                                        EndDate = derivedEndDate;
                                    }
                                }
                                DateRangeCalculated = true;
                            }

                        }
                        // Without any request dates, the activity's planned dates are used
                        // instead. Each one is taken to the first of its month here, and the month
                        // snapping below finishes the range.
                        if (!DateRangeCalculated)
                        {
                            if (!String.IsNullOrEmpty(strActivityStartDate) && !String.IsNullOrEmpty(strActivityEndDate))
                            {
                                startDate = strActivityStartDate; // activity start                            
                                endDate = strActivityEndDate; // activity end

                                // Both ends are present: the range runs from the first day of the
                                // start month to the last day of the end month. AddMonths(1)
                                // followed by AddDays(-1) gives the last day of the month and
                                // handles 28-, 29-, 30- and 31-day months.
                                dateValue = startDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                StartDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), 1);

                                dateValue = endDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                EndDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), 1);
                                EndDate = EndDate.AddMonths(1).AddDays(-1);

                                DateRangeCalculated = true;
                            }
                            else if (!String.IsNullOrEmpty(strActivityStartDate) && String.IsNullOrEmpty(strActivityEndDate))
                            {
                                // Only a start is present, so the range covers that one month. For
                                // example, a start of Y/3/7 gives Y/3/1 through Y/3/31.
                                dateValue = strActivityStartDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                StartDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), 1);
                                EndDate = StartDate.AddMonths(1).AddDays(-1);

                                DateRangeCalculated = true;
                            }
                            else if (String.IsNullOrEmpty(strActivityStartDate) && !String.IsNullOrEmpty(strActivityEndDate))
                            {
                                // Only an end is present, so the range covers the end date's
                                // month, built the same way as the start-only case.
                                dateValue = strActivityEndDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                StartDate = new DateTime(Convert.ToInt32(dateValue[0]), Convert.ToInt32(dateValue[1]), 1);
                                EndDate = StartDate.AddMonths(1).AddDays(-1);

                                DateRangeCalculated = true;
                            }

                            startDate = DateToString(StartDate, objCultureInfo);
                            endDate = DateToString(EndDate, objCultureInfo);

                        }
                        // Request-derived ranges are widened to whole months here. For example,
                        // EndDate in month 12 becomes the first of December, AddMonths(1) rolls
                        // into January of the next year, and AddDays(-1) gives 12/31 of the
                        // original year.
                        if (DateRangeCalculated)
                        {
                            StartDate = new DateTime(StartDate.Year, StartDate.Month, 1);

                            EndDate = new DateTime(EndDate.Year, EndDate.Month, 1);
                            EndDate = EndDate.AddMonths(1).AddDays(-1);

                            startDate = DateToString(StartDate, objCultureInfo);
                            endDate = DateToString(EndDate, objCultureInfo);
                        }
                        else
                        {
                            // With no dates anywhere, the range is the current month by the
                            // server's local clock, from its first to its last day.
                            StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            EndDate = StartDate.AddMonths(1).AddDays(-1);

                            startDate = DateToString(StartDate, objCultureInfo);
                            endDate = DateToString(EndDate, objCultureInfo);
                        }
                        //building holidays and weekends

                        string holidaysWeekends = GetSTDHolidaysAndWeekends(startDate, endDate, session);

                        // Unavailability is fetched only when at least one allocation named a
                        // definition. Otherwise strUnavailabilityInfo stays null and the
                        // UNAVAILABILITYLIST element is written empty.
                        if (!String.IsNullOrEmpty(ResourceDefIDs))
                        {
                            // Cuts the string at the last comma, which drops the trailing
                            // separator. For example, "5,5,9," becomes "5,5,9" before it is placed
                            // inside the IN filter's parentheses.
                            ResourceDefIDs = ResourceDefIDs.Substring(0, ResourceDefIDs.LastIndexOf(','));
                            //calculate Unavailability ranges
                            strUnavailabilityInfo = GetUnavailabilityList(ResourceDefIDs, startDate, endDate, objCultureInfo);
                        }

                        // Start and ActiveStart get the same value, as do End and ActiveEnd, both
                        // being the whole-month range. Any list that never grew is written as an
                        // empty element because its null accumulator concatenates as an empty
                        // string.
                        strData = "<Data Start='" + startDate + "' End='" + endDate + "' ActiveStart='" + startDate + "' ActiveEnd='" + endDate + "' >";
                        strData = strData + "<ALLOCATIONLIST>" + strAllocation + "</ALLOCATIONLIST>";
                        strData = strData + "<RESOURCECATEGORY>" + strResourceCat + "</RESOURCECATEGORY>";
                        strData = strData + "<RESOURCEDEFLIST>" + strResourceDef + "</RESOURCEDEFLIST>";
                        strData = strData + "<REQUESTLIST>" + strResource + "</REQUESTLIST>";
                        strData = strData + "<UNAVAILABILITYLIST>" + strUnavailabilityInfo + "</UNAVAILABILITYLIST>";
                        strData = strData + "</Data>";

                        // The Chart holds, in order, the Data element, the ACTIVITYLIST built from
                        // the activity, and the holidays and weekends markup exactly as
                        // CommonService returned it.
                        strActivityData = "<Chart>";
                        strActivityData = strActivityData + strData;
                        strActivityData = strActivityData + activityParentN;
                        strActivityData = strActivityData + holidaysWeekends;


                        strActivityData = strActivityData + "</Chart>";

                        // Number and date formatting for the chart
                        Localization.SetCultureForPage(Language, TenantName);
                        // The tenant culture is looked up again to read its decimal and group
                        // separators. DecimalDigits is written as the fixed value 2 whatever the
                        // culture.
                        string numberCultureName = null;
                        ALCommon.GetFormatDetails(TenantName, ref numberCultureName);
                        CultureInfo numberCultureInfo = new CultureInfo(numberCultureName);
                        string strNumberFormatting = "<NumberFormatting DecimalSeparator='" + numberCultureInfo.NumberFormat.NumberDecimalSeparator + "' GroupSeparator='" + numberCultureInfo.NumberFormat.NumberGroupSeparator + "' DecimalDigits='2'/>";
                        // Date format settings come from Helper for the tenant and the culture
                        // name just resolved.
                        string strDateFormatting = Helper.GetDateFormatSeetings(TenantName, numberCultureInfo.Name);
                        // The ROOT element places number formatting first, then date formatting,
                        // then the Chart.
                        strResult = "<ROOT>" + strNumberFormatting + strDateFormatting + strActivityData + "</ROOT>";
                    }

                    else
                    {
                        // A non-null searchResult is used as the exception message. Throwing here
                        // routes it through the same logging as every other failure.
                        Exception ex = new Exception(searchResult);
                        throw ex;

                    }

                }
                catch (Exception ex)
                {
                    // Two log entries are written under the tenant, solution and session: the
                    // exception message with its stack trace, and then whatever strError held.
                    // strError is still null when the failure happened before the search call.
                    ALCommon.WriteLog(TenantName, SolutionName, "Strategic Planner Resource Tab", SessionID, "Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                    ALCommon.WriteLog(TenantName, SolutionName, "Strategic Planner Resource Tab", SessionID, "Search Result :" + strError);
                    throw (ex);
                }
            return strResult;
        }
        /// <summary>
        /// Builds a CommonService from the given session and returns its holidays and weekends
        /// markup for the start and end strings unchanged. The main method passes
        /// yyyy/MM/dd-formatted month bounds.
        /// </summary>
        public string GetSTDHolidaysAndWeekends(string startDate, string endDate, Session session)
        {
            CommonService objCommonService = new CommonService(session);
            return objCommonService.GetSTDHolidaysAndWeekends(startDate, endDate);
        }

        /// <summary>
        /// Returns one string of entries, each written as key, $ALSEP$, localized value, $ALNXT$. A
        /// trailing $ALNXT$ follows the last entry too. Each value comes from the ALResource set
        /// for the tenant in the TenantName field, with the last argument as the default text. The
        /// field is only set by the main method, so that method has to run on this instance first.
        /// </summary>
        public string GetLocalizedStringsForFlexControl()
        {
            StringBuilder StrLocalizedStrings = new StringBuilder();
            // The full weekday names are emitted in order from Sunday to Saturday. Each key is
            // emitted exactly as written, so renaming a key changes both the lookup and the name
            // the receiver gets.
            StrLocalizedStrings.Append("Sunday_Su_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Sunday_Su_Shared", "Su1") + "$ALNXT$");
            StrLocalizedStrings.Append("Monday_Mo_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Monday_Mo_Shared", "Mo1") + "$ALNXT$");
            StrLocalizedStrings.Append("Tuesday_Tu_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Tuesday_Tu_Shared", "Tu1") + "$ALNXT$");
            StrLocalizedStrings.Append("Wednesday_We_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Wednesday_We_Shared", "We1") + "$ALNXT$");
            StrLocalizedStrings.Append("Thursday_Th_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Thursday_Th_Shared", "Th1") + "$ALNXT$");
            StrLocalizedStrings.Append("Friday_Fr_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Friday_Fr_Shared", "Fr1") + "$ALNXT$");
            StrLocalizedStrings.Append("Saturday_Sa_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Saturday_Sa_Shared", "Sa1") + "$ALNXT$");

            // The single-letter weekday labels follow the same Sunday-to-Saturday order. S_Shared
            // and T_Shared each appear twice, so the output holds seven entries in sequence but
            // only five distinct keys.
            StrLocalizedStrings.Append("S_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "S_Shared", "S1") + "$ALNXT$");
            StrLocalizedStrings.Append("M_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "M_Shared", "M1") + "$ALNXT$");
            StrLocalizedStrings.Append("T_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "T_Shared", "T1") + "$ALNXT$");
            StrLocalizedStrings.Append("W_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "W_Shared", "W1") + "$ALNXT$");
            StrLocalizedStrings.Append("T_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "T_Shared", "T1") + "$ALNXT$");
            StrLocalizedStrings.Append("F_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "F_Shared", "F1") + "$ALNXT$");
            StrLocalizedStrings.Append("S_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "S_Shared", "S1") + "$ALNXT$");

            // Full month names follow from January to December. The February keys are spelled
            // Febuary in both the lookup and the emitted key, so the two must stay matched.
            StrLocalizedStrings.Append("January_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "January_Shared", "January1") + "$ALNXT$");
            StrLocalizedStrings.Append("Febuary_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Febuary_Shared", "February1") + "$ALNXT$");
            StrLocalizedStrings.Append("March_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "March_Shared", "March1") + "$ALNXT$");
            StrLocalizedStrings.Append("April_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "April_Shared", "April1") + "$ALNXT$");
            StrLocalizedStrings.Append("May_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "May_Shared", "May1") + "$ALNXT$");
            StrLocalizedStrings.Append("June_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "June_Shared", "June1") + "$ALNXT$");
            StrLocalizedStrings.Append("July_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "July_Shared", "July1") + "$ALNXT$");
            StrLocalizedStrings.Append("August_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "August_Shared", "August1") + "$ALNXT$");
            StrLocalizedStrings.Append("September_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "September_Shared", "September1") + "$ALNXT$");
            StrLocalizedStrings.Append("October_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "October_Shared", "October1") + "$ALNXT$");
            StrLocalizedStrings.Append("November_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "November_Shared", "November1") + "$ALNXT$");
            StrLocalizedStrings.Append("December_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "December_Shared", "December1") + "$ALNXT$");

            // Short month names follow in the same order, using separate _Short_ resource keys.
            StrLocalizedStrings.Append("January_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "January_Short_Shared", "Jan1") + "$ALNXT$");
            StrLocalizedStrings.Append("Febuary_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Febuary_Short_Shared", "Feb1") + "$ALNXT$");
            StrLocalizedStrings.Append("March_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "March_Short_Shared", "Mar1") + "$ALNXT$");
            StrLocalizedStrings.Append("April_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "April_Short_Shared", "Apr1") + "$ALNXT$");
            StrLocalizedStrings.Append("May_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "May_Short_Shared", "May1") + "$ALNXT$");
            StrLocalizedStrings.Append("June_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "June_Short_Shared", "Jun1") + "$ALNXT$");
            StrLocalizedStrings.Append("July_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "July_Short_Shared", "Jul1") + "$ALNXT$");
            StrLocalizedStrings.Append("August_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "August_Short_Shared", "Aug1") + "$ALNXT$");
            StrLocalizedStrings.Append("September_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "September_Short_Shared", "Sep1") + "$ALNXT$");
            StrLocalizedStrings.Append("October_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "October_Short_Shared", "Oct1") + "$ALNXT$");
            StrLocalizedStrings.Append("November_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "November_Short_Shared", "Nov1") + "$ALNXT$");
            StrLocalizedStrings.Append("December_Short_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "December_Short_Shared", "Dec1") + "$ALNXT$");

            // Quarter labels, one for each of the four quarters.
            StrLocalizedStrings.Append("Q1_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Q1_Shared", "Q11") + "$ALNXT$");
            StrLocalizedStrings.Append("Q2_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Q2_Shared", "Q21") + "$ALNXT$");
            StrLocalizedStrings.Append("Q3_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Q3_Shared", "Q31") + "$ALNXT$");
            StrLocalizedStrings.Append("Q4_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Q4_Shared", "Q41") + "$ALNXT$");

            // Button, filter, message, tooltip and legend labels. Each entry uses the same key for
            // the resource lookup and for the emitted key.
            StrLocalizedStrings.Append("RM_BUTTON_OK$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_BUTTON_OK", "Ok1") + "$ALNXT$");
            StrLocalizedStrings.Append("Go_Shared$ALSEP$" + Localization.GetString("ALResource", TenantName, "Go_Shared", "Go") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_ALLOCATION_DATE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_ALLOCATION_DATE", "Allocation Start Date1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_FILTER_INMARKET_FROM$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_FILTER_INMARKET_FROM", "From1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_FILTER_INMARKET_TO$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_FILTER_INMARKET_TO", "To1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_WIP_LOADING_DATA$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_WIP_LOADING_DATA", "Loading Data1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_MESSAGE_HEADER_ALERT$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_MESSAGE_HEADER_ALERT", "Alert1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_MESSAGEBOX_BUTTON_OK$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_MESSAGEBOX_BUTTON_OK", "Ok1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_MESSAGE_ALERT_INVALIDRANGE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_MESSAGE_ALERT_INVALIDRANGE", "Invalid range1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_HEADER_RESOURCES$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_HEADER_RESOURCES", "Resources1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_UNASSIGNED_LABEL$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_UNASSIGNED_LABEL", "Unassigned1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_TOOLTIP_ALLOCATIONSTARTDATE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_TOOLTIP_ALLOCATIONSTARTDATE", "Allocation Start Date1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_TOOLTIP_ALLOCATIONENDDATE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_TOOLTIP_ALLOCATIONENDDATE", "Allocation End Date1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_TOOLTIP_HOURSREQUIRED$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_TOOLTIP_HOURSREQUIRED", "Total Number of hours required1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_TOOLTIP_HOURSALLOCATED$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_TOOLTIP_HOURSALLOCATED", "Total Number of hours allocated1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LEGEND_ALLOCATIONS$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LEGEND_ALLOCATIONS", "Allocations1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LEGEND_UNASSIGNED$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LEGEND_UNASSIGNED", "Unassigned1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LEGEND_UNAVAILABLE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LEGEND_UNAVAILABLE", "Unavailable1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LEGEND_TITLE$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LEGEND_TITLE", "Legend1") + "$ALNXT$");
            StrLocalizedStrings.Append("RM_LABEL_NO_RESOURCES_ASSIGNED$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_NO_RESOURCES_ASSIGNED", "No resources are assigned.1") + "$ALNXT$");
            // This value is the tenant's year-month format from
            // ALSolutionCommon.GetYearMonthFormat, not a resource string.
            StrLocalizedStrings.Append("RM_MONTHYEAR_SHARED$ALSEP$" + ALSolutionCommon.GetYearMonthFormat(TenantName) + "$ALNXT$");
            // The emitted key is RM_LABEL_NODATA, while the resource looked up is
            // RM_LABEL_NODATA_ACTIVITY_ALLOCATION. A receiver sees only the shorter key.
            StrLocalizedStrings.Append("RM_LABEL_NODATA$ALSEP$" + Localization.GetString("ALResource", TenantName, "RM_LABEL_NODATA_ACTIVITY_ALLOCATION", "No data available.") + "$ALNXT$");
            return StrLocalizedStrings.ToString();
        }

        /// <summary>
        /// Searches the given resource definitions for unavailability periods that fall entirely
        /// inside the range, with FROMDATE on or after the start and TODATE on or before the end.
        /// It returns them as Event elements tagged with the owning definition id. Both range
        /// strings must be slash-separated year/month/day, as DateToString produces. The result is
        /// null when nothing matches or the search does not return its result through strError.
        /// Session values come from the instance fields.
        /// </summary>
        private string GetUnavailabilityList(string ResourceDefIdList, string RangeStartDate, string RangeEndDate, CultureInfo cultInfo)
        {
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration objSearchConfig = null;
            StringBuilder strSearch = null;
            string searchResult = null;
            string strError = null;
            string strUnavailabilityInfo = null;
            string strUnavailStartDate = null;
            string strUnavailEndDate = null;
            string strReason = null;

            // Index 0 is the year, 1 the month and 2 the day. For example, "Y/03/01" becomes DAY
            // 01, MONTH 03, YEAR Y in the filter below. A string with fewer than three parts makes
            // AppendFormat throw IndexOutOfRangeException.
            string[] RangeStartdate = RangeStartDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            string[] RangeEnddate = RangeEndDate.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

            XPathDocument result = null;
            XPathNavigator xPathNav = null;
            XPathNodeIterator xPathIter, xPathIterUnavailability;

            strSearch = new StringBuilder();
            // Unlike the activity search, this one sends AUTHORIZATIONREQUIRED as FALSE.
            strSearch.Append("<SEARCH>\r\n" +
                                            "<TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>\r\n" +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                            "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
            strSearch.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}' />", m_SessionID, m_UserID, m_TenantName, m_Language);

            // The id list goes inside literal parentheses for the IN operator. For example,
            // "5,5,9" is sent as "(5,5,9)".
            strSearch.AppendFormat("<TARGETENTITY>" +
                                                 "<SELECTLIST>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>RESOURCEDEFID</FIELDNAME>" +
                                                        "<ALIAS>RESOURCEDEFID</ALIAS>" +
                                                    "</EXPRESSION>" +
	                                            "</SELECTLIST>" +
                                                "<FILTERLIST>" +
                                                    "<FILTER>" +
                                                        "<FILTERID>1</FILTERID>" +
                                                        "<EXPRESSION>RESOURCEDEFID</EXPRESSION>" +
                                                        "<OPERATOR>IN</OPERATOR>" +
                                                        "<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                        "</FILTER>" +
                                                "</FILTERLIST>", ResourceDefIdList);
            // Filters 1 and 2 apply to the unavailability rows and are joined by FILTERCOMBINATION
            // ((1)AND(2)). A period is returned only when both its start and its end lie within
            // the range, so a period that overlaps an edge of the range is left out.
            strSearch.AppendFormat("<RELATIONSHIP NAME='RESOURCEDEF_UNAVAILABILITY'>" +
                                               "<SELECTLIST>" +
                                                    "<EXPRESSION>" +
	                                                    "<FIELDNAME>UNAVAILABILITYID</FIELDNAME>" +
	                                                    "<ALIAS>UNAVAILABILITYID</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>FROMDATE</FIELDNAME>" +
                                                        "<ALIAS>FROMDATE</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
	                                                    "<FIELDNAME>TODATE</FIELDNAME>" +
	                                                    "<ALIAS>TODATE</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
	                                                    "<FIELDNAME>CALYEAR</FIELDNAME>" +
	                                                    "<ALIAS>CALYEAR</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                    "<EXPRESSION>" +
	                                                    "<FIELDNAME>REASON</FIELDNAME>" +
	                                                    "<ALIAS>REASON</ALIAS>" +
                                                    "</EXPRESSION>" +
                                               "</SELECTLIST>" +
                                                "<FILTERLIST>" +
                                                    "<FILTER>" +
                                                        "<FILTERID>1</FILTERID>" +
                                                        "<EXPRESSION>FROMDATE</EXPRESSION>" +
                                                        "<OPERATOR>GREATERTHANEQUALTO</OPERATOR>" +
                                                        "<EXPRESSIONVALUE>" +
                                                            "<VALUE>" +
                                                                "<DAY>{0}</DAY>" +
                                                                "<MONTH>{1}</MONTH>" +
                                                                "<YEAR>{2}</YEAR>" +
                                                            "</VALUE>" +
                                                        "</EXPRESSIONVALUE>" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                        "</FILTER>" +
                                                    "<FILTER>" +
                                                        "<FILTERID>2</FILTERID>" +
                                                        "<EXPRESSION>TODATE</EXPRESSION>" +
                                                        "<OPERATOR>LESSTHANEQUALTO</OPERATOR>" +
                                                        "<EXPRESSIONVALUE>" +
                                                            "<VALUE>" +
                                                                "<DAY>{3}</DAY>" +
                                                                "<MONTH>{4}</MONTH>" +
                                                                "<YEAR>{5}</YEAR>" +
                                                            "</VALUE>" +
                                                        "</EXPRESSIONVALUE>" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                    "</FILTER>" +
                                                    "<FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>" +
                                                "</FILTERLIST>" +
                                            "</RELATIONSHIP>" +
                                        "</TARGETENTITY>" +
                                    "</SEARCH>", RangeStartdate[2], RangeStartdate[1], RangeStartdate[0], RangeEnddate[2], RangeEnddate[1], RangeEnddate[0]);

            // Same search call as in the main method. Here, though, success is a null or empty
            // searchResult.
            objSearchConfig = new Solutions.Facade.CommonFacade.SearchConfiguration(m_SessionID, m_UserID, m_TenantName, m_Language);
            searchResult = objSearchConfig.GetHierarchialData(strSearch.ToString(), ref strError);

            // Any non-empty searchResult skips parsing, and the method returns null without
            // logging or throwing. The caller then writes an empty UNAVAILABILITYLIST.
            if (String.IsNullOrEmpty(searchResult))
            {
                result = new XPathDocument(new System.IO.StringReader(strError));
                xPathNav = result.CreateNavigator();
                xPathIter = xPathNav.Select("RESOURCEDEFCOLLECTION/RESOURCEDEF");

                // Each definition's unavailability rows are walked inside that definition, so
                // every Event can take the enclosing RESOURCEDEFID.
                while (xPathIter.MoveNext())
                {
                    xPathIterUnavailability = xPathIter.Current.Select("RESOURCEDEF_UNAVAILABILITY/UNAVAILABILITY");
                    while (xPathIterUnavailability.MoveNext())
                    {
                        // Unavailability dates use the culture passed in by the caller and the
                        // same yyyy/MM/dd pattern as the allocation dates. Every date part node
                        // must be present.
                        strUnavailStartDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/DAY").Value, xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/MONTH").Value, xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/YEAR").Value, xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/HOUR").Value, xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/MINUTE").Value, xPathIterUnavailability.Current.SelectSingleNode("FROMDATE/SECOND").Value, cultInfo, "yyyy/MM/dd");
                        strUnavailEndDate = ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), xPathIterUnavailability.Current.SelectSingleNode("TODATE/DAY").Value, xPathIterUnavailability.Current.SelectSingleNode("TODATE/MONTH").Value, xPathIterUnavailability.Current.SelectSingleNode("TODATE/YEAR").Value, xPathIterUnavailability.Current.SelectSingleNode("TODATE/HOUR").Value, xPathIterUnavailability.Current.SelectSingleNode("TODATE/MINUTE").Value, xPathIterUnavailability.Current.SelectSingleNode("TODATE/SECOND").Value, cultInfo, "yyyy/MM/dd");

                        // The reason text is encoded before it goes into the single-quoted reason
                        // attribute.
                        strReason = xPathIterUnavailability.Current.SelectSingleNode("REASON").Value;
                        ALSolutionCommon.EncodeSpecialCharacters(ref strReason);

                        // One Event per unavailability row. The same definition can yield several
                        // Events, one for each period in range.
                        strUnavailabilityInfo = strUnavailabilityInfo + "<Event id='" + xPathIterUnavailability.Current.SelectSingleNode("UNAVAILABILITYID").Value + "' resourcedefid='" + xPathIter.Current.SelectSingleNode("RESOURCEDEFID").Value + "' startdate='" + strUnavailStartDate + "' enddate='" + strUnavailEndDate + "' reason='" + strReason + "' />";
                    }
                }
            }
            return strUnavailabilityInfo;
        }

        /// <summary>
        /// Formats a DateTime with the tenant's format file and the given culture, using the
        /// yyyy/MM/dd pattern. The time parts are passed too, but the pattern written here contains
        /// only year, month and day. The output is what the main method places in the Data
        /// attributes and passes on to the holiday and unavailability lookups.
        /// </summary>
        private string DateToString(DateTime dt, CultureInfo cultInfo)
        {
            return ALCommon.FormatDateTimeField(ALCommon.GetFormatXMLPath(TenantName), dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString(), cultInfo, "yyyy/MM/dd");
        }


    }

}
