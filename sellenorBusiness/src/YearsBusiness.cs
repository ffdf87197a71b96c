/*
 * Manages the yearly accounts of one beneficiary, whose id is fixed at construction and scopes
 * every query. CreateYear builds an unsaved row with defaults. CreateNewYear stores a row only if
 * its year is not yet registered, and UpdateYear only if it already is. Both check with a COUNT(*)
 * on beneficiary and year before the same UpdateYear call on the data manager. MostRecentYear
 * feeds CreateYear's choice of year, and every member wraps failures in a BusinessException
 * labelled with the step.
 */
using System;
using System.Data;

using sellenor.Data;

namespace sellenor.Business
{
    public class YearsBusiness
    {
        private readonly long mBeneficiaryId;
        private readonly DataManager mDataManager;

        public YearsBusiness(DataManager dataManager, long beneficiaryId)
        {
            mDataManager = dataManager;
            mBeneficiaryId = beneficiaryId;
        }

        /// <summary>Skapa ny (tom) row för år</summary>
        public DataRow CreateYear()
        {
            try
            {
                DataRow row = mDataManager.CreateYear();
                // MostRecentYear is 0 when the beneficiary has no years, so the first year
                // defaults to the current calendar year. Otherwise the latest stored year N gives
                // N + 1.
                long lYear = MostRecentYear;
                lYear = lYear == 0 ? DateTime.Today.Year : lYear + 1;
                row.BeginEdit();
                row["beneficiaryid"] = mBeneficiaryId;
                row["year"] = lYear;
                // The defaults cover the whole year, days 1 to 366 in a leap year.
                row["startdayofyear"] = 1;
                row["enddayofyear"] = DateTime.IsLeapYear((int)lYear) ? 366 : 365;
                row["locked"] = 0;
                row.EndEdit();
                return row;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Skapa årsräkning", ex);
            }
        }

        /// <summary>Skapa ny årsräkning med angiven row.</summary>
        /// <param name="row">DataRow för ny årsräkning.</param>
        public long CreateNewYear(DataRow row)
        {
            try
            {
                // The duplicate check uses the stored beneficiary id and the row's year column;
                // the row's own beneficiaryid column is not consulted.
                long resultCount = mDataManager.SelectYearScalar(mBeneficiaryId, Convert.ToInt64(row["year"]), "COUNT(*)");
                if (resultCount > 0)
                {
                    // The surrounding catch also catches this exception, so callers see it as the
                    // inner exception of a BusinessException.
                    throw new Exception("Året finns redan registrerat för vald huvudman.");
                }
                // The data manager's return value is passed through unchanged, just as in
                // UpdateYear.
                return mDataManager.UpdateYear(row);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Skapa ny årsräkning", ex);
            }
        }

        /// <summary>Uppdatera årsräkning med angiven row.Samma beneficiaryid och year måste finnas.</summary>
        /// <param name="row">DataRow för ny årsräkning</param>
        public long UpdateYear(DataRow row)
        {
            try
            {
                // This is the inverse of the create check: a count below 1 means no matching year,
                // so nothing is written.
                long resultat = mDataManager.SelectYearScalar(mBeneficiaryId, Convert.ToInt64(row["year"]), "COUNT(*)");
                if (resultat < 1)
                {
                    throw new Exception("Det finns ingen årsräkning registrerad att uppdatera.");
                }
                return mDataManager.UpdateYear(row);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Uppdatera årsräkning", ex);
            }
        }

        /// <summary>Ta bort angiven årsräkning.</summary>
        /// <param name="year">Åru att ta bort.</param>
        public void DeleteYear(long year)
        {
            try
            {
                // Deletion is keyed by beneficiary and year, not by row id.
                mDataManager.DeleteYear(mBeneficiaryId, year);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ta bort årsräkning", ex);
            }
        }

        /// <summary>Hämta antalet årsräkningar.</summary>
        public long YearCount
        {
            get
            {
                try
                {   
                    return mDataManager.SelectYearScalar(mBeneficiaryId, "COUNT(*)");
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Räkna årsräkningar", ex);
                }
            }
        }

        /// <summary>Hämta årsräkningslistan för Beneficiary.</summary>
        public DataRowCollection Years
        {
            get
            {
                try
                {
                    // Year is selected twice, once aliased as id, so list rows use the year as
                    // their key; the start and end days are renamed startday and endday.
                    return mDataManager.SelectYears(mBeneficiaryId, "year AS id, year, startdayofyear AS startday, enddayofyear AS endday, locked");
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Hämta årsräkningslista", ex);
                }
            }
        }

        /// <summary>Hämta senaste årsräkning för aktuell Beneficiary.</summary>
        public long MostRecentYear
        {
            get
            {
                try
                {
                    // MAX over no rows yields a single row holding DBNull, which is mapped to 0
                    // here; CreateYear relies on that 0.
                    DataRowCollection rows = mDataManager.SelectYears(mBeneficiaryId, "MAX(year)");
                    object year = rows[0][0];
                    return System.DBNull.Value.Equals(year) ? 0 : Convert.ToInt64(year);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Hämta senaste årsräkning", ex);
                }
            }
        }

        /// <summary>Hämta angiven årsräkning för aktuell Beneficiary.</summary>
        /// <param name="pYear">Årsräkning att hämta.</param>
        public DataRow GetYear(long pYear)
        {
            try
            {
                // Unlike the Years list, this row includes the id and beneficiaryid columns.
                return mDataManager.SelectYear(mBeneficiaryId, pYear, "id,beneficiaryid, year, startdayofyear, enddayofyear, locked");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Hämta årsräkning", ex);
            }
        }

    }
}
