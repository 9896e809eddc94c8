/*
 * Wraps a list that raises INotifyCollectionChanged and passes each of its changes on through the
 * base OnItemsChanged as one indexed change event. The constructor subscribes to the list's
 * CollectionChanged, and the handler maps each action to the matching
 * IndexedItemsChangedEventArgs. Changes that cover more than one item are passed on as a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Turns INotifyCollectionChanged events of the wrapped list into single indexed change events.
    /// </summary>
    public class NotifyCollectionChangedToNotifyChangedList<T> : NotifyChangeList<T>
    {
        public NotifyCollectionChangedToNotifyChangedList(IList<T> list) : base(list, true)
        {
            // The type check runs after the base constructor has already received the list, so a
            // list without change events is rejected only here.
            var collectionChanged = list as INotifyCollectionChanged;
            if (collectionChanged == null)
                throw new ArgumentException("Must implement INotifyCollectionChanged.", "list");

            collectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler(List_CollectionChanged);
        }

        public IList<T> List
        {
            get { return Items; }
        }

        private void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IndexedItemsChangedEventArgs<int> ice = null;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Indexed events carry one item, so a batch of several is reported as a reset.
                    if (e.NewItems.Count > 1)
                        goto case NotifyCollectionChangedAction.Reset;

                    // For example, adding one item at index 3 gives an add event that carries that
                    // item and index 3.
                    ice = new IndexedItemsChangedEventArgs<int>(true, e.NewItems[0], e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Count > 1)
                        goto case NotifyCollectionChangedAction.Reset;

                    ice = new IndexedItemsChangedEventArgs<int>(false, e.OldItems[0], e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Only the new items are counted, and the replaced item is taken from the
                    // first entry of OldItems.
                    if (e.NewItems.Count > 1)
                        goto case NotifyCollectionChangedAction.Reset;

                    ice = new IndexedItemsChangedEventArgs<int>(e.NewItems[0], e.OldItems[0], e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Move:
                    if (e.NewItems.Count > 1)
                        goto case NotifyCollectionChangedAction.Reset;

                    // The new index is passed before the old one, so a move from index 2 to index
                    // 5 passes 5 and then 2.
                    ice = new IndexedItemsChangedEventArgs<int>(e.NewItems[0], e.NewStartingIndex, e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Resets, including the multi-item batches redirected here, all pass on the
                    // shared Empty arguments.
                    ice = IndexedItemsChangedEventArgs<int>.Empty;
                    break;
            }

            // Actions not listed leave the event null, which is passed on as it stands.
            OnItemsChanged(ice);
        }
    }
}
