using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Geometry helpers for any dimension.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The point at parameter t on the line from start along direction.
        /// </summary>
        public static V LinePoint<V>(double t, V start, V direction) where V : struct, IVector<V, double>
        {
            direction.Product(t);
            start.Plus(direction);
            return start;
        }

        /// <summary>
        /// A geometry is valid as the curve, surface and solid it is: any of them is enough, and with
        /// strict all of them must be valid. A geometry of none of these kinds counts as valid.
        /// </summary>
        public static bool IsValid<V>(this IGeometry<V> geometry, bool strict = false) where V : struct, IVector<V, double>
        {
            if (geometry == null)
                return false;
            var checks = new List<bool>();
            if (geometry is ICurve<V> curve)
                checks.Add(curve.IsValidCurve);
            if (geometry is ISurface<V> surface)
                checks.Add(surface.IsValidSurface);
            if (geometry is ISolid<V> solid)
                checks.Add(solid.IsValid);
            return checks.Count == 0 || (strict ? !checks.Contains(false) : checks.Contains(true));
        }

        /// <summary>
        /// Snaps to the nearest corner on the viewport; see SnapPoint.GetSnapCorner.
        /// </summary>
        public static bool GetSnapCorner<V>(IList<V> corners, ISnapParameters<V> parameters, ref SnapPoint<V> snapPoint) where V : struct, IVector<V, double> =>
            SnapPoint<V>.GetSnapCorner(corners, parameters, ref snapPoint);

        /// <summary>
        /// Snaps to the nearest edge point on the viewport; see SnapPoint.GetSnapPoint.
        /// </summary>
        public static bool GetSnapPoint<V>(IList<PointTuple<V>> edges, ISnapParameters<V> parameters, ref SnapPoint<V> snapPoint) where V : struct, IVector<V, double> =>
            SnapPoint<V>.GetSnapPoint(edges, 0, parameters, ref snapPoint);

        /// <summary>
        /// Whether two segments of the polyline that do not follow each other (with closed, the
        /// segment from the last point back to the first counts too) come within the tolerance.
        /// </summary>
        public static bool SegmentsIntersects<V>(this IList<V> points, bool closed, double tolerance = 0) where V : struct, IVector<V, double>
        {
            int count = points.Count, segments = closed ? count : count - 1;
            for (int i = 0; i < segments; i++)
                for (int j = i + 2; j < segments; j++)
                {
                    if (closed && i == 0 && j == segments - 1)
                        continue;
                    if (SegmentsDistance(points[i], points[(i + 1) % count], points[j], points[(j + 1) % count]) <= tolerance)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// The shortest distance between the segments p1-q1 and p2-q2.
        /// </summary>
        public static double SegmentsDistance<V>(V p1, V q1, V p2, V q2) where V : struct, IVector<V, double>
        {
            V d1 = q1, d2 = q2, r = p1;
            d1.Minus(p1);
            d2.Minus(p2);
            r.Minus(p2);
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r), s = 0, t = 0;
            double Clamp(double x) => System.Math.Max(0, System.Math.Min(1, x));
            if (a <= double.Epsilon && e <= double.Epsilon)
                return p1.Distance(p2);
            if (a <= double.Epsilon)
                t = Clamp(f / e);
            else
            {
                double c = d1.DotProduct(r);
                if (e <= double.Epsilon)
                    s = Clamp(-c / a);
                else
                {
                    double b = d1.DotProduct(d2), denominator = a * e - b * b;
                    s = denominator != 0 ? Clamp((b * f - c * e) / denominator) : 0;
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = Clamp(-c / a);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = Clamp((b - c) / a);
                    }
                }
            }
            d1.Product(s);
            d2.Product(t);
            p1.Plus(d1);
            p2.Plus(d2);
            return p1.Distance(p2);
        }

        /// <summary>
        /// A copy of the first box grown by all the others; null when there is none.
        /// </summary>
        public static IBoundingBox<V> MergeGeneric<V>(IEnumerable<IBoundingBox<V>> boxes) where V : struct, IVector<V, double>
        {
            IBoundingBox<V> result = null;
            foreach (var box in boxes)
            {
                if (result == null)
                    result = (IBoundingBox<V>)box.Clone();
                else
                    result.Include(box);
            }
            return result;
        }

        /// <summary>
        /// True when <paramref name="point"/> lies within <paramref name="tolerance"/> of the line, ray or
        /// segment from <paramref name="lineStart"/> along <paramref name="lineDirection"/>.
        /// </summary>
        public static bool LineContains<V>(this V point, V lineStart, V lineDirection, LineTypes lineType, double tolerance)
            where V : struct, IVector<V, double>
        {
            var toPoint = point;
            toPoint.Minus(lineStart);
            double lengthSquared = lineDirection.NormSquared;

            if (lengthSquared == 0)
                return toPoint.NormSquared <= tolerance * tolerance;

            double t = toPoint.DotProduct(lineDirection) / lengthSquared;
            double margin = tolerance / System.Math.Sqrt(lengthSquared);

            if (lineType != LineTypes.Line && t < -margin)
                return false;
            if (lineType == LineTypes.Segment && t > 1 + margin)
                return false;

            var closest = lineDirection;
            closest.Product(t);
            closest.Plus(lineStart);
            return closest.DistanceSquared(point) <= tolerance * tolerance;
        }

        /// <summary>
        /// The smallest box holding all the given boxes (null ones skipped); null when there is none.
        /// </summary>
        public static IBoundingBox<V> Merge<V>(this IEnumerable<IBoundingBox<V>> boundingBoxes)
            where V : struct, IVector<V, double>
        {
            IBoundingBox<V> result = null;
            foreach (var boundingBox in boundingBoxes)
            {
                if (boundingBox == null)
                    continue;
                if (result == null)
                    result = (IBoundingBox<V>)boundingBox.Clone();
                else
                    result.Include(boundingBox);
            }
            return result;
        }

        /// <summary>
        /// Barycentric coordinates down to minus this still count as inside a triangle.
        /// </summary>
        public const double BaricentricTolerance = 1e-9;

        public static int Increment(int index, int count) { return (index + 1) % count; }

        public static int Decrement(int index, int count) { return (index + count - 1) % count; }

        /// <summary>
        /// The parameter t of the point start + t·direction nearest to a point whose offset from start
        /// projects to <paramref name="projection"/> on the direction, kept to the ray or segment.
        /// </summary>
        public static double LineClosestPointParameterTo<V>(double projection, V direction, LineTypes lineType)
            where V : struct, IVector<V, double>
        {
            double lengthSquared = direction.NormSquared;
            double t = lengthSquared == 0 ? 0 : projection / lengthSquared;

            if (lineType != LineTypes.Line && t < 0)
                t = 0;
            if (lineType == LineTypes.Segment && t > 1)
                t = 1;

            return t;
        }

        public static V LineClosestPoint<V>(V point, V lineStart, V lineDirection, LineTypes lineType)
            where V : struct, IVector<V, double>
        {
            var offset = point;
            offset.Minus(lineStart);
            var result = lineDirection;
            result.Product(LineClosestPointParameterTo(offset.DotProduct(lineDirection), lineDirection, lineType));
            result.Plus(lineStart);
            return result;
        }

        /// <summary>
        /// The points in order, and the first again at the end when <paramref name="close"/>.
        /// </summary>
        public static IEnumerable<V> LineSegmentPoints<V>(this IList<V> points, bool close)
        {
            foreach (var point in points)
                yield return point;

            if (close && points.Count > 2)
                yield return points[0];
        }

        public static V ClosestPointToCurves<T, V>(IList<T> curves, V point)
            where T : ICurve<V>
            where V : struct, IVector<V, double>
        {
            var closest = point;
            double best = double.MaxValue;

            foreach (var curve in curves)
            {
                var candidate = curve.ClosestPointTo(point);
                double distance = candidate.DistanceSquared(point);

                if (distance < best)
                {
                    best = distance;
                    closest = candidate;
                }
            }

            return closest;
        }

        /// <summary>
        /// A transformed clone of <paramref name="item"/>, or the item itself when there is no transformation.
        /// </summary>
        public static T TransformClone<T, V>(this T item, ITransformation<V, double> transformation)
            where T : class, ICloneable, ITransformable<V>
            where V : struct, IVector<V, double>
        {
            if (item == null || transformation == null)
                return item;

            var clone = (T)item.Clone();
            clone.Transform(transformation);
            return clone;
        }

        /// <summary>
        /// A point list carrying a channel for every point-bound declaration.
        /// </summary>
        public static ChannelList<V, string> CreatePointsChannels<V>(ChannelSetDeclaration<V> declarations, int capacity)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<V, string>(new List<V>(capacity)), declarations, ChannelBind.Points, capacity);
        }

        public static ChannelList<V, string> CreatePointsChannels<V>(ChannelSetDeclaration<V> declarations, List<V> points)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<V, string>(points), declarations, ChannelBind.Points, points.Count);
        }

        public static ChannelList<IndexTriangle, string> CreateTriangleChildrenChannels<V>(ChannelSetDeclaration<V> declarations, int capacity)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<IndexTriangle, string>(new List<IndexTriangle>(capacity)), declarations, ChannelBind.Children, capacity);
        }

        public static ChannelList<IndexPolygon, string> CreatePolygonChildrenChannels<V>(ChannelSetDeclaration<V> declarations, int capacity)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<IndexPolygon, string>(new List<IndexPolygon>(capacity)), declarations, ChannelBind.Children, capacity);
        }

        public static ChannelList<IndexPolygon, string> CreatePolygonChildrenChannels<V>(ChannelSetDeclaration<V> declarations, List<IndexPolygon> polygons)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<IndexPolygon, string>(polygons), declarations, ChannelBind.Children, polygons.Count);
        }

        public static ChannelList<IndexPolyline, string> CreatePolylineChildrenChannels<V>(ICurveMeshParameters<V> parameters, int capacity)
            where V : struct, IVector<V, double>
        {
            return CreateChannels(new ChannelList<IndexPolyline, string>(new List<IndexPolyline>(capacity)), parameters.RequiredCurveChannels, ChannelBind.Children, capacity);
        }

        private static ChannelList<T, string> CreateChannels<T, V>(ChannelList<T, string> list, ChannelSetDeclaration<V> declarations, ChannelBind bindType, int capacity)
            where V : struct, IVector<V, double>
        {
            if (declarations != null)
                foreach (var declaration in declarations)
                    if (declaration.BindType == bindType && ((IChannelAccess<string>)list).Channel(declaration.Name) == null)
                        declaration.AddToChannelList(list, capacity);

            return list;
        }

        /// <summary>
        /// Appends <paramref name="count"/> values to a children channel: from a fast filler, else defaults.
        /// </summary>
        public static void AddSingleValueToChildrenChannel<V>(IChannelDeclaration<V> declaration, IChannel<string> channel, int count)
            where V : struct, IVector<V, double>
        {
            if (declaration.Filler is IFastChannelFiller<V> filler)
                filler.AddValues(channel.GetData(), count);
            else
                channel.AddDefault(count);
        }

        /// <summary>
        /// Appends to each point channel of <paramref name="target"/> the value that <paramref name="source"/>
        /// holds for point <paramref name="pointIndex"/> (a default where the source lacks the channel).
        /// </summary>
        public static void ImportPointChannels<V>(IMesh<V> target, IMesh<V> source, int pointIndex, bool flip)
            where V : struct, IVector<V, double>
        {
            ImportChannels(target.PointsChannels, source.PointsChannels, pointIndex, 1, flip);
        }

        public static void ImportChildrenChannels<V>(IMesh<V> target, IMesh<V> source, int startIndex, int count, bool flip)
            where V : struct, IVector<V, double>
        {
            ImportChannels(target.ChildrenChannels, source.ChildrenChannels, startIndex, count, flip);
        }

        /// <summary>
        /// Copies values between equally named channels; with <paramref name="flip"/> copied 3D vectors
        /// (normals) are reversed.
        /// </summary>
        private static void ImportChannels(IChannelAccess<string> target, IChannelAccess<string> source, int startIndex, int count, bool flip)
        {
            if (target == null)
                return;

            foreach (var channel in target)
            {
                var from = source?.Channel(channel.Id);

                if (from == null)
                {
                    channel.AddDefault(count);
                    continue;
                }

                int first = channel.Count;
                channel.AddRange(from, startIndex, count);

                if (flip && channel.GetData() is IList<Vector3> vectors)
                    for (int i = first; i < vectors.Count; i++)
                        vectors[i] = -vectors[i];
            }
        }

        /// <summary>
        /// Copies children [start, start + count) of <paramref name="source"/> into <paramref name="target"/>
        /// with their channels. With <paramref name="allPoints"/> every source point is copied in order,
        /// otherwise only the points the children use. <paramref name="flip"/> reverses each child.
        /// </summary>
        public static void ImportChildren<V>(IMesh<V> target, IMesh<V> source, int startIndex, int count, bool flip, bool allPoints)
            where V : struct, IVector<V, double>
        {
            int offset = target.Points.Count;
            var map = new Dictionary<int, int>();

            if (allPoints)
            {
                for (int i = 0; i < source.Points.Count; i++)
                {
                    target.Points.Add(source.Points[i]);
                    ImportPointChannels(target, source, i, flip);
                }
            }

            for (int c = startIndex; c < startIndex + count; c++)
            {
                var indexes = new List<int>();

                foreach (int index in source.GetChildrenIndexesAt(c))
                {
                    int mapped;

                    if (allPoints)
                        mapped = offset + index;
                    else if (!map.TryGetValue(index, out mapped))
                    {
                        mapped = target.Points.Count;
                        map.Add(index, mapped);
                        target.Points.Add(source.Points[index]);
                        ImportPointChannels(target, source, index, flip);
                    }

                    indexes.Add(mapped);
                }

                if (flip)
                    indexes.Reverse();

                target.Add(indexes.ToArray());
            }

            ImportChildrenChannels(target, source, startIndex, count, flip);
        }

        /// <summary>
        /// Triangulates the polygon <paramref name="pointIndexes"/> of <paramref name="points"/> and appends
        /// the triangles, in the indexes of <paramref name="points"/>, to <paramref name="triangles"/>.
        /// </summary>
        public static void GenerateTriangles<V>(IList<V> points, IList<IndexTriangle> triangles, IList<int> pointIndexes, IDelanayTriangulation<V> triangulation)
            where V : struct, IVector<V, double>
        {
            triangulation.Clear();

            for (int i = 0; i < pointIndexes.Count; i++)
            {
                triangulation.Points.Add(points[pointIndexes[i]]);
                triangulation.BoundaryIndexes.Add(i);
                triangulation.EdgeConstraints.Add(new IndexLine(i, (i + 1) % pointIndexes.Count));
            }

            var result = new List<IndexTriangle>();
            triangulation.Triangulate(result);

            foreach (var t in result)
                triangles.Add(new IndexTriangle(pointIndexes[t.Index1], pointIndexes[t.Index2], pointIndexes[t.Index3]));
        }

        public static BoundingVolumeHierarchy<int, Vector3> CreateBVH<TI>(IList<Vector3> points, IList<TI> indexes, Predicate<BoundingVolumeHierarchy<int, Vector3>.Node> splitNodePredicate = null)
            where TI : IIndexes
        {
            var data = new List<int>(indexes.Count);
            var boxes = ChildBoxes(points, indexes, data);
            return splitNodePredicate == null ? new D3.BoundingVolumeHierarchy<int>(data, boxes) : new D3.BoundingVolumeHierarchy<int>(data, boxes, splitNodePredicate);
        }

        public static BoundingVolumeHierarchy<int, Vector2> CreateBVH<TI>(IList<Vector2> points, IList<TI> indexes)
            where TI : IIndexes
        {
            var data = new List<int>(indexes.Count);
            return new D2.BoundingVolumeHierarchy<int>(data, ChildBoxes(points, indexes, data));
        }

        /// <summary>
        /// The bounding box corners of each child, with the child indexes into <paramref name="data"/>.
        /// </summary>
        private static List<PointTuple<V>> ChildBoxes<V, TI>(IList<V> points, IList<TI> indexes, List<int> data)
            where V : struct, IVector<V, double>
            where TI : IIndexes
        {
            var boxes = new List<PointTuple<V>>(indexes.Count);

            for (int i = 0; i < indexes.Count; i++)
            {
                var min = new V();
                var max = new V();
                min.Set(double.MaxValue);
                max.Set(double.MinValue);

                foreach (int index in indexes[i])
                    for (int d = 0; d < min.Dimension; d++)
                    {
                        min[d] = System.Math.Min(min[d], points[index][d]);
                        max[d] = System.Math.Max(max[d], points[index][d]);
                    }

                data.Add(i);
                boxes.Add(new PointTuple<V>(min, max));
            }

            return boxes;
        }

        /// <summary>
        /// True when both ends of <paramref name="segment"/> match a stored pair, in either order.
        /// </summary>
        public static bool Contains<V>(IList<PointTuple<V>> segments, V point1, V point2)
            where V : struct, IVector<V, double>
        {
            foreach (var s in segments)
                if (s.Point1.Equals(point1) && s.Point2.Equals(point2) || s.Point1.Equals(point2) && s.Point2.Equals(point1))
                    return true;

            return false;
        }

        /// <summary>
        /// Twice the signed area of the polygon in the X1-X2 plane; positive when counterclockwise.
        /// </summary>
        private static double SignedArea2<V>(IList<V> points) where V : struct, IVector<V, double>
        {
            double sum = 0;

            for (int i = 0; i < points.Count; i++)
            {
                V a = points[i], b = points[(i + 1) % points.Count];
                sum += a[0] * b[1] - b[0] * a[1];
            }

            return sum;
        }

        public static bool IsClockwise<V>(IList<V> points) where V : struct, IVector<V, double>
        {
            return SignedArea2(points) < 0;
        }

        /// <summary>
        /// True when every corner of the polygon in the X1-X2 plane turns the same way.
        /// </summary>
        public static bool IsPolygonConvex<V>(IList<V> points) where V : struct, IVector<V, double>
        {
            int sign = 0;

            for (int i = 0; i < points.Count; i++)
            {
                V a = points[i], b = points[(i + 1) % points.Count], c = points[(i + 2) % points.Count];
                double cross = (b[0] - a[0]) * (c[1] - b[1]) - (b[1] - a[1]) * (c[0] - b[0]);

                if (System.Math.Abs(cross) < 1e-12)
                    continue;
                if (sign == 0)
                    sign = System.Math.Sign(cross);
                else if (sign != System.Math.Sign(cross))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the children that the "IsInside" children channel marks as inside. False, leaving the
        /// mesh unchanged, when the channel is missing or holds unknown marks.
        /// </summary>
        public static bool DoSubtract<V>(IMesh<V> mesh, double tolerance) where V : struct, IVector<V, double>
        {
            return RemoveMarked(mesh, IsInsideEnum.In);
        }

        /// <summary>
        /// Removes the children that the "IsInside" children channel marks as outside; false as for <see cref="DoSubtract"/>.
        /// </summary>
        public static bool DoIntersect<V>(IMesh<V> mesh, double tolerance) where V : struct, IVector<V, double>
        {
            return RemoveMarked(mesh, IsInsideEnum.Out);
        }

        private static bool RemoveMarked<V>(IMesh<V> mesh, IsInsideEnum mark) where V : struct, IVector<V, double>
        {
            var marks = mesh.ChildrenChannels?.Channel("IsInside")?.GetData() as IList<IsInsideEnum>;

            if (marks == null || marks.Count != mesh.ChildrenCount || marks.Contains(IsInsideEnum.Unknown))
                return false;

            for (int i = marks.Count - 1; i >= 0; i--)
                if (marks[i] == mark)
                    mesh.RemoveChild(i);

            return true;
        }

        /// <summary>
        /// Splits every pair of segments that cross within <paramref name="tolerance"/> at their crossing,
        /// so crossing cuts share a point.
        /// </summary>
        public static void SelfIntersect(this List<PointTuple<Vector3>> segments, double tolerance)
        {
            for (int i = 0; i < segments.Count; i++)
            {
                for (int j = i + 1; j < segments.Count; j++)
                {
                    PointTuple<Vector3> s1 = segments[i], s2 = segments[j];
                    Vector3 d1 = s1.Direction, d2 = s2.Direction, r = s1.Point1 - s2.Point1;
                    double a = d1.NormSquared, e = d2.NormSquared, b = d1.DotProduct(d2), c = d1.DotProduct(r), f = d2.DotProduct(r);
                    double denominator = a * e - b * b;

                    if (a == 0 || e == 0 || denominator <= 1e-12 * a * e)
                        continue;

                    double t1 = (b * f - c * e) / denominator, t2 = (a * f - b * c) / denominator;
                    double m1 = tolerance / System.Math.Sqrt(a), m2 = tolerance / System.Math.Sqrt(e);

                    if (t1 < -m1 || t1 > 1 + m1 || t2 < -m2 || t2 > 1 + m2)
                        continue;

                    Vector3 p1 = s1.Point1 + d1 * t1, p2 = s2.Point1 + d2 * t2;

                    if (p1.Distance(p2) > tolerance)
                        continue;

                    var p = (p1 + p2) / 2;

                    if (t2 > m2 && t2 < 1 - m2)
                    {
                        segments[j] = new PointTuple<Vector3>(s2.Point1, p);
                        segments.Add(new PointTuple<Vector3>(p, s2.Point2));
                    }

                    if (t1 > m1 && t1 < 1 - m1)
                    {
                        segments[i] = new PointTuple<Vector3>(s1.Point1, p);
                        segments.Add(new PointTuple<Vector3>(p, s1.Point2));
                        s1 = segments[i];
                    }
                }
            }
        }

        /// <summary>
        /// Splits child <paramref name="childIndex"/> along the cut segments: its outline and the cuts are
        /// triangulated together (constrained Delaunay) and the triangles inside the outline are added as
        /// new children, with points and channel values taken from the child. With
        /// <paramref name="removeChild"/> the child is removed. With <paramref name="keepOrientation"/> the
        /// triangles turn the same way as the child. False when nothing was split.
        /// </summary>
        public static bool SplitPolygon<V>(this IMesh<V> mesh, MeshIntersectionContext<V> context, int childIndex, IList<PointTuple<V>> cuts,
            bool removeChild, bool keepOrientation, double tolerance = 1e-6)
            where V : struct, IVector<V, double>
        {
            var indexes = new List<int>(mesh.GetChildrenIndexesAt(childIndex));
            int n = indexes.Count;
            var triangulation = context.Triangulation;
            triangulation.Clear();

            for (int k = 0; k < n; k++)
            {
                triangulation.Points.Add(mesh.Points[indexes[k]]);
                triangulation.BoundaryIndexes.Add(k);
                triangulation.EdgeConstraints.Add(new IndexLine(k, (k + 1) % n));
            }

            int cutCount = 0;

            foreach (var cut in cuts)
            {
                int a = AddTriangulationPoint(triangulation.Points, cut.Point1, tolerance), b = AddTriangulationPoint(triangulation.Points, cut.Point2, tolerance);

                if (a != b && triangulation.EdgeConstraints.Add(new IndexLine(a, b)))
                    cutCount++;
            }

            if (n < 3 || cutCount == 0)
                return false;

            var outline = new List<V>(triangulation.Points.GetRange(0, n));
            var normal = AreaVector(outline);
            int omit = ProjectionAxis(normal);
            var outline2D = outline.ConvertAll(p => Project(p, omit));
            var triangles = new List<IndexTriangle>();
            triangulation.Triangulate(triangles, tolerance);

            var pointMap = new int[triangulation.Points.Count];

            for (int k = 0; k < pointMap.Length; k++)
                pointMap[k] = k < n ? indexes[k] : -1;

            int added = 0;

            foreach (var t in triangles)
            {
                V p1 = triangulation.Points[t.Index1], p2 = triangulation.Points[t.Index2], p3 = triangulation.Points[t.Index3];
                var center = new Vector2((Project(p1, omit).X1 + Project(p2, omit).X1 + Project(p3, omit).X1) / 3, (Project(p1, omit).X2 + Project(p2, omit).X2 + Project(p3, omit).X2) / 3);

                if (!PolygonContains(outline2D, center))
                    continue;

                var corners = new[] { t.Index1, t.Index2, t.Index3 };

                if (keepOrientation && Dot(AreaVector(new List<V> { p1, p2, p3 }), normal) < 0)
                    Array.Reverse(corners);

                for (int k = 0; k < 3; k++)
                {
                    int c = corners[k];

                    if (pointMap[c] < 0)
                    {
                        pointMap[c] = mesh.Points.Count;
                        mesh.Points.Add(triangulation.Points[c]);
                        ImportPointChannels(mesh, mesh, indexes[0], false);
                    }

                    corners[k] = pointMap[c];
                }

                mesh.Add(corners);
                ImportChildrenChannels(mesh, mesh, childIndex, 1, false);
                added++;
            }

            if (added == 0)
                return false;

            if (removeChild)
                mesh.RemoveChild(childIndex);

            return true;
        }

        /// <summary>
        /// Splits child <paramref name="childIndex"/> along the closed outline <paramref name="polygon"/>.
        /// </summary>
        public static bool SplitPolygon2<V>(this IMesh<V> mesh, MeshIntersectionContext<V> context, int childIndex, IList<V> polygon,
            bool removeChild, bool keepOrientation, double tolerance = 1e-6)
            where V : struct, IVector<V, double>
        {
            var cuts = new List<PointTuple<V>>();

            for (int k = 0; k < polygon.Count; k++)
                cuts.Add(new PointTuple<V>(polygon[k], polygon[(k + 1) % polygon.Count]));

            return SplitPolygon(mesh, context, childIndex, cuts, removeChild, keepOrientation, tolerance);
        }

        private static int AddTriangulationPoint<V>(List<V> points, V point, double tolerance) where V : struct, IVector<V, double>
        {
            for (int k = 0; k < points.Count; k++)
                if (points[k].DistanceSquared(point) <= tolerance * tolerance)
                    return k;

            points.Add(point);
            return points.Count - 1;
        }

        /// <summary>
        /// The area vector of a polygon (Newell's method): its normal scaled by twice its area. A 2D polygon
        /// gives (0, 0, signed area × 2).
        /// </summary>
        private static Vector3 AreaVector<V>(IList<V> points) where V : struct, IVector<V, double>
        {
            var sum = Vector3.Zero;

            for (int i = 0; i < points.Count; i++)
            {
                V a = points[i], b = points[(i + 1) % points.Count];
                double az = a.Dimension > 2 ? a[2] : 0, bz = b.Dimension > 2 ? b[2] : 0;
                sum += new Vector3((a[1] - b[1]) * (az + bz), (az - bz) * (a[0] + b[0]), (a[0] - b[0]) * (a[1] + b[1]));
            }

            return sum;
        }

        private static double Dot(Vector3 a, Vector3 b) { return a.DotProduct(b); }

        private static int ProjectionAxis(Vector3 normal)
        {
            return normal.IsZero ? 2 : normal.AbsMaxComponentIndex;
        }

        private static Vector2 Project<V>(V point, int omit) where V : struct, IVector<V, double>
        {
            return omit == 0 ? new Vector2(point[1], point[2]) : omit == 1 ? new Vector2(point[0], point[2]) : new Vector2(point[0], point[1]);
        }

        /// <summary>
        /// Even-odd test of a point against a polygon outline.
        /// </summary>
        private static bool PolygonContains(IList<Vector2> polygon, Vector2 point)
        {
            bool inside = false;

            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Vector2 a = polygon[i], b = polygon[j];

                if ((a.X2 > point.X2) != (b.X2 > point.X2) && point.X1 < (b.X1 - a.X1) * (point.X2 - a.X2) / (b.X2 - a.X2) + a.X1)
                    inside = !inside;
            }

            return inside;
        }

        public static V Position<V>(this IParametricCurve<V> curve, bool transform, double t) where V : struct, IVector<V, double>
        {
            var result = new List<V>(1);
            curve.Positions(transform, new[] { t }, result);
            return result[0];
        }

        public static V Position<V>(this IParametricSurface<V> surface, bool transform, Vector2 uv) where V : struct, IVector<V, double>
        {
            var result = new List<V>(1);
            surface.Positions(transform, new[] { uv }, result);
            return result[0];
        }

        public static V Normal<V>(this IParametricSurface<V> surface, bool transform, Vector2 uv) where V : struct, IVector<V, double>
        {
            var result = new List<V>(1);
            surface.Normals(transform, new[] { uv }, result);
            return result[0];
        }

        public static Vector2 TextureCoordinate<V>(this IParametricSurface<V> surface, Vector2 uv) where V : struct, IVector<V, double>
        {
            var result = new List<Vector2>(1);
            surface.TextureCoordinates(new[] { uv }, result);
            return result[0];
        }

        public static bool IsBorder(GeometryWithBorderModes mode)
        {
            return mode != GeometryWithBorderModes.Interior;
        }

        public static bool IsInterior(GeometryWithBorderModes mode)
        {
            return mode != GeometryWithBorderModes.Border;
        }

        /// <summary>
        /// The axis-aligned box with the given corners.
        /// </summary>
        public static IBoundingBox<V> CreateBoundingBox<V>(V minCorner, V maxCorner) where V : struct, IVector<V, double>
        {
            var position = minCorner;
            position.Plus(maxCorner);
            position.Product(0.5);
            var halfSize = maxCorner;
            halfSize.Minus(minCorner);
            halfSize.Product(0.5);
            object box = position is Vector2 p2
                ? new D2.BoundingBox(p2, (Vector2)(object)halfSize)
                : (object)new D3.BoundingBox((Vector3)(object)position, (Vector3)(object)halfSize);
            return (IBoundingBox<V>)box;
        }
    }

    /// <summary>
    /// The border mode tests as extension methods.
    /// </summary>
    public static class GeometryWithBorderModesExtensions
    {
        public static bool IsBorder(this GeometryWithBorderModes mode) { return Helper.IsBorder(mode); }

        public static bool IsInterior(this GeometryWithBorderModes mode) { return Helper.IsInterior(mode); }
    }
}
