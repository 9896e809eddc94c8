/*
 * Predefined three-dimensional channel declarations, registered in CommonChannels<Vector3> as
 * their static fields initialize. Names such as "Positions" repeat the 2D ones without clashing
 * because each vector type has its own registry.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public static class CommonChannelsD3
    {
        /// <summary>
        /// Same pattern as the 2D positions: the channel wraps the channel collection, cast to
        /// ChannelList&lt;Vector3, string&gt;.
        /// </summary>
        public static readonly ChannelDeclaration<Vector3, Vector3> Position =
            new ChannelDeclaration<Vector3, Vector3>("Positions", ChannelBind.Vertex,
                new D3PositionFiller(), (name, channellAccess, capacity) => new PositionsChannel<Vector3>(channellAccess as ChannelList<Vector3, string>));
        /// <summary>
        /// Normals are stored in a NormalsChannel, whose transform uses the vector helper; capacity
        /// presizes its list.
        /// </summary>
        public static readonly ChannelDeclaration<Vector3, Vector3> Normal = new ChannelDeclaration<Vector3, Vector3>("Normals", ChannelBind.Vertex, new D3NormalFiller(),
            (name, channelAccess, capacity) => new NormalsChannel(capacity));
        /// <summary>
        /// Value-bound doubles default to 0.0 wherever they are filled.
        /// </summary>
        public static readonly ChannelDeclaration<double, Vector3> IsoValues = new ChannelDeclaration<double, Vector3>("IsoValues", ChannelBind.Value, new DefaultValueFiller<Vector3, double>());
        public static readonly ChannelDeclaration<IsInsideEnum, Vector3> IsInside = new ChannelDeclaration<IsInsideEnum, Vector3>("IsInside", ChannelBind.Value, new DefaultValueFiller<Vector3, IsInsideEnum>(IsInsideEnum.Out));
        public static readonly ChannelDeclaration<ColorScRGB, Vector3> Color = new ChannelDeclaration<ColorScRGB, Vector3>("Colors", ChannelBind.Vertex, new DefaultValueFiller<Vector3, ColorScRGB>());
        /// <summary>
        /// Stores Vector2 texture coordinates even though the geometry is three-dimensional.
        /// </summary>
        public static readonly ChannelDeclaration<Vector2, Vector3> TextureCoordinate = new ChannelDeclaration<Vector2, Vector3>("TextureCoordinates", ChannelBind.Vertex, new D3TextureCoordinateFiller());
        /// <summary>
        /// Each value is a pair of Vector3s, held in a dedicated PolygonNormalsChannel.
        /// </summary>
        public static readonly ChannelDeclaration<Tuple<Vector3, Vector3>, Vector3> PolygonNormal = new ChannelDeclaration<Tuple<Vector3, Vector3>, Vector3>("PolygonNormals", ChannelBind.Value, new PolygonNormalFiller(), (name, channelAccess, capacity) => new PolygonNormalsChannel(capacity));
    }
}
