/*
 * Registers the dynamic property keys that describe an air or water flow and provides the
 * psychrometric formulas that work on them. The static constructor registers each key once with a
 * default value, a resource name and an SI unit. The typed getters and setters read and write
 * those keys on any IHaveDynamicProperties. The formula methods take temperatures in kelvin,
 * convert to Celsius internally, and most of them take relative humidity in percent. Merge and
 * DehumidificationByDrierAirToTemperature chain these formulas: each flow's humidity ratio and
 * moist-air density weight it by mass, and the mixed state is then turned back into a relative
 * humidity and a volume flow.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;
using LorsaRa.Common.Qualities;
using LorsaRa.Math;
using LorsaRa.Physics.Noises;
using LorsaRa.Physics.Properties;
using System;
using System.Collections.Generic;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Physics.Flows
{
    public static partial class Helper
    {

        /// <summary>
        /// Key for volume flow in cubic metres per second. Its NaN default means an unset flow
        /// turns Merge's sums into NaN instead of counting as zero.
        /// </summary>
        public static readonly DynamicProperty VolumeFlowProperty;

        /// <summary>
        /// Runs once, before Helper is first used and after the initializers of the tag strings and
        /// coefficient tables. It assigns every DynamicProperty field declared further down.
        /// Measured quantities default to NaN, so reading one that was never set gives NaN rather
        /// than a plausible number.
        /// </summary>
        static Helper()
        {
            VolumeFlowProperty = DynamicProperty.Register<double>("VolumeFlow", double.NaN);
            Name.SetValue(VolumeFlowProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("VolumeFlow_Name"));
            Metadata.Quality[VolumeFlowProperty.Metadata] = SI.Derived.CubicMeterPerSecond;

            SpeedProperty = DynamicProperty.Register<double>("Speed", double.NaN);
            Name.SetValue(SpeedProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("Speed_Name"));
            Metadata.Quality[SpeedProperty.Metadata] = SI.Derived.MeterPerSecond;

            TotalPressureProperty = DynamicProperty.Register<double>("TotalPressure", double.NaN);
            Name.SetValue(TotalPressureProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("TotalPressure_Name"));
            Description[TotalPressureProperty.Metadata] = Common.Collections.ResourceValue<string>.GetValue("TotalPressure_Description");
            Metadata.Quality[TotalPressureProperty.Metadata] = SI.Derived.Pascal;

            DynamicPressureProperty = DynamicProperty.Register<double>("DynamicPressure", double.NaN);
            Name.SetValue(DynamicPressureProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("DynamicPressure_Name"));
            Metadata.Quality[DynamicPressureProperty.Metadata] = SI.Derived.Pascal;

            // State starts at 1.0 and is only ever accessed through ForContext, so readers and
            // writers must pass the same context string to meet.
            StateProperty = DynamicProperty.Register<double>("State", 1.0, false);
            Name.SetValue(StateProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("State"));
            Name[StateProperty.Metadata] = Properties.Resources.State;

            NoiseProperty = DynamicProperty.Register<Noise>("Noise", null);
            Name.SetValue(NoiseProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("AcoustiPower_Name"));

            // This is the only pressure with a real default, the standard atmosphere, so Merge can
            // average it over flows that never set one. It is stored in pascal but displayed in
            // kilopascal.
            AtmosphericPressureProperty = DynamicProperty.Register<double>("AtmosphericPressure", Qualities.Constants.StandardAtmosphere);
            Name.SetValue(AtmosphericPressureProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("AtmosphericPressure_Name"));
            Metadata.Quality[AtmosphericPressureProperty.Metadata] = SI.Derived.Pascal;
            DisplayQuality[AtmosphericPressureProperty.Metadata]
                = SI.Derived.Pascal.Multiply(SI.Prefixes.Kilo);

            TemperatureProperty = DynamicProperty.Register<double>("Temperature", double.NaN);
            Name.SetValue(TemperatureProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("Temperature_Name"));
            Metadata.Quality[TemperatureProperty.Metadata] = SI.Base.Kelvin;

            StaticPressureProperty = DynamicProperty.Register<double>("StaticPressure", double.NaN);
            Name.SetValue(StaticPressureProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("StaticPressure_Name"));
            Metadata.Quality[StaticPressureProperty.Metadata] = SI.Derived.Pascal;

            RelativeHumidityProperty = DynamicProperty.Register<double>("RelativeHumidity", double.NaN);
            Name.SetValue(RelativeHumidityProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<string>("RelativeHumidity_Name"));
            Metadata.Quality[RelativeHumidityProperty.Metadata] = SI.Derived.RelativeHumidity;

            // Registered through RegisterUnset with the DynamicProperties type instead of a
            // default value, and given no name or unit.
            RequestedOutputTemperatureProperty
                = DynamicProperty.RegisterUnset<double>("RequestedOutputTemperature", typeof(DynamicProperties));
            // These two default to 0.0 rather than NaN and get no name or unit here.
            AirDensityProperty = DynamicProperty.Register<double>("AirDensity", 0.0);
            ThermalCapacityProperty = DynamicProperty.Register<double>("ThermalCapacity", 0.0);
        }
        /// <summary>
        /// Each quantity follows one pattern: a getter that reads the key and a SetX that returns
        /// SetValue's bool. Some also have a SetXFast on the concrete DynamicProperties, which
        /// calls SetValueFast and returns nothing.
        /// </summary>
        public static double VolumeFlow(this IHaveDynamicProperties item) => item.Value<double>(VolumeFlowProperty);
        public static bool SetVolumeFlow(this IHaveDynamicProperties item, double value)
            => item.SetValue(VolumeFlowProperty, value);
        public static void SetVolumeFlowFast(this DynamicProperties item, double value)
            => item.SetValueFast(VolumeFlowProperty, value);

        public static readonly DynamicProperty SpeedProperty;

        public static double Speed(this IHaveDynamicProperties item) => item.Value<double>(SpeedProperty);
        public static bool SetSpeed(this IHaveDynamicProperties item, double value)
            => item.SetValue(SpeedProperty, value);
        public static void SetSpeedFast(this DynamicProperties item, double value)
            => item.SetValueFast(SpeedProperty, value);

        public static readonly DynamicProperty TotalPressureProperty;

        public static double TotalPressure(this IHaveDynamicProperties item) => item.Value<double>(TotalPressureProperty);
        public static bool SetTotalPressure(this IHaveDynamicProperties item, double value)
            => item.SetValue(TotalPressureProperty, value);

        public static readonly DynamicProperty DynamicPressureProperty;

        public static double DynamicPressure(this IHaveDynamicProperties item) => item.Value<double>(DynamicPressureProperty);
        public static bool SetDynamicPressure(this IHaveDynamicProperties item, double value)
            => item.SetValue(DynamicPressureProperty, value);

        /// <summary>
        /// The cast makes overload resolution pick the IHaveDynamicProperties extension; without
        /// it, this more specific Flow overload would call itself.
        /// </summary>
        public static bool SetIsDifference(this Flow flow, bool value)
            => (flow as IHaveDynamicProperties).SetIsDifference(value);

        public static readonly DynamicProperty StateProperty;

        public static readonly string AirInletFlowConditionTag = "AirInlet";
        public static readonly string AirOutletFlowConditionTag = "AirOutlet";
        public static readonly string WaterFlowConditionTag = "WaterFlow";
        public static readonly string WaterCoolingFlowConditionTag = "WaterCoolingFlow";
        public static readonly string DirectEvaporationConditionTag = "DirectEvaporation";

        /// <summary>
        /// Both methods go through StateProperty.ForContext(context), so one item can hold a
        /// different state per context string.
        /// </summary>
        public static double State(this IHaveDynamicProperties item, string context) => item.Value<double>(StateProperty.ForContext(context));
        public static void SetState(this IHaveDynamicProperties item, string context, double value) => item.SetValue(StateProperty.ForContext(context), value);

        public static readonly DynamicProperty NoiseProperty;

        /// <summary>
        /// Noise defaults to null, so callers receive null until a Noise has been set.
        /// </summary>
        public static Noise Noise(this IHaveDynamicProperties item) => item.Value<Noise>(NoiseProperty);
        public static bool SetNoise(this IHaveDynamicProperties item, Noise value)
            => item.SetValue(NoiseProperty, value);
        public static void SetNoiseFast(this DynamicProperties item, Noise value)
            => item.SetValueFast(NoiseProperty, value);
        public static readonly DynamicProperty RequestedOutputTemperatureProperty;
        public static readonly DynamicProperty AtmosphericPressureProperty;

        public static readonly DynamicProperty TemperatureProperty;

        public static readonly DynamicProperty AirDensityProperty;
        public static readonly DynamicProperty ThermalCapacityProperty;
        public static readonly DynamicProperty StaticPressureProperty;

        public static readonly DynamicProperty RelativeHumidityProperty;

        /// <summary>
        /// Inside this namespace, Math binds to LorsaRa.Math, which is why the formulas below spell
        /// out System.Math.
        /// </summary>
        public static Flow Plus(this Flow flow1, Flow flow2) => Math.Helper.Plus(flow1, flow2);

        public static Flow Minus(this Flow flow1, Flow flow2) => Math.Helper.Minus(flow1, flow2);

        /// <summary>
        /// Reads the flag stored under Math.Helper's key. Merge refuses any flow for which this
        /// returns true.
        /// </summary>
        public static bool IsDifference(this Flow flow) => flow.Value<bool>(Math.Helper.IsDifferenceProperty);

        /// <summary>
        /// Polynomial coefficients for SpecificHeatCapacityOfWaterSteam, one entry per temperature
        /// band. Entry 0 has zero slope and curvature, so below 0 °C the result is the constant
        /// 1858.9392.
        /// </summary>
        private static readonly double[] c4 = new double[] { 1858.9392, 1858.9392, 1865.2194, 1882.092204, 1852.659, 1840.0986, 1927.435248, 1831.892472 };
        private static readonly double[] c5 = new double[] { 0.0, 16.7472, 6.2802, -6.824484, 18.045108, 24.534648, -7.159428, 27.84222 };
        private static readonly double[] c6 = new double[] { 0.0, 0.0, 4.1868, 6.531408, 1.507248, 0.669888, 3.516912, 0.334944 };

        /// <summary>
        /// Coefficients for SpecificHeatCapacityOfDryAir, five bands. Entry 0 likewise yields a
        /// constant 1005.598184 below 0 °C.
        /// </summary>
        private static readonly double[] c1 = new double[] { 1005.598184, 1005.598184, 1003.755992, 993.180136, 983.483507 };
        private static readonly double[] c2 = new double[] { 0.0, 1.624478, 2.905639, 8.210315, 11.61837 };
        private static readonly double[] c3 = new double[] { 0.0, 1.076008, 0.895975, 0.230274, 0.0711756 };

        /// <summary>
        /// Takes the nearest whole-degree table entry and scales it by 1000. For example, 293.15 K
        /// gives 20 °C, index 20, 0.99823, so 998.23. Below 0 °C or above 99 °C the result is NaN.
        /// </summary>
        public static double DensityOfWater(double temperature)
        {
            // T − 273.15 for 0 °C ≤ T ≤ 99 °C.
            var waterDensity = new double[]
            { 0.99987, 0.99993, 0.99997, 0.99999, 1,
              0.99999, 0.99997, 0.99993, 0.99988, 0.99981,
              0.99973, 0.99963, 0.99953, 0.9994, 0.99927,
              0.99913, 0.99897, 0.9988, 0.99862, 0.99843,
              0.99823, 0.99802, 0.9978, 0.99757, 0.99732,
              0.99707, 0.99681, 0.99654, 0.99626, 0.99597,
              0.99567, 0.99537, 0.99505, 0.99473, 0.9944,
              0.99406, 0.99371, 0.99336, 0.99299, 0.99262,
              0.99224, 0.99186, 0.99147, 0.99107, 0.99066,
              0.99025, 0.98982, 0.9894, 0.98896, 0.98852,
              0.98807, 0.98762, 0.98715, 0.98669, 0.98621,
              0.98573, 0.98525, 0.98475, 0.98425, 0.98375,
              0.98324, 0.98272, 0.9822, 0.98167, 0.98113,
              0.98059, 0.98005, 0.9795, 0.97894, 0.97838,
              0.97781, 0.97723, 0.97666, 0.97607, 0.97548,
              0.97489, 0.97429, 0.97368, 0.97307, 0.97245,
              0.97183, 0.97121, 0.97057, 0.96994, 0.9693,
              0.96865, 0.968, 0.96734, 0.96668, 0.96601,
              0.96534, 0.96467, 0.96399, 0.9633, 0.96261,
              0.96192, 0.96122, 0.96051, 0.95981, 0.95909};
            double celcius = temperature - 273.15;
            if (celcius < 0 || celcius > 99)
                return double.NaN;
            else
                return 1000 * waterDensity[(int)(celcius + 0.5)];
        }

        /// <summary>
        /// Evaluates 0.014·t² − 1.363·t + 4210 in Horner form, with t in Celsius and no range
        /// check. At 20 °C this gives (0.28 − 1.363)·20 + 4210 = 4188.34.
        /// </summary>
        public static double SpecificHeatCapacityOfWater(double temperature)
        {
            double celcius = temperature - 273.15;
            return (0.014 * celcius - 1.363) * celcius + 4210;
        }
        /// <summary>
        /// Picks a 100 °C band, then evaluates c4 + c5·x + c6·x² with x = Celsius/100. At 20 °C the
        /// band is 1 and x = 0.2, giving 1858.9392 + 16.7472·0.2 ≈ 1862.29.
        /// </summary>
        public static double SpecificHeatCapacityOfWaterSteam(double temperature)
        {
            double celcius = temperature - 273.15;
            int index = -1;
            if (celcius < 0)
                index = 0;
            else if (celcius < 100)
                index = 1;
            else if (celcius < 200)
                index = 2;
            else if (celcius < 300)
                index = 3;
            else if (celcius < 400)
                index = 4;
            else if (celcius < 500)
                index = 5;
            else if (celcius < 600)
                index = 6;
            else if (celcius < 700)
                index = 7;
            else
                throw new ArgumentOutOfRangeException("temperature > 700 °C");

            // The polynomial variable is hundreds of degrees, so changing this scaling invalidates
            // every entry of c4–c6.
            celcius = celcius / 100;

            return (c6[index] * celcius + c5[index]) * celcius + c4[index];
        }
        /// <summary>
        /// Barometric formula in which 0 m returns exactly StandardAtmosphere. Above about 44,331 m
        /// the base goes negative and Pow returns NaN.
        /// </summary>
        public static double AtmosphericPressureByAltitude(double altitude)
            => Qualities.Constants.StandardAtmosphere * System.Math.Pow(1.0 - 0.0065 * altitude / 288.15, 5.255);

        /// <summary>
        /// Same scheme as the steam method, but with 200 °C bands. At 20 °C, band 1 with x = 0.2
        /// gives (1.076008·0.2 + 1.624478)·0.2 + 1005.598184 ≈ 1005.97. NaN and 800 °C or more
        /// throw.
        /// </summary>
        public static double SpecificHeatCapacityOfDryAir(double temperature)
        {
            double celcius = temperature - 273.15;
            int index = -1;
            if (celcius < 0)
                index = 0;
            else if (celcius < 200)
                index = 1;
            else if (celcius < 400)
                index = 2;
            else if (celcius < 600)
                index = 3;
            else if (celcius < 800)
                index = 4;
            else
                throw new ArgumentOutOfRangeException("temperature > 800 °C");

            celcius = celcius / 100;

            return (c3[index] * celcius + c2[index]) * celcius + c1[index];
        }
        /// <summary>
        /// Saturation vapour pressure in pascal. At 0 °C the exponent is zero and the result is
        /// 611.21. At 20 °C the exponent is about 1.3418, giving roughly 2338 Pa.
        /// </summary>
        public static double PartialPressureOfSaturatedAir(double temperature)
        {
            double celcius = temperature - 273.15;
            return 611.21 * System.Math.Exp((18.678 - celcius / 234.5) * celcius / (257.14 + celcius));
        }
        /// <summary>
        /// No division by 100 here, so relativeHumidity must be a fraction such as 0.5, not the
        /// percent the other methods take.
        /// </summary>
        public static double PartialPressureOfAir(double relativeHumidity, double partialPressureOfSaturatedAir)
        {
            return relativeHumidity * partialPressureOfSaturatedAir;
        }
        /// <summary>
        /// A NaN temperature or pressure yields NaN. A missing or non-positive humidity is treated
        /// as dry air. For dry air at 293.15 K and 101325 Pa: 0.001316·2.65·101325/293.15 ≈ 1.205.
        /// </summary>
        public static double DensityOfMoistAir(double temperature, double totalPressure, double relativeHumidity)
        {
            if (double.IsNaN(temperature) || double.IsNaN(totalPressure))
                return double.NaN;
            if (double.IsNaN(relativeHumidity) || relativeHumidity <= 0)
                return 0.001316 / temperature * (2.65 * totalPressure);
            else
                return 0.001316 / temperature * (2.65 * totalPressure - relativeHumidity / 100 * PartialPressureOfSaturatedAir(temperature));
        }

        /// <summary>
        /// Humidity ratio computed from the vapour and dry-air partial pressures directly.
        /// </summary>
        public static double HumidityRatioOfMoistAir3(double partialVaporPressure, double partialDryAirPressure)
            => 0.62197 * partialVaporPressure / partialDryAirPressure;
        /// <summary>
        /// Both overloads take only doubles, so arity decides which one is called. Passing the
        /// saturation pressure here, as EnthalpyOf1kgMoistAir does, yields the saturation humidity
        /// ratio.
        /// </summary>
        public static double HumidityRatioOfMoistAir(double partialVaporPressure, double totalPressure)
            => 0.62197 * partialVaporPressure / (totalPressure - partialVaporPressure);
        /// <summary>
        /// Converts percent humidity to vapour pressure first. At 50 %, 20 °C and 101325 Pa, vapour
        /// pressure ≈ 1169 Pa and the ratio ≈ 0.00726.
        /// </summary>
        public static double HumidityRatioOfMoistAir(double relativeHumidity, double totalPressure, double temperature)
        {
            var temp = relativeHumidity / 100 * PartialPressureOfSaturatedAir(temperature);
            return 0.62197 * temp / (totalPressure - temp);
        }

        /// <summary>
        /// relativeHumidity is in percent, and values at or below 1 return NaN. At 100 % the
        /// logarithm is zero and the inversion reproduces the input temperature in Celsius before
        /// the absolute-zero constant is subtracted.
        /// </summary>
        public static double DewPoint(double relativeHumidity, double temperature)
        {
            if (relativeHumidity <= 1.0)
                return double.NaN;
            double ARG1 = 17.271;
            double ARG2 = 237.7;
            double celcius = temperature - 273.15;
            double c = ARG1 * celcius / (ARG2 + celcius) + System.Math.Log(relativeHumidity / 100);
            return ARG2 * c / (ARG1 - c) - Qualities.Constants.AbsoluteZeroInDegreeCelsius;
        }

        /// <summary>
        /// Inverts the three-argument HumidityRatioOfMoistAir and returns percent. With 0.00726,
        /// 101325 Pa and 20 °C, vapour pressure ≈ 1169 Pa, and divided by ≈ 2338 Pa this gives 50.
        /// </summary>
        public static double RelativeHumidity(double temperature, double humidityRatioOfMoistAir, double totalPressure)
        {
            return humidityRatioOfMoistAir * totalPressure / ((0.62197 + humidityRatioOfMoistAir) * PartialPressureOfSaturatedAir(temperature)) * 100;
        }
        /// <summary>
        /// The multiply and divide by 1000 cancel, so this is totalPressure·x/(0.622 + x).
        /// </summary>
        public static double PartialPressureOfWater(double humidityRatioOfMoistAir, double totalPressure)
        {
            return totalPressure * humidityRatioOfMoistAir * 1000
                / (0.622 + humidityRatioOfMoistAir) / 1000;
        }
        /// <summary>
        /// Per kg of dry air, sums dry-air sensible heat with x·(rh + Cpv·t) for the vapour. Both
        /// heat capacities can throw for temperatures beyond their bands.
        /// </summary>
        public static double EnthalpyOf1kgMoistAir(double temperature, double humidityRatioOfMoistAir, double totalPressure)
        {
            double Cp = SpecificHeatCapacityOfDryAir(temperature);
            double Cpv = SpecificHeatCapacityOfWaterSteam(temperature);
            double rh = 2500 * 1000;
            double Cpw = 4187;
            double Cpice = 2090;
            double h0 = -333.103;
            var result = 0.0;

            var celcius = temperature - 273.15;
            // x100 is the humidity ratio at saturation. Moisture above it is treated as condensed
            // rather than as vapour.
            var x100 = HumidityRatioOfMoistAir(PartialPressureOfSaturatedAir(temperature), totalPressure);
            // Below 0 °C the surplus is charged as ice, h0 + Cpice·t per kg. Above 0 °C it is
            // charged as liquid, Cpw·t per kg. Unsaturated air uses the vapour term alone in both
            // cases.
            if (celcius < 0)
            {
                if (humidityRatioOfMoistAir > x100)
                    result = Cp * celcius + x100 * (rh + Cpv * celcius)
                         + (humidityRatioOfMoistAir - x100) * (h0 + Cpice * celcius);
                else
                    result = Cp * celcius + humidityRatioOfMoistAir * (rh + Cpv * celcius);
            }
            else
            {
                if (humidityRatioOfMoistAir > x100)
                    result
                        = Cp * celcius + x100 * (rh + Cpv * celcius)
                        + (humidityRatioOfMoistAir - x100) * Cpw * celcius;
                else
                    result = Cp * celcius + humidityRatioOfMoistAir * (rh + Cpv * celcius);
            }
            return result;
        }

        /// <summary>
        /// Solves the unsaturated branch of EnthalpyOf1kgMoistAir for x, so the result is a
        /// humidity ratio, not a percentage. Feeding back ≈ 38540 J at 20 °C returns ≈ 0.00726.
        /// </summary>
        public static double RelativeHumidityFromEnthalpy(double enthalpy, double temperature, double totalPressure)
        {
            double Cp = SpecificHeatCapacityOfDryAir(temperature);
            double Cpv = SpecificHeatCapacityOfWaterSteam(temperature);
            double rh = 2500 * 1000;
            temperature = temperature - 273.15;
            return (enthalpy - Cp * temperature) / (rh + Cpv * temperature);
        }

        /// <summary>
        /// Throws before any mixing if a flow is a difference. The sequence is enumerated twice, so
        /// it must yield the same flows both times. With an empty sequence, count is 0,
        /// totalPressure becomes NaN and mergedFlow stays null.
        /// </summary>
        public static Flow Merge(IEnumerable<Flow> flows)
        {
            ValidationHelper.ValidateNonNullArgument(flows, nameof(flows));

            var firstFlow = true;
            Flow mergedFlow = null;

            var mergedVolumeFlow = 0.0;
            var mergedHumidityRatioOfMoistAir = 0.0;
            var mergedTemperature = 0.0;
            var totalPressure = 0.0;
            var count = 0;
            foreach (var flow in flows)
            {
                if (flow.IsDifference())
                    throw new ArgumentException("No flow can be flow difference to perform merge operation.");
                totalPressure += flow.AtmosphericPressure();
                count++;
            }

            // All flows are evaluated at this mean atmospheric pressure, not at their own.
            totalPressure /= count;

            foreach (var flow in flows)
            {
                if (firstFlow)
                {
                    firstFlow = false;
                    // The merged result is a clone of the first flow, so every property not
                    // overwritten below comes from that flow.
                    mergedFlow = flow.Clone() as Flow;
                }

                var temperature = flow.Value<double>(TemperatureProperty);
                var relativeHumidity = flow.Value<double>(RelativeHumidityProperty);
                var humidityRatioOfMoistAir = HumidityRatioOfMoistAir(relativeHumidity, totalPressure, temperature);

                // Despite its name, mergedVolumeFlow accumulates mass flow (volume times density),
                // and that sum weights temperature and humidity ratio. For example, with densities
                // of 1.2, flows of 1 and 3 m³/s at 290 and 300 K mix to (348 + 1080)/4.8 = 297.5
                // K.
                var massFlow = flow.VolumeFlow() * DensityOfMoistAir(temperature, totalPressure, relativeHumidity);
                mergedVolumeFlow += massFlow;
                mergedTemperature += temperature * massFlow;
                mergedHumidityRatioOfMoistAir += humidityRatioOfMoistAir * massFlow;
            }
            mergedTemperature = mergedTemperature / mergedVolumeFlow;
            mergedHumidityRatioOfMoistAir = mergedHumidityRatioOfMoistAir / mergedVolumeFlow;
            var mergedRelativeHumidity = RelativeHumidity(mergedTemperature, mergedHumidityRatioOfMoistAir, totalPressure);

            mergedFlow.SetTemperature(mergedTemperature);
            mergedFlow.SetRelativeHumidity(mergedRelativeHumidity);
            // Dividing the total mass by the density at the mixed state converts it back to a
            // volume flow.
            mergedFlow.SetVolumeFlow(mergedVolumeFlow / DensityOfMoistAir(mergedTemperature,
                totalPressure, mergedRelativeHumidity));

            return mergedFlow;
        }

        /// <summary>
        /// Positive when toFlow carries more enthalpy than fromFlow.
        /// </summary>
        public static double EnergyDifferenceBetweenFlows(Flow fromFlow, Flow toFlow)
           => (Helper.EnthalpyOfMoistAirFlow(toFlow) - Helper.EnthalpyOfMoistAirFlow(fromFlow));

        /// <summary>
        /// Returns the mean of the inlet and outlet refrigerant temperatures plus 1. For example,
        /// 280 and 286 give 284.
        /// </summary>
        private static double CoolingSurfaceTemperature(double refrigerantTemperatureIn, double refrigerantTemperatureOut)
        {
            return (refrigerantTemperatureIn + refrigerantTemperatureOut) / 2.0 + 1.0;
        }

        /// <summary>
        /// A NaN target keeps the moist flow's temperature. The two flows are merged, then heated,
        /// and energy receives HeatingToTemperature's out value.
        /// </summary>
        public static Flow DehumidificationByDrierAirToTemperature(Flow moistFlow, Flow dryFlow, double toTemperature, out double energy)
        {
            energy = double.NaN;
            if (double.IsNaN(toTemperature))
                toTemperature = moistFlow.Value<double>(TemperatureProperty);
            return HeatingToTemperature(Merge(new List<Flow> { moistFlow, dryFlow }), toTemperature, out energy);
        }

        /// <summary>
        /// Same flag read as the Flow overload, for any DynamicProperties.
        /// </summary>
        public static bool IsDifference(this DynamicProperties material) => material.Value<bool>(Math.Helper.IsDifferenceProperty);

        /// <summary>
        /// Static pressure defaults to NaN and has getter, setter and Fast setter like the other
        /// quantities.
        /// </summary>
        public static double StaticPressure(this IHaveDynamicProperties item) => item.Value<double>(StaticPressureProperty);
        public static bool SetStaticPressure(this IHaveDynamicProperties item, double value)
            => item.SetValue(StaticPressureProperty, value);
        public static void SetStaticPressureFast(this DynamicProperties item, double value)
            => item.SetValueFast(StaticPressureProperty, value);

        /// <summary>
        /// Temperature is stored in kelvin, which is the unit every formula above expects.
        /// </summary>
        public static double Temperature(this IHaveDynamicProperties item) => item.Value<double>(TemperatureProperty);
        public static bool SetTemperature(this IHaveDynamicProperties item, double value)
            => item.SetValue(TemperatureProperty, value);
        public static void SetTemperatureFast(this DynamicProperties item, double value)
            => item.SetValueFast(TemperatureProperty, value);

        /// <summary>
        /// Relative humidity is stored with the RelativeHumidity unit. Merge writes it back in
        /// percent as returned by RelativeHumidity(temperature, ratio, pressure).
        /// </summary>
        public static double RelativeHumidity(this IHaveDynamicProperties item) => item.Value<double>(RelativeHumidityProperty);
        public static bool SetRelativeHumidity(this IHaveDynamicProperties item, double value)
            => item.SetValue(RelativeHumidityProperty, value);
        public static void SetRelativeHumidityFast(this DynamicProperties item, double value)
            => item.SetValueFast(RelativeHumidityProperty, value);

        /// <summary>
        /// Merge reads this value for every flow, so an unset value falls back to the
        /// standard-atmosphere default.
        /// </summary>
        public static double AtmosphericPressure(this IHaveDynamicProperties item) => item.Value<double>(AtmosphericPressureProperty);
        public static bool SetAtmosphericPressure(this IHaveDynamicProperties item, double value)
            => item.SetValue(AtmosphericPressureProperty, value);
        public static void SetAtmosphericPressureFast(this DynamicProperties item, double value)
            => item.SetValueFast(AtmosphericPressureProperty, value);
    }
}
