/*
 * Immutable record of one search hit, holding the data item, its text matches, the search context
 * and the search culture. The constructor stores each value exactly as given, including null.
 */
namespace LorsaRa.Common.Text
{
    public class MatchingItem : IMatchingItem
    {
        public MatchingItem(object data,
                                    TextMatchList matches,
                                    object searchContext,
                                  System.Globalization.CultureInfo searchCulture)
        {
            Data = data;
            Matches = matches;
            SearchContext = searchContext;
            SearchCulture = searchCulture;
        }

        public object Data { get; }
        public TextMatchList Matches { get; }
        public object SearchContext { get; }
        public System.Globalization.CultureInfo SearchCulture { get; }
    }
}
