/*
 * Collects the serialized form of one object for an IWriter, as inline values in an ordered (name,
 * value) list, references to writer resources and optional string attributes. Add routes each
 * value by kind: value types are stored inline after EnsureSerializable, while reference types,
 * dictionaries and enumerables become resource references. Nested collections get their own child
 * SerializationData, which is filled by a registered serializator or the generic one and then
 * registered as a resource. PrepareSerialization is meant to run after the list elements have been
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.XML
{
	public class SerializationData : ISerializationData
	{
		/// <summary>
		/// Each entry pairs a writer resource index with the property name it belongs to.
		/// </summary>
		private List<ResourceReference> _resourceData;
		/// <summary>
		/// Kept in insertion order, and names may be null, as for list and dictionary elements.
		/// </summary>
		private List<Tuple<string, object>> _data;
		/// <summary>
		/// Stays null until an attribute is needed, so objects without attributes allocate no
		/// dictionary.
		/// </summary>
		private Dictionary<string, string> _attributes;
		private IWriter _writer;
		private string _itemTypeName;
		private object _serializedItem;

		/// <summary>
		/// The capacity arguments only presize the lists; writer and item must not be null.
		/// </summary>
		public SerializationData(IWriter writer, object item, Type itemType = null, int dataCount = 0, int resourcesCount = 0, int attributesCount = 0)
		{
			ValidationHelper.ValidateNonNullArgument(writer, "writer");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			_serializedItem = item;
			// An explicit itemType takes priority over the runtime type, so a collection can be
			// recorded under the type chosen by its caller.
			_itemTypeName = (itemType != null) ? itemType.ToString() : item.GetType().ToString();
			_writer = writer;

			_data = new List<Tuple<string, object>>(dataCount);
			_resourceData = new List<ResourceReference>(resourcesCount);
			if (attributesCount > 0)
			{
				_attributes = new Dictionary<string, string>(attributesCount);
			}
		}

		public object SerializedItem => _serializedItem;
		public string ItemTypeName => _itemTypeName;
		public IWriter Writer => _writer;
		public IEnumerable<Tuple<string, object>> Data => _data;
		public IEnumerable<ResourceReference> ResourceData => _resourceData;
		/// <summary>
		/// Unlike Attributes, this check never creates the dictionary.
		/// </summary>
		public bool HasAttributes => _attributes != null && _attributes.Count > 0;
		public Dictionary<string, string> Attributes
		{
			get
			{
				if (_attributes == null)
				{
					_attributes = new Dictionary<string, string>();
				}
				return _attributes;
			}
		}

		public int DataCount => _data.Count;
		public int ResourceCount => _resourceData.Count;

		/// <summary>
		/// Packs the value resource indexes of list elements into one binary property. The flag
		/// ends true only when at least one ListElement is met and none before the loop stops has a
		/// negative index, because the first negative index clears the flag and breaks. Entries
		/// that are not ListElement do not affect it.
		/// </summary>
		public void PrepareSerialization()
		{
			bool areAllListElement = false;
			foreach (var dataPair in _data)
			{
				if (dataPair.Item2 is ListElement)
				{
					if ((dataPair.Item2 as ListElement).ValueResourceIndex >= 0)
					{
						areAllListElement = true;
					}
					else
					{
						areAllListElement = false;
						break;
					}
				}
			}

			if (areAllListElement)
			{
				// All data is stored inside separated list element
				// We can extract them as binary array
				List<int> listElementIndexes = new List<int>();
				foreach (var dataPair in _data)
				{
					if (dataPair.Item2 is ListElement)
					{
						listElementIndexes.Add((dataPair.Item2 as ListElement).ValueResourceIndex);
					}
				}

				// Walking backwards keeps the positions still to be visited valid after each
				// RemoveAt. Entries that are not list elements stay in place.
				for (int i = _data.Count - 1; i >= 0; --i)
				{
					if (_data[i].Item2 is ListElement)
					{
						_data.RemoveAt(i);
					}
				}

				const string propertyName = "ListElementResourceIndexes";
				// Each int is written with FastBitConverter at a width of 4 bytes, so elements
				// with indexes 5, 7 and 9 become one array of three 4-byte values, in list order.
				byte[] indexes = BinaryArraySerializator<int>.CreateByteArray(listElementIndexes, listElementIndexes.Count, (i, buffer, offset) => { FastBitConverter.GetBytes(i, buffer, offset); }, 4);

				_data.Add(Tuple.Create(propertyName, (object)indexes));
			}
		}

		public void AddListElement(ListElement listElement)
		{
			_data.Add(Tuple.Create<string, object>(null, listElement));
		}

		/// <summary>
		/// A null value adds nothing. When no type is given, Helper.GetSerializationType decides
		/// between the inline path and the reference path.
		/// </summary>
		public void Add(object data, string propertyName = null, SerializationType serializationType = SerializationType.Unknown)
		{
			if (data == null)
			{
				return;
			}

			// This name matches the property written by PrepareSerialization, so its byte array is
			// stored as given and not wrapped or converted.
			if (propertyName == "ListElementResourceIndexes")
			{
				// We add list element resource indexes already as binary array
				// We must not convert it to string
				_data.Add(Tuple.Create<string, object>(propertyName, data));
				return;
			}

			if (serializationType == SerializationType.Unknown)
			{
				serializationType = Helper.GetSerializationType(data);
			}

			if (serializationType == SerializationType.ValueType)
			{
				AddStruct(data, propertyName);
				return;
			}

			// Reference type
			// Check if I have an serializer for the type
			if (IsSerializationDefined(Writer, data))
			{
				// This check comes before the collection checks. Without it a string, which is
				// IEnumerable, or a collection with a registered serializator would go through
				// DoAddArray instead.
				AddReferenceType(data, propertyName);
			}
			else if (data is IDictionary)
			{
				// IDictionary is tested before IEnumerable because dictionaries are enumerable
				// too.
				DoAddDictionary(data as IDictionary, propertyName, false);
			}
			else if (data is IEnumerable)
			{
				DoAddArray(data as IEnumerable, propertyName, false);
			}
			else
			{
				AddReferenceType(data, propertyName);
			}
		}

		public void AddValueType<T>(T data, string propertyName = null) where T : struct
		{
			AddStruct<T>(data, propertyName);
		}

		public void AddReferenceType<T>(T data, string propertyName = null) where T : class
		{
			if (data == null)
			{
				return;
			}

			// The writer returns the index that the resource reference stores.
			int resourceIndex = Writer.AddResourceValue(data);
			_resourceData.Add(new ResourceReference(resourceIndex, propertyName));
		}

		public void AddArray<T>(IEnumerable<T> array, string propertyName = null, bool readOnlyValueAccess = false, SerializationType itemSerializationType = SerializationType.Unknown)
		{
			DoAddArray(array, propertyName, readOnlyValueAccess, itemSerializationType);
		}

		/// <summary>
		/// An empty collection is skipped only when readOnlyValueAccess is set. A dictionary the
		/// writer already knows is referenced again and not serialized a second time.
		/// </summary>
		public void AddDictionary<K, V>(IDictionary<K, V> dictionary, string propertyName = null, bool readOnlyValueAccess = false, SerializationType keySerializationType = SerializationType.Unknown, SerializationType valueSerializationType = SerializationType.Unknown)
		{
			if (dictionary == null)
			{
				return;
			}
			int count = dictionary.Count;
			if (readOnlyValueAccess && count == 0)
			{
				return;
			}

			int resourceIndex = Writer.FindResourceIndex(dictionary);
			if (resourceIndex >= 0)
			{
				_resourceData.Add(new ResourceReference(resourceIndex, propertyName));
				return;
			}

			Type dictionaryType = dictionary.GetType();
			// The child gets room for count data entries, no resources and 2 attributes.
			SerializationData serializedData = new SerializationData(Writer, dictionary, dictionaryType, count, 0, 2);

			ISerializator serializer;
			// The lookup uses the exact runtime type, so a serializator registered for a base type
			// or interface is not found here and the generic DictionarySerializator is used.
			if (Writer.Serializators.TryGetValue(dictionaryType, out serializer))
			{
				serializer.Serialize(dictionary, serializedData);
			}
			else
			{
				DictionarySerializator.Serialize(dictionary, serializedData, readOnlyValueAccess, keySerializationType, valueSerializationType);
			}

			// The child SerializationData itself is registered as the writer resource.
			AddReferenceType(serializedData, propertyName);
		}

		public void AddDictionaryElement(DictionaryElement dictionaryElement)
		{
			_data.Add(new Tuple<string, object>(null, dictionaryElement));
		}

		public void AddBinary(byte[] data, string propertyName)
		{
			_data.Add(Tuple.Create(propertyName, (object)data));
		}

		/// <summary>
		/// Equality and hashing delegate to the wrapped item, so a wrapper compares equal to
		/// another wrapper of an equal item or to the item itself.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is SerializationData)
			{
				return _serializedItem.Equals((obj as SerializationData).SerializedItem);
			}
			return _serializedItem.Equals(obj);
		}

		public override int GetHashCode()
		{
			return _serializedItem.GetHashCode();
		}

		/// <summary>
		/// Non-generic form of AddDictionary used by Add, with both key and value types left
		/// Unknown.
		/// </summary>
		protected void DoAddDictionary(IDictionary dictionary, string propertyName, bool readOnlyValueAccess)
		{
			if (dictionary == null)
			{
				return;
			}
			int count = dictionary.Count;
			if (readOnlyValueAccess && count == 0)
			{
				return;
			}

			int resourceIndex = Writer.FindResourceIndex(dictionary);
			if (resourceIndex >= 0)
			{
				_resourceData.Add(new ResourceReference(resourceIndex, propertyName));
				return;
			}

			Type dictionaryType = dictionary.GetType();
			SerializationData serializedData = new SerializationData(Writer, dictionary, dictionaryType, count, 0, 2);

			// Check if I have an serializer for the type
			ISerializator serializer;
			if (Writer.Serializators.TryGetValue(dictionaryType, out serializer))
			{
				serializer.Serialize(dictionary, serializedData);
			}
			else
			{
				DictionarySerializator.Serialize(dictionary, serializedData, readOnlyValueAccess, SerializationType.Unknown, SerializationType.Unknown);
			}

			AddReferenceType(serializedData, propertyName);
		}

		protected void DoAddArray(IEnumerable array, string propertyName, bool readOnlyValueAccess, SerializationType itemSerializationType = SerializationType.Unknown)
		{
			if (array == null)
			{
				return;
			}
			// The count comes from a helper because a plain IEnumerable has no Count property.
			int count = LorsaRa.Common.Collections.Helper.Count(array);
			if (readOnlyValueAccess && count == 0)
			{
				return;
			}

			int resourceIndex = Writer.FindResourceIndex(array);
			if (resourceIndex >= 0)
			{
				_resourceData.Add(new ResourceReference(resourceIndex, propertyName));
				return;
			}

			Type arrayType = array.GetType();
			SerializationData serializedData = new SerializationData(Writer, array, arrayType, count, 0, 2);

			ISerializator serializer;
			if (Writer.Serializators.TryGetValue(arrayType, out serializer))
			{
				serializer.Serialize(array, serializedData);
			}
			else
			{
				ArraySerializator.Serialize(array, serializedData, readOnlyValueAccess, itemSerializationType);
			}

			AddReferenceType(serializedData, propertyName);
		}

		protected void AddStruct<T>(T data, string propertyName)
		{
			_data.Add(Tuple.Create<string, object>(propertyName, EnsureSerializable(data, Writer)));
		}

		/// <summary>
		/// True for ISerializable objects, strings, and types with an exact-type serializator or
		/// XML writer registered on the writer.
		/// </summary>
		private bool IsSerializationDefined(IWriter writer, object item)
		{
			if (item is ISerializable || item is string)
			{
				return true;
			}

			Type itemType = item.GetType();
			if (writer.Serializators.ContainsKey(itemType))
			{
				return true;
			}

			if (writer.XmlWriters.ContainsKey(itemType))
			{
				return true;
			}

			return false;

		}

		/// <summary>
		/// Checks run in order: a type with an XML writer is returned unchanged, then an exact-type
		/// serializator fills a new wrapper, then ISerializable fills one itself. Anything else,
		/// such as a primitive, is returned as is.
		/// </summary>
		internal static object EnsureSerializable(object serializedItem, IWriter writer)
		{
			if (serializedItem == null)
			{
				return null;
			}

			Type itemType = serializedItem.GetType();
			if (writer.XmlWriters.ContainsKey(itemType))
			{
				return serializedItem;
			}

			ISerializator serializer;
			if (writer.Serializators.TryGetValue(serializedItem.GetType(), out serializer))
			{
				SerializationData serializedData = new SerializationData(writer, serializedItem, itemType);
				serializer.Serialize(serializedItem, serializedData);
				return serializedData;
			}

			if (serializedItem is ISerializable)
			{
				// A null itemType makes the wrapper record the item's runtime type name.
				SerializationData serializedData = new SerializationData(writer, serializedItem, null);
				(serializedItem as ISerializable).Serialize(serializedData);
				return serializedData;
			}

			return serializedItem;
		}
	}
}
