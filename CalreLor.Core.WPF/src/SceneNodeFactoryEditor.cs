/*
 * Lets the keyboard and commands drive a Vector2 scene-node factory, whose progress is a state
 * machine. Ctrl+Z steps back, Return confirms a point, Shift+Return finishes, and cancel is passed
 * to the view model as "Cancel". Return needs extra bookkeeping because it can reach the factory
 * both as the confirm command and as a plain key release. The preview handler records the state,
 * key-down clears _enterHandled, and the confirm command sets it. Key-up then calls OnEnter only
 * if the command has not already done so and the state has not changed since the key went down.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.UI.WPF;
using CalreLor.Core.Project;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalreLor.Core.WPF
{
    public class SceneNodeFactoryEditor : Control
    {
        #region members

        /// <summary>
        /// The factory state captured on a Return preview-key-down. Any other key, or a missing
        /// factory, sets it back to null.
        /// </summary>
        private String _factoryState;
        /// <summary>
        /// True once the confirm command has called OnEnter. It is cleared on Return key-down and
        /// when Factory changes, so key-up does not call OnEnter a second time.
        /// </summary>
        private bool _enterHandled;

        #endregion members

        #region dependency properties

        public static readonly DependencyProperty FactoryProperty;
        public static readonly DependencyProperty ViewViewModelProperty;
        /// <summary>
        /// The commands are static and shared by every editor, and each instance binds them in its
        /// constructor. Their display texts are read from resources when the type is first used.
        /// </summary>
        public static RoutedUICommandEx UndoCommand;
        public static RoutedUICommandEx ConfirmPointCommand;
        public static RoutedUICommandEx FinishCommand;

        static SceneNodeFactoryEditor()
        {
            FactoryProperty = DependencyProperty.Register("Factory", typeof(ObservableWithStateMachine<Vector2>),
                typeof(SceneNodeFactoryEditor), new PropertyMetadata(null, OnFactoryChanged));
            ViewViewModelProperty = DependencyProperty.Register("ViewViewModel", typeof(ProjectViewViewModel),
                typeof(SceneNodeFactoryEditor), new PropertyMetadata(null));
            UndoCommand = new RoutedUICommandEx(ResourceValue<String>.GetValue("Undo"),
                null, "Undo", typeof(SceneNodeFactoryEditor),
                new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Z, ModifierKeys.Control) }));
            ConfirmPointCommand = new RoutedUICommandEx(ResourceValue<String>.GetValue("Confirm"),
                null, "ConfirmPoint", typeof(SceneNodeFactoryEditor),
                new KeyGesture(Key.Return));
            // Plain Return and Shift+Return are told apart only by the modifier. For the same
            // reason, key-up ignores Return while either Shift key is down.
            FinishCommand = new RoutedUICommandEx(ResourceValue<String>.GetValue("Finish"),
                null, "Finish", typeof(SceneNodeFactoryEditor),
                new KeyGesture(Key.Return, ModifierKeys.Shift));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SceneNodeFactoryEditor),
                new FrameworkPropertyMetadata(typeof(SceneNodeFactoryEditor)));
        }

        #endregion dependency properties

        #region constructors and destructors

        public SceneNodeFactoryEditor()
        {
            IsVisibleChanged += OnIsVisibleChanged;
            PreviewKeyDown += OnSceneNodeFactoryEditorPreviewKeyDown;
            KeyUp += OnSceneNodeFactoryEditorKeyUp;
            KeyDown += OnSceneNodeFactoryEditorKeyDown;
            // Each CanExecute handler disables its command while Factory is null.
            CommandBindings.Add(new CommandBinding(ConfirmPointCommand, OnConfirm, OnCanConfirm));
            CommandBindings.Add(new CommandBinding(FinishCommand, OnFinish, OnCanFinish));
            CommandBindings.Add(new CommandBinding(CommandHelper.CancelCommand, OnCancel, OnCanCancel));
            CommandBindings.Add(new CommandBinding(UndoCommand, OnBack, OnCanBack));
        }

        #endregion constructors and destructors

        #region properties

        public ObservableWithStateMachine<Vector2> Factory
        {
            get => (ObservableWithStateMachine<Vector2>)GetValue(FactoryProperty);
            set => SetValue(FactoryProperty, value);
        }

        public ProjectViewViewModel ViewViewModel
        {
            get => (ProjectViewViewModel)GetValue(ViewViewModelProperty);
            set => SetValue(ViewViewModelProperty, value);
        }

        #endregion properties

        #region methods

        #region event handlers

        /// <summary>
        /// Captures the state before anything else reacts to Return, so key-up can tell whether
        /// something already advanced the factory during this press.
        /// </summary>
        private void OnSceneNodeFactoryEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Factory == null || e.Key != Key.Return)
            {
                _factoryState = null;
                return;
            }

            _factoryState = Factory.StateMachine.State;
            // For the 2D text-node factory, plain Return is marked handled at the preview stage,
            // so it goes no further as an ordinary key press. Shift+Return is not touched.
            if (Factory is LorsaRa.Modelling.Scene.Factories.TextNodeFactory<Vector2>
                && !e.KeyboardDevice.IsKeyDown(Key.LeftShift)
                && !e.KeyboardDevice.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
            }
        }

        private void OnSceneNodeFactoryEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (Factory == null || e.Key != Key.Return) 
            {
                return;
            }

            _enterHandled = false;
        }

        private void OnSceneNodeFactoryEditorKeyUp(object sender, KeyEventArgs e)
        {
            if (Factory == null || e.Key != Key.Return) 
            {
                return;
            }

            if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
            {
                return;
            }

            // The confirm command already called OnEnter for this press.
            if (_enterHandled)
                return;

            String state = Factory.StateMachine.State;

            // Calls OnEnter only if the state is unchanged since key-down and is not the end
            // state. For example, if "A" was recorded and the state is now "B", OnEnter is
            // skipped.
            if (_factoryState == state 
                && state != ObservableWithStateMachine<LorsaRa.Math.LinearAlgebra.Vector3>.EndState
                && Factory != null)
            {
                Factory.OnEnter();
            }
        }

        private void OnCanBack(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Factory == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = Factory.OnCanBack();
        }

        private void OnBack(object sender, ExecutedRoutedEventArgs e)
        {
            // Enabled only when the factory's OnCanBack allows it.
            Factory?.OnBack();
        }

        private void OnCanCancel(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Factory == null)
            {
                e.CanExecute = false;
                return;
            }
            // Cancel is enabled whenever a factory is set, even if ViewViewModel is null, in which
            // case executing it does nothing.
            e.CanExecute = true;
        }

        /// <summary>
        /// Cancel goes through the view model's "Cancel" command instead of to the factory
        /// directly.
        /// </summary>
        private void OnCancel(object sender, ExecutedRoutedEventArgs e)
        {
            ViewViewModel?.ExecuteCommand("Cancel", null);
        }

        private void OnCanFinish(object sender, CanExecuteRoutedEventArgs e)
        {
            // Finish is always disabled for the D2 text-node factory. Every other factory decides
            // through its own OnCanFinish.
            if (Factory == null || Factory is LorsaRa.Modelling.Scene.D2.Factories.TextNodeFactory)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = Factory.OnCanFinish();
        }

        private void OnFinish(object sender, ExecutedRoutedEventArgs e)
        {
            Factory?.OnFinish();
        }

        private void OnCanConfirm(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Factory == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        private void OnConfirm(object sender, ExecutedRoutedEventArgs e)
        {
            if (Factory != null)
            {
                Factory.OnEnter();
                // Records that this Return press has already reached the factory, so the key-up
                // handler skips it.
                _enterHandled = true;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the editor is hidden, focus goes back to the view model.
            if (!IsVisible)
            {
                ViewViewModel?.Focus();
            }
        }

        /// <summary>
        /// Clears the flag so a confirm from the previous factory cannot suppress the next Return
        /// key-up on the new one.
        /// </summary>
        private static void OnFactoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SceneNodeFactoryEditor)._enterHandled = false;
        }

        #endregion event handlers

        #endregion methods
    }
}
