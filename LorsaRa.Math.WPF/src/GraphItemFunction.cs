/*
 * Wraps a one-argument double function and an optional interval as a graph item. Both properties
 * go through the base SetValue, and unchanged assignments are skipped. Operators convert between
 * the item and the function types, and DoClone copies the function and the interval into the base
 * clone.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Math.Functions;
using System;
using System.Windows;

namespace LorsaRa.Math.WPF
{
    public class GraphItemFunction : GraphItem
    {
        #region constructors
        /// <summary>
        /// Leaves _function unset, so Function reads null until something assigns it; only the
        /// setter rejects null.
        /// </summary>
        public GraphItemFunction()
        {
        }
        public GraphItemFunction(IFunction1<double, double> function)
        {
            Function = function;
        }
        public GraphItemFunction(IFunction1<double, double> function, object? info, Style? style)
            : base(info, style)
        {
            Function = function;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Never null: setting null throws. The change is raised only when a different instance is
        /// assigned.
        /// </summary>
        public IFunction1<double, double> Function
        {
            get => _function;
            set
            {
                if(value == null)
                {
                    throw new ArgumentNullException(nameof(Function));
                }
                if(_function == value)
                {
                    return;
                }

                SetValue(nameof(Function), value, ref _function, true);
            }
        }
        public IInterval<double>? Range
        {
            get => _range;
            set
            {
                // Null is allowed here. On an interface type, != compares references, so assigning
                // an equal but distinct interval still goes through SetValue.
                if(_range != value)
                {
                    SetValue(nameof(Range), value, ref _range, true);
                }
            }
        }
        #endregion

        #region public operators
        /// <summary>
        /// Only a Function1 converts implicitly, into an item with no range, info or style.
        /// </summary>
        public static implicit operator GraphItemFunction(Function1<double, double> function)
        {
            return new GraphItemFunction(function);
        }
        /// <summary>
        /// Returns null when the wrapped function is not a Function&lt;double, double&gt;.
        /// </summary>
        public static implicit operator Function<double, double>(GraphItemFunction graphFunction)
        {
            if(graphFunction == null)
            {
                // A null item throws, unlike a wrapped function of another type, which only yields
                // null.
                throw new ArgumentNullException(nameof(graphFunction));
            }
            return graphFunction.Function as Function<double, double>;
        }
        #endregion

        #region private Implementation
        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as GraphItemFunction;
            // Goes through the Function setter, so a null result from CloneOrDefault would throw
            // rather than leave the clone without a function.
            clone.Function = Common.Helper.CloneOrDefault(Function, null);
            // A null Range stays null. Otherwise the interval is cloned and cast with as, so a
            // clone that is not an IInterval<double> becomes null.
            clone.Range = TypeHelper.IsNull(Range) ? null : Range.Clone() as IInterval<double>;
            return clone;
        }
        #endregion

        #region fields
        private IFunction1<double, double> _function;
        private IInterval<double>? _range;
        #endregion
    }
}
