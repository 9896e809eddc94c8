/*
 * Runs one function as a task on a compute scheduler and raises its completion and progress events
 * through a separate report scheduler. ComputeAsync creates and starts the task. A continuation on
 * the report scheduler then clears the busy state, raises ComputationCompleted and passes any task
 * exception to the application's issue reporter. The run function calls ReportProgress to queue
 * progress events onto the report scheduler, and ReportProgress returns false once CancelAsync has
 * been called. Only one run can be active at a time, and RunFunction cannot be changed while a run
 * is active.
 */
using LorsaRa.Common;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Common.Computations
{

    public class Computation : IComputation
    {
        public Computation(TaskScheduler computeScheduler, TaskScheduler reportScheduler, Func<object, ComputationResult> runFunction = null)
        {
            ValidationHelper.ValidateNonNullArgument(computeScheduler, nameof(computeScheduler));
            ValidationHelper.ValidateNonNullArgument(reportScheduler, nameof(reportScheduler));

            _computeScheduler = computeScheduler;
            _reportScheduler = reportScheduler;
            _runFunction = runFunction;

            // The creating thread's cultures are captured here and applied again inside the task,
            // so formatting in the background matches the thread that created the computation.
            _backgroundThreadCulture = Thread.CurrentThread.CurrentCulture;
            _backgroundThreadUICulture = Thread.CurrentThread.CurrentUICulture;

            _state = new ComputationState();
        }

        public event Action<object, ComputationCompletedEventArgs> ComputationCompleted;
        public event Action<object, ComputationProgressEventArgs> ComputationProgressChanged;

        public Func<object, ComputationResult> RunFunction
        {
            set
            {
                // Replacing the function while a run is active is rejected.
                if (_computeTask != null)
                {
                    throw new InvalidOperationException();
                }
                _runFunction = value;
            }
            get
            {
                return _runFunction;
            }
        }

        public bool CancelationPending
        {
            get
            {
                return _canceled;
            }
        }

        public bool IsBusy
        {
            get
            {
                // Busy runs from ComputeAsync until the continuation resets the task field.
                return _computeTask != null; 
            }
        }

        public ComputationState State
        {
            get { return _state; }
        }

        public Task<ComputationResult> ComputeAsync(object argument)
        {
            if (_computeTask != null)
            {
                throw new InvalidOperationException("Computation is already running.");
            }

            // The flag is reset for each run, so a CancelAsync from an earlier run does not stop
            // this one.
            _canceled = false;
            _computeTask = new Task<ComputationResult>((object p) =>
            {
                Thread.CurrentThread.CurrentCulture = _backgroundThreadCulture;
                Thread.CurrentThread.CurrentUICulture = _backgroundThreadUICulture;
                return _runFunction(p);
            }, argument);

            _computeTask.ContinueWith((action) =>
            {
                // The task is released and reset before the completion handlers run, so IsBusy is
                // false in them and a handler can start the next computation.
                _computeTask.Dispose();
                _computeTask = null;
                if (ComputationCompleted != null)
                {
                    // A run function that returns Result false is reported as canceled. Returning
                    // true reports a normal completion along with its Data.
                    if (action.Status == TaskStatus.RanToCompletion)
                    {
                        ComputationResult result = action.Result;
                        ComputationCompleted(this, new ComputationCompletedEventArgs(!result.Result, result.Data));
                    } 
                    else
                    {
                        // A faulted or canceled task is reported as canceled with no result.
                        ComputationCompleted(this, new ComputationCompletedEventArgs(true, null));
                    }
                }
                if (action.Exception != null)
                {
                    AppInitialization.Instance.IssueReporter.AddToLogAndSendReportAsync(action.Exception);
                }
            }, _reportScheduler);
            // The returned task is the compute task itself, not the continuation, so awaiting it
            // does not wait for the completion handlers.
            _computeTask.Start(_computeScheduler);
            return _computeTask;
        }

        void IComputation.ComputeAsync(object argument)
        {
            ComputeAsync(argument);
        }

        public void CancelAsync()
        {
            _canceled = true;
            // The state is null after Dispose.
            if (_state != null)
            {
                _state.Cancel();
            }
        }

        public bool ReportProgress(double progress, object userState)
        {
            // Progress must be between 0 and 100 inclusive.
            ValidationHelper.ValidateArgument(progress, 0, ComparisonOperators.GreaterThanOrEqual, nameof(progress));
            ValidationHelper.ValidateArgument(progress, 100, ComparisonOperators.LessThanOrEqual, nameof(progress));

            if (_canceled)
            {
                return false;
            }

            Task reportTask = new Task((object param) =>
            {
                // Reports that reach the report scheduler after the run has finished are dropped,
                // because the task field is null by then.
                if (_computeTask == null)
                {
                    return;
                }
                var tuple = param as Tuple<double, object> ;
                if (ComputationProgressChanged != null)
                {
                    // Convert.ToInt32 rounds half to even, so 42.5 becomes 42 and 43.5 becomes 44.
                    ComputationProgressChanged(this, new ComputationProgressEventArgs(Convert.ToInt32(tuple.Item1), tuple.Item2));
                }
            }, new Tuple<double,object> (progress, userState));

            reportTask.Start(_reportScheduler);
            return true;
        }

        /// <summary>
        /// Disposing clears the function, the handlers and the state, but does not stop a task that
        /// is already running.
        /// </summary>
        public virtual void Dispose()
        {
            _runFunction = null;
            ComputationCompleted = null;
            ComputationProgressChanged = null;
            _state = null;
        }

        private ComputationState _state;
        private CultureInfo _backgroundThreadCulture;
        private CultureInfo _backgroundThreadUICulture;
        private Func<object, ComputationResult> _runFunction;
        private Task<ComputationResult> _computeTask;
        private bool _canceled;
        private TaskScheduler _computeScheduler;
        private TaskScheduler _reportScheduler;
    }

}
