/*
 * Defines common non-SI units as static Quality<double> fields. Each is built by scaling an SI
 * unit, or a unit declared earlier in this file, by a numeric context, and each gets a shortcut
 * context named after the unit. Time, angle, area and flow units form chains: Day builds on Hour
 * and Hour on Second, and the volume-flow units divide Litre or CubicMeter by Second or Hour.
 * Static initializers in one file run in textual order, so a unit must stay below every unit it is
 * built from or it would read null.
 */
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Containments;
using System;
using static LorsaRa.Common.Qualities.Helper;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Qualities
{
    public static partial class Units
    {
        #region Units
        #region Time

        /// <summary>
        /// Second times Numbers.N60. The nested Numbers class is initialized on first access, so
        /// its value is ready here.
        /// </summary>
        public static readonly Quality<double> Minute = Helper.Multiply(SI.Base.Second, Numbers.N60, null, Helper.ContextWithShortcut(Guid.Empty, "Minute"));


        /// <summary>
        /// Second times Numbers.N3600, which is 3600 seconds. Day, KiloMeterPerHour and the
        /// per-hour flow units all depend on this field.
        /// </summary>
        public static readonly Quality<double> Hour = Helper.Multiply(SI.Base.Second, Numbers.N3600, null, Helper.ContextWithShortcut(Guid.Empty, "Hour"));

        /// <summary>
        /// Hour times 24, so one day spans 24 × 3600 = 86400 seconds.
        /// </summary>
        public static readonly Quality<double> Day = Helper.Multiply(Hour, Helper.Context(24.0), null, Helper.ContextWithShortcut(Guid.Empty, "Day"));

        /// <summary>
        /// Day times 7, which gives 7 × 86400 = 604800 seconds.
        /// </summary>
        public static readonly Quality<double> Week = Helper.Multiply(Day, Helper.Context(7.0), null, Helper.ContextWithShortcut(Guid.Empty, "Week"));

        public static readonly Quality<double> Month = Helper.Multiply(Day, Helper.Context(31.0), null, Helper.ContextWithShortcut(Guid.Empty, "Month"));

        public static readonly Quality<double> Year = Helper.Multiply(Month, Helper.Context(12.0), null, Helper.ContextWithShortcut(Guid.Empty, "Year"));

        #endregion
        #region Anlges

        /// <summary>
        /// Radian scaled by π/180, so 180 of these make π radians.
        /// </summary>
        public static readonly Quality<double> ArcDegree = Helper.Multiply(SI.Derived.Radian, Helper.Context(Math.PI/180.0), null, Helper.ContextWithShortcut(Guid.Empty, "ArcDegree"));

        public static readonly Quality<double> ArcMinute = Helper.Multiply(ArcDegree, Numbers.N60th, null, Helper.ContextWithShortcut(Guid.Empty, "ArcMinute"));

        /// <summary>
        /// Two N60th steps down from ArcDegree: π/180 / 60 / 60 = π/648000 radians.
        /// </summary>
        public static readonly Quality<double> ArcSecond = Helper.Multiply(ArcMinute, Numbers.N60th, null, Helper.ContextWithShortcut(Guid.Empty, "ArcSecond"));
        #endregion
        #region Area

        public static readonly Quality<double> Are = Helper.Multiply(SI.Derived.SquareMeter, SI.Prefixes.Hecto, null, Helper.ContextWithShortcut(Guid.Empty, "Are"));

        /// <summary>
        /// The Hecto prefix is applied twice, once here and once in Are, giving 100 × 100 = 10000
        /// square metres.
        /// </summary>
        public static readonly Quality<double> Hectare = Helper.Multiply(Are, SI.Prefixes.Hecto, null, Helper.ContextWithShortcut(Guid.Empty, "Hectare"));

        #endregion
        #region Volume

        /// <summary>
        /// Milli of a cubic metre, so 1000 litres make one cubic metre.
        /// </summary>
        public static readonly Quality<double> Litre = Helper.Multiply(SI.Derived.CubicMeter, SI.Prefixes.Milli, null, Helper.ContextWithShortcut(Guid.Empty, "Litre"));

        #endregion
        #region Mass

        /// <summary>
        /// Mega applied to a gram gives 10^6 grams.
        /// </summary>
        public static readonly Quality<double> Tonne = Helper.Multiply(SI.Base.Gram, SI.Prefixes.Mega, null, Helper.ContextWithShortcut(Guid.Empty, "Tonne"));

        #endregion
        #region Energy

        public static readonly Quality<double> Electronvolt = Helper.Multiply(SI.Derived.Joule, Helper.Context(1.6021765314e-19), null, Helper.ContextWithShortcut(Guid.Empty, "Electronvolt"));

        #endregion
        #region Mass Charge

        public static readonly Quality<double> AtomicMassUnit = Helper.Multiply(SI.Base.Gram, Helper.Context(1.6605388628e-24), null, Helper.ContextWithShortcut(Guid.Empty, "AtomicMassUnit"));

        #endregion
        #region Distance

        public static readonly Quality<double> AstronomicalUnit = Helper.Multiply(SI.Base.Meter, Helper.Context(1.495978706916e11), null, Helper.ContextWithShortcut(Guid.Empty, "AstronomicalUnit"));

        public static readonly Quality<double> Parsec = Helper.Multiply(SI.Base.Meter, Helper.Context(3.0857e16), null, Helper.ContextWithShortcut(Guid.Empty, "Parsec"));

        public static readonly Quality<double> LightYear = Helper.Multiply(SI.Base.Meter, Helper.Context(9.4605e15), null, Helper.ContextWithShortcut(Guid.Empty, "LightYear"));

        public static readonly Quality<double> Angstrom = Helper.Multiply(SI.Base.Meter, Helper.Context(1e-10), null, Helper.ContextWithShortcut(Guid.Empty, "Angstrom"));

        public static readonly Quality<double> NauticalMile = Helper.Multiply(SI.Base.Meter, Helper.Context(1852.0), null, Helper.ContextWithShortcut(Guid.Empty, "NauticalMile"));

        #endregion
        #region Pressure

        public static readonly Quality<double> Bar = Helper.Multiply(SI.Derived.Pascal, Helper.Context(1e5), null, Helper.ContextWithShortcut(Guid.Empty, "Bar"));

        /// <summary>
        /// The factor is taken from Constants.StandardAtmosphere rather than from an inline
        /// literal.
        /// </summary>
        public static readonly Quality<double> Atmosphere = Helper.Multiply(SI.Derived.Pascal, Helper.Context(Constants.StandardAtmosphere), null, Helper.ContextWithShortcut(Guid.Empty, "Atmosphere"));

        public static readonly Quality<double> MeterOfWaterGauge = Helper.Multiply(SI.Derived.Pascal, Helper.Context(1e4), null, Helper.ContextWithShortcut(Guid.Empty, "MeterOfWaterGauge"));

        #endregion
        #region Volume Flow

        /// <summary>
        /// Litre divided by Second and tagged as VolumeFlow. Each flow unit constructs its own
        /// DoubleInterval as containment instead of using DoubleInterval.Full.
        /// </summary>
        public static readonly Quality<double> LitrePerSecond = Litre.Divide(SI.Base.Second, Quantities.VolumeFlow,
            containment: new DoubleInterval(0, true, false));

        public static readonly Quality<double> LitrePerHour = Litre.Divide(Hour, Quantities.VolumeFlow,
            containment: new DoubleInterval(0, true, false));

        public static readonly Quality<double> CubicMeterPerHour = SI.Derived.CubicMeter.Divide(Hour, Quantities.VolumeFlow,
            containment: new DoubleInterval(0, true, false));
        #endregion
        #region Frequency

        /// <summary>
        /// Inverts Minute instead of dividing, which yields a Frequency quality; this relies on
        /// Minute being declared earlier in this file.
        /// </summary>
        public static readonly Quality<double> RevolutionsPerMinute = Units.Minute.Invert(Quantities.Frequency, Helper.ContextWithShortcut(Guid.Empty, "RevolutionsPerMinute"),
            containment: new DoubleInterval(0, true, false));

        #endregion
        #endregion
    }
}
