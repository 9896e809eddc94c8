/*
 * Represents a triangle in 3D by three points and a border mode, and exposes it as a curve (its
 * closed edge loop), a surface, a plane piece and a serializable, hashable geometry. Plane normal,
 * plane distance and circumference are cached lazily behind NaN or -1 sentinels;
 * InvalidateCachedValues resets them, and Flip and Set call it after writing fields directly.
 * Intersection queries go through TriangleIntersectable, which freezes a copy of the points,
 * optionally transformed, at creation. The Activator rebuilds a triangle from the four values
 * Serialize writes, under the same property names.
 */
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class Triangle : Geometry<Vector3>, IPlanarGeometry, IParametricCurve<Vector3>, ISurface<Vector3>
	{
		/// <summary>
		/// Deserialization must go entirely through CreateObject, because FillProperties throws and
		/// CanFillProperties reports false.
		/// </summary>
		public class Activator : Geometry<Vector3>.Activator
		{
			public override bool CanFillProperties => false;

			public override object CreateObject(IDeserializationData data)
			{
				Vector3 point1 = (Vector3) data.GetPropertyValue("Point1");
				Vector3 point2 = (Vector3) data.GetPropertyValue("Point2");
				Vector3 point3 = (Vector3) data.GetPropertyValue("Point3");
				GeometryWithBorderModes mode = (GeometryWithBorderModes) data.GetPropertyValue("Mode");
				// Mode is written to the field directly, so the Mode setter's SetValue does not
				// run during construction.
				return new Triangle(point1, point2, point3) {_mode = mode};
			}

			public override void FillProperties(IDeserializationData data, object item)
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Computes the plane normal and distance once from the points given, so later edits to the
		/// Triangle do not affect an existing instance.
		/// </summary>
		public class TriangleIntersectable : IIntersectable<Vector3>
		{
			private TriangleMeshIntersectable.TriangleData _triangle;

			public TriangleIntersectable(Vector3 point1, Vector3 point2, Vector3 point3)
			{
				Vector3 normal = Plane.NormalFromPoints(point1, point2, point3);
				double d = Plane.DistanceFromOrigin(point1, normal);
				_triangle = new TriangleMeshIntersectable.TriangleData(point1, point2, point3, normal, d);
			}

			/// <summary>
			/// Adds at most one hit, carrying the plane normal. The line is first intersected with
			/// the plane; the hit is then accepted only if num3 and num4 are each at least
			/// -tolerance and their sum is at most 1 + tolerance. This keeps points inside the
			/// triangle or within tolerance of its edges.
			/// </summary>
			public void IntersectionPoints(List<PointIntersection<Vector3>> buffer,
				Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
			{
				Vector3 pointOnPlane = Vector3.Zero;
				if (!Plane.IntersectionPoint(_triangle.PlaneNormal,
					_triangle.PlaneD, lineStart, lineDirection, lineType, tolerance, ref pointOnPlane))
				{
					return;
				}

				Vector3 vector = pointOnPlane - _triangle.Point1;
				Vector3 vector2 = _triangle.Point2 - _triangle.Point1;
				Vector3 vector3 = _triangle.Point3 - _triangle.Point1;
				double num = vector2.DotProduct(vector);
				double num2 = vector3.DotProduct(vector);
				double num3 = _triangle.Dot22 * num - _triangle.Dot12 * num2;
				if (num3 < 0.0 - tolerance)
					return;

				double num4 = _triangle.Dot11 * num2 - _triangle.Dot12 * num;
				if (num4 < 0.0 - tolerance || !(num3 + num4 <= 1.0 + tolerance))
					return;

				buffer.Add(new PointIntersection<Vector3>(pointOnPlane, _triangle.PlaneNormal));
			}

			/// <summary>
			/// Tolerance is applied only to the plane intersection; the containment check on
			/// TriangleData takes no tolerance.
			/// </summary>
			public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
			{
				Vector3 pointOnPlane = Vector3.Zero;
				if (!Plane.IntersectionPoint(_triangle.PlaneNormal,
					_triangle.PlaneD, lineStart, lineDirection, lineType, tolerance, ref pointOnPlane))
				{
					return false;
				}

				return _triangle.Intersects(pointOnPlane);
			}

			public bool Intersects(Vector3 point, double tolerance)
			{
				return _triangle.IntersectsWithPlaneCheck(point, tolerance);
			}

			public bool SolidContains(Vector3 point, double tolerance)
			{
				return Helper.SolidContainsUsingLineIntersections(this, point, tolerance);
			}

			public bool SurfaceContains(Vector3 point, double tolerance)
			{
				return Intersects(point, tolerance);
			}

			/// <summary>
			/// True if the point lies within tolerance of any of the three closed edges
			/// Point1→Point2, Point2→Point3 or Point3→Point1.
			/// </summary>
			public bool CurveContains(Vector3 point, double tolerance)
			{
				return Line.Contains(_triangle.Point1, _triangle.Point2 - _triangle.Point1, LineTypes.Segment, point,
					       tolerance)
				       || Line.Contains(_triangle.Point2, _triangle.Point3 - _triangle.Point2, LineTypes.Segment, point,
					       tolerance)
				       || Line.Contains(_triangle.Point3, _triangle.Point1 - _triangle.Point3, LineTypes.Segment, point,
					       tolerance);
			}
		}

		/// <summary>
		/// Cache sentinels: _planeNormal and _planeD are NaN, and _circumference is -1, until first
		/// read after a change.
		/// </summary>
		private Vector3 _point1;
		private Vector3 _point2;
		private Vector3 _point3;
		private Vector3 _planeNormal;

		/// <summary>
		/// Closed interval [0, 3], shared by all instances as the parametric range; Positions and
		/// Tangents only distinguish t = 0 and t = 1.
		/// </summary>
		private static IInterval<double> _tInterval = new Interval<double>(0.0, true, 3.0, true);

		private GeometryWithBorderModes _mode;
		private double _circumference;
		private double _planeD;

		public static readonly IProperty Point1Property;

		public static readonly IProperty Point2Property;

		public static readonly IProperty Point3Property;

		#region Constructors

		/// <summary>
		/// Registers the three point properties with a display name of the "Point" resource plus an
		/// index, and sets their read-only metadata flags.
		/// </summary>
		static Triangle()
		{
			Point1Property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Triangle>(nameof(Point1), true, false, null);
			LorsaRa.Common.Metadata.Name[Point1Property.Metadata] = ResourceValue<string>.GetValue("Point") + " 1";
			LorsaRa.Common.Metadata.IsReadOnly[Point1Property.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[Point1Property.Metadata] = true;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[Point1Property.Metadata] = false;

			Point2Property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Triangle>(nameof(Point2), true, false, null);
			LorsaRa.Common.Metadata.Name[Point2Property.Metadata] = ResourceValue<string>.GetValue("Point") + " 2";
			LorsaRa.Common.Metadata.IsReadOnly[Point2Property.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[Point2Property.Metadata] = true;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[Point2Property.Metadata] = false;

			Point3Property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Triangle>(nameof(Point3), true, false, null);
			LorsaRa.Common.Metadata.Name[Point3Property.Metadata] = ResourceValue<string>.GetValue("Point") + " 3";
			LorsaRa.Common.Metadata.IsReadOnly[Point3Property.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[Point3Property.Metadata] = true;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[Point3Property.Metadata] = false;
		}

		/// <summary>
		/// Points keep their default values; only the caches are put into their "not computed"
		/// state.
		/// </summary>
		public Triangle()
		{
			_planeD = double.NaN;
			_planeNormal = Vector3.NaN;
			_circumference = -1;
		}

		public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
		{
			_point1 = p1;
			_point2 = p2;
			_point3 = p3;
			_circumference = -1;
			_planeD = double.NaN;
			_planeNormal = Vector3.NaN;
		}

		#endregion

		public override bool IsTransformable => true;

		public Vector3 Point1
		{
			get => _point1;
			// The name passed to SetValue is one of those that DidMeshChanged treats as
			// mesh-affecting.
			set => SetValue(nameof(Point1), value != _point1, value, ref _point1);
		}

		public Vector3 Point2
		{
			get => _point2;
			set => SetValue(nameof(Point2), value != _point2, value, ref _point2);
		}

		public Vector3 Point3
		{
			get => _point3;
			set => SetValue(nameof(Point3), value != _point3, value, ref _point3);
		}

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return Point1Property;
				yield return Point2Property;
				yield return Point3Property;
			}
		}

		/// <summary>
		/// Reverses the vertex order by swapping Point2 and Point3. It writes the fields directly,
		/// so it clears the cached normal, distance and circumference itself.
		/// </summary>
		public void Flip()
		{
			Vector3 temp = _point2;
			_point2 = _point3;
			_point3 = temp;
			InvalidateCachedValues();
		}

		#region Characteristics

		/// <summary>
		/// Centroid of the three points; for example, (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
		/// </summary>
		public Vector3 Middle => (Point1 + Point2 + Point3) / 3;

		public bool HasCircumference => Circumference > 0;

		public double Circumference
		{
			get
			{
				// Computed once and kept until invalidated. A 3-4-5 right triangle gives 12. A
				// result of 0, from coincident points, is also kept, because only negative values
				// trigger recomputation.
				if (_circumference < 0)
				{
					_circumference = Point2.Distance(Point1) + Point3.Distance(Point2) + Point1.Distance(Point3);
				}

				return _circumference;
			}
		}

		public bool HasArea => Area > 0;

		/// <summary>
		/// Not cached; recomputed on every call, including through HasArea and IsValidSurface.
		/// </summary>
		public double Area => TriangleArea(Point1, Point2, Point3);

		#endregion

		#region Transforms

		/// <summary>
		/// Drops X3, projecting onto the XY plane, so a triangle standing in a vertical plane can
		/// become degenerate in 2D.
		/// </summary>
		public LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2> CreateNonTransformed2DEquivalent()
		{
			Vector2 p1 = new Vector2(Point1.X1, Point1.X2);
			Vector2 p2 = new Vector2(Point2.X1, Point2.X2);
			Vector2 p3 = new Vector2(Point3.X1, Point3.X2);
			return new D2.Triangle(p1, p2, p3);
		}

		#endregion

		#region PlaneIntersectable

		public Vector3 PlaneNormal
		{
			get
			{
				// Only X1 is checked for NaN, which matches how the sentinel Vector3.NaN is
				// tested.
				if (double.IsNaN(_planeNormal.X1))
				{
					_planeNormal = Plane.NormalFromPoints(Point1, Point2, Point3);
				}

				return _planeNormal;
			}
		}

		public double PlaneD
		{
			get
			{
				if (double.IsNaN(_planeD))
				{
					// Reading PlaneD also fills the PlaneNormal cache if it is empty.
					_planeD = Plane.DistanceFromOrigin(Point1, PlaneNormal);
				}

				return _planeD;
			}
		}

		#endregion

		#region LineApproximatable4

		/// <summary>
		/// Repeating Point1 at the end closes the loop, giving three segments.
		/// </summary>
		public IList<ILineSegment<Vector3>> Segments =>
			Line.Segments(new[] {Point1, Point2, Point3, Point1});

		#endregion

		public bool IsValid => IsValidCurve || IsValidSurface;

		/// <summary>
		/// Bypasses the SetValue path used by the point setters and only clears the caches.
		/// </summary>
		public void Set(Vector3 vector31, Vector3 vector32, Vector3 vector33)
		{
			_point1 = vector31;
			_point2 = vector32;
			_point3 = vector33;
			InvalidateCachedValues();
		}

		public bool IsValidCurve
		{
			get
			{
				// Area is not consulted here, so points with zero area can still form a valid
				// curve if Mode is a border mode.
				return (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual<Vector3>(BorderCorners, 0.0) == false) &&
				       LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsBorder(Mode);
			}
		}

		public bool IsValidSurface => Area > 0;

		#region IGeometryWithBorderPoints implementation

		public GeometryWithBorderModes Mode
		{
			get => _mode;
			set => SetValue(nameof(Mode), _mode != value, value, ref _mode);
		}

		public Vector3[] BorderCorners => new[] {Point1, Point2, Point3};

		#endregion

		#region IGeometry<Vector3> Members

		public override int Dimension => 3;

		public override string Name => LorsaRa.Math.Properties.Resources.Triangle;

		Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
		{
			return LorsaRa.Math.LinearAlgebra.Geometry.PolylineBase<Vector3>.ClosestPointTo(Segments, point);
		}

		bool IParametricCurve<Vector3>.IsClosed => true;

		IInterval<double> IParametricCurve<Vector3>.TInterval => _tInterval;

		/// <summary>
		/// There is no interpolation: t == 0 gives Point1, t == 1 gives Point2, and every other t
		/// gives Point3. The comparisons are exact.
		/// </summary>
		void IParametricCurve<Vector3>.Positions(bool transform, double[] ts, IList<Vector3> positions)
		{
			foreach (double t in ts)
			{
				if (t == 0.0)
				{
					positions.Add(Point1);
				}
				else
				{
					if (t == 1.0)
					{
						positions.Add(Point2);
					}
					else
					{
						positions.Add(Point3);
					}
				}
			}
		}

		/// <summary>
		/// The tangents are unnormalized edge vectors leaving the selected vertex, chosen by the
		/// same exact t tests as Positions.
		/// </summary>
		void IParametricCurve<Vector3>.Tangents(bool transform, double[] ts, IList<Vector3> tangents)
		{
			foreach (double t in ts)
			{
				if (t == 0.0)
				{
					tangents.Add(Point2 - Point1);
				}
				else
				{
					if (t == 1.0)
					{
						tangents.Add(Point3 - Point2);
					}
					else
					{
						tangents.Add(Point1 - Point3);
					}
				}
			}
		}

		int IParametricCurve<Vector3>.TCount(double step, bool forceSplit)
		{
			return 3;
		}

		/// <summary>
		/// In interior modes the point is projected onto the plane, and the projection is returned
		/// if an untransformed intersectable contains it with zero tolerance. Otherwise, and in all
		/// other modes, the nearest point on the three edges is returned.
		/// </summary>
		public Vector3 ClosestPointTo(Vector3 point)
		{
			if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(Mode))
			{
				Vector3 planePoint = Plane.ClosestPointTo(PlaneNormal, PlaneD, point);
				if (CreateIntersectable(null).SurfaceContains(planePoint, 0.0))
				{
					return planePoint;
				}
			}

			return ((ICurve<Vector3>) this).ClosestPointTo(point);
		}

		public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
		{
			if (IsValidCurve && !parameters.CurveMesher.Mesh(this, mesh, parameters))
			{
				// The fallback appends the three corners and the indices start, start+1, start+2,
				// start, which close the loop back to the first point.
				int start = mesh.Points.Count;
				AddPoints(mesh.Points);
				mesh.Add(start, start + 1, start + 2, start);
			}
		}

		public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
		{
			bool handled = false;
			// Whether the target mesh is itself an ISurface decides between surface and curve
			// meshing.
			if (mesh is ISurface<Vector3>)
			{
				if (IsValidSurface)
				{
					handled = parameters.SurfaceMesher.Mesh(this, mesh, parameters);
				}
			}
			else
			{
				if (IsValidCurve)
				{
					handled = parameters.CurveMesher.Mesh(this, mesh, parameters);
				}
			}

			// The fallback exists only for surface meshes; a curve mesh that the curve mesher
			// declines receives nothing.
			if (!handled)
			{
				if (mesh is ISurface<Vector3>)
				{
					if (IsValidSurface)
					{
						UniformParametricSurfaceMesher m = parameters.SurfaceMesher as UniformParametricSurfaceMesher;
						// With a force-splitting uniform mesher, meshing is delegated to an
						// equivalent Polygon; otherwise the corners are meshed with an identity
						// matrix.
						if (m != null && m.ForceSplit)
						{
							Polygon poly = new Polygon(BorderCorners);
							poly.Mesh(mesh, parameters);
							return;
						}

						ChannelSetDeclaration<Vector3> channels = parameters.RequiredSurfaceChannels;
						SimpleMesher.MeshPolygon(BorderCorners, MatrixD3.Identity, mesh, channels);
					}
				}
			}
		}

		public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
		{
			return Helper.PlaneIntersection(normal, d, tolerance, BorderCorners);
		}

		#endregion

		#region IGeometryEquatable Members

		public override bool Equals(LorsaRa.Math.LinearAlgebra.Geometry.IGeometry other, Tolerances tolerances)
		{
			Triangle t = other as Triangle;
			if (t == null)
				return false;

			// Squared distances are compared so that no square root is needed; a tolerance of 0.01
			// gives a threshold of 0.0001. Points are matched in order, so the same triangle
			// listed with a rotated vertex order is not equal.
			double dist2 = tolerances.DistanceTolerance * tolerances.DistanceTolerance;

			return (t._mode == _mode)
			       && (_point1.DistanceSquared(t.Point1) <= dist2)
			       && (_point2.DistanceSquared(t.Point2) <= dist2)
			       && (_point3.DistanceSquared(t.Point3) <= dist2);
		}

		public IEnumerable<Polyline> CutLines(TriangleMesh mesh, double tolerance)
		{
			return null;
		}

		public IEnumerable<Polygon> CutPolygons(List<Polyline> cutlines, List<Vector3> innerPoints,
			List<Vector3> outerPoints)
		{
			Polygon poly = new Polygon(BorderCorners);

			foreach (Polyline item in cutlines)
			{
				// Splicing happens only when innerPoints holds exactly three points. Each cut
				// line's points are inserted before an index chosen by squared distance from the
				// line's first point, and the polygon is rebuilt, so later cut lines splice into
				// the already extended polygon.
				if (innerPoints.Count == 3)
				{
					int nearest = 0;
					Vector3 current = item.Points[0];
					for (int j = 1; j < poly.Points.Count; j++)
					{
						if (((current - poly.Points[nearest]).NormSquared < (current - poly.Points[j]).NormSquared) == true)
						{
							nearest = j;
						}
					}

					Vector3[] points = new Vector3[poly.Points.Count + item.Points.Count];
					int i = 0;
					for (; i < nearest; i++)
					{
						points[i] = poly.Points[i];
					}

					for (int j = 0; j < item.Points.Count; j++)
					{
						points[i] = item.Points[j];
						i++;
					}

					for (int j = nearest; j < poly.Points.Count; j++)
					{
						points[i] = poly.Points[j];
						i++;
					}

					poly = new Polygon(points);
				}
			}

			// One polygon is yielded: with no cut lines the whole triangle, otherwise the polygon
			// built in the loop after all cut lines are processed.
			yield return poly;
		}

		/// <summary>
		/// Restores the same sentinels the constructors set, so the next read of each cached value
		/// recomputes it.
		/// </summary>
		public override void InvalidateCachedValues()
		{
			base.InvalidateCachedValues();
			_planeD = double.NaN;
			_planeNormal = Vector3.NaN;
			_circumference = -1;
		}

		#endregion

		/// <summary>
		/// The property names written here must match the keys the Activator reads.
		/// </summary>
		public override void Serialize(ISerializationData data)
		{
			data.AddValueType(_point1, nameof(Point1));
			data.AddValueType(_point2, nameof(Point2));
			data.AddValueType(_point3, nameof(Point3));
			data.AddValueType(_mode, nameof(Mode));
		}

		/// <summary>
		/// Adds the corners, their geometric center and the three edges of the closed loop.
		/// </summary>
		public override void AddSnapData(SnapData<Vector3> snapData)
		{
			Vector3[] points = BorderCorners;
			snapData.Corners.AddRange(points);
			snapData.Center = LorsaRa.Math.LinearAlgebra.Helper.GeometricCenter(points);
			snapData.Edges.Add(new PointTuple<Vector3>(Point1, Point2));
			snapData.Edges.Add(new PointTuple<Vector3>(Point2, Point3));
			snapData.Edges.Add(new PointTuple<Vector3>(Point3, Point1));
		}

		public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner,
			ITransformation<Vector3, double> transformation)
		{
			Helper.Grow(BorderCorners, ref minCorner, ref maxCorner, transformation);
		}

		/// <summary>
		/// Bytes are appended in the order Point1, Point2, Point3, then Mode, so the order of the
		/// points affects the hash.
		/// </summary>
		public override void FillGeometryHashCode(GeometryValueHash hash)
		{
			hash.ValueHashCodes.AddRange(_point1.GetBytes());
			hash.ValueHashCodes.AddRange(_point2.GetBytes());
			hash.ValueHashCodes.AddRange(_point3.GetBytes());
			hash.ValueHashCodes.Add((byte) _mode);
		}

		/// <summary>
		/// Transforms local copies, so the triangle itself is unchanged; a null transformation
		/// yields the untransformed shape, as ClosestPointTo uses.
		/// </summary>
		public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
		{
			Vector3 p1 = Point1;
			Vector3 p2 = Point2;
			Vector3 p3 = Point3;
			if (transformation != null)
			{
				transformation.TransformPoint(ref p1);
				transformation.TransformPoint(ref p2);
				transformation.TransformPoint(ref p3);
			}

			return new TriangleIntersectable(p1, p2, p3);
		}

		/// <summary>
		/// Half the length of the cross product of two edge vectors. For (0,0,0), (2,0,0) and
		/// (0,2,0), (0,2,0)×(-2,2,0) = (0,0,4), giving an area of 2.
		/// </summary>
		public static double TriangleArea(Vector3 point1, Vector3 point2, Vector3 point3)
		{
			Vector3 cross = point3 - point1;
			cross = cross.CrossProduct(point3 - point2);
			return cross.Norm / 2.0;
		}

		#region Transformations

		/// <summary>
		/// Assigns through the property setters, so SetValue runs for each point.
		/// </summary>
		protected override void DoTransform(ITransformation<Vector3, double> transformation)
		{
			Point1 = transformation.TransformPoint(Point1);
			Point2 = transformation.TransformPoint(Point2);
			Point3 = transformation.TransformPoint(Point3);
		}

		#endregion

		#region Meshing

		protected override bool DidMeshChanged(string propertyName)
		{
			return base.DidMeshChanged(propertyName)
			       || propertyName == nameof(Point1)
			       || propertyName == nameof(Point2)
			       || propertyName == nameof(Point3)
			       || propertyName == nameof(Mode);
		}

		/// <summary>
		/// The order here matches the index list built in the curve Mesh fallback.
		/// </summary>
		private void AddPoints(IList<Vector3> points)
		{
			points.Add(Point1);
			points.Add(Point2);
			points.Add(Point3);
		}

		#endregion
	}
}
