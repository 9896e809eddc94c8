using LorsaRa.Common.Connections;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Connections
{
    public interface IFlowProcessor
    {
        /// <summary>
        /// Process flow from connection to connection
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="flow"></param>
        /// <param name="ownerValues"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        bool ProcessFlow(IConnection connection, Flow flow, Flow result, List<PropertyValue> ownerValues, string context);
    }
}
