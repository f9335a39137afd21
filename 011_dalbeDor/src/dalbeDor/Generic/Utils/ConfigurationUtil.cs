using System;
using System.Configuration;

namespace dalbeDor.Generic.Utils
{
	internal class ConfigurationUtil
	{
		#region Methods
		#region Internal
		/// <summary>
		/// Retrieves the value for the specified appSetting key found in the configuration file
		/// </summary>
		/// <param name="configName">Name of the key of the appSetting for which the value is to be retrieved</param>
		/// <returns>Value of the specified key in a string</returns>
		internal static string GetConfiguration(string configName)
		{
			try
			{
				// A missing key returns null rather than an empty string; only a thrown exception
				// yields String.Empty.
				return ConfigurationSettings.AppSettings[configName];
			}
			catch(Exception ex)
			{
				ExceptionUtil.LogException(ex);
				return String.Empty;
			}
		}
		/// <summary>
		/// Returns the handler's object for the named configuration section, or null if reading the
		/// section throws.
		/// </summary>
		internal static System.Object GetCustomSection(string sectionName)
		{
			try
			{
				return ConfigurationSettings.GetConfig(sectionName);
			}
			catch(Exception ex)
			{
				ExceptionUtil.LogException(ex);
				return null;
			}
		}
		#endregion
		#endregion
	}
}
