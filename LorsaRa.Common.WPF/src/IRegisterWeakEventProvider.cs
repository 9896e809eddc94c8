/*
 * Contract for providers that can start and stop weak handling of property-change events from
 * given items.
 */
using System;
using System.ComponentModel;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.WPF
{
    public interface IRegisterWeakEventProvider : IPropertyProvider,ICloneable
    {
        void RegisterWeakEvent(INotifyPropertyChanged item);

        void UnRegisterWeakEvent(INotifyPropertyChanged item);
    }
}
