using System.IO;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The predefined search control of the list pages: XMLDataSource is its setup
    /// (//PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter/FilterValueList/FilterValue), as XML text
    /// or a file path; OutPutXML is the user's selection posted back, &lt;PredefinedSearch&gt;&lt;Filter .../&gt;...&lt;/PredefinedSearch&gt;.
    /// </summary>
    public class PredefinedSearch : WebControl
    {
        public string XMLDataSource { get; set; }

        public string OutPutXML { get; set; }

        /// <summary>
        /// The selection the setup itself holds: every filter with only its FilterValues marked IsSelected='TRUE'.
        /// </summary>
        public string GetOutPutXML()
        {
            XmlDocument setup = new XmlDocument();
            XmlDocument output = new XmlDocument();
            string source = XMLDataSource ?? "";
            if (source.TrimStart().StartsWith("<"))
            {
                setup.LoadXml(source);
            }
            else
            {
                setup.Load(source);
            }
            XmlElement root = (XmlElement)output.AppendChild(output.CreateElement("PredefinedSearch"));
            foreach (XmlElement filter in setup.SelectNodes("//PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter"))
            {
                XmlElement copy = (XmlElement)root.AppendChild(output.ImportNode(filter, false));
                XmlElement values = (XmlElement)copy.AppendChild(output.CreateElement("FilterValueList"));
                foreach (XmlElement value in filter.SelectNodes("FilterValueList/FilterValue[@IsSelected='TRUE']"))
                {
                    values.AppendChild(output.ImportNode(value, true));
                }
            }
            return output.OuterXml;
        }
    }
}
