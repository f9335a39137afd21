namespace AZ_Admin.Common
{
	using System;
	
	public abstract class header : System.Web.UI.UserControl
	{
		#region Web Form Designer generated code
		/// <summary>
		/// The base OnInit runs after InitializeComponent, so the Load handler is already wired
		/// before any Load event can fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// This stays empty, so the control only renders its markup and runs no code of its own.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
