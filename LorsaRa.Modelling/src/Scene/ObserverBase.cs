/*
 * Common base for tools and helpers that attach to one scene viewer host as observers and can be
 * switched on and off. Subscribe registers the observer in the host's Observers and remembers the
 * host. By default, host events are wired through DoSubscribe only while IsEnabled is true, and
 * each IsEnabled change rewires them through OnIsEnabledChanged. The protected value helpers
 * forward to the host's ModellingHelper when the host is a scene editor, so one tool can leave
 * values for a later step.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
    public abstract class ObserverBase<V> : NotifyPropertyChangeSimple, LorsaRa.Common.IObserver<ISceneViewerHost<V>>, IEnableableWritable, IEnableable where V : struct, IVector<V, double>
    {
        private bool _isEnabled;
        private ISceneViewerHost<V> _observable;
        private string _message;

        public abstract string Name { get; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The early return means SetValue, and with it DoOnPropertyChanged and
                // OnIsEnabledChanged, runs only on a real change.
                if (value == _isEnabled)
                {
                    return;
                }
                SetValue<bool>(nameof(IsEnabled), value, ref _isEnabled);
            }
        }

        public ISceneViewerHost<V> Observable
        {
            get { return _observable; }
        }

        public string Message
        {
            get { return _message; }
            protected set
            {
                SetValue<string>(nameof(Message), _message != value, value, ref _message);
            }
        }

        public bool Subscribe(ISceneViewerHost<V> observable)
        {
            ValidationHelper.ValidateNonNullArgument(observable, nameof(observable));

            // One observer serves at most one host; a second Subscribe throws, even for the same
            // host, until UnSubscribe clears it.
            if (_observable != null)
            {
                throw new InvalidOperationException("This observer is already subscribed");
            }

            // If the host already lists this observer while no host is recorded, true is returned
            // without wiring events or recording the host.
            if (observable.Observers.Contains(this))
            {
                return true;
            }

            // When SubscribeOnEnabled is true and the observer is disabled, wiring waits until
            // OnIsEnabledChanged runs.
            if (!SubscribeOnEnabled || IsEnabled)
            {
                DoSubscribe(observable);
            }

            observable.Observers.Add(this);
            _observable = observable;
            return true;
        }

        public bool UnSubscribe(ISceneViewerHost<V> observable)
        {
            ValidationHelper.ValidateNonNullArgument(observable, nameof(observable));

            if (!observable.Observers.Contains(this))
            {
                return false;
            }

            // Unwires whatever the enabled state, including an observer that was disabled and so
            // never wired.
            DoUnsubscribe(observable);
            observable.Observers.Remove(this);
            _observable = null;
            return true;
        }

        protected abstract void DoSubscribe(ISceneViewerHost<V> observable);

        protected abstract void DoUnsubscribe(ISceneViewerHost<V> observable);

        /// <summary>
        /// Returning false wires events at Subscribe regardless of IsEnabled and stops
        /// OnIsEnabledChanged from rewiring them.
        /// </summary>
        protected virtual bool SubscribeOnEnabled
        {
            get { return true; }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(IsEnabled))
            {
                OnIsEnabledChanged();
            }
        }

        #region ModellingHelper methods

        protected void PushValue<T>(string key, T value)
        {
            // Without a scene editor host, or before subscription, the value is dropped.
            if (Observable is ISceneEditorHost<V>)
            {
                (Observable as ISceneEditorHost<V>).ModellingHelper.PushValue(key, value);
            }
        }

        protected T PopValue<T>(string key, T defaultValue = default(T))
        {
            // The default only covers a host without a ModellingHelper; with one, a missing key
            // throws from ModellingHelper.PopValue instead of yielding defaultValue.
            if (Observable is ISceneEditorHost<V>)
            {
                return (Observable as ISceneEditorHost<V>).ModellingHelper.PopValue<T>(key);
            }
            return defaultValue;
        }

        protected bool ContainsPushedValue(string key)
        {
            return ((Observable is ISceneEditorHost<V>) && (Observable as ISceneEditorHost<V>).ModellingHelper.ContainsValue(key));
        }

        #endregion // ModellingHelper methods

        protected virtual void OnIsEnabledChanged()
        {
            if (SubscribeOnEnabled)
            {
                // An observer enabled before Subscribe gets its events from Subscribe itself.
                if (Observable != null)
                {
                    if (IsEnabled)
                    {
                        DoSubscribe(Observable);
                    }
                    else
                    {
                        DoUnsubscribe(Observable);
                    }
                }
            }
        }
    }
}
