using System;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for serialization data container.
    /// </summary>
    public interface ISerializationData
    {
        /// <summary>
        /// Gets the serialized item.
        /// </summary>
        object SerializedItem { get; }
        /// <summary>
        /// Type name written for the item.
        /// </summary>
        string ItemTypeName { get; }
        /// <summary>
        /// Writer that owns this data.
        /// </summary>
        IWriter Writer { get; }
        /// <summary>
        /// Property name and value pairs to be written.
        /// </summary>
        IEnumerable<Tuple<string, object>> Data { get; }
        
        /// <summary>
        /// References to shared resources the writer holds.
        /// </summary>
        IEnumerable<ResourceReference> ResourceData { get; }
        /// <summary>
        /// Optional attributes.
        /// </summary>
        bool HasAttributes { get; }
        /// <summary>
        /// Attributes written on the item's element.
        /// </summary>
        Dictionary<string, string> Attributes { get; }
        /// <summary>
        /// Number of data entries.
        /// </summary>
        int DataCount { get; }
        /// <summary>
        /// Number of resource references.
        /// </summary>
        int ResourceCount { get; }
        /// <summary>
        /// Adds one entry of a dictionary being written.
        /// </summary>
        void AddDictionaryElement(DictionaryElement dictionaryElement);
        /// <summary>
        /// Adds one entry of a list being written.
        /// </summary>
        void AddListElement(ListElement listElement);
        /// <summary>
        /// Adds data to be serialized.
        /// </summary>
        void Add(object data, string propertyName = null, SerializationType serializationType = SerializationType.Unknown);
        /// <summary>
        /// Adds raw bytes under a property name.
        /// </summary>
        void AddBinary(byte[] data, string propertyName);
        /// <summary>
        /// Adds a struct value to be written as a value type.
        /// </summary>
        void AddValueType<T>(T data, string propertyName = null) where T : struct;
        /// <summary>
        /// Adds an object to be written as a reference type.
        /// </summary>
        void AddReferenceType<T>(T data, string propertyName = null) where T : class;
        /// <summary>
        /// Serializes an array of items in the Serialize stream.
        /// </summary>
        void AddArray<T>(IEnumerable<T> array, string propertyName = null, bool readOnlyValueAccess = false, SerializationType itemSerializationType = SerializationType.Unknown);
        /// <summary>
        /// Serializes a dictionary of items in the Serialize stream.
        /// </summary>
        void AddDictionary<K, V>(IDictionary<K, V> dictionary, string propertyName = null, bool readOnlyValueAccess = false, SerializationType keySerializationType = SerializationType.Unknown, SerializationType valueSerializationType = SerializationType.Unknown);
        /// <summary>
        /// Prepares the collected data before it is written.
        /// </summary>
        void PrepareSerialization();
    }
}
