using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Geometry.D3 {
	/// <summary>
	/// A class representing a polygon mesh.
	/// </summary>
	public class PolygonMesh : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh, Vector3>, IPolygonMesh<Vector3> {
		/// <summary>
		/// Property containing the points of the mesh.
		/// </summary>
		public static readonly IProperty PointsProperty;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static PolygonMesh() {
			// Registered once per type, so every instance shares this descriptor. It is editable
			// and dynamic by default, and is added to the available properties below.
			PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolygonMesh>("Points", isReadOnly: false, defaultIsDynamic: true, name: new ResourceValue<string>("Points"));
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public PolygonMesh()
			: this(new NotifyChangeList<Vector3>(), new NotifyChangeList<IndexPolygon>()) {
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public PolygonMesh(INotifyChangeList<Vector3> points, INotifyChangeList<IndexPolygon> polygons)
			: this(new LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh(points, polygons)) {
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="polylineMesh">The mathematical representation.</param>
		protected PolygonMesh(LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh polylineMesh)
			: base(polylineMesh) {
			INotifyPropertyChanged points = polylineMesh.Points as INotifyPropertyChanged;
			if (points != null) {
				points.PropertyChanged += OnPointsChanged;
			}
			INotifyPropertyChanged polygons = polylineMesh.ChildrenIndexes as INotifyPropertyChanged;
			if (polygons != null) {
				polygons.PropertyChanged += OnPolygonsChanged;
			}
		}

		#region IPolygonMesh<Vector3> Members

		/// <summary>
		/// Gets the children indexes as <see cref="IIndexPolygon"/>.
		/// </summary>
		public IEnumerable<IIndexPolygon> ChildrenIndexes {
			// Every member in this region forwards to the wrapped mathematical mesh. This wrapper
			// adds no validation or caching of its own, so the behaviour on bad input is that of
			// the mathematical mesh.
			get { return MathGeometry.ChildrenIndexes; }
		}

		/// <summary>
		/// Gets the points of the <see cref="IMesh{Vector3}">mesh</see>.
		/// </summary>
		public IList<Vector3> Points {
			get { return MathGeometry.Points; }
		}

		/// <summary>
		/// Gets an access to the channels containing the values per point.
		/// </summary>
		public IChannelAccess<string> PointsChannels {
			get { return MathGeometry.PointsChannels; }
		}

		#endregion

		#region IMesh<Vector3> Members

		/// <summary>
		/// Gets the children indexes.
		/// </summary>
		IEnumerable<IIndexes> IMesh<Vector3>.ChildrenIndexes {
			// This is the explicit interface version. It casts so that the call reaches the
			// mathematical mesh's own IMesh implementation rather than the IIndexPolygon overload
			// above.
			get { return ((IMesh<Vector3>)MathGeometry).ChildrenIndexes; }
		}

		/// <summary>
		/// Gets an access to the channels containing the values per child.
		/// </summary>
		public IChannelAccess<string> ChildrenChannels {
			get { return MathGeometry.ChildrenChannels; }
		}

		#endregion

		#region IGeometryGroup<Vector3> Members

		/// <summary>
		/// Gets whether to the geometry supports additional transformations.
		/// </summary>
		public bool CanApplyTransformation {
			get { return MathGeometry.CanApplyTransformation; }
		}

		/// <summary>
		/// Gets an enumeration of <see cref="IGeometry{Vector3}"/> that are the children of this geometry.
		/// </summary>
		/// <value>The children.</value>
		public IEnumerable<IGeometry<Vector3>> Children {
			get { return MathGeometry.Children; }
		}

		#endregion

		#region IGeometryWithBorder<ICurve<Vector3>,Vector3> Members

		/// <summary>
		/// Gets whether the geometry has a border.
		/// </summary>
		/// <value><c>true</c> if this instance has border; otherwise, <c>false</c>.</value>
		public bool HasBorder {
			get { return MathGeometry.HasBorder; }
		}

		/// <summary>
		/// An enumeration of <see cref="ICurve{Vector3}"/> that define the border of this surface.
		/// </summary>
		public IEnumerable<ICurve<Vector3>> Border {
			get { return MathGeometry.Border; }
		}

		#endregion

		#region IHaveBoundingRegion<Vector3> Members

		/// <summary>
		/// Gets the bounding box of the geometry.
		/// </summary>
		public LorsaRa.Math.LinearAlgebra.Geometry.D3.IBoundingRegion BoundingRegion {
			// Uses a soft cast, so this returns null when the base bounding region is not a 3D
			// region, instead of throwing.
			get { return base.BoundingRegion as LorsaRa.Math.LinearAlgebra.Geometry.D3.IBoundingRegion; }
		}

		#endregion

		#region IHaveAvailableProperties Members

		/// <summary>
		/// Gets the available properties.
		/// </summary>
		/// <value>The available properties.</value>
		public override IEnumerable<IProperty> AvailableProperties {
			get {
				// Adds the points property after the inherited properties, so base properties keep
				// their order and Points always comes last.
				return base.AvailableProperties.Concat(PointsProperty);
			}
		}

		#endregion

		#region IPolygonMesh<Vector3> Methods

		/// <summary>
		/// Creates a channel with the provided <paramref name="id"/> containing one value per point.
		/// </summary>
		/// <typeparam name="TData">The type of the data to contain.</typeparam>
		/// <param name="id">The identifier to give the channel.</param>
		/// <returns>An channel with the given <paramref name="id"/>.</returns>
		/// <exception cref="System.ArgumentException">Thrown if the identifier is invalid.</exception>
		public Channel<string, TData> PointsChannel<TData>(string id) {
			// The generic and non-generic channel creators both pass the identifier straight
			// through. An invalid identifier raises the ArgumentException from the mathematical
			// mesh.
			return MathGeometry.PointsChannel<TData>(id);
		}

		/// <summary>
		/// Creates a channel with the provided <paramref name="id"/> containing one value per child.
		/// </summary>
		/// <typeparam name="TData">The type of the data to contain.</typeparam>
		/// <param name="id">The identifier to give the channel.</param>
		/// <returns>An channel with the given <paramref name="id"/>.</returns>
		/// <exception cref="System.ArgumentException">Thrown if the identifier is invalid.</exception>
		public Channel<string, TData> ChildrenChannel<TData>(string id) {
			return MathGeometry.ChildrenChannel<TData>(id);
		}

		/// <summary>
		/// Creates a channel with the provided <paramref name="id"/> containing one value per point.
		/// </summary>
		/// <param name="id">The identifier to give the channel.</param>
		/// <exception cref="System.ArgumentException">Thrown if the identifier is invalid.</exception>
		public IChannel<string> PointsChannel(string id) {
			return MathGeometry.PointsChannel(id);
		}

		/// <summary>
		/// Creates a channel with the provided <paramref name="id"/> containing one value per child.
		/// </summary>
		/// <param name="id">The identifier to give the channel.</param>
		/// <exception cref="System.ArgumentException">Thrown if the identifier is invalid.</exception>
		public IChannel<string> ChildrenChannel(string id) {
			return MathGeometry.ChildrenChannel(id);
		}

		/// <summary>
		/// Adds a polygon with the provided points.
		/// </summary>
		/// <param name="returnElementIndexes">Should the method return element indexes or point indexes? (elements are points that are not
		/// equal within a specific delta).</param>
		/// <param name="pointIndexes">The indexes of the points of the polygon.</param>
		/// <returns>The polygon identifiers of the newly added polygons.</returns>
		public int[] Add(bool returnElementIndexes, params int[] pointIndexes) {
			// The returned indexes are element indexes or point indexes depending on the flag.
			// Callers must not mix the two kinds when indexing Points.
			return MathGeometry.Add(returnElementIndexes, pointIndexes);
		}

		/// <summary>
		/// Adds the provided points and creates a polygon from them.
		/// </summary>
		/// <param name="points">The points to add.</param>
		/// <remarks>These points form a polygon, thus they are added in order and area formed when linking them in order.</remarks>
		public void Add(IList<Vector3> points) {
			MathGeometry.Add(points);
		}

		/// <summary>
		/// Flips the geometry (moves inside to outside and vice versa).
		/// </summary>
		public void Flip() {
			MathGeometry.Flip();
		}
		
		/// <summary>
		/// Optimizes the mesh.
		/// </summary>
		/// <param name="parameters">The optimization parameters.</param>
		/// <returns>
		///		<c>true</c> if the mesh was optimized, <c>false</c> otherwise.
		/// </returns>
		public bool Optimize(IMeshOptimizationParameters parameters) {
			// The point and polygon lists are watched when they report changes. Changes the
			// optimiser makes to them fire the handlers below and invalidate caches.
			return MathGeometry.Optimize(parameters);
		}

		/// <summary>
		/// Removes the child at the given index.
		/// </summary>
		/// <param name="index">The index of the child.</param>
		public void RemoveChild(int index) {
			MathGeometry.RemoveChild(index);
		}

		/// <summary>
		/// Removes the point at the given index.
		/// </summary>
		/// <param name="index">The index of the point to remove.</param>
		public void RemovePoint(int index) {
			// Removing a point changes the indexes of the points after it. Indexes held elsewhere
			// must be treated as stale after this call.
			MathGeometry.RemovePoint(index);
		}

		#endregion

		#region IGeometryGroup<Vector3> Methods

		/// <summary>
		/// Applies any additional transformations on this geometry by changing the <see cref="IGeometryGroup{Vector3}.Children"/>.
		/// </summary>
		/// <remarks>
		/// 	<para>Not all geometries support additional transformations. Check the value of the property <see cref="IGeometryGroup{Vector3}.CanApplyTransformation"/> if the geometry supports additional transformations.</para>
		/// 	<para>When the transformation was applied the children are affected. <see cref="IGeometryGroup{Vector3}.Children"/> are <see cref="ITransformable{Vector3}.Transform">transformed</see> and
		/// <see cref="ITransformable{Vector3}.Transformation">transformation</see> is changed to <see cref="Matrix.Identity"/>.</para>
		/// 	<para>Use this method if you need to share the same <see cref="IGeometry{Vector3}"/> but apply different transformations on each instances of this geometry.</para>
		/// </remarks>
		/// <exception cref="InvalidOperationException">Thrown if this instance does not <see cref="IGeometryGroup{Vector3}.CanApplyTransformation">support additional transformations</see>.</exception>
		public void ApplyTransformation() {
			// Throws InvalidOperationException when CanApplyTransformation is false, so check that
			// property first.
			MathGeometry.ApplyTransformation();
		}

		/// <summary>
		/// Returns the available classes of the <see cref="IGeometryGroup{Vector3}.Children"/>.
		/// </summary>
		/// <param name="validOnly">Should the method return only classes where each child has some valid geometry? (a geometry is considered valid if <see cref="IGeometryByBoundaries{Vector3}.AreBoundariesValid"/> returns <b>true</b>).</param>
		public GeometryClasses ChildrenClasses(bool validOnly) {
			return MathGeometry.ChildrenClasses(validOnly);
		}

		#endregion

		#region ISurface<Vector3> Methods


		/// <summary>
		/// Gets the closest point on the geometry to the given point.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The closest point on the geometry to the given point.
		/// </returns>
		public Vector3 ClosestPointTo(Vector3 point) {
			return MathGeometry.ClosestPointTo(point);
		}

		/// <summary>
		/// Gets whether the geometry contains the provided point.
		/// </summary>
		/// <param name="point">The point to test.</param>
		/// <param name="tolerance">The tolerance used when checking if the point belongs to the geometry.</param>
		public bool Contains(Vector3 point, double tolerance) {
			return MathGeometry.Contains(point, tolerance);
		}

		/// <summary>
		/// Gets the intersection parts between the geometry and the provided plane.
		/// </summary>
		/// <param name="plane">The plane to test intersection with.</param>
		/// <param name="tolerance">The distance from the intersection plane for the points to belong to the plane.</param>
		/// <returns>
		/// The intersection between the geometry and the provided plane.
		/// </returns>
		public PlaneIntersection Intersection(Plane plane, double tolerance) {
			return MathGeometry.Intersection(plane, tolerance);
		}

		/// <summary>
		/// Creates a <see cref="IMesh{Vector3}"/> instance from this surface.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="parameters">The parameters applied when meshing the instance.</param>
		public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters) {
			MathGeometry.Mesh(mesh, parameters);
		}

		#endregion

		#region Geometry<PolygonMesh,Vector3> Overrides

		/// <summary>
		/// Creates the snap points of this geometry.
		/// </summary>
		/// <param name="snapPoints">A list of elements to add snap points to.</param>
		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints) {
			// Every mesh point becomes a corner snap point, moved by Transformation when one is set,
			// including duplicates. A mesh with no points gives no snap points.
			foreach (Vector3 point in Points) {
				snapPoints.Add(Tuple.Create(Transformation != null ? Transformation.TransformPoint(point) : point, SnapPointType.Corner));
			}
		}

		/// <summary>
		/// Determines whether to invalidate displays of this geometry after a mesh was changed.
		/// </summary>
		/// <returns><c>true</c> if need to invalidate displays; otherwise, <c>false</c>.</returns>
		protected override bool DidMeshChanged(string propertyName) {
			// Always false, because point and polygon edits already go through the change handlers
			// below. Those handlers invalidate caches and raise the mesh change themselves.
			return false;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Called when the polygons changed.
		/// </summary>
		private void OnPolygonsChanged(object sender, PropertyChangedEventArgs e) {
			// Caches must be cleared before the mesh change is raised. Otherwise listeners that
			// react to it would read stale bounds or derived data.
			InvalidateCachedValues();
			OnMeshChanged();
		}

		/// <summary>
		/// Called when the points changed.
		/// </summary>
		private void OnPointsChanged(object sender, PropertyChangedEventArgs e) {
			// Same order as for polygons. Any property change on the point list, not just an item
			// edit, triggers a refresh.
			InvalidateCachedValues();
			OnMeshChanged();
		}

		#endregion

		#region Activator class

		/// <summary>
		/// Activator for the geometries.
		/// </summary>
		public new class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh, Vector3>.Activator {
			/// <summary>
			/// Creates the object to be serialized using the provided deserialization data.
			/// </summary>
			/// <param name="data">The deserialization data.</param>
			/// <returns>Creates the object to be deserialized.</returns>
			public override object CreateObject(IDeserializationData data) {
				// Rebuilds through the protected constructor. That constructor subscribes to the
				// point and polygon lists when they report changes, so a loaded mesh runs these
				// handlers on edits to them. Throws InvalidCastException if the stored MathGeometry
				// is not a 3D polygon mesh.
				return new PolygonMesh((LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh)data.GetPropertyValue("MathGeometry"));
			}
		}

		#endregion
	}
}
