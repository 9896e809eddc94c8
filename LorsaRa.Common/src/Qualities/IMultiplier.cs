using LorsaRa.Common.Contexts;
using LorsaRa.Common.Containments;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Quality modifier that can be applied as a context.
    /// </summary>
    public interface IMultiplier<T> : ISingleQualityModifier<T>, IContextWithShortcut<System.Guid>
    {
        /// <summary>
        /// The factor value applied by this multiplier.
        /// </summary>
        IValueContext<T> Value { get; }
    }
}
