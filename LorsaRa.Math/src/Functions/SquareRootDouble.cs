using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Square Root of double.
    /// </summary>
	public class SquareRootDouble : SquareRoot<double>
	{
		#region Function<T,V>
		protected override double DoEvaluate(double parameter)
		{
			// Negative input gives NaN here, so domain checks must run first.
			return System.Math.Sqrt(parameter);
		}
		#endregion
	}
}
