/*
 * Hosts a wizard view model (IWizardData) as a control, supplies a default template from
 * application resources and wires keyboard shortcuts. Data reads and writes
 * ViewHost.ViewModelProperty cast to IWizardData. On each change, the new wizard gets a
 * GetHasValidationErrors callback that checks this control, and the old wizard has its callback
 * cleared. PreviewKeyDown records the current page, and KeyUp acts only if that page is still
 * current, mapping Escape to Cancel and Enter to Finish. The nested CommandsFilterConverter
 * removes the combined navigation commands from command lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.Common.MVVM;
using System.Windows.Controls.Primitives;


namespace LorsaRa.UI.WPF.Wizard
{
    public class Wizard : ViewHost
    {
        #region Private Fields

        private object _currentData;

        #endregion

        #region Constructors

        static Wizard()
        {
            // The default template is looked up once, when the type is first used, so
            // Application.Current must exist and hold the DefaultWizardControlTemplate resource at
            // that point; FindResource throws if the key is missing.
            WizardControlTemplateProperty = DependencyProperty.Register(
                    "WizardControlTemplate", 
                    typeof(DataTemplate), 
                    typeof(Wizard), 
                new PropertyMetadata(
               Application.Current.FindResource(new ComponentResourceKey(typeof(Wizard), "DefaultWizardControlTemplate"))));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            PreviewKeyDown += OnPreviewKeyDown;
            KeyUp += OnKeyUp;
        }

        #endregion

        #region Public Dependency Properties


        public new IWizardData Data
        {
            get { return (IWizardData)GetValue(ViewHost.ViewModelProperty); }
            set { SetValue(ViewHost.ViewModelProperty, value); }
        }

        public static readonly DependencyProperty WizardControlTemplateProperty;
        public DataTemplate WizardControlTemplate
        {
            get { return (DataTemplate)GetValue(WizardControlTemplateProperty); }
            set { SetValue(WizardControlTemplateProperty, value); }
        }

        protected override void OnViewModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnViewModelChanged(e);

            // The old wizard's callback is cleared so that it stops calling into this control
            // after being replaced.
            if(e.OldValue is IWizardData)
            {
                (e.OldValue as IWizardData).GetHasValidationErrors = null;
            }

            if(e.NewValue is IWizardData)
            {
                (e.NewValue as IWizardData).GetHasValidationErrors = () =>
                {
                    return Helper.HasValidationErrors(this);
                };
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
            base.OnCommandManagerRequerySuggested(sender, e);

            // Also refreshes the can-execute state of the current page's commands when that page
            // is itself a view model.
            FireCommandsCanExecuteChanged(Data?.CurrentPage as IViewModel);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            IWizardData wizardData = Data;
            IViewModel viewModel = ViewModel;
            if(wizardData.IsNull())
            {
                _currentData = null;
                base.OnKeyUp(e);
                return;
            }
            base.OnKeyUp(e);

            // A mismatch means the page changed between key down and key up, for example because
            // the key press itself navigated, or the key went down outside this control, so the
            // key up is ignored rather than acting on another page.
            if(_currentData != wizardData.CurrentPage)
            {
                _currentData = null;
                return;
            }

            _currentData = null;
            if(e.Key == Key.Escape)
            {
                // Escape cancels only when there is no previous page; on later pages it does
                // nothing here.
                if(!wizardData.CanGoBack() && viewModel.CanExecuteCommand("Cancel", null))
                {
                    viewModel.ExecuteCommand("Cancel", null);
                }
                return;
            }

            if(e.Key == Key.Return)
            {
                // Enter inside a text box that accepts returns types a new line, so it is not
                // treated as Finish. Otherwise Finish runs only when CanGoNext is false, as on the
                // last page.
                if(!(e.OriginalSource is TextBoxBase textBoxBase && textBoxBase.AcceptsReturn))
                {
                    if(!wizardData.CanGoNext() && viewModel.CanExecuteCommand("Finish", null))
                    {
                        viewModel.ExecuteCommand("Finish", null);
                    }
                }
                return;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            IWizardData wizardData = Data;
            if(!wizardData.IsNull())
            {
                _currentData = wizardData.CurrentPage;
            }
        }
        #endregion

        #region CommandsFilterConverter
        public class CommandsFilterConverter : System.Windows.Data.IValueConverter
        {
            #region Public Static Fields
            public static CommandsFilterConverter Instance = new CommandsFilterConverter();
            #endregion
            #region Public Methods

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Values that are not command lists leave the target unchanged through
                // Binding.DoNothing, and an empty list gives null rather than an empty array.
                if(value is IEnumerable<ICommand>)
                {
                    var commands = value as IEnumerable<ICommand>;
                    if(commands == null || commands.Count() == 0)
                    {
                        return null;
                    }
                    return commands.Where(c => !ShouldFilterCommand(c)).ToArray();
                }
                return Binding.DoNothing;
            }

            public object ConvertBack(
                object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Null entries are kept. The name comes from RoutedCommand, IName or INameDescription,
            /// checked in that order, and any other command type throws InvalidOperationException.
            /// </summary>
            private bool ShouldFilterCommand(ICommand c)
            {
                if (c == null)
                {
                    return false;
                }
                if (c is System.Windows.Input.RoutedCommand)
                {
                    string name = (c as System.Windows.Input.RoutedCommand).Name;
                    return ShouldFilterByName(name);
                }
                else if (c is IName)
                {
                    string name = (c as IName).Name;
                    return ShouldFilterByName(name);
                }
                else if (c is INameDescription)
                {
                    string name = (c as INameDescription).Name;
                    return ShouldFilterByName(name);
                }
                throw new InvalidOperationException("Can not recognize command type.");
            }

            private bool ShouldFilterByName(string name)
            {
                // These are the same two names that WizardDataBase.VisibleCommands leaves out.
                return String.Equals("GoNextOrFinish", name) || String.Equals("GoBackOrCancel", name);
            }
            #endregion

        }
        #endregion
    }
}
