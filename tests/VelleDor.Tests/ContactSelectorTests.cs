/*
 * Tests the contact selector placeholder on a contact template. Authoring a new page shows a
 * channel tree of contacts and saves the picked contact under the configured node name, reedit
 * restores the contact and its ticks, and presentation renders only the ticked fields. The helpers
 * search the control tree depth-first for the selected-contact label and for the literal that
 * holds the tree.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class ContactSelectorTests
	{
		private const string LibraryPage = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000022";
		/// <summary>
		/// GUID of the contact posting that the tree and the stored XML refer to.
		/// </summary>
		private const string Librarian = "{9A2F3C10-1B44-4D6E-8C0A-000000000042}";

		/// <summary>
		/// Configures the selector with the person node name, the contacts channel and its
		/// stylesheets, puts it on a page and creates its child controls.
		/// </summary>
		private static ContactSelector OnPage()
		{
			ContactSelector contact = new ContactSelector();
			contact.PlaceholderToBind = "Contact";
			contact.NodeName = "person";
			contact.StartChannelPath = "/Channels/contacts";
			contact.XSLPathAuthoringTreeview = "/VelleDor/auth_treeview.xslt";
			contact.XSLPathPresentation = "/VelleDor/contact_presentation.xslt";
			contact.NoContactDefinedText = "Nobody yet";
			Placeholders.OnPage(contact);
			Call(contact, "EnsureChildControls");
			return contact;
		}

		/// <summary>
		/// Depth-first search for the label whose id attribute is lblSelectedPostPath; returns null
		/// if there is none.
		/// </summary>
		private static Label SelectedLabel(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				Label label = child as Label ?? SelectedLabel(child);
				if (label != null && label.Attributes["id"] == "lblSelectedPostPath")
				{
					return label;
				}
			}
			return null;
		}

		/// <summary>The text of the literal holding the channel tree.</summary>
		private static string Tree(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				Literal literal = child as Literal;
				// The tree literal is recognised by its leading <ul>; any other child is searched
				// recursively.
				string tree = literal != null && literal.Text.StartsWith("<ul>") ? literal.Text : Tree(child);
				if (tree != null)
				{
					return tree;
				}
			}
			return null;
		}

		[Fact]
		public void NewPageOffersTheTreeAndSavesThePickedContactUnderItsNodeName()
		{
			// The posted txtSelectedPostGuid field carries the picked contact's GUID, which the
			// save writes into contactGuid.
			WebHost.Run("Templates/Contact.aspx", LibraryPage + "&WBCMODE=AuthoringNew", "txtSelectedPostGuid=" + System.Uri.EscapeDataString(Librarian), () =>
			{
				ContactSelector contact = OnPage();
				contact.VisibleByDefaultInPresentation = true;
				Call(contact, "LoadPlaceholderContentForAuthoring", Args(""));
				string tree = Tree(contact);
				Assert.Contains("javascript:insertGuid('" + Librarian + "', 'Ann Reed')", tree);
				// Contacts that are not yet approved are left out of the tree.
				Assert.DoesNotContain("Not yet approved", tree);
				Assert.Equal("Nobody yet", SelectedLabel(contact).Text);
				Assert.True(((CheckBox)Find(contact, "chk_Mail")).Checked);
				// A new page ticks the fields by default except phone, which matches the saved
				// attributes checked below.
				Assert.False(((CheckBox)Find(contact, "chk_Phone")).Checked);

				Call(contact, "SavePlaceholderContent", Args("Save"));
				string xml = ((XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Contact"]).XmlAsString;
				Assert.StartsWith("<person enabled=\"True\"", xml);
				Assert.Contains("<contactGuid>" + Librarian + "</contactGuid>", xml);
				Assert.Contains("Name=\"True\" Mail=\"True\" Phone=\"False\" MoreInfoURL=\"True\"", xml);
			});
		}

		[Fact]
		public void ReeditRestoresTheContactAndTicks()
		{
			WebHost.Run("Templates/Contact.aspx", LibraryPage + "&WBCMODE=AuthoringReedit", () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Contact"];
				// The root element is renamed so that it matches the person NodeName configured on
				// the selector.
				stored.XmlAsString = stored.XmlAsString.Replace("<contact ", "<person ").Replace("</contact>", "</person>");
				ContactSelector contact = OnPage();
				Call(contact, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.Equal("Ann Reed", SelectedLabel(contact).Text);
				Assert.True(((CheckBox)Find(contact, "chk_Name")).Checked);
				Assert.False(((CheckBox)Find(contact, "chk_Phone")).Checked);
				// With a contact restored, the edit button is enabled.
				Assert.True(((Button)Find(contact, "btnEdit")).Enabled);
			});
		}

		[Fact]
		public void PresentationShowsTheTickedValuesOfTheContact()
		{
			WebHost.Run("Templates/Contact.aspx", LibraryPage, () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Contact"];
				stored.XmlAsString = stored.XmlAsString.Replace("<contact ", "<person ").Replace("</contact>", "</person>");
				ContactSelector contact = OnPage();
				// Each ReplaceList entry is substituted in the presented text, so an @ is shown as
				// ' at '.
				contact.ReplaceList = "@,.reed";
				contact.ReplaceValues = " at ";
				Call(contact, "LoadPlaceholderContentForPresentation", Args(""));
				string html = Render(contact);
				Assert.Contains("Ann Reed", html);
				Assert.Contains("ann at example.org", html);
				Assert.Contains("http://www.example.org/libraries", html);
				// Phone is not ticked in the stored XML, so the number is not rendered.
				Assert.DoesNotContain("01234", html);
				// The contact links to its posting through the Page template by node GUID.
				Assert.Contains("href=\"/Templates/Page.aspx?NRNODEGUID=", html);

				// a placeholder saved without a contact shows none
				string saved = stored.XmlAsString;
				// The XML is emptied only for this load and restored right after it, so the rest
				// of the request keeps the data.
				stored.XmlAsString = "";
				ContactSelector none = OnPage();
				Call(none, "LoadPlaceholderContentForPresentation", Args(""));
				stored.XmlAsString = saved;
				Assert.DoesNotContain("Ann Reed", Render(none));
			});
		}
	}
}
