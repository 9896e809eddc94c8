/*
 * Extension methods that find settings in a list by id and move an object's settings to and from
 * the shared dictionary AppInitialization.Instance.UserSettings, keyed by the object's Id.
 * StoreSettings has the object fill a new list and saves it as an array, replacing any earlier
 * entry; LoadUserSettings hands that array back through ProcessUserSettings. Both skip the work
 * when there is no application instance or the id is null or empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace LorsaRa.Common.UserSettings
{
    public static class Helper
    {
        public static IUserSettings ToValueUserSettings<T>(this T value, string id)
        {
            return new ValueUserSettings<T>(id, value);
        }

        public static T GetSettings<T>(this IEnumerable<IUserSettings> userSettings,
                                       string id,
                                       Func<T> createMethod = null) where T : class, IUserSettings
        {
            IUserSettings result = null;

            if (userSettings != null)
            {
                // Both the type and the id must match, so a setting of another type under the same
                // id is passed over.
                result = userSettings.FirstOrDefault((s) => { return ((s is T) && (s.Id == id)); });
            }

            if ((result == null) && (createMethod != null))
            {
                // The created object is only returned, never added to userSettings.
                return createMethod();
            }

            return (T)result;
        }

        public static T GetSettingsValue<T>(this IEnumerable<IUserSettings> userSettings,
                                       string id,
                                       T defaultValue = default)
        {
            ValueUserSettings<T> result = null;

            if (userSettings != null)
            {
                // Only objects created as ValueUserSettings of exactly T qualify; a stored
                // ValueUserSettings<int> is not found when T is long.
                result = userSettings.OfType<ValueUserSettings<T>>().FirstOrDefault((s) => { return (s.Id == id); });
            }

            if (result == null)
            {
                return defaultValue;
            }

            return result.Value;
        }

        public static void Add<T>(this List<IUserSettings> userSettings, string id, T value)
        {
            userSettings.Add(new ValueUserSettings<T>(id, value));
        }

        public static void StoreSettings(this IHaveUserSettings item)
        {
            ValidationHelper.ValidateNonNullArgument(item, nameof(item));

            if (AppInitialization.Instance == null)
            {
                return;
            }

            var id = item.Id;

            if (String.IsNullOrEmpty(id))
            {
                return;
            }

            List<IUserSettings> userSettings = new List<IUserSettings>();
            item.GetUserSettings(userSettings);
            AppInitialization.Instance.UserSettings[id] = userSettings.ToArray();
        }

        public static bool LoadUserSettings(this IHaveUserSettings item)
        {
            ValidationHelper.ValidateNonNullArgument(item, nameof(item));

            if (AppInitialization.Instance == null)
            {
                return false;
            }

            var id = item.Id;

            if (String.IsNullOrEmpty(id))
            {
                return false;
            }

            // Returns true whenever an entry exists for the id, even an empty array.
            if (AppInitialization.Instance.UserSettings.TryGetValue(id, out var userSettings))
            {
                item.ProcessUserSettings(userSettings);
                return true;
            }

            return false;
        }
    }
}
