/*
 * Looks up what a user has saved for one dashboard channel. It queries OBJECTPERSONALIZATION
 * records filtered by user and channel, and returns the result collection's XML. It returns null
 * whenever nothing usable comes back.
 */
using System;
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines.DashboardEngine
{
    /// <summary>
    /// The dashboard engine's channel personalization: what a user saved for a channel
    /// (OBJECTPERSONALIZATION records with USERID and CHANNELID), read through the search engine.
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// The user ID serves twice: as the session user and as the USERID filter value.
        /// </summary>
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public Channel(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The user's personalization of the channel as an OBJECTPERSONALIZATIONCOLLECTION, or null when
        /// there is none.
        /// </summary>
        public string RetrieveChannelUserPersonalizationDetails(string ChannelID)
        {
            StringBuilder XML = new StringBuilder();
            string SearchOutput = null;
            string Message;
            XmlDocument SearchOutputDoc;

            // Because {2} is reused in the USERID filter, the search can only return the calling
            // user's own personalization.
            XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>OBJECTPERSONALIZATION</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'/>
                        <TARGETENTITY>
                             <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>USERID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                                <FILTER>
                                    <FILTERID>2</FILTERID>
                                    <EXPRESSION>CHANNELID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                        </TARGETENTITY>
                  </SEARCH>", Escape(m_Language), Escape(m_TenantName), m_UserID, Escape(ChannelID));

            Message = new WelbezaSearch().GetHierarchialData(XML.ToString(), ref SearchOutput);
            // A search error and empty output both give null, the same answer as "nothing saved",
            // so callers can't tell a failure from no data.
            if (!String.IsNullOrEmpty(Message) || String.IsNullOrEmpty(SearchOutput))
                return null;

            SearchOutputDoc = new XmlDocument();
            SearchOutputDoc.LoadXml(SearchOutput);
            // The check only needs one record. The whole collection element is returned, so
            // several matching records all come back together.
            if (SearchOutputDoc.SelectSingleNode("OBJECTPERSONALIZATIONCOLLECTION/OBJECTPERSONALIZATION") == null)
                return null;
            return SearchOutputDoc.DocumentElement.OuterXml;
        }

        private static string Escape(string Value)
        {
            // Null becomes an empty string before escaping.
            return System.Security.SecurityElement.Escape(Value ?? "");
        }
    }
}
