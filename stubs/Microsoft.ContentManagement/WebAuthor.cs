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

		/// <summary>The template's page opening a new posting of it in the channel.</summary>
		public string GetAuthoringNewUrl(Microsoft.ContentManagement.Publishing.Template template, Microsoft.ContentManagement.Publishing.Channel channel)
		{
			return template.SourceFile + "?WBCMODE=AuthoringNew&NRCHANNELGUID=" + HttpUtility.UrlEncode(channel.Guid) + "&NRTEMPLATEGUID=" + HttpUtility.UrlEncode(template.Guid);
		}

		/// <summary>Shows the error on the page.</summary>
		public void RaiseErrorEvent(WebAuthorErrorEventArgs e)
		{
			System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;
			if (page != null)
			{
				System.Web.UI.Control parent = page.Form != null ? (System.Web.UI.Control)page.Form : page;
				parent.Controls.Add(new System.Web.UI.LiteralControl("<div class=\"cmsError\">" + HttpUtility.HtmlEncode(e.Exception.Message) + "</div>"));
			}
		}
	}

	/// <summary>A control of the Web Author console.</summary>
	public abstract class BaseWebAuthor : System.Web.UI.Control
	{
		public virtual bool Available
		{
			get { return true; }
		}
	}

	public class WebAuthorErrorEventArgs : EventArgs
	{
		private readonly string errorCode;
		private readonly Exception exception;

		public WebAuthorErrorEventArgs(string errorCode, Exception exception)
		{
			this.errorCode = errorCode;
			this.exception = exception;
		}

		public string ErrorCode
		{
			get { return errorCode; }
		}

		public Exception Exception
		{
			get { return exception; }
		}
	}
}
