using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Common.Containments;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using MEllipse = LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse;

namespace LorsaRa.Modelling.Geometry.D2
{
	/// <summary>
	/// This class represents an ellipse geometry.
	/// </summary>
	public class Ellipse : GeometryWithTransformation<MEllipse, Vector2>, IParametricCurve<Vector2>, ICurve<Vector2>, IGeometryWithBorder<IPoint<Vector2>, Vector2>, IMeshable<ICurveMeshParameters<Vector2>, Vector2>, ISurface<Vector2>, IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>, IGeometryWithBorderMode<ICurve<Vector2>, Vector2>, IGeometryWithBorder<ICurve<Vector2>, Vector2>
	{
		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="Ellipse"/> class.
		/// </summary>
		public Ellipse()
			:
			base(new MEllipse())
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="Ellipse"/> class.
		/// </summary>
		/// <param name="size">The size.</param>
		public Ellipse(Size2 size)
			:
			base(new MEllipse(size))
		{ }


		/// <summary>
		/// Initializes a new instance of the <see cref="Ellipse"/> class.
		/// </summary>
		/// <param name="diameter">The diameter.</param>
		public Ellipse(double diameter)
			:
			base(new MEllipse(diameter))
		{ }

		#endregion


		#region Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="Ellipse"/> class.
		/// </summary>
		/// <param name="ellipse">The ellipse.</param>
		protected Ellipse(MEllipse ellipse)
			:
			base(ellipse)
		{ }

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets or sets the size.
		/// </summary>
		/// <value>
		/// The size.
		/// </value>
		public Size2 Size
		{
			get { return MathGeometry.Size; }
			set
			{
				// SetValue receives the change flag, the new and old values and a setter, so an
				// assignment of an equal size is skipped by the equality test and the old size is
				// kept for the recorded change.
				SetValue("Size", value != Size, value, Size, () => MathGeometry.Size = value);
			}
		}

