/*
 * Lighter counterpart of NotifyPropertyChange, with no pooling, suppression or child forwarding.
 * Each notification builds new event arguments with the new and old values. Each SetValue stores
 * first, then runs the DoOnPropertyChanged hook, then raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace LorsaRa.Common.Events
{
    public abstract class NotifyPropertyChangeSimple : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e) { }
        protected void OnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            DoOnPropertyChanged(propertyName, newValue, oldValue);
            // Reads the event into a local so the null check and the call use the same delegate,
            // even if a handler unsubscribes in between.
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName, newValue, oldValue));
        }

        protected virtual void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        { }

        protected void SetValue<T>(string propertyName, T newValue, T oldValue, Action<T> set)
        {
            set(newValue);
            DoOnPropertyChanged(propertyName, newValue, oldValue);
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName, newValue, oldValue));
        }
        /// <summary>
        /// The value parameter is the caller's field, so its previous content is saved before it is
        /// overwritten.
        /// </summary>
        protected void SetValue<T>(string propertyName, T newValue, ref T value)
        {
            var oldValue = value;
            value = newValue;
            DoOnPropertyChanged(propertyName, newValue, oldValue);
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName, newValue, oldValue));
        }

        /// <summary>
        /// These overloads act only when the caller reports a change.
        /// </summary>
        protected void SetValue<T>(string propertyName, bool valueChanged, T newValue, T oldValue, Action<T> set)
        {
            if (valueChanged)
                SetValue<T>(propertyName, newValue, oldValue, set);
        }
        protected void SetValue<T>(string propertyName, bool valueChanged, T newValue, ref T oldValue)
        {
            if (valueChanged)
                SetValue<T>(propertyName, newValue, ref oldValue);
        }

        /// <summary>
        /// Drops every subscriber at once.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }
    }
}
