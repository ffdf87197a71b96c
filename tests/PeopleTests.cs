/*
 * Exercises the trustee, beneficiary and dependant business objects through mBusinessManager,
 * mDataManager and the NewBeneficiary, NewYear, NewAccount and Book helpers inherited from
 * DataFileTest. The tests show that the trustee is a single record and that beneficiaries are
 * listed by last name. They show that dependants are scoped to one beneficiary. They also show
 * that deleting a beneficiary takes its years, accounts, transactions, note, dependants and
 * attachments with it.
 */
using System.Data;
using sellenor.Business;
using Xunit;

namespace sellenor.Tests
{
    public class PeopleTests : DataFileTest
    {
        [Fact]
        public void TrusteeIsOneRecordBlankUntilSaved()
        {
            // Before any save, the trustee row exists with empty columns, and the beneficiaries
            // report IsTrusteeSetup as false.
            TrusteeBusiness trustee = mBusinessManager.GetTrustee();
            Assert.False(mBusinessManager.GetBeneficiaries().IsTrusteeSetup);
            DataRow row = trustee.Data;
            Assert.Equal(System.DBNull.Value, row["lastname"]);

            row["firstname"] = "Gun";
            row["lastname"] = "Man";
            trustee.UpdateTrustee(row);
            // Data is read again before the second edit. Saving twice must update the one trustee
            // row rather than insert a second, as the count of 1 below checks.
            row = trustee.Data;
            row["city"] = "Umeå";
            trustee.UpdateTrustee(row);

            Assert.True(mBusinessManager.GetBeneficiaries().IsTrusteeSetup);
            Assert.Equal(1, mDataManager.SelectTrustees("*").Count);
            Assert.Equal("Gun", trustee.Data["firstname"]);
            Assert.Equal("Umeå", trustee.Data["city"]);
        }

        [Fact]
        public void BeneficiariesAreSavedEditedListedByNameCountedAndDeleted()
        {
            long berg = NewBeneficiary("Anna", "Berg");
            long ek = NewBeneficiary("Bo", "Ek");
            long alm = NewBeneficiary("Cia", "Alm");

            BeneficiaryBusiness beneficiary = mBusinessManager.GetBeneficiary(ek);
            DataRow row = beneficiary.Data;
            row["phonemobile"] = "070-1";
            // UpdateBeneficiary returns the id of the saved row, which is the same id for an
            // existing beneficiary.
            Assert.Equal(ek, beneficiary.UpdateBeneficiary(row));
            Assert.Equal("070-1", mBusinessManager.GetBeneficiary(ek).Data["phonemobile"]);

            BeneficiariesBusiness beneficiaries = mBusinessManager.GetBeneficiaries();
            Assert.Equal(3, beneficiaries.BeneficiaryCount);
            DataRowCollection list = beneficiaries.Beneficiaries;
            // Beneficiaries come back ordered by last name (Alm, Berg, Ek), not in creation order.
            Assert.Equal(new object[] { alm, berg, ek }, new[] { list[0]["id"], list[1]["id"], list[2]["id"] });

            beneficiaries.DeleteBeneficiary(berg);
            Assert.Equal(2, beneficiaries.BeneficiaryCount);
            // Asking for a deleted beneficiary's data throws BusinessException instead of
            // returning an empty row.
            Assert.Throws<BusinessException>(() => mBusinessManager.GetBeneficiary(berg).Data);
        }

        [Fact]
        public void DeletingABeneficiaryDeletesEverythingOfTheirs()
        {
            long id = NewBeneficiary("Anna", "Berg");
            NewYear(id, 2025);
            // Creates one row of each kind checked after the delete (an account, a booking, a
            // note, a dependant and an attachment), so every check below has something that must
            // be gone.
            long account = NewAccount(mBusinessManager.GetMonetaryAccount(id, 2025, BusinessManager.NEW_ID), "Bank", 100);
            Book(id, 2025, account, "Lön", 50);
            AnnualNoteBusiness note = mBusinessManager.GetAnnualNote(id, 2025);
            DataRow noteRow = note.Data;
            noteRow["note"] = "Notering";
            note.UpdateAnnualNote(noteRow);
            NewDependant(id, "Dan");
            AttachmentBusiness attachment = mBusinessManager.GetAttachment(BusinessManager.NEW_ID, id, 2025);
            // An attachment saved with its default Data still gets a row.
            attachment.UpdateAttachment(attachment.Data);

            mBusinessManager.GetBeneficiaries().DeleteBeneficiary(id);

            // The next new beneficiary gets the freed id and must start empty.
            Assert.Equal(id, NewBeneficiary("Bo", "Ek"));
            Assert.Equal(0, mBusinessManager.GetYears(id).YearCount);
            Assert.Empty(mBusinessManager.GetMonetaryAccounts(id, 2025).Accounts);
            Assert.Empty(mDataManager.SelectTransactions(id, 2025, "*"));
            Assert.Equal(System.DBNull.Value, mBusinessManager.GetAnnualNote(id, 2025).Data["note"]);
            Assert.Empty(mBusinessManager.GetDependants(id).Dependants);
            Assert.Empty(mBusinessManager.GetAttachments(id, 2025).Attachments);
        }

        [Fact]
        public void DependantsBelongToTheirBeneficiaryAndAreCountedPerBeneficiary()
        {
            long berg = NewBeneficiary("Anna", "Berg");
            long ek = NewBeneficiary("Bo", "Ek");
            long dan = NewDependant(berg, "Dan");
            NewDependant(ek, "Eva");

            DependantsBusiness dependants = mBusinessManager.GetDependants(berg);
            Assert.Equal(1, dependants.DependantCount);
            Assert.Equal(1, mBusinessManager.GetDependants(ek).DependantCount);
            Assert.Equal("Dan", dependants.Dependants[0]["firstname"]);
            // Dependant rows carry the owning beneficiary's id in beneficiaryid. Deleting Dan
            // leaves Ek's dependant untouched.
            Assert.Equal(berg, mBusinessManager.GetDependant(dan, berg).Data["beneficiaryid"]);

            dependants.DeleteDependant(dan);
            Assert.Equal(0, dependants.DependantCount);
            Assert.Equal(1, mBusinessManager.GetDependants(ek).DependantCount);
        }

        /// <summary>
        /// Creates a dependant under the given beneficiary by saving the NEW_ID row, and returns
        /// the id that UpdateDependant hands back.
        /// </summary>
        long NewDependant(long beneficiaryId, string firstName)
        {
            DependantBusiness dependant = mBusinessManager.GetDependant(BusinessManager.NEW_ID, beneficiaryId);
            DataRow row = dependant.Data;
            row["firstname"] = firstName;
            row["relationship"] = "Barn";
            return dependant.UpdateDependant(row);
        }
    }
}
