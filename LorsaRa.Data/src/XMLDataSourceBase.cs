/*
 * Presents XML data as a queryable, writable data source that keeps edits in memory until Close.
 * The first Query reads the data through PrepareReader and DoRead, and the reader's ItemActivated
 * events fill _objects, filtered by ItemPredicate. Query results are cached per requested type.
 * DoStore, DoRemove and RemoveAll record pending changes and clear that cache. Close writes
 * everything through DoClose and WriteXml, then resets state so the next Query reads again.
 * Querying and editing run under one lock object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
    ///<summary>
    ///Interprets xml file as a data source.
    ///</summary>
    public abstract class XMLDataSourceBase : DataSourceWritable, IDataSourceClosable, IDisposable
    {
        #region implementation...
        /// <summary>
        /// CanRead decides whether to read at all, PrepareReader opens the XML and hands back the
        /// stream to dispose, and WriteXml persists what the writer holds.
        /// </summary>
        protected abstract bool CanRead();
        protected abstract void WriteXml(IWriter writer);
        protected abstract XmlTextReader PrepareReader(out Stream stream);
        #endregion

        #region constructors...
        /// <summary>
        /// Initializes new instance of the XMLDataSourceBase class.
        /// </summary>
        /// <param name="readOnly">Defines if a source is avaliable only for reading and not writing.</param>
        public XMLDataSourceBase(bool readOnly)
        {
            _reader = new LorsaRa.Common.XML.Reader();
            _reader.ItemActivated += OnItemActivated;

            // Only writable sources get a writer, and IsAvailableForWriting checks for it.
            if (!readOnly)
                _writer = new LorsaRa.Common.XML.Writer();
        }
        #endregion

		#region name and version...
		public override string Name {
			get { return null; }
		}

		public override Version Version {
			get { return null; }
		}
		#endregion

		#region writing...
		/// <summary>
		/// Gets if all changes can be serialized.
		/// </summary>
		public override bool IsAvailableForWriting
        {
            get { return _writer != null; }
        }

		/// <summary>
		/// Gets the writer.
		/// </summary>
		public IWriter Writer
		{
			get { return _writer; }
		}

		/// <summary>
		/// Closes the data source, and updates underlying file if there were some changes.
		/// </summary>
		public virtual void Close()
		{
			lock (this.SyncLock)
			{
				// A read-only source with pending changes throws InvalidOperationException from
				// DoClose here.
				if (this.HasChanges)
					DoClose();

				if (_writer != null)
					_writer.Clear();

				_reader.Clear();
				_cache.Clear();
				// Setting _objects to null makes the next Query read the data again.
				_objects = null;
				_objectsToStore = null;
				_objectsToRemove = null;
				_removedAll = false;
			}
		}

		public void Dispose()
		{
			this.Close();

			// After this the reader no longer fills _objects, so a later Query returns empty
			// results.
			_reader.ItemActivated -= OnItemActivated;
			_reader.Initializators.Clear();
		}
		#endregion

		#region reading...
		private IList<object> _objects;
		private MultiDictionary<int, object> _objectsToStore;
		private IList<object> _objectsToRemove;

		private LorsaRa.Common.XML.Reader _reader;

		/// <summary>
		/// Gets the reader.
		/// </summary>
		public IReader Reader
		{
			get { return _reader; }
		}

		private void OnItemActivated(object sender, LorsaRa.Common.XML.Reader.ItemActivatedArgs e)
		{
			// The predicate is applied only while items are read; changing ItemPredicate does not
			// refilter items already in _objects.
			if (this.ItemPredicate == null || this.ItemPredicate.Invoke(e.Item))
				_objects.Add(e.Item);
		}

		private void ReadFile()
		{
			_reader.Clear();
			_cache.Clear();
			_objects = new List<object>();

			if (this.CanRead())
			{
				try
				{
					DoRead();
				}
				catch (Exception exception)
				{
					// A missing file or folder is treated as an empty source; any other error
					// propagates.
					if (exception is FileNotFoundException || exception is DirectoryNotFoundException)
						return;

					throw;
				}
			}

            // Deserializing activates the items, and the ItemActivated handler adds them to
            // _objects.
            _reader.Deserialize();

			// A writable source keeps the reader's content because DoClose deserializes it again
			// to collect the file's items.
			if (_writer == null)
				_reader.Clear();
		}

        protected virtual void DoRead()
        {
            Stream stream;

            using (var reader = this.PrepareReader(out stream))
                _reader.Read(reader);

            // The stream from PrepareReader is disposed after the XmlTextReader that wraps it.
            if (stream != null)
                stream.Dispose();
        }
        #endregion

        #region querying...
        private Dictionary<Type, IQueryable> _cache = new Dictionary<Type, IQueryable>();
		private object _syncLock = new object();

        /// <summary>
		/// Gets a result of a query.
		/// </summary>
		/// <typeparam name="T">Type of entries to query from the xml file.</typeparam>
		/// <returns>Result of the query.</returns>
		/// <remarks>If there were any changes done then query will be deferred from the changed representation, and not from the underlying file itself.</remarks>
		public override IQueryable<T> Query<T>()
        {
            lock (this.SyncLock)
            {
                if (_objects == null)
                    this.ReadFile();

                IQueryable list = null;

                var type = typeof(T);
                // Each type gets its own cached list: the read items, plus pending stores, minus
                // pending removals. Every edit clears the whole cache.
                if (!_cache.TryGetValue(type, out list))
                {
                    var result = new List<T>(_objects.OfType<T>());

                    if (_objectsToStore != null)
                        result.Add(_objectsToStore.Values.OfType<T>());

                    if (_objectsToRemove != null)
                        result.Remove(_objectsToRemove.OfType<T>());

                    list = result.AsQueryable();
                    _cache.Add(type, list);
                }

                return list as IQueryable<T>;
            }
        }
        #endregion

        #region editing...
        private bool _removedAll;

		///<summary>Determines if any changes were made Adding, Removing or Clearing.</summary>
		public bool HasChanges
		{
			// RemoveAll counts as a change even when the source was already empty.
			get { return _removedAll || _objectsToStore != null || _objectsToRemove != null; }
		}

		protected override void DoStore(object item)
		{
			lock (this.SyncLock)
			{
				if (_objectsToStore == null)
					_objectsToStore = new MultiDictionary<int, object>();

				// Keyed by hash code so the same item is held only once; storing an item also
				// cancels a pending removal of it.
				_objectsToStore.AddNotContained(item.GetHashCode(), item);

				if (_objectsToRemove != null)
					_objectsToRemove.Remove(item);

				_cache.Clear();
			}
		}

		protected override void DoRemove(object item)
		{
			lock (this.SyncLock)
			{
				if (_objectsToRemove == null)
					_objectsToRemove = new List<object>();

				_objectsToRemove.AddNotContained(item);

				// Looks the item up by its current hash code, so an item whose hash code changed
				// since DoStore stays in the pending store set.
				if (_objectsToStore != null)
					_objectsToStore.Remove(item.GetHashCode(), item);

				_cache.Clear();
			}
		}

		/// <summary>
		/// Removes all objects.
		/// </summary>
		public void RemoveAll()
		{
			lock (this.SyncLock)
			{
				// An empty list rather than null keeps Query from reading the file again, and
				// _removedAll keeps DoClose from writing the file's items back.
				_objects = new List<object>();
				_objectsToRemove = null;
				_objectsToStore = null;
				_cache.Clear();

				_removedAll = true;
			}
		}

		/// <summary>
		/// Discards all changes since last Close() was called.
		/// </summary>
		public void DisregardChanges()
		{
			lock (this.SyncLock)
			{
				// Null forces the next Query to read the data again.
				_objects = null;
				_cache.Clear();

				_objectsToStore = null;
				_objectsToRemove = null;

				_removedAll = false;
			}
		}
		#endregion

		#region object overrides...
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// FileName is declared on XMLDataSource; a change to it closes this source and raises
			// notifications for both availability properties, which depend on the file name there.
			if (propertyName == nameof(XMLDataSource.FileName))
			{
				this.Close();

				this.OnPropertyChanged(nameof(DataSourceWritable.IsAvailable));
				this.OnPropertyChanged(nameof(DataSourceWritable.IsAvailableForWriting));
			}
		}
		#endregion

		#region sync lock...
		private object SyncLock
		{
			get { return _syncLock; }
		}


		protected virtual void DoClose()
        {
            if (!this.IsAvailableForWriting)
                throw new InvalidOperationException("XMLDataSource is not available for writing.");

            if (_objects == null)
                this.ReadFile();

            if (_objectsToStore == null)
                _objectsToStore = new MultiDictionary<int, object>();

            if (!_removedAll)
            {
                // Uses the reader's deserialized result rather than _objects, so ItemPredicate
                // does not filter what is written back. For example, if the file holds A and B, C
                // is stored and B is removed, the set becomes C, A and B, minus B, so C and A are
                // written.
                var result = Reader.Deserialize();

                foreach (var item in result)
                    _objectsToStore.AddNotContained(item.GetHashCode(), item);
            }

            if (_objectsToRemove != null)
            {
                foreach (var item in _objectsToRemove)
                    _objectsToStore.Remove(item.GetHashCode(), item);
            }

            foreach (var item in _objectsToStore.Values)
                _writer.Serialize(item, SerializationType.Unknown);

            this.WriteXml(_writer);
        }
        #endregion


        public Predicate<object> ItemPredicate
		{
			get { return _itemPredicate; }
			set { SetValue(nameof(ItemPredicate), value != _itemPredicate, value, ref _itemPredicate); }
		}
		#region attributes...
		private IWriter _writer;
		private Predicate<object> _itemPredicate;
		#endregion
	}
}
