/*
 * Supplies a pressure characteristic read from a graph, where a spline set stored under
 * FlowSpeedToPressureGradientsKey maps flow speed to a pressure value. CreatePage builds that
 * graph with a speed axis, a pressure axis and an empty spline set under the key. The gradient
 * methods fetch that set lazily from Graph and convert between SI units and the axis qualities.
 * They evaluate it at the flow's speed and return a pressure change that is never positive.
 * Cloning clears the cached set so the clone looks it up again.
 */
using System;
using System.Xml.Serialization;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
    public class FlowSpeedDependantGraphCharacteristic : GraphCharacteristic, IFlowSpeedDependantCharacteristic
    {
        /// <summary>
        /// Cache of the spline set found in Graph under FlowSpeedToPressureGradientsKey;
        /// FlowSpeedToPressureGradients fills it on the first successful lookup.
        /// </summary>
        private SplineSetInterpolation _flowSpeedToPressureGradients;

        public static readonly object FlowSpeedToPressureGradientsKey = DefaultContext<string>.Instance;

        new public class Activator : GraphCharacteristic.Activator
        {
            /// <summary>
            /// Builds the instance through the private parameterless constructor; the
            /// deserialization data is not read here.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new FlowSpeedDependantGraphCharacteristic();
            }
        }

        private FlowSpeedDependantGraphCharacteristic()
        {
        }

        public FlowSpeedDependantGraphCharacteristic(LorsaRa.Common.Qualities.IQuality<double> xAxisQuality,
            LorsaRa.Common.Qualities.IQuality<double> yAxisQuality)
            : base(xAxisQuality, yAxisQuality)
        {
        }

        /// <summary>
        /// Factory with metres per second on X and a pascal difference on Y, the same SI qualities
        /// that FlowSpeedToPressureGradient converts from and to.
        /// </summary>
        public static FlowSpeedDependantGraphCharacteristic CreateInitialized()
        {
            return new FlowSpeedDependantGraphCharacteristic(LorsaRa.Common.Qualities.SI.Derived.MeterPerSecond,
                LorsaRa.Common.Qualities.SI.Derived.PascalDifference);
        }

        public override string Name
        {
            get
            {
                // IsActive always returns false, so this getter yields the StaticPressureDrop
                // resource.
                if (IsActive)
                {
                    return ResourceValue<string>.GetValue("Pressure_Characteristic");
                }
                return ResourceValue<string>.GetValue("StaticPressureDrop");
            }
        }

        public override string Description
        {
            get { return ResourceValue<string>.GetValue("Pressure_Characteristic"); }
        }

        public override LorsaRa.Math.Functions.Interpolations.SplineSetInterpolation SplineSetInterpolation
        {
            get { return FlowSpeedToPressureGradients; }
        }

        public LorsaRa.Math.Functions.Interpolations.SplineSetInterpolation FlowSpeedToPressureGradients
        {
            get
            {
                // While the key is missing from Graph.SplineSets, the field stays null, so the
                // lookup repeats on every access and callers get null.
                if (_flowSpeedToPressureGradients == null)
                {
                    Graph.SplineSets.TryGetValue(FlowSpeedToPressureGradientsKey, out _flowSpeedToPressureGradients);
                }
                return _flowSpeedToPressureGradients;
            }
        }

        public bool IsActive
        {
            get { return false; }
        }

        public override string YAxisName
        {
            get { return ResourceValue<string>.GetValue("Pressure_Name"); }
        }

        public override string XAxisName
        {
            get { return ResourceValue<string>.GetValue("Speed_Name"); }
        }

        public double FlowToPressureGradient(double state, Flow flow)
        {
            return FlowSpeedToPressureGradient(state, flow.Speed());
        }

        public double FlowSpeedToPressureGradient(double state, double volumeFlow)
        {
            // A state of 0, a missing spline set or one without items all mean no pressure change.
            if (state == 0
                || FlowSpeedToPressureGradients == null
                || FlowSpeedToPressureGradients.Items.IsNullOrEmpty())
            {
                return 0;
            }

            // The lambdas convert the input from metres per second into the X axis quality and
            // back, and convert the Y axis values into a pascal difference.
            var gradient = SplineSetsWithAxes.Function(XAxis, YAxis,
                FlowSpeedToPressureGradients,
                state,
                v => LorsaRa.Common.Qualities.Helper.Convert(v, LorsaRa.Common.Qualities.SI.Derived.MeterPerSecond, XAxisQuality),
                v => LorsaRa.Common.Qualities.Helper.Convert(v, XAxisQuality, LorsaRa.Common.Qualities.SI.Derived.MeterPerSecond),
                v => LorsaRa.Common.Qualities.Helper.Convert(v, YAxisQuality, LorsaRa.Common.Qualities.SI.Derived.PascalDifference));

            // The curve value is negated and capped at 0, so a value of 120 gives -120 while -5
            // gives 0.
            return System.Math.Min(gradient.Evaluate(volumeFlow) * -1, 0);
        }

        public override LorsaRa.Math.Functions.Interpolations.SplineSetsWithAxesPage CreatePage(double maxXValue,
            double maxYValue, double minXValue = 0, double minYValue = 0)
        {
            // Graph and page both span 0 to 1 on each side. Each axis below is built through (0,0)
            // and (max,1), so with maxXValue 10 a speed of 5 sits at 0.5. minXValue and minYValue
            // only set the axis intervals.
            var graph = new PlacedSplineSetsWithAxes
            {
                XRange = new Interval<double>(0, true, 1, true),
                YRange = new Interval<double>(0, true, 1, true),
            };

            graph.XAxes[Characteristics.Helper.FlowSpeedAxisKey] = new Axis(new LinearSplineInterpolation(Vector2.Zero,
                    new Vector2(maxXValue, 1)),
                new Interval<double>(minXValue, true, maxXValue, true));

            graph.YAxes[Characteristics.Helper.PressureGradientAxisKey] = new Axis(new LinearSplineInterpolation(Vector2.Zero,
                    new Vector2(maxYValue, 1)),
                new Interval<double>(minYValue, true, maxYValue, true));

            // Registers an empty spline set under the key that FlowSpeedToPressureGradients later
            // looks up.
            graph.SplineSets[FlowSpeedToPressureGradientsKey] = new SplineSetInterpolation();

            var page = new SplineSetsWithAxesPage(graph);
            page.XRange = new Interval<double>(0, true, 1, true);
            page.YRange = new Interval<double>(0, true, 1, true);
            return page;
        }

        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as FlowSpeedDependantGraphCharacteristic;
            if (context.DoDeepClone())
            {
                // Clearing the cache makes the clone fetch the spline set from its own Graph on
                // first use.
                clone._flowSpeedToPressureGradients = null;
            }
            return clone;
        }

        /// <summary>
        /// Both axis getters read the keys that CreatePage used, so a Graph built elsewhere needs
        /// those same keys.
        /// </summary>
        protected override Axis GetYAxisFromPage()
        {
            return Graph.YAxes[Characteristics.Helper.PressureGradientAxisKey];
        }

        protected override Axis GetXAxisFromPage()
        {
            return Graph.XAxes[Characteristics.Helper.FlowSpeedAxisKey];
        }
    }
}
