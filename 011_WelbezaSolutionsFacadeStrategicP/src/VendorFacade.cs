/*
 * Covers the vendor and rate card item type operations of the strategic planner web service, and
 * builds Gantt chart XML from configuration, a hierarchical search and an XSLT. Two constructors
 * set up the same header and proxy. The first fixes SolutionName to "StrategicPlanner" and the
 * second takes it from the caller; that name later selects the configuration file and the XSLT
 * folder. GetGantChartXML loads the named chart's search configuration, substitutes placeholders,
 * runs the search and marks obsolete resources. It then localizes the legend names, transforms the
 * data through TransFormData_ForGanttChart and splices the resulting points into the chart
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Configuration;
using System.Runtime.InteropServices;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// A plain holder of four strings; it does no parsing or validation of its values.
    /// </summary>
    public class DurationsHelper
    {
        public string Quarter { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Period { get; set; }
    }
    public class VendorFacade : BaseFacade
    {
        /// <summary>
        /// The proxy is shared by every vendor and rate card method of this instance.
        /// </summary>
        private ALStrategicPlannerWS PlannerServiceObj;
        private ALServiceHeader RequestHeader;
        private string PlannerWSURL;

        public VendorFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {            
            // Fixed solution name; the other constructor lets the caller choose it, which changes
            // the files GetGantChartXML reads.
            SolutionName = "StrategicPlanner";
            //Create Header Collection
            RequestHeader                           = new ALServiceHeader();
            // A null ID becomes 0, while non-numeric or negative text throws before the proxy
            // exists.
            RequestHeader.SessionID                 = Convert.ToUInt64(SessionID);
            RequestHeader.UserID                    = Convert.ToUInt64(UserID);
            RequestHeader.TenantName                = TenantName;
            RequestHeader.Language                  = CurrentLanguage;

            //Find the web service Url
            PlannerWSURL                            = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj                       = new ALStrategicPlannerWS();
            // The proxy's Url is replaced only when configuration supplies one.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url               = PlannerWSURL;
            }
            PlannerServiceObj.ALServiceHeaderValue  = RequestHeader;
        }

        /// <summary>
        /// Validvendor in a resource solution is of TMS solution
        /// In that case initializing object with TMS solution name
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        /// <param name="SolutionName"></param>
        public VendorFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            //Create Header Collection
            RequestHeader                           = new ALServiceHeader();
            // The header and proxy setup is the same as in the first constructor; only the
            // solution name handed to the base differs.
            RequestHeader.SessionID                 = Convert.ToUInt64(SessionID);
            RequestHeader.UserID                    = Convert.ToUInt64(UserID);
            RequestHeader.TenantName                = TenantName;
            RequestHeader.Language                  = CurrentLanguage;

            //Find the web service Url
            PlannerWSURL                            = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj                       = new ALStrategicPlannerWS();
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url               = PlannerWSURL;
            }
            PlannerServiceObj.ALServiceHeaderValue  = RequestHeader;
        }

        #region Functions

        /// <summary>
        /// Method to get list of Vendor
        /// </summary>
        /// <param name="InputFilterXML"></param>
        /// <param name="VendorAttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="ReturnVendorList"></param>
        /// <returns></returns>
        public string GetVendorList(string InputFilterXML, string VendorAttributesXML, string AssociationXML, out string ReturnVendorList)
        {
            string err = null;

            try
            {
                // The vendor list arrives in the out parameter and the returned string is the
                // service result.
                err = PlannerServiceObj.GetVendorList(InputFilterXML, VendorAttributesXML, AssociationXML, out ReturnVendorList);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to create a new vendor
        /// </summary>
        /// <param name="VendorXML"></param>
        /// <returns></returns>
        public string CreateVendor(ref string VendorXML)
        {
            string err = null;

            try
            {
                // VendorXML is ref, so the caller's variable holds the service's version after the
                // call.
                err = PlannerServiceObj.CreateVendor(ref VendorXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to update vendor
        /// </summary>
        /// <param name="VendorXML"></param>
        /// <returns></returns>
        public string UpdateVendor(ref string VendorXML)
        {
            string err = null;

            try
            {
                err = PlannerServiceObj.UpdateVendor(ref VendorXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to delete vendor
        /// </summary>
        /// <param name="VendorID"></param>
        /// <returns></returns>
        public string DeleteVendor(ulong VendorID)
        {
            string err = null;

            try
            {
                // Only the ID is sent, and the returned string is the whole answer.
                err = PlannerServiceObj.DeleteVendor(VendorID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to get vendor details
        /// </summary>
        /// <param name="VendorID"></param>
        /// <param name="VendorAttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="RetVendorXML"></param>
        /// <returns></returns>
        public string GetVendor(ulong VendorID, string VendorAttributesXML, string AssociationXML, out string RetVendorXML)
        {
            string err = null;

            try
            {
                // The attribute and association XML shape the record returned in RetVendorXML.
                err = PlannerServiceObj.GetVendor(VendorID, VendorAttributesXML, AssociationXML, out RetVendorXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To create a RateCardItemType
        /// </summary>
        /// <param name="RateCardItemTypeXML"></param>
        /// <returns></returns>
        public string CreateRateCardItemType(ref string RateCardItemTypeXML)
        {
            string err = null;

            try
            {
                // Rate card item types follow the same ref convention as vendors: the XML can be
                // replaced by the service's reply.
                err = PlannerServiceObj.CreateRateCardItemType(ref RateCardItemTypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To update a RateCardItemType
        /// </summary>
        /// <param name="RateCardItemTypeXML"></param>
        /// <returns></returns>
        public string UpdateRateCardItemType(ref string RateCardItemTypeXML)
        {
            string err = null;

            try
            {
                err = PlannerServiceObj.UpdateRateCardItemType(ref RateCardItemTypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To delete a RateCardItemType
        /// </summary>
        /// <param name="RateCardItemTypeID"></param>
        /// <returns></returns>
        public string DeleteRateCardItemType(ulong RateCardItemTypeID)
        {
            string err = null;

            try
            {
                // Deletes by numeric ID, and the string result is returned unchanged.
                err = PlannerServiceObj.DeleteRateCardItemType(RateCardItemTypeID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to transform data for gantt chart and populate gantt chart object
        /// </summary>
        /// <param name="strConfigName">Name of config to pick</param>
        /// <param name="strXSLTName">Name of XSLT file to transform with</param>
        /// <param name="dict_PlaceHolderList">Place holders & Values</param>
        /// <param name="strGanttChartXML">Output Gantt chart object</param>
        /// <returns></returns>
        public string GetGantChartXML(string strConfigName, string strXSLTName, Dictionary<string, string> dict_PlaceHolderList, ref string strGanttChartXML)
        {
            string err = null;
            string strConfigFilePath = null;
            XmlDocument xmldoc_Config = null;
            XPathNavigator xpnav_ConfigDoc = null;
            XPathNavigator xpnav_SearchConfig = null;
            XPathNavigator xpnav_ChartConfig = null;
            XPathNavigator xpnav_Legend = null;
            StringBuilder sbuilder_SearchConfig = null;
            SearchConfiguration searchConfiguration = null;
            string strAllocationsColor = null;
            string strUnavailColor = null;
            string strResourceData = null;
            string strAllocationsLegend = null;
            string strObsolete = null;
            XmlDocument doc_ResourceData = null;
            string strRscName = null;

            // 1000 is only the starting capacity; the builder grows as the search configuration is
            // appended.
            sbuilder_SearchConfig = new StringBuilder(1000);

            // The configuration file depends on tenant and solution, so the solution-name
            // constructor changes which file is read.
            strConfigFilePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "GanttChartConfiguration");

            xmldoc_Config = new XmlDocument();
            // Load throws if the file is missing or is not well-formed XML. That failure surfaces
            // as an exception, not as an error string.
            xmldoc_Config.Load(strConfigFilePath);

            xpnav_ConfigDoc = xmldoc_Config.CreateNavigator();

            // To get Configuration Search filter
            xpnav_SearchConfig = xpnav_ConfigDoc.SelectSingleNode(string.Concat("Configuration/GanttChart[@Name='", strConfigName, "']/SearchConfig"));
            // Precondition: a GanttChart whose Name equals strConfigName, with a SearchConfig
            // child, must exist. Otherwise xpnav_SearchConfig is null and this line throws.
            sbuilder_SearchConfig.Append(xpnav_SearchConfig.InnerXml);

            foreach (KeyValuePair<string, string> keyVal in dict_PlaceHolderList)
            {
                // Every dictionary entry, DataPlaceHolder included, is replaced wherever it
                // occurs. For example, an entry ((~VENDORID~)) mapped to 42 turns each occurrence
                // into 42. Entries are applied in enumeration order, so a value that contains
                // another key is rewritten by a later entry.
                sbuilder_SearchConfig = sbuilder_SearchConfig.Replace(keyVal.Key, keyVal.Value);
            }

            searchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // The finished search XML runs through SearchConfiguration under the same session, and
            // the resource data comes back in strResourceData.
            err = searchConfiguration.GetHierarchialData(sbuilder_SearchConfig.ToString(), ref strResourceData);
            // Only null counts as success. Any other value, an empty string included, is returned
            // before the chart is built.
            if (err != null)
            {
                return err;
            }

            //To get OBSOLETE string from locaalization
            doc_ResourceData = new XmlDocument();
            doc_ResourceData.LoadXml(strResourceData);
            // Each RESOURCEDEF whose ISOBSOLETE text is exactly "1" gets the localized obsolete
            // word in brackets appended to its name, so "Printer" becomes "Printer (word)". A
            // value of "0" or "true", or a missing ISOBSOLETE, leaves the name alone.
            foreach (XmlNode xmlNode_ResourceDef in doc_ResourceData.SelectNodes("RESOURCEDEFCOLLECTION/RESOURCEDEF"))
            {
                if (xmlNode_ResourceDef.SelectSingleNode("ISOBSOLETE") != null && xmlNode_ResourceDef.SelectSingleNode("ISOBSOLETE").InnerText == "1")
                {
                    // A flagged entry must have a RESDEFNAME, because it is read and written here
                    // without a null check.
                    strRscName = xmlNode_ResourceDef.SelectSingleNode("RESDEFNAME").InnerText;
                    strRscName = string.Concat(strRscName, " (", Localization.GetString("ALResource", TenantName, "Obsolete_Shared"), ")");
                    xmlNode_ResourceDef.SelectSingleNode("RESDEFNAME").InnerText = strRscName;
                }
            }
            // The edited document replaces the raw search result, so the transform sees the
            // renamed entries.
            strResourceData = doc_ResourceData.OuterXml;

            // Reads the same chart entry as the search configuration, this time its ChartConfig
            // section.
            xpnav_ChartConfig = xpnav_ConfigDoc.SelectSingleNode(string.Concat("Configuration/GanttChart[@Name='", strConfigName, "']/ChartConfig"));

            xpnav_Legend = xpnav_ChartConfig.SelectSingleNode("Chart/SeriesCollection/Legends/Legend[@Name='Allocations']");
            if (xpnav_Legend != null)
            {
                // The legend's text is taken as the Allocations colour before its Name is changed;
                // the lookup above depends on the original Name.
                strAllocationsColor = xpnav_Legend.Value;

                // The navigator moves onto the Name attribute, SetValue replaces it with the
                // localized label, and MoveToParent steps back. The edit lands in xmldoc_Config,
                // so the InnerXml read at the end shows the localized names.
                xpnav_Legend.MoveToAttribute("Name", string.Empty);
                strAllocationsLegend = Localization.GetString("ALResource", TenantName, "SP_VendorManagement_Resources_Allocations_Legend", "Allocations");
                xpnav_Legend.SetValue(strAllocationsLegend);
                xpnav_Legend.MoveToParent();
            }

            // Matches a different Name, so the Allocations rename above does not affect this
            // lookup.
            xpnav_Legend = xpnav_ChartConfig.SelectSingleNode("Chart/SeriesCollection/Legends/Legend[@Name='Unavailable']");
            if (xpnav_Legend != null)
            {
                strUnavailColor = xpnav_Legend.Value;

                xpnav_Legend.MoveToAttribute("Name", string.Empty);
                strObsolete = Localization.GetString("ALResource", TenantName, "SP_VendorManagement_Resources_Unavailable_Legend", "Unavailable");
                xpnav_Legend.SetValue(strObsolete);
                xpnav_Legend.MoveToParent();
            }

            // Writes the transformed XML into strGanttChartXML, which the next step reads back for
            // its Points content.
            TransFormData_ForGanttChart(strResourceData, strXSLTName, strAllocationsColor, strUnavailColor, ref strGanttChartXML);

            //If no error replace the points placeholder (<FC><![CDATA[((~XMLDATA_PLACEHOLDER~))]]></FC>) with gantt chart data
            strGanttChartXML = xpnav_ChartConfig.InnerXml.Replace(dict_PlaceHolderList["DataPlaceHolder"], ALCommon.GetInnerValue(ref strGanttChartXML, "<Points>", "</Points>"));

            // Null signals success, matching the error-string convention of the other methods.
            return null;
        }

        /// <summary>
        /// Applies the named XSLT to the search result and passes the two legend colours as the
        /// ALLOCATIONCOLOR and UNAVAILABLECOLOR parameters. A null colour is not passed.
        /// </summary>
        private void TransFormData_ForGanttChart(string SearchResult, string strXSLTName, string strAllocationsColor, string strUnavailColor, ref string strTransformedXML)
        {
            XslCompiledTransform transform = null;
            StringBuilder sbuilder_OutPut = null;
            XPathDocument x_Doc = null;
            XPathNavigator x_Nav = null;
            XmlWriter x_XmlWriter = null;
            XmlWriterSettings o_XmlWriterSettings = null;
            XsltArgumentList xsltarg_List = null;
            xsltarg_List = new XsltArgumentList();
            if (strAllocationsColor != null)
                xsltarg_List.AddParam("ALLOCATIONCOLOR", "", strAllocationsColor);
            if (strUnavailColor != null)
                xsltarg_List.AddParam("UNAVAILABLECOLOR", "", strUnavailColor);

            // The path is the solution's XSLT folder, a backslash, the name and ".xslt". For
            // example, strXSLTName "ResourceGantt" gives folder\ResourceGantt.xslt.
            transform = ALCommon.GetXslCompiledTransformObject(string.Concat(ALSolutionCommon.GetXSLTPath(TenantName, SolutionName), "\\", strXSLTName, ".xslt"));

            o_XmlWriterSettings = new XmlWriterSettings();
            // Leaving out the declaration and indenting only shape the text form; the caller then
            // extracts the Points content from it.
            o_XmlWriterSettings.OmitXmlDeclaration = true;
            o_XmlWriterSettings.Indent = true;

            sbuilder_OutPut = new StringBuilder(null);

            // SearchResult must be well-formed XML. A read-only XPathDocument is enough because
            // the transform does not edit its input.
            x_Doc = new XPathDocument(new StringReader(SearchResult));
            x_Nav = x_Doc.CreateNavigator();

            x_XmlWriter = XmlWriter.Create(sbuilder_OutPut, o_XmlWriterSettings);

            // The output goes through the writer into sbuilder_OutPut, which the next line turns
            // into the ref string.
            transform.Transform(x_Nav, xsltarg_List, x_XmlWriter);

            strTransformedXML = sbuilder_OutPut.ToString();
        }

        #endregion
    }
}
