/*
 * Adapts a math polyline geometry of type T into a modelling-layer 3D curve. Most members pass
 * straight through to MathGeometry. The constructor subscribes to the Points collection, so each
 * add, remove or replace of a vertex raises OnMeshChanged. DidMeshChanged returns false for every
 * property name, so mesh updates come only from that collection event. The Points property
 * definition is appended to the inherited property list, and each vertex becomes a corner snap
 * point.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using ICurve = LorsaRa.Math.LinearAlgebra.Geometry.ICurve<LorsaRa.Math.LinearAlgebra.Vector3>;

namespace LorsaRa.Modelling.Geometry.D3
{
	public abstract class PolylineBase<T> : Geometry<T, Vector3>, 
                                            ICurve where T:PolylineBase
	{
        /// <summary>
        /// Describes the Points property so it shows up in AvailableProperties; its label comes
        /// from the "Points" resource.
        /// </summary>
        public static readonly IProperty PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineBase<T>>("Points",
                                                                           false,
                                                                           true,
                                                                           new Math.ResourceValue<string>("Points"),
                                                                           null);

		/// <summary>
		/// The subscription is made on the math geometry's own list, so edits made straight through
		/// MathGeometry.Points are also caught.
		/// </summary>
		public PolylineBase(T geometry) : base(geometry) { Points.CollectionChanged += OnPointsChanged; }
		
        public INotifyChangedList<Vector3> Points { get { return MathGeometry.Points; } }
		public IEnumerable<Vector3> SegmentPoints { get { return MathGeometry.SegmentPoints; } }
		public IEnumerable<LorsaRa.Math.LinearAlgebra.Geometry.D3.Line> Segments { get { return MathGeometry.Segments; } }
	    /// <summary>
	    /// Hides the base property; the "as" cast gives null when the base region is not an
	    /// IBoundingRegion.
	    /// </summary>
	    public IBoundingRegion BoundingRegion { get { return base.BoundingRegion as IBoundingRegion; } }
        public bool FirstPointIsSameAsLastOne { get { return MathGeometry.FirstPointIsSameAsLastOne; } }
        
        public bool IsClosed { get { return MathGeometry.IsClosed; } }

        bool ICurve.IsValid { get { return IsValidCurve; } }

        /// <summary>
        /// A closed polyline has no border. An open one reports a border, which is its end points
        /// as supplied by MathGeometry.Border.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder { get { return !IsClosed; } }
        IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border { get { return MathGeometry.Border; } }

        Vector3 ICurve.ClosestPointTo(Vector3 point) { return MathGeometry.ClosestPointTo(point); }
        bool ICurve.Contains(Vector3 point, double tolerance = 0) { return MathGeometry.Contains(point, tolerance); }

        bool IParametricCurve<Vector3>.IsClosed { get { return MathGeometry.IsClosed; } }
        LorsaRa.Common.Containments.IInterval<double> IParametricCurve<Vector3>.TInterval { get { return MathGeometry.TInterval; } }
        Vector3 IParametricCurve<Vector3>.Position(bool transform, double t) { return MathGeometry.Position(transform, t); }
        Vector3 IParametricCurve<Vector3>.Tangent(bool transform, double t) { return MathGeometry.Tangent(transform, t); }
	    int IParametricCurve<Vector3>.TCount(double step, bool forceSplit) { return MathGeometry.TCount(step, forceSplit); }

        public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
        {
            MathGeometry.Mesh(mesh, parameters);
        }

        public virtual bool IsValidCurve { get { return MathGeometry.IsValidCurve; } }
	        
        /// <summary>
        /// Adds PointsProperty to the end of the inherited list, so base properties come first.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties { get { return base.AvailableProperties.Concat(PointsProperty); } }

        public PolylineBase ConvexHull() { return MathGeometry.ConvexHull(); }

        public PlaneIntersection Intersection(Plane plane, double tolerance) { return MathGeometry.Intersection(plane, tolerance); }

	    /// <summary>
	    /// Each stored vertex becomes a Corner snap point in list order. If the first point equals
	    /// the last one, that position is added twice.
	    /// </summary>
	    protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
	    {
            foreach (var point in Points)
                snapPoints.Add(Tuple.Create(point, SnapPointType.Corner));
        }

        /// <summary>
        /// No property name counts as a mesh change here; mesh changes are signalled by
        /// OnPointsChanged.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return false;
        }

        void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of collection change, including a reset, is treated as a mesh change.
            OnMeshChanged();
        }
	}
}
