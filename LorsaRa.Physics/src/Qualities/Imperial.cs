/*
 * Defines the Fahrenheit temperature quality, with an allowed interval that starts at absolute
 * zero in degrees Fahrenheit, and a matching quality for temperature differences derived from it.
 */
using System;

namespace LorsaRa.Physics.Qualities
{
    using LorsaRa.Common.Containments;
    using LorsaRa.Common.Contexts;
    using LorsaRa.Common.Qualities;
    using LorsaRa.Math;

    public static class Imperial
    {
        public readonly static Quality<Double> Fahrenheit;
        public readonly static Quality<Double> FahrenheitDifference;

        #region Constructors

        static Imperial()
        {
            Fahrenheit = LorsaRa.Common.Qualities.Helper.Quality<Double>(Quantities.Temperature, LorsaRa.Physics.Helper.ContextWithShortcut(new Guid("{007FC0CD-0919-4E1A-BEAA-9EBB8223F1CE}"), "Fahrenheit"), new DoubleInterval(Constants.AbsoluteZeroInDegreeFahrenheit, true, false), 0D);
            // Derived from Fahrenheit, so this line has to come after Fahrenheit is assigned in
            // the static constructor.
            FahrenheitDifference = Fahrenheit.Difference();
        }
        #endregion //Constructors
    }
}
