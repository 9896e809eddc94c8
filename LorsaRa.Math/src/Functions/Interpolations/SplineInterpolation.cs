using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Represents an interpolation function which consists of spline segments.
    /// </summary>
    public abstract class SplineInterpolation : Interpolation, ISerializable
    {
        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of the <see cref="SplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        public SplineInterpolation(params Vector2[] points)
            : this((IList<Vector2>) points)
        {
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="SplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        public SplineInterpolation(IList<Vector2> points)
            : base(points)
        {
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the interval with valid count of points.
        /// </summary>
        /// <remarks>
        /// When a function requires at least two points of interpolation for example, this properties gets an interval whose From = 2 and To = <see cref="Int32.MaxValue"/> and include both boundary values. Some functions may require exactly 4 points, in this case the interval might be { 0, 4, True, 4, True, False }.
        /// When an attempt to define an interpolation with less or greater number of coordinates is made, an exception will occur.
        /// </remarks>
        public override Interval<int> ValidPointCount
        {
            get
            {
                // Created lazily because MinPointCount is abstract and cannot be read safely in
                // the base constructor.
                if (_validPointCount == null) _validPointCount = new Interval<int>(MinPointCount, true, int.MaxValue, true, false);
                return _validPointCount;
            }
        }

        #region Segment

        public IList<Polynomial> Segment
        {
            get
            {
                if (_segmentReadOnly == null) _segmentReadOnly = SegmentWritable.AsReadOnly();
                return _segmentReadOnly;
            }
        }

        #endregion

        #region Degree

        /// <summary>
        /// Gets a value indicating the polynomial degree of this spline.
        /// </summary>
        public abstract int Degree { get; }

        #endregion

        #region MinPointCount

        /// <summary>
        /// Gets a value indicating the minimum amount of points this spline requires for interpolation.
        /// </summary>
        protected abstract int MinPointCount { get; }

        #endregion

        #region Static members

        /// <summary>
        /// Merges two splines so that all relevant points from each of the splines are used.
        /// </summary>
        /// <param name="spline1">The first spline.</param>
        /// <param name="spline2">The second spline.</param>
        /// <returns>The merged spline.</returns>
        public static SplineInterpolation Merge(SplineInterpolation spline1, SplineInterpolation spline2)
        {
            if (spline1 == null)
                throw new ArgumentNullException("spline1");
            if (spline2 == null)
                throw new ArgumentNullException("spline2");

            // Capacity is twice the combined point count, which covers both point lists and the up
            // to two cross-evaluated points per original point.
            var points = new List<Vector2>((spline1.Points.Count + spline2.Points.Count) * 2);
            points.AddRange(spline1.Points);
            points.AddRange(spline2.Points);
            // Add points from the second spline which x-values are inside the domain of the first spline.
            foreach (var point in spline2.Points)
                if (spline1.Domain.Contains(point.X1))
                {
                    points.Add(new Vector2(point.X1, spline1.Evaluate(point.X1)));
                }
            // Add points from the first spline which x-values are inside the domain of the second spline.
            foreach (var point in spline1.Points)
                if (spline2.Domain.Contains(point.X1))
                {
                    points.Add(new Vector2(point.X1, spline2.Evaluate(point.X1)));
                }

            // The spline of higher degree decides the type of the result; on equal degree the
            // first spline does.
            return spline1.Degree >= spline2.Degree ? spline1.Create(spline2, points) : spline2.Create(spline1, points);
        }

        #endregion
        
        /// <summary>
        /// Gets the length of the spline from x1 to x2.
        /// </summary>
        /// <param name="x1">The start value.</param>
        /// <param name="x2">The end value.</param>
        /// <returns>The length.</returns>
        public double GetLength(double x1, double x2)
        {
            double result;

            if (x1 == x2)
                return 0;

            if (x1 > x2)
            {
                double xt = x1;
                x1 = x2;
                x2 = xt;
            }

            // X values outside the points are clamped to the first or last segment, so lengths
            // there use the extrapolated polynomial.
            var interval1Index = GetSegmentIndex(x1);
            var interval2Index = GetSegmentIndex(x2);

            if (interval1Index == interval2Index)
            {
                result = Segment[interval1Index].GetLength(x1, x2);
            }
            else
            {
                // Adds the partial first and last segments, then every whole segment between them.
                result = Segment[interval1Index].GetLength(x1, Points[interval1Index + 1].X1) +
                    Segment[interval2Index].GetLength(Points[interval2Index].X1, x2);
                for (int i = interval1Index + 1, length = interval2Index - 1; i <= length; i++)
                {
                    result += Segment[i].GetLength(Points[i].X1, Points[i + 1].X1);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines the index of the polynomial for the specified X value.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <returns>The index at which the polynomial resides.</returns>
        public int GetSegmentIndex(double x)
        {
            var intervalIndex = Points.GetIntervalIndex(x);
            // Values before the first point use segment 0 and values after the last point use the
            // last segment; this requires at least two points.
            if (intervalIndex < 0) intervalIndex = 0;
            else if (intervalIndex >= Points.Count - 1) intervalIndex = Points.Count - 2;
            return intervalIndex;
        }

        #region Create

        /// <summary>
        /// Creates a new instance of a spline of the same spline type of this instance.
        /// </summary>
        /// <param name="spline">A sample spline to take spline specific properties from or null to take properties of this instance .</param>
        /// <param name="points">The points to fill.</param>
        /// <returns>The new instance of the spline.</returns>
        public SplineInterpolation Create(SplineInterpolation spline, IList<Vector2> points)
        {
            if (spline == null)
                spline = this;
            var result = DoCreate(spline, points);
            // The new spline inherits extrapolation from the sample spline, not always from this
            // instance.
            result.AllowExtrapolation = spline.AllowExtrapolation;
            return result;
        }

        #endregion

        #region Intersect

        #region Solve

        /// <summary>
        /// Determines where the current instance has the specified value.
        /// </summary>
        /// <param name="y">The value to determine on this instance.</param>
        /// <param name="interval">The interval for the parameter value in which the solutions must be in.</param>
        /// <returns>A list of solved parameter values</returns>
        public IList<double> Solve(double y, Interval<double> interval)
        {
            return Intersect(y, null, this, interval);
        }

        /// <summary>
        /// Determines where the current instance has the value 0.
        /// </summary>
        /// <param name="interval">The interval for the parameter value in which the solutions must be in.</param>
        /// <returns> A list of solved parameter values</returns>
        public IList<double> Solve(Interval<double> interval)
        {
            return Solve(0, interval);
        }

        #endregion

        /// <summary>
        /// Gets an enumeration of all intersections of this instance and the specified instance in the specified interval.
        /// </summary>
        /// <param name="spline"></param>
        /// <param name="interval"></param>
        /// <returns>An enumeration of all intersections.</returns>
        public IList<double> Intersect(SplineInterpolation spline, IInterval<double> interval)
        {
            return Intersect(null, this, spline, interval);
        }

        #endregion


        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddArray(_segmentWritable, "SegmentWritable", true, SerializationType.ReferenceType);
        }

        #endregion

        #region Protected members

        #region SegmentWritable

        protected List<Polynomial> SegmentWritable
        {
            get
            {
                if (_segmentWritable == null) _segmentWritable = new List<Polynomial>();
                return _segmentWritable;
            }
        }

        #endregion

        #region DoEvaluateInterpolation

        /// <summary>
        /// Evaluates this function at the specified parameter value.
        /// </summary>
        /// <param name="x">The values of the parameter.</param>
        /// <returns>The resulting Y value.</returns>
        protected override double DoEvaluateInterpolation(double x)
        {
            return Segment[GetSegmentIndex(x)].Evaluate(x);
        }

        #endregion

        protected abstract SplineInterpolation DoCreate(SplineInterpolation spline, IList<Vector2> points);


        #region Solve

        /// <summary>
        /// Determines where a given y-value is taken, or where two splines intersect.
        /// </summary>
        /// <param name="y">The value to determine on the spline.</param>
        /// <param name="interval">The interval for the parameter value in which the solutions must be in.</param>
        /// <returns>
        /// An list containing values of x which are y-intersections or <see langword="null"></see>if there is no
        /// intersection.
        /// </returns>
        private static IList<double> Intersect(double? y, SplineInterpolation spline1, SplineInterpolation spline2, IInterval<double> interval)
        {
            if (y == null)
            {
                if (spline1 == null)
                    throw new ArgumentNullException("spline1");
                spline1.Prepare();
            }
            if (spline2 == null)
                throw new ArgumentNullException("spline2");
            spline2.Prepare();

            DoubleInterval xSplineSegement;
            DoubleInterval ySplineSegment;

            DoubleInterval? intersection;

            List<double> result = new List<double>();
            IList<double> intersections;
            // When solving for a value, there is a single unbounded outer pass instead of the
            // segments of spline1.
            int count1 = (y == null) ? spline1.Segment.Count : 1;
            int count2 = spline2.Segment.Count;
            for (int i = count1 - 1; i >= 0; i--)
            {
                xSplineSegement = (y == null) ? spline1.Points.GetInterval(i).ToDoubleInterval() : DoubleInterval.Full;

                if (y != null || spline1.AllowExtrapolation)
                {
                    // With extrapolation allowed, the outer segments are stretched to infinity so
                    // roots beyond the points are found.
                    if (i == 0) xSplineSegement.FromValue = double.NegativeInfinity;
                    if (i == count1 - 1)
                        if (y != null || spline1.AllowExtrapolation) xSplineSegement.ToValue = double.PositiveInfinity;
                }
                // Every segment except the first excludes its lower bound, so a root that lies
                // exactly on an interior point is reported once.
                if (i > 0) xSplineSegement.IncludingFrom = false;
                for (int j = count2 - 1; j >= 0; j--)
                {
                    ySplineSegment = spline2.Points.GetInterval(j).ToDoubleInterval();

                    if (spline2.AllowExtrapolation)
                    {
                        if (j == 0) ySplineSegment.FromValue = double.NegativeInfinity;
                        if (j == count2 - 1)
                            if (spline2.AllowExtrapolation) ySplineSegment.ToValue = double.PositiveInfinity;
                    }
                    if (j > 0) ySplineSegment.IncludingFrom = false;
                    intersection = DoubleInterval.Intersect(xSplineSegement, ySplineSegment);
                    if (intersection != null)
                    {
                        if (interval != null)
                        {
                            intersection = DoubleInterval.Intersect(intersection, interval);
                            if (intersection == null) continue;
                        }

                        if (y == null)
                            intersections = spline1.Segment[i].Intersect(spline2.Segment[j], intersection);
                        else
                            intersections = spline2.Segment[j].Solve(y.Value, intersection);

                        if (intersections != null)
                        {
                            result.AddRange(intersections);
                        }
                    }
                }
            }

            // An empty result is reported as null, not as an empty list.
            if (result.Count == 0) return null;
            // Segments are visited from last to first, so the collected roots are sorted before
            // they are returned.
            result.Sort();
            return result;
        }

        #endregion

        #region DoPrepare

        /// <summary>
        /// Prepares the interpolation for several work.
        /// </summary>
        protected override void DoPrepare()
        {
            try
            {
                SegmentWritable.Clear();

                if (!PrepareSegments())
                    return;

                // Moves each local segment to its interval start, so segments can then be
                // evaluated with absolute X.
                for (int i = Segment.Count - 1; i >= 0; i--)
                    SegmentWritable[i] = this.Segment[i] + new Vector2(Points[i].X1, 0);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // An out-of-range error during preparation, such as too few points, is reported as
                // an unsupported polynomial.
                throw new NotSupportedException("A polynomial is invalid.", e);
            }
        }

        protected abstract bool PrepareSegments();

        #endregion

        protected override Interpolation DoInvert()
        {
            var result = base.DoInvert() as SplineInterpolation;
            // The segments will be rebuilt afterwards.
            result._segmentWritable = null;
            result._segmentReadOnly = null;

            return result;
        }

        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as SplineInterpolation;
            // Cleared so the clone builds its own point-count interval.
            result._validPointCount = null;

            // The clone gets its own segment list; its read-only view is rebuilt lazily over that
            // list.
            result._segmentWritable = SegmentWritable.Clone() as List<Polynomial>;
            result._segmentReadOnly = null;
            return result;
        }

        #endregion

        #region Private fields

        private List<Polynomial> _segmentWritable;
        private Interval<int> _validPointCount;
        private IList<Polynomial> _segmentReadOnly;
        
        #endregion

        #region Nested classes

        #region Activator

        public abstract class Activator : Interpolation.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                // A missing segment array leaves the segment list empty.
                var segments = data.GetPropertyValue("SegmentWritable") as Polynomial[];
                if (segments != null)
                    (item as SplineInterpolation).SegmentWritable.AddRange(segments);
            }
        }

        #endregion

        #endregion
    }
}
