using System;
using System.Collections.Generic;
using System.Configuration;
using MIVETRO.Log;
using MIVETRO.Data;

namespace MIVETRO.Web
{
    /// <summary>
    /// Reads and writes appSettings. Writes go to the running application's config file on disk.
    /// </summary>
    public static class WebConfig
    {
        internal static string get(string name)
        {
            try
            {
                // A missing key returns null, not empty; the catch only handles configuration load
                // errors. The file that ChangeConfiguration saves is read, since the cached
                // AppSettings would not show a saved value.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                KeyValueConfigurationElement setting = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[name];
                return setting == null ? null : setting.Value;
            }
            catch
            {
                return String.Empty;
            }
        }

        internal static void set(string name, string value)
        {
            try
            {
                if (String.IsNullOrEmpty(name)) { return; }
                ChangeConfiguration(name, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only int, bool and string-like types are handled. A missing key, or an int that fails to
        /// parse, returns defaultValue, as does an exception.
        /// </summary>
        public static T GetValue<T>(string keyname, T defaultValue)
        {
            try
            {
                string pvalue = get(keyname);
                Type dataType = typeof(T);
                if (dataType == typeof(Int32))
                {
                    int result;
                    if (int.TryParse(pvalue, out result))
                    {
                        return (T)(object)result;
                    }
                }
                else if (dataType == typeof(Boolean))
                {
                    // Only the exact text "1" is true; "true" or anything else is false.
                    if (pvalue != null)
                    {
                        return (T)(object)(pvalue == "1");
                    }
                }
                else if (pvalue != null)
                {
                    // For a type that is neither int, bool nor string, this cast throws and falls
                    // back to defaultValue.
                    return (T)(object)pvalue;
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogType.FILE, null, ex.Message, false, true, false);
                return defaultValue;
            }
        }

        public static void SetValue<T>(string keyname, T keyValue)
        {
            if (String.IsNullOrEmpty(keyname)) { return; }
            set(keyname, MIVETRO.Data.Utils.ToString(keyValue));
        }

        /// <summary>
        /// change app setting dynamically
        /// </summary>
        private static void ChangeConfiguration(string name, string value)
        {
            if (String.IsNullOrEmpty(name)) { return; }

            try
            {
                // The file is the current AppDomain's config (web.config under ASP.NET), so saving
                // it can restart a web application.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                //Set the configFile location for the ExeConfigurationFileMap instance
                map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                AppSettingsSection appSection = (AppSettingsSection)config.GetSection("appSettings");
                // Remove then Add replaces an existing key and creates a missing one.
                appSection.Settings.Remove(name);
                appSection.Settings.Add(name, value);
                config.Save();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogType.FILE, "ChangeConfiguration", ex.Message, false, true, false);
                throw ex;
            }
        }
    }
}
