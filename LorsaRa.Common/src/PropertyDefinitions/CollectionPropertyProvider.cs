using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents a <see cref="IPropertyProvider"/> for an <see cref="IEnumerable"/> of objects.
    /// </summary>
    public class CollectionPropertyProvider : PropertyProvider
    {
        private IPropertyProvider _collectionItemPropertyProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionPropertyProvider"/> class.
        /// </summary>
        /// <param name="collectionItemPropertyProvider">The <see cref="IPropertyProvider"/> for the items of the target collection.
        /// Cannot be <see langword="null"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="collectionItemPropertyProvider"/> is <see langword="null"/>.</exception>
        public CollectionPropertyProvider(IPropertyProvider collectionItemPropertyProvider)
        {
            // The provider is required because DoPropertiesOf calls it without checking for null.
            ValidationHelper.ValidateNonNullArgument(collectionItemPropertyProvider, "collectionItemPropertyProvider");

            _collectionItemPropertyProvider = collectionItemPropertyProvider;
        }

        /// <summary>
        /// Gets the <see cref="IPropertyProvider"/> for the items of the target collection.
        /// Cannot be <see langword="null"/>.
        /// </summary>
        public IPropertyProvider CollectionItemPropertyProvider
        {
            get { return _collectionItemPropertyProvider; }
        }

        /// <summary>
        /// Clones this instance. This means a copy of this instance is created with the same
        /// state as this instance.
        /// </summary>
        /// <returns>The newly created clone of this instance.</returns>
        public override object Clone()
        {
            var clone = base.Clone() as CollectionPropertyProvider;

            // The item provider is cloned too, so the clone and the original never share it.
            clone._collectionItemPropertyProvider = _collectionItemPropertyProvider.Clone() as IPropertyProvider;

            return clone;
        }

        /// <summary>
        /// Determines whether an object is valid for this property provider.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true" /> if item is a <see cref="IEnumerable"/>; otherwise <see langword="false" />.</returns>
        protected override bool DoIsValid(object item)
        {
            // Any IEnumerable is accepted, including strings.
            return item is IEnumerable;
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
            IEnumerable collection = item as IEnumerable;

            // Properties are taken only from the first element. Items after it are assumed to
            // share the same properties. What an empty collection yields depends on
            // FirstNonGeneric and the item provider.
            if (collection != null)
                properties.Add(CollectionItemPropertyProvider.PropertiesOf(collection.FirstNonGeneric()));
        }
    }
}
