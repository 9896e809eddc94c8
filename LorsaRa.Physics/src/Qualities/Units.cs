/*
 * Defines non-SI units of time, angle, area, volume, mass, energy, length, pressure, flow,
 * rotation and mass flow as static Quality<double> fields. Each is derived from an SI unit or from
 * a unit defined earlier in the same class: Multiply applies a scale factor held in a value
 * context, Divide forms a ratio of two units, and Invert builds a reciprocal. Named units get a
 * base context through ContextWithShortcut, which forms the resource keys name + "_Name" and name
 * + "_Shortcut". The factors come from the nested Numbers class, from QualityHelper.Context with
 * no name or shortcut, from SI prefixes, or from constants.
 */
#region Using

using System;

using LorsaRa.Math;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Containments;

using SI = LorsaRa.Common.Qualities.SI;
using Quantities = LorsaRa.Physics.Qualities.Quantities;
using Numbers = LorsaRa.Physics.Qualities.Units.Numbers;
using QualityHelper = LorsaRa.Common.Qualities.Helper;

#endregion Using

namespace LorsaRa.Physics.Qualities
{
    /// <summary>
    /// Static field initializers run in textual order, so a unit must come after every unit it is
    /// built from. Hour comes before Day, Day before Week and Month, Month before Year, Litre
    /// before the three flow units, and Minute before RevolutionsPerMinute. Moving a field above
    /// its source would leave that source null when the field is built. As a worked chain, Year is
    /// Month × 12, Month is Day × 31, and Day is Hour × 24, where Hour is Second × 3600. That gives
    /// 3600 × 24 × 31 × 12 = 32,140,800 seconds. Likewise Hectare is SquareMeter × Hecto × Hecto,
    /// and ArcSecond is PI180th × 1/60 × 1/60 radian.
    /// </summary>
    public static class Units
    {
        #region Zeit

        /// <summary>
        /// Minute. ::-::Min::-::1 Minute = 60 Seconds
        /// </summary>
        public static readonly Quality<double> Minute
            = SI.Base.Second.Multiply(Numbers.N60, baseContext: new Guid().ContextWithShortcut("Minute"));

        /// <summary>
        /// Hour. ::-::h::-::1 Hour = 60 Minutes = 3600 Seconds
        /// </summary>
        public static readonly Quality<double> Hour
            = SI.Base.Second.Multiply(Numbers.N3600, baseContext: new Guid().ContextWithShortcut("Hour"));

        /// <summary>
        /// Day. ::-::d::-::
        /// </summary>
        public static readonly Quality<double> Day
            = Hour.Multiply(QualityHelper.Context(24d, null, null), baseContext: new Guid().ContextWithShortcut("Day"));

        /// <summary>
        /// Week
        /// </summary>
        public static readonly Quality<double> Week
            = Day.Multiply(QualityHelper.Context(7d, null, null), baseContext: new Guid().ContextWithShortcut("Week"));

        /// <summary>
        /// Month
        /// </summary>
        public static readonly Quality<double> Month
            = Day.Multiply(QualityHelper.Context(31d, null, null), baseContext: new Guid().ContextWithShortcut("Month"));

        /// <summary>
        /// Year
        /// </summary>
        public static readonly Quality<double> Year
            = Month.Multiply(QualityHelper.Context(12d, null, null), baseContext: new Guid().ContextWithShortcut("Year"));

        #endregion Zeit

        #region Winkel

        /// <summary>
        /// Grad. ::-::°::-::1 full circle = 360 ° = 2π rad = 6.283185307179586 rad
        /// </summary>
        public static readonly Quality<double> ArcDegree
            = SI.Derived.Radian.Multiply(QualityHelper.Context(AngleHelper.PI180th, null, null), baseContext: new Guid().ContextWithShortcut("ArcDegree"));

        /// <summary>
        /// Arcminute. ::-::′::-::1 ArcDegree = 60 ArcMinutes
        /// </summary>
        public static readonly Quality<double> ArcMinute
            = ArcDegree.Multiply(Numbers.N60th, baseContext: new Guid().ContextWithShortcut("ArcMinute"));

        /// <summary>
        /// Bogensekunde ::-::′′::-::1 ArcMinute = 60 ArcSeconds
        /// </summary>
        public static readonly Quality<double> ArcSecond
            = ArcMinute.Multiply(Numbers.N60th, baseContext: new Guid().ContextWithShortcut("ArcSecond"));

        #endregion Winkel

        #region Länge

        #endregion Länge

        #region Fläche

