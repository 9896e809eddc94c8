/*
 * Answers line and point queries against a two-dimensional triangle mesh, given as a point array
 * and an index array in which each consecutive triple forms one triangle. The constructor builds a
 * bounding volume hierarchy over per-triangle axis-aligned boxes. Every query first collects
 * candidate triangle ids from it into a per-thread buffer, tests only those triangles exactly, and
 * then clears the buffer so the next query on that thread starts empty. Line queries test the
 * three triangle edges as segments, and point queries use a barycentric test.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class TriangleMeshIntersectable : IIntersectable<Vector2>, ILineIntersectable<Vector2>, IPointIntersectable<Vector2>
    {
        /// <summary>
        /// Shared vertex positions; triangles refer to them by index.
        /// </summary>
        private Vector2[] _points;

        /// <summary>
        /// Triangle t uses entries 3t, 3t+1 and 3t+2; for example, triangle 2 reads indices 6, 7
        /// and 8.
        /// </summary>
        private int[] _indices;

        private BoundingVolumeHierarchy<int, Vector2> _bvh;

        // Used to allocate candidates of triangles
        // Declared ThreadStatic so nothing needs to be synchronized.
        [ThreadStatic]
        private static List<int> _buffer;

        public TriangleMeshIntersectable(Vector2[] points, int[] indices)
        {
            _points = points;
            _indices = indices;
            _bvh = CreateBVH(points, indices);
        }

        public void IntersectionPoints(List<PointIntersection<Vector2>> intersectionPoints, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> candidates = Buffer;
            // Appends the hierarchy's candidate triangle ids for this line to the buffer.
            _bvh.AddIntersectables(candidates, ref lineStart, ref lineDirection, lineType, tolerance);

            // No candidate, simply return
            if (candidates.Count == 0)
            {
                return;
            }

            Vector2 intersectionPoint = Vector2.Zero;
            // Candidates are walked from the end, so points are added in the reverse of collection
            // order.
            for (int i = candidates.Count - 1; i >= 0 ; --i)
            {
                int candidateId = candidates[i];
                Vector2 p1 = _points[_indices[candidateId * 3]];
                Vector2 p2 = _points[_indices[candidateId * 3 + 1]];
                Vector2 p3 = _points[_indices[candidateId * 3 + 2]];

                // Edges run p1 to p2, p2 to p3 and p3 to p1, each tested as a segment;
                // intersectionPoint is overwritten by every successful call and copied into the
                // result right away.
                if (Line.LinesIntersectionPoint(p1, p2 - p1, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance, ref intersectionPoint))
                {
                    // The reported normal is the unit perpendicular of the edge direction; an edge
                    // shared by two candidate triangles is tested once per triangle and can add
                    // the same point twice.
                    intersectionPoints.Add(new PointIntersection<Vector2>(intersectionPoint, (p2 - p1).Perpendicular.Normalized));
                }
                if (Line.LinesIntersectionPoint(p2, p3 - p2, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance, ref intersectionPoint))
                {
                    intersectionPoints.Add(new PointIntersection<Vector2>(intersectionPoint, (p3 - p2).Perpendicular.Normalized));
                }
                if (Line.LinesIntersectionPoint(p3, p1 - p3, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance, ref intersectionPoint))
                {
                    intersectionPoints.Add(new PointIntersection<Vector2>(intersectionPoint, (p1 - p3).Perpendicular.Normalized));
                }
            }

            // Clearing is needed here because every query on this thread shares the same buffer.
            candidates.Clear();
        }

        public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> candidates = Buffer;
            _bvh.AddIntersectables(candidates, ref lineStart, ref lineDirection, lineType, tolerance);

            // No candidate, simply return
            if (candidates.Count == 0)
            {
                return false;
            }

            bool hasIntersections = false;
            for (int i = candidates.Count - 1; i >= 0; --i)
            {
                int candidateId = candidates[i];
                Vector2 p1 = _points[_indices[candidateId * 3]];
                Vector2 p2 = _points[_indices[candidateId * 3 + 1]];
                Vector2 p3 = _points[_indices[candidateId * 3 + 2]];

                // The || short-circuits, so the remaining edges are skipped once one hits, and the
                // loop stops at the first triangle found.
                if (Line.LinesIntersects(p1, p2 - p1, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance)||
                    Line.LinesIntersects(p2, p3 - p2, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance)||
                    Line.LinesIntersects(p3, p1 - p3, LineTypes.Segment, lineStart, lineDirection, lineType, tolerance))
                {
                    hasIntersections = true;
                    break;
                }
            }

            candidates.Clear();

            return hasIntersections;

        }

        private BoundingVolumeHierarchy<int> CreateBVH(Vector2[] points, int[] allIndices)
        {
            // Integer division drops a trailing partial triple; 7 indices give 2 triangles.
            int[] ids = new int[allIndices.Length / 3];
            PointTuple<Vector2>[] minMaxs = new PointTuple<Vector2>[ids.Length];

            Vector2 min;
            Vector2 max;
            Vector2[] triPts = new Vector2[3];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = i;
                triPts[0] = points[allIndices[i * 3]];
                triPts[1] = points[allIndices[i * 3 + 1]];
                triPts[2] = points[allIndices[i * 3 + 2]];
                LinearAlgebra.Helper.MinMaxCoordinates(triPts, out min, out max);
                // Box i belongs to id i, so ids and boxes stay aligned by position.
                minMaxs[i] = new PointTuple<Vector2>(min, max);
            }

            return new BoundingVolumeHierarchy<int>(ids, minMaxs);
        }



        public bool Intersects(Vector2 point, double tolerance)
        {
            List<int> candidates = Buffer;
            // The point is queried within tolerance; the exact test below uses the barycentric
            // tolerance instead.
            _bvh.AddIntersectables(candidates, ref point, tolerance);

            // No candidate, simply return
            if (candidates.Count == 0)
            {
                return false;
            }

            bool hasIntersections = false;
            for (int i = candidates.Count - 1; i >= 0; --i)
            {
                int candidateId = candidates[i];
                Vector2 p1 = _points[_indices[candidateId * 3]];
                Vector2 p2 = _points[_indices[candidateId * 3 + 1]];
                Vector2 p3 = _points[_indices[candidateId * 3 + 2]];

                if (new TriangleData(p1, p2, p3).Intersects(point))
                {
                    hasIntersections = true;
                    break;
                }
            }

            candidates.Clear();

            return hasIntersections;
        }

        public bool SolidContains(Vector2 point, double tolerance)
        {
            // Can't contains solid here
            return false;
        }

        public bool SurfaceContains(Vector2 point, double tolerance)
        {
            return Intersects(point, tolerance);
        }

        public bool CurveContains(Vector2 point, double tolerance)
        {
            // Walks _points in array order as one closed polygon and ignores _indices: segments go
            // from i to i+1, then from the last point back to the first. An empty point array
            // makes the final index -1, which throws.
            for (int i = 0; i < _points.Length - 1; ++i)
            {
                if (Line.Contains(_points[i], _points[i + 1] - _points[i], LineTypes.Segment, point, tolerance))
                {
                    return true;
                }
            }
            return Line.Contains(_points[_points.Length - 1], _points[0] - _points[_points.Length - 1], LineTypes.Segment, point, tolerance);
        }

        private List<int> Buffer
        {
            get
            {
                // A field initializer on a ThreadStatic field runs only for the first thread, so
                // the list is created lazily here for each thread.
                if (_buffer == null)
                {
                    _buffer = new List<int>();
                }
                return _buffer;
            }
        }

        /// <summary>
        /// Barycentric data for one triangle; the three dot products are precomputed and already
        /// divided by the determinant.
        /// </summary>
        public struct TriangleData
        {
            public Vector2 Point1;
            public Vector2 Point2;
            public Vector2 Point3;
            public double Dot11;
            public double Dot12;
            public double Dot22;

            public TriangleData(Vector2 point1, Vector2 point2, Vector2 point3)
            {
                Point1 = point1;
                Point2 = point2;
                Point3 = point3;

                Vector2 v0 = Point2 - Point1;
                Vector2 v1 = Point3 - Point1;

                Dot11 = v0.DotProduct(v0);
                Dot12 = v0.DotProduct(v1);
                Dot22 = v1.DotProduct(v1);

                // Determinant of the edges' Gram matrix; collinear points make it zero, and the
                // division then gives infinite or NaN factors under IEEE arithmetic.
                double denom = 1 / (Dot11 * Dot22 - Dot12 * Dot12);

                Dot11 *= denom;
                Dot12 *= denom;
                Dot22 *= denom;
            }

            public bool Intersects(Vector2 point)
            {
                Vector2 v2 = point - Point1;

                Vector2 v0 = Point2 - Point1;
                Vector2 v1 = Point3 - Point1;

                double dot00 = v0.DotProduct(v2);
                double dot01 = v1.DotProduct(v2);

                // u is the weight of Point2 and v the weight of Point3. Example with triangle
                // (0,0),(1,0),(0,1): the scaled factors are 1, 0 and 1, so point (0.25,0.25) gives
                // u = v = 0.25 and u+v = 0.5, inside, while point (1,1) gives u+v = 2, outside.
                double u = Dot22 * dot00 - Dot12 * dot01;

                if (u < -Geometry.Helper.BaricentricTolerance)
                {
                    // Returning early skips computing v once u already fails.
                    return false;
                }

                double v = Dot11 * dot01 - Dot12 * dot00;

                return (v >= -Geometry.Helper.BaricentricTolerance && (u + v) <= 1 + Geometry.Helper.BaricentricTolerance);
            }
        }
    }

}
