/*
 * Writes a short as 2 bytes of binary data, using a buffer reused across calls.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryShortWriter : IXmlWriter
	{
		private byte[] _buffer = new byte[2];
		
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			FastBitConverter.GetBytes((short)item, _buffer, 0);
			writer.WriteBinaryData(_buffer, xmlWriter, false);
		}
	} // BinaryShortWriter
}
