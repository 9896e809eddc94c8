/*
 * Stores the column value as a dynamic property on items that expose DP. The generic variant fixes
 * TargetType to T and creates each new item with new T().
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;

namespace LorsaRa.Data.DataSets
{
  public class DynamicPropertyDataSetProcessor : DataSetProcessorWithColumnName
  {
    private DynamicProperty _property;

    public DynamicProperty Property
    {
      get { return _property; }
      set { _property = value; }
    }

    protected override DataSetProcessorResult DoProcess(object data, ref object item)
    {
      // Items that do not implement IHaveDynamicProperties, or whose DP is null, are reported
      // unchanged.
      DynamicProperties dp = (item as IHaveDynamicProperties)?.DP;

      if (dp != null)
      {
        try
        {
          dp.SetValueFast(Property, data);
        }
        catch (Exception ex ) 
        {
          // A failed set is written to the application log and the item counts as unchanged.
          LorsaRa.Common.ApplicationLog.Instance.AddException(ex);
          return DataSetProcessorResult.ItemNotChanged;
        }
        return DataSetProcessorResult.ItemChanged;
      }
      else
      {
        return DataSetProcessorResult.ItemNotChanged;
      }
    }
  }

  public class DynamicPropertyDataSetProcessor<T> : DynamicPropertyDataSetProcessor
    where T : new()
  {
    public DynamicPropertyDataSetProcessor()
    {
      TargetType = typeof(T);
      ObjectAllocator = () => new T();
    }
  }
}
