// Stands in for the GetNextIDInSeries method of the product's infrastructure web service (ALServices/SolreVo.asmx):
// the next number of a named number series (commitments, invoices, copied estimates and work items) of the
// caller's tenant. The series are SERIES records of the tenant's entity store (framework EntityStore): NAME,
// PREFIX (optional), LASTID; a series that is not there yet starts at 1.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.StandInServices
{
    public partial class InfrastructureService
    {
        public ALServiceHeader SeriesHeader;

        [WebMethod]
        [SoapHeader("SeriesHeader")]
        public string GetNextIDInSeries(string SeriesName, ref string NextID)
        {
            if (SeriesHeader == null || string.IsNullOrEmpty(SeriesHeader.TenantName))
                return "The request carries no tenant.";
            if (string.IsNullOrEmpty(SeriesName))
                return "No series name was given.";
            NextID = NextInSeries(SeriesHeader.TenantName, SeriesName);
            return "";
        }

        // Moves the series on and gives its next number (PREFIX and LASTID); the planner stand-in numbers its copies with it.
        internal static string NextInSeries(string TenantName, string SeriesName)
        {
            EntityStore store = new EntityStore(TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument series = store.Load("SERIES");
                XmlElement record = null;
                foreach (XmlElement candidate in series.DocumentElement.SelectNodes("SERIES"))
                {
                    XmlNode name = candidate.SelectSingleNode("NAME");
                    if (name != null && name.InnerText == SeriesName)
                        record = candidate;
                }
                if (record == null)
                {
                    record = series.CreateElement("SERIES");
                    record.AppendChild(series.CreateElement("SERIESID")).InnerText = store.NewID("SERIES", series);
                    record.AppendChild(series.CreateElement("NAME")).InnerText = SeriesName;
                    record.AppendChild(series.CreateElement("LASTID")).InnerText = "0";
                    series.DocumentElement.AppendChild(record);
                }
                XmlNode last = record.SelectSingleNode("LASTID") ?? record.AppendChild(series.CreateElement("LASTID"));
                long lastID;
                long.TryParse(last.InnerText, out lastID);
                last.InnerText = (lastID + 1).ToString();
                XmlNode prefix = record.SelectSingleNode("PREFIX");
                store.Save("SERIES", series);
                return (prefix == null ? "" : prefix.InnerText) + last.InnerText;
            }
        }
    }
}
