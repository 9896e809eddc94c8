/*
 * Wraps a math-layer 3D polygon so the modelling layer can use it as a closed, bordered surface
 * that can be extruded and collapsed to 2D. Nearly every member forwards to the wrapped
 * MathGeometry. Casts to a surface interface pick the surface version of members that the
 * curve-based PolylineBase also defines. Mode is the only setter, and it goes through SetValue
 * rather than assigning the math object directly.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using IGeometry=LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry;

namespace LorsaRa.Modelling.Geometry.D3
{
	public class Polygon : PolylineBase<Math.LinearAlgebra.Geometry.D3.Polygon>, 
                           IGeometryWithBorderMode<ICurve<Vector3>, Vector3>, IExtrudable, I2DCollapsible
	{
        /// <summary>
        /// Rebuilds a Polygon during deserialization from the math polygon stored under the
        /// "MathGeometry" property, using the protected constructor.
        /// </summary>
        public new class Activator : PolylineBase<Math.LinearAlgebra.Geometry.D3.Polygon>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Polygon((Math.LinearAlgebra.Geometry.D3.Polygon)data.GetPropertyValue("MathGeometry"));
            }
        }

        /// <summary>
        /// An empty Vector3 array gives a polygon with no points, so callers can add vertices later
        /// through Points.
        /// </summary>
        public Polygon() : this(new Vector3[0]) {}
		public Polygon(INotifyChangeList<Vector3> points) : base(new Math.LinearAlgebra.Geometry.D3.Polygon(points)) { }
		public Polygon(params Vector3[] points) : base(new Math.LinearAlgebra.Geometry.D3.Polygon(points)) { }
        protected Polygon(Math.LinearAlgebra.Geometry.D3.Polygon geometry) : base(geometry) { }

        public Plane Plane { get { return MathGeometry.Plane; } }
        public bool IsConvex { get { return MathGeometry.IsConvex; } }
        
        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            // SetValue receives the property name, the new and current modes, and a lambda that
            // does the actual assignment, so the change is not made straight on MathGeometry.
            set { SetValue("Mode", value, MathGeometry.Mode, () => MathGeometry.Mode = value); }
        }

        public Math.LinearAlgebra.Geometry.IGeometry<Vector2> NonTransformed2DEquivalent { get { return MathGeometry.NonTransformed2DEquivalent; } }

        /// <summary>
        /// Casting to ISurface picks the polygon's surface validity, which is separate from the
        /// curve check exposed through IsValidCurve.
        /// </summary>
        bool ISurface<Vector3>.IsValid { get { return ((ISurface<Vector3>) MathGeometry).IsValid; } }

        /// <summary>
        /// The border here is a set of curves, the polygon's edges, not the end points that
        /// PolylineBase gives for an open polyline.
        /// </summary>
        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return ((IGeometryWithBorder<LorsaRa.Math.LinearAlgebra.Geometry.ICurve<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>) MathGeometry).HasBorder; } }
        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get { return ((IGeometryWithBorder<LorsaRa.Math.LinearAlgebra.Geometry.ICurve<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>) MathGeometry).Border; } }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return ((ISurface<Vector3>) MathGeometry).ClosestPointTo(point); }
        bool ISurface<Vector3>.Contains(Vector3 point, double tolerance = 0) { return ((ISurface<Vector3>) MathGeometry).Contains(point, tolerance); }

		public void Mesh(IMesh<Vector3> mesh, LorsaRa.Math.LinearAlgebra.Geometry.ISurfaceMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        /// <summary>
        /// Casting to the math PolylineBase reads the curve-level validity, so this stays separate
        /// from ISurface.IsValid.
        /// </summary>
        public override bool IsValidCurve { get { return ((Math.LinearAlgebra.Geometry.D3.PolylineBase) MathGeometry).IsValidCurve; } }

        public void Flip() { MathGeometry.Flip(); }
        
        public Vector3 Middle { get { return MathGeometry.Middle; } }

        public bool HasCircumference { get { return MathGeometry.HasCircumference; } }
        public double Circumference { get { return MathGeometry.Circumference; } }

        public bool HasArea { get { return MathGeometry.HasArea; } }
        public double Area { get { return MathGeometry.Area; } }
	}
}
