/*
 * Builds the service area edit form. An in-memory XML document rooted at service is filled from
 * the stored service area, the linked CMS channel or posting, and the echoed form fields. It is
 * then transformed with service_form.xslt into the ltrForm literal. On a submit that passes
 * validation, the area is updated when an id is given or inserted otherwise, and the browser is
 * sent to section_maint.aspx. Each step only appends to the one shared writer, so the order of the
 * blocks sets the element order the stylesheet sees.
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

namespace AZ_Admin {
  /// <summary>
  /// Summary description for post.
  /// </summary>
  public class post : System.Web.UI.Page {
    protected Literal ltrForm;

    private void Page_Load(object sender, System.EventArgs e) {
      string strGuid = "";
      string strPostingGuid = "";
      //create AZ data object  
      BeltaLin objAZ = new VelleDor.Utilities.BeltaLin();

      //create in memory xml document 
      MemoryStream xmlStream = new MemoryStream();
      //set characteristics 
      XmlTextWriter xmlMsg = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
      xmlMsg.WriteStartDocument(false);
      xmlMsg.WriteStartElement("service");

      //create request and response objects for form variables and printouts
      HttpRequest httpRequest = HttpContext.Current.Request;
      HttpResponse httpResponse = HttpContext.Current.Response;

      // The request indexer looks for id in the query string, form, cookies and server variables,
      // and ToInt32 throws for non-numeric text. GetServiceItem also fills strGuid by ref with the
      // area's stored link.
      string id = httpRequest["id"];
      if (id != null && id != "")
        objAZ.GetServiceItem(System.Convert.ToInt32(id), ref strGuid, xmlMsg, true);

      // A posted guidChannel overrides the stored link, so a newly picked channel wins over the
      // saved one.
      if (httpRequest.Form["guidChannel"] != "" && httpRequest.Form["guidChannel"] != null)
        strGuid = httpRequest.Form["guidChannel"];
      if (strGuid != "" && strGuid != null) {
        HierarchyItem cmsItem;
        // The CMS lookup is given the braced form, so abc-123 is searched as {abc-123}. strGuid is
        // known to be non-empty here, so Substring cannot fail.
        if (strGuid.Substring(0, 1) == "{")
          cmsItem = CmsHttpContext.Current.Searches.GetByGuid(strGuid);
        else
          cmsItem = CmsHttpContext.Current.Searches.GetByGuid("{" + strGuid + "}");

        // A guid that finds no item is still handled as a channel.
        if (cmsItem == null || cmsItem is Channel)
          CmsUtil.ChannelInfo(strGuid, xmlMsg);
        else
          CmsUtil.GetPostingItem(strGuid, xmlMsg);
        // WriteRaw writes its text unchanged, so each posted value is escaped to keep characters
        // such as < or & from breaking the document.
        xmlMsg.WriteRaw("<formdata><serviceName>" + SecurityElement.Escape(httpRequest.Form["serviceName"]) + "</serviceName><displayName>" + SecurityElement.Escape(httpRequest.Form["displayName"]) + "</displayName></formdata>");
      }
      if (httpRequest.Form["guidPosting"] != "" && httpRequest.Form["guidPosting"] != null)
        strPostingGuid = httpRequest.Form["guidPosting"];

      if (strPostingGuid != "" && strPostingGuid != null) {
        CmsUtil.GetPostingItem(strPostingGuid, xmlMsg);
        xmlMsg.WriteRaw("<formdata><serviceName>" + SecurityElement.Escape(httpRequest.Form["serviceName"]) + "</serviceName><displayName>" + SecurityElement.Escape(httpRequest.Form["displayName"]) + "</displayName></formdata>");
      }
      if (httpRequest.Form["cmdSubmit"] != "" && httpRequest.Form["cmdSubmit"] != null) {
        Hashtable colCompulsory = new Hashtable();
        colCompulsory["serviceName"] = "Enter the service name";
        colCompulsory["displayName"] = "Enter the display name";
        if (FormUtil.ValidateForm(colCompulsory, httpRequest, xmlMsg)) {
          // Concatenation treats a missing field as empty, so strLink holds whichever guid was
          // posted, or both run together when both were posted.
          string strLink = Request.Form["guidPosting"] + Request.Form["guidChannel"];
          if (id != null && id != "") {
            objAZ.UpdateServiceArea(System.Convert.ToInt32(id),
              httpRequest.Form["serviceName"], httpRequest.Form["displayName"], strLink);
            // Redirect ends the response here, so the form is not rendered after a save.
            httpResponse.Redirect("section_maint.aspx");
          } else {
            objAZ.InsertServiceArea(httpRequest.Form["serviceName"],
              httpRequest.Form["displayName"], strLink);
            httpResponse.Redirect("section_maint.aspx");
          }
        }
      }

      xmlMsg.WriteEndElement();
      xmlMsg.WriteEndDocument();
      xmlMsg.Flush();
      // Without the flush and this rewind, ReadToEnd would return nothing. The reader also skips
      // the UTF-8 byte order mark the writer emits.
      xmlStream.Position = 0;

      StreamReader reader = new StreamReader(xmlStream);
      string xmlReturn = reader.ReadToEnd();
      ltrForm.Text = XmlUtil.transformXML(xmlReturn, "xslt/service_form.xslt");

      return;
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e) {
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
    private void InitializeComponent() {    
      this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion
  }
}
