using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System.Collections.Generic;
using LorsaRa.Common.Containments;
using System.Linq;
using LorsaRa.Common.XML;
using MLine = LorsaRa.Math.LinearAlgebra.Geometry.D2.Line;

namespace LorsaRa.Modelling.Geometry.D2
{
	/// <summary>
	/// This class represents a line/ray/line segment geometry.
	/// </summary>
	public class Line : Geometry<MLine, Vector2>, ILine<Vector2>, IRay<Vector2>, ILineSegment<Vector2>, IParametricCurve<Vector2>, ICurve<Vector2>, IGeometryWithBorder<IPoint<Vector2>, Vector2>, IMeshable<ICurveMeshParameters<Vector2>, Vector2>
	{
		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="Line"/> class.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="vector">The vector.</param>
		/// <param name="vectorIsDirection">if set to <c>true</c> vector is the direction.</param>
		/// <param name="type">The type.</param>
		public Line(Vector2 start, Vector2 vector, bool vectorIsDirection, LineTypes type)
			:
			base(new MLine(start, vector, vectorIsDirection, type))
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="Line"/> class.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		public Line(Vector2 start, Vector2 end)
			:
			base(new MLine(start, end, false, LineTypes.LineSegment))
		{ }

		#endregion


		#region Protected Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Line" /> class.
		/// </summary>
		/// <param name="line">The line.</param>
		protected Line(MLine line)
			:
			base(line)
		{ }

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets or sets the start.
		/// </summary>
		/// <value>
		/// The start.
		/// </value>
		public Vector2 Start
		{
			// Start, End, Direction and Type live on the math line, which keeps them consistent
			// with each other, so setting one can change what the others return.
			get { return MathGeometry.Start; }
			set
			{
				// Each property is compared and recorded on its own; setting End, which can alter
				// Direction, records only the "End" change.
				SetValue("Start", value != MathGeometry.Start, value, MathGeometry.Start, () => MathGeometry.Start = value);
			}
		}

		/// <summary>
		/// Gets or sets the end.
		/// </summary>
		/// <value>
		/// The end.
		/// </value>
		public Vector2 End
		{
			get { return MathGeometry.End; }
			set
			{
				SetValue("End", value != MathGeometry.End, value, MathGeometry.End, () => MathGeometry.End = value);
			}
		}

		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>
		/// The direction.
		/// </value>
		public Vector2 Direction
		{
			get { return MathGeometry.Direction; }
			set
			{
				SetValue("Direction", value != MathGeometry.Direction, value, MathGeometry.Direction, () => MathGeometry.Direction = value);
			}
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public LineTypes Type
		{
			get { return MathGeometry.Type; }
			set
			{
				SetValue("Type", value != MathGeometry.Type, value, MathGeometry.Type, () => MathGeometry.Type = value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has border.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has border; otherwise, <c>false</c>.
		/// </value>
		public bool HasBorder
		{
			// Only an infinite line lacks border points; a ray or a segment has at least its start
			// point.
			get { return Type != LineTypes.Line; }
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Gets the point at <paramref name="t" /> parameter.
		/// </summary>
		/// <param name="t">The parameter.</param>
		/// <returns>
		/// The point at the parameter <paramref name="t" />.
		/// </returns>
		public Vector2 Point(double t)
		{
			return MathGeometry.Point(t);
		}

		/// <summary>
		/// Returns the t parameter of the closest point on the line to the <paramref name="point"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The t parameter/
		/// </returns>
		public double ClosestPointParameterTo(Vector2 point)
		{
			return MathGeometry.ClosestPointParameterTo(point);
		}

		/// <summary>
		/// Returns the closest point to the <paramref name="point" />.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The closest point to the <paramref name="point" />.
		/// </returns>
		public Vector2 ClosestPointTo(Vector2 point)
		{
			return MathGeometry.ClosestPointTo(point);
		}

		/// <summary>
		/// Gets the distance squared from line to the <paramref name="point"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The distance squared.
		/// </returns>
		public double DistanceSquared(Vector2 point)
		{
			return MathGeometry.DistanceSquared(point);
		}

		/// <summary>
		/// Gets the distance from <see cref="ClosestPointTo(Vector2)"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>
		/// The distance.
		/// </returns>
		public double Distance(Vector2 point)
		{
			return MathGeometry.Distance(point);
		}

		/// <summary>
		/// Determines whether the <paramref name="point" /> is inside the curve.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="tolerance">The tolerance.</param>
		/// <returns>
		///   <c>true</c> if the <paramref name="point" /> is inside the curve; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(Vector2 point, double tolerance)
		{
			return MathGeometry.Contains(point, tolerance);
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

		#endregion


		#region Protected

		/// <summary>
		/// Does create snap points.
		/// </summary>
		/// <param name="snapPoints">The snap points.</param>
		protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
		{
			// Start and End are added as corner snaps for every type, even a plain line or a ray,
			// whose End is whatever the math line reports.
			snapPoints.Add(Tuple.Create(Start, SnapPointType.Corner));
			snapPoints.Add(Tuple.Create(End, SnapPointType.Corner));

			// A midpoint exists only for a finite segment. It is Start plus half of Direction, so
			// it lands midway only while Direction is the vector from Start to End; for Start
			// (0,0) and Direction (4,2) the snap is at (2,1).
			if(Type == LineTypes.LineSegment)
			{
				snapPoints.Add(Tuple.Create(Start + (Direction / 2.0), SnapPointType.Center));
			}
		}

		/// <summary>
		/// Dids the mesh changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>true if in the mesh</returns>
		protected override bool DidMeshChanged(string propertyName)
		{
			// This list replaces the base check instead of extending it, so a geometry change
			// reported by the base class does not mark a line's mesh as changed; every
			// shape-altering property must be listed here.
			return propertyName == "Start" || propertyName == "End" || propertyName == "Direction" || propertyName == "Type";
		}

		#endregion


		#region Interface Members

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
		/// Returns the points count depending on the <paramref name="step" /> value.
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
		/// Gets the border.
		/// </summary>
		/// <value>
		/// The border.
		/// </value>
		public IEnumerable<IPoint<Vector2>> Border
		{
			// The border comes straight from the math line, so its points follow the current Type.
			get { return MathGeometry.Border; }
		}

		#endregion


		/// <summary>
		/// Rebuilds a Line from saved data by wrapping the stored "MathGeometry" value; the cast
		/// fails if that value is not a math line.
		/// </summary>
		public new class Activator : Geometry<MLine, Vector2>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				// Uses the protected constructor so the saved start, vector and type are kept as
				// stored rather than recomputed from start and end.
				return new Line((MLine)data.GetPropertyValue("MathGeometry"));
			}
		}
	}
}
