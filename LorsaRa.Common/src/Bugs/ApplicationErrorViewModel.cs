/*
 * View model for an error dialog with a bindable Header. OK navigates back with true and Cancel
 * with false, so the caller can tell which button closed the dialog.
 */
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common.Bugs
{
    public class ApplicationErrorViewModel : WindowViewModelBase<string>
    {
        public string Header
        {
            get => _header;
            // The inequality test passed to SetValue lets it skip work when the header is
            // unchanged.
            set => SetValue(nameof(Header), _header != value, value, ref _header);
        }

        #region Commands

        protected override void InitCommands()
        {
            MVVM.Helper.AddOKCommand(Commands, OnOK, OnCanOK);
            MVVM.Helper.AddCancelCommand(Commands, OnCancel);
        }

        private void OnCancel() 
        {
            NavigateBack(false);
        }

        private bool OnCanOK() { return true; }
        private void OnOK()
        {
            NavigateBack(true);
        }
        #endregion

        private string _header;
    }
}
