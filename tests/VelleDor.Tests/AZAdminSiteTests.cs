/*
 * Drives the A-Z admin site over HTTP as a browser would: it sends GETs or url-encoded form POSTs
 * and checks the returned HTML by substring. Request is the single way out to the site, and Id and
 * Relink build on it to find a row's number and to walk the link picker. Each test makes its
 * records under a name with a fresh GUID suffix, so repeated runs don't collide and a list page
 * can be searched for that one row. It then deletes them at the end by posting their id back to a
 * list page. The assertions expect the repository to hold items whose fixed GUIDs resolve to the
 * paths shown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace VelleDor.Tests
{
	/// <summary>The A-Z admin site as scripts/test serves it on 127.0.0.1:8080.</summary>
	public class AZAdminSiteTests
	{
		private const string Site = "http://127.0.0.1:8080/AZ_Admin/";

		/// <summary>
		/// A null form means a GET; otherwise the form goes as a POST body. The body text and the
		/// Location header are both returned, and HttpWebRequest throws a WebException on an error
		/// status, so a page that fails fails the test.
		/// </summary>
		private static string Request(string page, string form, out string location)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + page);
			// Redirects are not followed, so a successful save shows up as its redirect's Location
			// and not as the page it points to.
			request.AllowAutoRedirect = false;
			if (form != null)
			{
				byte[] body = Encoding.UTF8.GetBytes(form);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.GetRequestStream().Write(body, 0, body.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				location = response.Headers["Location"];
				return new StreamReader(response.GetResponseStream()).ReadToEnd();
			}
		}

		/// <summary>
		/// A GET when form is left out; the Location header is dropped.
		/// </summary>
		private static string Request(string page, string form = null)
		{
			string location;
			return Request(page, form, out location);
		}

		/// <summary>
		/// Finds the list link `page?id=N"&gt;name&lt;` and returns N, e.g.
		/// `post.aspx?id=42"&gt;area3f…&lt;` gives "42"; no match gives "". The name is not
		/// escaped, which works because the tests' names are letters and hex digits only.
		/// </summary>
		private static string Id(string html, string page, string name)
		{
			return Regex.Match(html, Regex.Escape(page) + @"\?id=(\d+)"">" + name + "<").Groups[1].Value;
		}

		/// <summary>Picks a link on the area's form as pick.js does, then saves the link that the
		/// form holds after the pick, and shows the area again.</summary>
		private static string Relink(string id, string name, string field, string guid, string other)
		{
			// A post without cmdSubmit fills the picked field and blanks the other, as a pick
			// round trip; the page comes back holding the resolved link in hidden guid fields.
			string picked = Request("post.aspx?id=" + id, field + "=" + Uri.EscapeDataString(guid) + "&" + other + "=&serviceName=" + name + "&displayName=Roads");
			string form = "cmdSubmit=Save&serviceName=" + name + "&displayName=Car+parks";
			// Copies every hidden guid field the form rendered back, so the save below carries
			// exactly the link the page holds after the pick.
			foreach (Match hidden in Regex.Matches(picked, "type=\"hidden\" name=\"(guid\\w+)\" value=\"([^\"]*)\""))
			{
				form += "&" + hidden.Groups[1].Value + "=" + Uri.EscapeDataString(hidden.Groups[2].Value);
			}
			Request("post.aspx?id=" + id, form);
			return Request("post.aspx?id=" + id);
		}

		[Fact]
		public void ServiceAreaIsAddedAfterARejectedSubmitEditedAndDeleted()
		{
			// A unique name, so Id matches this row and no row left by an earlier run.
			string name = "area" + Guid.NewGuid().ToString("N");
			// a field whose name is no XML name leaves the form's data whole
			Assert.Contains("Enter the service name", Request("post.aspx", "a+b=1&cmdSubmit=Save&serviceName=&displayName=Roads"));
			// Without cmdSubmit nothing is saved; the form only shows the chosen channel's path.
			Assert.Contains("Link: /Channels/services<", Request("post.aspx", "guidChannel=%7B9A2F3C10-1B44-4D6E-8C0A-000000000020%7D&serviceName=" + name));
			string location;
			// A save that passes validation redirects to the area list; the redirect target is the
			// proof of success.
			Request("post.aspx", "cmdSubmit=Save&guidChannel=%7B9A2F3C10-1B44-4D6E-8C0A-000000000020%7D&guidPosting=&serviceName=" + name + "&displayName=Roads", out location);
			Assert.EndsWith("/section_maint.aspx", location);

			string id = Id(Request("section_maint.aspx"), "post.aspx", name);
			string form = Request("post.aspx?id=" + id);
			Assert.Contains("name=\"serviceName\" value=\"" + name + "\"", form);
			Assert.Contains("Link: /Channels/services<", form);
			// Picking a posting replaces the channel link with the posting's path.
			Assert.Contains("Link: /Channels/services/parking<", Relink(id, name, "guidPosting", "{9A2F3C10-1B44-4D6E-8C0A-000000000021}", "guidChannel"));
			// A posting outside the services channel can be linked as well.
			Assert.Contains("Link: /Channels/news/item1<", Relink(id, name, "guidPosting", "{9A2F3C10-1B44-4D6E-8C0A-000000000011}", "guidChannel"));
			// Picking a channel with the posting field blanked returns the link to the channel.
			Assert.Contains("Link: /Channels/services<", Relink(id, name, "guidChannel", "{9A2F3C10-1B44-4D6E-8C0A-000000000020}", "guidPosting"));
			Assert.Contains("<td>Car parks</td>", Request("section_maint.aspx"));

			// Posting areaId to the list deletes the area, after which its name no longer appears.
			Assert.DoesNotContain(name, Request("section_maint.aspx", "areaId=" + id));
		}

		[Fact]
		public void EntryIsAddedAfterARejectedSubmitEditedAndDeleted()
		{
			string area = "area" + Guid.NewGuid().ToString("N");
			// An area with both links empty, made only to hang the entry on; it is deleted at the
			// end.
			Request("post.aspx", "cmdSubmit=Save&guidChannel=&guidPosting=&serviceName=" + area + "&displayName=Waste");
			string areaId = Id(Request("section_maint.aspx"), "post.aspx", area);
			// The service picker lists the area under its display name, with a pick call carrying
			// its id.
			Assert.Contains("pick('areaId', '" + areaId + "')\">Waste<", Request("service_list.aspx"));

			string name = "post" + Guid.NewGuid().ToString("N");
			// Empty postName and no guidPosting must produce both validation messages in the same
			// response.
			string rejected = Request("post_form.aspx", "cmdSubmit=Save&areaId=" + areaId + "&postName=&displayName=Bins&altText=");
			Assert.Contains("Please enter a name for the post", rejected);
			Assert.Contains("Please select a posting to link to", rejected);
			string location;
			Request("post_form.aspx", "cmdSubmit=Save&areaId=" + areaId + "&guidPosting=%7B9A2F3C10-1B44-4D6E-8C0A-000000000021%7D&postName=" + name + "&displayName=Bins&altText=Bin+day", out location);
			Assert.EndsWith("/post_maint.aspx", location);

			string id = Id(Request("post_maint.aspx"), "post_form.aspx", name);
			string form = Request("post_form.aspx?id=" + id);
			Assert.Contains("Service area: Waste<", form);
			Assert.Contains("Posting: /Channels/services/parking<", form);
			Assert.Contains("name=\"altText\" value=\"Bin day\"", form);
			string picked = Request("post_form.aspx?id=" + id, "areaId=" + areaId + "&guidPosting=%7B9A2F3C10-1B44-4D6E-8C0A-000000000011%7D&postName=" + name + "&displayName=Bin+collections&altText=");
			Assert.Contains("name=\"displayName\" value=\"Bin collections\"", picked);
			Request("post_form.aspx?id=" + id, "cmdSubmit=Save&areaId=" + areaId + "&guidPosting=%7B9A2F3C10-1B44-4D6E-8C0A-000000000011%7D&postName=" + name + "&displayName=Bin+collections&altText=");
			string saved = Request("post_form.aspx?id=" + id);
			Assert.Contains("Posting: /Channels/news/item1<", saved);
			Assert.Contains("name=\"displayName\" value=\"Bin collections\"", saved);

			Assert.DoesNotContain(name, Request("post_maint.aspx", "postId=" + id));
			// Deletes the area created above; no assertion, as cleanup.
			Request("section_maint.aspx", "areaId=" + areaId);
		}

		[Fact]
		public void PickersOfferTheRepositorysChannelsAndPostings()
		{
			// requests at the same time each put the whole file in place
			System.Threading.Tasks.Parallel.For(0, 16, i => Request(i % 2 == 0 ? "channel_list.aspx" : "posting_list.aspx"));
			string channels = Request("channel.xml");
			Assert.Contains("level=\"1\" path=\"/Channels/news\"", channels);
			Assert.Contains("level=\"2\" path=\"/Channels/news/archive\"", channels);
			Assert.Contains("guid=\"{9A2F3C10-1B44-4D6E-8C0A-000000000020}\"", channels);
			// The pick call's third argument names the field to blank, matching the "other"
			// argument Relink passes.
			string postings = Request("posting_list.aspx", "guidChannel=%7B9A2F3C10-1B44-4D6E-8C0A-000000000010%7D");
			Assert.Contains("pick('guidPosting', '{9A2F3C10-1B44-4D6E-8C0A-000000000012}', 'guidChannel')\">/Channels/news/item2<", postings);
		}
	}
}
