/*
 * Declares an asynchronous list of suggestions with a limit, a way to report that a suggestion was
 * used, and an OnOutdated event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRa.Common.Services
{
    public interface ISuggestionsService
    {
        event EventHandler OnOutdated;
        int Limit { get; }
        Task AddSuggestion(object suggestion);
        Task ClearSuggestions();
        Task<List<object>> GetSuggestions();
        void OnSuggestionUsed(object suggestion);
        Task<bool> RemoveSuggestion(object suggestion);
    }
}
