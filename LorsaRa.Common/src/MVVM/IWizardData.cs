using System;
namespace LorsaRa.Common.MVVM
{
    /// <summary>
    /// Wizard (Page Navigation)
    /// </summary>
    public interface IWizardData : IViewModel
    {
        /// <summary>
        /// The page currently shown by the wizard.
        /// </summary>
        object CurrentPage { get; }

        /// <summary>
        /// Current page has validation errors.
        /// </summary>
        Func<bool> GetHasValidationErrors { get; set; }

        bool CanGoNext();

        bool CanGoBack();

        bool CanFinish();

        /// <summary>
        /// Moves to the next page; check CanGoNext first.
        /// </summary>
        void GoNext();

        void GoBack();
    }
}
