using System;
using System.Web;
using System.Web.UI;
using EASCommonFunctions = Welbeza.ALCommon;
using InfrastructureService = Welbeza.WebServices.SolreVo.InfrastructureService;
using ALServiceHeader = Welbeza.WebServices.SolreVo.ALServiceHeader;
using System.Text;
using Welbeza.Solutions.Pages;

namespace Welbeza.Solutions
{
    /// <summary>
    /// Represents the Common functions to be used throughout Solutions
    /// </summary>             
    public class ALSolutionCommonExtension
   
    {
        /// <summary>
        /// To verify whether this feature is enabled or not.
        /// The value retrieved from the tenant settings is kept in the session, so it is
        /// only looked up again once the session has been discarded (e.g. at the next login).
        /// </summary>
        /// <param name="CurrentPage"> Current Page Object Reference. </param>
        /// <param name="SessionID"> Current session id </param>
        /// <param name="UserID"> Current User id </param>
        /// <param name="TenantName"> Current tenant name </param>
        /// <param name="Language"> Current user language </param>
        /// <returns> Returns true if auditing is enabled else false.</returns>
        public static bool IsAuditingEnabled(Page CurrentPage, string SessionID, string UserID, string TenantName, string Language)
        {
            string strFlag;
            string InfraServiceURL;
            InfrastructureService InfraServiceObj = null;
            ALServiceHeader ALHeaderObj = null;

            try
            {
                // A cached "FALSE" or any other non-"TRUE" value skips the lookup and falls
                // through to the final return false, so only a missing entry triggers a service
                // call.
                if (CurrentPage.Session["AUDITSENABLED"] != null)
                {
                    if (CurrentPage.Session["AUDITSENABLED"].ToString() == "TRUE")
                        return true;
                }
                else
                {
                    ALHeaderObj = new ALServiceHeader();
                    // Convert.ToUInt64 throws on a non-numeric, negative or overflowing id; the
                    // catch below turns that into false without caching anything, so the lookup is
                    // tried again on the next call.
                    ALHeaderObj.SessionID = Convert.ToUInt64(SessionID);
                    ALHeaderObj.UserID = Convert.ToUInt64(UserID);
                    ALHeaderObj.Language = Language;
                    ALHeaderObj.TenantName = TenantName;

                    InfraServiceURL = EASCommonFunctions.GetWebServiceURL("SolreVo");
                    // With no configured service URL the result is false but nothing is cached, so
                    // every call retries the lookup.
                    if (InfraServiceURL != null && InfraServiceURL != "")
                    {
                        InfraServiceObj = new InfrastructureService();
                        InfraServiceObj.Url = InfraServiceURL;
                        InfraServiceObj.ALServiceHeaderValue = ALHeaderObj;

                        InfraServiceObj.GetTenantSetting(TenantName, "AUDITSSETTINGS/AUDITSENABLED", out strFlag);

                        // An empty or missing setting also returns false uncached; only a
                        // non-empty reply is stored in the session.
                        if (!string.IsNullOrEmpty(strFlag))
                        {
                            // The comparison is case-sensitive: "true" or "True" is cached as
                            // "FALSE".
                            if (strFlag == "TRUE")
                            {
                                CurrentPage.Session["AUDITSENABLED"] = "TRUE";
                                return true;
                            }
                            else
                            {
                                CurrentPage.Session["AUDITSENABLED"] = "FALSE";
                                return false;
                            }
                        }
                        
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure, including a service error, reads as auditing disabled rather than
                // blocking the page.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Dumps the exception information and, if requested, redirects to the error page.
        /// It looks whether to take care about the ajax postback or general post back:
        /// in case of postback on an ajax page, the redirection is done through the ajax support at the client side,
        /// whereas otherwise it will use Response.Redirect to load the complete page afresh at the client side.
        /// </summary>
        /// <param name="objExcep"> Exception onject providing the reference to the occured error </param>
        /// <param name="AdditionalData"> Any extra addition data which can be helpfull in analysing the error </param>
        /// <param name="ErrorMessage"> Display message for error page </param>
        /// <param name="RedirectToError"> True = user will be redirectedto error page automatically </param>
        /// <param name="RedirectionURL"> URL for error page </param>
        /// <param name="AdditionalParametersForRedirection"> If any additional details are required to be passed for belpfulness in sorting the error </param>
        public static void DumpExceptionAndRedirectToErrorPage(Exception objExcep, string AdditionalData, string ErrorMessage, bool RedirectToError, string RedirectionURL, string AdditionalParametersForRedirection, string BackURL)
        {
            StringBuilder SBTempVariable = null;
            StringBuilder TempQSParams = null;
            ulong ulErrorID = 0;
           
            ALParam ALParameters = null;
            ALAjaxPage CurrPageObj = null;
            System.Web.UI.Page CurrPageObjAsPage = null;
            ALSolutionCommon objALCommon = new ALSolutionCommon();
                 
            try
            {
                // Leaves a fresh, uninitialised ALParam when there is no current HttpContext, so
                // the query string is built from whatever defaults it holds.
                getStandardParameters(ref ALParameters);
                objALCommon.httpContext = HttpContext.Current;
                CurrPageObj = HttpContext.Current.CurrentHandler as ALAjaxPage;
                // Both casts read the same handler; CurrPageObj is null for pages that are not
                // ALAjaxPage, which selects the plain redirect below.
                CurrPageObjAsPage = HttpContext.Current.CurrentHandler as System.Web.UI.Page;
                // The exception is logged before any redirect, so the error id is always available
                // to the error page; a null TargetSite or a handler that is not a Page throws here
                // and is not caught.
                ulErrorID = ALSolutionCommon.DumpExceptionInfo(CurrPageObjAsPage, CurrPageObjAsPage.Request.FilePath, objExcep.TargetSite.Name, objExcep, AdditionalData, ErrorMessage);
                if (RedirectToError == true)
                {
                    SBTempVariable = new StringBuilder(25);
                    TempQSParams = new StringBuilder(50);

                    if (BackURL == null)
                        BackURL = "";         

                    if (string.IsNullOrEmpty(RedirectionURL))
                    {
                        SBTempVariable.AppendFormat("/{0}/Common/ASPX/ShowError.aspx?", ALParameters.TenantName);
                        // AdditionalParametersForRedirection is inserted as given, so it must
                        // begin with its own "&" separator, e.g. "&Item=5" gives
                        // "...Language=en&Item=5&Backurl=...".
                        TempQSParams.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&Language={3}{4}&Backurl={5}&ErrorID={6}",
                            ALParameters.SessionID, ALParameters.UserID, ALParameters.TenantName, ALParameters.Language, AdditionalParametersForRedirection, BackURL.Replace("&", "%26"), ulErrorID);
                    }
                    else
                    {
                        SBTempVariable.AppendFormat("{0}?", RedirectionURL);
                        TempQSParams.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&Language={3}{4}&Backurl={5}&ErrorID={6}",
                            ALParameters.SessionID, ALParameters.UserID, ALParameters.TenantName, ALParameters.Language, AdditionalParametersForRedirection, BackURL.Replace("&", "%26"), ulErrorID);
                    }

                    // Finally encrypting the generated URL for displaying the proper error message
                    SBTempVariable.AppendFormat("Param={0}", objALCommon.EncryptURL(TempQSParams.ToString()));

                    // AJAXPOSTBACK SUPPORT
                    // This is added to proper cross browser auto redirection because of the ajax usage support as AJAX's asynchronous
                    // behaviour doesn't recognised the simple Response.Redirect, need to register tranfer call at client side to avoid it
                    if (!CurrPageObjAsPage.IsPostBack)
                    {
                        CurrPageObjAsPage.Response.Redirect(SBTempVariable.ToString());
                    }
                    else
                    {
                        // On a postback from an ALAjaxPage the request may be asynchronous, so the
                        // redirect is registered for the client instead of using
                        // Response.Redirect.
                        if (CurrPageObj != null)
                        {
                            CurrPageObj.Ajax.Redirect(CurrPageObjAsPage, SBTempVariable.ToString());
                        }
                        else
                        {
                            CurrPageObjAsPage.Response.Redirect(SBTempVariable.ToString());
                        }
                    }

                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                return;
            }
        }


        private static void getStandardParameters(ref ALParam ALParamObj)
        {
            ALSolutionCommon objALCommon = new ALSolutionCommon();
            ALParamObj = new ALParam();
            if (HttpContext.Current != null)
            {
                objALCommon.httpContext = HttpContext.Current;
                objALCommon.InitALParam(ref ALParamObj);
            }
        }
    }
}
