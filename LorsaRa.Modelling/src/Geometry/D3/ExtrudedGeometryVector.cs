/*
 * Wraps a math-layer extruded vector geometry in a modelling object with named Base and Height
 * property descriptors, change notification and deserialization. Reads and the surface and solid
 * queries are forwarded to MathGeometry, while writes to Mode, Base and Height go through
 * SetValue. The object also listens to its base profile: every constructor subscribes to the
 * current Base's MeshChanged, DoOnPropertyChanged moves that subscription when Base is replaced,
 * and OnBaseMeshChanged relays a base mesh change as this object's own after clearing cached
 * values. Snap points are taken from the bottom and top profiles.
 */
namespace LorsaRa.Modelling.Geometry.D3
{
    using System;
    using System.Collections.Generic;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Common.XML;
    using LorsaRa.Math;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Math.LinearAlgebra.Geometry.D3;
    using MG = LorsaRa.Math.LinearAlgebra.Geometry.D3;
    public class ExtrudedGeometryVector :
        GeometryWithTransformation<MG.ExtrudedGeometryVector, Vector3>, ISurface<Vector3>, ISolid<Vector3>
    {
        /// <summary>
        /// Descriptors built once in the static constructor and exposed through
        /// AvailableProperties.
        /// </summary>
        public static readonly IProperty BaseProperty;
        public static readonly IProperty HeightProperty;
        static ExtrudedGeometryVector()
        {
            // Both descriptors carry resource values, and Height's metadata is additionally tagged
            // with the SI metre quality.
            BaseProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ExtrudedGeometryVector>("Base", resource: new LorsaRa.Math.ResourceValue<string>("ExtrudedGeometryBase"));
            HeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ExtrudedGeometryVector>("Height", true, resource: new LorsaRa.Common.Collections.ResourceValue<string>("Height"));
            LorsaRa.Common.Metadata.Quality[HeightProperty.Metadata] = LorsaRa.Physics.Qualities.SI.Base.Meter;
        }

        public ExtrudedGeometryVector(IExtrudable bottom, double height, bool bidirectional = false)
            : base(new MG.ExtrudedGeometryVector(bottom, height, bidirectional))
        {
            // Base reads the geometry the base constructor just stored; null is passed as the old
            // value because nothing has been subscribed yet, and this lets later edits to the
            // profile reach this object.
            this.RegisterBaseChanges(null, Base);
        }

        public ExtrudedGeometryVector(IExtrudable bottom, Vector3 extrusionVector, bool bidirectional = false)
            : base(new MG.ExtrudedGeometryVector(bottom, extrusionVector, bidirectional))
        {
            this.RegisterBaseChanges(null, Base);
        }

        protected ExtrudedGeometryVector(MG.ExtrudedGeometryVector geometry)
            : base(geometry)
        {
            this.RegisterBaseChanges(null, Base);
        }

        public MG.IBoundingRegion BoundingRegion { get { return base.BoundingRegion as MG.IBoundingRegion; } }
        public GeometryWithBorderModes Mode
        {
            get { return this.MathGeometry.Mode; }
            set
            {
                this.SetValue("Mode", value, this.MathGeometry.Mode, () =>
                {
                    this.MathGeometry.Mode = value;
                }, true);
            }
        }

        /// <summary>
        /// Explicit implementations are needed because ISurface and ISolid share member names; each
        /// forwards through a cast of MathGeometry to the same interface.
        /// </summary>
        bool ISurface<Vector3>.IsValid { get { return ((ISurface<Vector3>)this.MathGeometry).IsValid; } }
        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)this.MathGeometry).HasBorder; } }
        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)this.MathGeometry).Border; } }
        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return ((ISurface<Vector3>)this.MathGeometry).ClosestPointTo(point); }
        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance) { return ((ISurface<Vector3>)this.MathGeometry).Contains(point, tolerance); }
        public void Flip() { this.MathGeometry.Flip(); }
        bool ISolid<Vector3>.IsValid { get { return ((ISolid<Vector3>)this.MathGeometry).IsValid; } }
        bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>)this.MathGeometry).HasBorder; } }
        IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>)this.MathGeometry).Border; } }
        Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point) { return ((ISolid<Vector3>)this.MathGeometry).ClosestPointTo(point); }
        bool ISolid<Vector3>.Contains(Vector3 point, double tolerance) { return ((ISolid<Vector3>)this.MathGeometry).Contains(point, tolerance); }
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters) { this.MathGeometry.Mesh(mesh, parameters); }


        public IExtrudable Base
        {
            // Returns null when the math base is not an IExtrudable.
            get { return this.MathGeometry.Base as IExtrudable; }
            set
            {
                // The second argument is a reference-inequality test against the current Base, so
                // assigning the same instance is reported as no change.
                this.SetValue("Base", value != this.Base, value, this.Base, () =>
                {
                    this.MathGeometry.Base = value;
                }, true);
            }
        }

        public IExtrudable Bottom { get { return this.MathGeometry.Bottom as IExtrudable; } }
        public IExtrudable Top { get { return this.MathGeometry.Top as IExtrudable; } }

        public double Height
        {
            get { return this.MathGeometry.Height; }
            set
            {
                // The change test compares doubles exactly: setting 2.0 over 2.0 is no change,
                // while 2.0000001 over 2.0 is a change.
                this.SetValue("Height", value != this.Height, value, this.Height, () =>
                {
                    this.MathGeometry.Height = value;
                });
            }
        }

        /// <summary>
        /// This wrapper has no setter; the value comes from the constructor argument or from the
        /// deserialized geometry.
        /// </summary>
        public bool Bidirectional { get { return this.MathGeometry.Bidirectional; } }

        public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Adds the Base and Height descriptors to the inherited list of properties.
                return LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, BaseProperty, HeightProperty);
            }
        }

        public MG.PlaneIntersection Intersection(MG.Plane plane, double tolerance)
        {
            return this.MathGeometry.Intersection(plane, tolerance);
        }

        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        {
            // Bottom's snap points are added first, then Top's.
            snapPoints.Add(this.Bottom.SnapPoints);
            snapPoints.Add(this.Top.SnapPoints);
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base handler runs first, so the subscription is moved only after the inherited
            // handling is done.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // The as IMeshable casts turn values of any other type into null, and
            // RegisterBaseChanges skips null, so nothing is subscribed or removed for them.
            if (propertyName == "Base")
                this.RegisterBaseChanges(oldValue as IMeshable, newValue as IMeshable);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            return propertyName == "Height" || propertyName == "Base" || base.DidMeshChanged(propertyName);
        }

        private void OnBaseMeshChanged(object sender, System.EventArgs e)
        {
            // Cached values are cleared before OnMeshChanged, so anything reacting to the
            // notification does not read results computed from the old base.
            this.InvalidateCachedValues();
            this.OnMeshChanged();
        }

        private void RegisterBaseChanges(IMeshable oldValue, IMeshable newValue)
        {
            // Unsubscribing the replaced profile stops it from still triggering this object, and
            // drops the delegate through which its event refers to this object.
            if (oldValue != null)
                oldValue.MeshChanged -= this.OnBaseMeshChanged;
            if (newValue != null)
                newValue.MeshChanged += this.OnBaseMeshChanged;
        }



        public class Activator : Geometry<MG.ExtrudedGeometryVector, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Goes through the protected constructor, which also subscribes to the
                // deserialized base's MeshChanged.
                return new ExtrudedGeometryVector((MG.ExtrudedGeometryVector)(data.GetPropertyValue("MathGeometry")));
            }
        }
    }
}
