using System;
using System.Data;
using sellenor.Data;
using sellenor.Utilities;

namespace sellenor.Business
{
  /// <summary>
  /// Verksamhetslogik relaterad till visning, inmatning mm av bilaga
  /// </summary>
  public class AttachmentBusiness
  {
    private readonly long mAttachmentId;
    private readonly DataManager mDataManager;
    private readonly long mBeneficiaryId;
    private readonly long mYear;

    public AttachmentBusiness(DataManager pDataManager, long pAttachmentId, long pBeneficiaryId, long pYear)
    {
      mDataManager = pDataManager;
      mAttachmentId = pAttachmentId;
      mYear = pYear;
      mBeneficiaryId = pBeneficiaryId;
    }

    /// <summary>
    /// Uppdatera bilaga
    /// </summary>
    /// <param name="pRow">Raden som innehåller den uppdaterade bilagan</param>
    public long UpdateAttachment(DataRow pRow)
    {
      try
      {
        return mDataManager.UpdateAttachment(pRow);
      }
      catch (Exception e)
      {
        throw new BusinessException("Uppdatera bilagor", e);
      }
    }

    /// <summary>
    /// Hämta informationen som rör bilagan
    /// </summary>
    public DataRow Data
    {
      get
      {
        try
        {
          // A new attachment is pre-filled with beneficiary, year and the next attachment number
          // for that beneficiary and year.
          if (mAttachmentId == BusinessManager.NEW_ID)
          {
            var row = mDataManager.CreateAttachment();

            row.BeginEdit();
            row["beneficiaryid"] = mBeneficiaryId;
            row["year"] = mYear;
            // The number is read when the row is created, not when it is saved, so two rows
            // prepared before either is saved get the same number.
            row["attachmentno"] = NextAttachmentNo;
            row.EndEdit();

            return row;
          }
          return mDataManager.SelectAttachment(mAttachmentId, "*");
        }
        catch (Exception e)
        {
          throw new BusinessException("Hämta bilaga", e);
        }
      }
    }

    /// <summary>
    /// Hämta nästa bilaga nummer.
    /// </summary>
    /// <returns>NextAttachmentNo</returns>
    public long NextAttachmentNo
    {
      get
      {
        try
        {
          // The data layer returns the next number, or DBNull when none can be derived.
          object obj = mDataManager.GetNextAttachmentNo(mBeneficiaryId, mYear);

          // Ta det högsta numret vilken som helst och kolla att de är giltiga
          if (CommonTool.IsDbNull(obj))
            obj = 1;

          if (CommonTool.IsNumeric(obj))
            return CommonTool.GetHigestNumber(System.Convert.ToInt64(obj), System.Convert.ToInt64(obj));

          // -1 signals a non-numeric value from the data layer instead of throwing.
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
