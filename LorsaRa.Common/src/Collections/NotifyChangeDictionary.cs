using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Events;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using PropertyChangingEventArgs = System.ComponentModel.PropertyChangingEventArgs;
using PropertyChangingEventHandler = System.ComponentModel.PropertyChangingEventHandler;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Dictionary that notifies on changes.
    /// </summary>
    /// <typeparam name="TKey">Type of the keys.</typeparam>
    /// <typeparam name="TValue">Type of the values.</typeparam>
    public class NotifyChangeDictionary<TKey, TValue>
      : INotifyChangeDictionaryWithDefaultValue<TKey, TValue>
    {
        /// <summary>
        /// Occurs just before a property of the object is changing.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raises the <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;.PropertyChanging"/> event to provide
        /// derived classes with the opportunity to handle the event without attaching a delegate.
        /// </summary>
        /// <param name="createArguments">Delegate to create the event arguments for raising the event if it is being raised.</param>
        /// <returns>
        /// The event arguments if the event was raised, otherwise null.
        /// </returns>
        protected virtual PropertyChangingEventArgs OnPropertyChanging(
            Func<PropertyChangingEventArgs> createArguments)
        {
            // Arguments are built only when someone listens and notifications are not suppressed,
            // so an unobserved change costs no allocation.
            if (PropertyChanging != null && !SuppressingChangeNotifications)
            {
                PropertyChangingEventArgs args = createArguments();
                PropertyChanging(this,
                                 args);
                // Returning the arguments lets derived classes see what was raised; null means
                // nothing was sent.
                return args;
            }
            return null;
        }

        /// <summary>
        /// Occurs when a property of the object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;.PropertyChanged"/> event to provide derived
        /// classes with the opportunity to handle the event without attaching a delegate.
        /// </summary>
        /// <param name="createArguments">Delegate to create the event arguments for raising the event if it is being raised.</param>
        /// <returns>
        /// The event arguments if the event was raised, otherwise null.
        /// </returns>
        protected virtual PropertyChangedEventArgs OnPropertyChanged(Func<PropertyChangedEventArgs> createArguments)
        {
            // Same rule as for changing: no listeners or suppression means no arguments are
            // created and null is returned.
            if (PropertyChanged != null && !SuppressingChangeNotifications)
            {
                PropertyChangedEventArgs args = createArguments();
                PropertyChanged(this,
                                args);
                return args;
            }
            return null;
        }

        /// <summary>
        /// Raises the <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;.PropertyChanged"/> event to provide derived
        /// classes with the opportunity to handle the event without attaching a delegate.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="newValue">New value of the property.</param>
        /// <param name="oldValue">Old value of the property.</param>
        protected virtual void OnPropertyChanged(String propertyName,
                                                 object newValue,
                                                 object oldValue)
        {
            // Wrapped in a delegate so the argument object exists only if the event is actually
            // raised.
            OnPropertyChanged(() => new LorsaRa.Common.Events.PropertyChangedEventArgs(propertyName,
                                                                                       newValue,
                                                                                       oldValue));
        }

        #region SuppressChangeNotifications

        /// <summary>
        /// Check wether change notifications are suppressed.
        /// </summary>
        public Boolean SuppressingChangeNotifications
        {
            get
            {
                // No helper exists until suppression was first requested, which means
                // notifications are on.
                if (_suppressHelper == null)
                    return false;
                return _suppressHelper.IsSuppressedInternal;
            }
        }

        /// <summary>
        /// Suppresses change notifications as long as the returned instance is not disposed.
        /// </summary>
        /// <returns>The suppressor of change notifications.</returns>
        public IDisposable SuppressChangeNotifications()
        {
            // Creates or reuses the shared helper in the field, so nested suppressions share one
            // instance; notifications resume only once it reports it is no longer suppressed.
            SuppressHelper<ISuppressChangeNotifications,
                           bool>.Suppress(this,
                                          ref _suppressHelper,
                                          false,
                                          notify => { } );
            return _suppressHelper;
        }

        #endregion SuppressChangeNotifications

        /// <summary>
        /// Initializes a new instance of <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt; "/> with the element from
        /// a given dictionary.
        /// </summary>
        /// <param name="items">Dictionary to take initial elements from.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="items"/> is null.</exception>
        public NotifyChangeDictionary(Dictionary<TKey, TValue> items)
        {
            // The given dictionary is used directly, not copied, so later changes made to it
            // bypass all notifications.
            ValidationHelper.ValidateNonNullArgument(items,
                                                     "items");
            _items = items;
            // Existing entries are checked once here; derived overrides of ValidateItem run before
            // the derived constructor body.
            ValidateAllItems();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="count">Initial capacity for the internal dictionary (optional).</param>
        public NotifyChangeDictionary(int count = 0)
        {
            // A capacity of 0 is allowed; a negative capacity throws from the dictionary.
            _items = new Dictionary<TKey, TValue>(count);
        }

        /// <summary>
        /// Called just after an item has been inserted to the collection.
        /// </summary>
        /// <param name="key">Key of the inserted item.</param>
        /// <param name="value">Value of the inserted item.</param>
        protected virtual void OnItemInsert(TKey key,
                                            TValue value)
        {
            // Raised after the item is stored, so listeners already see the new count.
            OnPropertyChanged(() => new IndexedItemsChangedEventArgs<TKey>(true,
                                                                           value,
                                                                           key));
            // A count of one right after insertion means the dictionary was empty before, so
            // emptiness changed from true to false.
            if (Count == 1)
                OnPropertyChanged("IsEmpty",
                                  false,
                                  true);
        }

        /// <summary>
        /// Called just after an item has been removed from the collection.
        /// </summary>
        /// <param name="key">Key of the removed item.</param>
        /// <param name="value">Value of the removed item.</param>
        protected virtual void OnItemRemove(TKey key,
                                            TValue value)
        {
            // Raised after removal, so listeners see the dictionary without the item.
            OnPropertyChanged(() => new IndexedItemsChangedEventArgs<TKey>(false,
                                                                           value,
                                                                           key));
            // Emptiness is reported only when the last item was removed.
            if (IsEmpty)
                OnPropertyChanged("IsEmpty",
                                  true,
                                  false);
        }

        /// <summary>
        /// This method gets called just after an item has been replaced in the collection.
        /// </summary>
        /// <param name="key">Key of the replaced item.</param>
        /// <param name="newValue">New value of the replaced item.</param>
        /// <param name="oldValue">Old value of the replaced item.</param>
        protected virtual void OnItemReplace(TKey key,
                                             TValue newValue,
                                             TValue oldValue)
        {
            // A replacement does not change the count, so no emptiness change is raised.
            OnPropertyChanged(() => new IndexedItemsChangedEventArgs<TKey>(newValue,
                                                                           oldValue,
                                                                           key));
        }

        /// <summary>
        /// Called just after all items have been removed from the collection.
        /// </summary>
        protected virtual void OnItemsReset()
        {
            // A reset is reported with shared empty arguments instead of one event per removed
            // item.
            OnPropertyChanged(() => IndexedItemsChangedEventArgs<TKey>.Empty);
            // Old and new values are both null because a clear is raised even when the dictionary
            // was already empty.
            OnPropertyChanged("IsEmpty",
                              null,
                              null);
        }

        // INotifyChangeDictionary //////////////////////////////////////

        /// <summary>
        /// The keys of all elements of a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return Items.Keys; }
        }

        /// <summary>
        /// The values of all elements of a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return Items.Values; }
        }

        /// <summary>
        /// Gets or sets the value under a specified key, or a default value if not defined.
        /// </summary>
        /// <param name="key">Key whose value to get or set.</param>
        /// <param name="defaultValue">The value to use if no value is defined for a specified key.</param>
        /// <returns>The requested value or the default value.</returns>
        public TValue this[TKey key, TValue defaultValue]
        {
            get
            {
                TValue result;
                // A missing key yields the caller's default and never throws; the getter never
                // stores the default.
                if (TryGetValue(key,
                                out result))
                    return result;
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets or sets the value under a specified key.
        /// </summary>
        /// <param name="key">Key whose value to get or set.</param>
        /// <returns>The requested value, or an exception if not defined.</returns>
        /// <exception cref="System.ArgumentException">Given key is null or empty.</exception>
        public TValue this[TKey key]
        {
            get
            {
                // Reading goes straight to the dictionary, so a missing key throws
                // KeyNotFoundException.
                return Items[key];
            }
            set
            {
                // An existing key becomes a replacement event and a new key an insertion event, so
                // listeners can tell them apart.
                if (ContainsKey(key))
                    SetItem(key,
                            value);
                else
                    InsertItem(key,
                               value);
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/> contains a value for a given key.
        /// </summary>
        /// <param name="key">Key to check for.</param>
        /// <returns>True if the dictionary contains the key, otherwise false.</returns>
        /// <exception cref="System.ArgumentException">Given key is null or empty.</exception>
        public bool ContainsKey(TKey key)
        {
            return Items.ContainsKey(key);
        }

        /// <summary>
        /// Gets the value for a given key in a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key to get the value of.</param>
        /// <param name="value">Variable where value will be written to.</param>
        /// <returns>True if a value for the specified key was found, otherwise false.</returns>
        public bool TryGetValue(TKey key,
                                out TValue value)
        {
            return Items.TryGetValue(key,
                                     out value);
        }

        /// <summary>
        /// Inserts the given key and value to a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key to insert.</param>
        /// <param name="value">Value to insert.</param>
        /// <exception cref="System.ArgumentException">Given key is null or empty or already existant.</exception>
        public void Add(TKey key,
                        TValue value)
        {
            // Goes through InsertItem, so a duplicate key throws and raises no notification.
            InsertItem(key,
                       value);
        }

        /// <summary>
        /// Removes an element from a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key of the element to remove.</param>
        /// <returns>True if the element was found or false if the element did not exist.</returns>
        /// <exception cref="System.ArgumentException">Given key is null or empty.</exception>
        public bool Remove(TKey key)
        {
            return RemoveItem(key);
        }

        /// <summary>
        /// Gets the number of elements in a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Indicates whether a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/> contains a specific value.
        /// </summary>
        /// <param name="item">Item to check for.</param>
        /// <returns>True if item was found in the dictionary, otherwise false.</returns>
        public bool Contains(KeyValuePair<TKey,
                                          TValue> item)
        {
            // Both key and value must match for the pair to count as contained.
            return Helper.Contains(Items,
                                   item,
                                   null);
        }

        /// <summary>
        /// Copies all elements of a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/> to a given array of a
        /// <see cref="KeyValuePair&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from the dictionary.</param>
        /// <param name="arrayIndex">The zero-based index in the array at which copying bexins.</param>
        public void CopyTo(KeyValuePair<TKey,
                                        TValue>[] array,
                           int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)Items).CopyTo(array,
                                                                    arrayIndex);
        }

        /// <summary>
        /// Adds a value to a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="item">Key-value pair to add.</param>
        /// <exception cref="System.ArgumentException">Given key is null or empty or already existant.</exception>
        public void Add(KeyValuePair<TKey,
                                     TValue> item)
        {
            InsertItem(item.Key,
                       item.Value);
        }

        /// <summary>
        /// Removes a value from a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="item">Key-value pair to remove.</param>
        /// <returns>True if the item was found in the dictionary, otherwise false.</returns>
        /// <exception cref="System.ArgumentException">Given key is null or empty.</exception>
        public bool Remove(KeyValuePair<TKey,
                                        TValue> item)
        {
            // Both key and value must match, as for Contains, before the entry is removed.
            if (!Contains(item))
                return false;
            return RemoveItem(item.Key);
        }

        /// <summary>
        /// Removes all elements from a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        public void Clear()
        {
            ClearItems();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<KeyValuePair<TKey,
                                        TValue>> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        // ICloneable ///////////////////////////////////////////////////

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // The member-wise copy shares event subscribers and the suppression helper with the
            // original.
            NotifyChangeDictionary<TKey,
                                   TValue> clone = MemberwiseClone() as NotifyChangeDictionary<TKey,
                                                                                               TValue>;
            // The item store is replaced with a copy so the clone and the original no longer share
            // entries.
            clone._items = Helper.Clone(Items);
            return clone;
        }

        // private //////////////////////////////////////////////////////

        /// <summary>
        /// Gets the underlying dictionary for derived classes.
        /// </summary>
        protected Dictionary<TKey, TValue> Items
        {
            get { return _items; }
        }

        // protected ////////////////////////////////////////////////////

        /// <summary>
        /// Inserts an element into the <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key of the element to insert.</param>
        /// <param name="value">New value of the element.</param>
        protected virtual void InsertItem(TKey key,
                                          TValue value)
        {
            // Stored before notifying, so a failing add such as a duplicate key raises nothing.
            ValidateItem(new KeyValuePair<TKey, TValue>(key, value));
            Items.Add(key, value);
            OnItemInsert(key, value);
        }

        /// <summary>
        /// Removes an element from a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key of the element to remove.</param>
        /// <returns>True if the element was found in the dictionary, otherwise false.</returns>
        protected virtual bool RemoveItem(TKey key)
        {
            TValue value;
            // The value is fetched first so the removal event can carry it; a missing key returns
            // false with no event.
            if (!Items.TryGetValue(key,
                                   out value))
                return false;
            bool result = Items.Remove(key);
            OnItemRemove(key,
                         value);
            return result;
        }

        /// <summary>
        /// Replaces an element in a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="key">Key of the element to replace.</param>
        /// <param name="value">New value of the element.</param>
        protected virtual void SetItem(TKey key,
                                       TValue value)
        {
            // Reads through the indexer, which throws if the key is absent, so this only works for
            // existing keys.
            TValue oldItem = this[key];
            Items[key] = value;
            OnItemReplace(key, value, oldItem);
        }

        /// <summary>
        /// Replaces all elements in a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/>.
        /// </summary>
        protected virtual void ClearItems()
        {
            // Cleared before notifying, so listeners see an empty dictionary.
            Items.Clear();
            OnItemsReset();
        }

        /// <summary>
        /// Check the validity of an item.
        /// </summary>
        /// <remarks>
        /// Derived classes can override this method to check the validity of an item before insertion into the dictionary.
        /// This method may throw an exception if the item is invalid.
        /// </remarks>
        /// <param name="item">Item to validate.</param>
        protected virtual void ValidateItem(KeyValuePair<TKey,
                                                         TValue> item)
        { }

        /// <summary>
        /// Check the validity of all items.
        /// </summary>
        protected void ValidateAllItems()
        {
            // Only meaningful once the store is set, as in the constructor that takes existing
            // items.
            foreach (KeyValuePair<TKey, TValue> item in this)
                ValidateItem(item);
        }

        /// <summary>
        /// The internal dictionary.
        /// </summary>
        private Dictionary<TKey, TValue> _items;

        /// <summary>
        /// The helper that suppresses change notifications.
        /// </summary>
        private SuppressHelper<ISuppressChangeNotifications,
                               Boolean> _suppressHelper;

        /// <summary>
        /// Indicates whether the collection of a <see cref="NotifyChangeDictionary&lt;TKey, TValue&gt;"/> is empty or not
        /// defined.
        /// </summary>
        public bool IsEmpty
        {
            // Also used to report emptiness changes after insert and remove.
            get { return (Count == 0); }
        }
    }
}
