/*
 * Reads and writes appSettings values. UpdateSetting saves the new value into the current web
 * application's configuration file and refreshes the cached section, so a later GetSetting returns
 * the new value.
 */
using System.Configuration;
using System.Web;
using System.Web.Configuration;

namespace Business.Utils
{
    public static class UAppSettings
    {
        public static void UpdateSetting(string key, string value)
        {
            var config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
            // The key must already exist: for an unknown key Settings[key] is null and setting
            // .Value throws.
            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);

            ConfigurationManager.RefreshSection("appSettings");
        }

        public static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
