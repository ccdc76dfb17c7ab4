/*
 * Reads the cross-domain section from the application configuration and turns its AllowAccess
 * Domain values into a regular expression that referrer hosts are matched against. The
 * configuration system calls Create when the section is first requested, and Create stores the
 * section node and the escaped domain list in static fields. GetAllowDomainRegulareExpression
 * triggers that load on first use, wraps the list in anchors and returns the cached string on
 * later calls.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Text.RegularExpressions;

namespace BRALAVEL.Solutions.Pages
{
    /// <summary>
    /// 
    /// This is the configuration section handler for reading Cross Domain configurations
    /// Hierarchy
    ///     <?xml version="1.0" encoding="utf-8" ?>
    ///     <configuration>
    ///        <configSections> 
    ///             <sectionGroup name="SASMMOMCrossDomainConfig">  [SASMMOM - is application specific identifier Group]
    ///                 <section name="CrossDomainPolicy" type="BRALAVEL.Solutions.Pages.CrossDomainConfig" />
    ///             </sectionGroup>
    ///        </configSections>
    ///        --
    ///        --
    ///        <SASMMOMCrossDomainConfig>
    ///            <CrossDomainPolicy>
    ///                 <AllowAccess Domain="*" /> 
    ///            </CrossDomainPolicy>
    ///        </SASMMOMCrossDomainConfig>
    ///    </configuration> 
    /// 
    /// </summary>
    public class CrossDomainConfig : IConfigurationSectionHandler
    {
        #region GlobalVariables

        /// <summary>
        /// Null until the section is processed; an empty string stands for the "*" wildcard;
        /// otherwise it holds escaped domains joined by "|".
        /// </summary>
        private static string AllowedHostPattern;
        /// <summary>
        /// Stays null when the section is absent, which GetAllowDomainRegulareExpression reads as
        /// no policy.
        /// </summary>
        private static XmlNode CrossDomainPolicyNode;

        #endregion

        #region Constructors

        public CrossDomainConfig()
        {

        }

        #endregion

        #region Implementation

        /// <summary>
        /// This will Create 'CrossDomainPolicy'
        /// </summary>
        /// <param name="parent">Parent object</param>
        /// <param name="configContext">Configuration xml node info</param>
        /// <param name="section">Xml Section</param>
        /// <returns></returns>
       
        public object Create(object parent, object configContext, XmlNode section)
        {
            string TmpAccessDomain;

            // A null section does not clear a node stored by an earlier call.
            if (section != null)
            {
                CrossDomainPolicyNode = section;
            }
            
            if (CrossDomainPolicyNode != null)
            {
                XmlNodeList nodeList;

                nodeList = CrossDomainPolicyNode.SelectNodes("AllowAccess");


                foreach (XmlNode node in nodeList)
                {
                    // Each AllowAccess element must carry a Domain attribute; the value is trimmed
                    // before the wildcard test.
                    TmpAccessDomain = node.Attributes["Domain"].Value.Trim();
                    if (TmpAccessDomain == "*")
                    {
                        // A "*" anywhere discards the domains gathered so far and stops the loop,
                        // and the empty pattern later matches every host.
                        AllowedHostPattern = "";
                        break;
                    }
                    else
                    {

                        // Escaping makes dots literal, so "a.com" and "b.org" become
                        // "a\.com|b\.org", appended to whatever the static field already holds.
                        if (AllowedHostPattern == null)
                            AllowedHostPattern = Regex.Escape(TmpAccessDomain);
                        else
                            AllowedHostPattern += "|" + Regex.Escape(TmpAccessDomain);                           

                    }
                }
                
            }
            return CrossDomainPolicyNode;
        }

        /// <summary>
        /// This will build regular expression to filter allowed domain
        /// When no cross domain policy is configured, the pattern only matches the word NULL,
        /// so no domain other than the current domain is allowed.
        /// </summary>
        /// <returns>Return regular expression match pattern to filter allowed domains</returns>
        public static string GetAllowDomainRegulareExpression()
        {
            if (AllowedHostPattern == null)
            {
                // Called only for its side effect of running Create; the returned object is
                // ignored.
                ConfigurationManager.GetSection(@"SASMMOMCrossDomainConfig/CrossDomainPolicy");

                if (CrossDomainPolicyNode == null)
                {
                    AllowedHostPattern = "NULL";
                }
                if (AllowedHostPattern != "")
                    AllowedHostPattern = @"(^|\.)(" + AllowedHostPattern + @")$";
            }
            return AllowedHostPattern;
        }

        #endregion
    }
}
