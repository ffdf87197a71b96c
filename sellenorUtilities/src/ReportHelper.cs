/*
 * Builds the path of the year report template. The file name is the one stored in the
 * "yearreportname" setting, inside a rapporter folder under GodmanRedovisning in the user's
 * application data.
 */
using System;
using System.IO;

namespace sellenor.Utilities
{
    public static class ReportHelper
    {
        public static string Get_YearReport()
        {
            return GetReportPath(CommandoTool.GetSettingValue("yearreportname"));
        }

        /// <summary>
        /// When the setting is missing, GetSettingValue's fallback text becomes the file name.
        /// </summary>
        private static string GetReportPath(string pTemplateName)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GodmanRedovisning";
            string rPath = Path.Combine(path, "rapporter");
            return Path.Combine(rPath, pTemplateName);
        }
    }
}
