using System;
using System.ComponentModel;
using System.Windows;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.WPF.Converters;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Provides access to a group of <see cref="IPropertyDefinition"/>.
    /// Able to register weak listener.
    /// </summary>
    public abstract class WeakEventAvailablePropertiesProvider : AvailablePropertiesProvider, IWeakEventListener, IRegisterWeakEventProvider
    {
        #region Public

        /// <summary>
        /// Registers a weak event.
        /// </summary>
        /// <param name="item"></param>
        public abstract void RegisterWeakEvent(INotifyPropertyChanged item);

        /// <summary>
        /// UnRegisters a weak event.
        /// </summary>
        /// <param name="item"></param>
        public abstract void UnRegisterWeakEvent(INotifyPropertyChanged item);

        #endregion
        #region Protected

        /// <summary>
        /// Fires the NeedDoProperties event of the weak event receiver.
        /// </summary>
        protected abstract bool FireNeedDoPropertiesOf(object? sender, EventArgs e);

        #endregion
        #region IWeakEventListener

        /// <summary>
        /// Processes <see cref="WeakEventManager"/> event handler.
        /// </summary>
        /// <param name="managerType"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool ReceiveWeakEvent(Type? managerType, object? sender, EventArgs e)
        {
            // Process
            if (this.FireNeedDoPropertiesOf(sender, e))
            {
                // Fires only when the derived class reports that the event applies to it.
                this.OnNeedDoPropertiesOf();
            }
            
            // Opereated
            return true;
        }

        #endregion
    }
}
