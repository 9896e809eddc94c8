using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Two points: a segment, an edge or the corners of a box.
    /// </summary>
    [Serializable]
    public struct PointTuple<V> where V : struct, IVector<V, double>
    {
        public PointTuple(V point1, V point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public V Point1;
        public V Point2;

        /// <summary>
        /// Point2 minus Point1.
        /// </summary>
        public V Direction { get { var d = Point2; d.Minus(Point1); return d; } }

        public double Length { get { return Point1.Distance(Point2); } }

        public override string ToString() { return string.Format("{0} - {1}", Point1, Point2); }
    }
}
