/*
 * Reads an 8-byte binary value into a buffer reused across calls and converts it to a double.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryDoubleParser : IXmlParser
	{
		private byte[] _buffer = new byte[8];
		
		public object ParseXml (IReader reader, XmlReader xmlReader)
		{
			ByteArrayParser.ParseXmlBytes(reader, xmlReader, _buffer, 8);
			return BitConverter.ToDouble(_buffer, 0);
		}
	}
}
