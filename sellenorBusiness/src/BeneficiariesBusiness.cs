using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av godmanskap
  /// </summary>
  public class BeneficiariesBusiness
  {
    private readonly DataManager mDataManager;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    public BeneficiariesBusiness(DataManager dataManager)
    {
      mDataManager = dataManager;
    }

    /// <summary>
    /// Skapa huvudman
    /// </summary>
    /// <returns>DataRow med tomma värden för huvudman</returns>
    public DataRow CreateBeneficiary()
    {
      try
      {
        return mDataManager.CreateBeneficiary();
      }
      catch (Exception e)
      {
        throw new BusinessException("Skapa huvudman", e);
      }
    }

    /// <summary>
    /// Ta bort huvudman med angiven id
    /// </summary>
    /// <param name="pBeneficiaryId">Id på huvudman som ska tas bort</param>
    public void DeleteBeneficiary(long pBeneficiaryId)
    {
      try
      {
        // Data-layer errors, for example when related rows block the delete, are rethrown as a
        // BusinessException.
        mDataManager.DeleteBeneficiary(pBeneficiaryId);
      }
      catch (Exception e)
      {
        throw new BusinessException("Ta bort huvudman", e);
      }
    }

    /// <summary>
    /// Finns god man inlagd
    /// </summary>
    public bool IsTrusteeSetup
    {
      get
      {
        try
        {
          // True as soon as at least one trustee row exists, whatever its content.
          return (mDataManager.SelectTrusteeScalar("COUNT(*)") > 0);
        }
        catch (Exception e)
        {
          throw new BusinessException("Finns god man", e);
        }
      }
    }

    /// <summary>
    /// Hämta antalet huvudmän
    /// </summary>
    public long BeneficiaryCount
    {
      get
      {
        try
        {
          // Counts all beneficiaries stored in the database, with no filter.
          return mDataManager.SelectBeneficiaryScalar("COUNT(*)");
        }
        catch (Exception e)
        {
          throw new BusinessException("Räkna huvudmän", e);
        }
      }
    }

    /// <summary>
    /// Hämta alla huvudmän
    /// </summary>
    /// <returns>Radkollektion med huvudmän</returns>
    public DataRowCollection Beneficiaries
    {
      get
      {
        try
        {
          // Only id and names are selected, which is enough for a selection list.
          return mDataManager.SelectBeneficiaries("id, lastname, firstname");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta huvudmän", e);
        }
      }
    }
  }
}
