// Stand-in for the named hierarchy engine (taxonomy management): the values of a named hierarchy are the
// NAMEDHIERARCHY records of the tenant's entity store (NHFacade describes them) whose HIERARCHYNAME is the hierarchy's name.
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines.TMSEngine
{
    public class NHEngine
    {
        private string m_TenantName;

        public NHEngine(ulong UserID, string Language, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The values as ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID, NAME, DISPLAYTEXTID].
        /// </summary>
        public string GetNamedHierarchyValues(string HierarchyName, bool IncludeInactive, bool IncludeChildren, ref string NamedHierarchyXML)
        {
            StringBuilder result = new StringBuilder("<ROOT><NAMEDHIERARCHYVALUECOLLECTION>");
            foreach (XmlElement value in new EntityStore(m_TenantName).Load("NAMEDHIERARCHY").DocumentElement.SelectNodes("NAMEDHIERARCHY"))
            {
                XmlNode name = value.SelectSingleNode("HIERARCHYNAME");
                if (name != null && name.InnerText.Trim() == HierarchyName)
                {
                    result.Append("<NAMEDHIERARCHYVALUE>");
                    foreach (string field in new[] { "NAMEDHIERARCHYID", "NAME", "DISPLAYTEXTID" })
                    {
                        XmlNode fieldValue = value.SelectSingleNode(field);
                        result.Append(fieldValue == null ? "<" + field + "/>" : fieldValue.OuterXml);
                    }
                    result.Append("</NAMEDHIERARCHYVALUE>");
                }
            }
            NamedHierarchyXML = result.Append("</NAMEDHIERARCHYVALUECOLLECTION></ROOT>").ToString();
            return null;
        }
    }
}
