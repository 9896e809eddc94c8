/*
 * Reads bytes for an XML element from one of two places. If the element names one of the reader's
 * separately stored binary blocks by BinaryDataIndex, that block is used; otherwise the bytes come
 * from the element's inline Base64 content.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class ByteArrayParser : IXmlParser
	{
		public static byte[] ParseXmlBytes(IReader reader, XmlReader xmlReader)
		{
			int binaryDataIndex;
			if(reader.BinaryData != null && int.TryParse(xmlReader.GetAttribute("BinaryDataIndex"), out binaryDataIndex))
			{
				return reader.BinaryData[binaryDataIndex];
			}
			
			// Inline data needs a Count attribute; int.Parse throws when it is missing or not a
			// number.
			int byteCount = int.Parse(xmlReader.GetAttribute("Count"));
			
			byte[] retValue = new byte[byteCount];
			xmlReader.ReadElementContentAsBase64(retValue, 0, byteCount);
			
			return retValue;
		}
		
		public static void ParseXmlBytes(IReader reader, XmlReader xmlReader, byte[] buffer, int count)
		{
			int binaryDataIndex;
			if(reader.BinaryData != null && int.TryParse(xmlReader.GetAttribute("BinaryDataIndex"), out binaryDataIndex))
			{
				var tmp = reader.BinaryData[binaryDataIndex];
				// A stored block shorter than count fills only its own length of the buffer.
				Buffer.BlockCopy(tmp, 0, buffer, 0, Math.Min(tmp.Length, count));
				return;
			}
						
			xmlReader.ReadElementContentAsBase64(buffer, 0, count);
		}
		
		//- IXmlParser ------------------------------------------------------------
		
		public object ParseXml (IReader reader, XmlReader xmlReader)
		{
			return ParseXmlBytes(reader, xmlReader);
		}
	}
}
