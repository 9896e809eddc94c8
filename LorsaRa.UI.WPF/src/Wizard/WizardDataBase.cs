/*
 * Base view model for multi-page wizards that keeps pages in a list with a current item and
 * derives navigation from the current index. CanGoNext, CanGoBack, CanFinish and CanCancel feed
 * both the single commands and the combined GoNextOrFinish and GoBackOrCancel, which pick one
 * action and run it by command name. The Wizard control sets GetHasValidationErrors, which blocks
 * GoNext and Finish while it reports errors. Changes to the list's Current are raised again as
 * CurrentPage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.UI.WPF.MVVM;

namespace LorsaRa.UI.WPF.Wizard
{
    public abstract class WizardDataBase : ViewModelBase<object>, IWizardData
    {
        #region Private Fields

        private NotifyChangeListWithCurrent<object> _pages;

        #endregion

        #region Constructors

        public WizardDataBase()
        {
            _pages = new NotifyChangeListWithCurrent<object>(true);
            _pages.PropertyChanged += OnPagesPropertyChanged;
        }

        #endregion

        #region Public Properties

        public object CurrentPage
        {
            get { return _pages.Current; }
        }

        protected NotifyChangeListWithCurrent<object> Pages
        {
            get { return _pages; }
        }

        public Func<bool> GetHasValidationErrors { get; set; }

        public IEnumerable<ICommand> VisibleCommands
        {
            // Leaves out the two combined commands, matching Wizard.CommandsFilterConverter.
            get { return Commands.Where(c => !(c.Name == "GoBackOrCancel" || c.Name == "GoNextOrFinish")); }
        }

        #endregion

        #region Public Methods

        public bool CanGoNextOrFinish()
        {
            return CanGoNext() || CanFinish();
        }

        public bool CanGoBackOrCancel()
        {
            return CanGoBack() || CanCancel();
        }

        /// <summary>
        /// Runs the registered command by name rather than calling GoBack or Cancel directly. On
        /// the first page this becomes Cancel, and if neither can run, nothing happens.
        /// </summary>
        public void GoBackOrCancel()
        {
            if(CanGoBack())
            {
                ExecuteCommand("GoBack", null);
            }
            else if(CanCancel())
            {
                ExecuteCommand("Cancel", null);
            }
        }

        public void GoNextOrFinish()
        {
            // With 3 pages and CurrentIndex 2, CanGoNext is false, so Finish runs if CanFinish
            // allows it.
            if(CanGoNext())
            {
                ExecuteCommand("GoNext", null);
            }
            else if(CanFinish())
            {
                ExecuteCommand("Finish", null);
            }
        }

        public virtual bool CanFinish()
        {
            // A null callback, as before a Wizard control hosts this model, counts as no errors.
            if(GetHasValidationErrors != null && GetHasValidationErrors())
            {
                return false;
            }
            return true;
        }

        public virtual void Finish()
        {
            NavigateBack(true);
        }

        public virtual bool CanCancel()
        {
            return true;
        }

        public virtual void Cancel()
        {
            NavigateBack(false);
        }

        public virtual bool CanGoBack()
        {
            return _pages.CurrentIndex > 0;
        }

        /// <summary>
        /// GoBack and GoNext change the index without bounds checks; the registered commands pair
        /// them with CanGoBack and CanGoNext.
        /// </summary>
        public virtual void GoBack()
        {
            _pages.CurrentIndex -= 1;
        }

        public virtual bool CanGoNext()
        {
            if(GetHasValidationErrors != null && GetHasValidationErrors())
            {
                return false;
            }
            return _pages.CurrentIndex < _pages.Count - 1;
        }

        public virtual void GoNext()
        {
            _pages.CurrentIndex += 1;
        }

        #endregion

        #region Public Methods

        public override void Clear()
        {
            for(int i = 0; i < _pages.Count; i++)
            {
                // A page that is this instance, as in the one-page wizards, is skipped so that
                // Clear does not call itself.
                if(_pages[i] is IViewModel pageViewModel && pageViewModel != this)
                {
                    pageViewModel.Clear();
                }
            }
            // The handler is removed before the list is emptied, so clearing does not raise
            // CurrentPage on a model being torn down.
            _pages.PropertyChanged -= OnPagesPropertyChanged;
            _pages.Clear();
            GetHasValidationErrors = null;
            base.Clear();
        }

        #endregion

        #region Protected Methods

        protected override void InitCommands()
        {
            Commands.Add(Cancel, CanCancel, "Cancel", ResourceValue<string>.GetValue("Cancel"));
            Commands.Add(GoBack, CanGoBack, "GoBack", ResourceValue<string>.GetValue("BackButton"));
            Commands.Add(GoNext, CanGoNext, "GoNext", ResourceValue<string>.GetValue("NextButton"));
            Commands.Add(Finish, CanFinish, "Finish", ResourceValue<string>.GetValue("Finish"));
            // The combined commands use their names as labels; they are filtered out of the
            // visible command lists.
            Commands.Add(GoBackOrCancel, CanGoBackOrCancel, "GoBackOrCancel", "GoBackOrCancel");
            Commands.Add(GoNextOrFinish, CanGoNextOrFinish, "GoNextOrFinish", "GoNextOrFinish");
        }

        #endregion

        #region Private methods

        private void OnPagesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.SinglePropertyName() == "Current")
            {
                // Old and new values are passed on only when the arguments are the library's
                // PropertyChangedEventArgs; otherwise both are null.
                LorsaRa.Common.Events.PropertyChangedEventArgs localArgs = e as LorsaRa.Common.Events.PropertyChangedEventArgs;
                NotifyPropertyChanged("CurrentPage", localArgs?.OldValue, localArgs?.NewValue);
            }
        }

        #endregion
    }
}
