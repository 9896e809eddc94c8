/*
 * Deserializes a list of T in two steps. CreateObject builds a container from the element count,
 * using the simple-container factory when the data offers read-only value access and the list
 * factory otherwise. FillProperties then writes each list element in order, taking it either
 * directly or from the reader's resource table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using LorsaRa.Common;

namespace LorsaRa.Common.XML
{
    public class ArrayActivator<T> : IObjectActivator
    {
        #region Members

        /// <summary>   The create list delegate.
        /// It creates a list with the given minimal count of items (this count is made public)
        /// and returns the created list.
        ///  </summary>
        private Func<int, IDeserializationData, IList<T>> _createListDelegate;
        private Func<int, IDeserializationData, IList<T>> _createSimpleContainer;

        public ArrayActivator(Func<int, IDeserializationData, IList<T>> createListDelegate, Func<int, IDeserializationData, IList<T>> createSimpleContainer =null)
        {
            ValidationHelper.ValidateNonNullArgument(createListDelegate, "createListDelegate");
            _createListDelegate = createListDelegate;
            // Without a second factory, both access modes use the list factory.
            _createSimpleContainer = createSimpleContainer == null ? _createListDelegate : createSimpleContainer;
        }

        #endregion

        #region IObjectActivator Members

        /// <summary>   Gets a value indicating whether we can fill properties. </summary>
        /// <value> true if we can fill properties, false if not. </value>

        public bool CanFillProperties { get { return true; } }

        public object CreateObject(IDeserializationData data)
        {
            if (data.IsReadOnlyValueAccess)
                return _createSimpleContainer(data.CollectionCount, data);
            return _createListDelegate(data.CollectionCount, data);
        }
        public virtual void FillProperties(IDeserializationData data, object item)
        {
            if (data.ListElements!= null)
            {
                var l = (item as IList<T>);
                int index = 0;
                foreach (var le in data.ListElements)
                {
                    // A non-negative ValueResourceIndex means the value is held in the reader's
                    // resources rather than inline.
                    if (le.ValueResourceIndex >= 0)
                    {
                        data.Reader.GetResourceValue(le.ValueResourceIndex, out object value);
                        SetListValue(l, index++, value);
                    }
                    else
                        SetListValue(l, index++, le.Value);
                }
            }
        }

        protected static void SetListValue(IList<T> list, int index, object value)
        {
            // An existing slot, or any slot of a read-only list such as a fixed-size array, is
            // assigned by index. Otherwise the list grows. For example, with Count 2 and index 4,
            // default(T) is added at 2 and 3, and then the value is added at 4.
            if (list.Count>index || list.IsReadOnly)
                list[index] = (T)value;
            else
            {
                if (index > list.Count)
                {
                    var safeValue = default(T);
                    for (int i = list.Count; i < index; i++)
                    {
                        list.Add(safeValue);
                    }
                }
                list.Add((T)value);
            }
        }
        #endregion
    }
}
