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
    /// Represents a vector3 element stored in a vertex element.
    /// </summary>
    public class Vector3VertexElement : IVertexElement
    {
        public Vector3VertexElement(string channelName, ElementUsage usage, ChannelBind bind)
        {
            this.ChannelName = channelName;
            this.Usage = usage;

            this.ChannelBind = bind;
            this.ValueType = typeof(SharpDX.Mathematics.Interop.RawVector3);
            // RawVector3 is three floats, so the stride is 12 bytes, matching the writes at 0, 4
            // and 8.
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
            // Channel name and bind are ignored, so a Vector2VertexElement3D with the same usage
            // also counts as equal.
            return this.ValueType.Equals(other.ValueType) &&
                this.Usage == other.Usage;
        }

        /// <summary>
        /// Gets the bytes stored in this element.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="index"></param>
        /// <param name="bytes"></param>
        public void GetBytes(IChannel<string> channel, int index, byte[] bytes)
        {
            // Unlike the bulk overload, this one does not unwrap ChannelList; the data must itself
            // be an IList<Vector3>. The destination needs at least 12 bytes.
            Vector3 item = (channel.GetData() as IList<Vector3>)[index];
            FastBitConverter.GetBytes((float)item.X1, bytes, 0);
            FastBitConverter.GetBytes((float)item.X2, bytes, 4);
            FastBitConverter.GetBytes((float)item.X3, bytes, 8);
        }

        /// <summary>
        /// Gets the bytes to store in a vertex in the specified byte array.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="destination"></param>
        /// <param name="offset"></param>
        /// <param name="stride"></param>
        public void GetBytes(IChannel<string> channel, byte[] bytes, int offset, int stride)
        {
            IList data = channel.GetData();

            // The ChannelList is unwrapped to its items so the array and list paths in FillBytes
            // can match. If GetItems does not return an IList, data becomes null and nothing is
            // written.
            if (data is ChannelList<Vector3, string>)
            {
                data = ((ChannelList<Vector3, string>)data).GetItems() as IList;
            }
            // The offset is passed by ref, but it is GetBytes' own parameter, so the caller never
            // sees it advance.
            FillBytes(data, bytes, ref offset, stride);
        }

        /// <summary>
        /// Item k goes to offset + k * stride with three floats each. For example, 2 items at
        /// offset 0 with stride 24 end at byte 36.
        /// </summary>
        private static void FillBytes(IList data, byte[] bytes, ref int offset, int stride)
        {
            if (data is Vector3[] dataAsArray)
            {
                for (int i = 0; i < dataAsArray.Length; i++)
                {
                    // The ref readonly local reads the struct in place instead of copying it.
                    ref readonly Vector3 item = ref (dataAsArray[i]);
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);
                    FastBitConverter.GetBytes((float)item.X3, bytes, offset + 8);

                    offset += stride;
                }
            }
            else if (data is List<Vector3> dataAsList)
            {
                for (int i = 0; i < dataAsList.Count; i++)
                {
                    Vector3 item = dataAsList[i];
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);
                    FastBitConverter.GetBytes((float)item.X3, bytes, offset + 8);

                    offset += stride;
                }
            }
            else if (data is IList<Vector3> dataAsIList)
            {
                for (int i = 0; i < dataAsIList.Count; i++)
                {
                    Vector3 item = dataAsIList[i];
                    FastBitConverter.GetBytes((float)item.X1, bytes, offset);
                    FastBitConverter.GetBytes((float)item.X2, bytes, offset + 4);
                    FastBitConverter.GetBytes((float)item.X3, bytes, offset + 8);

                    offset += stride;
                }
            }
        }

        #endregion

        #endregion
    }
}
