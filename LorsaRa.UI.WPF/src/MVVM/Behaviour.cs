using LorsaRa.Common.MVVM;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRa.UI.WPF.MVVM
{
    /// <summary>
    /// Holds attached properties that route WPF events to ICommand instances on the view model.
    /// Each property adds its handler when it is set to a command and removes it when it is set to
    /// anything else.
    /// </summary>
    public class Behaviour
    {
        #region MouseEnter

        /// <summary>
        /// The mouse enter command property.
        /// </summary>
        public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.RegisterAttached(
          "MouseEnterCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(MouseEnterCommandChanged));


        /// <summary>
        /// Sets the mouse enter command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMouseEnterCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseEnterCommandProperty, value);
        }


        /// <summary>
        /// Returns the mouse enter command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetMouseEnterCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseEnterCommandProperty);
        }


        /// <summary>
        /// Detects when MouseEnter Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MouseEnterCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This assumes d is a FrameworkElement. Setting the property on any other UIElement
            // throws a NullReferenceException here. The same pattern holds for the MouseLeave,
            // MouseUp, MouseDown, KeyUp, KeyDown and PreviewKeyDown handlers below.
            var control = d as FrameworkElement;
            // Any earlier subscription is removed before adding, so replacing one command with
            // another keeps a single subscription.
            if (e.NewValue is ICommand)
            {
                control.MouseEnter -= OnMouseEnter;
                control.MouseEnter += OnMouseEnter;
            }
            else
            {
                control.MouseEnter -= OnMouseEnter;
            }
        }


        /// <summary>
        /// Called when the control's mouse enter event is raised. It attempts to invoke the mouse enter command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseEnter(object sender, MouseEventArgs e)
        {
            var command = GetMouseEnterCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region MouseLeave

        /// <summary>
        /// The mouse leave command property.
        /// </summary>
        public static readonly DependencyProperty MouseLeaveCommandProperty = DependencyProperty.RegisterAttached(
          "MouseLeaveCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(MouseLeaveCommandChanged));


        /// <summary>
        /// Sets the mouse leave command property.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMouseLeaveCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseLeaveCommandProperty, value);
        }


        /// <summary>
        /// Returns the mouse leave command property
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetMouseLeaveCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseLeaveCommandProperty);
        }

        /// <summary>
        /// Detects when MouseLeave Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MouseLeaveCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.MouseLeave -= OnMouseLeave;
                control.MouseLeave += OnMouseLeave;
            }
            else
            {
                control.MouseLeave -= OnMouseLeave;
            }
        }


        /// <summary>
        /// Called when the control's mouse leave event is raised. It attempts to invoke the mouse leave command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var command = GetMouseLeaveCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region MouseDoubleClicked

        /// <summary>
        /// The mouse double clicked command property.
        /// </summary>
        public static readonly DependencyProperty MouseDoubleClickedCommandProperty = DependencyProperty.RegisterAttached(
          "MouseDoubleClickedCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(MouseDoubleClickedCommandChanged));


        /// <summary>
        /// Sets the mouse double clicked command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMouseDoubleClickedCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseDoubleClickedCommandProperty, value);
        }


        /// <summary>
        /// Returns the mouse double clicked command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetMouseDoubleClickedCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseDoubleClickedCommandProperty);
        }


        /// <summary>
        /// Detects when MouseDoubleClicked Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MouseDoubleClickedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A Control has a real MouseDoubleClick event. Other UIElements fall back to MouseDown
            // and check ClickCount themselves.
            if (d is Control)
            {
                var control = d as Control;
                if (e.NewValue is ICommand)
                {
                    control.MouseDoubleClick -= OnControlMouseDoubleClicked;
                    control.MouseDoubleClick += OnControlMouseDoubleClicked;
                }
                else
                {
                    control.MouseDoubleClick -= OnControlMouseDoubleClicked;
                }
                // For a Control, only MouseDoubleClick is used, so the command never runs twice
                // for one double click.
                return;
            }
            else
            {
                var element = d as UIElement;
                if (element != null)
                {
                    if (e.NewValue is ICommand)
                    {
                        element.MouseDown -= OnUIElementMouseDoubleClicked;
                        element.MouseDown += OnUIElementMouseDoubleClicked;
                    }
                    else
                    {
                        element.MouseDown -= OnUIElementMouseDoubleClicked;
                    }
                }
            }
        }


        /// <summary>
        /// Called when the control's double clicked event is raised. It attempts to invoke the mouse double clicked command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnControlMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A Control's MouseDoubleClick fires for any button, so only the left button is passed
            // on to the command.
            if (e.ChangedButton == MouseButton.Left)
            {
                var command = GetMouseDoubleClickedCommand(sender as FrameworkElement);
                if (command != null && command.CanExecute(e))
                    command.Execute(e);
            }
        }


        /// <summary>
        /// Handles double clicks for elements that are not Controls. The command is read through a
        /// FrameworkElement cast, so a plain UIElement gets a null command and nothing runs.
        /// </summary>
        private static void OnUIElementMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // ClickCount of 2 marks the second press of a double click. A third quick press gives
            // 3 and is ignored.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                var command = GetMouseDoubleClickedCommand(sender as FrameworkElement);
                if (command != null && command.CanExecute(e))
                    command.Execute(e);
            }
        }

        #endregion


        #region MouseUp

        /// <summary>
        /// The mouse up command property
        /// </summary>
        public static readonly DependencyProperty MouseUpCommandProperty = DependencyProperty.RegisterAttached(
          "MouseUpCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(MouseUpCommandChanged));


        /// <summary>
        /// Sets the mouse up command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMouseUpCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseUpCommandProperty, value);
        }


        /// <summary>
        /// Returns the mouse up command
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ICommand GetMouseUpCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseUpCommandProperty);
        }


        /// <summary>
        /// Detects when MouseUp Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MouseUpCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.MouseUp -= OnMouseUp;
                control.MouseUp += OnMouseUp;
            }
            else
            {
                control.MouseUp -= OnMouseUp;
            }
        }


        /// <summary>
        /// Called when the control's mouse up event is raised. It attempts to invoke the mouse up command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var command = GetMouseUpCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region MouseDown

        /// <summary>
        /// The mouse down command property
        /// </summary>
        public static readonly DependencyProperty MouseDownCommandProperty = DependencyProperty.RegisterAttached(
          "MouseDownCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(MouseDownCommandChanged));


        /// <summary>
        /// Sets the mouse down command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetMouseDownCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseDownCommandProperty, value);
        }


        /// <summary>
        /// Returns the mouse down command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetMouseDownCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseDownCommandProperty);
        }


        /// <summary>
        /// Detects when MouseDown Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MouseDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.MouseDown -= OnMouseDown;
                control.MouseDown += OnMouseDown;
            }
            else
            {
                control.MouseDown -= OnMouseDown;
            }
        }


        /// <summary>
        /// Called when the control's mouse down event is raised. It attempts to invoke the mouse down command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var command = GetMouseDownCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region KeyUp

        /// <summary>
        /// The key up event
        /// </summary>
        public static readonly DependencyProperty KeyUpCommandProperty = DependencyProperty.RegisterAttached(
          "KeyUpCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(KeyUpCommandChanged));


        /// <summary>
        /// Sets the key up command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetKeyUpCommand(UIElement element, ICommand value)
        {
            element.SetValue(KeyUpCommandProperty, value);
        }


        /// <summary>
        /// Returns the key up command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetKeyUpCommand(UIElement element)
        {
            return (ICommand)element.GetValue(KeyUpCommandProperty);
        }


        /// <summary>
        /// Detects when KeyUp Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void KeyUpCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.KeyUp -= OnKeyUp;
                control.KeyUp += OnKeyUp;
            }
            else
            {
                control.KeyUp -= OnKeyUp;
            }
        }


        /// <summary>
        /// Called when the key up event is raised. It attempts to invoke the key up command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyUp(object sender, KeyEventArgs e)
        {
            var command = GetKeyUpCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region KeyDown

        /// <summary>
        /// The key down event
        /// </summary>
        public static readonly DependencyProperty KeyDownCommandProperty = DependencyProperty.RegisterAttached(
          "KeyDownCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(KeyDownCommandChanged));


        /// <summary>
        /// Sets the key down command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetKeyDownCommand(UIElement element, ICommand value)
        {
            element.SetValue(KeyDownCommandProperty, value);
        }


        /// <summary>
        /// Returns the key down command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetKeyDownCommand(UIElement element)
        {
            return (ICommand)element.GetValue(KeyDownCommandProperty);
        }


        /// <summary>
        /// Detects when KeyDown Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void KeyDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.KeyDown -= OnKeyDown;
                control.KeyDown += OnKeyDown;
            }
            else
            {
                control.KeyDown -= OnKeyDown;
            }
        }


        /// <summary>
        /// Called when the key down event is raised. It attempts to invoke the key down command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            var command = GetKeyDownCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region PreviewKeyDown

        /// <summary>
        /// The Preview key down event
        /// </summary>
        public static readonly DependencyProperty PreviewKeyDownCommandProperty = DependencyProperty.RegisterAttached(
          "PreviewKeyDownCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(PreviewKeyDownCommandChanged));


        /// <summary>
        /// Sets the preview key down command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetPreviewKeyDownCommand(UIElement element, ICommand value)
        {
            element.SetValue(PreviewKeyDownCommandProperty, value);
        }


        /// <summary>
        /// Returns the preview key down command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetPreviewKeyDownCommand(UIElement element)
        {
            return (ICommand)element.GetValue(PreviewKeyDownCommandProperty);
        }


        /// <summary>
        /// Detects when PreviewKeyDown Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PreviewKeyDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                control.PreviewKeyDown -= OnPreviewKeyDown;
                control.PreviewKeyDown += OnPreviewKeyDown;
            }
            else
            {
                control.PreviewKeyDown -= OnPreviewKeyDown;
            }
        }


        /// <summary>
        /// Called when the PreviewKeyDown event is raised. It attempts to invoke the PreviewKeyDown command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var command = GetPreviewKeyDownCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region RowDoubleClicked

        /// <summary>
        /// The row double clicked command property.
        /// </summary>
        public static readonly DependencyProperty RowDoubleClickedCommandProperty = DependencyProperty.RegisterAttached(
          "RowDoubleClickedCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(RowDoubleClickedCommandChanged));


        /// <summary>
        /// Sets the row double clicked command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetRowDoubleClickedCommand(UIElement element, ICommand value)
        {
            element.SetValue(RowDoubleClickedCommandProperty, value);
        }


        /// <summary>
        /// Returns the row double clicked command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand GetRowDoubleClickedCommand(UIElement element)
        {
            return (ICommand)element.GetValue(RowDoubleClickedCommandProperty);
        }


        /// <summary>
        /// Detects when RowDoubleClicked Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void RowDoubleClickedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (e.NewValue is ICommand)
            {
                // RowDoubleClickedEvent is a routed event, so this element receives it from any
                // descendant row that raises it, not only from itself.
                element.RemoveHandler(PropertyTable.RowDoubleClickedEvent, new RoutedEventHandler(OnRowDoubleClicked));
                element.AddHandler(PropertyTable.RowDoubleClickedEvent, new RoutedEventHandler(OnRowDoubleClicked));
            }
            else
            {
                // RemoveHandler matches by delegate target and method, so a new delegate built
                // from the same static method removes the one added earlier.
                element.RemoveHandler(PropertyTable.RowDoubleClickedEvent, new RoutedEventHandler(OnRowDoubleClicked));
            }
        }


        /// <summary>
        /// Called when the grid's DoubleClicked event is raised. It attempts to invoke the RowDoubleClicked command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnRowDoubleClicked(object sender, RoutedEventArgs e)
        {
            var command = GetRowDoubleClickedCommand(sender as UIElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region ComboBox DropDownOpened

        /// <summary>
        /// The combo box drop down opened command property.
        /// </summary>
        public static readonly DependencyProperty ComboBoxOpenedCommandProperty =
        DependencyProperty.RegisterAttached(
        "ComboBoxOpenedCommand",
        typeof(ICommand),
        typeof(Behaviour),
        new FrameworkPropertyMetadata(
          ComboBoxOpenedCommandChanged));


        /// <summary>
        /// Sets the ComboBoxOpenedCommand command.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetComboBoxOpenedCommand(UIElement element, ICommand value)
        {
            element.SetValue(ComboBoxOpenedCommandProperty, value);
        }


        /// <summary>
        /// Returns the ComboBoxOpenedCommand command.
        /// </summary>
        /// <param name="element"></param>
        public static ICommand ComboBoxOpenedCommand(UIElement element)
        {
            return (ICommand)element.GetValue(ComboBoxOpenedCommandProperty);
        }


        /// <summary>
        /// Detects when DropDown of ComboBox Command Property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void ComboBoxOpenedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything other than a ComboBox is silently ignored.
            var control = d as ComboBox;
            if (control == null)
                return;

            if (e.NewValue is ICommand)
            {
                control.DropDownOpened -= OnComboBoxDropDownOpened;
                control.DropDownOpened += OnComboBoxDropDownOpened;
            }
            else
            {
                control.DropDownOpened -= OnComboBoxDropDownOpened;
            }
        }


        /// <summary>
        /// Called when the DropDownOpened event is raised. It attempts to invoke the command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void OnComboBoxDropDownOpened(object sender, EventArgs e)
        {
            var command = ComboBoxOpenedCommand(sender as ComboBox);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }
        #endregion


        #region GotFocusCommand

        //
        //  We will trigger when 'GotFocusCommand' takes a value.
        // 
        public static readonly DependencyProperty GotFocusCommandProperty =
        DependencyProperty.RegisterAttached(
        "GotFocusCommand",
        typeof(ICommand),
        typeof(Behaviour),
        new FrameworkPropertyMetadata(
          GotFocusCommandChanged));


        public static void SetGotFocusCommand(UIElement element, ICommand value)
        {
            element.SetValue(GotFocusCommandProperty, value);
        }


        public static ICommand GotFocusCommand(UIElement element)
        {
            return (ICommand)element.GetValue(GotFocusCommandProperty);
        }


        static void GotFocusCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
                return;

            if (e.NewValue is ICommand)
            {
                element.GotFocus -= OnElementGotFocus;
                element.GotFocus += OnElementGotFocus;
            }
            else
            {
                element.GotFocus -= OnElementGotFocus;
            }
        }


        static void OnElementGotFocus(object sender, EventArgs e)
        {
            var command = GotFocusCommand(sender as UIElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region LoadedCommand

        //
        //  We will trigger when 'LoadedCommand' takes a value.
        // 
        public static readonly DependencyProperty LoadedCommandProperty =
        DependencyProperty.RegisterAttached(
        "LoadedCommand",
        typeof(ICommand),
        typeof(Behaviour),
        new FrameworkPropertyMetadata(
          LoadedCommandChanged));


        public static void SetLoadedCommand(FrameworkElement element, ICommand value)
        {
            element.SetValue(LoadedCommandProperty, value);
        }


        public static ICommand LoadedCommand(FrameworkElement element)
        {
            return (ICommand)element.GetValue(LoadedCommandProperty);
        }


        static void LoadedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
                return;

            //  This is an edge case, if the control is already loaded when the command is hooked execute it.
            if (element.IsLoaded == true && e.NewValue is ICommand)
            {
                var command = e.NewValue as ICommand;
                var arg = new RoutedEventArgs(FrameworkElement.LoadedEvent, d);
                if (command.CanExecute(arg))
                    command.Execute(arg);
            }

            // The handler is attached as well, so the command also runs on any later Loaded event,
            // such as after the element is removed from and added back to the tree.
            if (e.NewValue is ICommand)
            {
                element.Loaded -= OnElementLoaded;
                element.Loaded += OnElementLoaded;
            }
            else
            {
                element.Loaded -= OnElementLoaded;
            }
        }


        static void OnElementLoaded(object sender, EventArgs e)
        {
            var command = LoadedCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region UnloadedCommand

        // We will trigger when 'UnloadedCommand' takes a value.
        //
        public static readonly DependencyProperty UnloadedCommandProperty =
        DependencyProperty.RegisterAttached(
        "UnloadedCommand",
        typeof(ICommand),
        typeof(Behaviour),
        new FrameworkPropertyMetadata(
          UnloadedCommandChanged));


        public static void SetUnloadedCommand(FrameworkElement element, ICommand value)
        {
            element.SetValue(UnloadedCommandProperty, value);
        }


        public static ICommand UnloadedCommand(FrameworkElement element)
        {
            return (ICommand)element.GetValue(UnloadedCommandProperty);
        }


        static void UnloadedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
                return;

            if (e.NewValue is ICommand)
            {
                element.Unloaded -= OnElementUnloaded;
                element.Unloaded += OnElementUnloaded;
            }
            else
            {
                element.Unloaded -= OnElementUnloaded;
            }
        }


        static void OnElementUnloaded(object sender, EventArgs e)
        {
            var command = UnloadedCommand(sender as FrameworkElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region InitializedCommand

        // We will trigger when 'InitializedCommand' takes a value.
        //
        public static readonly DependencyProperty InitializedCommandProperty =
        DependencyProperty.RegisterAttached(
        "InitializedCommand",
        typeof(ICommand),
        typeof(Behaviour),
        new FrameworkPropertyMetadata(
          InitializedCommandChanged));


        public static void SetInitializedCommand(FrameworkElement element, ICommand value)
        {
            element.SetValue(InitializedCommandProperty, value);
        }


        public static ICommand InitializedCommand(FrameworkElement element)
        {
            return (ICommand)element.GetValue(InitializedCommandProperty);
        }


        static void InitializedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
                return;

            var command = e.NewValue as ICommand;

            // Unlike Loaded, Initialized happens only once. An element that is already initialized
            // gets the command run right away and no handler, because the event will not come
            // again.
            if (command != null)
            {
                if (element.IsInitialized)
                {
                    //  This is an edge case, if the control is already initialized when the command is hooked execute it.
                    if (command.CanExecute(element))
                        command.Execute(element);
                }
                else
                {
                    element.Initialized -= OnElementInitialized;
                    element.Initialized += OnElementInitialized;
                }
            }
            else
            {
                element.Initialized -= OnElementInitialized;
            }
        }


        static void OnElementInitialized(object sender, EventArgs e)
        {
            var element = sender as FrameworkElement;
            var command = InitializedCommand(element);

            if (command != null && command.CanExecute(element))
                command.Execute(element);
        }
        #endregion


        #region LostFocusCommand

        // Using a DependencyProperty as the backing store for LostFocusCommand.  Dependency Property's allow Styles, Databinding, etc.
        // 
        // We will trigger when 'LostFocusCommand' takes a value.
        // 
        public static readonly DependencyProperty LostFocusCommandProperty =
        DependencyProperty.RegisterAttached(
          "LostFocusCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(
            LostFocusCommandChanged));


        public static void SetLostFocusCommand(UIElement element, ICommand value)
        {
            element.SetValue(LostFocusCommandProperty, value);
        }


        public static ICommand LostFocusCommand(UIElement element)
        {
            return (ICommand)element.GetValue(LostFocusCommandProperty);
        }


        static void LostFocusCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
                return;

            if (e.NewValue is ICommand)
            {
                element.LostFocus -= OnElementLostFocus;
                element.LostFocus += OnElementLostFocus;
            }
            else
            {
                element.LostFocus -= OnElementLostFocus;
            }
        }


        static void OnElementLostFocus(object sender, EventArgs e)
        {
            var command = LostFocusCommand(sender as UIElement);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion


        #region DragStartCommand

        /// <summary>
        /// Used together with DragDropTarget on the items of a list, so that items can be dragged
        /// from one place and dropped on another.
        /// </summary>
        public static readonly DependencyProperty DragStartCommandProperty = DependencyProperty.RegisterAttached(            
            "DragStartCommand",
            typeof(ICommand),
            typeof(Behaviour),
            new FrameworkPropertyMetadata(OnDragStartCommandChanged));

        public static void SetDragStartCommand(UIElement element, ICommand value)
        {
            element.SetValue(DragStartCommandProperty, value);
        }

        public static ICommand GetDragStartCommand(UIElement element)
        {
            return (ICommand)element.GetValue(DragStartCommandProperty);
        }

        /// <summary>
        /// Setting a command attaches the handlers and any other value detaches them. d is assumed
        /// to be a FrameworkElement; any other type throws here.
        /// </summary>
        private static void OnDragStartCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (e.NewValue is ICommand)
            {
                element.PreviewMouseLeftButtonDown -= OnDragStartMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp -= OnDragStartMouseLeftButtonUp;
                element.PreviewMouseLeftButtonDown += OnDragStartMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += OnDragStartMouseLeftButtonUp;
            }
            else
            {
                element.PreviewMouseLeftButtonDown -= OnDragStartMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp -= OnDragStartMouseLeftButtonUp;
                // Clearing the command also removes any pending MouseLeave handler, so that a
                // press already in progress cannot start a drag after the command is gone.
                element.MouseLeave -= OnDragStartMouseLeave;
            }
        }

        /// <summary>
        /// MouseLeave is only watched while the left button is held down on the element. Leaving
        /// the element with the button still pressed is what counts as the start of a drag.
        /// </summary>
        private static void OnDragStartMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).MouseLeave += OnDragStartMouseLeave;
        }
        private static void OnDragStartMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).MouseLeave -= OnDragStartMouseLeave;
        }
        private static void OnDragStartMouseLeave(object sender, MouseEventArgs e)
        {
            var element = sender as FrameworkElement;
            // The handler removes itself first, so that one press raises the drag-start command at
            // most once. Without this, a second leave during the same press would start another
            // drag.
            element.MouseLeave -= OnDragStartMouseLeave; 
            // Checking the button state covers a release that happened outside the element, where
            // PreviewMouseLeftButtonUp did not reach this element to unsubscribe.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var command = GetDragStartCommand(element);
                // The command receives the element's DataContext, not the event args. The item
                // under the pointer is what is being dragged.
                if (command != null && command.CanExecute(element.DataContext))
                    command.Execute(element.DataContext);
            }

        }

        #endregion


        #region DragTarget

        /// <summary>
        /// The drag drop target attached property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DragDropTargetProperty = System.Windows.DependencyProperty.RegisterAttached(
            nameof(DragDropTargetProperty).Substring(0, nameof(DragDropTargetProperty).Length - 8),
            typeof(IDragDropTarget),
            typeof(Behaviour),
            new System.Windows.FrameworkPropertyMetadata(OnDragDropTargetChanged));

        /// <summary>
        /// Sets the DragDropTarget attached property on any UI element.
        /// </summary>
        /// <param name="element">The element on which to set the property.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetDragDropTarget(System.Windows.UIElement element, IDragDropTarget value)
        {
            element.SetValue(DragDropTargetProperty, value);
        }

        /// <summary>
        /// Gets the value of the DragDropTarget attached property on any UI element.
        /// </summary>
        /// <param name="element">The element from which to read the property.</param>
        /// <returns>The property value.</returns>
        public static IDragDropTarget GetDragDropTarget(System.Windows.UIElement element)
        {
            return (IDragDropTarget)element.GetValue(DragDropTargetProperty);
        }

        private static void OnDragDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            // Setting a target turns AllowDrop on, but clearing it leaves AllowDrop as it was. The
            // element then still accepts drops, with no handlers attached.
            if (e.NewValue is IDragDropTarget)
            {
                // AllowDrop is needed, because without it WPF raises none of the drag events below
                // on this element.
                element.AllowDrop = true;

                element.DragOver -= OnDragOver;
                element.DragEnter -= OnDragEnter;
                element.DragLeave -= OnDragLeave;
                element.Drop -= OnDragDrop;
                element.DragOver += OnDragOver;
                element.DragEnter += OnDragEnter;
                element.DragLeave += OnDragLeave;
                element.Drop += OnDragDrop;
            }
            else
            {
                element.DragEnter -= OnDragEnter;
                element.DragLeave -= OnDragLeave;
                element.DragOver -= OnDragOver;
                element.Drop -= OnDragDrop;
            }
        }
        /// <summary>
        /// A missing target or a missing command leaves the event untouched, so the default drag
        /// handling applies.
        /// </summary>
        private static void OnDragEnter(object sender, DragEventArgs e)
        {
            TryExecute(e, GetDragDropTarget(sender as FrameworkElement)?.DragEnterCommand);
        }
        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            TryExecute(e, GetDragDropTarget(sender as FrameworkElement)?.DragLeaveCommand);
        }
        /// <summary>
        /// The pointer position is checked for auto-scrolling on every DragOver, whether or not a
        /// command is set or runs.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var element = sender as FrameworkElement;
            TryExecute(e, GetDragDropTarget(element)?.DragOverCommand);
            EnsureScroll(element);
        }
        /// <summary>
        /// The command runs with the data built by the target from the drop, while CanExecute is
        /// asked with the raw event args. The command runs only when CreateDragDropData returns
        /// non-null.
        /// </summary>
        private static void OnDragDrop(object sender, DragEventArgs e)
        {
            var target = GetDragDropTarget(sender as FrameworkElement);
            if (target != null)
            {
                var cmd = target.DragDropCommand;
                if (cmd != null)
                {
                    var data = target.CreateDragDropData(e);
                    if (data != null && cmd.CanExecute(e))
                        cmd.Execute(data);
                }
            }
        }

        /// <summary>
        /// The WPF event args are converted to the helper's own type so the command can choose an
        /// operation. That operation is written back as the drag effect.
        /// </summary>
        static void TryExecute(System.Windows.DragEventArgs e, ICommand command)
        {
            if (command == null)
                return;
            // The same converted args object is passed to both CanExecute and Execute, so any
            // operation the command picks is the one read back afterwards.
            var ea = Helper.Convert(e);
            if (command.CanExecute(ea))
            {
                command.Execute(ea);
                e.Effects = Helper.Convert(ea.Operation);
                // Handled is set only when the command ran, so an unhandled event keeps the
                // default drag effects.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scrolls the list that holds a drag target when the pointer is near its top or bottom
        /// edge, one line per DragOver event. Only TreeViewItem, DataGridRow, ListBoxItem and
        /// ListViewItem are handled; any other element returns without scrolling.
        /// </summary>
        static void EnsureScroll(FrameworkElement element)
        {
            // find listbox
            FrameworkElement listBox = null;
            // ListViewItem derives from ListBoxItem, so the ListBoxItem test catches it first and
            // its parent is looked up as a ListBox. A ListView is a ListBox, so the search still
            // finds it.
            if (element is TreeViewItem)
                listBox = element.FindParent<TreeView>();
            else if (element is DataGridRow)
                listBox = element.FindParent<DataGrid>();
            else if (element is ListBoxItem)
                listBox = element.FindParent<ListBox>();
            else if (element is ListViewItem)
                listBox = element.FindParent<ListView>();

            if (listBox == null)
                return;
            // find scrollviewer
            var scrollViewer = listBox.FindChild<ScrollViewer>();
            if (scrollViewer == null)
                return;

            // find scroll content presenter
            var scrollContentPresenter = scrollViewer.FindDirectVisualChild<Grid>()?.FindDirectVisualChild<ScrollContentPresenter>();
            if (scrollContentPresenter == null)
                return;

            // get element height
            var height = element.ActualHeight;
            // For an expanded TreeViewItem, ActualHeight includes all its child items. The height
            // of the ItemsPresenter is taken off so that only the item's own header row counts.
            // For example, a 20-unit header with 200 units of children gives 220 - 200 = 20.
            if (element is ItemsControl)
            {
                // remove items host height from element height
                var itemsHost = (element as ItemsControl).FindChild<ItemsPresenter>();
                if (itemsHost != null)
                    height -= itemsHost.ActualHeight;
            }
            // The hot zone at each edge is twice the row height. With a 20-unit row, a drag within
            // 40 units of the top scrolls up, and a row whose bottom comes within 40 units of the
            // bottom edge scrolls down.
            var scrollPadding = height * 2;
            // The position is measured relative to the presenter, so Y is 0 at the top of the
            // visible area and can be negative for rows scrolled partly out of view.
            var position = element.TranslatePoint(new Point(), scrollContentPresenter);
            if (position.Y < scrollPadding)
            {
                // Because DragOver keeps firing while the pointer rests over a row, scrolling
                // continues one line at a time for as long as the pointer stays in the zone.
                scrollViewer.LineUp();
            }
            else if (position.Y + height > scrollContentPresenter.ActualHeight - scrollPadding)
            {
                scrollViewer.LineDown();
            }
        }

        #endregion DragTarget


        #region SelectionChanged

        /// <summary>
        /// The selection changed command property.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedCommandProperty = DependencyProperty.RegisterAttached(
          "SelectionChangedCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(SelectionChangedCommandChanged));

        /// <summary>
        /// Sets the SelectionChangedCommand attached property on any Selector element.
        /// </summary>
        /// <param name="element">The element on which to set the property.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetSelectionChangedCommand(System.Windows.Controls.Primitives.Selector element, ICommand value)
        {
            element.SetValue(SelectionChangedCommandProperty, value);
        }

        /// <summary>
        /// Gets the value of the SelectionChangedCommand attached property on any Selector element.
        /// </summary>
        /// <param name="element">The element from which to read the property.</param>
        /// <returns>The property value.</returns>
        public static ICommand SelectionChangedCommand(System.Windows.Controls.Primitives.Selector element)
        {
            return (ICommand)element.GetValue(SelectionChangedCommandProperty);
        }

        // Detects when SelectionChangedCommand Property is changed.
        private static void SelectionChangedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on an element that is not a Selector is ignored, in case a
            // binding sets it through the DependencyObject rather than through the typed setter.
            var element = d as System.Windows.Controls.Primitives.Selector;
            if (element == null)
                return;
            if (e.NewValue is ICommand)
            {
                element.SelectionChanged -= OnElementSelectionChanged;
                element.SelectionChanged += OnElementSelectionChanged;
            }
            else
            {
                element.SelectionChanged -= OnElementSelectionChanged;
            }
        }

        // Called when element is selection changed. It attempts to invoke the selection changed command
        static void OnElementSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var command = SelectionChangedCommand(sender as System.Windows.Controls.Primitives.Selector);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion SelectionChanged


        #region SelectedCellsChanged

        /// <summary>
        /// The selected cells changed command property.
        /// </summary>
        public static readonly DependencyProperty SelectedCellsChangedCommandProperty = DependencyProperty.RegisterAttached(
          "SelectedCellsChangedCommand",
          typeof(ICommand),
          typeof(Behaviour),
          new FrameworkPropertyMetadata(SelectedCellsChangedCommandChanged));

        /// <summary>
        /// Sets the SelectedCellsChangedCommand attached property on any DataGrid element.
        /// </summary>
        /// <param name="element">The element on which to set the property.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetSelectedCellsChangedCommand(System.Windows.Controls.DataGrid element, ICommand value)
        {
            element.SetValue(SelectedCellsChangedCommandProperty, value);
        }

        /// <summary>
        /// Gets the value of the SelectedCellsChangedCommand attached property on any DataGrid element.
        /// </summary>
        /// <param name="element">The element from which to read the property.</param>
        /// <returns>The property value.</returns>
        public static ICommand SelectedCellsChangedCommand(System.Windows.Controls.DataGrid element)
        {
            return (ICommand)element.GetValue(SelectedCellsChangedCommandProperty);
        }

        // Detects when SelectedCellsChangedCommand Property is changed.
        private static void SelectedCellsChangedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on an element that is not a DataGrid is ignored.
            var element = d as DataGrid;
            if (element == null)
                return;
            if (e.NewValue is ICommand)
            {
                element.SelectedCellsChanged -= OnDataGridSelectedCellsChanged;
                element.SelectedCellsChanged += OnDataGridSelectedCellsChanged;
            }
            else
            {
                element.SelectedCellsChanged -= OnDataGridSelectedCellsChanged;
            }
        }

        // Called when dataGrid is selected cells changed. It attempts to invoke the selected cells changed command
        static void OnDataGridSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            var command = SelectedCellsChangedCommand(sender as DataGrid);
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion SelectedCellsChanged


        #region ScrollToitem
        /// <summary>
        /// Sets the ScrollToItem attached property on any element.
        /// </summary>
        /// <param name="source">The element on which to set the property.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetScrollToItem(DependencyObject source, object value)
        {
            source.SetValue(ScrollToItemProperty, value);
        }

        /// <summary>
        /// Gets the value of the ScrollToItem attached property on any element.
        /// </summary>
        /// <param name="source">The element from which to read the property.</param>
        /// <returns>The property value.</returns>
        public static object GetScrollToItem(DependencyObject source)
        {
            return source.GetValue(ScrollToItemProperty);
        }

        public static readonly DependencyProperty ScrollToItemProperty =
            DependencyProperty.RegisterAttached("ScrollToItem", typeof(object), typeof(Behaviour),
                new PropertyMetadata(null, OnScrollToItemChanged));

        // Detecting when ScrollToItem value is changed
        private static void OnScrollToItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null is the value this property is cleared back to after each scroll, so null must
            // never trigger scrolling.
            if (e.NewValue == null)
                return;
            if (d is System.Windows.Controls.ListBox)
            {
                var listbox = d as System.Windows.Controls.ListBox;

                if (listbox.IsVisible)
                    listbox.ScrollIntoView(e.NewValue);
                else
                {// controll not visible we wait
                    // Removing the handler before adding it keeps only one subscription in place,
                    // even if the value changes several times while the control is hidden.
                    listbox.IsVisibleChanged -= OnScrollToItemControlIsVisibleChanged;
                    listbox.IsVisibleChanged += OnScrollToItemControlIsVisibleChanged;
                    // The value is not cleared here, because the visibility handler reads it back
                    // once the control is shown. Only the latest item set before that point is
                    // scrolled to.
                    return;
                }
            }
            else if (d is System.Windows.Controls.DataGrid)
            {
                var dataGrid = d as System.Windows.Controls.DataGrid;

                if (dataGrid.IsVisible)
                    dataGrid.ScrollIntoView(e.NewValue);
                else
                {// controll not visible we wait
                    // Removing the handler before adding it keeps only one subscription in place,
                    // even if the value changes several times while the grid is hidden.
                    dataGrid.IsVisibleChanged -= OnScrollToItemControlIsVisibleChanged;
                    dataGrid.IsVisibleChanged += OnScrollToItemControlIsVisibleChanged;
                    return;
                }
            }

            // The value is cleared after scrolling so that setting the same item again counts as a
            // change and raises this callback again. Without this, selecting the same node a
            // second time, for example after a re-sort, would not scroll.
            d.SetCurrentValue(e.Property, null);   // we need this in case the user is clicking on the same node again, after sorting happen.
        }
        /// <summary>
        /// This runs on any change of IsVisible. It unsubscribes straight away, so it runs only
        /// once for each wait, and it clears the value afterwards so that the same item can be
        /// requested again later.
        /// </summary>
        private static void OnScrollToItemControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // control is visible, we set the properties and scroll
            if (sender is System.Windows.Controls.ListBox)
            {
                var listbox = sender as System.Windows.Controls.ListBox;
                listbox.IsVisibleChanged -= OnScrollToItemControlIsVisibleChanged;

                var item = listbox.GetValue(ScrollToItemProperty);
                if (item != null)
                    listbox.ScrollIntoView(item);
                // This clear raises OnScrollToItemChanged with null, which returns early.
                listbox.SetCurrentValue(ScrollToItemProperty, null);
            }
            else if (sender is System.Windows.Controls.DataGrid)
            {
                var dataGrid = sender as System.Windows.Controls.DataGrid;
                dataGrid.IsVisibleChanged -= OnScrollToItemControlIsVisibleChanged;

                var item = dataGrid.GetValue(ScrollToItemProperty);
                if (item != null)
                    dataGrid.ScrollIntoView(item);
                dataGrid.SetCurrentValue(ScrollToItemProperty, null);
            }

        }
        #endregion ScrollToItem
    }
}
