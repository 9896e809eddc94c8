/*
 * Holds the bindable state of a cancellable progress display: a header, a percentage, the cancel
 * button content and flags for visibility and cancelling. Showing it has two phases.
 * ShowPreparingProgress reveals it in the preparing state, and the first reported percentage below
 * 100 switches it to the prepared state through ShowPrepared. Percentage changes pass through the
 * DoOnPropertyChanged override to OnProgressPercentageChanged, which can also mirror progress on
 * the main window's taskbar button when SetTaskbarInfo is on. The cancel command added in
 * InitCommands is enabled by AllowCancel and calls Cancel, which by default clears the model.
 */
namespace LorsaRa.UI.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Shell;
    using LorsaRa.Common;
    using LorsaRa.Common.Computations;
    using LorsaRa.Common.MVVM;
    using LorsaRa.Common.Collections;

    public class CancelProgresViewModel : SimpleViewModelBase<object>
    {
        #region fields

        int _progressPercentage;
        object _header;
        object _cancelContent;
        bool _isVisible;
        bool _allowCancel;
        bool _setTaskbarInfo;
        public static DataTemplate DefaultContentTemplate;
        bool _preparingProgress;

        #endregion fields

        #region constructors
        /// <summary>
        /// A new model starts in the preparing phase with cancelling allowed, and its cancel
        /// content is looked up from resources under the key "Cancel".
        /// </summary>
        public CancelProgresViewModel()
        {
            _preparingProgress = true;
            _allowCancel = true;
            _cancelContent = ResourceValue<string>.GetValue("Cancel");
        }
        #endregion constructors

        #region properties
        public object Header
        {
            get { return _header; }
            set { SetValue("Header", _header != value, value, ref _header); }
        }

        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set { SetValue("ProgressPercentage", _progressPercentage != value, value, ref _progressPercentage); }
        }

        public bool AllowCancel
        {
            get { return _allowCancel; }
            set { SetValue("AllowCancel", _allowCancel != value, value, ref _allowCancel); }
        }

        public object CancelContent
        {
            get { return _cancelContent; }
            set { SetValue("CancelContent", _cancelContent != value, value, ref _cancelContent); }
        }

        public bool PreparingProgress
        {
            get { return _preparingProgress; }
            set { SetValue("PreparingProgress", _preparingProgress != value, value, ref _preparingProgress); }
        }

        public bool SetTaskbarInfo
        {
            get { return _setTaskbarInfo; }
            // Only SetTaskbarProgress reads this flag; while it is false, progress never touches
            // the main window's taskbar button.
            set { SetValue("SetTaskbarInfo", _setTaskbarInfo != value, value, ref _setTaskbarInfo); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetValue("IsVisible", _isVisible != value, value, ref _isVisible); }
        }
        #endregion properties

        #region methods
        public virtual void Cancel() => Clear();
        #endregion

        #region show/hide methods
        public void ShowPreparingProgress()
        {
            PreparingProgress = true;
            IsVisible = true;
        }

        /// <summary>
        /// Acts only during the preparing phase. Once the model is prepared, further progress
        /// updates leave PreparingProgress and IsVisible alone until ShowPreparingProgress starts a
        /// new preparing phase.
        /// </summary>
        public void ShowPrepared()
        {
            if (!PreparingProgress)
                return;

            PreparingProgress = false;
            IsVisible = true;
        }
        #endregion show/hide methods

        #region command handling
        protected override void InitCommands()
        {
            // The cancel command can execute only while AllowCancel is true and runs Cancel, so
            // subclasses change what cancelling does by overriding Cancel.
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel, OnCanCancel);
        }

        #endregion command handling

        #region overriden methods
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case "ProgressPercentage":
                    OnProgressPercentageChanged((int)newValue, (int)oldValue);
                    break;
            }
        }
        #endregion

        protected virtual void OnProgressPercentageChanged(int newValue, int oldValue)
        {
            // Only percentages below 100 reveal the display and update the taskbar. For example,
            // 42 calls ShowPrepared and passes 0.42, while 100 does neither.
            if (newValue < 100)
            {
                ShowPrepared();
                SetTaskbarProgress(newValue / 100.0);
            }
        }

        #region private methods
        bool OnCanCancel()
        {
            return AllowCancel;
        }

        void OnCancel() => Cancel();

        void SetTaskbarProgress(double progress)
        {
            // Negative progress removes the taskbar progress. The first non-negative value creates
            // TaskbarItemInfo in the Normal state, and later values only change ProgressValue.
            // Nothing happens when there is no main window.
            if (!SetTaskbarInfo) return;

            Window wnd = Application.Current.MainWindow;
            if (wnd == null) return;
            if (progress >= 0)
                if (wnd.TaskbarItemInfo == null)
                    wnd.TaskbarItemInfo = new TaskbarItemInfo()
                    {
                        ProgressValue = progress,
                        ProgressState = TaskbarItemProgressState.Normal
                    };
                else
                    wnd.TaskbarItemInfo.ProgressValue = progress;
            else
                wnd.TaskbarItemInfo = null;
        }
        #endregion private methods
    }
}
