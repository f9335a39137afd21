// Stand-in for Microsoft Content Management Server 2002: the Web Author context of a request,
// its mode taken from the query string's WBCMODE (see Repository.cs).
using System;
using System.Web;

namespace Microsoft.ContentManagement.WebControls
{
	public enum WebAuthorContextMode
	{
		PresentationPublished,
		PresentationUnpublished,
		PresentationUnpublishedPreview,
		AuthoringNew,
		AuthoringReedit,
		AuthoringPreview,
		TemplatePreview
	}

	public class WebAuthorContext
	{
		private readonly WebAuthorContextMode mode;

		private WebAuthorContext(WebAuthorContextMode mode)
		{
			this.mode = mode;
		}

		public static WebAuthorContext Current
		{
			get
			{
				HttpContext http = HttpContext.Current;
				string name = http == null ? null : http.Request.QueryString["WBCMODE"];
				return new WebAuthorContext(name == null || name.Length == 0
					? WebAuthorContextMode.PresentationPublished
					: (WebAuthorContextMode)Enum.Parse(typeof(WebAuthorContextMode), name, true));
			}
		}

		public WebAuthorContextMode Mode
		{
			get { return mode; }
		}
	}
}
