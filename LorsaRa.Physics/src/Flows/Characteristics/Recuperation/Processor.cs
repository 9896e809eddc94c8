/*
 * Drives the recuperation characteristic for a connection in a flow network. ProcessFlow takes the
 * first dependent connection as the sibling and reads its input and output flows for the context.
 * It then calls the characteristic's Compute with this connection's flow and result, the sibling's
 * flows and the state for that context. The state is stored on the connection as a dynamic
 * property per context. The value-based overrides of the base processor throw, so all work goes
 * through ProcessFlow.
 */
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public class Processor : FlowPropertyProcessor<ICharacteristic>
    {
        public static readonly DynamicProperty RecuperationStateProperty = DynamicProperty.Register<double>(
            "RecuperationState", 1d, false, null, true);

        public Processor(ICharacteristic characteristic)
            : base(characteristic)
        {
        }

        /// <summary>
        /// Reads the state for one context. Compute treats a state of 0 as no recovery.
        /// </summary>
        public static double RecuperationState(IConnection connection, string context)
        {
            return connection.Value<double>(RecuperationStateProperty.ForContext(context));
        }

        public static void SetRecuperationState(IConnection connection, string context, double state)
        {
            connection.SetValue(RecuperationStateProperty.ForContext(context), state);
        }

        public override bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerPropertyValues, string context)
        {
            // A missing characteristic or missing dependents, or a null first dependent, reports
            // failure without touching result.
            if (Characteristic == null || connection.Dependents == null)
            {
                return false;
            }

            var sibling = connection.Dependents.FirstOrDefault();
            if (sibling == null)
            {
                return false;
            }

            // used last for result
            Flow inletInput = sibling.Input.GetFlow(context);
            Flow inletOutput = sibling.Output.GetFlow(context);

            // With no sibling input there is nothing to exchange heat with; this counts as success
            // and result is left as it is.
            if (inletInput == null)
            {
                // no connection present at inletInput
                return true;
            }

            double state = RecuperationState(connection, context);

            // inletOutput goes by ref because Compute may create it when the sibling has no output
            // flow.
            bool ok = Characteristic.Compute(flow, inletInput, result, ref inletOutput, state, ownerPropertyValues);

            // The sibling's output is written here only when the sibling has no Processor of this
            // type; otherwise the flow computed for it, even a newly created one, is not stored.
            if (sibling.Processor<Processor>() == null)
            {
                sibling.Output.SetFlow(inletOutput, context);
            }

            return ok;
        }

        protected override double GetValue(Flow flow)
        {
            throw new System.NotSupportedException("Should not be used.");
        }

        protected override void SetValue(Flow flow, double oldValue, double newValue)
        {
            throw new System.NotSupportedException("Should not be used.");
        }

        protected override double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerPropertyValues, string context)
        {
            throw new System.NotSupportedException("Should not be used.");
        }
    }
}
