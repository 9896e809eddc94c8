using System.Xml;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for parsing XML data to a structured type.
    /// </summary>
    public interface IXmlParser
    {
        /// <summary>
        /// Prepares a structured class instance from XML tag.
        /// </summary>
        /// <param name="reader">Parent reader.</param>
        /// <param name="xmlReader">Stream to read the data from.</param>
        /// <returns>Structured type filled with data.</returns>
        object ParseXml(IReader reader, XmlReader xmlReader);
    }
}
