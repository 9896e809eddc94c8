/*
 * Keeps a list of TTarget values in step with a source sequence of TSource values, translating
 * each source item as it arrives. SetItems swaps the source and, when the source raises
 * collection-change events, subscribes through CollectionChangedEventManager, so the source holds
 * this collection only weakly. Each event reaches ReceiveWeakEvent and then OnItemsChanged, which
 * applies the same add, move, remove, replace or reset to the translated list. Refresh rebuilds
 * the list from scratch by sending a Reset through the same path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF.Collections
{
    public class TranslatingObservableCollection<TSource, TTarget> : ObservableCollectionEx<TTarget>, IWeakEventListener
    {
        private IEnumerable _items;

        public TranslatingObservableCollection(IEnumerable items = null)
        {
            Items = items;
        }

        public TranslatingObservableCollection(IEnumerable items, bool refresh)
        {
            SetItems(items, refresh);
        }

        /// <summary>
        /// Starts the list with already translated items and passes false, so they are kept rather
        /// than rebuilt from the source.
        /// </summary>
        protected TranslatingObservableCollection(IEnumerable items, IEnumerable<TTarget> translatedItems)
            : base(translatedItems)
        {
            SetItems(items, false);
        }

        public IEnumerable Items
        {
            get => _items;
            set => SetItems(value, true);
        }

        /// <summary>
        /// Skips the cast when the source is already typed; otherwise Cast converts lazily and
        /// throws InvalidCastException on an element that is not a TSource.
        /// </summary>
        public IEnumerable<TSource> TypedItems => Items as IEnumerable<TSource> ?? Items.Cast<TSource>();

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            OnItemsChanged(sender, e as NotifyCollectionChangedEventArgs);
            // Returning true tells the event manager the event was handled.
            return true;
        }

        public void Refresh()
        {
            if (Items != null) OnItemsChanged(Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            else Clear();
        }

        public virtual TTarget TranslateItem(TSource item) => TypeHelper.ConvertTo<TTarget>(item);

        protected virtual void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int index;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    index = e.NewStartingIndex;
                    foreach (TSource item in e.NewItems) Insert(index++, TranslateItem(item));
                    break;

                case NotifyCollectionChangedAction.Move:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removes from the last index down so earlier positions stay valid: start 2
                    // with 3 old items removes indices 4, 3, then 2.
                    index = e.OldStartingIndex + e.OldItems.Count - 1;
                    while (index >= e.OldStartingIndex) RemoveAt(index--);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    index = e.NewStartingIndex;
                    foreach (TSource item in e.NewItems) this[index++] = TranslateItem(item);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Notifications are held back while the list is rebuilt item by item, then
                    // Count, the indexer and a single Reset are raised, so listeners see one
                    // change.
                    using (SuppressChangeNotifications())
                    {
                        Clear();
                        foreach (TSource item in TypedItems) Add(TranslateItem(item));
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
            }
        }

        private void SetItems(IEnumerable items, bool refresh)
        {
            // Drops the subscription to the previous source first, so its events stop updating
            // this list.
            CollectionChangedEventManager.RemoveListener(_items as INotifyCollectionChanged, this);
            _items = items;
            if (_items is INotifyCollectionChanged) CollectionChangedEventManager.AddListener(_items as INotifyCollectionChanged, this);

            if (refresh) Refresh();
        }
    }
}
