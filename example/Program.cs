/*
 * Takes one argument, the path for the year report, and exits with 1 for any other count. It finds
 * the current data file, runs the upgrade on it, connects a DataManager and wraps it in a
 * BusinessManager, which handles every later read and write. It then sets up a trustee if none
 * exists, adds a new beneficiary, a year and a monetary account, and books two lines on that
 * account. Each step needs the id returned by the step before it. Finally it fills the year-report
 * RTF template, writes it to the argument path and prints each monetary account's balances.
 */
using System;
using System.Data;
using System.IO;
using sellenor.Business;
using sellenor.Data;
using sellenor.License;
using sellenor.Utilities;

/// <summary>
/// Does the calling program's part: upgrades and opens the current data file, stores a year's
/// accounts and prints the year report to the file given.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // Any argument count other than one prints the prompt and returns exit code 1 before the
        // data file is touched.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("Ange filen som årsräkningen ska skrivas till.");
            return 1;
        }

        string dataFile = CommandoTool.GetCurrentDataFile();
        // The upgrade runs on the current file before this program connects to it.
        ApplicationUpdater.DoUpdateThings();
        Console.WriteLine("Datafil: " + dataFile);
        Console.WriteLine("Provlicens: " + (LicenseVerifier.IsTrialLicense() ? "ja" : "nej"));

        DataManager dataManager = new DataManager();
        dataManager.Connect(dataFile);
        BusinessManager businessManager = new BusinessManager(dataManager);

        // The trustee is written only when the beneficiaries list reports it is not set up, so a
        // later run keeps the stored trustee.
        if (!businessManager.GetBeneficiaries().IsTrusteeSetup)
        {
            TrusteeBusiness trustee = businessManager.GetTrustee();
            DataRow trusteeRow = trustee.Data;
            trusteeRow["firstname"] = "Greta";
            trusteeRow["lastname"] = "Lind";
            trustee.UpdateTrustee(trusteeRow);
        }

        // NEW_ID gives a blank row. UpdateBeneficiary stores it and returns the new id, which keys
        // the year, account and transactions below.
        BeneficiaryBusiness beneficiary = businessManager.GetBeneficiary(BusinessManager.NEW_ID);
        DataRow beneficiaryRow = beneficiary.Data;
        beneficiaryRow["firstname"] = "Hugo";
        beneficiaryRow["lastname"] = "Huvudman";
        long beneficiaryId = beneficiary.UpdateBeneficiary(beneficiaryRow);

        YearsBusiness years = businessManager.GetYears(beneficiaryId);
        // The year field is not set here. It is read back from the row after CreateNewYear has
        // stored it.
        DataRow yearRow = years.CreateYear();
        years.CreateNewYear(yearRow);
        long year = Convert.ToInt64(yearRow["year"]);

        AccountBusiness account = businessManager.GetMonetaryAccount(beneficiaryId, year, BusinessManager.NEW_ID);
        DataRow accountRow = account.Data;
        accountRow["name"] = "Bankkonto";
        accountRow["startingbalance"] = 5000;
        long accountId = account.UpdateAccount(accountRow);

        // With the starting balance of 5000, the lines +14000 and -6500 leave an ending balance of
        // 12500 and a change of 7000.
        Book(businessManager, beneficiaryId, year, accountId, "Pension Brutto", 14000);
        Book(businessManager, beneficiaryId, year, accountId, "Hyra/bostadskostnad", -6500);

        string template = ReportHelper.Get_YearReport();
        // The template is copied from the program folder's rapporter directory only when no file
        // exists at the template path, so an existing template there is kept.
        if (!File.Exists(template))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rapporter", "arsrakning_std.rtf"), template);
        }
        File.WriteAllText(args[0], businessManager.GetPrint(beneficiaryId, year).PrepareRTFDocument(File.ReadAllText(template)));
        Console.WriteLine("Årsräkning " + year + " för huvudman " + beneficiaryId + " skriven till " + args[0]);

        // A positive balance change is printed with a leading "+", and amounts use Swedish digit
        // grouping.
        foreach (DataRow row in businessManager.GetMonetaryAccounts(beneficiaryId, year).Accounts)
            Console.WriteLine(row["name"] + ": ingående " + UserUtility.GetPresentationStringValue("startingbalance", row["startingbalance"], year)
                + ", utgående " + UserUtility.GetPresentationStringValue("endingbalance", row["endingbalance"], year)
                + ", förändring " + UserUtility.GetPresentationStringValue("balancechange", row["balancechange"], year));

        dataManager.Disconnect();
        return 0;
    }

    /// <summary>
    /// Books a single-line transaction: the Transaction row carries the name, the Data row carries
    /// the amount on accountId, and both are stored in one call.
    /// </summary>
    static void Book(BusinessManager businessManager, long beneficiaryId, long year, long accountId, string name, long amount)
    {
        AccountTransactionBusiness transaction = businessManager.GetAccountTransaction(beneficiaryId, year, accountId, BusinessManager.NEW_ID);
        DataRow transactionRow = transaction.Transaction;
        transactionRow["name"] = name;
        DataRow row = transaction.Data;
        row["amount"] = amount;
        transaction.UpdateAccountTransactionAndTransaction(row, transactionRow);
    }
}
