/*
 * An open 3D polyline stored as an ordered point list, with one segment between each pair of
 * neighbouring points and no closing segment. Its convex hull is found by projecting the points to
 * 2D, and equality compares point lists within the distance tolerance. CreateIntersectable copies
 * the points, transforms the copy if a transformation is given, and passes it to the nested
 * PolylineIntersectable. That class runs the line and point tests segment by segment. The nested
 * Activator rebuilds an instance from its deserialized Points.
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
    public class Polyline : PolylineBase
    {
        public Polyline(INotifyChangeList<Vector3> points)
            : base(points)
        {
        }

        public Polyline(params Vector3[] points)
            : base(points)
        {
        }

        public Polyline()
        {
        }

        public override string Name { get { return Resources.Polyline; } }

        /// <summary>
        /// The hull indices come from the 2D projection of Points. They are used directly as
        /// indices into Points, so the hull keeps the original 3D coordinates in hull order and is
        /// returned as an open Polyline.
        /// </summary>
        public override PolylineBase ConvexHull()
        {
            NotifyChangeList<Vector3> cp = new NotifyChangeList<Vector3>();
            foreach(int index in PolylineBase.ConvexHullIndices(Points))
            {
                cp.Add(Points[index]);
            }
            return new Polyline(cp);
        }

        /// <summary>
        /// Returns false for anything that is not a Polyline, including derived geometry of another
        /// type. Only DistanceTolerance takes part in the comparison.
        /// </summary>
        public override bool Equals(LinearAlgebra.Geometry.IGeometry other, Tolerances tolerances)
        {
            Polyline b = other as Polyline;
            if (b == null)
                return false;
            return LinearAlgebra.Helper.ListEquals(Points, b.Points, tolerances.DistanceTolerance);
        }

        /// <summary>
        /// Each 3D point is mapped through its X12 member. No transformation is applied, so the 2D
        /// polyline has the same number of points in the same order.
        /// </summary>
        public override IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            Vector2[] points2d = new Vector2[Points.Count];
            for(int i = 0; i < Points.Count; i++)
            {
                points2d[i] = Points[i].X12;
            }

            return new LinearAlgebra.Geometry.D2.Polyline(points2d);
        }

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            // ToArray makes a new array, so transforming it in place leaves this geometry's own
            // point list unchanged.
            Vector3[] data = Points.ToArray();
            if (transformation != null)
                transformation.TransformPoints(data);

            return new PolylineIntersectable(data);
        }

        /// <summary>
        /// Fixed to false and sealed, so no subclass of Polyline can switch auto-closing on.
        /// </summary>
        protected sealed override bool AutoCloseInternal { get { return false; } }

        /// <summary>
        /// Supports construction only: CanFillProperties is false and FillProperties throws, so all
        /// state must come from CreateObject.
        /// </summary>
        public class Activator : Geometry<Vector3>.Activator
        {
            public override bool CanFillProperties { get { return false; } }

            public override object CreateObject(IDeserializationData data)
            {
                // The direct cast throws if the stored Points value is not an
                // INotifyChangeList<Vector3>.
                var points = (INotifyChangeList<Vector3>)data.GetPropertyValue(nameof(Points));
                return new Polyline(points);
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Keeps the array it is given without copying it, so later changes to that array affect
        /// the results. Segment i runs from _points[i] to _points[i + 1].
        /// </summary>
        public class PolylineIntersectable : IIntersectable<Vector3>, ILineIntersectable<Vector3>, IPointIntersectable<Vector3>
        {
            private Vector3[] _points;

            public PolylineIntersectable(Vector3[] points)
            {
                this._points = points;
            }

            /// <summary>
            /// Appends hits to buffer and never clears it. A polyline with fewer than two points
            /// has no segment and adds nothing.
            /// </summary>
            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                if (_points.Length < 2)
                    return;

                // Marks where this call's hits begin, so the duplicate filter below never removes
                // entries that were already in the buffer.
                int startcount = buffer.Count;
                int length1 = _points.Length;

                Vector3 intersectionPoint = Vector3.Zero;
                for (int i = 0; i < length1 - 1; i++)
                {
                    Vector3 a1 = _points[i + 0];
                    Vector3 a2 = _points[i + 1];
                    // Each segment is passed as its start point plus the direction a2 - a1 with
                    // LineTypes.Segment, which limits the hit to the part between a1 and a2.
                    if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, a1, a2 - a1, LineTypes.Segment, tolerance, ref intersectionPoint))
                    {
                        buffer.Add(new PointIntersection<Vector3>(intersectionPoint));
                    }
                }

                // Gleiche Punkte rausfiltern
                if (buffer.Count > (startcount + 1))
                {
                    // Walks backwards so RemoveAt never shifts an entry that has not yet been
                    // checked. Each hit is compared only with the new hits before it. For example,
                    // a line through the vertex shared by segments 0 and 1 gives two hits there,
                    // and the later one is removed.
                    for (int i = buffer.Count - 1; i >= startcount; i--)
                    {
                        Vector3 p = buffer[i].Point;
                        if (buffer.Contains(p, startcount, i - startcount, tolerance))
                            buffer.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Same segment loop as IntersectionPoints, but it stops at the first hit and needs no
            /// buffer.
            /// </summary>
            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                if (_points.Length < 2)
                    return false;

                int length = _points.Length;

                Vector3 intersectionPoint = Vector3.Zero;
                for (int i = 0; i < length - 1; i++)
                {
                    Vector3 a1 = _points[i + 0];
                    Vector3 a2 = _points[i + 1];
                    if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, a1, a2 - a1, LineTypes.Segment, tolerance, ref intersectionPoint))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// True when the point lies within tolerance of any segment. A single point or an empty
            /// list counts as no curve.
            /// </summary>
            public bool Intersects(Vector3 point, double tolerance)
            {
                if (_points.Length < 2) return false;
                for (int i = 0; i < _points.Length - 1; i++)
                {
                    var start = _points[i];
                    var end = _points[i + 1];
                    if (Line.Contains(start, end - start, LineTypes.Segment, point, tolerance)) return true;
                }
                return false;
            }

            /// <summary>
            /// SolidContains and SurfaceContains always return false for this curve. Only
            /// CurveContains does a real test.
            /// </summary>
            public bool SolidContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool CurveContains(Vector3 point, double tolerance)
            {
                return this.Intersects(point, tolerance);
            }
        }
    }
}
