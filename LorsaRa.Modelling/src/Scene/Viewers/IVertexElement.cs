/*
 * Describes one vertex element: its channel name, value type, usage, stride and binding. It writes
 * a channel's values as bytes, either for one index into a byte array or into a buffer at an
 * offset and stride.
 */
using System;

using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface IVertexElement: IEquatable<IVertexElement>
    {
        string                      ChannelName { get; }
        Type                        ValueType { get; }
        ElementUsage                Usage { get; }
        int                         Stride { get; }
        ChannelBind                 ChannelBind { get; }

        void                        GetBytes(IChannel<string> channel, int index, byte[] bytes);
        void                        GetBytes(IChannel<string> channel, byte[] buffer,
                                             int offset, int stride);
    }
}
