using System;

namespace LorsaRa.Common.Events
{
    /// <summary>
    /// Suppression mechanism for notifications on a complex object.
    /// </summary>
    public interface ISuppressChangeNotifications
    {
        /// <summary>
        /// If this object is suppressing notifications.
        /// </summary>
        bool SuppressingChangeNotifications { get; }

        /// <summary>
        /// Starts suppressing changes. Useful for multi-step changes to be treated as one.
        /// </summary>
        /// <param name="suppressHelper">Helper object to manage initial suppressions, resets, recursive suppression, etc.</param>
        /// <returns>Disposable object to stop the suppression.</returns>
        IDisposable SuppressChangeNotifications(SuppressHelper suppressHelper = null);
    }
}
