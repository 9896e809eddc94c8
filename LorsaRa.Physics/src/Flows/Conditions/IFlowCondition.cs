using LorsaRa.Common.Conditions;
using LorsaRa.Common.Connections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Conditions
{
    /// <summary>
    /// Condition tested against the connection ports; Prepare, ClearFlow and IsSatisfiedOutput act
    /// on the flows along the given connection paths.
    /// </summary>
    public interface IFlowCondition : ICondition<IEnumerable<IConnectionPort>>, ISerializable, ICloneable
    {
        /// <summary>
        /// Usable when MultiFlowCondition is used in connection
        /// </summary>
        IMultiFlowData MultiFlowData { get; set; }

        string Context { get; }

        /// <summary>
        /// Operates with flow on this connection paths - MultiFlow condition has more input/output connections
        /// represented by IConnectionPath
        /// </summary>
        /// <returns></returns>
        bool Prepare(IEnumerable<ConnectionPath> connectionPaths);

        /// <summary>
        /// Clears flow on connections
        /// </summary>
        void ClearFlow(IEnumerable<ConnectionPath> connectionPaths);

        /// <summary>
        /// Use this method when condition is satisfied without input when condition is used as output condition
        /// </summary>
        /// <param name="connectionPaths"></param>
        /// <returns></returns>
        bool IsSatisfiedOutput(IEnumerable<ConnectionPath> connectionPaths);

    }

    public interface IOneFlowCondition : IFlowCondition
    {
        /// <summary>
        /// Tag of the one connection that this single-flow condition applies to.
        /// </summary>
        string FlowConnectionTag { get; }

        IOneFlowData Data { get; }
    }
}
