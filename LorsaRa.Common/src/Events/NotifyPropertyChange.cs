/*
 * Base class for objects that raise PropertyChanged with new and old values, and that forward
 * their children's changes as dotted sub-property events. SetValue stores a value, moves the child
 * subscription from the old value to the new one and raises the event. A child's event then
 * arrives at OnSubSenderPropertyChanged, which looks up the name the child is registered under and
 * raises a SubPropertyChangedEventArgs. Event argument objects are taken from per-thread pools and
 * returned right after the handlers run, so handlers must not keep them. Suppression is recorded
 * as a special key in the same map that stores child registrations.
 */
using System;
using System.Collections.Specialized;

namespace LorsaRa.Common.Events
{
    public abstract class NotifyPropertyChange : System.ComponentModel.INotifyPropertyChanged, ISuppressChangeNotifications, ICloneable, ICloneableWithContext
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does not check suppression; callers that must honour it check before calling.
        /// </summary>
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            DoOnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        protected void OnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            if (SuppressingChangeNotifications)
                return;
            DoOnPropertyChanged(propertyName, newValue, oldValue);
            // The arguments are reused: handlers must copy what they need, because Recycle clears
            // the values and hands the object to the next notification with the same name.
            var valueChanged = Pool.Rent(propertyName, newValue, oldValue);
            OnPropertyChanged(valueChanged);
            Pool.Recycle(valueChanged);
        }
        /// <summary>
        /// Runs the string hook with values from args and passes args on unchanged, without renting
        /// from the pool.
        /// </summary>
        protected void OnOnPropertyChangedWithArgs(PropertyChangedEventArgs args)
        {
            if (SuppressingChangeNotifications)
                return;

            DoOnPropertyChanged(args.PropertyName, args.NewValue, args.OldValue);
            OnPropertyChanged(args);
        }
        protected virtual void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        { }
        protected virtual void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        { }

        /// <summary>
        /// Each thread has its own pool, so rent and recycle need no locking, and an object never
        /// moves between threads.
        /// </summary>
        [ThreadStatic]
        private static PropertyChangedEventArgsPool _pool;

        public class PropertyChangedEventArgsPool
        {
            public PropertyChangedEventArgs Rent(string propertyName, object newValue, object oldValue)
            {
                PropertyChangedEventArgs args;
                // Keeps at most one cached object per property name. Renting takes it out of the
                // map, so a nested notification for the same name during the handlers gets a new
                // object.
                if (propertyName != null && _map.TryGetValue(propertyName, out args))
                {
                    _map.Remove(propertyName);
                    args.Set(newValue, oldValue);
                    return args;
                }
                return new PropertyChangedEventArgs(propertyName, newValue, oldValue);
            }

            public void Recycle(PropertyChangedEventArgs args)
            {
                // Arguments with a null name are never cached; the next rent for a null name
                // builds a new object.
                if (args.PropertyName != null)
                    _map[args.PropertyName] = args;
                args.Set(null, null);
            }

            private System.Collections.Generic.Dictionary<string, PropertyChangedEventArgs> _map = new System.Collections.Generic.Dictionary<string, PropertyChangedEventArgs>();
        }

        protected static PropertyChangedEventArgsPool Pool
        {
            get
            {
                if (_pool == null)
                    _pool = new PropertyChangedEventArgsPool();
                return _pool;
            }
        }

        [ThreadStatic]
        private static SubPropertyChangedEventArgs.Pool _subArgsPool;

        protected static SubPropertyChangedEventArgs.Pool SubArgsPool
        {
            get
            {
                if (_subArgsPool == null)
                    _subArgsPool = new SubPropertyChangedEventArgs.Pool();
                return _subArgsPool;
            }
        }

        /// <summary>
        /// Maps each child INotifyPropertyChanged to the first name it was registered under. It
        /// also holds SuppressHelper.IsSuppressedKey while notifications are suppressed, and
        /// SuppressHelper reaches it directly.
        /// </summary>
        internal HybridDictionary _senderToDataMap;
        /// <summary>
        /// Further data of children registered under more than one name, kept in order.
        /// </summary>
        private HybridDictionary _senderToOtherDataMap;
        /// <summary>
        /// Each child gets one handler, however many names it is registered under. Example: child c
        /// under "A" then "B" gives map[c]="A" and others[c]=["B"]. Unregistering "A" promotes "B".
        /// Unregistering "B" then detaches the handler and drops c. Names are compared with object
        /// ==, which is by reference.
        /// </summary>
        protected void RegisterSubChanged(bool register, System.ComponentModel.INotifyPropertyChanged sender, object data)
        {
            if (register)
            {
                if (_senderToDataMap == null)
                {
                    _senderToDataMap = new HybridDictionary();
                    _senderToDataMap[sender] = data;
                    sender.PropertyChanged += OnSubSenderPropertyChanged;
                }
                else if (!_senderToDataMap.Contains(sender))
                {
                    _senderToDataMap[sender] = data;
                    sender.PropertyChanged += OnSubSenderPropertyChanged;
                }
                else if (_senderToDataMap[sender] != data)
                {
                    if (_senderToOtherDataMap == null)
                        _senderToOtherDataMap = new HybridDictionary();
                    var others = _senderToOtherDataMap[sender] as System.Collections.Generic.List<object>;
                    if (others == null)
                        _senderToOtherDataMap[sender] = others = new System.Collections.Generic.List<object>();
                    if (!others.Contains(data))
                        others.Add(data);
                }
            }
            else
            {
                // When the name is not the child's main name, it is removed from the list of
                // further names only, and the handler stays attached.
                if (_senderToDataMap != null && _senderToDataMap[sender] == data)
                {
                    var others = _senderToOtherDataMap == null ? null : _senderToOtherDataMap[sender] as System.Collections.Generic.List<object>;
                    if (others != null && others.Count > 0)
                    {
                        _senderToDataMap[sender] = others[0];
                        others.RemoveAt(0);
                    }
                    else
                    {
                        sender.PropertyChanged -= OnSubSenderPropertyChanged;
                        _senderToDataMap.Remove(sender);
                        if (_senderToOtherDataMap != null)
                            _senderToOtherDataMap.Remove(sender);
                    }
                }
                else if (_senderToOtherDataMap != null && _senderToOtherDataMap[sender] is System.Collections.Generic.List<object>)
                {
                    ((System.Collections.Generic.List<object>)_senderToOtherDataMap[sender]).Remove(data);
                }
            }
        }

        /// <summary>
        /// data as string gives the parent property name, so registration data that is not a string
        /// produces a null parent name.
        /// </summary>
        protected virtual void OnSubChanged(object sender, EventArgs e, object data)
        {
            var pool = SubArgsPool;
            // Pooled per thread and recycled after the handlers return, so handlers must not keep
            // args.
            var args = pool.Rent(data as string, sender, e);
            OnPropertyChanged(args);
            pool.Recycle(args);
        }

        /// <summary>
        /// Stores the value, then unregisters the old value before registering the new one. If both
        /// are the same child under the same name, it ends up registered once. Under suppression
        /// the value and registrations still change; only the events are skipped.
        /// </summary>
        protected void SetValue<T>(string propertyName, T newValue, T oldValue, Action<T> set, bool registerSubChangeNotifications = true)
        {
            if (SuppressingChangeNotifications)
            {
                set(newValue);

                if (registerSubChangeNotifications)
                {
                    RegisterSubChange(false, oldValue, propertyName);
                    RegisterSubChange(true, newValue, propertyName);
                }

                return;
            }

            set(newValue);

            if (registerSubChangeNotifications)
            {
                RegisterSubChange(false, oldValue, propertyName);
                RegisterSubChange(true, newValue, propertyName);
            }

            DoOnPropertyChanged(propertyName, newValue, oldValue);
            var valueChanged = Pool.Rent(propertyName, newValue, oldValue);
            OnPropertyChanged(valueChanged);
            Pool.Recycle(valueChanged);
        }
        protected void SetValue<T>(string propertyName, T newValue, ref T oldValue, bool registerSubChangeNotifications = true)
        {
            // oldValue is the field itself and is overwritten below, so its previous content is
            // kept here for unregistering and for the event.
            T prevValue = oldValue;
            if (SuppressingChangeNotifications)
            {
                oldValue = newValue;

                if (registerSubChangeNotifications)
                {
                    RegisterSubChange(false, prevValue, propertyName);
                    RegisterSubChange(true, newValue, propertyName);
                }

                return;
            }


            oldValue = newValue;
            if (registerSubChangeNotifications)
            {
                RegisterSubChange(false, prevValue, propertyName);
                RegisterSubChange(true, newValue, propertyName);
            }

            DoOnPropertyChanged(propertyName, newValue, prevValue);
            var pool = Pool;
            var args = pool.Rent(propertyName, newValue, prevValue);
            OnPropertyChanged(args);
            pool.Recycle(args);
        }

        /// <summary>
        /// Does nothing unless valueChanged is true, so the caller decides what counts as a change.
        /// </summary>
        protected void SetValue<T>(string propertyName, bool valueChanged, T newValue, T oldValue, Action<T> set, bool registerSubChangeNotifications = true)
        {
            if (valueChanged)
                SetValue<T>(propertyName, newValue, oldValue, set, registerSubChangeNotifications);
        }
        protected void SetValue<T>(string propertyName, bool valueChanged, T newValue, ref T oldValue, bool registerSubChangeNotifications = true)
        {
            if (valueChanged)
                SetValue<T>(propertyName, newValue, ref oldValue, registerSubChangeNotifications);
        }

        /// <summary>
        /// Values that do not raise PropertyChanged, including null, are ignored.
        /// </summary>
        protected void RegisterSubChange(bool register, object sender, object data)
        {
            var inps = sender as System.ComponentModel.INotifyPropertyChanged;
            if (inps != null)
            {
                RegisterSubChanged(register, inps, data);
            }
        }

        private void OnSubSenderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Also skipped: events that Helper.SubSendersContains reports for this instance, and
            // children mapped to null data.
            if (!SuppressingChangeNotifications && !Helper.SubSendersContains(e, this))
            {
                var data = _senderToDataMap[sender];
                if (data != null)
                {
                    OnSubChanged(sender, e, data);
                }
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields, so registrations, listeners and the suppression key are
        /// cleared here. The clone starts unsubscribed and unsuppressed. Clone then calls
        /// AfterDoClone with the same context.
        /// </summary>
        protected virtual object DoClone(object context)
        {
            var clone = MemberwiseClone() as NotifyPropertyChange;
            clone._senderToDataMap = null;
            clone._senderToOtherDataMap = null;
            clone.PropertyChanged = null;
            return clone;
        }

        public bool SuppressingChangeNotifications
        {
            get { return _senderToDataMap != null && _senderToDataMap.Contains(SuppressHelper.IsSuppressedKey); }
        }
        /// <summary>
        /// Passing an existing helper lets one helper nest several suppressions on this object.
        /// Each Suppress call needs one Dispose on the returned helper.
        /// </summary>
        public IDisposable SuppressChangeNotifications(SuppressHelper suppressHelper = null)
        {
            if (suppressHelper == null)
                suppressHelper = new SuppressHelper(this);
            else
                suppressHelper.Set(this);

            suppressHelper.Suppress();
            return suppressHelper;
        }

        public object Clone()
        {
            var result = DoClone(null);
            AfterDoClone(result, null);
            return result;
        }
        public object Clone(object context)
        {
            var result = DoClone(context);
            AfterDoClone(result, context);
            return result;
        }

        protected virtual void AfterDoClone(object clone, object context)
        { }
    }
}
