/*
 * For each call, opens a fresh DataManager connection to the current data file, runs one operation
 * and disconnects in a finally block, so no connection outlives a call. GetCurrentDataFile decides
 * which file that is. The choice comes from the registry, from a default path under the user's
 * application data folder, or from a developer path.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Data;
using sellenor.Data;

namespace sellenor.Utilities
{
    public static class CommandoTool
    {
        /// <summary>
        /// The text first passes through FixCommandText. Connect runs before the try, so a failed
        /// connect throws without reaching Disconnect. Once connected, Disconnect runs even when
        /// the command throws. Returns the count from RunSqlCommand.
        /// </summary>
        public static int RunCommand(string pCommand, bool pAsTransaction)
        {
            int rowsAffected = 0;
            pCommand = FixCommandText(pCommand);

            DataManager dm = new DataManager();

            dm.Connect(GetCurrentDataFile());
            try
            {
                rowsAffected= dm.RunSqlCommand(pCommand, pAsTransaction);
            }
            finally
            {
                dm.Disconnect();
            }

            return rowsAffected;
        }

        public static string GetSettingValue(string pSettingName)
        {
            // The two fallback texts let a caller tell these cases apart. This one is kept when
            // the file holds no value; "ej tillgängligt" means the read threw.
            string value = "inget värde";
            DataManager dm = new DataManager();
            
            // Here Connect sits inside the try, so a failed connect also yields "ej tillgängligt"
            // instead of throwing. The ?? keeps the first fallback when the manager returns null.
            try
            {
                dm.Connect(GetCurrentDataFile());
                value = dm.GetSettingValue(pSettingName) ?? value;
            }
            catch (Exception)
            {
                value = "ej tillgängligt";
            }
            finally
            {
                dm.Disconnect();
            }
             
            return value;
        }


        public static string GetTableNames()
        {
            string retVal = "";
            DataManager dm = new DataManager();

            dm.Connect(GetCurrentDataFile());
            try
            {
                retVal = dm.GetAllTableNames();
            }
            finally
            {
                dm.Disconnect();
            }

            return retVal;
        }

        public static bool CheckIfTableExists(string pTableName)
        {
            bool retVal = false;
            DataManager dm = new DataManager();

            dm.Connect(GetCurrentDataFile());
            try
            {
                retVal = dm.CheckIfTableExists(pTableName);
            }
            finally
            {
                dm.Disconnect();
            }

            return retVal;
        }

        public static string GetCurrentDataFile()
        {
            // CreateSubKey opens each key, or creates it if it is missing, so this call also
            // leaves the key chain in place under HKCU\Software. Both keys are closed after the
            // read.
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey appKey = softwareKey.CreateSubKey("Godman\\" + SettingsTool.GetApplicationName() + "\\" + SettingsTool.GetMainVersion());

            // This default applies when the registry holds no "datafile" value: the database name
            // inside GodmanRedovisning under the user's application data folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GodmanRedovisning";
            path = Path.Combine(path, SettingsTool.GetDbName());

            string dataFile = (string)appKey.GetValue("datafile", path);
            appKey.Close();
            softwareKey.Close();

            // When developing mode reads "true" in any letter case, its path overrides both the
            // registry value and the default.
            if (SettingsTool.GetDevelopingMode().ToLower() == "true") dataFile = SettingsTool.DevelopDbPath();

            return dataFile;
        }

        /// <summary>
        /// Turns each CRLF, CR or LF into a space and drops every double quotation mark, while
        /// single quotes are kept. A null command passes through unchanged.
        /// </summary>
        private static string FixCommandText(string pCommand)
        {
            if (pCommand != null)
            {
                pCommand = pCommand.ReplaceLineBreaks(" ");
                pCommand = pCommand.RemoveQuotationMarks();
            }

            return pCommand;
        }
    }
}
