using Microsoft.ContentManagement.Publishing;
using VelleDor.Utils;
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace AZ_Admin
{
	/// <summary>
	/// Summary description for posting_list.
	/// </summary>
	public class posting_list : System.Web.UI.Page
	{
		protected string htmlList;
		protected string guidChannel;
		protected string guidParent;
		protected string homeGuid;
		protected System.Web.UI.WebControls.Literal error;

		private void Page_Load(object sender, System.EventArgs e)
		{
			homeGuid = "";
			string strHome = ConfigurationUtil.GetConfiguration("homeChannel");
			CmsHttpContext cmsContext = CmsHttpContext.Current;
			// Outside a CMS context nothing is built, and htmlList stays null.
			if (cmsContext != null)
			{
				// The homeChannel setting must name a channel. If the path resolves to any other
				// item, the cast throws.
				Channel homeChannel = (Channel) cmsContext.Searches.GetByPath(strHome);
				if (homeChannel != null )
					homeGuid = homeChannel.Guid;
				else
				{
					string strError = "An error occurred trying to find the home channel. Check your settings in your web.config file";
					error.Text = strError;
				}
				// pass back the channel list
				if (homeChannel != null )
				{
					HttpRequest httpRequest = HttpContext.Current.Request;
					string fxFile = Context.Request.MapPath("channel.xml");
					// channel.xml is rewritten on every request with the tree below the home
					// channel: written to a file of this request's own and then put in place
					// whole, so concurrent requests neither collide nor expose a partial file.
					string fxTemp = fxFile + "." + Guid.NewGuid().ToString("N");
					FileStream fxStream = new FileStream(fxTemp, FileMode.Create);
					XmlTextWriter fxWriter;
					try
					{
						fxWriter = new XmlTextWriter(fxStream, System.Text.Encoding.UTF8);
						fxWriter.WriteStartDocument(false);
						FormUtil.GetChannels(strHome, fxWriter, cmsContext);
						fxWriter.WriteEndDocument();
						fxWriter.Flush();
						fxStream.Flush();
					}
					finally
					{
						// Closes the file even if writing throws.
						fxStream.Close();
					}
					FormUtil.PutInPlace(fxTemp, fxFile);
				
					// pass back the postings list
					MemoryStream xmlStream = new MemoryStream();
					XmlTextWriter xmlMsg = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
					xmlMsg.WriteStartDocument(false);
					xmlMsg.WriteStartElement("posting_form");
				
					guidChannel = httpRequest.Form["guidChannel"];
					// Postings are listed only once a channel GUID has been posted back.
					// guidParent is kept for the page markup.
					if (guidChannel != "" && guidChannel != null)
						CmsUtil.GetPostingList(guidChannel, xmlMsg);
					guidParent = httpRequest.Form["guidParent"];

					xmlMsg.WriteEndElement();
					xmlMsg.WriteEndDocument();
					xmlMsg.Flush();
					xmlStream.Position = 0;

					StreamReader reader = new StreamReader(xmlStream);
					string xmlReturn = reader.ReadToEnd();
					htmlList = XmlUtil.transformXML(xmlReturn, "xslt/posting_list.xslt");
					xmlStream.Close();
				}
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
