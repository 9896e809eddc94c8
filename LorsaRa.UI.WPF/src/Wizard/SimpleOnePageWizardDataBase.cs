/*
 * Gives SimpleWizardDataBase the same single-page setup as OnePageWizardDataBase and passes an
 * optional model to its base. The instance is its own only page, back and next are always
 * unavailable and throw if called, and InitCommands registers only Cancel and Finish without
 * calling the base version.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.Wizard
{
    public abstract class SimpleOnePageWizardDataBase : SimpleWizardDataBase
    {
        #region Constructors

        public SimpleOnePageWizardDataBase(object model = null) 
            : base(model)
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
