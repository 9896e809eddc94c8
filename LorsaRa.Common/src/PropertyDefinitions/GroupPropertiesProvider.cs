using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents a <see cref="IPropertyProvider"/>, which has a collection of <see cref="IPropertyProvider"/>.
    /// </summary>
    public class GroupPropertiesProvider : PropertyProvider, IChildren<IPropertyProvider>
    {
        private NotifyChangeList<IPropertyProvider> _propertyProviders;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPropertiesProvider"/> class.
        /// </summary>
        public GroupPropertiesProvider()
        {
            // Change notifications are wired so that added children are subscribed and removed
            // ones unsubscribed.
            _propertyProviders = new NotifyChangeList<IPropertyProvider>(false);
            _propertyProviders.CollectionChanged += OnPropertyProvidersChanged;
        }

        /// <summary>
        /// Gets the collection of <see cref="IPropertyProvider"/>.
        /// </summary>
        public IList<IPropertyProvider> PropertyProviders
        {
            get { return _propertyProviders; }
        }

        public IEnumerable<IPropertyProvider> Children
        {
            get { return PropertyProviders; }
        }

        /// <summary>
        /// Clones this instance. This means a copy of this instance is created with the same
        /// state as this instance.
        /// </summary>
        /// <returns>The newly created clone of this instance.</returns>
        public override object Clone()
        {
            var clone = base.Clone() as GroupPropertiesProvider;

            clone._propertyProviders = _propertyProviders.Clone() as NotifyChangeList<IPropertyProvider>;
            // The cloned list needs its own handler bound to the clone, and its existing children
            // must be subscribed to the clone.
            clone._propertyProviders.CollectionChanged += clone.OnPropertyProvidersChanged;

            foreach (IPropertyProvider provider in clone._propertyProviders)
            {
                provider.NeedDoPropertiesOf += clone.OnChildPrividerNeedPropertiesOf;
            }

            return clone;
        }

        /// <summary>
        /// Determines whether an object is valid for this property provider.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true" /> if any of the <see cref="PropertyProviders"/> is valid for the item; otherwise <see langword="false" />.</returns>
        protected override bool DoIsValid(object item)
        {
            // The group is valid when at least one child is valid; an empty group is never valid.
            return _propertyProviders.Any(p => p.IsValid(item));            
        }

        /// <summary>
        /// Determines properties of an object
        /// </summary>
        /// <param name="item">The object</param>
        /// <param name="properties">
        /// A <see cref="IList{T}"/> of <see cref="IProperty"/>, are the properties of <paramref name="item"/>.
        /// Do not <see langword="null"/>.
        /// </param>
        protected override void DoPropertiesOf(object item, List<IProperty> properties)
        {
            foreach (IPropertyProvider itemProvider in this.PropertyProviders)
            {
                // Children are visited in list order. Properties already present are skipped, so
                // the first provider to add a property wins.
                if (itemProvider.IsValid(item))
                    properties.AddNotContained(itemProvider.PropertiesOf(item));
            }
        }

        /// <summary>
        /// Called when the <see cref="PropertyProviders" /> changed.
        /// </summary>
        /// <param name="sender">The <see cref="PropertyProviders" />.</param>
        /// <param name="e">A <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyProvidersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Providers are subscribed when they are added and unsubscribed when they are removed,
            // so a removed child no longer triggers a rebuild.
            if (e.NewItems != null)
            {
                foreach (IPropertyProvider provider in e.NewItems)
                {
                    provider.NeedDoPropertiesOf += OnChildPrividerNeedPropertiesOf;
                }
            }
            if (e.OldItems != null)
            {
                foreach (IPropertyProvider provider in e.OldItems)
                {
                    provider.NeedDoPropertiesOf -= OnChildPrividerNeedPropertiesOf;
                }
            }
            OnNeedDoPropertiesOf();
        }

        /// <summary>
        /// Called when a <see cref="IPropertyProvider"/>, which is contained in <see cref="PropertyProviders"/>,
        /// determined that it need to new generate the properties of a specific <see cref="object"/>.
        /// </summary>
        private void OnChildPrividerNeedPropertiesOf(object sender, EventArgs e)
        {
            // A change in any child invalidates the combined result of the whole group.
            OnNeedDoPropertiesOf();
        }
    }
}
