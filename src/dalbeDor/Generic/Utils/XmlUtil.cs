using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;
using System.IO;
using System.Collections;
using System.Web;
using dalbeDor.Generic.Utils;

namespace dalbeDor.Generic.Utils
{
	internal class XmlUtil
	{
		internal XmlUtil()
		{
		}

		internal static XmlNodeList GetList(string xmlList, string xPath)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the text is
			// loaded.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlList);
			XmlNodeList nodeList = xmlDoc.SelectNodes(xPath);

			return nodeList;
		}


		/// <summary>
		/// Returns the inner markup of the first node matching the path, or an empty string when
		/// nothing matches or the text cannot be parsed.
		/// </summary>
		internal static string FindElement(string xmlData, string nodeName)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(xmlData);
				XmlNode node = xmlDoc.SelectSingleNode(nodeName);

				if(node == null)
				{
					return string.Empty;
				}
				else
				{
					return node.InnerXml;
				}
			}
			catch(Exception exp)
			{
				ExceptionUtil.LogException(exp);
				return string.Empty;
			}
		}
		internal static string transformXML(string strXML, string strXSLFile)
		{
			StringBuilder strTempHTML = new StringBuilder();
			// The path is resolved against the site root, so this needs a live HttpContext;
			// outside a request HttpContext.Current is null and this line throws before the try
			// below.
			strXSLFile = HttpContext.Current.Server.MapPath(strXSLFile);
			// Create the required input objects to the Transform method
			StringReader xmlReader = new StringReader(strXML);
			StringWriter strWriter = new StringWriter(strTempHTML);
			XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
			XPathDocument xpathDoc = new XPathDocument(xmlReader);
			XslTransform xsl = new XslTransform();
			try
			{
				xsl.Load(strXSLFile);
				xsl.Transform(xpathDoc, null, xmlWriter);
			}
			catch(Exception exp)
			{
				// Errors here are logged and passed on, so a stylesheet that fails to load or
				// transform yields an exception rather than an empty or partial string.
				ExceptionUtil.LogException(exp);
				throw;
			}
			return(strTempHTML.ToString());
		}

		internal static string transformXML(string strXML, System.Xml.XmlReader xmlXSL)
		{
			StringBuilder strTempHTML = new StringBuilder();
			// Create the required input objects to the Transform method
			StringReader xmlReader = new StringReader(strXML);
			StringWriter strWriter = new StringWriter(strTempHTML);
			XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
			XPathDocument xpathDoc = new XPathDocument(xmlReader);
			XslTransform xsl = new XslTransform();
			try
			{
				xsl.Load(xmlXSL);
				xsl.Transform(xpathDoc, null, xmlWriter);
			}
			catch(Exception exp)
			{
				ExceptionUtil.LogException(exp);
				// Unlike the file-path overload, this one logs and rethrows, so callers see the
				// failure.
				throw exp;
			}
			return(strTempHTML.ToString());
		}

		internal static string transformXML(XmlDocument xmlNav, System.Xml.XmlReader xmlXSL)
		{
			StringBuilder strTempHTML = new StringBuilder();
			StringWriter strWriter = new StringWriter(strTempHTML);
			XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
			XslTransform xsl = new XslTransform();
			try
			{
				xsl.Load(xmlXSL);
				xsl.Transform(xmlNav, null, xmlWriter);
			}
			catch(Exception exp)
			{
				ExceptionUtil.LogException(exp);
				throw exp;
			}
			return(strTempHTML.ToString());
		}

		internal static string transformXML(System.Xml.XmlReader xmlXml,Hashtable colArgs, System.Xml.XmlReader xmlXsl)
		{
			try
			{
				// Create the XslTransform and load the stylesheet.
				XslTransform xslt = new XslTransform();
				xslt.Load(xmlXsl);

				XsltArgumentList xslArg = new XsltArgumentList();
				foreach(DictionaryEntry entry in colArgs)
				{
					// Each key becomes a stylesheet parameter with an empty namespace URI; a null
					// colArgs fails here before any output is written.
					xslArg.AddParam(entry.Key.ToString(), "", entry.Value);
				}
				// Create an XPathDocument, which the XslTransform can process.
				XPathDocument xpathDoc = new XPathDocument(xmlXml);

				// Transform the data and send the output to a MemortyStream.
				MemoryStream ms = new MemoryStream();

				// Output is written as UTF-8 bytes, so the writer is flushed and the stream
				// rewound to 0 before it is read back as a string.
				XmlTextWriter myWriter = new XmlTextWriter(ms , Encoding.UTF8);
				xslt.Transform(xpathDoc, xslArg, myWriter);
				// Flush the contents of the XmlTextWriter to the MemoryStream.
				myWriter.Flush();

				// Read the contents of the MemoryStream back into a string.
				ms.Position = 0;
				StreamReader reader = new StreamReader(ms);
				string strOutput = reader.ReadToEnd();
				ms.Close();
				return strOutput;
			}
			catch(Exception exp)
			{
				throw exp;
			}

		}
	}
}
