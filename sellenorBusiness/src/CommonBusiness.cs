/*
 * Passes a table name, column name, old value and new value straight to the data manager's update
 * command, with no checks and no BusinessException wrapping.
 */
using sellenor.Data;

namespace sellenor.business
{
  /// <summary>
  /// Verksamhetslogik relaterad tillgemensam hantering
  /// </summary>
  public class CommonBusiness
  {
    private readonly DataManager mDataManager;

    public CommonBusiness(DataManager pDataManager)
    {
      mDataManager = pDataManager;
    }

    public void UpdateDbValue(string pTable, string pColumn, string pOldValue, string pNewValue)
    {
      mDataManager.RunUpdateSqlCommand(pTable, pColumn, pOldValue, pNewValue);
    }

  }
}
