/*
 * Echoes the posted form field t1 back into the Echo control, HTML-encoded, and writes an empty
 * string when the field is absent.
 */
using System;
using System.Web.UI;

namespace BRALAVEL.Solutions.Pages.Site
{
    public partial class DefaultPage : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Echo.Text = Server.HtmlEncode(Request.Form["t1"] ?? "");
        }
    }
}
