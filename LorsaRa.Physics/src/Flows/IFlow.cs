using System;
using LorsaRa.Common.Collections;
using LorsaRa.Physics.Materials;

namespace LorsaRa.Physics.Flows
{
    /// <summary>
    /// Defines an interface of a flow between objects.
    /// </summary>
    public interface IFlow : IHaveDynamicProperties, ICloneable
    {
        /// <summary>
        /// Gets or sets the material of the flow.
        /// </summary>
        IMaterial Material { get; set; }
    }
}
