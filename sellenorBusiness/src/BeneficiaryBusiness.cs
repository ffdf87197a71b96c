using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av godmanskap
  /// </summary>
  public class BeneficiaryBusiness
  {
    /// <summary>
    /// Id 0 means a new beneficiary that is not yet stored.
    /// </summary>
    private readonly long mBeneficiaryId;
    private readonly DataManager mDataManager;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="pDataManager"></param>
    /// <param name="pBeneficiaryId"></param>
    public BeneficiaryBusiness(DataManager pDataManager, long pBeneficiaryId)
    {
      mDataManager = pDataManager;
      mBeneficiaryId = pBeneficiaryId;
    }

    /// <summary>
    /// Uppdatera huvudman
    /// </summary>
    /// <param name="pRow">Raden som innehåller den uppdaterade huvudmannen</param>
    public long UpdateBeneficiary(DataRow pRow)
    {
      try
      {
        // Returns the id of the stored beneficiary, which for a new row is its newly assigned id.
        return mDataManager.UpdateBeneficiary(pRow);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera huvudman", e);
      }
    }

    /// <summary>
    /// Hämta informationen som rör godmanskapet
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          // A new beneficiary gets an empty row with no fields pre-set, unlike accounts and
          // transactions.
          if (mBeneficiaryId == BusinessManager.NEW_ID)
          {
            return mDataManager.CreateBeneficiary();
          }
          return mDataManager.SelectBeneficiary(mBeneficiaryId, "*");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta huvudman", e);
        }
      }
    }
  }
}
