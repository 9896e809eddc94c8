/*
 * Pairs a DataSet with an optional item type; a null Type lets Query apply every processor to its
 * tables and include it for any requested T.
 */
using System;
using System.Data;
using LorsaRa.Common;

namespace LorsaRa.Data.DataSets
{
  public class DataSetItem
  {
    private DataSet _dataSet;
    private Type _type;

    public DataSetItem(DataSet dataSet, Type type = null)
    {
      _dataSet = dataSet;
      _type = type;
    }

    public DataSet DataSet { get { return _dataSet; } }

    public Type Type { get { return _type; } }
  }
}
