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
		private static int profiles;

		private static MetadataPlaceHolder Metadata(string controlToBind)
		{
			MetadataPlaceHolder metadata = new MetadataPlaceHolder();
			metadata.ID = "metadata";
			metadata.PlaceholderToBind = "Metadata";
			metadata.ConfigFile = HttpContext.Current.Server.MapPath("/VelleDor/metadata.xml");
			metadata.ControlToBind = controlToBind;
			Page page = OnPage(metadata);
			Literal tags = new Literal();
			tags.ID = "metaTags";
			page.Controls.Add(tags);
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
				Assert.Equal(3, profiles);
				Assert.Contains("<dc:element name=\"DC.Description\">About tax</dc:element>", stored.XmlAsString);
				Assert.Contains("<dc:element scheme=\"LGCL\" name=\"DC.Subject\">Leisure</dc:element>", stored.XmlAsString);
				Assert.Contains("Required Metadata field (Title) is missing", ((LiteralControl)metadata.Page.Controls[metadata.Page.Controls.Count - 1]).Text);
				stored.XmlAsString = original;
			});
		}

		[Fact]
		public void PresentationWritesMetaTagsIntoTheLiteral()
		{
			WebHost.Run("Templates/Article.aspx", Article, () =>
			{
				MetadataPlaceHolder metadata = Metadata("metaTags");
				Call(metadata, "LoadPlaceholderContentForPresentation", Args(""));
				Assert.Equal("<meta Name=\"DC.Title\" content=\"Council news\"><meta Name=\"DC.Subject\" content=\"Council\" scheme=\"LGCL\">",
					((Literal)metadata.Page.FindControl("metaTags")).Text);
			});
		}

		[Fact]
		public void PresentationWithoutALiteralWritesMetaTagsIntoTheHead()
		{
			WebHost.Run("Templates/Article.aspx", Article, () =>
			{
				MemoryStream sink = new MemoryStream();
				HttpContext.Current.Response.Filter = sink;
				MetadataPlaceHolder metadata = Metadata("none");
				Call(metadata, "LoadPlaceholderContentForPresentation", Args(""));
				Stream filter = HttpContext.Current.Response.Filter;
				byte[] html = Encoding.ASCII.GetBytes("<html><head><title>Article</title></head><body></body></html>");
				filter.Write(html, 0, html.Length);
				filter.Close();
				Assert.Equal("<html><head><title>Article</title><meta Name=\"DC.Title\" content=\"Council news\"><meta Name=\"DC.Subject\" content=\"Council\" scheme=\"LGCL\"></head><body></body></html>",
					Encoding.ASCII.GetString(sink.ToArray()));
			});
		}
	}
}
