/*
 * Mirrors a source sequence as an observable collection of translated items. Setting Items moves
 * the change subscription to the new source and rebuilds the contents. Each later change event
 * from the source is replayed by position onto this collection, with new items passed through
 * TranslateItem. A source that raises no change events is copied only when Items is set or Refresh
 * is called. A reset rebuilds everything under suppressed notifications and then raises one reset.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
    public class TranslatingObservableCollection<TSource, TTarget> : ObservableCollectionEx<TTarget>
    {
        public TranslatingObservableCollection(IEnumerable items = null) {
            Items = items;
        }

        public IEnumerable Items {
            get { return _items; }
            set {
                // Unsubscribing from the old source first stops its changes from still reaching
                // this collection.
                if (_items is INotifyCollectionChanged) {
                    (_items as INotifyCollectionChanged).CollectionChanged -= OnItemsChanged;
                }
                _items = value;
                if (_items is INotifyCollectionChanged) {
                    (_items as INotifyCollectionChanged).CollectionChanged += OnItemsChanged;
                }
                Refresh();
            }
        }
        public IEnumerable<TSource> TypedItems {
            // When the source already implements the typed interface, no Cast wrapper is needed;
            // Cast throws on any element that is not a TSource.
            get { return Items as IEnumerable<TSource> ?? Items.Cast<TSource>(); }
        }

        public void Refresh() {
            if (Items != null) {
                OnItemsChanged(Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            } else {
                Clear();
            }
        }
        /// <summary>
        /// Override this to change how a source item becomes a target item.
        /// </summary>
        public virtual TTarget TranslateItem(TSource item) { return TypeHelper.ConvertTo<TTarget>(item); }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    // New items go in at consecutive positions from the source's start index, so
                    // positions here must match the source one to one.
                    var idx = e.NewStartingIndex;
                    foreach(var item in e.NewItems) {
                        Insert(idx++, TranslateItem((TSource)item));
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Only the single item at the old index is moved to the new index.
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removing from the highest index down keeps the lower indexes valid; for
                    // example, two items removed at index 3 take out index 4, then index 3.
                    for (idx = e.OldStartingIndex + e.OldItems.Count - 1; idx >= e.OldStartingIndex; --idx) {
                        RemoveAt(idx);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    idx = e.NewStartingIndex;
                    foreach(var item in e.NewItems) {
                        this[idx++] = TranslateItem((TSource)item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    using (SuppressChangeNotifications()) {
                        Clear();
                        foreach(var item in TypedItems) {
                            Add(TranslateItem(item));
                        }
                    }
                    // The suppressed Clear and Add calls raised nothing, so Count, the indexer and
                    // a reset are announced once here.
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
            }
        }

        private IEnumerable _items;
    }
}
