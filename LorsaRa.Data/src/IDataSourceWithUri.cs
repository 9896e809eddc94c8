/*
 * Adds a settable URI locating the data behind a data source.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;

    public interface IDataSourceWithUri : IDataSource
    {
        IUri DataUri { get; set; }
    }
}
