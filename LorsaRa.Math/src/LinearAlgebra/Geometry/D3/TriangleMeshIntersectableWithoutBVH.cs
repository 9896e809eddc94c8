/*
 * Answers the same line and point queries by scanning every triangle, with no hierarchy and no
 * shared buffer. The constructor turns each index triple into a TriangleData struct with
 * precomputed barycentric factors and takes a single plane from the first triangle. Line queries
 * intersect that plane once and test the hit against each triangle. Point and curve queries first
 * require the point to lie within tolerance of the plane. Solid containment goes through the
 * shared line-intersection helper with the inverted flag off.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// A linear-scan intersectable for small meshes, treating all triangles as lying in a single
    /// plane.
    /// </summary>
    public class TriangleMeshIntersectableWithoutBVH : IIntersectable<Vector3>
    {
        /// <summary>
        /// Needs at least one triangle, since the plane is read from the first three indices.
        /// borderPoints may be null.
        /// </summary>
        public TriangleMeshIntersectableWithoutBVH(Vector3[] points, Int32[] indices, Vector3[] borderPoints)
        {
            _triangles = CreateBVH(points, indices);
            this._borderPoints = borderPoints;
        }

        /// <summary>
        /// Appends at most one entry to the caller's buffer, carrying the shared plane normal, and
        /// never clears the buffer.
        /// </summary>
        public void IntersectionPoints(System.Collections.Generic.List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            var tmpPoint = Vector3.Zero;

            // A single plane hit is computed and then tested against each triangle in turn.
            if (!Plane.IntersectionPoint(_planeNormal, _planeD, lineStart, lineDirection, lineType, tolerance, ref tmpPoint)) //no intersection with the plane?
            {
                return;
            }
            
            // Once the plane hit is fixed, each triangle needs only its barycentric test.
            for (int i = 0; i < _triangles.Length; i++)
            {
                if (_triangles[i].Intersects(tmpPoint))
                {
                    buffer.Add(new PointIntersection<Vector3>(tmpPoint, _planeNormal));
                    // At most one point is reported, since every triangle shares the same plane.
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same plane hit and scan as IntersectionPoints, returning on the first triangle
        /// that contains the hit.
        /// </summary>
        public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            var tmpPoint = Vector3.Zero;

            if (!Plane.IntersectionPoint(_planeNormal, _planeD, lineStart, lineDirection, lineType, tolerance, ref tmpPoint)) //no intersection with the plane?
            {
                return false;
            }


            for (int i = 0; i < _triangles.Length; i++)
            {
                if (_triangles[i].Intersects(tmpPoint))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Intersects(Vector3 point, double tolerance)
        {
            // This one plane test stands in for a per-triangle plane check, since every triangle
            // is tested against the shared plane.
            if (System.Math.Abs(Plane.PointDistance(_planeNormal, _planeD, point)) > tolerance)
                return false;

            for (int i = _triangles.Length - 1; i >= 0; i--)
            {
                if (_triangles[i].Intersects(point))
                {
                    return true;
                }
            }
            return false;
        }

        public bool SurfaceContains(Vector3 point, double tolerance)
        {
            return Intersects(point, tolerance);
        }

        public bool SolidContains(Vector3 point, double tolerance)
        {
            // TriangleMesh.CreateIntersectable sends inverted meshes to the hierarchy-based class,
            // so this one passes false.
            return Helper.SolidContainsUsingLineIntersections(this, point, tolerance, false);
        }

        public bool CurveContains(Vector3 point, double tolerance)
        {
            if(_borderPoints == null) return false;

            // Unlike the hierarchy-based class, this rejects a point more than the tolerance off
            // the shared plane before the border polyline is tried.
            if (System.Math.Abs(Plane.PointDistance(_planeNormal, _planeD, point)) > tolerance)
                return false;

            return PolylineBase<Vector3>.CurveContains(_borderPoints, true, point, tolerance);
        }


        private TriangleData[] CreateBVH(Vector3[] points, Int32[] allIndices)
        {
            // Indices are read as triples. TriangleMesh passes fewer than 30, so there are at most
            // 9 triangles.
            int triangleCount = allIndices.Length / 3;
            var triangles = new TriangleData[triangleCount];
            for (int i = 0; i < triangleCount; i++)
            {
                triangles[i] = new TriangleData(points[allIndices[i * 3]], points[allIndices[i * 3 + 1]],
                                                points[allIndices[i * 3 + 2]]);
            }
            // The plane comes from the first triangle alone, so queries are right only when all
            // triangles are coplanar.
            _planeNormal = Plane.NormalFromPoints(points[allIndices[0]], points[allIndices[1]], points[allIndices[2]]);
            _planeD = Plane.DistanceFromOrigin(points[allIndices[0]], _planeNormal);

            return triangles;
        }

        /// <summary>
        /// Set in CreateBVH during construction, before any query reads them.
        /// </summary>
        private Vector3 _planeNormal;
        private Double _planeD;
        private TriangleData[] _triangles;

        private Vector3[] _borderPoints;

        /// <summary>
        /// This is a struct, so the array holds the values inline and Intersects runs on each
        /// element in place.
        /// </summary>
        public struct TriangleData
        {
            public TriangleData(Vector3 point1, Vector3 point2, Vector3 point3)
            {
                Point1 = point1;
                VectorFromPoint1ToPoint2 = point2 - point1;
                VectorFromPoint1ToPoint3 = point3 - point1;
                Dot11 = VectorFromPoint1ToPoint2.DotProduct(VectorFromPoint1ToPoint2);
                Dot12 = VectorFromPoint1ToPoint2.DotProduct(VectorFromPoint1ToPoint3);
                Dot22 = VectorFromPoint1ToPoint3.DotProduct(VectorFromPoint1ToPoint3);
                // Same precomputed inverse-Gram factors as the BVH version, to avoid a division
                // per query.
                var tmp = 1/(Dot11*Dot22 - Dot12*Dot12);
                Dot11 *= tmp;
                Dot12 *= tmp;
                Dot22 *= tmp;
            }

            /// <summary>
            /// Tests only the barycentric bounds, so callers must pass a point already on the
            /// shared plane.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Intersects(Vector3 point)
            {
                var vectorFromPoint1ToPoint = point - Point1;

                var dot02 = VectorFromPoint1ToPoint2.DotProduct(vectorFromPoint1ToPoint);
                var dot12 = VectorFromPoint1ToPoint3.DotProduct(vectorFromPoint1ToPoint);
                var u = Dot22*dot02 - Dot12*dot12;
                // For corners (0,0,0), (1,0,0) and (0,1,0) the factors stay 1, 0 and 1. Point
                // (0.8,0.8,0) gives u 0.8 and v 0.8, whose sum of 1.6 rejects it as past the far
                // edge.
                if (u < -Geometry.Helper.BaricentricTolerance) return false;
                var v = Dot11*dot12 - Dot12*dot02;
                if (v < -Geometry.Helper.BaricentricTolerance || u + v > 1 + Geometry.Helper.BaricentricTolerance) return false;
                return true;
            }

            public Vector3 Point1;
            /// <summary>
            /// Storing edge vectors rather than corners saves two subtractions per query.
            /// </summary>
            public Vector3 VectorFromPoint1ToPoint2;
            public Vector3 VectorFromPoint1ToPoint3;
            /// <summary>
            /// Scaled by the constructor, so these are not raw dot products.
            /// </summary>
            public Double Dot11;
            public Double Dot12;
            public Double Dot22;
        }
    }
}
