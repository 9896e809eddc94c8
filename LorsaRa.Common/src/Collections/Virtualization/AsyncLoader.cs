/*
 * Runs a load function on one scheduler and hands its result to an assign function on another,
 * unless the load is cancelled first. The cancellation source doubles as the completion flag. The
 * continuation disposes it and clears the field, so IsCompleted becomes true once the continuation
 * finishes. That happens after a cancelled or failed load too, because reading a failed task's
 * Result throws inside the try and the finally still runs.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace LorsaRa.Common.Collections.Virtualization
{
    public class AsyncLoader<IN, OUT> : IAsyncLoader
    {
        public AsyncLoader(Func<IN, OUT> loadFunction, Action<OUT> assignFunction,
            IN inputData, TaskScheduler loadingScheduler, TaskScheduler assignScheduler, bool waitToStart = false)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var loadTask = new Task<OUT>(data => loadFunction((IN)data), inputData, _cancellationTokenSource.Token);
            loadTask.ContinueWith(t => {
                try {
                    // Both checks are needed: cancellation before the load starts marks the task
                    // cancelled, while cancellation after the load has finished only sets the
                    // source.
                    if (!t.IsCanceled && !_cancellationTokenSource.IsCancellationRequested) {
                        assignFunction(t.Result);
                    }
                } finally {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }, assignScheduler);
            loadTask.Start(loadingScheduler);
            while(waitToStart && loadTask.Status < TaskStatus.Running);
        }

        public bool IsCompleted {
            get { return _cancellationTokenSource == null; }
        }

        public void Cancel() {
            // Does nothing once the loader has completed and the source is gone.
            if (_cancellationTokenSource != null) {
                _cancellationTokenSource.Cancel();
            }
        }

        private CancellationTokenSource _cancellationTokenSource;
    }
}
