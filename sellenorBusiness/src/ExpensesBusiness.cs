/*
 * Gives read and delete access to expense records through the shared DataManager, wrapping every
 * call so failures surface as a BusinessException labelled with the attempted step. Expenses are
 * listed either all together or for a single beneficiary id.
 */
using System;
using System.Data;

using sellenor.Data;

namespace sellenor.Business
{
    public class ExpensesBusiness
    {
        private readonly DataManager mDataManager;

        public ExpensesBusiness(DataManager dataManager)
        {
            mDataManager = dataManager;
        }

        public void DeleteExpense(long pExpenseId)
        {
            try
            {
                mDataManager.DeleteExpense(pExpenseId);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ta bort ugiftspost", ex);
            }
        }

        public long ExpenseCount
        {
            get
            {
                try
                {
                    // COUNT(*) is passed as the select expression, so the scalar is the number of
                    // expense rows, 0 when there are none.
                    return mDataManager.SelectExpenseScalar("COUNT(*)");
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Räkna utgiftsposter", ex);
                }
            }
        }

        public DataRowCollection Expenses()
        {
            try
            {
                return mDataManager.SelectExpenses();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Hämta utgiftsposter", ex);
            }
        }

        /// <summary>
        /// This overload narrows the listing to one beneficiary; both overloads share the same
        /// error label.
        /// </summary>
        public DataRowCollection Expenses(long pBeneficiaryId)
        {
            try
            {
                return mDataManager.SelectExpenses(pBeneficiaryId);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Hämta utgiftsposter", ex);
            }
        }
    }
}
