/*
 * Extension methods that join two ports of a SpecificationWithPorts into one connection and attach
 * flow reactors to it. They can first apply per-port setup from a ConnectionData, and can tag the
 * new connection. SetupAndConnectPorts is the combined path: it sets up both ports, then calls the
 * ConnectionData overload of Connect, which derives the processors and hands them to the processor
 * overload.
 */
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Math.Connections;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Products.Specifications.Flows
{
    public static class Helper
    {
        #region methods

        /// <summary>
        /// With processors, the connection gets a single FlowConnectionReactor built from them.
        /// With null or empty processors, it gets a RegionConnectionReactor followed by a default
        /// FlowConnectionReactor.
        /// </summary>
        public static Common.Connections.Connection Connect(this SpecificationWithPorts specification, IConnectionPort input, IConnectionPort output, IFlowProcessor[] processors)
        {
            Common.Connections.Connection connection;
            if (!processors.IsNullOrEmpty()) { connection = specification.Connect(input, output, new IConnectionReactor[] { new FlowConnectionReactor(processors) }); }
            else { connection = specification.Connect(input, output, new IConnectionReactor[] { new RegionConnectionReactor(), new FlowConnectionReactor() }); }
            return connection;
        }

        public static Common.Connections.Connection Connect(this SpecificationWithPorts specification, IConnectionPort input, IConnectionPort output, ConnectionData data, string connectionTag)
        {
            // A null data yields null processors, and so does data whose processor list is empty
            // (empty array). Either way the default reactor pair is used.
            IFlowProcessor[] processors = data == null ? null : data.Processors.ToArray();
            var connection = specification.Connect(input, output, processors);
            // The tag is written only for a non-empty string, so a null or empty tag leaves
            // whatever tag the connection already has.
            if (!string.IsNullOrEmpty(connectionTag)) { connection.SetFlowConnectionTagFast(connectionTag); }
            return connection;
        }

        public static void SetupPorts(this SpecificationWithPorts specification, IConnectionPort input, IConnectionPort output, ConnectionData data)
        {
            // With no data, both ports are left untouched.
            if (data == null) { return; }
            input.SetupPort(data.InputPortData);
            output.SetupPort(data.OutputPortData);
        }

        public static Common.Connections.Connection SetupAndConnectPorts(this SpecificationWithPorts specification, IConnectionPort input, IConnectionPort output, ConnectionData data, string connectionTag)
        {
            // This repeats the port setup of SetupPorts before connecting, so ports are configured
            // before reactors are attached.
            if (data != null)
            {
                input.SetupPort(data.InputPortData);
                output.SetupPort(data.OutputPortData);
            }
            return specification.Connect(input, output, data, connectionTag);
        }
        #endregion
    }
}
