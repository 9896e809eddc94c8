using System;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels
{
    /// <summary>
    /// Common channels declarations for 3D space.
    /// </summary>
    public static class CommonChannels
    {
        /// <summary>
        /// Normals. All channels must have name of corresponding declarations.
        /// </summary>
        public static readonly ChannelDeclaration<Vector3, Vector3> Normal = new ChannelDeclaration<Vector3, Vector3>
                                                                                 ("Normals", ChannelBind.Vertex,
                                                                                  LorsaRa.Math.LinearAlgebra.Geometry.Channels.Helper.FillNormal, (v1, v2) => v1.VectorEqual(v2, 1e-06),
                                                                                  (name, channelAccess) =>
                                                                                  new NormalsChannel("Normals"));

        /// <summary>
        /// Polygon normals. All channels must have name of corresponding declarations.
        /// </summary>
        public static readonly ChannelDeclaration<Tuple<Vector3, Vector3>, Vector3> PolygonNormal = new ChannelDeclaration<Tuple<Vector3, Vector3>, Vector3>
                                                                                                         ("PolygonNormals", ChannelBind.Polygon,
                                                                                                          new PolygonNormalFiller(),
                                                                                                          (name, channelAccess) => new PolygonNormalsChannel());
    }
}