        /// <summary>
        /// Ar. ::-::a::-::1 a = 100 m²
        /// </summary>
        public static readonly Quality<double> Are
            = SI.Derived.SquareMeter.Multiply(SI.Prefixes.Hecto, baseContext: new Guid().ContextWithShortcut("Are"));

        /// <summary>
        /// Hectare. ::-::ha::-::1 ha = 10000 m²
        /// </summary>
        public static readonly Quality<double> Hectare
            = Are.Multiply(SI.Prefixes.Hecto, baseContext: new Guid().ContextWithShortcut("Hectare"));

        #endregion Fläche

        #region Volume

        /// <summary>
        /// The Liter
        /// </summary>
        public static readonly Quality<double> Litre
            = SI.Derived.CubicMeter.Multiply(SI.Prefixes.Milli, baseContext: new Guid().ContextWithShortcut("Litre"));

        #endregion Volume

        #region Mass

        /// <summary>
        /// Tonne
        /// </summary>
        public static readonly Quality<double> Tonne
            = SI.Base.Gram.Multiply(SI.Prefixes.Mega, baseContext: new Guid().ContextWithShortcut("Tonne"));

        #endregion Mass

        #region Energie

        /// <summary>
        /// Elektronvolt.
        /// </summary>
        public static readonly Quality<double> Electronvolt
            = SI.Derived.Joule.Multiply(QualityHelper.Context(1.6021765314e-19, null, null), baseContext: new Guid().ContextWithShortcut("Electronvolt"));

        #endregion Energie

        #region Masse

        /// <summary className="atomphysik">
        /// Atomic mass unit (Dalton). ::-::3u::-::
        /// </summary>
        public static readonly Quality<double> AtomicMassUnit
            = SI.Base.Gram.Multiply(QualityHelper.Context(1.6605388628e-24, null, null), baseContext: new Guid().ContextWithShortcut("AtomicMassUnit"));

        #endregion Masse

        #region Längen

        /// <summary>
        /// Astronomical unit. AE
        /// </summary>
        public static readonly Quality<double> AstronomicalUnit
            = SI.Base.Meter.Multiply(QualityHelper.Context(1.495978706916e11, null, null), baseContext: new Guid().ContextWithShortcut("AstronomicalUnit"));

        /// <summary>
        /// Parsec. ::-::3pc::-::
        /// </summary>
        public static readonly Quality<double> Parsec
            = SI.Base.Meter.Multiply(QualityHelper.Context(3.0857e16, null, null), baseContext: new Guid().ContextWithShortcut("Parsec"));

        /// <summary>
        /// Light year
        /// </summary>
        public static readonly Quality<double> LightYear
            = SI.Base.Meter.Multiply(QualityHelper.Context(9.4605e15, null, null), baseContext: new Guid().ContextWithShortcut("LightYear"));

        #endregion

        #region Angstrom

        /// <summary>
        /// Angstrom. ::-::Å::-::
        /// </summary>
        public static readonly Quality<double> Angstrom
            = SI.Base.Meter.Multiply(QualityHelper.Context(1E-10, null, null), baseContext: new Guid().ContextWithShortcut("Angstrom"));

        #endregion Angstrom

        #region Mile

        /// <summary className="distance">
        /// Naut. Mile. ::-::Nautical mile::-::
        /// </summary>
        public static readonly Quality<double> NauticalMile
            = SI.Base.Meter.Multiply(QualityHelper.Context(1852d, null, null), baseContext: new Guid().ContextWithShortcut("NauticalMile"));

        #endregion Mile

        #region Pressure

        /// <summary className="pressure">
        /// Bar
        /// </summary>
        public static readonly Quality<double> Bar
            = SI.Derived.Pascal.Multiply(QualityHelper.Context(100000d, null, null), baseContext: new Guid().ContextWithShortcut("Bar"));

        /// <summary className="pressure">
        /// Atmosphere (1013.25 hPa)
        /// </summary>
        public static readonly Quality<double> Atmosphere
            = SI.Derived.Pascal.Multiply(QualityHelper.Context(Constants.StandardAtmosphere, null, null), baseContext: new Guid().ContextWithShortcut("Atmosphere"));

        /// <summary className="pressure">
        /// mWs. ::-::m Water-column. ::-::hPa::-::
        /// </summary>
        public static readonly Quality<double> MeterOfWaterGauge
            = SI.Derived.Pascal.Multiply(QualityHelper.Context(10000d, null, null), baseContext: new Guid().ContextWithShortcut("MeterOfWaterGauge"));

        #endregion Pressure

        #region Volumenströme

