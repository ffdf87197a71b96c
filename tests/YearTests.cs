/*
 * Covers years, annual notes and attachments for one beneficiary. It checks creating years,
 * refusing duplicates, locking, listing, and deleting a year together with its accounts,
 * transactions and attachments. It also checks that attachments are numbered separately in each
 * year.
 */
using System;
using System.Data;
using sellenor.Business;
using Xunit;

namespace sellenor.Tests
{
    public class YearTests : DataFileTest
    {
        [Fact]
        public void YearsFollowTheLatestAreRefusedTwiceLockedListedAndDeletedWithTheirRows()
        {
            long id = NewBeneficiary("Anna", "Berg");
            YearsBusiness years = mBusinessManager.GetYears(id);
            // CreateYear proposes the current calendar year when the beneficiary has none. Once
            // 2024 exists, it proposes 2025, the year after the latest.
            DataRow first = years.CreateYear();
            Assert.Equal((long)DateTime.Today.Year, Convert.ToInt64(first["year"]));
            first["year"] = 2024;
            years.CreateNewYear(first);
            DataRow next = years.CreateYear();
            Assert.Equal(2025L, Convert.ToInt64(next["year"]));
            years.CreateNewYear(next);

            DataRow again = years.CreateYear();
            again["year"] = 2025;
            // A second 2025 is refused with BusinessException.
            Assert.Throws<BusinessException>(() => years.CreateNewYear(again));

            DataRow year = years.GetYear(2024);
            year["locked"] = 1;
            years.UpdateYear(year);
            // The locked flag reads back as the long value 1.
            Assert.Equal(1L, years.GetYear(2024)["locked"]);
            DataRow missing = years.CreateYear();
            missing["year"] = 1999;
            // UpdateYear on a year that was never created throws instead of inserting it.
            Assert.Throws<BusinessException>(() => years.UpdateYear(missing));

            Assert.Equal(2, years.YearCount);
            Assert.Equal(2025, years.MostRecentYear);
            // The year itself serves as the row's id, and Years lists 2024 first.
            Assert.Equal(2024L, years.Years[0]["id"]);

            long account = NewAccount(mBusinessManager.GetMonetaryAccount(id, 2025, BusinessManager.NEW_ID), "Bank", 100);
            Book(id, 2025, account, "Lön", 50);
            AttachmentBusiness attachment = mBusinessManager.GetAttachment(BusinessManager.NEW_ID, id, 2025);
            attachment.UpdateAttachment(attachment.Data);

            // Deleting 2025 also removes its account, booking and attachment, as checked below.
            years.DeleteYear(2025);
            Assert.Equal(1, years.YearCount);
            Assert.Empty(mBusinessManager.GetMonetaryAccounts(id, 2025).Accounts);
            Assert.Empty(mDataManager.SelectTransactions(id, 2025, "*"));
            Assert.Empty(mBusinessManager.GetAttachments(id, 2025).Attachments);

            // A year created again starts its attachment numbers from 1.
            NewYear(id, 2025);
            Assert.Equal(1, mBusinessManager.GetAttachment(BusinessManager.NEW_ID, id, 2025).NextAttachmentNo);
        }

        [Fact]
        public void AnnualNoteIsKeptPerYear()
        {
            long id = NewBeneficiary("Anna", "Berg");
            AnnualNoteBusiness note = mBusinessManager.GetAnnualNote(id, 2025);
            DataRow row = note.Data;
            // For a year with no note, Data still returns a row with the year filled in and the
            // note DBNull, as the 2024 check below also shows.
            Assert.Equal(2025L, Convert.ToInt64(row["year"]));
            row["note"] = "Flyttat";
            note.UpdateAnnualNote(row);
            row = note.Data;
            row["note"] = "Flyttat till boende";
            note.UpdateAnnualNote(row);

            Assert.Equal("Flyttat till boende", mBusinessManager.GetAnnualNote(id, 2025).Data["note"]);
            // Saving twice keeps a single note row for the year.
            Assert.Equal(1, mDataManager.SelectAnnualNotes(id, 2025, "*").Count);
            Assert.Equal(DBNull.Value, mBusinessManager.GetAnnualNote(id, 2024).Data["note"]);
        }

        [Fact]
        public void AttachmentsAreNumberedOnInTheirYearSavedListedAndDeleted()
        {
            long id = NewBeneficiary("Anna", "Berg");
            long first = NewAttachment(id, 2025, "Kontoutdrag");
            NewAttachment(id, 2025, "Hyresavi");
            NewAttachment(id, 2024, "Annat år");

            AttachmentsBusiness attachments = mBusinessManager.GetAttachments(id, 2025);
            Assert.Equal(2, attachments.Attachments.Count);
            Assert.Equal(2L, attachments.Attachments[1]["attachmentno"]);
            // Numbering restarts at 1 in each year: 2025 holds numbers 1 and 2, while 2024 has its
            // own number 1.
            Assert.Equal(1L, mBusinessManager.GetAttachments(id, 2024).Attachments[0]["attachmentno"]);

            AttachmentBusiness attachment = mBusinessManager.GetAttachment(first, id, 2025);
            DataRow row = attachment.Data;
            row["description"] = "Bank";
            attachment.UpdateAttachment(row);
            Assert.Equal("Bank", mBusinessManager.GetAttachment(first, id, 2025).Data["description"]);

            attachments.DeleteAttachment(first);
            Assert.Equal(1, attachments.Attachments.Count);
            // After number 1 is deleted, the next number is still 3, so the freed number 1 is not
            // handed out again.
            Assert.Equal(3, mBusinessManager.GetAttachment(BusinessManager.NEW_ID, id, 2025).NextAttachmentNo);
        }

        /// <summary>
        /// Saves a new attachment with the given name in that beneficiary's year and returns the id
        /// that UpdateAttachment hands back.
        /// </summary>
        long NewAttachment(long beneficiaryId, long year, string name)
        {
            AttachmentBusiness attachment = mBusinessManager.GetAttachment(BusinessManager.NEW_ID, beneficiaryId, year);
            DataRow row = attachment.Data;
            row["name"] = name;
            return attachment.UpdateAttachment(row);
        }
    }
}
