/*
 * Exercises the affinity link selector and its editor inside a hosted request for an article
 * posting. Each test builds a selector bound to the Links placeholder, creates its child controls,
 * then loads content for presentation or authoring and checks the rendered HTML, the selector's
 * list boxes, or the XML saved back into the posting. Tests that change the stored placeholder XML
 * put the original string back before the request ends, so later tests start from the same data.
 * Two tests point the selector at a temporary catalogue passed through the query string: one file
 * is malformed, the other is a copy of the shipped catalogue.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class AffinitySelectorTests
	{
		/// <summary>
		/// Query string that makes the hosted request resolve to the article posting whose Links
		/// placeholder holds the stored selection.
		/// </summary>
		private const string Article = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000013";

		/// <summary>
		/// Builds a selector bound to Links with the site catalogue and stylesheet and puts it on a
		/// page; MapPath needs the current request, so this may only be called inside WebHost.Run.
		/// </summary>
		private static AffinitySelector Selector()
		{
			AffinitySelector links = new AffinitySelector();
			links.PlaceholderToBind = "Links";
			links.XmlDataFile = HttpContext.Current.Server.MapPath("/VelleDor/affinity.xml");
			links.XsltStylesheet = "/VelleDor/affinity.xslt";
			OnPage(links);
			return links;
		}

		[Fact]
		public void PresentationRendersTheLinksAndOutputXmlShowsThem()
		{
			WebHost.Run("Templates/Article.aspx", Article, () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Links"];
				AffinitySelector links = Selector();
				// Child controls are created before content is loaded, the same order the control
				// lifecycle uses.
				Call(links, "EnsureChildControls");
				Call(links, "LoadPlaceholderContentForPresentation", Args(""));
				string html = Render(links);
				Assert.StartsWith("<div class=\"affinity\"><h3>Related links</h3>", html);
				Assert.Contains(">Council tax</a>", html);

				AffinitySelector xml = Selector();
				// In OutputXml mode the selector renders the source XML escaped inside bold tags
				// instead of the transformed links.
				xml.PresentationMode = AffinitySelector.Mode.OutputXml;
				Call(xml, "EnsureChildControls");
				Call(xml, "LoadPlaceholderContentForPresentation", Args(""));
				Assert.Contains("<b>&lt;items title=\"Related links\"", Render(xml));

				string original = stored.XmlAsString;
				// Setting every visible flag to False makes the selector render an empty string;
				// the original XML is put back after the check.
				stored.XmlAsString = original.Replace("visible=\"True\"", "visible=\"False\"");
				AffinitySelector hidden = Selector();
				Call(hidden, "EnsureChildControls");
				Call(hidden, "LoadPlaceholderContentForPresentation", Args(""));
				Assert.Equal("", Render(hidden));
				stored.XmlAsString = original;
			});
		}

		[Fact]
		public void ReeditDropsRemovedItemsAndSaveCopiesTheCatalogueDetails()
		{
			WebHost.Run("Templates/Article.aspx", Article + "&WBCMODE=AuthoringReedit", () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Links"];
				string original = stored.XmlAsString;
				AffinitySelector links = Selector();
				// Single selection mode has to reach the inner available list box, which is
				// checked below.
				links.SelectFromMode = ListSelectionMode.Single;
				Call(links, "EnsureChildControls");
				Call(links, "LoadPlaceholderContentForAuthoring", Args(""));
				Control selector = Find(links, "lstSelector");
				// Only one preview item is expected after reedit loads, so the stored entry that
				// is no longer in the catalogue is not carried over.
				Assert.Single((System.Collections.ArrayList)Call(selector, "GetPreviewItems"));
				ListBox selected = (ListBox)Field(selector, "lstSelected");
				Assert.Single(selected.Items);
				Assert.Equal("Council tax", selected.Items[0].Text);

				ListBox available = (ListBox)Field(selector, "lstAvailable");
				Assert.Equal(ListSelectionMode.Single, available.SelectionMode);
				available.Items.FindByText("Bin collections").Selected = true;
				// After Bin collections is added and saved, each stored item takes its description
				// and url from the catalogue, and the dropped Old link entry is gone.
				Call(selector, "addClick", null, EventArgs.Empty);
				Call(links, "SavePlaceholderContent", Args("Save"));
				string xml = stored.XmlAsString;
				Assert.Contains("<display_text>Council tax</display_text><description>Bands, payments and discounts</description><url>http://www.example.org/counciltax</url>", xml);
				Assert.Contains("<display_text>Bin collections</display_text>", xml);
				Assert.DoesNotContain("Old link", xml);
				stored.XmlAsString = original;

				// another editor's selector keeps its own list
				AffinitySelector other = Selector();
				Call(other, "EnsureChildControls");
				Call(Find(other, "lstSelector"), "EnsureChildControls");
				Call(Find(other, "lstSelector"), "clearClick", null, EventArgs.Empty);
				// Clearing the second selector still leaves two preview items in the first one, so
				// the two instances do not share a list.
				Assert.Equal(2, ((System.Collections.ArrayList)Call(selector, "GetPreviewItems")).Count);

				// an item removed while "All" is shown goes back to the available list
				DropDownList categories = (DropDownList)Field(selector, "lstCategories");
				// Choosing All and calling the change handler refreshes the available list before
				// the removal.
				categories.SelectedValue = "All";
				Call(selector, "categoryChanged", null, EventArgs.Empty);
				selected.Items.FindByText("Bin collections").Selected = true;
				Call(selector, "removeClick", null, EventArgs.Empty);
				// removeClick puts the item back into the available list while All is shown.
				Assert.NotNull(available.Items.FindByText("Bin collections"));
			});
		}

		[Fact]
		public void AMalformedCatalogueIsReportedReleasedAndFailsTheSave()
		{
			// The catalogue stops after an opening element, so parsing it fails.
			string catalogue = Path.GetTempFileName();
			File.WriteAllText(catalogue, "<items><affinity_item>");
			WebHost.Run("Templates/Article.aspx", Article + "&WBCMODE=AuthoringReedit&catalogue=" + Uri.EscapeDataString(catalogue), () =>
			{
				string file = HttpContext.Current.Request.QueryString["catalogue"];
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Links"];
				string original = stored.XmlAsString;
				AffinitySelector links = new AffinitySelector();
				links.PlaceholderToBind = "Links";
				links.XmlDataFile = file;
				// The page becomes the request handler, and the save failure is then looked for as
				// that page's last control.
				HttpContext.Current.Handler = OnPage(links);
				Call(links, "EnsureChildControls");
				Call(links, "LoadPlaceholderContentForAuthoring", Args(""));
				// An open with FileShare.None succeeds only if the selector has released the
				// catalogue; the same check is repeated after the default-content load.
				new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				// Loading default content parses the catalogue again, and the failure text is
				// written to the inner selector's error label.
				Call(links, "OnPopulatingDefaultContent", Args("Cancel"));
				new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				Label error = (Label)Field(Find(links, "lstSelector"), "lblError");
				Assert.StartsWith("PopulateList Error: ", error.Text);

				// A save with the broken catalogue leaves the stored XML unchanged and appends a
				// literal containing cmsError to the page.
				Call(links, "SavePlaceholderContent", Args("Save"));
				Assert.Equal(original, stored.XmlAsString);
				Control page = links.Page;
				Assert.Contains("cmsError", ((LiteralControl)page.Controls[page.Controls.Count - 1]).Text);
			});
		}

		[Fact]
		public void EditorAddsAnItemThatTheSelectorThenOffers()
		{
			string catalogue = Path.GetTempFileName();
			// A copy of the shipped catalogue lets the editor append an item without changing the
			// original file.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelleDor", "affinity.xml"), catalogue, true);
			WebHost.Run("Templates/Article.aspx", "WBCMODE=AuthoringNew&catalogue=" + Uri.EscapeDataString(catalogue), () =>
			{
				string file = HttpContext.Current.Request.QueryString["catalogue"];
				AffinityEditor editor = new AffinityEditor();
				editor.XmlDataFile = file;
				editor.CssError = "error";
				Call(editor, "EnsureChildControls");
				((TextBox)Find(editor, "txtDisplayText")).Text = "Parking permits";
				// The first AddItem has display text only and is refused; the message goes into
				// the last control next to the target box and carries the configured CssError
				// class.
				editor.AddItem();
				Label error = (Label)Find(editor, "txtTarget").Parent.Controls[Find(editor, "txtTarget").Parent.Controls.Count - 1];
				Assert.Equal("error", error.CssClass);
				Assert.Equal("Enter the display text, category and url of the item.", error.Text);

				((TextBox)Find(editor, "txtCategory")).Text = "Council";
				((TextBox)Find(editor, "txtUrl")).Text = "http://www.example.org/permits";
				// Once category and url are also filled in, the item is added and the message text
				// is cleared.
				editor.AddItem();
				Assert.Equal("", error.Text);

				AffinitySelector links = new AffinitySelector();
				links.PlaceholderToBind = "Links";
				links.XmlDataFile = file;
				OnPage(links);
				Call(links, "EnsureChildControls");
				// A new selector reading the same file offers the added item in its available
				// list.
				Call(links, "OnPopulatingDefaultContent", Args("Cancel"));
				ListBox available = (ListBox)Field(Find(links, "lstSelector"), "lstAvailable");
				Assert.NotNull(available.Items.FindByText("Parking permits"));
			});
		}
	}
}
