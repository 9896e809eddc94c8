/*
 * Static extension helpers for 3D geometry and meshes: polygon normals, plane fitting, area and
 * convexity tests, building meshes with the channels that meshing parameters require, cached
 * meshing, splitting and trimming polygon and polyline meshes against other meshes or solids,
 * isolines from per-point values, bounding-box growth, cone culling, and builders for bevelled
 * cuboids and tubes. The mesh paths chain in a fixed order: Create*Mesh allocates the
 * channel-carrying lists, To* lets a meshable fill them, and Get*Mesh adds a cache lookup and
 * ApplyTransformation(false) on top. The intersection and split methods reject meshes that still
 * have a transformation. They change their input meshes in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// All members are static; the public IntersectableMeshParameters field is the only mutable
    /// state, and every caller shares it.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// A single parameters instance, created once when the type initializes, from a uniform
        /// curve mesher and a uniform surface mesher each built with 1.0, plus a third value of
        /// 100.0. The field is public, static and not readonly, so reassigning it changes what
        /// every later reader gets.
        /// </summary>
        public static SurfaceMeshParameters<Vector3> IntersectableMeshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0), 100.0);

        /// <summary>
        /// Computes a unit polygon normal by Newell's method, summing terms over each edge from
        /// point i to point (i+1) mod count, so concave loops still give the loop's orientation.
        /// Arrays and List&lt;Vector3&gt; are sent to their own overloads; those overloads are more
        /// specific, so the casts bind to them and not back to this method. Example: the
        /// counterclockwise square (0,0,0),(1,0,0),(1,1,0),(0,1,0) sums to (0,0,2) and normalizes
        /// to (0,0,1).
        /// </summary>
        public static Vector3 NewellsNormal(this IList<Vector3> points)
        {
            if (points is Vector3[])
            {
                return ((Vector3[])points).NewellsNormal();
            }
            else if (points is List<Vector3>)
            {
                return ((List<Vector3>)points).NewellsNormal();
            }
            else
            {
                Vector3 normal = Vector3.Zero;

                int count = points.Count;

                for (int i = 0; i < count; ++i)
                {
                    Vector3 c = points[i];
                    // The modulo closes the loop: the last point pairs with the first, so the
                    // closing edge contributes like every other edge.
                    Vector3 n = points[(i + 1) % count];

                    // Each component is twice the signed area of the loop projected onto the plane
                    // of the other two axes; X3, for example, accumulates (x_c - x_n)(y_c + y_n)
                    // over the edges.
                    normal.X1 += (c.X2 - n.X2) * (c.X3 + n.X3);
                    normal.X2 += (c.X3 - n.X3) * (c.X1 + n.X1);
                    normal.X3 += (c.X1 - n.X1) * (c.X2 + n.X2);
                }

                // Normalizing keeps only the direction and drops the magnitude, which is twice the
                // projected area.
                return normal.Normalized;
            }
        }

        /// <summary>
        /// Same Newell sum as the IList overload. Overload resolution picks it directly when the
        /// static type is List&lt;Vector3&gt;, as in the polygon ComputeNormals.
        /// </summary>
        public static Vector3 NewellsNormal(this List<Vector3> points)
        {
            Vector3 normal = Vector3.Zero;

            int count = points.Count;

            for (int i = 0; i < count; ++i)
            {
                Vector3 c = points[i];
                Vector3 n = points[(i + 1) % count];

                normal.X1 += (c.X2 - n.X2) * (c.X3 + n.X3);
                normal.X2 += (c.X3 - n.X3) * (c.X1 + n.X1);
                normal.X3 += (c.X1 - n.X1) * (c.X2 + n.X2);
            }

            return normal.Normalized;
        }

        /// <summary>
        /// Array version of the Newell sum; the ref locals read the elements through references
        /// into the array.
        /// </summary>
        public static Vector3 NewellsNormal(this Vector3[] points)
        {
            Vector3 normal = Vector3.Zero;

            int count = points.Length;

            for (int i = 0; i < count; ++i)
            {
                ref var c = ref points[i];
                ref var n = ref points[(i + 1) % count];

                normal.X1 += (c.X2 - n.X2) * (c.X3 + n.X3);
                normal.X2 += (c.X3 - n.X3) * (c.X1 + n.X1);
                normal.X3 += (c.X1 - n.X1) * (c.X2 + n.X2);
            }

            return normal.Normalized;
        }

        /// <summary>
        /// Returns the normal of the geometry's local X1-X2 plane (E3) in world space. It is
        /// transformed as a vector, so translation does not change it. Without a transformation the
        /// local and world normals are the same.
        /// </summary>
        public static Vector3 PlaneNormal12Transformed(this IGeometryWithTransformation<Vector3> geometry)
        {
            if (geometry.HasTransformation)
            {
                return geometry.Transformation.TransformVector(Vector3.E3);
            }
            else
            {
                return Vector3.E3;
            }
        }

        /// <summary>
        /// Returns the plane offset for the given normal by passing the transformed local origin to
        /// Plane.DistanceFromOrigin; the result of PlaneNormal12Transformed can be passed as the
        /// normal. With no transformation the local origin is the world origin, so the offset is 0.
        /// </summary>
        public static double PlaneD12Transformed(this IGeometryWithTransformation<Vector3> geometry, Vector3 normal)
        {
            if (geometry.HasTransformation)
            {
                return LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.DistanceFromOrigin(
                    geometry.Transformation.TransformPoint(Vector3.Zero), normal);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Classifies a point set against a plane. The set is Intersects if the first point already
        /// intersects or if any later point classifies differently from the first; otherwise every
        /// point shares the first point's classification, which is returned. Points on both sides
        /// give Intersects at the first point that differs, and the rest are not scanned. At least
        /// one point is needed, since points[0] is always read.
        /// </summary>
        public static PlaneIntersection PlaneIntersection(Vector3 planeNormal, double planeD, double tolerance, IList<Vector3> points)
        {
            PlaneIntersection result0 = Plane.Intersection(planeNormal, planeD, points[0], tolerance);
            if (result0 == LorsaRa.Math.LinearAlgebra.Geometry.D3.PlaneIntersection.Intersects)
            {
                return LorsaRa.Math.LinearAlgebra.Geometry.D3.PlaneIntersection.Intersects;
            }

            for (int i = 1; i < points.Count; i++)
            {
                if(Plane.Intersection(planeNormal, planeD, points[i], tolerance) != result0)
                {
                    return LorsaRa.Math.LinearAlgebra.Geometry.D3.PlaneIntersection.Intersects;
                }
            }

            return result0;
        }

        /// <summary>
        /// Decides convexity by type. The listed fixed shapes count as convex outright, and a
        /// Polygon answers for itself. An extrusion is convex exactly when its base is, checked
        /// recursively. Every other geometry type returns false.
        /// </summary>
        public static bool IsConvex(this IGeometry<Vector3> geometry)
        {
            if (geometry is Rectangle || geometry is Ellipse || geometry is Triangle || geometry is SlantCornerShape)
            {
                return true;
            }
            else if (geometry is Polygon)
            {
                return ((Polygon)geometry).IsConvex;
            }
            else if (geometry is Cuboid || geometry is Ellipsoid)
            {
                return true;
            }
            else if (geometry is ExtrudedGeometryVector || geometry is ExtrudedGeometryPoint)
            {
                return ((ExtrudedGeometry)geometry).Base.IsConvex();
            }
            return false;
        }

        /// <summary>
        /// Recognizes four points as a rectangle. The two squared diagonal lengths must be equal
        /// within tolerance and the diagonal midpoints must coincide; a parallelogram with equal
        /// diagonals is a rectangle. Any other count or shape returns null. Example:
        /// (0,0,0),(2,0,0),(2,1,0),(0,1,0) has both squared diagonals equal to 5 and both midpoints
        /// at (1,0.5,0).
        /// </summary>
        public static Rectangle PolygonPointsToRectangle(IList<Vector3> points, Vector3 planeNormal, GeometryWithBorderModes mode, double tolerance)
        {
            if (points.Count != 4)
            {
                return null;
            }

            if(!DoubleHelper.Equal(points[0].DistanceSquared(points[2]), points[1].DistanceSquared(points[3]), tolerance))
            {
                return null;
            }

            Vector3 center1 = (points[0] + points[2]) / 2;
            Vector3 center2 = (points[1] + points[3]) / 2;

            if(LinearAlgebra.Helper.VectorEqual(center1, center2, tolerance) == false)
            {
                return null;
            }

            // Width is |p0p1| and height is |p1p2|, 2 and 1 in the example; the transformation
            // built below maps the local origin onto points[0].
            Rectangle result = new Rectangle(
                points[0].Distance(points[1]),
                points[1].Distance(points[2]),
                OriginLocation.LeftBottom,
                mode);


            // The local axes follow the two sides that leave points[0], and z is their cross
            // product, so the example gets x = E1, y = E2, z = E3.
            Vector3 x = (points[1] - points[0]).Normalized;
            Vector3 y = (points[3] - points[0]).Normalized;
            Vector3 z = x.CrossProduct(y);

            // When the side order winds against planeNormal, all three axes are negated so local z
            // agrees with planeNormal. Negating x and y puts the rectangle in the negative local
            // quadrant around points[0], making points[0] its right-top corner, which matches the
            // RightTop origin location.
            if(z.DotProduct(planeNormal) < 0)
            {
                x.Negate();
                y.Negate();
                z.Negate();
                result.OriginLocation = OriginLocation.RightTop;
            }

            // Rows R1 to R3 hold the axes and R4 holds points[0] with homogeneous 1, so a local
            // point (u,v,0,1) maps to points[0] + u*x + v*y.
            result.Transformation = new MatrixD3()
            {
                R1 = new Vector4(x, 0),
                R2 = new Vector4(y, 0),
                R3 = new Vector4(z, 0),
                R4 = new Vector4(points[0], 1)
            };

            return result;
        }

        /// <summary>
        /// Any cross-product component within this threshold of zero counts as no turn, so nearly
        /// collinear vertices do not decide the turn direction.
        /// </summary>
        private const double polygonConvexityTestTolerance = 0.000000000001;

        /// <summary>
        /// Tests convexity by checking that every vertex turns the same way, meaning the cross
        /// product E12 x E23 of consecutive edges keeps one sign. Only one component is compared:
        /// the largest-magnitude component of the first non-degenerate cross product, so no plane
        /// normal is needed. Triples whose component is within tolerance of zero are ignored, which
        /// allows collinear vertices. Indexes wrap around, and the two loops together visit each
        /// vertex triple once. If every triple is degenerate, the result is true.
        /// </summary>
        public static bool IsPolygonConvex(this IList<Vector3> polygonPoints)
        {
            int pointsCount = polygonPoints.Count;

            int i = 0;

            Vector3 p1;
            Vector3 p2;
            Vector3 p3;
            Vector3 E12;
            Vector3 E23;
            Vector3 w;

            // Searches for the first vertex triple with an exactly non-zero cross product to set
            // the reference turn; i ends one past that triple.
            do
            {
                p1 = polygonPoints[i];
                p2 = polygonPoints[(i + 1) % pointsCount];
                p3 = polygonPoints[(i + 2) % pointsCount];

                E12 = p2;
                E12.Minus(p1);
                E23 = p3;
                E23.Minus(p2);
                w = E12.CrossProduct(E23);

                i++;
            }
            while (w[w.AbsMaxComponentIndex] == 0 && i < pointsCount);

            // The dominant axis of w is the projection axis for all later tests. For a polygon in
            // the XY plane w is (0,0,k), so allow is 2 and only X3 components are compared.
            int allow = w.AbsMaxComponentIndex;

            var wv = w[allow] > polygonConvexityTestTolerance;

            // Starts from the triple after the reference one; the triples before it all had a zero
            // cross product and are not visited again.
            for (; i < pointsCount; i++)
            {
                p1 = polygonPoints[i];
                p2 = polygonPoints[(i + 1) % pointsCount];
                p3 = polygonPoints[(i + 2) % pointsCount];

                E12 = p2;
                E12.Minus(p1);
                E23 = p3;
                E23.Minus(p2);

                double D;

                // Computes only the dominant-axis component of E12 x E23. Case 0 is X1 = y1*z2 -
                // z1*y2, case 1 is X2 = z1*x2 - x1*z2, and the default is X3, the same components
                // CrossProduct yields.
                switch (allow)
                {
                    case 0:
                        D = E12.X2 * E23.X3 - E12.X3 * E23.X2;
                        break;
                    case 1:
                        D = E12.X3 * E23.X1 - E12.X1 * E23.X3;
                        break;
                    default:
                        D = E12.X1 * E23.X2 - E12.X2 * E23.X1;
                        break;
                }

                // A vertex makes the polygon non-convex only if its turn is clearly non-zero and
                // its sign differs from the reference. With a positive reference, D = -0.5 returns
                // false, while D = 1e-13 counts as collinear and is skipped.
                if (!DoubleHelper.Equal0(D, polygonConvexityTestTolerance) && wv != (D > polygonConvexityTestTolerance))
                {
                    return false;
                }
            }

            return true;
        }
    
        /// <summary>
        /// Fits a plane to points. If every point shares one coordinate, the axis-aligned plane
        /// through the first point is returned, tested in X, Y, Z order, so identical points give
        /// the plane with normal E1. Otherwise a least-squares fit of X3 = a*X1 + b*X2 + c is
        /// solved; that form describes planes that are not parallel to the X3 axis. points.First()
        /// throws on an empty list.
        /// </summary>
        public static Plane FitPlane(this IList<Vector3> points)
        {
            // Check special direction axis
            bool allSameX = true;
            bool allSameY = true;
            bool allSameZ = true;

            Vector3 first = points.First();

            // The scan stops as soon as all three flags are false, because no axis shortcut can
            // apply any more.
            foreach(var p in points)
            {
                if(allSameX && p.X1 != first.X1)
                {
                    allSameX = false;
                }

                if (allSameY && p.X2 != first.X2)
                {
                    allSameY = false;
                }

                if (allSameZ && p.X3 != first.X3)
                {
                    allSameZ = false;
                }

                if(!allSameX && !allSameY && !allSameZ)
                {
                    break;
                }
            }

            // Example: (1,0,0), (1,2,3) and (1,5,1) all have X1 = 1, so the plane through (1,0,0)
            // with normal E1 is returned.
            if(allSameX)
            {
                return new Geometry.D3.Plane(first, Vector3.E1);
            }

            if (allSameY)
            {
                return new Geometry.D3.Plane(first, Vector3.E2);
            }

            if (allSameZ)
            {
                return new Geometry.D3.Plane(first, Vector3.E3);
            }

            // Accumulates the normal-equation sums: X1², X1X2, X2², X1X3, X2X3, the three
            // coordinate sums and the point count.
            double e11 = 0, e12 = 0, e22 = 0, e13 = 0, e23 = 0, e1 = 0, e2 = 0, e3 = 0;
            int count = 0;

            foreach (Vector3 v in points)
            {
                e11 += v.X1 * v.X1;
                e12 += v.X1 * v.X2;
                e22 += v.X2 * v.X2;

                e13 += v.X1 * v.X3;
                e23 += v.X2 * v.X3;

                e1 += v.X1;
                e2 += v.X2;
                e3 += v.X3;

                ++count;
            }

            // The centroid lies on the least-squares plane, because the third normal equation
            // reads sum(X3) = a*sum(X1) + b*sum(X2) + c*count. That makes it a valid point for the
            // returned plane.
            Vector3 centroid = new Vector3(e1 / count, e2 / count, e3 / count);

            // The system [[ΣX1², ΣX1X2, ΣX1], [ΣX1X2, ΣX2², ΣX2], [ΣX1, ΣX2, n]] times (a, b, c)
            // equals (ΣX1X3, ΣX2X3, ΣX3); the matrix is symmetric, so row or column order in the
            // array gives the same matrix.
            Matrix n = new Matrix(3, 3, new double[] { e11, e12, e1, e12, e22, e2, e1, e2, count });
            Matrix c = new Matrix(3, 1, new double[] { e13, e23, e3 });

            // QR decomposition solves the 3×3 normal equations. The plane is returned through the
            // centroid, with normal (a, b, -1) built from the solved coefficients.
            var qr = new QrDecomposition(n);
            Matrix solution = qr.Solve(c);

            return new Geometry.D3.Plane(centroid, new Vector3(
                solution[0, 0],
                solution[1, 0],
                -1));
        }

        /// <summary>
        /// Computes the polygon area projected onto normal as |normal · S| / 2 for a summed
        /// cross-product vector S. This equals the true area only when normal is a unit vector
        /// perpendicular to the polygon, and it scales with the length of normal. A NaN normal or
        /// fewer than three points gives 0. Three points use Triangle.TriangleArea, which ignores
        /// normal.
        /// </summary>
        public static double PolygonArea(this IList<Vector3> points, Vector3 normal)
        {
            if (normal.IsNaN() || points.Count < 3)
            {
                return 0;
            }
            else if (points.Count == 3)
            {
                return Triangle.TriangleArea(points[0], points[1], points[2]);
            }


            // Four points use half the cross product of the two diagonals. Example: the unit
            // square (0,0,0),(1,0,0),(1,1,0),(0,1,0) with normal E3 gives (1,1,0) x (-1,1,0) =
            // (0,0,2), so the area is 1.
            if (points.Count == 4)
            {
                var p1 = points[2] - points[0];
                return System.Math.Abs(normal.DotProduct(p1.CrossProduct(points[3] - points[1])) / 2);
            }

            // For five or more points, each even-indexed vertex, measured from points[0], is
            // paired with the chord between its neighbours. halfWithEven is (count-1)/2. even
            // picks the last vertex for even counts and points[0] for odd ones to close the first
            // term. Example, count 5: halfWithEven is 2 and even is 0, so S = (p4-p0)x(p0-p3) +
            // (p2-p0)x(p3-p1).
            int halfWithEven = (points.Count - 1) / 2;
            int even = points.Count % 2 == 0 ? (points.Count - 1) : 0;

            Vector3 a = (points[2 * halfWithEven] - points[0]);
            Vector3 sum = a.CrossProduct(points[even] - points[2 * halfWithEven - 1]);

            // Each pass adds (p[2i]-p0) x (p[2i+1]-p[2i-1]) for i from 1 to halfWithEven-1; the
            // term for i = halfWithEven was added before the loop.
            for (int i = 1; i < halfWithEven; ++i)
            {
                Vector3 f = sum;
                a = (points[2 * i] - points[0]);
                sum = f + a.CrossProduct(points[2 * i + 1] - points[2 * i - 1]);
            }

            return System.Math.Abs(normal.DotProduct(sum) / 2);
        }

        /// <summary>
        /// Appends one texture coordinate per given point. X1 maps linearly from min..max to 0..1
        /// and X2 from min..max to 0..-1; X3 is ignored. Example: min (0,0,0), max (2,4,0) and
        /// point (1,2,5) give (0.5, -0.5). Coordinates are appended, so points must come in the
        /// order of the mesh points they belong to. A mesh without a texture coordinate channel is
        /// left unchanged.
        /// </summary>
        public static void GenerateTextureCoordinates(this IMesh<Vector3> mesh, IList<Vector3> points, Vector3 min, Vector3 max)
        {
            //if points are empty some geoemtries (Polygon for example) can't create normals and textureCoordinates
            var textureCoordinates = mesh.PointsChannel<Vector2>(MeshChannel.TextureCoordinates)?.Data;

            if(textureCoordinates == null)
            {
                return;
            }

            double w = max.X1 - min.X1;
            double h = max.X2 - min.X2;

            foreach (Vector3 p in points)
            {
                textureCoordinates.Add(new Vector2((p.X1 - min.X1) / w, (p.X2 - min.X2) / -h));
            }
        }

        /// <summary>
        /// Writes flat normals for a triangle mesh. The normals channel is padded with zero vectors
        /// up to the point count, then each triangle's face normal is stored at its three vertices.
        /// A vertex shared by several triangles keeps the normal of the last triangle that
        /// references it; normals are not averaged. A mesh without a normals channel is left
        /// unchanged.
        /// </summary>
        public static void ComputeNormals(this Mesh<Triangle, IndexTriangle, Vector3> mesh)
        {
            var normals = mesh.PointsChannelData<Vector3>(MeshChannel.Normals);

            if(normals == null)
            {
                return;
            }

            var points = mesh.Points;
            var childrenIndexes = mesh.ChildrenIndexes;

            // Padding keeps the channel indexable by point index. Existing entries stay until a
            // triangle overwrites them, and new entries for points that no triangle uses stay
            // zero.
            for(int i = normals.Count; i < points.Count; ++i)
            {
                normals.Add(Vector3.Zero);
            }
            
            for(int i = 0; i < childrenIndexes.Count; ++i)
            {
                var ti = childrenIndexes[i];

                var normal = Geometry.D3.Plane.NormalFromPoints(
                    points[ti.Index1], points[ti.Index2], points[ti.Index3]);
                
                normals[ti.Index1] = normal;
                normals[ti.Index2] = normal;
                normals[ti.Index3] = normal;                
            }
        }

        /// <summary>
        /// Polygon version. Each polygon's vertex positions are gathered into one reused list, and
        /// its Newell normal is written to every vertex index it references; later polygons
        /// overwrite shared vertices.
        /// </summary>
        public static void ComputeNormals(this Mesh<Polygon, IndexPolygon, Vector3> mesh)
        {
            var normals = mesh.PointsChannelData<Vector3>(MeshChannel.Normals);

            if (normals == null)
            {
                return;
            }

            var points = mesh.Points;
            var childrenIndexes = mesh.ChildrenIndexes;

            for (int i = normals.Count; i < points.Count; ++i)
            {
                normals.Add(Vector3.Zero);
            }

            var vectors = new List<Vector3>();

            for (int i = 0; i < childrenIndexes.Count; ++i)
            {
                var p = childrenIndexes[i];

                // One buffer serves every polygon and is emptied before each gather.
                vectors.Clear();


                p.GetValues<Vector3>(points, vectors);

                // Polygons with fewer than three vertices define no plane and leave their
                // vertices' existing normal entries unchanged.
                if(vectors.Count < 3)
                {
                    //can't create normal
                    continue;
                }

                // vectors is a List<Vector3>, so this call binds straight to the List overload.
                var normal = NewellsNormal(vectors);

                for (int j = 0; j < p.Data.Count; j++)
                {
                    normals[p.Data[j]] = normal;
                }
            }
        }
        
        /// <summary>
        /// Allocates an empty polyline mesh whose point and child lists already carry the channels
        /// the curve parameters require, with optional initial capacities.
        /// </summary>
        public static PolylineMesh CreatePolylineMesh(ICurveMeshParameters<Vector3> parameters, int pointsCapacity = 0, int indexesCapacity = 0)
        {
            IList<Vector3> points = Geometry.Helper.CreatePointsChannels<Vector3>(parameters.RequiredCurveChannels, pointsCapacity);
            IList<IndexPolyline> children = Geometry.Helper.CreatePolylineChildrenChannels<Vector3>(parameters, indexesCapacity);

            return new PolylineMesh(points, children);
        }

        /// <summary>
        /// Surface-parameter variant. Points get RequiredCurveChannels as in the curve variant,
        /// while the children channels are built from the whole parameters object.
        /// </summary>
        public static PolylineMesh CreatePolylineMesh(ISurfaceMeshParameters<Vector3> parameters, int pointsCapacity = 0, int indexesCapacity = 0)
        {
            IList<Vector3> points = Geometry.Helper.CreatePointsChannels<Vector3>(parameters.RequiredCurveChannels, pointsCapacity);
            IList<IndexPolyline> children = Geometry.Helper.CreatePolylineChildrenChannels<Vector3>(parameters, indexesCapacity);

            return new PolylineMesh(points, children);
        }

        /// <summary>
        /// Empty triangle mesh whose points and triangles carry the parameters'
        /// RequiredSurfaceChannels.
        /// </summary>
        public static TriangleMesh CreateTriangleMesh(ISurfaceMeshParameters<Vector3> parameters, int pointsCapacity = 0, int indexesCapacity = 0)
        {
            var points = Geometry.Helper.CreatePointsChannels<Vector3>(parameters.RequiredSurfaceChannels, pointsCapacity);
            var children = Geometry.Helper.CreateTriangleChildrenChannels<Vector3>(parameters.RequiredSurfaceChannels, indexesCapacity);

            return new TriangleMesh(points, children);
        }

        /// <summary>
        /// Empty polygon mesh with RequiredSurfaceChannels on both points and polygons.
        /// </summary>
        public static PolygonMesh CreatePolygonMesh(ISurfaceMeshParameters<Vector3> parameters, int pointsCapacity = 0, int indexesCapacity = 0)
        {
            var points = Geometry.Helper.CreatePointsChannels<Vector3>(parameters.RequiredSurfaceChannels, pointsCapacity);
            var children = Geometry.Helper.CreatePolygonChildrenChannels<Vector3>(parameters.RequiredSurfaceChannels, indexesCapacity);

            return new PolygonMesh(points, children);
        }

        /// <summary>
        /// Wraps existing point and polygon lists into the channel-carrying lists that the surface
        /// parameters require.
        /// </summary>
        public static PolygonMesh CreatePolygonMesh(ISurfaceMeshParameters<Vector3> parameters, List<Vector3> points, List<IndexPolygon> polygons)
        {
            var pointsList = Geometry.Helper.CreatePointsChannels<Vector3>(parameters.RequiredSurfaceChannels, points);
            var polygonsList = Geometry.Helper.CreatePolygonChildrenChannels<Vector3>(parameters.RequiredSurfaceChannels, polygons);

            return new PolygonMesh(pointsList, polygonsList);
        }

        /// <summary>
        /// Meshes a curve into a fresh polyline mesh. The channels are allocated first, so the
        /// meshable's Mesh call fills them while adding points and children.
        /// </summary>
        public static PolylineMesh ToPolylines(this IMeshable<ICurveMeshParameters<Vector3>, Vector3> meshable, ICurveMeshParameters<Vector3> parameters)
        {
            PolylineMesh mesh = CreatePolylineMesh(parameters);

            meshable.Mesh(mesh, parameters);

            return mesh;
        }

        /// <summary>
        /// Renders a surface meshable as polylines into a mesh built by the surface overload of
        /// CreatePolylineMesh.
        /// </summary>
        public static PolylineMesh ToPolylines(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable, ISurfaceMeshParameters<Vector3> parameters)
        {
            PolylineMesh mesh = CreatePolylineMesh(parameters);


            meshable.Mesh(mesh, parameters);

            return mesh;
        }
        
        /// <summary>
        /// Triangulates a surface meshable into a new mesh with the required surface channels;
        /// unlike GetTriangleMesh, it neither caches nor calls ApplyTransformation.
        /// </summary>
        public static TriangleMesh ToTriangles(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable, ISurfaceMeshParameters<Vector3> parameters)
        {
            var mesh = CreateTriangleMesh(parameters);

            meshable.Mesh(mesh, parameters);

            return mesh;
        }

        /// <summary>
        /// Polygon counterpart of ToTriangles: same channels, same Mesh call, a PolygonMesh result.
        /// </summary>
        public static PolygonMesh ToPolygons(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable, ISurfaceMeshParameters<Vector3> parameters)
        {
            var mesh = CreatePolygonMesh(parameters);

            meshable.Mesh(mesh, parameters);

            return mesh;
        }

        /// <summary>
        /// Cached triangulation keyed by the meshable, the parameters' ValueHash and the mesh type.
        /// On a miss the mesh is built and ApplyTransformation(false) is called on it; it is stored
        /// only when canAddValueToCache is true. On a hit the cached mesh is returned without
        /// rebuilding.
        /// </summary>
        public static TriangleMesh GetTriangleMesh(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable,
                                                   ISurfaceMeshParameters<Vector3> parameters,
                                                   bool canAddValueToCache)
        {
            var key = MeshCache<TriangleMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(TriangleMesh));
            var result = MeshCache<TriangleMesh>.Instance.GetCachedMesh(key);

            if (result == null)
            {
                result = meshable.ToTriangles(parameters);

                result.ApplyTransformation(false);

                if (canAddValueToCache)
                {
                    MeshCache<TriangleMesh>.Instance.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Polygon variant of the cached lookup; here the key is built from the meshable cast to
        /// IGeometry.
        /// </summary>
        public static PolygonMesh GetPolygonMesh(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable,
                                                 ISurfaceMeshParameters<Vector3> parameters,
                                                 bool canAddValueToCache)
        {
            var key = MeshCache<PolygonMesh>.CreateMeshKey(meshable as IGeometry, parameters.ValueHash, typeof(PolygonMesh));
            var result = MeshCache<PolygonMesh>.Instance.GetCachedMesh(key);

            if (result == null)
            {
                result = meshable.ToPolygons(parameters);

                result.ApplyTransformation(false);

                if (canAddValueToCache)
                {
                    MeshCache<PolygonMesh>.Instance.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Cached polyline version of a surface meshable, stored under the PolylineMesh type with
        /// the same miss, apply and store steps.
        /// </summary>
        public static PolylineMesh GetPolylineMesh(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable,
                                                   ISurfaceMeshParameters<Vector3> parameters,
                                                   bool canAddValueToCache)
        {
            var key = MeshCache<PolylineMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(PolylineMesh));
            var result = MeshCache<PolylineMesh>.Instance.GetCachedMesh(key);

            if (result == null)
            {
                result = meshable.ToPolylines(parameters);

                result.ApplyTransformation(false);

                if (canAddValueToCache)
                {
                    MeshCache<PolylineMesh>.Instance.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Curve variant of the cached polyline lookup; it uses the same
        /// MeshCache&lt;PolylineMesh&gt; as the surface variant.
        /// </summary>
        public static PolylineMesh GetPolylineMesh(this IMeshable<ICurveMeshParameters<Vector3>, Vector3> meshable,
                                                   ICurveMeshParameters<Vector3> parameters,
                                                   bool canAddValueToCache)
        {
            var key = MeshCache<PolylineMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(PolylineMesh));
            var result = MeshCache<PolylineMesh>.Instance.GetCachedMesh(key);

            if (result == null)
            {
                result = meshable.ToPolylines(parameters);

                result.ApplyTransformation(false);

                if (canAddValueToCache)
                {
                    MeshCache<PolylineMesh>.Instance.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Cuts two polygon meshes along their mutual intersection curves, in place. Phase one
        /// gathers intersection segments for each face of m1 from the m2 faces returned by a BVH
        /// query on its bounding box, recording each segment for both faces. Phase two splits every
        /// face that received segments. Afterwards the m2 faces for which SplitPolygon returned
        /// true are removed and cached values are invalidated. The m2 cuts are optionally copied
        /// out. The result tells whether any face received cuts.
        /// </summary>
        public static bool IntersectPolygonPolygon(PolygonMesh m1, 
            PolygonMesh m2, 
            double tolerance,
            bool selfIntersectConstraints = false,
            List<PointTuple<Vector3>> intersectionCuts = null,
            bool ignoreEdgeIntersections = true)
        {
            if (m1.HasTransformation || m2.HasTransformation)
            {
                throw new ArgumentException("Transformation should be applied on input meshes before calling this function.");
            }

            // One Delaunay context serves every split and is cleared before each.
            var context = new MeshIntersectionContext<Vector3>(new DelaunayTriangulation());

            int s1 = m1.ChildrenIndexes.Count;
            int s2 = m2.ChildrenIndexes.Count;

            // Faces to remove from m2
            List<int> facesToRemove = new List<int>();

            // Face intersection cuts of m1
            List<PointTuple<Vector3>>[] cutsArray1 = new List<PointTuple<Vector3>>[s1];

            // Face intersection cuts of m2
            List<PointTuple<Vector3>>[] cutsArray2 = new List<PointTuple<Vector3>>[s2];

            // Per-face caches for m2, filled the first time a face is a candidate and reused for
            // all later m1 faces; the intersectable, edge tuples and plane normal share the face
            // index.
            IIntersectable<Vector3>[] m2IntersectablePolys = new IIntersectable<Vector3>[m2.ChildrenIndexes.Count];
            PointTuple<Vector3>[][] m2IntersectableTuples = new PointTuple<Vector3>[m2.ChildrenIndexes.Count][];

            // Face normals for m2
            Vector3[] n2 = new Vector3[m2.ChildrenIndexes.Count];

            // Cut segments for the current m1 face. The list is cleared for each face and copied
            // out with ToList, because it is reused.
            List<PointTuple<Vector3>> cuts = new List<PointTuple<Vector3>>();

            //IPoints to remove - no interseciton.
            //Should occure because of the numerical accurancy.
            VectorEqualityComparer<Vector3> ptRemover = new VectorEqualityComparer<Vector3>(tolerance);

            List<int> resultsBuffer = new List<int>();

            List<PointIntersection<Vector3>> intersections =
                new List<PointIntersection<Vector3>>();

            List<Vector3> collinear = new List<Vector3>();
            
            // Find relevant polygons
            for (int i1 = s1 - 1; i1 >= 0; --i1)
            {
                // Faces are visited from last to first; an empty face yields no cuts and is
                // skipped before any work.
                if (m1.ChildrenIndexes[i1].Count == 0)
                {
                    //Skip empty polygon
                    continue;
                }

                Vector3 faceMin1;
                Vector3 faceMax1;

                IIntersectable<Vector3> m1Intersectable = null;
                // The face's bounding box drives the BVH query, and resultsBuffer receives the m2
                // face indexes returned for that box.
                LinearAlgebra.Helper.MinMaxCoordinates(m1.Points, m1.ChildrenIndexes[i1], out faceMin1, out faceMax1);

                PointTuple<Vector3>[] m1Tuples = null;

                Vector3 m1Normal = Vector3.Zero;
                cuts.Clear();

                resultsBuffer.Clear();

                m2.BVH.AddIntersectables(resultsBuffer, ref faceMin1, ref faceMax1, tolerance);

                foreach (var i2 in resultsBuffer)
                {
                    // An m1 face with no candidates never builds its geometry or intersectable.
                    if (m1Intersectable == null)
                    {
                        //This section calculates the first time - that first group of intersecting
                        //polygons will be found.

                        var poly = m1.CreateGeometry(i1);
                        m1Normal = poly.PlaneNormal;

                        m1Tuples = poly.TupleSegments;

                        m1Intersectable = poly.CreateIntersectable(null);
                    }

                    var m2Intersectable = m2IntersectablePolys[i2];

                    if (m2Intersectable == null)
                    {
                        var poly2 = m2.CreateGeometry(i2);
                        
                        m2Intersectable = m2IntersectablePolys[i2] = poly2.CreateIntersectable(null);
                        m2IntersectableTuples[i2] = poly2.TupleSegments;
                        n2[i2] = poly2.PlaneNormal;
                    }

                    // Face pairs whose normals have |dot| above 0.99999 are skipped, so coplanar
                    // overlaps produce no cuts; for unit normals that is within about 0.26 degrees
                    // of parallel or antiparallel.
                    if (System.Math.Abs(n2[i2].DotProduct(m1Normal)) > 0.99999)
                    {
                        //triangles are on the same/opposite plane - do nothing.
                        continue;
                    }

                    // count marks where this pair's cuts begin, so only the new segments are
                    // copied to the m2 face below.
                    int count = cuts.Count;

                    // Calculate intersection cut tuples
                    Polygon.IntersectionCuts(m1Intersectable, m2Intersectable, m1Tuples, m2IntersectableTuples[i2], m1Normal, n2[i2],
                        tolerance, ignoreEdgeIntersections, ptRemover, intersections, collinear, cuts);

                    // Each cut from this pair goes to both faces. It stays in cuts for the m1 face
                    // and is copied into cutsArray2 for the m2 face, whose list is created on
                    // first use.
                    if (count < cuts.Count)
                    {
                        List<PointTuple<Vector3>> list = cutsArray2[i2];

                        if (list == null)
                        {
                            list = cutsArray2[i2] = new List<PointTuple<Vector3>>();
                        }

                        for (int i = count; i < cuts.Count; ++i)
                        {
                            list.Add(cuts[i]);
                        }
                    }
                }

                if (cuts.Count > 0)
                {
                    //Cuts for this triangle are found.
                    cutsArray1[i1] = cuts.ToList();
                }
            }

            // Set when any face on either side has cuts, whether or not splitting changes it.
            bool hasIntersections = false;
            
            // Split m1
            for (int i1 = s1 - 1; i1 >= 0; --i1)
            {
                List<PointTuple<Vector3>> iCut = cutsArray1[i1];

                if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(iCut))
                {
                    continue;
                }

                // Clearing the shared context keeps triangulation state from one face out of the
                // next.
                context.Clear();

                if (selfIntersectConstraints)
                {
                    iCut.SelfIntersect(tolerance);
                }

                //Split m1
                m1.SplitPolygon(context, i1, iCut, true, false, tolerance);

                hasIntersections = true;
            }

            // Split m2
            for (int i2 = s2 - 1; i2 >= 0; --i2)
            {
                // m2 faces use the cuts recorded from the m1 side; the two boolean flags passed to
                // SplitPolygon are swapped compared with the m1 call.
                var iCut = cutsArray2[i2];

                if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(iCut))
                {
                    continue;
                }

                context.Clear();

                if (selfIntersectConstraints)
                {
                    iCut.SelfIntersect(tolerance);
                }

                //Split m2
                if (m2.SplitPolygon(context, i2, iCut, false, true, tolerance))
                {
                    // Removal is deferred, so every index in cutsArray2 still refers to its
                    // original face while the loop runs.
                    facesToRemove.Add(i2);
                }

                hasIntersections = true;
            }

            // The indexes were collected in descending order and are passed to RemoveChildren in
            // that order.
            m2.RemoveChildren(facesToRemove);

            m1.InvalidateCachedValues();
            m2.InvalidateCachedValues();

            // Only m2's cuts are reported. Every cut stored for an m1 face was also copied to an
            // m2 face, so this list holds each cut once.
            if (intersectionCuts != null)
            {
                foreach (var cut in cutsArray2)
                {
                    if (cut != null)
                    {
                        intersectionCuts.AddRange(cut);
                    }
                }
            }

            return hasIntersections;
        }

        /// <summary>
        /// Appends each cut as its own two-point polyline with two new points, so cuts that share
        /// an endpoint still get separate points. Every children channel grows by one default value
        /// and every points channel by two, keeping the channels as long as the children and points
        /// lists.
        /// </summary>
        public static void AddIntersectionPaths(this PolylineMesh mesh, IEnumerable<PointTuple<Vector3>> cuts, double tolerance)
        {
            foreach (PointTuple<Vector3> cut in cuts)
            {
                mesh.Points.Add(cut.Point1);
                mesh.Points.Add(cut.Point2);

                mesh.Add(new int[] { mesh.Points.Count - 2, mesh.Points.Count - 1 });

                if (mesh.ChildrenChannels != null)
                {
                    foreach (var channel in mesh.ChildrenChannels)
                    {
                        channel.AddDefault(1);
                    }
                }

                if (mesh.PointsChannels != null)
                {
                    foreach (var channel in mesh.PointsChannels)
                    {
                        channel.AddDefault(2);
                    }
                }
            }
        }

        /// <summary>
        /// Splits each polyline of m1 where it crosses the surface of m2, in place. Crossing points
        /// become new points, the polyline is broken into pieces there, the pieces are appended as
        /// new children and the original is removed. Point-channel data for a crossing comes from
        /// its segment's start point, and children-channel data from the original polyline.
        /// Example: polyline 0-1-2 whose first segment crosses once at new point 5 becomes [0,5]
        /// and [5,1,2].
        /// </summary>
        public static void IntersectPolylinePolygon(PolylineMesh m1, PolygonMesh m2, double tolerance)
        {
            // One intersectable for all of m2 is built up front and queried for every segment.
            IIntersectable<Vector3> intersectable2 = m2.CreateIntersectable(null);

            if (m1.HasTransformation || m2.HasTransformation)
            {
                throw new ArgumentException("Transformation should be applied on input meshes before calling this function.");
            }

            List<PointIntersection<Vector3>> results =
                new List<PointIntersection<Vector3>>();

            // Find relevant polygons
            for (var i1 = m1.ChildrenIndexes.Count - 1; i1 >= 0; --i1)
            {
                IndexPolyline iDel1 = m1.ChildrenIndexes[i1];

                bool hasIntersections = false;

                // The current piece starts at the polyline's first point; First() throws for a
                // polyline with no segments.
                var segments = iDel1.Segments;

                List<int> intersectedDescruterPolyline = new List<int>();

                intersectedDescruterPolyline.Add(segments.First().Index1);

                foreach (var seg in segments)
                {
                    Vector3 p1 = m1.Points[seg.Index1];
                    Vector3 p2 = m1.Points[seg.Index2];

                    results.Clear();

                    // Passing the direction p2 - p1 with LineTypes.Segment limits the hits to the
                    // segment itself.
                    intersectable2.IntersectionPoints(results, p1, p2 - p1, LineTypes.Segment, tolerance);

                    if (results.Count > 0)
                    {
                        hasIntersections = true;

                        // Hits are sorted by squared distance from p1, so the pieces follow the
                        // segment's direction.
                        if (results.Count > 1)
                        {
                            results.Sort((first, second) => 
                            {
                                var t = first.Point;
                                var d1 = t.DistanceSquared(p1);

                                return d1.CompareTo(second.Point.DistanceSquared(p1));
                            });
                        }

                        // Each hit closes the current piece at the new point and starts the next
                        // piece there; the point channels are extended for the new point before
                        // the piece is added.
                        foreach (var ip in results)
                        {
                            var newPtIndex = m1.Points.Count;

                            intersectedDescruterPolyline.Add(newPtIndex);

                            m1.Points.Add(ip.Point);

                            Geometry.Helper.ImportPointChannels<Vector3>(m1, m1, seg.Index1, false);

                            m1.Add(intersectedDescruterPolyline.ToArray());

                            Geometry.Helper.ImportChildrenChannels<Vector3>(m1, m1, i1, 1, false);
                            
                            //Start new one

                            intersectedDescruterPolyline.Clear();
                            intersectedDescruterPolyline.Add(newPtIndex);
                        }
                    }
                    
                    //Connect through delaunay line
                    intersectedDescruterPolyline.Add(seg.Index2);
                }

                // The last piece runs from the last hit to the polyline's end. The original is
                // removed only after its pieces are appended. Going from the last polyline down
                // means removal never shifts a polyline still to be processed, and appended pieces
                // are never revisited.
                if(hasIntersections)
                {
                    m1.Add(intersectedDescruterPolyline);

                    Geometry.Helper.ImportChildrenChannels<Vector3>(m1, m1, i1, 1, false);

                    m1.RemoveChild(i1);
                }
            }
        }

        /// <summary>
        /// Same piecewise split as IntersectPolylinePolygon, but the break points are m2's own
        /// points that lie on a segment within tolerance, not surface crossings; m2's faces play no
        /// part, and every segment tests every m2 point.
        /// </summary>
        public static void SplitPolylinePolygon(PolylineMesh m1, PolygonMesh m2, double tolerance)
        {
            if (m1.HasTransformation || m2.HasTransformation)
            {
                throw new ArgumentException("Transformation should be applied on input meshes before calling this function.");
            }
            
            // Find relevant polygons
            for (var i1 = m1.ChildrenIndexes.Count - 1; i1 >= 0; --i1)
            {
                IndexPolyline iDel1 = m1.ChildrenIndexes[i1];

                bool hasIntersections = false;

                List<int> intersectedDescruterPolyline = new List<int>();

                var segments = iDel1.Segments;

                intersectedDescruterPolyline.Add(segments.First().Index1);

                foreach (var seg in segments)
                {
                    Vector3 p1 = m1.Points[seg.Index1];
                    Vector3 p2 = m1.Points[seg.Index2];

                    // Line.Contains with LineTypes.Segment keeps only the m2 points within
                    // tolerance of the segment from p1 to p2.
                    var intersections = m2.Points.Where(p => Line.Contains(p1, p2,  LineTypes.Segment, p, tolerance)).ToArray();

                    if (intersections.Length > 0)
                    {
                        hasIntersections = true;

                        if (intersections.Length > 1)
                        {
                            // Array.Sort with a key array orders the found points by squared
                            // distance from p1, nearest first.
                            Array.Sort(intersections.Select(p => p.DistanceSquared(p1)).ToArray(), intersections);
                        }

                        foreach (var ip in intersections)
                        {
                            var newPtIndex = m1.Points.Count;

                            intersectedDescruterPolyline.Add(newPtIndex);

                            m1.Points.Add(ip);

                            Geometry.Helper.ImportPointChannels<Vector3>(m1, m1, seg.Index1, false);

                            m1.Add(intersectedDescruterPolyline.ToArray());

                            Geometry.Helper.ImportChildrenChannels<Vector3>(m1, m1, i1, 1, false);

                            intersectedDescruterPolyline.Clear();
                            intersectedDescruterPolyline.Add(newPtIndex);
                        }
                    }

                    //Connect through delaunay line
                    intersectedDescruterPolyline.Add(seg.Index2);
                }

                if (hasIntersections)
                {
                    m1.Add(intersectedDescruterPolyline.ToArray());

                    Geometry.Helper.ImportChildrenChannels<Vector3>(m1, m1, i1, 1, false);

                    m1.RemoveChild(i1);
                }
            }
        }

        /// <summary>
        /// Removes the part of the mesh inside the solid. Geometry.Helper.DoSubtract is tried first
        /// with a fixed 1e-6. When it returns false, each mesh point is classified once with
        /// SolidContains at the given tolerance, and a face is removed only if the solid contains
        /// all its vertices. In that path, faces that cross the boundary are kept whole.
        /// </summary>
        public static void DoSubtract(this PolygonMesh mesh, IIntersectable<Vector3> solid, double tolerance = 1e-6)
        {
            //if solid is openned, splitting will not work
            if (Geometry.Helper.DoSubtract(mesh, 1e-6) == false)
            {
                var cont = mesh.Points.Select(p => solid.SolidContains(p, tolerance)).ToArray();
                
                // Faces are removed from the highest index down, so a removal never shifts a face
                // still to be examined.
                for (int i = mesh.ChildrenIndexes.Count - 1; i >= 0; --i)
                {
                    if (mesh.ChildrenIndexes[i].All(v => cont[v]))
                    {
                        mesh.RemoveChild(i);
                    }
                }
            }
        }

        /// <summary>
        /// Multi-solid subtraction; null or empty solids leave the mesh unchanged. In the vertex
        /// path, each solid reclassifies all points and removes the faces that lie fully inside it,
        /// so the next solid is tested against a mesh that earlier solids have already trimmed.
        /// </summary>
        public static void DoSubtract(this PolygonMesh mesh, IEnumerable<IIntersectable<Vector3>> solids, double tolerance = 1e-6)
        {
            if(LorsaRa.Common.Collections.Helper.IsNullOrEmpty(solids))
            {
                return;
            }

            //if solid is openned, splitting will not work
            if (Geometry.Helper.DoSubtract(mesh, 1e-6) == false)
            {
                foreach(var solid in solids)
                {
                    var cont = mesh.Points.Select(p => solid.SolidContains(p, tolerance)).ToArray();

                    for (int i = mesh.ChildrenIndexes.Count - 1; i >= 0; --i)
                    {
                        if (mesh.ChildrenIndexes[i].All(v => cont[v]))
                        {
                            mesh.RemoveChild(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the part of the mesh inside the solid. If Geometry.Helper.DoIntersect returns
        /// false, faces with any vertex outside the solid are removed. Faces that are fully inside
        /// are also removed when the centroid of their vertices lies on the solid's surface, so
        /// faces lying on the boundary drop out too.
        /// </summary>
        public static void DoIntersect(this PolygonMesh mesh, IIntersectable<Vector3> solid, double tolerance = 1e-6)
        {
            if (Geometry.Helper.DoIntersect(mesh, 1e-6) == false)
            {
                var cont = mesh.Points.Select(p=>solid.SolidContains(p, tolerance)).ToArray();

                List<int> toRemove = new List<int>();
                List<Vector3> buff = new List<Vector3>();

                // toRemove is filled from the highest index down and removed in that order, so
                // each removal leaves the remaining indexes valid.
                for (int i = mesh.ChildrenIndexes.Count - 1; i >= 0; --i)
                {
                    var p = mesh.ChildrenIndexes[i];

                    if (p.Any(v => cont[v] == false))
                    {
                        toRemove.Add(i);
                    }
                    else
                    {
                        // buff is shared by every face and cleared after each centroid test.
                        p.GetValues<Vector3>(mesh.Points, buff);

                        if (solid.SurfaceContains(LinearAlgebra.Helper.GeometricCenter(buff), tolerance))
                        {
                            toRemove.Add(i);
                        }
                        buff.Clear();
                    }
                }

                foreach (var i in toRemove)
                {
                    mesh.RemoveChild(i);
                }
            }
        }

        /// <summary>
        /// Polyline subtraction makes no split attempt: polylines whose every point lies in the
        /// solid are removed, and polylines only partly inside stay whole.
        /// </summary>
        public static void DoSubtract(this PolylineMesh mesh, IIntersectable<Vector3> solid, double tolerance = 1e-6)
        {
            var cont = mesh.Points.Select(p => solid.SolidContains(p, tolerance)).ToArray();
                
            for (int i = mesh.ChildrenIndexes.Count - 1; i >= 0; --i)
            {
                if (mesh.ChildrenIndexes[i].All(v => cont[v]))
                {
                    mesh.RemoveChild(i);
                }
            }
        }

        /// <summary>
        /// Polyline intersection removes every polyline with any point outside the solid, always at
        /// a tolerance of 1e-6.
        /// </summary>
        public static void DoIntersect(this PolylineMesh mesh, IIntersectable<Vector3> solid)
        {
            var cont = mesh.Points.Select(p => solid.SolidContains(p, 1e-6)).ToArray();

            for (int i = mesh.ChildrenIndexes.Count - 1; i >= 0; --i)
            {
                if (mesh.ChildrenIndexes[i].Any(v => cont[v] == false))
                {
                    mesh.RemoveChild(i);
                }
            }
        }
        

        /// <summary>
        /// Extracts isolines of a per-point scalar field over a triangle mesh and appends them to
        /// polylineMesh. For each iso value, every triangle edge whose end values strictly bracket
        /// it yields a linearly interpolated point, and triangles with exactly two such points
        /// contribute a segment. The segments are joined into polylines by PolylineBase.FromLines,
        /// meshed with the curve channels, and tagged with their iso value when the named children
        /// channel exists. values needs one entry per point; a null isoValues returns after that
        /// check.
        /// </summary>
        public static void FromChannelIsolines(this PolylineMesh polylineMesh,
                                               TriangleMesh triangleMesh,
                                               ICurveMeshParameters<Vector3> meshParameters,
                                               IList<double> values,
                                               IList<double> isoValues,
                                               string channelName = "IsoValues")
        {
            if (values.Count != triangleMesh.Points.Count)
            {
                throw new ArgumentException("Values list should be same size as points count");
            }

            if (isoValues == null)
            {
                return;
            }

            var cannelForIsoValues = polylineMesh.ChildrenChannel<double>(channelName);
            
            var cuts = new List<PointTuple<Vector3>>();
            var polyline = new List<Vector3>(3);

            foreach (var isoValue in isoValues)
            {
                cuts.Clear();
                
                foreach (var t in triangleMesh.ChildrenIndexes)
                {
                    double v1 = values[t.Index1];
                    double v2 = values[t.Index2];
                    double v3 = values[t.Index3];

                    var p1 = triangleMesh.Points[t.Index1];
                    var p2 = triangleMesh.Points[t.Index2];
                    var p3 = triangleMesh.Points[t.Index3];
                    
                    polyline.Clear();

                    // Strict comparisons mean a vertex exactly at the iso value adds no point on
                    // its edges. Example: v1 = 0, v2 = 10 and iso 2.5 give t = (0 - 2.5) / (0 -
                    // 10) = 0.25, the point a quarter of the way from p1 to p2.
                    if ((isoValue < v1 && isoValue > v2) || (isoValue > v1 && isoValue < v2))
                    {
                        polyline.Add(p1 + (p2 - p1) * ((v1 - isoValue) / (v1 - v2)));
                    }

                    if ((isoValue < v2 && isoValue > v3) || (isoValue > v2 && isoValue < v3))
                    {
                        polyline.Add(p2 + (p3 - p2) * ((v2 - isoValue) / (v2 - v3)));
                    }

                    if ((isoValue < v3 && isoValue > v1) || (isoValue > v3 && isoValue < v1))
                    {
                        polyline.Add(p3 + (p1 - p3) * ((v3 - isoValue) / (v3 - v1)));
                    }

                    // Crossings come in pairs except when a vertex equals the iso value, which can
                    // leave a single crossing; such a triangle contributes nothing.
                    if (polyline.Count == 2)
                    {
                        cuts.Add(new PointTuple<Vector3>(polyline[0], polyline[1]));
                    }
                }

                var lines = PolylineBase.FromLines(cuts, 1.0 / 10);

                //Add Lines
                var index = polylineMesh.ChildrenIndexes.Count;

                foreach (var points in lines)
                {
                    // Points are meshed with the identity matrix, so they stay in the triangle
                    // mesh's local coordinates; the triangle mesh's transformation is copied to
                    // the polyline mesh at the end.
                    SimpleMesher.MeshPolyline(points, MatrixD3.Identity, polylineMesh, meshParameters.RequiredCurveChannels);
                }

                // The channel is first padded with defaults up to the children count; then the
                // children added for this iso value, from index onward, get that value.
                if (cannelForIsoValues != null)
                {
                    var count = polylineMesh.ChildrenIndexes.Count - cannelForIsoValues.Data.Count;
                    cannelForIsoValues.AddDefault(count);

                    for (int i = index; i < polylineMesh.ChildrenIndexes.Count; ++i)
                    {
                        cannelForIsoValues[i] = isoValue;
                    }
                }
            }

            // Copying the transformation keeps the isolines aligned with the triangle mesh; it
            // replaces any transformation polylineMesh had, and that affects its earlier children
            // as well.
            polylineMesh.Transformation = triangleMesh.Transformation;
        }

        /// <summary>
        /// Single-value isoline extraction with the same edge interpolation. The raw segments are
        /// appended to isoLines without clearing it or joining them. Null arguments, or a values
        /// count different from the point count, throw.
        /// </summary>
        public static void GenerateIsoLine(TriangleMesh triangleMesh, IList<double> values, double isoLineValue, List<PointTuple<Vector3>> isoLines)
        {
            ValidationHelper.ValidateNonNullArgument(triangleMesh, nameof(triangleMesh));
            ValidationHelper.ValidateNonNullArgument(values, nameof(values));

            if (values.Count != triangleMesh.Points.Count)
            {
                throw new ArgumentException("Values list should be same size as points count.");
            }

            
            var polyline = new List<Vector3>(3);

            foreach (var t in triangleMesh.ChildrenIndexes)
            {
                double v1 = values[t.Index1];
                double v2 = values[t.Index2];
                double v3 = values[t.Index3];

                var p1 = triangleMesh.Points[t.Index1];
                var p2 = triangleMesh.Points[t.Index2];
                var p3 = triangleMesh.Points[t.Index3];

                polyline.Clear();

                if ((isoLineValue < v1 && isoLineValue > v2) || (isoLineValue > v1 && isoLineValue < v2))
                {
                    polyline.Add(p1 + (p2 - p1) * ((v1 - isoLineValue) / (v1 - v2)));
                }

                if ((isoLineValue < v2 && isoLineValue > v3) || (isoLineValue > v2 && isoLineValue < v3))
                {
                    polyline.Add(p2 + (p3 - p2) * ((v2 - isoLineValue) / (v2 - v3)));
                }

                if ((isoLineValue < v3 && isoLineValue > v1) || (isoLineValue > v3 && isoLineValue < v1))
                {
                    polyline.Add(p3 + (p1 - p3) * ((v3 - isoLineValue) / (v3 - v1)));
                }

                if (polyline.Count == 2)
                {
                    isoLines.Add(new PointTuple<Vector3>(polyline[0], polyline[1]));
                }
            }
        }

        /// <summary>
        /// Converts a typed point channel to doubles with func, then extracts isolines from those
        /// values. channelName names the input point channel only; the output children channel
        /// keeps its default name. An unknown channel name throws.
        /// </summary>
        public static void FromChannelIsolines<T>(this PolylineMesh polylineMesh,
                                               TriangleMesh trmesh,
                                               ICurveMeshParameters<Vector3> meshParameters,
                                               string channelName,
                                               Func<T, double> func,
                                               params double[] isoValues)
        {
            var c = trmesh.PointsChannel<T>(channelName);

            if (c == null)
            {
                throw new ArgumentException(channelName + " is not a valid channel name");
            }

            List<double> values = new List<double>(c.Data.Count);

            foreach (var v in c.Data)
            {
                values.Add(func.Invoke(v));
            }

            FromChannelIsolines(polylineMesh, trmesh, meshParameters, values, isoValues);
        }

        /// <summary>
        /// Double-channel shortcut that passes the channel data straight through without
        /// conversion.
        /// </summary>
        public static void FromDoubleChannelIsolines(this PolylineMesh polylineMesh,
                                               TriangleMesh trmesh,
                                               ICurveMeshParameters<Vector3> meshParameters,
                                               string channelName,
                                               params double[] isoValues)
        {
            var c = trmesh.PointsChannel<double>(channelName);

            if (c == null)
            {
                throw new ArgumentException(channelName + " is not a valid channel name");
            }
            
            FromChannelIsolines(polylineMesh, trmesh, meshParameters, c.Data, isoValues);
        }

        /// <summary>
        /// Point-in-solid test by casting a ray along +X3. A point on the surface counts as inside.
        /// Zero hits means outside, and exactly one hit, before or after dropping grazing hits,
        /// counts as touching and means inside. Otherwise the nearest remaining hit decides: a
        /// normal with positive X3 (negative when solidIsInverted) makes the point inside.
        /// </summary>
        public static bool SolidContainsUsingLineIntersections(this IIntersectable<Vector3> intersectable, Vector3 point, double tolerance, bool solidIsInverted = false)
        {
            //http://mathworld.wolfram.com/PointInPolygon.html

            if(intersectable.SurfaceContains(point, tolerance))
            {
                return true;
            }

            // E3 from X3 plane
            List<PointIntersection<Vector3>> results = new List<PointIntersection<Vector3>>();

            intersectable.IntersectionPoints(results, point, Vector3.E3, LineTypes.Ray, tolerance);

            if (results.Count == 0)
            {
                return false;
            }
            else if (results.Count == 1)
            {
               //Point touch the surface
                return true;
            }
            
            // Hits whose normal X3 is within 1e-9 of zero come from faces parallel to the ray and
            // cannot show which way the ray crosses, so they are dropped.
            for (int i = results.Count - 1; i >= 0; --i)
            {
                if(System.Math.Abs(results[i].Normal.X3) < 1E-9)
                {
                    results.RemoveAt(i);
                }
            }

            if (results.Count == 0)
            {
                return false;
            }
            else if (results.Count == 1)
            {
                //Point touch the surface
                return true;
            }

            int mind = -1;
            double dmin = double.MaxValue;
            bool mindv = false;

            // Finds the nearest hit. Two hits at equal distance, within 1e-12, with opposite
            // orientation cancel: both are removed and the scan restarts with its state reset.
            // Equal hits with the same orientation leave the earlier one in place.
            for(int i = 0; i < results.Count; ++i)
            {
                double d = results[i].Point.DistanceSquared(point);

                if(DoubleHelper.Equal(d, dmin, 1E-12))
                {
                    bool v1 = solidIsInverted ? results[i].Normal.X3 < 0 : results[i].Normal.X3 > 0;

                    if (v1 != mindv)
                    {
                        // i is always after mind here, so removing i first keeps mind's index
                        // valid.
                        results.RemoveAt(i);
                        results.RemoveAt(mind);
                        // The loop increment turns i = -1 into 0, so the scan restarts from the
                        // first hit.
                        i = -1;
                        mind = -1;
                        dmin = double.MaxValue;
                        mindv = false;
                    }
                }
                else if (d < dmin)
                {
                    mind = i;
                    dmin = d;
                    mindv = solidIsInverted ? results[i].Normal.X3 < 0 : results[i].Normal.X3 > 0;
                }
            }
            
            // If every hit cancelled, mindv is still false and the point counts as outside.
            return mindv;
        }

        /// <summary>
        /// Builds an axis-aligned box by letting the geometry grow NaN-seeded corners; a geometry
        /// that adds no point leaves them NaN and yields null.
        /// </summary>
        public static BoundingBox CreateBoundingBox(this IGeometry<Vector3> geometry, ITransformation<Vector3, double> transformation = null)
        {
            Vector3 min = Vector3.NaN;
            Vector3 max = Vector3.NaN;

            geometry.GrowBoundingBox(ref min, ref max, transformation);

            if (min.IsNaN())
            {
                return null;
            }

            return new BoundingBox() { MinCorner = min, MaxCorner = max };
        }

        /// <summary>
        /// A NaN minimum marks an empty box, so the first point sets both corners; later points
        /// widen them per component.
        /// </summary>
        public static void Grow(this Vector3 point, ref Vector3 minCorner, ref Vector3 maxCorner)
        {
            if (minCorner.IsNaN())
            {
                minCorner = maxCorner = point;
            }
            else
            {
                Vector3.Max(ref maxCorner, point);
                Vector3.Min(ref minCorner, point);
            }
        }

        /// <summary>
        /// Grows the box by a list of points, optionally transformed. An empty list leaves the
        /// corners untouched, even when they are NaN. With an affine transformation each point copy
        /// is transformed through the matrix form; otherwise each point goes through
        /// TransformPoint.
        /// </summary>
        public static void Grow(this IList<Vector3> points, ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            if (points.Count == 0)
            {
                return;
            }

            // Seeding from the first point means MinMax never compares against NaN.
            if (minCorner.IsNaN())
            {
                if (transformation != null)
                {
                    minCorner = maxCorner = transformation.TransformPoint(points[0]);
                }
                else
                {
                    minCorner = maxCorner = points[0];
                }
            }

            if (transformation == null)
            {
                for (int i = 0; i < points.Count; ++i)
                {
                    Vector3.MinMax(ref minCorner, ref maxCorner, points[i]);
                }
            }
            else
            {
                var mtx = transformation.ToMatrixD3();

                if (mtx.IsAffine)
                {
                    for (int i = 0; i < points.Count; ++i)
                    {
                        Vector3 pt = points[i];

                        mtx.TransformPointWithAffineMatrix(ref pt);

                        Vector3.MinMax(ref minCorner, ref maxCorner, pt);
                    }
                    return;
                }

                for (int i = 0; i < points.Count; ++i)
                {
                    var pt = transformation.TransformPoint(points[i]);

                    Vector3.MinMax(ref minCorner, ref maxCorner, pt);
                }

            }
        }

        /// <summary>
        /// Same growth for intersection hits, using each hit's Point; there is no affine shortcut,
        /// so every point goes through TransformPoint.
        /// </summary>
        public static void Grow(this IList<PointIntersection<Vector3>> points, ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            if (points.Count == 0)
            {
                return;
            }

            if (minCorner.IsNaN())
            {
                if (transformation != null)
                {
                    minCorner = maxCorner = transformation.TransformPoint(points[0].Point);
                }
                else
                {
                    minCorner = maxCorner = points[0].Point;
                }
            }

            if (transformation == null)
            {
                for (int i = 0; i < points.Count; ++i)
                {
                    Vector3.Max(ref maxCorner, points[i].Point);
                    Vector3.Min(ref minCorner, points[i].Point);
                }
            }
            else
            {
                for (int i = 0; i < points.Count; ++i)
                {
                    var pt = transformation.TransformPoint(points[i].Point);

                    Vector3.Max(ref maxCorner, pt);
                    Vector3.Min(ref minCorner, pt);
                }
            }
        }

        /// <summary>
        /// Corners of a half-size rectangle in the X1-X2 plane, starting top-left and going
        /// clockwise when viewed from +X3. Example: half size (2,1) gives (-2,1), (2,1), (2,-1),
        /// (-2,-1).
        /// </summary>
        public static Vector3[] CreateCorners(Size2 halfSize)
        {
            return new Vector3[] { 
                new Vector3(-halfSize.Width, halfSize.Height, 0),
                new Vector3(halfSize.Width, halfSize.Height, 0),
                new Vector3(halfSize.Width, -halfSize.Height, 0),
                new Vector3(-halfSize.Width, -halfSize.Height, 0)
            };
        }

        /// <summary>
        /// The same corners with the opposite winding, counterclockwise from +X3: top-left,
        /// bottom-left, bottom-right, top-right. CreateRectangleTubeMesh builds its rings from this
        /// order.
        /// </summary>
        public static Vector3[] CreateFlippedCorners(Size2 halfSize)
        {
            return new Vector3[] { 
                new Vector3(-halfSize.Width, halfSize.Height, 0),
                new Vector3(-halfSize.Width, -halfSize.Height, 0),
                new Vector3(halfSize.Width, -halfSize.Height, 0),
                new Vector3(halfSize.Width, halfSize.Height, 0),
            };
        }

        /// <summary>
        /// AABB-cone intersection test using the method outlined by Eric Lengyel in the
        /// October 2016 Gamasutra article "Fast AABB / Cone Culling". This test is not a 
        /// full intersection test as it allows for false positives.
        /// </summary>
        /// <param name="aabbCenter">The AABB center</param>
        /// <param name="aabbExtents">The non-negative halfsize AABB extents</param>
        /// <param name="coneOrigin">The cone tip position</param>
        /// <param name="coneNormal">The cone direction vector</param>
        /// <param name="coneAngle">The cone radial angle specified in radians</param>
        /// <returns>Returns true if the AABB intersects the cone</returns>
        public static bool AABBConeIntersect(Vector3 aabbCenter, Vector3 aabbExtents, Vector3 coneOrigin, Vector3 coneNormal, double coneAngle)
        {
            // Converts the full cone angle to the factor tan²(angle/2) + 1 once. Example: angle
            // π/2 gives tan(π/4) = 1, so the factor is 2, a 45-degree half-angle.
            var tanAngleSqPlusOne = System.Math.Pow(System.Math.Tan(coneAngle * 0.5), 2) + 1;
            return AABBConeIntersectWithSquaredAngle(aabbCenter, aabbExtents, coneOrigin, coneNormal, tanAngleSqPlusOne);
        }

        /// <summary>
        /// AABB-cone intersection test using the method outlined by Eric Lengyel in the
        /// October 2016 Gamasutra article "Fast AABB / Cone Culling". This test is not a 
        /// full intersection test as it allows for false positives.
        /// </summary>
        /// <param name="aabbCenter">The AABB center</param>
        /// <param name="aabbExtents">The non-negative halfsize AABB extents</param>
        /// <param name="coneOrigin">The cone tip position</param>
        /// <param name="coneNormal">The cone direction vector</param>
        /// <param name="tanAngleSqPlusOne">The cone tan(angle / 2)^2 + 1 where angle is specified in radians</param>
        /// <returns>Returns true if the AABB intersects the cone</returns>
        public static bool AABBConeIntersectWithSquaredAngle(Vector3 aabbCenter, Vector3 aabbExtents, Vector3 coneOrigin, Vector3 coneNormal, double tanAngleSqPlusOne)
        {
            // Assumptions:
            // -aabbExtents components are >= 0

            // Ensure the box is in "cone space" with apex at the origin
            var aabbToConeSpace = aabbCenter - coneOrigin;

            // We only need to perform up to three separate ray-plane intersections for each
            // of the major axis plane normals to achieve a minor performance improvement
            for (int i = 0; i <= 2; i++)
            {
                // Cache the relevant indexes into the AABB vector, the ray, and the closest
                // point accordingly
                int coneNormalIndex = i;
                // The other two axes in cyclic order; for i = 2 they are 0 and 1.
                int index1 = (i + 1) % 3;
                int index2 = (i + 2) % 3;

                // Skip if the cone normal component is zero because that represents a
                // parallel case which we'll assume is a non-intersecting case
                if (coneNormal[coneNormalIndex] == 0)
                    continue;

                // Intersect the ray with the two major axis planes that intersect the AABB
                var t1 = (aabbToConeSpace[coneNormalIndex] - aabbExtents[coneNormalIndex]) / coneNormal[coneNormalIndex];
                // t1 and t2 are where the cone axis, as a ray from the apex, meets the box's two
                // faces perpendicular to axis i.
                var t2 = (aabbToConeSpace[coneNormalIndex] + aabbExtents[coneNormalIndex]) / coneNormal[coneNormalIndex];

                // Calculate the closest point on the plane (clamped to the AABB boundaries)
                // to the AABB center
                var closestPoint = coneNormal * t1;
                // Clamping the other two coordinates into the box gives the point on that face
                // nearest the axis point. Example: center (0,0,5), extents (1,1,1), normal E3 and
                // factor 2 run only i = 2; t1 = 4 gives (0,0,4), which needs no clamping and lies
                // inside, so the result is true.
                ConstrainClosestPoint(aabbExtents[index1], aabbToConeSpace[index1], closestPoint[index1], index1, ref closestPoint);
                ConstrainClosestPoint(aabbExtents[index2], aabbToConeSpace[index2], closestPoint[index2], index2, ref closestPoint);

                // Check if the point is inside the cone and return true if so
                if (PointInsideCone(closestPoint, Vector3.Zero, coneNormal, tanAngleSqPlusOne))
                    return true;

                // Perform the same tests for the other plane intersection
                closestPoint = coneNormal * t2;
                ConstrainClosestPoint(aabbExtents[index1], aabbToConeSpace[index1], closestPoint[index1], index1, ref closestPoint);
                ConstrainClosestPoint(aabbExtents[index2], aabbToConeSpace[index2], closestPoint[index2], index2, ref closestPoint);

                if (PointInsideCone(closestPoint, Vector3.Zero, coneNormal, tanAngleSqPlusOne))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Point-cone intersection test using the method outlined by Eric Lengyel in the
        /// October 2016 Gamasutra article "Fast AABB / Cone Culling"
        /// </summary>
        /// <param name="point">The point of interest</param>
        /// <param name="coneOrigin">The cone tip position</param>
        /// <param name="coneNormal">The cone direction vector</param>
        /// <returns>Returns true if the AABB intersects the cone</returns>
        public static bool AABBConeIntersectWithSquaredAngle(Vector3 point, Vector3 coneOrigin, Vector3 coneNormal, double coneAngle)
        {
            // Tests a single point: the full cone angle becomes tan²(angle/2) + 1, which is passed
            // to PointInsideCone.
            var tanAngleSqPlusOne = System.Math.Pow(System.Math.Tan(coneAngle * 0.5), 2) + 1;
            return PointInsideCone(point, coneOrigin, coneNormal, tanAngleSqPlusOne);
        }

        /// <summary>
        /// Point-cone intersection test
        /// </summary>
        /// <param name="point">The point of interest</param>
        /// <param name="coneOrigin">The cone tip position</param>
        /// <param name="coneNormal">The cone direction vector</param>
        /// <param name="tanAngleSqPlusOne">The cone tan(angle / 2)^2 + 1 where angle is specified in radians</param>
        /// <returns>Returns true if the point is contained within the cone</returns>
        public static bool PointInsideCone(Vector3 point, Vector3 coneOrigin, Vector3 coneNormal, double tanAngleSqPlusOne)
        {
            // You know that an AABB is at least partially inside the cone if either the AABB
            // center or any of the 8 AABB corners lies within the cone (or if the cone is
            // fully contained within the AABB, and both have their common center as their 
            // centroid, but that's not a usual scenario to test)
            // A point lies inside the cone if it satisfies two criteria: (1) the angle
            // between the cone direction vector and the cone-space vector of the point is
            // less than or equal to the cone angle (alpha); (2) the point is further away
            // from the cone tip position than the cone height (which is really just infinite
            // in our case)
            // Specifying the angle (alpha) can be tricky so instead we use a variation of the
            // cone containment test determined by rearranging the containment test equation
            // of (cos(alpha) * toPointNorm) <= dot(coneNormal, toPoint) which is derived from
            // the dot product where the LHS uses cosine but requires that alpha to be 
            // calculated. So we substitute (cos(alpha) * toPointNorm) for (a . b) / |a| |b| 
            // (as per the dot product definition) where a is the coneNormal and b is the 
            // toPoint vector and then rearrange to use a tan function instead which leaves us
            // with the final expression of: 
            // (normalize(coneNormal) . toPoint)^2 >= (tan(coneAngle / 2)^2 + 1) * |toPoint|^2

            var toPoint = point - coneOrigin;
            // proj >= 0 rejects points behind the apex. Because tan² + 1 = 1/cos², the second test
            // means |toPoint|² cos² ≤ proj², so the angle to the axis is at most the half-angle
            // when coneNormal has unit length; a longer normal widens the accepted region. With
            // normal E3 and factor 2, (1,0,1) gives 2 ≤ 2 and lies on the boundary, while
            // (1,0,0.9) gives 1.81 > 1.62 and lies outside.
            var proj = toPoint.DotProduct(coneNormal);     // Uses non-normalized coneNormal as per the test below

            // Check if the AABB center lies within the cone and return true if it does
            return proj >= 0 && toPoint.NormSquared <= proj * proj * tanAngleSqPlusOne;
        }

        /// <summary>
        /// Clamps coordinate x of closestPoint to [c - halfSize, c + halfSize], where c is the box
        /// center coordinate and i is the point's current coordinate. Example: halfSize 1, c 3 and
        /// i 5 give 5 - 3 = 2 &gt; 1, so the coordinate becomes 4; values already inside the range
        /// are left as they are.
        /// </summary>
        private static void ConstrainClosestPoint(double halfSize, double c, double i, int x, ref Vector3 closestPoint)
        {
            if (i - c > halfSize)
            {
                closestPoint[x] = c + halfSize;
            }
            else if (i - c < -halfSize)
            {
                closestPoint[x] = c - halfSize;
            }
        }


        /// <summary>
        /// Appends copies of four existing points as a new face's own vertices; the indexes must
        /// refer to points already in the list, and in every call here they lie among the first 24.
        /// </summary>
        private static void AddPoints(List<Vector3> points, int i1, int i2, int i3, int i4)
        {
            points.Add(points[i1]);
            points.Add(points[i2]);
            points.Add(points[i3]);
            points.Add(points[i4]);
        }

        /// <summary>
        /// Three-point variant, used for the corner triangles.
        /// </summary>
        private static void AddPoints(List<Vector3> points, int i1, int i2, int i3)
        {
            points.Add(points[i1]);
            points.Add(points[i2]);
            points.Add(points[i3]);
        }

        /// <summary>
        /// Builds a closed box with the given half sizes whose edges and corners are bevelled by
        /// cutLength. It returns null if any half size is not positive or cutLength is at least as
        /// large as any half size. No two faces share a vertex index.
        /// </summary>
        public static PolygonMesh CreateCuboidWithSlantEdges(double halfWidth, double halfHeight, double halfDepth, double cutLength = 0.005)
        {
            if (halfWidth <= 0 || halfHeight <= 0 || halfDepth <= 0)
            {
                return null;
            }

            if(cutLength >= halfWidth || cutLength >= halfHeight || cutLength >= halfDepth)
            {
                return null;
            }

            //96 pts, 26 faces

            List<Vector3> points = new List<Vector3>(96);
            List<IndexPolygon> polygons = new List<IndexPolygon>(26);

            // h, v and d are the inset half sizes; halfWidth 1 with cutLength 0.1 gives h = 0.9.
            // Each main face is the full face shrunk by cutLength on every side.
            double h = halfWidth - cutLength;
            double v = halfHeight - cutLength;
            double d = halfDepth - cutLength;

            // The first 24 points are the six inset faces in groups of four: +X3 front, -X2
            // bottom, +X2 top, -X1 left, +X1 right and -X3 back.
            points.Add(new Vector3(-h, -v, halfDepth));
            points.Add(new Vector3(h, -v, halfDepth));
            points.Add(new Vector3(h, v, halfDepth));
            points.Add(new Vector3(-h, v, halfDepth));

            points.Add(new Vector3(-h, -halfHeight, d));
            points.Add(new Vector3(-h, -halfHeight, -d));
            points.Add(new Vector3(h, -halfHeight, -d));
            points.Add(new Vector3(h, -halfHeight, d));

            points.Add(new Vector3(-h, halfHeight, d));
            points.Add(new Vector3(h, halfHeight, d));
            points.Add(new Vector3(h, halfHeight, -d));
            points.Add(new Vector3(-h, halfHeight, -d));

            points.Add(new Vector3(-halfWidth, -v, -d));
            points.Add(new Vector3(-halfWidth, -v, d));
            points.Add(new Vector3(-halfWidth, v, d));
            points.Add(new Vector3(-halfWidth, v, -d));

            points.Add(new Vector3(halfWidth, -v, d));
            points.Add(new Vector3(halfWidth, -v, -d));
            points.Add(new Vector3(halfWidth, v, -d));
            points.Add(new Vector3(halfWidth, v, d));

            points.Add(new Vector3(h, -v, -halfDepth));
            points.Add(new Vector3(-h, -v, -halfDepth));
            points.Add(new Vector3(-h, v, -halfDepth));
            points.Add(new Vector3(h, v, -halfDepth));


            // Twelve edge bevels, one quad per box edge, each joining the facing edges of two
            // neighbouring inset faces; their copies occupy indexes 24 to 71.
            AddPoints(points, 0, 4, 7, 1);
            AddPoints(points, 2, 9, 8, 3);
            AddPoints(points, 20, 6, 5, 21);
            AddPoints(points, 22, 11, 10, 23);
            AddPoints(points, 18, 10, 9, 19);
            AddPoints(points, 15, 14, 8, 11);
            AddPoints(points, 17, 16, 7, 6);
            AddPoints(points, 12, 5, 4, 13);
            AddPoints(points, 13, 0, 3, 14);
            AddPoints(points, 16, 19, 2, 1);
            AddPoints(points, 12, 15, 22, 21);
            AddPoints(points, 17, 20, 23, 18);


            // Eight corner triangles, each joining the three inset faces at a corner, at indexes
            // 72 to 95.
            AddPoints(points, 2, 19, 9);
            AddPoints(points, 3, 8, 14);
            AddPoints(points, 23, 10, 18);
            AddPoints(points, 22, 15, 11);
            AddPoints(points, 1, 7, 16);
            AddPoints(points, 0, 13, 4);
            AddPoints(points, 20, 17, 6);
            AddPoints(points, 21, 5, 12);
            
            
            // The first six quads reuse the original 24 points as the main faces, and the next
            // twelve are the bevels. Every face is a run of consecutive indexes: 18 quads over
            // 0..71 and 8 triangles over 72..95, 26 faces in all.
            for(int i = 0; i < 18; ++i)
            {
                polygons.Add(new IndexPolygon(i * 4, 1 + i * 4, 2 + i * 4, 3 + i * 4));
            }

            for(int i = 0; i < 8; ++i)
            {
                polygons.Add(new IndexPolygon(72 + i * 3, 73 + i * 3, 74 + i * 3));
            }

            return new PolygonMesh(points, polygons);
        }

        /// <summary>
        /// Variant bevelled only along the bottom and the four vertical edges. Every point that the
        /// full variant insets to +v is placed at halfHeight instead, so the top face, top bevels
        /// and top corner triangles all lie flat in the plane X2 = halfHeight. The same 26-face
        /// layout is built. Duplicate points with the same orientation are then removed, and the
        /// mesh is optimized at a 1e-6 tolerance.
        /// </summary>
        public static PolygonMesh CreateCuboidWithSlantBottomEdges(double halfWidth, double halfHeight, double halfDepth, double cutLength = 0.005)
        {
            if (halfWidth <= 0 || halfHeight <= 0 || halfDepth <= 0)
            {
                return null;
            }

            if (cutLength >= halfWidth || cutLength >= halfHeight || cutLength >= halfDepth)
            {
                return null;
            }

            double h = halfWidth - cutLength;
            // v is negative here. The bottom stays inset by cutLength, and the coordinates that
            // were +v in the full variant are written as halfHeight below.
            double v = -(halfHeight - cutLength);
            double d = halfDepth - cutLength;

            List<Vector3> points = new List<Vector3>(96);

            points.Add(new Vector3(-h, v, halfDepth));
            points.Add(new Vector3(h, v, halfDepth));
            points.Add(new Vector3(h, halfHeight, halfDepth));
            points.Add(new Vector3(-h, halfHeight, halfDepth));

            points.Add(new Vector3(-h, -halfHeight, d));
            points.Add(new Vector3(-h, -halfHeight, -d));
            points.Add(new Vector3(h, -halfHeight, -d));
            points.Add(new Vector3(h, -halfHeight, d));

            points.Add(new Vector3(-h, halfHeight, d));
            points.Add(new Vector3(h, halfHeight, d));
            points.Add(new Vector3(h, halfHeight, -d));
            points.Add(new Vector3(-h, halfHeight, -d));

            points.Add(new Vector3(-halfWidth, v, -d));
            points.Add(new Vector3(-halfWidth, v, d));
            points.Add(new Vector3(-halfWidth, halfHeight, d));
            points.Add(new Vector3(-halfWidth, halfHeight, -d));

            points.Add(new Vector3(halfWidth, v, d));
            points.Add(new Vector3(halfWidth, v, -d));
            points.Add(new Vector3(halfWidth, halfHeight, -d));
            points.Add(new Vector3(halfWidth, halfHeight, d));

            points.Add(new Vector3(h, v, -halfDepth));
            points.Add(new Vector3(-h, v, -halfDepth));
            points.Add(new Vector3(-h, halfHeight, -halfDepth));
            points.Add(new Vector3(h, halfHeight, -halfDepth));


            AddPoints(points, 0, 4, 7, 1);
            AddPoints(points, 2, 9, 8, 3);
            AddPoints(points, 20, 6, 5, 21);
            AddPoints(points, 22, 11, 10, 23);
            AddPoints(points, 18, 10, 9, 19);
            AddPoints(points, 15, 14, 8, 11);
            AddPoints(points, 17, 16, 7, 6);
            AddPoints(points, 12, 5, 4, 13);
            AddPoints(points, 13, 0, 3, 14);
            AddPoints(points, 16, 19, 2, 1);
            AddPoints(points, 12, 15, 22, 21);
            AddPoints(points, 17, 20, 23, 18);


            AddPoints(points, 2, 19, 9);
            AddPoints(points, 3, 8, 14);
            AddPoints(points, 23, 10, 18);
            AddPoints(points, 22, 15, 11);
            AddPoints(points, 1, 7, 16);
            AddPoints(points, 0, 13, 4);
            AddPoints(points, 20, 17, 6);
            AddPoints(points, 21, 5, 12);

            List<IndexPolygon> polygons = new List<IndexPolygon>(26);

            for (int i = 0; i < 18; ++i)
            {
                polygons.Add(new IndexPolygon(i * 4, 1 + i * 4, 2 + i * 4, 3 + i * 4));
            }

            for (int i = 0; i < 8; ++i)
            {
                polygons.Add(new IndexPolygon(72 + i * 3, 73 + i * 3, 74 + i * 3));
            }


            PolygonMesh mesh = new PolygonMesh(points, polygons);

            mesh.RemoveDuplicitPointsWithTheSameOrientation(new LorsaRa.Math.Geometry.Tolerances(1e-6));

            mesh.Optimize(new SurfaceMeshOptimizationParameters(false, true, new LorsaRa.Math.Geometry.Tolerances(1e-6), false));

            return mesh;
        }

        /// <summary>
        /// Builds a hollow tube between elliptical rings: outer and inner rings at X3 = 0 and at X3
        /// = height, with the inner rings shrunk by the thickness on both semi-axes. Points are
        /// stored as outer1, inner1, outer2, inner2, each run taken to be as long as outerV1. Four
        /// bands of quads follow: bottom annulus, top annulus, outer wall and inner wall. The last
        /// quad of each band wraps back to index 0 of its rings.
        /// </summary>
        public static PolygonMesh CreateTubeMesh(double baseHalfWidth1, double baseHalfHeight1,
            double baseHalfWidth2, double baseHalfHeight2,
            double thickness1, double thickness2, double height, int segmentsCount)
        {
            Vector3[] outerV1 = SimpleMesher.MeshEllipsePoints(baseHalfWidth1, baseHalfHeight1,
                MatrixD3.Identity, segmentsCount, 0, System.Math.PI * 2, ArcModes.ClosedByCenter, out _);
            Vector3[] innerV1 = SimpleMesher.MeshEllipsePoints(baseHalfWidth1 - thickness1, baseHalfHeight1 - thickness1,
                MatrixD3.Identity, segmentsCount, 0, System.Math.PI * 2, ArcModes.ClosedByCenter, out _);
            
            Vector3[] outerV2 = SimpleMesher.MeshEllipsePoints(baseHalfWidth2, baseHalfHeight2,
                MatrixD3.Translation(0, 0, height), segmentsCount, 0, System.Math.PI * 2, ArcModes.ClosedByCenter, out _);
            Vector3[] innerV2 = SimpleMesher.MeshEllipsePoints(baseHalfWidth2 - thickness2, baseHalfHeight2 - thickness2,
                MatrixD3.Translation(0, 0, height), segmentsCount, 0, System.Math.PI * 2, ArcModes.ClosedByCenter, out _);


            List<Vector3> points = new List<Vector3>();
            List<IndexPolygon> polygons = new List<IndexPolygon>();

            points.AddRange(outerV1);
            points.AddRange(innerV1);
            points.AddRange(outerV2);
            points.AddRange(innerV2);

            // count1 is the ring length; with rings of 8 points, inner1 starts at 8, outer2 at 16
            // and inner2 at 24.
            int count1 = outerV1.Length;

            for (int i = 0; i < outerV1.Length; ++i)
            {
                if(i == outerV1.Length - 1)
                {
                    // The last bottom quad joins outer i, inner i, inner 0 (index outerV1.Length)
                    // and outer 0, closing the annulus.
                    polygons.Add(new IndexPolygon(i, i + count1, outerV1.Length, 0));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i, i + count1, i + 1 + count1, i + 1));
                }
            }

            // o2 equals count1, the start of inner1, and i2 is 2 * count1, the start of outer2; so
            // i2 + count1 is the start of inner2 and o2 + count1 is the start of outer2.
            int o2 = outerV1.Length;
            int i2 = outerV1.Length * 2;

            // Top annulus: outer2 i, outer2 i+1, inner2 i+1, inner2 i, wound opposite to the
            // bottom band.
            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(i2 + i, i2, i2 + count1, i2 + i + count1));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i2 + i, i2 + i + 1, i2 + i + 1 + count1, i2 + i + count1));
                }
            }

            // Outer wall: outer1 i, outer1 i+1, outer2 i+1, outer2 i.
            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(i, 0, o2 + count1, o2 + i + count1));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i, i + 1, o2 + i + 1 + count1, o2 + i + count1));
                }
            }

            // Inner wall: inner1 i, inner2 i, inner2 i+1, inner1 i+1, wound opposite to the outer
            // wall.
            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(o2 + i, i2 + i + count1, i2 + count1, o2));
                }
                else
                {
                    polygons.Add(new IndexPolygon(o2 + i, i2 + i + count1, i2 + i + 1 + count1, o2 + i + 1));
                }
            }

            return new PolygonMesh(points, polygons);
        }

        /// <summary>
        /// Rectangular tube. Each ring is the four flipped corners of a half-size rectangle, and
        /// the top rings are moved to X3 = height. The result has 16 points and 16 quads in the
        /// same four-band layout.
        /// </summary>
        public static PolygonMesh CreateRectangleTubeMesh(double baseHalfWidth1, double baseHalfHeight1,
            double baseHalfWidth2, double baseHalfHeight2,
            double thickness1, double thickness2, double height)
        {
            Vector3[] outerV1 = CreateFlippedCorners(new Size2(baseHalfWidth1, baseHalfHeight1));
            Vector3[] innerV1 = CreateFlippedCorners(new Size2(baseHalfWidth1 - thickness1, baseHalfHeight1 - thickness1));

            Vector3[] outerV2 = CreateFlippedCorners(new Size2(baseHalfWidth2, baseHalfHeight2));
            Vector3[] innerV2 = CreateFlippedCorners(new Size2(baseHalfWidth2 - thickness2, baseHalfHeight2 - thickness2));

            var tMtx = MatrixD3.Translation(0, 0, height);
            // The top rings are translated in place, because CreateFlippedCorners always builds
            // corners at X3 = 0.
            tMtx.TransformPoints(outerV2);
            tMtx.TransformPoints(innerV2);

            List<Vector3> points = new List<Vector3>(16);
            List<IndexPolygon> polygons = new List<IndexPolygon>(16);

            points.AddRange(outerV1);
            points.AddRange(innerV1);
            points.AddRange(outerV2);
            points.AddRange(innerV2);

            int count1 = outerV1.Length;

            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(i, i + count1, outerV1.Length, 0));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i, i + count1, i + 1 + count1, i + 1));
                }
            }

            int o2 = outerV1.Length;
            int i2 = outerV1.Length * 2;

            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(i2 + i, i2, i2 + count1, i2 + i + count1));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i2 + i, i2 + i + 1, i2 + i + 1 + count1, i2 + i + count1));
                }
            }

            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(i, 0, o2 + count1, o2 + i + count1));
                }
                else
                {
                    polygons.Add(new IndexPolygon(i, i + 1, o2 + i + 1 + count1, o2 + i + count1));
                }
            }

            for (int i = 0; i < outerV1.Length; ++i)
            {
                if (i == outerV1.Length - 1)
                {
                    polygons.Add(new IndexPolygon(o2 + i, i2 + i + count1, i2 + count1, o2));
                }
                else
                {
                    polygons.Add(new IndexPolygon(o2 + i, i2 + i + count1, i2 + i + 1 + count1, o2 + i + 1));
                }
            }

            return new PolygonMesh(points, polygons);
        }
    }
}
