/*
 * Composes functions. Every sub-function is evaluated on the same parameter array, and the outer
 * function receives the array of their results in list order. ValidParameterCount and Domain are
 * recomputed from the current sub-functions on every read. The outer function is required, while
 * sub-functions are added through the mutable SubFunctions list after construction.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using System.Collections.Generic;

namespace LorsaRa.Math.Functions
{
    public class FunctionGroup<TParameter, TSubResult, TResult>
        : IFunctionGroup<TParameter, TSubResult, TResult>
    {
        private IList<IFunction<TParameter, TSubResult>> _subFunctions;
        private IFunction<TSubResult, TResult> _function;

        public FunctionGroup(IFunction<TSubResult, TResult> function)
        {
            Function = function;
            _subFunctions = new List<IFunction<TParameter, TSubResult>>();
        }

        IEnumerable<IFunction<TParameter, TSubResult>> IFunctionGroup<TParameter, TSubResult, TResult>.SubFunctions => SubFunctions;
        public IList<IFunction<TParameter, TSubResult>> SubFunctions => _subFunctions;

        public IFunction<TSubResult, TResult> Function
        {
            get { return _function; }
            set
            {
                if (value == _function)
                    return;
                ValidationHelper.ValidateNonNullArgument(value, nameof(Function));
                _function = value;
            }
        }

        public IInterval<int> ValidParameterCount
        {
            get
            {
                // With no sub-functions the result stays null. Otherwise the accepted counts are
                // intersected in list order; for example, sub-functions accepting 1 to 3 and 2 to
                // 4 parameters give 2 to 3.
                bool first = true;
                IInterval<int> result = null;

                foreach (IFunction<TParameter, TSubResult> subFunction in SubFunctions)
                {
                    if (first)
                    {
                        result = subFunction.ValidParameterCount;
                        first = false;
                    }
                    else
                    {
                        result = Interval<int>.Intersect(result, subFunction.ValidParameterCount);
                    }
                }
                return result;
            }
        }

        public IEnumerable<IContainment<TParameter>> Domain
        {
            get
            {
                bool first = true;
                List<IContainment<TParameter>> result = new List<IContainment<TParameter>>();
                IInterval<TParameter> resultSubFunction = null;
                foreach (IFunction<TParameter, TSubResult> subFunction in SubFunctions)
                {
                    // All containments of this one sub-function are intersected into a single
                    // interval. A containment that is not an IInterval becomes null through the as
                    // cast.
                    foreach (IContainment<TParameter> domain in subFunction.Domain)
                    {
                        if (first)
                        {
                            resultSubFunction = domain as IInterval<TParameter>;
                            first = false;
                        }
                        else
                        {
                            resultSubFunction = Interval<TParameter>.Intersect(resultSubFunction, domain as IInterval<TParameter>);
                        }
                    }
                    // One entry is added per sub-function. Resetting first makes the next
                    // sub-function start its own intersection instead of continuing from this one.
                    result.Add(resultSubFunction);
                    first = true;
                }

                return result;
            }
        }

        public TResult Evaluate(params TParameter[] parameters)
        {
            int numFunctions = SubFunctions.Count;

            // Without this guard, an empty result array would be passed to the outer function.
            if (numFunctions == 0)
                throw new System.InvalidOperationException("Can't evaluate FunctionGroup with no subfunction.");

            TSubResult[] subFunctionResults = new TSubResult[numFunctions];
            // Each sub-function receives the full parameter array unchanged, and its result goes
            // to the slot with the same index.
            for (int i = 0; i < numFunctions; i++)
                subFunctionResults[i] = SubFunctions[i].Evaluate(parameters);

            // For sub-functions x+y and x*y with a maximum as the outer function, parameters (2,
            // 3) give [5, 6] and then 6.
            return Function.Evaluate(subFunctionResults);
        }
    }
}
