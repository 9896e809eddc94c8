/*
 * An axis-aligned 3D box kept as a min and a max corner, with Position and HalfSize as the
 * centre-and-extent view of the same box. Include widens the corners in place, and Transform
 * rebuilds them from the eight transformed corners. The static helpers do the point, line, box and
 * plane tests on raw corner pairs, and the instance methods pass their own corners to them. Line
 * tests hand the per-axis slab work to the D2 box helpers. Two shared instances are provided:
 * Infinite, which reports every test as a hit and ignores transforms, and Empty, a zero-size box
 * at the origin.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class BoundingBox : BoundingBox<Vector3>, IBoundingRegion
    {
        /// <summary>
        /// Rebuilds a box from the "Position" and "HalfSize" values that were serialized with it;
        /// the casts fail if either value is missing or has another type.
        /// </summary>
        public class Activator : BoundingBox<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                Vector3 position = (Vector3)data.GetPropertyValue("Position");
                Vector3 halfSize = (Vector3)data.GetPropertyValue("HalfSize");

                return new BoundingBox(position, halfSize);
            }
        }
        
        /// <summary>
        /// Centred at the origin with the largest representable half size. Its overrides make every
        /// intersection test succeed and make transforms do nothing, so it stays unbounded.
        /// </summary>
        private class InfiniteBox : BoundingBox
        {
            public InfiniteBox() : base(Vector3.Zero, Vector3.MaxValue) { }

            public override bool Intersects(IBoundingRegion<Vector3> boundingRegion, double tolerance = 0)
            {
                return true;
            }
            public override bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance = 0)
            {
                return true;
            }
            public override void Transform(ITransformation<Vector3, double> transformation)
            {
            }
            public override bool Intersects(Vector3 point, double tolerance = 0)
            {
                return true;
            }
        }


        /// <summary>
        /// Shared static instances, so changing one through Include or the corner fields changes it
        /// for every reader.
        /// </summary>
        public static readonly BoundingBox Infinite = new InfiniteBox();
        public static readonly BoundingBox Empty = new BoundingBox(Vector3.Zero, Vector3.Zero);



        public BoundingBox(Vector3 position, Vector3 halfSize) : base(position, halfSize) { }

        public BoundingBox() : base() { }

        #region IBoundingRegion implementation

        public IBoundingRegion BoundingRegion
        {
            get
            {
                return this;
            }
        }

        #endregion

        /// <summary>
        /// Passes twice the length of the half-size vector, which is the full diagonal; half size
        /// (1,2,2) has norm 3, giving 6.
        /// </summary>
        public override IBoundingSphere<Vector3> BoundingSphere
        {
            get
            {
                return new BoundingSphere(Position, HalfSize.Norm * 2);
            }
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Builds a new array on each call, so callers such as Transform can overwrite the corners
        /// in place.
        /// </summary>
        public override Vector3[] Corners
        {
            get
            {
                return CreateCorners(Position, HalfSize);
            }
        }

        /// <summary>
        /// Yields the ±Y, ±X and ±Z face planes lazily, rebuilding them on each enumeration. Each
        /// offset comes from HalfSize only, and Position is never applied.
        /// </summary>
        public IEnumerable<Plane> Planes
        {
            get
            {
                Vector3 hs = HalfSize;

                yield return new Plane(new Vector3(0, 1, 0), -hs.X2);
                yield return new Plane(new Vector3(0, -1, 0), -hs.X2);
                yield return new Plane(new Vector3(1, 0, 0), -hs.X1);
                yield return new Plane(new Vector3(-1, 0, 0), -hs.X1);
                yield return new Plane(new Vector3(0, 0, 1), -hs.X3);
                yield return new Plane(new Vector3(0, 0, -1), -hs.X3);
            }
        }

        /// <summary>
        /// A null region, or one with no bounding box, leaves this box unchanged. Otherwise the
        /// corners grow per axis: min (0,0,0) max (1,1,1) including min (-1,0.5,0) max (0.5,2,0.5)
        /// gives min (-1,0,0) max (1,2,1).
        /// </summary>
        public override void Include(IBoundingRegion<Vector3> bounding)
        {
            IBoundingBox<Vector3> bbox = bounding?.BoundingBox;
            if(bbox==null)return;

            Vector3.Max(ref MaxCorner, bbox.MaxCorner);
            Vector3.Min(ref MinCorner, bbox.MinCorner);
        }

        /// <summary>
        /// Widens per axis just enough to contain the point; the unit box including (2,-1,0.5)
        /// becomes min (0,-1,0) max (2,1,1).
        /// </summary>
        public override void Include(Vector3 point)
        {
            Vector3.Max(ref MaxCorner, point);
            Vector3.Min(ref MinCorner, point);
        }

        /// <summary>
        /// The result is the axis-aligned hull of the eight transformed corners, so a rotation
        /// enlarges the box. Half size (1,1,1) turned 45° about Z becomes (√2,√2,1). With a null
        /// transformation the corners are only re-sorted into min and max.
        /// </summary>
        public override void Transform(ITransformation<Vector3, double> transformation)
        {
            Vector3[] corners = Corners;

            transformation?.TransformPoints(corners);

            Vector3 max, min;
            corners.MinMaxCoordinates(out min, out max);

            MinCorner = min;
            MaxCorner = max;
        }

        /// <summary>
        /// Unlike Transform, this keeps the box's orientation instead of enlarging it, and it
        /// leaves this box untouched.
        /// </summary>
        public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
        {
            OrientedBoundingBox result = new OrientedBoundingBox(Position, HalfSize);
            if (transformation != null)
                result.Transform(transformation);
            return result;
        }

        /// <summary>
        /// Stores the corners as given, with no check that minCorner ≤ maxCorner on every axis.
        /// </summary>
        public static BoundingBox FromCorners(Vector3 minCorner, Vector3 maxCorner)
        {
            return new BoundingBox() { MinCorner = minCorner, MaxCorner = maxCorner };
        }

        /// <summary>
        /// Returns null for a null or empty list rather than an empty box.
        /// </summary>
        public static BoundingBox FromPoints(IList<Vector3> points)
        {
            if (points.IsNullOrEmpty()) return null;

            Vector3 min, max;
            points.MinMaxCoordinates(out min, out max);

            return FromCorners(min, max);
        }

        /// <summary>
        /// Leaves position and halfSize untouched and returns false when there are no points. For
        /// (0,0,0) and (4,2,-2), min is (0,0,-2) and max is (4,2,0), so position is (2,1,-1) and
        /// halfSize is (2,1,1).
        /// </summary>
        public static bool FromPoints(Vector3[] points, ref Vector3 position, ref Vector3 halfSize)
        {
            if (points == null || points.Length == 0) return false;

            Vector3 max, min;
            points.MinMaxCoordinates(out min, out max);
            position = (max + min) / 2.0;
            halfSize = max - position;

            return true;
        }

        /// <summary>
        /// Corners 0–3 lie on the −Y face and 4–7 on the +Y face, each going (−X,+Z), (+X,+Z),
        /// (+X,−Z), (−X,−Z). This makes corner k sit directly below corner k+4.
        /// </summary>
        public static Vector3[] CreateCorners(Vector3 position, Vector3 halfSize)
        {
            return new Vector3[8] {  position + new Vector3(-halfSize.X1, -halfSize.X2, halfSize.X3),
                                     position + new Vector3(halfSize.X1, -halfSize.X2, halfSize.X3),
                                     position + new Vector3(halfSize.X1, -halfSize.X2, -halfSize.X3),
                                     position + new Vector3(-halfSize.X1, -halfSize.X2, -halfSize.X3),

                                     position + new Vector3(-halfSize.X1, halfSize.X2, halfSize.X3),
                                     position + new Vector3(halfSize.X1, halfSize.X2, halfSize.X3),
                                     position + new Vector3(halfSize.X1, halfSize.X2, -halfSize.X3),
                                     position + new Vector3(-halfSize.X1, halfSize.X2, -halfSize.X3)};
        }

        /// <summary>
        /// The result is axis-aligned in the target space, and with eight corners FromPoints never
        /// returns null here.
        /// </summary>
        public static BoundingBox Create(Vector3 position, Vector3 halfSize, ITransformation<Vector3, double> transformation)
        {
            Vector3[] corners = CreateCorners(position, halfSize);

            transformation?.TransformPoints(corners);

            return FromPoints(corners);
        }


        #region Interface implementations

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            return Intersection(MinCorner, MaxCorner, normal, d, tolerance);
        }

        /// <summary>
        /// Bounds are inclusive, and each side moves out by tolerance; a negative tolerance shrinks
        /// the box instead.
        /// </summary>
        public override bool Intersects(Vector3 point, double tolerance = 0)
        {
            return MinCorner.X1 - tolerance <= point.X1 && MinCorner.X2 - tolerance <= point.X2 && MinCorner.X3 - tolerance <= point.X3 &&
                    MaxCorner.X1 + tolerance >= point.X1 && MaxCorner.X2 + tolerance >= point.X2 && MaxCorner.X3 + tolerance >= point.X3;
        }

        /// <summary>
        /// Tests the line against the six face planes in the order +X, −X, +Y, −Y, +Z, −Z. A hit is
        /// kept only when it lies on the box within tolerance, and it is appended with that face's
        /// outward axis normal. The buffer is never cleared. A line through an edge or corner can
        /// add the same point once for each face that meets there.
        /// </summary>
        public override void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance = 0)
        {
            Vector3 pt = Vector3.Zero;
            Vector3 minC = MinCorner;
            Vector3 maxC = MaxCorner;

            if (Plane.Plane23Intersection(maxC.X1, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E1));
            if (Plane.Plane23Intersection(minC.X1, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E1Negated));

            if (Plane.Plane31Intersection(maxC.X2, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E2));
            if (Plane.Plane31Intersection(minC.X2, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E2Negated));

            if (Plane.Plane12Intersection(maxC.X3, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E3));
            if (Plane.Plane12Intersection(minC.X3, lineStart, lineDirection, lineType, ref pt) && Intersects(pt, tolerance))
                buffer.Add(new PointIntersection<Vector3>(pt, Vector3.E3Negated));
        }

        public override bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance = 0)
        {
            return Intersects(ref lineStart, ref lineDirection, lineType, ref MinCorner, ref MaxCorner, tolerance);
        }

        /// <summary>
        /// Compound regions and oriented boxes handle the test themselves with the arguments
        /// swapped. Two axis-aligned boxes are separated if they miss on any axis, so x ranges
        /// [0,1] and [1.05,2] still overlap with tolerance 0.1. Any other region type throws.
        /// </summary>
        public override bool Intersects(IBoundingRegion<Vector3> boundingRegion, double tolerance = 0)
        {
            if (boundingRegion is CompoundBoundingRegion<Vector3> || boundingRegion is OrientedBoundingBox<Vector3>)
                return boundingRegion.Intersects(this, tolerance);

            if (boundingRegion is BoundingBox)
            {
                BoundingBox bb = boundingRegion as BoundingBox;
                if (MinCorner.X1 > bb.MaxCorner.X1 + tolerance || bb.MinCorner.X1 > MaxCorner.X1 + tolerance) return false;
                if (MinCorner.X2 > bb.MaxCorner.X2 + tolerance || bb.MinCorner.X2 > MaxCorner.X2 + tolerance) return false;
                if (MinCorner.X3 > bb.MaxCorner.X3 + tolerance || bb.MinCorner.X3 > MaxCorner.X3 + tolerance) return false;
                return true;
            }

            throw new NotSupportedException();
        }
        #endregion

        #region Helper Methods



        /// <summary>
        /// Slab test. The parameter range starts unbounded, and each axis whose direction component
        /// is non-zero narrows tmin and tmax for that axis's slab. An axis parallel to the line
        /// fails at once if the start coordinate lies outside the slab.
        /// </summary>
        public static bool Intersects(ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, ref Vector3 minCorner, ref Vector3 maxCorner, double tolerance)
        {
            double tmin = double.MinValue;
            double tmax = double.MaxValue;

            if (!lineDirection.X1.Equal0Safe(double.Epsilon))
                D2.BoundingBox.LineFactorsComputation(minCorner.X1 - tolerance, maxCorner.X1 + tolerance, lineStart.X1, lineDirection.X1, ref tmin, ref tmax);
            else if (!D2.BoundingBox.CanLineIntersect(minCorner.X1 - tolerance, maxCorner.X1 + tolerance, lineStart.X1))
                return false;

            if (!lineDirection.X2.Equal0Safe(double.Epsilon))
                D2.BoundingBox.LineFactorsComputation(minCorner.X2 - tolerance, maxCorner.X2 + tolerance, lineStart.X2, lineDirection.X2, ref tmin, ref tmax);
            else if (!D2.BoundingBox.CanLineIntersect(minCorner.X2 - tolerance, maxCorner.X2 + tolerance, lineStart.X2))
                return false;

            if (!lineDirection.X3.Equal0Safe(double.Epsilon))
                D2.BoundingBox.LineFactorsComputation(minCorner.X3 - tolerance, maxCorner.X3 + tolerance, lineStart.X3, lineDirection.X3, ref tmin, ref tmax);
            else if (!D2.BoundingBox.CanLineIntersect(minCorner.X3 - tolerance, maxCorner.X3 + tolerance, lineStart.X3))
                return false;

            // An empty range means the slabs never overlap along the line.
            if (tmin > tmax)
                return false;

            // A Line accepts any parameter. A Ray needs some t ≥ 0, and a Segment needs overlap
            // with [0,1], its end being lineStart + lineDirection. Thus tmin 1.5, tmax 2 rejects a
            // Segment but accepts a Ray.
            switch (lineType)
            {
                case LineTypes.Line: return true;
                case LineTypes.Ray: if (tmax < 0) return false; break;
                case LineTypes.Segment: if (tmin > 1 || tmax < 0) return false; break;
            }

            return true;
        }


        public static bool Intersects(Vector3 minCorner, Vector3 maxCorner, Vector3 point, double tolerance)
        {
            return minCorner.X1 - tolerance <= point.X1 && minCorner.X2 - tolerance <= point.X2 && minCorner.X3 - tolerance <= point.X3 &&
                    maxCorner.X1 + tolerance >= point.X1 && maxCorner.X2 + tolerance >= point.X2 && maxCorner.X3 + tolerance >= point.X3;
        }

        /// <summary>
        /// Picks the two corners that lie furthest along and furthest against the normal. pMin
        /// takes the max coordinate wherever the normal component is ≥ 0, so for x in [0,2] and
        /// normal (1,0,0), pMin.X1 is 2 and pMax.X1 is 0.
        /// </summary>
        public static PlaneIntersection Intersection(Vector3 minCorner, Vector3 maxCorner, Vector3 planeNormal, double planeD, double tolerance)
        {
            Vector3 pMin = minCorner;
            Vector3 pMax = maxCorner;

            if (planeNormal.X1 >= 0)
            {
                pMin.X1 = maxCorner.X1;
                pMax.X1 = minCorner.X1;
            }
            if (planeNormal.X2 >= 0)
            {
                pMin.X2 = maxCorner.X2;
                pMax.X2 = minCorner.X2;
            }
            if (planeNormal.X3 >= 0)
            {
                pMin.X3 = maxCorner.X3;
                pMax.X3 = minCorner.X3;
            }


            PlaneIntersection iMin = Plane.Intersection(planeNormal, planeD, pMin, tolerance);
            PlaneIntersection iMax = Plane.Intersection(planeNormal, planeD, pMax, tolerance);

            // If the two extreme corners are classified differently, the box straddles the plane.
            // Otherwise every corner is on the same side as them.
            if (iMin != iMax)
                return PlaneIntersection.Intersects;
            else
                return iMin;
        }
        
        /// <summary>
        /// Same per-axis separation rule as the instance test between boxes, applied to raw
        /// corners.
        /// </summary>
        public static bool Intersects(Vector3 minCorner, Vector3 maxCorner, Vector3 secondMinCorner, Vector3 secondMaxCorner, double tolerance)
        {
            if (minCorner.X1 > secondMaxCorner.X1 + tolerance || secondMinCorner.X1 > maxCorner.X1 + tolerance) return false;
            if (minCorner.X2 > secondMaxCorner.X2 + tolerance || secondMinCorner.X2 > maxCorner.X2 + tolerance) return false;
            if (minCorner.X3 > secondMaxCorner.X3 + tolerance || secondMinCorner.X3 > maxCorner.X3 + tolerance) return false;
            return true;
        }

        #endregion
    }
}
