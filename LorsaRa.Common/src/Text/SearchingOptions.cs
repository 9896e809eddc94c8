/*
 * Immutable set of search flags together with the regex options to apply. Because this is a
 * struct, default(SearchingOptions) is a usable value with RegexOptions.None and every flag false,
 * so code receiving it never needs a null check.
 */
using System.Text.RegularExpressions;

namespace LorsaRa.Common.Text
{
    public struct SearchingOptions
    {
        public SearchingOptions(RegexOptions regexOptions,
                                bool resultInversion,
                                bool allowEmptyResult,
                                bool matchPart)
        {
            AllowEmptyResult = allowEmptyResult;
            MatchPart = matchPart;
            RegexOptions = regexOptions;
            ResultInversion = resultInversion;
        }

        public bool AllowEmptyResult { get; }
        public bool MatchPart { get; }
        public RegexOptions RegexOptions { get; }
        public bool ResultInversion { get; }
    }
}
