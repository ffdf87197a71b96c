/*
 * Schema steps used by the migration in ApplicationUpdater. Each step builds SQL text and runs it
 * through CommandoTool.RunCommand outside a transaction. Any failure is rethrown as an
 * UpdateException that carries the original exception. BackupDb copies the data file before the
 * other steps run.
 */
using System;
using System.IO;

namespace sellenor.Utilities
{
    public class DbUpdater
    {
        public static void AddColumnToTable(string pTableName, string pColumnName, string pType)
        {
            try
            {
                CommandoTool.RunCommand("ALTER TABLE " + pTableName + " ADD COLUMN " + pColumnName + " " + pType, false);
            }
            catch (Exception e)
            {
                throw new UpdateException("Fel vid uppdatering av databasen", e);
            }
        }

        /// <summary>
        /// Example: ("accounts", "defaultaccount", "INTEGER", "0") runs "ALTER TABLE accounts ADD
        /// COLUMN defaultaccount INTEGER DEFAULT 0".
        /// </summary>
        public static void AddColumnToTable(string pTableName, string pColumnName, string pType, string pDefaultValue)
        {
            try
            {
                CommandoTool.RunCommand("ALTER TABLE " + pTableName + " ADD COLUMN " + pColumnName + " " + pType + " DEFAULT " + pDefaultValue, false);
            }
            catch (Exception e)
            {
                throw new UpdateException("Fel vid uppdatering av databasen", e);
            }
        }

        public static void AddTable(string pCreateTableStatement, string pCreateIndexStatement)
        {
            try
            {
                CommandoTool.RunCommand(pCreateTableStatement, false);
                // An empty index statement skips the second command, so the table statement runs
                // alone.
                if (pCreateIndexStatement.Length > 0) CommandoTool.RunCommand(pCreateIndexStatement, false);
            }
            catch (Exception e)
            {
                throw new UpdateException("Fel vid uppdatering av databasen", e);
            }
        }

        public static void BackupDb()
        {
            string lFilePath = CommandoTool.GetCurrentDataFile();
            string lBackupFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\GodmanRedovisning";
            // The backup always lands in the GodmanRedovisning folder, even when the data file
            // comes from the registry or the developer path. The overwrite flag lets a repeated
            // run replace an earlier copy.
            string lFileBackupPath = Path.Combine(lBackupFolder, "_bak09_5" + SettingsTool.GetDbName());

            try
            {
                File.Copy(lFilePath, lFileBackupPath, true);
            }
            catch (Exception e)
            {
                throw new UpdateException("Fel vid backup av databasen.", e);
            }
        }
    }
}
