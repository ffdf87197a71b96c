using System;
using System.Data;
using sellenor.Data;
using sellenor.Utilities;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av konton
  /// </summary>
  public class AccountBusiness
  {
    /// <summary>
    /// Id 0 means a new account. Type, beneficiary and year decide where a new row belongs.
    /// </summary>
    private readonly long mAccountId;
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
    /// <param name="pAccountId"></param>
    public AccountBusiness(DataManager pDataManager, long pBeneficiaryId, long pYear, AccountType pType, long pAccountId)
    {
      mDataManager = pDataManager;
      mBeneficiaryId = pBeneficiaryId;
      mYear = pYear;
      mType = pType;
      mAccountId = pAccountId;
    }

    /// <summary>
    /// Uppdatera konto
    /// </summary>
    /// <param name="pRow">Raden som innehåller den uppdaterade kontot</param>
    public long UpdateAccount(DataRow pRow)
    {
      try
      {
        return mDataManager.UpdateAccount(pRow);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera konto", e);
      }
    }

    /// <summary>
    /// Sätt konto som standardkonto för huvudmannen
    /// </summary>
    /// <param name="pAccountId">Id på kontot</param>
    /// <param name="pBeneficiaryId">Id på huvudmannen</param>
    public void SetAsDefaultAccount(long pAccountId, long pBeneficiaryId)
    {
      // This call is not wrapped, so data-layer errors reach the caller unchanged instead of as a
      // BusinessException.
      mDataManager.SetDefaultAccount(pAccountId, pBeneficiaryId);
    }

    /// <summary>
    /// Hämta informationen som rör konton
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          if (mAccountId == BusinessManager.NEW_ID)
          {
            var row = mDataManager.CreateAccount();
            row.BeginEdit();
            // The enum is stored as its numeric value, since the type column holds a long.
            row["type"] = (long)mType;
            row["beneficiaryid"] = mBeneficiaryId;
            row["year"] = mYear;
            row.EndEdit();
            return row;
          }
          // Only the id is used here; type, beneficiary and year are ignored for existing
          // accounts.
          return mDataManager.SelectAccount(mAccountId, "*");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta konto", e);
        }
      }
    }

    /// <summary>
    /// Hämta högsta verifikatnummer
    /// </summary>
    public long NextVerificationNo
    {
      get
      {
        try
        {
          // Accounts and transactions share one voucher number series for a beneficiary and year,
          // so both tables are checked.
          object objTrans = mDataManager.GetHighestVerificationNo(mBeneficiaryId, mYear, "transactions");
          object objAccts = mDataManager.GetHighestVerificationNo(mBeneficiaryId, mYear, "accounts");

          // Ta det högsta numret i transaktionerna och vilv av konton
          if (CommonTool.IsDbNull(objTrans))
            objTrans = 1;
          if (CommonTool.IsDbNull(objAccts))
            objAccts = 1;

          // Kolla att de är giltiga
          if (CommonTool.IsNumeric(objTrans))
            if (CommonTool.IsNumeric(objAccts))
              // Returnera det högsta av de som hittats tranagerna och konton (vilka ej skrivs sist)
              return CommonTool.GetHigestNumber(System.Convert.ToInt64(objTrans), System.Convert.ToInt64(objAccts));

          // -1 signals a non-numeric voucher number instead of throwing.
          return -1;
        }
        catch (Exception e)
        {
          throw new BusinessException("Kan inte hämta bilaga nummer", e);
        }
      }
    }
  }
}
