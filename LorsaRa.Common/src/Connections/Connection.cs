/*
 * Concrete connection between one input port and one output port. ConnectionBase supplies connect
 * and disconnect, dependency tracking and change relay. Serialize adds both ports after the base
 * state. The nested Activator reads the same property names back to rebuild a connection and
 * restore its connected state.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

using System;

namespace LorsaRa.Common.Connections
{
    public class Connection : ConnectionBase
    {
        private IConnectionPort _input;
        private IConnectionPort _output;

        public Connection(object owner, IConnectionReactor reactor, IConnectionPort input, IConnectionPort output)
            :
            base(owner, reactor)
        {
            // Both ports are required because ConnectionBase.Connect and Disconnect enumerate
            // Input and Output and call into each one.
            ValidationHelper.ValidateNonNullArgument(input, "input");
            ValidationHelper.ValidateNonNullArgument(output, "output");

            _input = input;
            _output = output;
        }

        public override IConnectionPort Input
        {
            get
            {
                return _input;
            }
        }

        public override IConnectionPort Output
        {
            get
            {
                return _output;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.Add(_input, "Input");
            data.Add(_output, "Output");
        }

        public new class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                var owner = data.GetPropertyValue("Owner");
                var reactor = data.GetPropertyValue("Reactor") as IConnectionReactor;
                // IsConnected is unboxed directly, so the serialized data must hold it as a bool.
                var isConnected = (bool)data.GetPropertyValue("IsConnected");
                var input = (IConnectionPort)data.GetPropertyValue("Input");
                var output = (IConnectionPort)data.GetPropertyValue("Output");

                // The constructor takes no connected flag, so the object is built disconnected and
                // then connected here when the saved IsConnected was true.
                var result = new Connection(owner, reactor, input, output);

                if (isConnected)
                {
                    using (result.SuppressChangeNotifications(null))
                    {
                        result.Connect();
                    }
                }

                return result;
            }
        }
    }
}
