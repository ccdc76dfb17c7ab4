using System;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    /// <summary>
    /// Named hierarchies: their values are NAMEDHIERARCHY records of the tenant's entity store,
    /// each with NAMEDHIERARCHYID, NAME, DISPLAYTEXTID (its resource key, may be empty), HIERARCHYNAME (the
    /// hierarchy it belongs to), PARENTID (empty on the first level) and ISOBSOLETE.
    /// </summary>
    public partial class NHFacade : BaseFacade
    {
        public NHFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Values of the hierarchy NamedHierarchyName as
        /// ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE/{NAMEDHIERARCHYID,NAME,DISPLAYTEXTID,PARENTID}.
        /// Obsolete values only when IsObsoleteRequired; first-level values only when IsOnlyFirstLevel.
        /// </summary>
        public string GetNamedHierarchyValues(string NamedHierarchyName, bool IsObsoleteRequired, bool IsOnlyFirstLevel, ref string NamedHierarchyValuesXML)
        {
            XmlDocument Values = new EntityStore(TenantName).Load("NAMEDHIERARCHY");
            XmlDocument Output = new XmlDocument();
            XmlElement Collection = null;

            Output.LoadXml("<ROOT><NAMEDHIERARCHYVALUECOLLECTION/></ROOT>");
            Collection = (XmlElement)Output.DocumentElement.FirstChild;
            foreach (XmlNode Value in Values.DocumentElement.SelectNodes("NAMEDHIERARCHY"))
            {
                string Hierarchy = FieldText(Value, "HIERARCHYNAME");
                string ParentID = FieldText(Value, "PARENTID");
                string Obsolete = FieldText(Value, "ISOBSOLETE").ToUpper();
                if (Hierarchy != NamedHierarchyName
                    || (!IsObsoleteRequired && (Obsolete == "TRUE" || Obsolete == "1"))
                    || (IsOnlyFirstLevel && ParentID.Length > 0))
                {
                    continue;
                }
                XmlElement Item = Output.CreateElement("NAMEDHIERARCHYVALUE");
                AppendField(Item, "NAMEDHIERARCHYID", FieldText(Value, "NAMEDHIERARCHYID"));
                AppendField(Item, "NAME", FieldText(Value, "NAME"));
                AppendField(Item, "DISPLAYTEXTID", FieldText(Value, "DISPLAYTEXTID"));
                AppendField(Item, "PARENTID", ParentID);
                Collection.AppendChild(Item);
            }
            NamedHierarchyValuesXML = Output.OuterXml;
            return null;
        }

        private static string FieldText(XmlNode Record, string FieldName)
        {
            XmlNode Field = Record.SelectSingleNode(FieldName);
            return Field == null ? "" : Field.InnerText.Trim();
        }

        private static void AppendField(XmlElement Parent, string FieldName, string Value)
        {
            XmlElement Field = Parent.OwnerDocument.CreateElement(FieldName);
            Field.InnerText = Value;
            Parent.AppendChild(Field);
        }
    }
}
