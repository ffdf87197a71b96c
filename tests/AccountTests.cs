/*
 * Tests accounts, transactions, income and expense book listings, and income and expense
 * categories, each against a fresh data file. The constructor gives every test one beneficiary
 * with year 2025. Each test builds its accounts through the BusinessManager and books lines with
 * the base class's Book helper. It then checks the stored results through the business layer and
 * through direct DataManager queries.
 */
using System;
using System.Data;
using System.Linq;
using sellenor.Business;
using sellenor.Data;
using Xunit;

namespace sellenor.Tests
{
    public class AccountTests : DataFileTest
    {
        /// <summary>
        /// Beneficiary created anew for each test, because xUnit builds a new instance, and with it
        /// a new data file, for every test.
        /// </summary>
        readonly long mId;

        public AccountTests()
        {
            mId = NewBeneficiary("Anna", "Berg");
            NewYear(mId, 2025);
        }

        [Fact]
        public void AccountsOfEachTypeAreListedWithBalancesFromTheirTransactionsAndCounted()
        {
            // The bank account's balance comes from its lines: 1000 + 200 - 50 gives an ending
            // balance of 1150 and a change of 150.
            long bank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 1000);
            AccountBusiness house = mBusinessManager.GetAssetAccount(mId, 2025, BusinessManager.NEW_ID);
            DataRow houseRow = house.Data;
            houseRow["name"] = "Bostadsrätt";
            houseRow["startingbalance"] = 500000;
            // The asset account's ending balance is set directly, so its change is 550000 - 500000
            // = 50000 with no lines booked.
            houseRow["endingbalance"] = 550000;
            house.UpdateAccount(houseRow);
            NewAccount(mBusinessManager.GetDebtAccount(mId, 2025, BusinessManager.NEW_ID), "Lån", 20000);
            Book(mId, 2025, bank, "Pension Brutto", 200);
            Book(mId, 2025, bank, "Hyra", -50);

            DataRow bankRow = mBusinessManager.GetMonetaryAccounts(mId, 2025).Accounts[0];
            Assert.Equal(1150.0, Convert.ToDouble(bankRow["endingbalance"]));
            Assert.Equal(150.0, Convert.ToDouble(bankRow["balancechange"]));
            DataRow asset = mBusinessManager.GetAssetAccounts(mId, 2025).Accounts[0];
            Assert.Equal(50000.0, Convert.ToDouble(asset["balancechange"]));
            Assert.Equal("Lån", mBusinessManager.GetDebtAccounts(mId, 2025).Accounts[0]["name"]);

            // Counts are per beneficiary, year and type: one monetary and one debt account in
            // 2025, and none in 2024.
            Assert.Equal(1, mDataManager.SelectAccountScalar(mId, 2025, AccountType.Monetary, "COUNT(*)"));
            Assert.Equal(1, mDataManager.SelectAccountScalar(mId, 2025, AccountType.Debt, "COUNT(*)"));
            Assert.Equal(0, mDataManager.SelectAccountScalar(mId, 2024, AccountType.Monetary, "COUNT(*)"));
        }

