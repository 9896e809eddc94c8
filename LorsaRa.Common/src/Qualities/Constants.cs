/*
 * Physical reference constants: absolute zero on the Celsius and Fahrenheit scales, and standard
 * atmospheric pressure.
 */
namespace LorsaRa.Common.Qualities
{
    public static class Constants
    {
        public const double AbsoluteZeroInDegreeCelsius = -273.15;

        public const double AbsoluteZeroInDegreeFahrenheit = -459.67;

        /// <summary>
        /// Pascals. 101.325 kPa
        /// </summary>
        public const double StandardAtmosphere = 101325.0; 
    }
}
