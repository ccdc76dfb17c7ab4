/*
 * Reads one configuration value of a tenant. It builds a search request for CONFIGURATION records
 * that filters on category and name and selects only CONFIGVALUE. It runs the request through
 * WelbezaSearch and takes the first value found, optionally decrypting it. Errors come back as a
 * message string rather than an exception, except for search output that isn't XML.
 */
using System;
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// Reads configuration values (CONFIGURATION records: CONFIGCATEGORY, CONFIGNAME, CONFIGVALUE) of the
    /// tenant through the search engine.
    /// </summary>
    public class ALConfiguration
    {
        /// <summary>
        /// The identity given to the constructor is written into the SESSIONINFO of every search
        /// this instance runs.
        /// </summary>
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public ALConfiguration(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// Gives the CONFIGVALUE of the configuration ConfigName in ConfigCategory (null when there is
        /// none), decrypted when IsEncryptedValue. Returns an error message, null when the read worked.
        /// </summary>
        public string ReadConfiguration(ref string ConfigCategory, ref string ConfigName, bool IsEncryptedValue, ref string ConfigValue)
        {
            // ConfigCategory and ConfigName are taken by ref but only read; the method never
            // changes them.
            StringBuilder XML = new StringBuilder();
            string SearchOutput = null;
            string Message;
            XmlDocument SearchOutputDoc;
            XmlNode ValueNode;

            // Language, tenant, category and name are escaped, so quotes, ampersands or angle
            // brackets in them can't break the request XML. UserID is numeric and goes in as is.
            XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>CONFIGURATION</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'/>
                        <TARGETENTITY>
                             <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>CONFIGCATEGORY</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                                <FILTER>
                                    <FILTERID>2</FILTERID>
                                    <EXPRESSION>CONFIGNAME</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>CONFIGVALUE</FIELDNAME>
                                    <ALIAS>CONFIGVALUE</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                        </TARGETENTITY>
                  </SEARCH>", Escape(m_Language), Escape(m_TenantName), m_UserID, Escape(ConfigCategory), Escape(ConfigName));

            // ConfigValue is cleared first, so it is null after an error return and when no record
            // matches.
            ConfigValue = null;
            Message = new WelbezaSearch().GetHierarchialData(XML.ToString(), ref SearchOutput);
            if (!String.IsNullOrEmpty(Message))
                return Message;

            SearchOutputDoc = new XmlDocument();
            SearchOutputDoc.LoadXml(SearchOutput);
            // Only the first matching record counts; further matches are ignored.
            ValueNode = SearchOutputDoc.SelectSingleNode("CONFIGURATIONCOLLECTION/CONFIGURATION/CONFIGVALUE");
            if (ValueNode != null)
            {
                ConfigValue = ValueNode.InnerText;
                // An empty value is returned as is, without calling Decrypt.
                if (IsEncryptedValue && !String.IsNullOrEmpty(ConfigValue))
                    ConfigValue = Welbeza.ALCommon.Decrypt(ConfigValue);
            }
            // Null also means success when nothing was found; callers tell the two apart by
            // ConfigValue being null.
            return null;
        }

        private static string Escape(string Value)
        {
            // Null is treated as an empty string, so the formatted request never holds the literal
            // null.
            return System.Security.SecurityElement.Escape(Value ?? "");
        }
    }
}
