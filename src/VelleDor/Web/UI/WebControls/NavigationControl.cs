/*
 * A web control that holds three settings shown in the property grid: what to present, the root
 * channel, and a mode. Each is a backing field behind a plain getter and setter, and the control
 * adds no rendering of its own. NavigationDesigner supplies its design-time view.
 */
using System.ComponentModel;
using System.Web.UI.WebControls;
using VelleDor.Web.UI.WebControls.Design;

namespace VelleDor.Web.UI.WebControls
{
	/// <summary>
	/// The navigation control as its designer previews it: what it presents, from which root
	/// channel, in which mode.
	/// </summary>
	[Designer(typeof(NavigationDesigner))]
	public class NavigationControl : WebControl
	{
		/// <summary>
		/// Nested inside the control, so code elsewhere refers to them as
		/// NavigationControl.NavigationPresentationMode and NavigationControl.EnmMode.
		/// </summary>
		public enum NavigationPresentationMode
		{
			BreadCrumb,
			ComboBox,
			Primary,
			SecondaryAllChannels,
			SecondaryIgnoreUnderScore,
			SecondarySelectedPrimary,
			Highlight,
			SiteMap,
			AtoZ
		}

		public enum EnmMode
		{
			Production,
			Development,
			DevelopmentDebugXML
		}

		private NavigationPresentationMode _PresentationMode = NavigationPresentationMode.Primary;
		private string _RootChannel = "/Channels";
		private EnmMode _Mode = EnmMode.Production;

		/// <summary>
		/// Category('Custom') groups these three properties in the property grid, and Description
		/// is the help text shown there.
		/// </summary>
		[Category("Custom"), Description("What the control presents.")]
		public NavigationPresentationMode PresentationMode
		{
			get { return _PresentationMode; }
			set { _PresentationMode = value; }
		}

		[Category("Custom"), Description("The channel the navigation starts from.")]
		public string RootChannel
		{
			get { return _RootChannel; }
			set { _RootChannel = value; }
		}

		[Category("Custom"), Description("Production, or a development mode.")]
		public EnmMode Mode
		{
			get { return _Mode; }
			set { _Mode = value; }
		}
	}
}
