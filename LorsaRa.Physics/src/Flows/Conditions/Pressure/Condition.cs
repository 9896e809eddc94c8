/*
 * Prepares and checks one flow by static pressure, in one of three modes. Prepare writes the
 * stored input flows of the tags in MultiData onto the input ports of their connection paths. In
 * ActiveWithOperatingPoint mode, the flow of this condition's own tag first gets the
 * operating-point volume flow, computed from the first connection on its path that has an active
 * pressure characteristic. IsSatisfiedOutput checks the static pressure at the tagged output, less
 * the external pressure loss, against the static-pressure tolerance. That loss is the static
 * pressure of the stored difference flow.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Physics.Flows.Characteristics.Pressure;
using LorsaRa.Physics.Flows.Conditions;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Materials.Intervals;
using System;
using System.Collections.Generic;
using System.Linq;
using static LorsaRa.Physics.Flows.Helper;

namespace LorsaRa.Physics.Flows.Conditions.Pressure
{
    public class Condition : OneFlowCondition
    {
        #region Enum
        public enum Modes : byte
        {
            ActiveWithOperatingPoint    = 0,
            Active                      = 1,
            Passive                     = 2
        }
        #endregion

        public Condition(String context, IMultiFlowData data, String dataId, Modes mode) 
            : base(ResourceValue<String>.GetValue("Pressure_Name"), context, data, dataId)
        {
            _mode = mode;
        }

        public Modes Mode { get { return _mode; } }

        #region FlowCondition
        public override Boolean Prepare(IEnumerable<ConnectionPath> ports)
        {
            ConnectionPath outputPath = ports.FindAlongFlowTag(FlowConnectionTag);
            if (Mode == Modes.ActiveWithOperatingPoint)
            {//Imponuje se VolumeFlow na Input
                // Cloned so the operating volume flow is written into a copy and the stored
                // Data.Input keeps its own value.
                Flow updatedInput = Data.Input.Clone() as Flow;
                
                IConnectionPort inputPort   = outputPath.Input;
                IConnectionPort outputPort  = outputPath.Output;

                IConnection networkConnection = outputPath.Connections?.FirstOrDefault
                    (c => c.HasActivePressureCharacteristic());
                // Without such a connection no operating point can be computed, so Prepare reports
                // failure before any port is written.
                if (networkConnection == null)
                    return false;

                // The stored difference's static pressure is the loss passed to the
                // operating-point calculation, together with the stored input volume flow.
                Double externalPressureLoss     = GetExternalPressureLoss();
                updatedInput.SetVolumeFlowFast
                (
                    FlowConnectionReactor.ComputeOperatingMagnitude(
                        networkConnection.GetCharacteristic<IVolumeFlowDependantCharacteristic>(),
                        Data.Input.VolumeFlow(),
                        externalPressureLoss
                    )
                );

                inputPort.DP.SetFlowFast(updatedInput, Context);
                // The other tags keep their stored inputs; tags with no matching path are skipped.
                foreach (String flowTag in MultiFlowData.MultiData.Keys)
                {
                    if (flowTag == FlowConnectionTag)
                        continue;

                    ConnectionPath parallelOutputPath = ports.FindAlongFlowTag(flowTag);
                    if (parallelOutputPath != null)
                    {
                        Flow newInput = MultiFlowData.MultiData[flowTag].Input;
                        parallelOutputPath.Input.DP.SetFlowFast(newInput, Context);
                    }
                }
            }
            else
            {//Nic z hlediska Input netreba delat. 
                //Kvuli paralelnim veskerim flowum se musi dopocitat vstupni flow
                //Vystupni tlak ze site by se sice mohl/mel pouzit, ale flow se muze zmenit, takze jej dopocitame
                foreach (String flowTag in MultiFlowData.MultiData.Keys)
                {
                    // Here the own tag is included too, so its stored input is written unchanged.
                    ConnectionPath tagOutputPath = ports.FindAlongFlowTag(flowTag);
                    if (tagOutputPath != null)
                    {
                        Flow newInput = MultiFlowData.MultiData[flowTag].Input;
                        tagOutputPath.Input.DP.SetFlowFast(newInput, Context);
                    }
                }
            }
            
            return true;
        }
        #endregion

        public override Boolean IsSatisfiedOutput(IEnumerable<ConnectionPath> ports)
        {
            Flow activeOutput   = ports.FindAlongFlowTag(FlowConnectionTag).Output.GetFlow(Context);
            if (activeOutput == null)
                return false;

            Double originalStaticPressure = Common.Collections.Helper.Value<Double>(activeOutput, StaticPressureProperty);
            Double externalPressureLoss     = GetExternalPressureLoss();
            // For example, an output static pressure of 1200 and a difference static pressure of
            // 200 give 1000, which must get positive weight from the tolerance.
            Double withLoss     = originalStaticPressure - externalPressureLoss;

            IToleranceContainment<Double> spTolerance   = Data.Tolerance.MaterialInterval.
                                                        Tolerance<Double>(StaticPressureProperty);

            return Common.Containments.Helper.WeightOf(spTolerance, withLoss) > 0;
        }

        private Double GetExternalPressureLoss()
        {
            // Reading Difference may compute it from Output − Input when none is stored.
            Flow difference = Data.Difference;
            return Common.Collections.Helper.Value<Double>(difference, StaticPressureProperty);
        }

        #region Instance fields
        private Modes _mode;
        #endregion
    }
}
