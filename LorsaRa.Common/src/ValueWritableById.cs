/*
 * Reads and writes one entry of a NotifyChangeDictionary, selected by Id. Changing Id or Provider
 * raises a change for that property and then for Value. A provider change also moves the
 * PropertyChanged subscription from the old dictionary to the new one. Indexed change
 * notifications from the dictionary raise a Value change only when they touch this key, or on a
 * reset. TextContextIdValue fixes the key type to IContext<String>.
 */
using System;
using System.ComponentModel;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;

namespace LorsaRa.Common
{
    public class ValueWritableById<TValueId, TValue> : ValueWritableBase<TValue>, IRegisterEventHandlers
    {
        public ValueWritableById(TValueId id, NotifyChangeDictionary<TValueId, TValue> provider)
        {
            Id = id;
            Provider = provider;
        }

        public virtual TValueId Id
        {
            get { return _id; }
            set    
            {
                ValidationHelper.ValidateNonNullArgument(value, "Id");

                // Comparison uses object.Equals, so assigning an equal id is a no-op with no
                // notification.
                if (object.Equals(_id, value))
                    return;

                var oldId = _id;
                _id = value;
                OnPropertyChanged("Id", value, oldId);
                OnPropertyChanged("Value");
            }
        }
        public virtual NotifyChangeDictionary<TValueId, TValue> Provider
        {
            get { return _provider; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Provider");

                if (_provider == value)
                    return;

                var oldProvider = _provider;

                // Skipped on the first assignment from the constructor, when there is no old
                // provider to detach from.
                if (_provider != null)
                {
                    RegisterProviderPropertyChange(false);
                }

                _provider = value;

                RegisterProviderPropertyChange(true);

                OnPropertyChanged("Provider", value, oldProvider);
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        ///  –егистрирует событи€.
        /// </summary>
        public void RegisterEventHandlers()
        {
            // Because RegisterProviderPropertyChange unsubscribes before subscribing, repeated
            // calls keep exactly one handler attached.
            RegisterProviderPropertyChange(true);
        }

        protected void RegisterProviderPropertyChange(bool register)
        {
            // Removing a delegate that was never attached does nothing, so this line is harmless
            // the first time.
            Provider.PropertyChanged -= new PropertyChangedEventHandler(OnProviderPropertyChanged);

            if (register)
                Provider.PropertyChanged += new PropertyChangedEventHandler(OnProviderPropertyChanged);
        }
        private void OnProviderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var indexedItemsArgs = e as IndexedItemsChangedEventArgs<TValueId>;
            if (indexedItemsArgs == null)
                return;

            bool test = false;

            // With Id "a", an Add or Replace at NewIndex "a" notifies, while an Add at "b" does
            // not. A Remove is matched on OldIndex, a Reset always notifies, and any other change
            // leaves test false.
            switch (indexedItemsArgs.Change)
            {
                case ItemsChanges.Add:
                case ItemsChanges.Replace:
                    test = object.Equals(Id, indexedItemsArgs.NewIndex);
                    break;

                case ItemsChanges.Remove:
                    test = object.Equals(Id, indexedItemsArgs.OldIndex);
                    break;

                case ItemsChanges.Reset:
                    test = true;
                    break;
            }

            if (test)
                OnPropertyChanged("Value", indexedItemsArgs.NewValue, indexedItemsArgs.OldValue);
        }

        protected override bool GetValue(out TValue value, bool throwException)
        {
            // With throwException, the lookup goes through the indexer; otherwise a missing key
            // makes TryGetValue return false and this method reports failure.
            if (throwException)
                value = Provider[Id];
            else if (!Provider.TryGetValue(Id, out value))
                return false;

            return true;
        }

        protected override bool SetValue(TValue value)
        {
            // No Value notification is raised here; it comes only from the provider's change event
            // handled above, if one is raised.
            Provider[Id] = value;

            return true;
        }

        #region Internals

        private TValueId _id;

        private NotifyChangeDictionary<TValueId,TValue> _provider;

        #endregion
    }

    public class TextContextIdValue<T> : ValueWritableById<IContext<String>, T>
    {
        public TextContextIdValue(IContext<String> id, NotifyChangeDictionary<IContext<String>, T> provider)
            : base(id, provider)
        {
        }
    }
}
