/*
 * Wraps a math-layer path extrusion so it can take part in the modelling layer's property, change
 * and mesh machinery. The constructor builds the math object from a base shape, a path curve and a
 * closed flag. After that, nearly every member forwards to MathGeometry, many of them after
 * casting it to ExtrudedGeometry. Changes to Mode and Base go through SetValue, and DidMeshChanged
 * decides which property names force a re-mesh. The nested Activator rebuilds an instance from a
 * stored math geometry.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3
{
    public class ExtrudedGeometryPath : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryPath, Vector3>, IGeometryWithBorderMode<ISurface<Vector3>, Vector3>, IExtrudedGeometry
    {
        /// <summary>
        /// bottom is cast to the math-layer IExtrudable before the math object is created; closed
        /// defaults to false.
        /// </summary>
        public ExtrudedGeometryPath(IExtrudable bottom, ICurve<Vector3> extrusionPath, bool closed = false)
            : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryPath((LorsaRa.Math.LinearAlgebra.Geometry.D3.IExtrudable) bottom, extrusionPath, closed))
        { }

        protected ExtrudedGeometryPath(LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryPath geometry)
            : base(geometry)
        { }

        public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryPath, Vector3>.Activator
        {
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                // The stored "MathGeometry" value is cast directly, so a value of the wrong type
                // throws InvalidCastException instead of producing a half-built instance.
                return new ExtrudedGeometryPath((LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryPath)data.GetPropertyValue("MathGeometry"));
            }
        }
        

        /// <summary>
        /// Hides the base member with a narrower type. The 'as' cast yields null if the base region
        /// is not an IBoundingRegion.
        /// </summary>
        public IBoundingRegion BoundingRegion
        {
            get { return base.BoundingRegion as IBoundingRegion; }
        }

        public GeometryWithBorderModes Mode
        {
            // Mode, Flip, Mesh, Base and Intersection cast MathGeometry to ExtrudedGeometry
            // directly. That cast throws InvalidCastException if the math object is not one.
            get { return ((ExtrudedGeometry) MathGeometry).Mode; }
            set { SetValue("Mode", value, ((ExtrudedGeometry) MathGeometry).Mode, () => ((ExtrudedGeometry) MathGeometry).Mode = value, false); }
        }

        /// <summary>
        /// Surface and solid queries are implemented explicitly per interface. They forward to
        /// MathGeometry cast to that interface, without going through ExtrudedGeometry.
        /// </summary>
        bool ISurface<Vector3>.IsValid
        {
            get { return ((ISurface<Vector3>) MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder
        {
            get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).HasBorder; }
        }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border
        {
            get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).Border; }
        }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ISurface<Vector3>) MathGeometry).ClosestPointTo(point);
        }

        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ISurface<Vector3>) MathGeometry).Contains(point, tolerance);
        }

        /// <summary>
        /// Flip, Mesh and Intersection call the math object directly, without SetValue, so no
        /// property change is raised here.
        /// </summary>
        public void Flip()
        {
            ((ExtrudedGeometry) MathGeometry).Flip();
        }

        bool ISolid<Vector3>.IsValid
        {
            get { return ((ISolid<Vector3>) MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder
        {
            get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).HasBorder; }
        }

        IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border
        {
            get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).Border; }
        }

        Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point)
        {
            return ((ISolid<Vector3>) MathGeometry).ClosestPointTo(point);
        }

        bool ISolid<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return ((ISolid<Vector3>) MathGeometry).Contains(point, tolerance);
        }

        public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            ((ExtrudedGeometry) MathGeometry).Mesh(mesh, parameters);
        }

        /// <summary>
        /// The setter goes through SetValue, so assigning a new base raises a "Base" change and
        /// marks the mesh as changed.
        /// </summary>
        public LorsaRa.Math.LinearAlgebra.Geometry.D3.IExtrudable Base
        {
            get { return ((ExtrudedGeometry) MathGeometry).Base; }
            set { SetValue("Base", value, ((ExtrudedGeometry) MathGeometry).Base, () => ((ExtrudedGeometry) MathGeometry).Base = value); }
        }

        public PlaneIntersection Intersection(Plane plane, double tolerance)
        {
            return ((ExtrudedGeometry) MathGeometry).Intersection(plane, tolerance);
        }

        /// <summary>
        /// Adds no snap points, leaving the list unchanged.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
        { }

        /// <summary>
        /// A "Size" or "Base" change always counts as a mesh change; every other property falls
        /// back to the base rule.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            // The string match is ordinal and case-sensitive, so "base" or "size" falls through to
            // the base rule.
            if (propertyName == "Size" || propertyName == "Base")
                return true;

            return base.DidMeshChanged(propertyName);
        }
    }
}
