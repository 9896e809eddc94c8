/*
 * Represents a humidity-temperature diagram stored as a graph of spline sets. The x axis is vapour
 * content in g/kg, the y axis is temperature in °C, relative-humidity curves sit under the default
 * key and enthalpy curves under "EnthalpySplines". The humidity methods take temperatures in
 * kelvin and convert them to the y-axis quality. They find the point on the curve of the given
 * relative humidity, move it to the end temperature and read back the relative humidity, clamped
 * to [0, 100]. AtmosphericPressure tells which pressure the diagram applies to, and Provider
 * chooses diagrams by it.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Physics.Flows.Characteristics.HxDiagram
{
    public class GraphHxDiagram : GraphCharacteristic, IHxDiagram
    {
        /// <summary>
        /// Axes are keyed by the context of their quality: °C for temperature and g/kg for vapour
        /// content.
        /// </summary>
        public static readonly object TemperatureAxisKey = SI.Derived.Celsius.Context;
        public static readonly object WeightOfVaporAxisKey = Common.Qualities.Helper.Divide(SI.Base.Gram, SI.Base.Kilogram).Context;
        public static readonly object RelativeHumiditySplinesKey = DefaultContext<String>.Instance;
        public static readonly object EnthalpySplinesKey = "EnthalpySplines";
        public static readonly IProperty AtmosphericPressureProperty = Common.PropertyDefinitions.Helper.PropertyOf<GraphHxDiagram>("AtmosphericPressure", true, false, new ResourceValue<String>("AtmosphericPressure_Name"));

        private double _atmosphericPressure;

        static GraphHxDiagram()
        {
            // Pressure is stored in pascals and shown in kilopascals.
            Metadata.Quality[AtmosphericPressureProperty.Metadata] = SI.Derived.Pascal;
            Metadata.DisplayQuality[AtmosphericPressureProperty.Metadata] = Common.Qualities.Helper.Multiply(SI.Derived.Pascal, SI.Prefixes.Kilo);
        }

        /// <summary>
        /// Used only by Activator, which fills the fields afterwards.
        /// </summary>
        private GraphHxDiagram()
        { }

        public GraphHxDiagram(IQuality<Double> xAxisQuality, IQuality<Double> yAxisQuality, double atmosphericPressure)
            : base(xAxisQuality, yAxisQuality)
        {
            _atmosphericPressure = atmosphericPressure;
        }

        /// <summary>
        /// Builds a diagram with g/kg on x, °C on y and standard atmospheric pressure.
        /// </summary>
        public static new GraphHxDiagram CreateInitialized()
        {
            return new GraphHxDiagram(Common.Qualities.Helper.Divide(SI.Base.Gram, SI.Base.Kilogram), SI.Derived.Celsius, Qualities.Constants.StandardAtmosphere);
        }

        public double AtmosphericPressure
        {
            get => _atmosphericPressure;
            set => SetValue(nameof(AtmosphericPressure), value != _atmosphericPressure, value, ref _atmosphericPressure, true);
        }

        private SplineSetInterpolation _relativeHumiditySplines;
        /// <summary>
        /// The curve set is looked up lazily and cached. A failed lookup leaves the cache null, so
        /// the next call looks again.
        /// </summary>
        public override SplineSetInterpolation SplineSetInterpolation => _relativeHumiditySplines ?? (Graph.SplineSets.TryGetValue(RelativeHumiditySplinesKey, out _relativeHumiditySplines) ? _relativeHumiditySplines : null);

        public override string Name => ResourceValue<String>.GetValue("HxDiagram");

        public override string Description => null;

        public override String YAxisName => ResourceValue<string>.GetValue("Temperature_Name");

        public override String XAxisName => ResourceValue<string>.GetValue("HxDiagramVaporAxisName");

        public override IEnumerable<IProperty> AvailableProperties => Common.Collections.Helper.Concat(base.AvailableProperties, AtmosphericPressureProperty);

        #region IHxDiagram

        /// <summary>
        /// Heating keeps the vapour content constant. The x value is found on the curve for the
        /// given humidity at the start temperature, then the humidity is read at that x and the end
        /// temperature. The gradient needs no conversion because a temperature difference has the
        /// same size in K and °C. With no curves the result is NaN.
        /// </summary>
        public double ComputeHumidityHeating(Double temperature, Double temperatureGradient, Double humidity)
        {
            if (SplineSetInterpolation.Items.Count == 0)
            {
                return Double.NaN;
            }

            temperature = Common.Qualities.Helper.Convert(temperature, SI.Base.Kelvin, YAxisQuality);
            var xValue = SplineSetInterpolation.Evaluate(humidity).Spline.Invert().Evaluate(YAxis.GetValue(temperature));

            try
            {
                humidity = SplineSetInterpolation.Evaluate(new Vector2(xValue, YAxis.GetValue(temperature + temperatureGradient))).Value;
                humidity = System.Math.Max(humidity, 0);
                humidity = System.Math.Min(humidity, 100);
            }
            catch (ArgumentOutOfRangeException)
            {
                if (temperatureGradient > 0)
                    humidity = 0;
                else
                    humidity = 100;
            }

            return humidity;
        }

        /// <summary>
        /// Wet cooling moves the point along a straight line toward the saturation point at the
        /// casing temperature. The end x value is x100 + (xStart − x100) × HDelta, where HDelta is
        /// (end − casing) / (start − casing). Example: start 30, casing 10, end 20 give HDelta 0.5,
        /// so the end x value lies halfway between the start and saturation x values.
        /// </summary>
        public double ComputeHumidityWetCooling(Double temperature, Double temperatureGradient, Double humidity, Double temperatureOfCasing)
        {
            if (SplineSetInterpolation.Items.Count == 0)
            {
                return Double.NaN;
            }

            temperature = Common.Qualities.Helper.Convert(temperature, SI.Base.Kelvin, YAxisQuality);
            temperatureOfCasing = Common.Qualities.Helper.Convert(temperatureOfCasing, SI.Base.Kelvin, YAxisQuality);
            Double endTemp = temperature + temperatureGradient;

            SplineInterpolation spline = SplineSetInterpolation.Evaluate(humidity).Spline;
            SplineInterpolation spline100 = SplineSetInterpolation.Evaluate(100).Spline;

            double xStart = spline.Invert().Evaluate(YAxis.GetValue(temperature));
            double x100 = spline100.Invert().Evaluate(YAxis.GetValue(temperatureOfCasing));

            Double HDelta = (endTemp - temperatureOfCasing) / (temperature - temperatureOfCasing);

            Double yStart = spline.Evaluate(xStart);
            Double x300 = spline100.Invert().Evaluate(x100);

            Double y = x100 + (xStart - x100) * HDelta;

            try
            {
                humidity = SplineSetInterpolation.Evaluate(new Vector2(y, YAxis.GetValue(endTemp))).Value;
                humidity = System.Math.Max(humidity, 0);
                humidity = System.Math.Min(humidity, 100);
            }
            catch (ArgumentOutOfRangeException)
            {
                if (temperatureGradient > 0)
                    humidity = 0;
                else
                    humidity = 100;
            }

            return humidity;
        }

        /// <summary>
        /// Dry cooling returns the relative humidity unchanged.
        /// </summary>
        public double ComputeHumidityDryCooling(Double temperature, Double temperatureGradient, Double relativeHumidity)
        {
            return relativeHumidity;
        }

        /// <summary>
        /// Locates x on the relative-humidity curve at the given temperature, then evaluates the
        /// enthalpy set at that point. It returns NaN when no enthalpy set exists.
        /// </summary>
        public double ComputeEnthalpy(Double temperature, Double relativeHumidity)
        {
            if (Graph.SplineSets.TryGetValue(EnthalpySplinesKey, out SplineSetInterpolation splineSet) && splineSet != null)
            {
                temperature = Common.Qualities.Helper.Convert(temperature, SI.Base.Kelvin, YAxisQuality);

                double tempValue = YAxis.GetValue(temperature);
                var xValue = SplineSetInterpolation.Evaluate(relativeHumidity).Spline.Invert().Evaluate(tempValue);
                return splineSet.Evaluate(new Vector2(xValue, tempValue)).Value;
            }

            return Double.NaN;
        }
        #endregion

        /// <summary>
        /// The key "AtmosphericPressure" must match Activator.FillProperties.
        /// </summary>
        public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.AddValueType(_atmosphericPressure, nameof(AtmosphericPressure));
		}

		public class Activator : GraphCharacteristic.Activator
		{
			public override Object CreateObject(IDeserializationData data)
			{
				return new GraphHxDiagram();
			}

			public override void FillProperties(IDeserializationData data, Object item)
			{
				base.FillProperties(data, item);
				(item as GraphHxDiagram)._atmosphericPressure = (double)data.GetPropertyValue(nameof(AtmosphericPressure));
			}
		}

		#region Graph Handling
		/// <summary>
		/// The page spans the unit square. Each axis maps 0..max linearly onto 0..1, and the axis
		/// ranges run from min to max, with the temperature minimum defaulting to −15. Both curve
		/// sets start empty.
		/// </summary>
		public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = -15)
        {
            PlacedSplineSetsWithAxes page = new PlacedSplineSetsWithAxes
            {
                XRange = new Common.Containments.Interval<double>(0, true, 1, true),
                YRange = new Common.Containments.Interval<double>(0, true, 1, true),
            };

            page.XAxes[WeightOfVaporAxisKey] = new Axis(new LinearSplineInterpolation(new Vector2[] { Vector2.Zero, new Vector2(maxXValue, 1) }),
                new Common.Containments.Interval<double>(minXValue, true, maxXValue, true));
            page.YAxes[TemperatureAxisKey] = new Axis(new LinearSplineInterpolation(new Vector2[] { Vector2.Zero, new Vector2(maxYValue, 1) }),
                new Common.Containments.Interval<double>(minYValue, true, maxYValue, true));
            page.SplineSets[RelativeHumiditySplinesKey] = new SplineSetInterpolation();
            page.SplineSets[EnthalpySplinesKey] = new SplineSetInterpolation();
            return new SplineSetsWithAxesPage(page);
        }

        protected override Common.Containments.IContainment<double> CreateValidStatesContainment()
        {
            return new Common.Containments.Interval<double>(0);
        }

        /// <summary>
        /// Returns null until a graph is attached; the x-axis lookup below behaves the same way.
        /// </summary>
        protected override Axis GetYAxisFromPage()
        {
            if (Graph != null)
                return Graph.YAxes[TemperatureAxisKey];
            else
                return null;
        }

        protected override Axis GetXAxisFromPage()
        {
            if (Graph != null)
                return Graph.XAxes[WeightOfVaporAxisKey];
            else
                return null;
        }
        #endregion
	}
}
