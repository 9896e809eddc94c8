using LorsaRa.Common;
using System.Runtime.InteropServices;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A point intersection where point location and normal of the point is given.
    /// </summary>
    /// <typeparam name="V">Type of vector.</typeparam>
    [StructLayout(LayoutKind.Sequential)]
    public struct PointIntersection<V> 
        where V :struct, IVector<V, double>
    {
        private V _point;
        private V _normal;

        /// <summary>
        /// Creates an instance of a <see cref="PointIntersection{V}"/>.
        /// </summary>
        /// <param name="point">Intersection point.</param>
        /// <param name="normal">Normal of the face that contains the point.</param> 
        public PointIntersection(V point, V normal) 
        {
            _point = point;
            _normal = normal;
        }

        /// <summary>
        /// Creates an instance of a <see cref="PointIntersection{V}"/>.
        /// </summary>
        /// <param name="point">Intersection point.</param>
        public PointIntersection(V point)
        {
            // The normal defaults to the zero vector, so consumers cannot tell a missing normal
            // from a degenerate one.
            _point = point;
            _normal = new V();
        }

        /// <summary>
        /// A point intersection that is found.
        /// </summary>
        public V Point 
        { 
            get
            {
                return _point;
            }
        }

        /// <summary>
        /// Normal of the face that contains the point.
        /// </summary>
        public V Normal
        {
            get
            {
                return _normal;
            }
        }

        /// <summary>
        /// Transform this point intersection using the given transformation.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        /// <returns>Transformed point intersection.</returns>
        public PointIntersection<V> Transform(ITransformation<V, double> transformation)
        {
            // The point is transformed as a position and the normal as a direction, so
            // translations move the point but not the normal.
            return new PointIntersection<V>(transformation.TransformPoint(_point), transformation.TransformVector(_normal));
        }

        /// <summary>
        /// Metric space for <see cref="PointIntersection{V}"/>.
        /// </summary>
        public class MetricSpace : IMetricSpace<PointIntersection<V>, double>
        {
            /// <summary>
            /// Instance of this metric space.
            /// </summary>
            public static readonly MetricSpace Instance = new MetricSpace();

            /// <inheritdoc />
            public double Distance(PointIntersection<V> p1, PointIntersection<V> p2)
            {
                // Only positions are compared; normals do not affect distance.
                return p1.Point.Distance(p2.Point);
            }

            /// <inheritdoc />
            public double FastDistance(PointIntersection<V> p1, PointIntersection<V> p2)
            {
                // Squared distance avoids the square root and preserves order, so it is suitable
                // for comparisons only.
                return p1.Point.DistanceSquared(p2.Point);
            }
        }
    }
}
