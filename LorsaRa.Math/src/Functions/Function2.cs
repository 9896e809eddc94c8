/*
 * Two-parameter counterpart of Function1. Evaluation takes two values of the same type, and the
 * array form passes elements 0 and 1. The domain sequence holds a single containment from
 * CreateDomain1, and Domain returns that one containment.
 */
using LorsaRa.Common.Containments;
using System.Collections.Generic;

namespace LorsaRa.Math.Functions
{
    public abstract class Function2<TParameter, TResult> : Function<TParameter, TResult>, IFunction2<TParameter, TResult>
    {
        private static Interval<int> _interval = new Interval<int>(2);

        public IContainment<TParameter> Domain
        {
            get
            {
                IEnumerable<IContainment<TParameter>> result = base.Domain;
                return result == null ? null : System.Linq.Enumerable.First(result);
            }
        }

        public override IInterval<int> ValidParameterCount => _interval;

        public TResult Evaluate(TParameter parameter1, TParameter parameter2)
        {
            return DoEvaluate(parameter1, parameter2);
        }

        protected sealed override IEnumerable<IContainment<TParameter>> CreateDomain()
        {
            // The sequence has one element, so the base class's rule of one containment per
            // parameter is not used here.
            yield return CreateDomain1();
        }

        protected virtual IContainment<TParameter> CreateDomain1()
        {
            return Interval<TParameter>.Full;
        }

        protected sealed override TResult DoEvaluate(TParameter[] parameters)
        {
            // An array with fewer than two elements throws IndexOutOfRangeException, and elements
            // after the second are ignored.
            return DoEvaluate(parameters[0], parameters[1]);
        }

        protected abstract TResult DoEvaluate(TParameter parameter1, TParameter parameter2);
    }
}
