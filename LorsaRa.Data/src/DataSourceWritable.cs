using System;

namespace LorsaRa.Data
{
    /// <summary>
    /// Data source that stores and removes items through DoStore and DoRemove.
    /// </summary>
    public abstract class DataSourceWritable : DataSource, IDataSourceWritable, IDisposable
    {
        public virtual bool IsAvailableForWriting => true;

        public void Store(object item) => DoStore(item);
        public void Remove(object item) => DoRemove(item);

        protected abstract void DoStore(object item);
        protected abstract void DoRemove(object item);

        public virtual void Dispose()
        {
        }
    }
}
