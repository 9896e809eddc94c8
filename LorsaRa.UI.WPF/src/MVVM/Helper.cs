/*
 * WPF glue for the MVVM layer. Attached Model and ConvertFunc properties on a ViewHost combine to
 * build or update its view model, and the CreateViewHostTemplate methods produce DataTemplates
 * that set both. Extension methods translate drag-and-drop data, effects and events into the
 * library's own types. Commands are bound to gestures taken from CommandInputBindings. Window
 * title and icon are bound to a view model. SetWPFImplementations plugs WPF mouse and keyboard
 * state, message boxes and WinForms file dialogs into a NavigationService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.MVVM
{
    public static class Helper
    {
        static Helper()
        {
            // Title and icon are registered with DependencyObject as owner and default to an empty
            // string. Model and ConvertFunc are owned by ViewHost, and changing either runs a
            // callback that may rebuild the view model.
            WindowTitleProperty = DependencyProperty.RegisterAttached("WindowTitle", typeof(string),
                typeof(DependencyObject),  new PropertyMetadata(String.Empty));
            WindowIconProperty = DependencyProperty.RegisterAttached("WindowIcon", typeof(string),
                typeof(DependencyObject), new PropertyMetadata(String.Empty));
            ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(object), typeof(ViewHost),
                new PropertyMetadata(null, OnModelChanged));
            ConvertFuncProperty = DependencyProperty.RegisterAttached("ConvertFunc",
                typeof(Func<ViewHost, object, IViewModel>), typeof(ViewHost), 
                new PropertyMetadata(null, OnConvertFuncChanged));
            _viewModels = new List<DependencyObject>();
        }

        /// <summary>
        /// When true, ModelToViewModel navigates to each view model it creates.
        /// </summary>
        public static bool NavigateToAutoCreatedViewModels { get; set; }

        #region ModelProperty

        public static readonly DependencyProperty WindowTitleProperty;
        public static readonly DependencyProperty WindowIconProperty;
        public static readonly DependencyProperty ModelProperty;
        public static readonly DependencyProperty ConvertFuncProperty;

        private static List<DependencyObject> _viewModels;

        private static void OnConvertFuncChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting a convert function rebuilds the view model from whatever model is current,
            // which may still be null.
            ModelToViewModel(d as ViewHost);
        }

        private static void OnModelChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            ViewHost viewHost = d as ViewHost;
            // A host that already has a view model keeps it and only receives the new model, so
            // the convert function runs at most until the first non-null view model exists.
            if (viewHost.ViewModel != null)
            {
                viewHost.ViewModel.Model = e.NewValue;
                return;
            }
            if (viewHost.AutoClearViewModel)
            {
                // For auto-clearing hosts, a model changing from a value to null creates no view
                // model. Any other change, including null to a value, goes on to conversion.
                if (e.OldValue != null && e.NewValue == null)
                    return;
            }
            ModelToViewModel(viewHost);
        }

        /// <summary>
        /// Both property callbacks meet here, so the order in which a template applies Model and
        /// ConvertFunc does not matter. If the model comes first, nothing happens until the
        /// function arrives. If the function comes first, it runs with a null model, and once it
        /// has returned a view model the later model is pushed into it by OnModelChanged.
        /// </summary>
        private static void ModelToViewModel(ViewHost viewHost)
        {
            if (viewHost == null)
                return;
            Func<ViewHost, object, IViewModel> convert = viewHost.GetValue(ConvertFuncProperty) 
                as Func<ViewHost, object, IViewModel>;
            // With no convert function set, the host's view model is left unchanged.
            if (convert != null)
            {
                viewHost.ViewModel = convert(viewHost, viewHost.GetValue(ModelProperty));
                if (NavigateToAutoCreatedViewModels)
                    NavigationService.Current.NavigateTo(viewHost.ViewModel, false);
            }
        }

        #endregion

        #region tracking view models

        public static IList<DependencyObject> ViewModels
        {
            get { return _viewModels; }
        }

        #endregion

        #region conversions

        public static DataContainer Convert(this IDataObject dataObject)
        {
            DataContainer container = new DataContainer();
            // Each format is copied into the container. Values wrapped in a WeakReference, as
            // produced by the reverse Convert, are unwrapped, and a collected target becomes null.
            string[] formats = dataObject.GetFormats();
            if (formats != null)
            {
                foreach (string format in formats)
                {
                    try
                    {
                        object data = dataObject.GetData(format);
                        if (data is WeakReference)
                        {
                            if ((data as WeakReference).IsAlive)
                                data = (data as WeakReference).Target;
                            else data = null;
                        }
                        container.SetData(format, data);
                    }
                    catch (Exception ex) // ignore unsupported formats.
                    {
                        ApplicationLog.Instance.AddException(ex);
                    }
                }
            }
            return container;
        }

        public static IDataObject Convert(this DataContainer dataObject)
        {
            DataObject data = new DataObject();
            string[] formats = dataObject.GetFormats();
            if (formats != null)
            {
                foreach (string format in formats)
                    data.SetData(format, new WeakReference(dataObject.GetData(format)));
            }
            return data;
        }

        public static DragDropEffects Convert(this DragDropOperation operation)
        {
            // A one-to-one mapping; any value outside the four listed throws
            // InvalidOperationException.
            switch (operation)
            {
                case DragDropOperation.Move:
                    return DragDropEffects.Move;
                case DragDropOperation.Link:
                    return DragDropEffects.Link;
                case DragDropOperation.Copy:
                    return DragDropEffects.Copy;
                case DragDropOperation.None:
                    return DragDropEffects.None;
                default:
                    throw new InvalidOperationException($"Uknown operation value: {operation}.");
            }
        }

        public static DragDropOperation Convert(this DragDropEffects effects)
        {
            // When several flags are set, Move wins over Copy and Copy over Link; for example,
            // Copy|Move gives Move. A value holding none of these flags but not equal to None,
            // such as Scroll alone, throws.
            if (effects == DragDropEffects.None)
                return DragDropOperation.None;
            if (effects.HasFlag(DragDropEffects.Move))
                return DragDropOperation.Move;
            if (effects.HasFlag(DragDropEffects.Copy))
                return DragDropOperation.Copy;
            if (effects.HasFlag(DragDropEffects.Link))
                return DragDropOperation.Link;
            throw new InvalidOperationException($"Uknown effect value: {effects}.");
        }

        public static DragDropEventArgs Convert(this DragEventArgs e)
        {
            DataContainer data = e.Data.Convert();
            DragDropOperation operation = e.Effects.Convert();
            // The position is measured relative to the original source when that source is an
            // IInputElement; otherwise it stays at 0,0.
            Point position = new Point();
            if (e.OriginalSource is IInputElement)
                position = e.GetPosition(e.OriginalSource as IInputElement);
            return new DragDropEventArgs(data, operation,
                e.Source, e.OriginalSource, position.X, position.Y);
        }

        public static void FireCommandOnParentViewHost<M>(DependencyObject control, string commandName)
        {
            if (control == null)
                return;
            // The search accepts only a ViewHost whose view model is ViewModelBase<M> or
            // SimpleViewModelBase<M>. If no such host is found, or it has no view model, the
            // method returns quietly; otherwise the named command runs with a null parameter.
            DependencyObject hostObject = control.FindParent((DependencyObject d) =>
            {
                IViewModel viewModel = (d as ViewHost)?.ViewModel;
                return viewModel is ViewModelBase<M> || viewModel is SimpleViewModelBase<M>;
            });
            ViewHost viewHost = hostObject as ViewHost;
            if (viewHost == null)
                return;
            IViewModel viewModel = viewHost.ViewModel;
            if (viewModel == null)
                return;
            viewModel.ExecuteCommand(commandName, null);
        }

        public static VM FindParentViewModel<VM>(this DependencyObject control) where VM : class, IViewModel 
        {
            ValidationHelper.ValidateNonNullArgument(control, nameof(control));
            // Matches a ViewHost whose view model is of type VM, and returns null when no such
            // parent is found.
            DependencyObject parent = control.FindParent((d) =>
            {
                return d is ViewHost && (d as ViewHost).ViewModel is VM;
            });
            ViewHost viewHost = parent as ViewHost;
            if (TypeHelper.IsNull(viewHost))
                return default(VM); ;
            return viewHost.ViewModel as VM;

        }

        #endregion

        #region templates creation

        public static DataTemplate CreateViewHostTemplate<M>(this DataTemplate view,
            BindingBase modelBinding, Func<ViewHost, M, IViewModel> modelToViewModel)
        {
            // The template's root is a ViewHost whose Model is bound through modelBinding and
            // whose ConvertFunc wraps modelToViewModel. The given view becomes the host's content
            // template, and AutoClearViewModel is on, so a model that goes from a value to null
            // builds no new view model.
            DataTemplate template = new DataTemplate
            {
                VisualTree = new FrameworkElementFactory(typeof(ViewHost))
            };
            template.VisualTree.SetBinding(ModelProperty, modelBinding);
            template.VisualTree.SetValue(ConvertFuncProperty, new Func<ViewHost, object, IViewModel>(
                (ViewHost host, object o) =>
                {
                    // A value that is not an M, null included, reaches modelToViewModel as
                    // default(M) rather than failing the cast.
                    if (!(o is M))
                        return modelToViewModel(host, default(M));
                    return modelToViewModel(host, (M)o);
                }));
            template.VisualTree.SetValue(ContentControl.ContentTemplateProperty, view);
            template.VisualTree.SetValue(ViewHost.AutoClearViewModelProperty, true);
            return template;
        }

        public static DataTemplate CreateViewHostTemplate<M, VH>(this DataTemplate view,
            BindingBase modelBinding, Func<M, IViewModel> modelToViewModel) where VH : ViewHost
        {
            // Same as the overload above, except that the root is the ViewHost subtype VH and the
            // conversion function does not receive the host.
            DataTemplate dataTemplate = new DataTemplate
            {
                VisualTree = new FrameworkElementFactory(typeof(VH))
            };
            dataTemplate.VisualTree.SetBinding(ModelProperty, modelBinding);
            dataTemplate.VisualTree.SetValue(ConvertFuncProperty, new Func<ViewHost, object, IViewModel>((ViewHost vh, object o) =>
            {
                if (!(o is M))
                    return modelToViewModel(default(M));
                return modelToViewModel((M)o);
            }));
            dataTemplate.VisualTree.SetValue(ContentControl.ContentTemplateProperty, view);
            dataTemplate.VisualTree.SetValue(ViewHost.AutoClearViewModelProperty, true);
            return dataTemplate;
        }

        public static DataTemplate CreateViewHostTemplate<M>(this DataTemplate view,
            Func<ViewHost, M, IViewModel> modelToViewModel)
        {
            // Delegates using the binding from ValueControl.CreateAssigningEditorBinding with null
            // arguments.
            return CreateViewHostTemplate(view,
                ValueControl.CreateAssigningEditorBinding(null, null), modelToViewModel);
        }

        public static DataTemplate CreateViewHostTemplate<M, VM>(this DataTemplate view,
            Binding modelBinding) where VM : IViewModel, new()
        {
            // Each conversion creates a new VM through its parameterless constructor and assigns
            // the model to it.
            return CreateViewHostTemplate(view, modelBinding, new Func<ViewHost, M, IViewModel>(
                (ViewHost host, M m) =>
                {
                    VM viewModel = new VM();
                    viewModel.Model = m;
                    return viewModel;
                }));
        }

        #endregion

        #region input bindings staff

        public static void RemoveInputBindings(this UIElement source, CommandsCollection commands)
        {
            ValidationHelper.ValidateNonNullArgument(source, "source");
            if (commands == null)
                return;
            // The loop walks backwards so that RemoveAt does not shift bindings that are still to
            // be visited. Only bindings whose command is a RelayCommandBase contained in commands
            // are removed.
            for (int i = source.InputBindings.Count - 1; i >= 0; i--)
            {
                RelayCommandBase command = source.InputBindings[i]?.Command as RelayCommandBase;
                if (command != null && commands.Contains(command))
                    source.InputBindings.RemoveAt(i);
            }
        }

        public static void SetInputBinding(this UIElement target, ICommand command, object parameter = null)
        {
            ValidationHelper.ValidateNonNullArgument(target, nameof(target));
            ValidationHelper.ValidateNonNullArgument(command, nameof(command));
            InputGestureCollection gestures = null;
            string GetName()
            {
                // The name comes from IName first, then from INameDescription. A command with
                // neither has no name and is bound with the placeholder gesture below.
                if (command is IName)
                    return ((IName) command).Name;
                if (command is INameDescription)
                    return ((INameDescription) command).Name;
                return null;
            }
            string commandName = GetName();
            if (!String.IsNullOrEmpty(commandName))
                gestures = CommandInputBindings.Instance.GetInputGestures(commandName);
            // if no gestures, add mock one.
            if (gestures == null || gestures.Count == 0)
            {
                // The element still receives one binding for the command, carrying its parameter,
                // even though no gesture is registered.
                InputBinding binding = new InputBinding(command, new MouseGesture());
                binding.CommandParameter = parameter; // passing parameter only.
                if (binding.CanFreeze)
                    binding.Freeze();
                target.InputBindings.Add(binding);
                return;
            }
            // One binding is added per registered gesture, each carrying the same parameter and
            // frozen when possible.
            for (int i = 0; i < gestures.Count; i++)
            {
                InputBinding binding = new InputBinding(command, gestures[i]);
                binding.CommandParameter = parameter;
                if (binding.CanFreeze)
                    binding.Freeze();
                target.InputBindings.Add(binding);
            }
        }

        public static void SetInputBindings(this UIElement target, CommandsCollection commands)
        {
            ValidationHelper.ValidateNonNullArgument(target, nameof(target));
            if (commands == null)
                return;
            int count = commands.Count;
            // Every command is bound with a null parameter.
            for (int i = 0; i < count; i++)
            {
                RelayCommandBase command = commands[i];
                target.SetInputBinding(command);
            }
        }

        #endregion

        #region WindowTitle & WindowIcon

        public static void SetWindowData(this IViewModel viewModel, string title, string icon)
        {
            DependencyObject dependencyObject = viewModel as DependencyObject;
            // Only view models that are DependencyObjects can hold the attached values; any other
            // view model is ignored.
            if (dependencyObject == null)
                return;
            dependencyObject.SetValue(WindowTitleProperty, title);
            dependencyObject.SetValue(WindowIconProperty, icon);
        }

        public static void SetupWindow(this IViewModel viewModel, Window window)
        {
            // The window's Title and Icon are bound to the view model's WindowTitle and
            // WindowIcon. The icon string is turned into an image through IconProvider's
            // converter.
            window.SetBinding(Window.TitleProperty, new Binding("WindowTitle") { Source = viewModel });
            window.SetBinding(Window.IconProperty, new Binding("WindowIcon")
            {
                Source = viewModel,
                Converter = IconProvider.StringToImageSourceConverter.Instance
            });
        }

        #endregion

        #region shortcuts

        public static void EnsureShortcutsWork(this UIElement element)
        {
            ValidationHelper.ValidateNonNullArgument(element, nameof(element));
            // Removing the handler before adding it keeps a single subscription, however often
            // this is called.
            element.PreviewKeyDown -= OnPreviewKeyDown;
            element.PreviewKeyDown += OnPreviewKeyDown;
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement uiElement = sender as UIElement;
            // When nothing in the element's focus scope has focus, focus moves to a descendant
            // ViewHost, so later keyboard input is routed through it.
            if (FocusManager.GetFocusedElement(uiElement) == null)
            {
                ViewHost viewHost = uiElement.FindChild<ViewHost>();
                viewHost?.Focus();
            }
        }

        #endregion

        #region NavigationService setup

        public static void SetWPFImplementations(INavigationService navigationService)
        {
            ValidationHelper.ValidateNonNullArgument(navigationService, nameof(navigationService));
            // navigationService must be a NavigationService, because the mouse and keyboard hooks
            // below are set through that cast.
            NavigationService navigationServiceImpl = navigationService as NavigationService;
            (navigationService as NavigationService).IsMouseLeftButtonDownImplementation = () =>
            {
                return Mouse.LeftButton == MouseButtonState.Pressed;
            };
            navigationServiceImpl.IsMouseRightButtonDownImplementation = () =>
            {
                return Mouse.RightButton == MouseButtonState.Pressed;
            };
            navigationServiceImpl.IsMouseMiddleButtonDownImplementation = () =>
            {
                return Mouse.MiddleButton == MouseButtonState.Pressed;
            };
            navigationServiceImpl.IsKeyDownImplementation = (key) =>
            {
                // The key value is cast straight to WPF's Key, so callers must pass numbers that
                // match Key members.
                return Keyboard.IsKeyDown((Key)key);
            };
            navigationService.SetShowMessageBoxImplementation(data =>
            {
                Window currentWindow = LorsaRa.UI.WPF.Helper.GetCurrentWindow();
                MessageBoxResult result;
                // The message box is owned by the current window when there is one; otherwise it
                // is shown without an owner.
                if (currentWindow == null)
                    result = MessageBox.Show(data.Text, data.Caption,
                        Helper.Convert(data.Button), Helper.Convert(data.Icon),
                        Helper.Convert(data.DefaultResult), MessageBoxOptions.None);
                else
                    result = MessageBox.Show(currentWindow, data.Text, data.Caption,
                        Helper.Convert(data.Button), Helper.Convert(data.Icon),
                        Helper.Convert(data.DefaultResult), MessageBoxOptions.None);
                return Helper.Convert(result);
            });
            navigationService.SetShowSaveDialogImplementation((data) =>
            {
                using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
                {
                    saveFileDialog.Title = data.Title;
                    saveFileDialog.Filter = data.Filter;
                    // CheckFileExists is false so that a new file name can be chosen, while the
                    // folder in the path must exist. A cancelled dialog returns null.
                    saveFileDialog.CheckFileExists = false;
                    saveFileDialog.CheckPathExists = true;
                    saveFileDialog.ValidateNames = true;
                    saveFileDialog.FileName = data.InitialFileName;
                    // The initial folder is applied only when one is given; otherwise the dialog's
                    // own default is used.
                    if (!String.IsNullOrEmpty(data.InitialFolder))
                        saveFileDialog.InitialDirectory = data.InitialFolder;
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        return new SaveDialogResult(saveFileDialog.FileName, saveFileDialog.FilterIndex);
                    else
                        return null;
                }
            });
            navigationService.SetShowOpenDialogImplementation((data) =>
            {
                using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    openFileDialog.CheckFileExists = true;
                    openFileDialog.CheckPathExists = true;
                    openFileDialog.Multiselect = data.AllowMultiSelection;
                    openFileDialog.Title = data.Title;
                    openFileDialog.Filter = data.Filter;
                    openFileDialog.InitialDirectory = data.InitialDirectory;
                    // FileNames holds every selected path when multiple selection is allowed, and
                    // one path otherwise; a cancelled dialog returns null.
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        return openFileDialog.FileNames;
                    return null;
                }
            });
            navigationService.SetShowSelectFolderDialogImplementation((title, showNewFolderButton) =>
            {
                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderBrowserDialog.Description = title;
                    folderBrowserDialog.ShowNewFolderButton = showNewFolderButton;
                    // Returns the chosen folder path, or null if the dialog is cancelled.
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        return folderBrowserDialog.SelectedPath;
                    return null;
                }
            });
        }

        internal static MessageBoxButton Convert(BradazaMessageBoxButton button)
        {
            // The four button sets map one to one; any other value throws a plain Exception, as do
            // the other message box mappings below.
            switch (button)
            {
                case BradazaMessageBoxButton.Ok:
                    return MessageBoxButton.OK;
                case BradazaMessageBoxButton.OkCancel:
                    return MessageBoxButton.OKCancel;
                case BradazaMessageBoxButton.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                case BradazaMessageBoxButton.YesNo:
                    return MessageBoxButton.YesNo;
                default:
                    throw new Exception();
            }
        }

        internal static MessageBoxImage Convert(BradazaMessageBoxImage image)
        {
            switch (image)
            {
                case BradazaMessageBoxImage.None:
                    return MessageBoxImage.None; ;
                case BradazaMessageBoxImage.Hand: // Stop
                    return MessageBoxImage.Hand;
                case BradazaMessageBoxImage.Question:
                    return MessageBoxImage.Question;
                case BradazaMessageBoxImage.Exclamation:
                    return MessageBoxImage.Exclamation;
                case BradazaMessageBoxImage.Asterisk: // Information
                    return MessageBoxImage.Asterisk;
                default:
                    throw new Exception();
            }
        }

        internal static MessageBoxResult Convert(BradazaMessageBoxResult result)
        {
            switch (result)
            {
                case BradazaMessageBoxResult.None:
                    return MessageBoxResult.None;
                case BradazaMessageBoxResult.Ok:
                    return MessageBoxResult.OK;
                case BradazaMessageBoxResult.Cancel:
                    return MessageBoxResult.Cancel;
                case BradazaMessageBoxResult.Yes:
                    return MessageBoxResult.Yes;
                case BradazaMessageBoxResult.No:
                    return MessageBoxResult.No;
                default:
                    throw new Exception();
            }
        }

        internal static BradazaMessageBoxResult Convert(MessageBoxResult result)
        {
            // Maps WPF's result back to the library enum; results other than the five listed
            // throw.
            switch (result)
            {
                case MessageBoxResult.None:
                    return BradazaMessageBoxResult.None;
                case MessageBoxResult.OK:
                    return BradazaMessageBoxResult.Ok;
                case MessageBoxResult.Cancel:
                    return BradazaMessageBoxResult.Cancel;
                case MessageBoxResult.Yes:
                    return BradazaMessageBoxResult.Yes;
                case MessageBoxResult.No:
                    return BradazaMessageBoxResult.No;
                default:
                    throw new Exception();
            }
        }

        #endregion
    }
}
