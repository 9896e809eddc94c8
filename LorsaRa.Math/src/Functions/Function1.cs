/*
 * Narrows the array-based function to exactly one parameter. The array entry points and the domain
 * sequence are sealed and forward to single-value hooks. Subclasses implement
 * DoEvaluate(parameter) and may override CreateDomain1. The Domain property hides the base one and
 * returns that single containment.
 */
using LorsaRa.Common.Containments;
using System.Collections.Generic;

namespace LorsaRa.Math.Functions
{
    public abstract class Function1<TParameter, TResult> : Function<TParameter, TResult>, IFunction1<TParameter, TResult>
    {
        private static Interval<int> _interval = new Interval<int>(1);

        public IContainment<TParameter> Domain
        {
            get
            {
                IEnumerable<IContainment<TParameter>> result = base.Domain;
                // First enumerates the iterator built by CreateDomain, which calls CreateDomain1
                // again on every read.
                return result == null ? null : System.Linq.Enumerable.First(result);
            }
        }

        public override IInterval<int> ValidParameterCount => _interval;

        public TResult Evaluate(TParameter parameter)
        {
            return DoEvaluate(parameter);
        }

        protected sealed override IEnumerable<IContainment<TParameter>> CreateDomain()
        {
            yield return CreateDomain1();
        }

        protected virtual IContainment<TParameter> CreateDomain1()
        {
            return Interval<TParameter>.Full;
        }

        protected sealed override TResult DoEvaluate(TParameter[] parameters)
        {
            // Only element 0 is read. Extra elements are ignored, and an empty array throws
            // IndexOutOfRangeException.
            return DoEvaluate(parameters[0]);
        }

        protected abstract TResult DoEvaluate(TParameter parameter);
    }
}
