/*
 * Reads a 2-byte binary value into a buffer reused across calls and converts it to a short.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class BinaryShortParser : IXmlParser
	{
		private byte[] _buffer = new byte[2];

		public object ParseXml (IReader reader, XmlReader xmlReader)
		{
			ByteArrayParser.ParseXmlBytes(reader, xmlReader, _buffer, 2);
			return BitConverter.ToInt16(_buffer, 0);
		}
	}
}
