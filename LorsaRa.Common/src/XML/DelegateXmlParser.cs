/*
 * Parses an XML element by handing both readers to a delegate, which must be non-null at
 * construction, and returns whatever that delegate produces.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class DelegateXmlParser : IXmlParser
	{
		private Func<IReader, XmlReader, object> _parseFunction;
		
		public DelegateXmlParser(Func<IReader, XmlReader, object> parseFunction)
		{
			ValidationHelper.ValidateNonNullArgument(parseFunction, nameof(parseFunction));
			
			_parseFunction = parseFunction;
		}
		
		
		//- IXmlParser ----------------------------------------------------------
		
		public object ParseXml(IReader reader, XmlReader xmlReader)
		{
			return _parseFunction(reader, xmlReader);
		}
	}
}
