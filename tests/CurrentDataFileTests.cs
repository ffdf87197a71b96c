/*
 * Tests switching the program-wide current data file, and the upgrade, licence and restart helpers
 * that act on the current file. The class is in a named xUnit collection, so it does not run
 * alongside other test classes in that collection. Each test points the current file at its own
 * data file through DataBusiness.Select. Dispose selects the default again before the base class
 * deletes the test folder.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using sellenor.Business;
using sellenor.License;
using sellenor.Utilities;
using Xunit;

namespace sellenor.Tests
{
    /// <summary>
    /// The current data file is chosen through DataBusiness.Select, remembered in the registry,
    /// and the default file is chosen again afterwards.
    /// </summary>
    [Collection("current data file")]
    public class CurrentDataFileTests : DataFileTest
    {
        readonly DataBusiness mData;
        readonly string mDefaultFile;
        readonly string mBackup;

        public CurrentDataFileTests()
        {
            mData = mBusinessManager.GetData();
            // Read before any test selects another file, so this is the default file's path.
            mDefaultFile = CommandoTool.GetCurrentDataFile();
            // The program's folder holds the default file and the upgrade's backup.
            Directory.CreateDirectory(Path.GetDirectoryName(mDefaultFile));
            // Path where upgrading an older file leaves its backup.
            mBackup = Path.Combine(Path.GetDirectoryName(mDefaultFile), "_bak09_5" + SettingsTool.GetDbName());
            // Removed up front so a backup left from an earlier run cannot fail the "no backup"
            // check or pass the "backup made" check by itself.
            File.Delete(mBackup);
        }

        public override void Dispose()
        {
            // Selecting the default first keeps the current file from pointing into the folder
            // that base.Dispose deletes.
            mData.SelectDefault();
            base.Dispose();
        }

        [Fact]
        public void CommandsRunOnTheChosenFileAndTheDefaultComesBack()
        {
            mData.Select(mDataFile);
            Assert.Equal(mDataFile, CommandoTool.GetCurrentDataFile());

            // The command spans a line break and changes one settings row, so RunCommand returns
            // 1.
            Assert.Equal(1, CommandoTool.RunCommand("UPDATE settings\r\nSET value='egen.rtf' WHERE settingname=\"'yearreportname'\"", true));
            Assert.Equal("egen.rtf", CommandoTool.GetSettingValue("yearreportname"));
            // The report path is built from the default file's folder, "rapporter" and the stored
            // name. Backslashes are turned into slashes so the comparison holds with either
            // separator.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(mDefaultFile), "rapporter", "egen.rtf"), ReportHelper.Get_YearReport().Replace('\\', '/'));
            // Each table name in the returned text is followed by a newline.
            Assert.Contains("dependants" + Environment.NewLine, CommandoTool.GetTableNames());
            Assert.True(CommandoTool.CheckIfTableExists("attachments"));
            Assert.False(CommandoTool.CheckIfTableExists("attachment"));

            mData.SelectDefault();
            Assert.Equal(mDefaultFile, CommandoTool.GetCurrentDataFile());
            // The default file still holds the seed report name, so the update above changed only
            // the chosen file.
            Assert.Equal("arsrakning_std.rtf", CommandoTool.GetSettingValue("yearreportname"));
        }

        [Fact]
        public void DevelopingModeTakesTheDevelopDataFile()
        {
            mData.Select(mDataFile);
            string develop = Path.Combine(mFolder, "develop.db");
            string config = Path.Combine(mFolder, "develop.config");
            // A copy of the test's own config with DevelopingMode switched on and DevelopDbPath
            // set to the develop file.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("\"DevelopingMode\" value=\"false\"", "\"DevelopingMode\" value=\"True\"")
                .Replace("\"DevelopDbPath\" value=\"\"", "\"DevelopDbPath\" value=\"" + develop + "\""));
            // ConfigurationManager reads the AppDomain's configuration file, so a new domain is
            // needed to see the changed settings. The result comes back through the domain's data
            // slot.
            AppDomain domain = AppDomain.CreateDomain("develop", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(CurrentDataFileInDomain);
                Assert.Equal(develop, domain.GetData("file"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so the callback needs no test instance in the other domain. It stores the path
        /// that domain resolves under "file".
        /// </summary>
        static void CurrentDataFileInDomain()
        {
            AppDomain.CurrentDomain.SetData("file", CommandoTool.GetCurrentDataFile());
        }

        [Fact]
        public void SelectingAFileThatIsNoDataFileKeepsTheCurrentOne()
        {
            mData.Select(mDataFile);
            NewBeneficiary("Anna", "Berg");
            string text = Path.Combine(mFolder, "text.txt");
            File.WriteAllText(text, "ingen databas");

            // Selecting a text file throws, and the open file, with its one beneficiary, stays
            // current.
            Assert.Throws<BusinessException>(() => mData.Select(text));

            Assert.Equal(1, mBusinessManager.GetBeneficiaries().BeneficiaryCount);
            Assert.Equal(mDataFile, CommandoTool.GetCurrentDataFile());
        }

        [Fact]
        public void UpgradeOfANewFileOnlyWritesTheMarker()
        {
            mData.Select(mDataFile);
            // A newly created file carries the marker "newdb". The upgrade replaces it with
            // "2009.5", makes no backup and adds no setting, leaving two.
            ApplicationUpdater.DoUpdateThings();

            Assert.False(File.Exists(mBackup));
            Assert.Equal("2009.5", CommandoTool.GetSettingValue("uppdatering"));
            Assert.Equal(2, new SettingsBusiness(mDataManager).Settings.Count);
        }

        [Fact]
        public void UpgradeOfAnOlderFileBacksItUpAndAddsColumnsTablesAndMarker()
        {
            // Builds an older file whose accounts table lacks defaultaccount.
            mData.Select(OldFile("CREATE TABLE accounts (id INTEGER PRIMARY KEY, beneficiaryid INTEGER, idpreviousyear INTEGER, type INTEGER, year INTEGER, dayofyear INTEGER, startingbalance INTEGER, endingbalance INTEGER, name TEXT, verificationno TEXT, extra1 TEXT, extra2 TEXT);"));

            ApplicationUpdater.DoUpdateThings();

            Assert.True(File.Exists(mBackup));
            Assert.Equal("2009.5", CommandoTool.GetSettingValue("uppdatering"));
            Assert.True(CommandoTool.CheckIfTableExists("attachments"));
            Assert.True(CommandoTool.CheckIfTableExists("dependants"));
            // Storing an email and creating an account both need columns the older tables lacked.
            long id = NewBeneficiary("Anna", "Berg");
            DataRow row = mBusinessManager.GetBeneficiary(id).Data;
            row["email"] = "anna@example.se";
            mBusinessManager.GetBeneficiary(id).UpdateBeneficiary(row);
            NewAccount(mBusinessManager.GetMonetaryAccount(id, 2025, BusinessManager.NEW_ID), "Bank", 10);
            Assert.Single(mBusinessManager.GetAccountTransaction(id, 2025, 0, BusinessManager.NEW_ID).Accounts);
        }

        [Fact]
        public void AFailedUpgradeStepThrowsUpdateExceptionAndKeepsTheMarker()
        {
            // An empty accounts string leaves the old file with no accounts table, so an upgrade
            // step fails.
            mData.Select(OldFile(""));

            Assert.Throws<UpdateException>(() => ApplicationUpdater.DoUpdateThings());
            // The marker stays at "inget värde", the value read while the settings table has no
            // row for it.
            Assert.Equal("inget värde", CommandoTool.GetSettingValue("uppdatering"));
            // Adding a table that already exists also surfaces as UpdateException.
            Assert.Throws<UpdateException>(() => DbUpdater.AddTable("CREATE TABLE trustees (id INTEGER)", ""));
        }

        [Fact]
        public void WithNoSerialInTheRegistryTheInstallationRunsOnTrial()
        {
            Assert.True(LicenseVerifier.IsTrialLicense());
        }

        [Fact]
        public void RestartStartsTheApplicationAgain()
        {
            string marker = Path.Combine(mFolder, "restarted.txt");
            Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restart.exe") + "\" \"" + marker + "\"").WaitForExit();

            // The restarted program runs on its own, so the marker is polled every 100 ms for up
            // to 300 tries, about 30 seconds.
            for (int wait = 0; wait < 300 && !File.Exists(marker); wait++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }

        /// <summary>
        /// A data file as an older version left it: accounts without defaultaccount, beneficiaries
        /// without phone and email, no attachments or dependants, settings without "uppdatering".
        /// </summary>
        string OldFile(string accounts)
        {
            string file = Path.Combine(mFolder, "old.db");
            // The file already exists, empty, when Connect runs, so it gets no seed tables.
            // Otherwise the CREATE TABLE statements below would clash with them.
            File.WriteAllBytes(file, new byte[0]);
            sellenor.Data.DataManager old = new sellenor.Data.DataManager();
            old.Connect(file);
            // The caller's accounts statement comes first and is joined directly to the next one,
            // so it must end with a semicolon.
            old.RunSqlCommand(accounts +
                "CREATE TABLE trustees (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, city TEXT, postalcode TEXT, country TEXT, phoneday TEXT, phoneevening TEXT, phonemobile TEXT, email TEXT, extra1 TEXT, extra2 TEXT);" +
                "CREATE TABLE beneficiaries (id INTEGER PRIMARY KEY, personno TEXT, firstname TEXT, lastname TEXT, address TEXT, address2 TEXT, residentialaddress TEXT, city TEXT, postalcode TEXT, country TEXT, extra1 TEXT, extra2 TEXT);" +
                "CREATE TABLE settings (id INTEGER PRIMARY KEY, settingname TEXT, value TEXT, extra1 TEXT)", true);
            old.Disconnect();
            return file;
        }
    }
}
