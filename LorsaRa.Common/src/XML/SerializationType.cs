/*
 * Lists four distinct serialization modes, and every other member is an alias that shares one of
 * their values.
 */
namespace LorsaRa.Common.XML
{
    public enum SerializationType
    {
        ValueType,
        ReferenceType,
        Unknown,
        /// <summary>
        /// Items written inline through their serializers.
        /// </summary>
        Serializable,
        Value = ValueType,
        Xml = ReferenceType,
        Attribute = ReferenceType,
        Data = ReferenceType,
        Name = ReferenceType,
        Interface = ReferenceType,
        Reference = ReferenceType,
        ResolvableObject = ReferenceType,
        /// <summary>
        /// These aliases equal Unknown, so comparisons cannot tell them apart from it.
        /// </summary>
        Child = Unknown,
        Element = Unknown,
        ElementSerialization = Unknown,
        Property = Unknown,
        String = Unknown
    }
}
