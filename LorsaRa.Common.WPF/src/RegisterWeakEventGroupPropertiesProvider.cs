using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.WPF.Converters;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Provides access to a group of <see cref="IPropertyDefinition"/>.
    /// Able to register weak listener.
    /// </summary>
    public class RegisterWeakEventGroupPropertiesProvider : GroupPropertiesProvider, IRegisterWeakEventProvider
    {
        #region Public

        /// <summary>
        /// Registers a weak event.
        /// </summary>
        /// <param name="item"></param>
        public void RegisterWeakEvent(INotifyPropertyChanged item)
        {
            // Only providers that support weak events are forwarded; others in the group are
            // skipped.
            foreach (var iter in PropertyProviders.OfType<IRegisterWeakEventProvider>())
            {
                iter.RegisterWeakEvent(item);
            }
        }

        /// <summary>
        /// UnRegisters a weak event.
        /// </summary>
        /// <param name="item"></param>
        public void UnRegisterWeakEvent(INotifyPropertyChanged item)
        {
            foreach (var iter in PropertyProviders.OfType<IRegisterWeakEventProvider>())
            {
                iter.UnRegisterWeakEvent(item);
            }
        }

        #endregion
    }
}
