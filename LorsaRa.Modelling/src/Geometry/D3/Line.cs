/*
 * Wraps a math line as an editable modelling object, with Start, End, Direction and Type forwarded
 * to the wrapped instance. Each setter goes through SetValue with a lambda that performs the
 * write. The distance, closest-point, containment, meshing and plane-intersection queries delegate
 * to MathGeometry. Snap points and mesh-change detection are derived from the same four
 * properties.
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
	public class Line : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.Line, Vector3>, ILine<Vector3>,
		ILineSegment<Vector3>, IGeometryWithBorder<IPoint<Vector3>, Vector3>, IMeshable<ICurveMeshParameters<Vector3>, Vector3>,
		I2DCollapsible
	{
		public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.Line, Vector3>.Activator {
			public override object CreateObject(IDeserializationData data) {
				// Restores a line from its serialized "MathGeometry" value through the protected
				// constructor; the cast throws if that value is not a math line.
				return new Line((LorsaRa.Math.LinearAlgebra.Geometry.D3.Line) data.GetPropertyValue("MathGeometry")); }
		}

		public static readonly IProperty StartProperty;

		public static readonly IProperty EndProperty;

		public static readonly IProperty TypeProperty;

		static Line() {
			StartProperty = Helper.PropertyOf<Line>("Start", true, false, new ResourceValue<string>("Start"), null);
			EndProperty = Helper.PropertyOf<Line>("End", true, false, new ResourceValue<string>("End"), null);
			TypeProperty = Helper.PropertyOf<Line>("Type", true, false, new ResourceValue<string>("Type"), null);
		}


		/// <summary>
		/// The default is a zero-length segment with both ends at the origin.
		/// </summary>
		public Line() : this(Vector3.Zero, Vector3.Zero) {}

		public Line(Vector3 start, Vector3 vector, bool vectorIsDirection, LineTypes type)
			: base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.Line(start, vector, vectorIsDirection, type)) {}

		/// <summary>
		/// Passes end with vectorIsDirection false, so with this flag false the vector argument is
		/// treated as an end point.
		/// </summary>
		public Line(Vector3 start, Vector3 end) : this(start, end, false, LineTypes.LineSegment) {}

		protected Line(LorsaRa.Math.LinearAlgebra.Geometry.D3.Line geometry) : base(geometry) {}

		public Vector3 Start {
			get { return MathGeometry.Start; }
			set {
				// SetValue receives the name, the new value, the current value and a lambda that
				// writes the new value into MathGeometry.
				SetValue("Start", value, MathGeometry.Start, () => {
				                                             	MathGeometry.Start = value;
				                                             });
			}
		}

		public Vector3 End {
			get { return MathGeometry.End; }
			set { SetValue("End", value, MathGeometry.End, () => MathGeometry.End = value); }
		}

		public Vector3 Direction {
			get { return MathGeometry.Direction; }
			set { SetValue("Direction", value, MathGeometry.Direction, () => MathGeometry.Direction = value); }
		}

		public LineTypes Type {
			get { return MathGeometry.Type; }
			set { SetValue("Type", value, MathGeometry.Type, () => MathGeometry.Type = value); }
		}

		public bool HasBorder {
			get { return MathGeometry.HasBorder; }
		}

		public IEnumerable<IPoint<Vector3>> Border {
			get { return MathGeometry.Border; }
		}

		/// <summary>
		/// Yields exactly Start, End and Type and nothing from base.AvailableProperties; Direction
		/// has a setter but no descriptor here.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties {
			get {
				yield return StartProperty;
				yield return EndProperty;
				yield return TypeProperty;
			}
		}

		public IGeometry<Vector2> NonTransformed2DEquivalent {
			get { return MathGeometry.NonTransformed2DEquivalent; }
		}

		public Vector3 Point(double t) { return MathGeometry.Point(t); }

		public double ClosestPointParameterTo(Vector3 point) {
			return MathGeometry.ClosestPointParameterTo(point);
		}

		public Vector3 ClosestPointTo(Vector3 point) {
			return MathGeometry.ClosestPointTo(point);
		}

		public double DistanceSquared(Vector3 point) {
			return MathGeometry.DistanceSquared(point);
		}

		public double Distance(Vector3 point) {
			// Takes the square root of the wrapped squared distance, so a squared distance of 9
			// gives 3.
			return System.Math.Sqrt(MathGeometry.DistanceSquared(point));
		}

		public bool Contains(Vector3 point, double tolerance) {
			return MathGeometry.Contains(point, tolerance);
		}

		public new IBoundingRegion BoundingRegion {
			get { return base.BoundingRegion as IBoundingRegion; }
		}

		public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters) {
			MathGeometry.Mesh(mesh, parameters);
		}

		public PlaneIntersection Intersection(LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane plane, double tolerance) {
			return MathGeometry.Intersection(plane, tolerance);
		}

		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints) {
			// Both ends are corner snap points in local coordinates; no Transformation is applied,
			// unlike the ellipsoid centre.
			snapPoints.Add(Tuple.Create(Start, SnapPointType.Corner));
			snapPoints.Add(Tuple.Create(End, SnapPointType.Corner));
			// The centre point is added only for segments and lies at Start plus half of
			// Direction: Start (0,0,0) with Direction (2,4,0) gives (1,2,0).
			if(Type == LineTypes.LineSegment)
				snapPoints.Add(Tuple.Create(Start + Direction/2, SnapPointType.Center));
		}

		protected override bool DidMeshChanged(string propertyName) {
			// Returns true for these four names only and does not consult the base class, so any
			// other property name reports false.
			return propertyName == "Start" || propertyName == "End" || propertyName == "Direction" || propertyName == "Type";
		}
	}
}
