/*
 * Vertex element for one channel, whose value type VT fixes the byte stride through
 * Marshal.SizeOf. Its ToBytes delegate writes a channel value of type CHT into a byte buffer. The
 * two GetBytes overloads convert either one indexed value or a whole channel into an interleaved
 * buffer, and both do nothing when no delegate was given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public class VertexElement<CHT, VT> : IVertexElement 
        where VT : struct
    {
        #region IVertexElement Members

        public VertexElement(string channelName, ElementUsage usage, ChannelBind bind, Action<CHT, byte[]> toBytes)
        {
            ChannelName = channelName;
            Usage = usage;
            ChannelBind = bind;
            ValueType = typeof(VT);
            // Marshal.SizeOf gives the unmanaged size of VT, so the stride is the number of bytes
            // one value occupies in the vertex buffer.
            Stride = Marshal.SizeOf(ValueType);
            ToBytes = toBytes;
        }

        public string ChannelName { get; private set; }

        public ChannelBind ChannelBind { get; private set; }

        public Type ValueType { get; private set; }

        public ElementUsage Usage { get; private set; }

        public int Stride { get; private set; }

        public Action<CHT, byte[]> ToBytes { get; private set; }

        public bool Equals(IVertexElement other)
        {
            // Only value type and usage are compared; channel name, binding and delegate are
            // ignored.
            return ValueType.Equals(other.ValueType) && Usage == other.Usage;
        }
        public void GetBytes(IChannel<string> channel, int index, byte[] bytes)
        {
            if(ToBytes != null)
            {
                // The channel is cast to Channel<string, CHT>, and the value at index is written
                // at the start of bytes.
                ToBytes((channel as Channel<string, CHT>).Data[index], bytes);
            }
        }

        public void GetBytes(IChannel<string> channel, byte[] bytes, int offset, int stride)
        {
            if(ToBytes != null)
            {
                // A single scratch buffer of Stride bytes is reused. Each value is copied to
                // offset, and offset then advances by the vertex stride, so with offset 12 and
                // stride 32 the values land at 12, 44 and 76.
                var vBytes = new byte[Stride];
                var data = channel.GetData() as IList<CHT>;
                for (int i = 0; i < data.Count; i++)
                {
                    ToBytes(data[i], vBytes);
                    Buffer.BlockCopy(vBytes, 0, bytes, offset, vBytes.Length);
                    offset += stride;
                }
            }
        }
        #endregion
    }
}
