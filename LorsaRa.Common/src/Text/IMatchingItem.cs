/*
 * Declares one found item: the searched object, its text matches, and the context and culture of
 * the search.
 */
using LorsaRa.Common.PropertyDefinitions;
using System.Globalization;

namespace LorsaRa.Common.Text
{
    public interface IMatchingItem
    {
        object Data { get; }
        TextMatchList Matches { get; }
        object SearchContext { get; }
        CultureInfo SearchCulture { get; }
    }
}
