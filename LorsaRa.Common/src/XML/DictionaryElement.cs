/*
 * Holds one parsed dictionary entry, whose key and value are each either a resource index or an
 * inline object.
 */
using System.Xml;

namespace LorsaRa.Common.XML
{
	public class DictionaryElement
	{
		public int KeyResourceIndex{get; set;}
		public object Key{get; set;}
		
		public int ValueResourceIndex{get; set;}
		public object Value{get; set;}
		
		public class Parser : IXmlParser
		{
			public object ParseXml(IReader reader, XmlReader xmlReader)
			{
				var element = new DictionaryElement();
				
				string attribute = xmlReader.GetAttribute("KeyResourceIndex");
				// A missing index attribute is stored as -1, which DictionaryActivator treats as
				// an inline key or value.
				if(attribute != null)
				{
					element.KeyResourceIndex = int.Parse(attribute);
				}
				else
					element.KeyResourceIndex = -1;
				
				attribute = xmlReader.GetAttribute("ValueResourceIndex");
				if(attribute != null)
				{
					element.ValueResourceIndex = int.Parse(attribute);
				}
				else
					element.ValueResourceIndex = -1;
				
				int depth = xmlReader.Depth;
				// Reads child nodes until the reader returns to this element's depth. Only Value
				// children are used, and their PropertyName decides whether the result becomes the
				// key or the value.
				while(xmlReader.Read() && depth < xmlReader.Depth)
				{
					if(xmlReader.NodeType != XmlNodeType.EndElement)
					{
						switch(xmlReader.Name)
						{
						case "Value":
							{
								var name = xmlReader.GetAttribute("PropertyName");
								object obj = null;
								if(reader.DeserializeXmlValue(xmlReader, true, out obj))
								{
									if(name == "Value")
										element.Value = obj;
									else if(name == "Key")
										element.Key = obj;
								}
							}
							break;
						}
					}
				}
				
				return element;
			}
		}
	}
}
