/*
 * Turns the rows of loaded DataSets into typed objects by running a chain of row processors over
 * every table. The derived class supplies the DataSets through LoadDataSets and fills the
 * processor list in SetupDataSetProcessors; both are built lazily on first access, and each reload
 * resets CurrentDataSet to the first set. Query<T> picks the data sets whose type fits T and calls
 * Init on each chosen processor once per table. It then passes every row through the processors in
 * order, so one item object is shared and filled by all of them, and it keeps the item only when
 * some processor changed it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.IO;

namespace LorsaRa.Data.DataSets
{
  public abstract class DataSetDataSource : DataSource, IDataSetProcessorHost
  {
    private IList<DataSetItem> _dataSets;
    private DataSetItem _currentDataSet;
    private NotifyChangeList<IDataSetProcessor> _dataSetProcessors;
    private CultureInfo _culture;

    public DataSetDataSource(CultureInfo culture)
    {
      Culture = culture;  
    }

    protected abstract IList<DataSetItem> LoadDataSets();

    public DataSetItem CurrentDataSet { get { return _currentDataSet; } protected set { _currentDataSet = value; } }

    public IList<DataSetItem> DataSets
    {
      get
      {
        if (_dataSets == null)
        {
          // A null result from LoadDataSets is stored as an empty array, so callers never get null
          // from this property.
          _dataSets = LoadDataSets();

          if (_dataSets == null)
          {
            _dataSets = new DataSetItem[0];
          }

          // The current data set is reset on every reload, so after InvalidateDataSets the next
          // read replaces any CurrentDataSet set earlier with the first item, or with null when
          // the list is empty.
          if (_dataSets.Count > 0)
          {
            _currentDataSet = _dataSets[0];
          }
          else
          {
            _currentDataSet = null;
          }
        }

        return _dataSets;
      }
    }

    protected void InvalidateDataSets()
    {
      // Only the cached list is dropped; CurrentDataSet keeps its old value until DataSets is read
      // again.
      _dataSets = null;
    }

    public IList<IDataSetProcessor> DataSetProcessors
    {
      get
      {
        if (_dataSetProcessors.IsNull())
        {
          InitDataSetProcessors();
        }

        return _dataSetProcessors;
      }
    }

    protected abstract void SetupDataSetProcessors();

    public CultureInfo Culture
    {
      get
      {
        if (_culture == null)
        {
          // A null culture, including one passed to the constructor, is replaced by the current
          // culture at first read and then stays fixed.
          _culture = CultureInfo.CurrentCulture;
        }

        return _culture;
      }
      private set
      {
        _culture = value;
      }
    }

    public override IQueryable<T> Query<T>()
    {
      List<T> items = new List<T>();
      Type ResultType = typeof(T);

      foreach (var dataSetItem in DataSets)
      {
        // A data set with no Type is used for any T; a typed one is used only if T is the same
        // type or a base of it, so Query<object> reads every data set.
        if (dataSetItem.Type == null || ResultType.IsAssignableFrom(dataSetItem.Type))
        {
          IEnumerable<IDataSetProcessor> processors = null;

          if (dataSetItem.Type == null)
          {
            processors = DataSetProcessors;
          }
          else
          {
            // Only processors whose TargetType is the data set's type or derives from it are kept.
            // ToArray runs the filter once instead of once per table and row.
            processors = DataSetProcessors.Where(p => dataSetItem.Type.IsAssignableFrom(p.TargetType)).ToArray();
          }

          // A data set with no matching processors adds nothing to the result.
          if (!processors.IsNullOrEmpty())
          {
            foreach (DataTable table in dataSetItem.DataSet.Tables)
            {
              foreach (var processor in processors)
              {
                // Init runs for every table before its rows, because column-based processors
                // resolve their column index per table.
                processor.Init(table);
              }

              foreach (DataRow row in table.Rows)
              {
                // Each row starts with no item; the first processor that has data for the row
                // allocates it through the ref parameter.
                object itemObject = null;

                bool itemChanged = false;
                bool itemSkipped = false;

                foreach (var processor in processors)
                {
                  DataSetProcessorResult rslt = processor.Process(row, ref itemObject);

                  if (rslt == DataSetProcessorResult.ItemChanged)
                  {
                    itemChanged = true;
                  }
                  else if (rslt == DataSetProcessorResult.ItemSkipped)
                  {
                    itemSkipped = true;
                  }

                  // ItemSkipped stops the remaining processors and drops the row, even if earlier
                  // processors already changed the item.
                  if (itemSkipped)
                  {
                    break;
                  }

                }

                // A row yields an item only when at least one processor reported ItemChanged, none
                // reported ItemSkipped, and the object is a T.
                if (itemChanged && !itemSkipped && itemObject is T)
                {
                  items.Add((T)itemObject);
                }

              }
            }
          }

        }
      }

      // The results are collected into a list first, so the returned queryable works over objects
      // already in memory.
      return items.AsQueryable();

    }

    private void InitDataSetProcessors()
    {
      _dataSetProcessors = new NotifyChangeList<IDataSetProcessor>(false);
      // The list is assigned before the setup call, so a setup that reads DataSetProcessors gets
      // this list and does not start the initialisation again.
      SetupDataSetProcessors();
    }

  }

}
