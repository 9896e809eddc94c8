/*
 * Predefined two-dimensional channel declarations; each one registers itself in
 * CommonChannels<Vector2> when this class's static fields are initialized.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public static class CommonChannelsD2
    {
        /// <summary>
        /// Positions get a PositionsChannel built over the channel collection itself, which the
        /// as-cast expects to be a ChannelList&lt;Vector2, string&gt;; any other collection type
        /// passes null.
        /// </summary>
        public static readonly ChannelDeclaration<Vector2, Vector2> Position =
            new ChannelDeclaration<Vector2, Vector2>("Positions", ChannelBind.Vertex,
                new D2PositionFiller(), (name, channellAccess, capacity) => new PositionsChannel<Vector2>(channellAccess as ChannelList<Vector2, string>));
        /// <summary>
        /// Value-bound channel whose filled entries default to IsInsideEnum.Out; the colors below
        /// default to default(ColorScRGB).
        /// </summary>
        public static readonly ChannelDeclaration<IsInsideEnum, Vector2> IsInside = new ChannelDeclaration<IsInsideEnum, Vector2>("IsInside", ChannelBind.Value, new DefaultValueFiller<Vector2, IsInsideEnum>(IsInsideEnum.Out));
        public static readonly ChannelDeclaration<ColorScRGB, Vector2> Color = new ChannelDeclaration<ColorScRGB, Vector2>("Colors", ChannelBind.Vertex, new DefaultValueFiller<Vector2, ColorScRGB>());
        public static readonly ChannelDeclaration<Vector2, Vector2> TextureCoordinate = new ChannelDeclaration<Vector2, Vector2>("TextureCoordinates", ChannelBind.Vertex, new D2TextureCoordinateFiller());
    }
}
