using System;
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Connections
{
    /// <summary>
    /// Represents for example an input or output object that will be used along with a IConnection.
    /// </summary>
    public interface IConnectionPort : IOwner<object>, IIdWritable<Guid>, IId<Guid>, IName, IHaveDynamicProperties, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets if this port is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the IConnection objects associated with this port.
        /// </summary>
        IEnumerable<IConnection> Connections { get; }

        /// <summary>
        /// Gets the input IConnection objects associated with this port.
        /// </summary>
        IEnumerable<IConnection> InputConnections { get; }

        /// <summary>
        /// Gets the output IConnection objects associated with this port.
        /// </summary>
        IEnumerable<IConnection> OutputConnections { get; }

        /// <summary>
        /// Gets the maximum input connections that this port admits.
        /// </summary>
        int MaxInputConnectionCount { get; }

        /// <summary>
        /// Gets the maximum output connections that this port admits.
        /// </summary>
        int MaxOutputConnectionCount { get; }

        /// <summary>
        /// Adds a connection to this port.
        /// </summary>
        void Add(IConnection connection);

        /// <summary>
        /// Removes a connection from this port.
        /// </summary>
        void Remove(IConnection connection);
    }
}
