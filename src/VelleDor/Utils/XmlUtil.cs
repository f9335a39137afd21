/*
 * Parses XML strings for XPath lookups and runs XSLT transforms that return their output as a
 * string. GetList and FindElement load the text into an XmlDocument and query it, and FindElement
 * turns a missing node or any error into an empty string. The transformXML overloads differ in
 * where the stylesheet and input come from: a site-relative file path resolved against the current
 * request, or an already open XmlReader. Only the last overload passes stylesheet parameters and
 * writes through a UTF-8 stream.
 */
namespace VelleDor.Utils
{
  
  using System;
  using System.Xml;
  using System.Xml.Xsl;
  using System.Collections;
  using System.Xml.XPath;
  using System.IO;
  using System.Text;

  using System.Web;

	class XmlUtil
	{
		public XmlUtil()
		{
		}
		public static System.Xml.XmlNodeList GetList(string xmlList, string xPath)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(xmlList);
			XmlNodeList nodeList = xmlDoc.SelectNodes(xPath);
			return nodeList;
		}
		public static string FindElement(string xmlData, string nodeName)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				
				xmlDoc.LoadXml(xmlData);
				XmlNode node = xmlDoc.SelectSingleNode(nodeName);
				if (node == null)
				{
					return string.Empty;
				}
				// Returns the node's inner markup, not just its text: for <a><b>x</b></a> with
				// path a, the result is <b>x</b>.
				return node.InnerXml;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string transformXML(string strXML, string strXSLFile) 
		{
			StringBuilder sb = new StringBuilder();
      // Turns the site-relative path into a physical file path, so this overload needs a current
      // HTTP request.
      strXSLFile = HttpContext.Current.Server.MapPath(strXSLFile);
			StringReader srXML = new StringReader(strXML);
			StringWriter swref = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(swref);
			XPathDocument xmlDoc = new XPathDocument(srXML);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(strXSLFile);
				xslDoc.Transform(xmlDoc, null, xtw);
			}
			catch (Exception err)
			{
				// Errors are logged and rethrown, so a failed transform returns no partial output.
				ExceptionUtil.LogException(err);
				throw;
			}
      
			return sb.ToString();
		}
   
		public static string transformXML(string strXML, XmlReader xmlXSL) 
		{
			StringBuilder sb = new StringBuilder();
			StringReader srXML = new StringReader(strXML);
			StringWriter swref = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(swref);
			XPathDocument xmlDoc = new XPathDocument(srXML);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(xmlXSL);
				xslDoc.Transform(xmlDoc, null, xtw);
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				throw err;
			}
      
			return sb.ToString();
		}

		public static string transformXML(System.Xml.XmlDocument xmlNav, XmlReader xmlXSL) 
		{
			StringBuilder sb = new StringBuilder();
			StringWriter swref = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(swref);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(xmlXSL);
				xslDoc.Transform(xmlNav, null, xtw);
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				throw err;
			}
      
			return sb.ToString();
		}
     
		public static string transformXML(XmlReader xmlXml, Hashtable colArgs, XmlReader xmlXsl) 
		{
			try
			{
				XslTransform xslDoc = new XslTransform();
				xslDoc.Load(xmlXsl);
				XsltArgumentList objArgs = new XsltArgumentList();
				// Each entry becomes a stylesheet parameter with no namespace URI, named by the
				// key's text and carrying the value object; a null table throws, and that error is
				// rethrown.
				foreach (System.Collections.DictionaryEntry myEntry in colArgs)
				{
          objArgs.AddParam(myEntry.Key.ToString(),"",myEntry.Value);
				}

				XPathDocument xpDoc = new XPathDocument(xmlXml);
				MemoryStream mem = new MemoryStream();
				XmlTextWriter xtw = new XmlTextWriter(mem, System.Text.Encoding.UTF8);
				xslDoc.Transform(xpDoc, objArgs, xtw);
				xtw.Flush();
				// Rewinds after flushing so ReadToEnd returns the whole transform output instead
				// of nothing.
				mem.Position = 0;
				StreamReader theReader = new StreamReader(mem);
				String theData = theReader.ReadToEnd();
				mem.Close();
				return theData ;
			}
			catch (Exception err)
			{
				throw err;
			}
		}
	}
}
