/*
 * An abstract base for 3D polylines built on the generic PolylineBase, adding plane
 * classification, 2D collapse and bounding-box support. Its static helpers chain loose segments
 * into polylines, find closest points on segment lists, and compute convex-hull indices through a
 * best-fit 2D projection. CreateOrientedBoundingBox rotates a transformed copy of the points so
 * they line up with the axes, measures the extent, then rotates the box back. Derived classes
 * supply the 2D equivalent and the convex hull.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public abstract class PolylineBase : PolylineBase<Vector3>, IPlaneIntersectable, I2DCollapsible, IGeometry
    {
        public abstract IGeometry<Vector2> CreateNonTransformed2DEquivalent();
        public abstract PolylineBase ConvexHull();

        public PolylineBase(INotifyChangeList<Vector3> points) : base(points)
        {
        }

        public PolylineBase(params Vector3[] points) : base(points)
        {
        }

        public PolylineBase()
        {
        }

        /// <summary>
        /// Greedily chains segments into point arrays and consumes the caller's list as it goes.
        /// For example, with (A,B), (C,B), (A,D): the chain starts [A,B] and grows from B to C,
        /// giving [A,B,C]. Nothing is near C, so it switches to the head A, and (A,D) prepends D to
        /// give [D,A,B,C]. With tolerance 0 no endpoint qualifies, so each segment becomes its own
        /// two-point array.
        /// </summary>
        public static List<Vector3[]> FromLines(IList<PointTuple<Vector3>> lines, double tolerance)
        {
            List<Vector3[]> result = new List<Vector3[]>();
            if (lines.Count == 0)
                return result;

            List<Vector3> currentLine = new List<Vector3>();
            PointTuple<Vector3> firstLine = lines[0];
            currentLine.Add(firstLine.Point1);
            currentLine.Add(firstLine.Point2);
            // p is the end currently being extended, starting at the tail; nextNext is true while
            // the tail is being extended.
            Vector3 p = firstLine.Point2;
            bool nextNext = true;
            // Removing from lines changes the caller's list. Every segment that is used is
            // removed, which stops it from being chained twice.
            lines.RemoveAt(0);
            while (lines.Count > 0)
            {
                int foundIndex = -1;
                // Squared distances are compared, so the limit starts at tolerance squared. Only
                // endpoints strictly closer than tolerance qualify, and the nearest one wins.
                double nearest = tolerance * tolerance;
                Vector3 nearstP = Vector3.Zero;
                for (int i = 0; i < lines.Count; i++)
                {
                    var next = lines[i];
                    var distance = next.Point1.DistanceSquared(p);
                    if (distance < nearest)
                    {
                        // The matching endpoint itself is not added; the chain takes the segment's
                        // other end. This keeps near-coincident joints from producing duplicate
                        // points.
                        nearstP = next.Point2;
                        foundIndex = i;
                        nearest = distance;
                    }

                    distance = next.Point2.DistanceSquared(p);
                    if (distance < nearest)
                    {
                        nearstP = next.Point1;
                        foundIndex = i;
                        nearest = distance;
                    }
                }
                if (foundIndex >= 0)
                {
                    p = nearstP;
                    lines.RemoveAt(foundIndex);
                    if (nextNext)
                        currentLine.Add(nearstP);
                    else
                        currentLine.Insert(0, nearstP);
                }
                else
                {
                    // The tail has no further neighbour, so extension switches to the head. New
                    // points are now inserted at index 0.
                    if (nextNext)
                    {
                        nextNext = false;
                        p = currentLine[0];
                    }
                    else
                    {
                        // Both ends are exhausted, so the chain is finished. If segments remain,
                        // the next one starts a new chain and extension returns to its tail.
                        result.Add(currentLine.ToArray());
                        if (lines.Count > 0)
                        {
                            firstLine = lines[0];
                            currentLine.Clear();
                            currentLine.Add(firstLine.Point1);
                            currentLine.Add(firstLine.Point2);
                            p = firstLine.Point2;
                            nextNext = true;
                            lines.RemoveAt(0);
                        }
                        else
                            return result;
                    }
                }
            }
            // Reached when the loop ends because a match used up the last segment. The current
            // chain always has at least two points here.
            if (currentLine.Count >= 2)
                result.Add(currentLine.ToArray());
            return result;
        }

        public override int Dimension => 3;

        /// <summary>
        /// The point counts as contained when the closest point over all segments matches it within
        /// tolerance in VectorEqual.
        /// </summary>
        public static bool Contains(IList<Line> segments, Vector3 point, double tolerance)
        {
            return ClosestPointTo(segments, point).VectorEqual(point, tolerance);
        }

        public static Vector3 ClosestPointTo(IList<Line> segments, Vector3 point)
        {
            return LinearAlgebra.Geometry.Helper.ClosestPointToCurves<Line, Vector3>(segments, point);
        }

        /// <summary>
        /// The points are projected onto their best-fit 2D plane and the 2D hull is computed. The
        /// returned indices are read as positions in the original 3D list.
        /// </summary>
        public static IList<int> ConvexHullIndices(IList<Vector3> points)
        {
            List<Vector2> points2D = new List<Vector2>(points.Count);
            LinearAlgebra.Helper.BestProjectionTo2D(points, points2D);
            return D2.PolylineBase.ConvexHullIndices(points2D);
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            return Helper.PlaneIntersection(normal, d, tolerance, Points);
        }

        /// <summary>
        /// Returns null for an empty polyline. The box is built from a transformed copy of the
        /// points, and the stored Points list is never changed.
        /// </summary>
        public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
        {
            if (Points.Count == 0)
                return null;

            List<Vector3> points = Points.ToList();
            if (transformation != null)
                transformation.TransformPoints(points);

            int ignore;
            List<Vector2> points2d = new List<Vector2>(points.Count);
            // ignore receives the coordinate axis that the projection drops, and
            // FindProbableRotation works in the remaining two axes.
            LinearAlgebra.Helper.BestProjectionTo2D(points, points2d, out ignore);
            var angle = LinearAlgebra.Geometry.D2.OrientedBoundingBox.FindProbableRotation(points2d);

            if (angle != 0.0)
            {
                Vector3 temp = Vector3.Zero;
                // A unit vector along the dropped axis, used as the rotation axis. Rotating by
                // -angle lines the points up with the axes.
                temp[ignore] = 1.0;

                MatrixD3 rev = MatrixD3.Rotation(temp, -angle);
                rev.TransformPoints(points);

                Vector3 p1, p2;
                LinearAlgebra.Helper.MinMaxCoordinates(points, out p1, out p2);

                // The centre is the midpoint of the min and max corners, and p2 - pt is the
                // half-extent. For example, corners (0,0,0) and (4,2,2) give centre (2,1,1) and
                // half-extent (2,1,1).
                Vector3 pt = (p1 + p2) / 2.0;
                var result = new OrientedBoundingBox(pt, p2 - pt);
                // Rotating by +angle undoes the alignment, so the box ends up around the points in
                // their original orientation.
                result.Transform(MatrixD3.Rotation(temp, angle));
                return result;
            }
            else
            {
                Vector3 p1, p2;
                LinearAlgebra.Helper.MinMaxCoordinates(points, out p1, out p2);

                Vector3 pt = (p1 + p2) / 2.0;
                return new OrientedBoundingBox(pt, p2 - pt);
            }
        }

        /// <summary>
        /// Only the given transformation is applied, because this class has no transformation of
        /// its own.
        /// </summary>
        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Helper.Grow(Points, ref minCorner, ref maxCorner, transformation);
        }
    }
}
