using System;
using System.Data;

namespace LorsaRa.Data.DataSets
{
    /// <summary>
    /// Outcome of processing one row; ItemSkipped is separate from an unchanged item.
    /// </summary>
    public enum DataSetProcessorResult:int
    {
        ItemChanged,
        ItemNotChanged,

        ItemSkipped,
    }

    /// <summary>
    /// The data set processor is used to convert provided dataset to list of elements represented by the 'data list'.
    /// </summary>
    public interface IDataSetProcessor: ICloneable
    {
        /// <summary>
        /// Gets the the function that creates element instance.
        /// </summary>
        Func<object> ObjectAllocator { get; }

        /// <summary>
        /// Gets type of element.
        /// </summary>
        Type TargetType { get; }

        /// <summary>
        /// Function is used to process row. Function should create element and process it, if not element shoud be set to null.
        /// </summary>
        /// <param name="row">Row of DataSet to be processed.</param>
        /// <param name="item">Item to be updated.</param>
        /// <returns>Result of row processing.</returns>
        DataSetProcessorResult Process(DataRow row, ref object item);

        /// <summary>
        /// Function is called before process and should return initialize DataSet processor.
        /// </summary>
        /// <param name="table">Reference to table that will be processed. Should be used to initialize the items.</param>
        void Init(DataTable table);
    }
}
