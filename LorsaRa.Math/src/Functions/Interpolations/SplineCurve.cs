/*
 * Finds where two parametric spline curves cross, or where one curve meets a single Y spline, and
 * returns the crossings as points. The public Intersect overloads pass their splines into one
 * static routine. It solves the X splines and the Y splines apart, each pair over its own
 * interval, and keeps the parameter values found by both. Where one side of a pair is missing, the
 * shared `_tSpline` takes its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Containments;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    public class SplineCurve : Curve
    {
        public SplineCurve(SplineInterpolation xSpline, SplineInterpolation ySpline) 
            : base(xSpline, ySpline)
        {
        }

        public IList<Vector2> Intersect(SplineCurve curve, IInterval<double> xInterval, IInterval<double> yInterval)
        {
            if (curve == null)
                throw new ArgumentNullException("curve");

            return Intersect(XFunction as SplineInterpolation, YFunction as SplineInterpolation, curve.XFunction as SplineInterpolation, curve.YFunction as SplineInterpolation, xInterval, yInterval);
        }
        
        /// <summary>
        /// Passes null as the second X spline, so this curve's X spline is solved against
        /// `_tSpline`, and its Y spline against `ySpline`.
        /// </summary>
        public IList<Vector2> Intersect(SplineInterpolation ySpline, IInterval<double> xInterval, IInterval<double> yInterval)
        {
            if (ySpline == null)
                throw new ArgumentNullException("ySpline");

            return Intersect(XFunction as SplineInterpolation, YFunction as SplineInterpolation, null, ySpline, xInterval, yInterval);
        }
        
        /// <summary>
        /// Null is accepted. Any other function must be a SplineInterpolation, or an
        /// ArgumentException is thrown.
        /// </summary>
        protected override void ValidateFunction(IFunction1<double, double> function, bool xFunction)
        {
            if (function != null && !(function is SplineInterpolation))
                throw new ArgumentException("Must be SplineInterpolation.", "function");
        }

        #region private members

        private static IList<Vector2> Intersect(SplineInterpolation xSpline1, SplineInterpolation ySpline1, SplineInterpolation xSpline2, SplineInterpolation ySpline2,
            IInterval<double> xInterval, IInterval<double> yInterval)
        {
            // A side counts as absent only when both of its splines are null. If only one is null,
            // that side is still solved, against `_tSpline`.
            bool xIsNull = (xSpline1 == null && xSpline2 == null);
            bool yIsNull = (ySpline1 == null && ySpline2 == null);

            if (xIsNull && yIsNull)
                return null;

            IList<double> xIsectList = null;
            if (!xIsNull)
            {
                if (xSpline1 == null)
                    xSpline1 = _tSpline;
                if (xSpline2 == null)
                    xSpline2 = _tSpline;
                xIsectList = xSpline1.Intersect(xSpline2, xInterval);
            }
            IList<double> yIsectList = null;
            if (!yIsNull)
            {
                if (ySpline1 == null)
                    ySpline1 = _tSpline;
                if (ySpline2 == null)
                    ySpline2 = _tSpline;
                yIsectList = ySpline1.Intersect(ySpline2, yInterval);
            }
            // A side that was solved but found no intersection rules out any common crossing, so
            // the result is null rather than an empty list.
            if ((xSpline1 != null && xIsectList == null) || (ySpline1 != null && yIsectList == null))
                return null;

            IList<double> isectList;
            if (xIsNull)
                isectList = yIsectList;
            else if (yIsNull)
                isectList = xIsectList;
            else
            {
                isectList = new List<double>();
                // Example of the tolerance: with x = 1000 a Y value may differ by up to 1e-6, and
                // with x = 0.5 by up to 1e-9, since the scale never drops below 1.
                foreach (var x in xIsectList)
                {
                    // The X and Y parameters are solved apart, so they count as a common
                    // intersection when they agree up to rounding, relative to their size.
                    if (yIsectList.Any(y => System.Math.Abs(y - x) <= 1e-9 * System.Math.Max(1d, System.Math.Abs(x))))
                        isectList.Add(x);
                }
            }

            if (isectList.Count == 0)
                return null;

            var result = new List<Vector2>(isectList.Count);
            foreach (var xIsect in isectList)
                result.Add(new Vector2(xIsNull ? xIsect : xSpline1.Evaluate(xIsect), yIsNull ? xIsect : ySpline1.Evaluate(xIsect)));
            return result;
        }

        #endregion

        #region private fields

        /// <summary>
        /// Linear spline through (0,0) and (1,1). It stands in for any missing spline in the static
        /// Intersect.
        /// </summary>
        protected static readonly LinearSplineInterpolation _tSpline = new LinearSplineInterpolation(new Vector2(0, 0), new Vector2(1, 1));

        #endregion
    }
}
