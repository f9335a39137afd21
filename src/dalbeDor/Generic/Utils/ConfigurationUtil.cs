/*
 * Reads application settings and custom configuration sections, turning most failures into logged
 * defaults. A missing NewsDb setting is the one case raised to the caller, as a
 * NewsConfigException.
 */
using System;
using System.Configuration;

namespace dalbeDor.Generic.Utils
{
    internal class ConfigurationUtil
    {
        /// <summary>
        /// Returns the setting's value, or null when the key is absent and is not NewsDb; other
        /// errors are logged and give an empty string.
        /// </summary>
        internal static string GetConfiguration(string configName)
        {
            try
            {
                string objValue = System.Configuration.ConfigurationSettings.AppSettings[configName];
                if (objValue == null && configName == "NewsDb")
                {
                    throw new VelleDor.Web.UI.NewsConfigException(
                        "GetConfiguration(NewsDb)",
                        "Connection string error - 'NewsDb' element is missing or invalid in the web.config file.");
                }

                return objValue;
            }
            catch (VelleDor.Web.UI.NewsConfigException cfgException)
            {
                // Rethrown here so the general catch below does not log and swallow the missing
                // NewsDb error.
                throw cfgException;
            }
            catch (Exception ex)
            {
                ExceptionUtil.LogException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the section object from GetConfig, or null after logging when reading the
        /// section throws.
        /// </summary>
        internal static Object GetCustomSection(string sectionName)
        {
            try
            {
                Object objValue = ConfigurationSettings.GetConfig(sectionName);
                return objValue;
            }
            catch (Exception ex)
            {
                ExceptionUtil.LogException(ex);
                return null;
            }
        }
    }
}
