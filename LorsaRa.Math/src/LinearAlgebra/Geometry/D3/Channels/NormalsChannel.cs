/*
 * Channel holding one Vector3 normal per entry, starting empty, whose Transform rewrites every
 * stored normal through the given transformation.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Math.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels
{
    /// <summary>
    /// Normals channel
    /// </summary>
    public class NormalsChannel : GeometryChannel<string, Vector3, Vector3>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NormalsChannel(string name = "Normals")
            : base(name, new List<Vector3>())
        {
        }

        /// <summary>
        /// <see cref="LorsaRa.Math.LinearAlgebra.Geometry.D3.Channels.NormalsChannel"/>
        /// </summary>
        /// <param name="transformation">Transform normals using transformation.</param>
        public override void Transform(ITransformation<Vector3, double> transformation)
        {
            // Each entry is overwritten in place by TransformVector's result, so the list keeps
            // its count and order; an empty channel is left unchanged.
            for (int i = 0; i < Data.Count; i++)
            {
                Data[i] = transformation.TransformVector(Data[i]);
            }
        }
    }
}
