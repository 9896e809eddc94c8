/*
 * Contract for a function evaluated on a parameter array, exposing its accepted parameter count
 * range and its domains.
 */
using LorsaRa.Common.Containments;
using System.Collections.Generic;

namespace LorsaRa.Math.Functions
{
	public interface IFunction<TParameter, TResult>
	{
		IInterval<int> ValidParameterCount { get; }

		IEnumerable<IContainment<TParameter>> Domain { get; }

		TResult Evaluate(TParameter[] parameters);
	}
}
