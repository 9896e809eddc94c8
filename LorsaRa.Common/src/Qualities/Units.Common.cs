/*
 * Adds metric units derived from SI base units to the shared Units class, using prefixes or time
 * units from the other parts of Units, plus a parts-per-million quality for content volume.
 */
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Containments;
using System;
using static LorsaRa.Common.Qualities.Helper;

namespace LorsaRa.Common.Qualities
{
    public static partial class Units
    {
        #region Units

        public static readonly Quality<double> MilliMeter = Helper.Multiply(SI.Base.Meter, SI.Prefixes.Milli);

        public static readonly Quality<double> KiloMeter = Helper.Multiply(SI.Base.Meter, SI.Prefixes.Kilo);

        /// <summary>
        /// Depends on Hour, which is declared in another part of Units; KiloMeter is divided by it
        /// and tagged with the Speed quantity.
        /// </summary>
        public static readonly Quality<double> KiloMeterPerHour = KiloMeter.Divide(Hour, Quantities.Speed);

        public static readonly Quality<double> GramPerKilogram = SI.Base.Gram.Divide(SI.Base.Kilogram);

        /// <summary>
        /// Joule is first scaled by the Kilo prefix and then divided by kilogram, with the full
        /// double interval as containment.
        /// </summary>
        public static readonly Quality<double> KiloJoulePerKilogram = SI.Derived.Joule.Multiply(SI.Prefixes.Kilo).Divide(SI.Base.Kilogram, containment: DoubleInterval.Full);

        public static readonly Quality<double> KilogramPerSecond = SI.Base.Kilogram.Divide(SI.Base.Second);

        public static readonly Quality<double> KilogramPerHour = SI.Base.Kilogram.Divide(Hour);

        #endregion

        #region Quantity

        /// <summary>
        /// Built from the PartsPerMilion quantity with a fixed GUID, the shortcut "Ppm" and the
        /// full double interval.
        /// </summary>
        public static readonly Quality<double> ContentVolume = Quantities.PartsPerMilion.Quality<double>(Helper.ContextWithShortcut(new Guid("{DB08C0D6-32E7-49A2-BA3F-B7EBE7C1FBA6}"), "Ppm"), DoubleInterval.Full);

        #endregion
    }
}
