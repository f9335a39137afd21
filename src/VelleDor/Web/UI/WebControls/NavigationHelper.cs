using System;
using System.Text;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Web;

namespace VelleDor.Web.UI.WebControls
{
	/// <summary>
	/// Generic transformation helper.
	/// </summary>
	public class NavigationHelper
	{

	    /// <summary>
	    /// Generate an XML object and then transform it using the specified XSL file.
	    /// </summary>
	    /// <param name="strXML">XML Sting that will be transformed.</param>
	    /// <param name="strXSLFile">XSLT file that will transform the XML Sting.</param>
	    /// <returns>Transformed XML</returns>
	    public static string TransformXML(string strXML, string strXSLFile)
	    {
		    // The writer below appends into this builder, so the result is read from it once the
		    // transform is done.
		    StringBuilder sb = new StringBuilder();

		    // Need to remap to XSL file location
		    strXSLFile= HttpContext.Current.Server.MapPath(strXSLFile);
		
		    // Configure to transform C# string
		    StringReader sr= new StringReader(strXML);
		    StringWriter sw = new StringWriter(sb);
		    XmlTextWriter xtw = new XmlTextWriter(sw);
		    // DTDs are parsed but the resolver is null, so external entities and DTD files are not
		    // fetched.
		    XPathDocument xpd = new XPathDocument(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
		    XslTransform xsl = new XslTransform();
		
		    try 
		    {

			    // Load and transform failures do not throw here; the returned text becomes an
			    // Error element holding the exception message and the inner exception.
			    xsl.Load(strXSLFile);
			    xsl.Transform(xpd, null, xtw);
		    }
		    catch (Exception ex)
		    {
    			sb.Append("<Error>");
			    // The message is appended without escaping, so a message containing angle brackets
			    // makes the returned Error element malformed.
			    sb.Append(ex.Message);
			    sb.Append(" - ");
			    sb.Append(ex.InnerException);
			    sb.Append("</Error>");
		    }

		    return sb.ToString();

	    }

	    /// <summary>
	    /// Generate an XML object and then transform it using the specified XSL reader.
	    /// </summary>
	    /// <param name="strXML">XML Sting that will be transformed.</param>
	    /// <param name="xmlXSL">XSL reader that will transform the XML Sting.</param>
	    /// <returns>Transformed XML</returns>
	    public static string TransformXML(string strXML, XmlTextReader xmlXSL)
	    {
		    StringBuilder sb = new StringBuilder();
		
		    // Configure to transform C# string
		    StringReader sr= new StringReader(strXML);
		    StringWriter sw = new StringWriter(sb);
		    XmlTextWriter xtw = new XmlTextWriter(sw);
		    XPathDocument xpd = new XPathDocument(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
		    XslTransform xsl = new XslTransform();
		
		    try 
		    {
			    // Unlike the file-path overload, failures propagate to the caller instead of being
			    // returned as text.
			    xsl.Load(xmlXSL);
			    xsl.Transform(xpd, null, xtw);
		    }
		    catch (Exception ex)
		    {
			    throw ex;
		    }

		    return sb.ToString();

	    }
        /// <summary>
        /// Generate an XML object and then transform it using the specified XSL file.
        /// </summary>
        /// <param name="xmlNav">XML object that will be transformed.</param>
        /// <param name="xmlXSL">XSL object that will transform the XML object.</param>
        /// <returns>Transformed XML</returns>
        public static string TransformXML(XmlDocument xmlNav, XmlReader xmlXSL)
        {
            StringBuilder sb = new StringBuilder();

            // Configure to transform C# string
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xtw = new XmlTextWriter(sw);
            XslTransform xsl = new XslTransform();

            try
            {
                xsl.Load(xmlXSL);
                // The document is transformed directly, so the caller's XmlDocument is used
                // without re-parsing any string.
                xsl.Transform(xmlNav, null, xtw);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats the Channel name taken from Virtual Channel Name
        /// </summary>
        /// <param name="vstrDisplayName">Input the Channel Name</param>
        /// <returns></returns>
        public static string GetDisplayName(string vstrDisplayName)
        {
            // Get rid of the ID portion
            string strRet = vstrDisplayName;
            // Only the text after the last caret is kept; for example "12^News|Archive" becomes
            // "News Archive". A name with no caret passes through unchanged apart from pipes, and
            // a null name throws.
            if (strRet.IndexOf("^") > -1)
            {
                int intID = strRet.LastIndexOf("^");
                intID += 1;
                // The post-increment has no effect; only intID's current value is used.
                strRet = strRet.Substring(intID++);
            }

            // Convert any pipes to blanks
            strRet = strRet.Replace("|", " ");

            return strRet;

        }

        /// <summary>
        /// Removes any HTML tags from a string.
        /// </summary>
        /// <param name="vstrClean">Escaped C# String.</param>
        /// <returns>Cleaned string</returns>
        public static string RemoveHTML(string vstrClean)
        {
            // Each pass removes the first remaining tag and every identical copy of it, then
            // searches again from the start, so for example "a<b>c</b>" becomes "ac".
            for (int i = vstrClean.IndexOf("<"); i > -1; i = vstrClean.IndexOf("<"))
            {
                int intEnd = vstrClean.IndexOf(">", i);
                // An opening bracket with no closing bracket after it ends the loop, leaving that
                // text and everything after it as is.
                if (intEnd < 0)
                {
                    break;
                }
                vstrClean = vstrClean.Replace(vstrClean.Substring(i, intEnd - (i - 1)), "");
            }
            return vstrClean;

        }

        /// <summary>
        /// Converts an input string into HTML using <b></b> to display the characters. Strictly used for debugging purposes.
        /// </summary>
        /// <param name="strDisplay">String to be converted to Bold</param>
        /// <returns></returns>
        public static string DisplayAsHTML(string strDisplay)
        {
            string Display = strDisplay;
            // Adjacent tags "><" are handled first, so each tag is put on its own line. The
            // starred markers stand in for the bold and break tags until all angle brackets have
            // been escaped; after that the markers are swapped for real tags, so the inserted tags
            // are never escaped themselves.
            Display = Display.Replace(@"><", @"&gt;*BE**BR**B*&lt;");
            Display = Display.Replace(@"<", @"*B*&lt;");
            Display = Display.Replace(@">", @"&gt;*BE*");
            Display = Display.Replace(@"*BR*", @"<br>");
            Display = Display.Replace(@"*BE*", @"</b>");
            Display = Display.Replace(@"*B*", @"<b>");
            return Display;
        }


    }
}
