/*
 * Adapts a concrete 2D polyline-like math object to the modelling Geometry base and to the curve,
 * parametric curve, point border and curve meshing interfaces, with nearly every member forwarding
 * to MathGeometry. The constructor subscribes to the wrapped point list, so any insertion, removal
 * or replacement of points raises OnMeshChanged. The Points property definition is appended to the
 * inherited property list, and each point is offered as a corner snap point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using ConcretePolyline = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline;

namespace LorsaRa.Modelling.Geometry.D2
{
    public abstract class PolylineBase<T> 
        : Geometry<T, Vector2>,
          IParametricCurve<Vector2>,
          ICurve<Vector2>,
          IGeometryWithBorder<IPoint<Vector2>, Vector2>,
          IMeshable<ICurveMeshParameters<Vector2>, Vector2>
        where T : PolylineBase
    {
        #region Points
        /// <summary>
        /// Property descriptor for the point list, registered on the generic base type and marked
        /// read-only after construction; it is advertised through AvailableProperties below.
        /// </summary>
        public static readonly IProperty PointsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PolylineBase<T>>(
            name: "Points",
            hidden: false,
            isReadOnlyAfterConstruction: true,
            displayName: new ResourceValue<string>("Points"));
        #endregion
        
        #region Constructor
        public PolylineBase(T geometry)
            : base(geometry)
        {
            ((INotifyCollectionChanged)Points).CollectionChanged += OnPointsChanged;
        }
        #endregion
        #region Methods
        #region IGeometry
        public virtual bool IsValidCurve => MathGeometry.IsValidCurve;
        #endregion

        /// <summary>
        /// The event details are ignored: any kind of change, from a single replaced point to a
        /// reset, is reported the same way.
        /// </summary>
        private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnMeshChanged();
        }

        public INotifyChangedList<Vector2> Points => MathGeometry.Points;
        public IEnumerable<Vector2> SegmentPoints => MathGeometry.SegmentPoints;
        public IEnumerable<Line> Segments => MathGeometry.Segments;
        public bool FirstPointIsSameAsLastOne => MathGeometry.FirstPointIsSameAsLastOne;
        public bool IsClosed => MathGeometry.IsClosed;
        
        bool ICurve<Vector2>.IsValid => IsValidCurve;

        #region IGeometryWithBorder
        /// <summary>
        /// Computed from IsClosed rather than forwarded: an open polyline reports a border and a
        /// closed one reports none, while the border points themselves come from the wrapped
        /// object.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector2>,Vector2>.HasBorder => !IsClosed;

        IEnumerable<IPoint<Vector2>> IGeometryWithBorder<IPoint<Vector2>,Vector2>.Border => MathGeometry.Border;
        #endregion

        #region ICurve
        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point) => MathGeometry.ClosestPointTo(point);

        bool ICurve<Vector2>.Contains(Vector2 point, double tolerance) => MathGeometry.Contains(point, tolerance);
        #endregion

        #region IParametricCurve
        bool IParametricCurve<Vector2>.IsClosed => MathGeometry.IsClosed;

        IInterval<double> IParametricCurve<Vector2>.TInterval => MathGeometry.TInterval;

        Vector2 IParametricCurve<Vector2>.Position(bool transform, double t) => MathGeometry.Position(transform, t);

        Vector2 IParametricCurve<Vector2>.Tangent(bool transform, double t) => MathGeometry.Tangent(transform, t);
        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit) => MathGeometry.TCount(step, forceSplit);
        #endregion
        
        #region IMeshable
        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters) => MathGeometry.Mesh(mesh, parameters);
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Concatenates the inherited properties with PointsProperty; for example, a base list of
        /// three properties yields four here.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties => 
            LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, new[]{PointsProperty});
        #endregion

        protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
        {
            // Every stored point is added in list order as a Corner snap point; duplicates, such
            // as a first point repeated at the end, produce repeated entries.
            foreach (var point in Points) snapPoints.Add(Tuple.Create(point, SnapPointType.Corner));
        }

        /// <summary>
        /// Reports no property name as changing the mesh; point edits reach OnMeshChanged through
        /// the collection handler instead.
        /// </summary>
        protected override bool DidMeshChanged(string propertyName)
        {
            return false;
        }
    }
}
