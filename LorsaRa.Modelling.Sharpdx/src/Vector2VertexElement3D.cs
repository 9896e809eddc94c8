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
    /// Represents a vector2 element stored in a three-component vertex element.
    /// </summary>
    public class Vector2VertexElement3D : IVertexElement
    {

        /// <summary>
        /// The stride is the size of RawVector3, 12 bytes. The 2D value fills the first 8 bytes and
        /// the third float is written as zero.
        /// </summary>
        public Vector2VertexElement3D(string channelName, ElementUsage usage, ChannelBind bind)
        {
            this.ChannelName = channelName;
            this.Usage = usage;

            this.ChannelBind = bind;
            this.ValueType = typeof(SharpDX.Mathematics.Interop.RawVector3);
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
            // Because the value type is RawVector3, this element equals a Vector3VertexElement
            // with the same usage.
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
            // The channel data must be an IList<Vector2>, and the destination needs at least 12
            // bytes.
            Vector2 item = (channel.GetData() as IList<Vector2>)[index];

            FastBitConverter.GetBytes((float)item.X1, bytes, 0);
            FastBitConverter.GetBytes((float)item.X2, bytes, 4);
            // Four zero bytes encode 0.0f, so the third component reads as exactly zero. They are
            // written explicitly so stale buffer contents never leak into it.
            bytes[8] = 0;
            bytes[9] = 0;
            bytes[10] = 0;
            bytes[11] = 0;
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
            // Each item takes 12 bytes at offset + k * stride, so the buffer must hold offset +
            // (count - 1) * stride + 12 bytes.
            IList data = channel.GetData();

            if (data is Vector2[] dataAsArray)
            {
                for (int i = 0; i < dataAsArray.Length; i++)
                {
                    ref readonly Vector2 item = ref (dataAsArray[i]);
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);
                    // The padding is cleared on every vertex because the destination may hold
                    // earlier data.
                    bytes[offset + 8] = 0;
                    bytes[offset + 9] = 0;
                    bytes[offset + 10] = 0;
                    bytes[offset + 11] = 0;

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
                    bytes[offset + 8] = 0;
                    bytes[offset + 9] = 0;
                    bytes[offset + 10] = 0;
                    bytes[offset + 11] = 0;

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
                    bytes[offset + 8] = 0;
                    bytes[offset + 9] = 0;
                    bytes[offset + 10] = 0;
                    bytes[offset + 11] = 0;

                    offset += stride;
                }
            }
        }

        #endregion

        #endregion
    }
}
