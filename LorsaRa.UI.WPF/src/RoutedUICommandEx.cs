/*
 * Extends WPF's routed UI command with a description string and text forms of its key gestures,
 * and supplies factory methods and shared styles for the menus and toolbars that show such
 * commands. The static style properties look up application resources through the component
 * resource keys at the end of the class. Each caches the first Style it finds, so menus and
 * toolbars built here share that instance. Shortcuts joins the gesture texts, and InfoText stacks
 * Text, Shortcuts and Description on separate lines.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
    // one common class for working with UI commands which should be common throughout the whole application
    // general purpose is that RoutedUICommandEx has extended text with description.

    /// <summary>
    /// Defines an instance of an RoutedUICommand that invokes an action
    /// when it is executed. Command knows how to use menus, buttons,
    /// toolbar
    /// </summary>
    public class RoutedUICommandEx : RoutedUICommand
    {
        #region Private fields

        /// <summary>
        /// Lazily filled caches for the static style properties; a null field means the next read
        /// tries again.
        /// </summary>
        private static Style _menuItemStyle;
        private static Style _menuItemShortStyle;
        private static Style _buttonIconStyle;
        private static Style _buttonIconAndTextStyle;
        private static Style _buttonIconAndTextHorizontalStyle;
        private static Style _buttonTextStyle;
        private static Style _buttonToolbarIconStyle;
        private string _description;

        #endregion Private fields

        #region Constructors     

        /// <summary>
        /// Leaves Text, Description and the gesture list at their defaults; Description can still
        /// be set later through its setter.
        /// </summary>
        public RoutedUICommandEx()
        {
        }

        // constructor with key gestures - they are needed for menu items, so I can have everything in one object
        public RoutedUICommandEx(string text, string description, string name, Type ownerType, InputGestureCollection inputGestures)
            : base(text, name, ownerType, inputGestures)
        {
            Description = description;
        }

        /// <summary>
        /// When no gestures are passed, the base gets null rather than an empty
        /// InputGestureCollection, e.g. new RoutedUICommandEx("Save", "Saves the file", "Save",
        /// typeof(App)).
        /// </summary>
        public RoutedUICommandEx(string text, string description, string name, Type ownerType, params InputGesture[] inputGestures)
            : base(text, name, ownerType, inputGestures.Length == 0 ? null : new InputGestureCollection(inputGestures))
        {
            Description = description;
        }

        #endregion Constructors

        #region Static resources

        public static Style MenuItemStyle
        {
            get
            {
                // While Application.Current is null this returns null without caching. Otherwise
                // FindResource searches the application resources and throws if the key is
                // missing. The as cast turns a non-Style entry into null, which is looked up again
                // on the next read.
                if (_menuItemStyle == null && Application.Current != null)
                    _menuItemStyle = Application.Current.FindResource(MenuItemStyleKey) as Style;

                return _menuItemStyle;
            }
        }

        public static Style MenuItemShortStyle
        {
            get
            {
                if (_menuItemShortStyle == null && Application.Current != null)
                    _menuItemShortStyle = Application.Current.FindResource(MenuItemShortStyleKey) as Style;

                return _menuItemShortStyle;
            }
        }

        public static Style ButtonIconStyle
        {
            get
            {
                if (_buttonIconStyle == null && Application.Current != null)
                    _buttonIconStyle = Application.Current.FindResource(ButtonIconStyleKey) as Style;

                return _buttonIconStyle;
            }
        }

        public static Style ButtonTextStyle
        {
            get
            {
                if (_buttonTextStyle == null && Application.Current != null)
                    _buttonTextStyle = Application.Current.FindResource(ButtonTextStyleKey) as Style;

                return _buttonTextStyle;
            }
        }

        public static Style ButtonIconAndTextStyle
        {
            get
            {
                if (_buttonIconAndTextStyle == null && Application.Current != null)
                    _buttonIconAndTextStyle = Application.Current.FindResource(ButtonIconAndTextStyleKey) as Style;

                return _buttonIconAndTextStyle;
            }
        }

        public static Style ButtonIconAndTextHorizontalStyle
        {
            get
            {
                if (_buttonIconAndTextHorizontalStyle == null && Application.Current != null)
                    _buttonIconAndTextHorizontalStyle = Application.Current.FindResource(ButtonIconAndTextHorizontalStyleKey) as Style;

                return _buttonIconAndTextHorizontalStyle;
            }
        }

        public static Style ButtonToolbarIconStyle
        {
            get
            {
                // This style is built in code, not looked up, and only once ButtonIconStyle
                // resolves. It is a Button style based on ToolBar's own button style, and
                // MergeWith copies ButtonIconStyle's BasedOn chain, resources, setters and
                // triggers into it, so the icon style's setters override the toolbar look.
                if (_buttonToolbarIconStyle == null && ButtonIconStyle != null)
                {
                    Style buttonIconStyle = ButtonIconStyle;

                    _buttonToolbarIconStyle = new Style(typeof(Button), Application.Current.FindResource(ToolBar.ButtonStyleKey) as Style);
                    buttonIconStyle.MergeWith(_buttonToolbarIconStyle);
                }

                return _buttonToolbarIconStyle;
            }
        }

        #endregion Static resources

        #region RoutedUICommandEx Members

        // Text to use as a description of the command - in case of main menu items, these descriptions show up in main window status bar
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        // a shortcut - gestures are registered with command, I need text format
        public string Shortcuts
        {
            get
            {
                // No gestures give null and one gives its text directly. Several are joined with
                // ShortcutsDelimiter: gesture texts A, B and C give "A | B | C" with the default
                // delimiter.
                if (InputGestures.Count == 0)
                    return null;
                else
                    if (InputGestures.Count == 1)
                        return Helper.GetGestureText(InputGestures[0]);
                    else
                    {
                        StringBuilder shortcuts = new StringBuilder();
                        foreach (InputGesture gesture in InputGestures)
                        {
                            string accessor = Helper.GetGestureText(gesture);
                            // The delimiter goes only before the second and later entries, so
                            // there is no leading or trailing separator.
                            if (shortcuts.Length > 0)
                                shortcuts.Append(ShortcutsDelimiter);
                            shortcuts.Append(accessor);
                        }
                        return shortcuts.ToString();
                    }
            }
        }

        // Info - command + shortcut
        public string InfoText
        {
            get
            {
                // Each part is added only when non-empty, one per line: Text "Open", no gestures
                // and Description "Opens a file" give "Open\nOpens a file". Shortcuts is rebuilt
                // on each read.
                if (!String.IsNullOrEmpty(Shortcuts))
                {
                    if (!String.IsNullOrEmpty(Description))
                        return Text + "\n" + Shortcuts + "\n" + Description;
                    else
                        return Text + "\n" + Shortcuts;
                }
                else
                    if (!String.IsNullOrEmpty(Description))
                        return Text + "\n" + Description;
                    else
                        return Text;
            }
        }

        #endregion RoutedUICommandEx Members

        #region RoutedUICommandEx Static Members

        /// <summary>
        /// This field is public and mutable, so assigning it changes the separator for every later
        /// Shortcuts read on all commands.
        /// </summary>
        public static string ShortcutsDelimiter = " | ";

        //---------------------------------------------------------------------
        //
        // Form methods
        //
        //---------------------------------------------------------------------

        // toolbar factory method
        public static ToolBar CreateToolbar(object header, Dock dock)
        {
            ToolBar toolbar = new ToolBar();

            // Continue lets Tab move through the toolbar's items and then on to the next element,
            // instead of cycling inside the toolbar.
            KeyboardNavigation.SetTabNavigation(toolbar, KeyboardNavigationMode.Continue);

            toolbar.Header = header;
            DockPanel.SetDock(toolbar, dock);

            // styles
            toolbar.Resources.Add(typeof(System.Windows.Controls.Primitives.RepeatButton), ButtonIconStyle);
            // The RepeatButton entry acts as an implicit style, and the four ToolBar keys replace
            // the styles ToolBar normally gives its buttons, toggle buttons, check boxes and radio
            // buttons. All of them therefore render with ButtonIconStyle; if that style is still
            // null, null entries are added.
            toolbar.Resources.Add(ToolBar.ButtonStyleKey, ButtonIconStyle);
            toolbar.Resources.Add(ToolBar.ToggleButtonStyleKey, ButtonIconStyle);
            toolbar.Resources.Add(ToolBar.CheckBoxStyleKey, ButtonIconStyle);
            toolbar.Resources.Add(ToolBar.RadioButtonStyleKey, ButtonIconStyle);
            // I need toolbar to be focusable, otherwise it will skip it with Tab / Shift + Tab
            toolbar.Focusable = true;

            return toolbar;
        }

        //---------------------------------------------------------------------
        //
        // Menu methods
        //
        //---------------------------------------------------------------------

        public static TMenu CreateMenu<TMenu>() where TMenu : System.Windows.Controls.Primitives.MenuBase, new()
        {
            // Initialize menu - add default styles
            TMenu menu = new TMenu();

            // Makes MenuItemStyle the implicit style for MenuItem inside this menu, so items added
            // later pick it up without setting Style. TMenu may be any MenuBase type with a
            // parameterless constructor, such as Menu or ContextMenu.
            menu.Resources.Add(typeof(MenuItem), MenuItemStyle);

            return menu;
        }
        #endregion RoutedUICommandEx Static Members

        //---------------------------------------------------------------------
        // resource keys
        //---------------------------------------------------------------------
        public static ResourceKey MenuItemStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "MenuItemStyle");
        /// <summary>
        /// Each key pairs this type with an ID string, and the XAML resource that defines the style
        /// must use the same pair for FindResource to match. ButtonToolbarIconStyle has no key
        /// because it is built in code.
        /// </summary>
        public static ResourceKey MenuItemShortStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "MenuItemShortStyle");
        public static ResourceKey ButtonIconStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "ButtonIconStyle");
        public static ResourceKey ButtonIconAndTextStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "ButtonIconAndTextStyle");
        public static ResourceKey ButtonIconAndTextHorizontalStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "ButtonIconAndTextHorizontalStyle");
        public static ResourceKey ButtonTextStyleKey = new ComponentResourceKey(typeof(RoutedUICommandEx), "ButtonTextStyle");
    }
}
