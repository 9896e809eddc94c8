/*
 * Abstract base for curve meshers, adding serialization to the curve mesher contract and leaving
 * meshing and hashing to subclasses.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base class for generic meshers.
    /// </summary>
    public abstract class CurveMesher<V> : ICurveMesher<V>, ISerializable where V : struct, IVector<V, double>
    {
        public abstract bool Mesh(ICurve<V> curve, IMesh<V> mesh, ICurveMeshParameters<V> parameters);

        /// <summary>
        /// CurveMeshParameters passes its value hash list here, so the bytes written decide which
        /// parameter sets hash alike.
        /// </summary>
        public abstract void AddBytes(List<byte> bytes);

        public abstract void Serialize(ISerializationData data);
    }
}
