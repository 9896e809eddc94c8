using System.ComponentModel;

namespace LorsaRa.Common
{
    /// <summary>
    /// Compares two items according to the specified property.
    /// </summary>
    public delegate int PropertyComparison<T>(T item1, T item2, PropertyDescriptor property);

    /// <summary>
    /// Tests an item according to the specified property and key.
    /// </summary>
    public delegate bool PropertyPredicate<T>(T item, PropertyDescriptor property, object key);
}
