using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for reader that can deserialize stored data either from XML or Binary formats.
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// Gets the culture used to serialize culture dependent information.
        /// </summary>
        CultureInfo Culture { get; }
        /// <summary>
        /// Parsers keyed by name for XML elements.
        /// </summary>
        Dictionary<string, IXmlParser> XmlParsers { get; }
        /// <summary>
        /// Activators keyed by type name that build objects from data.
        /// </summary>
        Dictionary<string, IObjectActivator> Activators { get; }
        /// <summary>
        /// Version of the stored data.
        /// </summary>
        int Version { get; }
        /// <summary>
        /// Binary blocks that items refer to.
        /// </summary>
        List<byte[]> BinaryData { get; set; }
        /// <summary>
        /// Oldest data version this reader accepts.
        /// </summary>
        int MinimalSupportedVersion { get; set; }
        /// <summary>
        /// Actions run on the reader to set it up.
        /// </summary>
        List<Action<IReader>> Initializators { get; }
        /// <summary>
        /// Exceptions collected while reading, so reading can continue after an error.
        /// </summary>
        List<Exception> Exceptions { get; }
        /// <summary>
        /// Reads a deserialization data from a text or xml stream.
        /// </summary>
        /// <param name="reader">Interface for reading from a text-based stream containing the needed data.</param>
        void Read(XmlTextReader reader);
        /// <summary>
        /// Deserializes list of objects.
        /// </summary>
        object[] Deserialize();
        /// <summary>
        /// Removes all deserialized data.
        /// </summary>
        void Clear();
        /// <summary>
        /// Tries to get object from list of deserialized objects.
        /// </summary>
        /// <param name="id">Id of the resource.</param>
        /// <param name="value">Output object.</param>
        /// <returns>True if deserialization succeeded.</returns>
        bool GetResourceValue(int id, out object value);
        /// <summary>
        /// Reads one value from XML; activate chooses whether the object is activated; returns
        /// false on failure.
        /// </summary>
        bool DeserializeXmlValue(XmlReader reader, bool activate, out object value);
    }
}
