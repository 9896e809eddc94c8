using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for object that serializes qualities to XML format or to strings.
    /// </summary>
    public interface IWriter
    {
        /// <summary>
        /// Gets the culture used to serialize culture dependent information.
        /// </summary>
        CultureInfo Culture { get; }
        /// <summary>
        /// XML writers keyed by the type they write.
        /// </summary>
        IDictionary<Type, IXmlWriter> XmlWriters { get; }
        /// <summary>
        /// Serializators keyed by the type they handle.
        /// </summary>
        IDictionary<Type, ISerializator> Serializators { get; }
        /// <summary>
        /// Comparisons by type used to tell whether two resources are equal.
        /// </summary>
        Dictionary<Type, EqualityComparison<object>> EqualityComparers { get; }
        /// <summary>
        /// Stream that holds binary data written apart from the XML.
        /// </summary>
        Stream BinaryDataStream { get; set; }
        /// <summary>
        /// Adds an item to the data to be written.
        /// </summary>
        void Serialize<T>(T item, SerializationType serializationType);
        /// <summary>
        /// Writes one property value as XML.
        /// </summary>
        void SerializePropertyValue(object value, XmlWriter xmlWriter, string propertyName);
        /// <summary>
        /// Adds a resource and returns its index, which references to it use.
        /// </summary>
        int AddResourceValue(object resource);
        /// <summary>
        /// Gets the index of the specified resource.
        /// </summary>
        int FindResourceIndex(object resource);
        /// <summary>
        /// Writes serialized data to output stream and clears the object.
        /// </summary>
        void Write(XmlTextWriter writer);
        /// <summary>
        /// Clears data cache.
        /// </summary>
        void Clear();
        /// <summary>
        /// Writes bytes; addCountAttribute also writes their count as an attribute.
        /// </summary>
        void WriteBinaryData(byte[] data, XmlWriter xmlWriter, bool addCountAttribute);
        /// <summary>
        /// Empties the binary data stream.
        /// </summary>
        void ClearBinaryDataStreamContent();
    }
}
