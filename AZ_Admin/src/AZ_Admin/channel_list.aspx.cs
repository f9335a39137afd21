namespace AZ_Admin
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using System.IO;
	using System.Text;
	using Microsoft.ContentManagement.Publishing;
	using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
	using Microsoft.ContentManagement.WebControls;
	using VelleDor.Utils;
	
	public class channel_list : System.Web.UI.Page
	{
		protected string htmlChannelList;
		protected string homeGuid;
		protected System.Web.UI.WebControls.Literal error;
			
		/// <summary>
		/// This rewrites channel.xml next to the page on every request inside CMS, using the
		/// channel tree under the configured "homeChannel" path.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// homeGuid stays empty when there is no CMS context or the home channel is not found,
			// so the markup must handle an empty value.
			this.homeGuid = "";
			string configChannel = VelleDor.Utils.ConfigurationUtil.GetConfiguration("homeChannel");

			CmsHttpContext cms = CmsHttpContext.Current;
			if(cms != null)
				//Only if we are inside CMS
			{
				// The result is cast straight to Channel, so a path that points at a posting
				// throws here instead of reaching the null check.
				Microsoft.ContentManagement.Publishing.Channel channel = (Microsoft.ContentManagement.Publishing.Channel) cms.Searches.GetByPath(configChannel);
				if(channel != null)
					homeGuid = channel.Guid;
				else
				{
					string	strError = "An error occurred trying to find the home channel. Check your settings in your web.config file";
					error.Text = strError;
				}
				if(channel != null)
				{
					// The tree is written to a file of this request's own and then put in place
					// whole, so concurrent requests neither collide nor expose a partial
					// channel.xml.
					string strFile = Context.Request.MapPath("channel.xml");
					string strTemp = strFile + "." + Guid.NewGuid().ToString("N");
					FileStream fs = new FileStream(strTemp, FileMode.Create); 
					try 
					{ 
						XmlTextWriter xw = new XmlTextWriter(fs, System.Text.Encoding.UTF8); 
						// The writer is flushed before the stream is closed in finally, so
						// buffered XML is not lost; the writer itself is never closed.
						xw.WriteStartDocument(false); 
						FormUtil.GetChannels(configChannel, xw, cms); 
						xw.WriteEndDocument(); 
						xw.Flush(); 
						fs.Flush(); 
  
					} 
					finally 
					{ 
						fs.Close(); 
					} 
					FormUtil.PutInPlace(strTemp, strFile);
				}
			}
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
			this.ID = "channel";
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
			
	}
}
