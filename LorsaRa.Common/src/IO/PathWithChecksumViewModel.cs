/*
 * Lets the user pick one file through the navigation service's open dialog, then sets the model to
 * that path and the checksum from the injected provider. The Create command is registered in
 * InitCommands, and the dialog uses WindowTitle and FileFilter.
 */
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common.IO
{
    public class PathWithChecksumViewModel : WindowViewModelBase<PathWithChecksum>
    {
        private IFileChecksumProvider _fileChecksumProvider;
        private INavigationService _navigationService;
        private string _fileFilter;

        public PathWithChecksumViewModel(IFileChecksumProvider fileChecksumProvider, INavigationService navigationService)
        {
            ValidationHelper.ValidateNonNullArgument(fileChecksumProvider, nameof(fileChecksumProvider));
            ValidationHelper.ValidateNonNullArgument(navigationService, nameof(navigationService));

            _fileChecksumProvider = fileChecksumProvider;
            _navigationService = navigationService;
        }

        protected override void InitCommands() 
        {
            this.Commands.Add(Create, CanCreate, "Create", Collections.ResourceValue<string>.GetValue("Create"));
        }

        public string FileFilter { get => _fileFilter; set => this.SetValue(nameof(FileFilter), _fileFilter != value, value, ref _fileFilter); }

        private bool CanCreate()
        {
            return _navigationService != null && _fileChecksumProvider != null;
        }

        /// <summary>
        /// Nothing changes if the dialog returns no paths or more than one. The checksum is
        /// computed synchronously before the model is set.
        /// </summary>
        private void Create()
        {
            var data = new OpenDialogData(WindowTitle, FileFilter, false, null);
            var paths = _navigationService.ShowOpenDialog(data);
            if (paths != null && paths.Length == 1)
            {
                Model = new PathWithChecksum(paths[0], _fileChecksumProvider.GetChecksum(paths[0]));
            }
        }
    }
}
