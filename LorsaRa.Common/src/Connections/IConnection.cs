using System.ComponentModel;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Connections
{
    /// <summary>
    /// Abstracts a connection between two objects. It could be a connector for a node, composition relationship, etc.
    /// </summary>
    public interface IConnection : IOwner<object>, IHaveDynamicProperties, INotifyPropertyChanged,
    IDependency<IConnection>, IDependents<IConnection>, IDependsOn<IConnection>
    {
        /// <summary>
        /// Gets the input port.
        /// </summary>
        IConnectionPort Input { get; }

        /// <summary>
        /// gets the output port.
        /// </summary>
        IConnectionPort Output { get; }

        /// <summary>
        /// Gets if this port is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the IConnectionReactor instance associated with this connection.
        /// </summary>
        IConnectionReactor Reactor { get; }

        /// <summary>
        /// Connects the input and output.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects the input and output.
        /// </summary>
        void Disconnect();
    }
}
