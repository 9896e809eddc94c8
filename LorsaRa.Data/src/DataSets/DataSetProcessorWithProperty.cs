/*
 * Writes the column value into the item through the indexer of an IProperty.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Data.DataSets
{
  public class DataSetProcessorWithProperty : DataSetProcessorWithColumnName
  {
    private IProperty _property;

    public DataSetProcessorWithProperty(IProperty property)
    {
      _property = property;
    }

    protected IProperty Property
    {
      get { return _property; }
    }

    protected override DataSetProcessorResult DoProcess(object data, ref object item)
    {
      // Any exception from the setter is swallowed and reported as ItemNotChanged, so a bad value
      // neither stops the query nor marks the item as changed.
      try
      {
        Property[item] = data;
      }
      catch
      {
        return DataSetProcessorResult.ItemNotChanged;
      }

      return DataSetProcessorResult.ItemChanged;
    }

  }
}
