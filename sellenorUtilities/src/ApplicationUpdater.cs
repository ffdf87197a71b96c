/*
 * Brings the data file's schema up to the level recorded as "2009.5", and also holds a few
 * leftover helpers. DoUpdateThings is the entry point. It reads the "uppdatering" setting through
 * CommandoTool and picks a branch from that value. When needed it runs the DbUpdater steps, then
 * rewrites the setting so that a later start takes the no-op branch. The XML configuration methods
 * are marked obsolete with error set, and they call only one another and ConfigurationTool's
 * members, which are obsolete in the same way. RestartApplication launches the executable again.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using sellenor.Data;
using System.Diagnostics;


namespace sellenor.Utilities
{
    public class ApplicationUpdater
    {
        /// <summary>
        /// The switch keys on the stored marker text. "newdb" only records the marker, and "2009.5"
        /// does nothing. Every other value runs the full migration, including the fallback texts
        /// CommandoTool returns when the setting is missing or unreadable.
        /// </summary>
        private static void DoDbUpdates()
        {
            string updateVersion = GetUpdateInfo();

            switch (updateVersion)
            {
                case ("newdb"):
                    {
                        FinishUpdate("2009.5");
                        break;
                    }
                case ("2009.5"):
                    {
                        //ingen uppdatering krävs
                        break;
                    }
                default: //   NOT "newdb" or "2009.5"
                    {
                        // The copy is taken before any ALTER TABLE runs, so the backup holds the
                        // schema as it was before the migration. If any step throws an
                        // UpdateException, the method leaves before FinishUpdate, so the marker
                        // keeps its old value.
                        DbUpdater.BackupDb();
                        // This four-argument overload gives every existing row the value 0 in the
                        // new column. The four phone and email columns below get no default.
                        DbUpdater.AddColumnToTable("accounts", "defaultaccount", "INTEGER", "0");
                        DbUpdater.AddColumnToTable("beneficiaries", "phoneday", "TEXT");
                        DbUpdater.AddColumnToTable("beneficiaries", "phoneevening", "TEXT");
                        DbUpdater.AddColumnToTable("beneficiaries", "phonemobile", "TEXT");
                        DbUpdater.AddColumnToTable("beneficiaries", "email", "TEXT");
                        DbUpdater.AddTable("CREATE TABLE IF NOT EXISTS attachments (id INTEGER PRIMARY KEY, attachmentno INTEGER NOT NULL  DEFAULT 0, name TEXT, description TEXT, beneficiaryid INTEGER, year INTEGER)",
                                            "CREATE INDEX attachmentindex ON attachments (beneficiaryid, year)");
                        // The empty second argument makes AddTable skip its index step, so no
                        // index is built for this table.
                        DbUpdater.AddTable("CREATE TABLE IF NOT EXISTS dependants (id INTEGER PRIMARY KEY, " +
                                            "personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, " +
                                            "city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, " +
                                            "phonemobile TEXT, email TEXT, beneficiaryid INTEGER," +
                                            "relationship TEXT, extra1 TEXT, extra2 TEXT)", "");

                        FinishUpdate("2009.5");
                        break;
                    }
            }
        }
        private static string GetUpdateInfo()
        {
            return CommandoTool.GetSettingValue("uppdatering");
        }
        /// <summary>
        /// Replaces the settings row with id 1 by a row that holds the marker, as one command run
        /// in a transaction. The single quotes in the SQL survive because CommandoTool strips only
        /// double quotation marks before running it.
        /// </summary>
        private static void FinishUpdate(string pSettingValue)
        {
            string dbCmd = "DELETE FROM settings WHERE id='1';INSERT INTO settings ('id','settingname','value') VALUES ('1','uppdatering','" + pSettingValue + "')";
            CommandoTool.RunCommand(dbCmd, true);
        }
        public static void DoUpdateThings()
        {
            DoDbUpdates();
        }

        /// <summary>
        /// Because the attribute sets error, a call from ordinary code fails to compile. The method
        /// creates and seeds the config file only when the file is missing. The rethrown exception
        /// carries e.InnerException rather than e, so its inner exception may be null.
        /// </summary>
        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void InitXmlConfigFiles(DataManager dataManager)
        {
            try
            {
                if (!File.Exists(ConfigurationTool.GetConfigurationPath() + ConfigurationTool.CONFIG_FILE_NAME))
                {
                    ConfigurationTool.CreateConfigFile();
                    AddExistingTransacionNamesToConfigXml(dataManager);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Fel när konfigurationsfil skulle skapas/initieras\r\n\r\n", e.InnerException);
            }
        }
        /// <summary>
        /// Appends to the config file every income and expense transaction name the file lacks.
        /// Names are compared case-insensitively through ToLower on both sides.
        /// </summary>
        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void AddExistingTransacionNamesToConfigXml(DataManager dataManager)
        {
            if (!File.Exists(ConfigurationTool.GetConfigurationPath() + ConfigurationTool.CONFIG_FILE_NAME)) ConfigurationTool.CreateConfigFile();

            // Both name lists are read once, before the loops. So a name that is missing from the
            // file and occurs in two transactions is appended twice.
            DataRowCollection incomeNames = ConfigurationTool.GetIncomeNameValues();
            DataRowCollection expenseNames = ConfigurationTool.GetExpenseNameValues();
            DataRowCollection incomeTransacions = dataManager.SelectTransactions_AllIncome("id,beneficiaryid, year, dayofyear,name, verificationno,note");
            DataRowCollection expenseTransacions = dataManager.SelectTransactions_AllExpense("id,beneficiaryid, year, dayofyear,name, verificationno,note");
            string compareString = "";
            bool value_exists = false;

            if (incomeTransacions.Count > 0)
            {
                foreach (DataRow dr in incomeTransacions)
                {
                    compareString = dr["name"].ToString();
                    foreach (DataRow drn in incomeNames)
                    {
                        if (drn[0].ToString().ToLower() == compareString.ToLower())
                        {
                            value_exists = true;
                            break;
                        }
                    }
                    if (!value_exists) ConfigurationTool.AddValueToConfigFile("income", compareString);
                    // Reset before the next transaction row. Without it, one match would suppress
                    // every later append.
                    value_exists = false;
                }
            }

            if (expenseTransacions.Count > 0)
            {
                foreach (DataRow dr in expenseTransacions)
                {
                    compareString = dr["name"].ToString();
                    foreach (DataRow drn in expenseNames)
                    {
                        if (drn[0].ToString().ToLower() == compareString.ToLower())
                        {
                            value_exists = true;
                            break;
                        }
                    }
                    if (!value_exists) ConfigurationTool.AddValueToConfigFile("expense", compareString);
                    value_exists = false;
                }
            }
        }
        /// <summary>
        /// Starts a new process from the running executable's path. It does not close the current
        /// process.
        /// </summary>
        public static void RestartApplication()
        {
            System.Diagnostics.Process.Start(Application.ExecutablePath);
        }
    }
}
