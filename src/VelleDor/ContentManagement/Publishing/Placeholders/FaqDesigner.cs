/*
 * A designer for FaqControl. In the page designer it shows a small framed table of the control's
 * ID, Mode, ChannelFilter, TemplateFilter and MaxReturnCount instead of the control's output. For
 * empty-state HTML it returns the framework's standard placeholder box labelled FAQ_Control.
 */
using System.Text;
using System.Web.UI.Design;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    class FaqDesigner : ControlDesigner
    {
        protected override string GetEmptyDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml("FAQ_Control");
        }

        /// <summary>
        /// The summary shows the ID, the mode and the filters, so page designers can check the
        /// settings without opening the property grid.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            // Component is the control being designed; the cast throws if this designer is
            // attached to some other type.
            FaqControl faq = (FaqControl)Component;
            StringBuilder dt = new StringBuilder();

            // The outer table, with cellspacing 2 on a blue background, draws the frame. The inner
            // table holds one row per setting, with the value cell on white.
            dt.Append("<table border='0' cellpadding='0' cellspacing='2' bgcolor=\"#AAAAFF\"><tr><td><table border='0' cellpadding='2' cellspacing='1'><tr><td colspan='2'>");
            dt.Append("<b><small>");
            dt.Append(faq.ID);
            dt.Append("</small></b>");
            dt.Append("</td></tr><tr>");
            dt.Append("<td><small>Mode</small></td><td bgcolor='#FFFFFF'><small>");
            // Each value is appended through its ToString; a null value appends nothing, and the
            // trailing '<br>' still gives the cell content.
            dt.Append(faq.Mode);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td><small>Channels</small></td><td bgcolor='#FFFFFF'><small>");
            dt.Append(faq.ChannelFilter);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td><small>Templates</small></td><td bgcolor='#FFFFFF'><small>");
            dt.Append(faq.TemplateFilter);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td><small>Max Return</small></td><td bgcolor='#FFFFFF'><small>");
            dt.Append(faq.MaxReturnCount);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td colspan='2' bgcolor='#FFFFFF'><small>");
            dt.Append("MSIB FAQ Control");
            dt.Append("</small></td></tr><tr><td>");
            dt.Append("</td></tr></table></td></tr></table>");
            return dt.ToString();
        }
    }
}
