/*
 * Reads application settings and custom configuration sections from the web configuration, logging
 * any exception and handing back an empty string or null instead of throwing.
 */
namespace VelleDor.Utils
{
	using System;
	using System.Web;
	using System.Configuration;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Xml.Xsl;

	using Microsoft.ContentManagement.Publishing;
	using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
	using Microsoft.ContentManagement.WebControls;

	internal class ConfigurationUtil
	{
		//=================================================================
		//this funtion extract the requested value from the WEB.CONFIG file
		//=================================================================
		public static string GetConfiguration(string configName)
		{
			try
			{
			    // A key that is not in appSettings yields null, not an empty string, so callers
			    // see null for a missing key but string.Empty only on failure.
			    string configValue = System.Configuration.ConfigurationSettings.AppSettings[configName];
			    return configValue;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static object GetCustomSection(string sectionName)
		{
			try
			{
				object section = System.Configuration.ConfigurationSettings.GetConfig(sectionName);
				return section;
			}
			catch (Exception err)
			{
				// A failed read also returns null, so callers cannot tell it apart from an empty
				// section.
				ExceptionUtil.LogException(err);
				return null;
			}
		}

	}
}
