/*
 * Supplies the activators, parsers and serializers that the XML reader and writer use for lists,
 * key/value pairs and collection-change event arguments. The list activators walk the ListElement
 * entries held by IDeserializationData. A non-negative ValueResourceIndex is resolved through the
 * reader's GetResourceValue, NullListElementIndex yields null, and any other index takes the
 * element's inline Value. IListActivator<T> either builds and fills a list in one step or fills it
 * later in FillProperties, depending on IsReadOnlyValueAccess. The serializers write named
 * properties, and the matching activators read them back under the same names.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.Specialized;
using LorsaRa.Common.Collections;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Common.XML
{
    #region IListActivator<T>

    public class IListActivator<T> : IObjectActivator
    {
        /// <summary>
        /// createListDelegate is required. When createSimpleContainer is null, the list delegate is
        /// used for both paths. Each delegate receives CollectionCount and the data.
        /// </summary>
        public IListActivator(Func<int, IDeserializationData, IList<T>> createListDelegate, Func<int, IDeserializationData, IList<T>> createSimpleContainer = null)
        {
            ValidationHelper.ValidateNonNullArgument(createListDelegate, nameof(createListDelegate));
            _createListDelegate = createListDelegate;
            if (createSimpleContainer == null) _createSimpleContainer = _createListDelegate;
            else _createSimpleContainer = createSimpleContainer;
        }
        public bool CanFillProperties { get { return true; } }
        public object CreateObject(IDeserializationData data)
        {
            // With read-only value access, the list is created and filled here. Otherwise it is
            // returned unfilled, and FillProperties, which tests the same flag, fills it, so only
            // one of the two calls adds items.
            if (data.IsReadOnlyValueAccess)
            {
                var list = _createSimpleContainer(data.CollectionCount, data);
                FillItems(data, ref list);
                return list;
            }
            else return _createListDelegate(data.CollectionCount, data);
        }
        public virtual void FillProperties(IDeserializationData data, object item)
        {
            if (!data.IsReadOnlyValueAccess)
            {
                IList<T> list = item as IList<T>;
                FillItems(data, ref list);
            }
        }

        /// <summary>
        /// Overwrites in place when the index is inside Count or the list is read-only, such as an
        /// array, which cannot Add. Otherwise it pads with default(T) up to the index and then
        /// appends. Example: with Count 2 and index 4, defaults go to slots 2 and 3 and the value
        /// goes to slot 4.
        /// </summary>
        protected static void SetListValue(IList<T> list, int index, object value)
        {
            if (list.Count > index || list.IsReadOnly) list[index] = (T)value;
            else
            {
                if (index > list.Count)
                {
                    var nullValue = default(T);
                    for (int cnt = list.Count; cnt < index; cnt++) list.Add(nullValue);
                }
                list.Add((T)value);
            }
        }

        /// <summary>
        /// Shrinks the list by its last slot, and only when it holds more than index items. Arrays
        /// cannot RemoveAt, so a resized copy replaces the caller's reference through ref. Example:
        /// a pre-sized array of 3 whose item at listIndex 1 fails becomes length 2, and the next
        /// item then goes to slot 1.
        /// </summary>
        private void RemoveOne(ref IList<T> list, int index)
        {
            if(list.Count <= index) // we have nothing to remove
            {
                return;
            }
            if(list is Array)
            {
                var items = list as T[];
                Array.Resize(ref items, list.Count - 1);
                list = items;
            }
            else
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// listIndex advances only when a value is stored. An unresolved resource therefore leaves
        /// no gap; the list is shortened by one instead.
        /// </summary>
        private void FillItems(IDeserializationData data, ref IList<T> list)
        {
            if (data.ListElements == null) return;
            int listIndex = 0;
            for (int cnt = 0; cnt < data.ListElements.Count; cnt++)
            {
                var listElement = data.ListElements[cnt];
                if (listElement.ValueResourceIndex >= 0)
                {
                    object value = null; //we need only reference to the resource, so we dont have to activate it
                    if (data.Reader.GetResourceValue(listElement.ValueResourceIndex, out value))
                    {
                        SetListValue(list, listIndex++, value);
                    }
                    else // we couldnt deserialize value
                    {
                        // listIndex is not incremented here, so the next element fills the slot
                        // this one would have used.
                        RemoveOne(ref list, listIndex);
                    }
                }
                else if (listElement.ValueResourceIndex == ListElement.NullListElementIndex)
                {
                    SetListValue(list, listIndex++, null);
                }
                else SetListValue(list, listIndex++, listElement.Value);
            }
        }
        private Func<int, IDeserializationData, IList<T>> _createListDelegate;
        private Func<int, IDeserializationData, IList<T>> _createSimpleContainer;
    }

    #endregion IListActivator<T>

    #region IntParser

    /// <summary>
    /// Reads sizeof(int) bytes through ByteArrayParser into a buffer that is reused on every call.
    /// BitConverter then decodes them in the platform's byte order.
    /// </summary>
    public class IntParser : IXmlParser
    {
        public object ParseXml(IReader reader, XmlReader xmlReader)
        {
            ByteArrayParser.ParseXmlBytes(reader, xmlReader, _buffer, sizeof(int));
            return BitConverter.ToInt32(_buffer, 0);
        }

        private byte[] _buffer = new byte[sizeof(int)];
    }

    #endregion IntParser

    #region KeyValuePairActivator<TKey, TValue>
    /// <summary>
    /// KeyValuePair is immutable, so the whole pair is built from the "Key" and "Value" properties
    /// in CreateObject. That is why CanFillProperties is false and FillProperties throws.
    /// </summary>
    public class KeyValuePairActivator<TKey, TValue> : IObjectActivator
    {
        public bool CanFillProperties { get { return false; } }
        public object CreateObject(IDeserializationData data)
        {
            return new KeyValuePair<TKey, TValue>((TKey)data.GetPropertyValue("Key"), (TValue)data.GetPropertyValue("Value"));
        }
        public void FillProperties(IDeserializationData data, object item)
        {
            throw new NotSupportedException();
        }
    }
    #endregion KeyValuePairActivator<TKey, TValue> class

    #region KeyValuePairSerializator<TKey, TValue>
    /// <summary>
    /// Writes the pair under the "Key" and "Value" names that KeyValuePairActivator reads.
    /// </summary>
    public class KeyValuePairSerializator<TKey, TValue> : ISerializator
    {
        public void Serialize(object item, ISerializationData data)
        {
            KeyValuePair<TKey, TValue> kvp = (KeyValuePair<TKey, TValue>)item;
            data.Add(kvp.Key, "Key");
            data.Add(kvp.Value, "Value");
        }
    }
    #endregion KeyValuePairSerializator<TKey, TValue> class

    #region ListActivator
    /// <summary>
    /// Holds either a resource index or an inline value. The value constructor stores -1,
    /// NullListElementIndex (-2) marks a null entry, and non-negative numbers refer to resources in
    /// the reader.
    /// </summary>
    public class ListElement
	{
		public static readonly int NullListElementIndex = -2;
		public static readonly ListElement NullListElement = new ListElement(NullListElementIndex);

		public ListElement(int valueResourceIndex)
		{
			_valueResourceIndex = valueResourceIndex;
			_value = null;
		}
		public ListElement(object value)
		{
			_valueResourceIndex = -1;
			_value = value;
		}
		public class Parser : IXmlParser
		{
			/// <summary>
			/// A ValueResourceIndex attribute, parsed with the reader's culture, takes precedence.
			/// Without it, the reader moves into the element content and deserializes an inline
			/// value, throwing if that fails.
			/// </summary>
			public object ParseXml(IReader reader, XmlReader xmlReader)
			{
				String valueResourceIndex = xmlReader.GetAttribute("ValueResourceIndex");
				if (valueResourceIndex != null) return new ListElement(Int32.Parse(valueResourceIndex, reader.Culture));
				xmlReader.Read();
				object value = null;
				if (reader.DeserializeXmlValue(xmlReader, true, out value)) return new ListElement(value);
				else throw new InvalidOperationException("Can't create ListElement.");
			}
		}
		public int ValueResourceIndex { get { return _valueResourceIndex; } }
		public object Value { get { return _value; } }

		private int _valueResourceIndex;
		private object _value;
	}
	/// <summary>
	/// Builds a List of the element type through reflection, using CollectionCount as the initial
	/// capacity. Unlike IListActivator&lt;T&gt;, an unresolved resource is simply skipped, so the
	/// list ends up shorter.
	/// </summary>
	public class ListActivator : IObjectActivator
	{
		public ListActivator(Type elementType)
		{
			_listType = typeof(List<>).MakeGenericType(new Type[] { elementType });
		}
		public bool CanFillProperties { get { return false; } }
		public object CreateObject(IDeserializationData data)
		{
			// The result is always created, so a missing ListElements collection yields an empty
			// list rather than null.
			IList result = Activator.CreateInstance(_listType, data.CollectionCount) as IList;
			if (data.ListElements == null) return result;
			for (int cnt = 0; cnt < data.ListElements.Count; cnt++)
			{
				var listElement = data.ListElements[cnt];
				if (listElement.ValueResourceIndex >= 0)
				{
					object value = null; //we need only reference to the resource, so we dont have to activate it
					if (data.Reader.GetResourceValue(listElement.ValueResourceIndex, out value))
					{
						result.Add(value);
					}
				}
				else if (listElement.ValueResourceIndex == ListElement.NullListElementIndex)
				{
					result.Add(null);
				}
				else result.Add(listElement.Value);
			}
			return result;
		}
		public void FillProperties(IDeserializationData data, object item)
		{
			throw new NotSupportedException();
		}

		Type _listType;
	}
	#endregion ListActivator

	#region NotifyChangeListActivator

	/// <summary>
	/// Collects the items into a plain List first, then wraps that list in the NotifyChangeList of
	/// the same element type.
	/// </summary>
	public class NotifyChangeListActivator : IObjectActivator
	{
		Type _listType;
		Type _notifyChangeListType;
		public NotifyChangeListActivator(Type elementType)
		{
			_listType = typeof(List<>).MakeGenericType(new Type[] { elementType });
			_notifyChangeListType = typeof(NotifyChangeList<>).MakeGenericType(new Type[] { elementType });
		}

		public bool CanFillProperties { get { return false; } }

		public object CreateObject(IDeserializationData data)
		{
			IList collection = Activator.CreateInstance(_listType, data.CollectionCount) as IList;
			if (data.ListElements != null)
			for (int cnt = 0; cnt < data.ListElements.Count; cnt++)
			{
				var listElement = data.ListElements[cnt];
				if (listElement.ValueResourceIndex >= 0)
				{
					object value = null; //we need only reference to the resource, so we dont have to activate it
					if (data.Reader.GetResourceValue(listElement.ValueResourceIndex, out value))
					{
						collection.Add(value);
					}
				}
				else if (listElement.ValueResourceIndex == ListElement.NullListElementIndex)
				{
					collection.Add(null);
				}
				else collection.Add(listElement.Value);
			}
            // The stored flag is inverted before it is passed on. It defaults to false when
            // absent, so the constructed list receives true.
            bool dontNotifyItemsSubchanges = data.GetPropertyValue<bool>("DontNotifyItemsSubchanges", false);
			return Activator.CreateInstance(_notifyChangeListType, collection, !dontNotifyItemsSubchanges) as IList;
		}
		public void FillProperties(IDeserializationData data, object item)
		{
			throw new NotSupportedException();
		}
	}

	#endregion NotifyChangeListActivator

	#region NotifyCollectionChangedEventArgsActivator

	/// <summary>
	/// <see cref="NotifyCollectionChangedEventArgs"/> activator.
	/// </summary>
	public class NotifyCollectionChangedEventArgsActivator : IObjectActivator
	{
		public bool CanFillProperties { get { return false; } }
		public object CreateObject(IDeserializationData data)
		{
			// Absent properties fall back to defaults: Action becomes Add, the item lists become
			// null and both starting indexes become 0.
			var action = data.GetPropertyValue<NotifyCollectionChangedAction>("Action", NotifyCollectionChangedAction.Add);
			var newItems = data.GetPropertyValue<IList>("NewItems", null);
			var oldItems = data.GetPropertyValue<IList>("OldItems", null);
			var newStartingIndex = data.GetPropertyValue<int>("NewStartingIndex", 0);
			var oldStartingIndex = data.GetPropertyValue<int>("OldStartingIndex", 0);
			// Each action uses the constructor overload that fits it. Remove takes OldItems with
			// OldStartingIndex, Replace takes both lists with NewStartingIndex, and Move reuses
			// NewItems with the new index first and the old index second.
			switch (action)
			{
				case NotifyCollectionChangedAction.Add:
					return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, newStartingIndex);
				case NotifyCollectionChangedAction.Remove:
					return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, oldStartingIndex);
				case NotifyCollectionChangedAction.Replace:
					return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, oldItems, newStartingIndex);
				case NotifyCollectionChangedAction.Move:
					return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, newItems, newStartingIndex, oldStartingIndex);
				case NotifyCollectionChangedAction.Reset:
					return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			}
			// Reached only for Action values that none of the five cases matches.
			throw new InvalidOperationException();
		}
		public void FillProperties(IDeserializationData data, object item)
		{
			throw new NotSupportedException();
		}
	}

    #endregion NotifyCollectionChangedEventArgsActivator

    #region NotifyCollectionChangedEventArgsSerializator

    public class NotifyCollectionChangedEventArgsSerializator : ISerializator
    {
		public void Serialize(object item, ISerializationData data)
		{
			// All five properties are written whatever the action, and the activator reads only
			// the ones its chosen constructor needs.
			var args = item as NotifyCollectionChangedEventArgs;
			data.Add(args.Action, "Action");
			data.Add(args.NewItems, "NewItems");
			data.Add(args.OldItems, "OldItems");
			data.Add(args.NewStartingIndex, "NewStartingIndex");
			data.Add(args.OldStartingIndex, "OldStartingIndex");
		}
	}

    #endregion NotifyCollectionChangedEventArgsSerializator
}
