/*
 * Extends the progress view model to follow an IComputation. Assigning Computation moves the
 * progress and completion handlers from the previous computation to the new one. Progress events
 * feed ProgressPercentage and State; completion sets Computation to null, navigates back and
 * clears the model. Events raised on background threads are handed to the application dispatcher.
 * Cancel asks an attached computation to cancel asynchronously instead of clearing at once.
 */
namespace LorsaRa.UI.WPF
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using LorsaRa.Common;
    using LorsaRa.Common.Computations;

    public class ComputationProgressViewModel : CancelProgresViewModel
    {
        #region fields

        IComputation _computation;
        object _state;
        #endregion fields

        #region constructor
        public ComputationProgressViewModel() { }
        #endregion constructor

        #region properties
        public IComputation Computation
        {
            get { return _computation; }
            set { SetValue("Computation", _computation != value, value, ref _computation); }
        }

        public object State
        {
            get { return _state; }
            // Only progress events set State; the private setter keeps it read-only outside this
            // class.
            private set { SetValue("State", _state != value, value, ref _state); }
        }
        #endregion properties

        #region internal methods
        /// <summary>
        /// With a computation attached, cancelling only requests an asynchronous cancel and leaves
        /// the model as it is, so clearing waits for the completion handling. Without one, it falls
        /// back to the base Cancel, which clears.
        /// </summary>
        public override void Cancel()
        {
            if (Computation != null)
                Computation.CancelAsync();
            else
                base.Cancel();
        }

        public override void Clear()
        {
            // After the base state is cleared, setting Computation to null also detaches the
            // handlers through the Computation case in DoOnPropertyChanged.
            base.Clear();
            Computation = null;
        }

        /// <summary>
        /// allows to run additional code when Computation changes or in overridden classes can run custom code too
        /// </summary>
        protected virtual void OnComputationChanged(IComputation oldValue, IComputation newValue) { }

        protected virtual void OnComputationCompleted(object sender, EventArgs e)
        {
            // Events raised on a background thread are posted to the application dispatcher and
            // run through OnCompleted; on other threads the same three steps run at once in the
            // same order.
            if (Thread.CurrentThread.IsBackground)
                Application.Current.Dispatcher.BeginInvoke((Action)OnCompleted);
            else
            {
                Computation = null;
                NavigateBack();
                Clear();
            }
        }
        #endregion internal methods

        #region overriden methods
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "Computation")
            {
                // Handlers are removed from the old computation before they are added to the new
                // one, so a replaced computation no longer updates this model.
                IComputation computation = oldValue as IComputation;
                if (computation != null)
                {
                    computation.ComputationCompleted -= OnComputationCompleted;
                    computation.ComputationProgressChanged -= OnComputationProgressChanged;
                }

                computation = newValue as IComputation;
                if (computation != null)
                {
                    computation.ComputationCompleted += OnComputationCompleted;
                    computation.ComputationProgressChanged += OnComputationProgressChanged;
                }

                OnComputationChanged(oldValue as IComputation, newValue as IComputation);
            }

        }
        #endregion overriden methods

        #region private methods/events
        void OnComputationProgressChanged(object sender, ComputationProgressEventArgs e)
        {
            if (Thread.CurrentThread.IsBackground)
                Application.Current.Dispatcher.BeginInvoke((Action<object>)delegate (object param)
                {
                    // By the time the posted update runs, the computation may have completed and
                    // been cleared; such late progress is dropped rather than applied to a cleared
                    // model.
                    if (Computation == null)
                        return;

                    ComputationProgressEventArgs args = param as ComputationProgressEventArgs;

                    ProgressPercentage = args.Percentage;
                    State = args.State;
                }, e);
            else
            {
                ProgressPercentage = e.Percentage;
                State = e.State;
            }
        }

        void OnCompleted()
        {
            Computation = null;
            NavigateBack();
            Clear();
        }
        #endregion private methods/events
    }
}
