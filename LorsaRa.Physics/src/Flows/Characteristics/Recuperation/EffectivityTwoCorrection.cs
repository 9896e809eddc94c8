/*
 * Holds a diagram that maps a flow velocity ratio to an effectivity correction; callers use the
 * shared Instance, and CalculateEffectivityTwoCorrection forwards to the diagram's GetEffectivity.
 * The diagram has one X axis and one Y axis, each with the interval 0 to 100, plus an empty spline
 * set. Evaluation reads along that set and turns any failure into NaN.
 */
namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public class EffectivityTwoCorrection : GraphPage
    {
        public static readonly EffectivityTwoCorrection Instance = new EffectivityTwoCorrection();

        private DiagramEffectivityTwoCorrection _diagram;

        /// <summary>
        /// Every instance, Instance included, gets its own diagram, so curves added to one diagram
        /// are not seen by another.
        /// </summary>
        public EffectivityTwoCorrection()
        {
            _diagram = new DiagramEffectivityTwoCorrection();
        }

        public double CalculateEffectivityTwoCorrection(double flowVelocityRatio)
        {
            return _diagram.GetEffectivity(flowVelocityRatio);
        }

        public class DiagramEffectivityTwoCorrection : LorsaRa.Math.Functions.Interpolations.PlacedSplineSetsWithAxes
        {
            public static readonly object FlowVelocityRatioKey = "";
            public static readonly object EffectivityTwoCorrectionKey = LorsaRa.Common.Qualities.SI.Derived.Effectivity.Context;
            public static readonly object MonitoredFunctionKey = "";

            internal DiagramEffectivityTwoCorrection()
            {
                XAxes[FlowVelocityRatioKey] = new LorsaRa.Math.Axis(new LorsaRa.Math.Functions.Interpolations.LinearSplineInterpolation(), new LorsaRa.Common.Containments.Interval<double>(0, true, 100, true));
                YAxes[EffectivityTwoCorrectionKey] = new LorsaRa.Math.Axis(new LorsaRa.Math.Functions.Interpolations.LinearSplineInterpolation(), new LorsaRa.Common.Containments.Interval<double>(0, true, 100, true));

                SplineSets[MonitoredFunctionKey] = new LorsaRa.Math.Functions.Interpolations.SplineSetInterpolation();
            }

            /// <summary>
            /// NaN in gives NaN out. Evaluate reads the Y value for the given X through the
            /// monitored spline set, and the first entry of its result is used. A null entry or any
            /// thrown exception becomes NaN.
            /// </summary>
            public double GetEffectivity(double flowVelocityRatio)
            {
                if (double.IsNaN(flowVelocityRatio)) return double.NaN;
                try
                {
                    double? result = Evaluate(EffectivityTwoCorrectionKey, FlowVelocityRatioKey, flowVelocityRatio, MonitoredFunctionKey)[0];
                    return result != null ? (double)result : double.NaN;
                }
                catch
                {
                    return double.NaN;
                }
            }
        }
    }
}
