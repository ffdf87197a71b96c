using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av konton
  /// </summary>
  public class AccountsBusiness
  {
    /// <summary>
    /// These four fields are fixed at construction, so one instance always lists accounts of one
    /// type for one beneficiary and one year.
    /// </summary>
    private readonly long mBeneficiaryId;
    private readonly DataManager mDataManager;
    private readonly AccountType mType;
    private readonly long mYear;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="pDataManager"></param>
    /// <param name="pBeneficiaryId"></param>
    /// <param name="pYear"></param>
    /// <param name="pType"></param>
    public AccountsBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear, AccountType pType)
    {
      mDataManager = pDataManager;
      mBeneficiaryId = pBeneficiaryId;
      mYear = pYear;
      mType = pType;
    }

    /// <summary>
    /// Ta bort konto med angiven id
    /// </summary>
    /// <param name="pAccountId">Id på konto som ska tas bort</param>
    public void DeleteAccount(long pAccountId)
    {
      try
      {
        // Any data-layer error is rethrown as a BusinessException with a descriptive text, like
        // every other operation in this layer.
        mDataManager.DeleteAccount(pAccountId);
      }
      catch (Exception e)
      {
        throw new BusinessException("Ta bort konto", e);
      }
    }

    /// <summary>
    /// Hämta kontoinformation med skapad kontotransaktion
    /// </summary>
    /// <returns>Radkollektion med information om konton och konotransaktioner</returns>
    public DataRowCollection Accounts
    {
      get
      {
        try
        {
          // A stored ending balance wins; otherwise it is the starting balance (null counts as 0)
          // plus the sum of the account transactions. Example: start 1000, transactions +200 and
          // -50 give ending 1150 and change 150.
          return
            mDataManager.SelectAccountsAndAccountTransactions(mBeneficiaryId, mYear, mType,
              "_a.id AS id, _a.name AS name, _a.verificationno AS verificationno, _a.startingbalance AS startingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) AS endingbalance, ifnull(_a.endingbalance, ifnull(_a.startingbalance, 0) + total(_at.amount)) - ifnull(_a.startingbalance, 0) AS balancechange");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta konton med kontotransaktioner", e);
        }
      }
    }
  }
}
