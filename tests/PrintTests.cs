/*
 * Checks the print business, which fills RTF and plain-text templates containing tags such as
 * <prefix:field/> and <tablerow:x>...</tablerow:x> blocks. The constructor builds one fixed year:
 * a trustee and the beneficiary Anna Berg, a bank account starting at 1000 and an empty cash
 * account. It adds a house asset going from 400 000 to 450 000 and three bookings on days 10, 25
 * and 45. Every expected sum below is traced from these rows.
 */
using System;
using System.Data;
using System.IO;
using sellenor.Business;
using Xunit;

namespace sellenor.Tests
{
    public class PrintTests : DataFileTest
    {
        /// <summary>
        /// Ids of the beneficiary and its two monetary accounts, kept for the prints and for Book's
        /// counter-account argument.
        /// </summary>
        readonly long mId;
        readonly long mBank;
        readonly long mCash;

        public PrintTests()
        {
            TrusteeBusiness trustee = mBusinessManager.GetTrustee();
            DataRow row = trustee.Data;
            row["firstname"] = "Gun";
            row["lastname"] = "Man";
            trustee.UpdateTrustee(row);
            mId = NewBeneficiary("Anna", "Berg");
            NewYear(mId, 2025);
            mBank = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Bank", 1000);
            mCash = NewAccount(mBusinessManager.GetMonetaryAccount(mId, 2025, BusinessManager.NEW_ID), "Kassa", 0);
            AccountBusiness house = mBusinessManager.GetAssetAccount(mId, 2025, BusinessManager.NEW_ID);
            row = house.Data;
            row["name"] = "Hus";
            row["startingbalance"] = 400000;
            row["endingbalance"] = 450000;
            house.UpdateAccount(row);
            // The withdrawal moves 300 from Bank to Kassa on day 45, so Bank ends at 1000 + 12 500
            // - 2 000 - 300 = 11 200 and Kassa at 300.
            Book(mId, 2025, mBank, "Pension Brutto", 12500, 0, 10);
            Book(mId, 2025, mBank, "Hyra", -2000, 0, 25);
            Book(mId, 2025, mBank, "Uttag", -300, mCash, 45);
        }

        [Fact]
        public void YearReportFromTheShippedTemplateHoldsNamesDatesRowsAndSumsThatAgree()
        {
            AnnualNoteBusiness note = mBusinessManager.GetAnnualNote(mId, 2025);
            DataRow noteRow = note.Data;
            noteRow["note"] = "Hyra:\t6500";
            note.UpdateAnnualNote(noteRow);
            // Reads the shipped year-report template from the test output folder, so the template
            // has to be present beside the test assembly.
            string template = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rapporter", "arsrakning_std.rtf"));
            string report = mBusinessManager.GetPrint(mId, 2025).PrepareRTFDocument(template);

            Assert.StartsWith(@"{\rtf1", report);
            // No tag may survive filling, so any leftover '<' means a tag was not handled.
            Assert.DoesNotContain("<", report);
            foreach (string text in new[] { "Gun Man", "Anna Berg", "2025-01-01 -- 2025-12-31", "Hus", @"450\'A0000" })
                Assert.Contains(text, report);
            Assert.Contains(@"Bank\cell\pard\intbl\qr 1\'A0000\cell\pard\intbl\qr 11\'A0200", report);
            Assert.Contains(@"Kassa\cell\pard\intbl\qr 0\cell\pard\intbl\qr 300", report);
            Assert.Contains(@"Pension Brutto\cell\pard\intbl\qr 12\'A0500", report);
            Assert.Contains(@"Hyra\cell\pard\intbl\qr 2\'A0000", report);
            // The transfer between the two monetary accounts appears neither as income nor as
            // expense.
            Assert.DoesNotContain("Uttag", report);
            Assert.Contains(@"Summa inkomster\cell\pard\intbl\qr 12\'A0500", report);
            Assert.Contains(@"Summa utgifter\cell\pard\intbl\qr 2\'A0000", report);
            // Money at year end is 11 200 + 300 = 11 500, and adding the house's 450 000 gives the
            // holding of 461 500. Amounts in RTF use the escaped \'A0 as separator, and the note's
            // tab comes out as \'09.
            Assert.Contains(@"slut\cell\pard\intbl\qr 11\'A0500", report);
            Assert.Contains(@"Beh\'e5llning\cell\pard\intbl\qr 461\'A0500", report);
            Assert.Contains(@"Hyra:\'096500", report);
            // 463 500 is the 461 500 holding plus the 2 000 booked as expenses.
            Assert.Equal(@"463\'A0500", mBusinessManager.GetPrint(mId, 2025).PrepareRTFDocument("<sum:expenseAndYield/>"));
        }

