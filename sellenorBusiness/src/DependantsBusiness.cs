using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av anhöriga
  /// </summary>
  public class DependantsBusiness
  {
    private readonly long mBeneficiaryId;
    private readonly DataManager mDataManager;

    /// <summary>
    /// The beneficiary id limits the Dependants list and DependantCount; DeleteDependant does not
    /// use it.
    /// </summary>
    public DependantsBusiness(DataManager pDataManager, long pBeneficiaryId)
    {
      mDataManager = pDataManager;
      mBeneficiaryId = pBeneficiaryId;
    }

    /// <summary>
    /// Ta bort anhörig med angiven id
    /// </summary>
    /// <param name="pDependantId">Id på anhörig som ska tas bort</param>
    public void DeleteDependant(long pDependantId)
    {
      try
      {
        mDataManager.DeleteDependant(pDependantId);
      }
      catch (Exception e)
      {
        throw new BusinessException("Ta bort anhörig", e);
      }
    }

    /// <summary>
    /// Hämta alla anhöriga
    /// </summary>
    /// <returns>Radkollektion med anhöriga</returns>
    public DataRowCollection Dependants
    {
      get
      {
        try
        {
          // Every column of the dependants belonging to this beneficiary is returned.
          return mDataManager.SelectDependants(mBeneficiaryId, "*");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta anhöriga", e);
        }
      }
    }

    /// <summary>
    /// Hämta antalet anhöriga
    /// </summary>
    public long DependantCount
    {
      get
      {
        try
        {
          // Only the dependants of this beneficiary are counted.
          return Convert.ToInt64(mDataManager.SelectDependants(mBeneficiaryId, "COUNT(*)")[0][0]);
        }
        catch (Exception e)
        {
          throw new BusinessException("Räkna anhöriga", e);
        }
      }
    }
  }
}
