using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Returns the sine of the specified angle.
    /// </summary>
	public class SinDouble : Sin<double>
    {
        #region Function<T,V> Method

        protected override double DoEvaluate(double parameter)
        {
            // Angle is in radians.
            return System.Math.Sin(parameter);
        }

		#endregion
	}
}
