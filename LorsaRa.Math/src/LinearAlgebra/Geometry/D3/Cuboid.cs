/*
 * Models a box in its own frame, stored as half extents plus an origin rule, and placed in space
 * by an optional transformation. Derived data, the eight transformed corners and the face
 * rectangles, is built lazily from the half size, the origin offset and the transformation.
 * InvalidateCachedValues drops this data so the next read rebuilds it. Point queries map the input
 * into the local frame with the inverse transformation, work against the half extents, then map
 * the answer back. Line and containment tests go through CuboidIntersectable, which bakes the
 * origin offset and all transformations into one matrix and tests against a box centered on zero.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;


using static LorsaRa.Math.LinearAlgebra.Helper;
using static LorsaRa.Math.LinearAlgebra.Geometry.Helper;
using static LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper;
using Properties = LorsaRa.Math.Properties;
using System.Runtime.CompilerServices;
using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    /// <summary>
    /// Half sizes are kept rather than full sizes, so each face sits one half-size component away
    /// from the middle. Sizes are halved on the way in (constructors, Activator) and doubled on the
    /// way out (Serialize, Area).
    /// </summary>
    public class Cuboid : GeometryWithTransformation<Vector3>, ISurface<Vector3>, IGeometryWithSurfaceBorder, IIntersectableSource<Vector3>,
        IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, ISolid, IGeometryWithBorderMode, IPlaneIntersectable, IArea, IGeometryWithHalfSize3, IGeometry
    {
        /// <summary>
        /// Rebuilds a cuboid from serialized data in two steps. CreateObject makes an empty
        /// instance, then FillProperties writes the fields directly instead of going through the
        /// property setters.
        /// </summary>
        public class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            #region Public Methods

            public override object CreateObject(IDeserializationData data)
            {
                return new Cuboid();
            }

            public override void FillProperties(IDeserializationData data, Object item)
            {
                // The stored Size is the full size, matching Serialize, so it is halved here. Size
                // and Mode must be present for the value-type casts to succeed, while a missing
                // OriginLocation falls back to Center.
                base.FillProperties(data, item);
                (item as Cuboid)._halfSize = (Size3)data.GetPropertyValue("Size") / 2;
                (item as Cuboid)._mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
                (item as Cuboid)._originLocation = data.GetPropertyValue<OriginLocation3D>("OriginLocation", OriginLocation3D.Center);
            }

            #endregion Public Methods
        }


        /// <summary>
        /// Reverses the normals of the six face rectangles. It is toggled by Flip and is fed into
        /// the geometry hash.
        /// </summary>
        private bool _isFlipped;
        public static readonly IProperty SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cuboid>(nameof(HalfSize), true, false, new ResourceValue<string>("Size"), null);
        public static readonly IProperty OriginLocationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cuboid>(nameof(OriginLocation), true, false, new ResourceValue<string>("Origin"), null);
        private Size3 _halfSize;
        private OriginLocation3D _originLocation;
        private GeometryWithBorderModes _mode;
        /// <summary>
        /// _transformedCorners and _border are lazy caches: null means rebuild on the next read,
        /// and InvalidateCachedValues resets both.
        /// </summary>
        private Vector3[] _transformedCorners;
        private Rectangle[] _border;

        public Cuboid() : base()
        {
        }

        public Cuboid(Size3 size) : base()
        {
            _halfSize = size / 2;
        }

        /// <summary>
        /// Each constructor takes full extents and stores half of them; for example width 4, height
        /// 2 and depth 6 give half size (2, 1, 3).
        /// </summary>
        public Cuboid(double width, double height, double depth) : base()
        {
            _halfSize = new Size3(width / 2, height / 2, depth / 2);
        }

        public Cuboid(double size) : base()
        {
            _halfSize = new Size3(size / 2, size / 2, size / 2);
        }

        #region Public Properties

        public Size3 HalfSize
        {
            get => _halfSize;
            set => SetValue(nameof(HalfSize), value != _halfSize, value, ref _halfSize);
        }

        /// <summary>
        /// Reported as a cube only when the half size has area and is uniform; otherwise it is
        /// named a cuboid.
        /// </summary>
        public override string Name => !HalfSize.HasArea || !HalfSize.IsUniform ? LorsaRa.Math.Properties.Resources.Cuboid : Properties.Resources.Cuboid_Cube;

        public override int Dimension => 3;

        public OriginLocation3D OriginLocation
        {
            get => _originLocation;
            set => SetValue(nameof(OriginLocation), value != OriginLocation, value, ref _originLocation);
        }

        /// <summary>
        /// Center of the box before transformation. With a Center origin the box is centered on
        /// zero. With LeftFrontBottom a corner sits at the origin: half size (1, 2, 3) gives middle
        /// (1, 2, -3) and a box spanning x 0..2, y 0..4, z -6..0. Any other OriginLocation3D value
        /// throws InvalidOperationException, and that reaches every caller that reads the middle.
        /// </summary>
        public Vector3 NonTransformMiddle
        {
            get
            {
                switch (OriginLocation)
                {
                    case OriginLocation3D.Center:
                        return Vector3.Zero;
                    case OriginLocation3D.LeftFrontBottom:
                        return new Vector3(_halfSize.Width, _halfSize.Height, -_halfSize.Depth);
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        public GeometryWithBorderModes Mode
        {
            get => _mode;
            set => SetValue(nameof(Mode), value != _mode, value, ref _mode);
        }

        /// <summary>
        /// Built once from the middle and half size, transformed in place, and reused until
        /// InvalidateCachedValues. Callers get the cached array itself, so writing into it changes
        /// what later reads return.
        /// </summary>
        public Vector3[] TransformedCorners
        {
            get
            {
                if (_transformedCorners is null)
                {
                    _transformedCorners = D3.BoundingBox.CreateCorners(NonTransformMiddle, (Vector3)HalfSize);
                    Transformation?.TransformPoints(_transformedCorners);
                }

                return _transformedCorners;
            }
        }

        public bool HasArea => _halfSize.HasArea;

        public double Area => (HalfSize * 2).Area;

        #endregion Public Properties

        /// <summary>
        /// Adds the size and origin properties to the base list; SizeProperty is bound to HalfSize.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(new[] { SizeProperty, OriginLocationProperty });

        public bool IsValidSurface => HalfSize.HasArea && IsBorder(Mode);

        /// <summary>
        /// Lazily builds the face rectangles and caches them. No area gives no faces. When exactly
        /// one half extent is zero or less and the other two are positive, the cuboid is flat, so
        /// two coincident rectangles at the middle with opposite normals are made. Otherwise six
        /// faces are made.
        /// </summary>
        IEnumerable<ISurface<Vector3>> IGeometryWithSurfaceBorder.Border
        {
            get
            {
                if (_border is null)
                {
                    if (!HalfSize.HasArea)
                    {
                        _border = new Rectangle[0];
                    }
                    else if (HalfSize.Height <= 0 && HalfSize.Width > 0 && HalfSize.Depth > 0)
                    {
                        _border = new Rectangle[2];
                        var middle = NonTransformMiddle;
                        _border[0] = CreateBorderRectangle(HalfSize.Width, HalfSize.Depth, middle, Vector3.E2);
                        _border[1] = CreateBorderRectangle(HalfSize.Width, HalfSize.Depth, middle, Vector3.E2Negated);
                    }
                    else if (HalfSize.Height > 0 && HalfSize.Width <= 0 && HalfSize.Depth > 0)
                    {
                        _border = new Rectangle[2];
                        var middle = NonTransformMiddle;
                        _border[0] = CreateBorderRectangle(HalfSize.Depth, HalfSize.Height, middle, Vector3.E1);
                        _border[1] = CreateBorderRectangle(HalfSize.Depth, HalfSize.Height, middle, Vector3.E1Negated);
                    }
                    else if (HalfSize.Height > 0 && HalfSize.Width > 0 && HalfSize.Depth <= 0)
                    {
                        _border = new Rectangle[2];
                        var middle = NonTransformMiddle;
                        _border[0] = CreateBorderRectangle(HalfSize.Width, HalfSize.Height, middle, Vector3.E3);
                        _border[1] = CreateBorderRectangle(HalfSize.Width, HalfSize.Height, middle, Vector3.E3Negated);
                    }
                    else
                    {
                        // f turns every face normal around when the cuboid is flipped. Faces are
                        // ordered -Z, +X, +Z, -X, +Y, -Y, each placed at the middle plus the
                        // half-size vector multiplied by its axis; for half size (1, 2, 3) the -Z
                        // face sits 3 below the middle along Z.
                        var f = _isFlipped ? -1 : 1;
                        _border = new Rectangle[6];
                        var p = (Vector3)HalfSize;
                        var middle = NonTransformMiddle;
                        var offset = p; offset.Product(Vector3.E3Negated);
                        _border[0] = CreateBorderRectangle(HalfSize.Width, HalfSize.Height, middle + offset, Vector3.E3Negated * f);
                        offset = p; offset.Product(Vector3.E1);
                        _border[1] = CreateBorderRectangle(HalfSize.Depth, HalfSize.Height, middle + offset, Vector3.E1 * f);
                        offset = p; offset.Product(Vector3.E3);
                        _border[2] = CreateBorderRectangle(HalfSize.Width, HalfSize.Height, middle + offset, Vector3.E3 * f);
                        offset = p; offset.Product(Vector3.E1Negated);
                        _border[3] = CreateBorderRectangle(HalfSize.Depth, HalfSize.Height, middle + offset, Vector3.E1Negated * f);
                        offset = p; offset.Product(Vector3.E2);
                        _border[4] = CreateBorderRectangle(HalfSize.Width, HalfSize.Depth, middle + offset, Vector3.E2 * f);
                        offset = p; offset.Product(Vector3.E2Negated);
                        _border[5] = CreateBorderRectangle(HalfSize.Width, HalfSize.Depth, middle + offset, Vector3.E2Negated * f);
                    }
                }

                return _border;
            }
        }

        public bool IsValidSolid => HalfSize.HasVolume;

        /// <summary>
        /// Clamps the point into the box in the local frame. A point outside moves to the nearest
        /// spot on the boundary, while a point already inside comes back unchanged. The middle is
        /// added back because ConstrainPointAlongSize returns coordinates relative to it.
        /// </summary>
        public Vector3 ClosestPointToSurface(Vector3 point)
        {
            var hasTransformation = HasTransformation;

            var size = HalfSize;
            if (hasTransformation)
                InverseTransformation.TransformPoint(ref point);

            point = ConstrainPointAlongSize(point, size) + NonTransformMiddle;

            if (hasTransformation)
                Transformation.TransformPoint(ref point);

            return point;
        }

        /// <summary>
        /// Toggling the flag alone is not enough, because the cached border holds normals built
        /// with the old flag; the caches are therefore dropped.
        /// </summary>
        public void Flip()
        {
            _isFlipped = !_isFlipped;
            InvalidateCachedValues();
        }

        /// <summary>
        /// Unlike ClosestPointToSurface, this always ends on a face. After clamping, the coordinate
        /// nearest its face is pushed onto that face, so an inside point is moved to the boundary
        /// as well.
        /// </summary>
        public Vector3 ClosestPointTo(Vector3 point)
        {
            var size = HalfSize;
            var hasTransformation = HasTransformation;
            if (hasTransformation)
                InverseTransformation.TransformPoint(ref point);

            point = ConstrainPointAlongSize(point, size);

            // Chooses the axis with the smallest gap to its face. With half size (1,1,1) and a
            // clamped point (0.9,0,0) the gaps are (-0.1,-1,-1), so index 0 (X1) wins and X1 becomes 1.
            switch ((new Vector3(System.Math.Abs(point.X1), System.Math.Abs(point.X2), System.Math.Abs(point.X3)) - (Vector3)size).AbsMinComponentIndex)
            {
                // A coordinate of exactly zero goes to the negative face, since only a positive
                // value picks the positive side.
                case 0: point.X1 = point.X1 > 0 ? size.Width : -size.Width; break;
                case 1: point.X2 = point.X2 > 0 ? size.Height : -size.Height; break;
                case 2: point.X3 = point.X3 > 0 ? size.Depth : -size.Depth; break;
            }
            // Snapping works relative to the middle, so the middle is added before the
            // transformation maps the point back.
            point += NonTransformMiddle;

            if (hasTransformation) Transformation.TransformPoint(ref point);
                return point;
        }

        /// <summary>
        /// Works only on the eight transformed corners, which are rebuilt first if the cache was
        /// cleared.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance) =>
            Helper.PlaneIntersection(normal, d, tolerance, TransformedCorners);

        /// <summary>
        /// An invalid surface is not meshed. The parameters' surface mesher gets the first try, and
        /// only when it returns false are the border rectangles meshed one by one.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (!IsValidSurface)
                return;

            if (parameters.SurfaceMesher.Mesh(this, mesh, parameters)) return;

            var border = ((IGeometryWithSurfaceBorder)this).Border as Rectangle[];
            if (border.IsNullOrEmpty())
                return;

            // A flat cuboid has two rectangles in the same place with opposite normals, so a
            // polyline mesh gets only one of them and the same outline is not traced twice.
            if (border.Length == 2 && mesh is PolylineMesh)
                border[0].Mesh(mesh, parameters);
            else foreach (var face in ((IGeometryWithSurfaceBorder)this).Border)
                    face.Mesh(mesh, parameters);
        }

        /// <summary>
        /// Clears the derived caches after the base has cleared its own, so TransformedCorners and
        /// Border rebuild from the current state on their next read.
        /// </summary>
        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();
            _border = null;
            _transformedCorners = null;
        }

        /// <summary>
        /// Writes the full size rather than the half size, plus mode and origin. The Activator
        /// reverses this by halving Size.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(HalfSize * 2, "Size");
            data.AddValueType(_mode, "Mode");
            data.AddValueType(_originLocation, "OriginLocation");
        }

        /// <summary>
        /// Adds all eight corners, then twelve edges. Corners 0-3 and 4-7 are each joined as a
        /// closed loop, and each corner i in 0-3 is joined to i+4. This relies on CreateCorners
        /// listing the corners in that pairing.
        /// </summary>
        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            var corners = TransformedCorners;
            snapData.Corners.AddRange(corners);

            for (int i = 0; i < 4; i++)
                if (i < 3)
                    snapData.Edges.Add(new PointTuple<Vector3>(corners[i], corners[i + 1]));
                else
                    snapData.Edges.Add(new PointTuple<Vector3>(corners[i], corners[0]));

            for (int i = 4; i < 8; i++)
                if (i < 7)
                    snapData.Edges.Add(new PointTuple<Vector3>(corners[i], corners[i + 1]));
                else
                    snapData.Edges.Add(new PointTuple<Vector3>(corners[i], corners[4]));

            snapData.Edges.Add(new PointTuple<Vector3>(corners[0], corners[4]));
            snapData.Edges.Add(new PointTuple<Vector3>(corners[1], corners[5]));
            snapData.Edges.Add(new PointTuple<Vector3>(corners[2], corners[6]));
            snapData.Edges.Add(new PointTuple<Vector3>(corners[3], corners[7]));
        }

        /// <summary>
        /// Grows the given box from the cached transformed corners; the extra transformation is
        /// passed on to Helper.Grow.
        /// </summary>
        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            Helper.Grow(TransformedCorners, ref minCorner, ref maxCorner, transformation);
        }

        /// <summary>
        /// Mixes in half size, mode, origin and the flip flag after the base data, so two cuboids
        /// that differ only by flipping hash differently.
        /// </summary>
        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            hash.ValueHashCodes.AddRange(HalfSize.GetBytes());
            hash.ValueHashCodes.Add((byte)_mode);
            hash.ValueHashCodes.Add((byte)_originLocation);
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_isFlipped));
        }

        /// <summary>
        /// Bakes three transforms into one matrix, in this order: the origin offset, the cuboid's
        /// own transformation, then the caller's extra transformation. AppendIfNotNull skips
        /// whichever of the last two is null. The intersectable then only needs the inverse to work
        /// against a centered box.
        /// </summary>
        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            var t = (ITransformation<Vector3, double>)MatrixD3.Translation(NonTransformMiddle);
            t = t.AppendIfNotNull(Transformation).AppendIfNotNull(transformation);
            return new CuboidIntersectable(HalfSize, t.ToMatrixD3());
        }

        /// <summary>
        /// Half sizes must match within the distance tolerance; mode and origin must match exactly.
        /// </summary>
        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            if (!(other is Cuboid t))
                return false;

            return HalfSize.Equals(t.HalfSize, tolerances.DistanceTolerance) && _mode == t._mode && _originLocation == t._originLocation;
        }

        /// <summary>
        /// Expects a point already in the untransformed frame. A non-center origin shifts the point
        /// by the middle so the test runs on a centered box. Bounds are inclusive and widened by
        /// tolerance, so half size (1, 1, 1) with tolerance 0.1 accepts x = 1.05.
        /// </summary>
        protected bool DoSolidContains(Vector3 point, double tolerance)
        {
            if (OriginLocation != OriginLocation3D.Center)
                point -= NonTransformMiddle;

            return System.Math.Abs(point.X1) <= HalfSize.Width + tolerance &&
                    System.Math.Abs(point.X2) <= HalfSize.Height + tolerance &&
                    System.Math.Abs(point.X3) <= HalfSize.Depth + tolerance;
        }

        /// <summary>
        /// Size and origin changes reshape the mesh; all other names are left to the base class.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName) =>
            propertyName == nameof(HalfSize) || propertyName == nameof(OriginLocation) || base.DidMeshChanged(propertyName);

        /// <summary>
        /// Returns the point relative to the middle, with each coordinate clamped to plus or minus
        /// the matching half extent. For example, half size (1, 2, 3) turns (5, -1, -4) into (1,
        /// -1, -3). Callers add the middle back themselves.
        /// </summary>
        private Vector3 ConstrainPointAlongSize(Vector3 point, Size3 size)
        {
            point -= NonTransformMiddle;

            if (point.X1 > size.Width)
                point.X1 = size.Width;
            else if (point.X1 < -size.Width)
                point.X1 = -size.Width;

            if (point.X2 > size.Height)
                point.X2 = size.Height;
            else if (point.X2 < -size.Height)
                point.X2 = -size.Height;

            if (point.X3 > size.Depth)
                point.X3 = size.Depth;
            else if (point.X3 < -size.Depth)
                point.X3 = -size.Depth;

            return point;
        }

        /// <summary>
        /// Builds one full-size face. The rectangle gets a rotation that turns E3 onto the face
        /// normal and a translation to the face center, then the cuboid's transformation is
        /// appended. The face thus comes out in world coordinates before being sealed and cached.
        /// </summary>
        private Rectangle CreateBorderRectangle(double halfWidth, double halfHeight, Vector3 offset, Vector3 normal)
        {
            var border = new Rectangle(halfWidth * 2, halfHeight * 2);
            ITransformation<Vector3, double> t = MatrixD3.Rotation(Vector3.E3, normal, Vector3.Zero) * MatrixD3.Translation(offset);
            if (HasTransformation)
                t = t.Append(Transformation);

            border.Transform(t);

            border.Seal();
            return border;
        }

        #region Nested Types

        /// <summary>
        /// Answers line and point queries for one placed box. The constructor stores the inverse of
        /// the full placement matrix, and every query maps its input through it into a frame where
        /// the box is centered on zero. Hits are mapped back to world space with the inverse of
        /// that inverse.
        /// </summary>
        public class CuboidIntersectable : IIntersectable<Vector3>
        {
            private Size3 _halfSize;
            private MatrixD3 _inverseTransformation;

            public CuboidIntersectable(Size3 halfSize, MatrixD3 transformation)
            {
                _halfSize = halfSize;
                _inverseTransformation = transformation.Inverse;
            }

            /// <summary>
            /// Tests the line against the six face planes x = ±Width, y = ±Height and z = ±Depth in
            /// the local frame. Each plane hit is kept only if it lies inside the box within
            /// tolerance, which rules out hits beyond the face. Results are appended to buffer
            /// without clearing it. A hit on an edge or corner passes for every face it touches, so
            /// it can appear more than once.
            /// </summary>
            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                _inverseTransformation.TransformLine(ref lineStart, ref lineDirection);

                var newPoint = Vector3.Zero;
                // newPoint is overwritten by each plane test and is only read when that test
                // succeeds.
                if (Plane.Plane23Intersection(_halfSize.Width, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E1;
                    // The face normal is carried through TransformLine together with the point, so
                    // it comes back as the world-space direction of that face.
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }

                if (Plane.Plane23Intersection(-_halfSize.Width, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E1Negated;
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }

                if (Plane.Plane31Intersection(_halfSize.Height, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E2;
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }

                if (Plane.Plane31Intersection(-_halfSize.Height, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E2Negated;
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }

                if (Plane.Plane12Intersection(_halfSize.Depth, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E3;
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }

                if (Plane.Plane12Intersection(-_halfSize.Depth, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                {
                    var normal = Vector3.E3Negated;
                    _inverseTransformation.Inverse.TransformLine(ref newPoint, ref normal);
                    buffer.Add(new PointIntersection<Vector3>(newPoint, normal));
                }
            }

            /// <summary>
            /// Runs the same face tests as IntersectionPoints but returns at the first accepted
            /// hit, without building any points.
            /// </summary>
            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                _inverseTransformation.TransformLine(ref lineStart, ref lineDirection);

                var newPoint = Vector3.Zero;
                if (Plane.Plane23Intersection(_halfSize.Width, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                if (Plane.Plane23Intersection(-_halfSize.Width, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                if (Plane.Plane31Intersection(_halfSize.Height, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                if (Plane.Plane31Intersection(-_halfSize.Height, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                if (Plane.Plane12Intersection(_halfSize.Depth, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                if (Plane.Plane12Intersection(-_halfSize.Depth, lineStart, lineDirection, lineType, ref newPoint) && DoSolidContains(newPoint, tolerance))
                    return true;

                return false;
            }

            /// <summary>
            /// A point counts as intersecting when it lies in the solid, so this gives the same
            /// answer as SolidContains.
            /// </summary>
            public bool Intersects(Vector3 point, double tolerance)
            {
                _inverseTransformation.TransformPoint(ref point);
                return DoSolidContains(point, tolerance);
            }

            public bool SolidContains(Vector3 point, double tolerance)
            {
                _inverseTransformation.TransformPoint(ref point);
                return DoSolidContains(point, tolerance);
            }

            /// <summary>
            /// Checks the X faces first, then Y, then Z. The first axis whose coordinate is within
            /// tolerance of its face decides, and the other two coordinates must then lie within
            /// that face. For example, half size (1, 1, 1), tolerance 0.01 and local point (1.005,
            /// 0.5, -0.2) is on the +X face.
            /// </summary>
            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                _inverseTransformation.TransformPoint(ref point);
                if (System.Math.Abs(System.Math.Abs(point.X1) - _halfSize.Width) <= tolerance)
                    return System.Math.Abs(point.X2) <= _halfSize.Height + tolerance &&
                            System.Math.Abs(point.X3) <= _halfSize.Depth + tolerance;
                else if (System.Math.Abs(System.Math.Abs(point.X2) - _halfSize.Height) <= tolerance)
                    return System.Math.Abs(point.X1) <= _halfSize.Width + tolerance &&
                            System.Math.Abs(point.X3) <= _halfSize.Depth + tolerance;
                else
                    return System.Math.Abs(System.Math.Abs(point.X3) - _halfSize.Depth) <= tolerance &&
                            System.Math.Abs(point.X1) <= _halfSize.Width + tolerance &&
                            System.Math.Abs(point.X2) <= _halfSize.Height + tolerance;
            }

            /// <summary>
            /// A solid box has no curve part, so no point lies on a curve.
            /// </summary>
            public bool CurveContains(Vector3 point, double tolerance)
            {
                return false;
            }

            /// <summary>
            /// Inclusive box test in the centered local frame, widened on each axis by tolerance.
            /// </summary>
            protected bool DoSolidContains(Vector3 point, double tolerance) =>
                System.Math.Abs(point.X1) <= _halfSize.Width + tolerance &&
                System.Math.Abs(point.X2) <= _halfSize.Height + tolerance &&
                System.Math.Abs(point.X3) <= _halfSize.Depth + tolerance;
        }

        #endregion Nested Types
    }
}
