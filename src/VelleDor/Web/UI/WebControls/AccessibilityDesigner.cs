using System.Web.UI;
using System.Web.UI.Design;
using System.ComponentModel;


namespace VelleDor.Web.UI.WebControls
{
	/// <summary>
	/// Summary description for AccessibilityDesigner.cs.
	/// </summary>
	class AccessibilityDesigner : ControlDesigner
	{
		/// <value>Holds a referenec to our component</value>
		public AccessibilityControl _accessibility;

		/// <summary>AccessibilityDesigner constructor</summary>
		public AccessibilityDesigner() : base()
		{
		}

		/// <summary>Initialise the designer</summary>
		/// <param name="component"></param>
		public override void Initialize(IComponent component)
		{
			// Call the base class Initialize() method.
			base.Initialize(component);
			// This keeps a typed reference to the control being designed.
			_accessibility = (AccessibilityControl)component;
		}

		/// <summary>Get the HTML from when no data is available for rendering</summary>
		/// <returns>HTML used when no data is available to render</returns>
		protected override string GetEmptyDesignTimeHtml()
		{
			// Used when the designer has nothing to render; it shows a placeholder labelled with
			// the control type.
			return base.CreatePlaceHolderDesignTimeHtml("AccessibilityControl");
		}

		/// <summary>Design time html for my control</summary>
		/// <returns>Html as a string</returns>
		public override string GetDesignTimeHtml()
		{
			// Design-time preview shows the control ID and the presentation mode in a framed
			// table, not the real output.
			AccessibilityControl vcontrol = ((AccessibilityControl)(base.Component));

			System.Text.StringBuilder sResponse = new System.Text.StringBuilder();
			sResponse.Append("<table border='0' cellpadding='0' cellspacing='2' bgcolor=\"#AAAAFF\">");
			sResponse.Append(
				"<tr><td>" +
					"<table border='0' cellpadding='2' cellspacing='1'>" +
					"<tr>" +
					"<td colspan='2'>"
				);
			//Show Display name
			sResponse.Append("<b><small>");
			sResponse.Append(vcontrol.ID);
			sResponse.Append("</small></b>" +
				"</td>" +
				"</tr>" +
				"<tr>");
			sResponse.Append("<td><small>DisplayMode</small></td><td bgcolor='#FFFFFF'><small>");
			// The enum is written by name, so this shows "Display" or "Head".
			sResponse.Append(vcontrol.PresentationMode);
			sResponse.Append("<br></small></td></tr>");
			sResponse.Append("<tr><td colspan='2' bgcolor='#FFFFFF'><small>");
			sResponse.Append("VELSAVO Accessibility");
			sResponse.Append("</small></td></tr>" +
				"<tr>" +
				"<td>" +
				"</td>" +
				"</tr>" +
				"</table>" +
				"</td></tr></table>");

			return sResponse.ToString();
		}
	}
}
