/*
 * Writes a float as 4 bytes of binary data, using a buffer reused across calls.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryFloatWriter : IXmlWriter
	{
		private byte[] _buffer = new byte[4];
		
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			FastBitConverter.GetBytes((float)item, _buffer, 0);
			writer.WriteBinaryData(_buffer, xmlWriter, false);
		}
	} // BinaryFloatWriter
}
