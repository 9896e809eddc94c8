/*
 * Holds three tolerances in a struct. Each setter checks the new value against default(T) with a
 * Greater comparison before storing it. None and Default are shared starting values for each
 * closed type T.
 */
using System;
using LorsaRa.Common;
namespace LorsaRa.Math.Geometry
{
    public struct Tolerances<T> : ITolerances<T>
        where T : IComparable<T>
    {
        private T _distanceTolerance;
        public T DistanceTolerance
        {
            get { return _distanceTolerance; }
            set
            {
                // Zero, or any value not above default(T), fails this check, so a usable tolerance
                // must be strictly positive.
                ValidationHelper.ValidateArgument(value, 
                    default(T), ComparisonOperators.Greater, 
                    "DistanceTolerance");
                _distanceTolerance = value;
            }
        }
        private T _angleTolerance;
        public T AngleTolerance
        {
            get { return _angleTolerance; }
            set
            {
                ValidationHelper.ValidateArgument(value,
                    default(T), ComparisonOperators.Greater,
                    "AngleTolerance");
                _angleTolerance = value;
            }
        }
        private T _distanceRounding;
        public T DistanceRounding
        {
            get { return _distanceRounding; }
            set
            {
                ValidationHelper.ValidateArgument(value,
                    default(T), ComparisonOperators.Greater,
                    "DistanceRounding");
                _distanceRounding = value;
            }
        }
        /// <summary>
        /// The parameterless struct leaves every field at default(T), which the setters' Greater
        /// check does not accept.
        /// </summary>
        public static readonly Tolerances<T> None = new Tolerances<T>();
        /// <summary>
        /// This starts as a copy of None. Because the field is not readonly, it can be reassigned,
        /// separately for each T.
        /// </summary>
        public static Tolerances<T> Default = Tolerances<T>.None;
    }
}
