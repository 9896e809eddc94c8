/*
 * Writes a long as 8 bytes of binary data, using a buffer reused across calls.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryLongWriter : IXmlWriter
	{
		private byte[] _buffer = new byte[8];
		
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			FastBitConverter.GetBytes((long)item, _buffer, 0);
			writer.WriteBinaryData(_buffer, xmlWriter, false);
		}
	} // BinaryLongWriter
}
