/*
 * A physics material with dynamic properties, Guid id, name, description and Guid-context
 * grouping.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Physics.Materials
{
    public interface IMaterial : IHaveDynamicProperties, IId<Guid>, INameDescription, IGroupable<IContext<Guid>>
    {
    }
}
