/*
 * Describes an ellipse or elliptic arc centred on the local origin, keeping the half axes, the
 * border mode and an optional parameter interval for the arc. Area and circumference scale with
 * the share of 2π that the arc spans. Static helpers for position, tangent, containment and
 * nearest point work on a Size2 of half axes in the untransformed plane, and DoClosestPointTo
 * combines them while honouring the arc. Serialisation, hashing and equality all read the same
 * four fields, and the Activator restores them. Sizes are written and read as full sizes but
 * stored halved.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// An ellipse (or elliptic arc) centred on the local origin in the X1-X2 plane, with half axes
    /// <see cref="HalfSize"/>. The curve parameter t gives the point (a cos t, b sin t).
    /// </summary>
    public abstract class Ellipse<V> : GeometryWithTransformation<V>, IRegion, IGeometryWithHalfSize2, IGeometryWithBorderMode, ICircumference, IArea
        where V : struct, IVector<V, double>
    {
        public static readonly IProperty SizeProperty = Common.PropertyDefinitions.Helper.PropertyOf<Ellipse<V>>("HalfSize", true, false, new ResourceValue<string>("Size"), null);

        /// <summary>
        /// The full parameter range, closed at 0 and open at 2π, so each point of the whole ellipse
        /// has one parameter.
        /// </summary>
        public static readonly IInterval<double> IntervalT = new Interval<double>(0.0, true, 2 * System.Math.PI, false);
        public static readonly IInterval<double> IntervalTInverted = new Interval<double>(2 * System.Math.PI, false, 0.0, true);
        public static readonly IInterval<double> IntervalV = new Interval<double>(0.0, true, 1.0, true);

        private Size2 _halfSize;
        private GeometryWithBorderModes _mode;
        private IInterval<double> _arcInterval;
        private ArcModes _arcMode;

        protected Ellipse()
        {
        }

        protected Ellipse(Size2 size, GeometryWithBorderModes mode = GeometryWithBorderModes.All, ITransformation<V, double> transformation = null)
            : this(size, mode, null, ArcModes.Open, transformation)
        {
        }

        protected Ellipse(Size2 size, GeometryWithBorderModes mode, IInterval<double> arcInterval, ArcModes arcMode, ITransformation<V, double> transformation = null)
            : base(transformation)
        {
            // Callers pass the full width and height, so a size of 10 x 6 gives half axes 5 and 3.
            _halfSize = size / 2;
            _mode = mode;
            _arcInterval = arcInterval;
            _arcMode = arcMode;
        }

        protected Ellipse(double diameter, GeometryWithBorderModes mode = GeometryWithBorderModes.All, ITransformation<V, double> transformation = null)
            : this(new Size2(diameter), mode, null, ArcModes.Open, transformation)
        {
        }

        protected Ellipse(double diameter, GeometryWithBorderModes mode, IInterval<double> arcInterval, ArcModes arcMode, ITransformation<V, double> transformation = null)
            : this(new Size2(diameter), mode, arcInterval, arcMode, transformation)
        {
        }

        public Size2 HalfSize
        {
            get { return _halfSize; }
            set { SetValue("HalfSize", value != _halfSize, value, ref _halfSize); }
        }

        public GeometryWithBorderModes Mode
        {
            get { return _mode; }
            set { SetValue("Mode", value != _mode, value, ref _mode); }
        }

        /// <summary>
        /// The parameter interval of the arc, or null for the whole ellipse.
        /// </summary>
        public IInterval<double> ArcInterval
        {
            get { return _arcInterval; }
            set { SetValue("ArcInterval", value, ref _arcInterval); }
        }

        public ArcModes ArcMode
        {
            get { return _arcMode; }
            set { SetValue("ArcMode", value != _arcMode, value, ref _arcMode); }
        }

        public bool IsArc { get { return _arcInterval != null; } }

        public override string Name { get { return _halfSize.IsUniform ? Resources.Ellipse_Circle : Resources.Ellipse; } }

        /// <summary>
        /// An arc interval of length π gives 0.5; anything longer than 2π is capped at 1, so area
        /// and circumference never exceed the whole ellipse.
        /// </summary>
        private double ArcFraction { get { return IsArc ? System.Math.Min(1, Common.Containments.Helper.Length(_arcInterval) / (2 * System.Math.PI)) : 1; } }

        public bool HasArea { get { return _halfSize.HasArea; } }

        /// <summary>
        /// π·a·b, or the fraction of it that the arc spans.
        /// </summary>
        public double Area { get { return System.Math.PI * _halfSize.Width * _halfSize.Height * ArcFraction; } }

        public bool HasCircumference { get { return _halfSize.HasCircumference; } }

        /// <summary>
        /// Ramanujan's approximation of the perimeter, or the fraction of it that the arc spans.
        /// </summary>
        public double Circumference
        {
            get
            {
                // Passing -1 selects the closed-form approximation instead of a chord sum.
                return GetCircumference(_halfSize.Width, _halfSize.Height, -1) * ArcFraction;
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new IProperty[] { SizeProperty }); }
        }

        /// <summary>
        /// The start and end parameter of the arc, or 0 and 2π for the whole ellipse.
        /// </summary>
        public void GetArc(out double startAngle, out double endAngle)
        {
            startAngle = IsArc ? _arcInterval.FromValue : 0;
            endAngle = IsArc ? _arcInterval.ToValue : 2 * System.Math.PI;
        }

        /// <summary>
        /// The perimeter of the ellipse: the length of a polygon of <paramref name="segments"/> chords, or
        /// Ramanujan's approximation when <paramref name="segments"/> is not positive.
        /// </summary>
        public static double GetCircumference(double halfWidth, double halfHeight, int segments)
        {
            // For a = b = 1 this gives π(6 − √16) = 2π, the exact circle perimeter.
            if (segments <= 0)
                return System.Math.PI * (3 * (halfWidth + halfHeight) - System.Math.Sqrt((3 * halfWidth + halfHeight) * (halfWidth + 3 * halfHeight)));

            // The walk starts at parameter 0, the point (a, 0).
            double length = 0, step = 2 * System.Math.PI / segments;
            var previous = new Vector2(halfWidth, 0);

            // The last step lands on 2π, back at the start, so the polygon is closed; with 4
            // segments on a unit circle each chord is √2, giving 4√2 ≈ 5.66.
            for (int i = 1; i <= segments; i++)
            {
                var next = new Vector2(halfWidth * System.Math.Cos(i * step), halfHeight * System.Math.Sin(i * step));
                length += previous.Distance(next);
                previous = next;
            }

            return length;
        }

        public static double PositionX1(double halfWidth, double cosT) { return halfWidth * cosT; }
        public static double PositionX2(double halfHeight, double sinT) { return halfHeight * sinT; }
        public static double TangentX1(double halfWidth, double sinT) { return -halfWidth * sinT; }
        public static double TangentX2(double halfHeight, double cosT) { return halfHeight * cosT; }

        /// <summary>
        /// The distance of each focus from the centre.
        /// </summary>
        public static double GetFocus(Size2 halfSize)
        {
            // The absolute value makes this work whichever axis is longer: half axes 5 and 3 give
            // √16 = 4.
            return System.Math.Sqrt(System.Math.Abs(halfSize.Width * halfSize.Width - halfSize.Height * halfSize.Height));
        }

        public static bool EllipseSurfaceContains(Size2 halfSize, Vector2 point)
        {
            // Scaling by the half axes maps the ellipse onto the unit circle: (3, 0) with half
            // axes 5 and 3 gives 0.36 ≤ 1, so it is inside.
            double x = point.X1 / halfSize.Width, y = point.X2 / halfSize.Height;
            return x * x + y * y <= 1;
        }

        public static bool EllipseCurveContains(Size2 halfSize, Vector2 point, double tolerance)
        {
            // Squared distances are compared, so no square root is needed.
            return ClosestPointOnEllipse(halfSize, point).DistanceSquared(point) <= tolerance * tolerance;
        }

        /// <summary>
        /// The nearest point of the whole ellipse curve, found by a few fixed-point steps on its evolute.
        /// </summary>
        public static Vector2 ClosestPointOnEllipse(Size2 halfSize, Vector2 point)
        {
            double a = halfSize.Width, b = halfSize.Height;

            // With a zero half axis the ellipse is a segment or a point, and clamping to the box
            // [-a, a] × [-b, b] gives its nearest point.
            if (a <= 0 || b <= 0)
                return new Vector2(System.Math.Max(-a, System.Math.Min(a, point.X1)), System.Math.Max(-b, System.Math.Min(b, point.X2)));

            // The search runs in the first quadrant on absolute coordinates, starting at 45°,
            // where tx and ty are the cosine and sine of the parameter.
            double px = System.Math.Abs(point.X1), py = System.Math.Abs(point.X2), tx = 0.70710678118654752, ty = tx;

            // A fixed count of five rounds bounds the cost; the result is an approximation, not an
            // exact root.
            for (int i = 0; i < 5; i++)
            {
                // (ex, ey) is the centre of curvature of the ellipse at the current guess (a·tx,
                // b·ty).
                double ex = (a * a - b * b) * tx * tx * tx / a, ey = (b * b - a * a) * ty * ty * ty / b;
                double rx = a * tx - ex, ry = b * ty - ey, qx = px - ex, qy = py - ey;
                double r = System.Math.Sqrt(rx * rx + ry * ry), q = System.Math.Sqrt(qx * qx + qy * qy);

                // The query point sits on the centre of curvature, and q = 0 would divide by zero
                // below.
                if (q == 0)
                    break;

                // The new guess lies on the ray from the centre of curvature toward the query, at
                // the curvature radius r, and is mapped back to cosine and sine by dividing by the
                // half axes and clamping to the quadrant.
                tx = System.Math.Min(1, System.Math.Max(0, (qx * r / q + ex) / a));
                ty = System.Math.Min(1, System.Math.Max(0, (qy * r / q + ey) / b));
                // Normalising keeps tx² + ty² = 1, so (tx, ty) stays a valid cosine and sine.
                double t = System.Math.Sqrt(tx * tx + ty * ty);
                tx /= t;
                ty /= t;
            }

            // The quadrant answer is mirrored back to the signs of the original point.
            return new Vector2(point.X1 < 0 ? -a * tx : a * tx, point.X2 < 0 ? -b * ty : b * ty);
        }

        /// <summary>
        /// The nearest point of the untransformed ellipse. With <paramref name="curveMode"/> a point inside the
        /// filled ellipse is its own nearest point; an arc is kept to its interval.
        /// </summary>
        protected Vector2 DoClosestPointTo(Vector2 point, bool curveMode)
        {
            // The inside shortcut applies only to a whole ellipse; for an arc the point is always
            // projected onto the curve.
            if (curveMode && !IsArc && EllipseSurfaceContains(_halfSize, point))
                return point;

            var closest = ClosestPointOnEllipse(_halfSize, point);

            if (!IsArc)
                return closest;

            // Multiplying y by a and x by b cancels the axis scaling, so this recovers the
            // parameter t of the curve point, in the range -π to π.
            double t = System.Math.Atan2(closest.X2 * _halfSize.Width, closest.X1 * _halfSize.Height);

            // Shifting by ±2π lets an interval given anywhere from -2π to 4π match the parameter.
            for (int k = -1; k <= 1; k++)
                if (_arcInterval.Contains(t + k * 2 * System.Math.PI))
                    return closest;

            // If the projection falls outside the arc, the nearer of the two arc endpoints is
            // returned instead.
            var start = new Vector2(PositionX1(_halfSize.Width, System.Math.Cos(_arcInterval.FromValue)), PositionX2(_halfSize.Height, System.Math.Sin(_arcInterval.FromValue)));
            var end = new Vector2(PositionX1(_halfSize.Width, System.Math.Cos(_arcInterval.ToValue)), PositionX2(_halfSize.Height, System.Math.Sin(_arcInterval.ToValue)));
            return start.DistanceSquared(point) <= end.DistanceSquared(point) ? start : end;
        }

        public override void AddSnapData(SnapData<V> snapData)
        {
            // The default vector is the local origin, the centre of the ellipse.
            var center = new V();

            if (HasTransformation)
                snapData.Center = Transformation.TransformPoint(center);
            else
                snapData.Center = center;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The full size is written, matching the halving in the Activator, so a round trip
            // keeps the half axes.
            data.AddValueType(_halfSize * 2.0, "Size");
            data.AddValueType(_mode, "Mode");
            data.Add(_arcInterval, "ArcInterval", SerializationType.Unknown);
            data.AddValueType(_arcMode, "ArcMode");
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);
            _halfSize.AddBytes(hash.ValueHashCodes);
            hash.ValueHashCodes.Add((byte)_mode);
            hash.ValueHashCodes.Add((byte)_arcMode);

            // The arc bounds are hashed only for arcs, so a whole ellipse and an arc with the same
            // size and modes hash differently.
            if (IsArc)
            {
                hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_arcInterval.FromValue));
                hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_arcInterval.ToValue));
            }
        }

        protected override bool DoEquals(IGeometryWithTransformation<V> other, Tolerances tolerances)
        {
            var e = other as Ellipse<V>;

            // Half axes are compared with half the distance tolerance, so the full sizes may
            // differ by at most the tolerance; the arc test accepts equal intervals when the other
            // is an arc, or two whole ellipses.
            return e != null && e._mode == _mode && e._arcMode == _arcMode
                && e._halfSize.Equals(_halfSize, tolerances.DistanceTolerance / 2)
                && (e.IsArc ? e._arcInterval.Equals(_arcInterval) : !IsArc);
        }

        protected override bool DidMeshChanged(string propertyName)
        {
            // Changing any of these four properties changes the generated mesh.
            return propertyName == "HalfSize" || propertyName == "Mode" || propertyName == "ArcInterval" || propertyName == "ArcMode"
                || base.DidMeshChanged(propertyName);
        }

        public override string ToString()
        {
            return string.Format("{0} : {1} x {2}", Name, _halfSize.Width * 2.0, _halfSize.Height * 2.0);
        }

        public abstract class Activator : GeometryWithTransformation<V>.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var ellipse = (Ellipse<V>)item;
                // The stored size is a full size and is halved here, mirroring Serialize.
                ellipse._halfSize = (Size2)data.GetPropertyValue("Size") / 2;
                ellipse._mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
                // When the arc values are absent from the data, the defaults give a whole ellipse
                // with the open arc mode, as the short constructors do.
                ellipse._arcInterval = data.GetPropertyValue<IInterval<double>>("ArcInterval", null);
                ellipse._arcMode = data.GetPropertyValue<ArcModes>("ArcMode", ArcModes.Open);
            }
        }
    }
}
