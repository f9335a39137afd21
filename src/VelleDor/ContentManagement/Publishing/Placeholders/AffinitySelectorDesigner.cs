/*
 * Builds the HTML shown for an AffinitySelector on the designer surface. Initialize keeps a typed
 * reference to the component. GetDesignTimeHtml renders a nested table with the control's ID,
 * PresentationMode, CategoryList and MaxItems. GetEmptyDesignTimeHtml supplies a labelled
 * placeholder box instead.
 */
using System.Collections.Generic;
using System.Text;
using System.Web.UI.Design;
using System.ComponentModel;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    class AffinitySelectorDesigner : ControlDesigner
    {
        public AffinitySelector _affinitySelect;
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // base.Initialize runs first so the component is registered; the cast throws if this
            // designer is attached to any other control type.
            _affinitySelect = (AffinitySelector)component;
        }

        protected override string GetEmptyDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml("Affinity_Selector");
        }

        public override string GetDesignTimeHtml()
        {
            AffinitySelector aSelector = (AffinitySelector)Component;
            StringBuilder dt = new StringBuilder();

            dt.Append("<table border='0' cellpadding='0' cellspacing='2' bgcolor=\"#AAAAFF\"><tr><td><table border='0' cellpadding='2' cellspacing='1'><tr><td colspan='2'>");
            dt.Append("<b><small>");
            dt.Append(aSelector.ID);
            dt.Append("</small></b>");
            dt.Append("</td></tr><tr>");
            dt.Append("<td><small>Mode</small></td><td bgcolor='#FFFFFF'><small>");
            // StringBuilder.Append(object) writes the enum's name, for example "Production", not
            // its number.
            dt.Append(aSelector.PresentationMode);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td><small>Category List</small></td><td bgcolor='#FFFFFF'><small>");
            // An empty CategoryList leaves the cell holding only its line break.
            dt.Append(aSelector.CategoryList);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td><small>Max Items</small></td><td bgcolor='#FFFFFF'><small>");
            dt.Append(aSelector.MaxItems);
            dt.Append("<br></small></td></tr>");
            dt.Append("<tr><td colspan='2' bgcolor='#FFFFFF'><small>");
            dt.Append("MSIB Affinity Items");
            dt.Append("</small></td></tr><tr><td>");
            dt.Append("</td></tr></table></td></tr></table>");
            return dt.ToString();
        }

    }
}
