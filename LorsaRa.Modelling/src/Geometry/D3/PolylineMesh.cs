/*
 * Presents a math-layer 3D polyline mesh (a point list plus polylines that index into it) as
 * modelling geometry with its own transformation, change notification, snap points and
 * serialization. Most members forward straight to the wrapped MathGeometry. Every constructor ends
 * in the protected one, which subscribes to change events on the point and polyline lists. Those
 * handlers clear cached values and then raise a mesh change, so later reads of values like the
 * bounding region see the edited lists. The nested Activator rebuilds an instance from the saved
 * math mesh through that same constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;


using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using LorsaRa.Physics;

using LorsaRa.Modelling.Geometry;



namespace LorsaRa.Modelling.Geometry.D3
{
	public class PolylineMesh : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh, LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IGeometryGroup<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IGeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Common.Collections.IChildren<LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector3>>, LorsaRa.Math.LinearAlgebra.Geometry.ICurve<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IGeometryWithBorder<LorsaRa.Math.LinearAlgebra.Geometry.IPoint<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IMeshable<LorsaRa.Math.LinearAlgebra.Geometry.ICurveMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>, IGeometry, LorsaRa.Modelling.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector3>, System.ComponentModel.INotifyPropertyChanged, LorsaRa.Math.LinearAlgebra.Geometry.IMeshable, LorsaRa.Common.PropertyDefinitions.IHaveAvailableProperties, LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry, LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IGeometry, System.ICloneable, System.IEquatable<LorsaRa.Math.LinearAlgebra.Geometry.IGeometry>, LorsaRa.Common.XML.ISerializable, LorsaRa.Math.LinearAlgebra.Geometry.IHaveBoundingRegion<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.ITransformable<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IIntersectPointable<LorsaRa.Math.LinearAlgebra.Geometry.ILine<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Geometry.IIntersectTestable<LorsaRa.Math.LinearAlgebra.Geometry.ILine<LorsaRa.Math.LinearAlgebra.Vector3>, LorsaRa.Math.LinearAlgebra.Vector3>
	{
		#region Properties

		// Descriptor for the Points property, built once when the type initializes and appended to
		// AvailableProperties below.
		public static readonly IProperty PointsProperty;

		#endregion

		#region Constructors

		static PolylineMesh()
		{
			PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineMesh>("Points", false, true, new ResourceValue<string>("Points"), null);
		}

		// Starts with empty change-notifying lists, so the protected constructor always finds
		// non-null lists to subscribe to.
		public PolylineMesh()
			: this(new NotifyChangeList<Vector3>(), new NotifyChangeList<IndexPolyline>())
		{
		}

		public PolylineMesh(INotifyChangeList<Vector3> points, INotifyChangeList<IndexPolyline> polylines)
			: this(new LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh(points, polylines))
		{
		}

		// Takes an existing math mesh as is and subscribes to its list events where the lists are
		// change-notifying. These subscriptions keep cached values in step with the lists; without
		// them a bounding region computed before an edit would stay in use after it.
		protected PolylineMesh(LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh polylineMesh)
			: base(polylineMesh)
		{
			// Points and ChildrenIndexes are "as" casts, so a math mesh whose lists are not
			// INotifyChangeList yields null here. Such a mesh gets no handlers, and its edits do
			// not clear cached values.
			if (Points != null)
				Points.PropertyChanged += OnPointsChanged;
			if (ChildrenIndexes != null)
				ChildrenIndexes.PropertyChanged += OnPolygonsChanged;
		}

		#endregion

		#region Public Properties

		public INotifyChangeList<Vector3> Points
		{
			get
			{
				// Null when the math mesh's point list does not implement
				// INotifyChangeList<Vector3>.
				return MathGeometry.Points as INotifyChangeList<Vector3>;
			}
		}

		// Hands IMesh callers the same list object as Points, including the null case.
		IList<Vector3> IMesh<Vector3>.Points
		{
			get
			{
				return Points;
			}
		}

		public IChannelAccess<string> PointsChannels
		{
			get
			{
				return MathGeometry.PointsChannels;
			}
		}

		public INotifyChangeList<IndexPolyline> ChildrenIndexes
		{
			get
			{
				return MathGeometry.ChildrenIndexes as INotifyChangeList<IndexPolyline>;
			}
		}

		IEnumerable<IIndexes> IMesh<Vector3>.ChildrenIndexes
		{
			get
			{
				// Needs a non-null ChildrenIndexes, because Enumerable.Cast throws
				// ArgumentNullException on a null source.
				return ChildrenIndexes.Cast<IIndexes>();
			}
		}

		public IChannelAccess<string> ChildrenChannels
		{
			get
			{
				return MathGeometry.ChildrenChannels;
			}
		}

		public bool CanApplyTransformation
		{
			get
			{
				return MathGeometry.CanApplyTransformation;
			}
		}

		public IEnumerable<LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector3>> Children
		{
			get
			{
				return MathGeometry.Children;
			}
		}

		public bool HasBorder
		{
			get
			{
				return MathGeometry.HasBorder;
			}
		}

		public LorsaRa.Math.LinearAlgebra.Geometry.D3.IBoundingRegion BoundingRegion
		{
			get
			{
				// Narrows the base region to the 3D interface. The result is null if the base
				// returns a region of another kind.
				return base.BoundingRegion as LorsaRa.Math.LinearAlgebra.Geometry.D3.IBoundingRegion;
			}
		}

		#endregion

		#region Property overrides

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Keeps the base properties first and adds PointsProperty last.
				return base.AvailableProperties.Concat(new IProperty[] { PointsProperty });
			}
		}

		#endregion

		#region Public Methods

		public Channel<string, TData> PointsChannel<TData>(string id)
		{
			return MathGeometry.PointsChannel<TData>(id);
		}

		public Channel<string, TData> ChildrenChannel<TData>(string id)
		{
			return MathGeometry.ChildrenChannel<TData>(id);
		}

		public IChannel<string> PointsChannel(string id)
		{
			return MathGeometry.PointsChannel(id);
		}

		public IChannel<string> ChildrenChannel(string id)
		{
			return MathGeometry.ChildrenChannel(id);
		}

		public int[] Add(bool returnElementIndexes, params int[] pointIndexes)
		{
			return MathGeometry.Add(returnElementIndexes, pointIndexes);
		}

		public void Add(IList<Vector3> points)
		{
			MathGeometry.Add(points);
		}

		public bool Optimize(IMeshOptimizationParameters parameters)
		{
			return MathGeometry.Optimize(parameters);
		}

		public void RemoveChild(int index)
		{
			MathGeometry.RemoveChild(index);
		}

		public void RemovePoint(int index)
		{
			MathGeometry.RemovePoint(index);
		}

		public void ApplyTransformation()
		{
			MathGeometry.ApplyTransformation();
		}

		public GeometryClasses ChildrenClasses(bool validOnly)
		{
			return MathGeometry.ChildrenClasses(validOnly);
		}

		public Vector3 ClosestPointTo(Vector3 point)
		{
			return MathGeometry.ClosestPointTo(point);
		}

		public bool Contains(Vector3 point, double tolerance)
		{
			return MathGeometry.Contains(point, tolerance);
		}

		public PlaneIntersection Intersection(Plane plane, double tolerance)
		{
			return MathGeometry.Intersection(plane, tolerance);
		}

		public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
		{
			// Lets the surface-parameter overload reuse curve meshing. It throws
			// InvalidCastException when the argument does not also implement
			// ICurveMeshParameters<Vector3>.
			MathGeometry.Mesh(mesh, (ICurveMeshParameters<Vector3>)parameters);
		}

		#endregion

		#region Event Handlers

		// Fires for any change to the polyline list. Caches are cleared before OnMeshChanged, so
		// listeners that read derived values during the notification get freshly computed ones.
		private void OnPolygonsChanged(object sender, PropertyChangedEventArgs e)
		{
			InvalidateCachedValues();
			OnMeshChanged();
		}

		private void OnPointsChanged(object sender, PropertyChangedEventArgs e)
		{
			// Same order as for polylines: an edited point moves every polyline that uses it, so
			// cached values are stale either way.
			InvalidateCachedValues();
			OnMeshChanged();
		}

		#endregion

		#region Public Methods

		public IEnumerable<IPoint<Vector3>> Border
		{
			get
			{
				return MathGeometry.Border;
			}
		}

		public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
		{
			MathGeometry.Mesh(mesh, parameters);
		}

		// Adds one Corner snap point per stored point, in list order, moved by Transformation when
		// one is set; an empty mesh adds none. Shared points appear once, not once per polyline.
		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
		{
			foreach (Vector3 p in Points)
			{
				snapPoints.Add(Tuple.Create(Transformation != null ? Transformation.TransformPoint(p) : p, SnapPointType.Corner));
			}
		}


		// No property name counts as a mesh change here for any input. Mesh changes come only from
		// the two list handlers above, which call OnMeshChanged directly.
		protected override bool DidMeshChanged(string propertyName)
		{
			return false;
		}

		#endregion

		#region ISerializable Members

		// Hides the inherited Activator so that deserialization builds this modelling type rather
		// than the base geometry.
		new public class Activator : Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh, LorsaRa.Math.LinearAlgebra.Vector3>.Activator
		{
			#region ISerializable Members

			/// <summary>
			/// An object that is not a math PolylineMesh fails the cast with InvalidCastException.
			/// A null value passes through the cast unchanged into the constructor.
			/// </summary>
			public override object CreateObject(IDeserializationData data)
			{
				// Restores from the saved "MathGeometry" value through the protected constructor,
				// which attaches PropertyChanged handlers to the points and polylines.
				return new PolylineMesh((LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh)data.GetPropertyValue("MathGeometry"));
			}


			#endregion
		}

		#endregion
	}
}
