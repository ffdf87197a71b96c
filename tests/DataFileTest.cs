/*
 * Base class for tests that need their own data file. Each instance picks a unique temporary
 * folder, connects a DataManager to data.db inside it and builds a BusinessManager on that
 * connection. Dispose disconnects and deletes the folder. The helpers create a beneficiary, a
 * year, an account or a booked transaction through the same calls the program makes, and return
 * the new ids where they exist.
 */
using System;
using System.Data;
using System.IO;
using sellenor.Business;
using sellenor.Data;

namespace sellenor.Tests
{
    /// <summary>
    /// Each test gets its own new data file in a temporary folder, joined as the program joins it.
    /// </summary>
    public abstract class DataFileTest : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps every test's folder and data file apart.
        /// </summary>
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "sellenortest-" + Guid.NewGuid().ToString("N"));
        protected readonly string mDataFile;
        protected readonly DataManager mDataManager = new DataManager();
        protected readonly BusinessManager mBusinessManager;

        protected DataFileTest()
        {
            mDataFile = Path.Combine(mFolder, "data.db");
            mDataManager.Connect(mDataFile);
            mBusinessManager = new BusinessManager(mDataManager);
        }

        public virtual void Dispose()
        {
            // Disconnects before the folder and its data file are deleted recursively.
            mDataManager.Disconnect();
            Directory.Delete(mFolder, true);
        }

        protected long NewBeneficiary(string firstName, string lastName)
        {
            BeneficiaryBusiness beneficiary = mBusinessManager.GetBeneficiary(BusinessManager.NEW_ID);
            DataRow row = beneficiary.Data;
            row["firstname"] = firstName;
            row["lastname"] = lastName;
            return beneficiary.UpdateBeneficiary(row);
        }

        protected void NewYear(long beneficiaryId, long year)
        {
            YearsBusiness years = mBusinessManager.GetYears(beneficiaryId);
            DataRow row = years.CreateYear();
            // The year is set here, so tests know which year they booked in.
            row["year"] = year;
            years.CreateNewYear(row);
        }

        protected long NewAccount(AccountBusiness account, string name, long startingBalance)
        {
            DataRow row = account.Data;
            row["name"] = name;
            row["startingbalance"] = startingBalance;
            return account.UpdateAccount(row);
        }

        /// <summary>
        /// Books one line on the account, or a transfer when a counter account is given.
        /// </summary>
        protected long Book(long beneficiaryId, long year, long accountId, string name, long amount, long counterAccountId = 0, long day = 0)
        {
            AccountTransactionBusiness transaction = mBusinessManager.GetAccountTransaction(beneficiaryId, year, accountId, BusinessManager.NEW_ID);
            DataRow transactionRow = transaction.Transaction;
            transactionRow["name"] = name;
            // Day 0 keeps the blank row's default day of year, which is 1.
            if (day != 0)
                transactionRow["dayofyear"] = day;
            DataRow row = transaction.Data;
            row["amount"] = amount;
            // A counter account of 0 means a single-line booking.
            if (counterAccountId == 0)
                return transaction.UpdateAccountTransactionAndTransaction(row, transactionRow);

            // For a transfer the counter line gets the negated amount, so -40 on one account
            // becomes +40 on the other. Both lines get inbook 0, which keeps them out of the
            // income and expense lists.
            DataRow counterRow = transaction.Data2New;
            counterRow["accountid"] = counterAccountId;
            counterRow["amount"] = -amount;
            row["inbook"] = 0;
            counterRow["inbook"] = 0;
            return transaction.UpdateAccountTransactionsAndTransaction(new[] { row, counterRow }, transactionRow);
        }
    }
}
