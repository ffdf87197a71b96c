/*
 * Wraps data-layer calls for one account's transactions and rethrows any failure as a
 * BusinessException that carries a short step label and the original exception. The account id is
 * fixed at construction and scopes the listing query.
 */
using System;
using System.Data;

using sellenor.Data;

namespace sellenor.Business
{
    public class AccountTransactionsBusiness
    {
        private readonly long mAccountId;
        private readonly DataManager mDataManager;

        public AccountTransactionsBusiness(DataManager pDataManager, long pAccountId)
        {
            mDataManager = pDataManager;
            mAccountId = pAccountId;
        }

        /// <summary>
        /// Deletes by transaction id alone; the stored account id plays no part here.
        /// </summary>
        public void DeleteTransaction(long transactionId)
        {
            try
            {
                mDataManager.DeleteTransaction(transactionId);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ta bort transaktion", ex);
            }
        }

        public DataRowCollection AccountTransactions
        {
            get
            {
                try
                {
                    // The column list is passed as a select fragment, so these aliases set the
                    // column names callers read from the returned rows.
                    return mDataManager.SelectAccountTransactionsAndTransactions(mAccountId, "_t.id AS id, _t.dayofyear AS dayofyear, _t.name AS name,_t.note AS note, _t.verificationno AS verificationno, _at.amount AS amount, _at.inbook AS inbook, _at.accountid AS accountid");
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Hämta kontotransaktioner med transaktioner", ex);
                }
            }
        }
    }
}
