using System.Configuration;

namespace sellenor.Utilities
{
    /// <summary>
    /// Reads the hosting program's appSettings, one key per value.
    /// </summary>
    public static class SettingsTool
    {
        public static string GetApplicationName()
        {
            return ConfigurationManager.AppSettings["ApplicationName"];
        }

        public static string GetMainVersion()
        {
            return ConfigurationManager.AppSettings["MainVersion"];
        }

        public static string GetDbName()
        {
            return ConfigurationManager.AppSettings["DbName"];
        }

        /// <summary>
        /// The text "true" turns developing mode on.
        /// </summary>
        public static string GetDevelopingMode()
        {
            return ConfigurationManager.AppSettings["DevelopingMode"];
        }

        public static string DevelopDbPath()
        {
            return ConfigurationManager.AppSettings["DevelopDbPath"];
        }
    }
}
