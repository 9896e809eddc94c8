/*
 * Raises parameters[0] to the power parameters[1] through Math.Pow for Power<double>; entries past
 * the second are not read.
 */
using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Concrete double power.
    /// </summary>
	public class PowerDouble : Power<double>
	{
		#region Function<T,V>
		protected override double DoEvaluate(params double[] parameters)
		{
			return System.Math.Pow(parameters[0], parameters[1]);
		}
		#endregion
	}
}
