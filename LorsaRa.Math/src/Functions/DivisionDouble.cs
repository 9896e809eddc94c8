/*
 * Divides parameters[0] by parameters[1] for Division<double>; a zero divisor gives infinity or
 * NaN, not an exception.
 */
using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Concrete double division.
    /// </summary>
	public class DivisionDouble : Division<double>
	{
		#region Function<T,V>
		protected override double DoEvaluate(params double[] parameters)
		{
			return parameters[0] / parameters[1];
		}
		#endregion
	}
}
