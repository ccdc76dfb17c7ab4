/*
 * Base class for the DAM facades that holds per-request session values and caller-set options, and
 * builds or fetches the XML used by search calls. GetRequestHeader turns the inherited session
 * fields into a DAM service header. The attribute setters and PrepareNSearchXML edit a caller's
 * XML string in place through ref parameters. GetUserPesonalizationAndPredefineQrys runs a
 * configured search, returns ErrorXML, and caches what it finds as files in the temp folder.
 * GetDefaultFacetSettings turns flags in the tenant's application preferences into $AL$-delimited
 * lists of facet names. The static IsUserRatingEnabled reads one tenant setting.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Configuration;
using System.Security;
using System.Xml.Xsl;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
using ALDAMWS = Welbeza.WebServices.ALDAMWS;
using ALSearchWS = Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// Contains common properties and functions for ALBusinessFacade and ALInfrastructureFacade Classes
    /// </summary>
    public class DamFacadeBase : BaseFacade
    {
        /// <summary>
        /// Set from the search service's return value in GetUserPesonalizationAndPredefineQrys and
        /// returned by it. An empty or null value there means the call succeeded.
        /// </summary>
        public string ErrorXML;
        public string InputXml;
        public string OutputXml;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public String WidgetName = "";
        public int WebserviceTimeout;

        /// <summary>
        /// Filled by both constructors from ALSolutionCommon.GetInstallationDir().
        /// </summary>
        protected string InstallationDir;
        /// <summary>
        /// Replaced by a new proxy on every GetUserPesonalizationAndPredefineQrys call, so a value
        /// set earlier does not carry into that call.
        /// </summary>
        protected ALSearchWS.Search ObjSearchService;
        protected ALDAMWS.ALDAMWS ObjDamService;
        protected ALSolutionCommon ObjALSolutionCommon;
        protected Configuration ObjConfiguration;
        protected FileFacade ObjFileFacade;
        protected SearchConfiguration ObjSearchConfiguration;
        /// <summary>
        /// Created by both constructors. If a caller sets it to null, PrepareNSearchXML falls back
        /// to the ASC order and the NAME column.
        /// </summary>
        public SortArgumentList SortArguments;
        public string AdditionalFiltersForAsset;
        public bool IsAssetExpiryEnabled;
        public bool IsShowAssetsAsExpired;
        /// <summary>
        /// While null or empty, SetRecycleBinIDAttribute leaves the input XML untouched.
        /// </summary>
        public String RecycleBinID;
        /// <summary>
        /// While null or empty, SetCartIDAttribute leaves the input XML untouched.
        /// </summary>
        public String CartID;

        /// <summary>
        /// To get Path of XSLT file , which can be used to format search output XML
        /// </summary>
        public String FormattingXSLTPath;

        #region 'New attributes added to check weather to show asset count'

        public bool ShowSectionAssetCount;
        public String Parent_SectionPath;
        #endregion
        /// <summary>
        /// Runs the base constructor first, so the session fields it stores are available when
        /// SortArguments is built from the same four values.
        /// </summary>
        public DamFacadeBase(string SessionID, string UserID, string TenantName,string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            InstallationDir = ALSolutionCommon.GetInstallationDir();
            SortArguments = new SortArgumentList( SessionID,  UserID,  TenantName,  CurrentLanguage);

        }
        /// <summary>
        /// Same setup as the four-argument constructor, with solution and theme names also passed
        /// to the base class.
        /// </summary>
        public DamFacadeBase(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            InstallationDir = ALSolutionCommon.GetInstallationDir();
            SortArguments = new SortArgumentList(SessionID, UserID, TenantName, CurrentLanguage);
        }

        /// <summary>
        /// The Function is to generate the request header elies for the service call
        /// </summary>
        protected ALDAMWS.ALServiceHeader GetRequestHeader()
        {
            // The header carries session, user, language and tenant taken from the fields the base
            // class stores.
            ALDAMWS.ALServiceHeader RequesterhHeader = null;
            RequesterhHeader = new ALDAMWS.ALServiceHeader();
            // SessionID and UserID are strings here but must parse as unsigned 64-bit numbers. A
            // non-numeric value makes Convert throw FormatException, and a negative one throws
            // OverflowException.
            RequesterhHeader.SessionID = Convert.ToUInt64(SessionID);
            RequesterhHeader.UserID = Convert.ToUInt64(UserID);
            RequesterhHeader.Language = CurrentLanguage;
            RequesterhHeader.TenantName = TenantName;
            return RequesterhHeader;
        }
        /// <summary>
        /// To set RECYCLEBINID attribute to input xml, so that assets in recycle bin are not shown in search results
        /// </summary>
        public void SetRecycleBinIDAttribute(ref string InputXML)
        {
            // The builder holds only the one attribute text, for example RECYCLEBINID="7".
            StringBuilder sb_RecycleBinIDAttrs = new StringBuilder();
            if ((!string.IsNullOrEmpty(RecycleBinID)))
            {
                // SecurityElement.Escape turns quotes, ampersands and angle brackets into
                // entities, so the value cannot close the attribute early.
                sb_RecycleBinIDAttrs.AppendFormat(" RECYCLEBINID=\"{0}\"", SecurityElement.Escape(RecycleBinID));
                // The attribute goes in front of the first '>' in the string, so the input must
                // begin with the root element's start tag. For example, <SEARCH TYPE="A">...
                // becomes <SEARCH TYPE="A" RECYCLEBINID="7">... If the string has no '>', IndexOf
                // returns -1 and Insert throws ArgumentOutOfRangeException.
                InputXML = InputXML.Insert(InputXML.IndexOf(">"), sb_RecycleBinIDAttrs.ToString());
            }
        }
        /// <summary>
        /// To set CARTID attribute to input xml, so that assets in cart are not shown in Browse Screen
        /// </summary>
        public void SetCartIDAttribute(ref string InputXML)
        {
            // The builder holds only the one attribute text, for example CARTID="3".
            StringBuilder sb_CartIDAttrs = new StringBuilder();
            if ((!string.IsNullOrEmpty(CartID)))
            {
                // The value is escaped so a quote or '<' in the ID cannot break the XML.
                sb_CartIDAttrs.AppendFormat(" CARTID=\"{0}\"", SecurityElement.Escape(CartID));
                // The attribute is inserted before the first '>', so the root start tag must come
                // first. For example, <SEARCH> becomes <SEARCH CARTID="3">. With no '>' present,
                // Insert throws because IndexOf gives -1.
                InputXML = InputXML.Insert(InputXML.IndexOf(">"), sb_CartIDAttrs.ToString());
            }
        }

        /// <summary>
        /// Prepares final Search XML by replacinf tokens with multi lingual values and appending Sort Column and Sort order specified by user
        /// </summary> 
        /// <param name="FilterName">
        /// Search field
        /// </param>
        /// <param name="FilterValue">
        /// Value for search field
        /// </param>
        /// <param name="ApplySortColumn">
        /// Whether to apply sort column while preparing search xml.
        /// </param>
        public void PrepareNSearchXML(string FilterName, string FilterValue, bool ApplySortColumn, ref string str_SearchXML)
        {


            // The template is expected to contain $SORTORDER$, $SORTCOLUMN$, $FILTERFIELDNAME$ and
            // $FILTERVALUE$ tokens. Every occurrence of each token is replaced.
            if ((SortArguments != null))
            {
                // IsSortOrderSpecified and IsSortColumnSpecified would not guarantee that SortOrder or SortColumn are specified
                // So, check whether SortOrder or SortColumn are empty strings.
                if (!string.IsNullOrEmpty(SortArguments.SortOrder))
                {
                    // A user-chosen order such as DESC is escaped before it goes into the XML.
                    str_SearchXML = str_SearchXML.Replace("$SORTORDER$", SecurityElement.Escape(SortArguments.SortOrder));
                }
                else
                {
                    // no sort order specified
                    str_SearchXML = str_SearchXML.Replace("$SORTORDER$", "ASC");
                }

                // When ApplySortColumn is false and SortArguments is set, $SORTCOLUMN$ stays in
                // the string as it is. With SortArguments null, the column is filled with NAME
                // whatever this flag says.
                if (ApplySortColumn)
                {
                    // valid column name for table ASSET_DETAILS needs to be specified as second argument of SortArgumentList
                    if (!string.IsNullOrEmpty(SortArguments.SortColumn))
                    {
                        // An escaped user column such as MODIFIED_DATE replaces the token.
                        str_SearchXML = str_SearchXML.Replace("$SORTCOLUMN$", SecurityElement.Escape(SortArguments.SortColumn));
                    }
                    else
                    {
                        // no sort collumn specified
                        str_SearchXML = str_SearchXML.Replace("$SORTCOLUMN$", "NAME");
                    }
                }
            }
            else
            {
                // With no sort arguments at all, both defaults are applied: ascending order by
                // NAME.
                str_SearchXML = str_SearchXML.Replace("$SORTORDER$", "ASC");
                str_SearchXML = str_SearchXML.Replace("$SORTCOLUMN$", "NAME");
            }


            // Filter tokens are replaced after the sort tokens. A filter value that itself
            // contains text like $SORTORDER$ therefore stays literal and is not substituted.
            str_SearchXML = str_SearchXML.Replace("$FILTERFIELDNAME$", SecurityElement.Escape(FilterName));
            str_SearchXML = str_SearchXML.Replace("$FILTERVALUE$", SecurityElement.Escape(FilterValue));
        }


        /// <summary>
        /// Two parameters can be used outside this Function.
        /// 1 DAMUserPesonalizationInfo
        /// 2 PredefineXML
        /// </summary>
        ///	 <param name="DAMUserPesonalizationInfo"> 
        ///	     out parameter for dam User Personalization info
        ///	 </param>	
        ///	 <param name="PredefineQryXML">
        ///		This contains Dam Predefine Query List
        /// </param>
        public string GetUserPesonalizationAndPredefineQrys(ref string DAMUserPesonalizationInfo, ref string PredefineQryXML)
        {
           
            #region " Variable declaration "
            XPathNavigator ObjXPathNavigator = null;
            XPathDocument ObjXPathDocument = null;
            String str_SearchXML = null;
            String str_SearchOutputXML = null;
            XPathNavigator ObjXPnav_UserSettings = null;
            XPathNavigator ObjXPnav_PredefineQry = null;
            XPathNavigator ObjUserNavigator = null;
            StringBuilder sb_UserSettingsIDFilter = null;
            StringBuilder sb_PredefineQryFilter = null;
            String Temp_path=null;
            XPathNavigator ConfigurationQryNav = null;
            #endregion

            try
            {
                // This per-session temp folder is the base for both cache files written below.
                Temp_path = ALSolutionCommon.GetTempPath(base.SessionID);

                // Loads the tenant's DAM SearchConfiguration file. The SEARCH element of the
                // configuration with ID Get_Dam_UserPersonalisation_PredefineQrys is the query
                // template.
                String str_ConfigurationXMLPath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, "DAM", "", "SearchConfiguration");
                ObjXPathDocument = new XPathDocument(str_ConfigurationXMLPath);
                ObjXPathNavigator = ObjXPathDocument.CreateNavigator();
                ObjXPathNavigator = ObjXPathNavigator.SelectSingleNode("PredefinedSearchConfigurations/Configuration[@ID='Get_Dam_UserPersonalisation_PredefineQrys']/SEARCH");
               
                // When the configuration node is missing, no search runs and the method returns
                // whatever ErrorXML already holds from earlier use of this object.
                if ((ObjXPathNavigator != null))
                {
                    // OuterXml keeps the SEARCH element itself, so the template sent to the
                    // service is a complete element.
                    str_SearchXML = ObjXPathNavigator.OuterXml;

                    // Here $FILTERVALUE$ is the current user's ID, so the search returns that
                    // user's own record.
                    str_SearchXML = str_SearchXML.Replace("$FILTERVALUE$", base.UserID);
                    str_SearchXML = str_SearchXML.Replace("$TenantName$", base.TenantName);
                    str_SearchXML = str_SearchXML.Replace("$CurrentLanguage$", base.CurrentLanguage);
                    str_SearchXML = str_SearchXML.Replace("$UserID$", base.UserID);
                    str_SearchXML = str_SearchXML.Replace("$SessionID$", base.SessionID);                   

                    ObjSearchService = new ALSearchWS.Search();
                    // The endpoint comes from the base class by the key ALSearchWS, not from any
                    // URL built into the proxy.
                    ObjSearchService.Url = GetWebServiceURL("ALSearchWS");
                    // The service gives an error document as its return value and the results
                    // through the ref argument.
                    ErrorXML = ObjSearchService.GetHierarchialData(str_SearchXML, ref str_SearchOutputXML);

                    // Results are parsed only when there is no error and the output is not empty.
                    // Otherwise both ref parameters keep the values the caller passed in.
                    if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(str_SearchOutputXML))
                    {
                        sb_UserSettingsIDFilter = new StringBuilder();
                        // The personalisation wrapper is nested in SEARCHOUTPUTXML, while the
                        // predefined-query wrapper below starts at USERCOLLECTION.
                        sb_UserSettingsIDFilter.AppendFormat("<SEARCHOUTPUTXML><USERCOLLECTION><USER><USERID>{0}</USERID></USER></USERCOLLECTION></SEARCHOUTPUTXML>", base.UserID);

                        sb_PredefineQryFilter = new StringBuilder();
                        sb_PredefineQryFilter.AppendFormat("<USERCOLLECTION><USER><USERID>{0}</USERID></USER></USERCOLLECTION>", base.UserID);

                        ObjXPathDocument = new XPathDocument(new StringReader(str_SearchOutputXML));
                        ObjUserNavigator = ObjXPathDocument.CreateNavigator();
                        // Personalisation is kept only if the user's DAMPERSONALIZATION has a
                        // non-empty CONFIGURATIONXML element.
                        ConfigurationQryNav = ObjUserNavigator.SelectSingleNode("USERCOLLECTION/USER/USER_DAMPERSONALISATION/DAMPERSONALIZATION/CONFIGURATIONXML");

                        if (ConfigurationQryNav != null && !string.IsNullOrEmpty(ConfigurationQryNav.InnerXml))
                        {
                            ObjXPnav_UserSettings = ObjUserNavigator.SelectSingleNode("USERCOLLECTION/USER/USER_DAMPERSONALISATION");
                            if ((ObjXPnav_UserSettings != null) && (!string.IsNullOrEmpty(ObjXPnav_UserSettings.InnerXml)))
                            {
                                // The whole USER_DAMPERSONALISATION element is spliced in before
                                // </USER>, just after USERID. For example, user 42 gives
                                // <SEARCHOUTPUTXML><USERCOLLECTION><USER><USERID>42</USERID><USER_DAMPERSONALISATION>...</USER_DAMPERSONALISATION></USER></USERCOLLECTION></SEARCHOUTPUTXML>.
                                sb_UserSettingsIDFilter = sb_UserSettingsIDFilter.Insert(sb_UserSettingsIDFilter.ToString().IndexOf("</USER>"), ObjXPnav_UserSettings.OuterXml);
                                DAMUserPesonalizationInfo = sb_UserSettingsIDFilter.ToString();
                                // The file name is the temp path joined directly with the user ID
                                // and a suffix. WriteAllText replaces any earlier copy.
                                System.IO.File.WriteAllText(Temp_path + base.UserID + "_DAM_User_Preferences.xml", DAMUserPesonalizationInfo);
                            }
                        }
                        // Predefined queries are read whether or not personalisation was found.
                        ObjXPnav_PredefineQry = ObjUserNavigator.SelectSingleNode("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY");

                        if ((ObjXPnav_PredefineQry != null) && (!string.IsNullOrEmpty(ObjXPnav_PredefineQry.InnerXml)))
                        {
                            // As above, the advanced-search element is inserted before </USER>,
                            // after USERID.
                            sb_PredefineQryFilter = sb_PredefineQryFilter.Insert(sb_PredefineQryFilter.ToString().IndexOf("</USER>"), ObjXPnav_PredefineQry.OuterXml);
                            PredefineQryXML = sb_PredefineQryFilter.ToString();
                        }
                        else { 
                        
                        // Without saved queries, the result is still a USERCOLLECTION holding only
                        // USERID. So on this path PredefineQryXML is always set and the cache file
                        // is always written.
                        PredefineQryXML=sb_PredefineQryFilter.ToString();
                        }

                        // A per-user subfolder under the temp path holds the query list, and it is
                        // created on first use.
                        if (!System.IO.Directory.Exists(Temp_path + "\\" + base.UserID))
                            System.IO.Directory.CreateDirectory(Temp_path + "\\" + base.UserID);
                        // This rewrites the cached query list on every successful call.
                        System.IO.File.WriteAllText(Temp_path + "\\" + base.UserID + "\\" + "PredefinedSearchQueryList.xml", PredefineQryXML);
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            // Null or empty means success. The ref parameters are meaningful only in that case.
            return ErrorXML;
        }

        /// <summary>
        /// Get the Dam Settings/Default Facet Settings from APPLICATION_PREFERENCES.XML .
        /// If Admin Does not set any Settings in DAM Settings then
        /// it will retrive Default Setting .
        /// </summary>
        ///	 <param name="str_DefaultExpandedFacetInfo"> 
        ///	     out parameter for Default Expanded Facet Info
        ///	 </param>
        ///  <param name="str_IsMandatoryInfo">
        ///	     out parameter for Mandatory Facet Info
        ///	 </param>
        ///	 
        ///  <param name="str_ShowInDrpDwnFacets">
        ///	     out parameter for Show InDropDown Facet Info
        ///	 </param>

        public void GetDefaultFacetSettings(ref string str_DefaultExpandedFacetInfo,ref string str_IsMandatoryInfo, ref string str_ShowInDrpDwnFacets)
        {
            #region " Variable declaration "
            XPathNodeIterator xPth_NodeItr = null;
            XPathDocument ObjXPathDocument = null;
            XPathNavigator ObjXPnav_Root = null;
            XPathNavigator ObjXPnav_Main = null;
            String str_AppPrefXMLPath = null;
            String Visblestr=null;
            String Mandstr=null;
            String Defstr=null;
            StringBuilder sb_FacetNameMandatory =null;
            StringBuilder sb_FacetNameMandatoryChk =null;
            StringBuilder sb_FacetNameDefault = null;
            StringBuilder sb_FacetNameDefaultChk = null;
            StringBuilder sb_FacetNameVisible = null;
            StringBuilder sb_FacetNameVisibleChk = null;
            #endregion
            // The outputs are cleared at the start, so a missing file, a missing section or no
            // matching facets gives null rather than the caller's old values.
            str_DefaultExpandedFacetInfo = null;
            str_IsMandatoryInfo = null;
            str_ShowInDrpDwnFacets = null;
            try
            {
                str_AppPrefXMLPath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, "DAM", "", "Application_Preferences");
                // If no preferences path is returned, no facet is read and all three outputs stay
                // null.
                if (!string.IsNullOrEmpty(str_AppPrefXMLPath))
                {
                    ObjXPathDocument = new XPathDocument(str_AppPrefXMLPath);
                    ObjXPnav_Root = ObjXPathDocument.CreateNavigator();
                    ObjXPnav_Main = ObjXPnav_Root.SelectSingleNode("APPLICATIONSETTINGS/DEFAULTFACETCONFIGURATION");
                    if ((ObjXPnav_Main != null))
                    {
                        // Each FACETTYPE child is one facet. Its flags are its SHOWINDROPDOWN,
                        // DISPLAYEXPANDEDBYDEFAULT and ISMANDATORYFACET attributes.
                        xPth_NodeItr = ObjXPnav_Main.Select("FACETTYPE");

                        // These builders are reused and cleared for every name, only to join the
                        // running list with the next name.
                        sb_FacetNameMandatory=new StringBuilder(100);
                        sb_FacetNameMandatoryChk = new StringBuilder(100);
                        sb_FacetNameDefault = new StringBuilder(100);
                        sb_FacetNameDefaultChk = new StringBuilder(100);
                        sb_FacetNameVisible = new StringBuilder(100);
                        sb_FacetNameVisibleChk = new StringBuilder(100);
                        // The checks are nested. A facet counts as expanded by default only if it
                        // also shows in the drop-down, and as mandatory only if both of those
                        // flags are TRUE. For example, SHOWINDROPDOWN=TRUE with
                        // ISMANDATORYFACET=TRUE but DISPLAYEXPANDEDBYDEFAULT=FALSE lands in the
                        // drop-down list only.
                        while ((xPth_NodeItr.MoveNext()))
                        {
                            
                            // A missing attribute reads as an empty string and so counts as false.
                            // ToUpper makes the check accept true, True or TRUE.
                            if (xPth_NodeItr.Current.GetAttribute("SHOWINDROPDOWN", "").ToUpper() == "TRUE")
                            {
                                // The first name starts the list. If that first name is empty, the
                                // list is still treated as unstarted, so the next name begins it
                                // without a delimiter.
                                if (string.IsNullOrEmpty(Visblestr))
                                {
                                    Visblestr = xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", "");
                                }
                                else
                                {
                                    sb_FacetNameVisible.Remove(0, sb_FacetNameVisible.Length);
                                    sb_FacetNameVisibleChk.Remove(0, sb_FacetNameVisibleChk.Length);
                                    // Each later name is prefixed with $AL$ and appended. For
                                    // example, Color then Size gives Color$AL$Size.
                                    sb_FacetNameVisible.AppendFormat("$AL${0}", xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", ""));
                                    sb_FacetNameVisibleChk.AppendFormat("{0}{1}", Visblestr, sb_FacetNameVisible.ToString());
                                    Visblestr = sb_FacetNameVisibleChk.ToString();
                                }

                                if (xPth_NodeItr.Current.GetAttribute("DISPLAYEXPANDEDBYDEFAULT", "").ToUpper() == "TRUE")
                                {
                                    if (string.IsNullOrEmpty(Defstr))
                                    {
                                        Defstr = xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", "");
                                    }
                                    else
                                    {
                                        sb_FacetNameDefault.Remove(0, sb_FacetNameDefault.Length);
                                        sb_FacetNameDefaultChk.Remove(0, sb_FacetNameDefaultChk.Length);
                                        sb_FacetNameDefault.AppendFormat("$AL${0}", xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", ""));
                                        sb_FacetNameDefaultChk.AppendFormat("{0}{1}", Defstr, sb_FacetNameDefault.ToString());
                                        Defstr = sb_FacetNameDefaultChk.ToString();
                                    }

                                    if (xPth_NodeItr.Current.GetAttribute("ISMANDATORYFACET", "").ToUpper() == "TRUE")
                                    {
                                        if (string.IsNullOrEmpty(Mandstr))
                                        {
                                            Mandstr = xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", "");
                                        }
                                        else
                                        {
                                            sb_FacetNameMandatory.Remove(0, sb_FacetNameMandatory.Length);
                                            sb_FacetNameMandatoryChk.Remove(0, sb_FacetNameMandatoryChk.Length);
                                            sb_FacetNameMandatory.AppendFormat("$AL${0}", xPth_NodeItr.Current.GetAttribute("FACETTYPENAME", ""));
                                            sb_FacetNameMandatoryChk.AppendFormat("{0}{1}", Mandstr, sb_FacetNameMandatory.ToString());
                                            Mandstr = sb_FacetNameMandatoryChk.ToString();
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // The lists get $AL$ at both ends, so Color and Size become $AL$Color$AL$Size$AL$.
                // Every name, first and last included, is then enclosed by the delimiter.
                if (!string.IsNullOrEmpty(Defstr))
                {
                    str_DefaultExpandedFacetInfo = "$AL$" + Defstr + "$AL$";
                }
                if (!string.IsNullOrEmpty(Visblestr))
                {
                    str_ShowInDrpDwnFacets = "$AL$" + Visblestr + "$AL$";
                }
                if (!string.IsNullOrEmpty(Mandstr))
                {
                    str_IsMandatoryInfo = "$AL$" + Mandstr + "$AL$";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Checks whether user rating is enabled for the client or not
        /// Returns string contating YES or NO
        /// </summary>
        public static string IsUserRatingEnabled(string m_SessionID, string m_UserID, string m_TenantName, string m_CurrentLanguage)
        {
            // NO is the result unless the setting is found and matches.
            string str_RatingEnabled = "NO";
           
            string str_OutputString = null;
            InfrastructureFacade.InfrastructureFacadeClass ObjInfFacade = null;
           
            // A fresh infrastructure facade is built from the given session values, because this
            // static method has no instance fields to use.
            ObjInfFacade = new InfrastructureFacade.InfrastructureFacadeClass(m_SessionID, m_UserID, m_TenantName, m_CurrentLanguage);
            ObjInfFacade.GetTenantSetting("CONFIGURATION/DAMSETTINGS/ENABLEUSERRATING", ref str_OutputString);

            // The comparison ignores case, so yes, Yes or YES all give YES. A null, empty or any
            // other value gives NO.
            if (!string.IsNullOrEmpty(str_OutputString) && string.Compare(str_OutputString, "YES", true) == 0)
            {
                str_RatingEnabled = "YES";
            }
            return str_RatingEnabled;
        }

    }
}
