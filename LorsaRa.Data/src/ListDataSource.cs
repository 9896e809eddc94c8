using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;

namespace LorsaRa.Data
{
    ///<summary>Basic implementation of IDataSource interface.</summary>
    public class ListDataSource : DataSourceWritable
    {
        private IList _itemsSource;
        private string _name;
        private Version _version;

        /// <summary>
        /// Initializes new instance of the ListDataSource.
        /// </summary>
        /// <param name="itemsSource">IList to use as basis of queries.</param>
        /// <param name="name">Name of the data source.</param>
        /// <param name="version">Version of the data source.</param>
        public ListDataSource(IList itemsSource, string name = nameof(ListDataSource), Version version = null)
        {
            ValidationHelper.ValidateNonNullArgument(itemsSource, nameof(itemsSource));

            _itemsSource = itemsSource;
            _name = name;
            // A null version is replaced by a default Version, so Version never returns null for
            // this source.
            _version = version ?? new Version();
        }

        /// <summary>
        /// Gets the ItemsSource.
        /// </summary>
        public IList ItemsSource
        {
            get { return _itemsSource; }
        }

        /// <summary>
        /// Gets name of the data source.
        /// </summary>
		public override string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets version of the data source.
        /// </summary>
        public override Version Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Returns collection of items of required type present in the underlying collection.
        /// </summary>
        /// <typeparam name="T">Type of items in resulted list.</typeparam>
        public IEnumerable<T> Items<T>()
        {
            // OfType skips items of other types and null entries, so a mixed list can be queried
            // per type.
            return _itemsSource.OfType<T>();
        }

        /// <summary>
        /// Returns IQueryable which queries underlying collection.
        /// </summary>
        /// <typeparam name="T">Type of query results.</typeparam>
		public override IQueryable<T> Query<T>()
        {
            // The query runs against a live view of the list, so later Store or Remove calls show
            // up in results already returned.
            return this.Items<T>().AsQueryable();
        }

        /// <summary>
        /// A list is always at hand, so this source always reports itself available.
        /// </summary>
        protected override bool GetIsAvailable()
        {
            return true;
        }

        protected override void DoStore(object item)
        {
            // IndexOf uses the items' own equality, so storing an equal item twice adds it only
            // once.
            if (_itemsSource.IndexOf(item) < 0)
                _itemsSource.Add(item);
        }

        protected override void DoRemove(object item)
        {
            // Removing an item not in the list leaves the list unchanged.
            _itemsSource.Remove(item);
        }
    }
}
