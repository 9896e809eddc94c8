/*
 * Describes a data source that raises property-change notifications and exposes a culture, the
 * current data set item and the list of data set items.
 */
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using LorsaRa.Common;

namespace LorsaRa.Data.DataSets
{
    public interface IDataSetProcessorHost:IDataSource, INotifyPropertyChanged 
    {
        /// <summary>
        /// Gets the information about culture.
        /// </summary>
        CultureInfo Culture{get;}
        
        DataSetItem CurrentDataSet { get; }
        IList<DataSetItem> DataSets { get; }
    }
}
