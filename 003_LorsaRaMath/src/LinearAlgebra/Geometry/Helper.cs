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
        public static IEnumerable<V> LineSegmentPoints<V>(IList<V> points, bool close)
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
        public static T TransformClone<T, V>(T item, ITransformation<V, double> transformation)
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
}
