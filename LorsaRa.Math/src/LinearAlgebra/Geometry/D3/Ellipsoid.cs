/*
 * Models an ellipsoid centred on the local origin, with half extents Width along X1, Height along
 * X2 and Depth along X3, and placed in space by the inherited transformation. As a parametric
 * surface it turns (u, v) pairs into points, normals and texture coordinates: u sweeps around the
 * X3 axis, and v runs from the +X3 pole at v = 0 to the -X3 pole at v = π. A flip flag mirrors
 * both parameters before any of these are evaluated. World-space queries are mapped into local
 * space with the inverse transformation, solved there, and mapped back. The nested
 * EllipsoidIntersectable holds the half size and a combined matrix, and it answers line and point
 * tests by solving a quadratic in local space.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using LorsaRa.Math.LinearAlgebra.Geometry.D2;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Ellipsoid geometry is a 3D ellipsoid. The property <see cref="HalfSize"/>
    /// defines the size of the ellipsoid.
    /// </summary>
    public class Ellipsoid : GeometryWithTransformation<Vector3>, ISurface<Vector3>, IParametricSurface<Vector3>, ISolid, IGeometryWithSurfaceBorder, IGeometryWithBorderMode, IPlaneIntersectable, IArea, IGeometryWithHalfSize3, IGeometry
    {
        #region Fields

        /// <summary>
        /// Property descriptor for HalfSize, created in the static constructor and appended to the
        /// inherited list in AvailableProperties.
        /// </summary>
        public static readonly LorsaRa.Common.PropertyDefinitions.IProperty SizeProperty;

        /// <summary>
        /// Range of the v parameter, from 0 to π with both ends closed. Every instance returns it
        /// as VInterval, and flipped evaluation mirrors v by subtracting it from this interval's
        /// ToValue.
        /// </summary>
        public static readonly LorsaRa.Common.Containments.IInterval<double> IntervalV;

        /// <summary>
        /// Toggled by Flip and read by Positions, Normals and TextureCoordinates, which mirror u
        /// and v when it is set; it is serialized under the key Flipped.
        /// </summary>
        private bool _flipped;
        /// <summary>
        /// Half extents, not full sizes: the Size3, diameter and width/height/depth constructors
        /// all halve their arguments before storing them here.
        /// </summary>
        private Size3 _halfSize;
        private GeometryWithBorderModes _mode;

        #endregion

        #region Constructors

        static Ellipsoid()
        {
            // IsSwapped is set on the same interval that VInterval hands out to every caller, so v
            // is read through this flag wherever the interval is used.
            IntervalV = new LorsaRa.Common.Containments.DoubleInterval(0, true, Math.PI, true) { IsSwapped = true };
            // The display text comes from the resource key "Size", while the property itself is
            // bound to the member name "HalfSize".
            SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Ellipsoid>(
                "HalfSize",
                true,
                false,
                new LorsaRa.Common.Collections.ResourceValue<string>("Size"));
        }

        /// <summary>
        /// Creates a default instance.
        /// </summary>
        public Ellipsoid()
        { }

        /// <summary>
        /// Creates an instance that defines an ellipsoid with a specific size.
        /// </summary>
        /// <param name="size">Size of the ellipsoid</param>
        public Ellipsoid(Size3 size)
        { HalfSize = size / 2; }

        /// <summary>
        /// Creates an instance that defines a sphere with a specific diameter.
        /// </summary>
        /// <param name="diameter">The diameter of the sphere</param>
        public Ellipsoid(double diameter)
        { _halfSize = new Size3(diameter / 2); }

        /// <summary>
        /// Creates an instance that defines an ellipsoid with a specific <paramref name="width"/>,
        /// a specific <paramref name="height"/> and a specific <paramref name="depth"/>.
        /// </summary>
        /// <param name="width">The width of the ellipsoid</param>
        /// <param name="height">The height of the ellipsoid</param>
        /// <param name="depth">The depth of the ellipsoid</param>
        public Ellipsoid(double width, double height, double depth)
        { _halfSize = new Size3(width / 2, height / 2, depth / 2); }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the half size of the <see cref="Ellipsoid"/>.
        /// </summary>
        public Size3 HalfSize
        {
            get { return _halfSize; }
            // SetValue receives the change test and the property name; because DidMeshChanged
            // lists "HalfSize", a real change here also counts as a mesh change.
            set
            { SetValue("HalfSize", value != _halfSize, value, ref _halfSize, false); }
        }

        ///<summary>
        ///Defines the <see cref="GeometryWithBorderModes"/> of the <see cref="Ellipsoid"/>.
        ///</summary>
        public GeometryWithBorderModes Mode
        {
            get { return _mode; }
            // Mode is not listed in DidMeshChanged, so whether a mode change invalidates the mesh
            // is left to the base class; IsValidSurface does read it.
            set
            { SetValue("Mode", value != _mode, value, ref _mode, false); }
        }

        ///<summary>
        ///The <strong>Dimension</strong> of the <see cref="Ellipsoid"/>.
        ///</summary>
        public override int Dimension
        { get { return 3; } }

        ///<summary>
        ///A localized <strong>name</strong> of <see cref="Ellipsoid"/>.
        ///</summary>
        public override string Name
        { get { return HalfSize.IsUniform ? Properties.Resources.Ellipsoid_Sphere : Properties.Resources.Ellipsoid; } }


        ///<summary>
        ///If the ellipsoid <see cref="HasArea"/> the value defines the valid <see cref="ISurface{T}"/> area.
        ///</summary>        
        public bool HasArea
        { get { return HalfSize.HasArea; } }

        ///<summary>
        ///The surface <see cref="Area"/> represents the area of valid <see cref="ISurface{T}"/> of the <see cref="Ellipsoid"/>.
        ///</summary>
        /// <remarks>
        /// We consider the formula of R. Bharath, P.A. Lynn "Mathematical modeling of the total surface area of the cerebral hemispheres during childhood and adolescence"
        /// We apply  Non-Uniform Ellipsoids equation for everybody.
        /// </remarks>
        public double Area
        {
            get
            {
                // When all three half extents match, the exact sphere area 4πr² is used, taking
                // Width as the radius.
                if (_halfSize.IsUniform)
                    return 4.0 * Math.PI * Math.Pow(_halfSize.Width, 2);

                // Exponent of the closed-form approximation used below for a general ellipsoid.
                const double a = 1.6075; // constant
                var x = Math.Pow(_halfSize.Width, a);
                var y = Math.Pow(_halfSize.Depth, a);
                var z = Math.Pow(_halfSize.Height, a);
                // The area is 4π times the p-th power mean of the pairwise products of half
                // extents. For half size (2, 1, 1): x ≈ 3.047 and y = z = 1, so (3.047·1 + 3.047·1
                // + 1·1)/3 ≈ 2.365, and 2.365^(1/1.6075) ≈ 1.708, giving 4π·1.708 ≈ 21.47. The
                // exact prolate spheroid area is about 21.48.
                return 4.0 * Math.PI * Math.Pow((x * y + x * z + y * z) / 3, 1 / a);
            }
        }

        ///<summary>
        /// Gets the available <see cref="IProperty"/>'s.
        ///</summary>
        public override IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> AvailableProperties
        { get { return base.AvailableProperties.Concat(new[] { SizeProperty }); } }

        /// <summary>
        /// Indicates if the geometry is a sphere, i.e. the height, width and depth are equals.
        /// </summary>
        public bool IsSphere
        { get { return (HalfSize.Width == HalfSize.Height) && (HalfSize.Height == HalfSize.Depth); } }

        /// <summary>
        /// Eight corners of the local axis-aligned box of ±half extents. Indices 0–3 lie at -Height
        /// and 4–7 at +Height, with the same X1/X3 order in both layers. Each corner is run through
        /// Transformation when one is set. GrowBoundingBox feeds these to Helper.Grow.
        /// </summary>
        public Vector3[] TransformedCorners
        {
            get
            {
                Vector3[] corners = new Vector3[8];
                Size3 halfSize = HalfSize;
                if (Transformation != null)
                {
                    corners[0] = Transformation.TransformPoint(new Vector3(-halfSize.Width, -halfSize.Height, halfSize.Depth));
                    corners[1] = Transformation.TransformPoint(new Vector3(halfSize.Width, -halfSize.Height, halfSize.Depth));
                    corners[2] = Transformation.TransformPoint(new Vector3(halfSize.Width, -halfSize.Height, -halfSize.Depth));
                    corners[3] = Transformation.TransformPoint(new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth));
                    corners[4] = Transformation.TransformPoint(new Vector3(-halfSize.Width, halfSize.Height, halfSize.Depth));
                    corners[5] = Transformation.TransformPoint(new Vector3(halfSize.Width, halfSize.Height, halfSize.Depth));
                    corners[6] = Transformation.TransformPoint(new Vector3(halfSize.Width, halfSize.Height, -halfSize.Depth));
                    corners[7] = Transformation.TransformPoint(new Vector3(-halfSize.Width, halfSize.Height, -halfSize.Depth));
                }
                else
                {
                    corners[0] = new Vector3(-halfSize.Width, -halfSize.Height, halfSize.Depth);
                    corners[1] = new Vector3(halfSize.Width, -halfSize.Height, halfSize.Depth);
                    corners[2] = new Vector3(halfSize.Width, -halfSize.Height, -halfSize.Depth);
                    corners[3] = new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth);
                    corners[4] = new Vector3(-halfSize.Width, halfSize.Height, halfSize.Depth);
                    corners[5] = new Vector3(halfSize.Width, halfSize.Height, halfSize.Depth);
                    corners[6] = new Vector3(halfSize.Width, halfSize.Height, -halfSize.Depth);
                    corners[7] = new Vector3(-halfSize.Width, halfSize.Height, -halfSize.Depth);
                }
                return corners;
            }
        }

        public int UCount(double step, bool forceSplit)
        {
            var a = HalfSize.Width;
            var b = HalfSize.Height;

            // Perimeter approximation for an ellipse with semi-axes a and b, divided by the step,
            // rounded up, plus one. For a = b = 1 the perimeter is π(6 − 4) = 2π ≈ 6.283, so step
            // 0.5 gives ⌈12.566⌉ + 1 = 14. The result is never below MinMeshStep.
            int count = Convert.ToInt32(Math.Ceiling(Math.PI * (3 * (a + b) - Math.Sqrt((3 * a + b) * (a + 3 * b))) / step)) + 1;
            if (count < MeshParameters<Vector2>.MinMeshStep)
                count = MeshParameters<Vector2>.MinMeshStep;
            return count;
        }

        public int VCount(double step, bool forceSplit)
        {
            // The same perimeter estimate, but for the ellipse through the poles, using the larger
            // of Width and Height with Depth. For half size (3, 2, 1): π(12 − √60) ≈ 13.36, so
            // step 1 gives 14 + 1 = 15.
            double a = (HalfSize.Width > HalfSize.Height) ? HalfSize.Width : HalfSize.Height;
            double b = HalfSize.Depth;

            int count = Convert.ToInt32(Math.Ceiling(Math.PI * (3 * (a + b) - Math.Sqrt((3 * a + b) * (a + 3 * b))) / step)) + 1;
            if (count < MeshParameters<Vector2>.MinMeshStep)
                count = MeshParameters<Vector2>.MinMeshStep;
            return count;
        }

        #endregion

        #region Implement IParametricSurface<Vector3>

        /// <summary>
        /// u wraps around: by the position formulas, u = 0 and u = 2π give the same point.
        /// </summary>
        bool IParametricSurface<Vector3>.UClosed
        { get { return true; } }

        /// <summary>
        /// At v = 0, sin v is 0, so every u lands on the single pole point (0, 0, Depth); the
        /// grouped flags report this collapse.
        /// </summary>
        bool IParametricSurface<Vector3>.VBeginGrouped
        { get { return true; } }

        /// <summary>
        /// At v = π every u likewise collapses to (0, 0, −Depth).
        /// </summary>
        bool IParametricSurface<Vector3>.VEndGrouped
        { get { return true; } }

        public LorsaRa.Common.Containments.IInterval<double> UInterval
        { get { return Ellipse<Vector2>.IntervalT; } }

        public LorsaRa.Common.Containments.IInterval<double> VInterval
        { get { return IntervalV; } }

        /// <summary>
        /// The three PositionX helpers give x = a·cos u·sin v, y = b·sin u·sin v, z = c·cos v. For
        /// example, u = v = π/2 yields (0, b, 0).
        /// </summary>
        public static double PositionX1(double a, double cosU, double sinV)
        { return a * cosU * sinV; }

        public static double PositionX2(double b, double sinU, double sinV)
        { return b * sinU * sinV; }

        public static double PositionX3(double c, double cosV)
        { return c * cosV; }

        void IParametricSurface<Vector3>.Positions(bool transform, Vector2[] uvs, IList<Vector3> positions)
        {
            // Points are appended, so the count before the loop marks where this call's points
            // start; only that range is transformed afterwards.
            int offsetPositions = positions.Count;
            foreach (var t in uvs)
            {
                double u, v;
                if (_flipped)
                {
                    // Flipping measures both parameters from the upper end of their intervals,
                    // which mirrors the traversal direction of the surface.
                    u = UInterval.ToValue - t.X1;
                    v = VInterval.ToValue - t.X2;
                }
                else
                {
                    u = t.X1;
                    v = t.X2;
                }

                var cosV = Math.Cos(v);
                var cosU = Math.Cos(u);

                // v lies in [0, π], where sin v is never negative, so no sign hint is passed.
                var sinV = AngleHelper.SinFromCos(cosV);
                // sin u is positive for u below π and negative above it, so the helper is told
                // which half of the turn u lies in.
                var sinU = AngleHelper.SinFromCos(cosU, u < Math.PI);
                positions.Add(new Vector3(PositionX1(HalfSize.Width, cosU, sinV), PositionX2(HalfSize.Height, sinU, sinV), PositionX3(HalfSize.Depth, cosV)));
            }

            // Transforming is skipped when the caller asks for local coordinates or when no
            // transformation is set.
            if (transform && HasTransformation)
                positions.TransformPoints(Transformation, offsetPositions, positions.Count - offsetPositions);
        }

        void IParametricSurface<Vector3>.Normals(bool transform, Vector2[] uvs, IList<Vector3> normals)
        {
            int offsetNormals = normals.Count;
            foreach (var t in uvs)
            {
                double u, v;
                if (_flipped)
                {
                    u = UInterval.ToValue - t.X1;
                    v = VInterval.ToValue - t.X2;
                }
                else
                {
                    u = t.X1;
                    v = t.X2;
                }

                var cosV = Math.Cos(v);
                var cosU = Math.Cos(u);

                var sinV = AngleHelper.SinFromCos(cosV);
                var sinU = AngleHelper.SinFromCos(cosU, u < Math.PI);

                var location = new Vector3(PositionX1(HalfSize.Width, cosU, sinV), PositionX2(HalfSize.Height, sinU, sinV), PositionX3(HalfSize.Depth, cosV));
                // The normal is the gradient of x²/a² + y²/b² + z²/c², which is the position
                // divided component-wise by the squared half extents. On a sphere of radius r this
                // is p/r², which normalizes to p/r.
                var normal = new Vector3(location.X1 / (HalfSize.Width * HalfSize.Width), location.X2 / (HalfSize.Height * HalfSize.Height), location.X3 / (HalfSize.Depth * HalfSize.Depth));
                normal.Normalize();
                normals.Add(normal);
            }

            // Normals are transformed as vectors rather than points, so the translation part does
            // not move them.
            if (transform && HasTransformation)
                normals.TransformVectors(Transformation, offsetNormals, normals.Count - offsetNormals);
        }

        void IParametricSurface<Vector3>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
        {
            {
                foreach (var t in uvs)
                {
                    double u, v;
                    if (_flipped)
                    {
                        u = UInterval.ToValue - t.X1;
                        v = VInterval.ToValue - t.X2;
                    }
                    else
                    {
                        u = t.X1;
                        v = t.X2;
                    }

                    // Texture coordinates ignore the half size and the transformation: u is scaled
                    // by 1/(2π) and v by 1/π, so u = π, v = π/2 maps to (0.5, 0.5). The flip still
                    // mirrors them.
                    textureCoordinates.Add(new Vector2(u / (2 * Math.PI), v / Math.PI));
                }
            }
        }

        #endregion

        #region Implement IPlaneIntersectable

        /// <summary>
        /// The answer comes from intersecting the plane with BoundingBox, not with the curved
        /// surface itself.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        { return (this.BoundingBox as BoundingBox).Intersection(normal, d, tolerance); }
        #endregion

        #region Implement IIntersectableSource<Vector3>

        public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
        {
            // The ellipsoid's own transformation is combined with the caller's transformation into
            // a single matrix, which the intersectable then uses for every query.
            var m = Transformation.AppendIfNotNull(transformation);
            return new EllipsoidIntersectable(HalfSize, m.ToMatrixD3());
        }

        #endregion

        #region IGeometryWithSurface<Vector3>

        /// <summary>
        /// A surface needs a non-degenerate half size and a Mode that Helper.IsBorder accepts; Mesh
        /// produces nothing otherwise.
        /// </summary>
        public bool IsValidSurface
        { get { return (HalfSize.HasArea && LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsBorder(Mode)); } }

        public Vector3 ClosestPointTo(Vector3 point)
        {
            // The point is taken to local coordinates, where the ellipsoid is axis-aligned at the
            // origin, and the result is taken back afterwards.
            if (HasTransformation)
                InverseTransformation.TransformPoint(ref point);

            // Passing false projects interior points onto the surface as well.
            point = DoClosestPoint(point, false);

            if (HasTransformation)
                Transformation.TransformPoint(ref point);

            return point;
        }

        /// <summary>
        /// Only the flag changes here; the parametric methods pick up the new orientation the next
        /// time they are called.
        /// </summary>
        public void Flip()
        { _flipped = !_flipped; }

        #endregion

        #region IGeometryWithSolid<Vector3>

        public bool IsValidSolid
        {
            get { return HalfSize.HasVolume; }
        }

        /// <summary>
        /// The ellipsoid is the only surface bounding its own solid.
        /// </summary>
        IEnumerable<ISurface<Vector3>> IGeometryWithSurfaceBorder.Border
        { get { yield return this; } }

        #endregion

        #region IClosestPoints<Vector3>

        public Vector3 ClosestPointToSurface(Vector3 point)
        {
            if (HasTransformation)
                InverseTransformation.TransformPoint(ref point);

            // Passing true returns points inside the solid unchanged, so only outside points move
            // onto the surface.
            point = DoClosestPoint(point, true);

            if (HasTransformation)
                Transformation.TransformPoint(ref point);

            return point;
        }

        #endregion

        #region IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>

        /// <summary>
        /// Meshing is delegated to the surface mesher in the parameters, which drives the
        /// parametric members above.
        /// </summary>
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (IsValidSurface)
                parameters.SurfaceMesher.Mesh(this, mesh, parameters);
        }

        #endregion

        #region Implement IGeometry

        public override void Serialize(LorsaRa.Common.XML.ISerializationData data)
        {
            base.Serialize(data);
            // These keys must match the ones that Activator.FillProperties reads back.
            data.AddValueType(_halfSize, "HalfSize");
            data.AddValueType(_mode, "Mode");
            data.AddValueType(_flipped, "Flipped");
        }

        public override void AddSnapData(SnapData<Vector3> snapData)
        {
            // The snap centre is the local origin, moved by the transformation when one is set.
            if (Transformation != null)
                snapData.Center = Transformation.TransformPoint(Vector3.Zero);
            else
                snapData.Center = Vector3.Zero;
        }
        #endregion

        #region Implement HavBoundingRegion<Vector3>

        public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation)
        {
            // The corners already carry the ellipsoid's own transformation, and the extra
            // transformation is applied on top of that.
            Helper.Grow(TransformedCorners, ref minCorner, ref maxCorner, transformation);
        }
        #endregion

        #region Other Methods

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            // The hash bytes are the half size, the mode truncated to a single byte by unchecked,
            // and the flip flag.
            hash.ValueHashCodes.AddRange(_halfSize.GetBytes());
            hash.ValueHashCodes.Add(unchecked((byte)_mode));
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_flipped));
        }

        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, LorsaRa.Math.Geometry.Tolerances tolerances)
        {
            var ellipse = other as Ellipsoid;
            if (ellipse == null)
                return false;

            // The mode must match exactly, while the half sizes only need to agree within
            // DistanceTolerance. Any other geometry type compares unequal.
            return ellipse._mode == _mode
                && ellipse._halfSize.Equals(_halfSize, tolerances.DistanceTolerance);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // A HalfSize change counts as a mesh change; every other property is left to the base
            // class.
            return propertyName == "HalfSize"
            || base.DidMeshChanged(propertyName);
        }

        #endregion Other Methods

        #region Solid methods

        public static bool DoSolidContains(Vector3 halfSize, Vector3 point)
        {
            point.Product(point);
            halfSize.Product(halfSize);
            // This is x²/a² + y²/b² + z²/c² ≤ 1 multiplied through by a²b²c², so no division is
            // needed. For half size (2, 1, 1), the point (1, 0, 0) gives 1 ≤ 4 and is inside,
            // while (2, 1, 0) gives 4 + 4 = 8 > 4 and is outside.
            return (point.X1 * halfSize.X2 * halfSize.X3) +
                   (point.X2 * halfSize.X1 * halfSize.X3) +
                     (point.X3 * halfSize.X1 * halfSize.X2) <= halfSize.X1 * halfSize.X2 * halfSize.X3;

        }

        #endregion

        #region Implementation

        /// <summary>
        /// Each query first maps its input into local space through the inverse of the stored
        /// matrix. Found points and normals are mapped back with the matrix itself.
        /// </summary>
        public class EllipsoidIntersectable : IIntersectable<Vector3>
        {
            readonly Size3 _halfSize;
            readonly MatrixD3 _transformation;

            public EllipsoidIntersectable(Size3 halfSize, MatrixD3 transformation)
            {
                _halfSize = halfSize;
                _transformation = transformation;
            }

            public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                var a = _halfSize.Width;
                var b = _halfSize.Height;
                var c = _halfSize.Depth;

                var aa = a * a;
                var bb = b * b;
                var cc = c * c;

                var dxdx = lineDirection.X1;
                var dydy = lineDirection.X2;
                var dzdz = lineDirection.X3;

                var xox = lineStart.X1;
                var yoy = lineStart.X2;
                var zoz = lineStart.X3;

                var dxdx2 = dxdx * dxdx;
                var dydy2 = dydy * dydy;
                var dzdz2 = dzdz * dzdz;

                var xox2 = xox * xox;
                var yoy2 = yoy * yoy;
                var zoz2 = zoz * zoz;

                var aadydy2 = aa * dydy2;
                var bbdxdx2 = bb * dxdx2;

                var aabb = aa * bb;

                var dxdxxox = dxdx * xox;
                var dydyyoy = dydy * yoy;
                var dzdzzoz = dzdz * zoz;

                // det is (B² − A·C)/(a²b²c²) for the quadratic A·t² + 2B·t + C = 0 that comes from
                // putting start + t·direction into the ellipsoid equation. Its sign tells whether
                // the line meets the ellipsoid; det ≥ 0 means it touches or crosses it.
                var det = (-aadydy2 - bbdxdx2) * zoz2 + (aa * dydyyoy + bb * dxdxxox) * 2.0 * dzdzzoz
                        + (-aa * dzdz2 - cc * dxdx2) * yoy2
                        + (-bb * dzdz2 - cc * dydy2) * xox2
                        + aabb * dzdz2
                        + cc * (2.0 * dxdxxox * dydyyoy + aa * dydy2 + bb * dxdx2);

                if (det >= 0.0)
                {
                    var sqrt = Math.Sqrt(det);
                    var bdc = a * b * c * sqrt;

                    // bx is B, the linear coefficient, and qaaec is A, the leading coefficient. A
                    // is zero for a zero direction, and then there is no quadratic to solve, so
                    // the method returns.
                    var bx = aabb * dzdzzoz + cc * (aa * dydyyoy + bb * dxdxxox);
                    var qaaec = aabb * dzdz2 + cc * (aadydy2 + bbdxdx2);

                    if (qaaec == 0.0)
                        return;

                    var aqaec = 1.0 / qaaec;

                    // t = (−B ± abc·√det)/A. For a unit sphere, start (−2, 0, 0) and direction (1,
                    // 0, 0): B = −2, A = 1, det = 1, so t = 1 and t = 3, giving the points (−1, 0,
                    // 0) and (1, 0, 0).
                    var os = new[] { (-bdc - bx) * aqaec, (bdc - bx) * aqaec };
                    // The root with the smaller absolute t, the one nearer lineStart in parameter
                    // terms, is handled first.
                    if (Math.Abs(os[0]) > Math.Abs(os[1]))
                        LorsaRa.Common.Collections.Helper.Swap(os, 0, 1);

                    foreach (var t in os)
                    {
                        // A ray keeps t ≥ 0 and a segment keeps 0 ≤ t ≤ 1, since its direction
                        // spans the whole segment. Any other line type keeps both roots. In the
                        // example above, a segment keeps only t = 1.
                        if (lineType == LineTypes.Ray)
                        {
                            if (t < 0)
                                continue;
                        }
                        else if (lineType == LineTypes.Segment)
                        {
                            if ((t < 0) || (t > 1))
                                continue;
                        }

                        var point = lineStart + t * lineDirection;
                        // The normal is the local gradient, as in Normals, and it is moved back to
                        // world space together with the point.
                        var normal = new Vector3(point.X1 / aa, point.X2 / bb, point.X3 / cc).Normalized;

                        _transformation.TransformLine(ref point, ref normal);
                        buffer.Add(new PointIntersection<Vector3>(point, normal));
                    }
                }
            }

            /// <summary>
            /// This uses the same quadratic as IntersectionPoints but returns as soon as one root
            /// passes the line-type filter, without building any points.
            /// </summary>
            public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
            {
                _transformation.Inverse.TransformLine(ref lineStart, ref lineDirection);

                var a = _halfSize.Width;
                var b = _halfSize.Height;
                var c = _halfSize.Depth;

                var aa = a * a;
                var bb = b * b;
                var cc = c * c;

                var dxdx = lineDirection.X1;
                var dydy = lineDirection.X2;
                var dzdz = lineDirection.X3;

                var xox = lineStart.X1;
                var yoy = lineStart.X2;
                var zoz = lineStart.X3;

                var dxdx2 = dxdx * dxdx;
                var dydy2 = dydy * dydy;
                var dzdz2 = dzdz * dzdz;

                var xox2 = xox * xox;
                var yoy2 = yoy * yoy;
                var zoz2 = zoz * zoz;

                var aadydy2 = aa * dydy2;
                var bbdxdx2 = bb * dxdx2;

                var aabb = aa * bb;

                var dxdxxox = dxdx * xox;
                var dydyyoy = dydy * yoy;
                var dzdzzoz = dzdz * zoz;

                var det = (-aadydy2 - bbdxdx2) * zoz2 + (aa * dydyyoy + bb * dxdxxox) * 2.0 * dzdzzoz
                        + (-aa * dzdz2 - cc * dxdx2) * yoy2
                        + (-bb * dzdz2 - cc * dydy2) * xox2
                        + aabb * dzdz2
                        + cc * (2.0 * dxdxxox * dydyyoy + aa * dydy2 + bb * dxdx2);

                if (det >= 0.0)
                {
                    var sqrt = Math.Sqrt(det);
                    var bdc = a * b * c * sqrt;

                    var bx = aabb * dzdzzoz + cc * (aa * dydyyoy + bb * dxdxxox);
                    var qaaec = aabb * dzdz2 + cc * (aadydy2 + bbdxdx2);

                    if (qaaec == 0.0)
                        return false;

                    var aqaec = 1.0 / qaaec;

                    var os = new[] { (-bdc - bx) * aqaec, (bdc - bx) * aqaec };
                    if (Math.Abs(os[0]) > Math.Abs(os[1]))
                        LorsaRa.Common.Collections.Helper.Swap(os, 0, 1);

                    foreach (var t in os)
                    {
                        if (lineType == LineTypes.Ray)
                        {
                            if (t < 0)
                                continue;
                        }
                        else if (lineType == LineTypes.Segment)
                        {
                            if ((t < 0) || (t > 1))
                                continue;
                        }

                        return true;
                    }
                }
                return false;
            }

            public bool Intersects(Vector3 point, double tolerance)
            {
                _transformation.Inverse.TransformPoint(ref point);
                return DoSolidContains(point, tolerance);
            }

            public bool SolidContains(Vector3 point, double tolerance)
            {
                _transformation.Inverse.TransformPoint(ref point);
                return DoSolidContains(point, tolerance);
            }

            /// <summary>
            /// A point lies on the surface when it is inside the ellipsoid grown by tolerance but
            /// not inside the one shrunk by 1.1 times tolerance. For a unit sphere with tolerance
            /// 0.01, radius 0.995 passes and radius 0.9 fails.
            /// </summary>
            public bool SurfaceContains(Vector3 point, double tolerance)
            {
                _transformation.Inverse.TransformPoint(ref point);
                if (!DoSolidContains(point, tolerance))
                    return false;

                // When any half extent is below tolerance, the shrunk ellipsoid would have zero or
                // negative extents, so every point inside the grown one counts as on the surface.
                if ((_halfSize.Width < tolerance)
                    || (_halfSize.Height < tolerance)
                    || (_halfSize.Depth < tolerance))
                    return true;

                return !DoSolidContains(point, -tolerance * 1.1);
            }

            /// <summary>
            /// An ellipsoid has no curve part, so no point ever lies on a curve.
            /// </summary>
            public bool CurveContains(Vector3 point, double tolerance)
            { return false; }

            /// <summary>
            /// Adds tolerance to every half extent, and a negative tolerance shrinks them; the
            /// static test then runs on the adjusted size.
            /// </summary>
            protected bool DoSolidContains(Vector3 point, double tolerance)
            {
                var halfSize = _halfSize;
                halfSize.Width += tolerance;
                halfSize.Height += tolerance;
                halfSize.Depth += tolerance;

                return Ellipsoid.DoSolidContains((Vector3)halfSize, point);
            }
        }

        public class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            { return new Ellipsoid(); }

            public override void FillProperties(LorsaRa.Common.XML.IDeserializationData data, object item)
            {
                // Mode and HalfSize go through their setters, while the flip flag is written
                // straight to the field and defaults to false when the key is absent.
                base.FillProperties(data, item);
                (item as Ellipsoid).Mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
                (item as Ellipsoid).HalfSize = (Size3)data.GetPropertyValue("HalfSize");
                (item as Ellipsoid)._flipped = data.GetPropertyValue<bool>("Flipped", false);
            }
        }

        Vector3 DoClosestPoint(Vector3 point, bool asSolid)
        {
            // With asSolid, points inside the solid are returned unchanged; otherwise they go onto the
            // surface like outer points.
            if (asSolid && DoSolidContains((Vector3)HalfSize, point))
                return point;

            // For a sphere the nearest surface point lies on the ray from the centre through the
            // point. With radius 2, the point (3, 0, 4) gives (0.6, 0, 0.8)·2 = (1.2, 0, 1.6).
            if (IsSphere)
                return point.Normalized * HalfSize.Width;

            throw new NotImplementedException();
        }
        #endregion
    }
}
