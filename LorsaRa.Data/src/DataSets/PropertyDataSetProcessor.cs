using System.ComponentModel;
using LorsaRa.Common;

namespace LorsaRa.Data.DataSets
{
  /// <summary>
  /// A DataSetProcessor that is used to set a data table column data into an object
  /// property by using a PropertyDescriptor.
  /// </summary>
  public class PropertyDataSetProcessor : DataSetProcessorWithColumnName
  {
    /// <summary>
    /// The name of the property of the TargetType that is set by this instance.
    /// </summary>
    private string _propertyName;
    private PropertyDescriptor _propertyDescriptor;

    public string PropertyName
    {
      get { return _propertyName; }
      // Clears the cached descriptor so the new name is looked up again.
      set
      {
        _propertyName = value;
        _propertyDescriptor = null;
      }
    }

    protected PropertyDescriptor PropertyDescriptor
    {
      get
      {
        if (_propertyDescriptor == null)
        {
          // Resolved against TargetType, not the item's runtime type; an unknown name gives null,
          // and DoProcess then reports no change.
          _propertyDescriptor = TypeDescriptor.GetProperties(TargetType)[PropertyName];
        }

        return _propertyDescriptor;
      }
    }

    protected override DataSetProcessorResult DoProcess(object data, ref object item)
    {
      try
      {
        PropertyDescriptor.SetValue(item, data);
      }
      catch
      {
        return DataSetProcessorResult.ItemNotChanged;
      }

      return DataSetProcessorResult.ItemChanged;
    }
  }

  /// <summary>
  /// A strongly typed DataSetProcessor that is used to set a data table column data into an object
  /// property by using a PropertyDescriptor.
  /// </summary>
  public class PropertyDataSetProcessor<T> : PropertyDataSetProcessor
    where T : new()
  {
    public PropertyDataSetProcessor()
    {
      TargetType = typeof(T);
      ObjectAllocator = () => new T();
    }
  }

}
