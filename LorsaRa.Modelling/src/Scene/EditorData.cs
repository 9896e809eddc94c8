/*
 * Holds the values an interactive editor gathers while placing a shape: a position, an offset, an
 * angle, and the lengths radius, distance, width, height and depth. The position and each length
 * carry a flag that tells whether it was fixed. Assigning Position, Radius, Distance, Width,
 * Height or Depth through its property marks it fixed, copies the current position into Point and
 * raises PointConfirmed. The Set methods store a value without fixing it or raising that event.
 * Reset clears the flags and numbers but leaves the three points.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene
{
	/// <summary>
	/// V is a value-type vector with double components, so default(V) is the starting value of
	/// Point, Position, Offset and the last confirmed point.
	/// </summary>
	public class EditorData<V> : NotifyPropertyChange
		where V : struct, IVector<V, double>
	{
		/// <summary>
		/// Handlers run after Point is updated; for Position, Radius and Distance,
		/// LastConfirmedPosition still holds the earlier confirmed point while they run.
		/// </summary>
		public event EventHandler PointConfirmed;

		public V Point => this._point;
		/// <summary>
		/// Assignment goes through FixPosition even when the value is unchanged, so writing the
		/// same position again still raises PointConfirmed; SetPosition stores a value without
		/// doing so.
		/// </summary>
		public V Position { get => this._position; set => FixPosition(value); }
		public V LastConfirmedPosition => this._lastConfirmedPoint;
		public bool IsPositionFixed => this._isPositionFixed;
		/// <summary>
		/// Offset and Angle changes only pass through SetValue; they set no fixed flag and raise no
		/// PointConfirmed.
		/// </summary>
		public V Offset { get => this._offset; set => SetValue(nameof(Offset), !this._offset.Equals(value), value, ref _offset); }


		public double Angle
		{
			get => this._angle;
			set => base.SetValue(nameof(Angle), this._angle != value, value, ref _angle);
		}

		public double Radius { get => this._radius; set => SetFixed(nameof(Radius), value, this._radius, v => { this._radius = v; this._isRadiusFixed = true; }); }
		public bool IsRadiusFixed => this._isRadiusFixed;


		public double Distance { get => this._distance; set => SetFixed(nameof(Distance), value, this._distance, v => { this._distance = v; this._isDistanceFixed = true; }); }
		public bool IsDistanceFixed => this._isDistanceFixed;

		public double Width
		{
			get => _width;

			set
			{
				// Equal values return before SetValue, so entering 2.0 when Width is already 2.0
				// neither fixes it nor raises PointConfirmed.
				if (value == this._width)
					return;

				base.SetValue(nameof(Width), value, this._width, v =>
				{
					this._width = v;
					this._isWidthFixed = true;
				});
				// Example: setting Width from 2.0 to 3.0 stores 3.0 and sets IsWidthFixed, then
				// copies Position into both Point and LastConfirmedPosition before PointConfirmed
				// fires.
				this.OnPointChanged(this._position);
			}
		}

		public bool IsWidthFixed => this._isWidthFixed;

		public double Height
		{
			get => _height;

			set
			{
				if (_height == value)
					return;

				base.SetValue(nameof(Height), value, this._height, v =>
				{
					this._height = v;
					this._isHeightFixed = true;
				});
				this.OnPointChanged(this._position);
			}
		}

		public bool IsHeightFixed => this._isHeightFixed;

		public double Depth
		{
			get => this._depth;

			set
			{
				if (value == this._depth)
					return;

				base.SetValue(nameof(Depth), value, this._depth, v =>
				{
					this._depth = v;
					this._isDepthFixed = true;
				});
				this.OnPointChanged(this._position);
			}
		}

		public bool IsDepthFixed => this._isDepthFixed;



		/// <summary>
		/// These store a value but leave its fixed flag and Point unchanged, and they raise no
		/// PointConfirmed; the trailing false is passed on to the base SetValue.
		/// </summary>
		public void SetWidth(double value) => base.SetValue(nameof(Width), this._width != value, value, ref _width, false);
		public void SetHeight(double value) => base.SetValue(nameof(Height), this._height != value, value, ref _height, false);
		public void SetDepth(double value) => base.SetValue(nameof(Depth), this._depth != value, value, ref _depth, false);
		public void SetRadius(double value) => base.SetValue(nameof(Radius), this._radius != value, value, ref _radius, false);
		public void SetPosition(V value) => base.SetValue(nameof(Position), !this._position.Equals(value), value, ref _position, false);



		/// <summary>
		/// Replaces the last confirmed point directly, without raising PointConfirmed or changing
		/// Point.
		/// </summary>
		public void SetLastConfirmedPoint(V point)
		{
			this._lastConfirmedPoint = point;
		}

		public virtual void Reset()
		{
			// These are plain field writes that bypass SetValue; Position, Point and
			// LastConfirmedPosition are left as they are.
			this._isRadiusFixed = this._isDistanceFixed = this._isWidthFixed = this._isHeightFixed = this._isDepthFixed = this._isPositionFixed = false;
			this._radius = this._distance = this._width = this._height = this._depth = this._angle = 0;
			this._offset = default(V);
		}

		private void OnPointChanged(V point, bool setConfirmedPoint = true)
		{
			this._point = point;

			// When true, the new point becomes the last confirmed point before the event fires.
			if (setConfirmedPoint)
			{
				this._lastConfirmedPoint = this._point;
				PointConfirmed?.Invoke(this, EventArgs.Empty);
				return;
			}

			// The last confirmed point is saved and restored around the event, so anything a
			// handler writes to it, for instance through SetLastConfirmedPoint, is discarded once
			// the event returns.
			V temp = this._lastConfirmedPoint;
			PointConfirmed?.Invoke(this, EventArgs.Empty);
			this._lastConfirmedPoint = temp;
		}

		/// <summary>
		/// A typed radius or distance is fixed and re-announces the position, leaving the last confirmed point as it is.
		/// </summary>
		private void SetFixed(string name, double value, double old, Action<double> set)
		{
			// A value equal to the current one returns early, leaving the fixed flag and Point
			// alone and raising no event.
			if (value == old)
				return;
			base.SetValue(name, value, old, set);
			this.OnPointChanged(this._position, false);
		}

		private void SetDistance(double value) => SetValue(nameof(Distance), this._distance != value, value, ref _distance);

		private void FixPosition(V v)
		{
			this._position = v;
			this._isPositionFixed = true;
			// Passing false lets Point take the new position while the earlier last confirmed
			// point is kept.
			this.OnPointChanged(v, false);
		}


		/// <summary>
		/// Each descriptor names one property of this class for the property-definition helper,
		/// paired with a resource string; some strings differ from the property name, such as
		/// Length for Distance and Translation for Offset.
		/// </summary>
		public static readonly IProperty PositionProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Position), true, false,
			new ResourceValue<string>("Point"));

		public static readonly IProperty DistanceProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Distance), true, false,
			new ResourceValue<string>("Length"));

		public static readonly IProperty WidthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Width), true, false,
			new ResourceValue<string>("Width"));

		public static readonly IProperty HeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Height), true, false,
			new ResourceValue<string>("Height"));

		public static readonly IProperty DepthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Depth), true, false,
			new ResourceValue<string>("Depth"));

		public static readonly IProperty AngleProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Angle), true, false,
			new ResourceValue<string>("Rotation"));

		public static readonly IProperty OffsetProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Offset), true, false,
			new ResourceValue<string>("Translation"));

		public static readonly IProperty RadiusProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<EditorData<V>>(nameof(Radius), true, false,
			new ResourceValue<string>("Radius"));


		/// <summary>
		/// Attaches units to the descriptors: meters for the five lengths and radians for Angle,
		/// while Position and Offset receive none here.
		/// </summary>
		static EditorData()
		{
			Metadata.Quality[DistanceProperty.Metadata] = Base.Meter;
			Metadata.Quality[WidthProperty.Metadata] = Base.Meter;
			Metadata.Quality[HeightProperty.Metadata] = Base.Meter;
			Metadata.Quality[DepthProperty.Metadata] = Base.Meter;
			Metadata.Quality[AngleProperty.Metadata] = Derived.Radian;
			Metadata.Quality[RadiusProperty.Metadata] = Base.Meter;
		}

		/// <summary>
		/// Each fixed flag is set only by its fixing setter or FixPosition and cleared only by
		/// Reset.
		/// </summary>
		private bool _isRadiusFixed = false;

		private bool _isHeightFixed = false;
		private bool _isWidthFixed = false;
		private bool _isDistanceFixed = false;
		private bool _isPositionFixed = false;
		private bool _isDepthFixed = false;

		/// <summary>
		/// _point follows the latest point passed to OnPointChanged, while _position is written
		/// only by the Position setter and SetPosition.
		/// </summary>
		private V _point = default;
		private V _position = default;
		private V _lastConfirmedPoint = default;

		private V _offset = default;

		private double _radius = 0.0;
		private double _distance = 0.0;
		private double _height = 0.0;
		private double _width = 0.0;
		private double _depth = 0.0;
		private double _angle = 0.0;
	}
}
