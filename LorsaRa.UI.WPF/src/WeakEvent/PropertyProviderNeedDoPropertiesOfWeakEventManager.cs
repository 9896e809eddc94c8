/*
 * Weak event manager for the NeedDoPropertiesOf event of IPropertyProvider, so a provider's event
 * does not keep listeners registered through it alive. AddListener and RemoveListener reject null
 * arguments and go through one manager instance per type, created lazily by CurrentManager. The
 * WeakEventManager base then calls StartListening when a source gets its first listener and
 * StopListening when that source no longer needs the subscription.
 */
using System;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.UI.WPF.WeakEvent
{
    public class PropertyProviderNeedDoPropertiesOfWeakEventManager : WeakEventManager
    {
        #region Constructors

        private PropertyProviderNeedDoPropertiesOfWeakEventManager()
        {
        }

        #endregion

        #region Public Static Methods

        public static void AddListener(IPropertyProvider source, IWeakEventListener listener)
        {
            ValidationHelper.ValidateNonNullArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullArgument(listener, nameof(listener));

            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IPropertyProvider source, IWeakEventListener listener)
        {
            ValidationHelper.ValidateNonNullArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullArgument(listener, nameof(listener));

            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// DeliverEvent hands each raised event to the listeners registered for that source.
        /// </summary>
        protected override void StartListening(object source)
        {
            (source as IPropertyProvider).NeedDoPropertiesOf += DeliverEvent;
        }

        protected override void StopListening(object source)
        {
            (source as IPropertyProvider).NeedDoPropertiesOf -= DeliverEvent;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// GetCurrentManager returns null until a manager of this type has been stored with
        /// SetCurrentManager, so the first access creates and registers one and later accesses
        /// reuse it.
        /// </summary>
        private static PropertyProviderNeedDoPropertiesOfWeakEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(PropertyProviderNeedDoPropertiesOfWeakEventManager);
                PropertyProviderNeedDoPropertiesOfWeakEventManager manager = (PropertyProviderNeedDoPropertiesOfWeakEventManager)GetCurrentManager(managerType);
                if(manager == null)
                {
                    manager = new PropertyProviderNeedDoPropertiesOfWeakEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        #endregion
    }
}
