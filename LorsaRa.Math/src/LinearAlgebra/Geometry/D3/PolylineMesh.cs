/*
 * A 3D mesh of polylines that share one point list, where each IndexPolyline child lists the point
 * indices of one polyline. CreateGeometry turns a child into a standalone Polyline. Optimize can
 * drop segments that appear in more than one child and join children that meet at an end index.
 * Intersection and bounding-box methods combine the mesh's own Transformation with any
 * transformation they are given. Line and point tests go through PolylineMeshIntersectable, which
 * is built from a transformed copy of the points.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class PolylineMesh : Mesh<Polyline, IndexPolyline, Vector3>, ICurve<Vector3>, IGeometry, I2DCollapsible
    {
        public static Type StaticType = typeof(PolylineMesh);

        public PolylineMesh(IList<Vector3> points, params IndexPolyline[] childrenIndexes)
            : base(points, childrenIndexes)
        {
        }

        public PolylineMesh(IList<Vector3> points, IList<IndexPolyline> childrenIndexes)
            : base(points, childrenIndexes)
        {
        }

        public override string Name => Resources.PolylineMesh;

        /// <summary>
        /// Points are mapped through X12 without applying Transformation, and the child index lists
        /// go into the 2D mesh unchanged.
        /// </summary>
        public IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            List<Vector2> points2d = new List<Vector2>(Points.Count);
            for (int i = 0; i < Points.Count; i++)
            {
                points2d.Add(Points[i].X12);
            }

            return new LinearAlgebra.Geometry.D2.PolylineMesh(points2d, ChildrenIndexes.ToList());
        }

        public override int Dimension => 3;

        /// <summary>
        /// Copies the points that child i references, in child order, into a new list. The
        /// resulting Polyline does not carry the mesh's Transformation.
        /// </summary>
        public override Polyline CreateGeometry(int i)
        {
            var ip = ChildrenIndexes[i];
            List<Vector3> pts = new List<Vector3>(ip.Data.Count);
            ip.GetValues(Points, pts);
            return new Polyline(new NotifyChangeList<Vector3>(pts, false));
        }

        public override void Add(params int[] pointIndexes)
        {
            // A child needs at least two indices to form one segment. The indices are not checked
            // against Points here.
            ValidationHelper.ValidateArgument(pointIndexes.Length, 2, ComparisonOperators.GreaterEqual, nameof(pointIndexes) + ".Length");
            ChildrenIndexes.Add(new IndexPolyline(pointIndexes));
        }

        public override void Add(List<int> pointIndexes)
        {
            ValidationHelper.ValidateArgument(pointIndexes.Count, 2, ComparisonOperators.GreaterEqual, nameof(pointIndexes) + ".Length");
            ChildrenIndexes.Add(new IndexPolyline(pointIndexes));
        }

        /// <summary>
        /// The base optimization runs first. With ReduceElements, shared segments are removed
        /// before joining, so pieces split off by the removal can then be joined to neighbours.
        /// Returns true if any step reported a change.
        /// </summary>
        public override bool Optimize(IMeshOptimizationParameters parameters)
        {
            bool res = base.Optimize(parameters);

            if (parameters.ReduceElements)
            {
                res |= RemoveDuplicateLines(ChildrenIndexes);
                res |= ConnectLines(ChildrenIndexes);
            }

            return res;
        }

        /// <summary>
        /// A coarse test that looks only at the bounding box. If BoundingBox is not a BoundingBox
        /// instance, including null, the result is BackSide.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            var boundingbox = BoundingBox as BoundingBox;
            if (boundingbox != null)
                return boundingbox.Intersection(normal, d, tolerance);
            return PlaneIntersection.BackSide;
        }

        public void RemoveColinearEdges()
        {
            RemoveColinearEdges<IndexPolyline>(Points, ChildrenIndexes, false);
        }

        public bool IsValidCurve { get { return Points.Count > 0 && ChildrenIndexes.Count > 0; } }

        /// <summary>
        /// Finds the closest point on each child's segments, then picks the nearest of those
        /// candidates.
        /// </summary>
        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
        {
            IList<Vector3> results = new List<Vector3>(ChildrenIndexes.Count);

            foreach (var part in ChildrenIndexes)
            {
                results.Add(PolylineBase<Vector3>.ClosestPointTo(Line.Segments(new IndexListView<Vector3>(Points, true, part)), point));
            }

            return LinearAlgebra.Helper.ClosestTo(results, point);
        }

        /// <summary>
        /// Copies this mesh's Transformation to the target and imports every child.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            mesh.Transformation = Transformation;
            LinearAlgebra.Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
        }

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            var pts = Points.ToArray();
            // The mesh's own Transformation is combined with the given one, so the intersectable
            // works in fully transformed coordinates on a copied array.
            transformation = LinearAlgebra.Helper.AppendIfNotNull(this.Transformation, transformation);
            if (transformation != null)
                transformation.TransformPoints(pts);
            return new PolylineMeshIntersectable(pts, this.ChildrenIndexes);
        }

        /// <summary>
        /// The base call appends corners starting at oldCount. Child index k is therefore read as
        /// Corners[k + oldCount], which assumes the base appends the points in Points order. For
        /// example, with oldCount 5, child [0,3] gives an edge from Corners[5] to Corners[8].
        /// </summary>
        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            int oldCount = snapData.Corners.Count;
            base.AddSnapData(snapData);

            for (int i = 0; i < ChildrenIndexes.Count; i++)
            {
                var list = ChildrenIndexes[i].Data;
                if (!list.IsNullOrEmpty())
                {
                    for (int j = 0; j < list.Count - 1; j++)
                    {
                        snapData.Edges.Add(new PointTuple<Vector3>(snapData.Corners[list[j] + oldCount], snapData.Corners[list[j + 1] + oldCount]));
                    }
                }
            }
        }

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Helper.Grow(Points, ref minCorner, ref maxCorner, LinearAlgebra.Helper.AppendIfNotNull(this.Transformation, transformation));
        }

        /// <summary>
        /// Adds up the segment lengths of every child in untransformed coordinates and skips
        /// children with fewer than two indices. For example, [0,1,2] over (0,0,0), (3,4,0) and
        /// (3,4,12) gives 5 + 12 = 17.
        /// </summary>
        public double GetLengthOfAllParts()
        {
            double length = 0;
            for (int i = 0; i < ChildrenIndexes.Count; i++)
            {
                var plData = ChildrenIndexes[i];
                if (plData.Data != null && plData.Data.Count >= 2)
                {
                    Vector3 p, p2;
                    for (int j = 1; j < plData.Data.Count; j++)
                    {
                        p = Points[plData.Data[j - 1]];
                        p2 = Points[plData.Data[j]];
                        length += p2.Distance(p);
                    }
                }
            }
            return length;
        }

        /// <summary>
        /// Joins two children when an end index of one equals an end index of the other. The joined
        /// result replaces slot i and child j is removed. The i-- followed by break re-examines the
        /// grown child i, so chains of any length join up. Data lists are reversed and extended in
        /// place, which changes the IndexPolyline objects passed in.
        /// </summary>
        public static bool ConnectLines(IList<IndexPolyline> indexedPolylines)
        {
            bool validParts = false;

            for (int i = 0; i < indexedPolylines.Count - 1; i++)
            {
                var pl1 = indexedPolylines[i];

                for (int j = i + 1; j < indexedPolylines.Count; j++)
                {
                    var pl2 = indexedPolylines[j];

                    bool match = false;
                    // Child i starts where child j ends, so child j comes first. The joined list
                    // lives in child j's Data and is stored at i.
                    if (pl1.Data[0] == pl2.Data[pl2.Data.Count - 1])
                    {
                        indexedPolylines[i] = ConnectLines(pl2, pl1);
                        match = true;
                    }
                    else if (pl1.Data[pl1.Data.Count - 1] == pl2.Data[0])
                    {
                        indexedPolylines[i] = ConnectLines(pl1, pl2);
                        match = true;
                    }
                    else if (pl1.Data[pl1.Data.Count - 1] == pl2.Data[pl2.Data.Count - 1])
                    {
                        // Both children end on the same index, so child j is reversed first. For
                        // example, [1,2,3] and [5,3] become [1,2,3,5].
                        pl2.Data.Reverse();
                        indexedPolylines[i] = ConnectLines(pl1, pl2);
                        match = true;
                    }
                    else if (pl1.Data[0] == pl2.Data[0])
                    {
                        // Both children start on the same index, so child i is reversed to make
                        // its start the joining end.
                        pl1.Data.Reverse();
                        indexedPolylines[i] = ConnectLines(pl1, pl2);
                        match = true;
                    }

                    if (match)
                    {
                        indexedPolylines.RemoveAt(j);
                        validParts = true;
                        i--;
                        break;
                    }
                }
            }
            return validParts;
        }

        /// <summary>
        /// For each segment of child i, looks in child j for the same index pair in either
        /// direction. IndexOf finds only the first occurrence of the start index. A matching
        /// two-index child is removed. A longer child is replaced by the pieces before and after
        /// the shared segment, and j-- re-examines the new child at j.
        /// </summary>
        public static bool RemoveDuplicateLines(IList<IndexPolyline> indexedPolylines)
        {
            bool procceeded = false;

            for (int i = 0; i < indexedPolylines.Count - 1; i++)
            {
                for (int j = i + 1; j < indexedPolylines.Count; j++)
                {
                    var pl1 = indexedPolylines[i];
                    var pl2 = indexedPolylines[j];

                    for (int ii = 0; ii < pl1.Data.Count - 1; ii++)
                    {
                        int plpt11 = pl1.Data[ii];
                        int plpt12 = pl1.Data[ii + 1];

                        int plpt21 = pl2.Data.IndexOf(plpt11, 0);
                        if (plpt21 >= 0)
                        {

                            int plpt22 = GetHigherIndex(plpt21, pl2.Data.Count);
                            bool found = false;

                            if (plpt22 >= 0 && plpt12 == pl2.Data[plpt22])
                            {
                                found = true;
                            }
                            else
                            {
                                plpt22 = GetLowerIndex(plpt21, pl2.Data.Count);
                                if (plpt22 >= 0 && plpt12 == pl2.Data[plpt22])
                                {
                                    found = true;
                                }
                            }

                            if (found)
                            {
                                if (pl2.Data.Count == 2)
                                {
                                    indexedPolylines.RemoveAt(j);
                                }

                                else
                                {
                                    // from and to are neighbouring positions of the shared
                                    // segment. For example, pl1 [4,7] against pl2 [1,4,7,9] gives
                                    // from 1 and to 2, which keeps [1,4] at j and inserts [7,9] at
                                    // j + 1.
                                    int from = plpt21 < plpt22 ? plpt21 : plpt22;
                                    int to = plpt21 > plpt22 ? plpt21 : plpt22;
                                    bool indexAdded = false;
                                    // A piece is kept only if it has at least two indices. Because
                                    // pl2 has more than two indices, at least one piece always
                                    // survives.
                                    if (from > 0)
                                    {
                                        var newIndexLine = new IndexPolyline(new List<int>(from + 1));
                                        for (int indexNewLine = 0; indexNewLine <= from; indexNewLine++)
                                        {
                                            newIndexLine.Data.Add(pl2.Data[indexNewLine]);
                                        }
                                        indexedPolylines[j] = newIndexLine;
                                        indexAdded = true;
                                    }

                                    if (to < pl2.Data.Count - 1)
                                    {
                                        var newIndexLine = new IndexPolyline(new List<int>(pl2.Data.Count - to));
                                        for (int indexNewLine = to; indexNewLine < pl2.Data.Count; indexNewLine++)
                                        {
                                            newIndexLine.Data.Add(pl2.Data[indexNewLine]);
                                        }

                                        if (indexAdded)
                                        {
                                            indexedPolylines.Insert(j + 1, newIndexLine);
                                        }
                                        else
                                            indexedPolylines[j] = newIndexLine;
                                    }

                                }

                                procceeded = true;
                                j--;
                                break;
                            }

                        }
                    }
                }

            }

            return procceeded;
        }

        /// <summary>
        /// Walks backwards so removals do not skip entries. The count is checked again after
        /// RemoveSucceedingDuplicates reports a change, because removing entries can leave a child
        /// with fewer than two indices.
        /// </summary>
        public static void RemoveInvalidParts(IList<IndexPolyline> indexPolylines)
        {
            for (int i = indexPolylines.Count - 1; i >= 0; i--)
            {
                var data = indexPolylines[i];
                if (data.Count < 2)
                    indexPolylines.RemoveAt(i);

                else if (data.Data.RemoveSucceedingDuplicates(true))
                {
                    if (data.Count < 2)
                        indexPolylines.RemoveAt(i);
                }
            }
        }

        protected override BoundingVolumeHierarchy<int, Vector3> DoCreateBVH(IList<Vector3> points, IList<IndexPolyline> indices)
        {
            return LinearAlgebra.Geometry.Helper.CreateBVH(points, indices, null);
        }

        /// <summary>
        /// Appends second's indices from position 1 onwards. Position 0 is skipped because every
        /// caller has made it equal to first's last index. first is changed in place and returned.
        /// </summary>
        private static IndexPolyline ConnectLines(IndexPolyline first, IndexPolyline second)
        {
            first.Data.EnsureCapacity(second.Data.Count - 1);

            for (int i = 1; i < second.Data.Count; i++)
            {
                first.Data.Add(second.Data[i]);
            }
            return first;
        }

        /// <summary>
        /// Returns the next position, or -1 when index is already the last one.
        /// </summary>
        private static int GetHigherIndex(int index, int count)
        {
            if (index >= count - 1)
                return -1;
            return index + 1;
        }

        /// <summary>
        /// Returns the previous position, or -1 when index is the first one.
        /// </summary>
        private static int GetLowerIndex(int index, int count)
        {
            if (index <= 0)
                return -1;
            return index - 1;
        }

        public class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The as casts give null for a value of the wrong type, and that null is passed to
                // the constructor.
                var points = data.GetPropertyValue(nameof(Points)) as IList<Vector3>;
                var childrenIndexes = data.GetPropertyValue(nameof(ChildrenIndexes)) as IList<IndexPolyline>;
                return new PolylineMesh(points, childrenIndexes);
            }
        }
    }
}
