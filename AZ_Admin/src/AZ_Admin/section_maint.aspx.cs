using VelleDor.Utilities;
using VelleDor.Utils;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace AZ_Admin {
  /// <summary>
  /// Summary description for section_maint.
  /// </summary>
  public class section_maint : System.Web.UI.Page {
    public string htmlServiceList;

    private void Page_Load(object sender, System.EventArgs e) {
      BeltaLin utilAZ = new BeltaLin();
      HttpRequest httpRequest = HttpContext.Current.Request;
      string areaId = httpRequest.Form["areaId"];
      // A posted areaId deletes that area before the list is read, so the list reflects the
      // delete. ToInt32 throws for non-numeric or out-of-range ids.
      if (areaId != "" && areaId != null) {
        int intAreaId = System.Convert.ToInt32(areaId);
        utilAZ.DeleteServiceArea(intAreaId);
      }
      string strServices = utilAZ.GetServiceAreas();
      htmlServiceList = XmlUtil.transformXML(strServices, "xslt/service_list.xslt");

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
