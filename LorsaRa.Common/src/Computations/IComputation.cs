using System;

namespace LorsaRa.Common.Computations
{
    /// <summary>
    /// Represents a computation that can be executed asynchronously.
    /// </summary>
    public interface IComputation
    {
        /// <summary>
        /// Raised when the computation has been completed, either successfully or not.
        /// </summary>
        event Action<object, ComputationCompletedEventArgs> ComputationCompleted;

        /// <summary>
        /// Raised when the progress of the computation has changed.
        /// </summary>
        event Action<object, ComputationProgressEventArgs> ComputationProgressChanged;

        /// <summary>
        /// Gets if a cancelation has been requested for the computation to finish execution.
        /// </summary>
        bool CancelationPending { get; }

        /// <summary>
        /// Performs a computation asynchronously.
        /// </summary>
        /// <param name="argument">The starting parameter for the calculations.</param>
        void ComputeAsync(object argument);

        /// <summary>
        /// Cancels the computations in execution.
        /// </summary>
        void CancelAsync();
    }
}
