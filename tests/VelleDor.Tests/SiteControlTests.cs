/*
 * Drives the site's controls, modules and helpers against the hosted application and its data.
 * Most tests run inside WebHost.Run, so HttpContext.Current and CmsHttpContext.Current describe a
 * request for the given page and posting. Private state that a module or designer would normally
 * set up is set by reflection instead. One test sends real HTTP requests to a running site and
 * shares cookies between them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Xml;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Events;
using VelleDor.ContentManagement.Publishing.Placeholders;
using VelleDor.ContentManagement.WebControls.ConsoleControls;
using VelleDor.Utilities;
using VelleDor.Web;
using VelleDor.Web.UI.WebControls;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class SiteControlTests
	{
		/// <summary>
		/// This is the query for the posting that several tests request.
		/// </summary>
		private const string OldStory = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000015";

		[Fact]
		public void AuditRowsAreWrittenForAnApproveAndAPlaceholderChange()
		{
			WebHost.Run("Templates/Page.aspx", "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000013", () =>
			{
				// past the licence check in Init: the module's state as Init leaves it
				ContentAuditing audit = new ContentAuditing();
				// The module keeps its connection in a private field, so one of that field's type
				// is built from AuditConnectionString and opened. The AuditReader later reads
				// through this same connection.
				FieldInfo connection = typeof(ContentAuditing).GetField("auditSqlConnection", BindingFlags.NonPublic | BindingFlags.Instance);
				object sql = Activator.CreateInstance(connection.FieldType, System.Configuration.ConfigurationManager.AppSettings["AuditConnectionString"]);
				connection.FieldType.GetMethod("Open").Invoke(sql, null);
				connection.SetValue(audit, sql);
				typeof(ContentAuditing).GetField("AuditPlaceholderPropertyChangeEvents", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(audit, true);
				// This HttpApplication becomes both the request's ApplicationInstance and the
				// module's own application. LogEvent then treats the current request as one it
				// serves.
				HttpApplication application = new HttpApplication();
				typeof(HttpApplication).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(application, HttpContext.Current);
				// ASP.NET starts the application with its first request
				HttpContext current = HttpContext.Current;
				HttpRuntime.ProcessRequest(new System.Web.Hosting.SimpleWorkerRequest("start.aspx", "", new StringWriter()));
				PropertyInfo started = typeof(HttpApplication).Assembly.GetType("System.Web.HttpApplicationFactory").GetProperty("ContextAvailable", BindingFlags.NonPublic | BindingFlags.Static);
				// The loop polls ContextAvailable at most 100 times, 100 ms apart, so it waits up
				// to 10 seconds for the application to start.
				for (int wait = 0; wait < 100 && !(bool)started.GetValue(null, null); wait++)
				{
					System.Threading.Thread.Sleep(100);
				}
				HttpContext.Current = current;
				current.ApplicationInstance = application;
				typeof(ContentAuditing).GetField("httpApplicationContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(audit, application);
				// The (PublishingEventArgs, bool) overload is picked by its parameter types. Every
				// call passes false, and every expected row reads 'Post'.
				MethodInfo log = typeof(ContentAuditing).GetMethod("LogEvent", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(PublishingEventArgs), typeof(bool) }, null);

				CmsHttpContext cms = CmsHttpContext.Current;
				log.Invoke(audit, new object[] { Changed(cms.Posting, PublishingAction.Approve, cms), false });
				log.Invoke(audit, new object[] { Changed(cms.Posting.Placeholders["Links"], PublishingAction.PlaceholderPropertyChange, cms), false });

				AuditReader rows = new AuditReader(sql);
				// A row reads
				// ActionType|ActionPrePost|CmsUser|ChannelPath|Posting|PlaceholderName. The
				// Approve of posting item3 has no placeholder, so the row ends with an empty last
				// field.
				Assert.Equal("Approve|Post|WINNT://VELLEDOR/editor|/Channels/news|item3|", rows.Read("PostingGuid = '9A2F3C10-1B44-4D6E-8C0A-000000000013' and ActionType = 'Approve'"));
				Assert.StartsWith("PlaceholderPropertyChange|Post|WINNT://VELLEDOR/editor|/Channels/news|item3|Links", rows.Read("ActionType = 'PlaceholderPropertyChange'"));

				// a channel created or deleted is logged as a channel
				log.Invoke(audit, new object[] { Changed(cms.Channel, PublishingAction.Create, cms), false });
				// Channel events carry no posting or placeholder, so the row ends in two empty
				// fields.
				Assert.Equal("Create|Post|WINNT://VELLEDOR/editor|/Channels/news||", rows.Read("ActionType = 'Create' and ChannelGuid = '9A2F3C10-1B44-4D6E-8C0A-000000000010'"));
				log.Invoke(audit, new object[] { Changed(cms.Channel, PublishingAction.Delete, cms), false });
				Assert.Equal("Delete|Post|WINNT://VELLEDOR/editor|/Channels/news||", rows.Read("ActionType = 'Delete' and ChannelGuid = '9A2F3C10-1B44-4D6E-8C0A-000000000010'"));

				// another application instance leaves the request's events to the one serving it
				ContentAuditing other = new ContentAuditing();
				// This instance's application differs from the request's ApplicationInstance set
				// above. No row is read back afterwards, so the call only has to return.
				typeof(ContentAuditing).GetField("httpApplicationContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(other, new HttpApplication());
				log.Invoke(other, new object[] { Changed(cms.Posting, PublishingAction.Approve, cms), false });
			});
		}

		/// <summary>
		/// ChangedEventArgs has no public constructor. It is built through its non-public (target,
		/// action, context) one.
		/// </summary>
		private static ChangedEventArgs Changed(object target, PublishingAction action, CmsContext context)
		{
			return (ChangedEventArgs)Activator.CreateInstance(typeof(ChangedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { target, action, context }, null);
		}

		/// <summary>Reads the newest audit row through the connection the module writes with.</summary>
		private class AuditReader
		{
			private readonly object connection;

			public AuditReader(object connection)
			{
				this.connection = connection;
			}

			/// <summary>
			/// The select joins the audit columns with '|' and turns a null Posting or
			/// PlaceholderName into an empty string. It orders by AuditId descending and keeps one
			/// row, so it returns the newest row matching the where clause.
			/// </summary>
			public string Read(string where)
			{
				Type commandType = connection.GetType().Assembly.GetType("System.Data.SqlClient.SqlCommand");
				object command = Activator.CreateInstance(commandType, "select ActionType || '|' || ActionPrePost || '|' || CmsUser || '|' || ChannelPath || '|' || coalesce(Posting, '') || '|' || coalesce(PlaceholderName, '') from Audit where "
					+ where + " order by AuditId desc limit 1", connection);
				object reader = commandType.GetMethod("ExecuteReader", Type.EmptyTypes).Invoke(command, null);
				// The result of Read is not checked, so the query has to match at least one row.
				reader.GetType().GetMethod("Read").Invoke(reader, null);
				string row = (string)reader.GetType().GetMethod("GetString").Invoke(reader, new object[] { 0 });
				// The reader is closed before returning, so the next Read can run its command on
				// the same open connection.
				reader.GetType().GetMethod("Close").Invoke(reader, null);
				return row;
			}
		}

		[Fact]
		public void AccessibilityChoicesAreKeptInTheSession()
		{
			// One cookie container serves all three requests, so the session cookie carries the
			// earlier choices forward.
			CookieContainer cookies = new CookieContainer();
			// These requests go over HTTP to a site already listening on port 8080, not through
			// WebHost.
			string page = "http://127.0.0.1:8080/Templates/Page.aspx?" + OldStory;
			Func<string, string> get = url =>
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.CookieContainer = cookies;
				using (WebResponse response = request.GetResponse())
				{
					return new StreamReader(response.GetResponseStream()).ReadToEnd();
				}
			};
			// Text size 4 gives the large stylesheet and its label. The page also links on to size
			// 5.
			string larger = get(page + "&textsize=4");
			Assert.Contains("href=\"/VelleDor/accessibility/textsize/large.css\"", larger);
			Assert.Contains("Text Size - Large", larger);
			Assert.Contains("&textsize=5\"", larger);

			string contrast = get(page + "&colorscheme=2");
			// The colour request did not repeat textsize, yet the large stylesheet is still
			// served, which shows the session kept it.
			Assert.Contains("href=\"/VelleDor/accessibility/textsize/large.css\"", contrast);
			Assert.Contains("href=\"/VelleDor/accessibility/colorscheme/highcontrast.css\"", contrast);

			// a value that is no number or names no choice keeps the current one
			string kept = get(page + "&textsize=big&colorscheme=7");
			Assert.Contains("href=\"/VelleDor/accessibility/textsize/large.css\"", kept);
			Assert.Contains("href=\"/VelleDor/accessibility/colorscheme/highcontrast.css\"", kept);

			WebHost.Run("Templates/Page.aspx", OldStory, () =>
			{
				// The browser is reported as Netscape, major version 7.
				HttpBrowserCapabilities netscape = new HttpBrowserCapabilities();
				netscape.Capabilities = new System.Collections.Hashtable();
				netscape.Capabilities["browser"] = "Netscape";
				netscape.Capabilities["majorver"] = "7";
				HttpContext.Current.Request.Browser = netscape;
				AccessibilityControl head = new AccessibilityControl();
				head.PresentationMode = Mode.Head;
				head.StandardStyleSheet = "standard.css";
				// Without NetscapeStylesheet set, even this browser gets the standard sheet.
				Assert.Contains("href=\"standard.css\"", (string)Call(head, "getStandardStyleSheet"));
				head.NetscapeStylesheet = "netscape.css";
				Assert.Contains("href=\"netscape.css\"", (string)Call(head, "getStandardStyleSheet"));
			});
		}

		[Fact]
		public void AZListHasTheCmsUrlsAndTheDefaultStylesheetListsIt()
		{
			BeltaLin belta = new BeltaLin();
			// The random suffix keeps the test's rows from clashing with existing data. It also
			// lets the clean-up find the post by name.
			string name = "zz" + Guid.NewGuid().ToString("N");
			int area = belta.InsertServiceArea(name, "Zebra crossings", "{9A2F3C10-1B44-4D6E-8C0A-000000000020}");
			belta.InsertPost(area, name, "{9A2F3C10-1B44-4D6E-8C0A-000000000011}", "Yellow lines", "");
			// Both rows are deleted in finally, so a failed assertion still removes them.
			try
			{
				WebHost.Run("Site.aspx", "", () =>
				{
					AZControl az = new AZControl();
					az.PresentationMode = AZControl.Mode.OutputXML;
					string xml = Render(az);
					// The XML output carries b and br markup and HTML-encoded text. Both are
					// stripped or decoded before the attribute string is matched.
					Assert.Contains("displayName=\"Zebra crossings\" rootUrl=\"9A2F3C10-1B44-4D6E-8C0A-000000000020\" cmsUrl=\"/Templates/Page.aspx?NRNODEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000021%7d\"", HttpUtility.HtmlDecode(xml.Replace("<b>", "").Replace("</b>", "").Replace("<br>", "")));

					string html = Render(new AZControl());
					// In the default HTML mode each post sits under a heading for its initial
					// letter, so Yellow lines appears under Y.
					Assert.Contains("<h3>Y</h3><ul><li><a href=\"/Templates/NewsItem.aspx?NRNODEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000011%7d\" title=\"\">Yellow lines</a></li></ul>", html);
					Assert.Contains(">Zebra crossings</a>", html);
				});
			}
			finally
			{
				belta.DeleteServiceArea(area);
				XmlDocument posts = new XmlDocument();
				posts.LoadXml(belta.GetPosts());
				// InsertPost's return value is not kept. The post id is found by postName in the
				// GetPosts XML.
				belta.DeletePost(int.Parse(posts.SelectSingleNode("data/Post[@postName='" + name + "']/@postId").Value));
			}
		}

		[Fact]
		public void AdminLinkIsShownToAnApproverOnly()
		{
			WebHost.Run("Site.aspx", "", () =>
			{
				AZAdminLink link = new AZAdminLink();
				link.AdminUrl = "/AZ_Admin/section_maint.aspx";
				bool loaded = false;
				link.Load += delegate { loaded = true; };
				// OnLoad still raises Load, and with the request's default user it renders the
				// admin anchor.
				Call(link, "OnLoad", EventArgs.Empty);
				Assert.True(loaded);
				Assert.Equal("<a href=\"/AZ_Admin/section_maint.aspx\" target=\"_blank\">A to Z Admin Site</a>", Render(link));

				HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("VELLEDOR\\reader"), null);
				AZAdminLink hidden = new AZAdminLink();
				hidden.AdminUrl = "/AZ_Admin/section_maint.aspx";
				Call(hidden, "OnLoad", EventArgs.Empty);
				// For a reader, OnLoad adds no child controls, so the link renders nothing.
				Assert.Equal(0, hidden.Controls.Count);
			});
		}

		[Fact]
		public void MicrositeResourcesComeFromTheNearestGalleryElseTheMarkup()
		{
			WebHost.Run("Site.aspx", OldStory, () =>
			{
				MicrositeImage logo = new MicrositeImage();
				logo.ResourceName = "logo";
				logo.AlternateValue = ResourceProperty.DisplayDescription;
				// The logo resource is found in a gallery. Its URL becomes ImageUrl, and its
				// description becomes the alternate text because AlternateValue is
				// DisplayDescription.
				Call(logo, "CreateChildControls");
				Assert.Equal("/images/logo.gif", logo.ImageUrl);
				Assert.Equal("The site's logo", logo.AlternateText);

				MicrositeImage missing = new MicrositeImage();
				missing.ResourceName = "banner";
				missing.ImageUrl = "/images/default.gif";
				Call(missing, "CreateChildControls");
				// No gallery holds a banner, so the ImageUrl set in markup is kept.
				Assert.Equal("/images/default.gif", missing.ImageUrl);

				MicrositeStylesheet style = new MicrositeStylesheet();
				style.ResourceName = "style";
				style.DefaultUrl = "/styles/site.css";
				Call(style, "CreateChildControls");
				// The gallery's style resource is used in place of DefaultUrl.
				Assert.Contains("href=\"/styles/news.css\"", Render(style));
			});

			// an author is told the gallery that is searched
			WebHost.Run("Site.aspx", OldStory + "&NRMODE=Update", () =>
			{
				MicrositeImage logo = new MicrositeImage();
				logo.ResourceName = "logo";
				Call(logo, "CreateChildControls");
				// In Update mode the alternate text names the gallery searched for the posting,
				// which is /Resources/Channels/news/archive, along with its parents.
				Assert.Contains("in the resource gallery '/Resources/Channels/news/archive' or in a parent gallery", logo.AlternateText);
			});
		}

		[Fact]
		public void NavigationHelperTransformsAndCleansText()
		{
			WebHost.Run("Site.aspx", "", () =>
			{
				// The items XML is transformed by the named XSLT, which needs the hosted
				// application to resolve its path.
				string html = NavigationHelper.TransformXML("<items title=\"Links\" visible=\"True\"><affinity_item><display_text>Home</display_text><url>/</url></affinity_item></items>", "/VelleDor/affinity.xslt");
				Assert.Contains("<h3>Links</h3>", html);
				Assert.Contains("<a href=\"/\"", html);
			});
			// The text up to the caret is dropped and the bar becomes a space: "12^News|Archive"
			// gives "News Archive".
			Assert.Equal("News Archive", NavigationHelper.GetDisplayName("12^News|Archive"));
			Assert.Equal("ac", NavigationHelper.RemoveHTML("a<b>c</b>"));
			// A lone "<" that starts no tag is kept, while the tags around Prices are removed.
			Assert.Equal("Prices 1 < 2", VelleDor.Utils.VELSAVOHelper.removeHTML("<b>Prices</b> 1 < 2"));
		}

		[Fact]
		public void DesignersPreviewConfiguredControls()
		{
			Assert.Contains("Production", Preview(typeof(AffinitySelectorDesigner), new AffinitySelector()));
			FaqControl faq = new FaqControl();
			faq.ChannelFilter = "/faq";
			Assert.Contains("/faq", Preview(typeof(FaqDesigner), faq));
			Assert.Contains("<table", Preview(typeof(AccessibilityDesigner), new AccessibilityControl()));
			AZControl az = new AZControl();
			az.ID = "azList";
			Assert.Contains("azList", Preview(typeof(VelleDor.Web.UI.WebControls.AZDesigner), az));
			AZAdminLink link = new AZAdminLink();
			link.ID = "azLink";
			Assert.Contains("azLink", Preview(typeof(VelleDor.ContentManagement.WebControls.ConsoleControls.AZDesigner), link));
			NavigationControl navigation = new NavigationControl();
			navigation.PresentationMode = NavigationControl.NavigationPresentationMode.SiteMap;
			Assert.Contains("Site Map", Preview(typeof(VelleDor.Web.UI.WebControls.Design.NavigationDesigner), navigation));
		}

		/// <summary>
		/// The designer's preview of the control. Mono's ControlDesigner is not implemented (its
		/// constructor and Initialize throw), so the designer is made without them and given the
		/// control as the design host would.
		/// </summary>
		private static string Preview(Type designerType, Control control)
		{
			// GetUninitializedObject creates the designer without running any constructor.
			ControlDesigner designer = (ControlDesigner)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(designerType);
			// Each private IComponent field of ComponentDesigner is set to the control.
			// GetDesignTimeHtml then renders that control.
			foreach (FieldInfo field in typeof(System.ComponentModel.Design.ComponentDesigner).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (field.FieldType == typeof(IComponent))
				{
					field.SetValue(designer, control);
				}
			}
			return designer.GetDesignTimeHtml();
		}
	}
}
