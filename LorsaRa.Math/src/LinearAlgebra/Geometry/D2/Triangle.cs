/*
 * Models a 2D triangle from three corner points plus a border mode, and lets it act as a closed
 * three-edge curve or as a filled surface. It can be meshed, snapped, bounded, hashed, serialized
 * and compared. Edits to Point1–Point3 and Mode go through SetValue, and DidMeshChanged lists
 * those same property names as mesh-affecting. Hit testing is done by a separate
 * TriangleIntersectable, built by CreateIntersectable from the corners after an optional
 * transformation. ClosestPointTo, IsValidCurve and both Mesh overloads choose between curve and
 * surface behaviour from the mode and from whether the corners enclose any area.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class Triangle :
        Geometry<Vector2>,
        IParametricCurve<Vector2>,
        ISurface<Vector2>,
        IGeometryWithBorderMode,
        IArea,
        I3DExpandable,
        IGeometryWithBorderCorners<Vector2>
    {
        /// <summary>
        /// Holds a snapshot of three already-transformed corners for hit tests, so it does not
        /// follow later edits to the Triangle it came from.
        /// </summary>
        public class TriangleIntersectable :
            IIntersectable<Vector2>,
            ILineIntersectable<Vector2>,
            IPointIntersectable<Vector2>
        {
            #region Members

            private TriangleMeshIntersectable.TriangleData _triangle;

            #endregion

            #region Constructor(s)

            public TriangleIntersectable(Vector2 point1, Vector2 point2, Vector2 point3)
            {
                _triangle = new TriangleMeshIntersectable.TriangleData(point1, point2, point3);
            }

            #endregion

            #region IIntersectable Members

            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer,
                Vector2 lineStart, Vector2 lineDirection, LineTypes lineType,
                double tolerance)
            {
                // Marks where this call's hits begin, so the de-duplication below touches only
                // entries added here and leaves the caller's earlier buffer contents alone.
                int startIndex = buffer.Count;

                // One output variable is reused for all three edge tests; it is only read right
                // after a successful test has written it.
                Vector2 intersectionPoint = Vector2.Zero;
                // Each edge is tested as a segment that starts at one corner and points to the
                // next (1→2, 2→3, 3→1), so the three tests together cover the whole closed border.
                Vector2 direction = _triangle.Point2 - _triangle.Point1;
                if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType,
                    _triangle.Point1, direction, LineTypes.Segment, tolerance, ref intersectionPoint))
                {
                    // The stored direction is the edge's perpendicular, computed with the line
                    // direction as argument and then normalized.
                    buffer.Add(new PointIntersection<Vector2>(intersectionPoint,
                        direction.GetPerpendicular(lineDirection).Normalized));
                }

                direction = _triangle.Point3 - _triangle.Point2;
                if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType,
                    _triangle.Point2, direction, LineTypes.Segment, tolerance,
                    ref intersectionPoint))
                {
                    buffer.Add(new PointIntersection<Vector2>(intersectionPoint,
                        direction.GetPerpendicular(lineDirection).Normalized));
                }

                direction = _triangle.Point1 - _triangle.Point3;
                if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType,
                    _triangle.Point3, direction, LineTypes.Segment, tolerance,
                    ref intersectionPoint))
                {
                    buffer.Add(new PointIntersection<Vector2>(intersectionPoint,
                        direction.GetPerpendicular(lineDirection).Normalized));
                }

                // Fewer than two new hits cannot contain a duplicate, so the pass below is
                // skipped.
                if (buffer.Count <= startIndex + 1)
                    return;

                // Remove intersections in same point to avoid artefacts at triangle corners
                // This removes artefacts for vertex meeting our of triangle
                // But it would also remove intersections in small triangles on same point...
                for (int i = buffer.Count - 1; i >= startIndex; --i)
                {
                    // Walks backward and drops a hit if it matches, within tolerance, any hit
                    // added earlier in this call. For example, a line through corner Point2 hits
                    // edge 1→2 at its end and edge 2→3 at its start, and only the first of these
                    // two hits is kept.
                    Vector2 point = buffer[i].Point;
                    if (buffer.Contains(point, startIndex, i - startIndex, tolerance))
                        buffer.RemoveAt(i);
                }
            }

            /// <summary>
            /// Returns true at the first edge the line meets; only the three border segments are
            /// tested.
            /// </summary>
            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType,
                double tolerance)
            {
                Vector2 intParam = Vector2.Zero;
                if (Line.LinesIntersects(lineStart, lineDirection, lineType, _triangle.Point1,
                    _triangle.Point2 - _triangle.Point1, LineTypes.Segment, tolerance))
                    return true;
                if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, _triangle.Point2,
                    _triangle.Point3 - _triangle.Point2, LineTypes.Segment,
                    tolerance, ref intParam))
                    return true;
                if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, _triangle.Point3,
                    _triangle.Point1 - _triangle.Point3, LineTypes.Segment,
                    tolerance, ref intParam))
                    return true;

                return false;
            }

            /// <summary>
            /// The point test is delegated to the triangle data built in the constructor.
            /// </summary>
            public bool Intersects(Vector2 point, double tolerance)
            {
                return _triangle.Intersects(point);
            }

            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return Intersects(point, tolerance);
            }

            /// <summary>
            /// True when the point lies within tolerance of any of the three edge segments; the
            /// checks stop at the first edge that matches.
            /// </summary>
            public bool CurveContains(Vector2 point, double tolerance)
            {
                return Line.Contains(_triangle.Point1, _triangle.Point2 - _triangle.Point1,
                    LineTypes.Segment, point, tolerance)
                    || Line.Contains(_triangle.Point2, _triangle.Point3 - _triangle.Point2,
                        LineTypes.Segment, point, tolerance)
                    || Line.Contains(_triangle.Point3, _triangle.Point1 - _triangle.Point3,
                        LineTypes.Segment, point, tolerance);
            }

            #endregion
        }

        /// <summary>
        /// Stores the corners in the given order without validation, so collinear or coincident
        /// points are accepted; IsValidSurface reports such cases.
        /// </summary>
        public Triangle(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            _point1 = p1;
            _point2 = p2;
            _point3 = p3;
        }

        /// <summary>
        /// Leaves all corners at their default value and Mode at its default.
        /// </summary>
        public Triangle()
        {
        }

        #region Static members

        /// <summary>
        /// Closed interval [0, 3] shared by every triangle, matching the three parameter values
        /// reported by TCount.
        /// </summary>
        private static LorsaRa.Common.Containments.IInterval<double> _tInterval = new LorsaRa.Common.Containments.Interval<double>(0d, true, 3d, true);

        #endregion Static members

        #region Private members

        private Vector2 _point1;
        private Vector2 _point2;
        private Vector2 _point3;
        private GeometryWithBorderModes _mode;

        #endregion

        #region Public members

        public override bool IsTransformable => true;

        public Vector2 Point1
        {
            get => _point1;
            // SetValue receives whether the value really changed; the property name is also listed
            // in DidMeshChanged, so a changed corner marks the mesh as stale.
            set => SetValue(nameof(Point1), value != _point1, value, ref _point1);
        }

        public Vector2 Point2
        {
            get => _point2;
            set => SetValue(nameof(Point2), value != _point2, value, ref _point2);
        }

        public Vector2 Point3
        {
            get => _point3;
            set => SetValue(nameof(Point3), value != _point3, value, ref _point3);
        }

        public IList<ILineSegment<Vector2>> Segments
        {
            get
            {
                // Repeating Point1 at the end closes the loop, so four points give the three
                // segments 1→2, 2→3 and 3→1; a new list is built on each call.
                return Line.Segments(new[] { Point1, Point2, Point3, Point1 });
            }
        }

        #endregion

        #region IParametricCurve<Vector2> Members

        bool IParametricCurve<Vector2>.IsClosed => true;

        LorsaRa.Common.Containments.IInterval<double> IParametricCurve<Vector2>.TInterval => _tInterval;

        /// <summary>
        /// Nearest point on the border only, even when the query point lies inside; the public
        /// ClosestPointTo below handles inside points first.
        /// </summary>
        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
        {
            return PolylineBase<Vector2>.ClosestPointTo(Segments, point);
        }

        /// <summary>
        /// Maps t to a corner by exact comparison: 0 gives Point1, 1 gives Point2, and any other
        /// value (for example 0.5 or 2) gives Point3. Results are appended to the given list.
        /// </summary>
        void IParametricCurve<Vector2>.Positions(bool transform, double[] ts, IList<Vector2> positions)
        {
            for (int i = 0; i < ts.Length; ++i)
            {
                double t = ts[i];
                if (t == 0d)
                {
                    positions.Add(Point1);
                }
                else if (t == 1d)
                {
                    positions.Add(Point2);
                }
                else
                {
                    positions.Add(Point3);
                }
            }
        }

        /// <summary>
        /// Uses the same t mapping as Positions and appends unnormalized edge vectors: t = 0 gives
        /// the edge 1→2, t = 1 gives 2→3, and anything else gives 3→1.
        /// </summary>
        void IParametricCurve<Vector2>.Tangents(bool transform, double[] ts, IList<Vector2> tangents)
        {
            for (int i = 0; i < ts.Length; ++i)
            {
                double t = ts[i];
                if (t == 0d)
                {
                    tangents.Add(Point2 - Point1);
                }
                else if (t == 1d)
                {
                    tangents.Add(Point3 - Point2);
                }
                else
                {
                    tangents.Add(Point1 - Point3);
                }
            }
        }

        /// <summary>
        /// Always three, whatever the step or forceSplit.
        /// </summary>
        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit) => 3;

        #endregion

        public Vector2 ClosestPointTo(Vector2 point)
        {
            // Uses the untransformed corners and zero tolerance; a point inside the surface is its
            // own closest point, otherwise the nearest border point is returned.
            if (this.CreateIntersectable(null).SurfaceContains(point, 0d))
                return point;
            else
                return ((ICurve<Vector2>)this).ClosestPointTo(point);
        }

        #region ISurface<Vector2> Members

        public bool IsValid => IsValidCurve || IsValidSurface;

        /// <summary>
        /// Requires that the corners are not all the zero vector and that Geometry.Helper.IsBorder
        /// accepts the current Mode.
        /// </summary>
        public bool IsValidCurve => !BorderCorners.VectorEqual(0d)
            && Geometry.Helper.IsBorder(Mode);

        /// <summary>
        /// Only checks that the corners are not collinear within 1e-12, so a valid surface does not
        /// depend on Mode.
        /// </summary>
        public bool IsValidSurface => TriangleHasArea(Point1, Point2, Point3);

        public bool HasArea => IsValid;

        /// <summary>
        /// Shoelace formula with an absolute value, so the result ignores winding. For (0,0),
        /// (4,0), (0,3) the three terms are 0, −12 and 0; the absolute value is 12, and half of
        /// that is 6.
        /// </summary>
        public double Area => TriangleArea(_point1, _point2, _point3);

        public void Flip()
        {
        }

        #endregion

        #region IGeometry Members

        public override int Dimension => 2;
        public override string Name => Resources.Triangle;

        #endregion

        #region IGeometryWithMode Members

        public GeometryWithBorderModes Mode
        {
            get => _mode;
            set => SetValue(nameof(Mode), value != _mode, value, ref _mode);
        }

        #endregion

        #region IGeometryWithBorder<Vector2> Members

        /// <summary>
        /// A fresh array on each call, so callers may change it without affecting the triangle.
        /// </summary>
        public Vector2[] BorderCorners => new[] { Point1, Point2, Point3 };

        #endregion

        #region IMeshable<Vector2, ICurveMeshParameters<Vector2>> Members

        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            // The fallback runs only when the triangle is a valid curve and the curve mesher
            // returns false. It writes the closed index loop 0,1,2,0, which refers to the three
            // points just appended only if the mesh started with no points.
            if (IsValidCurve && !parameters.CurveMesher.Mesh(this, mesh, parameters))
            {
                AddPoints(mesh.Points);
                mesh.Add(0, 1, 2, 0);
            }
        }

        #endregion

        #region IMeshable<Vector2, ISurfaceMeshParameters<Vector2>> Members

        /// <summary>
        /// First offers the work to the surface mesher (surface target with area) or the curve
        /// mesher (valid curve). If neither reports success, it builds one triangle itself or falls
        /// back to the curve overload, which tries the curve mesher again before drawing its own
        /// loop.
        /// </summary>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            bool isSolveved = false;

            if (mesh is ISurface<Vector2>)
            {
                if (IsValidSurface)
                    isSolveved = parameters.SurfaceMesher.Mesh(this, mesh, parameters);
            }
            else if (IsValidCurve)
            {
                isSolveved = parameters.CurveMesher.Mesh(this, mesh, parameters);
            }

            if (isSolveved)
            {
                return;
            }

            if (mesh is ISurface<Vector2>
                && IsValidSurface)
            {
                ChannelSetDeclaration<Vector2> channelSetDeclaration;
                // A PolylineMesh target is checked against the curve channel set; other surface
                // targets are checked against the surface channel set.
                if (mesh is PolylineMesh)
                    channelSetDeclaration = parameters.RequiredCurveChannels;
                else
                    channelSetDeclaration = parameters.RequiredSurfaceChannels;

                AddPoints(mesh.Points);

                // Texture coordinates are generated from the corners relative to the triangle's
                // bounding box, and only when the chosen channel set asks for them.
                if (channelSetDeclaration.Contains("TextureCoordinates"))
                    Helper.GenerateTextureCoordinates(mesh,
                        BorderCorners, BoundingBox.MinCorner, BoundingBox.MaxCorner);

                // As with the curve fallback, the indices 0,1,2 match the points added above only
                // when the target mesh was empty.
                mesh.Add(0, 1, 2);
            }
            else
                Mesh(mesh, (ICurveMeshParameters<Vector2>)parameters);
        }

        #endregion

        #region IExpandable Members

        /// <summary>
        /// Lifts the untransformed corners to z = 0 and carries Mode over.
        /// </summary>
        public D3.IGeometry CreateNonTransformed3DEquivalent()
        {
            return new D3.Triangle(
                new Vector3(Point1, 0d),
                new Vector3(Point2, 0d),
                new Vector3(Point3, 0d))
            { Mode = Mode };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Corners are compared pairwise in the same order, so the same triangle listed from a
        /// different starting corner is not equal. Squared distances avoid square roots: with a
        /// tolerance of 0.01 the limit is 0.0001, and a corner 0.005 away (0.000025) passes.
        /// </summary>
        public override bool Equals(IGeometry other, Tolerances tolerances)
        {
            Triangle otherTriangle = other as Triangle;
            if (otherTriangle == null)
                return false;

            double distanceTolerance = tolerances.DistanceTolerance;
            double distanceToleranceSquared = distanceTolerance * distanceTolerance;

            return otherTriangle._mode == _mode
                && _point1.DistanceSquared(otherTriangle.Point1) <= distanceToleranceSquared
                && _point2.DistanceSquared(otherTriangle.Point2) <= distanceToleranceSquared
                && _point3.DistanceSquared(otherTriangle.Point3) <= distanceToleranceSquared;
        }

        #region ToString

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region Static methods

        public static bool IsClockwise(Vector2 p1, Vector2 p2, Vector2 p3)
        {

            // Z component of (p2 − p1) × (p3 − p1). For (0,0), (1,0), (0,1) it is 1, giving false;
            // swapping p2 and p3 gives −1, giving true. Results within ±1e-12, meaning nearly
            // collinear corners, also give false.
            double orientation = (p2.X1 - p1.X1) * (p3.X2 - p1.X2) - (p3.X1 - p1.X1) * (p2.X2 - p1.X2);
            if (orientation > 1e-12)
                return false; // is counter clockwise
            else if (orientation < -1e-12)
                return true; // is clockwise
            else
                return false;
        }

        /// <summary>
        /// Same orientation test as the overload above, with the points passed by reference.
        /// </summary>
        public static bool IsClockwise(ref Vector2 p1, ref Vector2 p2, ref Vector2 p3)
        {

            double orientation = (p2.X1 - p1.X1) * (p3.X2 - p1.X2) - (p3.X1 - p1.X1) * (p2.X2 - p1.X2);
            if (orientation > 1e-12)
                return false; // is counter clockwise
            else if (orientation < -1e-12)
                return true; // is clockwise
            else
                return false;
        }

        public static bool TriangleHasArea(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // The same cross product is twice the signed area, so the 1e-12 threshold treats
            // triangles with an area below 5e-13 as having no area.
            double twiceArea = (p2.X1 - p1.X1) * (p3.X2 - p1.X2) - (p3.X1 - p1.X1) * (p2.X2 - p1.X2);
            return twiceArea >= 1e-12
                || twiceArea <= -1e-12;
        }

        public static double TriangleArea(Vector2 point1, Vector2 point2, Vector2 point3)
        {
            return 0.5d * System.Math.Abs(
                  (point2.X1 * point1.X2 - point1.X1 * point2.X2)
                + (point3.X1 * point2.X2 - point2.X1 * point3.X2)
                + (point1.X1 * point3.X2 - point3.X1 * point1.X2));
        }
        #endregion

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Writes the four fields under their property names; Activator.CreateObject reads them
        /// back by the same names.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            data.AddValueType(_point1, nameof(Point1));
            data.AddValueType(_point2, nameof(Point2));
            data.AddValueType(_point3, nameof(Point3));

            data.AddValueType(_mode, nameof(Mode));
        }

        #endregion

        #region Geometry<Vector2> Members

        public override void AddSnapData(SnapData<Vector2> snapData)
        {
            Vector2[] borderCorners = BorderCorners;
            snapData.Corners.AddRange(borderCorners);
            // The snap center is the geometric center of the three corners; the three edges follow
            // the closed border order.
            snapData.Center = borderCorners.GeometricCenter();

            snapData.Edges.Add(new PointTuple<Vector2>(Point1, Point2));
            snapData.Edges.Add(new PointTuple<Vector2>(Point2, Point3));
            snapData.Edges.Add(new PointTuple<Vector2>(Point3, Point1));
        }

        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner,
            ITransformation<Vector2, double> transformation)
        {
            // The bounding box grows by the corners, passed with the given transformation.
            BorderCorners.Grow(ref minCorner, ref maxCorner, transformation);
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            // Bytes are appended in a fixed order (Point1, Point2, Point3, then Mode as a single
            // byte), so reordered corners give a different hash.
            hash.ValueHashCodes.AddRange(_point1.GetBytes());
            hash.ValueHashCodes.AddRange(_point2.GetBytes());
            hash.ValueHashCodes.AddRange(_point3.GetBytes());
            hash.ValueHashCodes.Add((byte)_mode);
        }

        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            // The corners are copied into a new array, so transforming it in place leaves the
            // triangle itself unchanged.
            Vector2[] points = new Vector2[] { Point1, Point2, Point3 };

            if (transformation != null)
                transformation.TransformPoints(points);

            return new TriangleIntersectable(points[0], points[1], points[2]);
        }

        #region IDeserializations

        /// <summary>
        /// CanFillProperties is false, so the whole object is built in CreateObject from the
        /// serialized values.
        /// </summary>
        public new class Activator : Geometry<Vector2>.Activator
        {
            public Activator()
            {
            }

            public override bool CanFillProperties => false;

            public override object CreateObject(IDeserializationData data)
            {
                Vector2 p1 = (Vector2)data.GetPropertyValue(nameof(Point1));
                Vector2 p2 = (Vector2)data.GetPropertyValue(nameof(Point2));
                Vector2 p3 = (Vector2)data.GetPropertyValue(nameof(Point3));
                GeometryWithBorderModes mode = (GeometryWithBorderModes)data.GetPropertyValue(nameof(Mode));

                // Assigning _mode directly bypasses the Mode setter, so no change notification is
                // raised during construction.
                return new Triangle(p1, p2, p3)
                {
                    _mode = mode
                };
            }
        }
        #endregion

        #endregion

        #region Invalidation methods

        protected override void DoTransform(ITransformation<Vector2, double> transformation)
        {
            // Goes through the property setters, so every corner that actually moves raises its
            // change and invalidates the mesh.
            Point1 = transformation.TransformPoint(Point1);
            Point2 = transformation.TransformPoint(Point2);
            Point3 = transformation.TransformPoint(Point3);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // Any corner or Mode change alters the generated mesh, on top of whatever the base
            // class already counts.
            return base.DidMeshChanged(propertyName)
                || propertyName == nameof(Point1)
                || propertyName == nameof(Point2)
                || propertyName == nameof(Point3)
                || propertyName == nameof(Mode);
        }

        private void AddPoints(IList<Vector2> points)
        {
            // The append order Point1, Point2, Point3 is what the hard-coded indices 0, 1, 2 in
            // both Mesh overloads rely on.
            points.Add(Point1);
            points.Add(Point2);
            points.Add(Point3);
        }

        #endregion
    }
}
