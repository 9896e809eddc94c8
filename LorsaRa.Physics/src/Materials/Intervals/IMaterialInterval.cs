using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;

namespace LorsaRa.Physics.Materials.Intervals
{
    public interface IMaterialInterval : IContainment<DynamicProperties>, ICloneable
    {
        /// <summary>
        /// Return interval intersection from interval
        /// </summary>
        /// <param name="interval"></param>
        /// <returns>If there is no intersection return empty interval</returns>
        IMaterialInterval Intersects(IMaterialInterval interval);
    }
}
