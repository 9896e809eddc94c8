/*
 * Sums any number of doubles left to right; FunctionInstanceFactory maps Addition<double> to this
 * class by name.
 */
using LorsaRa.Math;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Concrete double addition.
    /// </summary>
    public class AdditionDouble : Addition<double>
    {
        #region Function<T,V> implementation

        protected override double DoEvaluate(params double[] parameters)
        {
            // Assumes two or more parameters: 1, 2, 3 gives 3, then 6.
            double res = parameters[0] + parameters[1];
            for (int i = 2; i < parameters.Length; i++)
            {
                res += parameters[i];
            }
            return res;
        }

        #endregion
    }
}
