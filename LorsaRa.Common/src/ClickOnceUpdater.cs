/*
 * Wraps the running application's ClickOnce deployment in one shared instance that steps through
 * UpdateState. CheckForUpdates moves to CheckingUpdates, and its completion handler ends in
 * UpdateAvailable, NoUpdateAvailable or ErrorCheckingUpdates. Update starts only from
 * UpdateAvailable, reports download progress, and ends in UpdateDone, UpdateCanceled or
 * ErrorDuringUpdate. Each deployment handler is attached just before its async call and detached
 * in its completion handler, or in the catch when starting the call throws, so repeated runs do
 * not stack handlers. When the application is not network deployed, Deployment is null and checks
 * and updates do nothing.
 */
using System;
using System.Deployment.Application;
using LorsaRa.Common;

namespace LorsaRa.Common
{
    public class ClickOnceUpdater: Events.NotifyPropertyChange
    {
        private ClickOnceUpdater()
        {
            // Lazy delays the IsNetworkDeployed query until Deployment is first read. Outside a
            // ClickOnce deployment it yields null, which CheckForUpdates, CancelCheckForUpdates
            // and Update test for.
            _deployment = new Lazy<ApplicationDeployment>(() => ApplicationDeployment.IsNetworkDeployed ? ApplicationDeployment.CurrentDeployment : null);
        }
        /// <summary>
        /// The constructor is private, so this field holds the only instance.
        /// </summary>
        public static readonly ClickOnceUpdater Instance= new ClickOnceUpdater();
        public enum UpdateState
        { NoUpdateAvailable, CheckingUpdates, UpdateAvailable, Updating, UpdateDone, ErrorCheckingUpdates, ErrorDuringUpdate, UpdateCanceled }
        private bool _updateIsRequired;
        private Version _availableVersion;
        private int _updateProgress;
        private UpdateState _state;
        private Exception _updateError;

        public UpdateState State
        {
            get { return _state; }
            set
            {
                SetValue("State", value != _state, value, _state, v => _state = v, false);
            }
        }

        public int UpdateProgress
        {
            get { return _updateProgress; }
            private set
            {
                SetValue("UpdateProgress", value != _updateProgress, value, _updateProgress, v => _updateProgress = v, false);
            }
        }

        public Version AvailableVersion
        {
            get { return _availableVersion; }
        }

        public bool UpdateIsRequired
        {
            get { return _updateIsRequired; }
        }

        public Exception UpdateError
        {
            get { return _updateError; }
        }

        public void CheckForUpdates()
        {
            var d = Deployment;
            if (d != null)
            {
                State = UpdateState.CheckingUpdates;
                // The handler is subscribed before the call is started so that the completion
                // cannot be missed. If starting the call throws, the catch undoes both the state
                // change and the subscription.
                d.CheckForUpdateCompleted += CheckForUpdateCompleted;
                try
                {
                    d.CheckForUpdateAsync();
                }
                catch
                {
                    State = UpdateState.ErrorCheckingUpdates;
                    d.CheckForUpdateCompleted -= CheckForUpdateCompleted;
                }
            }
        }
        public void CancelCheckForUpdates()
        {
            var d = Deployment;
            if (d != null)
            {
                // The check then completes through CheckForUpdateCompleted with Cancelled set,
                // which is mapped to ErrorCheckingUpdates.
                d.CheckForUpdateAsyncCancel();
            }
        }

        public void Update()
        {
            // Update runs only after a check has found an update. Calls made while an update is
            // already running also return here.
            if (State != UpdateState.UpdateAvailable) return;
            var d = Deployment;
            if (d != null)
            {
                State = UpdateState.Updating;
                d.UpdateCompleted += OnUpdateCompleted;
                d.UpdateProgressChanged += OnUpdateProgressChanged;
                try
                {
                    d.UpdateAsync();
                }
                catch
                {
                    State = UpdateState.ErrorDuringUpdate;
                    d.UpdateCompleted -= OnUpdateCompleted;
                    d.UpdateProgressChanged -= OnUpdateProgressChanged;
                }
            }
        }
        public void CancelUpdate()
        {
            // Updating is set only in Update after Deployment was found non-null, so the reference
            // used below is not null-checked again.
            if (State != UpdateState.Updating) return;

            var d = Deployment;
            d.UpdateAsyncCancel();
        }

        private Lazy<ApplicationDeployment> _deployment;
        protected ApplicationDeployment Deployment
        {
            get { return _deployment .Value; }
        }


        private void OnUpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            // Only the file-download phase feeds UpdateProgress, so progress reported in other
            // phases does not move it.
            if (e.State == DeploymentProgressState.DownloadingApplicationFiles)
                UpdateProgress = e.ProgressPercentage;
        }

        private void OnUpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            var d = Deployment;
            // Detaching first leaves no stale handlers, so the next Update can subscribe again
            // without duplicates.
            d.UpdateCompleted -= OnUpdateCompleted;
            d.UpdateProgressChanged -= OnUpdateProgressChanged;
            if (e.Error != null)
            {
                _updateError = e.Error;
                State = UpdateState.ErrorDuringUpdate;
            }
            else if (e.Cancelled) State = UpdateState.UpdateCanceled;
            else State = UpdateState.UpdateDone;
        }

        private void CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            var d = Deployment;
            d.CheckForUpdateCompleted -= CheckForUpdateCompleted;
            if (e.Error != null)
            {
                State = UpdateState.ErrorCheckingUpdates;
            }
            else if (e.Cancelled)
            {
                // A cancelled check has no state of its own and is reported the same way as a
                // failed check.
                State = UpdateState.ErrorCheckingUpdates;
            }
            else if (e.UpdateAvailable)
            {
                // AvailableVersion and UpdateIsRequired are written only when an update exists; in
                // the other outcomes they keep whatever an earlier check stored.
                _availableVersion = e.AvailableVersion;
                _updateIsRequired = e.IsUpdateRequired;
                State = UpdateState.UpdateAvailable;
            }
            else
            {
                State = UpdateState.NoUpdateAvailable;
            }
        }


    }
}
