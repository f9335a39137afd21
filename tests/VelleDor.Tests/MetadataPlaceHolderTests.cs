/*
 * Exercises the metadata placeholder in authoring and presentation. The tests load stored elements
 * into edit controls, save posted values, report missing mandatory fields, and write meta tags
 * either into a named Literal or into the page head. The Metadata helper builds the control from a
 * configuration file, puts it on a page beside a "metaTags" literal, and makes that page the
 * current handler before building the children. Tests that change the shared Metadata placeholder
 * keep its original XML and put it back, and they read save messages from the last control on the
 * page.
 */
using System;
using System.IO;
using System.Text;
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
	public class MetadataPlaceHolderTests
	{
		private const string Article = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000013";
		/// <summary>
		/// Counts ProfileSavingEvent calls; it is reset to zero before the save it measures.
		/// </summary>
		private static int profiles;

		private static MetadataPlaceHolder Metadata(string controlToBind)
		{
			return Metadata(controlToBind, HttpContext.Current.Server.MapPath("/VelleDor/metadata.xml"));
		}

		private static MetadataPlaceHolder Metadata(string controlToBind, string configFile)
		{
			MetadataPlaceHolder metadata = new MetadataPlaceHolder();
			metadata.ID = "metadata";
			metadata.PlaceholderToBind = "Metadata";
			metadata.ConfigFile = configFile;
			metadata.ControlToBind = controlToBind;
			// The literal and the handler are set before EnsureChildControls, so both already
			// exist when the control builds its children.
			Page page = OnPage(metadata);
			Literal tags = new Literal();
			tags.ID = "metaTags";
			page.Controls.Add(tags);
			// The page becomes the request's handler, so code that reaches the page through
			// HttpContext finds this one.
			HttpContext.Current.Handler = page;
			Call(metadata, "EnsureChildControls");
			return metadata;
		}

		private static void CountProfile(object sender, ProfileSavingEventArgs e)
		{
			profiles++;
		}

		[Fact]
		public void ReeditShowsTheValuesAndSaveReportsAMissingMandatoryField()
		{
			// The form keys are the children's unique names under the container, with "$"
			// URL-encoded as %24. Title is posted empty, while Description and Subject get new
			// values.
			string form = "metadata%24AuthoringModeControlsContainer%24DC.Title=&metadata%24AuthoringModeControlsContainer%24DC.Description=About+tax&metadata%24AuthoringModeControlsContainer%24DC.Subject=Leisure";
			WebHost.Run("Templates/Article.aspx", Article + "&WBCMODE=AuthoringReedit", form, () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Metadata"];
				string original = stored.XmlAsString;
				MetadataPlaceHolder metadata = Metadata(null);
				Call(metadata, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.Equal("Council news", ((TextBox)Find(metadata, "DC.Title")).Text);
				Assert.Equal("Council", ((ListBox)Find(metadata, "DC.Subject")).SelectedValue);

				profiles = 0;
				metadata.ProfileSavingEvent += new MetadataPlaceHolder.ProfileSaving(CountProfile);
				Call(metadata, "SavePlaceholderContent", Args("Save"));
				// Three profile events are expected from this one save.
				Assert.Equal(3, profiles);
				Assert.Contains("<dc:element name=\"DC.Description\">About tax</dc:element>", stored.XmlAsString);
				Assert.Contains("<dc:element scheme=\"LGCL\" name=\"DC.Subject\">Leisure</dc:element>", stored.XmlAsString);
				// The missing Title is reported in the last control added to the page, and the
				// other fields are still written.
				Assert.Contains("Required Metadata field (Title) is missing", ((LiteralControl)metadata.Page.Controls[metadata.Page.Controls.Count - 1]).Text);
				stored.XmlAsString = original;
			});
		}

		[Fact]
		public void EncodedNamesAreLoadedAndSavedAnEmptyMandatoryListIsReportedAndAFailedSaveKeepsTheData()
		{
			string config = Path.GetTempFileName();
			// "DC Coverage" holds a space. DC.Type is a mandatory list box, and its display name
			// "Type" is what appears in the message.
			File.WriteAllText(config, "<dcc:elements xmlns:dcc=\"http://www.brivodex.com/Metadataconfig\"><dcc:element name=\"DC Coverage\" Profile=\"coverage\">Where</dcc:element>"
				+ "<dcc:element name=\"DC.Type\" displayName=\"Type\" mandatory=\"true\" size=\"3\" type=\"System.Web.UI.WebControls.ListBox\" Profile=\"type\">Kind<dcc:option name=\"Service\" value=\"Service\" /></dcc:element></dcc:elements>");
			string broken = Path.GetTempFileName();
			// The only element in this configuration has no name, and the save using it is
			// expected to fail.
			File.WriteAllText(broken, "<dcc:elements xmlns:dcc=\"http://www.brivodex.com/Metadataconfig\"><dcc:element Profile=\"none\">No name</dcc:element></dcc:elements>");
			// %2B decodes to "+", which makes this the form name of the "DC Coverage" field.
			string form = "metadata%24AuthoringModeControlsContainer%24DC%2BCoverage=Village";
			// The configuration paths travel in the query string and are read back from the
			// request inside the callback.
			WebHost.Run("Templates/Article.aspx", Article + "&WBCMODE=AuthoringReedit&config=" + Uri.EscapeDataString(config) + "&broken=" + Uri.EscapeDataString(broken), form, () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Metadata"];
				string original = stored.XmlAsString;
				string coverage = "<dc:elements xmlns:dc=\"http://www.brivodex.com/Metadata\"><dc:element name=\"DC Coverage\">Town</dc:element></dc:elements>";
				stored.XmlAsString = coverage;
				MetadataPlaceHolder metadata = Metadata(null, HttpContext.Current.Request.QueryString["config"]);
				Call(metadata, "LoadPlaceholderContentForAuthoring", Args(""));
				// The stored "DC Coverage" value is found under the control ID "DC+Coverage".
				string loaded = ((TextBox)Find(metadata, "DC+Coverage")).Text;
				Call(metadata, "SavePlaceholderContent", Args("Save"));
				string saved = stored.XmlAsString;

				stored.XmlAsString = coverage;
				MetadataPlaceHolder failing = Metadata(null, HttpContext.Current.Request.QueryString["broken"]);
				Call(failing, "SavePlaceholderContent", Args("Save"));
				string kept = stored.XmlAsString;
				// The original is restored before any assertion runs, so a failing assertion
				// cannot leave the placeholder changed.
				stored.XmlAsString = original;
				Assert.Equal("Town", loaded);
				// The value is saved back under the name with the space, not under the control ID.
				Assert.Contains("<dc:element name=\"DC Coverage\">Village</dc:element>", saved);
				Assert.Contains("Required Metadata field (Type) is missing", ((LiteralControl)metadata.Page.Controls[metadata.Page.Controls.Count - 1]).Text);
				// The failed save left the stored XML exactly as it was, and the page received a
				// message containing cmsError.
				Assert.Equal(coverage, kept);
				Assert.Contains("cmsError", ((LiteralControl)failing.Page.Controls[failing.Page.Controls.Count - 1]).Text);
			});
		}

		[Fact]
		public void PresentationWritesMetaTagsIntoTheLiteral()
		{
			WebHost.Run("Templates/Article.aspx", Article, () =>
			{
				MetadataPlaceHolder metadata = Metadata("metaTags");
				Call(metadata, "LoadPlaceholderContentForPresentation", Args(""));
				// The tags come in element order, and only Subject carries its scheme.
				Assert.Equal("<meta Name=\"DC.Title\" content=\"Council news\"><meta Name=\"DC.Subject\" content=\"Council\" scheme=\"LGCL\">",
					((Literal)metadata.Page.FindControl("metaTags")).Text);
			});
		}

		[Fact]
		public void PresentationWithoutALiteralWritesMetaTagsIntoTheHead()
		{
			WebHost.Run("Templates/Article.aspx", Article, () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Metadata"];
				string original = stored.XmlAsString;
				// A Greek title checks that non-ASCII text reaches the output intact as UTF-8.
				stored.XmlAsString = original.Replace("Council news", "Νέα");
				MemoryStream sink = new MemoryStream();
				// The sink is set before the control loads; the filter read back after loading is
				// the one the page HTML is written through.
				HttpContext.Current.Response.Filter = sink;
				// No control is named "none", so the tags are expected in the head instead.
				MetadataPlaceHolder metadata = Metadata("none");
				Call(metadata, "LoadPlaceholderContentForPresentation", Args(""));
				stored.XmlAsString = original;
				Stream filter = HttpContext.Current.Response.Filter;
				byte[] html = Encoding.ASCII.GetBytes("<html><head><title>Article</title></head><body></body></html>");
				filter.Write(html, 0, html.Length);
				// Closing flushes the filter into the sink, and the tags are expected just before
				// </head>.
				filter.Close();
				Assert.Equal("<html><head><title>Article</title><meta Name=\"DC.Title\" content=\"Νέα\"><meta Name=\"DC.Subject\" content=\"Council\" scheme=\"LGCL\"></head><body></body></html>",
					Encoding.UTF8.GetString(sink.ToArray()));
			});
		}
	}
}
