/*
 * Restores a window's position, size and state from user settings and saves them again when the
 * window closes, keyed by an id given at registration. RegisterWindowStatePersistence stores the
 * window-to-id mapping and hooks Initialized and Closed. Settings are applied once the window is
 * initialized and AppInitialization reports user settings loaded; windows that are ready earlier
 * wait in _initializedWindows for UserSettingsLoaded. Both static collections are shared by every
 * registered window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.UserSettings;

namespace LorsaRa.UI.WPF
{
    public static class WindowStatePersistor
    {
        /// <summary>
        /// When true, a window closed while minimized is saved as Normal, so it does not reopen
        /// minimized.
        /// </summary>
        public static bool PersistMinimizedStateAsNormal = true;
        private static Dictionary<Window, string> _windowToId = new Dictionary<Window, string>();
        private static List<Window> _initializedWindows = new List<Window>();

        public static void RegisterWindowStatePersistence(this Window window, string windowId)
        {
            ValidationHelper.ValidateNonNullArgument(window, nameof(Window));
            ValidationHelper.ValidateNonNullArgument(windowId, nameof(windowId));

            // Registering the same window twice throws; the mapping is removed only in
            // OnWindowClosed.
            if(_windowToId.ContainsKey(window))
            {
                throw new InvalidOperationException("Window state persistance for given window is already registered.");
            }

            _windowToId[window] = windowId;

            // Settings must be applied after initialization; windows that are already initialized
            // are handled at once, and queued if user settings are not loaded yet.
            if(window.IsInitialized)
            {
                OnWindowInitialized(window, EventArgs.Empty);
            }
            else
            {
                window.Initialized += OnWindowInitialized;
            }

            window.Closed += OnWindowClosed;
        }

        private static void OnWindowInitialized(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if(!AppInitialization.Instance.IsUserSettingsLoaded())
            {
                _initializedWindows.Add(window);
                AppInitialization.Instance.UserSettingsLoaded += OnUserSettingsLoaded;
            }
            else
            {
                ConfigureWindow(window);
            }
        }

        private static void ConfigureWindow(Window window)
        {
            // If no settings are stored for the id, the window keeps its XAML or default values.
            var settings = AppInitialization.Instance.TryGetUserSettings(_windowToId[window]);
            if(settings == null)
            {
                return;
            }

            // Missing values default to NaN (and to Normal for the state), and each NaN coordinate
            // or dimension below is skipped, so a partial entry changes only what it holds;
            // Size.Empty is skipped as a whole.
            Point position = settings.GetSettingsValue<Point>("Origin", new Point(Double.NaN, Double.NaN));
            Size size = settings.GetSettingsValue<Size>("Size", new Size(Double.NaN, Double.NaN));
            WindowState state = settings.GetSettingsValue<WindowState>("State", WindowState.Normal);

            if(!Double.IsNaN(position.X))
            {
                window.Left = position.X;
            }

            if(!Double.IsNaN(position.Y))
            {
                window.Top = position.Y;
            }

            if(!size.IsEmpty && !Double.IsNaN(size.Width))
            {
                window.Width = size.Width;
            }

            if(!size.IsEmpty && !Double.IsNaN(size.Height))
            {
                window.Height = size.Height;
            }

            // Pulls a window that would open off the virtual screen back to its left edge. With
            // VirtualScreenLeft 0 and width 1920, Left 2500 lies past the right edge, and Left
            // -900 with Width 800 ends at -100, left of the edge, so both become 0. The vertical
            // check below does the same with Top and Height.
            if(!Double.IsNaN(window.Left) && !Double.IsNaN(window.Width))
            {
                if(window.Left > SystemParameters.VirtualScreenWidth + SystemParameters.VirtualScreenLeft || window.Left + window.Width < SystemParameters.VirtualScreenLeft)
                {
                    window.Left = SystemParameters.VirtualScreenLeft;
                }
            }

            if(!Double.IsNaN(window.Top) && !Double.IsNaN(window.Height))
            {
                if(window.Top > SystemParameters.VirtualScreenHeight + SystemParameters.VirtualScreenTop || window.Top + window.Height < SystemParameters.VirtualScreenTop)
                {
                    window.Top = SystemParameters.VirtualScreenTop;
                }
            }

            // A saved Maximized state on a window that has not loaded yet is applied by
            // MaximizeWindowOnLoaded, which unhooks itself after one use. Other states, or a
            // window that is already loaded, are set at once.
            if(state == WindowState.Maximized && !window.IsLoaded)
            {
                window.Loaded += MaximizeWindowOnLoaded;
            }
            else
            {
                window.WindowState = state;
            }
        }

        private static void OnUserSettingsLoaded(object sender, EventArgs e)
        {
            AppInitialization.Instance.UserSettingsLoaded -= OnUserSettingsLoaded;
            foreach(Window window in _initializedWindows)
            {
                ConfigureWindow(window);
            }
            _initializedWindows.Clear();
        }

        private static void OnWindowClosed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            string windowId = _windowToId[window];
            WindowState windowState = window.WindowState;
            if(PersistMinimizedStateAsNormal && windowState == WindowState.Minimized)
            {
                windowState = WindowState.Normal;
            }
            // Replaces the whole entry for the id with three values under the same "Origin",
            // "Size" and "State" keys that ConfigureWindow reads.
            AppInitialization.Instance.UserSettings[windowId] = new IUserSettings[] 
            {
                new ValueUserSettings<Point>("Origin", new Point(window.Left, window.Top)),
                new ValueUserSettings<Size>("Size", new Size(window.Width, window.Height)),
                new ValueUserSettings<WindowState>("State", windowState)
            };
            _windowToId.Remove(window);
            window.Initialized -= OnWindowInitialized;
            window.Closed -= OnWindowClosed;
        }

        private static void MaximizeWindowOnLoaded(object sender, RoutedEventArgs e)
        {
            (sender as Window).Loaded -= MaximizeWindowOnLoaded;
            (sender as Window).WindowState = WindowState.Maximized;
        }
    }
}
