/*
 * Extends a data source with pending-change state and a way to close it.
 */
namespace LorsaRa.Data
{
    public interface IDataSourceClosable : IDataSource, LorsaRa.Common.IDataSourceClosable
    {
        bool HasChanges { get; }
        void Close();
    }
}
