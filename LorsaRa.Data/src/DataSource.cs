using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Data
{
    /// <summary>
    /// Base of data sources: a fresh Guid as Id, availability from GetIsAvailable.
    /// </summary>
    public abstract class DataSource : NotifyPropertyChange, IDataSource
    {
        /// <summary>
        /// Sources that can be looked up by id, e.g. through DataSourceContainer.
        /// </summary>
        public static ItemsWithIdList<IDataSource, Guid> AvailableDataSources { get; } = new ItemsWithIdList<IDataSource, Guid>();

        private Guid _id = Guid.NewGuid();

        public Guid Id => _id;
        public abstract string Name { get; }
        public virtual string Description => null;
        public abstract Version Version { get; }
        public bool IsAvailable => GetIsAvailable();
        public virtual string StatusInfo => null;

        protected abstract bool GetIsAvailable();
        public abstract IQueryable<T> Query<T>();

        /// <summary>
        /// Marks an item with origin as coming from this source, under its own id.
        /// </summary>
        public virtual bool SetItemOrigin(object item)
        {
            var itemWithOrigin = item as IItemWithOriginWritable<Guid>;
            if (itemWithOrigin == null)
                return false;

            itemWithOrigin.SourceId = Id;
            itemWithOrigin.OriginalId = itemWithOrigin.Id;
            return true;
        }

        public virtual bool Equals<T>(T item1, T item2)
        {
            return EqualityComparer<T>.Default.Equals(item1, item2);
        }

        public bool Equals(IId<Guid> other)
        {
            return other != null && other.Id == Id;
        }
    }
}
