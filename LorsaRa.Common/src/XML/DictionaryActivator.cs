/*
 * Deserializes an IDictionary<K,V> in two steps. CreateObject builds an empty dictionary sized by
 * CollectionCount, and FillProperties then adds the parsed dictionary elements, resolving keys and
 * values that were stored as resources.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
	public class DictionaryActivator<K, V> : IObjectActivator
	{
		private Func<int, IDictionary<K, V>> _createDictionaryDelegate;
		private Func<int, IDictionary<K, V>> _createSimpleContainer;
		
		public DictionaryActivator(Func<int, IDictionary<K, V>> createDictionaryDelegate, Func<int, IDictionary<K, V>> createSimpleContainer = null)
		{
			ValidationHelper.ValidateNonNullArgument(createDictionaryDelegate, nameof(createDictionaryDelegate));
			
			_createDictionaryDelegate = createDictionaryDelegate;

			// Without a separate simple-container factory, read-only value access uses the main
			// factory too.
			if(createSimpleContainer == null)
			{
				_createSimpleContainer = _createDictionaryDelegate;
			}
			else
			{
				_createSimpleContainer = createSimpleContainer;
			}
		}
		
		//- IObjectActivator ----------------------------------------------------
		
		public bool CanFillProperties
		{
			get{return true;}
		}
		
		public object CreateObject(IDeserializationData data)
		{
			if(data.IsReadOnlyValueAccess)
			{
				return _createSimpleContainer(data.CollectionCount);
			}
			else
			{
				return _createDictionaryDelegate(data.CollectionCount);
			}
		}
		
		public void FillProperties(IDeserializationData data, object item)
		{
			if(data.DictionaryElements != null)
			{
			    var dictionary = item as IDictionary<K, V>;
			    
				foreach(var element in data.DictionaryElements)
				{
					V value;
					// A negative index means the value is inline in the element. An entry whose
					// value or key resource can't be read is dropped entirely, and the value is
					// resolved first.
					if(element.ValueResourceIndex >= 0)
					{
						object obj = null;
						if(!data.Reader.GetResourceValue(element.ValueResourceIndex, out obj))
						{
							continue;
						}
						
						value = (V)obj;
					}
					else
					{
						value = (V)element.Value;
					}
					
					K key;
					if(element.KeyResourceIndex >= 0)
					{
						object obj = null;
						if(!data.Reader.GetResourceValue(element.KeyResourceIndex, out obj))
						{
							continue;
						}
						
						key = (K)obj;
					}
					else
					{
						key = (K)element.Key;
					}

					// Indexer assignment, so a repeated key keeps the last value.
					dictionary[key] = value;
				}
			}
		}
	}
}
