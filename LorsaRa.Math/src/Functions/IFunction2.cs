/*
 * Adds a two-argument Evaluate overload to the array-based function contract.
 */
using System;

namespace LorsaRa.Math.Functions
{
	public interface IFunction2<TParameter, TResult> : IFunction<TParameter, TResult>
	{
		TResult Evaluate(TParameter parameter1, TParameter parameter2);
	}
}
