/*
 * Event arguments for a change to an indexed collection, carrying the old and new index of type T
 * in addition to the change kind and the old and new values. Each public constructor picks one
 * change kind and fills the unused slots: Add and Remove put the value in only one of new or old
 * and use the same index for both. Replace keeps one index, Move keeps one value at two indexes,
 * and Reset clears everything. Overloads without a property name use IndexerName. Serialize and
 * the nested Activator use the same property keys, so serialized arguments round-trip.
 */
using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Events
{
    public class IndexedItemsChangedEventArgs<T> : ItemsChangedEventArgs
    {
        /// <summary>
        /// Every other constructor ends up here. It is protected internal, so outside code cannot
        /// create inconsistent combinations of change kind, values and indexes.
        /// </summary>
        protected internal IndexedItemsChangedEventArgs(string propertyName, ItemsChanges change, object newValue, object oldValue, T newIndex, T oldIndex)
            : base(propertyName, change, newValue, oldValue)
        {
            _newIndex = newIndex;
            _oldIndex = oldIndex;
        }

        /// <summary>
        /// Example: add=true, value x, index 3 gives Add with NewValue x, OldValue null and both
        /// indexes 3. add=false moves x to OldValue and gives Remove.
        /// </summary>
        public IndexedItemsChangedEventArgs(string propertyName, bool add, object value, T index)
            : this(propertyName, add ? ItemsChanges.Add : ItemsChanges.Remove, add ? value : null, add ? null : value, index, index)
        { }

        public IndexedItemsChangedEventArgs(string propertyName, object newValue, object oldValue, T index)
            : this(propertyName, ItemsChanges.Replace, newValue, oldValue, index, index)
        { }

        /// <summary>
        /// For a Move, NewValue and OldValue hold the same item, and only the indexes differ.
        /// </summary>
        public IndexedItemsChangedEventArgs(string propertyName, object value, T newIndex, T oldIndex)
            : this(propertyName, ItemsChanges.Move, value, value, newIndex, oldIndex)
        { }

        /// <summary>
        /// Reset carries no values and default(T) for both indexes.
        /// </summary>
        public IndexedItemsChangedEventArgs(string propertyName)
            : this(propertyName, ItemsChanges.Reset, null, null, default(T), default(T))
        { }

        /// <summary>
        /// The overloads below repeat the ones above, with IndexerName as the property name.
        /// </summary>
        public IndexedItemsChangedEventArgs(bool add, object value, T index)
            : this(IndexerName, add, value, index)
        { }

        public IndexedItemsChangedEventArgs(object newValue, object oldValue, T index)
            : this(IndexerName, newValue, oldValue, index)
        { }

        public IndexedItemsChangedEventArgs(object value, T newIndex, T oldIndex)
            : this(IndexerName, value, newIndex, oldIndex)
        { }

        public IndexedItemsChangedEventArgs()
            : this(IndexerName)
        { }

        private T _newIndex;
        private T _oldIndex;

        public T NewIndex { get { return _newIndex; } }
        public T OldIndex { get { return _oldIndex; } }

        public new class Activator : ItemsChangedEventArgs.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // A missing "Change" entry comes back as Add, and missing indexes as default(T).
                return new IndexedItemsChangedEventArgs<T>(
                    data.GetPropertyValue<string>("PropertyName", null),
                    data.GetPropertyValue<ItemsChanges>("Change", ItemsChanges.Add),
                    data.GetPropertyValue<object>("NewValue", null),
                    data.GetPropertyValue<object>("OldValue", null),
                    data.GetPropertyValue<T>("NewIndex", default(T)),
                    data.GetPropertyValue<T>("OldIndex", default(T))
                );
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // The indexes are written under the same keys the Activator reads.
            data.Add(NewIndex, "NewIndex", SerializationType.Unknown);
            data.Add(OldIndex, "OldIndex", SerializationType.Unknown);
        }
        /// <summary>
        /// Static fields initialize in textual order, so IndexerName is set before Empty is built
        /// through a constructor that reads it.
        /// </summary>
        public static readonly string IndexerName = Helper.IndexerName<T>();
        public static readonly IndexedItemsChangedEventArgs<T> Empty = new IndexedItemsChangedEventArgs<T>();
    }
}
