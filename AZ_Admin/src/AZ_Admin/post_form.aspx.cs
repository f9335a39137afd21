/*
 * Shows and saves the form for one post. The posted area and posting choices are expanded into an
 * XML document rooted at post, the typed fields are echoed back, and the result is rendered
 * through post_form.xslt into htmlForm. A valid submit updates the post when an id is present,
 * inserts it otherwise, and redirects to post_maint.aspx. Without a submit, an existing post is
 * loaded for editing.
 */
using Microsoft.ContentManagement.Publishing;
using VelleDor.Utilities;
using VelleDor.Utils;
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace AZ_Admin
{
	/// <summary>
	/// Summary description for post_form.
	/// </summary>
	public class post_form : System.Web.UI.Page
	{
		protected string htmlForm;

		private void Page_Load(object sender, System.EventArgs e)
		{
			BeltaLin utilAZ = new BeltaLin();
			// -1 marks "not given" for both ids, and any parsed value of 0 or more counts as
			// present.
			int id = -1;
			int serviceId = -1;
			string publicURL = "";
			Hashtable colCompulsory = new Hashtable();
			colCompulsory["areaId"] = "Please select a service area";
			colCompulsory["guidPosting"] = "Please select a posting to link to";
			colCompulsory["postName"] = "Please enter a name for the post";
			colCompulsory["displayName"] = "Please enter a display name for the post";
			MemoryStream xmlStream = new MemoryStream();
			XmlTextWriter xmlMsg = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
			xmlMsg.WriteStartDocument(false);
			xmlMsg.WriteStartElement("post");
			HttpRequest httpRequest = HttpContext.Current.Request;
			HttpResponse httpResponse = HttpContext.Current.Response;
			string postName = httpRequest.Form["postName"];
			string displayName = httpRequest.Form["displayName"];
			string altText = httpRequest.Form["altText"];
			string areaId = httpRequest.Form["areaId"];
			if (areaId != "" && areaId != null)
				serviceId = System.Convert.ToInt32(areaId);
			if (serviceId > -1)
				utilAZ.GetServiceItem(serviceId, ref publicURL, xmlMsg, false);

			string guidPosting = httpRequest.Form["guidPosting"];
			if (guidPosting != "" && guidPosting != null)
				CmsUtil.GetPostingItem(guidPosting, xmlMsg);

			// The typed values are echoed only once an area or posting was chosen. They are
			// escaped because WriteRaw writes text unchanged.
			if (serviceId > -1 || (guidPosting != "" && guidPosting != null))
				xmlMsg.WriteRaw("<formdata><postName>" + SecurityElement.Escape(postName) + "</postName><displayName>" + SecurityElement.Escape(displayName) + "</displayName><altText>" + SecurityElement.Escape(altText) + "</altText></formdata>");

			// ToInt16 throws for ids above 32767 as well as for non-numeric text.
			if (httpRequest["id"] != "" && httpRequest["id"] != null)
				id = System.Convert.ToInt16(httpRequest["id"]);

			if (httpRequest.Form["cmdSubmit"] != "" && httpRequest.Form["cmdSubmit"] != null)
			{
				// ValidateForm also writes every non-empty posted field and a message_list into
				// this document. Leaving any of the four fields empty fails the check, and the
				// form is shown again with its messages.
				if (FormUtil.ValidateForm(colCompulsory, httpRequest, xmlMsg))
				{
					if (id >-1)
						utilAZ.UpdatePost(id, serviceId, postName, guidPosting, displayName, altText);
					else
						utilAZ.InsertPost(serviceId, postName, guidPosting, displayName, altText);
					httpResponse.Redirect("post_maint.aspx");
				}
			}
			else
			{
				// Stored values are loaded only when there is no submit, so a failed submit
				// redisplays what the user typed.
				if (id > -1) 
					utilAZ.GetPostItem(id, xmlMsg, true);
			}
			xmlMsg.WriteEndElement();
			xmlMsg.WriteEndDocument();
			xmlMsg.Flush();
			xmlStream.Position = 0;

			StreamReader reader = new StreamReader(xmlStream);
			string xmlReturn = reader.ReadToEnd();
			htmlForm = XmlUtil.transformXML(xmlReturn, "xslt/post_form.xslt");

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
			this.ID = "post_form";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
