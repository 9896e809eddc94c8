using System;
using System.Data;
using LorsaRa.Common;

namespace LorsaRa.Data.DataSets
{
  /// <summary>
  /// A <see cref="DataSetProcessor"/> that applies a delegate on the data.
  /// </summary>
  public class DelegateDataSetProcessor : DataSetProcessorWithColumnName
  {
    /// <summary>
    /// Takes the data and the item and returns the outcome; it cannot replace the item.
    /// </summary>
    private Func<object, object, DataSetProcessorResult> _dataProcessFunction;
    private Func<DataRow, object> _readDataFunction;

    /// <summary>
    /// Creates a new <see cref="DelegateDataSetProcessor"/> instance.
    /// </summary>
    /// <param name="dataProcessFunction">The delegate that applies the data
    /// to the item.</param>
    /// <param name="readDataFunction">An optional delegate that reads the data
    /// from a row.</param>
    public DelegateDataSetProcessor(Func<object, object, DataSetProcessorResult> dataProcessFunction,
      Func<DataRow, object> readDataFunction = null)
    {
      ValidationHelper.ValidateNonNullArgument(dataProcessFunction, nameof(dataProcessFunction));
      _dataProcessFunction = dataProcessFunction;
      _readDataFunction = readDataFunction;
    }

    /// <summary>
    /// Creates a new <see cref="DelegateDataSetProcessor"/> instance.
    /// </summary>
    /// <param name="dataSetProcessFunction">The delegate that applies the data
    /// to the item.</param>
    /// <param name="columnName">The name of the column to read.</param>
    /// <param name="objectAllocator">The delegate that creates new items.</param>
    /// <param name="targetType">The type of the items.</param>
    /// <param name="readDataFunction">An optional delegate that reads the data
    /// from a row.</param>
    public DelegateDataSetProcessor(
      Func<object, object, DataSetProcessorResult> dataSetProcessFunction,
      string columnName, Func<object> objectAllocator, Type targetType,
      Func<DataRow, object> readDataFunction = null)
      : this(dataSetProcessFunction, readDataFunction)
    {
      ColumnName = columnName;
      ObjectAllocator = objectAllocator;
      TargetType = targetType;
    }

    protected override DataSetProcessorResult DoProcess(object data, ref object item)
    {
      // Exceptions from the delegate are swallowed and reported as no change.
      try
      {
        return _dataProcessFunction(data, item);
      }
      catch
      {
        return DataSetProcessorResult.ItemNotChanged;
      }
    }

    /// <summary>
    /// A custom reader replaces the column lookup, so ColumnName is then ignored.
    /// </summary>
    protected override object ReadData(DataRow row)
    {
      if (!_readDataFunction.IsNull())
      {
        return _readDataFunction(row);
      }
      else
      {
        return base.ReadData(row);
      }
    }


  }
}
