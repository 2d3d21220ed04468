/*
 * Reads and writes appSettings entries of the executable's configuration file. The typed read
 * converts the stored string with the TypeDescriptor converter for T.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace item.FenriVo.Services
{
    public static class AppSettings
    {
        public static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static T Get<T>(string key)
        {
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                return (T)converter.ConvertFromString(Get(key));
            }
            catch
            {
                // Any exception from lookup or conversion yields default(T); for example, "abc"
                // read as int returns 0.
                return default;
            }
        }

        public static void Set<T>(string key, T value)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the key first makes Add replace an existing entry.
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, Convert.ToString(value));
            try
            {
                configuration.Save(ConfigurationSaveMode.Modified);
            }
            catch { }

            // Forces later reads to reload the section and see the new value.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
