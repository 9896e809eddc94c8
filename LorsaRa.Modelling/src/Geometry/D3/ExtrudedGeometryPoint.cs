/*
 * Wraps a math-layer extruded point geometry in a modelling object that adds change notification,
 * mesh invalidation and deserialization. Nearly every query, including the surface and solid
 * members, is forwarded to the wrapped MathGeometry, so the wrapper keeps no geometric state of
 * its own. Mode and Base writes go through SetValue with the current value read from MathGeometry,
 * and DidMeshChanged decides which property names count as mesh changes. The nested Activator
 * rebuilds an instance from a serialized MathGeometry.
 */
namespace LorsaRa.Modelling.Geometry.D3
{
    using System.Collections.Generic;
    using LorsaRa.Common.XML;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Math.LinearAlgebra.Geometry.D3;
    using MG = LorsaRa.Math.LinearAlgebra.Geometry.D3;

    public class ExtrudedGeometryPoint :
        GeometryWithTransformation<MG.ExtrudedGeometryPoint, Vector3>,
        MG.IExtrudedGeometry
    {
        public ExtrudedGeometryPoint(MG.IExtrudable bottom, Vector3 extrusionPoint)
            : base(new MG.ExtrudedGeometryPoint(bottom, extrusionPoint))
        { }

        public ExtrudedGeometryPoint(IExtrudable bottom, double height)
            : base(new MG.ExtrudedGeometryPoint(bottom, height))
        { }

        protected ExtrudedGeometryPoint(MG.ExtrudedGeometryPoint geometry)
            : base(geometry)
        { }

        /// <summary>
        /// The cast uses as, so callers get null when the inherited bounding region is not an
        /// IBoundingRegion.
        /// </summary>
        public MG.IBoundingRegion BoundingRegion { get { return base.BoundingRegion as MG.IBoundingRegion; } }
        public GeometryWithBorderModes Mode
        {
            get { return this.MathGeometry.Mode; }
            set
            {
                // SetValue receives the new and current Mode plus a closure that does the actual
                // write to MathGeometry. Mode is not in this class's DidMeshChanged list, so
                // whether it counts as a mesh change rests on base.DidMeshChanged.
                this.SetValue("Mode", value, this.MathGeometry.Mode, () =>
                {
                    this.MathGeometry.Mode = value;
                });
            }
        }

        /// <summary>
        /// ISurface and ISolid both declare IsValid, ClosestPointTo and Contains, and the two
        /// IGeometryWithBorder views differ only in border element type, so these members are
        /// explicit implementations; each casts MathGeometry to the same interface so its matching
        /// implementation answers.
        /// </summary>
        bool ISurface<Vector3>.IsValid { get { return ((ISurface<Vector3>)this.MathGeometry).IsValid; } }
        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)this.MathGeometry).HasBorder; } }
        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>)this.MathGeometry).Border; } }
        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return ((ISurface<Vector3>)this.MathGeometry).ClosestPointTo(point); }
        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance) { return ((ISurface<Vector3>)this.MathGeometry).Contains(point, tolerance); }
        /// <summary>
        /// Flip and Mesh call MathGeometry directly instead of going through SetValue, so they
        /// raise no property notification.
        /// </summary>
        public void Flip() { this.MathGeometry.Flip(); }
        bool ISolid<Vector3>.IsValid { get { return ((ISolid<Vector3>)this.MathGeometry).IsValid; } }
        bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>)this.MathGeometry).HasBorder; } }
        IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>)this.MathGeometry).Border; } }
        Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point) { return ((ISolid<Vector3>)this.MathGeometry).ClosestPointTo(point); }
        bool ISolid<Vector3>.Contains(Vector3 point, double tolerance) { return ((ISolid<Vector3>)this.MathGeometry).Contains(point, tolerance); }
        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters) { this.MathGeometry.Mesh(mesh, parameters); }


        /// <summary>
        /// Setting Base goes through SetValue so listeners get a "Base" notification and the mesh
        /// is invalidated.
        /// </summary>
        public MG.IExtrudable Base
        {
            get { return this.MathGeometry.Base; }
            set
            {
                this.SetValue("Base", value, this.MathGeometry.Base, () =>
                {
                    this.MathGeometry.Base = value;
                });
            }
        }

        public MG.PlaneIntersection Intersection(MG.Plane plane, double tolerance)
        {
            return this.MathGeometry.Intersection(plane, tolerance);
        }

        /// <summary>
        /// Only "Size" and "Base" are added to the base class's mesh-affecting properties.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return propertyName == "Size" || propertyName == "Base" || base.DidMeshChanged(propertyName);
        }

        /// <summary>
        /// Contributes no snap points and leaves the caller's list unchanged.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<System.Tuple<Vector3, SnapPointType>> snapPoints)
        { }

        public class Activator : Geometry<MG.ExtrudedGeometryPoint, Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Uses the protected constructor with the deserialized MathGeometry; the cast
                // throws InvalidCastException if the stored value is a non-null object of another
                // type.
                return new ExtrudedGeometryPoint((MG.ExtrudedGeometryPoint)(data.GetPropertyValue("MathGeometry")));
            }
        }
    }
}
