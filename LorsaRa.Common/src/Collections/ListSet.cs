using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Represents a strongly typed list of objects that can be accessed by index.
    /// It eliminates contained objects in the list (similar to a collection behavior) but implements IList(the primary difference is that 
    /// Add does nothing with the object if it is already in the list)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ListSet<T> : IList<T>
    {
        /// <summary>
        /// Set-like list: only Add and Contains use the comparer, and Insert or the setter can
        /// still put in duplicates.
        /// </summary>
        private List<T> _items;
        private IEqualityComparer<T> _comparer;
        public ListSet(IEqualityComparer<T> comparer)
        {
            _comparer= comparer;
            _items = new List<T>();
        }

        #region IList Members
        public int IndexOf(T item) { return Helper.IndexOf(_items, item, _comparer.Equals); }
        public void Insert(int index, T item) { _items.Insert(index, item); }
        public void RemoveAt(int index){ _items.RemoveAt(index); }
        public T this[int index]
        {
            get { return _items[index];}
            set { _items[index] = value; }
        }
        #endregion

        #region ICollection Members
        public void Add(T item) { Helper.AddNotContained(_items, item, _comparer); }
        public void Clear() { _items.Clear(); }
        public bool Contains(T item) { return _items.Contains(item, _comparer); }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array , arrayIndex); }
        public int Count { get { return _items.Count; } }
        public bool IsReadOnly { get { return Helper.IsReadOnly(_items); } }
        /// <summary>
        /// Remove uses the default equality of T, not the supplied comparer, so it may miss an item
        /// that Contains reports as present.
        /// </summary>
        public bool Remove(T item) { return _items.Remove(item);}
        #endregion

        #region IEnumerable Members
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        #endregion
    }
}
