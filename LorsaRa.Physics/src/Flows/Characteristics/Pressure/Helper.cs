/*
 * Shortcut for building a function characteristic from polynomial coefficients.
 */
using LorsaRa.Common.Contexts;
using LorsaRa.Math.Functions;

namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
	public static class Helper
	{
        public static FunctionCharacteristic PolynomialCharacteristic(bool isActive, params double[] coeficients)
        {
            // Uses the default nominal state 1.0 and no state name.
            return new FunctionCharacteristic(new Polynomial(coeficients), isActive);
        }
    }
}
