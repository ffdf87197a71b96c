/*
 * Reads and saves the trustee record. Reading returns the first stored row, or a fresh row from
 * CreateTrustee when none exist, so callers always get a row to edit and pass back to
 * UpdateTrustee.
 */
using System;
using System.Data;

using sellenor.Data;

namespace sellenor.Business
{
    public class TrusteeBusiness
    {
        private readonly DataManager mDataManager;

        public TrusteeBusiness(DataManager dataManager)
        {
            mDataManager = dataManager;
        }

        public void UpdateTrustee(DataRow row)
        {
            try
            {
                mDataManager.UpdateTrustee(row);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Uppdatera god man", ex);
            }
        }

        public DataRow Data
        {
            get
            {
                try
                {
                    DataRowCollection rows = mDataManager.SelectTrustees("*");
                    // Only rows[0] is used; any further rows are ignored.
                    return rows.Count == 0 ? mDataManager.CreateTrustee() : rows[0];
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Hämta god man", ex);
                }
            }
        }
    }
}
