/*
 * Models a pyramid- or cone-like solid: an extrudable base joined to a single apex point, where
 * the apex is given directly or derived from a height measured along the base normal. The Bottom
 * property lazily builds a working copy of the base, and that copy feeds intersection, snapping,
 * bounding boxes and the border. CreateBorder fans triangles to the apex when the base exposes
 * corners, and otherwise wraps it in the nested ExtrudedSurface, a ruled surface from a parametric
 * curve to the apex. InvalidateCachedValues drops the cached copy so that it is rebuilt on next
 * use. Height change notifications follow TopPoint changes.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class ExtrudedGeometryPoint : ExtrudedGeometry {

		private Vector3 _topPoint;
		/// <summary>
		/// Cached working copy of Base, already transformed and oriented; null means it must be
		/// rebuilt.
		/// </summary>
		private IExtrudable _bottom;



		public ExtrudedGeometryPoint(IExtrudable bottom, Vector3 topPoint)
			: base(bottom) {
			TopPoint = topPoint;
		}

		public ExtrudedGeometryPoint(IExtrudable bottom, double height)
			: base(bottom) {
			// This works only because base(bottom) has already run: the Height setter reads
			// Bottom.Middle and Bottom.PlaneNormal, which build the cached bottom from Base.
			Height = height;
		}



		public Vector3 TopPoint {
			get {
				return _topPoint;
			}
			protected set {
				SetValue("TopPoint", value != _topPoint, value, ref _topPoint);
			}
		}



		public override bool HasArea {
			get { return Area > 0; }
		}
		public override double Area
		{
			get
			{
				double area = 0;

				// Only border surfaces implementing IArea contribute; any others add nothing to
				// the total.
				foreach (var e in ((IGeometryWithSurfaceBorder)this).Border)
				{
					if(e is IArea)
						area += (e as IArea).Area;
				}

				return area;
			}
		}
		public double Height {
			get {
				// Height is the apex's offset against the bottom's normal, so sideways
				// displacement of the apex is ignored. Example: with Middle at the origin, normal
				// (0,0,-1) and apex (0,0,2), the dot product is -2 and the height is 2.
				return -((TopPoint - Bottom.Middle).DotProduct(Bottom.PlaneNormal));
			}
			set {
				// This inverts the getter: height 2 with normal (0,0,-1) puts the apex at (0,0,2).
				TopPoint = Bottom.Middle - (Bottom.PlaneNormal * value);
			}
		}
		public IExtrudable Bottom {
			get {
				if (_bottom == null) {
					// Cloning keeps the transform, flip and seal below from touching the stored
					// Base.
					_bottom = this.Base.Clone() as IExtrudable;
					if (this.HasTransformation) {
						_bottom.Transform(this.Transformation);
					}
					// The copy is flipped unless the geometry is flipped, which sets the normal
					// direction that Height and the border rely on.
					if (!Flipped) {
						_bottom.Flip();
					}
					SealingHelper.Seal(_bottom);
				}

				return _bottom;
			}
		}



		public override PlaneIntersection Intersection(Vector3 normal, double d, double tolerance) {
			var intersection = Bottom.Intersection(normal, d, tolerance);

			// If the base already crosses the plane, the whole solid does, and the apex need not
			// be checked.
			if (intersection == PlaneIntersection.Intersects)
				return intersection;

			var h = Plane.PointDistance(normal, d, TopPoint);

			// An apex lying within tolerance of the plane counts as touching it.
			if (System.Math.Abs(h) < tolerance)
				return PlaneIntersection.Intersects;


			// A positive apex distance with the base on the back side, or a negative one with the
			// base on the front side, puts apex and base on opposite sides, so the solid spans the
			// plane.
			if (h > 0 && intersection == PlaneIntersection.BackSide)
				return PlaneIntersection.Intersects;

			if (h < 0 && intersection == PlaneIntersection.FrontSide)
				return PlaneIntersection.Intersects;

			return intersection;
		}
		public override void AddSnapData(SnapData<Vector3> snapData) {
			// The edge count is taken before the bottom adds its edges, so only the bottom's own
			// edges get a matching edge to the apex.
			var originalEdgesCount = snapData.Edges.Count;

			Bottom.AddSnapData(snapData);

			snapData.Corners.Add(TopPoint);

			var newEdgesCount = snapData.Edges.Count;

			// The bound is fixed before the loop, so the apex edges appended inside it are never
			// revisited.
			for (int i = originalEdgesCount; i < newEdgesCount; i++) {
				PointTuple<Vector3> pt = snapData.Edges[i];

				snapData.Edges.Add(new PointTuple<Vector3>(pt.Point1, TopPoint));
			}
		}
		public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation) {
			// Bottom already carries this geometry's transformation, so only the outer
			// transformation is passed on.
			Bottom.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);

			var top = _topPoint;
			// The stored apex is untransformed, so the geometry's own transformation is applied
			// first and the caller's second, matching the order used for the bottom.
			Transformation?.TransformPoint(ref top);
			transformation?.TransformPoint(ref top);

			Helper.Grow(top, ref minCorner, ref maxCorner);
		}
		public override void FillGeometryHashCode(GeometryValueHash hash) {
			base.FillGeometryHashCode(hash);

			// The apex bytes follow the base's hash input.
			_topPoint.AddBytes(hash.ValueHashCodes);
		}
		public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation) {
			// Intersection tests run against the generated mesh rather than an analytic shape.
			return this.GeometryMesh.CreateIntersectable(transformation);
		}


		public override void InvalidateCachedValues() {
			// The cached bottom is cleared so the next access rebuilds it from the current Base,
			// transformation and flip state.
			_bottom = null;

			base.InvalidateCachedValues();
		}
		public override void Serialize(ISerializationData data) {
			base.Serialize(data);

			// Only TopPoint is written; the Activator rebuilds the geometry from Base and
			// TopPoint, so Height is not stored.
			data.AddValueType(TopPoint, "TopPoint");
		}
		protected override bool IsSolidValid {
			get {
				// Besides a valid base, the apex must lie strictly on the positive height side; a
				// flat or inverted solid is invalid.
				return Bottom.IsValidSurface && Height > 0;
			}
		}
		protected override List<ISurface<Vector3>> CreateBorder() {
			var surfaces = new List<ISurface<Vector3>>();

			var top = TopPoint;

			if(HasTransformation)
			{
				// The full transformation, translation included, is applied to the apex, matching
				// the base.
				Transformation.TransformPoint(ref top);
			}
			// Corner-bearing bases get one triangle per consecutive corner pair plus a closing
			// triangle from the last corner back to the first. For example, a square with four
			// corners gives three triangles in the loop and one closing triangle, four sides in
			// all.
			if (Bottom is IGeometryWithBorderCorners<Vector3>) {
				var corners = (Bottom as IGeometryWithBorderCorners<Vector3>).BorderCorners;

				for (int i = 0; i < corners.Length - 1; i++) {
					surfaces.Add(CreateTriangleBorder(corners[i], corners[i + 1], top));
				}
				surfaces.Add(CreateTriangleBorder(corners[corners.Length - 1], corners[0], top));
			}
			else if (Bottom != null) {
				var surface = new ExtrudedSurface(Bottom, top);

				surfaces.Add(surface);
			}

			// The bottom itself is added last as the cap that closes the solid.
			surfaces.Add(this.Bottom);
			return surfaces;
		}
		protected override bool DoEquals(IGeometryWithTransformation<Vector3> other, Math.Geometry.Tolerances tolerances) {
			ExtrudedGeometryPoint eg = other as ExtrudedGeometryPoint;
			if (eg == null || !base.DoEquals(other, tolerances))
				return false;

			return _topPoint.Equals(eg._topPoint);
		}
		protected override bool SolidContains(Vector3 point, double tolerance) {
			return false;
		}
		protected override bool DidMeshChanged(string propertyName) {
			return propertyName == nameof(TopPoint) || propertyName == nameof(Base) || base.DidMeshChanged(propertyName);
		}
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null) {
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			if (propertyName == nameof(TopPoint))
				OnPropertyChanged(nameof(Height));
		}

		private static ISurface<Vector3> CreateTriangleBorder(Vector3 segmentStart, Vector3 segmentEnd, Vector3 topPoint)
		{
			// Vertices go end, start, apex, which reverses the base segment's direction; swapping
			// them would reverse the triangle's orientation.
			var t = new Triangle(segmentEnd, segmentStart, topPoint);
			SealingHelper.Seal(t);
			return t;
		}



		public class ExtrudedSurface : Geometry<Vector3>, IParametricSurface<Vector3>, ISurface<Vector3> {

			/// <summary>
			/// Parameter range of v, the fraction across the surface between the apex and the
			/// curve, with both ends included.
			/// </summary>
			private static readonly IInterval<double> _vInterval = new Interval<double>(0, true, 1, true, false);

			private IParametricCurve<Vector3> _bottom;
			private Vector3 _topPoint;



			public ExtrudedSurface(IParametricCurve<Vector3> bottom, Vector3 topPoint) {
				ValidationHelper.ValidateNonNullArgument(bottom, nameof(bottom));

				_bottom = bottom;
				_topPoint = topPoint;
			}



			bool IParametricSurface<Vector3>.UClosed
			{
				// The surface wraps around in u exactly when the base curve is closed.
				get { return _bottom.IsClosed; }
			}
			bool IParametricSurface<Vector3>.VBeginGrouped
			{
				get { return false; }
			}
			bool IParametricSurface<Vector3>.VEndGrouped
			{
				get { return false; }
			}
			IInterval<double> IParametricSurface<Vector3>.UInterval
			{
				get { return _bottom.TInterval; }
			}
			IInterval<double> IParametricSurface<Vector3>.VInterval
			{
				get { return _vInterval; }
			}



			int IParametricSurface<Vector3>.UCount(double step, bool forceSplit) {
				return _bottom.TCount(step, forceSplit);
			}

			int IParametricSurface<Vector3>.VCount(double step, bool forceSplit) {
				// With forceSplit, the count is one more than the ceiling of the sampled distance
				// divided by step, never below 2. Without it, 2 rows (both ends) suffice because
				// the surface is straight in v.
				if (forceSplit) {
					var list = new List<Vector3>(1);

					((IParametricSurface<Vector3>)this).Positions(false, new Vector2[] { Vector2.Zero }, list);
					int accuracy = System.Convert.ToInt32(System.Math.Ceiling((list[0] - _topPoint).Norm / step)) + 1;

					if (accuracy < 2)
						accuracy = 2;

					return accuracy;
				}

				return 2;
			}

			void IParametricSurface<Vector3>.Positions(bool transform, Vector2[] uvs, IList<Vector3> positions) {
				var bottomPositions = new List<Vector3>(1);
				var bottom = _bottom;
				var bottomUVs = new double[1];

				foreach (var uv in uvs) {
					// Only u reaches the curve; a one-element buffer is reused for every sample.
					bottomUVs[0] = uv.X1;

					bottom.Positions(transform, bottomUVs, bottomPositions);
					var d = _topPoint - bottomPositions[0];

					// Here v=0 gives the apex and v=1 gives the curve point. Example: curve point
					// (1,0,0), apex (0,0,2) and v=0.25 give d=(-1,0,2) and the position
					// (1,0,0)+0.75d=(0.25,0,1.5).
					positions.Add(bottomPositions[0] + (d * (1 - uv.X2)));

					// Clearing is needed because each step reads index 0 only.
					bottomPositions.Clear();
				}
			}
			void IParametricSurface<Vector3>.Normals(bool transrofm, Vector2[] uvs, IList<Vector3> normals) {
				var normalPositions = new List<Vector3>(1);
				var bottom = _bottom;
				var bottomUVs = new double[1];

				foreach (var uv in uvs) {
					bottomUVs[0] = uv.X1;

					bottom.Tangents(transrofm, bottomUVs, normalPositions);
					// The curve tangent and the direction to the apex span the surface; their
					// normal is negated to set its orientation.
					var d1 = normalPositions[0].Normalized;
					normalPositions.Clear();

					bottom.Positions(transrofm, bottomUVs, normalPositions);
					var d2 = (_topPoint - normalPositions[0]).Normalized;

					bottom.Tangents(transrofm, bottomUVs, normalPositions);
					normals.Add(-Plane.NormalFromVectors(d1, d2));

					normalPositions.Clear();
				}
			}
			void IParametricSurface<Vector3>.TextureCoordinates(Vector2[] uvs, IList<Vector2> textureCoordinates)
			{
				// u is divided by the full parameter length, so an interval of length 4 with u=1
				// maps to 0.25, while v passes through unchanged.
				var totalLength = _bottom.TInterval.Length();

				foreach (var uv in uvs)
					textureCoordinates.Add(new Vector2(uv.X1 / totalLength, uv.X2));
			}




			public bool IsValidSurface {
				get { return _bottom.IsValidCurve; }
			}
			public void Flip() {
				throw new System.NotImplementedException();
			}



			public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters) {
				// An invalid base curve yields no mesh; meshing itself is handed to the configured
				// surface mesher.
				if (!IsValidSurface)
					return;

				parameters.SurfaceMesher.Mesh(this, mesh, parameters);
			}




			public bool HasArea {
				get { return true; }
			}
			public double Area {
				get {
					Vector2 bottomHalfSize = Vector2.Zero;

					// Only an ellipse base supplies a radius; any other curve leaves w at 0, so
					// the area comes out 0.
					if (_bottom is Ellipse) {
						bottomHalfSize = (Vector2)(_bottom as Ellipse).HalfSize;
					}

					double
						w = bottomHalfSize.AbsMinComponent,
						h = (((_bottom as IExtrudable).Middle - _topPoint).Norm);

					// This is the cone formula: lateral area equals π times the radius times the
					// slant height. Example: w=3 and h=4 give d=5 and an area of 15π ≈ 47.12.
					var d = System.Math.Sqrt((w * w) + (h * h));

					return System.Math.PI * w * d;
				}
			}
			public override int Dimension {
				get { return 3; }
			}

			public override string Name {
				get { return ResourceValue<string>.GetValue("ExtrudedSurface"); }
			}
			public override bool IsTransformable {
				// Transforms are refused; DoTransform throws to match this.
				get { return false; }
			}

			public override bool Equals(LorsaRa.Math.LinearAlgebra.Geometry.IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances) {
				throw new System.NotImplementedException();
			}
			public override void Serialize(ISerializationData data) {
				data.Add(_bottom, "Bottom", SerializationType.Unknown);
				data.AddValueType(_topPoint, "TopPoint");
			}
			public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation) {
				throw new System.NotImplementedException();
			}
			public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
			{
				var bottomIntersection = (_bottom as IGeometry).Intersection(normal, d, tolerance);

				// A crossing base curve means the surface crosses too; otherwise the apex's side
				// decides.
				if (bottomIntersection == PlaneIntersection.Intersects)
					return PlaneIntersection.Intersects;

				var tipIntersection = Plane.Intersection(normal, d, _topPoint, tolerance);

				// Apex and curve on the same side leave the surface wholly on that side; differing
				// sides mean it spans the plane.
				if (tipIntersection == bottomIntersection)
					return bottomIntersection;

				return PlaneIntersection.Intersects;
			}
			public override void AddSnapData(SnapData<Vector3> snapData) {

			}
			public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner, ITransformation<Vector3, double> transformation) {
				_bottom.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);

				var top = _topPoint;
				// The curve and the apex are both grown under the caller's transformation only.
				transformation?.TransformPoint(ref top);

				Helper.Grow(top, ref minCorner, ref maxCorner);
			}
			public override void FillGeometryHashCode(GeometryValueHash hash) {
				_bottom.FillGeometryHashCode(hash);

				hash.ValueHashCodes.AddRange(_topPoint.GetBytes());
			}


			protected override void DoTransform(ITransformation<Vector3, double> transformation) {
				throw new System.NotSupportedException();
			}



			public class Activator : Geometry<Vector3>.Activator {

				/// <summary>
				/// The constructor receives everything that Serialize writes, which is why
				/// FillProperties has nothing left to set.
				/// </summary>
				public override object CreateObject(IDeserializationData data) {
					return new ExtrudedSurface
					(
						data.GetPropertyValue("Bottom") as IParametricCurve<Vector3>,
						(Vector3)data.GetPropertyValue("TopPoint")
					);
				}
				public override void FillProperties(IDeserializationData data, object item) {

				}
			}
		}



		public class Activator : ExtrudedGeometry.Activator {
			public override object CreateObject(IDeserializationData data) {
				// Deserialization always goes through the apex constructor, using the saved Base
				// and TopPoint.
				return new ExtrudedGeometryPoint
				(
					data.GetPropertyValue<IExtrudable>("Base"),
					data.GetPropertyValue<Vector3>("TopPoint")
				);
			}
		}
	}
}
