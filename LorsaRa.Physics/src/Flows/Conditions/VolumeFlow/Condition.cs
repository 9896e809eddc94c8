/*
 * Checks that the volume flow at this condition's tagged output port equals the stored input
 * volume flow, within the flow tolerance.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Physics.Flows.Conditions;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Intervals;
using System;
using System.Collections.Generic;
using static LorsaRa.Physics.Flows.Helper;

namespace LorsaRa.Physics.Flows.Conditions.VolumeFlow
{
    public class Condition : OneFlowCondition
    {
        public Condition(String context, IMultiFlowData data, String dataId) 
            : base(ResourceValue<String>.GetValue("FlowMagnitude"), context, data, dataId)
        {
        }

        public override Boolean IsSatisfiedOutput(IEnumerable<ConnectionPath> ports)
        {
            var outputPath = ports.FindAlongFlowTag(FlowConnectionTag);
            // With no path or no output port, the condition fails rather than throws.
            if (outputPath == null || outputPath.Output == null)
                return false;

            Double desired  = Flows.Helper.VolumeFlow(Data.Input);

            // Unlike the pressure and heating checks, this tolerance is read from the flow
            // interval itself, not from its MaterialInterval.
            IToleranceContainment<Double> vfTolerance   = Data.Tolerance.Tolerance<Double>
                                                        (VolumeFlowProperty);

            // An output without a flow counts as zero volume flow; for example, an output of 9.5
            // against an input of 10 tests −0.5 against the tolerance.
            Double toSatisfy    = (outputPath.Output.GetFlow(Context)?.VolumeFlow() ?? 0) - desired;
            return Common.Containments.Helper.WeightOf(vfTolerance, toSatisfy) > 0;
        }
    }
}
