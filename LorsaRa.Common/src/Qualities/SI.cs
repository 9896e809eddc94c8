/*
 * Builds a catalogue of SI units as static Quality<Double> fields. Base creates its units directly
 * with Helper.Quality, except Kilogram, which is Gram scaled by Prefixes.Kilo. Derived composes
 * most other units from them through Helper.Multiply, Divide, Power, Invert and Difference, and
 * Prefixes supplies named Double factors. C# runs static field initializers in textual order, so
 * each field may only use fields declared above it in its own class; a reference to a later field
 * would read null. The first access to Derived initialises Base, and through Kilogram also
 * Prefixes; Base and Derived then each register Double converters with
 * ConverterProvider<Double>.Instance in their static constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Qualities
{
    public static class SI
    {
        /// <summary>
        /// Because Base has an explicit static constructor, its fields are initialised on the first
        /// access to any Base member, not earlier.
        /// </summary>
        public static class Base
        {
            /// <summary>
            /// Meter and Second use DoubleInterval.Full, while Gram, Ampere, Kelvin, Mole and
            /// Candela share DoubleInterval(0, true, false).
            /// </summary>
            public static readonly Quality<Double> Meter = Helper.Quality<Double>(Quantities.Length, Helper.ContextWithShortcut(new Guid("{AF035142-9DF1-429B-A827-BEFD14F7E4F3}"), "Meter"), Containments.DoubleInterval.Full);
            public static readonly Quality<Double> Gram = Helper.Quality<Double>(Quantities.Mass, Helper.ContextWithShortcut(new Guid("{3136EA30-677A-4118-AAD6-760BD408E533}"), "Gram"), new Containments.DoubleInterval(0, true, false));
            /// <summary>
            /// Kilogram must stay below Gram, since it combines Gram with the Kilo factor 1E+03;
            /// reading Prefixes.Kilo here initialises Prefixes.
            /// </summary>
            public static readonly Quality<Double> Kilogram = Helper.Multiply(Gram, Prefixes.Kilo);
            public static readonly Quality<Double> Second = Helper.Quality<Double>(Quantities.Time, Helper.ContextWithShortcut(new Guid("{6F9B0BE7-B4B4-4B79-B089-17F9E1D5ABA0}"), "Second"), Containments.DoubleInterval.Full);
            public static readonly Quality<Double> Ampere = Helper.Quality<Double>(Quantities.ElectricCurrent, Helper.ContextWithShortcut(new Guid("{167FF130-6FC3-4EE9-A520-145655C4ABAA}"), "Ampere"),new Containments.DoubleInterval(0, true, false));
            public static readonly Quality<Double> Kelvin = Helper.Quality<Double>(Quantities.Temperature, Helper.ContextWithShortcut(new Guid("{05512989-8675-4C5B-A86D-894A17061D9A}"), "Kelvin"), new Containments.DoubleInterval(0, true, false));
            public static readonly Quality<Double> Mole = Helper.Quality<Double>(Quantities.AmountOfSubstance, Helper.ContextWithShortcut(new Guid("{E8C7A66C-C547-47D1-A1DE-C655D4F690BD}"), "Mole"), new Containments.DoubleInterval(0, true, false));
            public static readonly Quality<Double> Candela = Helper.Quality<Double>(Quantities.LuminousIntensity, Helper.ContextWithShortcut(new Guid("{6349F2CE-436B-4FB6-B78F-AF3A565DA5DC}"), "Candela"), new Containments.DoubleInterval(0, true, false));

            /// <summary>
            /// Runs after every Base field initializer has finished, so the four converter
            /// singletons are registered once, on the first use of Base, including a first use that
            /// comes from Derived.
            /// </summary>
            static Base()
            {
                ConverterProvider<Double>.Instance.AddConverters(DoubleMultiplierConverter.Instance,
                    DoubleDifferenceConverter.Instance,
                    DoubleMultiplicationConverter.Instance,
                    DoublePowerConverter.Instance);
            }
        }

        /// <summary>
        /// Composed units follow the SI definitions, e.g. Pascal is Newton times Meter to the -2
        /// and Volt is Watt divided by Ampere; moving a field above one it uses would hand Helper a
        /// null.
        /// </summary>
        public static class Derived
        {
            public static readonly Quality<Double> SquareMeter = Helper.Power(Base.Meter, 2, Quantities.Area);
            public static readonly Quality<Double> Hertz = Helper.Invert(Base.Second, Quantities.Frequency, Helper.ContextWithShortcut(Guid.Empty, "Hertz"));
            /// <summary>
            /// Radian passes an explicit Full containment; the other composed units here do not
            /// pass one.
            /// </summary>
            public static readonly Quality<Double> Radian = Helper.Divide(Base.Meter, Base.Meter, Quantities.PlaneAngle, Helper.ContextWithShortcut(Guid.Empty, "Radian"), containment: Containments.DoubleInterval.Full);
            /// <summary>
            /// Steradian is Meter squared times Meter to the -2, composed from Meter rather than
            /// created with its own Guid.
            /// </summary>
            public static readonly Quality<Double> Steradian = Helper.Multiply(Helper.Power(Base.Meter, 2), Helper.Power(Base.Meter, -2), Quantities.SolidAngle, Helper.ContextWithShortcut(Guid.Empty, "Steradian"));
            /// <summary>
            /// Newton uses the array overload of Multiply to combine three factors: m · kg · s^-2.
            /// </summary>
            public static readonly Quality<Double> Newton = Helper.Multiply(new[] { Base.Meter, Base.Kilogram, Helper.Power(Base.Second, -2) }, Quantities.Force, Helper.ContextWithShortcut(Guid.Empty, "Newton"));
            /// <summary>
            /// NewtonMeter and Joule below have the same composition, Newton times Meter; only the
            /// quantity (Torque versus Energy) and Joule's named context tell them apart.
            /// </summary>
            public static readonly Quality<Double> NewtonMeter = Helper.Multiply(Newton, Base.Meter, Quantities.Torque);
            public static readonly Quality<Double> Pascal = Helper.Multiply(Newton, Helper.Power(Base.Meter, -2), Quantities.Pressure, Helper.ContextWithShortcut(Guid.Empty, "Pascal"));
            public static readonly Quality<Double> Joule = Helper.Multiply(Newton, Base.Meter, Quantities.Energy, Helper.ContextWithShortcut(Guid.Empty, "Joule"));
            public static readonly Quality<Double> Watt = Helper.Divide(Joule, Base.Second, Quantities.Power, Helper.ContextWithShortcut(Guid.Empty, "Watt"));
            public static readonly Quality<Double> Coulomb = Helper.Multiply(Base.Ampere, Base.Second, Quantities.ElectricCharge, Helper.ContextWithShortcut(Guid.Empty, "Coulomb"));
            public static readonly Quality<Double> Volt = Helper.Divide(Watt, Base.Ampere, Quantities.Voltage, Helper.ContextWithShortcut(Guid.Empty, "Volt"));
            public static readonly Quality<Double> Bell = Helper.Quality<Double>(Quantities.Noise, Helper.ContextWithShortcut(new Guid("{BE50D79E-CB41-4517-BD4A-4032E03E7A7E}"), "Bell"),Containments.DoubleInterval.Full);
            public static readonly Quality<Double> Farad = Helper.Divide(Coulomb, Volt, Quantities.ElectricCapacitance, Helper.ContextWithShortcut(Guid.Empty, "Farad"));
            public static readonly Quality<Double> Ohm = Helper.Divide(Volt, Base.Ampere, Quantities.ElectricResistance, Helper.ContextWithShortcut(Guid.Empty, "Ohm"));
            public static readonly Quality<Double> Siemens = Helper.Invert(Ohm, Quantities.ElectricConductance, Helper.ContextWithShortcut(Guid.Empty, "Siemens"));
            public static readonly Quality<Double> Weber = Helper.Divide(Joule, Base.Ampere, Quantities.MagneticFlux, Helper.ContextWithShortcut(Guid.Empty, "Weber"));
            public static readonly Quality<Double> Tesla = Helper.Multiply(Weber, Helper.Power(Base.Meter, -2), Quantities.MagneticFieldStrength, Helper.ContextWithShortcut(Guid.Empty, "Tesla"));
            public static readonly Quality<Double> Henry = Helper.Divide(Weber, Base.Ampere, Quantities.Inductance, Helper.ContextWithShortcut(Guid.Empty, "Henry"));
            /// <summary>
            /// Celsius is a standalone Temperature quality, not composed from Kelvin. Its interval
            /// is built from Constants.AbsoluteZeroInDegreeCelsius, and its link to Kelvin comes
            /// only from the linear converter registered in the static constructor.
            /// </summary>
            public static readonly Quality<Double> Celsius = Helper.Quality<Double>(Quantities.Temperature, Helper.ContextWithShortcut(new Guid("{1A051C15-C7FE-4F9C-B786-CB87F848866C}"), "Celsius"), new Containments.DoubleInterval(Constants.AbsoluteZeroInDegreeCelsius, true, false));
            public static readonly Quality<Double> Lumen = Helper.Multiply(Base.Candela, Steradian, Quantities.LuminousFlux, Helper.ContextWithShortcut(Guid.Empty, "Lumen"));
            public static readonly Quality<Double> Lux = Helper.Multiply(Lumen, Helper.Power(Base.Meter, -2), Quantities.Illuminance, Helper.ContextWithShortcut(Guid.Empty, "Lux"));
            /// <summary>
            /// Becquerel, Hertz and RevolutionsPerSecond all invert Second and differ only in
            /// quantity or context.
            /// </summary>
            public static readonly Quality<Double> Becquerel = Helper.Invert(Base.Second, Quantities.Radioactivity, Helper.ContextWithShortcut(Guid.Empty, "Becquerel"));
            /// <summary>
            /// Gray and Sievert are both Joule per Kilogram, kept apart only by AbsorbedDose versus
            /// EquivalentDose.
            /// </summary>
            public static readonly Quality<Double> Gray = Helper.Divide(Joule, Base.Kilogram, Quantities.AbsorbedDose, Helper.ContextWithShortcut(Guid.Empty, "Gray"));
            public static readonly Quality<Double> Sievert = Helper.Divide(Joule, Base.Kilogram, Quantities.EquivalentDose, Helper.ContextWithShortcut(Guid.Empty, "Sievert"));
            public static readonly Quality<Double> Katal = Helper.Divide(Base.Mole, Base.Second, Quantities.CatalyticActivity, Helper.ContextWithShortcut(Guid.Empty, "Katal"));
            public static readonly Quality<Double> WattPerKelvin = Helper.Divide(Watt, Base.Kelvin, Quantities.ThermalPower, Helper.ContextWithShortcut(Guid.Empty, "WattPerKelvin"));
            /// <summary>
            /// CandelaPerSquareMetter and WattPerSquareMeter pass neither a quantity nor a named
            /// context.
            /// </summary>
            public static readonly Quality<Double> CandelaPerSquareMetter = Helper.Divide(Base.Candela, SquareMeter);
            /// <summary>
            /// DeciBell is Bell scaled by the Deci factor 1E-01; DeciBell_A below is created on its
            /// own with a fixed Guid rather than from Bell.
            /// </summary>
            public static readonly Quality<Double> DeciBell = Helper.Multiply(Bell, Prefixes.Deci);
            public static readonly Quality<Double> DeciBell_A = Helper.Quality<Double>(Quantities.Noise, Helper.ContextWithShortcut(new Guid("{820BA6C7-2F9E-4982-AF07-D5088B1928FC}"), "DeciBell_A"), Containments.DoubleInterval.Full);
            /// <summary>
            /// Centi is applied to Meter before Power, giving the square of a centimetre rather
            /// than a prefixed square metre; SquareMiliMeter follows the same order with Milli.
            /// </summary>
            public static readonly Quality<Double> SquareCentiMeter = Helper.Power(Helper.Multiply(Base.Meter, Prefixes.Centi), 2, Quantities.Area);
            public static readonly Quality<Double> SquareMiliMeter = Helper.Power(Helper.Multiply(Base.Meter, Prefixes.Milli), 2, Quantities.Area);
            public static readonly Quality<Double> CubicMeter = Helper.Power(Base.Meter, 3, Quantities.Volume);
            public static readonly Quality<Double> MeterPerSecond = Helper.Divide(Base.Meter, Base.Second, Quantities.Speed);
            public static readonly Quality<Double> MeterPerSecondSquared = Helper.Multiply(Base.Meter,Helper.Power(Base.Second, -2), Quantities.Acceleration);
            public static readonly Quality<Double> KilogramPerCubicMeter = Helper.Multiply(Base.Kilogram, Helper.Power(Base.Meter, -3), Quantities.MassDensity);
            public static readonly Quality<Double> CubicMeterPerSecond = Helper.Divide(CubicMeter, Base.Second, Quantities.VolumeFlow);
            public static readonly Quality<Double> WattPerSquareMeter = Helper.Divide(Watt, SquareMeter);
            /// <summary>
            /// The Difference variants of Celsius, Kelvin and Pascal are built from the finished
            /// absolute units, which therefore must be declared earlier.
            /// </summary>
            public static readonly Quality<Double> CelsiusDifference = Helper.Difference(Celsius);
            public static readonly Quality<Double> KelvinDifference = Helper.Difference(Base.Kelvin);
            public static readonly Quality<Double> PascalDifference = Helper.Difference(Pascal);
            /// <summary>
            /// RelativeHumidity, Effectivity and Concentration share the Percentage shortcut and
            /// the DoubleInterval(0, true, 100, true) containment, but each has its own Guid and
            /// quantity.
            /// </summary>
            public static readonly Quality<Double> RelativeHumidity = Helper.Quality<Double>(Quantities.RelativeHumidity, Helper.ContextWithShortcut(new Guid("{A3F675A0-E082-4497-98F3-257CB3F9EE77}"), "Percentage"), new Containments.DoubleInterval(0,true, 100, true));
            public static readonly Quality<Double> Effectivity = Helper.Quality<Double>(Quantities.Effectivity, Helper.ContextWithShortcut(new Guid("{AAE255C7-AD9D-4DBD-A2EC-160A83044ADD}"), "Percentage"), new Containments.DoubleInterval(0, true, 100, true));
            public static readonly Quality<Double> Concentration = Helper.Quality<Double>(Quantities.Concentration, Helper.ContextWithShortcut(new Guid("{245029C3-CBBB-4D63-935D-979963A1718D}"), "Percentage"), new Containments.DoubleInterval(0, true, 100, true));
            /// <summary>
            /// Same Invert of Second and the same Frequency quantity as Hertz, but with its own
            /// fixed Guid and shortcut.
            /// </summary>
            public static readonly Quality<Double> RevolutionsPerSecond = Helper.Invert(Base.Second, Quantities.Frequency, Helper.ContextWithShortcut(new Guid("{BD3E5DD1-DFA5-481A-9FBF-4BA74DE7CCA6}"), "RevolutionsPerSecond"));

            static Derived()
            {
                // Runs after all Derived fields exist. Building the second converter reads
                // Imperial.Fahrenheit, which initialises the Imperial class. Celsius supplies only
                // a shift, while Fahrenheit also supplies the factor 1.8, the size of a kelvin in
                // Fahrenheit degrees.
                ConverterProvider<Double>.Instance.AddConverters(
                    new DoubleLinearConverter(Base.Kelvin, Celsius, shift: Constants.AbsoluteZeroInDegreeCelsius),
                    new DoubleLinearConverter(Base.Kelvin, Imperial.Fahrenheit, 1.8, Constants.AbsoluteZeroInDegreeFahrenheit));
            }
        }

        /// <summary>
        /// Named Double factors made with the value overload of Helper.ContextWithShortcut,
        /// combined with units through Helper.Multiply as in Base.Kilogram and DeciBell.
        /// </summary>
        public static class Prefixes
        {
            public static readonly MultiCultureValueContext<Double> Yotta = Helper.ContextWithShortcut(1E+24, "Yotta");
            public static readonly MultiCultureValueContext<Double> Zetta = Helper.ContextWithShortcut(1E+21, "Zetta");
            public static readonly MultiCultureValueContext<Double> Exa = Helper.ContextWithShortcut(1E+18, "Exa");
            public static readonly MultiCultureValueContext<Double> Peta = Helper.ContextWithShortcut(1E+15, "Peta");
            public static readonly MultiCultureValueContext<Double> Tera = Helper.ContextWithShortcut(1E+12, "Tera");
            public static readonly MultiCultureValueContext<Double> Giga = Helper.ContextWithShortcut(1E+09, "Giga");
            public static readonly MultiCultureValueContext<Double> Mega = Helper.ContextWithShortcut(1E+06, "Mega");
            public static readonly MultiCultureValueContext<Double> Kilo = Helper.ContextWithShortcut(1E+03, "Kilo");
            public static readonly MultiCultureValueContext<Double> Hecto = Helper.ContextWithShortcut(1E+02,"Hecto");
            public static readonly MultiCultureValueContext<Double> Deka = Helper.ContextWithShortcut(1E+01, "Deka");

            /// <summary>
            /// The iterator yields the ten factors above 1, from Yotta (1E+24) down to Deka
            /// (1E+01). It runs again on each enumeration and reads the fields at that moment.
            /// </summary>
            public static IEnumerable<MultiCultureValueContext<Double>> GreaterThen1 { get
                {
                    yield return Yotta;
                    yield return Zetta;
                    yield return Exa;
                    yield return Peta;
                    yield return Tera;
                    yield return Giga;
                    yield return Mega;
                    yield return Kilo;
                    yield return Hecto;
                    yield return Deka;
                }
            }

            public static readonly MultiCultureValueContext<Double> Deci = Helper.ContextWithShortcut(1E-01, "Deci");
            public static readonly MultiCultureValueContext<Double> Centi = Helper.ContextWithShortcut(1E-02, "Centi");
            public static readonly MultiCultureValueContext<Double> Milli = Helper.ContextWithShortcut(1E-03, "Milli");
            public static readonly MultiCultureValueContext<Double> Micro = Helper.ContextWithShortcut(1E-06, "Micro");
            public static readonly MultiCultureValueContext<Double> Nano = Helper.ContextWithShortcut(1E-09, "Nano");
            public static readonly MultiCultureValueContext<Double> Pico = Helper.ContextWithShortcut(1E-12, "Pico");
            public static readonly MultiCultureValueContext<Double> Femto = Helper.ContextWithShortcut(1E-15, "Femto");
            public static readonly MultiCultureValueContext<Double> Atto = Helper.ContextWithShortcut(1E-18, "Atto");
            public static readonly MultiCultureValueContext<Double> Zepto = Helper.ContextWithShortcut(1E-21, "Zepto");
            public static readonly MultiCultureValueContext<Double> Yocto = Helper.ContextWithShortcut(1E-24, "Yocto");

            /// <summary>
            /// Yields the ten factors below 1, from Deci (1E-01) down to Yocto (1E-24), largest
            /// first and lazily like GreaterThen1.
            /// </summary>
            public static IEnumerable<MultiCultureValueContext<Double>> LessThen1 { get
                {
                    yield return Deci;
                    yield return Centi;
                    yield return Milli;
                    yield return Micro;
                    yield return Nano;
                    yield return Pico;
                    yield return Femto;
                    yield return Atto;
                    yield return Zepto;
                    yield return Yocto;
                }
            }

            /// <summary>
            /// Places Units.Numbers.N1 between the factors above 1 and those below 1. It joins
            /// GreaterThen1 with a one-element array through Collections.Helper.Concat, then
            /// appends LessThen1 with LINQ Concat, building a new lazy sequence on every get.
            /// </summary>
            public static IEnumerable<MultiCultureValueContext<Double>> All { get
                {
                    return Collections.Helper.Concat(GreaterThen1, new[] { Units.Numbers.N1 }).Concat(LessThen1);
                }
            }
        }
    }
}
