/*
 * Runs a fixed list of computations one after another and presents them as a single computation.
 * Only the current computation is subscribed to. When it completes normally the next one is
 * started, and when the last one completes, or any is canceled, the combined ComputationCompleted
 * event is raised. Progress events are passed on unchanged, while ComputationProgress records the
 * 1-based position of the computation that reported.
 */
using System;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Computations
{

    public class MultiComputation : NotifyPropertyChangeSimple, IComputation
    {
        public MultiComputation(IComputation[] computations)
        {
            // A null or empty list is rejected, because ComputeAsync starts from the first
            // element.
            ValidationHelper.ValidateNonNullOrEmptyArgument(computations, nameof(computations));
            _computations = computations;
        }

        public event Action<object, ComputationCompletedEventArgs> ComputationCompleted;
        public event Action<object, ComputationProgressEventArgs> ComputationProgressChanged;

        public bool CancelationPending
        {
            get
            {
                return _cancelationPending; 
            }
        }

        public int ComputationProgress
        {
            set
            {
                // A change notification is raised only when the number actually changes.
                this.SetValue(nameof(ComputationProgress), _computationProgress != value, value, ref _computationProgress);
            }
            get
            {
                return _computationProgress;
            }
        }

        public int ComputationsCount
        {
            get
            {
                return _computations.Length;
            }
        }

        public IComputation[] Computations
        {
            get
            {
                return _computations;
            }
        }

        public void CancelAsync()
        {
            // The flag is checked again when the current computation completes, so the chain stops
            // even if that computation reports a normal finish.
            _cancelationPending = true;
            if (_current != null)
            {
                _current.CancelAsync();
            }
        }

        public void ComputeAsync(object argument)
        {
            // The argument is not passed on; each child computation is started with null.
            MoveCurrentComputation(null, _computations.First());
        }

        public void Dispose()
        {
            foreach (var item in _computations)
            {
                // Only children that implement IDisposable are disposed.
                if (item is IDisposable)
                {
                    (item as IDisposable).Dispose();
                }
            }
        }


        /// <summary>
        /// Handler for the currently executing computation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComputationProgressChanged(object sender, ComputationProgressEventArgs e)
        {
            IComputation computation = sender as IComputation;
            // For example, a report from the second of three computations sets ComputationProgress
            // to 2. A sender that is not in the list gives 0.
            ComputationProgress = Array.IndexOf(_computations, computation) + 1;
            // The child's percentage is forwarded as it is, not scaled to overall progress.
            OnProgressChanged(e.Percentage, e.State);
        }

        /// <summary>
        /// Handler for the currently executing computation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComputationCompleted(object sender, ComputationCompletedEventArgs e)
        {
            IComputation computation = sender as IComputation;
            if (e.Canceled || _cancelationPending)
            {
                // The child is unsubscribed before the combined completion is raised, so later
                // events from it are ignored.
                MoveCurrentComputation(computation, null);
                OnCompleted(true, e.Result);
            }
            else
            {
                IComputation next = null;
                int index = Array.IndexOf(_computations, computation);
                // With 3 computations, indexes 0 and 1 move on to the next one, and index 2 ends
                // the chain.
                if (index < (_computations.Length - 1))
                {
                    next = _computations[index + 1];
                    MoveCurrentComputation(computation, next);
                }
                else
                {
                    MoveCurrentComputation(computation, null);
                    // Only the last computation's result becomes the combined result.
                    OnCompleted(false, e.Result);
                }
            }
        }

        private void MoveCurrentComputation(IComputation previous, IComputation next)
        {
            if (previous != null)
            {
                // The previous computation is detached before the next is attached, so only the
                // current computation's events are handled.
                previous.ComputationCompleted -= OnComputationCompleted;
                previous.ComputationProgressChanged -= OnComputationProgressChanged;
            }
            if (next != null)
            {
                _current = next;
                next.ComputationCompleted += OnComputationCompleted;
                next.ComputationProgressChanged += OnComputationProgressChanged;
                // The current computation is set and handlers are attached before the start, so a
                // computation that completes immediately is still handled.
                next.ComputeAsync(null);
            }
            else
            {
                _current = null;
            }
        }

        private void OnCompleted(bool canceled, object result)
        {
            if (ComputationCompleted != null)
            {
                ComputationCompleted(this, new ComputationCompletedEventArgs(canceled, result));
            }
        }

        private void OnProgressChanged(int percentage, object state)
        {
            if (ComputationProgressChanged != null)
            {
                ComputationProgressChanged(this, new ComputationProgressEventArgs(percentage, state));
            }
        }

        private int _computationProgress;
        private bool _cancelationPending;
        private IComputation _current;
        private IComputation[] _computations;
    }

}
