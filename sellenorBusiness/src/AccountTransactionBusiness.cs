using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av kontotransaktioner
  /// </summary>
  public class AccountTransactionBusiness
  {
    /// <summary>
    /// All ids are fixed at construction. A transaction id of 0 means a new transaction that is not
    /// yet stored.
    /// </summary>
    private readonly long mAccountId;
    private readonly long mBeneficiaryId;
    private readonly DataManager mDataManager;
    private readonly long mTransactionId;
    private readonly long mYear;

    /// <summary>
    /// Konstruktor för att skapa kontotransaction
    /// </summary>
    /// <param name="pDataManager"></param>
    /// <param name="pBeneficiaryId"></param>
    /// <param name="pYear"></param>
    /// <param name="pAccountId"></param>
    /// <param name="pTransactionId"></param>
    public AccountTransactionBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear, long pAccountId, long pTransactionId)
    {
      mDataManager = pDataManager;
      mBeneficiaryId = pBeneficiaryId;
      mYear = pYear;
      mAccountId = pAccountId;
      mTransactionId = pTransactionId;
    }

    /// <summary>
    /// Uppdatera kontotransaktion och transaktion
    /// </summary>
    /// <param name="row">Kontotransaktion</param>
    /// <param name="transactionRow">Transaktion</param>
    public long UpdateAccountTransactionAndTransaction(DataRow row, DataRow transactionRow)
    {
      // A single account transaction is wrapped in an array so both overloads share one database
      // transaction and the same delete and update logic.
      return UpdateAccountTransactionsAndTransaction(new[] { row }, transactionRow);
    }

    /// <summary>
    /// Uppdatera kontotransaktioner och transaktion
    /// </summary>
    /// <param name="rows">Kontotransaktioner</param>
    /// <param name="transactionRow">Transaktion</param>
    /// <returns>id:t som transaktionen har</returns>
    public long UpdateAccountTransactionsAndTransaction(DataRow[] rows, DataRow transactionRow)
    {
      try
      {
        // Everything up to Commit runs in one database transaction, so the transaction row and its
        // account transactions are stored together or not at all.
        mDataManager.Begin();

        // The transaction row is stored first because its id, new or existing, is written into
        // every account transaction row below.
        long transactionId = mDataManager.UpdateTransaction(transactionRow);

        // Ta bort de kontotransaktioner vilka inte finns med bland dom uppdaterade raderna
        DataRowCollection accountTransactions = mDataManager.SelectAccountTransactions(transactionId, "id");
        bool deleteRow;
        // Every stored account transaction whose id is missing from the given rows is deleted, so
        // after saving the transaction has exactly the rows passed in.
        foreach (DataRow currentRow in accountTransactions)
        {
          deleteRow = true;
          foreach (DataRow atrow in rows)
          {
            // Rows whose table has no id column never match a stored row, so every stored row is
            // deleted unless some row in the set carries its id.
            if (atrow.Table.Columns.IndexOf("id") >= 0)
              // Den kan vara null, ny gör en post så id finns inte.
              if (atrow["id"].Equals(currentRow["id"]))
                deleteRow = false;
          }
          if (deleteRow)
          {
            mDataManager.DeleteAccountTransaction(System.Convert.ToInt64(currentRow["id"]));
          }
        }

        // Uppdatera/ landa kontotrasaktionposterna i transaktionen.
        foreach (DataRow row in rows)
        {
          row.BeginEdit();
          // Setting transactionid links new rows to the transaction that was just inserted.
          row["transactionid"] = transactionId;
          row.EndEdit();
          mDataManager.UpdateAccountTransaction(row);
        }

        mDataManager.Commit();
        return transactionId;
      }
      catch (Exception ex1)
      {
        try
        {
          // A failed update is rolled back before rethrowing. If the rollback fails too, its
          // message is added to a DataAccessException that wraps the first error.
          mDataManager.Rollback();
        }
        catch (Exception ex2)
        {
          throw new DataAccessException("Uppdatera kontotransaktion och transaktion (samt rollback: " + ex2.Message + ")",
            ex1);
        }
        throw new BusinessException("Uppdatera kontotransaktion och transaktion", ex1);
      }
    }

    /// <summary>
    /// Hämta informationen som rör given kontotransaktion.
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          DataRow result;
          // For a new account transaction the row is pre-filled with beneficiary, year and account
          // and marked with inbook = 1.
          if (mTransactionId == BusinessManager.NEW_ID)
          {
            result = mDataManager.CreateAccountTransaction();
            result.BeginEdit();
            result["beneficiaryid"] = mBeneficiaryId;
            result["year"] = mYear;
            result["accountid"] = mAccountId;
            result["inbook"] = 1;
            result.EndEdit();
            return result;
          }
          else
          {
            DataRowCollection accountTransactionRows = mDataManager.SelectAccountTransactions(mTransactionId, "*");
            // One row means a single-account transaction. Two rows mean a transfer, and the row
            // belonging to this account is returned.
            if (accountTransactionRows.Count == 1)
            {
              return accountTransactionRows[0];
            }

            if (accountTransactionRows.Count == 2)
            {
              foreach (DataRow row in accountTransactionRows)
              {
                // Equals on a long only matches when the column value is a boxed long, so the
                // accountid column must come back as Int64 for a match.
                if (mAccountId.Equals(row["accountid"]))
                  return row;
              }
              throw new Exception("Kontotransaktion för aktuellt konto hittades inte");
            }
            
            // Zero or more than two rows for a stored transaction are treated as errors, and the
            // error is wrapped in a BusinessException.
            if (accountTransactionRows.Count == 0)
            {
              throw new Exception("Inga kontotransaktioner");
            }

            throw new Exception("För många kontotransaktioner");
          }
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta kontotransaktion", e);
        }
      }
    }

    /// <summary>
    /// Hämta motkontotransaktion som rör given transaktion.
    /// </summary>
    public DataRow Data2
    {
      get
      {
        try
        {
          // A new transaction has no counter-account row, and a single-account transaction has
          // none either; null is returned in both cases.
          if (mTransactionId == BusinessManager.NEW_ID)
          {
            return null;
          }
          else
          {
            DataRowCollection accountTransactionRows = mDataManager.SelectAccountTransactions(mTransactionId, "*");
            if (accountTransactionRows.Count == 1)
              return null;

            if (accountTransactionRows.Count == 2)
              return mAccountId.Equals(accountTransactionRows[0]["accountid"]) ? accountTransactionRows[1] : accountTransactionRows[0];

            if (accountTransactionRows.Count == 0)
            {
              throw new Exception("Inga kontotransaktioner (motkontotransaktion)");
            }

            throw new Exception("För många kontotransaktioner (motkontotransaktion)");
          }
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta motkontotransaktion", e);
        }
      }
    }

    /// <summary>
    /// Hämta ny motkontotransaktion som rör given transaktion.
    /// </summary>
    public DataRow Data2New
    {
      get
      {
        try
        {
          // Unlike Data, no accountid is set here, so the caller must fill in the counter account.
          var result = mDataManager.CreateAccountTransaction();
          result.BeginEdit();
          result["beneficiaryid"] = mBeneficiaryId;
          result["year"] = mYear;
          result["inbook"] = 1;
          result.EndEdit();

          return result;
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta ny motkontotransaktion", e);
        }
      }
    }

    /// <summary>
    /// Hämta transaktionsinformationen som är kopplat till kontotransaktionen
    /// </summary>
    public DataRow Transaction
    {
      get
      {
        try
        {
          if (mTransactionId == BusinessManager.NEW_ID)
          {
            var row = mDataManager.CreateTransaction();

            // Ge transaktionen nästa aktuella DayOfYear
            long day = MostRecentDayOfYear;
            // With no transactions this year, today's day of year is used if the year is the
            // current one, otherwise day 1.
            if (day == -1)
            {
              if (DateTime.Today.Year == mYear)
                day = DateTime.Today.DayOfYear;
              else
                day = 1;
            }
            else
            {
              day++;
            }
            row.BeginEdit();
            row["beneficiaryid"] = mBeneficiaryId;
            row["year"] = mYear;
            // The voucher number is stored as a string, although it is calculated as a number.
            row["verificationno"] = System.Convert.ToString(NextVerificationNo);
            row["dayofyear"] = day;
            row.EndEdit();
            return row;
          }
          return mDataManager.SelectTransaction(mTransactionId, "*");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta transaktion", e);
        }
      }
    }

    /// <summary>
    /// Hämta aktiva konton
    /// </summary>
    public DataRowCollection Accounts
    {
      get
      {
        try
        {
          return mDataManager.SelectAccounts(mBeneficiaryId, mYear, AccountType.Monetary, "id, name");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta konton", e);
        }
      }
    }

    /// <summary>
    /// Get the highest date for all transactions within the selcted period, minus one; -1 when
    /// there are none.
    /// </summary>
    public long MostRecentDayOfYear
    {
      get
      {
        try
        {
          // MAX over no rows returns one row holding DBNull, so result[0][0] is always present and
          // DBNull means no transactions. A latest day 1 gives 0.
          DataRowCollection result = mDataManager.SelectTransactions(mBeneficiaryId, mYear, "MAX(dayofyear)");
          object obj = result[0][0];
          if (DBNull.Value.Equals(obj)) return -1;
          return System.Convert.ToInt64(obj) - 1;
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta senaste transaktionsdag", e);
        }
      }
    }

    public long NextVerificationNo
    {
      get
      {
        try
        {
          // Voucher numbers are shared by transactions and accounts, so the highest number in both
          // tables is looked up.
          object objTrans = mDataManager.GetHighestVerificationNo(mBeneficiaryId, mYear, "transactions");
          object objAccts = mDataManager.GetHighestVerificationNo(mBeneficiaryId, mYear, "accounts");

          // Ta det högsta numret i transaktionerna och vilv av konton
          if (sellenor.Utilities.CommonTool.IsDbNull(objTrans))
            objTrans = 1;
          if (sellenor.Utilities.CommonTool.IsDbNull(objAccts))
            objAccts = 1;

          // Kolla att de är giltiga
          if (sellenor.Utilities.CommonTool.IsNumeric(objTrans))
            if (sellenor.Utilities.CommonTool.IsNumeric(objAccts))
              // Returnera det högsta av de som hittats tranagerna och konton (vilka ej skrivs sist)
              return sellenor.Utilities.CommonTool.GetHigestNumber(System.Convert.ToInt64(objTrans), System.Convert.ToInt64(objAccts));

          // -1 signals a non-numeric voucher number instead of throwing.
          return -1;
        }
        catch (Exception e)
        {
          throw new BusinessException("Kan inte hämta verifikat nummer", e);
        }
      }
    }
  }
}
