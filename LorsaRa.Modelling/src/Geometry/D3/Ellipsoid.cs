/*
 * Wraps a math ellipsoid as an editable modelling object and forwards its geometry queries,
 * meshing and plane intersection to that wrapped instance. Size and Mode are read from and written
 * to MathGeometry. Each write goes through SetValue with a lambda that performs the change. The
 * nested Activator rebuilds the object from a serialized "MathGeometry" value. The same shape is
 * offered both as a surface, whose border is curves, and as a solid, whose border is surfaces.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3
{
	/// <summary>
	/// ISurface and ISolid, and the two IGeometryWithBorder variants, share member names, so those
	/// members are implemented explicitly, and each casts MathGeometry to the matching interface
	/// before forwarding.
	/// </summary>
	public class Ellipsoid : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid, Vector3>, ISurface<Vector3>,
		IGeometryWithBorder<ICurve<Vector3>, Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, ISolid<Vector3>, IGeometryWithBorderMode<ISurface<Vector3>, Vector3>
	{
		public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid, Vector3>.Activator {
			/// <summary>
			/// Goes through the protected constructor so the deserialized math ellipsoid is wrapped
			/// directly; the cast throws if the stored value is some other type.
			/// </summary>
			public override object CreateObject(IDeserializationData data) {
				return new Ellipsoid((LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid) data.GetPropertyValue("MathGeometry")); }
		}

		public static readonly IProperty SizeProperty;

		static Ellipsoid() {
			SizeProperty = Helper.PropertyOf<Ellipsoid>("Size", true, false, new ResourceValue<string>("Size"), null);
		}

		public Ellipsoid() : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid()) {}

		public Ellipsoid(Size3 size) : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid(size)) { }

		public Ellipsoid(double diameter) : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid(diameter)) { }

		public Ellipsoid(double width, double height, double depth)
			: base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid(width, height, depth)) {
		}

		protected Ellipsoid(LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid geometry) : base(geometry) {}

		public Size3 Size {
			get { return MathGeometry.Size; }
			set {
				// SetValue receives the property name, the new value, the current value and a
				// lambda; the wrapped geometry is changed only when that lambda runs.
				SetValue("Size", value, Size,
				         () => { MathGeometry.Size = value; });
			}
		}

		public new IBoundingRegion BoundingRegion {
			// The "as" cast yields null when the base region does not implement this
			// IBoundingRegion.
			get { return base.BoundingRegion as IBoundingRegion; }
		}

		public GeometryWithBorderModes Mode {
			get { return MathGeometry.Mode; }
			set {
				SetValue("Mode", value, Mode,
				         () => { MathGeometry.Mode = value; });
			}
		}

		public override IEnumerable<IProperty> AvailableProperties {
			// SizeProperty is appended after every property the base class reports; Mode gets no
			// descriptor here.
			get { return LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, new IProperty[] { SizeProperty }); }
		}

		bool ISurface<Vector3>.IsValid {
			get { return ((ISurface<Vector3>) MathGeometry).IsValid; }
		}

		bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder {
			get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).HasBorder; }
		}

		IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border {
			get { return ((IGeometryWithBorder<ICurve<Vector3>, Vector3>) MathGeometry).Border; }
		}

		Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) {
			return ((ISurface<Vector3>) MathGeometry).ClosestPointTo(point);
		}

		bool ISurface<Vector3>.Contains(Vector3 point, double tolerance) {
			return ((ISurface<Vector3>) MathGeometry).Contains(point, tolerance);
		}

		public void Flip() { MathGeometry.Flip(); }

		bool ISolid<Vector3>.IsValid {
			get { return ((ISolid<Vector3>) MathGeometry).IsValid; }
		}

		/// <summary>
		/// In the solid view the border elements are surfaces, not the curves returned by the
		/// surface view above.
		/// </summary>
		bool IGeometryWithBorder<ISurface<Vector3>, Vector3>.HasBorder {
			get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).HasBorder; }
		}

		IEnumerable<ISurface<Vector3>> IGeometryWithBorder<ISurface<Vector3>, Vector3>.Border {
			get { return ((IGeometryWithBorder<ISurface<Vector3>, Vector3>) MathGeometry).Border; }
		}

		Vector3 ISolid<Vector3>.ClosestPointTo(Vector3 point) {
			return ((ISolid<Vector3>) MathGeometry).ClosestPointTo(point);
		}

		bool ISolid<Vector3>.Contains(Vector3 point, double tolerance) {
			return ((ISolid<Vector3>) MathGeometry).Contains(point, tolerance);
		}

		public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters) {
			MathGeometry.Mesh(mesh, parameters);
		}

		public PlaneIntersection Intersection(LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane plane, double tolerance) {
			return MathGeometry.Intersection(plane, tolerance);
		}

		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints) {
			// The single snap point is the ellipsoid's local origin, which is mapped through
			// Transformation when one is set; otherwise Vector3.Zero is used as it stands.
			if(Transformation != null)
			snapPoints.Add(Tuple.Create(Transformation.TransformPoint(Vector3.Zero), SnapPointType.Center));
			else snapPoints.Add(Tuple.Create(Vector3.Zero, SnapPointType.Center));
		}

		protected override bool DidMeshChanged(string propertyName) {
			// A "Size" change always counts as a mesh change; any other name, for example "Mode",
			// gets whatever the base class returns.
			return propertyName == "Size" || base.DidMeshChanged(propertyName);
		}
	}
}
