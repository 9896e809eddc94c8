/*
 * Base for a wizard whose view model is its own single page: the constructor adds the instance to
 * Pages, navigation is switched off, and GoNext and GoBack throw NotSupportedException.
 * InitCommands registers only Cancel and Finish and does not call the base version. Because
 * CanGoBack and CanGoNext always return false, the Wizard control's Escape key runs Cancel and its
 * Enter key runs Finish, when those commands can execute.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.Wizard
{
    public abstract class OnePageWizardDataBase : WizardDataBase
    {
        #region Constructors

        public OnePageWizardDataBase()
        {
            Pages.Add(this);
        }

        #endregion

        #region Public Methods

        public override bool CanGoBack()
        {
            return false;
        }

        public override bool CanGoNext()
        {
            return false;
        }

        public override void GoNext()
        {
            throw new NotSupportedException();
        }

        public override void GoBack()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Protected Methods

        protected override void InitCommands()
        {
            Commands.Add(Cancel, CanCancel, "Cancel", ResourceValue<string>.GetValue("Cancel"));
            Commands.Add(Finish, CanFinish, "Finish", ResourceValue<string>.GetValue("Finish"));
        }

        #endregion
    }
}
