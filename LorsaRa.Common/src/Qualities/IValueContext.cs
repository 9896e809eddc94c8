using System;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// A context with shortcut that carries a value.
    /// </summary>
    public interface IValueContext<T> : IContextWithShortcut<Guid>, IValue<T>
    {
    }
}
