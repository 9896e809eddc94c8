using System;
using LorsaRa.Common.Compatibility;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
	/// <summary>
	/// Base classes for all reactors intended to watch connections.
	/// </summary>
	public abstract class ConnectionReactor : Compatibilizer<IConnectionPort>, IConnectionReactor
	{
		#region ISerializable implementation
		/// <summary>
		/// Writes this object to the serialized XML.
		/// </summary>
		/// <param name="data"></param>
		public abstract void Serialize(ISerializationData data);
		#endregion

		#region ISpecificConnectionReactor implementation
		/// <summary>
		/// Executes when a change in a connection is observed.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <param name="e">The notification event arguments.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		public virtual bool ProcessChange(IConnection connection, EventArgs e)
		{
			// IsConnected changes are routed first, before the sender is examined, so they never
			// reach the port, reactor or other handlers.
			if (e.SinglePropertyName() == nameof(connection.IsConnected))
			{
				return ProcessIsConnectedChange(connection);
			}

			// Every branch below sets result, so this initial value is never returned as it
			// stands.
			var result = true;

			// The sub-sender is the nested object whose change bubbled up to the connection; it is
			// compared by reference with the ports and the reactor.
			var sender = e.SubSender();
			if (connection.Input == sender)
			{
				result = ProcessPortChange(connection, true, e);
			}
			else if (connection.Output == sender)
			{
				result = ProcessPortChange(connection, false, e);
			}
			else if (connection.Reactor == sender)
			{
				result = ProcessReactorChange(connection, e);
			}
			else
			{
				result = ProcessOtherChange(connection, e);
			}
			return result;
		}

		/// <summary>
		/// Executes when a change to the IsConnected property of a connection is observed.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		protected virtual bool ProcessIsConnectedChange(IConnection connection)
		{
			// All handlers default to true, so a derived reactor that overrides nothing consumes
			// every change.
			return true;
		}

		/// <summary>
		/// Executes when a change in a port of the connection is observed.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <param name="input">true if the change has been observed in the input of the connection</param>
		/// <param name="e">The notification event arguments.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		protected virtual bool ProcessPortChange(IConnection connection, bool input, EventArgs e)
		{
			return true;
		}

		/// <summary>
		/// Executes when a change in the reactor of the connection is observed.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <param name="e">The notification event arguments.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		protected virtual bool ProcessReactorChange(IConnection connection, EventArgs e)
		{
			return true;
		}

		/// <summary>
		/// Executes when a change in the connection what not triggered by any connection sub object.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <param name="e">The notification event arguments.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		protected virtual bool ProcessOtherChange(IConnection connection, EventArgs e)
		{
			return true;
		}
		#endregion
	}
}
