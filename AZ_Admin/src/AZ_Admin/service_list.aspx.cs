using VelleDor.Utilities;
using VelleDor.Utils;
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace AZ_Admin
{
	/// <summary>
	/// Summary description for service_list.
	/// </summary>
	public class service_list : System.Web.UI.Page
	{
		protected string htmlForm;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On any failure the exception goes to ExceptionUtil.LogException and htmlForm stays
			// null. The page then renders without the list.
			try
			{
				BeltaLin utilAZ = new BeltaLin();
				string strServiceList = utilAZ.GetServiceAreas();
				htmlForm = XmlUtil.transformXML(strServiceList, "xslt/service_select.xslt");
			}
			catch (Exception ex)
			{
				ExceptionUtil.LogException(ex);
			}

			return;
		}

		#region Web Form Designer generated code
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
	}
}
