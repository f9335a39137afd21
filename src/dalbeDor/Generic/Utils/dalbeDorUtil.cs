using System;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;

namespace dalbeDor.Generic.Utils
{
	internal class dalbeDorUtil
	{
		internal dalbeDorUtil()
		{
		}
		#region Methods
		#region Public
		/// <summary>
		/// Returns the Browser being used by the visitor on the client computer
		/// </summary>
		/// <param name="Request">HTTP Request object</param>
		/// <returns>Name of the browser used</returns>
		internal static string GetBrowser(HttpRequest Request)
		{

			HttpBrowserCapabilities objBrowser = Request.Browser;
			return objBrowser.Type;
		}
		#region HttpRequest
		/// <summary>
		/// Retrieves the value that matches the specified index and key from the form collection
		/// </summary>
		/// <param name="objRequest">An instance of the HttpRequest</param>
		/// <param name="strKey">Key by which the value has to be retrieved</param>
		/// <param name="iKey">Index in the form collection</param>
		/// <returns>Value from the form collection</returns>
		private static string FormValue(HttpRequest objRequest, string strKey, int iKey)
		{
			// Throws if the key is not in the form collection or has fewer values than the index.
			return objRequest.Form.GetValues(strKey)[iKey];
		}
		
		/// <summary>
		/// Retrieves the value that matches the first index and the specified key from the form collection.
		/// </summary>
		/// <param name="objRequest">An instance of the HttpRequest</param>
		/// <param name="strKey">Key by which the value has to be retrieved</param>
		/// <returns>Value from the form collection</returns>
		internal static string FormValue(HttpRequest objRequest, string strKey)
		{
			string strValue = "";
			strValue = FormValue(objRequest, strKey, 0);
			return strValue;
		}
		/// <summary>
		/// Retrieves a collection of values from the specified QueryString collection
		/// </summary>
		/// <param name="objRequest">An instance of the HttpRequest</param>
		/// <param name="strKey">Key by which the value has to be retrieved</param>
		/// <returns>Collection of values from the QueryString collection in a StringBuilder object</returns>
		internal static StringBuilder QueryStringCol(HttpRequest objRequest, string strKey)
		{
			
			StringBuilder sbQS = new StringBuilder();
			int iCounter;
			// GetValues returns null for a missing key, so the loop then throws; values are joined
			// with no separator.
			string[] strKeys = objRequest.QueryString.GetValues(strKey);
			for(iCounter = 0; iCounter < strKeys.Length; iCounter++)
			{
				sbQS.Append(strKeys[iCounter]);
			}
			return sbQS;
		}
		#endregion
		internal static string getDisplayName(string vstrDisplayName)
		{
			string strReturn = vstrDisplayName;
			// Only the text after the last caret is kept, and pipes become spaces, so "a^b|c"
			// gives "b c".
			if (strReturn.IndexOf("^") > -1)
			{
				int intPosition = strReturn.LastIndexOf("^");
				strReturn = strReturn.Substring(++intPosition);
			}
			strReturn = strReturn.Replace("|", " ");
			return strReturn;
		}
		/// <summary>
		/// Removes HTML tags from the specified string
		/// </summary>
		/// <param name="vstrClean">String to be removed from HTML tags</param>
		/// <returns>Clean string</returns>
		internal static string removeHTML(string vstrClean)
		{
			

			// Each pass removes every copy of the first complete tag found, then searches again
			// from the start of the string.
			int intStartPos = vstrClean.IndexOf("<");
			while (intStartPos > -1)
			{
				int intEndPos = vstrClean.IndexOf(">", intStartPos);
				// An opening bracket with no closing bracket after it ends the loop, so the rest
				// of the string stays as it is.
				if (intEndPos < 0)
					break;
				// The length runs from the bracket to the closing bracket inclusive; for "<b>" at
				// position 0 with ">" at 2, it is 2 - (0 - 1) = 3.
				vstrClean = vstrClean.Replace(vstrClean.Substring(intStartPos , 
					intEndPos - (intStartPos -1)), "" );
				intStartPos = vstrClean.IndexOf("<");
			}
			return vstrClean;
		}
		#region Hyperlinks
		/// <summary>
		/// Returns the hyperlink for the specified URL
		/// </summary>
		/// <param name="strURL">URL to which the hyperlink points</param>
		/// <param name="strClass">Name of the class to which the hyperlink belongs</param>
		/// <param name="strDisplay">Text to be displayed to the end user for the hyperlink</param>
		/// <returns>Formatted hyperlink string</returns>
		internal static string formatHyperlink(string strURL, string strClass, string strDisplay)
		{
			return formatHyperlink(strURL, strClass, strDisplay, "", "");
		}

