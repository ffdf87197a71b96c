/*
 * Tests a data file as a whole: what a new file holds, updating a setting, compact, backup,
 * restore and move on the open file, refusing files that hold no data, and renaming a value across
 * a column. Each test runs on the fresh file from the base class.
 */
using System.Data;
using System.IO;
using System.Linq;
using sellenor.Business;
using sellenor.Data;
using Xunit;

namespace sellenor.Tests
{
    public class DataFileTests : DataFileTest
    {
        [Fact]
        public void NewFileHoldsSeedCategoriesAndSettingsAndAnExistingFileOpensAsItIs()
        {
            // A new file is seeded with 6 incomes, 10 expenses, the marker "newdb" and the
            // standard report name.
            Assert.Equal(6, mBusinessManager.GetIncomesValues().IncomeCount);
            Assert.Equal(10, mBusinessManager.GetExpenseValues().ExpenseCount);
            Assert.Contains("Pension Brutto", mBusinessManager.GetIncomesValues().Incomes().Cast<DataRow>().Select(r => (string)r["incomename"]));
            Assert.Equal("newdb", mDataManager.GetSettingValue("uppdatering"));
            Assert.Equal("arsrakning_std.rtf", mDataManager.GetSettingValue("yearreportname"));

            NewBeneficiary("Anna", "Berg");
            mDataManager.Disconnect();
            // Reconnecting to the same file keeps the beneficiary and adds no second set of seeds,
            // so there are still 6 incomes.
            mDataManager.Connect(mDataFile);
            Assert.Equal(1, mBusinessManager.GetBeneficiaries().BeneficiaryCount);
            Assert.Equal(6, mBusinessManager.GetIncomesValues().IncomeCount);
        }

        [Fact]
        public void SettingIsUpdatedByNameAndItsNameIsReturned()
        {
            SettingsBusiness settings = new SettingsBusiness(mDataManager);
            DataRow row = settings.Settings.Cast<DataRow>().Single(r => (string)r["settingname"] == "yearreportname");
            row["value"] = "egen.rtf";

            // UpdateSetting matches the row by name and returns that name. The other setting is
            // untouched and there are still two.
            Assert.Equal("yearreportname", settings.UpdateSetting(row));
            Assert.Equal("egen.rtf", mDataManager.GetSettingValue("yearreportname"));
            Assert.Equal("newdb", mDataManager.GetSettingValue("uppdatering"));
            Assert.Equal(2, settings.Settings.Count);
        }

        [Fact]
        public void CompactBackupMoveRestoreAndVersionWorkOnTheOpenFile()
        {
            DataBusiness data = mBusinessManager.GetData();
            NewBeneficiary("Anna", "Berg");
            data.Compact();
            string backup = Path.Combine(mFolder, "backup.db");
            data.Backup(backup);

            NewBeneficiary("Bo", "Ek");
            // Restore brings back the backup taken with one beneficiary, so the second beneficiary
            // is gone.
            data.Restore(backup);
            Assert.Equal(1, mBusinessManager.GetBeneficiaries().BeneficiaryCount);

            string moved = Path.Combine(mFolder, "moved", "data.db");
            Directory.CreateDirectory(Path.GetDirectoryName(moved));
            // After the move the old path is gone, and the connection reads from the moved file.
            data.Move(moved);
            Assert.False(File.Exists(mDataFile));
            Assert.True(File.Exists(moved));
            Assert.Equal(1, mBusinessManager.GetBeneficiaries().BeneficiaryCount);

            Assert.StartsWith("SQLite 3.", data.Version);
        }

        [Fact]
        public void RestoringFromAFileThatIsNoDataFileKeepsTheCurrentOne()
        {
            NewBeneficiary("Anna", "Berg");
            string text = Path.Combine(mFolder, "text.txt");
            File.WriteAllText(text, "ingen databas");

            // A failed restore of a text file and a move into a missing folder both throw
            // BusinessException and leave the open file as it was.
            Assert.Throws<BusinessException>(() => mBusinessManager.GetData().Restore(text));
            Assert.Throws<BusinessException>(() => mBusinessManager.GetData().Move(Path.Combine(mFolder, "saknas", "data.db")));

            Assert.Equal(1, mBusinessManager.GetBeneficiaries().BeneficiaryCount);
        }

        [Fact]
        public void UpdateDbValueRenamesAValueInEveryRowOfTheColumn()
        {
            // Replaces "Lön Brutto" with "Lön" in the incomename column of every incomes row that
            // holds it.
            mBusinessManager.GetCommonBusiness().UpdateDbValue("incomes", "incomename", "Lön Brutto", "Lön");

            var names = mBusinessManager.GetIncomesValues().Incomes().Cast<DataRow>().Select(r => (string)r["incomename"]).ToList();
            Assert.Contains("Lön", names);
            Assert.DoesNotContain("Lön Brutto", names);
        }
    }
}
