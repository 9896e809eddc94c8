/*
 * A function built from sub-functions that produce TSubResult values, together with a Function
 * that maps TSubResult to TResult.
 */
using System.Collections.Generic;

namespace LorsaRa.Math.Functions
{
	public interface IFunctionGroup<TParameter, TSubResult, TResult> : IFunction<TParameter, TResult>
	{
		IEnumerable<IFunction<TParameter, TSubResult>> SubFunctions { get; }

		IFunction<TSubResult, TResult> Function { get; }
	}
}
