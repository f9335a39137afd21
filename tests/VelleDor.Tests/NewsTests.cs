/*
 * Exercises the news promotion and approval controls and the news posting queries. Promote runs an
 * authoring save on one story, marking it for the home page and for its section under named news
 * types. Later requests then load the promoter, or list, approve, remove and render stories
 * through the approver. Presentation covers the front page, a channel home page, the RSS file the
 * approver writes, an RSS feed as source, and the debug and XML output modes. What one request
 * saves stays stored, and that is how later requests see it.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class NewsTests
	{
		private const string First = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000011";
		private const string Second = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000012";
		private const string Front = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000002";

		private static NewsPromoter Promoter()
		{
			NewsPromoter promoter = new NewsPromoter();
			promoter.ID = "promoter";
			promoter.PlaceholderToBind = "news_xml";
			// The news types come from a file path mapped from the site root.
			promoter.NewsTypes = HttpContext.Current.Server.MapPath("/VelleDor/NewsTypes.xml");
			OnPage(promoter);
			Call(promoter, "EnsureChildControls");
			return promoter;
		}

		/// <summary>Promotes the story on the home page and on its section page with the news
		/// types named (null: not promoted there), as the author's Save does.</summary>
		private static void Promote(string story, string home, string section)
		{
			// The news type choices travel in the query string and are read back from the request.
			WebHost.Run("Templates/NewsItem.aspx", story + "&WBCMODE=AuthoringReedit&home=" + home + "&section=" + section, () =>
			{
				NewsPromoter promoter = Promoter();
				string home = HttpContext.Current.Request.QueryString["home"];
				string section = HttpContext.Current.Request.QueryString["section"];
				((CheckBox)Find(promoter, "frontpageCheckbox")).Checked = home.Length > 0;
				((DropDownList)Field(promoter, "m_frontpageList")).SelectedValue = home.Length > 0 ? home : "-1";
				((CheckBox)Find(promoter, "channelCheckbox")).Checked = section.Length > 0;
				((DropDownList)Field(promoter, "m_channelList")).SelectedValue = section.Length > 0 ? section : "-1";
				// An empty type has just unticked its box and selected "-1"; this save stores the
				// result for the story.
				Call(promoter, "SavePlaceholderContent", Args("Save"));
			});
		}

		private static NewsApprover Approver(NewsApprover.EnmNavigationType type)
		{
			// Children are not built here, so callers can set the source, mode or RSS options
			// first.
			NewsApprover approver = new NewsApprover();
			approver.ID = "approver";
			approver.NavigationType = type;
			approver.NewsTypes = HttpContext.Current.Server.MapPath("/VelleDor/NewsTypes.xml");
			approver.StyleSheet = "/VelleDor/news.xslt";
			OnPage(approver);
			return approver;
		}

		[Fact]
		public void NewsPostingsAreThePostingsOfEveryLevelOnce()
		{
			WebHost.Run("Templates/NewsFront.aspx", Front, () =>
			{
				// Both implementations of GetNewsPostings are checked against the same
				// expectations.
				foreach (ChannelItemCollection news in new ChannelItemCollection[] { VelleDor.Utils.CmsUtil.GetNewsPostings("/Channels/news", 0), dalbeDor.Generic.CmsUtils.CmsUtil.GetNewsPostings("/Channels/news", 0) })
				{
					string names = "";
					foreach (ChannelItem item in news)
					{
						// Channels get a "channel " prefix, so the DoesNotContain below catches
						// any channel in the result.
						names += (item is Posting ? "" : "channel ") + item.Name + ",";
					}
					// Four postings are expected, including "old" from a lower level, and no
					// channel items.
					Assert.Equal(4, news.Count);
					Assert.DoesNotContain("channel", names);
					Assert.Contains("old,", names);
				}
			});
		}

		[Fact]
		public void PromoterSavesLoadsAndDeletesThePromotion()
		{
			// The home page type is "general" and the section type is "lead".
			Promote(First, "general", "lead");
			WebHost.Run("Templates/NewsItem.aspx", First + "&WBCMODE=AuthoringReedit", () =>
			{
				NewsPromoter promoter = Promoter();
				Call(promoter, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.True(((CheckBox)Find(promoter, "frontpageCheckbox")).Checked);
				Assert.True(((CheckBox)Find(promoter, "channelCheckbox")).Checked);
				Assert.Equal("general", ((DropDownList)Field(promoter, "m_frontpageList")).SelectedValue);
				Assert.Equal("lead", ((DropDownList)Field(promoter, "m_channelList")).SelectedValue);
			});

			// Promoting again with no home type removes only the front-page promotion.
			Promote(First, "", "lead");
			WebHost.Run("Templates/NewsItem.aspx", First + "&WBCMODE=AuthoringReedit", () =>
			{
				NewsPromoter promoter = Promoter();
				Call(promoter, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.False(((CheckBox)Find(promoter, "frontpageCheckbox")).Checked);
				Assert.True(((CheckBox)Find(promoter, "channelCheckbox")).Checked);

				// without its news types a save changes nothing stored, and says why
				NewsPromoter lost = new NewsPromoter();
				// The news types file holds an empty list, and Debug mode makes the error label
				// show.
				lost.PlaceholderToBind = "news_xml";
				lost.NewsTypes = Path.GetTempFileName();
				File.WriteAllText(lost.NewsTypes, "<navTypeList />");
				lost.Mode = NewsPromoter.EnmMode.Debug;
				OnPage(lost);
				Call(lost, "EnsureChildControls");
				Call(lost, "SavePlaceholderContent", Args("Save"));
				Assert.StartsWith("SavePlaceholderContent: Unable to access NewsTypes XML file", ((Label)Field(lost, "m_errorLabel")).Text);
				// The story's stored section details are still there rather than the empty "<data
				// />".
				Assert.NotEqual("<data />", new dalbeDor.CmsNews.NewsData.NewsData().FindSectionDetails("{9A2F3C10-1B44-4D6E-8C0A-000000000011}"));
			});
		}

		[Fact]
		public void ApproverListsCandidatesByTypeAndStoresTheTicks()
		{
			// First becomes the lead story and Second general news on the home page.
			Promote(First, "lead", "");
			Promote(Second, "general", "");
			// The posted form ticks only Second's checkbox, named by its braced GUID under the
			// container.
			WebHost.Run("Templates/NewsFront.aspx", Front + "&WBCMODE=AuthoringReedit", "x=1&approver%24AuthoringModeControlsContainer%24%7B9A2F3C10-1B44-4D6E-8C0A-000000000012%7D=on", () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				Call(approver, "EnsureChildControls");
				Table table = (Table)approver.Controls[0].Controls[0];
				string[] rows = new string[table.Rows.Count];
				for (int i = 0; i < rows.Length; i++)
				{
					// A row's text is its first cell's text plus the label of any checkbox in it,
					// so headings and story titles read alike.
					rows[i] = table.Rows[i].Cells[0].Text + (table.Rows[i].Cells[0].Controls.Count > 0 ? ((CheckBox)table.Rows[i].Cells[0].Controls[0]).Text : "");
				}
				// Headings come first, then each news type followed by its stories.
				Assert.Equal(new[] { "News Approver", "Select the news stories to be approved", "Lead story", "New library opens", "General news", "Roadworks on the high street" }, rows);

				// Post is called before the save so that the posted ticks reach the approver.
				Post(approver);
				Call(approver, "SavePlaceholderContent", Args("Save"));
			});
			WebHost.Run("Templates/NewsFront.aspx", Front, () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				Call(approver, "EnsureChildControls");
				string html = Render(approver);
				// Only the ticked story appears. It is linked through its template with the braces
				// URL-encoded, and its news type is the class.
				Assert.Contains("<li class=\"general\"><a href=\"/Templates/NewsItem.aspx?NRNODEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000012%7d\">Roadworks on the high street</a>", html);
				Assert.DoesNotContain("New library opens", html);
			});
		}

		[Fact]
		public void RemoveDeletesTheStoryFromTheList()
		{
			Promote(Second, "general", "");
			WebHost.Run("Templates/NewsFront.aspx", Front + "&WBCMODE=AuthoringReedit", () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				Call(approver, "EnsureChildControls");
				// Each remove link is named by the story's GUID followed by the navigation type.
				LinkButton remove = (LinkButton)Find(approver, "{9A2F3C10-1B44-4D6E-8C0A-000000000012}FrontPage");
				try
				{
					// The click redirects. The ThreadAbortException that ends the response is
					// reset so the assertion can still run.
					Call(approver, "linkRemove_Click", remove, EventArgs.Empty);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				Assert.Contains("NRNODEGUID", HttpContext.Current.Response.RedirectLocation);
			});
			WebHost.Run("Templates/NewsFront.aspx", Front + "&WBCMODE=AuthoringReedit", () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				Call(approver, "EnsureChildControls");
				// A new request no longer builds a link for the removed story.
				Assert.Null(Find(approver, "{9A2F3C10-1B44-4D6E-8C0A-000000000012}FrontPage"));
			});
		}

		[Fact]
		public void SectionPresentationCoversTheChannelSubtreeAndWritesTheRssFile()
		{
			Promote(First, "", "lead");
			string rss = Path.Combine(Path.GetTempPath(), "news-" + Guid.NewGuid().ToString("N") + ".xml");
			// The section page is this channel's home page, and the RSS path is passed in the
			// query string.
			WebHost.Run("Templates/NewsFront.aspx", "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000010&WBCMODE=AuthoringReedit&rss=" + Uri.EscapeDataString(rss),
				"x=1&approver%24AuthoringModeControlsContainer%24%7B9A2F3C10-1B44-4D6E-8C0A-000000000011%7D=on", () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.ChannelHomePage);
				Call(approver, "EnsureChildControls");
				Post(approver);
				Call(approver, "SavePlaceholderContent", Args("Save"));
			});
			WebHost.Run("Templates/NewsFront.aspx", "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000010&rss=" + Uri.EscapeDataString(rss), () =>
			{
				string file = HttpContext.Current.Request.QueryString["rss"];
				// Builds a channel-page approver that writes its RSS through the given stylesheet
				// into the given folder, under the test file's name.
				NewsApprover Rss(string stylesheet, string folder)
				{
					NewsApprover rssApprover = Approver(NewsApprover.EnmNavigationType.ChannelHomePage);
					rssApprover.GenerateRSSFile = true;
					rssApprover.RSSTransformXslPath = stylesheet;
					rssApprover.RssOutputFolder = folder;
					rssApprover.RssOutputFileName = Path.GetFileName(file);
					Call(rssApprover, "EnsureChildControls");
					return rssApprover;
				}
				NewsApprover approver = Rss("/VelleDor/RSSGeneration.xsl", Path.GetDirectoryName(file));
				Assert.Contains(">New library opens</a>", Render(approver));
				Assert.Contains("<title>New library opens</title>", File.ReadAllText(file));
				// Opening the stylesheet with FileShare.None fails while any handle is still open
				// on it, so this checks that rendering released the file.
				new FileStream(HttpContext.Current.Server.MapPath("/VelleDor/news.xslt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

				// a stylesheet that fails keeps the published file
				File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "broken.xsl"), "no stylesheet");
				// The file is dated a day back before the run with the failing stylesheet.
				File.SetLastWriteTime(file, DateTime.Now.AddDays(-1));
				Rss("/broken.xsl", Path.GetDirectoryName(file));
				// The earlier content is still there after the failed transform.
				Assert.Contains("<title>New library opens</title>", File.ReadAllText(file));

				// with no folder the file name is used as it is
				Rss("/VelleDor/RSSGeneration.xsl", "");
				// With no folder, the file lands under its bare name in the current directory, and
				// it is deleted afterwards.
				Assert.True(File.Exists(Path.GetFileName(file)));
				File.Delete(Path.GetFileName(file));

				NewsApprover xml = Approver(NewsApprover.EnmNavigationType.ChannelHomePage);
				xml.Mode = NewsApprover.EnmMode.OutputXml;
				Call(xml, "EnsureChildControls");
				// OutputXml shows the XML escaped, with tag names in bold.
				Assert.Contains("<b>&lt;news_title&gt;</b>New library opens", Render(xml));
			});
		}

		[Fact]
		public void RssFeedSourceIsShownThroughTheStylesheet()
		{
			string feed = Path.Combine(Path.GetTempPath(), "feed-" + Guid.NewGuid().ToString("N") + ".xml");
			// A small RSS 2.0 document with one item serves as the news source.
			File.WriteAllText(feed, "<rss version=\"2.0\"><channel><title>Elsewhere</title><item><title>Fair opens</title><link>http://example.org/fair</link><description>Rides</description></item></channel></rss>");
			WebHost.Run("Templates/NewsFront.aspx", Front + "&feed=" + Uri.EscapeDataString(feed), () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				approver.NewsSource = NewsApprover.EnmNewsSource.RssFeed;
				approver.NewsSourceLocation = HttpContext.Current.Request.QueryString["feed"];
				Call(approver, "EnsureChildControls");
				// The feed item is rendered as a link through the approver's stylesheet.
				Assert.Contains("<a href=\"http://example.org/fair\">Fair opens</a>", Render(approver));
			});
		}

		[Fact]
		public void MissingNewsTypesFileIsReported()
		{
			Promote(Second, "general", "");
			WebHost.Run("Templates/NewsFront.aspx", Front + "&WBCMODE=AuthoringReedit", () =>
			{
				NewsApprover approver = Approver(NewsApprover.EnmNavigationType.FrontPage);
				approver.NewsTypes = "/nowhere/NewsTypes.xml";
				approver.Mode = NewsApprover.EnmMode.Debug;
				Call(approver, "EnsureChildControls");
				// In Debug mode the missing file is reported with the path exactly as given.
				Assert.Contains("NewsTypes XML file not found at location: /nowhere/NewsTypes.xml", Render(approver));
			});
		}
	}
}
