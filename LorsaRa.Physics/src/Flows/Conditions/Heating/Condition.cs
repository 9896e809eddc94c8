/*
 * Checks whether the temperature rise between this condition's stored input and the flow on its
 * tagged output port matches the configured temperature difference, within the temperature
 * tolerance.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Physics.Flows.Conditions;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Materials.Intervals;
using System;
using System.Collections.Generic;
using static LorsaRa.Physics.Flows.Helper;

namespace LorsaRa.Physics.Flows.Conditions.Heating
{
    public class Condition : OneFlowCondition
    {
        public Condition(String context, IMultiFlowData data, String dataId) 
            : base(null, context, data, dataId)
        {

        }

        public override bool IsSatisfiedOutput(IEnumerable<ConnectionPath> ports)
        {
            Flow activeOutput   = ports.FindAlongFlowTag(FlowConnectionTag).Output.GetFlow(Context);

            Double input        = Common.Collections.Helper.Value<Double>(Data.Input, TemperatureProperty);
            Double originalOut  = Common.Collections.Helper.Value<Double>(activeOutput, TemperatureProperty);
            Double difference   = Data.Difference.Temperature();

            // This is the rise actually achieved, in the same units as the stored difference; for
            // example, an input of 20 and an output of 35 give 15.
            Double desired      = originalOut - input;

            IToleranceContainment<Double> tTemperature  = Data.Tolerance.MaterialInterval.Tolerance<Double>(TemperatureProperty);

            // The check passes when the tolerance gives positive weight to the gap between the
            // achieved and the configured rise; with a configured 15, the example above tests 0.
            return Common.Containments.Helper.WeightOf(tTemperature, desired - difference) > 0;
        }
    }
}
