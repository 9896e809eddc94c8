using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Base class for a poliline with any number of points.
    /// </summary>
    public abstract class PolylineBase<V> : Geometry<V>, IParametricCurve<V>, IMeshable<ICurveMeshParameters<V>, V>, IGeometryWithBorderCorners<V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Property for points of the polyline.
        /// </summary>
        public static readonly IProperty PointsProperty;

        private INotifyChangedList<V> _points;

        static PolylineBase()
        {
            // Built once per closed generic type, because static constructors run for each V.
            PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineBase<V>>("Points", false, true, new ResourceValue<string>("Points"));
        }

        /// <summary>
        /// Creates an instance of a <see cref="PolylineBase{V}"/>.
        /// </summary>
        /// <param name="points">Points that make up its shape.</param>
        public PolylineBase(INotifyChangeList<V> points)
        {
            ValidationHelper.ValidateNonNullArgument(points, "Points");
            _points = points;
            RegisterSubChanged(true, _points, "Points");
        }

        /// <summary>
        /// Creates an instance of a <see cref="PolylineBase{V}"/>.
        /// </summary>
        /// <param name="points">Points of the polyline.</param>
        public PolylineBase(params V[] points)
        {
            List<V> p = new List<V>(points.Length);
            p.AddRange(points);
            _points = new NotifyChangeList<V>(p);
            RegisterSubChanged(true, _points, "Points");
        }

        /// <summary>
        /// Creates an empty instance of a <see cref="PolylineBase{V}"/>.
        /// </summary>
        public PolylineBase()
        {
            _points = new NotifyChangeList<V>();
            RegisterSubChanged(true, _points, "Points");
        }

        /// <inheritdoc />
        public override bool IsTransformable
        {
            get
            {
                return !Points.IsReadOnly;
            }
        }

        /// <summary>
        /// Determines whether the polyline closes automatically.
        /// </summary>
        protected abstract bool AutoCloseInternal { get; }

        /// <summary>
        /// Points of the polyline.
        /// </summary>
        public INotifyChangedList<V> Points
        {
            get
            {
                return _points;
            }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Points");
                // Change notification is raised only when a different list instance is assigned,
                // not when the same list is set again.
                SetValue("Points", value != _points, value, ref _points, true);
            }
        }

        /// <summary>
        /// All point segments.
        /// </summary>
        public IEnumerable<V> SegmentPoints
        {
            get
            {
                return Helper.LineSegmentPoints(Points, AutoCloseInternal);
            }
        }

        /// <summary>
        /// Tuples of points that make the segment.
        /// </summary>
        public PointTuple<V>[] TupleSegments
        {
            get
            {
                return CreateTupleSegments(Points, AutoCloseInternal);
            }
        }

        /// <summary>
        /// Length of the polyline.
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0;
                foreach (PointTuple<V> t in TupleSegments)
                {
                    length += t.Length;
                }
                return length;
            }
        }

        /// <summary>
        /// Gets the dimension of points of this geometry.
        /// </summary>
        public override int Dimension
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Returns true if the polyline first point is for the same point is as the last point.
        /// </summary>
        public bool FirstPointIsSameAsLastOne
        {
            get
            {
                // With fewer than two points there is no distinct last point, so the polyline is
                // treated as open.
                if (Points.Count > 1)
                {
                    return Points[0].Equals(Points[Points.Count - 1]);
                }
                return false;
            }
        }

        /// <summary>
        /// Determines whether the polyline is closed.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return AutoCloseInternal || FirstPointIsSameAsLastOne;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return base.AvailableProperties.Concat(new IProperty[] { PointsProperty });
            }
        }

        IInterval<double> IParametricCurve<V>.TInterval
        {
            get
            {
                // An empty polyline gets the degenerate interval [0,0].
                if(Points.Count == 0)
                {
                    return new DoubleInterval(0, true, 0, true);
                }
                else if(IsClosed)
                {
                    // A closed polyline has one extra segment back to the start, so t runs over
                    // [0, Count) with the end open; with 4 points it is [0,4).
                    return new DoubleInterval(0, true, Points.Count, false);
                }
                // An open polyline runs over [0, Count-1]; with 4 points it is [0,3].
                return new DoubleInterval(0, true, Points.Count - 1, true);
            }
        }

        void IParametricCurve<V>.Positions(bool transform, double[] ts, IList<V> positions)
        {
            foreach(double t in ts)
            {
                // t is truncated to a vertex index, so positions snap to vertices and are not
                // interpolated along segments.
                positions.Add(Points[(int)t]);
            }
        }

        void IParametricCurve<V>.Tangents(bool transform, double[] ts, IList<V> tangents)
        {
            foreach (double t in ts)
            {
                int i = (int)t;

                // For any vertex except the last, the tangent is the vector to the next vertex.
                if (i < Points.Count - 1)
                {
                    V p2 = Points[i + 1];
                    p2.Minus(Points[i]);
                    tangents.Add(p2);
                }
                else if (!FirstPointIsSameAsLastOne && (AutoCloseInternal || i == 0))
                {
                    V p1 = Points[0];
                    p1.Minus(Points[i]);
                    tangents.Add(p1);
                }
                else
                {
                    // When the last point repeats the first, the closing segment has zero length,
                    // so the previous segment's direction is used instead.
                    V p1 = Points[i];
                    p1.Minus(Points[i - 1]);
                    tangents.Add(p1);
                }
            }
        }

        int IParametricCurve<V>.TCount(double step, bool forceSplit)
        {
            return _points.Count;
        }

        /// <summary>
        /// True if geometrically line is valid.
        /// </summary>
        public virtual bool IsValidCurve
        {
            get
            {
                return (Points.Count >= 2) && !(LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(Points, 0));
            }
        }

        V ICurve<V>.ClosestPointTo(V point)
        {
            if(Points.Count == 0)
                throw new InvalidOperationException("There are no points in polyline base.");
            if (Points.Count == 1)
                return Points[0];

            // The first segment seeds the search so res always holds a real candidate before the
            // loop.
            V v2 = Points[1];
            v2.Minus(Points[0]);
            V res = Helper.LineClosestPoint(point, Points[0], v2, LineTypes.Segment);
            for (int i = 1; i < Points.Count - 1; i++)
            {
                v2 = Points[i + 1];
                v2.Minus(Points[i]);
                V p2 = Helper.LineClosestPoint(point, Points[i], v2, LineTypes.Segment);
                // Strict less-than keeps the earlier segment when two are equally close.
                if (p2.DistanceSquared(point) < res.DistanceSquared(point))
                {
                    res = p2;
                }
            }
            // The closing segment is checked only for closed polylines; when the last point
            // repeats the first it is zero length and is harmless.
            if (IsClosed)
            {
                v2 = Points[0];
                v2.Minus(Points[Points.Count - 1]);
                V p2 = Helper.LineClosestPoint(point, Points[Points.Count - 1], v2, LineTypes.Segment);
                if (p2.DistanceSquared(point) < res.DistanceSquared(point))
                {
                    res = p2;
                }
            }
            return res;
        }

        /// <inheritdoc />
        public void Mesh(IMesh<V> mesh, ICurveMeshParameters<V> parameters)
        {
            parameters.CurveMesher.Mesh(this, mesh, parameters);
        }

        /// <summary>
        /// Border points of the geometry.
        /// </summary>
        public V[] BorderCorners
        {
            get
            {
                return Points.ToArray();
            }
        }

        /// <inheritdoc />
        public override void Serialize(ISerializationData data)
        {
            data.AddArray(_points, "Points");
        }

        /// <inheritdoc />
        public override void AddSnapData(SnapData<V> snapData)
        {
            snapData.Corners.AddRange(Points);
            // Only consecutive edges are added; the closing edge of a closed polyline is not added
            // as snap data.
            for (int i = 0; i < Points.Count - 1; i++)
            {
                snapData.Edges.Add(new PointTuple<V>(Points[i], Points[i + 1]));
            }
        }

        /// <inheritdoc />
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i].AddBytes(hash.ValueHashCodes);
            }
        }

        /// <summary>
        /// Remove edges that are colinear. Edges that connect them are not modified.
        /// </summary>
        public void RemoveColinearEdges()
        {
            // The value is one hundredth of a degree expressed in radians, used as the colinearity
            // tolerance.
            double t = 0.00017453292519943296;

            V[] cos = new V[3];
            for (int i = 2; i < Points.Count; i++)
            {
                cos[0] = Points[i - 2];
                cos[1] = Points[i - 1];
                cos[2] = Points[i];
                if (LorsaRa.Math.LinearAlgebra.Helper.AreColinearPoints(cos, t))
                {
                    // Removing the middle point shifts the list, so i is decremented to test the
                    // new triple ending at the same index.
                    Points.RemoveAt(i - 1);
                    i--;
                }
            }

            // Handles the wrap-around triple (last, first, second), which the loop above does not
            // cover.
            if (Points.Count > 2)
            {
                cos[0] = Points.Last();
                cos[1] = Points[0];
                cos[2] = Points[1];
                if (LorsaRa.Math.LinearAlgebra.Helper.AreColinearPoints(cos, t))
                {
                    // The last point replaces the first and is then removed from the end, which
                    // drops the old first point, the middle of that triple.
                    V p = Points.Last();
                    Points.RemoveAt(Points.Count - 1);
                    Points[0] = p;
                }
            }
        }

        /// <summary>
        /// Tests whether a polyline contains a point. 
        /// </summary>
        /// <param name="segments">Segments to check. This has to be formed of valid segments that does not have anything between them.</param>
        /// <param name="point">Point to test.</param>
        /// <param name="tolerance">Tolerance to check.  <see cref="PlatformTolerances.LinearTolerance"/> can be used.</param>
        /// <returns>True if contains.</returns>
        public static bool Contains(IList<ILineSegment<V>> segments, V point, double tolerance)
        {
            return LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(ClosestPointTo(segments, point), point, tolerance);
        }

        /// <summary>
        /// Gets closest points to line segments.
        /// </summary>
        /// <param name="segments">Segments that belong to a Polyline or a Polygone.</param>
        /// <param name="point">Point to check.</param>
        /// <returns>Closest point to polyline.</returns>
        public static V ClosestPointTo(IList<ILineSegment<V>> segments, V point)
        {
            return Helper.ClosestPointToCurves(segments, point);
        }

        /// <summary>
        /// Checks if a point is contained in a polyline.
        /// </summary>
        /// <param name="points">Polyline points.</param>
        /// <param name="autoClose">Value indicating if the polyline should close automatically.</param>
        /// <param name="point">Point to check.</param>
        /// <param name="tolerance">Tolerance of checking.</param>
        /// <returns>True if the point is on the polyline.</returns>
        public static bool CurveContains(IList<V> points, bool autoClose, V point, double tolerance)
        {
            // Fewer than two points form no segment.
            if (points.Count < 2)
                return false;

            for (int i = 0; i < points.Count - 1; i++)
            {
                V p1 = points[i];
                V p2 = points[i + 1];
                p2.Minus(p1);
                if (Helper.LineContains(point, p1, p2, LineTypes.Segment, tolerance))
                {
                    return true;
                }
            }
            if (autoClose)
            {
                // The closing segment is tested as a vector from the first point to the last; the
                // segment covers the same points either way.
                V p1 = points[0];
                V p2 = points[points.Count - 1];
                p2.Minus(p1);
                if (Helper.LineContains(point, p1, p2, LineTypes.Segment, tolerance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Give the segment index where the point exists.
        /// </summary>
        /// <param name="points">Polyline points.</param>
        /// <param name="autoClose">Value indicating if the polyline should close automatically.</param>
        /// <param name="point">Point to check.</param>
        /// <param name="tolerance">Tolerance of checking.</param>
        /// <returns>Index of the segment.</returns>
        public static int PolylineSegmentIndex(IList<V> points, bool autoClose, V point, double tolerance)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                V start = points[i];
                V toEnd = points[i + 1];
                toEnd.Minus(start);
                if (Helper.LineContains(point, start, toEnd, LineTypes.Segment, tolerance))
                {
                    return i;
                }
            }
            if (autoClose)
            {
                V start = points[0];
                V toEnd = points[points.Count - 1];
                toEnd.Minus(start);
                if (Helper.LineContains(point, start, toEnd, LineTypes.Segment, tolerance))
                {
                    // The closing segment is reported with index Count-1, one past the last open
                    // segment index.
                    return points.Count - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Creates a collection of point tuples that define the segments formed by the given points and auto close value.
        /// </summary>
        /// <param name="points">Points to close.</param>
        /// <param name="autoClose">A value indicating whether line should auto close.</param>
        /// <returns>Array of tuples.</returns>
        public static PointTuple<V>[] CreateTupleSegments(IList<V> points, bool autoClose)
        {
            // Sized Count segments when auto closing, else Count-1; an empty list with autoClose
            // false gets an empty array.
            PointTuple<V>[] pt = new PointTuple<V>[autoClose ? points.Count : System.Math.Max(points.Count - 1, 0)];
            for (int i = 0; i < points.Count - 1; i++)
            {
                pt[i] = new PointTuple<V>(points[i], points[i + 1]);
            }
            // The closing tuple is added only when there are at least two slots, so a single point
            // with autoClose gets no self segment and its one slot is left as default.
            if (autoClose && pt.Length > 1)
            {
                pt[pt.Length - 1] = new PointTuple<V>(points[points.Count - 1], points[0]);
            }
            return pt;
        }

        /// <inheritdoc />
        protected override object DoClone(object context)
        {
            PolylineBase<V> clone = base.DoClone(context) as PolylineBase<V>;
            // The points list is cloned so the copy does not share or listen to the original list.
            clone._points = LorsaRa.Common.Collections.Helper.Clone(Points) as INotifyChangeList<V>;
            // The clone subscribes to its own list so edits to it raise its own change and mesh
            // events.
            clone.RegisterSubChange(true, clone._points, "Points");
            return clone;
        }

        /// <inheritdoc />
        protected override void DoTransform(ITransformation<V, double> transformation)
        {
            transformation.TransformPoints(Points);
        }

        /// <inheritdoc />
        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);
            // Only changes in the point list invalidate cached values and the mesh; other sub
            // changes are left to the base class.
            if (sender == _points)
            {
                InvalidateCachedValues();
                OnMeshChanged();
            }
        }

        /// <inheritdoc />
        protected override bool DidMeshChanged(string propertyName)
        {
            return (base.DidMeshChanged(propertyName) || propertyName == "Points");
        }
    }
}
