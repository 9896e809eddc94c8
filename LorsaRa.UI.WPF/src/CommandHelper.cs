/*
 * Defines shared routed commands with resource-based text and default gestures, plus extension
 * helpers that register command and input bindings either for a whole class through CommandManager
 * or on one element's InputBindings. The CommandSource attached property lets a ButtonBase or
 * MenuItem take its Command, CommandParameter and CommandTarget from another ICommandSource. Its
 * change callback copies those values onto the control and mirrors the command's gestures as input
 * bindings, removing the previous source's bindings first. For menu items these bindings go on the
 * enclosing menu when one is found.
 */
namespace LorsaRa.UI.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;

    public static class CommandHelper
    {
        #region common data
        /// <summary>
        /// Each command gets its text from ResourceValue by a resource key, here "Set", and is
        /// owned by CommandHelper; this one is given no gestures.
        /// </summary>
        public static readonly RoutedUICommandEx SetCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Set"), null, "Set", typeof(CommandHelper));
        public static readonly RoutedUICommandEx InsertBeforeCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("InsertBefore"), null, "Insert Before", typeof(CommandHelper), new InputGestureCollection());
        public static readonly RoutedUICommandEx InsertAfterCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("InsertAfter"), null, "Insert After", typeof(CommandHelper), new InputGestureCollection());
        /// <summary>
        /// Insert is the default shortcut for adding, while Ctrl+Insert is taken by
        /// AddToLowerLevelCommand below.
        /// </summary>
        public static readonly RoutedUICommandEx AddCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Add"), null, "Add", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Insert)
            });

        public static readonly RoutedUICommandEx AddToLowerLevelCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("AddToLowerLevel"), null, "AddToLowerLevel", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Insert, ModifierKeys.Control)
            });

        /// <summary>
        /// Enter is also the gesture of OKCommand further down.
        /// </summary>
        public static readonly RoutedUICommandEx ApplyCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Apply"), null, "Apply", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Enter)
            });
        public static readonly RoutedUICommandEx RemoveCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Remove"), null, "Remove", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Delete)
            });

        public static readonly RoutedUICommandEx RemoveAllCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("RemoveAll"), null, "RemoveAll", typeof(CommandHelper), new InputGestureCollection());

        /// <summary>
        /// Editing is reachable both by F2 and by a left double click, because the gesture
        /// collection accepts mouse gestures as well as key gestures.
        /// </summary>
        public static readonly RoutedUICommandEx EditCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Edit"), null, "Edit", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.F2),
                new MouseGesture(MouseAction.LeftDoubleClick)
            });
        public static readonly RoutedUICommandEx ViewCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("View"), null, "View", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.F3)
            });
        public static readonly RoutedUICommandEx PropertiesCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Properties"), null, "Properties", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.F4)
            });
        public static readonly RoutedUICommandEx RefreshCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Refresh"), null, "Refresh", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.F5)
            });
        public static readonly RoutedUICommandEx SelectCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Select"), null, "Select", typeof(CommandHelper));
        public static readonly RoutedUICommandEx SelectAllCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("SelectAll"), null, "SelectAll", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.A, ModifierKeys.Control)
            });
        /// <summary>
        /// Ctrl+A selects all and Ctrl+Shift+A selects none; KeyGesture matches the exact modifier
        /// set, so the two do not overlap.
        /// </summary>
        public static readonly RoutedUICommandEx SelectNoneCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("SelectNone"), null, "SelectNone", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift)
            });
        public static readonly RoutedUICommandEx InvertSelectionCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("InvertSelection"), null, "InvertSelection", typeof(CommandHelper));
        public static readonly RoutedUICommandEx SearchCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Search"), null, "Search", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.F, ModifierKeys.Control)
            });
        /// <summary>
        /// Ctrl combined with the Up, Down, Home and End keys drives the four movement commands
        /// that follow.
        /// </summary>
        public static readonly RoutedUICommandEx UpCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Up"), null, "Up", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Up, ModifierKeys.Control)
            });
        public static readonly RoutedUICommandEx DownCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Down"), null, "Down", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Down, ModifierKeys.Control)
            });
        public static readonly RoutedUICommandEx HomeCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ToHome"), null, "Home", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Home, ModifierKeys.Control)
            });
        public static readonly RoutedUICommandEx EndCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ToEnd"), null, "End", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.End, ModifierKeys.Control)
            });

        public static readonly RoutedUICommandEx ClearCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Clear"), null, "Clear", typeof(CommandHelper));
        /// <summary>
        /// The clone command shows the text stored under the "Copy" resource key.
        /// </summary>
        public static readonly RoutedUICommandEx CloneCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Copy"), null, "Clone", typeof(CommandHelper));
        public static readonly RoutedUICommandEx CloseCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Close"), null, "Close", typeof(CommandHelper));

        /// <summary>
        /// Escape cancels; here the gesture is passed as an InputGesture array instead of an
        /// InputGestureCollection.
        /// </summary>
        public static readonly RoutedUICommandEx CancelCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Cancel"), null, "Cancel", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Escape) });

        public static readonly RoutedUICommandEx OKCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("OK"), null, "OK", typeof(CommandHelper), new InputGestureCollection()
            {
                new KeyGesture(Key.Enter)
            });

        public static readonly RoutedUICommandEx CollapseAllCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("CollapseAll"), null, "CollapseAll", typeof(CommandHelper));
        public static readonly RoutedUICommandEx ExpandAllCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ExpandAll"), null, "ExpandAll", typeof(CommandHelper));
        public static readonly RoutedUICommandEx BackCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("Back"), null, "Back", typeof(CommandHelper));

        #endregion common data

        /// <summary>
        /// Registers a class command binding for T, so it applies to every instance of T without
        /// touching each element's CommandBindings.
        /// </summary>
        public static void RegisterFor<T>(this CommandBinding commandBinding)
        {
            CommandManager.RegisterClassCommandBinding(typeof(T), commandBinding);
        }

        /// <summary>
        /// Returns the InputBindings collection of the three WPF element kinds that own one. A null
        /// element goes to ValidationHelper first, and any other DependencyObject, such as a
        /// Freezable, gets an ArgumentException.
        /// </summary>
        public static InputBindingCollection InputBindings(this DependencyObject element)
        {
            ValidationHelper.ValidateNonNullArgument(element, "element");

            InputBindingCollection bindings;
            if (element is UIElement)
                bindings = (element as UIElement).InputBindings;
            else if (element is UIElement3D)
                bindings = (element as UIElement3D).InputBindings;
            else if (element is ContentElement)
                bindings = (element as ContentElement).InputBindings;
            else
                throw new ArgumentException("Element must be UIElement or UIElement3D or ContentElement", "element");

            return bindings;
        }

        public static void RegisterFor<T>(this InputBinding inputBinding)
        {
            CommandManager.RegisterClassInputBinding(typeof(T), inputBinding);
        }

        /// <summary>
        /// Creates one InputBinding per gesture of the command, each carrying the same parameter
        /// and target, and registers it for class T. For example, RefreshCommand yields one F5
        /// binding, and a command without gestures registers nothing.
        /// </summary>
        public static void RegisterInputGesturesFor<T>(this RoutedCommand command, object commandParameter = null, IInputElement commandTarget = null)
        {
            ValidationHelper.ValidateNonNullArgument(command, "command");

            // Cast is needed because InputGestureCollection is a non-generic collection.
            foreach (var inputBinding in from g in command.InputGestures.Cast<InputGesture>()
                                         select new InputBinding(command, g)
                                         {
                                             CommandParameter = commandParameter,
                                             CommandTarget = commandTarget
                                         })
                RegisterFor<T>(inputBinding);
        }

        /// <summary>
        /// Adds the binding to the element's own InputBindings, or removes it when register is
        /// false; the element goes through InputBindings(element), so unsupported element types
        /// throw there.
        /// </summary>
        public static void RegisterFor(this InputBinding inputBinding, DependencyObject element, bool register = true)
        {
            ValidationHelper.ValidateNonNullArgument(inputBinding, "inputBinding");

            InputBindingCollection bindings = InputBindings(element);
            if (register)
                bindings.Add(inputBinding);
            else
                bindings.Remove(inputBinding);
        }

        #region dependency properties

        /// <summary>
        /// The work happens in the change callback: setting this property on a ButtonBase or
        /// MenuItem links that control to another command source.
        /// </summary>
        public static readonly DependencyProperty CommandSourceProperty =
            DependencyProperty.RegisterAttached("CommandSource",
                                                typeof(ICommandSource),
                                                typeof(CommandHelper),
                                                new UIPropertyMetadata(new PropertyChangedCallback(OnCommandSourceChanged)));

        public static ICommandSource GetCommandSource(DependencyObject obj)
        {
            return (ICommandSource)obj.GetValue(CommandSourceProperty);
        }

        public static void SetCommandSource(DependencyObject obj, ICommandSource value)
        {
            obj.SetValue(CommandSourceProperty, value);
        }
        #endregion dependency properties

        #region private methods
        static void OnCommandSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            // Only UIElements that are themselves command sources are handled, and anything else
            // is ignored silently. UIElement command sources other than ButtonBase or MenuItem
            // reach SetCommandSourceProperties and throw.
            if (element == null || !(element is ICommandSource))
                // it is a common DependencyObject again so I can't do anything in a typed way here
                return;

            ICommandSource oldCommandSource = e.OldValue as ICommandSource;
            if (oldCommandSource != null)
                // I want to get rid of the previous Command instance
                Register(false, element, oldCommandSource);

            // Setting the property to null still runs this step, clearing Command,
            // CommandParameter and CommandTarget on the control, but registers nothing.
            ICommandSource commandSource = e.NewValue as ICommandSource;
            // get the command and set as the value of the Command dependency property
            SetCommandSourceProperties(element, commandSource);

            if (commandSource != null)
                Register(true, element, commandSource);
        }

        /// <summary>
        /// Sets the Command, CommandParameter and CommandTarget properties on the element (a button or a menu item)
        /// to the associated properties of the given command source.
        /// </summary>
        static void SetCommandSourceProperties(UIElement element, ICommandSource source)
        {
            // Each of the two supported control types has its own three dependency properties;
            // picking them here lets the same SetValue calls below serve both.
            DependencyProperty commandPropertyProperty;
            DependencyProperty commandParameterProperty;
            DependencyProperty commandTargetProperty;

            if (element is ButtonBase)
            {
                // it is a button
                commandPropertyProperty = ButtonBase.CommandProperty;
                commandParameterProperty = ButtonBase.CommandParameterProperty;
                commandTargetProperty = ButtonBase.CommandTargetProperty;
            }
            else if (element is MenuItem)
            {
                // it is a menu item
                commandPropertyProperty = MenuItem.CommandProperty;
                commandParameterProperty = MenuItem.CommandParameterProperty;
                commandTargetProperty = MenuItem.CommandTargetProperty;
            }
            else
                throw new ArgumentException("CommandHelper.CommandSource can be set only to ButtonBase or MenuItem.", "element");

            // Parameter and target are set before Command, so when the new command makes the
            // control query CanExecute it already sees the new parameter and target.
            element.SetValue(commandParameterProperty,
                             source != null ?
                                 source.CommandParameter :
                                 null);

            element.SetValue(commandTargetProperty,
                             source != null ?
                                 source.CommandTarget :
                                 null);

            element.SetValue(commandPropertyProperty,
                             source != null ?
                                 source.Command :
                                 null);
        }

        /// <summary>
        /// Called with false for the old source and true for the new one, each time with the
        /// control the property was set on.
        /// </summary>
        static void Register(bool register, UIElement element, ICommandSource commandSource)
        {
            // Only the command is tested: a source whose Command is null or a plain ICommand adds
            // and removes nothing.
            RoutedCommand command = commandSource.Command as RoutedCommand;
            if (command == null)
            {
                // only routed commands carry input gestures
                return;
            }

            if (element is MenuItem)
            {
                // For a menu item, the target collection moves up to the MenuBase returned by
                // Helper.FindParent, if there is one, so adding and removing both work on that
                // menu's InputBindings.
                MenuBase menu = Helper.FindParent<MenuBase>(element);
                if (menu != null)
                    // if we have menu found for the menu item, attach the gesture to the menu
                    element = menu;
            }

            InputBindingCollection bindings = element.InputBindings;

            // With EditCommand, for example, two bindings are handled: one for F2 and one for the
            // left double click.
            foreach (InputGesture gesture in command.InputGestures)
            {
                // adding/removing an input binding that shares the same gesture and command and the same target as of the added/removed ICommandSource

                if (register)
                {
                    // New bindings take the parameter and target the source has at this moment, so
                    // later changes on the source do not reach these bindings.
                    InputBinding binding = new InputBinding(commandSource.Command, gesture);
                    binding.CommandParameter = commandSource.CommandParameter;
                    binding.CommandTarget = commandSource.CommandTarget;
                    bindings.Add(binding);
                }
                else
                {
                    // Removal matches by command, by the same gesture object taken from
                    // command.InputGestures, and by target, but not by parameter; each == here
                    // compares references.
                    LorsaRa.Common.Collections.Helper.Remove(bindings, b => b is InputBinding ib && ib.Command == commandSource.Command && ib.Gesture == gesture && ib.CommandTarget == commandSource.CommandTarget);
                }
            }
        }
        #endregion private methods
    }
}
