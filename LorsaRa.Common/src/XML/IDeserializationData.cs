using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for deserialization data container.
    /// </summary>
    public interface IDeserializationData
    {
        /// <summary>
        /// Gets the deserialized type name.
        /// For generic type a composed name or full name is used.
        /// </summary>
        string ItemTypeName { get; }
        
        /// <summary>
        /// Reader that produced this data.
        /// </summary>
        IReader Reader { get; }
        
        /// <summary>
        /// Elements read for a list item.
        /// </summary>
        IList<ListElement> ListElements { get; }
        
        /// <summary>
        /// Elements read for a dictionary item.
        /// </summary>
        IList<DictionaryElement> DictionaryElements { get; }
        /// <summary>
        /// Number of elements in the collection.
        /// </summary>
        int CollectionCount { get; }
        /// <summary>
        /// True when the collection was written for read-only value access.
        /// </summary>
        bool IsReadOnlyValueAccess { get; }
        /// <summary>
        /// Gets a property value by name.
        /// </summary>
        object GetPropertyValue(string propertyName);
        /// <summary>
        /// Returns false when no value was read for the property.
        /// </summary>
        bool GetPropertyValue(string propertyName, out object value);
        /// <summary>
        /// Returns defaultValue when no value was read for the property.
        /// </summary>
        T GetPropertyValue<T>(string propertyName, T defaultValue = default);
        /// <summary>
        /// Called once deserialization of the item has finished.
        /// </summary>
        void DeserializationCompleted();
    }
}
