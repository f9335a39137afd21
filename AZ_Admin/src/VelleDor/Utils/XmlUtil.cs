/*
 * Parses XML strings and runs XSLT stylesheets over XML, returning the results as text. The query
 * helpers load the input into a fresh XmlDocument on every call and apply an XPath expression to
 * it. The transform overloads differ only in how the input and stylesheet arrive (string,
 * server-relative file path, reader or loaded document), and all of them write through an
 * in-memory writer that is read back as a string. No state is kept between calls.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Collections;

namespace VelleDor.Utils
{
	internal class XmlUtil
	{
		/// <summary>
		/// XmlUtil constructor
		/// </summary>
		public XmlUtil()
		{
			
		}

		#region XmlNodeList handler
		/// <summary>
		/// Malformed XML or an invalid XPath expression throws to the caller, while an expression
		/// that matches nothing gives an empty list rather than null.
		/// </summary>
		public static XmlNodeList GetList(string xmlList, string xPath)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, the loader does not fetch external resources, such as DTDs, that
			// the text references.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlList);

			XmlNodeList xmlNodes = xmlDoc.SelectNodes(xPath);
			return xmlNodes;
		}

		#endregion

		#region xml extract methods
		/// <summary>
		/// Unlike GetList, this method logs and swallows failures, so a parse error, a bad
		/// expression and a missing match all return an empty string. nodeName is an XPath
		/// expression, so "root/item" returns the inner markup of the first item under root.
		/// </summary>
		public static string FindElement(string xmlData, string nodeName)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(xmlData);

				XmlNode rNode = xmlDoc.SelectSingleNode(nodeName);
				if (rNode == null) return string.Empty;

				return rNode.InnerXml;
			}
			catch(Exception ex)
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		#endregion

		#region XSL transformation methods

		/// <summary>
		/// Transform xml using the xsl filter
		/// </summary>
		/// <param name="strXML">The xml string to be transformed</param>
		/// <param name="strXSLFile">The xsl file</param>
		/// <returns>Transformed Result as a string</returns>
		public static string transformXML(string strXML, string strXSLFile)
		{

			StringBuilder sb = new StringBuilder();
			// The path is mapped against the current web request, so this overload only works
			// while an HttpContext exists.
			strXSLFile = System.Web.HttpContext.Current.Server.MapPath(strXSLFile);

			StringReader stringReader = new StringReader(strXML);
			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			XPathDocument xpathDoc = new XPathDocument(stringReader);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(strXSLFile);
				xslDoc.Transform(xpathDoc,null,xmlTextWriter);
			}
			catch(Exception ex)
			{
				// A failed load or transform is logged and rethrown, so callers get no empty or
				// partial result.
				ExceptionUtil.LogException(ex);
				throw;
			}
			// The writer chain ends in sb, so it holds the whole transform output here.
			return sb.ToString(); 
		}

		public static string transformXML(string strXML, XmlReader xmlXSL)
		{
			StringBuilder sb = new StringBuilder();

			StringReader stringReader = new StringReader(strXML);
			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			XPathDocument xpathDoc = new XPathDocument(stringReader);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(xmlXSL);
				xslDoc.Transform(xpathDoc, null, xmlTextWriter);
			}
			catch(Exception ex)
			{
				ExceptionUtil.LogException(ex);
				// As the file overload, this one logs the failure and rethrows it, so callers
				// must handle transform errors.
				throw ex;
			}
			return sb.ToString();
		}


		/// <summary>
		/// The loaded document is passed straight to the transform without being parsed again.
		/// </summary>
		public static string transformXML(XmlDocument xmlNav, XmlReader xmlXSL)
		{
			StringBuilder sb = new StringBuilder();

			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			XslTransform xslDoc = new XslTransform();

			try
			{
				xslDoc.Load(xmlXSL);
				xslDoc.Transform(xmlNav, null, xmlTextWriter);
			}
			catch(Exception ex)
			{
				ExceptionUtil.LogException(ex);
				throw ex;
			}
			return sb.ToString();
		}
		#endregion
		#region XSL transformation with Args
		public static string transformXML(XmlReader xmlXml, Hashtable colArgs, XmlReader xmlXsl)
		{
			try
			{				
				XslTransform xslTrans = new XslTransform();				
				xslTrans.Load(xmlXsl);				
				XsltArgumentList xslArgs = new XsltArgumentList();
				// Each table entry becomes a stylesheet parameter with no namespace, named by the
				// key's string form. A null table throws at this point.
				foreach(DictionaryEntry arg in colArgs)					
					xslArgs.AddParam(arg.Key.ToString(), "", arg.Value);																				
				XPathDocument xPathDoc = new XPathDocument(xmlXml);				
				MemoryStream mStream = new MemoryStream();				
				XmlTextWriter xWriter = new XmlTextWriter(mStream, Encoding.UTF8);								
				xslTrans.Transform(xPathDoc, xslArgs, xWriter);								
				// Flushing pushes buffered output into the stream, and rewinding lets the reader
				// start at the first byte. Without both steps the result would be empty or cut
				// short.
				xWriter.Flush();				
				mStream.Position = 0;				
				StreamReader sReader = new StreamReader(mStream);								
				string result = sReader.ReadToEnd();
				mStream.Close();
				return result;				
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
}
