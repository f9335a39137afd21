/*
 * Runs the BeltaLin data layer against the test database. Service areas and posts are inserted,
 * listed as XML, read through an XmlTextWriter, updated and deleted. Each name carries a fresh
 * GUID, so rows left by earlier runs do not match the XPath lookups. The remaining tests check
 * that the data utilities throw when the database port is unreachable, and that both exception
 * trace listeners release trace.log after writing.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Xml;
using VelleDor.Utilities;
using VelleDor.Utils;
using Xunit;

namespace VelleDor.Tests
{
	public class BeltaLinTests
	{
		/// <summary>
		/// Posting GUID given with braces; the post rows return it without them, as the listing
		/// assertion shows.
		/// </summary>
		private const string PostingGuid = "{9A2F3C10-1B44-4D6E-8C0A-000000000011}";
		private readonly BeltaLin belta = new BeltaLin();

		private static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>
		/// Wraps whatever the action writes in a result element so the fragment parses as one
		/// document; GetServiceItem and GetPostItem write into it, and the XPath queries then start
		/// at result.
		/// </summary>
		private static string Write(Action<XmlTextWriter> action)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("result");
			action(writer);
			writer.WriteEndElement();
			return text.ToString();
		}

		[Fact]
		public void ServiceAreaIsInsertedListedReadUpdatedAndDeleted()
		{
			string name = "area-" + Guid.NewGuid().ToString("N");
			// The root GUID goes in braced and comes back unbraced in the rootUrl attribute.
			int id = belta.InsertServiceArea(name, "Parking", "{9A2F3C10-1B44-4D6E-8C0A-000000000020}");
			Assert.True(id > 0);
			XmlElement row = (XmlElement)Load(belta.GetServiceAreas()).SelectSingleNode("data/ServiceArea[@serviceName='" + name + "']");
			Assert.Equal(id.ToString(), row.GetAttribute("areaId"));
			Assert.Equal("9A2F3C10-1B44-4D6E-8C0A-000000000020", row.GetAttribute("rootUrl"));

			string guid = null;
			// When the form flag is true the area is written under formdata, and the ref argument
			// receives the area's root GUID.
			XmlDocument form = Load(Write(w => belta.GetServiceItem(id, ref guid, w, true)));
			Assert.Equal("Parking", form.SelectSingleNode("result/formdata/displayName").InnerText);
			Assert.Equal("9A2F3C10-1B44-4D6E-8C0A-000000000020", guid);

			// a failed update reaches the caller
			Assert.ThrowsAny<Exception>(() => belta.UpdateServiceArea(id, null, "Car parks", null));
			belta.UpdateServiceArea(id, name, "Car parks", null);
			XmlDocument plain = Load(Write(w => belta.GetServiceItem(id, ref guid, w, false)));
			Assert.Equal("Car parks", plain.SelectSingleNode("result/data/ServiceArea/@displayName").Value);
			Assert.Equal("00000000-0000-0000-0000-000000000000", plain.SelectSingleNode("result/data/ServiceArea/@rootUrl").Value);

			belta.DeleteServiceArea(id);
			// Once deleted, the area is no longer in the listing.
			Assert.Null(Load(belta.GetServiceAreas()).SelectSingleNode("data/ServiceArea[@areaId='" + id + "']"));
		}

		[Fact]
		public void PostIsInsertedListedReadWithItsPostingUpdatedAndDeleted()
		{
			// A null root GUID is accepted on insert.
			int area = belta.InsertServiceArea("area-" + Guid.NewGuid().ToString("N"), "Libraries", null);
			string name = "post-" + Guid.NewGuid().ToString("N");
			belta.InsertPost(area, name, PostingGuid, "Opening hours", "Library hours");
			XmlElement row = (XmlElement)Load(belta.GetPosts()).SelectSingleNode("data/Post[@postName='" + name + "']");
			Assert.Equal(area.ToString(), row.GetAttribute("areaId"));
			Assert.Equal("9A2F3C10-1B44-4D6E-8C0A-000000000011", row.GetAttribute("postGuid"));
			int id = int.Parse(row.GetAttribute("postId"));
			string far = "post-" + Guid.NewGuid().ToString("N");
			// The id of this post is sent to the request in the far query value.
			belta.InsertPost(40000, far, PostingGuid, "Far away", "");
			int farId = int.Parse(((XmlElement)Load(belta.GetPosts()).SelectSingleNode("data/Post[@postName='" + far + "']")).GetAttribute("postId"));

			// in a web request, as the admin site reads it, with the linked posting
			WebHost.Run("default.aspx", "postId=" + id + "&far=" + farId, () =>
			{
				// In the request, GetPostItem writes the post row, then its service area, then the
				// linked posting's path under posting/path.
				int postId = int.Parse(HttpContext.Current.Request.QueryString["postId"]);
				XmlDocument item = Load(Write(w => new BeltaLin().GetPostItem(postId, w, false)));
				Assert.Equal("Library hours", item.SelectSingleNode("result/data/Post/@altText").Value);
				Assert.Equal("Libraries", item.SelectSingleNode("result/data/ServiceArea/@displayName").Value);
				Assert.Equal("/Channels/news/item1", item.SelectSingleNode("result/posting/path").InnerText);
				// an area id past 32767 is read as well
				int farPost = int.Parse(HttpContext.Current.Request.QueryString["far"]);
				Assert.NotNull(Load(Write(w => new BeltaLin().GetPostItem(farPost, w, false))).SelectSingleNode("result/posting/path"));
				// A missing stylesheet makes both XmlUtil variants throw.
				Assert.ThrowsAny<Exception>(() => XmlUtil.transformXML("<a/>", "/VelleDor/missing.xslt"));
				Assert.ThrowsAny<Exception>(() => dalbeDor.Generic.Utils.XmlUtil.transformXML("<a/>", "/VelleDor/missing.xslt"));
			});
			// Deleted here so that later listings do not include it.
			belta.DeletePost(farId);

			Assert.ThrowsAny<Exception>(() => belta.UpdatePost(id, area, null, PostingGuid, "Opening times", "Times"));
			belta.UpdatePost(id, area, name, PostingGuid, "Opening times", "Times");
			XmlDocument form = Load(Write(w => belta.GetPostItem(id, w, true)));
			Assert.Equal("Opening times", form.SelectSingleNode("result/formdata/displayName").InnerText);

			// an unknown post writes its empty row and stops before the area
			XmlDocument missing = Load(Write(w => belta.GetPostItem(-1, w, false)));
			// Nothing is written under data, and no second data element is written for an area.
			Assert.Null(missing.SelectSingleNode("result/data/*"));
			Assert.Null(missing.SelectSingleNode("result/data[2]"));

			belta.DeletePost(id);
			Assert.Null(Load(belta.GetPosts()).SelectSingleNode("data/Post[@postId='" + id + "']"));
			belta.DeleteServiceArea(area);
		}

		[Fact]
		public void UnreachableDatabaseIsRethrown()
		{
			DataUtil data = new DataUtil();
			string down = "Host=127.0.0.1;Port=1;Database=velledor;Username=velledor;Password=velledor";
			// Port 1 on loopback refuses connections, so every call below must throw.
			Assert.ThrowsAny<Exception>(() => data.ExecuteFunction(down, "InsertServiceArea", new Hashtable()));
			Assert.ThrowsAny<Exception>(() => data.SelectasForm(down, "GetServiceItem", null));
			Assert.ThrowsAny<Exception>(() => data.SelectData(down, "GetServiceAreas", null));
			Assert.ThrowsAny<Exception>(() => data.UpdateData(down, "DeletePost", null));
			dalbeDor.Generic.Utils.DataUtil news = new dalbeDor.Generic.Utils.DataUtil();
			Assert.ThrowsAny<Exception>(() => news.UpdateData(down, "DeleteHomePosting", null));
			Assert.ThrowsAny<Exception>(() => news.SelectData(down, "FindPresentationHomePostings", null));
		}

		[Fact]
		public void TraceListenersCloseTheirLogFile()
		{
			// An open with FileShare.None after each write succeeds only if the listener has
			// closed the log file.
			new ExceptionTraceListener().WriteLine(belta);
			new FileStream("trace.log", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			new dalbeDor.Generic.Utils.ExceptionTraceListener().WriteLine(belta);
			new FileStream("trace.log", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		}
	}
}
