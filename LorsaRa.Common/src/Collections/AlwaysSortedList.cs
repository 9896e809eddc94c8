/*
 * Keeps items in ascending order by a caller-supplied comparer. Add binary-searches the backing
 * List<T> for the insertion point, and both the indexer setter and Insert go through Add, so no
 * caller-chosen position is honoured. With duplicates off, an item that compares equal to an
 * existing one replaces it. Removal and enumeration pass straight to the list, and Contains and
 * IndexOf use the list's default equality rather than the comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace LorsaRa.Common.Collections
{
  /// <summary>
  /// Holds a list, which is always sorted
  /// </summary>
  public class AlwaysSortedList<T> : IList<T>
  {
    private bool _allowDuplicates;
    private List<T> _data;
    private IComparer<T> _comparer;

    public AlwaysSortedList(IComparer<T> comparer, bool allowDuplicates = false)
    {
      _allowDuplicates = allowDuplicates;
      _data = new List<T>();
      _comparer = comparer;
    }

    public AlwaysSortedList(IComparer<T> comparer, int capacity, bool allowDuplicates = false)
    {
      _allowDuplicates = allowDuplicates;
      _data = new List<T>(capacity);
      _comparer = comparer;
    }

    /// <summary>
    /// The list is taken as is and not sorted here, so it must already be in comparer order for the
    /// binary searches in Add to place items correctly.
    /// </summary>
    protected AlwaysSortedList(List<T> data, IComparer<T> comparer, bool allowDuplicates = false)
    {
      _allowDuplicates = allowDuplicates;
      _data = data;
      _comparer = comparer;
    }

    #region IList<T> Members

    public IComparer<T> Comparer
    {
      get { return _comparer; }
    }

    public int Count
    {
      get { return _data.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public T this[int index]
    {
      get { return _data[index]; }
      // Assigning removes the item at index and re-adds the value at its sorted position, so the
      // value may not end up at index.
      set
      {
        RemoveAt(index);
        Add(value);
      }
    }

    public int BinarySearch(T item)
    {
      return _data.BinarySearch(item, _comparer);
    }

    public void Add(T item)
    {
      // BinarySearch returns a match index or the bitwise complement of the insertion point; in
      // [1,3,5], adding 4 yields ~2, and ~(~2) inserts it at 2.
      int index = _data.BinarySearch(item, _comparer);
      if (index < 0) _data.Insert(~index, item);
      else
      {
        // A duplicate goes in at the matched position, ahead of that equal item.
        if (_allowDuplicates) _data.Insert(index, item);
        else _data[index] = item;
      }
    }

    public bool Contains(T value)
    {
      return _data.Contains(value);
    }

    public void CopyTo(T[] array, int index)
    {
      _data.CopyTo(array, index);
    }

    public int IndexOf(T value)
    {
      return _data.IndexOf(value);
    }

    public void Insert(int index, T item)
    {
      Add(item);
    }

    public void RemoveAt(int index)
    {
      _data.RemoveAt(index);
    }

    public void Clear()
    {
      _data.Clear();
    }

    public bool Remove(T item)
    {
      return _data.Remove(item);
    }

    #endregion

    #region IEnumerable<T> Members

    public IEnumerator<T> GetEnumerator()
    {
      return _data.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _data.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Subclasses get the backing list itself; reordering it breaks the sorted order that Add
    /// depends on.
    /// </summary>
    protected List<T> Items
    {
      get { return _data; }
    }
  }
}
