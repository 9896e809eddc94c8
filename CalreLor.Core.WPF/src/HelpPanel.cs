/*
 * A WPF control that shows help content and can be dismissed for good. When it initializes, it
 * reads the "DisabledPanels" list from the "HelpPanel" user-settings group and collapses itself if
 * its Id is in that list. Closing it collapses it and appends its Id to that list, so later panels
 * with the same Id start collapsed. A panel without an Id can still be closed, but the close is
 * not remembered.
 */
using LorsaRa.Common;
using LorsaRa.UI.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalreLor.Core.WPF
{
    using Helper = LorsaRa.Common.UserSettings.Helper;
    using UserSettings = LorsaRa.Common.UserSettings;

    public class HelpPanel : Control
    {
        #region dependency properties

        public static readonly DependencyProperty IdProperty;
        public static readonly DependencyProperty ContentProperty;

        static HelpPanel()
        {
            // Id defaults to null, and a null or empty Id turns off both the lookup at start-up
            // and the saving on close.
            IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(HelpPanel)
                , new PropertyMetadata(null));
            ContentProperty = DependencyProperty.Register("Content", typeof(Object)
                , typeof(HelpPanel), new PropertyMetadata(null));
            // Makes WPF look up the default style keyed by HelpPanel itself rather than the one
            // for Control, which is where the panel's look comes from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpPanel),
                 new FrameworkPropertyMetadata(typeof(HelpPanel)));
        }

        #endregion dependency properties

        #region constructors and destructors

        public HelpPanel()
        {
            // The binding is added per instance, so a Close command raised inside this panel is
            // handled by this panel.
            CommandBindings.Add(new CommandBinding(CommandHelper.CloseCommand, OnClose));
        }

        #endregion constructors and destructors

        #region properties

        public String Id
        {
            get => (String)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public Object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Runs once, after properties set in markup are applied. An Id that changes later is not
        /// checked again.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            String id = Id;
            if (String.IsNullOrEmpty(id))
                return;
            IEnumerable<UserSettings.IUserSettings> helpPanelSettings = null;
            // If the settings group or the list is missing, the panel stays visible.
            if (AppInitialization<CalreLorInitialization>.Instance.UserSettings.TryGetValue("HelpPanel", out helpPanelSettings))
            {
                List<String> panelIds
                    = Helper.GetSettingsValue<List<String>>(helpPanelSettings, "DisabledPanels", null);
                if (panelIds != null && panelIds.Contains(id))
                    Visibility = Visibility.Collapsed;
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // The panel collapses before the Id check, so it hides even when there is nothing to
            // save.
            Visibility = Visibility.Collapsed;
            if (String.IsNullOrEmpty(Id))
                return;
            List<String> ids = null;
            IEnumerable<UserSettings.IUserSettings> helpPanelSettings = null;
            if (AppInitialization<CalreLorInitialization>.Instance.UserSettings.TryGetValue("HelpPanel", out helpPanelSettings))
            {
                ids = Helper.GetSettingsValue<List<String>>(helpPanelSettings, "DisabledPanels", null);
            }
            // The stored list gets this Id appended, or a new one-item list is made. For example,
            // stored ["a"] plus closing panel "b" saves ["a","b"].
            if (ids != null)
                ids.Add(Id);
            else
            {
                ids = new List<String>();
                ids.Add(Id);
            }
            UserSettings.ValueUserSettings<List<String>> disabledIds
                = new UserSettings.ValueUserSettings<List<String>>("DisabledPanels", ids);
            // Assigns a one-element array to "HelpPanel", so afterward the group holds only the
            // DisabledPanels setting.
            AppInitialization<CalreLorInitialization>.Instance.UserSettings["HelpPanel"] = new UserSettings.IUserSettings[] { disabledIds };
        }

        #endregion methods
    }
}