		/// <summary>
		/// Returns the hyperlink for the specified URL
		/// </summary>
		/// <param name="strURL">URL to which the hyperlink points</param>
		/// <returns>Formatted hyperlink string</returns>
		internal static string formatHyperlink(string strURL)
		{
			return formatHyperlink(strURL, "", "Click Here", "", "");
		}
		
		/// <summary>
		/// Returns the hyperlink for the specified URL
		/// </summary>
		/// <param name="strURL">URL to which the hyperlink points</param>
		/// <param name="strDisplay">Text to be displayed to the end user for the hyperlink</param>
		/// <returns>Formatted hyperlink string</returns>
		internal static string formatHyperlink(string strURL, string strDisplay)
		{
			return formatHyperlink(strURL, "", strDisplay, "", "");
		}

		/// <summary>
		/// Returns the hyperlink for the specified URL
		/// </summary>
		/// <param name="strURL">URL to which the hyperlink points</param>
		/// <param name="strClass">Name of the class to which the hyperlink belongs</param>
		/// <param name="strDisplay">Text to be displayed to the end user for the hyperlink</param>
		/// <param name="strTarget">TARGET property of the hyperlink tag</param>
		/// <param name="strTitle">TITLE (tooltip) property of the hyperlink tag</param>
		/// <returns>Formatted hyperlink string</returns>
		internal static string formatHyperlink(string strURL, string strClass, string strDisplay, 
			string strTarget, string strTitle)
		{
			StringBuilder sbHyperlink = new StringBuilder();

			// Empty display, target and title values are filled in before the tag is built, so the
			// target test below always passes.
			strDisplay	= (strDisplay.Length < 1)	? "Click Here"	: strDisplay;
			strTarget	= (strTarget.Length < 1)	? "_self"		: strTarget;
			// The title falls back to the display text after that text has already had its own
			// default applied.
			strTitle	= (strTitle.Length < 1)		? strDisplay	: strTitle;
			
			// The class attribute starts with a space after "<a " and ends without one before
			// href, so the markup depends on the browser accepting it.
			sbHyperlink.Append("<a ");
			if (strClass.Length > 0)
			{
				sbHyperlink.Append(" class=\"");
				sbHyperlink.Append(strClass);
				sbHyperlink.Append("\"");
			}
			sbHyperlink.Append("href=\"");
			sbHyperlink.Append(strURL);
			sbHyperlink.Append("\"");
			if (strTarget.Length > 0)
			{
				sbHyperlink.Append(" target=\"");
				sbHyperlink.Append(strTarget);
				sbHyperlink.Append("\"");
			}
			if (strTarget.Length > 0)
			{
				sbHyperlink.Append(" title=\"");
				sbHyperlink.Append(strTitle);
				sbHyperlink.Append("\"");
			}
			sbHyperlink.Append(">");
			sbHyperlink.Append(strDisplay);
			sbHyperlink.Append("</a>");
			
			return sbHyperlink.ToString();
		}
		#endregion
		internal static string displayAsHTML(string strDisplay)
		{
			
			string strDisp = strDisplay;
			// The "><" pair is handled first, so adjacent tags get a line break between them
			// before the single brackets are replaced.
			strDisp = strDisp.Replace("><", "&gt;*BE**BR**B*&lt;");
			// Marker tokens stand in for real tags until every bracket has been escaped; replacing
			// them earlier would have their own brackets escaped too.
			strDisp = strDisp.Replace("<", "*B*&lt;");
			strDisp = strDisp.Replace(">", "&gt;*BE*");
			strDisp = strDisp.Replace("*BR*", "<br>");
			strDisp = strDisp.Replace("*BE*", "</b>");
			strDisp = strDisp.Replace("*B*", "<b>");
			

			return strDisp;
		}
		#endregion
		#endregion
	}
}
