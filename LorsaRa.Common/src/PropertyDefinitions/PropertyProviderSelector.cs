using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Property provider that selects a specific property provider to list properties of items from.
  /// </summary>
    public class PropertyProviderSelector
      : PropertyProvider
    {
        /// <summary>
        /// Default instance of this.
      /// </summary>
        public static readonly PropertyProviderSelector Instance = new PropertyProviderSelector();

        // properties ///////////////////////////////////////////////////

        private IPropertyProvider _defaultProvider;

        /// <summary>
        /// Provider to use by default when no custom provider is available.
      /// </summary>
        public IPropertyProvider DefaultProvider
        {
            // Null by default on the shared instance, in which case items without their own
            // provider list no properties.
            get { return _defaultProvider; }
            set { _defaultProvider = value; }
        }

        // methods //////////////////////////////////////////////////////

        /// <summary>
        /// Select the property provider to use for a specified item.
      /// </summary>
        /// <param name="item">Item that will be checked for available propreties.</param>
        /// <returns>Specific property provider.</returns>
        public IPropertyProvider SelectProvider(object item)
        {
            // A null item is rejected before any selection logic runs.
            ValidationHelper.ValidateNonNullArgument(item,
                                                     "item");
            return DoSelectProvider(item);
        }

        protected virtual IPropertyProvider DoSelectProvider(object item)
        {
            // An item's own provider takes precedence over the default.
            return (item is IHavePropertyProvider) ? ((IHavePropertyProvider)item).PropertyProvider : DefaultProvider;
        }

        protected override bool DoIsValid(object item)
        {
            // Every item counts as valid; whether properties exist is left to the selected
            // provider.
            return true;
        }

        protected override void DoPropertiesOf(object item, List<IProperty> properties)
        {
            IPropertyProvider provider = SelectProvider(item);
            // With no provider found, the list stays empty instead of throwing.
            if (provider != null)
                properties.AddRange(provider.PropertiesOf(item));
        }
    }

    /// <summary>
    /// Property provider that selects a specific property provider to list properties of items from, by using a
    /// mapping from types to property providers.
  /// </summary>
    public class PropertyProviderSelectorFromType
      : PropertyProviderSelector
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="PropertyProviderSelectorFromType"/>.
        /// </summary>
        public PropertyProviderSelectorFromType()
        {
            // Starts empty, so selection falls back to the base rules until entries are added.
            ItemTypeToProvider = new Dictionary<Type, IPropertyProvider>();
        }

        // properties ///////////////////////////////////////////////////

        private IDictionary<Type,
                            IPropertyProvider> _itemTypeToProvider;

        /// <summary>
        /// Provider for each item type.
      /// </summary>
        public IDictionary<Type, IPropertyProvider> ItemTypeToProvider
        {
            get { return _itemTypeToProvider; }
            private set { _itemTypeToProvider = value; }
        }

        /// <summary>
        /// Default instance of this.
      /// </summary>
        public static new readonly PropertyProviderSelectorFromType Instance = new PropertyProviderSelectorFromType()
                                                                                 {
                                                                                         DefaultProvider = PropertyFromDescriptorProvider.Instance
                                                                                 };

        // methods //////////////////////////////////////////////////////

        protected override IPropertyProvider DoSelectProvider(object item)
        {
            // Runtime type is used, not the declared type, so a derived object can match its own
            // entry first.
            Type itemType = item.GetType();
            IEnumerable<Type> itemTypes = TypeHelper.Types(itemType,
                                                           true,
                                                           true,
                                                           true);
            IDictionary<Type,
                        IPropertyProvider> map = ItemTypeToProvider;
            IPropertyProvider provider = null;
            // The first type in the list's order with a mapping wins; Any stops there, leaving
            // provider set by that lookup.
            bool found = itemTypes.Any(t => map.TryGetValue(t,
                                                            out provider));
            if (!found)
                provider = base.DoSelectProvider(item);
            return provider;
        }
    }

    /// <summary>
    /// Property provider that selects a specific property provider to list properties of items from, by using a
    /// delegate.
  /// </summary>
    public class DelegatePropertyProviderSelector
      : PropertyProviderSelector
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="DelegatePropertyProviderSelector"/>.
        /// </summary>
        /// <param name="selector">Delegate to select the property provider to list properties of items from.</param>
        /// <exception cref="System.ArgumentNullException">Argument <paramref name="selector"/> is null.</exception>
        public DelegatePropertyProviderSelector(Func<object, IPropertyProvider> selector)
        {
            // Rejects null so Selector can be called without a check.
            ValidationHelper.ValidateNonNullArgument(selector,
                                                     "selector");
            Selector = selector;
        }

        // properties ///////////////////////////////////////////////////

        private Func<object, IPropertyProvider> _selector;

        /// <summary>
        /// Delegate to select the property provider to list properties of items from.
      /// </summary>
        public Func<object, IPropertyProvider> Selector
        {
            get { return _selector; }
            private set { _selector = value; }
        }

        // methods //////////////////////////////////////////////////////

        protected override IPropertyProvider DoSelectProvider(object item)
        {
            IPropertyProvider provider = Selector(item);
            // A null answer from the delegate means no choice, so the base rules decide.
            if (provider == null)
                provider = base.DoSelectProvider(item);
            return provider;
        }
    }
}
