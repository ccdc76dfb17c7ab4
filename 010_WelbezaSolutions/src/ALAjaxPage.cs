using System.Web;
using System.Web.UI;

namespace Welbeza.Solutions.Pages
{
    /// <summary>
    /// Base page of the pages that post back asynchronously (partial rendering).
    /// </summary>
    public class ALAjaxPage : Page
    {
        private readonly AjaxSupport m_Ajax = new AjaxSupport();

        public AjaxSupport Ajax
        {
            get { return m_Ajax; }
        }
    }

    /// <summary>
    /// Ajax support of an ALAjaxPage.
    /// </summary>
    public class AjaxSupport
    {
        /// <summary>
        /// Sends the browser to Url. An asynchronous postback does not follow an HTTP redirect, so its response
        /// carries the redirect in the partial-rendering reply ("length|pageRedirect||url|"); on a full postback a
        /// client-side redirect script is registered with the page.
        /// </summary>
        public void Redirect(Page CurrentPage, string Url)
        {
            string AjaxHeader = CurrentPage.Request.Headers["X-MicrosoftAjax"];
            if (AjaxHeader != null && AjaxHeader.Contains("Delta=true"))
            {
                CurrentPage.Response.Clear();
                CurrentPage.Response.ContentType = "text/plain";
                CurrentPage.Response.Write(Url.Length + "|pageRedirect||" + Url + "|");
                CurrentPage.Response.End();
            }
            else
            {
                CurrentPage.ClientScript.RegisterStartupScript(typeof(ALAjaxPage), "ALAjaxRedirect", "window.location.href=" + HttpUtility.JavaScriptStringEncode(Url, true) + ";", true);
            }
        }
    }
}
