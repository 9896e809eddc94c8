/*
 * Base for a wizard view model that steps through a list of pages tracked with a current index. It
 * registers Cancel, GoBack, GoNext and Finish commands, plus two combined commands that pick
 * back-or-cancel and next-or-finish, and it exposes CurrentPage by forwarding the list's Current
 * change notifications. An optional GetHasValidationErrors delegate blocks moving forward and
 * finishing while it reports errors. Finish and Cancel end the wizard through NavigateBack with
 * true or false.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace LorsaRa.Common.MVVM
{
    public abstract class SimpleWizardDataBase :
        WindowViewModelBase<object>, IWizardData
    {
        private NotifyChangeListWithCurrent<object> _pages;
        public SimpleWizardDataBase(object model = null)
            :base(model)
        {
            _pages = new NotifyChangeListWithCurrent<object>(true);
            _pages.PropertyChanged += OnPagesPropertyChanged;
        }

        public object CurrentPage
        {
            get
            {
                return _pages.Current;
            }
        }

        public Func<bool> GetHasValidationErrors { get; set; }

        /// <summary>
        /// Leaves out the two combined commands, so only the four single commands plus any added by
        /// derived classes appear.
        /// </summary>
        public IEnumerable<ICommand> VisibleCommands
        {
            get
            {
                return this.Commands.Where((c) => c.Name != "GoBackOrCancel" && c.Name != "GoNextOrFinish");
            }
        }

        public bool CanGoNextOrFinish()
        {
            return CanGoNext() || CanFinish();
        }

        public bool CanGoBackOrCancel()
        {
            return CanGoBack() || CanCancel();
        }

        /// <summary>
        /// Going back wins over cancelling: on the first page (index 0) CanGoBack is false, so the
        /// call falls through to Cancel and ends the wizard with false. ExecuteCommand checks the
        /// chosen command's CanExecute again.
        /// </summary>
        public void GoBackOrCancel()
        {
            if (CanGoBack())
                ExecuteCommand("GoBack");
            else
            {
                if (CanCancel())
                    ExecuteCommand("Cancel");
            }
        }

        /// <summary>
        /// Moving on wins over finishing: with three pages at index 2, CanGoNext compares 2 &lt; 2,
        /// which is false, so Finish runs if CanFinish allows.
        /// </summary>
        public void GoNextOrFinish()
        {
            if (CanGoNext())
                ExecuteCommand("GoNext");
            else
            {
                if (CanFinish())
                    ExecuteCommand("Finish");
            }
        }

        public virtual bool CanFinish()
        {
            if (GetHasValidationErrors != null && GetHasValidationErrors())
                return false;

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

        public virtual void GoBack()
        {
            _pages.CurrentIndex--;
        }

        public virtual bool CanGoNext()
        {
            if (GetHasValidationErrors != null && GetHasValidationErrors())
                return false;

            return _pages.CurrentIndex < _pages.Count - 1;
        }

        public virtual void GoNext()
        {
            _pages.CurrentIndex++;
        }

        /// <summary>
        /// Clears each page that is a view model, skipping a page that is the wizard itself so this
        /// method does not recurse. It unhooks the pages handler before emptying the list, so any
        /// Current change from emptying is not forwarded as CurrentPage; then it drops the
        /// validation delegate and runs the base clear.
        /// </summary>
        public override void Clear()
        {
            for (int i = 0; i < _pages.Count; i++)
            {
                var page = _pages[i] as IViewModel;
                if (page != null && _pages[i] != this)
                    page.Clear();
            }
            _pages.PropertyChanged -= OnPagesPropertyChanged;
            _pages.Clear();
            GetHasValidationErrors = null;
            base.Clear();
        }

        protected NotifyChangeListWithCurrent<object> Pages { get { return _pages; } }

        /// <summary>
        /// Texts for the four single commands come from string resources; the combined commands use
        /// their own names as text.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(Cancel, CanCancel, "Cancel", ResourceValue<String>.GetValue("Cancel"));
            Commands.Add(GoBack, CanGoBack, "GoBack", ResourceValue<String>.GetValue("BackButton"));
            Commands.Add(GoNext, CanGoNext, "GoNext", ResourceValue<String>.GetValue("NextButton"));
            Commands.Add(Finish, CanFinish, "Finish", ResourceValue<String>.GetValue("Finish"));
            Commands.Add(GoBackOrCancel, CanGoBackOrCancel, "GoBackOrCancel", "GoBackOrCancel");
            Commands.Add(GoNextOrFinish, CanGoNextOrFinish, "GoNextOrFinish", "GoNextOrFinish");
        }

        /// <summary>
        /// Only changes of the list's Current are forwarded, as CurrentPage; old and new values are
        /// passed on when the args are the library's PropertyChangedEventArgs and are null
        /// otherwise.
        /// </summary>
        private void OnPagesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.SinglePropertyName() == nameof(NotifyChangeListWithCurrent<object>.Current))
            {
                Events.PropertyChangedEventArgs pe = e as Events.PropertyChangedEventArgs;
                OnPropertyChanged(nameof(CurrentPage), pe?.NewValue, pe?.OldValue);
            }
        }

    }
}
