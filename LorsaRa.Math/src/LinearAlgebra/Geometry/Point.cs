using System;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base class for all point objects.
    /// </summary>
    public abstract class Point<V> : Geometry<V>, IPoint<V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Creates an instance of a <see cref="Point{V}"/>.
        /// </summary>
        public Point()
        {
        }

        /// <inheritdoc />
        public override string Name
        {
            get { return Resources.Point; }
        }

        /// <inheritdoc />
        public override bool IsTransformable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether instance is valid.
        /// </summary>
        public bool IsValid
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override bool Equals(IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            // Any two points of this type compare equal; tolerances are not used because the point
            // has no stored coordinates of its own.
            if (!(other is Point<V>))
            {
                return false;
            }
            return true;
        }

        /// <inheritdoc />
        public override void AddSnapData(SnapData<V> snapData)
        {
            // The snap corner is the local origin, which is where this point sits before any
            // transformation.
            snapData.Corners.Add(new V());
        }

        /// <inheritdoc />
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {

        }

        /// <inheritdoc />
        public override void Serialize(ISerializationData data)
        {

        }
    }
}
