// Stand-in for the data transfer engine (configured copies of field values from one object to others).
// Its configurations are DATATRANSFERCONFIGURATION records of the tenant's entity store:
//   <DATATRANSFERCONFIGURATION><DATATRANSFERCONFIGURATIONID/><NAME/><SOURCEOBJECT>BRIEF</SOURCEOBJECT>
//     <DESTINATIONOBJECT>WORKFLOWPROCESS</DESTINATIONOBJECT>
//     <FIELDMAP><SOURCE>field</SOURCE><DESTINATION>field</DESTINATION></FIELDMAP>...</DATATRANSFERCONFIGURATION>
// With no configuration of the name there is nothing to transfer.
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines
{
    public class DataTransfer
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;
        private Dictionary<string, string> m_SourceFilters = new Dictionary<string, string>();
        private Dictionary<string, string> m_DestinationFilters = new Dictionary<string, string>();

        public DataTransfer(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            ulong.TryParse(UserID, out m_UserID);
            m_Language = Language;
            m_TenantName = TenantName;
        }

        public string ConfigurationName { get; set; }

        private XmlElement GetConfiguration()
        {
            foreach (XmlElement configuration in new EntityStore(m_TenantName).Load("DATATRANSFERCONFIGURATION").DocumentElement.SelectNodes("DATATRANSFERCONFIGURATION"))
            {
                XmlNode name = configuration.SelectSingleNode("NAME");
                if (name != null && name.InnerText.Trim() == ConfigurationName)
                {
                    return configuration;
                }
            }
            return null;
        }

        public bool IsConfigurationExist()
        {
            return GetConfiguration() != null;
        }

        public void AddSourceFilter(string FilterName, string FilterXML)
        {
            m_SourceFilters[FilterName] = FilterXML;
        }

        public void AddDestinationFilter(string FilterName, string FilterXML)
        {
            m_DestinationFilters[FilterName] = FilterXML;
        }

        /// <summary>
        /// The destination records that the destination filters select, each with the mapped fields set to the
        /// values of the first source record that the source filters select: &lt;DESTINATIONOBJECTCOLLECTION&gt;&lt;DESTINATIONOBJECT&gt;...
        /// </summary>
        public string GetTransferredDataXML(string Mode, out string TransferredDataXML)
        {
            TransferredDataXML = null;
            XmlElement configuration = GetConfiguration();
            if (configuration == null)
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>DATATRANSFER_CONFIGURATION_NOT_FOUND</ERRORCODE><MESSAGE>" + System.Security.SecurityElement.Escape(ConfigurationName) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            string sourceObject = configuration.SelectSingleNode("SOURCEOBJECT").InnerText.Trim();
            string destinationObject = configuration.SelectSingleNode("DESTINATIONOBJECT").InnerText.Trim();
            XmlNodeList fieldMaps = configuration.SelectNodes("FIELDMAP");

            StringBuilder sourceSelect = new StringBuilder();
            foreach (XmlNode map in fieldMaps)
            {
                string field = map.SelectSingleNode("SOURCE").InnerText.Trim();
                sourceSelect.Append("<EXPRESSION><FIELDNAME>" + field + "</FIELDNAME><ALIAS>" + field + "</ALIAS></EXPRESSION>");
            }
            XmlDocument sources = Search(sourceObject, sourceSelect.ToString(), m_SourceFilters.Values, out string error);
            if (error != null)
            {
                return error;
            }
            XmlDocument destinations = Search(destinationObject, "<EXPRESSION><FIELDNAME>" + destinationObject + "ID</FIELDNAME><ALIAS>" + destinationObject + "ID</ALIAS></EXPRESSION>",
                                              m_DestinationFilters.Values, out error);
            if (error != null)
            {
                return error;
            }
            XmlNode source = sources.DocumentElement.SelectSingleNode(sourceObject);
            StringBuilder result = new StringBuilder("<" + destinationObject + "COLLECTION>");
            if (source != null)
            {
                foreach (XmlNode destination in destinations.DocumentElement.SelectNodes(destinationObject))
                {
                    result.Append("<" + destinationObject + ">" + destination.SelectSingleNode(destinationObject + "ID").OuterXml);
                    foreach (XmlNode map in fieldMaps)
                    {
                        XmlNode value = source.SelectSingleNode(map.SelectSingleNode("SOURCE").InnerText.Trim());
                        string field = map.SelectSingleNode("DESTINATION").InnerText.Trim();
                        result.Append("<" + field + ">" + (value == null ? "" : value.InnerXml) + "</" + field + ">");
                    }
                    result.Append("</" + destinationObject + ">");
                }
            }
            TransferredDataXML = result.Append("</" + destinationObject + "COLLECTION>").ToString();
            return null;
        }

        private XmlDocument Search(string TargetObject, string SelectList, IEnumerable<string> Filters, out string Error)
        {
            StringBuilder search = new StringBuilder("<SEARCH><TARGETOBJECT>" + TargetObject + "</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY><SELECTLIST>" + SelectList + "</SELECTLIST>");
            foreach (string filter in Filters)
            {
                search.Append(filter);
            }
            search.Append("</TARGETENTITY></SEARCH>");
            string resultXML = null;
            Error = new OMInterface(m_UserID, m_Language, m_TenantName).GetHierarchialData(search.ToString(), ref resultXML);
            XmlDocument result = new XmlDocument();
            if (Error == null)
            {
                result.LoadXml(resultXML);
            }
            return result;
        }
    }
}
