/*
 * Lists the properties of a given item, offers a check of whether an item is valid, and pairs the
 * NeedDoPropertiesOf event with a matching On method.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an object that provides IPropertyDefinition.
    /// </summary>
    public interface IPropertyProvider : ICloneable
    {
        event EventHandler<EventArgs> NeedDoPropertiesOf;

        bool IsValid(object item);
        IEnumerable<IProperty> PropertiesOf(object item);

        void OnNeedDoPropertiesOf();
    }
}
