using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av utgiftspost
  /// </summary>
  public class ExpenseBusiness
  {
    private readonly DataManager mDataManager;
    /// <summary>
    /// Stays 0 when the one-argument constructor is used, so Data then returns a new empty row.
    /// </summary>
    private readonly long mExpenseId;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    /// <param name="pExpenseId"></param>
    public ExpenseBusiness(DataManager dataManager, long pExpenseId)
    {
      mDataManager = dataManager;
      mExpenseId = pExpenseId;
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    public ExpenseBusiness(DataManager dataManager)
    {
      mDataManager = dataManager;
    }

    /// <summary>
    /// Uppdatera utgiftspost
    /// </summary>
    /// <param name="row">Raden som innehåller den uppdaterade utgiftsposten</param>
    public long UpdateExpense(DataRow row)
    {
      try
      {
        // Returns the id of the stored expense entry, which for a new row is its newly assigned
        // id.
        return mDataManager.UpdateExpense(row);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera utgiftspost", e);
      }
    }

    /// <summary>
    /// Hämta informationen som rör given utgiftspost
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          // An id of 0 (BusinessManager.NEW_ID) means a new expense entry, so an empty row is
          // returned instead of a database lookup.
          if (mExpenseId == BusinessManager.NEW_ID)
          {
            return mDataManager.CreateExpenseValue();
          }

          return mDataManager.SelectExpense(mExpenseId);
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta utgiftspost", e);
        }
      }
    }
  }
}
