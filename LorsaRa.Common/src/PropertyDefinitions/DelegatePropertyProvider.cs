using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an <see cref="IPropertyProvider"/> based on delegates.
    /// </summary>
    public class DelegatePropertyProvider : PropertyProvider
    {
        private Func<object, bool> _isValidItem;
        private Func<object, IEnumerable<IProperty>> _itemProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegatePropertyProvider"/> class.
        /// </summary>
        /// <param name="itemProperties">The callback to get the properties of an object. Cannot be <see langword="null"/>.</param>
        /// <param name="isValidItem">The callback to determine whether an object is valid for this provider. Can be <see langword="null"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="itemProperties"/> is <see langword="null"/>.</exception>
        public DelegatePropertyProvider(Func<object, IEnumerable<IProperty>> itemProperties, Func<object, bool> isValidItem = null)
        {
            ValidationHelper.ValidateNonNullArgument(itemProperties, "itemProperties");

            _isValidItem = isValidItem;
            _itemProperties = itemProperties;
        }

        /// <summary>
        /// Gets the callback to determine whether an object is valid for this provider.
        /// </summary>
        public Func<object, bool> IsValidItem
        {
            get { return _isValidItem; }
        }

        /// <summary>
        /// Gets the callback to get the properties of an object.
        /// </summary>
        public Func<object, IEnumerable<IProperty>> ItemProperties
        {
            get { return _itemProperties; }
        }

        /// <summary>
        /// Determines whether an object is valid for this property provider.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true" /> if the <see cref="IsValidItem"/> callback returns <see langword="true"/>; otherwise <see langword="false" />.</returns>
        protected override bool DoIsValid(object item)
        {
            // With no callback, every item is valid.
            return (IsValidItem == null || IsValidItem(item));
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
            // All properties from the callback are added as they are, with no check for
            // duplicates.
            properties.Add(ItemProperties(item));
        }
    }
}
