using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using LorsaRa.Common.Events;
using System.Collections.Specialized;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// A collection that wraps an <see cref="T:INotifyChangedList<T>"/> and raises its changes
    /// through the <see cref="INotifyCollectionChanged"/> interface.
    /// </summary>
    /// <typeparam name="T">  Type of an item in the list.> </typeparam>
    public class NotifyChangedToNotifyCollectionChangedList<T> : Collection<T>, INotifyCollectionChanged, ISuppressChangeNotifications
    {
        /// <summary>
        /// Gets the list.
        /// </summary>
        /// <value>
        /// The list.
        /// </value>
        public INotifyChangedList<T> List { get { return Items as INotifyChangedList<T>; } }

        /// <summary>
        /// Created lazily on the first suppression; while it is null nothing is suppressed.
        /// </summary>
        private SuppressHelper<ISuppressChangeNotifications, bool> _suppressHelper;
        public bool SuppressingChangeNotifications { get { return _suppressHelper !=null && _suppressHelper.IsSuppressedInternal; } }
        /// <summary>
        /// The empty callback means notices dropped while suppressed are not replayed when the
        /// returned handle is disposed.
        /// </summary>
        public IDisposable SuppressChangeNotifications(SuppressHelper suppressHelper = null)
        {
            SuppressHelper<ISuppressChangeNotifications, bool>.Suppress(this, ref _suppressHelper, false, (notify) => { });
            return _suppressHelper;
        }
        #region CollectionChanged
        /// <summary>
        /// Occurs when the collection changes.
        /// The notifications can be suppressed.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event with the provided arguments
        /// unless change notifications are suppressed.
        /// </summary>
        /// <param name="e">The event.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged == null || SuppressingChangeNotifications)
                return;
            CollectionChanged(this, e);
        }
        #endregion
        public NotifyChangedToNotifyCollectionChangedList(INotifyChangedList<T> list): base(list)
        {
            // This wrapper subscribes to the list and never unsubscribes, so the list keeps the
            // wrapper alive for its own lifetime.
            list.PropertyChanged += List_PropertyChanged;
        }

        private void List_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only indexed item changes are turned into collection notices; other property changes
            // on the list are ignored.
            if (!(e is IndexedItemsChangedEventArgs<int>))
                return;
            var arg = e as IndexedItemsChangedEventArgs<int>;

            var a = arg.ToNotifyCollectionChanged();

            OnCollectionChanged(a);
        }
    }
}
