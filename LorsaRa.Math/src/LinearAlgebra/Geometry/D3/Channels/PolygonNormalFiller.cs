/*
 * Fills a channel with pairs of normals taken from neighbouring UV cells of a meshed parametric
 * surface. Begin computes one normal per cell into a grid with a one-cell border, so a lookup one
 * step past an edge lands on the border rather than outside the array. FillNormal then reads two
 * grid cells chosen by the mesher's current state, and End discards the grid. For curve meshers no
 * grid is built and each value is a pair of zero vectors.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels
{
    /// <summary>
    /// Filler for polygon normals.
    /// </summary>
    /// <remarks>Tuple contains normals of neighbors points (UV - 1, UV) and (UV, UV + 1).</remarks>
    public class PolygonNormalFiller : ChannelFiller<Tuple<Vector3, Vector3>, Vector3>
    {
        /// <summary>
        /// Per-cell normals indexed [u + 1, v + 1], with the first and last rows and columns as the
        /// border; null after End and for curve meshers.
        /// </summary>
        private Vector3[,] _uvNormals;

        /// <summary>
        /// Gets 2D array representing UV normals. For parametric curves, this property returns null. - Not important for user
        /// </summary>
        public Vector3[,] UVNormals { get { return _uvNormals; } }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PolygonNormalFiller()
            : base(FillNormal, CompareNormal)
        {
        }

        /// <summary>
        /// Sets filler for data filling. Must by called before any filling.
        /// </summary>
        /// <param name="mesher">Parametric mesher to be set. Available for this object until <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels.PolygonNormalFiller.End"/>.</param>
        /// <param name="channel">Channel to be set. Available  for this object until <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels.PolygonNormalFiller.End"/>.</param>
        public override void Begin(IParametricMesher<Vector3> mesher, IChannel<string> channel)
        {
            base.Begin(mesher, channel);
            if (mesher is IParametricCurveMesher<Vector3>)
            {
                return;
            }

            if (mesher is IParametricSurfaceMesher<Vector3>)
            {
                IParametricSurfaceMesher<Vector3> surfaceMesher = mesher as IParametricSurfaceMesher<Vector3>;

                // One border cell on each side: USegCount 3 and VSegCount 2 give a 5 by 4 grid
                // with computed cells at [1..3, 1..2].
                int uc = surfaceMesher.USegCount + 2;
                int vc = surfaceMesher.VSegCount + 2;

                _uvNormals = new Vector3[uc, vc];

                for (int uvu = 0; uvu < uc - 2; uvu++)
                {
                    int uvup = uvu + 1;
                    for (int uvv = 0; uvv < vc - 2; uvv++)
                    {
                        int uvvp = uvv + 1;

                        // Normal of the triangle (u, v), (u + 1, v + 1), (u, v + 1), so UVIndexes
                        // must reach index USegCount and VSegCount.
                        Vector3 res = Plane.NormalFrom(surfaceMesher.Points[surfaceMesher.UVIndexes[uvu, uvv]],
                                                       surfaceMesher.Points[surfaceMesher.UVIndexes[uvup, uvvp]],
                                                       surfaceMesher.Points[surfaceMesher.UVIndexes[uvu, uvvp]]);
                        // A NaN normal falls back to the cell's other triangle on the same
                        // diagonal, which winds the same way in UV, so its normal faces the same
                        // side.
                        if (double.IsNaN(res.X1))
                        {
                            res = Plane.NormalFrom(surfaceMesher.Points[surfaceMesher.UVIndexes[uvu, uvv]],
                                                   surfaceMesher.Points[surfaceMesher.UVIndexes[uvup, uvv]],
                                                   surfaceMesher.Points[surfaceMesher.UVIndexes[uvup, uvvp]]);
                        }
                        _uvNormals[uvup, uvvp] = res;
                    }
                }
                // The V-direction border columns are always zero, whatever the surface's closure
                // in V.
                for (int i = 1; i < uc - 1; i++)
                {
                    _uvNormals[i, vc - 1] = new Vector3();
                    _uvNormals[i, 0] = new Vector3();
                }

                // When U is closed, the border rows copy the opposite interior rows, so row uc - 1
                // repeats row 1 and row 0 repeats row uc - 2; otherwise they are zero, meaning no
                // normal. The four corner cells are never assigned.
                if(surfaceMesher.UClosed)
                {
                    for (int i = 1; i < vc - 1; i++)
                    {
                        _uvNormals[uc - 1, i] = _uvNormals[1, i];
                        _uvNormals[0, i] = _uvNormals[uc - 2, i];
                    }
                }
                else
                {
                    for (int i = 1; i < vc - 1; i++)
                    {
                        _uvNormals[uc - 1, i] = new Vector3();
                        _uvNormals[0, i] = new Vector3();
                    }
                }

                return;
            }

            // Other mesher kinds are rejected, after base.Begin has already stored them.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Completes channel filling.
        /// </summary>
        public override void End()
        {
            base.End();
            // Clearing the grid matters because Begin for a curve mesher does not reset it.
            _uvNormals = null;
        }

        //FillInitialFunction
        private static Tuple<Vector3, Vector3> FillNormal(ChannelFiller<Tuple<Vector3, Vector3>, Vector3> filler)
        {
            // Reads the grid through the filler, which must be a PolygonNormalFiller prepared by
            // Begin.
            var f = filler as PolygonNormalFiller;
            if (filler.Mesher is IParametricCurveMesher<Vector3>)
            {
                return new Tuple<Vector3, Vector3>(Vector3.Zero, Vector3.Zero);
            }

            if (filler.Mesher is IParametricSurfaceMesher<Vector3>)
            {
                IParametricSurfaceMesher<Vector3> s = filler.Mesher as IParametricSurfaceMesher<Vector3>;
                if (s == null)
                {
                    throw new ArgumentException("Mesher has to be IParametricSurfaceMesher");
                }

                switch (s.State)
                {
                    case UniformParametricSurfaceMesher<Vector3>.MeshingState.MeshingPolylineHorizontal:
                        return new Tuple<Vector3, Vector3>(f.UVNormals[s.I, s.J], f.UVNormals[s.I, s.Jpp]);
                    case UniformParametricSurfaceMesher<Vector3>.MeshingState.MeshingPolylineVertical:
                        return new Tuple<Vector3, Vector3>(f.UVNormals[s.I, s.J], f.UVNormals[s.Ipp, s.J]);
                    default:
                        return new Tuple<Vector3, Vector3>(f.UVNormals[s.I, s.J], f.UVNormals[s.I, s.Jpp]);
                }
            }

            throw new NotSupportedException();
        }

        private static bool CompareNormal(Tuple<Vector3, Vector3> n1, Tuple<Vector3, Vector3> n2)
        {
            // Order-insensitive match within 1e-06 per vector, so (a, b) equals (b, a).
            return (n1.Item1.VectorEqual(n2.Item1, 1e-06) &&
                    n1.Item2.VectorEqual(n2.Item2, 1e-06)) ||
                   (n1.Item1.VectorEqual(n2.Item2, 1e-06) &&
                    n1.Item2.VectorEqual(n2.Item1, 1e-06));
        }
    }
}
