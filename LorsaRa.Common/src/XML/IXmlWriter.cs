using System.Xml;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Interface for object that can serialize qualities to XML format.
    /// </summary>
    public interface IXmlWriter
    {
        /// <summary>
        /// Serializes a structured type.
        /// </summary>
        /// <param name="item">Object to write.</param>
        /// <param name="writer">Parent writer.</param>
        /// <param name="xmlWriter">Stream to write the data to.</param>
        void WriteXML(object item, IWriter writer, XmlWriter xmlWriter);
    }
}
