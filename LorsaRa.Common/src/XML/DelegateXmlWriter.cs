/*
 * Writes an item to XML by casting it to T and passing it, with both writers, to a delegate that
 * is checked for null at construction.
 */
using System;
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class DelegateXmlWriter<T> : IXmlWriter
	{
		private Action<T, IWriter, XmlWriter> _writingFunction;
		
		public DelegateXmlWriter (Action<T, IWriter, XmlWriter> writingFunction)
		{
			ValidationHelper.ValidateNonNullArgument(writingFunction, nameof(writingFunction));
			
			_writingFunction = writingFunction;
		}
		
		
		//- IXmlWriter ----------------------------------------------------------
		
		public void WriteXML(object item, IWriter writer, XmlWriter xmlWriter)
		{
			_writingFunction((T)item, writer, xmlWriter);
		}
	} // DelegateXmlWriter
}
