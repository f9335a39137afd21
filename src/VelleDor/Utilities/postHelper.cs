using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using System.IO;

namespace VelleDor.Utilities
{
    internal class postHelper
    {
        public postHelper()
        {
         }
		/// <summary>
		/// transforms XML
		/// </summary>
		/// <param name="strXML">XML to be converted as a string</param>
		/// <param name="strXSLFile">Path to the XSL file </param>
		/// <returns>string</returns>
        public static string transformXML(string strXML, string strXSLFile)
        {
            // The XmlTextWriter writes into this builder, so the transform output and any error
            // text end up in the one returned string.
            StringBuilder sbResults=new StringBuilder();
			// Decalre an XSLT Object	
			// Execute the XSLT Object
			strXSLFile=HttpContext.Current.Server.MapPath(strXSLFile);

	 		StringReader sr     = new StringReader(strXML);
			StringWriter sw     = new StringWriter(sbResults);
			XmlTextWriter xw   = new XmlTextWriter(sw);
  
			XPathDocument xdoc ;
  
			// The document is formatted in XML Format
		   xdoc           = new XPathDocument(sr);
		   XslTransform  xt  = new XslTransform();

			try         
			{
				xt.Load (strXSLFile);
				xt.Transform(xdoc,null, xw);
				
			}
			catch (Exception e)
			{
				// Failures are reported inline as an Error element instead of thrown, so callers
				// must inspect the returned text.
				sbResults.Append("<Error>");
				sbResults.Append(e.Message);
				sbResults.Append(" - ");
				sbResults.Append(e.InnerException);
				sbResults.Append("</Error>");
			}
			return sbResults.ToString();    
        }
        /// <summary>
        /// Unlike the path overload, this one rethrows failures, so the caller handles load and
        /// transform errors.
        /// </summary>
        public static string transformXML(string strXML, System.Xml.XmlTextReader xmlXSL)
        {
            StringBuilder sbResults=new StringBuilder();
 
            StringReader sr     = new StringReader(strXML);
            StringWriter sw     = new StringWriter(sbResults);
            XmlTextWriter xw   = new XmlTextWriter(sw);
  
            // The document is formatted in XML Format
            XPathDocument xdoc           = new XPathDocument(sr);
            XslTransform  xt  = new XslTransform();

            try
            {
                xt.Load (xmlXSL);
                xt.Transform(xdoc,null, xw);
            }
            catch (Exception e)
            {
                throw e;
            }

            return sbResults.ToString();    
        }
        /// <summary>
        /// Transforms XML
        /// </summary>
        /// <param name="xmlNav">XML To Transform</param>
        /// <param name="xmlXSL">XSLT Document</param>
        /// <returns></returns>
        public static string transformXML(XmlDocument xmlNav, XmlReader xmlXSL, XsltArgumentList xslArgs)
        {
            StringBuilder sbResults = new StringBuilder();
            StringWriter sw = new StringWriter(sbResults);
            XmlTextWriter xw = new XmlTextWriter(sw);
            XslTransform xt = new XslTransform();

            try
            {
                xt.Load(xmlXSL);
                xt.Transform(xmlNav, xslArgs, xw);
            }
            catch (Exception err)
            {
                throw err;
            }

            return sbResults.ToString();
        }
        /// <summary>
        /// Marks up XML text for display: tags become bold escaped text, and each "&gt;&lt;"
        /// boundary gets a line break between the two tags.
        /// </summary>
        public static string displayAsHTML(string strDisplay)
        {
            string sReturn= strDisplay;
            // Runs first so that adjacent tags are split before the lone brackets are replaced;
            // "<a><b>" becomes "<b>&lt;a&gt;</b><br><b>&lt;b&gt;</b>".
            sReturn=sReturn.Replace("><","&gt;*BE**BR**B*&lt;");
            sReturn=sReturn.Replace("<","*B*&lt;");
            sReturn=sReturn.Replace(">","&gt;*BE*");
            // Placeholder tokens are expanded only after every bracket is escaped, so the inserted
            // tags themselves stay unescaped.
            sReturn=sReturn.Replace("*BR*","<br>");
            sReturn=sReturn.Replace("*BE*","</b>");
            sReturn=sReturn.Replace("*B*","<b>");
            return sReturn;
        }
  
    }
}
