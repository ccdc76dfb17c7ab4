/*
 * Wraps the ALStrategicPlannerWS web service proxy and a search layer to create, change, copy,
 * version, revise and list estimates, and to send estimate notifications. The constructor builds
 * one proxy with a header holding the session, user, tenant and language, so every later call on
 * the same instance carries that identity. Most public methods set a long timeout and forward
 * their arguments straight to the proxy. Others build XML search definitions, run them through
 * SearchConfiguration.GetHierarchialData and read the returned XML with XPath. In the checks made
 * here, a null or empty string from a call counts as success and any other text is passed back as
 * an error message.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
	/// <summary>
	/// Facade for creating, updating, versioning and notifying about estimates
	/// </summary>
	public class EstimateFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
	{
		/// <summary>
		/// Proxy created once in the constructor and shared by every method; each method sets its
		/// Timeout before calling it.
		/// </summary>
		private Welbeza.WebServices.ALStrategicPlannerWS.ALStrategicPlannerWS PlannerServiceObj;
		/// <summary>
		/// Identity header filled from the constructor arguments and attached to the proxy, so each
		/// service call carries the same session, user, tenant and language.
		/// </summary>
		private Welbeza.WebServices.ALStrategicPlannerWS.ALServiceHeader RequestHeader;
		/// <summary>
		/// File name only; getEstimateData appends it to the tenant's Estimate XSLT folder path to
		/// find the stylesheet for the estimate list.
		/// </summary>
		private const string XSLTFileName = "EstimateList.xslt";
		/// <summary>
		/// Endpoint looked up by service name; it stays null when no URL is configured.
		/// </summary>
		private string PlannerWSURL;

		/// <summary>
		/// The numeric header fields are converted from strings here, so SessionID and UserID must
		/// be unsigned integer text or construction throws.
		/// </summary>
		public EstimateFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) : 
            base(SessionID, UserID, TenantName, CurrentLanguage)
		{
			// getEstimateData and checkCompleteAccessGroup use this value to pick the tenant
			// configuration files.
			SolutionName = "StrategicPlanner";
			RequestHeader = new Welbeza.WebServices.ALStrategicPlannerWS.ALServiceHeader();
			// Convert.ToUInt64 throws FormatException for non-numeric text and OverflowException
			// for values above ulong range; a null string becomes 0.
			RequestHeader.SessionID  = Convert.ToUInt64(SessionID);	
			RequestHeader.UserID				= Convert.ToUInt64(UserID);
			RequestHeader.TenantName			= TenantName;
			RequestHeader.Language				= CurrentLanguage;
			
			// The lookup runs only after the header is filled, but the two steps do not depend on
			// each other; the result only decides whether the proxy URL is overridden.
			PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

			PlannerServiceObj = new Welbeza.WebServices.ALStrategicPlannerWS.ALStrategicPlannerWS();
			
			// When no URL is found, the proxy keeps the default address it was generated with.
			if (PlannerWSURL!=null)
			{
				PlannerServiceObj.Url = PlannerWSURL;
			}
			// The header is attached once here; methods never rebuild it, so changing identity
			// means creating a new facade.
			PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
		}

		/// <summary>
		/// The estimate XML is passed by ref, so the caller's string holds whatever XML the service
		/// sends back, while the return value is the service's message text.
		/// </summary>
		public string CreateEstimate( ref string EstimateXML) 
		{
			try
			{
                // Proxy Timeout is in milliseconds: 2,400,000 ms is 2,400 seconds, which is 40
                // minutes.
                PlannerServiceObj.Timeout = 2400000;
				return PlannerServiceObj.CreateEstimate(ref EstimateXML);
			}
			catch (Exception ex)
			{
				// The caught exception object is thrown on to the caller; nothing is logged or
				// wrapped here.
				throw ex;
			}
		}

		/// <summary>
		/// Same pattern as CreateEstimate: the XML goes by ref so the service's returned XML
		/// replaces the caller's copy. ReviseExpiredEstimates calls the proxy's UpdateEstimate
		/// directly rather than this method.
		/// </summary>
		public string UpdateEstimate(ref string EstimateXML) 
		{
			try
			{
                PlannerServiceObj.Timeout = 2400000;
				return PlannerServiceObj.UpdateEstimate(ref EstimateXML);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The comma separated ID list goes to the service as given; unlike
		/// CheckEstimatesForLockedWorkItems, it is not checked with isEstimateIDList here.
		/// </summary>
		public string DeleteEstimates(string CommaSeparatedEstimateIDs)
		{
			try
			{
                PlannerServiceObj.Timeout = 2400000;
				return PlannerServiceObj.DeleteEstimates(CommaSeparatedEstimateIDs);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

        /// <summary>
        /// Single-ID form of DeleteEstimates; the ID is already numeric, so no list parsing is
        /// involved.
        /// </summary>
        public string DeleteEstimate(ulong EstimateID)
        {
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.DeleteEstimate(EstimateID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// EventType is a configuration node: its TYPE and XSLTID attributes choose the message
        /// text and template, and its USER_ROLE children name the elements under each ESTIMATE that
        /// hold recipient USER nodes. Each recipient gets one stamped notification built by
        /// stampEstimateNotification. NotificationData is overwritten per recipient, so the caller
        /// gets only the last result, or null when no user qualified.
        /// </summary>
        public string SendEstimateNotification(XPathNavigator EventType, string EstimateDataXml, string CommaSeparatedToUserIDs)
        {
            string NotificationData = null;
            XPathNodeIterator Users = null, UserRoles = null;
            XPathDocument Doc;
            XPathNavigator Nav, Node;

            string Receiver = null;
            StringBuilder ActivityJobScreenParam, ActivityScreenParams, VendorScreenParams;
            string XSLTID;
            string MarketingActivityID = null; string ActivityLevel = null; string EstimateID = null;  
            string SenderName=null; 
            string ToUserID = null, LoginName=null;
            string NotificationTemplate = null;
            string URLBase = null;
          
            StrategicPlanner_Helper StrategicPlanerHelperObj = null;

            try
            {
                PlannerServiceObj.Timeout = 2400000;

                #region Initialization

                // The numbers are only initial StringBuilder capacities; the builders grow as the
                // query strings are appended.
                ActivityJobScreenParam = new StringBuilder(50);
                ActivityScreenParams = new StringBuilder(25);
                VendorScreenParams = new StringBuilder(50);

                // The estimate XML is parsed once and reused for every role lookup below;
                // malformed input throws an XmlException out of the method.
                Doc = new XPathDocument(new StringReader(EstimateDataXml));
                Nav = Doc.CreateNavigator();

                // SelectSingleNode returns the first match in document order, so with several
                // ESTIMATE elements the activity ID comes from the first. A missing node leaves
                // the variable null, which concatenates as an empty value in the screen
                // parameters.
                Node = Nav.SelectSingleNode
                    (
                        "ESTIMATECOLLECTION/ESTIMATE/MARKETINGACTIVITY_ESTIMATE/MARKETINGACTIVITY/MARKETINGACTIVITYID"
                    );

                if (Node != null)
                {
                    MarketingActivityID = Node.Value;
                }

                // Same first-match rule applies to the activity level, which the edit screen
                // parameters carry next to the activity ID.
                Node = Nav.SelectSingleNode
                    (
                        "ESTIMATECOLLECTION/ESTIMATE/MARKETINGACTIVITY_ESTIMATE/MARKETINGACTIVITY/ACTIVITYLEVEL"
                    );

                if (Node != null)
                {
                    ActivityLevel = Node.Value;
                }

                // The estimate ID feeds both parameter strings built next; if absent, both start
                // with "ESTIMATEID=" and no value.
                Node = Nav.SelectSingleNode
                    (
                        "ESTIMATECOLLECTION/ESTIMATE/ESTIMATEID"
                    );

                if (Node != null)
                {
                    EstimateID = Node.Value;
                }

                // Estimation Screen details
                ActivityJobScreenParam.Append
                    (
                     "ESTIMATEID="
                         + EstimateID +
                     "&PAGEFROMNOTIFICATION=TRUE&ACTIVITYID="
                         + MarketingActivityID + 
                     "&ACTIVITYLEVEL="
                         + ActivityLevel +
                         "&FROMSCREEN=EstimateEdit&" +
                         "SELECTEDTABNAME=ActivityExpenses&SOLUTIONNAME=StrategicPlanner"
                    );

                // Estimation widget Screen Details
                ActivityScreenParams.Append
                    (
                     "ESTIMATEID=" +
                     EstimateID +
                     "&PAGEFROMNOTIFICATION=TRUE&SOLUTIONNAME=Estimate"
                    );

                // Vendor Screen details
                URLBase = ALCommon.GetCommunicationProtocol() + ALCommon.GetInternetAddress() + "/";
                // This handler URL becomes the SolutionPage of every mail link, for vendor and
                // non-vendor recipients alike; only the encrypted parameters and the login page
                // differ.
                VendorScreenParams.Append
                    (
                        URLBase + TenantName + "/Widgets/SP_EstimateWidget/ASPX/EstimateHandler.ashx"
                    );

                // TYPE picks the case in stampEstimateNotification's switch; an absent attribute
                // returns an empty string, which matches no case and leaves only the cleared
                // placeholders.
                NotificationTemplate = EventType.GetAttribute("TYPE", "");
                // XSLTID is handed to NotificationHelper.Init for every recipient of this event.
                XSLTID = EventType.GetAttribute("XSLTID", "");

                #endregion

                // Only roles marked as related to ESTIMATE are used; each selected node's text is
                // used below as an element name in an XPath path.
                UserRoles = EventType.Select("USER_ROLE[@RELATEDENTITY='ESTIMATE']");

                // The helper is created only to look up the sender's display name from the current
                // user ID.
                StrategicPlanerHelperObj = new StrategicPlanner_Helper
                    (
                    SessionID, 
                    UserID,
                    TenantName,
                    CurrentLanguage
                    );

                //Validated for XSS
                SenderName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(StrategicPlanerHelperObj.GetUserName_FromUserID(UserID));

                // Roles are processed one after another with no record of who was already
                // notified, so a user listed under two roles is processed once per role.
                foreach (XPathNavigator UserRoleNode in UserRoles)
                {

                    // The path starts at the collection, so USER nodes under the named role are
                    // gathered from every ESTIMATE element, not just the first.
                    Users = Nav.Select
                        (
                            "ESTIMATECOLLECTION/ESTIMATE/"
                            + UserRoleNode.Value + "/USER"
                        );

                    foreach (XPathNavigator UserNav in Users)
                    {
                        //get the data from the nodeset
                        ToUserID = UserNav.SelectSingleNode("USERID").InnerXml;

                        // The user who triggered the event is never notified of their own action.
                        if (ToUserID == UserID)
                        {
                            continue;
                        }

                        // With a non-empty list, only listed users receive mail. Example: "12, 34"
                        // becomes ",12,34,", which contains ",34," so user 34 passes, but user 3
                        // fails because ",3," is not found. Wrapping both sides in commas stops
                        // partial ID matches.
                        if (!string.IsNullOrEmpty(CommaSeparatedToUserIDs))
                        {
                            //Send only to Passed Users
                            if (!("," + CommaSeparatedToUserIDs.Replace(" ", "") + ",").Contains("," + ToUserID + ","))
                            {
                                continue;
                            }
                        }

                        // LOGINNAME is read with the same direct InnerXml access as USERID, so
                        // each USER element is expected to carry both.
                        LoginName = UserNav.SelectSingleNode("LOGINNAME").InnerXml;

                        //Format the user name 
                        Receiver = ALCommon.TrimAndReplaceSpecialChars
                            (
                            ALCommon.FormatUserName
                                (
                                UserNav.OuterXml,
                                TenantName,
                                CurrentLanguage
                                )
                            );

                        //validate for Users Associated with VENDOR 
                        Node = UserNav.SelectSingleNode
                            (
                                "RESOURCEDEF_USER/RESOURCEDEF/VENDORS_RESOURCEDEF/VENDORS/VENDORSID"
                            );

                        // Users linked to a vendor through the resource definition get the VENDOR
                        // role, the widget parameters and the PCM login page; everyone else gets
                        // the AMT role, the activity edit parameters and the standard login page.
                        if (Node != null)
                        {

                            // The full estimate XML is passed as message data;
                            // stampEstimateNotification wraps it inside the subject and message
                            // elements.
                            NotificationData = stampEstimateNotification
                            (
                                EstimateDataXml,
                                NotificationTemplate,
                                "VENDOR",
                                XSLTID,
                                ToUserID,
                                Receiver,
                                SenderName,
                                getMailLink(LoginName, VendorScreenParams.ToString(), ActivityScreenParams.ToString(), true)
                            );
                        }
                        else
                        {
                            // Same call as the vendor branch except for the role text, the screen
                            // parameters and the non-PCM login flag given to getMailLink.
                            NotificationData = stampEstimateNotification
                            (
                                EstimateDataXml,
                                NotificationTemplate,
                                "AMT",
                                XSLTID,
                                ToUserID,
                                Receiver,
                                SenderName,
                                getMailLink(LoginName, VendorScreenParams.ToString(), ActivityJobScreenParam.ToString(), false)
                            );
                        }
                    }
                }

                // Only the last recipient's stamped XML or error text is returned; earlier results
                // are not kept.
                return (NotificationData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ReviseExpiredEstimates also uses this method to record a version after each revised
        /// estimate is updated.
        /// </summary>
        public string CreateEstimateVersion(string EstimateID, string Comments, string EstimateStatus)
        {
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.CreateEstimateVersion(EstimateID, Comments, EstimateStatus);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ApprovalTypeList is an out parameter, but the proxy takes it by ref, which needs a
        /// definitely assigned variable; setting it to null first meets that rule.
        /// </summary>
        public string GetApprovalTypes(string PackageName, out string ApprovalTypeList)
        {
            ApprovalTypeList = null;
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.GetApprovalTypes(PackageName, ref ApprovalTypeList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// All arguments go to the service unchanged; CalculateTimeLine is simply passed along as a
        /// flag.
        /// </summary>
        public string AssociateProcessWithParent
            (
            string InputXML,
            string ParentProcessID,
            string ProcessID,
            string ListOfPredecessors,
            bool CalculateTimeLine
            )
        {
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.AssociateProcessWithParent(InputXML, ParentProcessID,
                                                                    ProcessID, ListOfPredecessors, CalculateTimeLine
                    );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a coordinator filter XML for an activity. The ESTIMATE_COORDINATORS search is
        /// read from the tenant's NSearchConfiguration file, its placeholders are filled, and for
        /// activity levels above 1 a nested parent hierarchy is inserted before running it. The
        /// result is reshaped into plan author group IDs and a de-duplicated list of users.
        /// </summary>
        public string GetEstimateCoordinatorFilter(string str_ActivityID, string str_ActivityLevel, ref string xml_EstimateCoordinatorFilter)
        {
            string sRetVal = null;

            //Get Configuration details
            string ConfigPath = string.Empty;            
            XPathDocument objResultDoc = null;
            XPathNavigator objNavigator = null;
            string SearchConfiguration = null;
            string str_ConfigDataResult = null;           
            

            //To pass the data to the search DAL which in turn executes stored proc
            SearchConfiguration objSearchConfigObj = null;

            //To fetch values
            XPathDocument xDocument;
            XPathNodeIterator objUsers, objGroup;

            string strRetXMLOuputUsers;

            string str_ParentRelation = "";
            string str_Users = "";
            string str_UserID;

            // The path is resolved per tenant, so each tenant can supply its own search
            // definitions.
            ConfigPath = ALSolutionCommon.GetConfigurationXMLPath
                (TenantName, "StrategicPlanner", "", "NSearchConfiguration");            
            
            // The configuration file is loaded on every call; nothing is cached between calls.
            objResultDoc = new XPathDocument(ConfigPath);             
            objNavigator = objResultDoc.CreateNavigator();           

            //Get Estimate Coordinator Configuration
            SearchConfiguration = (objNavigator.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='ESTIMATE_COORDINATORS']/SEARCH")).OuterXml;

            //Replacing the Values with the search configuration criteria
            SearchConfiguration = SearchConfiguration.Replace("$USERID$", UserID);            
            // The $...$ markers are plain text placeholders inside the search XML, replaced by
            // simple string substitution.
            SearchConfiguration = SearchConfiguration.Replace("$LANGUAGE$", CurrentLanguage);
            SearchConfiguration = SearchConfiguration.Replace("$TENANTNAME$", TenantName);
            SearchConfiguration = SearchConfiguration.Replace("$SESSIONID$", SessionID);
            // The activity ID is inserted as given by the caller, without numeric checking.
            SearchConfiguration = SearchConfiguration.Replace("$MARKETINGACTIVITYID$", str_ActivityID);
            
            //Get the Marketing Activity Parent ID here.
            ulong uLngMarketingActivityLevel = Convert.ToUInt64(str_ActivityLevel);
            // Convert.ToUInt64 above throws for non-numeric levels. Level 1 uses the direct plan
            // relationship and adds no hierarchy block.
            if (uLngMarketingActivityLevel == 1)
            {
                str_ParentRelation = "MARKETING_ACTIVITIES_FOR_PLAN";
            }
            else
            {
                //To Fetch the Marketing Activity IDs based on the relation
                string MarketingActivityHierarchyTemplate =
                    "<RELATIONSHIP NAME='MARKETINGACTIVITY_HIERARCHY' HIERARCHY='BOTTOMUP' >" +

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
                                                    "<FIELDNAME>ACTIVITYLEVEL</FIELDNAME>" +
                                                    "<ALIAS>ACTIVITYLEVEL</ALIAS>" +
                                                "</EXPRESSION>" +
                                            "</SELECTLIST>" +

                                                "<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>" +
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
                                                 "$MARKETINGACTIVITYHIERARCHY$" +
							                "</RELATIONSHIP>";
                // Starts with one copy of the template, whose single $MARKETINGACTIVITYHIERARCHY$
                // marker marks where a further parent level can be nested.
                string MarketingWithMarActHierarchyLimiter = MarketingActivityHierarchyTemplate;

                //Block for replacing the Marketing Activity Hierarchy
                for (; uLngMarketingActivityLevel != 2; --uLngMarketingActivityLevel)
                {
                    // Each pass nests another template copy into the remaining marker, giving
                    // level minus one copies. Example: level 4 runs two passes (4 to 3, 3 to 2)
                    // for three nested levels; level 2 runs none and keeps one.
                    MarketingWithMarActHierarchyLimiter = MarketingWithMarActHierarchyLimiter.Replace("$MARKETINGACTIVITYHIERARCHY$", MarketingActivityHierarchyTemplate);
                }
                // The last unused marker is removed so the nested XML contains no placeholder
                // text.
                MarketingWithMarActHierarchyLimiter = MarketingWithMarActHierarchyLimiter.Replace("$MARKETINGACTIVITYHIERARCHY$", "");               
                // This relationship name is used both in the search XML and, at the end, in the
                // XPath that finds plan author groups.
                str_ParentRelation = "PLAN_MARKETINGACTIVITIES";

                //Calling the Layer 1 class with the appropriate params

                SearchConfiguration = ALCommon.InsertBefore
                    (
                    ref SearchConfiguration,
                    "</TARGETENTITY>",
                    ref MarketingWithMarActHierarchyLimiter
                    );
            }

            // The relationship name chosen above fills the configuration's placeholder for both
            // the level 1 and the deeper-level cases.
            SearchConfiguration = SearchConfiguration.Replace("$PLAN_ACTIVITY_RELATIONSHIPNAME$", str_ParentRelation);

            // Each call builds its own search object from the facade's identity.
            objSearchConfigObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);           

            //Call the layer 1 class
            sRetVal = objSearchConfigObj.GetHierarchialData(SearchConfiguration, ref str_ConfigDataResult);

            // The filter XML is built only when the search succeeds; on error the ref argument
            // keeps the caller's value and the error text is returned.
            if (string.IsNullOrEmpty(sRetVal))
            {
                xml_EstimateCoordinatorFilter = string.Empty;
                // The output is assembled as a string; the opening tags here are closed at the end
                // of this block.
                xml_EstimateCoordinatorFilter = "<ESTIMATE_COORDINATOR><FilterCollection>";

                //Execute for PlanGroup Users

                xDocument = new XPathDocument(new StringReader(str_ConfigDataResult));

                
                // The path includes the chosen relationship name, so it follows the same structure
                // the search requested.
                objGroup = xDocument.CreateNavigator().Select(
                    "MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/" + 
                    str_ParentRelation + "/PLAN/PLAN_AUTHOR_GROUP/GROUP/GROUPID");
                // The RestrictedGroupList element is added only when at least one plan author
                // group was found.
                if (objGroup.Count > 0)
                {

                    
                    //Plan Author Group
                    xml_EstimateCoordinatorFilter += "<RestrictedGroupList IncludeSubGroups='TRUE'>";                    

            
                    // Every group ID is emitted, including repeats.
                    foreach (XPathNavigator objgrps in objGroup)
                    {
                        xml_EstimateCoordinatorFilter += "<GROUPID>" + objgrps.Value + "</GROUPID>";
                        
                    }
                    xml_EstimateCoordinatorFilter += "</RestrictedGroupList>";
                   
               }  
            

                // The descendant search finds USER nodes at any depth, including coordinators from
                // every nested hierarchy level.
                objUsers = xDocument.CreateNavigator().Select("//USER");
                if (objUsers.Count > 0)
                {
                    //Plan Coordinators
                    xml_EstimateCoordinatorFilter += "<PermittedUsers>";

                    foreach (XPathNavigator objusers in objUsers)
                    {
                        //get the data from the nodeset
                        str_UserID = objusers.SelectSingleNode("USERID").Value;
                        // str_Users holds seen IDs as "5,7,"; prefixing a comma gives ",5,7," so a
                        // lookup for ",7," matches only a whole ID and each user is emitted once.
                        if (!("," + str_Users).Contains("," + str_UserID + ","))
                        {
                            str_Users += str_UserID + ",";
                            // Renaming USER to Users gives each user the element name used inside
                            // PermittedUsers.
                            strRetXMLOuputUsers = objusers.OuterXml.Replace("<USER>", "<Users>");
                            strRetXMLOuputUsers = strRetXMLOuputUsers.Replace("</USER>", "</Users>");
                            xml_EstimateCoordinatorFilter += strRetXMLOuputUsers;
                        }
                    }
                    xml_EstimateCoordinatorFilter += "</PermittedUsers>";
                }
                // The root is closed even if neither groups nor users were found, leaving an empty
                // FilterCollection.
                xml_EstimateCoordinatorFilter += "</FilterCollection></ESTIMATE_COORDINATOR>";
            }

            // Null or empty means the filter XML was built; other text is the search error.
            return (sRetVal);
        }

        /// <summary>
        /// The flags and lists are passed to the service unchanged; the method adds only the
        /// timeout.
        /// </summary>
        public string CopyEstimates(string str_UpdatedValuesXMLFilePath, string CommaSeparatedEstimateIDs, string str_EstimateIDListforNewRates, bool b_AutoEstimateNumber, bool b_AutoWorkitemNumber)
        {
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.CopyEstimates(str_UpdatedValuesXMLFilePath, CommaSeparatedEstimateIDs, str_EstimateIDListforNewRates, b_AutoEstimateNumber, b_AutoWorkitemNumber);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Work item IDs are forwarded as one comma separated string, with no checking here.
        /// </summary>
        public string ApplyNewRateCard(string CommaSeparatedWorkItemIDs)
        {
            try
            {
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.ApplyNewRateCard(CommaSeparatedWorkItemIDs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Searches the given estimates for locked work items. It sets
        /// IsEstimateWithLockedWorkItems when any are found and fills
        /// EstimateIDList_With_UnlockedWorkItems with the IDs that have none, in input order. A
        /// null or empty list returns null and leaves both ref arguments untouched.
        /// </summary>
        public string CheckEstimatesForLockedWorkItems(string EstimateIDList, ref bool IsEstimateWithLockedWorkItems, ref string EstimateIDList_With_UnlockedWorkItems)
        {
            string _Response = null;
            
            string _ConfigDataStr = null;
            string _ErrorString = null;
            SearchConfiguration _Configuration = null;

            XPathDocument _ConfigDataDoc = null;
            XPathNavigator _ConfigDataNav;
            XPathNodeIterator _ConfigDataIter;
            string[] List;
            StringBuilder builder;
            string Prefix = null;

            if (!string.IsNullOrEmpty(EstimateIDList))
            {
                // Every non-blank entry must parse as a ulong before the list is placed inside the
                // IN filter text; otherwise an error message is returned and no search runs.
                if (!isEstimateIDList(EstimateIDList))
                {
                    return ("Invalid estimate ID list.");
                }

                // The fixed search asks for each estimate's ID plus only those related work items
                // whose ISLOCKED equals 1.
                const string Configuration = @"<SEARCH>
			                    <TARGETOBJECT>ESTIMATE</TARGETOBJECT>
			                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                
			                    <TARGETENTITY>
                                   <FILTERLIST>
					                    <FILTER>
						                    <EXPRESSION>ESTIMATEID</EXPRESSION>
						                    <OPERATOR>IN</OPERATOR>
						                    <EXPRESSIONVALUE>($ESTIMATEIDLIST$)</EXPRESSIONVALUE>
						                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                    </FILTER>
				                    </FILTERLIST>			                    				                   
				                    <SELECTLIST>
					                    <EXPRESSION>
						                    <FIELDNAME>ESTIMATEID</FIELDNAME>
						                    <ALIAS>ESTIMATEID</ALIAS>
					                    </EXPRESSION>					
				                    </SELECTLIST>
				                    <PRIVILEGENAME>READ</PRIVILEGENAME>
				                    <RELATIONSHIP NAME='ESTIMATE_WORKITEM'>
                                        <FILTERLIST>
					                        <FILTER>
						                        <EXPRESSION>ISLOCKED</EXPRESSION>
						                        <OPERATOR>EQUALTO</OPERATOR>
						                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
						                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                        </FILTER>
				                        </FILTERLIST>					                    
					                    <SELECTLIST>
						                    <EXPRESSION>
							                    <FIELDNAME>WORKITEMID</FIELDNAME>
							                    <ALIAS>WORKITEMID</ALIAS>
						                    </EXPRESSION>
						                    <EXPRESSION>
							                    <FIELDNAME>ISLOCKED</FIELDNAME>
							                    <ALIAS>ISLOCKED</ALIAS>
						                    </EXPRESSION>
					                    </SELECTLIST>
				                    </RELATIONSHIP>
			                    </TARGETENTITY>
		                    </SEARCH>"; //XML Configuration ends here            

                // Session details are built as a SESSIONINFO element from the facade's identity.
                string SessionConfiguration = string.Format("<SESSIONINFO UserID='{0}' Language='{1}' TenantName='{2}' SessionID='{3}'/>", UserID,
                                                     CurrentLanguage, TenantName, SessionID);
                // The session element is placed just before the closing SEARCH tag, so it ends up
                // as the last child of SEARCH.
                _Response = Configuration.Insert(Configuration.IndexOf("</SEARCH>"), SessionConfiguration);
                // The checked ID list replaces the placeholder inside the parentheses of the IN
                // expression.
                _Response = _Response.Replace("$ESTIMATEIDLIST$", EstimateIDList);                

                builder = new StringBuilder(100);
                _Configuration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                // Success returns null or empty and fills the result XML; on failure the error is
                // returned and neither ref argument changes.
                _ErrorString = _Configuration.GetHierarchialData(_Response, ref _ConfigDataStr);
                if (string.IsNullOrEmpty(_ErrorString))
                {
                    _ConfigDataDoc = new XPathDocument(new StringReader(_ConfigDataStr));
                    _ConfigDataNav = _ConfigDataDoc.CreateNavigator();
                    // Selects IDs of estimates that have at least one WORKITEM with ISLOCKED equal
                    // to '1' under ESTIMATE_WORKITEM.
                    _ConfigDataIter = _ConfigDataNav.Select("ESTIMATECOLLECTION/ESTIMATE[ESTIMATE_WORKITEM[WORKITEM[ISLOCKED='1']]]/ESTIMATEID");
                    // The flag is only ever set to true here; otherwise it keeps the value the
                    // caller passed in.
                    if (_ConfigDataIter.Count > 0)
                    {
                        IsEstimateWithLockedWorkItems = true;
                    }

                    // Each input ID is checked against the result by itself, so the output keeps
                    // the caller's order.
                    List = EstimateIDList.Split(',');
                    foreach (string ID in List)
                    {
                        XPathNavigator Estimate = _ConfigDataNav.SelectSingleNode("ESTIMATECOLLECTION/ESTIMATE[ESTIMATEID='" + ID + "' and ESTIMATE_WORKITEM[WORKITEM[ISLOCKED='1']]]");
                        if (Estimate == null)
                        {
                            // Prefix is null for the first ID and "," afterwards. Example: input
                            // "1,2,3" with only 2 locked gives "1,3".
                            builder.AppendFormat("{0}{1}", Prefix, ID);
                            Prefix = ",";
                        }
                    }

                    // The list is assigned even when empty, so a caller whose estimates are all
                    // locked receives an empty string.
                    EstimateIDList_With_UnlockedWorkItems = builder.ToString();
                }
                          
            }

            return (_ErrorString);
        }

        /// <summary>
        /// Revises each estimate row in str_UpdatedValuesXML. It sets the status to Revised with a
        /// new end date and reason on the latest expiry record, records an Expired version, and can
        /// request a revision notification. Existing expiry IDs are fetched first with one search
        /// over str_EstimateIDs. The first update error stops the loop and is returned; otherwise
        /// the last CreateEstimateVersion result is returned.
        /// </summary>
        public string ReviseExpiredEstimates(string EstimateVersionXML, string DownloadFilePath, string TempFilePath, string EstimateSearchConfigPath, string str_UpdatedValuesXML, string str_EstimateIDs, bool b_SendNotificiation)
        {
            string _ResponseMsg = null;

            string _str_EstimateID = null;
            string _str_Status = "Expired";
            string EstimateStatus = "Revised";
            string _str_VersionMessage = null;
            string _str_DateDay = null;
            string _str_ReasonToRevise = null;
            string _str_EstimateExpireInfoId = null;
            string _str_LoggedUserDetails = null;
            System.DateTime Date;

            string EstimateExpireInfoDetails = null;
            XPathDocument doc = null, doc1 = null;
            XPathNodeIterator iter;
            XPathNavigator cell, nav1;

            try
            {
                // Any non-null text from the lookup, including the invalid ID list message, ends
                // the method before any estimate is touched.
                _ResponseMsg = GetEstimateExpireInfoDetails(str_EstimateIDs, ref EstimateExpireInfoDetails);
                if (_ResponseMsg != null)
                {
                    return (_ResponseMsg);
                }

                // The expiry lookup result is parsed once and searched per row by estimate ID.
                doc1 = new XPathDocument(new StringReader(EstimateExpireInfoDetails));
                nav1 = doc1.CreateNavigator();

                doc = new XPathDocument(new StringReader(str_UpdatedValuesXML));
                // Rows follow a grid layout: the row's id attribute is the estimate ID, and cells
                // whose id contains a field name keep their value in the nv attribute.
                iter = doc.CreateNavigator().Select("rows/row");
                foreach (XPathNavigator row in iter)
                {
                    // Date is reset each row. If the EXPIRATIONDATE cell is missing or unparsable,
                    // it stays DateTime's default, so the end date is written as day 1, month 1,
                    // year 1.
                    Date = new DateTime();
                    // Both values are cleared per row so one row's reason or expiry ID never
                    // carries into the next.
                    _str_ReasonToRevise = null; _str_EstimateExpireInfoId = null;
                    _str_EstimateID = row.GetAttribute("id", "");

                    // contains() matches any cell whose id includes REASONTOREVISE, so prefixed or
                    // suffixed cell IDs still match.
                    cell = row.SelectSingleNode("cell[contains(@id, 'REASONTOREVISE')]");
                    if (cell != null)
                    {
                        _str_ReasonToRevise = cell.GetAttribute("nv", "");
                    }

                    cell = row.SelectSingleNode("cell[contains(@id, 'EXPIRATIONDATE')]");
                    if (cell != null)
                    {
                        _str_DateDay = cell.GetAttribute("nv", "");
                        // TryParse uses the current culture and leaves Date at its default on
                        // failure; no error is raised for a bad date.
                        DateTime.TryParse(_str_DateDay, out Date);
                    }

                    // Finds this estimate's expiry record from the lookup; if none exists,
                    // ESTIMATEEXPIREINFOID is written empty.
                    cell = nav1.SelectSingleNode(@"ESTIMATECOLLECTION/ESTIMATE[ESTIMATEID='" + _str_EstimateID + "']/ESTIMATE_ESTIMATEEXPIREINFO/ESTIMATEEXPIREINFO/ESTIMATEEXPIREINFOID");
                    if (cell != null)
                    {
                        _str_EstimateExpireInfoId = cell.Value;
                    }

                    // The end date takes its day, month and year from the grid and its time of day
                    // from the current clock; REVISEDON is the current time, and the reason passes
                    // through special character handling before being placed in the XML.
                    string EstimateInnerXml = @"<ESTIMATE>
                                        <ESTIMATEID>" + _str_EstimateID + @"</ESTIMATEID>
                                        <STATUS>" + EstimateStatus + @"</STATUS>
                                        <ESTIMATEENDDATE>
                                            <DAY>" + Date.Day + @"</DAY>
                                            <MONTH>" + Date.Month + @"</MONTH>
                                            <YEAR>" + Date.Year + @"</YEAR>
                                            <HOUR>" + System.DateTime.Now.Hour + @"</HOUR>
                                            <MINUTE>" + System.DateTime.Now.Minute + @"</MINUTE>
                                            <SECOND>" + System.DateTime.Now.Second + @"</SECOND>
                                        </ESTIMATEENDDATE>
                                        <ESTIMATE_ESTIMATEEXPIREINFO TYPE='RELATION'>    
                                            <ESTIMATEEXPIREINFO MODIFIED='TRUE'>
                                                <ESTIMATEEXPIREINFOID>" + _str_EstimateExpireInfoId + @"</ESTIMATEEXPIREINFOID>
                                                <REVISEDREASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(_str_ReasonToRevise) + @"</REVISEDREASON>
                                                <REVISEDON>
                                                    <DAY>" + System.DateTime.Now.Day + @"</DAY>
                                                    <MONTH>" + System.DateTime.Now.Month + @"</MONTH>
                                                    <YEAR>" + System.DateTime.Now.Year + @"</YEAR>
                                                    <HOUR>" + System.DateTime.Now.Hour + @"</HOUR>
                                                    <MINUTE>" + System.DateTime.Now.Minute + @"</MINUTE>
                                                    <SECOND>" + System.DateTime.Now.Second + @"</SECOND>
                                                </REVISEDON>
                                                <ESTIMATEEXPIREINFO_REVISEDBY TYPE='RELATION'>" + UserID + @"</ESTIMATEEXPIREINFO_REVISEDBY>   
                                            </ESTIMATEEXPIREINFO>                                                                     
                                        </ESTIMATE_ESTIMATEEXPIREINFO>                                        
                                      </ESTIMATE>";

                    // Call UpdateEstimate to update the available Estimate details
                    _ResponseMsg = PlannerServiceObj.UpdateEstimate(ref EstimateInnerXml);
                    // Any message from the update stops the loop, so later rows are not processed
                    // and earlier rows stay revised.
                    if (!string.IsNullOrEmpty(_ResponseMsg))
                    {
                        return (_ResponseMsg);
                    }

                    //Create Estimate version
                    _str_LoggedUserDetails = getLoggedUserDetails();
                    // The version comment combines the logged-in user's formatted name and the
                    // revision reason, and is run through special character handling before being
                    // sent.
                    _str_VersionMessage = "This version was created when " + _str_LoggedUserDetails + " revised the estimate,with the reson: " + _str_ReasonToRevise;
                    // The version is recorded with status Expired, while the estimate itself was
                    // just set to Revised.
                    _str_Status = "Expired";

                    // This result is stored in _ResponseMsg and is not checked before the next
                    // row, so only the last row's version result reaches the caller.
                    _ResponseMsg = CreateEstimateVersion(_str_EstimateID, ALSpecialCharHandling.TrimAndReplaceSpecialChars(_str_VersionMessage), _str_Status);


                    //Call Estimate Notification
                    PlannerServiceObj.Timeout = 2400000;                    
                    // The notification is sent per estimate and its return value is not kept.
                    if (b_SendNotificiation)
                    {
                        PlannerServiceObj.SendNotificationForRevisedEstimates(_str_EstimateID);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached after all rows; with no rows it returns the null left by a successful expiry
            // lookup.
            return (_ResponseMsg);
        }

        /// <summary>
        /// Returns the estimate list for the current user as XML. It loads the
        /// VIEWESTIMATES_ESTIMATELIST search and adds creator and coordinator filters unless the
        /// user has complete access. It then appends the widget's FILTERLIST/FILTER entries and
        /// builds a FILTERCOMBINATION. Finally it runs the search and transforms the result with
        /// EstimateList.xslt. Search errors are returned as the error text instead of XML.
        /// </summary>
        public string getEstimateData(string FilterXML)
        {
            SearchConfiguration objSearchConfigObj = null;
            XmlDocument SearchConfigurationDoc = null;
            XmlNode SearchConfigurationNode = null;
            XmlNode FilterListNode = null;

            XmlNodeList FilterNodes;
            XmlNode FilterIDNode;
            XmlNode FilterNode;

            XPathDocument FilterDoc = null;
            XPathNavigator FilterNav = null;
            XPathNodeIterator FilterIter;

            string ConfigPath;
            int iFilterID = 0;
            string FilterCombination = null;
            string SearchResult = null;
            string sRetVal = null;
            string xslfilename = null;
            MemoryStream MemStream;
            XslCompiledTransform objXslt;
            StreamReader sReader;

            string Xml = null;
            string RelationshipName;

            //toggles that can be used in will be based on the access types.
            bool hasCompleteAccess = false;
            // These defaults stand unless checkCompleteAccessGroup changes them; only the two
            // complete-access flags decide whether filters are restricted.
            bool hasFiscalYearRequired = true;
            bool bCompleteAccessRequired = false;
            // SolutionName is normally set by the constructor; this fallback gives the same value
            // when it is empty.
            if (string.IsNullOrEmpty(SolutionName))
            {
                SolutionName = "StrategicPlanner";
            }

            ConfigPath = ALSolutionCommon.GetConfigurationXMLPath
                (TenantName, SolutionName, "", "NSearchConfiguration");

            SearchConfigurationDoc = new XmlDocument();
            // XmlDocument is used here, not XPathDocument, because the search definition is edited
            // in place before it is sent.
            SearchConfigurationDoc.Load(ConfigPath);

            // All later edits are made under this SEARCH node, and its OuterXml is what is finally
            // sent.
            SearchConfigurationNode = SearchConfigurationDoc.SelectSingleNode
                (
                "SEARCHCOLLECTION/CONFIGURATION[@Name='VIEWESTIMATES_ESTIMATELIST']/SEARCH"
                );

            //Block for checking the COMPLETEACCESS group
            checkCompleteAccessGroup(ref bCompleteAccessRequired, ref hasCompleteAccess, ref hasFiscalYearRequired);


            //If the user hasnt access complete access to all planning documents, 
            //append additional criteria here.
            //Filter can be constructed to see if it has a Primary Owner, or coordinator
            //as primary owners include all estimates specific to resources.
            //Block for replacing the portion for incomplete access security
            if ((!bCompleteAccessRequired)||(!hasCompleteAccess))
            {
                // FilterListNode is set only in this branch, so the FILTERCOMBINATION block below
                // runs only for users without complete access.
                FilterListNode = SearchConfigurationNode.SelectSingleNode("TARGETENTITY/FILTERLIST");

                //Filter 501 for Creator access group
                FilterNode = SearchConfigurationDoc.CreateElement("FILTER");
                // Filter 501 matches estimates whose creator relationship points to the current
                // user.
                FilterNode.InnerXml =
                     @"<FILTERID>501</FILTERID>
                        <EXPRESSION>USERID</EXPRESSION>
			            <OPERATOR>EQUALTO</OPERATOR>
			            <EXPRESSIONVALUE>" + UserID + @"</EXPRESSIONVALUE>
			            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                        <RELATIONSHIPNAME>ESTIMATE_CREATOR</RELATIONSHIPNAME>";
                // The new filters go after any filters already in the configuration's list.
                FilterListNode.AppendChild(FilterNode);

                //Filter 502 for Coordinator access group
                FilterNode = SearchConfigurationDoc.CreateElement("FILTER");
                // Filter 502 matches estimates where the current user is among the coordinators;
                // both filters are joined by OR in the combination below.
                FilterNode.InnerXml =
                    @"<FILTERID>502</FILTERID>
                        <EXPRESSION>USERID</EXPRESSION>
			            <OPERATOR>EQUALTO</OPERATOR>
			            <EXPRESSIONVALUE>" + UserID + @"</EXPRESSIONVALUE>
			            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                        <RELATIONSHIPNAME>ESTIMATE_COORDINATORS</RELATIONSHIPNAME>";
                FilterListNode.AppendChild(FilterNode);
            }

            SearchResult = SearchConfigurationNode.OuterXml;

            // The search object is created before the widget filters are merged, but it is used
            // only after the full definition is built.
            objSearchConfigObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

            //Append xml read by the estimate widget
            if (!string.IsNullOrEmpty(FilterXML))
            {
                FilterDoc = new XPathDocument(new StringReader(FilterXML));
                FilterNav = FilterDoc.CreateNavigator();
                FilterIter = FilterNav.Select("FILTERLIST/FILTER");

                // Widget filters are copied as they come; the RELATIONSHIPNAME child, not the
                // filter ID, decides where each one goes.
                foreach (XPathNavigator FilterIterNode in FilterIter)
                {
                    if (FilterIterNode.SelectSingleNode("RELATIONSHIPNAME") != null)
                    {
                        RelationshipName = FilterIterNode.SelectSingleNode("RELATIONSHIPNAME").Value;
                        // The comparison ignores case. Business unit filters go under the
                        // PLAN_ESTIMATE relationship because they apply to the related plan, not
                        // the estimate.
                        if (string.Compare(RelationshipName, "BUSINESSUNIT_FOR_PLAN", true) == 0)
                        {
                            FilterNode = SearchConfigurationNode.SelectSingleNode(
                                "TARGETENTITY/RELATIONSHIP[@NAME='PLAN_ESTIMATE']/FILTERLIST");
                            // Setting InnerXml to old content plus the new filter re-parses the
                            // whole list, so the appended filter becomes a real child node.
                            FilterNode.InnerXml = FilterNode.InnerXml + FilterIterNode.OuterXml;
                        }
                        else
                        {
                            FilterNode = SearchConfigurationNode.SelectSingleNode("TARGETENTITY/FILTERLIST");
                            FilterNode.InnerXml = FilterNode.InnerXml + FilterIterNode.OuterXml;
                        }
                    }
                    else
                    {
                        FilterNode = SearchConfigurationNode.SelectSingleNode("TARGETENTITY/FILTERLIST");
                        FilterNode.InnerXml = FilterNode.InnerXml + FilterIterNode.OuterXml;
                    }
                }
            }

            //Block to add filtercombination for normal filters with OR statement for COMPLETEACCESS group filters
            FilterCombination = "((501) OR (502)) ";
            // When complete access was granted, no combination is written and the configured
            // filters apply as the search layer handles them by default.
            if (FilterListNode != null)
            {

                // This list also holds widget filters added to the same target FILTERLIST above,
                // while business unit filters under PLAN_ESTIMATE are not included.
                FilterNodes = FilterListNode.SelectNodes("FILTER");
                foreach (XmlNode FilterChildNode in FilterNodes)
                {
                    FilterIDNode = FilterChildNode.SelectSingleNode("FILTERID");
                    if (FilterIDNode != null)
                    {
                        // 501 and 502 already sit in the OR group, so only other IDs are joined
                        // with AND. Example: a configured filter with ID 3 and one widget filter
                        // without an ID give "((501) OR (502))  AND (3) AND (0)".
                        if (!FilterIDNode.InnerXml.Equals("501") && !FilterIDNode.InnerXml.Equals("502"))
                        {
                            FilterCombination += " AND (" + FilterIDNode.InnerXml + ")";
                        }
                    }
                    else
                    {
                        // Filters without an ID get numbered ones starting at 0, so the
                        // combination can refer to them.
                        FilterChildNode.InnerXml =
                            FilterChildNode.InnerXml + "<FILTERID>" + iFilterID + "</FILTERID>";
                        FilterCombination += " AND (" + iFilterID + ")";
                        iFilterID++;
                    }
                }

                // The combination element is added as the last child of the target FILTERLIST.
                FilterListNode.InnerXml =
                    FilterListNode.InnerXml + "<FILTERCOMBINATION>" + FilterCombination + "</FILTERCOMBINATION>";
            }

            //Replacing placemarkers for userid, tenantname, sessionid and language.
            SearchResult = SearchConfigurationNode.OuterXml;
            // Placeholders are replaced in the serialized text after all XML edits, so markers
            // inside appended filters are filled too.
            SearchResult = SearchResult.Replace("$USERID$", UserID);
            SearchResult = SearchResult.Replace("$LANGUAGE$", CurrentLanguage);
            SearchResult = SearchResult.Replace("$TENANTNAME$", TenantName);
            SearchResult = SearchResult.Replace("$SESSIONID$", SessionID);

            //Hit Database to get the results
            sRetVal = objSearchConfigObj.GetHierarchialData(SearchResult, ref Xml);
            // On error the message is returned directly and no transform runs.
            if (!string.IsNullOrEmpty(sRetVal))
            {
                return sRetVal;
            }

            FilterDoc = new XPathDocument(new StringReader(Xml));
            FilterNav = FilterDoc.CreateNavigator();

            // The stylesheet is looked up in the tenant's Estimate XSLT folder.
            xslfilename = ALSolutionCommon.GetXSLTPath(TenantName, "Estimate") + XSLTFileName;
            // Building the transform object is delegated to ALCommon by file path.
            objXslt = ALCommon.GetXslCompiledTransformObject(xslfilename);

            MemStream = new MemoryStream();

            // The output is written to an in-memory stream with no XSLT arguments.
            objXslt.Transform(FilterNav, null, MemStream);

            // The stream is rewound so the reader starts at the first transformed byte.
            MemStream.Position = 0;

            sReader = new StreamReader(MemStream);

            // Xml now holds the transformed text and replaces the raw search result.
            Xml = sReader.ReadToEnd();
            MemStream.Flush();
            MemStream.Close();

            // The output is parsed again, so text that is not well-formed XML throws here, and the
            // root navigator's OuterXml returns the document as XML.
            FilterDoc = new XPathDocument(new StringReader(Xml));
            FilterNav = FilterDoc.CreateNavigator();
            return FilterNav.OuterXml;
        }

	
		#region Private Function

		/// <summary>
		/// Builds subject and message XML around the estimate data, then fills the inner element
		/// names from the event type and receiver role. It then assembles one e-mail through
		/// NotificationHelper and stamps it through NotificationFacadeClass. Returns the stamped
		/// XML, or the helper's error text if building the notification XML failed.
		/// </summary>
		private string stampEstimateNotification(
											string EstimateData, 
											string EventType, 
											string ReceiverRole, 
											string XSLTID,
											string ReceiverID,
											string ReceiverName,
											string Sender,
											string MailLink)
		{
			StringBuilder Message;
			StringBuilder Subject;
			string NotificationXML = null, NotificationStampedXML, ErrorMessage;
		
			Message = new StringBuilder(50); 
			Subject = new StringBuilder(50); 

			// $SUBJECT_TEXT$ marks the inner element name; the switch replaces it in both the
			// opening and closing tags, because StringBuilder.Replace changes every occurrence.
			Subject.Append("<SUBJECT><$SUBJECT_TEXT$>"+EstimateData+"</$SUBJECT_TEXT$></SUBJECT>");

			// Sender and receiver names go into single-quoted attributes; SendEstimateNotification
			// passes both through special character handling first.
			Message.Append("<MESSAGE Sender='"+Sender+"' Receiver='"+ReceiverName+"'>");
			Message.Append("<$MESSAGE_TEXT$>"+EstimateData+"</$MESSAGE_TEXT$>");
			Message.Append("</MESSAGE>");

			// The event type comes from the configuration TYPE attribute; unknown types skip the
			// switch and keep only the data with cleared placeholders.
			switch (EventType )
			{
				case ("ESTIMATE_SUBMIT_TO_VENDOR"):
				{
					// SendEstimateNotification passes only "VENDOR" or "AMT", which land in
					// separate branches here; any other role leaves the placeholders for the
					// clearing step.
					switch (ReceiverRole)
					{
						case "CORDINATOR":
						case "AMT":
						{
							Subject.Replace("$SUBJECT_TEXT$","SUBMIT_TO_VENDOR_NOTIFY_COORDINATOR_SUBJECT");
							Message.Replace("$MESSAGE_TEXT$", "SUBMIT_TO_VENDOR_NOTIFY_COORDINATOR_MESSAGE");
						}
						break;
						case "VENDOR":
						{
							Subject.Replace("$SUBJECT_TEXT$","SUBMIT_TO_VENDOR_SUBJECT");
							Message.Replace("$MESSAGE_TEXT$", "SUBMIT_TO_VENDOR_MESSAGE");
						}
						break;
					}
				}
				break;
				
				case ("ESTIMATE_CANCELLED"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_CANCELLED_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_CANCELLED_MESSAGE");
					// For this event the link is cleared, so the mail is sent without a
					// JobScreenURL link.
					MailLink = null;
				}
				break;

				// All three listed roles share one text, so the receiver role does not change this
				// event's wording.
				case "ESTIMATE_SUBMIT_FOR_REVIEW":
				{
					switch (ReceiverRole) 
					{
						case "CORDINATOR":
						case "AMT":
						case "VENDOR":
						{
							Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_SUBMIT_FOR_REVIEW_SUBJECT");
							Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_SUBMIT_FOR_REVIEW_MESSAGE");
						}
						break;
					}
				}
				break;
				
				case ("ESTIMATE_REJECTED"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_REJECTED_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_REJECTED_MESSAGE");
				}
				break;

				case ("ESTIMATE_APPROVED"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_APPROVED_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_APPROVED_MESSAGE");
					MailLink = null;
				}
				break;

				case ("ESTIMATE_COMPLETED"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_COMPLETED_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_COMPLETED_MESSAGE");
					MailLink = null;
				}
				break;

				case ("ESTIMATE_INREVISION"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_INREVISION_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_INREVISION_MESSAGE");
				}
				break;
				case ("ESTIMATE_ADD_COORDINATOR"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_ADD_COORDINATOR_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_ADD_COORDINATOR_MESSAGE");
				}
				break;
				case ("ESTIMATE_REMOVED_COORDINATOR"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_REMOVED_COORDINATOR_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_REMOVED_COORDINATOR_MESSAGE");
					MailLink = null;
				}
				break;

				case ("ESTIMATE_LOCKED"):
				{
					Subject.Replace("$SUBJECT_TEXT$","ESTIMATE_LOCKED_SUBJECT");
					Message.Replace("$MESSAGE_TEXT$", "ESTIMATE_LOCKED_MESSAGE");
					MailLink = null;
				}
				break;
			}//switch

			// Clear the placeholders that no text was given for
			Subject.Replace("$SUBJECT_TEXT$", "");
			// For an unmatched event the placeholder becomes empty. Example:
			// "<SUBJECT><$SUBJECT_TEXT$>data</$SUBJECT_TEXT$></SUBJECT>" becomes
			// "<SUBJECT><>data</></SUBJECT>".
			Message.Replace("$MESSAGE_TEXT$", "");

			// The EventType parameter is reused to hold the finished subject XML.
			EventType = Subject.ToString();

			EstimateData = Message.ToString();

			// ----------------Notification----------
			Welbeza.Solutions.Facade.NotificationFacade.NotificationFacadeClass NotificationObj;
			Welbeza.NotificationHelper NotiHelper;
			Welbeza.EmailChannel channel;

			// Each call builds a new facade and helper, so one notification is assembled per
			// recipient.
			NotificationObj = new Welbeza.Solutions.Facade.NotificationFacade.NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
			// The identity strings are converted to ulong here, so non-numeric IDs throw.
			NotiHelper = new Welbeza.NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
			// The template ID from the event configuration is set before the channel, subject and
			// message are added.
			NotiHelper.Init(XSLTID, UserID); 

			channel = new Welbeza.EmailChannel(Welbeza.PriorityType.Low, false); // second parameter is whether acknowledge is required or not
			// The single TO recipient is identified by user ID; one mail goes to one user per
			// call.
			channel.AddRecipient("TO", ReceiverID, false);
			NotiHelper.AddChannel(channel);

			NotiHelper.AddSubject(EventType);

			NotiHelper.AddMessage(EstimateData);

			//Add link only if it is not null or empty
			if (!string.IsNullOrEmpty(MailLink))
			{
				// An empty or nulled link adds no link entry, so events that cleared MailLink
				// produce mail without one.
				NotiHelper.AddLink("JobScreenURL", MailLink);
			}

			ErrorMessage = NotiHelper.GetNotificationXML(ref NotificationXML);

			// A helper error is returned in place of stamped XML, and SendEstimateNotification
			// passes it on as the method result.
			if (!string.IsNullOrEmpty(ErrorMessage))
			{
				return(ErrorMessage);
			}

			// Only the XML built by the helper is stamped.
			NotificationStampedXML = NotificationObj.StampNotification(NotificationXML);
			return(NotificationStampedXML);
		}

		/// <summary>
		/// Builds the login URL for the mail: protocol and host, the tenant path, then query
		/// parameters, with the extra screen parameters encrypted into Param.
		/// </summary>
		private string getMailLink(string LoginName, string SolutionLink, string AdditionParams, bool PCMLogin)
		{
			StringBuilder FinalLink = null;

			FinalLink = new StringBuilder(50);
			
			// PCM recipients, the vendor users in SendEstimateNotification, are sent to the
			// tenant's PCM default page; all others to the tenant's default page.
			if (PCMLogin)
			{
				FinalLink.Append(ALCommon.GetCommunicationProtocol() + ALCommon.GetInternetAddress() + "/");
				FinalLink.Append(TenantName + "/PCM/default.aspx?");
			}
			else
			{
				FinalLink.Append(ALCommon.GetCommunicationProtocol() + ALCommon.GetInternetAddress() + "/");
				FinalLink.Append(TenantName + "/default.aspx?");
			}

			// The first parameter starts with "&" right after "?", so the query reads
			// "?&Language=...".
			FinalLink.Append("&Language=" + CurrentLanguage);
			FinalLink.Append("&Mode=EMAIL");
			FinalLink.Append("&SolutionPage=" + SolutionLink);
			FinalLink.Append("&UserName=" + LoginName);
			FinalLink.Append("&Param=");
			// When there are no extra parameters, the link ends with "Param=" and no value.
			if (!string.IsNullOrEmpty(AdditionParams))
			{
				FinalLink.Append(ALCommon.Encrypt(AdditionParams));
			}

			// Every "&" in the whole link, including those in SolutionPage and the encrypted text,
			// becomes "%26". Example: "?&Language=en&Mode=EMAIL" turns into
			// "?%26Language=en%26Mode=EMAIL".
			return(FinalLink.Replace("&", "%26").ToString());
		}

        /// <summary>
        /// Method to Check the Associated Estimate Expire Info details for selected Estimate(s)
        /// </summary>
        /// <param name="str_EstimateIDs">Input parameter as comma separated Estimate ID's</param>
        /// <param name="str_EstimateExpireInfoDetails">Output parameter to get the XML details</param>
        private string GetEstimateExpireInfoDetails(string str_EstimateIDs, ref string str_EstimateExpireInfoDetails)
        {
            string ReturnMessage = null;

            // A non-empty list must pass isEstimateIDList before being placed in the search text;
            // a null or empty list skips the check and gives an empty IN list.
            if (!string.IsNullOrEmpty(str_EstimateIDs) && !isEstimateIDList(str_EstimateIDs))
            {
                return ("Invalid estimate ID list.");
            }

            SearchConfiguration objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // Both filters use FILTERID 1, but at different levels: the estimate ID list on the
            // estimate, and ISLATEST equal to 1 on the expiry relationship, so only the latest
            // expiry record per estimate is returned.
            string SearchConfig = @"<SEARCH>
		                        <TARGETOBJECT>ESTIMATE</TARGETOBJECT>
		                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                        <SESSIONINFO UserID='" + UserID + "' Language='" + CurrentLanguage + "' TenantName='" + TenantName + "' SessionID='" + SessionID + @"'/>
		                        <TARGETENTITY>
			                        <SELECTLIST>
				                        <EXPRESSION>
					                        <FIELDNAME>ESTIMATEID</FIELDNAME>
					                        <ALIAS>ESTIMATEID</ALIAS>
				                        </EXPRESSION>                                           
                                    </SELECTLIST>
                                    <FILTERLIST>
                                        <FILTER>
                                            <EXPRESSION>ESTIMATEID</EXPRESSION>
                                            <OPERATOR>IN</OPERATOR>
                                            <EXPRESSIONVALUE>(" + str_EstimateIDs + @")</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <FILTERID>1</FILTERID>
                                        </FILTER>
                                    </FILTERLIST>
                                    <RELATIONSHIP NAME='ESTIMATE_ESTIMATEEXPIREINFO'>                                           
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ESTIMATEEXPIREINFOID</FIELDNAME>
                                                <ALIAS>ESTIMATEEXPIREINFOID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>   
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>ISLATEST</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>                                        
                                    </RELATIONSHIP> 
                                </TARGETENTITY>
                            </SEARCH>";

            // Null or empty means success; ReviseExpiredEstimates treats any non-null value as an
            // error.
            ReturnMessage = objSearchConfiguration.GetHierarchialData(SearchConfig, ref str_EstimateExpireInfoDetails);

            return (ReturnMessage);
        }

        /// <summary>
        /// Checks that every entry of a comma separated list is a numeric Estimate ID
        /// </summary>
        private static bool isEstimateIDList(string IDList)
        {
            // Example: "12, 34,,x" passes "12", skips the blank entry, accepts " 34" because
            // ulong.TryParse allows surrounding whitespace by default, then returns false at "x".
            ulong Value;
            foreach (string ID in IDList.Split(','))
            {
                if (ID.Trim().Length == 0)
                {
                    continue;
                }
                if (!ulong.TryParse(ID, out Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Method to get the formatted name of the logged in user
        /// </summary>
        /// <returns>string formatted User Name </returns>
        private string getLoggedUserDetails()
        {
            // Formatting is delegated to ALSolutionCommon using the facade's user, tenant and
            // language.
            return (ALSolutionCommon.GetFormattedUserName(UserID, TenantName, CurrentLanguage));
        }

        /// <summary>
        /// Reads the tenant's SolutionConfiguration file and lets the helper set the
        /// complete-access flags and the fiscal year flag through the ref arguments. If the access
        /// check returns an error, that text is returned and the fiscal year settings are not read.
        /// </summary>
        private string checkCompleteAccessGroup(ref bool CompleteAccessReq, ref bool CompleteAccess, ref bool FiscalYearReq)
        {
            StrategicPlanner_Helper HelperObj = null;             
            string sRetVal = null;
            string ConfigPath;
            string FiscalYearID = null;
            bool CompleteAccessBasedOnPrivilege = false;

            
            XPathDocument configFileDoc;
            XPathNavigator configNav;
            
            HelperObj = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);

            ConfigPath = ALSolutionCommon.GetConfigurationXMLPath
                (TenantName,SolutionName,null,"SolutionConfiguration");

            configFileDoc = new XPathDocument(ConfigPath);
            configNav = configFileDoc.CreateNavigator();
            
            // CompleteAccessReq and CompleteAccess come back through the ref arguments, and
            // getEstimateData uses them to decide whether to add the restricting filters.
            sRetVal = HelperObj.CheckForCompleteAccess(configNav, UserID, ref CompleteAccessReq, ref CompleteAccess);
            if (!string.IsNullOrEmpty(sRetVal))
            {
                return (sRetVal);
            }
            // The fiscal year ID and the privilege flag stay local to this method; only
            // FiscalYearReq reaches the caller.
            HelperObj.GetFiscalYesrSettings
                (
                configNav,
                ref FiscalYearID,
                ref CompleteAccessBasedOnPrivilege,
                ref FiscalYearReq);

            return (sRetVal);
            
        }
		#endregion
		
	}
}
