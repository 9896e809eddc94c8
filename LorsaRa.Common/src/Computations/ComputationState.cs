/*
 * A shared progress and cancelation record. Workers count finished steps against a total, and
 * Progress turns that count into a percentage.
 */
using System;
using System.Threading;

namespace LorsaRa.Common.Computations
{

    public class ComputationState
    {
        public double Progress
        {
            get
            {
                // Avoids dividing by zero before a total has been set.
                if (_stepsTotal == 0)
                {
                    return 0;
                }
                // For example, 3 of 12 steps gives 25.0. The double factor keeps the fraction from
                // being truncated by integer division.
                return 100d * _stepsDone / _stepsTotal;
            }
        }

        public string StateMessage
        {
            get;
            set;
        }

        public int StepsTotal
        {
            set
            {
                // Setting a new total restarts the count of finished steps.
                _stepsTotal = value;
                _stepsDone = 0;
            }
            get { return _stepsTotal; }
        }

        public bool CancelationPending
        {
            get { return _cancelationPending; }
        }

        public Exception Exception
        {
            get;
            private set;
        }

        public void Cancel(Exception exception = null)
        {
            _cancelationPending = true;
            Exception = exception;
        }

        public void IncrementProgress()
        {
            // The increment is atomic, so several threads can count steps at the same time.
            Interlocked.Increment(ref _stepsDone);
        }

        #region Private

        private int _stepsTotal;
        private int _stepsDone;
        private bool _cancelationPending;

        #endregion
    }

}
