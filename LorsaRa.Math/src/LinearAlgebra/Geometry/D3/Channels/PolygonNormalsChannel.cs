using System;
using System.Collections.Generic;
using LorsaRa.Math.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels
{
    /// <summary>
    /// Channel storing polygon normals.
    /// </summary>
    /// <remarks>Each element of channel is tuple of two normals or all zeros indicating that there is no normal on say edge on polygon in said side.</remarks>
    public class PolygonNormalsChannel : GeometryChannel<string, Tuple<Vector3, Vector3>, Vector3>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PolygonNormalsChannel()
            : base("PolygonNormals", new List<Tuple<Vector3, Vector3>>())
        {
        }

        /// <summary>
        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels.PolygonNormalsChannel"/>
        /// </summary>
        /// <param name="transformation">Transform normals using transformation.</param>
        public override void Transform(ITransformation<Vector3, double> transformation)
        {
            // Tuples are immutable, so each element is replaced with a new tuple of transformed
            // vectors.
            for (int i = 0; i < Data.Count; i++)
            {
                Tuple<Vector3, Vector3> tuple = Data[i];
                Data[i] = new Tuple<Vector3, Vector3>(transformation.TransformVector(tuple.Item1),
                                                      transformation.TransformVector(tuple.Item2));
            }
        }

        /// <summary>
        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels.PolygonNormalsChannel"/>
        /// </summary>
        public override void AddDefault(int count)
        {
            // Zero pair means no normal on either side, matching what curves produce.
            for (int i = 0; i < count; i++)
                Add(Tuple.Create(Vector3.Zero, Vector3.Zero));
        }
    }
}