        [Fact]
        public void TableRowBlockRepeatsPerRowAndVanishesWithNoRows()
        {
            string template = @"{\rtf1 A\par\trowd\cellx1000\intbl <tablerow:monetary><monetary:name/> <monetary:balancechange/></tablerow:monetary>\cell\row" +
                @"\trowd\cellx1000\intbl <tablerow:debt><debt:name/></tablerow:debt>\cell\row B}";

            // Each tablerow block repeats its whole table row once per account, here Bank and
            // Kassa with changes of +10 200 and +300. With no debts, the debt row disappears
            // together with its \trowd...\row frame.
            Assert.Equal(@"{\rtf1 A\par\trowd\cellx1000\intbl Bank +10\'A0200\cell\row\trowd\cellx1000\intbl Kassa +300\cell\row B}",
                mBusinessManager.GetPrint(mId, 2025).PrepareRTFDocument(template));
        }

        [Fact]
        public void PeriodPrintsFillTheirTagsForTheDaysAndAccountGiven()
        {
            string special = "<printspecial:accountname/> <printspecial:fromdate/>--<printspecial:todate/> <month:month/>: <printspecial:accounttransactionsummary/>" +
                "<tablerow:accountspecification>|<accountspecification:verificationno/> <accountspecification:dayofyear/> <accountspecification:amount/></tablerow:accountspecification>";
            // Days 1 to 31 with account "Hyra" select only the rent booking. It has verification
            // number 2 because it was booked second, and is dated 2025-01-25.
            Assert.Equal("Hyra 2025-01-01--2025-01-31 januari: -2\u00A0000|2 2025-01-25 -2\u00A0000",
                mBusinessManager.GetPrint(mId, 2025, 1, 31, "Hyra").PrepareTextDocument(special));

            string byDate = "<month:month/><tablerow:transactionbydate>|<accounttransactionperiod:name/> <accounttransactionperiod:accountname/></tablerow:transactionbydate>";
            // Without an account name, the January period lists both January bookings by date. The
            // withdrawal on day 45 falls outside it.
            Assert.Equal("januari|Pension Brutto Bank|Hyra Bank",
                mBusinessManager.GetPrint(mId, 2025, 1, 31).PrepareTextDocument(byDate));

            string byAccount = "<month:month/><tablerow:transactionbyaccount>|<accounttransactionperiod:accountname/> <accounttransactionperiod:name/></tablerow:transactionbyaccount>";
            // Over the whole year with the false argument, rows come grouped by account with Kassa
            // first, and the withdrawal shows once under each account. The month tag then prints
            // "januari 2025" instead of "januari".
            Assert.Equal("januari 2025|Kassa Uttag|Bank Pension Brutto|Bank Hyra|Bank Uttag",
                mBusinessManager.GetPrint(mId, 2025, 1, 366, false).PrepareTextDocument(byAccount));
        }

        [Fact]
        public void MismatchedTableRowTagsAndUnknownPrefixesAreRefused()
        {
            PrintBusiness print = mBusinessManager.GetPrint(mId, 2025);
            // An opening tablerow tag must close with the same name, and an unknown prefix is
            // refused, in both RTF and text.
            Assert.Throws<BusinessException>(() => print.PrepareRTFDocument(@"\trowd <tablerow:monetary>x</tablerow:debt>\cell\row"));
            Assert.Throws<BusinessException>(() => print.PrepareRTFDocument(@"<okand:namn/>"));
            Assert.Throws<BusinessException>(() => print.PrepareTextDocument(@"<tablerow:monetary>x</tablerow:debt>"));
        }
    }
}
