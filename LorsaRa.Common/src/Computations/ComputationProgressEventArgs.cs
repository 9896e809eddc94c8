/*
 * Immutable progress event data that carries a whole-number percentage and a caller-supplied state
 * object.
 */
using System;

namespace LorsaRa.Common.Computations
{

    public class ComputationProgressEventArgs : EventArgs
    {
        public ComputationProgressEventArgs(int percentage, object state)
        {
            // A percentage outside 0 to 100 is rejected at construction, so every instance holds a
            // value in that range.
            ValidationHelper.ValidateArgument(percentage, 0, ComparisonOperators.GreaterThanOrEqual, nameof(percentage));
            ValidationHelper.ValidateArgument(percentage, 100, ComparisonOperators.LessThanOrEqual, nameof(percentage));

            _percentage = percentage;
            _state = state;
        }

        public int Percentage
        {
            get
            {
                return _percentage;
            }
        }

        public object State
        {
            get
            {
                return _state;
            }
        }

        private int _percentage;
        private object _state;
    }

}
