/*
 * A price type: a context identified by a Guid and carrying a name.
 */
using System;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Prices
{
    public interface IPriceType : IContext<Guid>
    {
    }
}
