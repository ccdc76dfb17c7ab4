/*
 * Wraps two SOAP service proxies, a DAM service and a search service, to configure, create, move,
 * delete, restore and secure sections, and to build tree XML for display. Most public methods
 * share one pattern: look up the service URL, build a proxy with the header from GetRequestHeader,
 * make one remote call and return its error XML. A missing URL or a caught exception is turned
 * into error XML, and an empty string means success. The tree methods run a search, pass the
 * output through PrepareTreeInputXml (write to a session temp file, apply an XSLT, read the result
 * back) and then sort the TreeNode elements. State shared between calls lives in WebServiceUrl,
 * NSearchInputXML, SearchOutputXmlPath and IsRootSectionTree; each tree method sets
 * IsRootSectionTree just before it transforms.
 */
using System;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Configuration;
using System.Web.Services;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using ALDAMWS = Welbeza.WebServices.ALDAMWS;
using ALSearchWS = Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    #region Specification

    /// <summary>
    ///	Purpose:	This Class is used for managing and retrieving of sections
    /// </summary>


    #endregion

    public class DAM_SectionFacad : DamFacadeBase
    {
        #region Services
        // Webservice URL
        string WebServiceUrl = "";
        public string ConfigurationFileName;
        /// <summary>
        /// When true, GenerateSubSectionTree appends the configured section-asset and
        /// section-collection searches to NSearchInputXML and writes the collected section content
        /// to a temp file; when false it runs NSearchInputXML as given.
        /// </summary>
        public bool FetchSectionContent = true;
        // InputXML for NSearch -  Append Subsection to the hierarchy
        public string NSearchInputXML;
        /// <summary>
        /// When non-empty, GenerateSubSectionTree and GenerateSectionTree write the raw search
        /// output to this path before they transform it.
        /// </summary>
        public string SearchOutputXmlPath;
        /// <summary>
        /// Passed to the tree XSLT as the IsRootSectionTree parameter: GenerateSectionTree sets it
        /// to 1, and both sub-section paths set it to 0 right before calling PrepareTreeInputXml.
        /// </summary>
        private int IsRootSectionTree;
        #endregion Services

        #region Constructor
        /// <summary>
        /// The session values go to the base class, which the methods below read through SessionID,
        /// UserID, TenantName and CurrentLanguage; the constructor itself only records the
        /// installation directory.
        /// </summary>
        public DAM_SectionFacad(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            InstallationDir = ALSolutionCommon.GetInstallationDir();
        }
        #endregion Constructor

        #region Methods

        #region Section

        /// <summary>
        /// Stores a section's configuration XML through the DAM service. Level chooses where the
        /// configuration applies: "0" maps to NOT_AT_ASSET_LEVEL and "1" maps to AT_ASSET_LEVEL.
        /// Any other Level makes no remote call and returns an empty string, which reads as
        /// success.
        /// </summary>
        public string SetSectionConfiguration(string SectionID, string ConfigurationXml, string Level)
        {
            string ErrorXML = "";
            ALDAMWS.ALDAMWS objDAMService = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                // When the URL lookup gives null or empty, no proxy is built and a
                // service-unavailable error XML is returned instead of an exception.
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    // Create Reference To Global ALDAMWS Webservice
                    objDAMService = new ALDAMWS.ALDAMWS();
                    // The URL, the session header and the timeout are all set before the call, so
                    // the request carries the caller's session, user, language and tenant.
                    objDAMService.Url = WebServiceUrl;
                    objDAMService.ALServiceHeaderValue = GetRequestHeader();
                    objDAMService.Timeout = GetWebServiceTimeout();

                    // SectionID must be a non-negative integer string. A non-numeric or negative
                    // value throws here, and the catch below turns that into error XML.
                    ulong SID = Convert.ToUInt64(SectionID);

                    if (Level == "0")
                    {
                        ErrorXML = objDAMService.SetSectionConfiguration(SID, ConfigurationXml, ALDAMWS.DAM_AssetDescriptorLevel.NOT_AT_ASSET_LEVEL);
                    }
                    else if (Level == "1")
                    {
                        ErrorXML = objDAMService.SetSectionConfiguration(SID, ConfigurationXml, ALDAMWS.DAM_AssetDescriptorLevel.AT_ASSET_LEVEL);
                    }
                }
                else
                {
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                // Every exception in this block, including parse failures in SectionID or in the
                // header's session and user IDs, comes back as error XML rather than propagating.
                ErrorXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXML;
            }

            return ErrorXML;
        }


        /// <summary>
        /// Fetches a configured tree definition through TreeFacade.GetTree, using the SolutionName
        /// and WidgetName kept on the base class. The caller must pass a non-null XmlDocument,
        /// because on success the result is written into its InnerXml.
        /// </summary>
        public string GenerateTreeInputXml(string ConfigTreeName, ref XmlDocument TreeInputXml)
        {
            string ErrorXML = "";
            string TreeInformation = "";
            TreeFacade objTreeFacade = new TreeFacade(SessionID, UserID, TenantName, CurrentLanguage);

            ErrorXML = objTreeFacade.GetTree(SolutionName, WidgetName, ConfigTreeName, ref TreeInformation);
            if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(TreeInformation))
            {
                TreeInputXml.InnerXml = TreeInformation;
            }
            else
            {
                // On an error or an empty tree, the caller's reference is replaced with null, so
                // callers must check the document as well as the returned error XML.
                TreeInputXml = null;
            }

            return ErrorXML;
        }

        /// <summary>
        /// Convenience overload: it runs the full sub-section build and discards the ParentDetails
        /// output that the longer overload can produce.
        /// </summary>
        public string GenerateSubSectionTree(System.Xml.XmlNode ConfigTreeNode, string FilterValue, ref string oSubSectionTree)
        {
            string ParentDetails = null;
            string ErrorXml = null;

            ErrorXml = GenerateSubSectionTree(ConfigTreeNode, FilterValue, ref oSubSectionTree, ref ParentDetails);

            return ErrorXml;
        }

        /// <summary>
        /// Builds one ParentDetailsTreeNode element with Text and ToolTip attributes for a section.
        /// Text is the formatted TextDataColumn value, falling back to the section's NAME. ToolTip
        /// is the formatted ToolTipDataColumn value, then the Text value, then NAME. For example,
        /// if no ToolTipDataColumn is configured and the text column formats to "Photos", both
        /// attributes become "Photos". SearchResultNode must have a NAME child whenever a fallback
        /// is reached, or the lookup throws.
        /// </summary>
        private string PrepareParentDetailsNode(System.Xml.XmlNode ConfigTreeNode, System.Xml.XmlNode SearchResultNode)
        {
            XmlElement ParentNode = null;
            XmlNode AdditionalFieldInfoCollection = null;
            string TextValue = null;
            string ToolTipValue = null;
            XmlNode ConfigTextCol = null;
            XmlNode ConfigTooltipNode = null;
            XmlDocument ParentDoc = null;
            TreeFacade objTreeFacade = new TreeFacade(SessionID, UserID, TenantName, CurrentLanguage);

            ParentDoc = new XmlDocument();
            ParentNode = ParentDoc.CreateElement("ParentDetailsTreeNode");
            // May be null when the configuration has no additional field block; the value is
            // passed to the formatter as it is.
            AdditionalFieldInfoCollection = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/AdditionalFieldInformation");

            ConfigTextCol = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/DisplayNodes/TreeNode/TextDataColumn");
            if (ConfigTextCol != null)
            {
                TextValue = ConfigTextCol.InnerText;
                // The configured column text is treated as a format that TreeFacade fills from the
                // search result node, using the additional field information for any extra
                // columns.
                TextValue = objTreeFacade.GetFormattedDataColumnValue(TextValue, AdditionalFieldInfoCollection, SearchResultNode);
            }

            if (!string.IsNullOrEmpty(TextValue))
            {
                ParentNode.SetAttribute("Text", TextValue);
            }
            else
            {
                ParentNode.SetAttribute("Text", SearchResultNode.SelectSingleNode("NAME").InnerText);
            }

            ConfigTooltipNode = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/DisplayNodes/TreeNode/ToolTipDataColumn");
            if (ConfigTooltipNode != null)
            {
                ToolTipValue = ConfigTooltipNode.InnerText;
                ToolTipValue = objTreeFacade.GetFormattedDataColumnValue(ToolTipValue, AdditionalFieldInfoCollection, SearchResultNode);
            }

            if (!string.IsNullOrEmpty(ToolTipValue))
            {
                ParentNode.SetAttribute("ToolTip", ToolTipValue);
            }
            else if (!string.IsNullOrEmpty(TextValue))
            {
                ParentNode.SetAttribute("ToolTip", TextValue);
            }
            else
            {
                ParentNode.SetAttribute("ToolTip", SearchResultNode.SelectSingleNode("NAME").InnerText);
            }

            return ParentNode.OuterXml;
        }

        /// <summary>
        /// Pulls the sections listed under the first SECTION's SECTION_SUBSECTION and rewraps them
        /// under a SECTIONCOLLECTION root, so later steps see them as a top-level list. For
        /// example, SECTIONCOLLECTION/SECTION/SECTION_SUBSECTION holding sections A and B becomes a
        /// SECTIONCOLLECTION holding A and B. The result is empty when that path is absent, and
        /// LoadXml throws on malformed input.
        /// </summary>
        private string GetSubSectionList(string iSearchOutput)
        {
            string SubSectionList = "";
            XmlDocument SearchOutputDoc = null;
            XmlNode SubSectionNode = null;

            SearchOutputDoc = new XmlDocument();
            SearchOutputDoc.LoadXml(iSearchOutput);

            SubSectionNode = SearchOutputDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SUBSECTION");
            if (SubSectionNode != null)
            {
                SubSectionList = "<SECTIONCOLLECTION>";
                SubSectionList += SubSectionNode.InnerXml;
                SubSectionList += "</SECTIONCOLLECTION>";
            }

            return SubSectionList;
        }

        private string GetSessionInfoNode()
        {
            // The values are inserted verbatim into attribute text, so they must not contain
            // characters that need XML escaping.
            return "<SESSIONINFO TenantName=\"" + TenantName + "\" Language=\"" + CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + SessionID + "\" />";
        }

        /// <summary>
        /// Builds the SOAP header sent with every DAM call. SessionID and UserID must be numeric
        /// strings, because Convert.ToUInt64 throws otherwise; most callers invoke this inside
        /// their try so the failure becomes error XML.
        /// </summary>
        private ALDAMWS.ALServiceHeader GetRequestHeader()
        {
            ALDAMWS.ALServiceHeader ServiceHeader = null;

            ServiceHeader = new ALDAMWS.ALServiceHeader();
            ServiceHeader.SessionID = Convert.ToUInt64(SessionID);
            ServiceHeader.UserID = Convert.ToUInt64(UserID);
            ServiceHeader.Language = CurrentLanguage;
            ServiceHeader.TenantName = TenantName;

            return ServiceHeader;
        }

        /// <summary>
        /// Runs a search described by a tree configuration node and loads the output into the
        /// caller's document. With a SearchTarget child, SearchConfiguration builds the input and
        /// DoSearch runs it. Without one, the node's literal SEARCH child is used, with session
        /// info injected, and GetHierarchialData runs it. On an error or empty output the caller's
        /// document reference is set to null. This method has no try, so exceptions reach the
        /// caller.
        /// </summary>
        public string GetSectionInformation(System.Xml.XmlNode ConfigTreeNode, ref XmlDocument _oSearchOutput)
        {
            SearchConfiguration objSearch = null;
            XmlDocument SearchInputDoc = null;
            string SearchOutputXml = "";
            string ErrorXml = "";
            string SearchInputXml = "";
            ALSearchWS.Search objSearchWS = null;
            StringBuilder strSearchString = null;

            WebServiceUrl = GetWebServiceURL("ALSearchWS");

            if (!string.IsNullOrEmpty(WebServiceUrl))
            {
                // Create Reference To Global Search Webservice
                objSearchWS = new ALSearchWS.Search();
                objSearchWS.Url = WebServiceUrl;

                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                SearchInputDoc = new XmlDocument();

                if (ConfigTreeNode.SelectSingleNode("SearchTarget") != null)
                {
                    objSearch.PrepareSearchInputXml(ConfigTreeNode, null, SearchInputDoc);

                    // An empty generated input skips the search and returns an empty string, and
                    // the caller's document is left untouched.
                    if (!string.IsNullOrEmpty(SearchInputDoc.OuterXml))
                    {
                        SearchInputXml = SearchInputDoc.OuterXml;
                        ErrorXml = objSearchWS.DoSearch(SearchInputXml, ref SearchOutputXml);

                        if (string.IsNullOrEmpty(ErrorXml) && !string.IsNullOrEmpty(SearchOutputXml))
                        {
                            _oSearchOutput.InnerXml = SearchOutputXml;
                        }
                        else
                        {
                            // The returned error XML can itself be empty when the service reported
                            // no error but gave no output, so callers must also test the nulled
                            // document.
                            _oSearchOutput = null;
                            return ErrorXml;
                        }
                    }
                }
                else
                {
                    strSearchString = new StringBuilder(50);
                    // Session info is injected by replacing the closing SEARCH tag with
                    // "<SESSIONINFO .../></SEARCH>". A SEARCH element written self-closing has no
                    // closing tag, so it gets no session info, and every closing SEARCH tag in the
                    // text is replaced.
                    strSearchString.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>"
                                                , TenantName, CurrentLanguage, UserID, SessionID);

                    strSearchString.AppendFormat("</SEARCH>");

                    // Throws a NullReferenceException when the node has neither SearchTarget nor
                    // SEARCH.
                    SearchInputXml = ConfigTreeNode.SelectSingleNode("SEARCH").OuterXml;

                    SearchInputXml = SearchInputXml.Replace("</SEARCH>", strSearchString.ToString());

                    if (!string.IsNullOrEmpty(SearchInputXml))
                    {
                        ErrorXml = objSearchWS.GetHierarchialData(SearchInputXml, ref SearchOutputXml);

                        if (string.IsNullOrEmpty(ErrorXml) && !string.IsNullOrEmpty(SearchOutputXml))
                        {
                            _oSearchOutput.InnerXml = SearchOutputXml;
                        }
                        else
                        {
                            _oSearchOutput = null;
                            return ErrorXml;
                        }
                    }
                }
            }
            else
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML("Search Webservice not found.");
            }

            return ErrorXml;
        }

        /// <summary>
        /// Builds a sorted sub-section tree from an existing search output by using
        /// TreeFacade.PrepareTreeXml rather than the XSLT path. ErrorXml is never reassigned, so
        /// the return value is always empty; failures show up as a null tree or as exceptions. When
        /// the output has no SECTION_SUBSECTION, oSubSectionTree is left as the caller passed it.
        /// </summary>
        public string GetSubSectionTree(string ConfigXML, string SearchOutput, ref string oSubSectionTree)
        {
            string ErrorXml = "";
            string SubSectionOutput = "";
            string SubSectionInput = "";

            SubSectionInput = GetSubSectionList(SearchOutput);

            if (!string.IsNullOrEmpty(SubSectionInput))
            {
                TreeFacade objTreeFacade = new TreeFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objTreeFacade.PrepareTreeXml(ConfigXML, SubSectionInput, ref SubSectionOutput);

                if (string.IsNullOrEmpty(ErrorXml) && !string.IsNullOrEmpty(SubSectionOutput))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(SubSectionOutput);
                    // Only the inner XML of the root's first child is kept and rewrapped in
                    // TreeNodes, so the tree XML must carry its nodes one level below its root.
                    oSubSectionTree = "<TreeNodes>" + doc.DocumentElement.FirstChild.InnerXml + "</TreeNodes>";

                    //Sort the SubSection Tree
                    XPathDocument XPathDoc = new XPathDocument(new StringReader(oSubSectionTree));
                    XPathNavigator XPathNav = XPathDoc.CreateNavigator();
                    XPathExpression xPathExp = XPathExpression.Compile("TreeNodes/TreeNode");

                    // Nodes are sorted by SORTORDER as numbers, then by Text in the current UI
                    // culture. For example, (2, "Beta"), (10, "Alpha") and (2, "Alpha") come out
                    // as (2, "Alpha"), (2, "Beta"), (10, "Alpha"); a text sort would have put 10
                    // before 2. Only TreeNode elements directly under TreeNodes are selected, so
                    // anything else at that level is dropped.
                    xPathExp.AddSort("@SORTORDER", XmlSortOrder.Ascending, XmlCaseOrder.None, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                    xPathExp.AddSort("@Text", XmlSortOrder.Ascending, XmlCaseOrder.None, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);

                    XPathNodeIterator XPathIter = XPathNav.Select(xPathExp);

                    string aTreeNodes = "<TreeNodes>";

                    foreach (XPathNavigator XPNav in XPathIter)
                    {
                        aTreeNodes += XPNav.OuterXml;
                    }
                    aTreeNodes += "</TreeNodes>";
                    oSubSectionTree = aTreeNodes;
                }
                else
                {
                    oSubSectionTree = null;
                }
            }
            return ErrorXml;
        }

        /// <summary>
        /// Turns search output into tree XML through an XSLT. It adds the configured
        /// additional-field block to the section collection, writes the text to a per-session temp
        /// file, transforms that file into a second temp file and returns the second file's
        /// contents. The file names are fixed for each session, so two calls for the same session
        /// reuse the same files. The display column names, the asset-count flag and
        /// IsRootSectionTree are passed to the stylesheet as parameters.
        /// </summary>
        private string PrepareTreeInputXml(System.Xml.XmlNode ConfigTreeNode, string SearchOutput)
        {
            XsltArgumentList XsltArguments = null;
            XslCompiledTransform Transformer = null;
            string XSLTPath = null;
            string TreeInputXml = null;
            string OutputString = null, TreeTransformXMLPath = null;
            TreeFacade objTreeFacade = new TreeFacade(SessionID, UserID, TenantName, CurrentLanguage);
            string DataColumn1 = null;
            string DataColumn2 = null;
            XmlNode ConfigTextCol = null;
            XmlNode ConfigTooltipNode = null, AdditionalFieldInfoCollection = null;

            try
            {
                ConfigTextCol = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/DisplayNodes/TreeNode/TextDataColumn");
                if (ConfigTextCol != null)
                {
                    DataColumn1 = ConfigTextCol.InnerText;
                }
                else
                {
                    // An empty string, not null, is passed to the XSLT when no column is
                    // configured, so the stylesheet parameter always has a value.
                    DataColumn1 = "";
                }

                ConfigTooltipNode = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/DisplayNodes/TreeNode/ToolTipDataColumn");
                if (ConfigTooltipNode != null)
                {
                    DataColumn2 = ConfigTooltipNode.InnerText;
                }
                else
                {
                    DataColumn2 = "";
                }

                AdditionalFieldInfoCollection = ConfigTreeNode.SelectSingleNode("DisplayLayout/Tree/AdditionalFieldInformation");

                if (AdditionalFieldInfoCollection != null)
                {
                    // Get section information which contains all the name description and any additional fields to be displayed.
                    int i_index = SearchOutput.IndexOf("</SECTIONCOLLECTION>");

                    if (i_index == -1)
                    {
                        // With an empty collection written self-closing, the block is inserted
                        // just before that element, so it ends up as a sibling of the collection
                        // rather than a child. If no form is found, the output goes to the XSLT
                        // without the block.
                        i_index = SearchOutput.IndexOf("<SECTIONCOLLECTION />");
                        if (i_index == -1)
                        {
                            i_index = SearchOutput.IndexOf("<SECTIONCOLLECTION/>");
                        }
                    }

                    if (i_index != -1)
                    {
                        SearchOutput = SearchOutput.Insert(i_index, AdditionalFieldInfoCollection.OuterXml);
                    }
                }

                if (string.IsNullOrEmpty(SolutionName))
                {
                    // This sets the shared SolutionName on the instance, so later calls that read
                    // SolutionName also see "DAM".
                    SolutionName = "DAM";
                }

                if (string.IsNullOrEmpty(FormattingXSLTPath))
                {
                    // Get xslt file path
                    XSLTPath = ALSolutionCommon.GetXSLTPath(TenantName, SolutionName) + "TreeTransformation.xslt";
                }
                else
                {
                    // A FormattingXSLTPath set on the instance overrides the tenant's default tree
                    // stylesheet.
                    XSLTPath = FormattingXSLTPath;
                }

                TreeTransformXMLPath = ALSolutionCommon.GetTempPath(SessionID) + "\\SubSectionSearch.xml";
                File.WriteAllText(TreeTransformXMLPath, SearchOutput);

                OutputString = ALSolutionCommon.GetTempPath(SessionID) + "\\SubSectionTreeXML.xml";

                // Passing a null encoding makes XmlTextWriter write UTF-8. The writer must be
                // closed before the file is read back so that its output is flushed.
                XmlTextWriter OutputXML = new XmlTextWriter(OutputString, null);

                // Prepare Define parameter passed to xslt
                XsltArguments = new XsltArgumentList();

                // Booleans are lowercased to "true" or "false" so the stylesheet can compare them
                // as plain strings.
                XsltArguments.AddParam("ShowSectionAssetCount", "", ShowSectionAssetCount.ToString().ToLower());
                XsltArguments.AddParam("TextDataColumnVaule", "", DataColumn1);
                XsltArguments.AddParam("TooltipDataColumnValue", "", DataColumn2);
                XsltArguments.AddParam("IsRootSectionTree", "", this.IsRootSectionTree.ToString());
                // The TreeFacade instance is exposed to the stylesheet as an extension object, so
                // the XSLT can call its public methods under that namespace URI.
                XsltArguments.AddExtensionObject("urn:Welbeza-CommonFacade", objTreeFacade);

                Transformer = ALCommon.GetXslCompiledTransformObject(XSLTPath);
                Transformer.Transform(TreeTransformXMLPath, XsltArguments, OutputXML);
                OutputXML.Close();

                TreeInputXml = File.ReadAllText(OutputString);
            }
            catch (Exception ex)
            {
                // Every failure, such as a missing file, a bad stylesheet or malformed XML,
                // reaches the caller as an exception; callers that have no try pass it further up.
                throw ex;
            }
            return TreeInputXml;
        }

        /// <summary>
        /// Gives the temp path where a section's configuration XML is stored, for example
        /// "&lt;temp&gt;\42_SectionConfiguration.xml" for section "42". GenerateSubSectionTree
        /// writes this file, keyed by its FilterValue.
        /// </summary>
        public string GetSectionDescriptorXmlPath(string SectionID)
        {
            StringBuilder SectionDescriptorPath = null;

            SectionDescriptorPath = new StringBuilder(60);
            SectionDescriptorPath.AppendFormat("{0}\\{1}_SectionConfiguration.xml", ALSolutionCommon.GetTempPath(SessionID), SectionID);

            return SectionDescriptorPath.ToString();
        }

        /// <summary>
        /// Builds the tree of sub-sections under the section named by FilterValue. Optionally it
        /// first extends NSearchInputXML with the asset and collection searches, then runs it in
        /// one GetHierarchialDataEx call. Side files are written from the output: the raw result,
        /// the section content and the section configuration. When sub-sections exist, they are
        /// transformed and sorted, with the parent's details node appended. Otherwise
        /// oSubSectionTree is null and ParentDetails describes only the parent section.
        /// </summary>
        public string GenerateSubSectionTree(System.Xml.XmlNode ConfigTreeNode, string FilterValue, ref string oSubSectionTree, ref string ParentDetails)
        {
            XmlDocument SectionDoc = null;
            XmlDocument TreeDoc = null;
            ALSearchWS.Search objSearchWS = null;
            string SearchOutputXml = "";
            string ErrorXml = "";
            string TreeInputXml = "";
            string SectionDescriptorPath = "";
            XPathDocument SearchOutputDoc = null;
            XPathNavigator SearchOutputNav = null;
            XPathNavigator SectionNav = null;
            StringBuilder SectionContentBuilder = null;
            string SectionContentPath = null;
            XPathDocument XPathDoc = null;
            XPathNavigator XPathNav = null;
            XPathExpression xPathExp = null;
            XPathNodeIterator XPathIter = null;
            StringBuilder strTreeNodeBuilder = null;
            XmlNode SectionNode = null;
            string NSearchConfigPath = null;

            WebServiceUrl = GetWebServiceURL("ALSearchWS");

            if (!string.IsNullOrEmpty(WebServiceUrl))
            {
                // Create Reference To Global Search Webservice
                objSearchWS = new ALSearchWS.Search();
                objSearchWS.Url = WebServiceUrl;
                GetRequestHeader();
                SectionDoc = new XmlDocument();

                if (FetchSectionContent)
                {
                    // Both searches come from the asset-list widget's NSearch configuration file;
                    // the XPathDocument constructor throws if the file is missing.
                    NSearchConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "DAM_AssetListWidget", "NSearchConfiguration");
                    XPathDocument ConfigDoc = new XPathDocument(NSearchConfigPath);
                    XPathNavigator ConfigNav = ConfigDoc.CreateNavigator();
                    XPathNavigator SearchNav = null;
                    string SearchXml = null;

                    SearchNav = ConfigNav.SelectSingleNode("NSearchConfiguration/Configuration[@Name='Get_Section_Assets']/SEARCH");
                    if (SearchNav != null)
                    {
                        SearchXml = SearchNav.OuterXml;
                        // The placeholders are filled with the instance's sort settings and a
                        // SECTIONID filter equal to FilterValue. The collection search below gets
                        // no $SORTCOLUMN$ substitution, so such a placeholder there would stay in
                        // place.
                        SearchXml = SearchXml.Replace("$SORTORDER$", SortArguments.SortOrder);
                        SearchXml = SearchXml.Replace("$SORTCOLUMN$", SortArguments.SortColumn);
                        SearchXml = SearchXml.Replace("$FILTERFIELDNAME$", "SECTIONID");
                        SearchXml = SearchXml.Replace("$FILTERVALUE$", FilterValue);
                        // NSearchInputXML must already contain "</SEARCHCOLLECTION>", or the
                        // insert index is -1 and Insert throws. The searches are appended to the
                        // shared field, so each further call on the same instance adds them again.
                        NSearchInputXML = NSearchInputXML.Insert(NSearchInputXML.IndexOf("</SEARCHCOLLECTION>"), SearchXml);
                    }

                    SearchNav = ConfigNav.SelectSingleNode("NSearchConfiguration/Configuration[@Name='Get_Section_Collection']/SEARCH");
                    if (SearchNav != null)
                    {
                        SearchXml = SearchNav.OuterXml;
                        SearchXml = SearchXml.Replace("$SORTORDER$", SortArguments.SortOrder);
                        SearchXml = SearchXml.Replace("$FILTERFIELDNAME$", "SECTIONID");
                        SearchXml = SearchXml.Replace("$FILTERVALUE$", FilterValue);
                        NSearchInputXML = NSearchInputXML.Insert(NSearchInputXML.IndexOf("</SEARCHCOLLECTION>"), SearchXml);
                    }
                }

                ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "Begin Get Subsection tree + Asset Ids");

                // Starting from an empty root lets the parsing below still work when no search
                // runs. Nothing is found in that case, so oSubSectionTree ends up null and
                // ParentDetails is not set.
                SearchOutputXml = "<SEARCHOUTPUTXML/>";
                if (!string.IsNullOrEmpty(NSearchInputXML))
                {
                    ErrorXml = objSearchWS.GetHierarchialDataEx(NSearchInputXML, ref SearchOutputXml);
                }

                ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "End Get Subsection tree + Asset Ids");

                if (string.IsNullOrEmpty(ErrorXml))
                {
                    if (!string.IsNullOrEmpty(SearchOutputXmlPath))
                    {
                        File.WriteAllText(SearchOutputXmlPath, SearchOutputXml);
                    }

                    SearchOutputDoc = new XPathDocument(new StringReader(SearchOutputXml));
                    SearchOutputNav = SearchOutputDoc.CreateNavigator();

                    // Collect the section content (collections and assets)
                    SectionContentBuilder = new StringBuilder();
                    SectionContentBuilder.Append("<SEARCHOUTPUTXML>");

                    SectionNav = SearchOutputNav.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION");
                    if (SectionNav != null)
                    {
                        SectionContentBuilder.Append(SectionNav.OuterXml);
                    }

                    SectionNav = SearchOutputNav.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION");
                    if (SectionNav != null)
                    {
                        SectionContentBuilder.Append(SectionNav.OuterXml);
                    }

                    SectionContentBuilder.Append("</SEARCHOUTPUTXML>");

                    if (FetchSectionContent)
                    {
                        SectionContentPath = ALSolutionCommon.GetTempPath(SessionID) + "SectionContentXML.xml";
                        File.WriteAllText(SectionContentPath, SectionContentBuilder.ToString());
                    }

                    SectionNav = SearchOutputNav.SelectSingleNode("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION/CONFIGURATIONXML");
                    if (SectionNav != null)
                    {
                        string ConfigurationXml = SectionNav.InnerXml;
                        if (!string.IsNullOrEmpty(ConfigurationXml))
                        {
                            // The section's stored configuration is cached in a temp file named
                            // after FilterValue, for later readers of GetSectionDescriptorXmlPath.
                            SectionDescriptorPath = GetSectionDescriptorXmlPath(FilterValue);
                            File.WriteAllText(SectionDescriptorPath, ConfigurationXml);
                        }
                    }

                    SectionNav = SearchOutputNav.SelectSingleNode("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION/SECTION_SUBSECTION");
                    if (SectionNav != null)
                    {
                        // Climbing twice moves from SECTION_SUBSECTION to its SECTION and then to
                        // the SECTIONCOLLECTION. That collection is the shape PrepareTreeInputXml
                        // expects when it inserts the additional-field block.
                        SectionNav.MoveToParent();
                        SectionNav.MoveToParent();
                        SearchOutputXml = SectionNav.OuterXml;

                        if (!string.IsNullOrEmpty(SearchOutputXml))
                        {
                            ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "Begin PrepareTreeXml");
                            IsRootSectionTree = 0;
                            TreeInputXml = PrepareTreeInputXml(ConfigTreeNode, SearchOutputXml);
                            ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "End PrepareTreeXml");

                            if (string.IsNullOrEmpty(ErrorXml) && !string.IsNullOrEmpty(TreeInputXml))
                            {
                                ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "Begin Sort TreeXml");

                                TreeDoc = new XmlDocument();
                                TreeDoc.LoadXml(TreeInputXml);
                                // Whatever root the stylesheet produced, its children are
                                // rewrapped under TreeNodes so that the sort expression below can
                                // select them.
                                oSubSectionTree = "<TreeNodes>" + TreeDoc.DocumentElement.InnerXml + "</TreeNodes>";

                                //Sort the SubSection Tree
                                strTreeNodeBuilder = new StringBuilder(1000);

                                XPathDoc = new XPathDocument(new StringReader(oSubSectionTree));
                                XPathNav = XPathDoc.CreateNavigator();
                                xPathExp = XPathExpression.Compile("TreeNodes/TreeNode");

                                // The same numeric SORTORDER sort, followed by a culture-aware
                                // Text sort, used in the string-based GetSubSectionTree.
                                xPathExp.AddSort("@SORTORDER", XmlSortOrder.Ascending, XmlCaseOrder.None, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                xPathExp.AddSort("@Text", XmlSortOrder.Ascending, XmlCaseOrder.None, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);
                                XPathIter = XPathNav.Select(xPathExp);

                                strTreeNodeBuilder.Append("<TreeNodes>");

                                foreach (XPathNavigator XPNav in XPathIter)
                                {
                                    strTreeNodeBuilder.Append(XPNav.OuterXml);
                                }

                                // SectionNav still points at the SECTIONCOLLECTION, so this
                                // selects its first SECTION, which is the parent section whose
                                // sub-sections were just listed.
                                SectionNav = SectionNav.SelectSingleNode("SECTION");
                                if (SectionNav != null)
                                {
                                    // The navigator's content is copied into an XmlElement because
                                    // PrepareParentDetailsNode works with XmlNode and resolves
                                    // child paths such as NAME against it.
                                    SectionNode = TreeDoc.CreateElement("SECTION");
                                    SectionNode.InnerXml = SectionNav.InnerXml;
                                    // The parent details node is appended after the sorted
                                    // TreeNode elements inside TreeNodes, so consumers must tell
                                    // it apart by its element name.
                                    strTreeNodeBuilder.Append(PrepareParentDetailsNode(ConfigTreeNode, SectionNode));
                                }

                                strTreeNodeBuilder.Append("</TreeNodes>");
                                oSubSectionTree = strTreeNodeBuilder.ToString();

                                ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "end Sort TreeXml");
                            }
                            else
                            {
                                oSubSectionTree = null;
                            }
                        }
                        else
                        {
                            oSubSectionTree = null;
                        }
                    }
                    else
                    {
                        oSubSectionTree = null;

                        // With no sub-sections, only the parent section's details are returned,
                        // wrapped in TreeNodes in ParentDetails. This happens only when a search
                        // actually ran and returned a SECTION.
                        SectionNav = SearchOutputNav.SelectSingleNode("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION");
                        if (!string.IsNullOrEmpty(NSearchInputXML) && SectionNav != null)
                        {
                            SectionNode = SectionDoc.CreateElement("SECTION");
                            SectionNode.InnerXml = SectionNav.InnerXml;

                            strTreeNodeBuilder = new StringBuilder(100);
                            strTreeNodeBuilder.AppendFormat("<TreeNodes>{0}</TreeNodes>", PrepareParentDetailsNode(ConfigTreeNode, SectionNode));
                            ParentDetails = strTreeNodeBuilder.ToString();
                        }
                    }
                }
            }
            else
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML("Search Webservice not found.");
            }

            return ErrorXml;
        }

        #endregion Section





        /// <summary>
        /// Pastes the selected cart contents into a section. The service may update
        /// SelectedCartContentsXML and PartialCopyMovePossible by reference, and ValidationRequired
        /// is passed through. No timeout is set, so the proxy's default applies.
        /// </summary>
        public string PasteFromCart(string SectionID, ref string SelectedCartContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ulong SID = Convert.ToUInt64(SectionID);

                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    ErrorXml = ObjDAM.PasteSelectedContentsFromCartForSection(SID, ref SelectedCartContentsXML, ValidationRequired, ref PartialCopyMovePossible);
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

            }
            catch (Exception ex)
            {
                // Unlike most methods here, a caught exception comes back as its bare message, not
                // as error XML from PrepareErrorXML, so callers must handle plain text.
                ErrorXml = ex.Message;
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Pastes the whole cart into the section through PasteFromCartForSection. Exceptions also
        /// come back as bare message text here, and the proxy's default timeout is used.
        /// </summary>
        public string PasteFromCart(string SectionID)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ulong SID = Convert.ToUInt64(SectionID);

                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    ErrorXml = ObjDAM.PasteFromCartForSection(SID);
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

            }
            catch (Exception ex)
            {
                ErrorXml = ex.Message;
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Moves the sections described by InputXml under TargetSection. TargetSection is parsed
        /// before the URL lookup, so a non-numeric target gives error XML without any service
        /// lookup.
        /// </summary>
        public string MoveSection(string TargetSection, string InputXml)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;

            try
            {
                ulong TargetSectionInt = System.Convert.ToUInt64(TargetSection);

                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();
                    ErrorXml = objDAM.MoveSections(TargetSectionInt, InputXml);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }


        /// <summary>
        /// Gets the user's highest access right on one section; the service fills AccessRights by
        /// reference and the proxy's default timeout is used.
        /// </summary>
        public string GetMaxAccessRight(string SectionID, ref string AccessRights)
        {
            string ErrorXml = "";
            ulong SectionIDInt;
            ALDAMWS.ALDAMWS ObjDAM = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    SectionIDInt = System.Convert.ToUInt64(SectionID);

                    ErrorXml = ObjDAM.GetMaxAccessRight(SectionIDInt, ref AccessRights);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Applies a security policy and owner to a section. SecurityPolicyLevel "1" maps to
        /// SECTION, "2" to DOWNLOAD_URL_VALIDATION and "3" to ASSET. Any other value makes no call
        /// and returns an empty string. Both IDs must parse as unsigned integers, or error XML is
        /// returned.
        /// </summary>
        public string SetAccessRights(string SectionID, string OwnerID, string SecurityPolicyID, string SecurityPolicyLevel)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;
            ulong SID, SecID;


            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();
                    ObjDAM.Timeout = GetWebServiceTimeout();
                    SID = System.Convert.ToUInt64(SectionID);
                    SecID = System.Convert.ToUInt64(SecurityPolicyID);

                    switch (SecurityPolicyLevel)
                    {
                        case "1":
                            ErrorXml = ObjDAM.SetAccessRights(SID, OwnerID, SecID, ALDAMWS.DAM_SecurityPolicyLevel.SECTION);
                            break;
                        case "2":
                            ErrorXml = ObjDAM.SetAccessRights(SID, OwnerID, SecID, ALDAMWS.DAM_SecurityPolicyLevel.DOWNLOAD_URL_VALIDATION);
                            break;

                        case "3":
                            ErrorXml = ObjDAM.SetAccessRights(SID, OwnerID, SecID, ALDAMWS.DAM_SecurityPolicyLevel.ASSET);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }



        /// <summary>
        /// Builds the full section tree under a single fixed root node. The literal SEARCH child of
        /// the configuration, with session info injected, is run through GetHierarchialData. The
        /// output is wrapped in SEARCHOUTPUTXML and transformed with IsRootSectionTree set to 1,
        /// and its nodes are placed under one root TreeNode. Unlike the sub-section methods, no
        /// sort is applied here. On any failure oSectionTree stays null.
        /// </summary>
        public string GenerateSectionTree(System.Xml.XmlNode ConfigTreeNode, string FilterValue, ref string oSectionTree)
        {
            ALSearchWS.Search objSearchWS = null;
            string SectionHierarchyXML = null;
            string ErrorXml = null, SearchOutputXml = null, SearchInputXml = null;
            StringBuilder strSearchString = null;

            try
            {
                oSectionTree = null;
                WebServiceUrl = GetWebServiceURL("ALSearchWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    // Create Reference To Global Search Webservice
                    objSearchWS = new ALSearchWS.Search();
                    objSearchWS.Url = WebServiceUrl;

                    XmlDocument SearchInputDoc;
                    SearchConfiguration objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    strSearchString = new StringBuilder(50);
                    strSearchString.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>"
                                                , TenantName, CurrentLanguage, UserID, SessionID);

                    strSearchString.AppendFormat("</SEARCH>");

                    // A configuration node without a SEARCH child throws here, and the catch below
                    // reports that as error XML.
                    SearchInputXml = ConfigTreeNode.SelectSingleNode("SEARCH").OuterXml;

                    SearchInputXml = SearchInputXml.Replace("</SEARCH>", strSearchString.ToString());

                    if (!string.IsNullOrEmpty(SearchInputXml))
                    {
                        ErrorXml = objSearchWS.GetHierarchialData(SearchInputXml, ref SearchOutputXml);

                        if (string.IsNullOrEmpty(ErrorXml) && !string.IsNullOrEmpty(SearchOutputXml))
                        {
                            // The output is wrapped in SEARCHOUTPUTXML so that it has the same
                            // outer shape as the sub-section search output before both go through
                            // the shared stylesheet.
                            SearchOutputXml = SearchOutputXml.Insert(0, "<SEARCHOUTPUTXML>");
                            SearchOutputXml += "</SEARCHOUTPUTXML>";
                            if (!string.IsNullOrEmpty(SearchOutputXmlPath))
                            {
                                File.WriteAllText(SearchOutputXmlPath, SearchOutputXml);
                            }

                            IsRootSectionTree = 1;
                            SectionHierarchyXML = PrepareTreeInputXml(ConfigTreeNode, SearchOutputXml);

                            // Every TreeNodes tag is removed, nested ones included, so the
                            // produced nodes can be placed directly inside the fixed root
                            // TreeNode.
                            SectionHierarchyXML = SectionHierarchyXML.Replace("<TreeNodes>", "");
                            SectionHierarchyXML = SectionHierarchyXML.Replace("</TreeNodes>", "");

                            StringBuilder SectionTreeBuilder = new StringBuilder(50);

                            SectionTreeBuilder.Append("<TreeNodes><TreeNode Selectionmode='None' NodeData='Home' Text='Digital Library' DisplayTextID='DAM_DigitalLibrary_Shared'>");

                            // Result shape: "<TreeNodes><TreeNode Selectionmode='None'
                            // NodeData='Home' ...>" followed by the transformed nodes and
                            // "</TreeNode></TreeNodes>". The root is not selectable, and NodeData
                            // 'Home' identifies it.
                            SectionHierarchyXML = SectionHierarchyXML.Insert(0, SectionTreeBuilder.ToString());
                            SectionHierarchyXML += "</TreeNode></TreeNodes>";

                            oSectionTree = SectionHierarchyXML;
                        }
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("SearchWebservice not available.");
                }

                return ErrorXml;
            }
            catch (Exception ex)
            {
                oSectionTree = null;
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
        }

        /// <summary>
        /// Restores the sections listed in InputXml through the DAM service and returns the
        /// service's error XML.
        /// </summary>
        public string RestoreSection(string InputXml)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;

            try
            {
                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    // Create Reference To Global ALDAMWS Webservice
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();
                    ErrorXml = objDAM.RestoreSections(InputXml);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("Search Webservice not found.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;

        }


        /// <summary>
        /// Moves the whole cart into the target section. ErrorXML is not declared in this method,
        /// so the result is written to an instance member and also stays on the object after the
        /// call.
        /// </summary>
        public string MoveFromCart(string TargetSection, out int CartContentCount)
        {
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;
            ulong ITargetSectionID = 0;

            // The count is assigned before the try so that the out parameter has a value even when
            // parsing or the call fails.
            CartContentCount = 0;
            try
            {
                ITargetSectionID = Convert.ToUInt64(TargetSection);

                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();

                    // The service sets the count by reference, so on success CartContentCount
                    // reflects what the service reports.
                    ErrorXML = objDAM.MoveFromCart(ITargetSectionID, ref CartContentCount);
                }
                else
                {
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXML;
            }
            return ErrorXML;
        }


        /// <summary>
        /// Moves only the selected cart contents into the target section. The service may rewrite
        /// SelectedContentsXML, PartialCopyMovePossible and the count; the result is again stored
        /// in the ErrorXML member.
        /// </summary>
        public string MoveFromCart(string TargetSection, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible, out int CartContentCount)
        {
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;
            ulong ITargetSectionID = 0;

            CartContentCount = 0;

            try
            {
                ITargetSectionID = Convert.ToUInt64(TargetSection);

                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();

                    ErrorXML = objDAM.SelectiveMoveFromCart(ITargetSectionID, ref SelectedContentsXML, ValidationRequired, ref PartialCopyMovePossible, ref CartContentCount);
                }
                else
                {
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

            }
            catch (Exception ex)
            {
                ErrorXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXML;
            }
            return ErrorXML;

        }

        /// <summary>
        /// Rebuilds an existing search output with its sub-sections sorted, then transforms it into
        /// tree XML. The sub-section list is sorted twice through GetSortedXML, first by SORTORDER
        /// and then by NAME, and the second result is the one used. It replaces the original
        /// content of SECTION_SUBSECTION, and the whole output goes through the XSLT with
        /// IsRootSectionTree set to 0. The return value is always empty, and exceptions propagate.
        /// </summary>
        public string GetSubSectionTree(System.Xml.XmlNode ConfigTreeNode, string SearchOutput, ref string oSubSectionTree)
        {
            string ErrorXml = "";
            string SortedOutputXML = null;
            Stopwatch objStopWatch = new Stopwatch();
            Stopwatch objStopWatch1 = new Stopwatch();

            if (!string.IsNullOrEmpty(SearchOutput))
            {
                objStopWatch.Reset();
                objStopWatch.Start();

                string InputXml = GetSubSectionList(SearchOutput);

                if (!string.IsNullOrEmpty(InputXml))
                {
                    objStopWatch1.Reset();
                    objStopWatch1.Start();
                    ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "Sort Search Xml");

                    ALSolutionCommon.GetSortedXML(InputXml, "SORTORDER", "NUMBER", "ASCENDING", this.TenantName, ref SortedOutputXML);
                    InputXml = SortedOutputXML;
                    SortedOutputXML = null;
                    ALSolutionCommon.GetSortedXML(InputXml, "NAME", "TEXT", "ASCENDING", this.TenantName, ref SortedOutputXML);
                    // Removing the wrapper tags leaves only the SECTION elements. This also
                    // removes any nested SECTIONCOLLECTION tags inside them.
                    SortedOutputXML = SortedOutputXML.Replace("<SECTIONCOLLECTION>", "");
                    SortedOutputXML = SortedOutputXML.Replace("</SECTIONCOLLECTION>", "");

                    // The offset 20 is the length of "<SECTION_SUBSECTION>", so InputStartIndex is
                    // the first character of that element's content. For example, with the open
                    // tag at 100, the content starts at 120. With the close tag at 150, Length is
                    // 150 - 120 = 30, so characters 120 to 149 are removed.
                    int InputStartIndex = SearchOutput.IndexOf("<SECTION_SUBSECTION>") + 20;
                    int Length = SearchOutput.IndexOf("</SECTION_SUBSECTION>") - InputStartIndex;
                    SearchOutput = SearchOutput.Remove(InputStartIndex, Length);
                    // The sorted sections go back into the same position, so the rest of the
                    // search output (the parent SECTION and its other fields) is unchanged.
                    SearchOutput = SearchOutput.Insert(InputStartIndex, SortedOutputXML);
                    objStopWatch1.Stop();
                    ALCommon.WriteLog(this.TenantName, "DAM", "DAMmainpage.cs", this.SessionID, "End Sort Search Xml Time: " + objStopWatch1.ElapsedMilliseconds.ToString());

                    ALCommon.WriteLog(this.TenantName, "DAM", "DAMmainpage.cs", this.SessionID, "Begin PrepareTreeInputXml");
                    objStopWatch1.Reset();
                    objStopWatch1.Start();
                    IsRootSectionTree = 0;
                    oSubSectionTree = PrepareTreeInputXml(ConfigTreeNode, SearchOutput);
                    objStopWatch1.Stop();
                    ALCommon.WriteLog(this.TenantName, "DAM", "DAMmainpage.cs", this.SessionID, "End PrepareTreeInputXml Time required: " + objStopWatch1.ElapsedMilliseconds.ToString());
                }
                // When no sub-sections were found, oSubSectionTree keeps the caller's value; an
                // empty or null value is normalised to null, and the total time is logged only for
                // a non-empty tree.
                if (!string.IsNullOrEmpty(oSubSectionTree))
                {
                    objStopWatch.Stop();
                    ALCommon.WriteLog(TenantName, "DAM", "DAMmainpage.cs", SessionID, "Total Time: " + objStopWatch.ElapsedMilliseconds.ToString());
                }
                else
                {
                    oSubSectionTree = null;
                }
            }

            return ErrorXml;
        }

        /// <summary>
        /// The batch form of GetMaxAccessRight: the section IDs go in as XML, and the rights come
        /// back in AccessRightXML.
        /// </summary>
        public string GetMaxAccessRightEx(string SectionIDListXML, ref string AccessRightXML)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    ObjDAM.Timeout = GetWebServiceTimeout();

                    ErrorXml = ObjDAM.GetMaxAccessRightEx(SectionIDListXML, ref AccessRightXML);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }

                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }


            return ErrorXml;
        }

        public string IsAccessAllowed(string SectionID, string RequestedAccessRight, out bool RequestedAccessRightGranted)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;
            // Parsed before the try, so a non-numeric SectionID throws to the caller instead of
            // being returned as error XML.
            ulong SectionIDULong = Convert.ToUInt64(SectionID);
            // Defaults to denied, so any path that does not reach the service leaves the right
            // ungranted.
            RequestedAccessRightGranted = false;
            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    ObjDAM.Timeout = GetWebServiceTimeout();

                    ErrorXml = ObjDAM.IsAccessAllowed(SectionIDULong, RequestedAccessRight, ref RequestedAccessRightGranted);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }

                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }

            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }


            return ErrorXml;


        }

        /// <summary>
        /// Deletes the sections listed in InputXml, passing null for the service's second argument.
        /// </summary>
        public string DeleteSection(string InputXml)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;

            try
            {
                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    // Create Reference To Global ALDAMWS Webservice
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();
                    ErrorXml = objDAM.DeleteSections(InputXml, null);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("Search Webservice not found.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;

        }


        /// <summary>
        /// Marks sections for deletion rather than removing them. InputXml is passed by reference
        /// to SetRecycleBinIDAttribute first, so the service receives whatever that method leaves
        /// in it.
        /// </summary>
        public string MarkSectionForDeletion(string InputXml)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;

            try
            {
                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    // Create Reference To Global ALDAMWS Webservice
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();

                    SetRecycleBinIDAttribute(ref InputXml);
                    ErrorXml = objDAM.MarkSectionForDelete(InputXml);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("Search Webservice not found.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Creates or updates a section depending on OperationType, which is compared without
        /// regard to case. "CREATE" and "NEW" call CreateSection, which may rewrite InputXml for
        /// the caller; "MODIFY" calls UpdateSection. Any other value makes no call and returns an
        /// empty string, and a null OperationType becomes error XML through the catch.
        /// </summary>
        public string ManageSection(ref string InputXml, string OperationType)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;
            try
            {
                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Url = WebServiceUrl;
                    objDAM.Timeout = GetWebServiceTimeout();

                    switch (OperationType.ToUpper())
                    {
                        case "CREATE":
                        case "NEW":
                            ErrorXml = objDAM.CreateSection(ref InputXml);
                            break;
                        case "MODIFY":
                            ErrorXml = objDAM.UpdateSection(InputXml);
                            break;
                        default:
                            break;

                    }
                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }

                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebService not Found");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Sends new section sort orders, described in InputXml, to the DAM service.
        /// </summary>
        public string UpdateSortOrder(string InputXml)
        {
            string ErrorXml = "";
            ALDAMWS.ALServiceHeader serviceHeader = null;
            ALDAMWS.ALDAMWS objDAM = null;

            try
            {
                serviceHeader = GetRequestHeader();

                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = serviceHeader;
                    objDAM.Timeout = GetWebServiceTimeout();

                    ErrorXml = objDAM.UpdateSortOrder(InputXml);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebService not Found");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Resolves access by section path instead of ID and reports whether the section is
        /// deleted. Both outs are set before the try, so they hold null and false whenever the
        /// service is not reached.
        /// </summary>
        public string GetMaxAccessRightBySectionPath(string SectionPath, out string AccessRight, out bool IsDeleted)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS objDAM = null;
            AccessRight = null;
            IsDeleted = false;
            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    objDAM = new ALDAMWS.ALDAMWS();
                    objDAM.Url = WebServiceUrl;
                    objDAM.ALServiceHeaderValue = GetRequestHeader();

                    ErrorXml = objDAM.GetMaxAccessRightBySectionPath(SectionPath, ref AccessRight, ref IsDeleted);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        /// <summary>
        /// Lists the IDs of sections whose security policy gives the current user at least the
        /// requested access level, as a comma-separated string. Policies qualify for the owner list
        /// through OWNER_PERMISSION, or for the everyone list through EVERYONE_PERMISSION or a
        /// group the user belongs to. Both lists are put into a second configured search, and its
        /// SECTIONID values are joined. The method returns null on success rather than an empty
        /// string, and it has no try, so parse and lookup failures propagate.
        /// </summary>
        public string getSectionsForRequiredAccess(long requestedAccessLevel, out string sectionIDList)
        {

            GroupFacade objGroupFacade = null;
            string ErrorXml = null;
            string UserHierarchyXml = null;
            string SecurityPolicyCollectionXML = null;
            string SecurityPolicyCollectionWithLicenceGroup = null;
            XPathDocument UserHierarchyXMLDoc = null;
            XPathDocument GroupXMLDoc = null;
            XPathNavigator UserHierarchyXMLNavigator = null;
            XPathNavigator GroupXMLNavigator = null;
            XPathNodeIterator GroupNodes = null;
            XPathNodeIterator SecurityPolicysNodes = null;
            string SecurityPolicyId = null;
            string AccessLevel = null;
            string GroupId = null;
            string LicencedEveryOneSecurityPolicys = null;
            string LicencedOwnerSecurityPolicys = null;

            XPathDocument SectionListXmlDoc = null;
            XPathNavigator SectionListXmlNav = null;
            XPathNodeIterator SectionNodeIterator = null;

            SearchConfiguration objSearchConfiguration = null;

            string SecurityPolicysXML = null;

            sectionIDList = "";

            objGroupFacade = new GroupFacade(SessionID, UserID, TenantName, CurrentLanguage);

            objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

            //get the group hierarchy of the user
            ErrorXml = objGroupFacade.GetHierarchyForUser(UserID, ref UserHierarchyXml);

            if (!string.IsNullOrEmpty(ErrorXml))
            {
                return ErrorXml;
            }

            //get all security policies
            SecurityPolicyCollectionXML = GetSearchConfigurationXML("DAM", "NSearchConfiguration", "getAllSecurityPolicy");
            if (!string.IsNullOrEmpty(SecurityPolicyCollectionXML))
            {
                replaceStandardParams(ref SecurityPolicyCollectionXML);
                ErrorXml = objSearchConfiguration.GetHierarchialData(SecurityPolicyCollectionXML, ref SecurityPolicyCollectionWithLicenceGroup);
                if (!string.IsNullOrEmpty(ErrorXml))
                {
                    return ErrorXml;
                }
            }

            //iterate to generate security policy collection with rights

            UserHierarchyXMLDoc = new XPathDocument(new StringReader(UserHierarchyXml));
            UserHierarchyXMLNavigator = UserHierarchyXMLDoc.CreateNavigator();

            GroupXMLDoc = new XPathDocument(new StringReader(SecurityPolicyCollectionWithLicenceGroup));
            GroupXMLNavigator = GroupXMLDoc.CreateNavigator();
            GroupNodes = GroupXMLNavigator.Select("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");

            foreach (XPathNavigator GroupNode in GroupNodes)
            {
                SecurityPolicyId = GroupNode.SelectSingleNode("SECURITYPOLICYID").Value;
                // Each permission element must carry a numeric BussinessAccessRightValue; a
                // missing attribute reads as "" and Convert.ToInt16 throws.
                AccessLevel = GroupNode.SelectSingleNode("POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION").GetAttribute("BussinessAccessRightValue", "");
                // Example: with requested level 3, policy 7 having owner value 4 joins the owner
                // list, and with everyone value 1 it moves on to the group check below.
                if (Convert.ToInt16(AccessLevel) >= requestedAccessLevel)
                {
                    if (string.IsNullOrEmpty(LicencedOwnerSecurityPolicys))
                    {
                        LicencedOwnerSecurityPolicys = SecurityPolicyId;
                    }
                    else
                    {
                        LicencedOwnerSecurityPolicys = string.Format("{0},{1}", LicencedOwnerSecurityPolicys, SecurityPolicyId);
                    }
                }

                AccessLevel = GroupNode.SelectSingleNode("POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION").GetAttribute("BussinessAccessRightValue", "");
                if (Convert.ToInt16(AccessLevel) >= requestedAccessLevel)
                {
                    if (string.IsNullOrEmpty(LicencedEveryOneSecurityPolicys))
                    {
                        LicencedEveryOneSecurityPolicys = SecurityPolicyId;
                    }
                    else
                    {
                        LicencedEveryOneSecurityPolicys = string.Format("{0},{1}", LicencedEveryOneSecurityPolicys, SecurityPolicyId);
                    }
                    // A policy already open to everyone needs no group check, so the loop
                    // continues with the next policy.
                    continue;
                }

                SecurityPolicysNodes = GroupNode.Select("POLICYDETAILS//GROUPID");

                foreach (XPathNavigator GroupIdNode in SecurityPolicysNodes)
                {
                    GroupId = GroupIdNode.Value;
                    // GroupId is inserted unquoted, so the comparison is numeric; for example
                    // "012" matches a GROUPID of 12.
                    if (UserHierarchyXMLNavigator.SelectSingleNode("GROUPCOLLECTION/GROUP[GROUPID=" + GroupId + "]") != null)
                    {
                        GroupIdNode.MoveToParent();
                        // The rights value sits on the GROUPID element's parent, so the navigator
                        // climbs one level to read it.
                        AccessLevel = GroupIdNode.GetAttribute("BussinessAccessRightValue", "");
                        if (Convert.ToInt16(AccessLevel) >= requestedAccessLevel)
                        {
                            if (string.IsNullOrEmpty(LicencedEveryOneSecurityPolicys))
                            {
                                LicencedEveryOneSecurityPolicys = SecurityPolicyId;
                                // One matching group is enough, so the policy ID is added at most
                                // once from this loop.
                                break;
                            }
                            else
                            {
                                LicencedEveryOneSecurityPolicys = string.Format("{0},{1}", LicencedEveryOneSecurityPolicys, SecurityPolicyId);
                                break;
                            }
                        }
                    }
                }

            }

            //search sections for security policy

            SecurityPolicysXML = GetSearchConfigurationXML("DAM", "NSearchConfiguration", "getSectionsForSecurityPolicy");
            if (!string.IsNullOrEmpty(SecurityPolicysXML))
            {
                replaceStandardParams(ref SecurityPolicysXML);
                //need to replace criteria values with assembled securitypolicy ids
                SecurityPolicysXML = SecurityPolicysXML.Replace("$SECURITYPOLICYID_EVERYONE$", LicencedEveryOneSecurityPolicys);
                SecurityPolicysXML = SecurityPolicysXML.Replace("$SECURITYPOLICYID_OWNER$", LicencedOwnerSecurityPolicys);
                ErrorXml = objSearchConfiguration.GetHierarchialData(SecurityPolicysXML, ref SecurityPolicyCollectionXML);
                if (!string.IsNullOrEmpty(ErrorXml))
                {
                    return ErrorXml;
                }

                // Reuses SecurityPolicyCollectionXML to hold the section search result.
                SectionListXmlDoc = new XPathDocument(new StringReader(SecurityPolicyCollectionXML));
                SectionListXmlNav = SectionListXmlDoc.CreateNavigator();
                SectionNodeIterator = SectionListXmlNav.Select("SECTIONCOLLECTION/SECTION/SECTIONID");
                foreach (XPathNavigator SectionIdNavigator in SectionNodeIterator)
                {
                    if (string.IsNullOrEmpty(sectionIDList))
                    {
                        sectionIDList = SectionIdNavigator.Value;
                    }
                    else
                    {
                        sectionIDList = string.Format("{0},{1}", sectionIDList, SectionIdNavigator.Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one named search definition from a solution's configuration file, passing an empty
        /// widget name to the path helper. It returns the inner XML of the
        /// SEARCHCOLLECTION/CONFIGURATION element whose Name equals ConfigName, or null when the
        /// file or the element is missing. ConfigName is placed inside single quotes in the XPath,
        /// so it must not contain an apostrophe.
        /// </summary>
        private string GetSearchConfigurationXML(string SolutionName, string ConfigurationXML, string ConfigName)
        {
            string XML;
            XML = null;

            System.Text.StringBuilder ConfigPath = new System.Text.StringBuilder(100);
            ConfigPath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", ConfigurationXML));

            if (File.Exists(ConfigPath.ToString()))
            {
                XPathDocument document = new XPathDocument(ConfigPath.ToString());
                XPathNavigator navigator = document.CreateNavigator();

                XPathNavigator configNavI = navigator.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='" + ConfigName + "']");

                if (configNavI != null)
                {
                    XML = configNavI.InnerXml;
                }
            }

            return XML;
        }

        /// <summary>
        /// Fills the session placeholders in a search template. A null session value removes its
        /// placeholder, because string.Replace deletes the match when the replacement is null.
        /// </summary>
        private void replaceStandardParams(ref string xml_SearchInput)
        {
            xml_SearchInput = xml_SearchInput.Replace("$SESSIONID$", SessionID);
            xml_SearchInput = xml_SearchInput.Replace("$LANGUAGE$", CurrentLanguage);
            xml_SearchInput = xml_SearchInput.Replace("$TENANTNAME$", TenantName);
            xml_SearchInput = xml_SearchInput.Replace("$USERID$", UserID);


        }

        /// <summary>
        /// Like GetMaxAccessRight, but passes SkipAdminCheck through to the service and sets the
        /// web service timeout.
        /// </summary>
        public string GetAccessRight(string SectionID, bool SkipAdminCheck, ref string AccessRights)
        {
            string ErrorXml = "";
            ALDAMWS.ALDAMWS ObjDAM = null;

            try
            {
                // Create Reference To Global ALDAMWS Webservice
                WebServiceUrl = GetWebServiceURL("ALDAMWS");

                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    ObjDAM = new ALDAMWS.ALDAMWS();
                    ObjDAM.Url = WebServiceUrl;
                    ObjDAM.ALServiceHeaderValue = GetRequestHeader();

                    ObjDAM.Timeout = GetWebServiceTimeout();

                    ulong SectionIDInt = System.Convert.ToUInt64(SectionID);

                    ErrorXml = ObjDAM.GetAccessRight(SectionIDInt, SkipAdminCheck, ref AccessRights);

                    if (!string.IsNullOrEmpty(ErrorXml))
                    {
                        return ErrorXml;
                    }
                }
                else
                {
                    ErrorXml = ALSolutionCommon.PrepareErrorXML("DAMWebservice not available.");
                }
            }
            catch (Exception ex)
            {
                ErrorXml = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXml;
            }
            return ErrorXml;
        }

        #endregion
    }
}
