/*
 * Defines an abstract one-flow condition that takes its name and id from a string context and
 * hands the flow data and data id to OneFlowCondition. Both satisfaction checks are overridden to
 * accept any port set, so a subclass only adds what it needs on top of the data binding.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Conditions
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Conditions;
    using LorsaRa.Common.Events;
    using LorsaRa.Common.Connections;
    using LorsaRa.Common.Containments;
    using LorsaRa.Common.Contexts;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Common.Qualities;
    using LorsaRa.Common.XML;
    using LorsaRa.Math;
    using LorsaRa.Physics.Flows;
    using LorsaRa.Physics.Flows.Connections;
    using LorsaRa.Physics.Flows.Intervals;
    using LorsaRa.Physics.Materials;

    public abstract class DataOneFlowCondition : OneFlowCondition
    {
        /// <summary>
        /// context.Name and context.Id are read before the base constructor runs, so a null context
        /// fails here with a NullReferenceException.
        /// </summary>
        public DataOneFlowCondition(IContext<string> context, IMultiFlowData data, string dataId)
            : base(context.Name, context.Id, data, dataId)
        { }

        /// <summary>
        /// Returns true whatever ports are given, including an empty sequence.
        /// </summary>
        public override bool IsSatisfied(IEnumerable<IConnectionPort> ports)
        {
            return true;
        }

        /// <summary>
        /// Like IsSatisfied, this accepts every collection of output paths, including an empty one.
        /// </summary>
        public override bool IsSatisfiedOutput(IEnumerable<ConnectionPath> ports)
        {
            return true;
        }
    }
}
