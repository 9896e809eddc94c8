/*
 * Keeps one process-wide registry that maps command names to input gestures, and builds display
 * text for commands. Gestures are appended per name through the AddInputGesture overloads, read
 * back by GetInputGestures, and joined into one string by FormatShortcuts. FormatInfoText does not
 * read the registry: it gets its shortcut text from the GetCommandShortCut delegate, which callers
 * assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.MVVM
{
    public class CommandInputBindings 
    {
        /// <summary>
        /// The constructor is private, so the static Instance is the only registry the shown code
        /// creates.
        /// </summary>
        private CommandInputBindings()
        {
            _commandGestures = new Dictionary<string, InputGestureCollection>();
            _stringBuilder = new StringBuilder();
        }

        public static CommandInputBindings Instance = new CommandInputBindings();

        /// <summary>
        /// Supplies the shortcut part for FormatInfoText; while it is null, info text carries no
        /// shortcut.
        /// </summary>
        public Func<string, string> GetCommandShortCut;
        /// <summary>
        /// FormatShortcuts reuses this builder and clears it at the start of each call, so calls
        /// must not run at the same time.
        /// </summary>
        private StringBuilder _stringBuilder;
        private Dictionary<string, InputGestureCollection> _commandGestures;

        public void AddInputGesture(string commandName, InputGesture gesture)
        {
            InputGestureCollection gestures;
            // The first gesture for a name creates and stores its collection, and later calls
            // append to that same collection. A null name makes the dictionary throw
            // ArgumentNullException.
            if (false == _commandGestures.TryGetValue(commandName, out gestures))
            {
                gestures = new InputGestureCollection();
                _commandGestures[commandName] = gestures;
            }
            gestures.Add(gesture);
        }

        public void AddInputGesture(string commandName, InputGesture[] gestures)
        {
            InputGestureCollection collection;
            if (false == _commandGestures.TryGetValue(commandName, out collection))
            {
                collection = new InputGestureCollection();
                _commandGestures[commandName] = collection;
            }
            collection.AddRange(gestures);
        }

        public void AddInputGesture(string commandName, InputGestureCollection gestures)
        {
            InputGestureCollection collection;
            if (false == _commandGestures.TryGetValue(commandName, out collection))
            {
                collection = new InputGestureCollection();
                _commandGestures[commandName] = collection;
            }
            collection.AddRange(gestures);
        }

        public void ClearAllGestures()
        {
            _commandGestures.Clear();
        }

        public void ClearGestures(string commandName)
        {
            // Removing a name that was never registered does nothing.
            _commandGestures.Remove(commandName);
        }

        public InputGestureCollection GetInputGestures(string commandName)
        {
            InputGestureCollection gestures;
            // Returns null rather than an empty collection for an unregistered name. The stored
            // collection itself is returned, so changes made to it alter the registry.
            _commandGestures.TryGetValue(commandName, out gestures);
            return gestures;
        }

        public string FormatShortcuts(string commandName)
        {
            // Null is returned only for a missing name; a name with no gestures gives String.Empty
            // instead.
            if (String.IsNullOrEmpty(commandName))
                return null;
            InputGestureCollection gestures;
            _commandGestures.TryGetValue(commandName, out gestures);
            if (gestures.IsNullOrEmpty())
                return String.Empty;
            // A single gesture is returned directly, without using the builder.
            if (gestures.Count == 1)
                return LorsaRa.UI.WPF.Helper.GetGestureText(gestures[0]);
            _stringBuilder.Clear();
            string gestureText;
            // Example: two gestures whose texts are A and B give "A | B" with the default
            // delimiter. The length check puts the delimiter only between entries, never in front
            // of the first.
            foreach (InputGesture gesture in gestures)
            {
                gestureText = LorsaRa.UI.WPF.Helper.GetGestureText(gesture);
                if (_stringBuilder.Length > 0)
                    _stringBuilder.Append(ShortcutsDelimiter);
                _stringBuilder.Append(gestureText);
            }
            return _stringBuilder.ToString();
        }

        public string FormatInfoText(string commandName, string commandText, 
            string commandDescription)
        {
            // Example: text "Save", shortcut "Ctrl+S" and description "Write" give "Save
            // (Ctrl+S)", a newline, then "Write". With no shortcut the result is "Save", a newline
            // and "Write"; with neither shortcut nor description it is just "Save".
            string shortCutInfo = null;
            if (GetCommandShortCut != null)
                shortCutInfo = GetCommandShortCut(commandName);
            if (!String.IsNullOrEmpty(shortCutInfo))
            {
                if (!String.IsNullOrEmpty(commandDescription))
                    return commandText + " (" + shortCutInfo + ")" + "\n" + commandDescription;
                return commandText + " (" + shortCutInfo + ")";
            }
            if (!String.IsNullOrEmpty(commandDescription))
                return commandText + "\n" + commandDescription;
            return commandText;
        }

        /// <summary>
        /// This field is public and static, so changing it alters every later FormatShortcuts
        /// result.
        /// </summary>
        public static string ShortcutsDelimiter = " | ";
    }
}