        [Fact]
        public void DefaultAccountIsListedFirstAndVoucherNumbersGoOnOverAccountsAndTransactions()
        {
            AccountBusiness first = mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID);
            // With no account or transaction yet, the first voucher number is 1.
            Assert.Equal(1, first.NextVerificationNo);
            DataRow row = first.Data;
            row["name"] = "A-konto";
            row["verificationno"] = "1";
            // Both accounts are flagged as default. SetAsDefaultAccount on b then decides the
            // order, and the listing below puts b before a.
            row["defaultaccount"] = 1;
            long a = first.UpdateAccount(row);
            AccountBusiness second = mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID);
            row = second.Data;
            row["name"] = "B-konto";
            row["defaultaccount"] = 1;
            long b = second.UpdateAccount(row);
            second.SetAsDefaultAccount(b, mId);

            DataRowCollection accounts = mBusinessManager.GetAccountTransaction(mId, 2025, a, BusinessManager.NEW_ID).Accounts;
            Assert.Equal(new object[] { b, a }, new[] { accounts[0]["id"], accounts[1]["id"] });

            // Voucher numbers run over accounts and transactions together: after account A's "1"
            // the next is 2, and one booking moves it to 3.
            Assert.Equal(2, mBusinessManager.GetMonetaryAccount(mId, 2025, a).NextVerificationNo);
            Book(mId, 2025, a, "Lön", 10);
            Assert.Equal(3, mBusinessManager.GetMonetaryAccount(mId, 2025, a).NextVerificationNo);
        }

        [Fact]
        public void DeletingAnAccountKeepsTransfersThatStillHaveALineOnAnotherAccount()
        {
            long bank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 0);
            long cash = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Kassa", 0);
            // "own" has a single line on bank, while "transfer" also has a +40 counter line on
            // cash.
            long own = Book(mId, 2025, bank, "Lön", 100);
            long transfer = Book(mId, 2025, bank, "Uttag", -40, cash);

            // Deleting bank removes "own" entirely. The transfer stays because its line on cash
            // remains, so cash ends at 0 + 40 = 40.
            mBusinessManager.GetMonetaryAccounts(mId, 2025).DeleteAccount(bank);

            Assert.Throws<DataAccessException>(() => mDataManager.SelectTransaction(own, "*"));
            Assert.Equal("Uttag", mDataManager.SelectTransaction(transfer, "*")["name"]);
            DataRow cashRow = mBusinessManager.GetMonetaryAccounts(mId, 2025).Accounts[0];
            Assert.Equal(40.0, Convert.ToDouble(cashRow["endingbalance"]));
        }

        [Fact]
        public void TransactionsAreBookedEditedListedWithTheirCounterLineAndDeleted()
        {
            long bank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 0);
            long cash = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Kassa", 0);
            DataRow fresh = mBusinessManager.GetAccountTransaction(mId, 2025, bank, BusinessManager.NEW_ID).Transaction;
            // A blank transaction starts with voucher "1" and day of year 1.
            Assert.Equal("1", fresh["verificationno"]);
            Assert.Equal("1", Convert.ToString(fresh["dayofyear"]));

            long salary = Book(mId, 2025, bank, "Lön", 100);
            long transfer = Book(mId, 2025, bank, "Uttag", -40, cash);
            DataRow next = mBusinessManager.GetAccountTransaction(mId, 2025, bank, BusinessManager.NEW_ID).Transaction;
            // The two bookings took voucher numbers 1 and 2, so the next blank transaction gets
            // "3".
            Assert.Equal("3", next["verificationno"]);

            AccountTransactionBusiness edit = mBusinessManager.GetAccountTransaction(mId, 2025, bank, salary);
            // Data2 is null for a single-line transaction; only a transfer has a counter line
            // there.
            Assert.Null(edit.Data2);
            DataRow line = edit.Data;
            line["amount"] = 120;
            // Saving with the transaction's own Transaction row updates the line in place, so bank
            // still has two lines afterwards.
            edit.UpdateAccountTransactionAndTransaction(line, edit.Transaction);

            DataRowCollection bankLines = mBusinessManager.GetAccountTransactions(bank).AccountTransactions;
            Assert.Equal(2, bankLines.Count);
            Assert.Equal(120L, bankLines.Cast<DataRow>().Single(r => (string)r["name"] == "Lön")["amount"]);
            // Opened from cash, the transfer's Data is the cash line (+40) and Data2 is the bank
            // line, so the two sides follow the account the object was opened for.
            AccountTransactionBusiness fromCash = mBusinessManager.GetAccountTransaction(mId, 2025, cash, transfer);
            Assert.Equal(40L, fromCash.Data["amount"]);
            Assert.Equal(bank, fromCash.Data2["accountid"]);

            // Deleting the transfer through cash removes both of its lines: bank keeps only the
            // salary line and cash is empty.
            mBusinessManager.GetAccountTransactions(cash).DeleteTransaction(transfer);
            Assert.Single(mBusinessManager.GetAccountTransactions(bank).AccountTransactions);
            Assert.Empty(mBusinessManager.GetAccountTransactions(cash).AccountTransactions);
        }

        [Fact]
        public void AStoredTransactionWithNoLinesIsRefused()
        {
            long bank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 0);
            AccountTransactionBusiness transaction = mBusinessManager.GetAccountTransaction(mId, 2025, bank, BusinessManager.NEW_ID);
            // A transaction with an empty line array is still stored and gets an id. Opening it
            // later makes Data throw BusinessException.
            long id = transaction.UpdateAccountTransactionsAndTransaction(new DataRow[0], transaction.Transaction);

            Assert.Throws<BusinessException>(() => mBusinessManager.GetAccountTransaction(mId, 2025, bank, id).Data);
        }

        [Fact]
        public void BookListsInBookLinesBySignAndLeavesTransfersAndRemovedLinesOut()
        {
            long bank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 0);
            long cash = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Kassa", 0);
            long salary = Book(mId, 2025, bank, "Lön", 100);
            long rent = Book(mId, 2025, bank, "Hyra", -60);
            long gift = Book(mId, 2025, bank, "Gåva", 30);
            // The transfer's lines have inbook set to 0, so neither the income nor the expense
            // list shows them.
            Book(mId, 2025, bank, "Uttag", -40, cash);

            BookBusiness income = mBusinessManager.GetIncome(mId, 2025);
            BookBusiness expense = mBusinessManager.GetExpense(mId, 2025);
            // Income holds the positive lines, salary and gift. Expense holds only the negative
            // rent line.
            Assert.Equal(2, income.AccountTransactions.Count);
            Assert.Equal(rent, expense.AccountTransactions.Cast<DataRow>().Single()["id"]);

            // RemoveFromBook takes gift off the income list but keeps its line, so bank still has
            // all four lines.
            income.RemoveFromBook(gift);
            Assert.Equal(salary, income.AccountTransactions.Cast<DataRow>().Single()["id"]);
            Assert.Equal(4, mBusinessManager.GetAccountTransactions(bank).AccountTransactions.Count);

            // Deleting through the expense book removes rent, the only expense line.
            expense.DeleteTransaction(rent);
            Assert.Empty(expense.AccountTransactions);
        }

        [Fact]
        public void CategoriesAreListedSharedOrPerBeneficiaryAddedEditedAndDeleted()
        {
            IncomeBusiness income = mBusinessManager.GetIncomeValue(BusinessManager.NEW_ID);
            DataRow row = income.Data;
            row["incomename"] = "Arvode";
            row["extra1"] = mId;
            // extra1 ties a category to one beneficiary: "own" belongs to mId and the next income
            // to mId + 1.
            long own = income.UpdateIncome(row);
            row = mBusinessManager.GetIncomeValue(BusinessManager.NEW_ID).Data;
            row["incomename"] = "Annans";
            row["extra1"] = mId + 1;
            // The row from a second NEW_ID object is saved through the first object and is still
            // stored as a new income.
            income.UpdateIncome(row);

            IncomesBusiness incomes = mBusinessManager.GetIncomesValues();
            // 6 seed incomes plus the 2 added give 8 in all. For mId the list shows the 6 shared
            // seeds plus "own", which is 7.
            Assert.Equal(8, incomes.IncomeCount);
            Assert.Equal(8, incomes.Incomes().Count);
            Assert.Equal(7, incomes.Incomes(mId).Count);

            row = mBusinessManager.GetIncomeValue(own).Data;
            row["incomename"] = "Arvode 2";
            // Saving an existing row keeps its id, as the read-back by "own" shows.
            income.UpdateIncome(row);
            Assert.Equal("Arvode 2", mBusinessManager.GetIncomeValue(own).Data["incomename"]);
            incomes.DeleteIncome(own);
            Assert.Equal(7, incomes.IncomeCount);

            ExpenseBusiness expense = mBusinessManager.GetExpenseValue(BusinessManager.NEW_ID);
            row = expense.Data;
            row["expensename"] = "Porto";
            row["extra1"] = mId + 1;
            long other = expense.UpdateExpense(row);
            ExpensesBusiness expenses = mBusinessManager.GetExpenseValues();
            Assert.Equal(11, expenses.ExpenseCount);
            // 10 seed expenses plus "Porto" give 11. For mId only the 10 seeds count, because
            // "Porto" names the other beneficiary.
            Assert.Equal(10, expenses.Expenses(mId).Count);
            row = mBusinessManager.GetExpenseValue(other).Data;
            row["expensename"] = "Frimärken";
            expense.UpdateExpense(row);
            Assert.Equal("Frimärken", expenses.Expenses().Cast<DataRow>().Single(r => r["id"].Equals(other))["expensename"]);
            expenses.DeleteExpense(other);
            Assert.Equal(10, expenses.Expenses().Count);
        }
    }
}
