using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// HTML of multi-select value lists.
    /// </summary>
    public static class MultiSelectCommon
    {
        /// <summary>
        /// A table of check boxes, one row per item (value in the box, text in its label), with ids
        /// ListID_0, ListID_1, ... The boxes are ticked when Checked is true.
        /// </summary>
        public static string PrepareCheckBoxListHTML(ListItem[] Items, string ListID, string CssClass, bool Checked)
        {
            StringBuilder Html = new StringBuilder();
            Html.AppendFormat("<table id=\"{0}\"{1} border=\"0\">", HttpUtility.HtmlAttributeEncode(ListID),
                string.IsNullOrEmpty(CssClass) ? "" : " class=\"" + HttpUtility.HtmlAttributeEncode(CssClass) + "\"");
            if (Items != null)
            {
                for (int Index = 0; Index < Items.Length; Index++)
                {
                    string BoxID = ListID + "_" + Index;
                    Html.AppendFormat("<tr><td><input id=\"{0}\" type=\"checkbox\" name=\"{0}\" value=\"{1}\"{2} /><label for=\"{0}\">{3}</label></td></tr>",
                        HttpUtility.HtmlAttributeEncode(BoxID), HttpUtility.HtmlAttributeEncode(Items[Index].Value),
                        Checked ? " checked=\"checked\"" : "", HttpUtility.HtmlEncode(Items[Index].Text));
                }
            }
            return Html.Append("</table>").ToString();
        }
    }
}
