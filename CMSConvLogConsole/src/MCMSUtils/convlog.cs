using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.ContentManagement.Publishing;

namespace MCMSUtils
{
	/// <summary>
	/// Converts one IIS log file (W3C extended or NCSA common/combined) so that MCMS URLs read as
	/// MCMS object paths: '/NR/exeres/{GUID}.htm' becomes the Channel.Path or Posting.Path and
	/// '/NR/rdonlyres/{GUID}/...' the Resource.Path. Everything else on a line stays as it was.
	/// </summary>
	public class convlog
	{
		/// <summary>Report each file on the console.</summary>
		public bool bConsole = false;

		private static readonly Regex rgxExeres = new Regex(@"^/NR/exeres/(?:%7B|\{)?([0-9A-Fa-f]{8}-(?:[0-9A-Fa-f]{4}-){3}[0-9A-Fa-f]{12})(?:%7D|\})?\.htm$", RegexOptions.IgnoreCase);
		private static readonly Regex rgxRdonlyres = new Regex(@"^/NR/rdonlyres/(?:%7B|\{)?([0-9A-Fa-f]{8}-(?:[0-9A-Fa-f]{4}-){3}[0-9A-Fa-f]{12})(?:%7D|\})?/", RegexOptions.IgnoreCase);

		private CmsApplicationContext m_cmsContext;
		private int m_iUriColumn = -1;

		/// <summary>
		/// Converts strFile into a file of the same name under strOutputDirectory.
		/// </summary>
		public void ConvertFile(string strFile, string strOutputDirectory)
		{
			m_cmsContext = new CmsApplicationContext();
			m_cmsContext.AuthenticateAsCurrentUser();
			m_iUriColumn = -1;

			string strName = strFile.Substring(strFile.LastIndexOfAny(new char[] {'\\', '/'}) + 1);
			if (!strOutputDirectory.EndsWith("\\") && !strOutputDirectory.EndsWith("/"))
			{
				strOutputDirectory += Path.DirectorySeparatorChar;
			}
			string strOutput = strOutputDirectory + strName;
			if (bConsole)
			{
				Console.WriteLine("Converting {0} into {1}", strFile, strOutput);
			}

			int iLines = 0;
			// Code page 28591 maps every byte to one character and back, with no byte order mark,
			// so bytes that are not UTF-8 (IIS writes such bytes) are kept as they were.
			System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591);
			using (StreamReader reader = new StreamReader(strFile, latin1, false))
			using (StreamWriter writer = new StreamWriter(strOutput, false, latin1))
			{
				string strLine;
				while ((strLine = reader.ReadLine()) != null)
				{
					writer.WriteLine(ConvertLine(strLine));
					iLines++;
				}
			}
			if (bConsole)
			{
				Console.WriteLine("{0} lines written", iLines);
			}
		}

		/// <summary>
		/// A W3C directive line sets the columns; a data line after '#Fields:' has its cs-uri-stem
		/// converted, any other line is read as NCSA and the URL of its request is converted.
		/// </summary>
		private string ConvertLine(string strLine)
		{
			if (strLine.StartsWith("#"))
			{
				if (strLine.StartsWith("#Fields:"))
				{
					m_iUriColumn = Array.IndexOf(strLine.Substring(8).Trim().Split(' '), "cs-uri-stem");
				}
				return strLine;
			}
			int iStart, iEnd;
			if (m_iUriColumn >= 0)
			{
				// the field at m_iUriColumn, between single spaces
				iStart = 0;
				for (int i = 0; i < m_iUriColumn && iStart >= 0; i++)
				{
					iStart = strLine.IndexOf(' ', iStart);
					iStart = iStart < 0 ? -1 : iStart + 1;
				}
			}
			else
			{
				// the second word of the first quoted string: "GET /path HTTP/1.1"
				iStart = strLine.IndexOf('"');
				iStart = iStart < 0 ? -1 : strLine.IndexOf(' ', iStart);
				iStart = iStart < 0 ? -1 : iStart + 1;
			}
			if (iStart < 0)
			{
				return strLine;
			}
			iEnd = strLine.IndexOfAny(new char[] {' ', '"', '?'}, iStart);
			if (iEnd < 0)
			{
				iEnd = strLine.Length;
			}
			string strPath = ConvertUrl(strLine.Substring(iStart, iEnd - iStart));
			return strPath == null ? strLine : strLine.Substring(0, iStart) + strPath + strLine.Substring(iEnd);
		}

		/// <summary>
		/// The MCMS path of an '/NR/exeres/' or '/NR/rdonlyres/' URL, or null when the URL is
		/// neither or its GUID is unknown.
		/// </summary>
		private string ConvertUrl(string strUrl)
		{
			Match match = rgxExeres.Match(strUrl);
			if (!match.Success)
			{
				match = rgxRdonlyres.Match(strUrl);
			}
			if (!match.Success)
			{
				return null;
			}
			HierarchyItem item = m_cmsContext.Searches.GetByGuid(match.Groups[1].Value);
			return item == null ? null : item.Path;
		}
	}
}
