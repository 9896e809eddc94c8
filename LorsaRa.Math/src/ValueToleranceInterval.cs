/*
 * Specialises the common value-tolerance interval for any T by supplying addition and subtraction
 * through the generic Addition<T> and Subtraction<T> helpers. Every constructor passes its
 * arguments straight to the base.
 */
using System;
using LorsaRa.Math.Functions;
namespace LorsaRa.Math
{
    public class ValueToleranceInterval<T> : LorsaRa.Common.Containments.ValueToleranceInterval<T>
    {
        public ValueToleranceInterval(
            T value, T value1,
            bool including1, T value2,
            bool including2, bool swapIfRequired)
            : base(value, value1, including1, value2, including2, swapIfRequired)
        { }

        public ValueToleranceInterval(T value, T lowerTolerance,
            bool includingFrom, T upperTolerance,
            bool includingTo)
            : base(value, lowerTolerance, includingFrom, upperTolerance, includingTo)
        { }

        public ValueToleranceInterval(T value)
            : base(value)
        { }

        /// <summary>
        /// A generic T has no built-in + operator, so sums of T are routed through
        /// Addition&lt;T&gt;.Get.
        /// </summary>
        protected override T Add(T value1, T value2)
        { return Addition<T>.Get(value1, value2); }

        /// <summary>
        /// Differences of T go through Subtraction&lt;T&gt;.Get for the same reason.
        /// </summary>
        protected override T Subtract(T value1, T value2)
        { return Subtraction<T>.Get(value1, value2); }
    }
}
