namespace LorsaRa.Common.Collections.Virtualization
{
    /// <summary>
    /// Internal interface for AsyncLoaders with both Generic and non-Generic 
    /// versions of Task.
    /// </summary>
    public interface IAsyncLoader
    {
        /// <summary>
        /// Indicates if the asynchronous task is completed.
        /// </summary>
        bool IsCompleted { get; }

        /// <summary>
        /// Attepts to cancel the operation.
        /// </summary>
        void Cancel();
    }
}
