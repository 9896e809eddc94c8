/*
 * Models a two-dimensional ellipse, optionally cut to an arc, that can be meshed either as a
 * parametric curve along its outline or as a parametric surface spanning its inside. The Mesh
 * methods first check IsValidCurve or IsValidSurface and then hand the ellipse to a mesher, which
 * is expected to call back into the explicit TCount, UCount, VCount, Positions and Tangents
 * members. Every sampler works in local coordinates from HalfSize and applies Transformation only
 * when asked. Closest-point queries and the nested EllipseIntersectable instead move the query
 * into the ellipse's local frame, solve there, and map the result back.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class Ellipse : Ellipse<Vector2>, ISurface<Vector2>, IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>,
        IParametricCurve<Vector2>, ICurve<Vector2>, IMeshable<ICurveMeshParameters<Vector2>, Vector2>,
        IParametricSurface<Vector2>, I3DExpandable
    {
        #region Constructors
        public Ellipse() {}

        /// <summary>
        /// The diameter is passed to the base unchanged. The width/height overload wraps its two
        /// values in a Size2, and all overloads default to the All border mode.
        /// </summary>
        public Ellipse(double diameter, GeometryWithBorderModes mode = GeometryWithBorderModes.All) : 
            base(diameter, mode) {}

        public Ellipse(Size2 size, GeometryWithBorderModes mode = GeometryWithBorderModes.All) : 
            base(size, mode) {}

        public Ellipse(double width, double height, GeometryWithBorderModes mode = GeometryWithBorderModes.All) : 
            base(new Size2(width, height), mode) {}

        public Ellipse(Size2 size, GeometryWithBorderModes mode, IInterval<double> arcInterval,
            ArcModes arcMode = ArcModes.Open) :
            base(size, mode, arcInterval, arcMode) {}
        #endregion

        #region Overrides
        public override int Dimension => 2;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the four corners of the local bounding rectangle, counterclockwise from (-w,-h).
        /// For example, half size (2,1) yields (-2,-1), (2,-1), (2,1), (-2,1). The transformation
        /// is applied to them when one is set. A new array is built on each access, so callers may
        /// modify it.
        /// </summary>
        public Vector2[] TransformedCorners
        {
            get
            {
                Size2 halfSize = HalfSize;
                Vector2[] corners = new Vector2[] { new Vector2(-halfSize.Width, -halfSize.Height),
                    new Vector2(+halfSize.Width, -halfSize.Height), new Vector2(+halfSize.Width, +halfSize.Height),
                    new Vector2(-halfSize.Width, +halfSize.Height) };
                Transformation?.TransformPoints(corners);
                return corners;
            }
        }
        #endregion

        #region Explicit IParametricCurve<Vector2>
        /// <summary>
        /// Only a full ellipse is closed. An arc has two free ends and is sampled over ArcInterval
        /// instead of the full IntervalT.
        /// </summary>
        bool IParametricCurve<Vector2>.IsClosed => !IsArc;
        IInterval<double> IParametricCurve<Vector2>.TInterval => IsArc ? ArcInterval : IntervalT;

        // There is no need to transform positions on an IMesh!!!
        void IParametricCurve<Vector2>.Positions(bool transform, double[] ts, IList<Vector2> positions)
        {
            // Remember where this call's items start, because the list may already hold points
            // from earlier curves; only the newly appended range is transformed.
            int uvIndex = positions.Count;
            foreach (double t in ts)
                positions.Add(new Vector2(
                    PositionX1(HalfSize.Width, System.Math.Cos(t)),
                    PositionX2(HalfSize.Height, System.Math.Sin(t))));
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformPoints(positions, Transformation, uvIndex,
                    positions.Count - uvIndex);
        }
        
        /// <summary>
        /// The derivative of (cos t, sin t) is (-sin t, cos t), which is why the sine feeds X1 and
        /// the cosine feeds X2 here. The appended range is mapped with TransformVectors, not
        /// TransformPoints, since tangents are directions.
        /// </summary>
        void IParametricCurve<Vector2>.Tangents(bool transform, double[] ts, IList<Vector2> tangents)
        {
            int tangentIndex = tangents.Count;
            foreach (double t in ts)
                tangents.Add(new Vector2(
                    TangentX1(HalfSize.Width, System.Math.Sin(t)),
                    TangentX2(HalfSize.Height, System.Math.Cos(t))));
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformVectors(tangents, Transformation, tangentIndex,
                    tangents.Count - tangentIndex);
        }
        
        /// <summary>
        /// The sample count comes from the circumference, ignoring forceSplit. For example, a
        /// circumference of 10 with step 3 gives ceiling(3.33) = 4, which is raised to MinMeshStep
        /// if smaller.
        /// </summary>
        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit)
        {
            int tCount = Convert.ToInt32(System.Math.Ceiling(Circumference / step));
            if (tCount < MeshParameters<Vector2>.MinMeshStep)
                tCount = MeshParameters<Vector2>.MinMeshStep;
            return tCount; // At least 1/4 of an ellipse may be meshes via mesh parameters 
        }
        #endregion

        #region Explicit ICurve<Vector2>
        /// <summary>
        /// A curve needs a circumference, a non-empty arc interval when it is an arc, and a mode
        /// that IsBorder accepts.
        /// </summary>
        public bool IsValidCurve =>
            HalfSize.HasCircumference &&
            (!IsArc || LorsaRa.Common.Containments.Helper.Length(ArcInterval) > 0d) &&
            Geometry.Helper.IsBorder(Mode);
        
        /// <summary>
        /// The query point is moved into local space, solved against the untransformed ellipse, and
        /// the answer is moved back. This keeps DoClosestPointTo free of any transformation
        /// handling.
        /// </summary>
        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
        {
            // Curve positions are transformed only... (Half size for instance is also transformed)...
            if (HasTransformation) InverseTransformation.TransformPoint(ref point);
            Vector2 closest = DoClosestPointTo(point, curveMode: false);
            if (HasTransformation) Transformation.TransformPoint(ref closest);
            return closest;
        }
        #endregion

        #region Explicit IParametricSurface<Vector2>
        bool IParametricSurface<Vector2>.UClosed => !IsArc;
        bool IParametricSurface<Vector2>.VBeginGrouped => true;
        bool IParametricSurface<Vector2>.VEndGrouped => false;

        IInterval<double> IParametricSurface<Vector2>.UInterval => IsArc ? ArcInterval : IntervalT;
        IInterval<double> IParametricSurface<Vector2>.VInterval => IntervalV;
        
        /// <summary>
        /// Same count rule as TCount, so curve and surface meshes of one ellipse get the same
        /// number of samples around the rim.
        /// </summary>
        int IParametricSurface<Vector2>.UCount(double step, bool forceSplit)
        {
            int uCount = Convert.ToInt32(System.Math.Ceiling(Circumference / step));
            if (uCount < MeshParameters<Vector2>.MinMeshStep)
                uCount = MeshParameters<Vector2>.MinMeshStep;
            return uCount; // At least 1/4 of an ellipse may be meshes via mesh parameters 
        }

        /// <summary>
        /// The radial direction normally needs only two rows. When forceSplit is set, it is divided
        /// by the longer half axis: half size (3,1) with step 0.5 gives ceiling(6) = 6 rows, and
        /// never fewer than 2.
        /// </summary>
        int IParametricSurface<Vector2>.VCount(double step, bool forceSplit)
        {
            if (forceSplit)
            {
                int vCount = Convert.ToInt32(System.Math.Ceiling(System.Math.Max(HalfSize.Width, HalfSize.Height) / step));
                if (vCount < 2) vCount = 2;
                return vCount;
            }
            return 2;
        }

        // There is no need to transform positions on an IMesh!!!
        void IParametricSurface<Vector2>.Positions(bool transform, Vector2[] uvs, IList<Vector2> positions)
        {
            // u picks the angle and v scales both half axes, so each point lies on a smaller
            // similar ellipse. As with curve positions, only the items appended by this call are
            // transformed.
            int uvIndex = positions.Count;
            foreach (Vector2 uv in uvs)
            {
                double cosU = System.Math.Cos(uv.X1);
                double sinU = System.Math.Sin(uv.X1);
                positions.Add(new Vector2(
                    PositionX1(HalfSize.Width * uv.X2, cosU),
                    PositionX2(HalfSize.Height * uv.X2, sinU)));
            }
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformPoints(positions, Transformation, uvIndex,
                    positions.Count - uvIndex);
        }

        /// <summary>
        /// Normals of this planar surface are not produced. Any mesher that asks for them receives
        /// a NotSupportedException.
        /// </summary>
        void IParametricSurface<Vector2>.Normals(bool transform, Vector2[] uvs, IList<Vector2> normals)
        {
            throw new NotSupportedException();
        }

        void IParametricSurface<Vector2>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
        {
            // Each sample is divided by the full size and shifted by 0.5, so the local rectangle
            // maps to [0,1] in X. The Y result is then negated. For example, the centre (0,0) maps
            // to (0.5, -0.5), and the top rim point (0,h) maps to (0.5, -1).
            Size2 size = HalfSize * 2d;
            foreach (Vector2 uv in uvs)
            {
                double u = uv.X1;
                double v = uv.X2;
                Vector2 point = new Vector2(
                    PositionX1(HalfSize.Width * v, System.Math.Cos(u)),
                    PositionX2(HalfSize.Height * v, System.Math.Sin(u)));
                textureCoordinates.Add(new Vector2(
                    point.X1 / size.Width + 0.5d,
                    (point.X2 / size.Height + 0.5d) * -1d));
            }
        }
        #endregion

        #region Explicit ISurface<Vector2>
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, an arc is valid as a surface only when its
        /// ArcMode is not Open and its interval has positive length. A full ellipse needs only an
        /// area.
        /// </summary>
        public bool IsValidSurface => HalfSize.HasArea && 
                                      (!IsArc || ArcMode != ArcModes.Open && 
                                       LorsaRa.Common.Containments.Helper.Length(ArcInterval) > 0d);
        
        public Vector2 ClosestPointTo(Vector2 point)
        {
            // Mode is border only? If so, we have to use the curve implementation, we need exactly (!) the same result!
            if (Mode == GeometryWithBorderModes.Border) return ((ICurve<Vector2>) this).ClosestPointTo(point);
            // Curve positions are transformed only... (Half size for instance is also transformed)...
            if (HasTransformation) InverseTransformation.TransformPoint(ref point);
            // curveMode is true here even though this is the surface path. The false value is used
            // only by the curve interface, which border-only ellipses are routed to above.
            Vector2 closest = DoClosestPointTo(point, curveMode: true);
            if (HasTransformation) Transformation.TransformPoint(ref closest);
            return closest;
        }
        #endregion

        #region Explicit IGeometry
        // Nothing to flip here since an ellipse is completely open first of all. Look at a torus to see
        //  flipping...
        public void Flip() {}
        #endregion

        #region Explicit IMeshable<ICurveMeshParameters<Vector2>, Vector2>
        /// <summary>
        /// Invalid curves, such as zero size or an empty arc, are silently skipped rather than
        /// producing degenerate geometry.
        /// </summary>
        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            if (IsValidCurve)
                parameters.CurveMesher.Mesh(this, mesh, parameters);
        }
        #endregion

        #region Explicit IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>
        /// <summary>
        /// The kind of the target mesh decides the treatment. A surface mesh gets the filled
        /// ellipse when IsValidSurface holds, and any other mesh gets the outline through the curve
        /// mesher taken from the same surface parameters.
        /// </summary>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            if (mesh is ISurface<Vector2>)
            {
                if (IsValidSurface) parameters.SurfaceMesher.Mesh(this, mesh, parameters);
            }
            else if (IsValidCurve) parameters.CurveMesher.Mesh(this, mesh, parameters);
        }
        #endregion

        #region Explicit IHaveBounds<RealVector2>
        public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner,
            ITransformation<Vector2, double> transformation)
        {
            // Without an arc, the transformed corners of the local bounding rectangle bound the
            // whole ellipse.
            if (ArcInterval == null) 
                // The transformations are included within TransformedCorners - we cannot add a new
                //  transformation...
                Helper.Grow(TransformedCorners, ref minCorner, ref maxCorner, transformation);
            else
            {
                // Positions arc - we cannot do this with corners...
                List<Vector2> positions = new List<Vector2>(7);
                // The arc is sampled at 7 evenly spaced angles, endpoints included. For example,
                // an interval from 0 to π gives dt = π/6 and ts = 0, π/6, …, π. These are
                // evaluated with the ellipse's own transformation before the extra one is applied
                // in Grow.
                int count = 7;
                double[] ts = new double[count];
                double tmin = ArcInterval.FromValue;
                double dt = LorsaRa.Common.Containments.Helper.Length(ArcInterval) / (count - 1);
                for (int i = 0; i < count; i++)
                {
                    ts [i] = tmin;
                    tmin += dt;
                }
                ((IParametricCurve<Vector2>)this).Positions(transform: true, ts, positions);
                Helper.Grow(positions, ref minCorner, ref maxCorner, transformation);
            }
        }
        #endregion

        #region Explicit IIntersectableSource<RealVector2>
        public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
        {
            // The ellipse's own transformation is combined with the caller's and reduced to a
            // matrix. The intersectable is marked as a curve whenever IsInterior does not accept
            // the mode.
            ITransformation<Vector2, double> tr = this.Transformation.AppendIfNotNull(transformation);
            return new EllipseIntersectable(HalfSize, tr.ToMatrixD2(), !Geometry.Helper.IsInterior(Mode));
        }
        #endregion

        #region Nested classes
        public class Activator : Ellipse<Vector2>.Activator
        {
            /// <summary>
            /// Only a default ellipse is created here. No values are read from data in this method.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new Ellipse();
            }
        }
        #endregion
        #region 3D Features
        public D3.IGeometry CreateNonTransformed3DEquivalent()
        {
            // The full size (twice HalfSize) and the mode are passed, and the arc settings are
            // copied. The ellipse's Transformation is not carried over, which matches the
            // non-transformed purpose.
            return new D3.Ellipse(HalfSize * 2, Mode, null, null)
                    { ArcInterval = ArcInterval, ArcMode = ArcMode };
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// Answers line and point queries against an origin-centred ellipse with half axes
        /// _halfSize. It does this by taking each query into local space through the inverse of
        /// _transformation, then mapping any hit point and normal back out.
        /// </summary>
        public class EllipseIntersectable : IIntersectable<Vector2>, ILineIntersectable<Vector2>,
            IPointIntersectable<Vector2>
        {
            /// <summary>
            /// Set when the ellipse has no interior mode. Point tests then check closeness to the
            /// outline instead of containment in the area.
            /// </summary>
            private bool _curve;
            private Size2 _halfSize;
            private MatrixD2 _transformation;
            
            public EllipseIntersectable(Size2 halfSize, MatrixD2 transformation, bool curve)
            {
                _halfSize = halfSize;
                _transformation = transformation;
                _curve = curve;
            }
            
            public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, 
                Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
            {
                // Taking the line into local space keeps the ellipse axis-aligned at the origin,
                // so the closed-form quadratic below applies.
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                // Ellipse remains at origin - we are transforming the line instead.

                // A,B are half widths;
                // (x, y) is a point of an ellipse;
                // (a, b) is start point of the line;
                // (c, d) is direction vector of the line.
                //  so, the equation of the parametric form should be:
                // x = a + c*t
                // y = b + d*t
                //  where t is composite (parametric) variable.
                double A = _halfSize.Width;
                double B = _halfSize.Height;
                double a = lineStart.X1;
                double b = lineStart.X2;
                double c = lineDirection.X1;
                double d = lineDirection.X2;
                
                double a2 = a * a;
                double d2 = d * d;
                double A2 = A * A;
                double b2 = b * b;
                double c2 = c * c;
                double B2 = B * B;
                double ac = a * c;
                double bd = b * d;
                // Substituting the line into x²/A² + y²/B² = 1 gives t0·t² + 2(A²bd + B²ac)·t +
                // (B²a² + A²b² − A²B²) = 0. Its quarter-discriminant equals A²B²·t1, so the roots
                // are (−(A²bd + B²ac) ± AB√t1)/t0.
                double t0 = A2 * d2 + B2 * c2;
                double t1 = -a2 * d2 + 2 * ac * bd - b2 * c2 + t0;

                // Solution of the quadratic equation
                if (t1 > 0)
                {
                    t1 = System.Math.Sqrt(t1);
                    // Worked case: A=2, B=1, start (-3,0), direction (1,0) gives t0 = 1 and t1 =
                    // 1, so ts = 5 and 1, hitting x = 2 and x = -2. A Segment keeps only t = 1,
                    // and a Ray keeps both.
                    double[] ts = { - (-A*B*t1 + A2*bd + B2*ac) / t0, - (A*B*t1 + A2*bd + B2*ac) / t0 };
                    foreach (double t in ts)
                    {
                        // Ray hits must lie ahead of the start, and Segment hits between start and
                        // start + direction. Other line types accept every root.
                        if (lineType == LineTypes.Ray && t < 0) continue;
                        else if (lineType == LineTypes.Segment && (t < 0 || t > 1)) continue;

                        double x = a + c * t;
                        double y = b + d * t;
                        Vector2 intersection = new Vector2(x, y);
                        Vector2 normal;
                        double focus = Ellipse<Vector2>.GetFocus(_halfSize);
                        // With zero focal distance the ellipse is a circle, and its normal is the
                        // direction from the centre.
                        if (focus == 0d) normal = new Vector2(x, y).Normalized;
                        else
                        {
                            // The foci lie at ±focus on the longer axis. The ellipse normal at a
                            // point bisects the angle between the lines to the two foci, which is
                            // why both focal vectors are combined by AngleAxis.
                            Vector2 vFocus = _halfSize.Width > _halfSize.Height ? 
                                new Vector2(focus, 0) : new Vector2(0, focus);
                            Vector2 vFocus2 = - vFocus;
                            Vector2 vDistanceFocus0 = intersection - vFocus;
                            Vector2 vDistanceFocus2 = intersection - vFocus2;
                            normal = Vector2.AngleAxis(vDistanceFocus0, vDistanceFocus2).Normalized;
                        }
                        // The point and its normal are moved back into world space together, so
                        // the normal follows the same transformation as the hit.
                        _transformation.TransformLine(ref intersection, ref normal);
                        buffer.Add(new PointIntersection<Vector2> (intersection, normal));
                    }
                }
                // Single intersection point
                else if (t1 == 0)
                {
                    // When t1 is zero the line touches the ellipse, and the double root reduces to
                    // −(A²bd + B²ac)/t0.
                    double t = - (A2 * bd + B2 * ac) / t0;
                    if (lineType == LineTypes.Ray && t < 0) return;
                    else if (lineType == LineTypes.Segment && (t < 0 || t > 1)) return;

                    double x = a + c * t;
                    double y = b + d * t;
                        Vector2 intersection = new Vector2(x, y);
                        Vector2 normal;
                        double focus = Ellipse<Vector2>.GetFocus(_halfSize);
                        if (focus == 0d) normal = new Vector2(x, y).Normalized;
                        else
                        {
                            Vector2 vFocus = _halfSize.Width > _halfSize.Height ? 
                                new Vector2(focus, 0) : new Vector2(0, focus);
                            Vector2 vFocus2 = - vFocus;
                            Vector2 vDistanceFocus0 = intersection - vFocus;
                            Vector2 vDistanceFocus2 = intersection - vFocus2;
                            normal = Vector2.AngleAxis(vDistanceFocus0, vDistanceFocus2).Normalized;
                        }
                    _transformation.TransformLine(ref intersection, ref normal);
                    buffer.Add(new PointIntersection<Vector2> (intersection, normal));
                }
                // else no intersections
            }
            
            public bool Intersects(Vector2 lineStart, Vector2 lineDirection, 
                LineTypes lineType, double tolerance)
            {
                // Same local-space quadratic as IntersectionPoints. It returns at the first root
                // that passes the line-type filter, without building points or normals.
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                // Ellipse remains at origin - we are transforming the line instead.

                // A,B are half widths;
                // (x, y) is a point are of an ellipse;
                // (a, b) is start point of the line;
                // (c, d) is direction vector of the line.
                //  so, the equation of the parametric form should be:
                // x = a + c*t
                // y = b + d*t
                //  where t is composite (parametric) variable.
                double A = _halfSize.Width;
                double B = _halfSize.Height;
                double a = lineStart.X1;
                double b = lineStart.X2;
                double c = lineDirection.X1;
                double d = lineDirection.X2;
                
                double a2 = a * a;
                double d2 = d * d;
                double A2 = A * A;
                double b2 = b * b;
                double c2 = c * c;
                double B2 = B * B;
                double ac = a * c;
                double bd = b * d;
                double t0 = A2 * d2 + B2 * c2;
                double t1 = -a2 * d2 + 2 * ac * bd - b2 * c2 + t0;
   
                // Solution of the quadratic equation
                if (t1 > 0)
                {
                    t1 = System.Math.Sqrt(t1);
                    double[] ts = { - (-A*B*t1 + A2*bd + B2*ac) / t0, - (A*B*t1 + A2*bd + B2*ac) / t0 };
                    foreach (double t in ts)
                    {
                        if (lineType == LineTypes.Ray && t < 0) continue;
                        else if (lineType == LineTypes.Segment && (t < 0 || t > 1)) continue;
                        return true;
                    }
                }
                // Single intersection point
                else if (t1 == 0)
                {
                    double t = - (A2 * bd + B2 * ac) / t0;
                    if (lineType == LineTypes.Ray && t < 0) return false;
                    else if (lineType == LineTypes.Segment && (t < 0 || t > 1)) return false;
                    return true;
                }
                // else no intersections
                return false;
            }

            /// <summary>
            /// Curve ellipses test nearness to the outline with the tolerance. Surface ellipses
            /// instead enlarge the half size by a vector built from the tolerance, then test plain
            /// containment.
            /// </summary>
            public bool Intersects(Vector2 point, double tolerance)
            {
                _transformation.Inverse.TransformPoint(ref point);
                if (_curve) return EllipseCurveContains(_halfSize, point, tolerance);
                return EllipseSurfaceContains(new Vector2(tolerance) + _halfSize, point);
            }

            /// <summary>
            /// A planar ellipse encloses no volume, so it reports no solid containment for any
            /// point.
            /// </summary>
            public bool SolidContains(Vector2 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector2 point, double tolerance)
            {
                return Intersects(point, tolerance);
            }

            /// <summary>
            /// This tests against the outline whatever _curve says, unlike Intersects, which
            /// chooses by mode.
            /// </summary>
            public bool CurveContains(Vector2 point, double tolerance)
            {
                _transformation.Inverse.TransformPoint(ref point);
                return EllipseCurveContains(_halfSize, point, tolerance);
            }
        }
        #endregion
    }
}
