/*
 * Renders a WebControl as an anchor whose href calls the page's __doPostBack script with this
 * control's UniqueID, so a click posts the page back. The text goes HTML-encoded inside a span,
 * and that span gets SmallButtonBackgroundCss only for the SmallButton type.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The product's link button: an anchor that posts the page back, with its text in a span
    /// carrying the button's background class.
    /// </summary>
    public class ALButton : WebControl
    {
        public enum ALButtonType
        {
            SmallButton
        }

        public string Text;
        public ALButtonType UIType;
        public string ButtonToolTip;
        public string SmallButtonBackgroundCss;

        public ALButton()
            : base(HtmlTextWriterTag.A)
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The value is written unencoded (false) so the script's quotes and parentheses stay
            // intact, and the postback argument is always empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:__doPostBack('" + UniqueID + "','')", false);
            if (!string.IsNullOrEmpty(ButtonToolTip))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ButtonToolTip);
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (UIType == ALButtonType.SmallButton && !string.IsNullOrEmpty(SmallButtonBackgroundCss))
            {
                // RenderContents runs after the anchor's begin tag is written, so this queued
                // class attaches to the span below.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, SmallButtonBackgroundCss);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            // A null Text renders an empty span.
            writer.WriteEncodedText(Text ?? "");
            writer.RenderEndTag();
        }
    }
}
