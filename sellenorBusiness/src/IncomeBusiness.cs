using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av inkomstpost
  /// </summary>
  public class IncomeBusiness
  {
    private readonly DataManager dataManager;
    /// <summary>
    /// Stays 0 when the one-argument constructor is used, so Data then returns a new empty row.
    /// </summary>
    private readonly long mIncomeId;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    /// <param name="pIncomeId"></param>
    public IncomeBusiness(DataManager dataManager, long pIncomeId)
    {
      this.dataManager = dataManager;
      mIncomeId = pIncomeId;
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    public IncomeBusiness(DataManager dataManager)
    {
      this.dataManager = dataManager;
    }

    /// <summary>
    /// Uppdatera inkomstpost
    /// </summary>
    /// <param name="row">Raden som innehåller den uppdaterade inkomstposten</param>
    public long UpdateIncome(DataRow row)
    {
      try
      {
        // Returns the id produced by the data layer, which for a new row is the id it was given on
        // insert.
        return dataManager.UpdateIncome(row);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera inkomstspost", e);
      }
    }

    /// <summary>
    /// Hämta informationen som rör given inkomstpost
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          // An id of 0 (BusinessManager.NEW_ID) means a new income entry, so an unsaved empty row
          // is returned instead of a database lookup.
          if (mIncomeId == BusinessManager.NEW_ID)
            return dataManager.CreateIncomeValue();

          return dataManager.SelectIncome(mIncomeId);
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta inkomstpost", e);
        }
      }
    }
  }
}
