using System;
using System.Text;
using System.Web;

namespace dalbeDor.Generic.Utils
{
    internal class dalbeDorUtil
    {
        #region Web Functions
        internal static string GetBrowser(HttpRequest Request)
        {
            System.Web.HttpBrowserCapabilities myBrowserCapabilities = Request.Browser;
            return myBrowserCapabilities.Type;
        }

        private static string QueryString(HttpRequest objRequest, string strKey, int iKey)
        {
            // This reads posted form values even though it is named QueryString; a missing key
            // throws because GetValues returns null.
            return objRequest.Form.GetValues(strKey)[iKey];
        }

        internal static string QueryString(HttpRequest objRequest, string strKey)
        {
            string strRtn = "";
            strRtn = QueryString(objRequest, strKey, 0);

            return strRtn;
        }

        internal static StringBuilder QueryStringCol(HttpRequest objRequest, string strKey)
        {
            StringBuilder objRtn = new StringBuilder();
            // Unlike QueryString, this reads the URL query, and all values are joined with no
            // separator.
            string[] values = objRequest.QueryString.GetValues(strKey);
            for (int iValues = 0; iValues < values.Length; iValues++)
            {
                objRtn.Append(values[iValues]);
            }

            return objRtn;
        }

        #endregion

        /// <summary>
        /// Keeps the text after the last "^" and turns "|" into spaces, so "a^b|c" becomes "b c".
        /// </summary>
        internal static string getDisplayName(string vstrDisplayName)
        {
            string strDisplayName = vstrDisplayName;
            if (strDisplayName.IndexOf("^") > -1)
            {
                int i = strDisplayName.LastIndexOf("^");
                strDisplayName = strDisplayName.Substring(++i);
            }
            strDisplayName = strDisplayName.Replace("|", " ");
            return strDisplayName;
        }

        internal static string removeHTML(string vstrClean)
        {
            // Each pass removes every copy of the first tag, from "<" through the next ">"; a "<"
            // with no later ">" gives a negative length and throws.
            for (int iStart = vstrClean.IndexOf("<"); iStart > -1; iStart = vstrClean.IndexOf("<"))
                vstrClean = vstrClean.Replace(vstrClean.Substring(iStart, vstrClean.IndexOf(">", iStart) - (iStart - 1)), "");
            return vstrClean;
        }

        #region formatting
        internal static string formatHyperlink(string strURL, string strClass, string strDisplay)
        {
            return formatHyperlink(strURL, strClass, strDisplay, "", "");
        }

        internal static string formatHyperlink(string strURL)
        {
            return formatHyperlink(strURL, "", "Click Here", "", "");
        }

        internal static string formatHyperlink(string strURL, string strDisplay)
        {
            return formatHyperlink(strURL, "", strDisplay, "", "");
        }

        /// <summary>
        /// Empty display text becomes "Click Here", an empty target becomes "_self" and an empty
        /// title copies the display text, so the target and title attributes are always written.
        /// </summary>
        internal static string formatHyperlink(string strURL, string strClass, string strDisplay, string strTarget, string strTitle)
        {
            StringBuilder objRtn = new StringBuilder();

            // CLASS
            strDisplay = (strDisplay.Length < 1) ? "Click Here" : strDisplay;
            strTarget = (strTarget.Length < 1) ? "_self" : strTarget;
            strTitle = (strTitle.Length < 1) ? strDisplay : strTitle;

            objRtn.Append("<a ");
            if (strClass.Length > 0)
            {
                objRtn.Append(" class=\"");
                objRtn.Append(strClass);
                objRtn.Append("\"");
            }

            // URL
            objRtn.Append("href=\"");
            objRtn.Append(strURL);
            objRtn.Append("\"");

            if (strTarget.Length > 0)
            {
                objRtn.Append(" target=\"");
                objRtn.Append(strTarget);
                objRtn.Append("\"");
            }
            if (strTarget.Length > 0)
            {
                objRtn.Append(" title=\"");
                objRtn.Append(strTitle);
                objRtn.Append("\"");
            }

            objRtn.Append(">");
            objRtn.Append(strDisplay);
            objRtn.Append("</a>");

            return objRtn.ToString();
        }

        internal static string displayAsHTML(string strDisplay)
        {
            string strResults = strDisplay;
            // Adjacent tags are split first so each one is shown on its own line; the placeholders
            // are swapped for real tags last so the escaping steps do not touch them.
            strResults = strResults.Replace("><", "&gt;*BE**BR**B*&lt;");
            strResults = strResults.Replace("<", "*B*&lt;");
            strResults = strResults.Replace(">", "&gt;*BE*");
            strResults = strResults.Replace("*BR*", "<br>");
            strResults = strResults.Replace("*BE*", "</b>");
            strResults = strResults.Replace("*B*", "<b>");

            return strResults;
        }
        #endregion
    }
}
