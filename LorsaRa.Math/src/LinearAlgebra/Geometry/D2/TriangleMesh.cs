/*
 * Stores a 2D surface as index triples over a shared point list, and turns polygon index loops
 * into triangles as they are added. Add first tries a fast triangulation, then uses ear clipping
 * for loops of fewer than nine points and Delaunay triangulation for larger ones. Ear clipping
 * returns local indices, which are mapped back to mesh indices afterward. Intersectables, bounding
 * boxes and meshing into other meshes take this mesh's own Transformation into account. A
 * per-thread ear-clipping buffer is shared by all instances on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class TriangleMesh :
        Mesh<Triangle, IndexTriangle, Vector2>,
        IPolygonMesh<Vector2>,
        ISurface<Vector2>
    {
        /// <summary>
        /// ThreadStatic gives each thread its own buffer; because field initializers do not run per
        /// thread, it is created lazily by the property below.
        /// </summary>
        [ThreadStatic]
        private static EarClippingTriangulation.Data _earClippingTriangulationData;

        /// <summary>
        /// C'tor
        /// </summary>
        public TriangleMesh(IList<Vector2> points, IList<IndexTriangle> children)
            : base(points, children)
        {

        }

        public override string Name => Resources.TriangleMesh;

        #region GetChild

        /// <summary>
        /// Builds a new Triangle from the i-th index triple, so edits to the returned triangle do
        /// not change the mesh.
        /// </summary>
        public override Triangle CreateGeometry(int i)
        {
            IndexTriangle tri = ChildrenIndexes[i];
            return new Triangle(
                Points[tri.Index1],
                Points[tri.Index2],
                Points[tri.Index3]);
        }

        #endregion

        private EarClippingTriangulation.Data EarClippingTriangulationData
        {
            get
            {
                if (_earClippingTriangulationData == null)
                    _earClippingTriangulationData = new EarClippingTriangulation.Data();
                return _earClippingTriangulationData;
            }
        }

        #region Add(...)

        public override void Add(List<int> pointIndexes)
        {
            this.Add((IList<int>)pointIndexes);
        }

        public override void Add(params int[] pointIndexes)
        {
            this.Add((IList<int>)pointIndexes);
        }

        private void Add(IList<int> pointIndexes)
        {
            // At least three indices are required, the smallest loop that can form a triangle.
            ValidationHelper.ValidateArgument(pointIndexes.Count, 3, ComparisonOperators.GreaterEqual, "pointIndexes.Count");

            // When the fast path succeeds, it has already appended the triangles and nothing else
            // runs.
            if (DelaunayTriangulation.TryFastTriangulationTriangulation(Points, pointIndexes, null, false, ChildrenIndexes))
                return;

            if (pointIndexes.Count < 9)
            {
                var data = EarClippingTriangulationData;
                // Remembers where the new triangles start, so that only they are remapped below.
                int childIndex = ChildrenIndexes.Count;
                for (int i = 0; i < pointIndexes.Count; i++)
                {
                    Vector2 p = Points[pointIndexes[i]];
                    data.Points2DBuffer.Add(p);
                }

                // Ear clipping works on the copied points and appends triangles whose indices
                // refer to positions in the buffer.
                EarClippingTriangulation.Triangulate2DPoints(data, ChildrenIndexes);

                for (int i = childIndex; i < ChildrenIndexes.Count; ++i)
                {
                    IndexTriangle tri = ChildrenIndexes[i];
                    // Maps local positions back to mesh indices. With pointIndexes [10, 11, 12,
                    // 13], a local triangle (0, 1, 2) becomes (10, 11, 12).
                    tri.Index1 = pointIndexes[tri.Index1];
                    tri.Index2 = pointIndexes[tri.Index2];
                    tri.Index3 = pointIndexes[tri.Index3];
                    // The changed triple is written back so the update reaches the list even when
                    // IndexTriangle is a value type.
                    ChildrenIndexes[i] = tri;
                }
            }
            else
            {
                var delaunayTriangulation = new DelaunayTriangulation(pointIndexes.Count, pointIndexes.Count);

                Geometry.Helper.GenerateTriangles(Points, ChildrenIndexes, pointIndexes, delaunayTriangulation);
            }
        }

        #endregion

        #region ISurface<Vector2> Members

        /// <summary>
        /// Only requires at least one point and one triangle; the triangles' areas are not checked.
        /// </summary>
        public bool IsValidSurface => Points.Count > 0
            && ChildrenIndexes.Count > 0;

        public bool HasBorder => false;

        public IEnumerable<ICurve<Vector2>> Border => null;

        public bool HasArea => Points.Count > 0
            && ChildrenIndexes.Count > 0;

        public double Area
        {
            get
            {
                // Adds the unsigned area of each triangle; a unit square split into two triangles
                // gives 0.5 + 0.5 = 1.
                double result = 0d;
                for (int i = 0; i < ChildrenIndexes.Count; ++i)
                {
                    IndexTriangle t = ChildrenIndexes[i];
                    result += Triangle.TriangleArea(Points[t.Index1], Points[t.Index2], Points[t.Index3]);
                }
                return result;
            }
        }

        #endregion

        #region IMesh<IVector<double>> Members

        public override int Dimension => 2;

        #endregion

        #region ISurface<Vector2> Members

        public void Flip()
        { }

        #endregion

        #region IMeshable<ISurfaceMeshParameters<Vector2>> Members

        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            // In case target is same mesh type.
            TriangleMesh triangleMesh = mesh as TriangleMesh;
            if (triangleMesh != null)
            {
                // Special case, add to an empty mesh.
                if (mesh.Points.Count == 0 && mesh.ChildrenCount == 0
                    && (PointsChannels == null || mesh.PointsChannels == null))
                {
                    // NOTE: Copy can be speed up to copy memory in a range!!!
                    mesh.Points.TryAddRange(this.Points);
                    triangleMesh.ChildrenIndexes.TryAddRange(this.ChildrenIndexes);
                    // The transformation is passed over as a setting rather than applied to the
                    // copied points.
                    mesh.Transformation = Transformation;
                    return;
                }
            }

            mesh.Transformation = Transformation;

            // The general path imports all triangles from index 0 to the end.
            Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
        }

        #endregion Members

        #region IIntersectable<Vector2> Members

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            Vector2[] points = Points.ToArray();
            // Flattens the triples into three slots per triangle; triangle 2, for example, fills
            // slots 6, 7 and 8.
            int[] pointIndexes = new int[ChildrenIndexes.Count * 3];
            for (int i = 0; i < ChildrenIndexes.Count; ++i)
            {
                IndexTriangle index = ChildrenIndexes[i];
                pointIndexes[i * 3] = index.Index1;
                pointIndexes[i * 3 + 1] = index.Index2;
                pointIndexes[i * 3 + 2] = index.Index3;
            }

            // Combines this mesh's Transformation with the one passed in and applies the result to
            // the copied points, leaving Points untouched.
            transformation = Transformation.AppendIfNotNull(transformation);
            if (transformation != null)
                transformation.TransformPoints(points);

            return new TriangleMeshIntersectable(points, pointIndexes);
        }

        #endregion

        #region Geometry<Vector2> Members

        public override void AddSnapData(SnapData<Vector2> snapData)
        {
            // The number of corners before the base call is used as an offset, so index + offset
            // addresses the corners this mesh adds.
            int cornersCount = snapData.Corners.Count;
            base.AddSnapData(snapData);

            snapData.Edges.EnsureCapacity(ChildrenIndexes.Count * 3);
            for (int i = 0; i < ChildrenIndexes.Count; ++i)
            {
                IndexTriangle index = ChildrenIndexes[i];
                // Each triangle adds its three edges, so an edge shared by two triangles is added
                // twice.
                snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[index.Index1 + cornersCount], snapData.Corners[index.Index2 + cornersCount]));
                snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[index.Index2 + cornersCount], snapData.Corners[index.Index3 + cornersCount]));
                snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[index.Index3 + cornersCount], snapData.Corners[index.Index1 + cornersCount]));
            }
        }

        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
        {
            // The mesh's own Transformation is combined with the given one before the points grow
            // the box.
            Points.Grow(ref minCorner, ref maxCorner, Transformation.AppendIfNotNull(transformation));
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds the same flattened, transformed arrays as the instance CreateIntersectable, for a
        /// mesh passed in as an argument.
        /// </summary>
        public static IIntersectable<Vector2> CreateIntersectable(TriangleMesh mesh, ITransformation<Vector2, double> transformation, bool canCreateTriangleMeshIntersectableWithoutBVH)
        {
            Vector2[] points = mesh.Points.ToArray();
            int[] pointIndexes = new int[mesh.ChildrenIndexes.Count * 3];
            for (int i = 0; i < mesh.ChildrenIndexes.Count; ++i)
            {
                IndexTriangle index = mesh.ChildrenIndexes[i];
                pointIndexes[i * 3] = index.Index1;
                pointIndexes[i * 3 + 1] = index.Index2;
                pointIndexes[i * 3 + 2] = index.Index3;
            }

            transformation = mesh.Transformation.AppendIfNotNull(transformation);
            if (transformation != null)
                transformation.TransformPoints(points);

            if (canCreateTriangleMeshIntersectableWithoutBVH)
            {
                return new TriangleMeshIntersectable(points, pointIndexes);
            }
            else
                return new TriangleMeshIntersectable(points, pointIndexes);
        }

        #endregion

        protected override BoundingVolumeHierarchy<int, Vector2> DoCreateBVH(IList<Vector2> points, IList<IndexTriangle> indices)
        {
            return Geometry.Helper.CreateBVH(points, indices);
        }

        public static Type StaticType = typeof(TriangleMesh);

        #region IDeserializations

        public new class Activator : GeometryWithTransformation<Vector2>.Activator
        {
            public Activator()
            {
            }

            public override object CreateObject(IDeserializationData data)
            {
                // The `as` casts produce null when a stored value has another type, and that null
                // is passed on to the constructor.
                var points = data.GetPropertyValue(nameof(Points)) as IList<Vector2>;
                var children = data.GetPropertyValue(nameof(ChildrenIndexes)) as IList<IndexTriangle>;

                return new TriangleMesh(points, children);
            }
        }

        #endregion
    }
}
