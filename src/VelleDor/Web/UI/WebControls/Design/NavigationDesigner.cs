/*
 * Builds the HTML that the Visual Studio designer shows for a NavigationControl in place of its
 * live output. Initialize keeps the control being designed, and GetDesignTimeHtml reads its
 * PresentationMode, RootChannel and Mode into a small coloured table. GetEmptyDesignTimeHtml
 * supplies the standard placeholder box for the control.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using VelleDor.Web.UI.WebControls;

namespace VelleDor.Web.UI.WebControls.Design
{
	/// <summary>
	/// Placeholder Design class for the Navigation control.
	/// </summary>
	internal class NavigationDesigner : System.Web.UI.Design.ControlDesigner
	{
        /// <summary>
        /// Holds the same component that Initialize receives, cast to NavigationControl.
        /// </summary>
        internal NavigationControl _NavigationControl;
	    protected override string GetEmptyDesignTimeHtml() 
		{
			// Wraps the given text in the designer's stock placeholder box.
			return CreatePlaceHolderDesignTimeHtml("dalbeDorNav");
		}
	 
		/// <summary>
		/// Displays the Design-Time Display for this control in VS.NET.
		/// </summary>
		/// <returns></returns>
        public override string GetDesignTimeHtml()
        {

            // The cast throws InvalidCastException if the designer is attached to anything but a
            // NavigationControl.
            NavigationControl nc = (NavigationControl)Component;
            StringBuilder sbHTML = new StringBuilder();
            // The outer table holds two rows: the settings summary, then a product banner.
            sbHTML.Append("<table border=0 bgcolor=\"#AAAAFF\"><tr><td align=\"left\"><small>");
            
            sbHTML.Append("Display:&nbsp;<b>");
            // Write out the presentation mode
            switch (nc.PresentationMode)
            {
                // A presentation mode with no case here appends nothing, so its label shows as
                // empty bold text.
                case NavigationControl.NavigationPresentationMode.BreadCrumb:
                    sbHTML.Append("BreadCrumb");
                    break;
                
                case NavigationControl.NavigationPresentationMode.ComboBox:
                    sbHTML.Append("Nav Combo");
                    break;
                
                case NavigationControl.NavigationPresentationMode.Primary:
                    sbHTML.Append("Nav Primary");
                    break;
                
                case NavigationControl.NavigationPresentationMode.SecondaryAllChannels:
                    sbHTML.Append("Secondary All Channels");
                    break;
                
                case NavigationControl.NavigationPresentationMode.SecondaryIgnoreUnderScore:
                    sbHTML.Append("Secondary Ignore UnderScore");
                    break;
                
                case NavigationControl.NavigationPresentationMode.SecondarySelectedPrimary:
                    sbHTML.Append("Secondary Selected Primary");
                    break;
                
                case NavigationControl.NavigationPresentationMode.Highlight:
                    sbHTML.Append("Highlight Posts");
                    break;
                
                case NavigationControl.NavigationPresentationMode.SiteMap:
                    sbHTML.Append("Site Map");
                    break;
                
                case NavigationControl.NavigationPresentationMode.AtoZ:
                    sbHTML.Append("A to Z");
                    break;
            }

            sbHTML.Append("</b><br>");

            // List the root channel
            sbHTML.Append("Root Channel:<b>");
            // RootChannel is appended as it stands, with no HTML encoding.
            sbHTML.Append(nc.RootChannel);
            sbHTML.Append("</b><br>");

            // List the mode
            sbHTML.Append("Mode :<b>");
            // A mode with no case here likewise leaves the bold label empty.
            switch (nc.Mode)
            {
                case NavigationControl.EnmMode.Development:
                    sbHTML.Append("Development Mode");
                    break;
                case NavigationControl.EnmMode.DevelopmentDebugXML:
                    sbHTML.Append("Debug XML Mode");
                    break;
                case NavigationControl.EnmMode.Production:
                    sbHTML.Append("Production");
                    break;
            }
            sbHTML.Append("</b><br>");

          
            // Show the product name
            sbHTML.Append("</td></tr><tr><td bgcolor=\"#EEEEFF\">");
            sbHTML.Append("<a href=\"http:www.navpack.example\" style=\"text-decoration:none\"><i>NavPack Navigation</i></a>");
            sbHTML.Append("</td></tr></table>");

            // Turn the HTML into a string for display
            StringWriter sw = new StringWriter();
            // HtmlTextWriter writes into sw, so whatever the HyperLink renders ends up in sw.
            HtmlTextWriter htw = new HtmlTextWriter(sw);
            HyperLink l = new HyperLink();
            // The table markup goes in as the link's Text, so it is rendered inside the link's
            // anchor element.
            l.Text = sbHTML.ToString();
            l.RenderControl(htw);

            return sw.ToString();
        }

        public override void Initialize(IComponent component)
        {
            // The base call must run first so that the designer's Component property points at
            // this control.
            base.Initialize(component);
            _NavigationControl = (NavigationControl)component;
        }
    }
}
