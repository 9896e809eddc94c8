/*
 * Shows a web client's download progress and lets the user cancel it. Assigning WebClient moves
 * the progress and completion handlers from the old client to the new one. On completion the
 * client is released and the view navigates back, reporting success only when the download neither
 * failed nor was cancelled.
 */
using System.ComponentModel;
using System.Net;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace CalreLor.Core
{
    /// <summary>
    /// Shows the progress of a web client's download, titled by the model; cancelling cancels the download.
    /// It goes back when the download ends.
    /// </summary>
    public class DownloadProgressViewModel : SimpleViewModelBase<string>
    {
        private WebClient _webClient;
        private int _progress;

        public WebClient WebClient
        {
            get { return _webClient; }
            set
            {
                // The old client is unhooked first, so its events stop changing this view.
                if (_webClient != null)
                {
                    _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
                    _webClient.DownloadFileCompleted -= OnDownloadFileCompleted;
                }
                SetValue(nameof(WebClient), _webClient != value, value, ref _webClient, false);
                if (_webClient != null)
                {
                    _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
                    _webClient.DownloadFileCompleted += OnDownloadFileCompleted;
                }
            }
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            private set { SetValue(nameof(Progress), _progress != value, value, ref _progress, false); }
        }

        protected override void InitCommands()
        {
            this.Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Cancel"), null);
        }

        private void OnCancel()
        {
            // Without a client nothing happens. Cancelling ends in the completion handler below
            // with Cancelled set.
            _webClient?.CancelAsync();
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The client's percentage is taken as is.
            Progress = e.ProgressPercentage;
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Released before navigating back, so later events of that client are not handled. For
            // example, a cancelled download navigates back with false.
            WebClient = null;
            NavigateBack(e.Error == null && !e.Cancelled);
        }
    }
}
