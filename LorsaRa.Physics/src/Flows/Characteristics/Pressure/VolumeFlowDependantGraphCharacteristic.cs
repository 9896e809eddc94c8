/*
 * Pressure characteristic drawn as a graph of spline sets, mapping volume flow to pressure
 * gradient for a given state. The spline set is looked up lazily in the graph under a fixed key.
 * Evaluation converts the volume flow from cubic metres per second into the X axis quality, runs
 * it through the X axis, the spline and the inverse Y axis, converts the value to a pascal
 * difference, and then applies the inversion and activity rules. CreatePage builds the empty graph
 * layout with the axis keys that evaluation and GetYAxisFromPage read back. IsInverted is
 * serialized as an attribute and restored in the Activator.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Linq;
using System.Text;
using LorsaRa.Common.XML;
using LorsaRa.Math.Functions;
using SI = LorsaRa.Common.Qualities.SI;

namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
	public class VolumeFlowDependantGraphCharacteristic : GraphCharacteristic, IVolumeFlowDependantCharacteristic
	{
		/// <summary>
		/// Used only by the Activator, which fills the base properties afterwards.
		/// </summary>
		private VolumeFlowDependantGraphCharacteristic() { }

		public VolumeFlowDependantGraphCharacteristic(IQuality<double> xAxisQuality,
																									IQuality<double> yAxisQuality)
			: base(xAxisQuality, yAxisQuality)
		{ }

		public static VolumeFlowDependantGraphCharacteristic CreateInitialized()
		{
			return new VolumeFlowDependantGraphCharacteristic(Units.CubicMeterPerHour,
																												SI.Derived.PascalDifference);
		}

		/// <summary>
		/// Key under which the spline set lives in the graph; CreatePage writes it and the
		/// VolumeFlowToPressureGradients getter reads it.
		/// </summary>
		public static readonly object VolumeFlowToPressureGradientsKey = DefaultContext<string>.Instance;

		public override string Name
			=> ResourceValue<string>.GetValue("Pressure_Characteristic");

		public override string Description 
			=> ResourceValue<string>.GetValue("Pressure_Characteristic");

		public override SplineSetInterpolation SplineSetInterpolation 
			=> VolumeFlowToPressureGradients;

		private SplineSetInterpolation _volumeFlowToPressureGradients = null;

		public SplineSetInterpolation VolumeFlowToPressureGradients
		{
			get
			{
				// The lookup is retried on each access while the cached value is null, e.g. before
				// a graph is assigned.
				if (_volumeFlowToPressureGradients == null)
					if(Graph != null)
						Graph.SplineSets.TryGetValue(VolumeFlowToPressureGradientsKey, out _volumeFlowToPressureGradients);
				return _volumeFlowToPressureGradients;
			}
		}

		public bool IsActive
		{
			get
			{
				// Active means at least one spline item exists and the upper end of the Y axis
				// range is above zero.
				if (VolumeFlowToPressureGradients == null || VolumeFlowToPressureGradients.Items.Count == 0)
					return false;
				if(YAxis.Range.ToValue <= 0.0)
					return false;
				return true;
			}
		}

		private bool _isInverted;
		public bool IsInverted
		{
			get => _isInverted;
			// The second argument tells SetValue whether the value actually changed.
			set => SetValue(nameof(IsInverted), _isInverted != value, value, ref _isInverted, true);
		}

		public override string YAxisName => ResourceValue<string>.GetValue("Pressure_Name");

		public IContainment<double> Domain
		{
			get
			{
				if (XAxis == null)
					return null;
				// Axis positions 0 and 1 are the ends of the drawn axis; they are mapped back to
				// values and converted to cubic metres per second to form a closed interval.
				var start = XAxis.GetInverseValue(0.0).Convert<double>(XAxisQuality, SI.Derived.CubicMeterPerSecond);
				var stop = XAxis.GetInverseValue(1.0).Convert<double>(XAxisQuality, SI.Derived.CubicMeterPerSecond);
				return new Interval<double>(start, true, stop, true);
			}
		}

		public double FlowToPressureGradient(double state, Flow flow)
		{
			return VolumeFlowToPressureGradient(state, flow.VolumeFlow());
		}

		public double VolumeFlowToPressureGradient(double state, double volumeFlow)
		{
			// State 0 or an empty or absent spline set means no pressure change.
			if (state == 0.0 || VolumeFlowToPressureGradients == null || VolumeFlowToPressureGradients.Items.IsNullOrEmpty())
				return 0.0;
			// The spline set is interpolated at the state to pick the curve for that state.
			var spline = VolumeFlowToPressureGradients.Evaluate(state).Spline;
			if(XAxisQuality != SI.Derived.CubicMeterPerSecond)
				volumeFlow = volumeFlow.Convert<double>(SI.Derived.CubicMeterPerSecond, XAxisQuality);
			// The X axis maps the value to the normalized coordinate the spline uses; the inverse
			// Y axis maps the spline result back to a value.
			volumeFlow = XAxis.GetValue(volumeFlow);
			var result = spline.Evaluate(volumeFlow);
			result = YAxis.GetInverseValue(result);
			if (YAxisQuality != SI.Derived.PascalDifference)
				result = result.Convert<double>(YAxisQuality, SI.Derived.PascalDifference);
			// Inversion is checked first, so an inverted curve is negated even when the
			// characteristic is not active.
			if (IsInverted)
				return -1.0 * result;
			if (IsActive)
				return result;
			// A passive characteristic can only produce a drop: 50 becomes 0.0, while -30 stays
			// -30.
			return System.Math.Min(result, 0.0);
		}

		public override SplineSetsWithAxesPage CreatePage(double maxXValue, 
																											double maxYValue, 
																											double minXValue = 0, 
																											double minYValue = 0)
		{
			var placedGraph = new PlacedSplineSetsWithAxes()
			{
				XRange = new Interval<double>(0.0, true, 1.0, true),
				YRange = new Interval<double>(0.0, true, 1.0, true),
			};

			// Each axis maps linearly from 0..max onto 0..1, e.g. with maxXValue 1000 a flow of
			// 500 sits at 0.5, and its range runs from the given minimum to the maximum.
			placedGraph.XAxes[Characteristics.Helper.VolumeFlowAxisKey] = new Axis(
					new LinearSplineInterpolation(Vector2.Zero, new Vector2(maxXValue, 1.0)),
					new Interval<double>(minXValue, true, maxXValue, true));

			placedGraph.YAxes[Characteristics.Helper.PressureGradientAxisKey] = new Axis(
					new LinearSplineInterpolation(Vector2.Zero, new Vector2(maxYValue, 1.0)),
					new Interval<double>(minYValue, true, maxYValue, true));

			// Starts with an empty spline set under the key evaluation looks for.
			placedGraph.SplineSets[VolumeFlowToPressureGradientsKey] = new SplineSetInterpolation(new SplineSetItem[0]);

			var page = new SplineSetsWithAxesPage(placedGraph);
			page.XRange = new Interval<double>(0.0, true, 1.0, true);
			page.YRange = new Interval<double>(0.0, true, 1.0, true);
			return page;
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(_isInverted, nameof(IsInverted), SerializationType.Attribute);
		}

		protected override object DoClone(object context)
		{
			var result = base.DoClone(context) as VolumeFlowDependantGraphCharacteristic;
			// On a deep clone the cached spline set is cleared so the clone looks it up again in
			// its own graph.
			if (Common.Helper.DoDeepClone(context))
				result._volumeFlowToPressureGradients = null;
			return result;
		}

		protected override Axis GetYAxisFromPage()
		{
			// Same key CreatePage uses for the Y axis.
			return Graph.YAxes[Characteristics.Helper.PressureGradientAxisKey];
		}

		public class Activator : GraphCharacteristic.Activator
		{
			public override object CreateObject(IDeserializationData data)
				=> new VolumeFlowDependantGraphCharacteristic();

			public override void FillProperties(IDeserializationData data, object item)
			{
				// The base fills the graph properties first; IsInverted defaults to false when
				// absent.
				base.FillProperties(data, item);
				(item as VolumeFlowDependantGraphCharacteristic)._isInverted = data.GetPropertyValue(nameof(IsInverted), false);
			}
		}
	}
}
