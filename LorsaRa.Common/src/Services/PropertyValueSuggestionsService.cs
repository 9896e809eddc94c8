/*
 * Keeps a most-recent-first list of values used for one property of one owner object, and persists
 * the list through user settings. AddSuggestion, RemoveSuggestion and ClearSuggestions change the
 * list, then call StoreSettings and raise OnOutdated. A call that changes nothing does neither.
 * GetSuggestions calls LoadUserSettings before copying the list, and ProcessUserSettings replaces
 * the list with the stored Suggestions value.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorsaRa.Common.Services
{
    public class PropertyValueSuggestionsService : IPropertyValueSuggestionsService, IHaveUserSettings
    {
        private List<object> _suggestions = new List<object>();

        public PropertyValueSuggestionsService(string id,
                                               IProperty property,
                                               object owner,
                                               int limit,
                                               params object[] forbiddenSuggestions)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(id);
            ValidationHelper.ValidateNonNullArgument(property);
            ValidationHelper.ValidateNonNullArgument(owner);

            Limit = limit;
            Id = id;
            ForbiddenSuggestions = forbiddenSuggestions;
            Owner = owner;
            Property = property;
        }

        public event EventHandler OnOutdated;

        public object[] ForbiddenSuggestions { get; set; }
        public string Id { get; set; }
        public int Limit { get; }
        public object Owner { get; }
        public IProperty Property { get; }

        public Task AddSuggestion(object suggestion)
        {
            // Forbidden values are rejected here and are also filtered out on read, because
            // ForbiddenSuggestions is settable and may later come to include items already stored.
            if (ForbiddenSuggestions?.Contains(suggestion) is true)
            {
                return Task.CompletedTask;
            }

            if (suggestion is not null)
            {
                int indexOfSuggestions = _suggestions.IndexOf(suggestion);
                // The value is already first, so nothing moves and there is no store and no event.
                if (indexOfSuggestions is 0)
                {
                    return Task.CompletedTask;
                }

                if (indexOfSuggestions < 0)
                {
                    _suggestions.Insert(0, suggestion);
                    // A Limit of zero or less means there is no cap. Example: with Limit 3 and the
                    // list [a, b, c], adding d gives [d, a, b, c], which is trimmed to [d, a, b].
                    if (Limit > 0 && _suggestions.Count > Limit)
                    {
                        _suggestions.RemoveRange(Limit, _suggestions.Count - Limit);
                    }
                }
                else
                {
                    // A value already in the list is repositioned from its index to 0 through Move
                    // rather than inserted again.
                    _suggestions.Move<object>(indexOfSuggestions, 0);
                }

                this.StoreSettings();
                OnOutdated?.Invoke(this, EventArgs.Empty);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the chosen value into Property on Owner; the suggestion list itself is not
        /// reordered here.
        /// </summary>
        public void OnSuggestionUsed(object suggestion)
        {
            Property[Owner] = suggestion;
        }

        public Task ClearSuggestions()
        {
            if (_suggestions.Count > 0)
            {
                _suggestions.Clear();

                this.StoreSettings();
                OnOutdated?.Invoke(this, EventArgs.Empty);
            }

            return Task.CompletedTask;
        }

        public Task<List<object>> GetSuggestions()
        {
            this.LoadUserSettings();

            List<object> suggestions = null;
            if (ForbiddenSuggestions?.Length > 0)
            {
                if (_suggestions is not null)
                {
                    // Except also drops duplicate entries. The result is a new list, so callers
                    // cannot alter the stored one, and a null list gives a null result.
                    suggestions = _suggestions.Except(ForbiddenSuggestions).ToList();
                }
            }
            else
            {
                suggestions = _suggestions?.ToList();
            }

            return Task.FromResult(suggestions);
        }

        public void GetUserSettings(List<IUserSettings> userSettings)
        {
            // Adds nothing when the list is empty, so an empty list is not written under
            // Suggestions.
            if (_suggestions?.Count > 0)
            {
                userSettings.Add(_suggestions.ToValueUserSettings("Suggestions"));
            }
        }

        public void ProcessUserSettings(IEnumerable<IUserSettings> userSettings)
        {
            // Replaces the in-memory list as a whole, with a new empty list passed in as the
            // fallback value.
            _suggestions = userSettings.GetSettingsValue("Suggestions", new List<object>());
        }

        /// <summary>
        /// Returns whether a matching entry was removed. A null or absent value returns false, with
        /// no store and no event.
        /// </summary>
        public Task<bool> RemoveSuggestion(object suggestion)
        {
            bool removed = false;
            if (suggestion is not null)
            {
                removed = _suggestions.Remove(suggestion);
                if (removed)
                {
                    this.StoreSettings();
                    OnOutdated?.Invoke(this, EventArgs.Empty);
                }
            }

            return Task.FromResult(removed);
        }
    }
}