		/// <summary>
		/// Gets the eccentricity.
		/// </summary>
		/// <value>
		/// The eccentricity.
		/// </value>
		public double Eccentricity
		{
			get { return MathGeometry.Eccentricity; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is circle.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is circle; otherwise, <c>false</c>.
		/// </value>
		public bool IsCircle
		{
			get { return MathGeometry.IsCircle; }
		}

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>
		/// The mode.
		/// </value>
		public GeometryWithBorderModes Mode
		{
			get { return MathGeometry.Mode; }
			set
			{
				var old = MathGeometry.Mode;

				// The old mode is read once before the call so the same value feeds both the
				// inequality test and the recorded old value.
				SetValue("Mode", old != value, value, old, () => MathGeometry.Mode = value);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is arc.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is arc; otherwise, <c>false</c>.
		/// </value>
		public bool IsArc
		{
			get { return MathGeometry.IsArc; }
		}

		/// <summary>
		/// Gets or sets the arc interval.
		/// </summary>
		/// <value>
		/// The arc interval.
		/// </value>
		public IInterval<double> ArcInterval
		{
			get { return MathGeometry.ArcInterval; }
			set
			{
				// ArcInterval is compared with != on the interface type, so the result depends on
				// whether the interval type overloads equality; if it does not, reference identity
				// decides whether the change is recorded.
				SetValue("ArcInterval", value != MathGeometry.ArcInterval, value, MathGeometry.ArcInterval,
						 () => MathGeometry.ArcInterval = value);
			}
		}

		/// <summary>
		/// Gets or sets the arc mode.
		/// </summary>
		/// <value>
		/// The arc mode.
		/// </value>
		public ArcModes ArcMode
		{
			get { return MathGeometry.ArcMode; }
			set
			{
				// ArcMode is the only Ellipse property that passes a trailing true to SetValue, so
				// it is handled differently from Size, Mode and ArcInterval.
				SetValue("ArcMode", value != MathGeometry.ArcMode, value, MathGeometry.ArcMode, () => MathGeometry.ArcMode = value, true);
			}
		}

		#endregion


		#region Private Explicit Interface Properties

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		bool ICurve<Vector2>.IsValid
		{
			get { return ((ICurve<Vector2>)MathGeometry).IsValid; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a border.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has a border; otherwise, <c>false</c>.
		/// </value>
		bool IGeometryWithBorder<IPoint<Vector2>, Vector2>.HasBorder
		{
			get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).HasBorder; }
		}

		/// <summary>
		/// Gets the border.
		/// </summary>
		/// <value>
		/// The border.
		/// </value>
		IEnumerable<IPoint<Vector2>> IGeometryWithBorder<IPoint<Vector2>, Vector2>.Border
		{
			get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).Border; }
		}

		#endregion



		#region Explicit Interface Methods

		/// <summary>
		/// Returns the closest point to the <paramref name="point"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The closest point to the <paramref name="point"/>.
		/// </returns>
		Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
		{
			return ((ICurve<Vector2>)MathGeometry).ClosestPointTo(point);
		}

		/// <summary>
		/// Determines whether the <paramref name="point"/> is inside the curve.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="tolerance">The tolerance.</param>
		/// <returns>
		/// <c>true</c> if the <paramref name="point"/> is inside the curve; otherwise, <c>false</c>.
		/// </returns>
		bool ICurve<Vector2>.Contains(Vector2 point, double tolerance)
		{
			return ((ICurve<Vector2>)MathGeometry).Contains(point, tolerance);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is closed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is closed; otherwise, <c>false</c>.
		/// </value>
		bool IParametricCurve<Vector2>.IsClosed
		{
			get { return ((IParametricCurve<Vector2>)MathGeometry).IsClosed; }
		}

		/// <summary>
		/// Gets the t interval.
		/// </summary>
		/// <value>
		/// The t interval.
		/// </value>
		IInterval<double> IParametricCurve<Vector2>.TInterval
		{
			get { return ((IParametricCurve<Vector2>)MathGeometry).TInterval; }
		}

		/// <summary>
		/// Returns the points count depending on the <paramref name="step"/> value.
		/// </summary>
		/// <param name="step">The meshing step.</param>
		/// <param name="forceSplit">if set to <c>true</c> will force the spliting of the curve with the defined step precision.</param>
		/// <returns>
		/// The number of line segments.
		/// </returns>
		int IParametricCurve<Vector2>.TCount(double step, bool forceSplit)
		{
			return ((IParametricCurve<Vector2>)MathGeometry).TCount(step, forceSplit);
		}

		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <param name="transform">if set to <c>true</c> transforms the position after the calculation.</param>
		/// <param name="t">The parameter.</param>
		/// <returns>
		/// The position vector.
		/// </returns>
		Vector2 IParametricCurve<Vector2>.Position(bool transform, double t)
		{
			return ((IParametricCurve<Vector2>)MathGeometry).Position(transform, t);
		}

		/// <summary>
		/// Gets the tangent.
		/// </summary>
		/// <param name="transform">if set to <c>true</c> transforms the tangent after the calculation.</param>
		/// <param name="t">The parameter.</param>
		/// <returns>
		/// The tangent vector.
		/// </returns>
		Vector2 IParametricCurve<Vector2>.Tangent(bool transform, double t)
		{
			return ((IParametricCurve<Vector2>)MathGeometry).Tangent(transform, t);
		}


		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		bool ISurface<Vector2>.IsValid
		{
			get { return ((ISurface<Vector2>)MathGeometry).IsValid; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a border.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has a border; otherwise, <c>false</c>.
		/// </value>
		bool IGeometryWithBorder<ICurve<Vector2>, Vector2>.HasBorder
		{
			// Having a curve border depends only on curve validity; Mode is not consulted here.
			get { return ((ICurve<Vector2>)this).IsValid; }
		}

		/// <summary>
		/// Gets the border.
		/// </summary>
		/// <value>
		/// The border.
		/// </value>
		IEnumerable<ICurve<Vector2>> IGeometryWithBorder<ICurve<Vector2>, Vector2>.Border
		{
			get
			{
				// The border is the math ellipse itself as a single curve, not this wrapper, so
				// edits made through the border bypass SetValue and record no change.
				yield return MathGeometry;
			}
		}

		/// <summary>
		/// Returns the closest point to the <paramref name="point"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The closest point to the <paramref name="point"/>.
		/// </returns>
		Vector2 ISurface<Vector2>.ClosestPointTo(Vector2 point)
		{
			return ((ISurface<Vector2>)MathGeometry).ClosestPointTo(point);
		}

		/// <summary>
		/// Determines whether the <paramref name="point"/> is inside the curve.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="tolerance">The tolerance.</param>
		/// <returns>
		/// <c>true</c> if the <paramref name="point"/> is inside the curve; otherwise, <c>false</c>.
		/// </returns>
		bool ISurface<Vector2>.Contains(Vector2 point, double tolerance)
		{
			return ((ISurface<Vector2>)MathGeometry).Contains(point, tolerance);
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Flips the properties around Y axis.
		/// </summary>
		public void Flip()
		{
			// Flip goes straight to the math ellipse without SetValue, so no change is recorded
			// and no mesh update is raised by this call.
			MathGeometry.Flip();
		}

		/// <summary>
		/// Mesh this instance.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="parameters">The parameters.</param>
		public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
		{
			MathGeometry.Mesh(mesh, parameters);
		}

		/// <summary>
		/// Mesh this instance.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="parameters">The parameters.</param>
		public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
		{
			MathGeometry.Mesh(mesh, parameters);
		}

		#endregion



		#region Protected

		/// <summary>
		/// Does create snap points.
		/// </summary>
		/// <param name="snapPoints">The snap points.</param>
		protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
		{
			// The centre snap is the local origin, moved by Transformation when one is set; with
			// no transformation the origin itself is used.
			if (Transformation != null)
			{
				snapPoints.Add(Tuple.Create(Transformation.TransformPoint(Vector2.Zero), SnapPointType.Center));
			}
			else
			{
				snapPoints.Add(Tuple.Create(Vector2.Zero, SnapPointType.Center));
			}
		}

		/// <summary>
		/// Dids the mesh changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>true if in the mesh</returns>
		protected override bool DidMeshChanged(string propertyName)
		{
			// Size is added to the base list because it reshapes the mesh; a new property that
			// alters the outline must be added here too, or the mesh will not be rebuilt.
			return propertyName == "Size" || base.DidMeshChanged(propertyName);
		}

		#endregion


		/// <summary>
		/// Rebuilds an Ellipse from saved data by wrapping the stored "MathGeometry" value; the
		/// cast fails if that value is not a math ellipse.
		/// </summary>
		public new class Activator : Geometry<MEllipse, Vector2>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				// Uses the protected constructor, so the saved math ellipse is wrapped as it is
				// rather than rebuilt from size or diameter.
				return new Ellipse((MEllipse)data.GetPropertyValue("MathGeometry"));
			}
		}
	}
}
