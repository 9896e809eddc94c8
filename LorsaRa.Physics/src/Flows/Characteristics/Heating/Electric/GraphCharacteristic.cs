/*
 * Describes an electric heater by a graph that maps volume flow, in cubic meters per hour, to a
 * temperature rise as a kelvin difference. The curves sit in the page's spline sets under one
 * fixed key. The property that reads them caches the set. CreatePage builds an empty page with
 * scaled axes, and VolumeFlowToTemperatureGradient turns the curves for a state into a function of
 * volume flow in cubic meters per second.
 */
using System;
using System.Text;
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
using LorsaRa.Physics.Qualities;

namespace LorsaRa.Physics.Flows.Characteristics.Heating.Electric
{
    public partial class GraphCharacteristic : Flows.Characteristics.GraphCharacteristic, ICharacteristic
    {
        public GraphCharacteristic() : base(Common.Qualities.Units.CubicMeterPerHour, SI.Derived.KelvinDifference)
        {
        }

		/// <summary>
		/// Key of the single spline set holding the volume flow to gradient curves, used both when
		/// the page is built and when it is read.
		/// </summary>
		public readonly static object VolumeFlowToTemeratureGradientsKey = DefaultContext<string>.Instance;

		/// <summary>
		/// Deserialization uses this to create an empty characteristic before its data is loaded.
		/// </summary>
		public class Activator : Flows.Characteristics.GraphCharacteristic.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new GraphCharacteristic();
			}
		}

		public override SplineSetInterpolation SplineSetInterpolation
		{
			get { return VolumeFlowToTemperatureGradients; }
		}

		public override string Name
        {
            get { return ResourceValue<string>.GetValue("EletricHeatingCharacteristic"); }
        }

        public override string Description
        {
            get { return null; }
        }

		private SplineSetInterpolation _volumeFlowToTemperatureGradients;
		public SplineSetInterpolation VolumeFlowToTemperatureGradients
		{
			get
			{
				// Looked up once per instance. If the key is missing, the field stays null and the
				// lookup repeats on the next access.
				if (_volumeFlowToTemperatureGradients == null)
					Graph.SplineSets.TryGetValue(VolumeFlowToTemeratureGradientsKey, out _volumeFlowToTemperatureGradients);
				return _volumeFlowToTemperatureGradients;
			}
		}

		public override string YAxisName
        {
            get { return ResourceValue<string>.GetValue("Temperature_Name"); }
        }

        public IFunction1<double, double> VolumeFlowToTemperatureGradient(double state, Flow input)
        {
            ValidateState(state);

            // A zero state, or missing or empty curves, yields Helper.ZeroStateFunction instead of
            // evaluating the graph.
            if (state == 0 || VolumeFlowToTemperatureGradients == null || VolumeFlowToTemperatureGradients.Items.IsNullOrEmpty())
                return Helper.ZeroStateFunction;

            return SplineSetsWithAxes.Function(
                XAxis,
                YAxis,
                VolumeFlowToTemperatureGradients,
                state,
                (v) => Common.Qualities.Helper.Convert(v, SI.Derived.CubicMeterPerSecond, XAxisQuality),
                (v) => Common.Qualities.Helper.Convert(v, XAxisQuality, SI.Derived.CubicMeterPerSecond),
                (v) => Common.Qualities.Helper.Convert(v, YAxisQuality, SI.Derived.KelvinDifference));
        }

		public override SplineSetsWithAxesPage CreatePage(double maxXValue, double maxYValue, double minXValue = 0, double minYValue = 0)
		{
			// Both axes are placed over a normalized 0 to 1 range.
			var splineSetsWithAxes = new PlacedSplineSetsWithAxes
			{
				XRange = new Interval<double>(0, true, 1.0, true, false),
				YRange = new Interval<double>(0, true, 1.0, true, false)
            };
            // A linear spline through (0,0) and (maxXValue,1), so with maxXValue 5000 a flow of
            // 2500 sits at 0.5. The interval runs from minXValue to maxXValue, and the Y axis is
            // built the same way.
            splineSetsWithAxes.XAxes[Helper.VolumeFlowAxisKey] = new Axis(
                new LinearSplineInterpolation(Vector2.Zero, new Vector2(maxXValue, 1.0)),
                new Interval<double>(minXValue, true, maxXValue, true, false));

            splineSetsWithAxes.YAxes[Helper.TemperatureGradientAxisKey] = new Axis(
                new LinearSplineInterpolation(Vector2.Zero, new Vector2(maxYValue, 1.0)),
                new Interval<double>(minYValue, true, maxYValue, true, false));

			// Starts with no curves; they are added later under the same key that
			// VolumeFlowToTemperatureGradients reads.
			splineSetsWithAxes.SplineSets[VolumeFlowToTemeratureGradientsKey] = new SplineSetInterpolation();

			return new SplineSetsWithAxesPage(splineSetsWithAxes);
		}

		protected override Axis GetYAxisFromPage()
		{
			return Graph == null ? null : Graph.YAxes[Helper.TemperatureGradientAxisKey];
		}

		protected override object DoClone(object context)
		{
			GraphCharacteristic clone = base.DoClone(context) as GraphCharacteristic;

			// Clearing the cache makes the clone look up the spline set in its own graph instead
			// of sharing the source's.
			clone._volumeFlowToTemperatureGradients = null;

			return clone;
		}
    }
}
