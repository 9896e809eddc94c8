/*
 * Pairs an identifier with a typed list of values and exposes that list through the non-generic
 * IList, casting each object argument to TData before passing it on, so a non-null value of
 * another type makes the cast throw. Serialize writes the list under "Data" and the identifier
 * under "Id", and the nested Activator reads those same two names back to build a new channel
 * through the public constructor, which runs Validate. AddRange and AddDefault append to the
 * wrapped list, and AddClone hands a copy of this channel to a channel access object.
 */
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
  /// <summary>
  /// Holds data of type TData identified by id of type TId
  /// </summary>
  public class Channel<TId, TData>
    : IChannel<TId>, IList, ISerializable
    where TId : System.IEquatable<TId>
  {
    private TId _id;

    private IList<TData> _data;

    public Channel(TId id, IList<TData> data)
    {
      // Validate is virtual and runs before any field is set, so an override can check the list
      // argument but must not rely on _id or _data.
      Validate(data);

      _data = data;
      _id = id;
    }

    #region IChannel<TId> Members

    public TId Id
    {
      get { return _id; }
    }

    public IList<TData> Data
    {
      get { return _data; }
    }

    #endregion

    protected virtual void Validate(IList<TData> data)
    {
      ValidationHelper.ValidateNonNullArgument(data, "data");
    }

    protected Channel<TId, TData> DoClone()
    {
      // MemberwiseClone copies _id and the _data reference; the next line replaces that copied
      // list reference with what Helper.Clone returns for it.
      Channel<TId, TData> result = this.MemberwiseClone() as Channel<TId, TData>;
      result._data = Helper.Clone(_data);
      return result;
    }

    public IList GetData()
    {
      return _data as IList;
    }

    #region IList Members

    public bool IsFixedSize
    {
      // Fixed size is reported from the wrapped list's read-only flag.
      get { return _data.IsReadOnly; }
    }

    public bool IsReadOnly
    {
      get { return _data.IsReadOnly; }
    }

    public int Count
    {
      get { return _data.Count; }
    }

    public bool IsSynchronized
    {
      get { return false; }
    }

    public object SyncRoot
    {
      get { return null; }
    }

    public object this[int index]
    {
      get { return _data[index]; }
      set { _data[index] = (TData)value; }
    }

    public int Add(object value)
    {
      _data.Add((TData)value);
      // The item is appended, so its index is the new count minus one: adding to a list of 4 items
      // returns 4.
      return _data.Count - 1;
    }

    public void Clear()
    {
      _data.Clear();
    }

    public bool Contains(object value)
    {
      return _data.Contains((TData)value);
    }

    public int IndexOf(object value)
    {
      return _data.IndexOf((TData)value);
    }

    public void Insert(int index, object value)
    {
      _data.Insert(index, (TData)value);
    }

    public void Remove(object value)
    {
      _data.Remove((TData)value);
    }

    public void RemoveAt(int index)
    {
      _data.RemoveAt(index);
    }

    public void CopyTo(System.Array array, int index)
    {
      TData[] typedArray = array as TData[];
      // Only an array typed as TData[] is accepted; any other array type throws before anything is
      // copied.
      if (typedArray == null) throw new System.ArrayTypeMismatchException();
      _data.CopyTo(typedArray, index);
    }

    public IEnumerator GetEnumerator()
    {
      return _data.GetEnumerator();
    }

    #endregion

    #region ISerializable Members

    public void Serialize(ISerializationData data)
    {
      data.AddArray(_data, "Data", false, SerializationType.Unknown);
      data.Add(_id, "Id", SerializationType.Unknown);
    }

    #endregion

    public class Activator
      : IObjectActivator
    {
      #region IObjectActivator Members

      public bool CanFillProperties
      {
        get { return false; }
      }

      public virtual object CreateObject(IDeserializationData data)
      {
        // Both properties are read by the names Serialize wrote; the casts require the stored Id
        // to be a TId and Data to be an IList<TData>.
        return new Channel<TId, TData>((TId)data.GetPropertyValue("Id"), (IList<TData>)data.GetPropertyValue("Data"));
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new System.NotSupportedException();
      }

      #endregion
    }

    /// <summary>
    /// Adds the given number of default elements to this channel
    /// </summary>
    /// <param name="count"></param>
    public virtual void AddDefault(int count)
    {
      // Zero or negative counts add nothing.
      if (count > 0)
      {
        // Every added slot holds default(TData), such as 0 for numbers or null for reference
        // types.
        TData j = default(TData);
        Helper.TryEnsureCapacity(_data, count);
        for (int i = 0; i < count; i++) _data.Add(j);
      }
    }

    /// <summary>
    /// Adds a range of elements to this channel from another one of same TData type
    /// </summary>
    /// <param name="source"></param>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    public void AddRange(IChannel<TId> source, int startIndex, int count)
    {
      // The source must be a Channel<TId, TData>; its items from startIndex to startIndex + count
      // - 1 are appended in order, so startIndex 2 with count 3 copies items 2, 3 and 4.
      Helper.TryEnsureCapacity(_data, count);
      IList<TData> colorClipping = (source as Channel<TId, TData>)._data;
      for (int i = 0; i < count; i++) _data.Add(colorClipping[startIndex + i]);
    }

    public virtual void AddClone(IChannelAccess<TId> channelAccess)
    {
      // The copy from DoClone, not this instance, is passed on.
      channelAccess.Add(this.DoClone());
    }
  }
}
