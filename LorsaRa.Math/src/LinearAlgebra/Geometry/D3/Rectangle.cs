/*
 * Models a rectangle lying in the local z = 0 plane of 3D space, optionally moved by a
 * transformation and flipped to reverse its facing. It can be used as a closed four-edge curve or
 * as a flat surface. It supplies parametric positions, tangents, normals and texture coordinates
 * to curve and surface meshers. The plane normal and offset are computed on first use and cached,
 * using NaN as the "not computed" marker; InvalidateCachedValues and Flip clear that cache. For
 * intersection tests it builds either a closed polyline (border mode) or a nested
 * RectangleIntersectable, which brings queries back into the rectangle's centred local frame.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// Rectangle in 3D, placed in the local XY plane; IsFlipped reverses its facing and feeds into
    /// the corners, normal, parametric intervals, equality, hashing and serialization.
    /// </summary>
    public class Rectangle : Geometry.Rectangle<Vector3>, IPlanarGeometry, IParametricSurface<Vector3>, IParametricCurve<Vector3>, ISurface<Vector3>, IExtrudable
    {
        #region variables
        /// <summary>
        /// Cached plane normal; NaN in X1 means it must be recomputed on next access.
        /// </summary>
        private Vector3 _planeNormal;
        /// <summary>
        /// Cached plane offset paired with _planeNormal; NaN means not yet computed.
        /// </summary>
        private double _planeD;
        #endregion

        #region constructors
        /// <summary>
        /// Every constructor seeds both plane caches with NaN so PlaneNormal and PlaneD compute
        /// them lazily on first read.
        /// </summary>
        public Rectangle()
            : base()
        {
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }

        public Rectangle(Size2 size, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All, ITransformation<Vector3, double> transformation = null)
            : base(size, originLocation, mode, transformation)
        {
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }

        public Rectangle(double size, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All, ITransformation<Vector3, double> transformation = null)
            : base(size, originLocation, mode, transformation)
        {
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }

        public Rectangle(double width, double height, OriginLocation originLocation = OriginLocation.Center, GeometryWithBorderModes mode = GeometryWithBorderModes.All, ITransformation<Vector3, double> transformation = null)
            : base(width, height, originLocation, mode, transformation)
        {
            _planeD = double.NaN;
            _planeNormal = Vector3.NaN;
        }
        #endregion

        #region properties
        public override int Dimension
        {
            get { return 3; }
        }

        /// <summary>
        /// Builds a 2D rectangle of full size (HalfSize doubled) with the same origin location and
        /// mode; the transformation and flip state are not carried over.
        /// </summary>
        public IGeometry<Vector2> CreateNonTransformed2DEquivalent()
        {
            return new D2.Rectangle(HalfSize * 2.0, OriginLocation, Mode);
        }

        /// <summary>
        /// Computed once from the transformed geometry and negated when flipped, so a flipped
        /// rectangle faces the opposite way. The result stays cached until InvalidateCachedValues
        /// resets it.
        /// </summary>
        public Vector3 PlaneNormal
        {
            get
            {
                if (double.IsNaN(_planeNormal.X1))
                {
                    _planeNormal = Helper.PlaneNormal12Transformed(this);
                    if (IsFlipped)
                        _planeNormal = -_planeNormal;
                }
                return _planeNormal;
            }
        }

        /// <summary>
        /// Depends on PlaneNormal, so reading it also fills the normal cache; the offset therefore
        /// already reflects the flip sign.
        /// </summary>
        public double PlaneD
        {
            get
            {
                if (double.IsNaN(_planeD))
                    _planeD = Helper.PlaneD12Transformed(this, PlaneNormal);
                return _planeD;
            }
        }

        /// <summary>
        /// Position of the rectangle's centre relative to its origin in untransformed coordinates.
        /// With a LeftBottom origin the centre sits at (+HalfSize.Width, +HalfSize.Height, 0); for
        /// example, half size (2, 1) gives (2, 1, 0).
        /// </summary>
        public override Vector3 NonTransformMiddle
        {
            get
            {
                switch (OriginLocation)
                {
                    case OriginLocation.LeftBottom:
                        return new Vector3(HalfSize.Width, HalfSize.Height, 0.0);
                    case OriginLocation.RightBottom:
                        return new Vector3(-HalfSize.Width, HalfSize.Height, 0.0);
                    case OriginLocation.RightTop:
                        return new Vector3(-HalfSize.Width, -HalfSize.Height, 0.0);
                    case OriginLocation.LeftTop:
                        return new Vector3(HalfSize.Width, -HalfSize.Height, 0.0);
                    // Unknown origin locations fall through to Center, which places the middle at
                    // the local origin.
                    default:
                    case OriginLocation.Center:
                        return Vector3.Zero;
                }
            }
        }
        #endregion

        #region IParametricCurve<Vector3> methods
        bool IParametricCurve<Vector3>.IsClosed
        {
            get { return true; }
        }

        /// <summary>
        /// The curve parameter runs from 0 to 4, one unit per edge; the inverted copy is used when
        /// flipped so the curve is traversed in reverse.
        /// </summary>
        private static IInterval<double> _curveTInterval = new Interval<double>(0.0, true, 4.0, false, false);
        private static IInterval<double> _curveTIntervalInverted = new Interval<double>(0.0, true, 4.0, false, false) { IsSwapped = true };
        IInterval<double> IParametricCurve<Vector3>.TInterval
        {
            get { return IsFlipped ? _curveTIntervalInverted : _curveTInterval; }
        }

        /// <summary>
        /// Each t is truncated to a corner index, so only whole parameters give corners; t = 2.7
        /// yields Corners[2]. Points are appended after the existing list entries, and only the
        /// newly added range is transformed.
        /// </summary>
        void IParametricCurve<Vector3>.Positions(bool transform, double[] ts, IList<Vector3> positions)
        {
            int fromIndex = positions.Count;
            foreach (double t in ts)
                positions.Add(Corners[(int)t]);
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformPoints(positions, Transformation, fromIndex, positions.Count - fromIndex);
        }

        /// <summary>
        /// The tangent at index i is the edge vector to the next corner. Index 3 wraps back to
        /// Corners[0], closing the loop.
        /// </summary>
        void IParametricCurve<Vector3>.Tangents(bool transform, double[] ts, IList<Vector3> tangents)
        {
            int fromIndex = tangents.Count;
            foreach (double t in ts)
            {
                int i = (int)t;
                if (i < 3)
                    tangents.Add(Corners[i + 1] - Corners[i]);
                else
                    tangents.Add(Corners[0] - Corners[i]);
            }
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformVectors(tangents, Transformation, fromIndex, tangents.Count - fromIndex);
        }

        /// <summary>
        /// The curve is always sampled at its four corners, regardless of step or forceSplit.
        /// </summary>
        int IParametricCurve<Vector3>.TCount(double step, bool forceSplit)
        {
            return 4;
        }
        #endregion

        #region ICurve<Vector3> methods
        /// <summary>
        /// A curve exists only when the size has a circumference and the border mode includes the
        /// border.
        /// </summary>
        public bool IsValidCurve
        {
            get { return (HalfSize.HasCircumference && Geometry.Helper.IsBorder(Mode)); }
        }

        /// <summary>
        /// Maps the point into the centred local frame, constrains it to the rectangle, and snaps
        /// it to the nearest edge. It then undoes the centre shift and transformation in reverse
        /// order.
        /// </summary>
        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
        {
            var t = HasTransformation;
            if (t)
                InverseTransformation.TransformPoint(ref point);
            if (OriginLocation != OriginLocation.Center)
                point -= NonTransformMiddle;

            //Projection to size rectangle
            point = new Vector3(ConstrainPointAlongSize(point.X12, HalfSize), 0.0);

            //Projection to border
            var v = new Vector2(System.Math.Abs(point.X1), System.Math.Abs(point.X2)) - (Vector2)HalfSize;
            switch (v.AbsMinComponentIndex)
            {
                case 0:
                    // A point exactly on the centre line (X1 = 0) goes to the negative edge; the
                    // same holds for X2 below.
                    if (point.X1 > 0.0)
                        point.X1 = HalfSize.Width;
                    else
                        point.X1 = -HalfSize.Width;
                    break;
                case 1:
                    if (point.X2 > 0.0)
                        point.X2 = HalfSize.Height;
                    else
                        point.X2 = -HalfSize.Height;
                    break;
            }

            if (OriginLocation != OriginLocation.Center)
                point += NonTransformMiddle;
            if (t)
                Transformation.TransformPoint(ref point);

            return point;
        }
        #endregion

        #region ISurface<Vector3> methods
        public bool IsValidSurface
        {
            get { return HalfSize.HasArea; }
        }

        /// <summary>
        /// In border-only mode the nearest point must lie on the edge, so the curve version is
        /// used. Otherwise the point is only constrained to the filled area and dropped onto z = 0.
        /// </summary>
        public Vector3 ClosestPointTo(Vector3 point)
        {
            if (Mode == GeometryWithBorderModes.Border)
                return ((ICurve<Vector3>)this).ClosestPointTo(point);

            if (HasTransformation)
                InverseTransformation.TransformPoint(ref point);
            if (OriginLocation != OriginLocation.Center)
                point -= NonTransformMiddle;

            //Projection to size rectangle
            point = new Vector3(ConstrainPointAlongSize(point.X12, HalfSize), 0.0);

            if (OriginLocation != OriginLocation.Center)
                point += NonTransformMiddle;
            if (HasTransformation)
                Transformation.TransformPoint(ref point);

            return point;
        }

        bool IParametricSurface<Vector3>.UClosed
        {
            get { return false; }
        }

        bool IParametricSurface<Vector3>.VBeginGrouped
        {
            get { return false; }
        }

        bool IParametricSurface<Vector3>.VEndGrouped
        {
            get { return false; }
        }

        /// <summary>
        /// Surface parameters u and v both span 0 to 1; only V switches to the inverted interval
        /// when flipped.
        /// </summary>
        private static IInterval<double> _surfaceTInterval = new Interval<double>(0.0, true, 1.0, true, false);
        private static IInterval<double> _surfaceTIntervalInverted = new Interval<double>(0.0, true, 1.0, true, false) { IsSwapped = true };
        IInterval<double> IParametricSurface<Vector3>.UInterval
        {
            get { return _surfaceTInterval; }
        }

        IInterval<double> IParametricSurface<Vector3>.VInterval
        {
            get { return IsFlipped ? _surfaceTIntervalInverted : _surfaceTInterval; }
        }

        /// <summary>
        /// Without forceSplit, the two edge values are enough for a flat rectangle. Otherwise the
        /// full width is divided by step and the endpoint added. Example: width 5 and step 2 give
        /// ceil(2.5) + 1 = 4; the result is never below 2.
        /// </summary>
        int IParametricSurface<Vector3>.UCount(double step, bool forceSplit)
        {
            if (!forceSplit)
                return 2;
            var res = (int)System.Math.Ceiling(HalfSize.Width * 2.0 / step) + 1;
            if (res < 2)
                res = 2;
            return res;
        }

        /// <summary>
        /// Same rule as UCount, applied to the full height.
        /// </summary>
        int IParametricSurface<Vector3>.VCount(double step, bool forceSplit)
        {
            if (!forceSplit)
                return 2;
            var res = (int)System.Math.Ceiling(HalfSize.Height * 2.0 / step) + 1;
            if (res < 2)
                res = 2;
            return res;
        }

        /// <summary>
        /// Maps (u, v) in [0, 1]² linearly from the bottom-left corner across the full size,
        /// shifted by NonTransformMiddle. Example: half size (2, 1), Center origin, uv (0.5, 0.25)
        /// gives (-2, -1) + (2, 0.5) = (0, -0.5, 0).
        /// </summary>
        void IParametricSurface<Vector3>.Positions(bool transform, Vector2[] uvs, IList<Vector3> positions)
        {
            var fromIndex = positions.Count;
            foreach (var uv in uvs)
            {
                var u = uv.X1;
                var v = uv.X2;

                var vec = new Vector3(-HalfSize.Width, -HalfSize.Height, 0.0) + new Vector3(NonTransformMiddle.X1, NonTransformMiddle.X2, 0.0);
                var vec2 = new Vector3(HalfSize.Width * 2.0 * u, HalfSize.Height * 2.0 * v, 0.0);
                vec = vec + vec2;

                positions.Add(vec);
            }
            if (transform && HasTransformation)
                LinearAlgebra.Helper.TransformPoints(positions, Transformation, fromIndex, positions.Count - fromIndex);
        }

        /// <summary>
        /// A plane has one normal everywhere, so the cached PlaneNormal is repeated once per
        /// requested uv.
        /// </summary>
        void IParametricSurface<Vector3>.Normals(bool transform, Vector2[] uvs, IList<Vector3> normals)
        {
            var n = PlaneNormal;
            for (int i = 0; i < uvs.Length; i++)
                normals.Add(n);
        }

        /// <summary>
        /// V is mirrored against the end of VInterval, so texture rows run opposite to v. With an
        /// end value of 1, v = 0.25 becomes 0.75.
        /// </summary>
        void IParametricSurface<Vector3>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
        {
            var highest = ((IParametricSurface<Vector3>)this).VInterval.ToValue;
            foreach (var uv in uvs)
                textureCoordinates.Add(new Vector2(uv.X1, highest - uv.X2));
        }
        #endregion

        #region IMeshable<Vector3> methods
        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            if (IsValidCurve)
                parameters.CurveMesher.Mesh(this, mesh, parameters);
        }

        /// <summary>
        /// A surface target mesh gets surface meshing when there is area; any other mesh gets the
        /// border as a curve, provided the curve is valid.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (mesh is ISurface<Vector3>)
            {
                if (IsValidSurface)
                    parameters.SurfaceMesher.Mesh(this, mesh, parameters);
            }
            else if (IsValidCurve)
                parameters.CurveMesher.Mesh(this, mesh, parameters);
        }
        #endregion

        #region IGeometryWithBorderMode methods
        /// <summary>
        /// Toggled only through Flip, or set during deserialization by the Activator.
        /// </summary>
        public bool IsFlipped { get; private set; }
        #endregion

        #region IPlaneIntersectable methods
        /// <summary>
        /// Computed from the four transformed corners, so the result follows the current
        /// transformation.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            return Helper.PlaneIntersection(normal, d, tolerance, TransformedCorners);
        }
        #endregion

        #region IIntersectable<Vector3> methods
        /// <summary>
        /// Border-only mode yields a closed polyline, since AppendFirst repeats the first corner.
        /// Otherwise one matrix is composed in order: optional flip rotation, centre translation,
        /// the own transformation, then the extra one. RectangleIntersectable can then test in a
        /// frame where the rectangle is centred on z = 0.
        /// </summary>
        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            if (Mode == GeometryWithBorderModes.Border)
            {
                var corners = TransformedCorners.AppendFirst();
                if (transformation != null)
                    transformation.TransformPoints(corners);
                return new Polyline.PolylineIntersectable(corners);
            }
            else
            {
                ITransformation<Vector3, double> trafo = null;
                if (IsFlipped)
                    trafo = trafo.AppendIfNotNull(MatrixD3.Rotation(Vector3.E2, System.Math.PI));
                trafo = trafo.AppendIfNotNull(MatrixD3.Translation(NonTransformMiddle));
                trafo = trafo.AppendIfNotNull(Transformation);
                trafo = trafo.AppendIfNotNull(transformation);
                return new RectangleIntersectable(HalfSize, trafo.ToMatrixD3());
            }
        }

        /// <summary>
        /// Line and point tests against a centred rectangle of the given half size in the local z =
        /// 0 plane. Only the inverse of the world matrix is stored; every query is pulled into
        /// local space first.
        /// </summary>
        public class RectangleIntersectable : IIntersectable<Vector3>
        {
            #region members
            private Size2 _halfSize;
            private LinearAlgebra.MatrixD3 _inverseTransformation;
            #endregion

            #region constructors
            public RectangleIntersectable(Size2 halfSize, LinearAlgebra.MatrixD3 transformation)
            {
                _halfSize = halfSize;
                _inverseTransformation = transformation.Inverse;
            }
            #endregion

            #region methods
            /// <summary>
            /// A hit is recorded when the line crosses z = 0 within the half size plus tolerance.
            /// The local normal E3 is pushed back to world space together with the hit point, so
            /// the stored normal follows the composed transformation.
            /// </summary>
            public void IntersectionPoints(
                List<PointIntersection<Vector3>> buffer,
                Vector3 lineStart, Vector3 lineDirection,
                LineTypes lineType, double tolerance)
            {
                _inverseTransformation.TransformLine(ref lineStart, ref lineDirection);
                var pos = Vector3.NaN;
                if (Line.ZValueIntersection(0.0, lineStart, lineDirection, lineType, tolerance, ref pos))
                {
                    // X3 is rechecked so a point returned by ZValueIntersection is only accepted
                    // if it lies on the plane within tolerance.
                    if (System.Math.Abs(pos.X3) <= tolerance && System.Math.Abs(pos.X1) <= _halfSize.Width + tolerance && System.Math.Abs(pos.X2) <= _halfSize.Height + tolerance)
                    {
                        var normal = Vector3.E3;
                        _inverseTransformation.Inverse.TransformLine(ref pos, ref normal);
                        buffer.Add(new PointIntersection<Vector3>(pos, normal));
                    }
                }
            }

            /// <summary>
            /// Same test as IntersectionPoints, without computing the hit or its normal.
            /// </summary>
            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                _inverseTransformation.TransformLine(ref lineStart, ref lineDirection);
                var pos = Vector3.NaN;
                if (Line.ZValueIntersection(0.0, lineStart, lineDirection, lineType, tolerance, ref pos))
                {
                    if (System.Math.Abs(pos.X3) <= tolerance && System.Math.Abs(pos.X1) <= _halfSize.Width + tolerance && System.Math.Abs(pos.X2) <= _halfSize.Height + tolerance)
                        return true;
                }
                return false;
            }

            public bool Intersects(Vector3 point, double tolerance)
            {
                _inverseTransformation.TransformPoint(ref point);
                if (System.Math.Abs(point.X3) <= tolerance && System.Math.Abs(point.X1) <= _halfSize.Width + tolerance && System.Math.Abs(point.X2) <= _halfSize.Height + tolerance)
                    return true;
                return false;
            }

            /// <summary>
            /// A flat rectangle has no volume, so no point is ever inside it as a solid.
            /// </summary>
            public bool SolidContains(Vector3 point, double tolerance)
            {
                return false;
            }

            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                return Intersects(point, tolerance);
            }

            /// <summary>
            /// Taking absolute values folds the point into the first quadrant, so only the +X and
            /// +Y edges need testing. A point counts when it is near x = Width with y in range, or
            /// near y = Height with x in range.
            /// </summary>
            public bool CurveContains(Vector3 point, double tolerance)
            {
                _inverseTransformation.TransformPoint(ref point);
                point.Abs();
                return point.X3 <= tolerance && ((System.Math.Abs(_halfSize.Width - point.X1) <= tolerance && point.X2 <= _halfSize.Height + tolerance)
                    || (System.Math.Abs(_halfSize.Height - point.X2) <= tolerance && point.X1 <= _halfSize.Width + tolerance));
            }
            #endregion
        }
        #endregion

        #region IModellingGeometry methods
        /// <summary>
        /// Clears the plane cache alongside the base caches; PlaneNormal and PlaneD rebuild on next
        /// access.
        /// </summary>
        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();
            _planeNormal = Vector3.NaN;
            _planeD = double.NaN;
        }
        #endregion

        #region IExtrudable methods
        /// <summary>
        /// The invalidation is required because the cached normal, plane offset and corners all
        /// depend on IsFlipped.
        /// </summary>
        public void Flip()
        {
            IsFlipped = !IsFlipped;
            InvalidateCachedValues();
        }
        #endregion

        #region parametric methods
        /// <summary>
        /// Rectangle centre in world space: NonTransformMiddle passed through the transformation
        /// when there is one.
        /// </summary>
        public Vector3 Middle 
        {
            get
            {
                if (HasTransformation)
                    return Transformation.TransformPoint(NonTransformMiddle);
                else
                    return NonTransformMiddle;
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// The "Flipped" key written here is the one the Activator reads back, defaulting to false.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType<bool>(IsFlipped, "Flipped");
        }

        /// <summary>
        /// The box has half extents (Width, Height, 0), so zero depth. It is placed at the middle,
        /// then through the own and the extra transformation, in that order.
        /// </summary>
        public override OrientedBoundingBox<Vector3> CreateOrientedBoundingBox(ITransformation<Vector3, double> transformation)
        {
            ITransformation<Vector3, double> trafo = MatrixD3.Translation(NonTransformMiddle);
            if (Transformation != null)
                trafo = trafo.Append(Transformation);
            if (transformation != null)
                trafo = trafo.Append(transformation);

            return new OrientedBoundingBox(new Vector3(HalfSize.Width, HalfSize.Height, 0.0), trafo);
        }

        /// <summary>
        /// Adds the flip flag so a flipped and an unflipped rectangle of the same size hash
        /// differently.
        /// </summary>
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(IsFlipped));
        }
        #endregion

        #region IHaveBoundingRegion methods
        /// <summary>
        /// The rectangle is a convex polygon, so its four transformed corners bound all of it.
        /// </summary>
        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Helper.Grow(TransformedCorners, ref minCorner, ref maxCorner, transformation);
        }
        #endregion

        #region helper methods
        /// <summary>
        /// The flip state is compared before the base comparison, so rectangles differing only in
        /// facing are unequal.
        /// </summary>
        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            if (IsFlipped != (other as Rectangle).IsFlipped)
                return false;
            return base.DoEquals(other, tolerances);
        }

        /// <summary>
        /// The helper is chosen by IsFlipped, which sets the corner order and thereby the curve
        /// direction. Corners are then shifted by NonTransformMiddle so they sit relative to the
        /// chosen origin location.
        /// </summary>
        protected override Vector3[] CreateCorners()
        {
            Vector3[] corners;
            if (IsFlipped)
                corners = Helper.CreateCorners(HalfSize);
            else
                corners = Helper.CreateFlippedCorners(HalfSize);

            if (OriginLocation != OriginLocation.Center)
            {
                var delta = NonTransformMiddle;
                for (int i = 0; i < corners.Length; i++)
                    corners[i] += delta;
            }

            return corners;
        }
        #endregion

        #region inner classes
        /// <summary>
        /// Deserialization creates a bare Rectangle first, then fills the base properties, and only
        /// then restores IsFlipped.
        /// </summary>
        public class Activator : LinearAlgebra.Geometry.Rectangle<Vector3>.Activator
        {
            #region methods
            public override object CreateObject(IDeserializationData data)
            {
                return new Rectangle();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                (item as Rectangle).IsFlipped = data.GetPropertyValue<bool>("Flipped", false);
            }
            #endregion
        }
        #endregion
    }
}
