/*
 * Collects what the reader finds for one object being deserialized, for an activator to consume:
 * plain property values, references to shared resources, and list or dictionary elements. Resource
 * references are resolved through the reader only when a property is looked up. After reading,
 * DeserializationCompleted unpacks the packed resource indexes written by ArraySerializator into
 * list elements.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
	public class DeserializationData : IDeserializationData
	{
		private bool _isReadOnlyValueAccess;
		private int _collectionCount;
		/// <summary>
		/// Kept as a list rather than keyed, so a name added twice resolves to its first entry.
		/// </summary>
		private List<ResourceReference> _resourceData;
		private Dictionary<string, object> _data;
		private IReader _xmlReader;
		private string _itemTypeName;
		private List<ListElement> _listElements;
		private List<DictionaryElement> _dictionaryElements;
		
		public DeserializationData(IReader xmlReader, string itemTypeName, int dataCount, int resourceCount)
		{
			ValidationHelper.ValidateNonNullArgument(xmlReader, "xmlReader");
			ValidationHelper.ValidateNonNullOrEmptyArgument(itemTypeName, "itemTypeName");
			
			_itemTypeName = itemTypeName;
			_xmlReader = xmlReader;
			_data = new Dictionary<string, object>(dataCount);
			_resourceData = new List<ResourceReference>(resourceCount);
		}
		
		//- IDeserializationData ------------------------------------------------
		
		public string ItemTypeName
		{
			get{return _itemTypeName;}
		}
		
		public IReader Reader
		{
			get{return _xmlReader;}
		}
		
		
		public IList<ListElement> ListElements
		{
			get{return _listElements;}
		}
		
		public IList<DictionaryElement> DictionaryElements
		{
			get{return _dictionaryElements;}
		}
		
		public bool IsReadOnlyValueAccess
		{
			get{return _isReadOnlyValueAccess;}
			set{_isReadOnlyValueAccess = value;}
		}
		
		public int CollectionCount
		{
			get{return _collectionCount;}
			set{_collectionCount = value;}
		}
		
		
		public void AddResource(int resourceIndex, string propertyName)
		{
			_resourceData.Add(new ResourceReference(resourceIndex, propertyName));
		}
		
		public void AddValue(object value, string propertyName)
		{
			// A repeated property name overwrites the earlier value.
			_data[propertyName] = value;
		}
		
		public void AddListElement(ListElement element)
		{
			if(_listElements == null)
			{
				// Lists are created on first use with CollectionCount as their capacity, so
				// setting the count before adding elements sizes them up front.
				_listElements = new List<ListElement>(CollectionCount);
			}
			
			_listElements.Add(element);
		}
		
		public void AddDictionaryElement(DictionaryElement element)
		{
			if(_dictionaryElements == null)
			{
				_dictionaryElements = new List<DictionaryElement>(CollectionCount);
			}
			
			_dictionaryElements.Add(element);
		}
		
		
		/// <summary>
		/// Plain values win over resource references. A matching reference whose resource can't be
		/// read throws, and an absent name returns null, which looks the same as a stored null.
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
			object value;
			if(_data.TryGetValue(propertyName, out value))
				return value;
			else
			{
				foreach(var data in _resourceData)
				{
					if(string.Equals(data.PropertyName, propertyName))
					{
						if(Reader.GetResourceValue(data.ResourceIndex, out value))
							return value;
						else
							throw new Reader.DeserializationException("Can't read value of property: " + propertyName + ". Owner type : " + _itemTypeName + ".");
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Same lookup, but the result tells absence (false) apart from a stored null.
		/// </summary>
		public bool GetPropertyValue(string propertyName, out object value)
		{
			if(_data.TryGetValue(propertyName, out value))
				return true;
			else
			{
				foreach(var data in _resourceData)
				{
					if(string.Equals(data.PropertyName, propertyName))
					{
						if(Reader.GetResourceValue(data.ResourceIndex, out value))
						{
							return true;
						}
						else
						{
							throw new Reader.DeserializationException("Can't read value of property: " + propertyName + ". Owner type : " + _itemTypeName + ".");
						}
					}
				}
			}
			
			value = null;
			return false;
		}
		
		public T GetPropertyValue<T>(string propertyName, T defaultValue)
		{
			var value = GetPropertyValue(propertyName);
			
			// A null or differently typed value yields defaultValue.
			if(value is T)
				return (T)value;
			else
				return defaultValue;
		}
		
		public void DeserializationCompleted()
		{
			object obj = null;
			// The packed indexes are 4-byte ints appended after any existing list elements: 8
			// bytes holding 5 and -1 add a reference to resource 5 and then a null element. The
			// entry must be a byte[].
			if(_data.TryGetValue("ListElementResourceIndexes", out obj))
			{
				var bytes = obj as byte[];
				
				if(_listElements == null)
				{
					_listElements = new System.Collections.Generic.List<ListElement>(bytes.Length / 4);
				}
				
				for(int i = 0; i < bytes.Length; i+=4)
				{
					int resourceIndex = BitConverter.ToInt32(bytes, i);
					
					if(resourceIndex < 0)
					{
						_listElements.Add(ListElement.NullListElement);
					}
					else
					{
						_listElements.Add(new ListElement(resourceIndex));
					}
				}
				
				// Removed so later property lookups don't see the raw bytes.
				_data.Remove("ListElementResourceIndexes");
			}
		}
	}

}
