/*
 * Checks the log converter on W3C and NCSA log files, and checks that the console entry point
 * refuses to run without a licence. Each log goes through Convert, which writes it to a fresh
 * temporary folder, converts it into an "out" folder under the same name and reads it back. The
 * expected output is therefore the input with only the known request URLs replaced.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace VelleDor.Tests
{
	public class LogConverterTests
	{
		private const string Posting = "9A2F3C10-1B44-4D6E-8C0A-000000000011";
		private const string Channel = "9a2f3c10-1b44-4d6e-8c0a-000000000010";
		private const string Resource = "9A2F3C10-1B44-4D6E-8C0A-000000000221";
		private const string Unknown = "0F0F0F0F-1B44-4D6E-8C0A-000000000999";

		/// <summary>Converts the log written byte for byte (a Latin-1 character is one byte) and
		/// gives the output's bytes back the same way.</summary>
		private static string Convert(string name, string log)
		{
			// A GUID-named folder per call keeps runs from reading each other's output.
			string dir = Path.Combine(Path.GetTempPath(), "convlog-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "out"));
			// Writing as Latin-1 keeps the "ü" in each log as a single byte, so the comparison
			// also shows that such bytes pass through unchanged.
			File.WriteAllBytes(Path.Combine(dir, name), Encoding.GetEncoding(28591).GetBytes(log));
			MCMSUtils.convlog converter = new MCMSUtils.convlog();
			converter.ConvertFile(Path.Combine(dir, name), Path.Combine(dir, "out"));
			return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Path.Combine(dir, "out", name)));
		}

		[Fact]
		public void W3CLogUrlsBecomePaths()
		{
			string log = "#Software: Microsoft Internet Information Services 5.0\n"
				+ "#Fields: date time c-ip cs-method cs-uri-stem cs-uri-query sc-status cs(Referer)\n"
				+ "2003-01-01 10:00:00 10.0.0.1 GET /NR/exeres/" + Posting + ".htm q=m\u00fcll 200 http://x/NR/exeres/" + Posting + ".htm\n"
				+ "2003-01-01 10:00:01 10.0.0.1 GET /NR/exeres/{" + Channel + "}.htm - 200 -\n"
				+ "2003-01-01 10:00:02 10.0.0.1 GET /NR/rdonlyres/" + Resource + "/0/logo.gif - 200 -\n"
				+ "2003-01-01 10:00:03 10.0.0.1 GET /NR/exeres/" + Unknown + ".htm - 404 -\n";
			// Only request stems preceded by "GET" are replaced. The posting becomes
			// /Channels/news/item1, the braced lower-case channel GUID becomes /Channels/news, and
			// the resource path loses its GUID, "/0/" and extension to become
			// /Resources/Channels/news/logo. The referrer URL and the line with the unknown GUID
			// stay as they are.
			Assert.Equal(log.Replace("GET /NR/exeres/" + Posting + ".htm", "GET /Channels/news/item1")
				.Replace("/NR/exeres/{" + Channel + "}.htm", "/Channels/news")
				.Replace("/NR/rdonlyres/" + Resource + "/0/logo.gif", "/Resources/Channels/news/logo"), Convert("ex030101.log", log));
		}

		[Fact]
		public void NcsaLogRequestUrlsBecomePaths()
		{
			string log = "10.0.0.1 - m\u00fcller [01/Jan/2003:10:00:00 +0000] \"GET /NR/exeres/" + Posting + ".htm HTTP/1.1\" 200 512 \"/NR/exeres/" + Posting + ".htm\" \"Mozilla\"\n"
				+ "10.0.0.1 - - [01/Jan/2003:10:00:01 +0000] \"GET /NR/rdonlyres/" + Resource + "/0/logo.gif HTTP/1.1\" 200 99\n"
				+ "10.0.0.1 - - [01/Jan/2003:10:00:02 +0000] \"GET /NR/exeres/" + Unknown + ".htm HTTP/1.1\" 404 0\n";
			// Only the quoted request line changes. The referrer field holds the same posting URL
			// but is expected unchanged, and so is the unknown posting's request.
			Assert.Equal(log.Replace("GET /NR/exeres/" + Posting + ".htm", "GET /Channels/news/item1")
				.Replace("/NR/rdonlyres/" + Resource + "/0/logo.gif", "/Resources/Channels/news/logo"), Convert("nc030101.log", log));
		}

		[Fact]
		public void MainRefusesWithoutLicence()
		{
			// Main is static and non-public, so it is found through reflection on the converter's
			// assembly.
			MethodInfo main = typeof(MCMSUtils.convlog).Assembly.GetType("CMSConvLogConsole.Application")
				.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// A return value of 2 is the refusal; the arguments are a file pattern and an
				// output folder.
				Assert.Equal(2, main.Invoke(null, new object[] { new string[] { "ex*.log", "out" } }));
			}
			finally
			{
				// Restored in finally, so a failing assertion does not leave later tests writing
				// into this StringWriter.
				Console.SetOut(console);
			}
			Assert.Contains("You need a valid MSIB Plus Pack license", output.ToString());
		}
	}
}
