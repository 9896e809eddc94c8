using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Returns the cosine of the specified angle.
    /// </summary>
	public class CosDouble : Cos<double>
	{
		#region Function<T, V> Method

		protected override double DoEvaluate(double parameter)
		{
			// Angle is in radians.
			return System.Math.Cos(parameter);
		}
		#endregion
	}
}