        /// <summary>
        /// LPS. ::-::Litre per second::-::
        /// </summary>
        public static readonly Quality<double> LitrePerSecond
            = Litre.Divide(SI.Base.Second, Quantities.VolumeFlow, containment: new DoubleInterval(0d, true, false));

        /// <summary>
        /// LPH. ::-::Litre per hour::-::
        /// </summary>
        public static readonly Quality<double> LitrePerHour
            = Litre.Divide(Hour, Quantities.VolumeFlow, containment: new DoubleInterval(0d, true, false));

        /// <summary>
        /// m³/h. ::-::Cubic meter per hour::-::
        /// </summary>
        public static readonly Quality<double> CubicMeterPerHour
            = SI.Derived.CubicMeter.Divide(Hour, Quantities.VolumeFlow, containment: new DoubleInterval(0d, true, false));

        #endregion Volumenströme

        #region Rotational frequency

        /// <summary className="rot_freq">
        /// Revoluations per minute (U/min).
        /// </summary>
        public static readonly Quality<double> RevolutionsPerMinute
            = Minute.Invert(Quantities.Frequency, baseContext: new Guid().ContextWithShortcut("RevolutionsPerMinute"), containment: new DoubleInterval(0d, true, false));

        #endregion Rotational frequency
        
        #region Distance

        /// <summary className="distance">
        /// Kilometer
        /// </summary>
        public static readonly Quality<double> KiloMeter
            = SI.Base.Meter.Multiply(SI.Prefixes.Kilo);

        /// <summary className="distance_per_time">
        /// km/h. ::-::Kilometer per hour::-::
        /// </summary>
        public static readonly Quality<double> KiloMeterPerHour
            = KiloMeter.Divide(Hour, Quantities.Speed);

        #endregion Distance

        #region Mass_per_Mass

        /// <summary className="mass_per_mass">
        /// g/kg
        /// </summary>
        public static readonly Quality<double> GramPerKilogram
            = SI.Base.Gram.Divide(SI.Base.Kilogram);

        #endregion Mass_per_Mass

        #region Group: Fuel Application 

        /// <summary className="fuel_drive">
        /// Fuel heat of combustion or  on specific energy basis (kJ/kg).
        /// </summary>
        public static readonly Quality<double> KiloJoulePerKilogram
            = SI.Derived.Joule.Multiply(SI.Prefixes.Kilo)
                .Divide(SI.Base.Kilogram, containment: DoubleInterval.Full);

        /// <summary className="mass_flow">
        /// kg/s. ::-::kilogram per second::-::
        /// </summary>
        public static readonly Quality<double> KilogramPerSecond
            = SI.Base.Kilogram.Divide(SI.Base.Second);

        /// <summary className="mass_flow">
        /// kg/h. ::-::kilogram per hour::-::
        /// </summary>
        public static readonly Quality<double> KilogramPerHour
            = SI.Base.Kilogram.Divide(Hour);

        #endregion Group: Fuel Drive

        #region Group: Numbers
        /// <summary>
        /// Holds reusable scale factors as value contexts; the using alias Numbers points to this
        /// nested class. Its fields initialize no later than the first read of one of them, such as
        /// Minute reading N60, so it does not depend on where it sits in Units. Helper.Context
        /// gives each named number a resource key "NumberX_Name" and no shortcut. N60th has neither
        /// name nor shortcut, which matches the unnamed factors built with QualityHelper.Context in
        /// Units. N60th is 1d / 60d computed in double, so 60 × N60th is 1 only up to
        /// floating-point rounding.
        /// </summary>
        public static class Numbers
        {
            /// <summary className="number">
            /// 1
            /// </summary>
            public static readonly MultiCultureValueContext<double> N1 = Helper.Context(1d, "Number1");
            /// <summary className="number">
            ///  12
            /// </summary>
            public static readonly MultiCultureValueContext<double> N12 = Helper.Context(12d, "Number12");
            /// <summary className="number">
            /// 60
            /// </summary>
            public static readonly MultiCultureValueContext<double> N60 = Helper.Context(60d, "Number60");
            /// <summary className="number">
            /// 1 / 60
            /// </summary>
            public static readonly MultiCultureValueContext<double> N60th = QualityHelper.Context(1d / 60d, null, null);
            /// <summary className="number">
            /// 144
            /// </summary>
            public static readonly MultiCultureValueContext<double> N144 = Helper.Context(144d, "Number144");
            /// <summary className="number">
            /// 3600
            /// </summary>
            public static readonly MultiCultureValueContext<double> N3600 = Helper.Context(3600d, "Number3600");
        }
        #endregion Group: Numbers
    }
}
