/*
 * Answers line and point queries against a fixed set of triangles. The constructor turns each
 * index triple into a TriangleData holding its corners, its plane and precomputed barycentric
 * factors, pairs it with its axis-aligned box, and builds the hierarchy once. Hit-point and point
 * queries ask the hierarchy for candidate triangles in a thread-static list, confirm each with
 * plane and barycentric tests, and clear the list before returning, because every instance on the
 * thread shares it. The yes/no line test walks the hierarchy itself instead and stops at its first
 * hit.
 */
using System;
using System.Runtime.CompilerServices;
using LorsaRa.Common;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// Answers line, point and containment queries against a fixed triangle set, using a bounding
    /// volume hierarchy to skip triangles far from the query.
    /// </summary>
    public class TriangleMeshIntersectable : IIntersectable<Vector3>
    {
        /// <summary>
        /// Built once. Points and indices are read only here, while borderPoints is kept as given
        /// and may be null, which makes CurveContains return false.
        /// </summary>
        public TriangleMeshIntersectable(Vector3[] points, Int32[] indices, Vector3[] borderPoints, bool meshIsInverted)
        {
            this._bvh = CreateBVH(points, indices);
            this._borderPoints = borderPoints;
            _meshIsInverted = meshIsInverted;
        }

        /// <summary>
        /// Appends to the caller's buffer without clearing it, adding one entry per confirmed hit
        /// with that triangle's plane normal. Candidates come from the hierarchy, and each is then
        /// checked against its plane and its barycentric bounds.
        /// </summary>
        public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
        	// The buffer is shared per thread and cleared before returning, so each call starts
        	// empty.
        	var localBuffer = this.Buffer;
            // The hierarchy adds candidate triangles to the thread's list. Only those that pass
            // the exact tests below are reported.
            this._bvh.AddIntersectables(localBuffer, ref lineStart, ref lineDirection, lineType, tolerance);
            if (localBuffer.Count == 0) return;

            // Filled by reference by each plane intersection and reused for every candidate.
            var tmpPoint = Vector3.Zero;

            // Every hit is reported, including several triangles sharing an edge the line crosses.
            for (int i = localBuffer.Count - 1; i >= 0; i--)
            {
                TriangleData triangle = localBuffer[i];
                // Intersects skips the plane-distance check, which holds only because tmpPoint was
                // just placed on this triangle's plane.
                if (Plane.IntersectionPoint(triangle.PlaneNormal, triangle.PlaneD, lineStart, lineDirection, lineType, tolerance, ref tmpPoint))
                {
                    if (triangle.Intersects(tmpPoint))
                    {
                        buffer.Add(new PointIntersection<Vector3>(tmpPoint, triangle.PlaneNormal));
                    }
                }
            }
            // Cleared here because every instance on this thread shares the list. The early return
            // above leaves nothing behind, since the list is empty then.
            localBuffer.Clear();
        }

        /// <summary>
        /// Uses the hierarchy's own recursive walk, not the shared list, and stops at the first
        /// triangle hit.
        /// </summary>
        public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            return this._bvh.Intersects(ref lineStart, ref lineDirection, lineType, tolerance);
        }

        public bool Intersects(Vector3 point, double tolerance)
        {
        	var localBuffer = this.Buffer;
            // The hierarchy adds candidate triangles for this point and tolerance. Each is then
            // checked exactly below.
            this._bvh.AddIntersectables(localBuffer, ref point, tolerance);
            if (localBuffer.Count == 0) return false;

            bool isIntersected = false;
            for (int i = localBuffer.Count - 1; i >= 0; i--)
            {
                // Stops at the first triangle whose plane is within tolerance and which contains
                // the point.
                if (localBuffer[i].IntersectsWithPlaneCheck(point, tolerance))
                {
                    isIntersected = true;
                    break;
                }
            }
            // Reached after the break too, so the shared list is empty whenever this method
            // returns.
            localBuffer.Clear();
            return isIntersected;
        }

        /// <summary>
        /// Containment comes from the shared line-intersection helper, which receives the inverted
        /// flag given at construction.
        /// </summary>
        public bool SolidContains(Vector3 point, double tolerance)
        {
            return Helper.SolidContainsUsingLineIntersections(this, point, tolerance, this._meshIsInverted);
        }

        /// <summary>
        /// A point is on the surface exactly when the point query finds a triangle within tolerance
        /// that contains it.
        /// </summary>
        public bool SurfaceContains(Vector3 point, double tolerance)
        {
            return Intersects(point, tolerance);
        }

        /// <summary>
        /// Only the border points count as curve. With none stored, no point lies on it.
        /// </summary>
        public bool CurveContains(Vector3 point, double tolerance)
        {
            if (_borderPoints == null) return false;
            return PolylineBase<Vector3>.CurveContains(_borderPoints, true, point, tolerance);
        }

        /// <summary>
        /// Each triangle stores its axis-aligned box for the hierarchy and its plane for hit tests.
        /// </summary>
        private TriangleBoundingVolumeHierarchy CreateBVH(Vector3[] points, Int32[] allIndices)
        {
            // Indices are read as consecutive triples, so 9 indices give 3 triangles. Integer
            // division ignores any trailing one or two indices.
            TriangleData[] triangles = new TriangleData[allIndices.Length / 3];
            PointTuple<Vector3>[] boundings = new PointTuple<Vector3>[triangles.Length];
            Vector3 minCorner, maxCorner;
            // One three-slot array is refilled for each triangle to feed MinMaxCoordinates.
            // Overwriting it does not touch the TriangleData already built.
            Vector3[] tmpPoints = new Vector3[3];
            for (Int32 i = 0; i < triangles.Length; i++)
            {
                tmpPoints[0] = points[allIndices[i*3]];
                tmpPoints[1] = points[allIndices[i*3 + 1]];
                tmpPoints[2] = points[allIndices[i*3 + 2]];
                tmpPoints.MinMaxCoordinates(out minCorner, out maxCorner);
                // Box i belongs to triangle i, and the hierarchy relies on the two arrays staying
                // parallel.
                boundings[i] = new PointTuple<Vector3>(minCorner, maxCorner);
                
                // The plane is taken from the triangle's own corners and stored, so queries do not
                // recompute it.
                var planeNormal = Plane.NormalFromPoints(tmpPoints[0], tmpPoints[1], tmpPoints[2]);
                Double planeD = Plane.DistanceFromOrigin(tmpPoints[0], planeNormal);
                triangles[i] = new TriangleData(tmpPoints[0], tmpPoints[1], tmpPoints[2], planeNormal, planeD);
            }
            return new TriangleBoundingVolumeHierarchy(triangles, boundings);
        }


        /// <summary>
        /// Built once in the constructor and never replaced.
        /// </summary>
        private TriangleBoundingVolumeHierarchy _bvh;

        private Vector3[] _borderPoints;


        private bool _meshIsInverted;

        /// <summary>
        /// This is a class, so the shared list holds references to the hierarchy's triangles rather
        /// than copies.
        /// </summary>
        public class TriangleData
        {
            public TriangleData(Vector3 point1, Vector3 point2, Vector3 point3, Vector3 planeNormal, double planeD)
            {
                this.Point1 = point1;
                this.Point2 = point2;
                this.Point3 = point3;
                this.PlaneNormal = planeNormal;
                this.PlaneD = planeD;

                var vector1To2 = Point2 - Point1;
                var vector1To3 = Point3 - Point1;
                // These are the Gram entries of edges 1-2 and 1-3. For corners (0,0,0), (2,0,0)
                // and (0,2,0) they are 4, 0 and 4, the determinant is 16, and the scaled values
                // become 0.25, 0 and 0.25.
                Dot11 = vector1To2.DotProduct(vector1To2);
                Dot12 = vector1To2.DotProduct(vector1To3);
                Dot22 = vector1To3.DotProduct(vector1To3);
                // Dividing by the Gram determinant lets barycentric coordinates follow without a
                // division per query; a degenerate triangle gives a zero determinant and infinite
                // factors.
                var tmp = 1/(Dot11*Dot22 - Dot12*Dot12);
                Dot11 *= tmp;
                Dot12 *= tmp;
                Dot22 *= tmp;
            }

            /// <summary>
            /// Used for bare point queries, where the point is not yet known to lie on the plane.
            /// Intersects is the cheaper form for points already on it.
            /// </summary>
            public bool IntersectsWithPlaneCheck(Vector3 point, double tolerance)
            {
                // The point must lie within tolerance of the plane before the in-triangle test
                // means anything.
                if (System.Math.Abs(Plane.PointDistance(this.PlaneNormal, this.PlaneD, point)) > tolerance)
                    return false;

                var vectorFromPoint1ToPoint = point - Point1;
                var vectorFromPoint1ToPoint2 = Point2 - Point1;
                var vectorFromPoint1ToPoint3 = Point3 - Point1;

                var dot02 = vectorFromPoint1ToPoint2.DotProduct(vectorFromPoint1ToPoint);
                var dot12 = vectorFromPoint1ToPoint3.DotProduct(vectorFromPoint1ToPoint);
                // u and v are barycentric weights along edges 1-2 and 1-3; inside means both at
                // least zero and their sum at most one, widened by the tolerance.
                var u = Dot22*dot02 - Dot12*dot12;
                // Continuing the 2-by-2 triangle, point (1,0.5,0) gives dot02 2 and dot12 1, so u
                // is 0.5 and v is 0.25. Their sum is 0.75, so the point is inside. u is checked
                // before v is even computed.
                if (u < -Geometry.Helper.BaricentricTolerance) return false;
                var v = Dot11*dot12 - Dot12*dot02;
                // A sum above one puts the point past edge 2-3.
                if (v < -Geometry.Helper.BaricentricTolerance || u + v > 1 + Geometry.Helper.BaricentricTolerance) return false;
                return true;
            }

            /// <summary>
            /// No plane-distance check is made, so callers must pass a point already on the
            /// triangle's plane.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Intersects(Vector3 point)
            {
                var vectorFromPoint1ToPoint = point - Point1;
                var vectorFromPoint1ToPoint2 = Point2 - Point1;
                var vectorFromPoint1ToPoint3 = Point3 - Point1;

                var dot02 = vectorFromPoint1ToPoint2.DotProduct(vectorFromPoint1ToPoint);
                var dot12 = vectorFromPoint1ToPoint3.DotProduct(vectorFromPoint1ToPoint);
                var u = Dot22*dot02 - Dot12*dot12;
                if (u < -Geometry.Helper.BaricentricTolerance) return false;
                var v = Dot11*dot12 - Dot12*dot02;
                if (v < -Geometry.Helper.BaricentricTolerance || u + v > 1 + Geometry.Helper.BaricentricTolerance) return false;
                return true;
            }

            public Vector3 Point1;
            public Vector3 Point2;
            public Vector3 Point3;
            public Vector3 PlaneNormal;
            /// <summary>
            /// These hold the scaled values from the constructor, not raw dot products.
            /// </summary>
            public double Dot11;
            public double Dot12;
            public double Dot22;
            public double PlaneD;
        }

        /// <summary>
        /// Thread-static, so threads never share it, but all instances on one thread do. Each query
        /// clears it before returning.
        /// </summary>
        [System.ThreadStaticAttribute]
        private static List<TriangleData> _buffer;
        
        private List<TriangleData> Buffer
        {
        	get
        	{
        		if(_buffer == null) _buffer = new List<TriangleData>();
        		return _buffer;
        	}
        }

        /// <summary>
        /// Adds a line query that walks down from Root through the child boxes the line meets.
        /// </summary>
        private class TriangleBoundingVolumeHierarchy : BoundingVolumeHierarchy<TriangleData>
        {
            public TriangleBoundingVolumeHierarchy(IList<TriangleData> data, IList<PointTuple<Vector3>> boundings) : base(data, boundings) { }

            public bool Intersects(ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, Double tolerance)
            {
                return this.Intersects(Root, ref lineStart, ref lineDirection, lineType, tolerance);
            }

            /// <summary>
            /// Returns on the first hit, so it answers only whether any triangle is hit, not where.
            /// </summary>
            private bool Intersects(BoundingVolumeHierarchy<TriangleData, Vector3>.Node node, ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, Double tolerance)
            {
                //exclude the child boxes if do not intersect
                if (node.Left != null)
                {
                    // A child subtree is visited only when its box meets the line within
                    // tolerance. A hit in the left subtree returns before the right one is tried.
                    if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Left.MinCorner, ref node.Left.MaxCorner, tolerance))
                    {
                        if (Intersects(node.Left, ref lineStart, ref lineDirection, lineType, tolerance))
                        {
                            return true;
                        }
                    }
                }
                if (node.Right != null)
                {
                    if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Right.MinCorner, ref node.Right.MaxCorner, tolerance))
                    {
                        if (Intersects(node.Right, ref lineStart, ref lineDirection, lineType, tolerance))
                        {
                            return true;
                        }
                    }
                }

                //check the intersection with the items inside this node
                for (int i = 0; i < node.DataCount; i++)
                {
                    // This node's triangles occupy a contiguous range starting at DataStartIndex
                    // in the base arrays, with boxes and data at matching positions.
                    ref var box = ref _boxes[node.DataStartIndex + i];
                    // The cheap box test filters before the plane and barycentric tests.
                    if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref box.Point1, ref box.Point2, tolerance))
                    {
                        ref TriangleData triangle = ref _data[node.DataStartIndex + i];
                        Vector3 tmpVector = Vector3.Zero;
                        if (Plane.IntersectionPoint(triangle.PlaneNormal, triangle.PlaneD, lineStart, lineDirection, lineType, tolerance, ref tmpVector))
                        {
                            if (triangle.Intersects(tmpVector))
                            {
                                return true;
                            }
                        }
                    }
                }
                //none of them intersect
                return false;
            }
        }
    }
}
