/*
 * Defines imperial temperature and length qualities as static fields, and in the static
 * constructor links each length unit to the SI meter through a linear converter with zero shift.
 * FahrenheitDifference is built from Fahrenheit, so its field must stay below Fahrenheit's,
 * because static fields are set in the order they are written. No converter for Fahrenheit is set
 * up here.
 */
using System;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Contains imperial units.
    /// </summary>
    public static class Imperial
    {
        #region Public Fields / Properties

        /// <summary>
        /// The fahrenheit quality.
        /// </summary>
        public static readonly Quality<double> Fahrenheit = Quantities.Temperature.Quality<double>(
            Guid.Parse("{007FC0CD-0919-4E1A-BEAA-9EBB8223F1CE}").ContextWithShortcut("Fahrenheit")
            , new DoubleInterval(Constants.AbsoluteZeroInDegreeFahrenheit, true, false));

        /// <summary>
        /// Yard.
        /// </summary>
        public static readonly Quality<double> Yard = Quantities.Length.Quality<double>(
             Guid.Parse("{8EED21B5-C400-4CCE-966D-C7BF6B5A80A2}").ContextWithShortcut("Yard"), DoubleInterval.Full);
        /// <summary>
        /// Inch.
        /// </summary>
        public static readonly Quality<double> Inch = Quantities.Length.Quality<double>(
             Guid.Parse("{E0FF3151-883A-418A-A832-AFBC4EE01394}").ContextWithShortcut("Inch"), DoubleInterval.Full);
        /// <summary>
        /// Foot.
        /// </summary>
        public static readonly Quality<double> Foot = Quantities.Length.Quality<double>(
             Guid.Parse("{F24DBDB1-B47A-4F1D-9652-CFEFA22C4CB4}").ContextWithShortcut("Foot"), DoubleInterval.Full);
        /// <summary>
        /// Mile.
        /// </summary>
        public static readonly Quality<double> Mile = Quantities.Length.Quality<double>(
             Guid.Parse("{61FE01E5-B8EA-42D4-B76E-5BF5B2C2E056}").ContextWithShortcut("Mile"), DoubleInterval.Full);


        /// <summary>
        /// The fahrenheit difference quality.
        /// </summary>
        public static readonly Quality<double> FahrenheitDifference = Fahrenheit.Difference();

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Runs before the first use of any Imperial member and after all field initializers, so
        /// Yard, Inch, Foot and Mile are already set; these length conversions exist only once
        /// Imperial has been touched.
        /// </summary>
        static Imperial()
        {
            // Direct conversion multiplies and inverse conversion divides: 2 yards give 1.8288 m,
            // and 1.8288 m gives back 2 yards.
            ConverterProvider<double>.Instance.AddConverter(new DoubleLinearConverter(Yard, SI.Base.Meter, 0.9144));
            // For example, 10 inches become 0.254 m.
            ConverterProvider<double>.Instance.AddConverter(new DoubleLinearConverter(Inch, SI.Base.Meter, .0254));
            // 3 feet become 0.9144 m, the same as one yard.
            ConverterProvider<double>.Instance.AddConverter(new DoubleLinearConverter(Foot, SI.Base.Meter, 0.3048));
            // 1.5 miles become 2414.016 m.
            ConverterProvider<double>.Instance.AddConverter(new DoubleLinearConverter(Mile, SI.Base.Meter, 1609.344));
        }

        #endregion
    }
}
