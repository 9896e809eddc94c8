using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Text;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Indexes is a common class to store indexes.
    /// </summary>
    public class Indexes : IIndexes
    {
        /// <summary>
        /// Create this instance.
        /// </summary>
        public Indexes()
        {
            // A null list stands for "no indexes": Count returns 0 and every enumerating method
            // yields or adds nothing.
            _data = null;
        }

        /// <summary>
        /// Create this instance.
        /// </summary>
        /// <param name="indexes">Indexes.</param>
        public Indexes(int[] indexes)
        {
            // The array is copied, so later changes to it do not reach this instance.
            _data = new List<int>(indexes);
        }

        /// <summary>
        /// Create this instance.
        /// </summary>
        /// <param name="indexes">Indexes.</param>
        public Indexes(List<int> indexes)
        {
            // The list is kept by reference, not copied; changes made through either side are seen
            // by both.
            _data = indexes;
        }

        private List<int> _data;

        /// <summary>
        /// Gets or sets the index list.
        /// </summary>
        public List<int> Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Count of the specified items.
        /// </summary>
        public int Count
        {
            get
            {
                if (_data != null)
                    return _data.Count;
                return 0;
            }
        }

        /// <summary>
        /// Gets or set the specified item.
        /// </summary>
        /// <param name="index"></param>
        public int this[int index]
        {
            get
            {
                // Throws when the list is null, although Count reports 0 in that case.
                return _data[index];
            }

            set
            {
                _data[index] = value;
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>The values.</returns>
        /// <param name="source">Source.</param>
        public IEnumerable<T> GetValues<T>(IList<T> source)
        {
            // Each stored index must be valid for source. With data {2, 0} and source {a, b, c},
            // this yields c then a.
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    yield return source[_data[i]];
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        public void GetValues<T>(IList<T> source, IList<T> target)
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    target.Add(source[_data[i]]);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        public void GetValues<T>(IList<T> source, List<T> target)
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    target.Add(source[_data[i]]);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        public void GetValues<T>(List<T> source, List<T> target)
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    target.Add(source[_data[i]]);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<int> GetEnumerator()
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    yield return _data[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone would share the list, so a non-null list is copied to keep the clone
            // independent.
            Indexes clone = (Indexes)MemberwiseClone();
            if (_data != null)
                clone._data = new List<int>(_data);
            return clone;
        }

        /// <summary>
        /// Check whether are this instance same as other instance.
        /// </summary>
        /// <param name="other">Other.</param>
        public bool Equals(IIndexes other)
        {
            Indexes i = other as Indexes;
            if (i == null)
                return false;

            // Reference equality also covers the case where both lists are null.
            if (Data == i.Data)
                return true;
            if ((Data == null) != (i.Data == null))
                return false;

            // Both lists are non-null here, because the case where exactly one is null returned
            // above.
            if (i.Data.Count != Data.Count)
                return false;
            for (int j = 0; j < Data.Count; ++j)
                if (Data[j] != i.Data[j])
                    return false;

            return true;
        }

        /// <summary>
        /// Adds the bytes.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        public void AddBytes(List<byte> bytes)
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    bytes.AddRange(BitConverter.GetBytes(_data[i]));
        }

        /// <summary>
        /// Adds the bytes.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="offset">Offset.</param>
        public void AddBytes(byte[] bytes, int offset)
        {
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                {
                    // The caller must size bytes to hold at least offset + 4 * Count bytes.
                    FastBitConverter.GetBytes(_data[i], bytes, offset);
                    offset += sizeof(int);
                }
        }

        /// <summary>
        /// Serializes the object by the specified data to the object.
        /// </summary>
        /// <param name="data">Data.</param>
        public virtual void Serialize(ISerializationData data)
        {
            data.AddArray(_data, "Data", false, SerializationType.Unknown);
        }

        /// <summary>
        /// Replaces all indexes with a specified index with another index.
        /// </summary>
        /// <returns>True if indexes are replaced.</returns>
        /// <param name="oldIndex">Old index.</param>
        /// <param name="newIndex">New index.</param>
        public bool Replace(int oldIndex, int newIndex)
        {
            bool replaced = false;
            if (_data != null)
                for (int i = 0; i < _data.Count; ++i)
                    if (_data[i] == oldIndex)
                    {
                        // Every occurrence is replaced, not only the first one.
                        _data[i] = newIndex;
                        replaced = true;
                    }
            return replaced;
        }

        /// <summary>
        /// Activator of <see cref="Indexes"/> class.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                // Data stays null until FillProperties assigns the deserialized list.
                return new Indexes();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                (item as Indexes).Data = (List<int>)data.GetPropertyValue("Data");
            }
        }
    }
}
