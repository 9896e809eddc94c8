/*
 * Wraps a math-library ellipse in the 3D modelling layer so it can be edited, meshed, snapped and
 * serialized. The same object is offered both as a curve and as a surface, and also answers
 * parametric-curve, area and circumference queries. Each query is forwarded to the math ellipse
 * through the matching interface. Setters go through SetValue under property names, and
 * DidMeshChanged uses those names to decide whether the mesh must be regenerated. The Activator
 * recreates an instance around the stored math ellipse when deserializing.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Ellipse3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipse;

namespace LorsaRa.Modelling.Geometry.D3
{
    /// <summary>
    /// Represents the specification of an ellipse.
    /// </summary>
	public class Ellipse : GeometryWithTransformation<Ellipse3D, Vector3>, 
		IGeometryWithBorderMode<ICurve<Vector3>, Vector3>,
		IExtrudable, 
		Math.LinearAlgebra.Geometry.D3.IExtrudable,
		IPlanarGeometry,
		ISurface<Vector3>,
		IGeometryWithBorder<ICurve<Vector3>, Vector3>,
		IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>,
		IParametricCurve<Vector3>, 
		ICurve<Vector3>, 
		IGeometryWithBorder<IPoint<Vector3>, Vector3>,
		IMeshable<ICurveMeshParameters<Vector3>, Vector3>,
		IRegion,
		ICircumference,
		IArea
		, I2DCollapsible
    {
		#region Static stuff
		/// <summary>
		/// Declared new to hide an inherited SizeProperty, so Ellipse.SizeProperty refers to this
		/// definition. Its name matches the "Size" string used by the setter and DidMeshChanged.
		/// </summary>
		public static new readonly IProperty SizeProperty;
		static Ellipse()
		{
            SizeProperty = Common.PropertyDefinitions.Helper.PropertyOf<Ellipse>("Size", true, false, new ResourceValue<string>("Size"));
        }
		#endregion

		/// <summary>
		/// Constructors only create the math ellipse and pass it to the base. For the diameter
		/// overload, the math type decides the resulting Size.
		/// </summary>
		public Ellipse()
            : base(new Ellipse3D())
        {
        }

        public Ellipse(Size2 size)
            : base(new Ellipse3D(size))
        {
        }

        public Ellipse(double diameter)
            : base(new Ellipse3D(diameter))
        {
        }

		/// <summary>
		/// Used by the Activator to wrap a math ellipse that has already been deserialized.
		/// </summary>
		protected Ellipse(Ellipse3D geometry)
			: base(geometry)
		{
		}

        public Size2 Size
        {
            get { return this.MathGeometry.Size; }
            // The changed flag is computed by comparing against the current Size before the write,
            // then passed explicitly to SetValue.
            set { this.SetValue("Size", (value != this.Size), value, this.Size, () => this.MathGeometry.Size = value, false); }
        }

        /// <summary>
        /// These read-only members pass straight through to the math ellipse; this class keeps no
        /// copy of them.
        /// </summary>
        public double Eccentricity { get { return MathGeometry.Eccentricity; } }

        public bool IsCircle { get { return MathGeometry.IsCircle; } }

        public Plane Plane { get { return MathGeometry.Plane; } }

        public IGeometry<Vector2> NonTransformed2DEquivalent { get { return MathGeometry.NonTransformed2DEquivalent; } }

        public GeometryWithBorderModes Mode
        {
		    get { return MathGeometry.Mode; }
            set 
		    {
			    // The old mode is read once and used both for the changed test and as the old
			    // value, so both describe the same state.
			    var actMode = MathGeometry.Mode;
				SetValue("Mode",
				         !(actMode == value),
				         value,
                         actMode, 
                         () => MathGeometry.Mode = value,
                         false);
		    }
        }

        public new IBoundingRegion BoundingRegion { get { return base.BoundingRegion as Math.LinearAlgebra.Geometry.D3.IBoundingRegion; } }

        /// <summary>
        /// Only this class's SizeProperty is added to the inherited list. Mode, ArcInterval and
        /// ArcMode can be set but are not published as definitions.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties { get { return base.AvailableProperties.Concat(SizeProperty); } }

        public bool IsArc { get { return this.MathGeometry.IsArc; } }

		public IInterval<double> ArcInterval
		{
			get { return this.MathGeometry.ArcInterval; }
			// The trailing SetValue argument is true here, while every other setter in these two
			// classes passes false, so this change takes that other SetValue path.
			set { this.SetValue("ArcInterval", 
			                    value != this.MathGeometry.ArcInterval,
                                value,
                                this.MathGeometry.ArcInterval,
			                    () => this.MathGeometry.ArcInterval = value, 
			                    true);}
		}

		public ArcModes ArcMode
		{
			get { return this.MathGeometry.ArcMode; }
			set
			{
				// Neither "ArcMode" nor "ArcInterval" is named in DidMeshChanged, so the base
				// decides whether they trigger a rebuild.
				this.SetValue("ArcMode",
				              this.MathGeometry.ArcMode != value,
                              value,
                              this.MathGeometry.ArcMode,
				              () => this.MathGeometry.ArcMode = value,
				              false);
			}
		}


        /// <summary>
        /// Forwards the plane cut unchanged; the math ellipse interprets the tolerance.
        /// </summary>
        public PlaneIntersection Intersection(Plane plane, double tolerance)
        {
            return MathGeometry.Intersection(plane, tolerance);
        }

        #region Curve

        /// <summary>
        /// The curve view is implemented explicitly because ISurface declares the same IsValid,
        /// ClosestPointTo and Contains. The caller's cast to ICurve or ISurface decides which view
        /// of the math ellipse answers.
        /// </summary>
        bool ICurve<Vector3>.IsValid
        {
            get { return (this.MathGeometry as ICurve<Vector3>).IsValid; }
        }

        /// <summary>
        /// The curve view's border is made of points and is forwarded as is; the surface view below
        /// reports curves instead.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder
        {
            get { return (this.MathGeometry as IGeometryWithBorder<IPoint<Vector3>, Vector3>).HasBorder; }
        }

        IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border
        {
            get { return (this.MathGeometry as IGeometryWithBorder<IPoint<Vector3>, Vector3>).Border; }
        }

        Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
        {
            return (this.MathGeometry as ICurve<Vector3>).ClosestPointTo(point);
        }

        bool ICurve<Vector3>.Contains(Vector3 point, double tolerance)
        {
            return (this.MathGeometry as ICurve<Vector3>).Contains(point, tolerance);
        }

        #endregion

        #region Parametric Curve

        /// <summary>
        /// Parametric queries go to the math ellipse with every argument unchanged, including the
        /// transform flag of Position and Tangent and the step and forceSplit of TCount.
        /// </summary>
        bool IParametricCurve<Vector3>.IsClosed
        {
            get { return (this.MathGeometry as IParametricCurve<Vector3>).IsClosed; }
        }

        IInterval<double> IParametricCurve<Vector3>.TInterval
        {
            get { return (this.MathGeometry as IParametricCurve<Vector3>).TInterval; }
        }

        Vector3 IParametricCurve<Vector3>.Position(bool transform, double t)
        {
            return (this.MathGeometry as IParametricCurve<Vector3>).Position(transform, t);
        }

        Vector3 IParametricCurve<Vector3>.Tangent(bool transform, double t)
        {
            return (this.MathGeometry as IParametricCurve<Vector3>).Tangent(transform, t);
        }

        int IParametricCurve<Vector3>.TCount(double step, bool forceSplit)
        {
            return (this.MathGeometry as IParametricCurve<Vector3>).TCount(step, forceSplit);
        }

        #endregion

        #region Surface

        /// <summary>
        /// Surface view, forwarded to the math ellipse cast to ISurface and to the curve-bordered
        /// interface.
        /// </summary>
        bool ISurface<Vector3>.IsValid { get { return (this.MathGeometry as ISurface<Vector3>).IsValid;} }

        bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder { get { return (this.MathGeometry as IGeometryWithBorder<ICurve<Vector3>, Vector3>).HasBorder; } }

        IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border { get => (this.MathGeometry as IGeometryWithBorder<ICurve<Vector3>, Vector3>).Border; }

        Vector3 ISurface<Vector3>.ClosestPointTo(Vector3 point) { return (this.MathGeometry as ISurface<Vector3>).ClosestPointTo(point); }

		bool ISurface<Vector3>.Contains(Vector3 point, double tolerance) { return (this.MathGeometry as ISurface<Vector3>).Contains(point, tolerance); }

		#endregion



		#region Meshable Curve

		/// <summary>
		/// The compile-time type of the parameters object chooses this curve overload or the
		/// surface overload below. Both hand the work to the math ellipse.
		/// </summary>
		public void Mesh(IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
		{
			this.MathGeometry.Mesh(mesh, parameters);
		}

		#endregion

		#region Meshable Surface

		public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
		{
			this.MathGeometry.Mesh(mesh, parameters);
		}

		#endregion

		
		#region Changed tracking

		protected override bool DidMeshChanged(string propertyName)
		{
			// Only "Size" is claimed here; Mode, ArcInterval and ArcMode fall through to the base.
			return propertyName == "Size" || base.DidMeshChanged(propertyName);
		}

		#endregion

        #region Flippable

		/// <summary>
		/// Goes directly to the math ellipse rather than through SetValue, so no named property
		/// change is reported from here.
		/// </summary>
		public void Flip()
		{
			this.MathGeometry.Flip();
		}

		#endregion

		#region PlanarGeometry

		/// <summary>
		/// The center snap point below is computed from the local origin, not from this value.
		/// </summary>
		public Vector3 Middle
		{
			get { return MathGeometry.Middle; }
		}

		#endregion

		#region Circumference

		/// <summary>
		/// Each value is paired with a Has flag, and both come straight from the math ellipse, so
		/// callers can check the flag before reading the value.
		/// </summary>
		public bool HasCircumference
		{
			get { return MathGeometry.HasCircumference; }
		}

		public double Circumference
		{
			get { return MathGeometry.Circumference; }
		}

		#endregion

		#region Area

		public bool HasArea
		{
			get { return MathGeometry.HasArea; }
		}

		public double Area
		{
			get { return MathGeometry.Area; }
		}

		#endregion

		#region Clone

	    /// <summary>
	    /// Hides the base Clone to return the Ellipse type. The as-cast yields null if the base
	    /// clone is not an Ellipse.
	    /// </summary>
	    public new Ellipse Clone()
	    {
	        return base.Clone() as Ellipse;
	    }

	    #endregion
		#region SnapPoints
		/// <summary>
		/// Adds a single Center snap point at the local origin, mapped through Transformation when
		/// one is set, otherwise the origin itself. For example, a transformation that only
		/// translates by (2, 0, 1) places the snap point at (2, 0, 1).
		/// </summary>
		protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
		{
			if (Transformation != null)
				snapPoints.Add(Tuple.Create(Transformation.TransformPoint(Vector3.Zero), SnapPointType.Center));
			else
				snapPoints.Add(Tuple.Create(Vector3.Zero, SnapPointType.Center));
		}
		#endregion

        #region Activator
        /// <summary>
		/// Called when deserializing an object of this type.
		/// </summary>
		public new class Activator : Geometry<Ellipse3D, Vector3>.Activator
		{
			/// <summary>
			/// Restores the wrapper around the deserialized "MathGeometry" value. The explicit cast
			/// requires that value to be a math ellipse.
			/// </summary>
			public override object CreateObject(IDeserializationData data)
			{
				return new Ellipse((Ellipse3D)data.GetPropertyValue("MathGeometry"));
			}
		}
		#endregion
	}
}
