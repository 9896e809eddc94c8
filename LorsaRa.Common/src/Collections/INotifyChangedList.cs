using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// List that reports its changes through PropertyChanged as <see cref="IndexedItemsChangedEventArgs{T}"/>.
    /// </summary>
    public interface INotifyChangedList<T> : IList<T>, INotifyPropertyChanged, INotifyCollectionChanged, ISuppressChangeNotifications
    {
        void OnItemsReset();
    }
}
