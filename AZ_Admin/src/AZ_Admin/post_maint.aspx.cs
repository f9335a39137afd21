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
	/// Summary description for post_maint.
	/// </summary>
	public class post_maint : System.Web.UI.Page
	{
		protected string htmlList;

		private void Page_Load(object sender, System.EventArgs e)
		{
			BeltaLin utilAZ = new BeltaLin();
			HttpRequest httpRequest = HttpContext.Current.Request;
			// A posted postId deletes that post before the list is read, so the list no longer
			// shows it. ToInt16 throws for non-numeric ids or ids above 32767.
			string postId = httpRequest.Form["postId"];
			if (postId != "" && postId != null)
			{
				int intPostId = System.Convert.ToInt16(postId);
				utilAZ.DeletePost(intPostId);
			}
			string strPosts = utilAZ.GetPosts();
			htmlList = XmlUtil.transformXML(strPosts, "xslt/post_list.xslt");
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
