/*
 * Writes a byte array as binary data through the writer; any item that is not a byte[] is passed
 * on as null.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class ByteArrayWriter : IXmlWriter
	{
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			WriteXML(item as byte[], writer, xmlWriter);
		}

		
		public static void WriteXML(byte[] bytes, IWriter writer, XmlWriter xmlWriter)
		{
			writer.WriteBinaryData(bytes, xmlWriter, true);
		}
		
	} // ByteArrayWriter
}
