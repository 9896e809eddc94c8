/*
 * An ObservableCollection whose CollectionChanged and PropertyChanged notifications are dropped
 * while any scope returned by SuppressChangeNotifications is open. A counter lets scopes nest.
 * Events raised during suppression are lost and are not replayed when the last scope closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// <see cref="ObservableCollection{T}"/> whose notifications can be suppressed for a batch of changes.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private int _suppressCount;

        public ObservableCollectionEx() { }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection) { }

        public bool SuppressingChangeNotifications => _suppressCount > 0;

        public IDisposable SuppressChangeNotifications()
        {
            _suppressCount++;
            return new Suppression(this);
        }

        /// <summary>
        /// Base handlers run only when no scope is open.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressingChangeNotifications)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!SuppressingChangeNotifications)
                base.OnPropertyChanged(e);
        }

        private sealed class Suppression : IDisposable
        {
            private ObservableCollectionEx<T> _owner;
            public Suppression(ObservableCollectionEx<T> owner) { _owner = owner; }
            public void Dispose()
            {
                // Each scope decrements once; clearing _owner makes repeated Dispose calls do
                // nothing.
                if (_owner != null)
                    _owner._suppressCount--;
                _owner = null;
            }
        }
    }
}
