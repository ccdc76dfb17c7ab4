/*
 * Builds the email-mode entry URL for the ResourcePlanner solution as one string. The inner page
 * address and an encrypted SolutionName parameter go into a query string, which is encrypted again
 * and passed as the only Param of the tenant's default.aspx.
 */
#region System

using System;

#endregion

#region Welbeza

using Welbeza.Services.Engines.DirectoryEngine;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region URL's

        private string GetEmailScreenURLResourceManagement()
        {
            string sMode = null;
            string strProtocol = null;
            string strServer = null;
            System.Text.StringBuilder sbOutput=null;
            System.Text.StringBuilder sbURLParams=null;
            System.Text.StringBuilder sbSolutionPath=null;
            System.Text.StringBuilder sbURL=null;
            string strSolutionName=null;
            
            try
            {
                sMode = "EMAIL";
                strProtocol = ALCommon.GetCommunicationProtocol();
                strServer   = ALCommon.GetInternetAddress();
                strSolutionName = "ResourcePlanner";

                sbSolutionPath = new System.Text.StringBuilder();
                // Protocol and server are joined with no separator, so any "://" must come from
                // the protocol value; for tenant T the path ends
                // "/T/ResourcePlanner/ASPX/ResourcePlanner_DefaultPage.aspx".
                sbSolutionPath.AppendFormat("{0}{1}/{2}/{3}/ASPX/ResourcePlanner_DefaultPage.aspx",
                                                                     strProtocol, strServer, base.TenantName, strSolutionName);

                sbURLParams = new System.Text.StringBuilder();
                sbURLParams.AppendFormat("SolutionName={0}", strSolutionName);
                
                sbOutput = new System.Text.StringBuilder();
                // The page path goes in unencrypted, while the inner Param carries only the
                // encrypted "SolutionName=ResourcePlanner".
                sbOutput.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", base.Language, sMode, sbSolutionPath,
                                                ALCommon.Encrypt(sbURLParams.ToString()));

                sbURL = new System.Text.StringBuilder();
                sbURL.AppendFormat("{0}{1}/{2}/default.aspx?Param={3}", strProtocol, strServer, 
                                                base.TenantName, ALCommon.Encrypt(sbOutput.ToString()));

                // Runs over the whole URL, so any ampersand the encryption produces also becomes
                // %26.
                sbURL = sbURL.Replace("&", "%26");
                return sbURL.ToString();
            }
            catch (System.Exception Ex)
            {
                throw Ex;
            }
        }

        #endregion
    }
}
