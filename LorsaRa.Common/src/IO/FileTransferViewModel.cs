/*
 * Lets a user pick a local path (held in Model) and a remote path, then delete, download or send a
 * file through the injected transfer service. Each of the three async actions sets IsBusy, copies
 * the paths, awaits the service with the current Attempts count, raises its event with the
 * outcome, shows an error box through the navigation service on failure, and then clears IsBusy.
 * Every guard method returns false while IsBusy is true, plus whatever paths its action needs.
 * Both path selectors use the navigation service's open dialog.
 */
using System.Threading.Tasks;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common.IO
{
    /// <summary>
    /// Model holds the local file path; RemoteFilePath is the other end of the transfer.
    /// </summary>
    public class FileTransferViewModel : WindowViewModelBase<string>
    {
        /// <summary>
        /// Passed unchanged to every service call; nothing here checks its range, so zero or a
        /// negative count reaches the service as is.
        /// </summary>
        private int _attempts;
        private bool _isBusy;
        private string _fileFilter;
        private string _remoteFilePath;

        /// <summary>
        /// Both services are required, and a null argument fails validation before either property
        /// is assigned.
        /// </summary>
        public FileTransferViewModel(INavigationService navigationService, IFileTransferService fileTransferService)
        {
            ValidationHelper.ValidateNonNullArgument(navigationService);
            ValidationHelper.ValidateNonNullArgument(fileTransferService);

            NavigationService = navigationService;
            FileTransferService = fileTransferService;

            // At least one try per transfer by default.
            _attempts = 1;
        }

        /// <summary>
        /// Raised with the remote path and whether deletion succeeded.
        /// </summary>
        public event System.EventHandler<(string, bool)> FileDeleted;

        /// <summary>
        /// Raised with local path, remote path and success.
        /// </summary>
        public event System.EventHandler<(string, string, bool)> FileDownloaded;

        /// <summary>
        /// Raised with local path, remote path and the result, which is null on failure.
        /// </summary>
        public event System.EventHandler<(string, string, PathWithChecksum)> FileSent;

        public int Attempts
        {
            get { return _attempts; }
            set { SetValue(nameof(Attempts), _attempts != value, value, ref _attempts); }
        }

        public string FileFilter
        {
            get { return _fileFilter; }
            set { SetValue(nameof(FileFilter), _fileFilter != value, value, ref _fileFilter); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // The setter is protected, so only this class and subclasses toggle the busy state
            // that every guard method reads.
            protected set { SetValue(nameof(IsBusy), _isBusy != value, value, ref _isBusy); }
        }

        public string RemoteFilePath
        {
            get { return _remoteFilePath; }
            set { SetValue(nameof(RemoteFilePath), _remoteFilePath != value, value, ref _remoteFilePath); }
        }

        private IFileTransferService FileTransferService { get; }

        private INavigationService NavigationService { get; }

        protected override void InitCommands()
        {
            // Each command is registered with its action, its guard, its own name and a caption
            // looked up from resources under that same name, with null as the last argument.
            Commands.Add(ClearLocalFilePath, CanClearLocalFilePath, nameof(ClearLocalFilePath), Collections.ResourceValue<string>.GetValue(nameof(ClearLocalFilePath)), null);
            Commands.Add(ClearRemoteFilePath, CanClearRemoteFilePath, nameof(ClearRemoteFilePath), Collections.ResourceValue<string>.GetValue(nameof(ClearRemoteFilePath)), null);
            Commands.Add(SelectLocalFilePath, CanSelectLocalFilePath, nameof(SelectLocalFilePath), Collections.ResourceValue<string>.GetValue(nameof(SelectLocalFilePath)), null);
            Commands.Add(SelectRemoteFilePath, CanSelectRemoteFilePath, nameof(SelectRemoteFilePath), Collections.ResourceValue<string>.GetValue(nameof(SelectRemoteFilePath)), null);
            Commands.Add(DeleteFile, CanDeleteFile, nameof(DeleteFile), Collections.ResourceValue<string>.GetValue(nameof(DeleteFile)), null);
            Commands.Add(DownloadFile, CanDownloadFile, nameof(DownloadFile), Collections.ResourceValue<string>.GetValue(nameof(DownloadFile)), null);
            Commands.Add(SendFile, CanSendFile, nameof(SendFile), Collections.ResourceValue<string>.GetValue(nameof(SendFile)), null);
        }

        /// <summary>
        /// Tests only for null, so an empty-string path can still be cleared even though transfers
        /// treat it as missing.
        /// </summary>
        private bool CanClearLocalFilePath()
        {
            return !IsBusy && Model is not null;
        }

        private bool CanClearRemoteFilePath()
        {
            return !IsBusy && RemoteFilePath is not null;
        }

        private bool CanDeleteFile()
        {
            // Deleting needs only the remote path; the local path plays no part.
            return !IsBusy && !string.IsNullOrEmpty(RemoteFilePath);
        }

        private bool CanDownloadFile()
        {
            // Download and send share the same guard, so both paths must be non-empty; for
            // example, Model "a.txt" with a null RemoteFilePath disables both.
            return !IsBusy && !string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(RemoteFilePath);
        }

        private bool CanSelectLocalFilePath()
        {
            return !IsBusy;
        }

        private bool CanSelectRemoteFilePath()
        {
            return !IsBusy;
        }

        private bool CanSendFile()
        {
            return !IsBusy && !string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(RemoteFilePath);
        }

        private void ClearLocalFilePath()
        {
            Model = null;
        }

        private void ClearRemoteFilePath()
        {
            RemoteFilePath = null;
        }

        private async Task DeleteFile()
        {
            IsBusy = true;
            // Paths are copied before awaiting so events report the ones actually used even if the
            // user edits them.
            string remoteFile = RemoteFilePath;
            bool result = await FileTransferService.DeleteFile(remoteFile, Attempts);
            // The event fires on failure as well as success, and before any error box is shown.
            FileDeleted?.Invoke(this, (remoteFile, result));
            if (!result)
            {
                NavigationService.ShowErrorMessageBox(Collections.ResourceValue<string>.GetValue("FailedToDeleteFile"));
            }
            IsBusy = false;
        }

        private async Task DownloadFile()
        {
            IsBusy = true;
            string relativePath = Model;
            string remotePath = RemoteFilePath;
            // The remote path comes first here, while SendFile takes the local path first; keep
            // the order when changing either call.
            bool result = await FileTransferService.DownloadFile(remotePath, relativePath, Attempts);
            FileDownloaded?.Invoke(this, (relativePath, remotePath, result));
            if (!result)
            {
                NavigationService.ShowErrorMessageBox(Collections.ResourceValue<string>.GetValue("FailedToDownloadFile"));
            }
            IsBusy = false;
        }

        private void SelectLocalFilePath()
        {
            // Both selectors build identical dialog data from the window title and the current
            // FileFilter.
            var openDialogData = new OpenDialogData(WindowTitle, FileFilter, false, null);
            string[] fileNames = NavigationService.ShowOpenDialog(openDialogData);
            // Only a single selection is accepted; cancel or multiple files leave the path
            // unchanged.
            if (fileNames?.Length is 1)
            {
                Model = fileNames[0];
            }
        }

        private void SelectRemoteFilePath()
        {
            // The remote path comes from the same open dialog as the local one, so it is set to
            // whatever path that dialog returns.
            var openDialogData = new OpenDialogData(WindowTitle, FileFilter, false, null);
            string[] fileNames = NavigationService.ShowOpenDialog(openDialogData);
            if (fileNames?.Length is 1)
            {
                RemoteFilePath = fileNames[0];
            }
        }

        private async Task SendFile()
        {
            IsBusy = true;
            string relativePath = Model;
            string remotePath = RemoteFilePath;
            PathWithChecksum result = await FileTransferService.SendFile(relativePath, remotePath, Attempts);
            FileSent?.Invoke(this, (relativePath, remotePath, result));
            // A send reports failure as a null result rather than false, unlike delete and
            // download.
            if (result is null)
            {
                NavigationService.ShowErrorMessageBox(Collections.ResourceValue<string>.GetValue("FailedToSendFile"));
            }
            IsBusy = false;
        }
    }
}
