/*
 * Immutable event data that says whether a computation ended as canceled and carries the result
 * object it produced, if there was one.
 */
using System;

namespace LorsaRa.Common.Computations
{

    public class ComputationCompletedEventArgs : EventArgs
    {
        public ComputationCompletedEventArgs(bool canceled, object result)
        {
            _canceled = canceled;
            _result = result;
        }

        public bool Canceled
        {
            get
            {
                return _canceled;
            }
        }

        public object Result
        {
            get
            {
                return _result;
            }
        }

        private bool _canceled;
        private object _result;
    }

}
