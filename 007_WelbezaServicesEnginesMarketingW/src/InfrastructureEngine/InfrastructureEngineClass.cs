/*
 * Hands out tenant-scoped sequential IDs and reads the tenant's configuration file.
 * GetNextIDInSeries loads the tenant's IDSERIES records under the shared EntityStore lock. It
 * finds or creates the named series, formats the current NEXTVALUE with the series prefix and
 * padding, advances the counter and saves the records before the lock is released. GetTenantXml
 * stands alone: it builds the settings path from the installation directory and returns the file
 * text. Both methods return null on success and an ERRORCOLLECTION string on failure, and fill
 * their ref argument only on success.
 */
using System.IO;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// Tenant infrastructure: the tenant's configuration XML and the per-tenant ID series. A series is an
    /// IDSERIES record of the tenant's entity store: &lt;IDSERIES&gt;&lt;IDSERIESID/&gt;&lt;NAME&gt;BriefUniqueID_Series&lt;/NAME&gt;
    /// &lt;PREFIX&gt;BR-&lt;/PREFIX&gt;&lt;DIGITS&gt;5&lt;/DIGITS&gt;&lt;NEXTVALUE&gt;1&lt;/NEXTVALUE&gt;&lt;/IDSERIES&gt;; a series used
    /// before it is configured starts at 1 with no prefix and no padding.
    /// </summary>
    public class InfrastructureEngineClass
    {
        /// <summary>
        /// The only constructor argument this class keeps; it picks the entity store that
        /// GetNextIDInSeries reads and writes.
        /// </summary>
        private string m_TenantName;

        public InfrastructureEngineClass(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>The next ID of the series, formatted as PREFIX + the value padded to DIGITS; the series moves on.</summary>
        public string GetNextIDInSeries(string SeriesName, ref string NextID)
        {
            EntityStore store = new EntityStore(m_TenantName);
            // Load, increment and Save run under one lock so two callers cannot read the same
            // NEXTVALUE and get the same ID. The lock is a static member of EntityStore, so it
            // serializes every series of every tenant in this process.
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("IDSERIES");
                XmlElement series = null;
                foreach (XmlElement record in records.DocumentElement.SelectNodes("IDSERIES"))
                {
                    XmlNode name = record.SelectSingleNode("NAME");
                    if (name != null && name.InnerText.Trim() == SeriesName)
                    {
                        series = record;
                        break;
                    }
                }
                if (series == null)
                {
                    series = records.CreateElement("IDSERIES");
                    series.InnerXml = "<IDSERIESID>" + store.NewID("IDSERIES", records) + "</IDSERIESID><NAME>" + System.Security.SecurityElement.Escape(SeriesName)
                                      + "</NAME><PREFIX/><DIGITS>0</DIGITS><NEXTVALUE>1</NEXTVALUE>";
                    records.DocumentElement.AppendChild(series);
                }
                XmlNode nextValue = series.SelectSingleNode("NEXTVALUE");
                long value;
                int digits;
                if (nextValue == null || !long.TryParse(nextValue.InnerText.Trim(), out value))
                {
                    return "<ERRORCOLLECTION><ERROR><ERRORCODE>INFRASTRUCTUREENGINE_IDSERIES_INVALID</ERRORCODE><MESSAGE>" + System.Security.SecurityElement.Escape(SeriesName) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
                }
                XmlNode prefix = series.SelectSingleNode("PREFIX");
                XmlNode digitsNode = series.SelectSingleNode("DIGITS");
                int.TryParse(digitsNode == null ? "0" : digitsNode.InnerText.Trim(), out digits);
                // Example: PREFIX BR-, DIGITS 5 and NEXTVALUE 1 give BR-00001 and store 2. PadLeft
                // never truncates, so 123456 with DIGITS 5 stays 123456, and an unparsable DIGITS
                // leaves 0, which means no padding.
                NextID = (prefix == null ? "" : prefix.InnerText) + value.ToString().PadLeft(digits, '0');
                nextValue.InnerText = (value + 1).ToString();
                store.Save("IDSERIES", records);
            }
            return null;
        }

        /// <summary>The tenant's configuration XML (&lt;install&gt;&lt;Tenant&gt;\Configuration\XML\TenantSettings.xml, root CONFIGURATION).</summary>
        public static string GetTenantXml(string TenantName, ref string TenantXML)
        {
            string path = Welbeza.ALCommon.GetInstallationDir() + TenantName + "\\Configuration\\XML\\" + Welbeza.ALCommon.TenantSettingsFileName;
            if (!File.Exists(path))
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>INFRASTRUCTUREENGINE_TENANTXML_NOT_FOUND</ERRORCODE><MESSAGE>" + System.Security.SecurityElement.Escape(TenantName) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            TenantXML = File.ReadAllText(path);
            return null;
        }
    }
}
