using System;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Resources;
using System.Web.SessionState;

using Microsoft.ContentManagement.WebControls;

namespace VelleDor.Utils
{
	internal class VELSAVOHelper
	{
		#region Session RETRIEVAL Methods

		/// <summary>
		/// Session keys are the ToString names of these members ("textSize", "cssColor"), so
		/// renaming a member changes the key and loses stored values.
		/// </summary>
		internal enum sessionValues
		{
			textSize = 1,
			cssColor = 2
		}

		/// <summary>retrieve int from current session</summary>
		/// <param name="curSession">Current Session State</param>
		/// <param name="sValue">Session Value to check</param>
		/// <returns>Int value held by session</returns>
		internal static int getSessionInt(HttpSessionState curSession, sessionValues sValue)
		{
			return getSessionInt(curSession, sValue, 0);
		}

		/// <summary>retrieve int from current session</summary>
		/// <param name="curSession">Current Session State</param>
		/// <param name="sValue">Session Value to check</param>
		/// <returns>Int value held by session, defaultValue if empty or invalid</returns>
		internal static int getSessionInt(HttpSessionState curSession, sessionValues sValue, int defaultValue)
		{
			int vintSessionValue = defaultValue;

			try
			{
				// A missing entry (null unboxed) or a non-int value throws, and the default is
				// returned instead.
				vintSessionValue = (int)curSession[getSessionValueName(sValue)];
			}
			catch
			{
				vintSessionValue = defaultValue;
			}
			return vintSessionValue;
		}

		/// <summary>set int on session</summary>
		/// <param name="curSession">Current Session State</param>
		/// <param name="sValue">Session Value to set</param>
		/// <param name="iValue">iValue to apply</param>
		internal static void setSessionInt(HttpSessionState curSession, sessionValues sValue, int iValue)
		{
			try
			{
				// This throws when session state is unavailable to the page, and is rethrown with
				// a configuration message.
				curSession[getSessionValueName(sValue)] = iValue;
			}
			catch
			{
				throw new Exception("ASP.NET Session state must enabled for the Accessibility control to function. Check web.config settings.");
			}
		}

		#endregion

		#region Enum Getter Methods

		/// <summary>
		/// Numbers travel in query strings and the session. Names become stylesheet file names, for
		/// example large.css. Bounds assume contiguous values from 1 to the maximum.
		/// </summary>
		internal enum textSize
		{
			smaller = 1,	// previous default
			small = 2,
			normal = 3,
			large = 4,
			larger = 5
		}

		internal enum colorScheme
		{
			normal = 1,
			highcontrast = 2
		}

		/// <summary>
		/// This is the upper bound for the increase link. Keep it equal to the last member.
		/// </summary>
		internal static int maxTextSize
		{
			get { return ((int)(VELSAVOHelper.textSize.larger)); }
		}

		internal static int maxColorScheme
		{
			get { return ((int)(VELSAVOHelper.colorScheme.highcontrast)); }
		}

		internal static string getTextSizeName(int iSize)
		{
			return getTextSizeName((textSize)iSize);
		}

		internal static string getTextSizeName(textSize sSize)
		{
			return sSize.ToString();
		}

		internal static string getColorSchemeName(int iScheme)
		{
			return getColorSchemeName((colorScheme)iScheme);
		}

		internal static string getColorSchemeName(colorScheme enmScheme)
		{
			return enmScheme.ToString();
		}

		internal static string getSessionValueName(int iValue)
		{
			return getSessionValueName((sessionValues)iValue);
		}

		internal static string getSessionValueName(sessionValues sValue)
		{
			string vstrResult = sValue.ToString();
			return vstrResult;
		}


		#endregion

		#region Html Manipulation Methods
		internal static string siteRoot()
		{
			return "pluspackshire";
		}
		/// <summary>Removes HTML</summary>
		/// <param name="vstrClean">The string to remove the HTML from</param>
		/// <returns>A string with the HTML removed</returns>
		internal static string removeHTML(string vstrClean)
		{
			int i = vstrClean.IndexOf("<");
			// A '<' with no '>' after it ends the loop, so the rest of the text stays as it is.
			while (i > -1 && vstrClean.IndexOf(">", i) > -1)
			{
				// This removes from '<' through the next '>' inclusive: length = end - i + 1.
				// Worked example: "a<b>c" has i=1 and end=3, so "<b>" is removed everywhere,
				// giving "ac".
				vstrClean = vstrClean.Replace(vstrClean.Substring(i, vstrClean.IndexOf(">", (i)) - (i - 1)), "");
				i = vstrClean.IndexOf("<");
			}
			return vstrClean;
		}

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

		internal static string formatHyperlink(
			string strURL, string strClass, string strDisplay, string strTarget, string strTitle)
		{
			System.Text.StringBuilder myResult = new StringBuilder();
			// Empty display text becomes a non-breaking space, and an empty title falls back to
			// the display text.
			strDisplay = strDisplay.Length < 1 ? "&nbsp;" : strDisplay;
			// The target is never empty after this line, so the target and title attributes are
			// always written.
			strTarget = strTarget.Length < 1 ? @"_self" : strTarget;
			strTitle = strTitle.Length < 1 ? strDisplay : strTitle;
			myResult.Append("<a ");

			if (strClass.Length > 0)
			{
				myResult.Append(" class=\"");
				myResult.Append(strClass);
				myResult.Append("\"");
			}
			myResult.Append("href=\"");
			myResult.Append(strURL);
			myResult.Append("\"");
			if (strTarget.Length > 0)
			{
				myResult.Append(" target=\"");
				myResult.Append(strTarget);
				myResult.Append("\"");
			}
			if (strTarget.Length > 0)
			{
				myResult.Append(" title=\"");
				myResult.Append(strTitle);
				myResult.Append("\"");
			}
			myResult.Append(">");
			myResult.Append(strDisplay);
			myResult.Append("</a>");
			return myResult.ToString();
		}

		internal static string getCaptionClass(HtmlPlaceholderControl phToTest)
		{
			// A placeholder whose HTML is empty after removing &nbsp; gets "nocaption".
			string strResult = "nocaption";
			string strHTML = phToTest.Html.Replace("&nbsp;", "");

			if (strHTML.Length > 0)
			{
				strResult = "caption";
			}
			return strResult;
		}

		internal static bool isNetscape(System.Web.HttpRequest Request)
		{
			return Request.Browser.Browser.ToUpper() == "NETSCAPE";
		}

		internal static string GetBrowser(System.Web.HttpRequest Request)
		{
			System.Web.HttpBrowserCapabilities HBC = Request.Browser;
			return HBC.Type;
		}

		#endregion

	}

}
