using System;
using System.Data;
using sellenor.Data;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av inställningar
  /// </summary>
  public class SettingsBusiness
  {
    /// <summary>
    /// Only settings update and select are forwarded to the data layer; create and delete always
    /// throw.
    /// </summary>
    private DataManager dataManager;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="dataManager"></param>
    public SettingsBusiness(DataManager dataManager)
    {
      this.dataManager = dataManager;
    }

    /// <summary>
    /// Skapa inställning
    /// </summary>
    /// <returns>DataRow med tomma värden för inställningar</returns>
    public DataRow CreateSetting()
    {
      // Always throws, so callers cannot create settings through this class.
      throw new BusinessException("metoden CreateSetting EJ imlementerad");
    }

    /// <summary>
    /// Uppdatera inställning
    /// </summary>
    /// <param name="row">Raden som innehåller den uppdaterade informationen</param>
    /// <returns>Name of updated setting</returns>
    public string UpdateSetting(DataRow row)
    {
      try
      {
        // Settings are identified by name, so the name of the updated setting is returned instead
        // of a numeric id.
        return dataManager.UpdateSetting(row);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera setting", e);
      }
    }

    /// <summary>
    /// Ta bort inställning med angivet namn
    /// </summary>
    /// <param name="pSettingName">Namn på inställningen som ska tas bort</param>
    public void DeleteSetting(string pSettingName)
    {
      // Always throws; no setting is ever removed through this method.
      throw new BusinessException("metoden Delete Setting EJ imlementerad");
    }

    /// <summary>
    /// Hämta alla inställningar
    /// </summary>
    /// <returns>Radkollektion med inställningar</returns>
    public DataRowCollection Settings
    {
      get
      {
        try
        {
          // All settings are returned. There is no beneficiary or year filter, so settings are
          // global.
          return dataManager.SelectSettings();
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta inställningar", e);
        }
      }
    }
  }
}
