/*
 * Writes an int as 4 bytes of binary data, using a buffer reused across calls.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryIntWriter : IXmlWriter
	{
		private byte[] _buffer = new byte[4];
		
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			FastBitConverter.GetBytes((int)item, _buffer, 0);
			writer.WriteBinaryData(_buffer, xmlWriter, false);
		}
	} // BinaryIntWriter
}
