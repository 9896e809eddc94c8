/*
 * Extends a data set processor with a settable column name and column name prefix.
 */
namespace LorsaRa.Data.DataSets
{
    public interface IDataSetProcessorWithColumnName: IDataSetProcessor
    { 
        string ColumnNamePrefix { get; set; }
        string ColumnName { get; set; }
    }
}
