/*
 * Extends a data source with write availability and storing or removing items.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;

    public interface IDataSourceWritable : IDataSource, LorsaRa.Common.IDataSourceWritable
    {
        bool IsAvailableForWriting { get; }
        void Store(object item);
        void Remove(object item);
    }
}
