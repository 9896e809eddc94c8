/*
 * Base for a processor that handles one value of a row. Process reads the value, runs the optional
 * ValueConverter on it and creates the item when none exists yet. It then hands the value and the
 * item to DoProcess, whose result tells Query whether the item changed.
 */
using System;
using System.Data;

namespace LorsaRa.Data.DataSets
{
  public abstract class DataSetProcessor : IDataSetProcessor, ICloneable
  {
    private Func<object> _objectAlocator;
    private Type _targetType;
    private Func<object, object> _valueConverter;

    public Func<object> ObjectAllocator { get { return _objectAlocator; } set { _objectAlocator = value; } }

    public Type TargetType { get { return _targetType; } set { _targetType = value; } }

    public virtual bool CanBeUsedFor(object item)
    {
      return TargetType.IsInstanceOfType(item);
    }

    public Func<object, object> ValueConverter { get { return _valueConverter; } set { _valueConverter = value; } }

    public abstract void Init(DataTable table);

    public virtual DataSetProcessorResult Process(DataRow row, ref object item)
    {
      object data = ReadData(row);

      if (ValueConverter != null)
      {
        data = ValueConverter(data);
      }

      // Null data, also after conversion, returns before any allocation, so a row whose values are
      // all null never creates an item.
      if (data == null)
      {
        return DataSetProcessorResult.ItemNotChanged;
      }

      if (item == null)
      {
        // The allocator is called without a check, so it has to be set on any processor that may
        // be the first with data for a row.
        item = ObjectAllocator();
      }

      // An item created by an earlier processor of an unrelated type is left untouched and
      // reported unchanged.
      if (!CanBeUsedFor(item))
      {
        return DataSetProcessorResult.ItemNotChanged;
      }

      return DoProcess(data, ref item);
    }

    protected abstract DataSetProcessorResult DoProcess(object data, ref object item);

    protected abstract object ReadData(DataRow row);

    public virtual object Clone()
    {
      // MemberwiseClone is shallow: the clone shares the same delegates and TargetType.
      return MemberwiseClone();
    }
  }
}
