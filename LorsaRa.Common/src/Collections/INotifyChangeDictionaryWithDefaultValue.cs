/*
 * A dictionary with a default-value indexer that raises changing and changed notifications and can
 * be cloned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
    public interface INotifyChangeDictionaryWithDefaultValue<TKey, TValue>
        : IDictionary<TKey, TValue>, IIndexerWithDefaultValue<TKey, TValue>, INotifyPropertyChanging, INotifyPropertyChanged, ICloneable
    {
    }
}
