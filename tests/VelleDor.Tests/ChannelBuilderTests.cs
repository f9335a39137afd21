/*
 * Tests the channel-building tools. csvToXML turns a comma-indented, pipe-separated CSV outline
 * into nested channel XML, and InformationArchitectureBuilder creates channels from that XML under
 * a base path, then commits to the repository file that the tests read back. Parallel test runs
 * are switched off for the whole assembly because the test classes work on common state.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.ContentManagement.Publishing;
using VelleDor.Utilities;
using Xunit;

// the tests share one repository and one database
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelleDor.Tests
{
	public class ChannelBuilderTests
	{
		/// <summary>
		/// Writes the content to a uniquely named temporary file and returns its path.
		/// </summary>
		private static string TempFile(string content)
		{
			string file = Path.Combine(Path.GetTempPath(), "builder-" + Guid.NewGuid().ToString("N"));
			File.WriteAllText(file, content);
			return file;
		}

		/// <summary>The repository file as the builder's commit left it.</summary>
		private static XmlDocument SavedRepository()
		{
			XmlDocument saved = new XmlDocument();
			saved.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "repository.xml"));
			return saved;
		}

		[Fact]
		public void CsvBecomesNestedChannelXml()
		{
			string xml = TempFile("");
			// Leading commas give the depth and a pipe separates name from display name; in names,
			// spaces and punctuation become underscores, so About Us gives About_Us and Staff!
			// gives Staff_, while the display name keeps the original text.
			new csvToXML(TempFile("About Us|About us\n,Our history\n,,1990s\n,Staff!\nContact\n"), xml).convertFile();
			XmlDocument doc = new XmlDocument();
			doc.Load(xml);
			Assert.Equal("About_Us", doc.SelectSingleNode("/nav/channel[1]/@name").Value);
			Assert.Equal("About us", doc.SelectSingleNode("/nav/channel[1]/@display_name").Value);
			Assert.Equal("1990s", doc.SelectSingleNode("/nav/channel[1]/channel[@name='Our_history']/channel/@name").Value);
			Assert.Equal("Staff!", doc.SelectSingleNode("/nav/channel[1]/channel[@name='Staff_']/@display_name").Value);
			Assert.Equal("Contact", doc.SelectSingleNode("/nav/channel[2]/@name").Value);

			// a row that skips a level nests one deeper; a shallower row closes only what was opened
			new csvToXML(TempFile("A\n,,B\n,C\nD\n"), xml).convertFile();
			doc.Load(xml);
			// B is written two levels below A but still becomes A's first child, and C at depth
			// one follows it as the second child.
			Assert.Equal("B,C", doc.SelectSingleNode("/nav/channel[@name='A']/channel[1]/@name").Value + "," + doc.SelectSingleNode("/nav/channel[@name='A']/channel[2]/@name").Value);
			Assert.Equal("D", doc.SelectSingleNode("/nav/channel[2]/@name").Value);

			// An empty CSV still produces a nav root element.
			new csvToXML(TempFile(""), xml).convertFile();
			doc.Load(xml);
			Assert.Equal("nav", doc.DocumentElement.Name);

			// a failed conversion leaves neither file open
			string csv = TempFile("A\n");
			// A '::' separator argument makes the conversion throw; the FileStream opens that
			// follow succeed only if both files were released.
			Assert.ThrowsAny<Exception>(() => new csvToXML(csv, xml, "::").convertFile());
			new FileStream(csv, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			new FileStream(xml, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		}

		[Fact]
		public void BuilderCreatesChannelsUnderTheBaseChannelAndCommits()
		{
			string name = "built" + Guid.NewGuid().ToString("N");
			// XML comments are skipped; an empty display_name falls back to the name, as b shows,
			// and hiddenWhenPublished becomes the hidden attribute.
			string xml = TempFile("<?xml version=\"1.0\"?><!-- built by hand --><nav><channel name=\"a\" display_name=\"A\"><!-- b is hidden --><channel name=\"b\" display_name=\"\" hiddenWhenPublished=\"true\"/></channel><channel name=\"c\" display_name=\"C\"/></nav>");
			InformationArchitectureBuilder builder = new InformationArchitectureBuilder();
			builder.beginBuild("/Channels/" + name, "editor", "velledor", "editor", xml);
			// Four channels are counted: the base channel plus a, b and c.
			Assert.Equal(4, builder.ChannelsCreated);

			XmlDocument saved = SavedRepository();
			XmlNode channel = saved.SelectSingleNode("/repository/channel/channel[@name='" + name + "']");
			Assert.Equal("A", channel.SelectSingleNode("channel[@name='a']/@displayName").Value);
			Assert.Equal("b", channel.SelectSingleNode("channel[@name='a']/channel/@displayName").Value);
			Assert.Equal("true", channel.SelectSingleNode("channel[@name='a']/channel/@hidden").Value);
			Assert.NotNull(channel.SelectSingleNode("channel[@name='c']"));
		}

		[Fact]
		public void BaseChannelWithoutParentBuildsUnderTheRoot()
		{
			string name = "rooted" + Guid.NewGuid().ToString("N");
			InformationArchitectureBuilder builder = new InformationArchitectureBuilder();
			// The base path's parent does not exist, so only the single channel from the XML is
			// created, and it is placed directly under the root channel.
			builder.beginBuild("/Channels/nowhere" + name + "/deeper/", "editor", "velledor", "editor", TempFile("<nav><channel name=\"" + name + "\" display_name=\"R\"/></nav>"));
			Assert.Equal(1, builder.ChannelsCreated);

			XmlDocument saved = SavedRepository();
			Assert.NotNull(saved.SelectSingleNode("/repository/channel/channel[@name='" + name + "']"));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			// With the throw flag true, a wrong password raises access denied with an inner
			// message about the password; with the flag false the same check returns false.
			InformationArchitectureBuilder.userTicket ticket = new InformationArchitectureBuilder.userTicket();
			ticket.UserName = "editor";
			ticket.Domain = "WINNT://velledor";
			ticket.Password = "wrong";
			InformationArchitectureBuilder builder = new InformationArchitectureBuilder();
			CmsAccessDeniedException denied = Assert.Throws<CmsAccessDeniedException>(() => builder.authenticateUser(new CmsApplicationContext(), ticket, true));
			Assert.Contains("password", denied.InnerException.Message);
			Assert.False(builder.authenticateUser(new CmsApplicationContext(), ticket, false));
		}
	}
}
