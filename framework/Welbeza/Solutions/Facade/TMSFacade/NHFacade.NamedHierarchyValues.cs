/*
 * Builds the flattened value lists of named hierarchies from the tenant's NAMEDHIERARCHY records,
 * and holds a shorter overload of GetNamedHierarchyValues. For each NAMEDHIERARCHY request in the
 * input, GetFlattenedNHValues gathers that hierarchy's values by ID, drops the obsolete ones
 * unless asked for, and walks each value's PARENTID chain to build its path. The output is written
 * as text, with every inserted value escaped. It relies on FieldText from the other part of
 * NHFacade.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    // Part 011's members of NHFacade.
    public partial class NHFacade
    {
        /// <summary>
        /// Passes IsOnlyFirstLevel as false, so values of every level come back.
        /// </summary>
        public string GetNamedHierarchyValues(string NamedHierarchyName, bool IsObsoleteRequired, ref string NamedHierarchyValuesXML)
        {
            return GetNamedHierarchyValues(NamedHierarchyName, IsObsoleteRequired, false, ref NamedHierarchyValuesXML);
        }

        /// <summary>
        /// Every value of the hierarchies requested in InputXML
        /// (NAMEDHIERARCHYCOLLECTION/NAMEDHIERARCHY/{ID, FETCHOBSOLETEVALUES}; ID is the HIERARCHYNAME of the
        /// values) in one flat list: NAMEDHIERARCHYCOLLECTION/NAMEDHIERARCHY[@ID]/VALUELIST/VALUE[@ID][@Path]
        /// with the value's name as text and its path from the top level, joined by '\', in Path.
        /// </summary>
        public string GetFlattenedNamedHierarchyValues(string InputXML, ref string FlattenedValuesXML)
        {
            // Passes IncludeFirstLevel as true, so top-level values are listed too.
            return GetFlattenedNHValues(InputXML, ref FlattenedValuesXML, true);
        }

        /// <summary>
        /// As GetFlattenedNamedHierarchyValues; without IncludeFirstLevel the top-level values are left out
        /// of the list (their names still start the paths below them).
        /// </summary>
        public string GetFlattenedNHValues(string InputXML, ref string FlattenedValuesXML, bool IncludeFirstLevel)
        {
            XmlDocument Input = new XmlDocument();
            XmlDocument Values = new EntityStore(TenantName).Load("NAMEDHIERARCHY");
            StringBuilder Output = new StringBuilder("<NAMEDHIERARCHYCOLLECTION>");

            Input.LoadXml(InputXML);
            foreach (XmlNode Request in Input.SelectNodes("//NAMEDHIERARCHY"))
            {
                string HierarchyName = FieldText(Request, "ID");
                // FieldText gives "" when the field is missing, so a request without
                // FETCHOBSOLETEVALUES gets no obsolete values.
                bool WithObsolete = FieldText(Request, "FETCHOBSOLETEVALUES").ToUpper() == "TRUE";
                Dictionary<string, XmlNode> ByID = new Dictionary<string, XmlNode>();
                foreach (XmlNode Value in Values.DocumentElement.SelectNodes("NAMEDHIERARCHY"))
                {
                    if (FieldText(Value, "HIERARCHYNAME") == HierarchyName)
                    {
                        // When two records share an ID, the later one replaces the earlier one.
                        ByID[FieldText(Value, "NAMEDHIERARCHYID")] = Value;
                    }
                }
                // Escaping keeps quotes and angle brackets in names from breaking the hand-built
                // XML.
                Output.AppendFormat("<NAMEDHIERARCHY ID='{0}'><VALUELIST>", SecurityElement.Escape(HierarchyName));
                foreach (XmlNode Value in ByID.Values)
                {
                    string Obsolete = FieldText(Value, "ISOBSOLETE").ToUpper();
                    if ((!WithObsolete && (Obsolete == "TRUE" || Obsolete == "1")) || (!IncludeFirstLevel && FieldText(Value, "PARENTID").Length == 0))
                    {
                        continue;
                    }
                    List<string> Path = new List<string>();
                    XmlNode Step = Value;
                    // The limit of 100 ends the walk on a PARENTID cycle, which would otherwise
                    // loop forever.
                    while (Step != null && Path.Count < 100)
                    {
                        Path.Insert(0, FieldText(Step, "NAME"));
                        string ParentID = FieldText(Step, "PARENTID");
                        // A parent that is missing from this hierarchy ends the path. For C under
                        // B under A, the path is "A\B\C".
                        Step = ParentID.Length > 0 && ByID.ContainsKey(ParentID) ? ByID[ParentID] : null;
                    }
                    Output.AppendFormat("<VALUE ID='{0}' Path='{1}'>{2}</VALUE>", SecurityElement.Escape(FieldText(Value, "NAMEDHIERARCHYID")),
                                        SecurityElement.Escape(string.Join("\\", Path)), SecurityElement.Escape(FieldText(Value, "NAME")));
                }
                Output.Append("</VALUELIST></NAMEDHIERARCHY>");
            }
            FlattenedValuesXML = Output.Append("</NAMEDHIERARCHYCOLLECTION>").ToString();
            return null;
        }
    }
}
