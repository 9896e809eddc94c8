/*
 * Dialog view model that runs a task, shows a busy state and an optional Cancel command, then
 * calls NavigateBack with a nullable result: true on success, null on cancellation and false on
 * any other failure. The task constructors start the work at once through the async void
 * StartThenNavigateBack, so the view model is already busy when construction returns. A
 * cancellation source passed in is held only while Start runs. OnCanCancel and Cancel read that
 * source, and Start clears it in finally.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using System;
using System.Threading.Tasks;

namespace LorsaRa.Common
{
    public class RunningBackgroundTaskViewModel<T> : WindowViewModelBase<object>, IRunningBackgroundTaskViewModel
    {
        private bool _isBusy;
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        private bool _canCancel;
        private object _content;

        public RunningBackgroundTaskViewModel()
        {
            // This registration sits in the parameterless constructor so that both task
            // constructors, which chain through this(), also receive it.
            this.RefreshCommandsOnPropertyChange(nameof(IsBusy));
        }

        public RunningBackgroundTaskViewModel(System.Threading.Tasks.Task<T> task,
                                              Func<T, bool?> taskResultPredicate,
                                              System.Threading.CancellationTokenSource cancellationTokenSource)
            : this()
        {
            StartThenNavigateBack(task, taskResultPredicate, cancellationTokenSource);
        }

        public RunningBackgroundTaskViewModel(System.Threading.Tasks.Task task,
                                              System.Threading.CancellationTokenSource cancellationTokenSource)
            : this()
        {
            StartThenNavigateBack(task, cancellationTokenSource);
        }

        public bool CanCancel
        {
            get { return _canCancel; }
            private set { SetValue(nameof(CanCancel), _canCancel != value, value, ref _canCancel); }
        }

        public object Content
        {
            get { return _content; }
            set { SetValue(nameof(Content), _content != value, value, ref _content); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { SetValue(nameof(IsBusy), _isBusy != value, value, ref _isBusy); }
        }

        public async System.Threading.Tasks.Task<bool?> Start(System.Threading.Tasks.Task task,
                                                               System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            // OnCanCancel and Cancel use this stored source; when no source is passed, CanCancel
            // stays false and the Cancel command cannot run.
            _cancellationTokenSource = cancellationTokenSource;
            CanCancel = _cancellationTokenSource is not null;
            IsBusy = true;
            try
            {
                // Only a task that has not been started is started here. A task that is already
                // running or finished is just awaited, since calling Start on it again would
                // throw.
                if (task.Status is TaskStatus.Created)
                {
                    task.Start();
                }

                await task;
                // This check runs after the await so that a task which ignores the token and
                // finishes after Cancel still reports null instead of true.
                cancellationTokenSource?.Token.ThrowIfCancellationRequested();

                return true;
            }
            catch (System.OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                // Faults are logged and reported as false rather than rethrown, so callers of
                // Start need no handler of their own.
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
            finally
            {
                // Clearing the source makes OnCanCancel return false, so Cancel cannot act on a
                // run that has finished.
                _cancellationTokenSource = null;
                CanCancel = false;
                IsBusy = false;
            }
        }

        public async void StartThenNavigateBack(System.Threading.Tasks.Task task,
                                                System.Threading.CancellationTokenSource cancellationTokenSource = null)
        {
            NavigateBack(await Start(task, cancellationTokenSource));
        }

        public async void StartThenNavigateBack(System.Threading.Tasks.Task<T> task,
                                                Func<T, bool?> taskResultPredicate,
                                                System.Threading.CancellationTokenSource cancellationTokenSource = null)
        {
            // Start never throws; a faulted or cancelled task keeps the outcome reported by Start.
            bool? dialogResult = await Start(task, cancellationTokenSource);
            // Example: the task returns a value, but Cancel is pressed just afterwards, so Start
            // gives null. The status is still RanToCompletion, so NavigateBack receives the
            // predicate's result instead.
            if (taskResultPredicate is not null && task.Status is TaskStatus.RanToCompletion)
            {
                // The predicate replaces the outcome of Start only when the task produced a result.
                dialogResult = taskResultPredicate(task.Result);
            }

            NavigateBack(dialogResult);
        }

        protected override void InitCommands()
        {
            Commands.Add(Cancel, OnCanCancel, nameof(Cancel), ResourceValue<string>.GetValue(nameof(Cancel)), null);
        }

        /// <summary>
        /// This is true only while Start holds a source whose cancellation has not yet been
        /// requested, so Cancel can act at most once per run.
        /// </summary>
        private bool OnCanCancel()
        {
            return _cancellationTokenSource is not null && !_cancellationTokenSource.IsCancellationRequested;
        }

        private void Cancel()
        {
            if (!OnCanCancel())
                return;
            _cancellationTokenSource.Cancel();
            // Raised straight after cancelling because OnCanCancel now returns false, so the
            // Cancel command can disable itself before Start finishes.
            Commands.FireCanExecuteChanged();
        }
    }
}
