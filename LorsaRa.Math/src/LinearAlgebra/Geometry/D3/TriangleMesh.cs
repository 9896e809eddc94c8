/*
 * Holds a shared list of 3D points plus index triples and derives triangles, area, snap edges,
 * bounding boxes and intersection objects from them. Adding a polygon by point indexes turns it
 * into new index triples through a fast triangulation, through ear clipping for fewer than nine
 * points, or through a Delaunay helper, using triangulation buffers cached per thread. Split
 * refines the mesh in place by bisecting long edges until every triangle is small relative to a
 * step. CreateIntersectable flattens the triples into one index array, applies the mesh
 * transformation combined with an optional extra one, and picks an intersectable implementation.
 * The nested Activator rebuilds a mesh from deserialized point and index lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// A mesh built from 3D points and indices into the points representing collection of <see cref="Triangle"/>s.
    /// </summary>
    public class TriangleMesh : Mesh<Triangle, IndexTriangle, Vector3>, IPolygonMesh<Vector3>, System.ICloneable, IMesh<Vector3>,
                                ISurface<Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, IArea, ISolid,
                                IGeometryWithSurfaceBorder, IPlaneIntersectable
    {
        /// <summary>
        /// Each IndexTriangle in children holds three positions into points; both lists are handed
        /// to the base mesh unchanged.
        /// </summary>
        public TriangleMesh(IList<Vector3> points, IList<IndexTriangle> children) : base(points, children) { }

        public override string Name { get { return Properties.Resources.TriangleMesh; } }

        public bool HasArea
        {
            // Only checks that a point and a triangle exist; degenerate triangles still count as
            // having area.
            get { return Points.Count > 0 && ChildrenIndexes.Count > 0; }
        }

        public double Area
        {
            get
            {
                // Sums the areas of the triangles over the stored, untransformed points; an empty
                // mesh gives 0.
                double area = 0;
                foreach (var childrenIndex in ChildrenIndexes)
                {
                    area += Triangle.TriangleArea(Points[childrenIndex.Index1], Points[childrenIndex.Index2],
                                                  Points[childrenIndex.Index3]);
                }
                return area;
            }
        }

        public override int Dimension
        {
            get { return 3; }
        }

        public override Triangle CreateGeometry(int i)
        {
            // i must be a valid position in ChildrenIndexes; the triangle gets the three
            // referenced points.
            IndexTriangle indexes = ChildrenIndexes[i];
            return new Triangle(Points[indexes.Index1], Points[indexes.Index2], Points[indexes.Index3]);
        }

        /// <summary>
        /// ThreadStatic gives each thread its own field, starting as null on every thread, so it is
        /// created lazily by the getter below and never shared between threads.
        /// </summary>
        [System.ThreadStaticAttribute]
        private static DelaunayTriangulation _delaunayTriangulation;

        [System.ThreadStaticAttribute]
        private static EarClippingTriangulation.Data _earClippingTriangulationData;

        private DelaunayTriangulation DelaunayTriangulation
        {
            get
            {
                if (_delaunayTriangulation == null) _delaunayTriangulation = new DelaunayTriangulation();
                return _delaunayTriangulation;
            }
        }

        private EarClippingTriangulation.Data EarClippingTriangulationData
        {
            get
            {
                if (_earClippingTriangulationData == null) _earClippingTriangulationData = new EarClippingTriangulation.Data();
                return _earClippingTriangulationData;
            }
        }

        /// <summary>
        /// Appends the triangles of the polygon given by pointIndexes to ChildrenIndexes; at least
        /// three indexes are required.
        /// </summary>
        private void DoAdd(IList<Int32> pointIndexes)
        {
            ValidationHelper.ValidateArgument(pointIndexes.Count, 3, ComparisonOperators.GreaterOrEqual,
                                              "pointIndexes.Count");
            // When the fast triangulation succeeds it has already appended its triangles to
            // ChildrenIndexes, so nothing else runs.
            if (D2.DelaunayTriangulation.TryFastTriangulationTriangulation(Points, pointIndexes, null, false, ChildrenIndexes))
            {
                return;
            }
            else if (pointIndexes.Count < 9)
            {
                // Ear clipping works on a copy of the points in a buffer, so the triples it
                // returns use buffer positions 0..n-1 rather than mesh positions.
                var data = EarClippingTriangulationData;

                for (Int32 i = 0; i < pointIndexes.Count; i++)
                {
                    data.PointsBuffer.Add(Points[pointIndexes[i]]);
                }
                // Remembers where the new triples start so triangles already in the mesh are not
                // remapped.
                var indexCount = ChildrenIndexes.Count;
                EarClippingTriangulation.Triangulate3DPoints(data, ChildrenIndexes);
                for (int i = indexCount; i < ChildrenIndexes.Count; i++)
                {
                    var indices = ChildrenIndexes[i];
                    // Maps buffer positions back to mesh positions: with pointIndexes {10, 4, 7},
                    // a produced triple (0, 1, 2) becomes (10, 4, 7).
                    indices.Index1 = pointIndexes[indices.Index1];
                    indices.Index2 = pointIndexes[indices.Index2];
                    indices.Index3 = pointIndexes[indices.Index3];
                    ChildrenIndexes[i] = indices;
                }
            }
            else
            {
                Geometry.Helper.GenerateTriangles(Points, ChildrenIndexes, pointIndexes, this.DelaunayTriangulation);
                // Clears the per-thread Delaunay instance so its state does not carry into the
                // next call on the same thread.
                this.DelaunayTriangulation.Clear();
            }
        }

        public override void Add(List<Int32> pointIndexes)
        {
            // Both Add overloads go through DoAdd, so they share the same validation and
            // triangulation choice.
            DoAdd(pointIndexes);
        }

        public override void Add(params Int32[] pointIndexes)
        {
            DoAdd(pointIndexes);
        }

        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            // Only the bounding box is tested against the plane given by normal and d; when
            // BoundingBox is not a BoundingBox, the mesh is reported as BackSide.
            var bb = this.BoundingBox as BoundingBox;
            if (bb != null)
            {
                return bb.Intersection(normal, d, tolerance);
            }
            return PlaneIntersection.BackSide;
        }

        public bool IsValidSurface
        {
            get { return Points.Count > 0 && ChildrenIndexes.Count > 0; }
        }

        public void Flip()
        {
            // Swapping the second and third index of each triangle reverses its winding and so its
            // facing; the points are left as they are.
            for (int pc = 0; pc < ChildrenIndexes.Count; pc++)
            {
                var r = ChildrenIndexes[pc];
                var n2 = r.Index2;
                r.Index2 = r.Index3;
                r.Index3 = n2;
                ChildrenIndexes[pc] = r;
            }
        }

        public bool IsValidSolid
        {
            get { return true; }
        }

        IEnumerable<ISurface<Vector3>> IGeometryWithSurfaceBorder.Border
        {
            // The mesh is its own single border surface.
            get { yield return this; }
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            // The target mesh takes this mesh's transformation, since the points copied below are
            // untransformed.
            mesh.Transformation = Transformation;
            var umes = parameters.SurfaceMesher as UniformParametricSurfaceMesher;
            // Triangles are imported directly unless the surface mesher is a
            // UniformParametricSurfaceMesher with ForceSplit set.
            if (umes == null || !umes.ForceSplit)
            {
                Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
            }
            else
            {
                // One Polygon is reused: its point list is cleared and refilled with each
                // triangle's three points before it is meshed with the same parameters.
                var poly = new Polygon();
                foreach (var ind in ChildrenIndexes)
                {
                    poly.Points.Clear();
                    ind.GetValues(Points, poly.Points);
                    poly.Mesh(mesh, parameters);
                }
            }
            // Normals are computed on the target only when they are required and this mesh has no
            // "Normals" point channel, and only for TriangleMesh or PolygonMesh targets.
            if (parameters.RequiredSurfaceChannels.Contains("Normals") && PointsChannel("Normals") == null)
            {
                if (mesh is TriangleMesh)
                {
                    Helper.ComputeNormals(mesh as TriangleMesh);
                }
                else if (mesh is PolygonMesh)
                {
                    Helper.ComputeNormals(mesh as PolygonMesh);
                }
            }
        }

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            // Passes no border points and disallows the variant without a BVH.
            return CreateIntersectable(this, null, transformation, false);
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            // Corner positions are offset by the count taken before the base call, so the indexes
            // line up with the corners that call appends for this mesh.
            var cornerCount = snapData.Corners.Count;
            base.AddSnapData(snapData);
            snapData.Edges.EnsureCapacity(ChildrenIndexes.Count * 3);
            // Each triangle adds its three edges, so an edge shared by two triangles is added
            // twice; two triangles give six edges.
            for (int i = 0; i < ChildrenIndexes.Count; i++)
            {
                var childrenIndex = ChildrenIndexes[i];
                snapData.Edges.Add(new PointTuple<Vector3>(snapData.Corners[childrenIndex.Index1 + cornerCount],
                                                           snapData.Corners[childrenIndex.Index2 + cornerCount]));
                snapData.Edges.Add(new PointTuple<Vector3>(snapData.Corners[childrenIndex.Index2 + cornerCount],
                                                           snapData.Corners[childrenIndex.Index3 + cornerCount]));
                snapData.Edges.Add(new PointTuple<Vector3>(snapData.Corners[childrenIndex.Index3 + cornerCount],
                                                           snapData.Corners[childrenIndex.Index1 + cornerCount]));
            }
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner,
                                             ITransformation<Vector3, Double> transformation)
        {
            // The mesh's own transformation is combined with the one passed in before the points
            // are folded into the box.
            Helper.Grow(Points, ref minCorner, ref maxCorner, this.Transformation.AppendIfNotNull(transformation));
        }

        public void Split(double meshStep)
        {
            // With step 2, maxArea is 4: a triangle stays when its area is below 2 and every
            // squared edge is at most 7, i.e. every edge is at most about 2.65.
            double maxArea = meshStep * meshStep;
            for (int i = 0; i < ChildrenIndexes.Count; i++)
            {
                var childrenIndex = ChildrenIndexes[i];
                var point1 = Points[childrenIndex.Index1];
                var point2 = Points[childrenIndex.Index2];
                var point3 = Points[childrenIndex.Index3];
                var dist12 = point1.DistanceSquared(point2);
                var dist23 = point2.DistanceSquared(point3);
                var dist31 = point3.DistanceSquared(point1);
                if ((Triangle.TriangleArea(point1, point2, point3) < maxArea * .5)
                    && (dist12 <= maxArea * 1.75)
                    && (dist23 <= maxArea * 1.75)
                    && (dist31 <= maxArea * 1.75)
                    )
                {
                    continue;
                }

                // Picks the longest edge by squared length and adds its midpoint; on a tie the
                // later-tested edge is taken.
                if (dist12 > dist23)
                {
                    if (dist12 > dist31)
                    {
                        int newIndex = LorsaRa.Common.Collections.Helper.AddAndFindIndex(Points, (point1 + point2) / 2d);
                        // The two halves list their corners in the original cyclic order, so the
                        // winding of the split triangle is kept.
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index2, childrenIndex.Index3, newIndex));
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index3, childrenIndex.Index1, newIndex));
                    }
                    else
                    {
                        int newIndex = LorsaRa.Common.Collections.Helper.AddAndFindIndex(Points, (point1 + point3) / 2d);
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index1, childrenIndex.Index2, newIndex));
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index2, childrenIndex.Index3, newIndex));

                    }
                }
                else
                {
                    if (dist23 > dist31)
                    {
                        int newIndex = LorsaRa.Common.Collections.Helper.AddAndFindIndex(Points, (point2 + point3) / 2d);
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index3, childrenIndex.Index1, newIndex));
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index1, childrenIndex.Index2, newIndex));
                    }
                    else
                    {
                        int newIndex = LorsaRa.Common.Collections.Helper.AddAndFindIndex(Points, (point1 + point3) / 2d);
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index1, childrenIndex.Index2, newIndex));
                        ChildrenIndexes.Add(new IndexTriangle(childrenIndex.Index2, childrenIndex.Index3, newIndex));

                    }
                }
                // The original triangle is removed and i stepped back so the triangle now at
                // position i is checked; the appended halves are checked later, so splitting
                // repeats until every triangle passes.
                ChildrenIndexes.RemoveAt(i);
                i--;
            }
        }

        public static IIntersectable<Vector3> CreateIntersectable(TriangleMesh mesh, Vector3[] borderPoints,
                                                                  ITransformation<Vector3, double> transformation,
                                                                  bool canCreateTriangleMeshIntersectableWithoutBVH,
                                                                  bool meshIsInverted = false)
        {
            // A null mesh or one with no points yields null.
            if (mesh == null || mesh.Points.IsNullOrEmpty()) return null;
            // Points are copied into a new array so transforming them leaves the mesh points
            // untouched.
            Vector3[] points = mesh.Points.ToArray();
            Int32[] indices = new Int32[mesh.ChildrenIndexes.Count * 3];
            for (Int32 i = 0; i < mesh.ChildrenIndexes.Count; i++)
            {
                var ind = mesh.ChildrenIndexes[i];
                // Triangle i fills slots 3i to 3i+2, so triangle 2 uses slots 6, 7 and 8.
                indices[i*3] = ind.Index1;
                indices[i*3 + 1] = ind.Index2;
                indices[i*3 + 2] = ind.Index3;
            }
            transformation = mesh.Transformation.AppendIfNotNull(transformation);
            if (transformation != null)
            {
                transformation.TransformPoints(points);
                // borderPoints is transformed in place, so the caller's array is changed.
                transformation.TransformPoints(borderPoints);
            }
            // An inverted mesh always uses the BVH-based intersectable with the inverted flag set.
            if (meshIsInverted)
                return new TriangleMeshIntersectable(points, indices, borderPoints, true);

            // The variant without a BVH is used only when allowed and there are fewer than 30
            // indexes, i.e. at most nine triangles.
            if (canCreateTriangleMeshIntersectableWithoutBVH && indices.Length < 30)
                return new TriangleMeshIntersectableWithoutBVH(points, indices, borderPoints);
            else
                return new TriangleMeshIntersectable(points, indices, borderPoints, false);
        }

        protected override BoundingVolumeHierarchy<int, Vector3> DoCreateBVH(IList<Vector3> points, IList<IndexTriangle> indices)
        {
            // The BVH is built over the triangles through the shared helper, with null for its
            // third argument.
            return Geometry.Helper.CreateBVH(points, indices, null);
        }

        public static System.Type StaticType = typeof(TriangleMesh); 

        public new class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            public override Object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                // A property missing or not of the expected list type becomes null through as, and
                // is passed on to the constructor unchecked.
                IList<Vector3> points = data.GetPropertyValue("Points") as IList<Vector3>;
                IList<IndexTriangle> childrenIndexes = data.GetPropertyValue("ChildrenIndexes") as IList<IndexTriangle>;
                return new TriangleMesh(points, childrenIndexes);
            }
        }

        public void EnsurePointsAreNotSharedAcrossTriangles()
        {
            // Works on the point channels, points, triangle indexes and BVH together, so all four
            // stay consistent.
            EnsurePointsAreNotShared(PointsChannels, Points, ChildrenIndexes, BVH);
        }
    }
}
