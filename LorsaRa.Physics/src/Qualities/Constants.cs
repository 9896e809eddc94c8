namespace LorsaRa.Physics.Qualities
{
    /// <summary>
    /// Defines physical constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Representst the absolute zero temperature (0 Kelvin) in 
        /// °C (degree celcius).
        /// </summary>
        public const double AbsoluteZeroInDegreeCelsius = -273.15;


        /// <summary>
        /// Representst the absolute zero temperature (0 Kelvin) in 
        /// °F (degree fahrenheit).
        /// </summary>
        public const double AbsoluteZeroInDegreeFahrenheit = -459.67;


        /// <summary>
        /// Definies (in Pa) the absolute pressure of the so-called 
        /// (normal) atmosphere defined in 1954.
        /// </summary>
        public const double StandardAtmosphere = 101325;
    }
}
