/*
 * Ready-made equality delegates for T: EqualityComparer<T>.Default equality, and reference
 * identity that ignores any overridden Equals.
 */
using System.Collections.Generic;

namespace LorsaRa.Common
{
    public static class ComparisonHelper<T>
    {
        public static readonly EqualityComparison<T> DefaultEqualityComparison = (x, y) => EqualityComparer<T>.Default.Equals(x, y);

        public static readonly EqualityComparison<T> ReferenceEqualityComparison = (x, y) => ReferenceEquals(x, y);
    }
}
