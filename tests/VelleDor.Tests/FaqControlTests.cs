/*
 * Drives the FAQ listing control and the posting lister behind it through requests for one FAQ
 * posting. The tests cover the presentation HTML, item counting and template matching, the debug
 * XML view, and saving then reloading the authoring settings. Each test builds a control, sets
 * PlaceholderToBind, builds its children through Call, and then reads the result as HTML or as
 * child controls. The authoring test writes into the shared FaqSettings placeholder, so it puts
 * the original XML back at its end.
 */
using System.IO;
using System.Net;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class FaqControlTests
	{

		private const string FaqPosting = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000031";

		[Fact]
		public void ExamplePageRefusesWithoutLicence()
		{
			// GetResponse throws WebException on an error status. The refused page's body can
			// still be read through the exception's Response, and that is where the licence
			// message is looked for.
			WebException refused = Assert.Throws<WebException>(() => WebRequest.Create("http://127.0.0.1:8080/Templates/Faq.aspx?" + FaqPosting).GetResponse());
			Assert.Contains("You need a valid MSIB Plus Pack license", new StreamReader(refused.Response.GetResponseStream()).ReadToEnd());
		}

		[Fact]
		public void PresentationListsTheChannelsPostingsOfTheTemplateUpToTheCount()
		{
			WebHost.Run("Templates/Faq.aspx", FaqPosting, () =>
			{
				FaqControl faq = new FaqControl();
				faq.PlaceholderToBind = "FaqSettings";
				Call(faq, "EnsureChildControls");
				string html = Render(faq);
				Assert.Contains(">When are you open?</a><div class=\"Answer\">From nine to five.</div>", html);
				Assert.Contains("Behind the <b>town hall</b>.", html);
				// The presentation output carries the questions and answers but no heading text.
				Assert.DoesNotContain("Frequently asked questions", html);

				FaqControl limited = new FaqControl();
				limited.PlaceholderToBind = "FaqSettings";
				limited.MaxReturnCountInWBC = false;
				limited.MaxReturnCount = 1;
				Call(limited, "EnsureChildControls");
				html = Render(limited);
				Assert.Contains("When are you open?", html);
				Assert.DoesNotContain("Where can I park?", html);
			});
		}

		[Fact]
		public void ListerCountsEachRunAndMatchesWholeTemplateNames()
		{
			WebHost.Run("Templates/Faq.aspx", FaqPosting, () =>
			{
				Channel faqs = CmsHttpContext.Current.Channel;
				faqs.DisplayName = "Questions & answers";
				VelleDor.Utilities.postList lister = new VelleDor.Utilities.postList();
				lister.search_Channels = "/faq";
				lister.TemplateName = "FaqItem";
				lister.MaxReturn = 1;
				lister.replaceList = "<br>,";
				// The first run's result is discarded. The second run must still number its post
				// 1, so numbering is expected to restart on each getXML call rather than carry on
				// from the last one.
				lister.getXML("Answer");
				System.Xml.XmlDocument xml = lister.getXML("Answer");
				// The display name changes after the XML was built, and the assertion below
				// expects the old name, so the XML holds the name as it was when getXML ran.
				faqs.DisplayName = "Questions";
				Assert.Equal("1", xml.SelectSingleNode("//post/@number").Value);
				Assert.Equal("Questions & answers", xml.SelectSingleNode("//channel/@name").Value);

				// "FaqItems" differs only by a trailing letter, and no post may match it, because
				// template names are compared whole.
				lister.TemplateName = "FaqItems";
				Assert.Null(lister.getXML().SelectSingleNode("//post"));

				// the designer writes a hidden control or a locked setting into the page
				FaqControl faq = new FaqControl();
				faq.Visible = false;
				faq.MaxReturnPerChannelInWBC = false;
				// Both values were set away from their defaults, so the property descriptors
				// report them as worth persisting into the page markup.
				Assert.True(System.ComponentModel.TypeDescriptor.GetProperties(faq)["Visible"].ShouldSerializeValue(faq));
				Assert.True(System.ComponentModel.TypeDescriptor.GetProperties(faq)["MaxReturnPerChannelInWBC"].ShouldSerializeValue(faq));
			});
		}

		[Fact]
		public void DebugXmlShowsTheXml()
		{
			WebHost.Run("Templates/Faq.aspx", FaqPosting, () =>
			{
				FaqControl faq = new FaqControl();
				faq.PlaceholderToBind = "FaqSettings";
				faq.Mode = EnmMode.DebugXML;
				Call(faq, "EnsureChildControls");
				string html = Render(faq);
				Assert.Contains("<b>&lt;root&gt;</b><br><b>&lt;channels&gt;</b>", html);
				Assert.Contains("displayname=\"Where can I park?\"", html);
			});
		}

		[Fact]
		public void AuthoringSavesTheSettingsAndLoadsThemBack()
		{
			WebHost.Run("Templates/Faq.aspx", FaqPosting + "&WBCMODE=AuthoringReedit", () =>
			{
				XmlPlaceholder settings = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["FaqSettings"];
				// Kept so the shared placeholder can be restored after the save below rewrites it.
				string original = settings.XmlAsString;
				FaqControl faq = new FaqControl();
				faq.PlaceholderToBind = "FaqSettings";
				Call(faq, "EnsureChildControls");
				Call(faq, "LoadPlaceholderContentForAuthoring", Args(""));
				// The stored setting has reached the authoring text box; the edits below change it
				// from there.
				Assert.Equal("/faq", ((TextBox)Find(faq, "txtsearch_channels")).Text);
				((TextBox)Find(faq, "txtmaxreturn")).Text = "5";
				((TextBox)Find(faq, "txttemplatename")).Text = "Page";
				Call(faq, "SavePlaceholderContent", Args("Save"));
				Assert.Contains("<setting name=\"maxreturn\">5</setting>", settings.XmlAsString);

				FaqControl reedit = new FaqControl();
				reedit.PlaceholderToBind = "FaqSettings";
				Call(reedit, "EnsureChildControls");
				Call(reedit, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.Equal("5", ((TextBox)Find(reedit, "txtmaxreturn")).Text);
				Assert.Equal("Page", ((TextBox)Find(reedit, "txttemplatename")).Text);
				// A second, fresh control reads back what the first one saved, and the enable box
				// comes back ticked.
				Assert.True(((CheckBox)Find(reedit, "chkEnable")).Checked);
				settings.XmlAsString = original;
			});
		}
	}
}
