using System;
using System.Configuration;

namespace VelleDor.Utils
{
	/// <summary>
	/// Provides utilities to retrieve configuration values.
	/// 
	/// To add an entry, add a new key/value pair in
	/// the appSettings section of the Web.Config file.
	/// This configuration can be used in generic http handlers, http modules,
	/// web services, etc as well.
	/// </summary>
	internal class ConfigurationUtil
	{
		/// <summary>
		/// Retrieves a setting from the application settings of the Web.config file
		/// </summary>
		/// <param name="configName">Name of the configuration as specified in the appSettings of Web.config file.</param>
		/// <returns></returns>
		public static string GetConfiguration(string configName)
		{
			try
			{
				// AppSettings returns null for a missing key rather than throwing, so callers get
				// null there, and an empty string only when reading the setting throws.
				string configValue = ConfigurationSettings.AppSettings[configName];
				return configValue;
			}
			catch (Exception ex)
			{
				ExceptionUtil.LogException(ex);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Retrieves a custom configuration section from the configuration file
		/// </summary>
		/// <param name="sectionName">Name of configuration section</param>
		/// <returns></returns>
		public static object GetCustomSection(string sectionName)
		{
			try
			{
				// Returns null when the section is absent or fails to load; failures are logged,
				// not thrown.
				object section = ConfigurationSettings.GetConfig(sectionName);
				return section;
			}
			catch (Exception ex)
			{
				ExceptionUtil.LogException(ex);	
				return null;
			}
		}
	}
}
