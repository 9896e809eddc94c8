/*
 * Models a closed 2D polygon whose Mode decides whether it acts as a border, an interior or both.
 * It computes area with the shoelace formula, tests interior points by counting ray crossings and
 * tests convex containment by summing angles. It builds intersectables that pass edge queries to a
 * polyline test and surface queries to a triangulation. Meshing tries the configured meshers
 * first, then falls back to a grid split or a single polygon over Points. It also collects the cut
 * segments where two polygons overlap. Mode is serialized, hashed and compared in equality, and
 * Activator restores it after building the object from Points.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class Polygon : PolylineBase, ISurface<Vector2>, IRegion, ICircumference, IArea, IGeometryWithBorderMode, I3DExpandable
    {
        #region Construction

        public Polygon(INotifyChangeList<Vector2> points) : base(points) { }

        public Polygon(params Vector2[] points) : base(points) { }
        #endregion

        #region Properties

        /// <summary>
        /// Polygons with three or fewer points count as convex without testing; larger ones go to
        /// the helper with a 1e-9 tolerance.
        /// </summary>
        public bool IsConvex { get { return Points.Count <= 3 || Helper.IsPolygonConvex(Points, 1e-9); } }

        public override string Name { get { return Properties.Resources.Polygon; } }

        public GeometryWithBorderModes Mode
        {
            get { return _mode; }
            // The second argument tells SetValue whether the new mode differs from the current
            // one.
            set { SetValue("Mode", value != _mode, value, ref _mode); }
        }


        /// <summary>
        /// The outline counts as a valid curve only when Mode includes the border.
        /// </summary>
        public override bool IsValidCurve { get { return base.IsValidCurve && LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsBorder(Mode); } }

        protected sealed override bool AutoCloseInternal { get { return true; } }
        #endregion

        #region IArea Members

        public bool HasArea { get { return Points.Count > 2; } }

        public double Area { get { return PolygonArea(Points); } }
        #endregion

        #region ICircumference Members

        public bool HasCircumference { get { return Points.Count > 2; } }

        public double Circumference { get { return TupleSegments.Sum(s => s.Point1.Distance(s.Point2)); } }
        #endregion

        #region IGeometry Members

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // Mode is written after the base data under the name "Mode", which
            // Activator.FillProperties reads back.
            data.AddValueType(_mode, "Mode");
        }
        #endregion

        #region IGeometry<Vector2> Members

        public override void AddSnapData(SnapData<Vector2> snapData)
        {
            base.AddSnapData(snapData);

            // Adds the closing edge from the last point to the first as a snap edge, but only when
            // there are at least three points.
            if (Points.Count > 2)
                snapData.Edges.Add(new PointTuple<Vector2>(Points[Points.Count - 1], Points[0]));
        }

        #endregion

        /// <summary>
        /// Casts a ray from the point toward larger X2 and counts the edges it crosses; an odd
        /// count means inside. Example: for the square (0,0),(2,0),(2,2),(0,2) and the point (1,1),
        /// only the edge (2,2)-(0,2) is counted, crossing at (1,2), so the count is 1 and the point
        /// is inside. Fewer than three points always give false.
        /// </summary>
        public static bool SurfaceContains(IList<Vector2> points, Vector2 point, double tolerance)
        {
            if (points.Count < 3)
                return false;

            // Starting from the last point makes the first edge checked the closing edge from the
            // last point to the first.
            Vector2 prevPoint = points[points.Count - 1];

            Vector2 intersection = Vector2.Zero;
            int numberOfIntersections = 0;

            int prevSign = System.Math.Sign(prevPoint.X1 - point.X1);
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 currentPoint = points[i];
                int sign = System.Math.Sign(currentPoint.X1 - point.X1);

                // An edge counts only if it spans the vertical line through the point, has at
                // least one end at or above the point, and meets that line strictly above it.
                // Requiring one side to be strictly positive makes an end lying exactly on the
                // line count as the left side, so a vertex on that line is not counted twice.
                if ((prevPoint.X2 >= point.X2 || currentPoint.X2 >= point.X2) &&
                    prevSign != sign &&
                    (prevSign > 0 || sign > 0) &&
                    Line.XValueIntersection(point.X1, tolerance, prevPoint, currentPoint - prevPoint, LineTypes.Line, ref intersection) &&
                    intersection.X2 > point.X2)
                {
                    numberOfIntersections++;
                }

                prevSign = sign;
                prevPoint = currentPoint;
            }

            return numberOfIntersections % 2 == 1;
        }
        #region Hashing

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);

            // Adding the mode makes polygons that differ only in Mode hash differently.
            hash.ValueHashCodes.Add((byte)_mode);
        }
        #endregion

        #region IIntersectableSource<Vector2> Members

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            Vector2[] points = LorsaRa.Math.LinearAlgebra.Helper.AppendFirst(Points);
            // The points are transformed before either intersectable is built, so the edge tests
            // work on the transformed shape.
            if (transformation != null)
                transformation.TransformPoints(points);

            // A border-only polygon needs just the edge tests, so no triangulation is built.
            if (Mode == GeometryWithBorderModes.Border)
                return new Polyline.PolylineIntersectable(points);

            // For interior modes the polygon is triangulated with uniform meshers of step 1.0; the
            // triangle intersectable then receives the same transformation.
            TriangleMesh triangles = Helper.ToTriangles(this, new SurfaceMeshParameters<Vector2>(
                new UniformParametricCurveMesher(1.0),
                new UniformParametricSurfaceMesher(1.0, false),
                100.0));
            return new Intersectable(points, TriangleMesh.CreateIntersectable(triangles, transformation, true) as TriangleMeshIntersectable);
        }
        #endregion

        #region Intersectable

        /// <summary>
        /// Splits queries between two parts: curve and line queries go to the edge polyline, and
        /// point intersection and surface containment go to the triangle intersectable.
        /// SolidContains is always false.
        /// </summary>
        public class Intersectable : IIntersectable<Vector2>, ILineIntersectable<Vector2>, IPointIntersectable<Vector2>
        {
            #region Construction

            public Intersectable(Vector2[] points, IIntersectable<Vector2> surfaceIntersectable)
            {
                _polylineIntersectable = new Polyline.PolylineIntersectable(points);
                _surfaceIntersectable = surfaceIntersectable;
            }
            #endregion

            #region IPointIntersectable<Vector2> Members

            public bool CurveContains(Vector2 point, double tolerance)
            {
                return _polylineIntersectable.CurveContains(point, tolerance);
            }
            #endregion

            #region ILineIntersectable<Vector2> Members

            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                _polylineIntersectable.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
            }

            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                return _polylineIntersectable.Intersects(lineStart, lineDirection, lineType, tolerance);
            }
            #endregion

            #region IPointIntersectable<Vector2> Members

            public bool Intersects(Vector2 point, double tolerance)
            {
                return _surfaceIntersectable.Intersects(point, tolerance);
            }

            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return _surfaceIntersectable.SurfaceContains(point, tolerance);
            }
            #endregion

            Polyline.PolylineIntersectable _polylineIntersectable;
            IIntersectable<Vector2> _surfaceIntersectable;
        }
        #endregion

        #region ISurface Members

        /// <summary>
        /// A valid surface needs an interior mode, at least three points, and points that are not
        /// all colinear at zero tolerance.
        /// </summary>
        public bool IsValidSurface { get { return LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(Mode) && Points.Count >= 3 && !LorsaRa.Math.LinearAlgebra.Helper.AreColinearPoints(Points, 0.0); } }

        /// <summary>
        /// In border mode the answer is the nearest point on the edges. Otherwise a point inside
        /// the surface is its own closest point, and any other point goes to the edges. Each call
        /// builds a new intersectable, which includes a triangulation.
        /// </summary>
        public Vector2 ClosestPointTo(Vector2 point)
        {
            if (Mode == GeometryWithBorderModes.Border)
                return ((ICurve<Vector2>)this).ClosestPointTo(point);

            var intersectable = CreateIntersectable(null);
            if (intersectable.SurfaceContains(point, 0.0))
                return point;
            return ((ICurve<Vector2>)this).ClosestPointTo(point);
        }

        public void Flip() { }

        #endregion

        #region IMeshable Members

        /// <summary>
        /// First gives the configured mesher a chance: the surface mesher when the mesh is an
        /// ISurface and the polygon is a valid surface, otherwise the curve mesher when the outline
        /// is a valid curve. If the mesher reports that it handled the job, nothing more is done.
        /// </summary>
        public new void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            Boolean handled = false;
            if (mesh is ISurface<Vector2>)
            {
                if (IsValidSurface)
                    handled = parameters.SurfaceMesher.Mesh(this, mesh, parameters);
            }
            else if (IsValidCurve)
                handled = parameters.CurveMesher.Mesh(this, mesh, parameters);
            if (handled)
                return;

            if (mesh is ISurface<Vector2> && IsValidSurface)
            {
                // A PolylineMesh takes the curve channel list, any other mesh the surface channel
                // list.
                var requiredChannels = mesh is PolylineMesh
                    ? parameters.RequiredCurveChannels
                    : parameters.RequiredSurfaceChannels;

                var uniformSurfaceMesher = parameters.SurfaceMesher as UniformParametricSurfaceMesher;
                // With ForceSplit set, the polygon is cut into grid cells of size Step on both
                // axes, and the grid's polygons index only the new point list.
                if (uniformSurfaceMesher != null && uniformSurfaceMesher.ForceSplit)
                {
                    List<Vector2> points = new List<Vector2>();
                    List<IndexPolygon> polygons = new List<IndexPolygon>();
                    GridMesher mesher = new GridMesher();

                    mesher.Mesh(Points, new Vector2(uniformSurfaceMesher.Step), points, polygons);

                    // These counts are taken before anything is added, so the new points and
                    // polygons can be offset and counted afterwards.
                    int numberOfPoints = mesh.Points.Count;
                    int numberOfPolygons = mesh.ChildrenCount;

                    mesh.Points.TryAddRange(points);

                    foreach (var channelInfo in requiredChannels)
                    {
                        // Each point-bound channel other than Positions gets one value for each
                        // new point, so the channel stays as long as Points. Texture coordinates
                        // are computed from the bounding box, and other channels get default
                        // values.
                        if (channelInfo.BindType != LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.Points || channelInfo.Name == "Positions")
                            continue;

                        if (channelInfo.Name == "TextureCoordinates")
                            Helper.GenerateTextureCoordinates(mesh, points, BoundingBox.MinCorner, BoundingBox.MaxCorner);
                        else
                            mesh.PointsChannel(channelInfo.Name).AddDefault(points.Count);
                    }

                    // Shifts the grid indices past the points the mesh already had: with 10
                    // existing points, the polygon [0,1,2] becomes [10,11,12].
                    if (numberOfPoints > 0)
                    {
                        foreach (var polygon in polygons)
                            for (int i = 0; i < polygon.Data.Count; i++)
                                polygon.Data[i] += numberOfPoints;
                    }
                    foreach (var polygon in polygons)
                        mesh.Add(polygon.Data.ToArray());

                    foreach (var channelInfo in requiredChannels)
                    {
                        // Child-bound channels that have a Filler get one value for each polygon
                        // added here, which is ChildrenCount minus the earlier count.
                        if (channelInfo.BindType == LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind.Children && channelInfo.Filler != null)
                        {
                            var channel = mesh.ChildrenChannel(channelInfo.Name);
                            if (channel != null)
                                LorsaRa.Math.LinearAlgebra.Geometry.Helper.AddSingleValueToChildrenChannel(channelInfo, channel, mesh.ChildrenCount - numberOfPolygons);
                        }

                    }
                }
                else
                {
                    // Without a forced split, the whole outline becomes a single polygon.
                    int firstPointIndex = mesh.Points.Count;
                    mesh.Points.TryAddRange(Points);
                    // Texture coordinates are generated only when the required channels ask for
                    // them.
                    if (requiredChannels.Contains("TextureCoordinates"))
                        Helper.GenerateTextureCoordinates(mesh, Points, BoundingBox.MinCorner, BoundingBox.MaxCorner);

                    // Indices cover only the points added here, starting after the points the mesh
                    // already had.
                    int[] polygon = new int[mesh.Points.Count - firstPointIndex];
                    for (int i = 0; i < polygon.Length; i++)
                        polygon[i] = firstPointIndex + i;
                    mesh.Add(polygon);
                }
            }
            else
                base.Mesh(mesh, parameters);
        }
        #endregion

        /// <summary>
        /// Moves the points into 3D at z = 0, offsets them there along the plane normal by the
        /// given distances, and brings the result back to 2D. Points are then replaced with
        /// notifications suppressed, followed by a single reset notification.
        /// </summary>
        public void Extend(params double[] distances)
        {
            LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon p3 = CreateNonTransformed3DEquivalent() as LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon;
            LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon.Extend(p3.Points, p3.PlaneNormal, distances);
            Polygon p2 = p3.CreateNonTransformed2DEquivalent() as Polygon;

            using (Points.SuppressChangeNotifications())
            {
                Points.Clear();
                Points.Add(p2.Points);
            }
            Points.OnItemsReset();
        }

        #region I3DExpandable Members

        public LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry CreateNonTransformed3DEquivalent()
        {
            // Each point is lifted to z = 0, and Mode is copied.
            return new LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon(new NotifyChangeList<Vector3>(Points.Select(p => new Vector3(p, 0.0)), false)) { Mode = Mode };
        }
        #endregion

        #region IEquatable<IGeometry> Members

        /// <summary>
        /// Two polygons are equal only if both are Polygons with the same mode and their point
        /// lists match within DistanceTolerance.
        /// </summary>
        public override bool Equals(IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            Polygon otherAsPolygon = other as Polygon;
            if (otherAsPolygon == null)
                return false;

            if (_mode != otherAsPolygon._mode)
                return false;

            return LorsaRa.Math.LinearAlgebra.Helper.ListEquals(Points, otherAsPolygon.Points, tolerances.DistanceTolerance);
        }
        #endregion

        /// <summary>
        /// The hull is a new Polygon over the points chosen by the hull indices, in the order those
        /// indices come.
        /// </summary>
        public override PolylineBase ConvexHull()
        {
            List<Vector2> newPoints = new List<Vector2>();
            foreach (int i in ConvexHullIndices(Points))
                newPoints.Add(Points[i]);
            return new Polygon(new NotifyChangeList<Vector2>(newPoints, true));
        }

        public void IntersectionCuts(Polygon p2, double tolerance, IList<LorsaRa.Math.LinearAlgebra.Geometry.PointTuple<Vector2>> cuts)
        {
            IntersectionCuts(p2.Points, tolerance, cuts);
        }

        public void IntersectionCuts(IList<Vector2> polygonPoints, double tolerance, IList<PointTuple<Vector2>> cuts)
        {
            IntersectionCuts(Points, polygonPoints, tolerance, cuts);
        }

        /// <summary>
        /// Walks every edge of the first polygon, closing edge included, and keeps the parts that
        /// lie inside or on the second polygon. It then does the same with the roles swapped.
        /// Consecutive kept points become cut tuples. Each list needs at least one point, because
        /// the closing edge reads the element at Count - 1.
        /// </summary>
        public static void IntersectionCuts(IList<Vector2> polygon1Points, IList<Vector2> polygon2Points, double tolerance, IList<PointTuple<Vector2>> cuts)
        {
            List<Vector2> points = new List<Vector2>();
            List<Vector2> intersections = new List<Vector2>();

            Vector2 polygon1BoundingBoxMin;
            Vector2 polygon1BoundingBoxMax;
            polygon1Points.MinMaxCoordinates(out polygon1BoundingBoxMin, out polygon1BoundingBoxMax);

            Vector2 polygon2BoundingBoxMin;
            Vector2 polygon2BoundingBoxMax;
            polygon2Points.MinMaxCoordinates(out polygon2BoundingBoxMin, out polygon2BoundingBoxMax);

            // Edge i runs from point i to point i + 1; the call after the loop adds the closing
            // edge.
            for (int i = 0; i < polygon1Points.Count - 1; i++)
                DoAddIntersectionCuts(polygon1Points[i], polygon1Points[i + 1], polygon2BoundingBoxMin, polygon2BoundingBoxMax,
                    tolerance, points, polygon2Points, intersections, cuts);
            DoAddIntersectionCuts(
                polygon1Points[polygon1Points.Count - 1], polygon1Points[0],
                 polygon2BoundingBoxMin, polygon2BoundingBoxMax,
                tolerance, points, polygon2Points, intersections, cuts);

            for (int i = 0; i < polygon2Points.Count - 1; i++)
                DoAddIntersectionCuts(polygon2Points[i], polygon2Points[i + 1], polygon1BoundingBoxMin, polygon1BoundingBoxMax,
                    tolerance, points, polygon1Points, intersections, cuts);
            DoAddIntersectionCuts(
                polygon2Points[polygon2Points.Count - 1], polygon2Points[0],
                polygon1BoundingBoxMin, polygon1BoundingBoxMax,
                tolerance, points, polygon1Points, intersections, cuts);

        }

        /// <summary>
        /// Does the same as the overload above, but borrows its two scratch lists from the context
        /// and returns them when done.
        /// </summary>
        public static void IntersectionCuts(IList<Vector2> polygon1Points, IList<Vector2> polygon2Points, double tolerance, IList<PointTuple<Vector2>> cuts, MeshIntersectionContext<Vector2> context)
        {
            var points = context.RequestValuesList();
            var intersections = context.RequestValuesList();

            Vector2 polygon1BoundingBoxMin;
            Vector2 polygon1BoundingBoxMax;
            polygon1Points.MinMaxCoordinates(out polygon1BoundingBoxMin, out polygon1BoundingBoxMax);

            Vector2 polygon2BoundingBoxMin;
            Vector2 polygon2BoundingBoxMax;
            polygon2Points.MinMaxCoordinates(out polygon2BoundingBoxMin, out polygon2BoundingBoxMax);

            for (int i = 0; i < polygon1Points.Count - 1; i++)
                DoAddIntersectionCuts(polygon1Points[i], polygon1Points[i + 1], polygon2BoundingBoxMin, polygon2BoundingBoxMax,
                    tolerance, points, polygon2Points, intersections, cuts);
            DoAddIntersectionCuts(
                polygon1Points[polygon1Points.Count - 1], polygon1Points[0],
                 polygon2BoundingBoxMin, polygon2BoundingBoxMax,
                tolerance, points, polygon2Points, intersections, cuts);

            for (int i = 0; i < polygon2Points.Count - 1; i++)
                DoAddIntersectionCuts(polygon2Points[i], polygon2Points[i + 1], polygon1BoundingBoxMin, polygon1BoundingBoxMax,
                    tolerance, points, polygon1Points, intersections, cuts);
            DoAddIntersectionCuts(
                polygon2Points[polygon2Points.Count - 1], polygon2Points[0],
                polygon1BoundingBoxMin, polygon1BoundingBoxMax,
                tolerance, points, polygon1Points, intersections, cuts);

            context.RecycleValuesList(points);
            context.RecycleValuesList(intersections);
        }
        #region ConvexPolygon

        /// <summary>
        /// Sums the angles that each edge subtends at the point. For a convex polygon these add up
        /// to 2π when the point is inside: the centre of a square sees four right angles, π/2 each.
        /// The point counts as inside if it equals a vertex or if the product of its squared
        /// distances to an edge's ends is zero.
        /// </summary>
        public static bool ConvexPolygonContains(IList<Vector2> points, Vector2 point)
        {
            double totalAngle = 0;
            int numberOfPoints = points.Count;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (points[i].Equals(point))
                    return true;
                Vector2 a = points[i] - point;
                Vector2 b = points[(i + 1) % numberOfPoints] - point;
                double normSquared1 = a.NormSquared;
                double normSquared2 = b.NormSquared;
                if (DoubleHelper.Equal0(normSquared1 * normSquared2, 0.0))
                    return true;
                totalAngle += a.Angle(b);
            }
            // A small tolerance absorbs rounding in the floating sum; the overload below
            // adds a border check with a tolerance.
            return DoubleHelper.Equal(totalAngle, System.Math.PI * 2, 1e-9);
        }

        /// <summary>
        /// When the angle test fails, the closed outline is checked so that points within tolerance
        /// of an edge still count.
        /// </summary>
        public static bool ConvexPolygonContains(IList<Vector2> points, Vector2 point, double tolerance)
        {
            bool flag = ConvexPolygonContains(points, point);
            if (!flag)
                flag = Polyline.Contains(Line.Segments(LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineSegmentPoints(points, true)), point, tolerance);
            return flag;
        }
        #endregion

        #region Math

        /// <summary>
        /// Shoelace formula; taking the absolute value makes the result the same for either
        /// winding. Example: (0,0),(2,0),(2,2),(0,2) gives terms 0, 4, 4, 0, so 8 / 2 = 4.
        /// </summary>
        public static double PolygonArea(IList<Vector2> points)
        {
            double tmp = 0.0;
            for (int p = 0; p < points.Count; p++)
            {
                Vector2 p1 = points[p];
                Vector2 p2 = points[(p + 1) % points.Count];
                tmp += (p1.X1) * (p2.X2) -(p1.X2) * (p2.X1);
            }
            return System.Math.Abs(tmp / 2);
        }

        /// <summary>
        /// Border mode skips the interior test; every mode still accepts points on the closed
        /// outline.
        /// </summary>
        public static bool PolygonContains(IList<Vector2> points, GeometryWithBorderModes mode, Vector2 point, double tolerance)
        {
            if (mode != GeometryWithBorderModes.Border && SurfaceContains(points, point, tolerance))
                return true;

            return CurveContains(points, true, point, tolerance);
        }
        #endregion

        #region Helper

        /// <summary>
        /// Gathers the points along one edge that lie in or on the other polygon: the start if it
        /// is contained, each crossing with the outline, and the end if it is contained.
        /// Consecutive gathered points become cuts. Edges whose segment misses the other polygon's
        /// bounding box are skipped early.
        /// </summary>
        static void DoAddIntersectionCuts(Vector2 start, Vector2 end, Vector2 polygonBoundingBoxMin, Vector2 polygonBoundingBoxMax,
            double tolerance, List<Vector2> points, IList<Vector2> polygonPoints, List<Vector2> intersections,
            IList<PointTuple<Vector2>> cuts)
        {
            Vector2 direction = end - start;
            if (!LorsaRa.Math.LinearAlgebra.Geometry.D2.BoundingBox.Intersects(
                ref start, ref direction, LineTypes.Segment,
                polygonBoundingBoxMin, polygonBoundingBoxMax, tolerance))
                return;

            if (PolygonContains(polygonPoints, GeometryWithBorderModes.All, start, tolerance) && ShouldAddPoint(points, start))
                points.Add(start);

            // The intersections list is shared scratch between calls, so it is cleared before each
            // edge.
            intersections.Clear();
            Polyline.IntersectionPoints(polygonPoints, true, intersections, start, direction, LineTypes.Segment, tolerance);

            foreach (Vector2 intersection in intersections)
            {
                // ShouldAddPoint drops a crossing that coincides with a point already gathered,
                // for example the start point when it lies on the outline.
                if (ShouldAddPoint(points, intersection))
                    points.Add(intersection);
            }

            if (PolygonContains(polygonPoints, GeometryWithBorderModes.All, end, tolerance) && ShouldAddPoint(points, end))
                points.Add(end);

            AddIntersectionCut(cuts, points, false);

            // Clearing points leaves the shared list empty for the next edge.
            points.Clear();
        }

        /// <summary>
        /// Compares only with the last numberOfPointsToCheck points, at 1e-12: with five points and
        /// the default of 2, only indices 3 and 4 are checked. An empty list always accepts the
        /// point.
        /// </summary>
        internal static bool ShouldAddPoint<V>(List<V> points, V point, int numberOfPointsToCheck = 2)
            where V : struct, IVector<V, double>
        {
            if (points.Count == 0)
                return true;

            for (int i = System.Math.Max(0, points.Count - numberOfPointsToCheck); i < points.Count; i++)
            {
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(points[i], point, 1e-12))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Turns n points into n - 1 tuples of consecutive points, so fewer than two points add
        /// nothing. With check set, pairs already in cuts are skipped.
        /// </summary>
        internal static void AddIntersectionCut<V>(IList<PointTuple<V>> cuts, List<V> points, bool check = false)
            where V : struct, IVector<V, double>
        {
            for (int i = 1; i < points.Count; i++)
            {
                var p1 = points[i - 1];
                var p2 = points[i];

                if (check && LorsaRa.Math.LinearAlgebra.Geometry.Helper.Contains(cuts, p1, p2))
                    continue;
                cuts.Add(new PointTuple<V>(p1, p2));
            }
        }
        #endregion

        #region Activator

        /// <summary>
        /// Builds the polygon from the stored Points first; FillProperties then writes Mode
        /// straight into the field rather than through the Mode setter.
        /// </summary>
        public class Activator : Geometry<Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Polygon((INotifyChangeList<Vector2>)data.GetPropertyValue("Points"));
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                ((Polygon)item)._mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
            }
        }
        #endregion

        /// <summary>
        /// Holds the enum's default value until it is set through Mode or by
        /// Activator.FillProperties.
        /// </summary>
        GeometryWithBorderModes _mode;
    }
}
