using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace LorsaRa.Modelling.Sharpdx
{
    /// <summary>
    /// Represents a vector2 element stored in a vertex element.
    /// </summary>
    public class Vector2VertexElement : IVertexElement
    {

        /// <summary>
        /// The stride is the size of RawVector2, two floats or 8 bytes, which matches the writes at
        /// offsets 0 and 4.
        /// </summary>
        public Vector2VertexElement(string channelName, ElementUsage usage, ChannelBind bind)
        {
            this.ChannelName = channelName;
            this.Usage = usage;

            this.ChannelBind = bind;
            this.ValueType = typeof(SharpDX.Mathematics.Interop.RawVector2);
            this.Stride = Marshal.SizeOf(ValueType);
        }

        #region IVertexElement Members

        #region Properties

        /// <summary>
        /// Gets the object property name that this vertex element stores data for.
        /// </summary>
        public string ChannelName
        {
            get;
            private set;
        }

        public ChannelBind ChannelBind
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the value type of the channel objects.
        /// </summary>
        public Type ValueType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the usage of this element.
        /// </summary>
        public ElementUsage Usage
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the stride, in bytes, of this element.
        /// </summary>
        public int Stride
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a value that indicates whether this element is equivalent to another
        /// IVertexElement.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IVertexElement other)
        {
            // Only value type and usage are compared, so elements over different channels or binds
            // with the same format count as equal. The other element must not be null.
            return this.ValueType.Equals(other.ValueType) &&
                this.Usage == other.Usage;
        }

        /// <summary>
        /// Gets the bytes stored in this element.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="index"></param>
        /// <param name="bytes"></param>
        public void GetBytes(Common.Collections.IChannel<string> channel, int index, byte[] bytes)
        {
            // The channel data must be an IList<Vector2>; otherwise the cast yields null and
            // indexing throws. The destination needs at least 8 bytes, and each component is
            // narrowed to float.
            Vector2 item = (channel.GetData() as IList<Vector2>)[index];

            FastBitConverter.GetBytes((float)item.X1, bytes, 0);
            FastBitConverter.GetBytes((float)item.X2, bytes, 4);
        }

        /// <summary>
        /// Gets the bytes to store in a vertex in the specified byte array.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="destination"></param>
        /// <param name="offset"></param>
        /// <param name="stride"></param>
        public void GetBytes(Common.Collections.IChannel<string> channel, byte[] bytes, int offset, int stride)
        {
            // Item k is written at offset + k * stride. Bytes between items belong to other
            // elements and are left untouched. For example, 3 items at offset 12 with stride 32
            // are written at 12, 44 and 76, so the buffer needs 84 bytes.
            IList data = channel.GetData();

            // Arrays and lists are matched before the general interface so each item is read
            // without interface calls. Data of any other type writes nothing.
            if (data is Vector2[] dataAsArray)
            {
                for (int i = 0; i < dataAsArray.Length; i++)
                {
                    // The ref readonly local reads the struct in place instead of copying it.
                    ref readonly Vector2 item = ref (dataAsArray[i]);
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);

                    offset += stride;
                }
            }
            else if (data is List<Vector2> dataAsList)
            {
                for (int i = 0; i < dataAsList.Count; i++)
                {
                    Vector2 item = dataAsList[i];
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);

                    offset += stride;
                }
            }
            else if (data is IList<Vector2> dataAsIList)
            {
                for (int i = 0; i < dataAsIList.Count; i++)
                {
                    Vector2 item = dataAsIList[i];
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);

                    offset += stride;
                }
            }
        }

        #endregion

        #endregion
    }
}
