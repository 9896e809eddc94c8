using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Connections;
using LorsaRa.Common.XML;

namespace LorsaRa.Physics.Flows.Connections
{
    /// <summary>
    /// Base flow processor
    /// </summary>
    /// <typeparam name="T">Characteristic</typeparam>
    public abstract class FlowPropertyProcessor<T> : IFlowProcessor where T: class
    {
        private T _characteristic;
        
        /// <summary>
        /// Get value for property
        /// </summary>
        /// <param name="flow">Flow to get value from</param>
        /// <returns>Value</returns>
        protected abstract double GetValue(Flow flow);

        /// <summary>
        /// Set value for property in flow
        /// </summary>
        /// <param name="flow">Flow</param>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected abstract void SetValue(Flow flow, double oldValue, double newValue);

        /// <summary>
        /// Get differnece of property
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="flow">Flow</param>
        /// <param name="ownerValues">Owner values</param>
        /// <param name="context">Context</param>
        protected abstract double GetDifference(IConnection connection, Flow flow, List<PropertyValue> ownerValues, string context);

        /// <summary>
        /// Initializes a new instance of the FlowPropertyProcessor class.
        /// </summary>
        /// <param name="characteristic">Characteristic</param>
        public FlowPropertyProcessor(T characteristic)
        {
            _characteristic = characteristic;
        }

        /// <summary>
        /// Characteristic 
        /// </summary>
        public T Characteristic { get { return _characteristic; } }

        /// <summary>
        /// Process flow
        /// </summary>
        /// <param name="connection">Incoming connection</param>
        /// <param name="flow">Incoming flow</param>
        /// <param name="result">Result flow</param>
        /// <param name="ownerValues">Ouput values</param>
        /// <param name="context">Context</param>
        /// <returns>true if no error occured</returns>
        public virtual bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerValues, string context)
        {
            // A missing characteristic is reported as a failure, not as a pass-through.
            if (Characteristic == null) return false;

            double input = GetValue(flow);
            double qIn = input;

            // A NaN input counts as nothing to process. The result is left as the clone made by
            // the caller, and the step reports success.
            if (double.IsNaN(input)) return true;

            var dP = GetDifference(connection, flow, ownerValues, context);

            // A zero difference leaves the result untouched, so SetValue is never called for a
            // change of zero.
            if (dP != 0.0d)
            {
                // A NaN difference is a failure, so the reactor then clears the output.
                if (double.IsNaN(dP)) return false;

                // The difference is added to the input value, which is read from the flow that
                // came in, not from the result. For example, an input of 20 with a difference of 3
                // sets 23.
                qIn += dP;

                SetValue(result, input, qIn);

                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="data">Serialization data</param>
        public virtual void Serialize(ISerializationData data)
        {
            // Only the characteristic is written; subclasses add any state of their own.
            data.Add(Characteristic, "Characteristic", SerializationType.Data);
        }
    }
}
