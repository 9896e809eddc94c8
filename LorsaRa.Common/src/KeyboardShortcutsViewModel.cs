using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common
{
    /// <summary>
    /// Keyboard shortcuts kept in the application settings.
    /// </summary>
    public class KeyboardShortcutsViewModel
    {
        /// <summary>
        /// Brings saved shortcuts up to the current defaults: a command missing from the saved list is added with its
        /// default key, a saved one takes the default's text and group and keeps the user's key.
        /// </summary>
        public static void FillShorcutData(List<KeyboardShortCutItem> shortcuts, List<KeyboardShortCutItem> defaultShortcuts)
        {
            foreach (var item in defaultShortcuts)
            {
                var saved = shortcuts.FirstOrDefault(s => s.CommandName == item.CommandName);
                if (saved == null)
                {
                    shortcuts.Add(item);
                    continue;
                }
                saved.CommandText = item.CommandText;
                saved.Group = item.Group;
            }
        }
    }
}
