/*
 * Single-argument form whose Domain hides, and whose Evaluate overloads, the array-based base
 * members.
 */
using LorsaRa.Common.Containments;

namespace LorsaRa.Math.Functions
{
	public interface IFunction1<TParameter, TResult> : IFunction<TParameter, TResult>
	{
		IContainment<TParameter> Domain { get; }

		TResult Evaluate(TParameter parameter);
	}
}
