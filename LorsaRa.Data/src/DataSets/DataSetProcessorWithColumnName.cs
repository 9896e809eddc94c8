/*
 * Reads a single column of each row, looked up by ColumnNamePrefix followed by ColumnName.
 */
using System.Data;

namespace LorsaRa.Data.DataSets
{
  public abstract class DataSetProcessorWithColumnName : DataSetProcessor, IDataSetProcessorWithColumnName
  {
    public string ColumnName { get; set; }

    public string ColumnNamePrefix { get; set; }

    public override void Init(DataTable table)
    {
      // IndexOf gives -1 for a missing column; for example, prefix "A_" and name "Id" look up
      // "A_Id".
      ColumnIndex = table.Columns.IndexOf(ColumnNamePrefix + ColumnName);
    }

    protected int ColumnIndex { get; set; }

    protected override object ReadData(DataRow row)
    {
      object data = null;
      // A missing column yields null, which Process treats as no data.
      if (ColumnIndex >= 0)
      {
        data = row[ColumnIndex];
        // DBNull is mapped to null, so empty cells count as no data.
        if (data is System.DBNull)
        {
          data = null;
        }
      }
      return data;
    }

  }
}
