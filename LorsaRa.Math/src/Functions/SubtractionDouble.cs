/*
 * Returns parameters[0] minus parameters[1] for Subtraction<double>; entries past the second are
 * not read.
 */
namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Concrete double subtraction.
    /// </summary>
	public class SubtractionDouble : Subtraction<double>
	{
		#region Function<T,V> implementation

		protected override double DoEvaluate(params double[] parameters)
		{
			return parameters[0] - parameters[1];
		}

		#endregion
	}
}
