/*
 * Declares per-culture values: a base lists the stored cultures and emptiness, and a typed form is
 * read by culture, optionally with a fallback, or for the current, UI or invariant culture.
 */
using System.Globalization;

namespace LorsaRa.Common.Collections
{
    public interface IMultiCultureValueBase
    {
        CultureInfo[] Cultures { get; }

        bool IsEmpty { get; }

        bool Contains(CultureInfo culture);
    }

    public interface IMultiCulture<T> : IMultiCultureValueBase, IIndexer<CultureInfo, T>, IIndexerWithDefaultValue<CultureInfo, T>, IIndexer<CultureInfo>, IIndexerWithDefaultValue<CultureInfo>, IValue<T>
    {
        T CurrentUI { get; }

        T Current { get; }

        T Invariant { get; }
    }
}
