using System;
using System.ComponentModel;

namespace LorsaRa.Common.Events
{
    /// <summary>
    /// Represents an specialized reactor that is capable of reacting to property changes of an specific type.
    /// </summary>
    /// <typeparam name="T">The type of the object whose property changes will be handled.</typeparam>
    public interface IChangeReactor<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Processes a property change.
        /// </summary>
        /// <param name="sender">The sender object whose property changed.</param>
        /// <param name="e">Arguments of the property change.</param>
        /// <returns>'True' if this reactor has successfully processed the property change.</returns>
        bool ProcessChange(T sender, EventArgs e);
    }
}
