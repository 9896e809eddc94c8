/*
 * Multiplies any number of doubles left to right for Multiplication<double>, which the factory
 * resolves to this class by name.
 */
namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Concrete double multiplication.
    /// </summary>
    public class MultiplicationDouble : Multiplication<double>
    {
        #region Function<T,V> implementation

        protected override double DoEvaluate(params double[] parameters)
        {
            // Assumes two or more parameters: 2, 3, 4 gives 6, then 24.
            double res = parameters[0] * parameters[1];
            for (int i = 2; i < parameters.Length; i++)
            {
                res *= parameters[i];
            }
            return res;
        }

        #endregion
    }
}
