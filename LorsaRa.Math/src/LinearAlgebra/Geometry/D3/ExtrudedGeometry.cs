namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    using System;
    using System.Collections.Generic;
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Common.XML;
    using LorsaRa.Math.Geometry;

    /// <summary>
    /// Extruded geometries provide basic functionality for the implementation of
    /// extruded geometry classes.
    /// </summary>
    public abstract class ExtrudedGeometry : GeometryWithTransformation<Vector3>, IExtrudedGeometry
    {
        #region Declarations

        /// <summary>
        /// The constant for the <see cref="Base"/> <see cref="IProperty"/>.
        /// </summary>
        public static readonly IProperty BaseProperty;

        TriangleMesh _geometryMesh;
        List<ISurface<Vector3>> _border;
        bool _flipped;
        GeometryWithBorderModes _mode;
        IExtrudable _base;

        #endregion Declarations

        #region Constructors

        /// <summary>
        /// The Base property is registered against ExtrudedGeometryVector.
        /// </summary>
        static ExtrudedGeometry()
        {
            BaseProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ExtrudedGeometryVector>(
                "Base",
                false,
                false,
                new ResourceValue<string>("ExtrudedGeometryBase"));
        }
        ///<summary>
        /// Creates a new instance of the <see cref="ExtrudedGeometry"/> class using the localized name.
        ///</summary>
        ///<param name="baseGeometry">The base geometry. Can not be <strong>null</strong>.</param>       
        ///<exception cref="ArgumentNullException">The <paramref name="baseGeometry"/> is <strong>null</strong>.</exception>        
        protected ExtrudedGeometry(IExtrudable baseGeometry)
        {
            // Base must never be null. The hash, equality and border code dereference it without
            // checks.
            ValidationHelper.ValidateNonNullArgument(baseGeometry, "baseGeometry");

            _base = baseGeometry;
            // Subscribes to both property sub-changes and mesh changes of the base. Either one
            // drops the cached mesh and border.
            RegisterSubChange(true, _base, "Base");
            RegisterBaseChanges(null, _base as IMeshable);
        }
        #endregion Constructors

        #region Properties

        ///<summary>
        ///Defines the extrusion <see cref="GeometryWithBorderModes"/>.
        ///</summary>
        public GeometryWithBorderModes Mode
        {
            get { return _mode; }
            set
            {
                SetValue("Mode", _mode != value, value, ref _mode, false);
            }
        }

        ///<summary>
        ///A <strong>localized human readable name</strong> of the geometry.
        ///</summary>
        public override string Name
        { get { return ResourceValue<string>.GetValue("ExtrudedGeometry"); } }

        /// <summary>
        /// The base of the extrusion. Can not be <strong>null</strong>.
        /// </summary>        
        /// <exception cref="ArgumentNullException">The <paramref name="value"/> is <strong>null</strong>.</exception>        
        public IExtrudable Base
        {
            get { return _base; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Base");
                // The final argument marks Base as a sub-object. DoOnPropertyChanged then moves
                // the mesh-change subscription from the old base to the new one.
                SetValue("Base", value != _base, value, ref _base, true);
            }
        }

        ///<summary>
        ///The number of all values (component values of <see cref="Vector{T}"/> or the number of parameters of the geometry.
        ///</summary>
        public override int Dimension
        { get { return 3; } }

        /// <summary>
        /// Indicates whether the normals of the <see cref="ExtrudedGeometry"/> are inverted.
        /// </summary>
        public bool Flipped
        { get { return _flipped; } }

        ///<summary>
        /// Gets the available <see cref="IProperty"/>'s.
        ///</summary>
        public override IEnumerable<IProperty> AvailableProperties
        { get { return base.AvailableProperties.Concat(new[] { BaseProperty, }); } }

        #region IGeometryWithSurface<Vector3>

        ///<summary>
        ///There exist two-dimensional valid surfaces or not.
        ///</summary>
        public bool IsValidSurface
        {
            get { return Base.IsValidSurface && LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsBorder(Mode); }
        }

        ///<summary>
        ///Flips the surface.
        ///</summary>
        public void Flip()
        {
            // The border surfaces and the cached mesh depend on orientation, so they are rebuilt
            // on the next access.
            _flipped = !_flipped;
            InvalidateCachedValues();
        }

        #endregion

        #region Implement IGeometryWithSolid<Vector3>

        ///<summary>
        /// There exist a valid solid or not.
        ///</summary>
        public bool IsValidSolid
        {
            get { return IsSolidValid; }
        }

        IEnumerable<ISurface<Vector3>> IGeometryWithSurfaceBorder.Border
        { get { return SolidBorder; } }

        #endregion

        #endregion //Properties

        #region Implement IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>

        ///<summary>
        /// Meshes the triangles for this geometry, based on the given arguments.
        ///</summary>
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            //if we need specific meshes for this extrusion we stop here, else we will mesh the border
            if (parameters.SurfaceMesher.Mesh(this, mesh, parameters))
                return;

            foreach (var stitchable in ((IGeometryWithSurfaceBorder)this).Border)
                stitchable.Mesh(mesh, parameters);
        }
        #endregion

        #region Implement IGeometry

        public override void InvalidateCachedValues()
        {
            base.InvalidateCachedValues();

            // Both caches are rebuilt lazily by GeometryMesh and SolidBorder.
            _geometryMesh = null;
            _border = null;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_mode, "Mode");
            data.Add(_base, "Base", SerializationType.Unknown);
            data.Add(_flipped, "Flipped", SerializationType.Unknown);
        }

        #endregion

        #region Geometry abstract methods

        #region Implement IArea

        public abstract bool HasArea { get; }

        public abstract double Area { get; }

        #endregion

        #region Implement IPlaneIntersectable

        public abstract PlaneIntersection Intersection(Vector3 normal, double d, double tolerance);
        #endregion

        #region IGeometryWithSurface<Vector3>

        protected abstract bool IsSolidValid { get; }

        protected abstract List<ISurface<Vector3>> CreateBorder();
        #endregion

        #region IGeometryWithSolid<Vector3>

        protected abstract bool SolidContains(Vector3 point, double tolerance);

        #endregion

        #endregion

        #region Other methods

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            hash.ValueHashCodes.Add(unchecked((byte)_mode));
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_flipped));
            // The base's type is hashed with its values, so equal-valued bases of different types
            // give different hashes.
            hash.Types.Add(_base.GetType());
            _base.FillGeometryHashCode(hash);
        }

        ///<summary>
        /// Gets a <see cref="TriangleMesh"/> that defines the mesh of the extruded geometry
        /// determined by the properties <see cref="MeshParameters"/> and <see cref="Base"/>.
        ///</summary>
        protected IPolygonMesh<Vector3> GeometryMesh
        {
            get
            {
                // Two cache levels: the instance field first, then the shared MeshCache keyed by
                // this geometry and the mesh-parameter hash. A freshly built mesh is stored in
                // both.
                if (_geometryMesh == null)
                {
                    var meshParameters = MeshParameters;
                    var key = MeshCache<TriangleMesh>.CreateMeshKey(this, meshParameters.ValueHash, typeof(TriangleMesh));
                    _geometryMesh = MeshCache<TriangleMesh>.Instance.GetCachedMesh(key);
                    if (_geometryMesh == null)
                    {
                        _geometryMesh = Helper.ToTriangles(this, meshParameters);
                        // The mesh is stored untransformed, so cached meshes hold local
                        // coordinates.
                        _geometryMesh.ApplyTransformation(false);
                        MeshCache<TriangleMesh>.Instance.Add(key, _geometryMesh);
                    }
                }

                return _geometryMesh;
            }
        }

        ///<summary>
        /// Gets the currently defined <see cref="SolidBorder"/>.
        ///</summary>
        protected List<ISurface<Vector3>> SolidBorder
        {
            get
            {
                if (_border == null)
                {
                    _border = CreateBorder();
                }
                return _border;
            }
        }

        protected ISurfaceMeshParameters<Vector3> MeshParameters
        {
            get
            {
                // The step is one twentieth of the smallest bounding half size; for example, a min
                // half size of 4 gives a step of 0.2. A missing or flat bounding box falls back to
                // a step of 1.
                var defaultStep = 1d;
                var bb = BoundingBox;
                if (bb != null)
                {
                    var min = bb.HalfSize.MinComponent;
                    if (min > 0)
                        defaultStep = min / 20;
                }

                return new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(defaultStep), new UniformParametricSurfaceMesher(defaultStep, false), 100);
            }
        }

        protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, Tolerances tolerances)
        {
            var eg = other as ExtrudedGeometry;
            if (eg == null)
                return false;

            // Only the bases are compared. Mode, flip state and transformation are not part of
            // this test.
            return _base.Equals(eg.Base);
        }

        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as ExtrudedGeometry;
            // The clone gets its own copy of the base. Handlers are then hooked onto that copy, so
            // the clone does not react to changes of the original's base.
            result._base = LorsaRa.Common.Helper.CloneOrDefault(_base, null);
            result.RegisterBaseChanges(null, result.Base as IMeshable);
            result.RegisterSubChange(true, result.Base, "Base");

            return result;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == "Base")
                RegisterBaseChanges(oldValue as IMeshable, newValue as IMeshable);
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            // Only changes coming from the current base invalidate the caches.
            if (sender == _base)
            {
                InvalidateCachedValues();
            }
        }

        #region Base-Mesh reactions

        void OnBaseMeshChanged(object sender, EventArgs e)
        {
            // A base mesh change is reported as a sub-change first, then the caches are dropped
            // and mesh listeners of this geometry are notified.
            OnSubChanged(sender, e, "Base");
            InvalidateCachedValues();

            OnMeshChanged();
        }

        void RegisterBaseChanges(IMeshable oldValue, IMeshable newValue)
        {
            // The old base is unhooked before the new one is hooked, so a replaced base no longer
            // invalidates this geometry.
            if (oldValue != null)
                oldValue.MeshChanged -= OnBaseMeshChanged;

            if (newValue != null)
                newValue.MeshChanged += OnBaseMeshChanged;
        }
        #endregion

        #endregion

        #region Implementation

        public abstract new class Activator : GeometryWithTransformation<Vector3>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                // Mode and Flipped are written to the fields directly, so deserialization raises
                // no change events and does not invalidate anything. A missing Flipped element
                // reads as false.
                base.FillProperties(data, item);
                (item as ExtrudedGeometry)._mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
                (item as ExtrudedGeometry)._flipped = data.GetPropertyValue<bool>("Flipped", false);
            }
        }

        #endregion
    }
}
