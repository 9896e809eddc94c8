/*
 * Bundles a distance tolerance, an angle tolerance and a distance rounding step into one value
 * type. The constructor stores its arguments as given, while each property setter first passes the
 * new value to ValidationHelper with a greater-than-or-equal-to-zero comparison against 0.0.
 */
using LorsaRa.Common;
using System;

namespace LorsaRa.Math.Geometry
{
    public struct Tolerances
    {
        /// <summary>
        /// Default struct value, so all three settings are 0.0.
        /// </summary>
        public static readonly Tolerances None = new Tolerances();

        private double _distanceTolerance;
        private double _angleTolerance;
        private double _distanceRounding;

        /// <summary>
        /// Only distanceTolerance is required; for example, new Tolerances(0.01) leaves the angle
        /// and rounding at 0.0.
        /// </summary>
        public Tolerances(double distanceTolerance, double angleTolerance = 0.0, double distanceRounding = 0.0)
        {
            _distanceTolerance = distanceTolerance;
            _angleTolerance = angleTolerance;
            _distanceRounding = distanceRounding;
        }

        public double DistanceTolerance
        {
            get { return _distanceTolerance; }
            set
            {
                // Zero is accepted; only values below 0.0 fail the comparison.
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThanEqualTo, nameof(DistanceTolerance));
                _distanceTolerance = value;
            }
        }

        public double AngleTolerance
        {
            get { return _angleTolerance; }
            set
            {
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThanEqualTo, nameof(AngleTolerance));
                _angleTolerance = value;
            }
        }

        public double DistanceRounding
        {
            get { return _distanceRounding; }
            set
            {
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThanEqualTo, nameof(DistanceRounding));
                _distanceRounding = value;
            }
        }
    }
}
