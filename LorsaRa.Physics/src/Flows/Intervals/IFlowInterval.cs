using LorsaRa.Common.Containments;
using LorsaRa.Physics.Materials.Intervals;
using System;

namespace LorsaRa.Physics.Flows.Intervals
{
    /// <summary>
    /// Range of flows that also limits the material properties through MaterialInterval.
    /// </summary>
    public interface IFlowInterval : IContainment<Flow>, ICloneable
    {
        IMaterialInterval MaterialInterval { get; }

        /// <summary>
        /// Return interval intersection of this interval
        /// </summary>
        /// <param name="interval"></param>
        /// <returns>In is not intersection return empty interval</returns>
        IFlowInterval Intersects(IFlowInterval interval);

    }
}
