/*
 * Parses a value of the enum type given at construction from the XML node following the reader's
 * current position.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
    public class EnumXMLParser : IXmlParser
    {
        private Type _type;

        public EnumXMLParser(Type type)
        {
            _type = type;
        }

        public object ParseXml(IReader reader, XmlReader xmlReader)
        {
            // Enum.Parse throws if the text matches no member.
            xmlReader.Read();
            return Enum.Parse(_type, xmlReader.Value);
        }

    }


}
