using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Geometry helpers for any dimension.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// True when <paramref name="point"/> lies within <paramref name="tolerance"/> of the line, ray or
        /// segment from <paramref name="lineStart"/> along <paramref name="lineDirection"/>.
        /// </summary>
        public static bool LineContains<V>(this V point, V lineStart, V lineDirection, LineTypes lineType, double tolerance)
            where V : struct, IVector<V, double>
        {
            var toPoint = point;
            toPoint.Minus(lineStart);
            double lengthSquared = lineDirection.NormSquared;

            if (lengthSquared == 0)
                return toPoint.NormSquared <= tolerance * tolerance;

            double t = toPoint.DotProduct(lineDirection) / lengthSquared;
            double margin = tolerance / System.Math.Sqrt(lengthSquared);

            if (lineType != LineTypes.Line && t < -margin)
                return false;
            if (lineType == LineTypes.Segment && t > 1 + margin)
                return false;

            var closest = lineDirection;
            closest.Product(t);
            closest.Plus(lineStart);
            return closest.DistanceSquared(point) <= tolerance * tolerance;
        }

        public static bool IsBorder(GeometryWithBorderModes mode)
        {
            return mode != GeometryWithBorderModes.Interior;
        }

        public static bool IsInterior(GeometryWithBorderModes mode)
        {
            return mode != GeometryWithBorderModes.Border;
        }

        /// <summary>
        /// The axis-aligned box with the given corners.
        /// </summary>
        public static IBoundingBox<V> CreateBoundingBox<V>(V minCorner, V maxCorner) where V : struct, IVector<V, double>
        {
            var position = minCorner;
            position.Plus(maxCorner);
            position.Product(0.5);
            var halfSize = maxCorner;
            halfSize.Minus(minCorner);
            halfSize.Product(0.5);
            object box = position is Vector2 p2
                ? new D2.BoundingBox(p2, (Vector2)(object)halfSize)
                : (object)new D3.BoundingBox((Vector3)(object)position, (Vector3)(object)halfSize);
            return (IBoundingBox<V>)box;
        }
    }
}
