/*
 * Represents a two-dimensional axis-aligned box, set either by centre and half size or by its min
 * and max corners. Instance members grow the box in place (Include) and refit it around its
 * transformed corners (Transform). They also derive a circumscribing BoundingSphere or an
 * OrientedBoundingBox, and test the box against points, other regions and lines. For lines, a slab
 * test built on LineFactorsComputation and CanLineIntersect decides whether the line hits, while
 * IntersectionPoints checks each of the four sides and keeps the hits that lie on the box. Static
 * factories build boxes from corners or point sets, and the nested Activator rebuilds one from
 * deserialized Position and HalfSize.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System.Runtime.CompilerServices;
using LA = LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class BoundingBox : BoundingBox<Vector2>, ILineIntersectable<Vector2>
    {
        /// <summary>
        /// Infinite answers every point, region and line test with true and ignores Transform; its
        /// half size is Vector2.MaxValue around the origin.
        /// </summary>
        public static readonly BoundingBox Infinite = new InfiniteBox();
        /// <summary>
        /// A zero-size box at the origin.
        /// </summary>
        public static readonly BoundingBox Empty = new BoundingBox(Vector2.Zero, Vector2.Zero);



        public BoundingBox(Vector2 position, Vector2 halfSize)
            : base(position, halfSize)
        {

        }

        /// <summary>
        /// Used by FromCorners, which then sets MinCorner and MaxCorner through an object
        /// initializer.
        /// </summary>
        public BoundingBox()
        {

        }

        public override IBoundingSphere<Vector2> BoundingSphere
        {
            get
            {
                // The circle passes through all four corners, so its diameter is the box diagonal,
                // twice the half-size norm; a half size of (3, 4) gives a diameter of 10.
                return new BoundingSphere(Position, HalfSize.Norm * 2d);
            }
        }

        public override int Dimension
        {
            get
            {
                return 2;
            }
        }

        public override Vector2[] Corners
        {
            get
            {
                // A new array is built on every read, so callers can change it without touching
                // the box.
                return CreateCorners(Position, HalfSize);
            }
        }

        public override void Include(IBoundingRegion<Vector2> bounding)
        {
            // A null region leaves the box unchanged.
            if (bounding == null)
            {
                return;
            }

            // Only the other region's axis-aligned bounds are used, so including a circle adds its
            // enclosing square.
            IBoundingBox<Vector2> box = bounding.BoundingBox;

            // MaxCorner and MinCorner are passed by ref and updated in place, so the box grows
            // itself rather than returning a new one.
            Vector2.Max(ref MaxCorner, box.MaxCorner);
            Vector2.Min(ref MinCorner, box.MinCorner);
        }

        public override void Include(Vector2 point)
        {
            Vector2.Max(ref MaxCorner, point);
            Vector2.Min(ref MinCorner, point);
        }

        public override void Transform(ITransformation<Vector2, double> transformation)
        {
            // Corners returns a fresh copy, so transforming it in place does not move the box
            // until the new corners are assigned below.
            Vector2[] corners = Corners;

            if (transformation != null)
            {
                // With a null transformation the corners stay as they are and the box is refitted
                // to itself, unchanged.
                transformation.TransformPoints(corners);
            }

            Vector2 maxCorner;
            Vector2 minCorner;

            // The result is the axis-aligned box around the transformed corners and can be larger
            // than before: a box with half size (1, 1) rotated by 45 degrees gets a half size of
            // about 1.414 on both axes.
            LinearAlgebra.Helper.MinMaxCoordinates(corners, out minCorner, out maxCorner);

            this.MinCorner = minCorner;
            this.MaxCorner = maxCorner;
        }

        public override OrientedBoundingBox<Vector2> CreateOrientedBoundingBox(ITransformation<Vector2, double> transformation)
        {
            // The oriented box starts as an exact copy of this one and then takes the
            // transformation, so a rotation keeps a tight fit instead of growing the box as
            // Transform does.
            OrientedBoundingBox obb = new OrientedBoundingBox(this.Position, this.HalfSize);


            if (transformation != null)
            {
                obb.Transform(transformation);
            }

            return obb;
        }

        public static BoundingBox FromCorners(Vector2 minCorner, Vector2 maxCorner)
        {
            // The corners are taken as given; nothing here checks that minCorner is below
            // maxCorner on each axis.
            return new BoundingBox
            {
                MinCorner = minCorner,
                MaxCorner = maxCorner
            };
        }

        public static BoundingBox FromPoints(IList<Vector2> points)
        {
            // Null or empty input returns null rather than an empty box.
            if (points.IsNullOrEmpty())
            {
                return null;
            }

            Vector2 max, min;
            LinearAlgebra.Helper.MinMaxCoordinates(points, out min, out max);

            return FromCorners(min, max);
        }

        /// <summary>
        /// On null or empty input this returns false and leaves position and halfSize as they were;
        /// otherwise it writes the centre and half size of the points' extent. For points (0, 0)
        /// and (4, 2), position becomes (2, 1) and halfSize becomes (2, 1).
        /// </summary>
        public static bool FromPoints(Vector2[] points, ref Vector2 position, ref Vector2 halfSize)
        {
            if (points == null || points.Length == 0)
            {
                return false;
            }

            Vector2 max, min;
            LinearAlgebra.Helper.MinMaxCoordinates(points, out min, out max);

            position = (min + max) / 2d;
            halfSize = max - position;

            return true;
        }

        public static BoundingBox FromPoints(IList<Vector2> points, int startPoint, int length)
        {
            // Only the whole list is checked for emptiness; startPoint and length select the range
            // that MinMaxCoordinates reads.
            if (points.IsNullOrEmpty())
            {
                return null;
            }

            Vector2 max, min;
            LinearAlgebra.Helper.MinMaxCoordinates(points, startPoint, length, out min, out max);

            Vector2 pos = (min + max) / 2d;
            Vector2 half = max - pos;

            return new BoundingBox(pos, half);
        }

        public static Vector2[] CreateCorners(Vector2 position, Vector2 halfSize)
        {
            // Corners run from the min corner through (max X, min Y), the max corner and (min X,
            // max Y), which is counter-clockwise when both half sizes are positive.
            return new Vector2[]
            {
                position + new Vector2(-halfSize.X1, -halfSize.X2),
                position + new Vector2(halfSize.X1, -halfSize.X2),
                position + new Vector2(halfSize.X1, halfSize.X2),
                position + new Vector2(-halfSize.X1, halfSize.X2)
            };
        }

        public override bool Intersects(Vector2 point, double tolerance)
        {
            // Inclusive test on every side, with tolerance widening the box by that amount in each
            // direction.
            return MinCorner.X1 - tolerance <= point.X1 &&
                   MinCorner.X2 - tolerance <= point.X2 &&
                   MaxCorner.X1 + tolerance >= point.X1 &&
                   MaxCorner.X2 + tolerance >= point.X2;
        }

        /// <summary>
        /// Tests each of the four side lines and keeps every hit that lies within the box widened
        /// by tolerance, using the side's outward axis as the normal. Hits come in the order +X,
        /// -X, +Y, -Y, not sorted along the line, and a line through a corner can report that
        /// corner once for each side meeting there.
        /// </summary>
        public override void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            // The same variable is reused for every side; it is read only when that side's call
            // returned true.
            Vector2 point = Vector2.Zero;

            Vector2 minCorner = this.MinCorner;
            Vector2 maxCorner = this.MaxCorner;

            if (Line.XValueIntersection(maxCorner.X1, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E1));
            }
            if (Line.XValueIntersection(minCorner.X1, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E1Negated));
            }


            if (Line.YValueIntersection(maxCorner.X2, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E2));
            }
            if (Line.YValueIntersection(minCorner.X2, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E2Negated));
            }
        }



        public override bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            return Intersects(ref lineStart, ref lineDirection, lineType, MinCorner, MaxCorner, tolerance);
        }

        public override bool Intersects(IBoundingRegion<Vector2> boundingRegion, double tolerance)
        {
            // Two boxes overlap unless one lies entirely past the other on some axis, with
            // tolerance loosening each comparison.
            if (boundingRegion is BoundingBox)
            {
                BoundingBox other = boundingRegion as BoundingBox;

                if (MinCorner.X1 > other.MaxCorner.X1 + tolerance || MinCorner.X2 > other.MaxCorner.X2 + tolerance)
                {
                    return false;
                }

                if (MaxCorner.X1 < other.MinCorner.X1 - tolerance || MaxCorner.X2 < other.MinCorner.X2 - tolerance)
                {
                    return false;
                }

                return true;
            }
            else
            {
                // Any other region type runs its own test, with this box as the argument.
                return boundingRegion.Intersects(this, tolerance);
            }
        }





        /// <summary>
        /// Slab test: the line is start + t * direction, and each axis narrows the interval [tmin,
        /// tmax] of t over which the point lies inside the box widened by tolerance. A Segment is
        /// taken as t in [0, 1], so lineDirection must be the full segment vector; a Ray is taken
        /// as t &gt;= 0.
        /// </summary>
        public static bool Intersects(ref Vector2 lineStart, ref Vector2 lineDirection, LineTypes lineType, Vector2 minCorner, Vector2 maxCorner, double tolerance)
        {
            // Starting at the extreme doubles leaves the interval unbounded for any axis the
            // direction runs parallel to.
            double tmin = double.MinValue, tmax = double.MaxValue;

            // Comparing with double.Epsilon treats only a zero component as parallel; a parallel
            // line never crosses that slab, so it can hit only if its start already lies within
            // it.
            if (!DoubleHelper.Equal0Safe(lineDirection.X1, double.Epsilon))
            {
                LineFactorsComputation(minCorner.X1 - tolerance, maxCorner.X1 + tolerance, lineStart.X1, lineDirection.X1, ref tmin, ref tmax);
            }
            else
            {
                if (!CanLineIntersect(minCorner.X1 - tolerance, maxCorner.X1 + tolerance, lineStart.X1))
                {
                    return false;
                }
            }

            if (!DoubleHelper.Equal0Safe(lineDirection.X2, double.Epsilon))
            {
                LineFactorsComputation(minCorner.X2 - tolerance, maxCorner.X2 + tolerance, lineStart.X2, lineDirection.X2, ref tmin, ref tmax);
            }
            else
            {
                if (!CanLineIntersect(minCorner.X2 - tolerance, maxCorner.X2 + tolerance, lineStart.X2))
                {
                    return false;
                }
            }

            // The interval is empty when the entry into one slab comes after the exit from the
            // other.
            if (tmin > tmax)
            {
                return false;
            }

            // Example: start (-2, 0.5), direction (1, 0), box from (0, 0) to (1, 1), zero
            // tolerance. The X slab gives t from 2 to 3, and the Y start 0.5 lies inside, so Line
            // and Ray return true but Segment returns false because tmin 2 exceeds 1.
            switch (lineType)
            {
                case LineTypes.Ray:
                    // A ray misses when the whole overlap lies behind its start.
                    if (tmax < 0)
                    {
                        return false;
                    }
                    return tmax >= tmin;

                case LineTypes.Segment:
                    if (tmin > 1 || tmax < 0)
                    {
                        return false;
                    }
                    return tmax >= tmin;


                case LineTypes.Line:
                default:
                    return tmax >= tmin;
            }


        }

        /// <summary>
        /// The same inclusive point test as the instance method, for callers that hold only the
        /// corners.
        /// </summary>
        public static bool Intersects(Vector2 minCorner, Vector2 maxCorner, Vector2 point, double tolerance)
        {
            return minCorner.X1 - tolerance <= point.X1 &&
                   minCorner.X2 - tolerance <= point.X2 &&
                   maxCorner.X1 + tolerance >= point.X1 &&
                   maxCorner.X2 + tolerance >= point.X2;
        }

        /// <summary>
        /// Static form of the instance IntersectionPoints: it derives the corners from centre and
        /// half size first, and the results and their order match.
        /// </summary>
        public static void IntersectionPoints(Vector2 position, Vector2 halfSize, List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            Vector2 minCorner = position - halfSize;
            Vector2 maxCorner = position + halfSize;

            Vector2 point = Vector2.Zero;

            if (Line.XValueIntersection(maxCorner.X1, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(minCorner, maxCorner, point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E1));
            }
            if (Line.XValueIntersection(minCorner.X1, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(minCorner, maxCorner, point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E1Negated));
            }


            if (Line.YValueIntersection(maxCorner.X2, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(minCorner, maxCorner, point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E2));
            }
            if (Line.YValueIntersection(minCorner.X2, tolerance, lineStart, lineDirection, lineType, ref point) && Intersects(minCorner, maxCorner, point, tolerance))
            {
                buffer.Add(new PointIntersection<Vector2>(point, Vector2.E2Negated));
            }
        }

        /// <summary>
        /// Symmetric separating-axis check on both axes; boxes that only touch count as
        /// intersecting.
        /// </summary>
        public static bool Intersects(Vector2 minCorner, Vector2 maxCorner, Vector2 secondMinCorner, Vector2 secondMaxCorner, double tolerance)
        {
            if (minCorner.X1 > (secondMaxCorner.X1 + tolerance) || secondMinCorner.X1 > (maxCorner.X1 + tolerance))
            {
                return false;
            }

            if (minCorner.X2 > (secondMaxCorner.X2 + tolerance) || secondMinCorner.X2 > (maxCorner.X2 + tolerance))
            {
                return false;
            }

            return true;
        }



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LineFactorsComputation(double minCorner, double maxCorner, double lineStart, double lineDirection, ref double tmin, ref double tmax)
        {
            // The reciprocal is taken once and reused; callers reach this only with a non-zero
            // direction.
            lineDirection = 1 / lineDirection;

            double t1 = (minCorner - lineStart) * lineDirection;
            double t2 = (maxCorner - lineStart) * lineDirection;

            // A negative direction makes t1 the exit and t2 the entry, so their roles swap. tmin
            // only grows and tmax only shrinks, keeping the intersection of all slabs seen so far.
            if (t1 > t2)
            {
                if (t2 > tmin)
                {
                    tmin = t2;
                }

                if (t1 < tmax)
                {
                    tmax = t1;
                    return;
                }
            }
            else
            {
                if (t1 > tmin)
                {
                    tmin = t1;
                }

                if (t2 < tmax)
                {
                    tmax = t2;
                }
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool CanLineIntersect(double minValue, double maxValue, double value)
        {
            // Inclusive range check, used for axes where the line runs parallel.
            return value >= minValue && value <= maxValue;
        }

        public new class Activator : BoundingBox<Vector2>.Activator
        {
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                // Rebuilds the box from its stored Position and HalfSize properties.
                Vector2 position = (Vector2)data.GetPropertyValue("Position");
                Vector2 halfSize = (Vector2)data.GetPropertyValue("HalfSize");

                return new BoundingBox(position, halfSize);
            }
        }

        private class InfiniteBox : BoundingBox
        {
            /// <summary>
            /// The MaxValue half size keeps the corner-based members defined, while the overrides
            /// below answer without looking at the size.
            /// </summary>
            public InfiniteBox() : base(Vector2.Zero, Vector2.MaxValue)
            {

            }

            public override bool Intersects(Vector2 point, double tolerance)
            {
                return true;
            }

            public override bool Intersects(IBoundingRegion<Vector2> boundingRegion, double tolerance)
            {
                return true;
            }

            /// <summary>
            /// Transform is ignored, so the shared Infinite instance keeps its extent.
            /// </summary>
            public override void Transform(ITransformation<Vector2, double> transformation)
            {
                return;
            }

            public override bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                return true;
            }
        }
    }
}
