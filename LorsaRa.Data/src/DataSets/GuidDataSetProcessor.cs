/*
 * Reads the "Guid" column text into the item's Id; a cell holding "-" marks the whole row to be
 * dropped.
 */
using System;
using LorsaRa.Common;

namespace LorsaRa.Data.DataSets
{
  public class GuidDataSetProcessor<T> : DataSetProcessorWithColumnName
    where T : IIdWritable<Guid>, new()
  {
    public GuidDataSetProcessor()
    {
      ColumnName = "Guid";
      ObjectAllocator = () => new T();
      TargetType = typeof(T);
    }

    protected override DataSetProcessorResult DoProcess(object data, ref object item)
    {
      // Values that are not strings become null here and leave the item unchanged.
      string str = data as string;

      str = str?.Trim();

      if (string.IsNullOrEmpty(str))
      {
        return DataSetProcessorResult.ItemNotChanged;
      }

      // After trimming, " - " also matches; ItemSkipped makes Query discard the row whatever the
      // other processors did.
      if (str == "-")
      {
        return DataSetProcessorResult.ItemSkipped;
      }

      // Text that is not a valid Guid is caught and reported unchanged.
      try
      {
        (item as IIdWritable<Guid>).Id = new Guid(str);
        return DataSetProcessorResult.ItemChanged;
      }
      catch (Exception )
      {

        return DataSetProcessorResult.ItemNotChanged;
      }

    }
  }
}
