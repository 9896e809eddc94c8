/*
 * Models a heat-recovery characteristic, where a graph maps volume flow to effectivity in percent.
 * Compute uses that effectivity to move the inlet flow's temperature toward the exhaust flow's
 * temperature. Compute calls GetDifference, which skips state 0 and otherwise goes through
 * VolumeFlowToTemperatureGradient and GetEffectivity. GetEffectivity evaluates the function from
 * VolumeFlowToEffectivity at the inlet's volume flow and clamps the result to 0..100. The
 * temperature change goes to the inlet output, the outlet output keeps the exhaust input's
 * temperature, and the inlet output's humidity is updated for heating, wet cooling or dry cooling.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public class GraphCharacteristic : Characteristics.GraphCharacteristic, ICharacteristic, IEffectivityCharacteristic
    {
        public class Activator : Characteristics.GraphCharacteristic.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GraphCharacteristic();
            }
        }

        /// <summary>
        /// Cached spline set from Graph under VolumeFlowToEffectivitiesKey; it stays null, and is
        /// looked up again, while the key is missing.
        /// </summary>
        private SplineSetInterpolation _volumeFlowToEffectivities;

        public static readonly object VolumeFlowToEffectivitiesKey = DefaultContext<string>.Instance;

        private GraphCharacteristic()
        {
        }

        public GraphCharacteristic(LorsaRa.Common.Qualities.IQuality<double> xAxisQuality,
            LorsaRa.Common.Qualities.IQuality<double> yAxisQuality)
            : base(xAxisQuality, yAxisQuality)
        {
        }

        /// <summary>
        /// Factory with cubic metres per hour on X and effectivity on Y; VolumeFlowToEffectivity
        /// converts from cubic metres per second into whatever quality X holds.
        /// </summary>
        public static GraphCharacteristic CreateInitialized()
        {
            return new GraphCharacteristic(LorsaRa.Common.Qualities.Units.CubicMeterPerHour,
                LorsaRa.Common.Qualities.SI.Derived.Effectivity);
        }

        public override string Name
        {
            get { return ResourceValue<string>.GetValue("Recuperation_efficiency"); }
        }

        public override string Description
        {
            get { return null; }
        }

        public override string YAxisName
        {
            get { return ResourceValue<string>.GetValue("Efficiency_Name"); }
        }

        public LorsaRa.Math.Functions.Interpolations.SplineSetInterpolation VolumeFlowToEffectivities
        {
            get
            {
                if (_volumeFlowToEffectivities == null)
                {
                    Graph.SplineSets.TryGetValue(VolumeFlowToEffectivitiesKey, out _volumeFlowToEffectivities);
                }
                return _volumeFlowToEffectivities;
            }
        }

        public override LorsaRa.Math.Functions.Interpolations.SplineSetInterpolation SplineSetInterpolation
        {
            get { return VolumeFlowToEffectivities; }
        }

        public LorsaRa.Math.Functions.IFunction1<double, double> VolumeFlowToEffectivity(double state,
            Flow inletInput, Flow exhaustInput)
        {
            // ValidateState runs before the zero check, so a state of 0 is validated too.
            ValidateState(state);

            if (state == 0
                || VolumeFlowToEffectivities == null)
            {
                // With state 0 or no spline set, ZeroStateFunction is returned in place of the
                // graph.
                return Helper.ZeroStateFunction;
            }

            // A factor of 1, so the converted Y values pass through unchanged.
            double effectivityCorrection = 1;

            // The lambdas convert the input from cubic metres per second into the X axis quality
            // and back, and convert the Y axis values into effectivity before the factor is
            // applied.
            return SplineSetsWithAxes.Function(XAxis, YAxis,
                VolumeFlowToEffectivities,
                state,
                v => LorsaRa.Common.Qualities.Helper.Convert(v, LorsaRa.Common.Qualities.SI.Derived.CubicMeterPerSecond, XAxisQuality),
                v => LorsaRa.Common.Qualities.Helper.Convert(v, XAxisQuality, LorsaRa.Common.Qualities.SI.Derived.CubicMeterPerSecond),
                v => LorsaRa.Common.Qualities.Helper.Convert(v, YAxisQuality, LorsaRa.Common.Qualities.SI.Derived.Effectivity) * effectivityCorrection);
        }

        public override LorsaRa.Math.Functions.Interpolations.SplineSetsWithAxesPage CreatePage(double maxXValue,
            double maxYValue, double minXValue = 0, double minYValue = 0)
        {
            // Each axis is built through (min,0) and (max,1), which maps its interval onto the
            // 0..1 range of graph and page; with minXValue 100 and maxXValue 500, a volume flow of
            // 300 sits at 0.5.
            var graph = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(0, true, 1, true),
                YRange = new Interval<double>(0, true, 1, true),
            };

            graph.XAxes[Helper.VolumeFlowAxisKey] = new Axis(
                new LinearSplineInterpolation(new Vector2(minXValue, 0), new Vector2(maxXValue, 1)),
                new Interval<double>(minXValue, true, maxXValue, true));

            graph.YAxes[Helper.EfficiencyAxisKey] = new Axis(
                new LinearSplineInterpolation(new Vector2(minYValue, 0), new Vector2(maxYValue, 1)),
                new Interval<double>(minYValue, true, maxYValue, true));

            // Empty spline set under the key that VolumeFlowToEffectivities looks up.
            graph.SplineSets[VolumeFlowToEffectivitiesKey] = new SplineSetInterpolation();

            var page = new SplineSetsWithAxesPage(graph);
            page.XRange = new Interval<double>(0, true, 1, true);
            page.YRange = new Interval<double>(0, true, 1, true);
            return page;
        }

        /// <summary>
        /// Processor passes its own flow as inletInputFlow and the sibling connection's flows as
        /// the outlet pair. outletOutputFlow is passed by ref so that a missing one can be created
        /// here and handed back.
        /// </summary>
        public bool Compute(Flow inletInputFlow, Flow outletInputFlow, Flow inletOutputFlow, ref Flow outletOutputFlow,
            double state, List<PropertyValue> ownerValues)
        {
            double efficiency1;
            // difference1 is effectivity/100 times (outlet input temperature minus inlet input
            // temperature); an inlet of 280, an outlet of 295 and effectivity 60 give 9.
            double difference1 = GetDifference(inletInputFlow, outletInputFlow, state, out efficiency1);

            if (outletOutputFlow == null)
            {
                // A null outlet output is replaced from the outlet input via CloneOrDefault and
                // returned through ref.
                outletOutputFlow = outletInputFlow.CloneOrDefault();
            }

            double oldInletTemperature = Flows.Helper.Temperature(inletInputFlow);
            double newInletTemperature = oldInletTemperature;
            double oldOutletTemperature = Flows.Helper.Temperature(outletInputFlow);
            double newOutletTemperature = oldOutletTemperature;
            // With no difference (state 0, zero effectivity or equal temperatures), no temperature
            // or humidity is written and Compute returns true.
            if (difference1 != 0)
            {
                // In the example, the inlet output becomes 289, while the outlet output gets the
                // outlet input's unchanged temperature.
                newInletTemperature += difference1;

                Flows.Helper.SetTemperature(inletOutputFlow, newInletTemperature);
                Flows.Helper.SetTemperature(outletOutputFlow, newOutletTemperature);

                // A positive difference means heating. Otherwise the cooling branch depends on
                // whether the outlet input is below 273.15, in which case the wet update also
                // receives 273.15.
                if (difference1 > 0)
                {
                    Helper.UpdateHumidityHeating(inletOutputFlow.DP, oldInletTemperature, newInletTemperature);
                }
                else if (Flows.Helper.Temperature(outletInputFlow) < 273.15)
                {
                    Helper.UpdateHumidityWetCooling(inletOutputFlow.DP, oldInletTemperature, newInletTemperature, 273.15);
                }
                else
                {
                    Helper.UpdateHumidityDryCooling(inletOutputFlow.DP, oldInletTemperature, newInletTemperature);
                }

                // A NaN from the effectivity or an input temperature passes through the clamps and
                // the arithmetic, and it is the only case reported as failure.
                return !double.IsNaN(newInletTemperature);
            }

            return true;
        }

        protected override Axis GetYAxisFromPage()
        {
            return Graph.YAxes[Helper.EfficiencyAxisKey];
        }

        private double Effectivity1(Flow inletInput, Flow exhaustInput)
        {
            if (inletInput.IsNull() || exhaustInput.IsNull())
                return double.NaN;

            var temperature1 = inletInput.Value<double>(Physics.Flows.Helper.TemperatureProperty);

            double inlet2Humidity = exhaustInput.Value<double>(Physics.Flows.Helper.RelativeHumidityProperty);

            double inlet2Temperature = exhaustInput.Value<double>(Physics.Flows.Helper.TemperatureProperty);
            double pressure = Qualities.Constants.StandardAtmosphere + Physics.Flows.Helper.StaticPressure(exhaustInput);
            var humidityRatio2 = Physics.Flows.Helper.HumidityRatioOfMoistAir(inlet2Humidity, pressure, inlet2Temperature);
            return EffectivityOneCorrection.Instance.CalculateEffectivityOneCorrection(humidityRatio2, temperature1, inlet2Temperature);
        }

        private double Effectivity2(Flow inletInput, Flow exhaustInput)
        {
            if (inletInput.IsNull() || exhaustInput.IsNull())
                return double.NaN;

            double volumeFlow1 = Flows.Helper.VolumeFlow(exhaustInput);
            double measuredVolumeFlow = Flows.Helper.VolumeFlow(inletInput);
            if (volumeFlow1 > 0d && measuredVolumeFlow > 0d)
            {
                double flowVelocityRatio = volumeFlow1 / measuredVolumeFlow;
                return EffectivityTwoCorrection.Instance.CalculateEffectivityTwoCorrection(flowVelocityRatio);
            }

            return double.NaN;
        }

        private double GetDifference(Flow flow, Flow otherFlow, double state, out double efficiency)
        {
            // State 0 returns before the effectivity function is built, giving zero efficiency and
            // zero difference.
            if (state == 0)
            {
                efficiency = 0;
                return 0;
            }

            return VolumeFlowToTemperatureGradient(state, flow, otherFlow, out efficiency);
        }

        private double VolumeFlowToTemperatureGradient(double state, Flow inletInput, Flow exhaustInput, out double efficiency)
        {
            double oldTemperature = Flows.Helper.Temperature(inletInput);
            // The gradient is positive when the exhaust is warmer than the inlet, so the inlet is
            // heated, and negative for cooling.
            double temperatureGradient = Flows.Helper.Temperature(exhaustInput) - oldTemperature;

            efficiency = GetEffectivity(state, inletInput, exhaustInput);

            return efficiency / 100 * temperatureGradient;
        }

        private double GetEffectivity(double state, Flow inletInput, Flow exhaustInput)
        {
            // Evaluated at the inlet input's volume flow. NaN passes both clamps unchanged, so 110
            // becomes 100, -3 becomes 0 and NaN stays NaN.
            double value = VolumeFlowToEffectivity(state, inletInput, exhaustInput).Evaluate(Flows.Helper.VolumeFlow(inletInput));

            if (value > 100) value = 100;
            if (value < 0) value = 0;

            return value;
        }
    }
}
