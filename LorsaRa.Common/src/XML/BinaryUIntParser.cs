/*
 * Reads a 4-byte binary value into a buffer reused across calls and converts it to a uint.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryUIntParser : IXmlParser
	{
		private byte[] _buffer = new byte[4];

		public object ParseXml (IReader reader, XmlReader xmlReader)
		{
			ByteArrayParser.ParseXmlBytes(reader, xmlReader, _buffer, 4);
			return BitConverter.ToUInt32(_buffer, 0);
		}
	}
}
