using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Collections;
using LorsaRa.Common.Compatibility;
using LorsaRa.Common.Events;
using LorsaRa.Common.Properties;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
	/// <summary>
	/// A connection port models a point that can connect to other connection points.
	/// </summary>
	public class ConnectionPort : DynamicProperties, IConnectionPort
	{
		#region properties
		/// <summary>
		/// The <see cref="IProperty"/> defining the port name.
		/// </summary>
		public static readonly IProperty NameProperty;
		#endregion

		#region static methods
		/// <summary>
		/// Runs once before first use, so NameProperty is set before any instance exists and the
		/// metadata flags are set before any property access.
		/// </summary>
		static ConnectionPort()
		{
			var namePi = PropertyDefinitions.Helper.PropertyOf<ConnectionPort>("Name", true, false, null);
			IProperty namePr = namePi;
			NameProperty = namePi;

			// All three read-only flags are cleared so the port name stays editable through the
			// generic property metadata.
			Metadata.IsReadOnlyValueAccess[namePr.Metadata] = false;
			Metadata.IsReadOnlyValue[namePr.Metadata] = false;
			Metadata.IsReadOnly[namePr.Metadata] = false;
		}
		#endregion

		#region fields
		private object _owner;
		private Guid _id;
		private IMultiCulture<string> _name;
		private IList<IConnection> _inputConnections;
		private IList<IConnection> _outputConnections;
		private int _maxInputConnectionCount;
		private int _maxOutputConnectionCount;
		#endregion

		#region constructors
		/// <summary>
		/// Constructs a new <see cref="ConnectionPort"/> setting the owner <paramref name="owner"/> as its owner.
		/// </summary>
		public ConnectionPort(object owner, Guid id, IMultiCulture<string> name, int maxInputConnectionCount = 1,
			int maxOutputConnectionCount = 1)
		{
			// Limits of zero are allowed and give a port that rejects nothing itself but reports
			// no free slots; negative limits throw.
			ValidationHelper.ValidateArgument(maxInputConnectionCount, 0, ComparisonOperators.GreaterOrEqual,
				nameof(maxInputConnectionCount));
			ValidationHelper.ValidateArgument(maxOutputConnectionCount, 0, ComparisonOperators.GreaterOrEqual,
				nameof(maxOutputConnectionCount));
			ValidationHelper.ValidateNonNullArgument(owner, "Owner");
			_owner = owner;
			_id = id;
			_name = name;
			// Changes inside the multi-culture name are forwarded as changes of "Name"; a clone
			// must register again because the registration belongs to this instance.
			RegisterSubChange(true, _name, "Name");
			_inputConnections = new List<IConnection>();
			_outputConnections = new List<IConnection>();
			_maxInputConnectionCount = maxInputConnectionCount;
			_maxOutputConnectionCount = maxOutputConnectionCount;
		}
		#endregion

		#region IConnectionPort implementation
		/// <summary>
		/// The owner of this port.
		/// </summary>
		public object Owner
		{
			get { return _owner; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, "Owner");
				SetValue(nameof(Owner), value, ref _owner, false);
			}
		}

		/// <summary>
		/// The container id of an item.
		/// </summary>
		public Guid Id
		{
			get { return _id; }
			set
			{
				if (_id == value)
				{
					return;
				}
				SetValue(nameof(Id), value, ref _id, false);
			}
		}

		/// <summary>
		/// Gets the port name if one is set.
		/// </summary>
		public IMultiCulture<string> Name
		{
			get { return _name; }
			// Raises a change only when a different name instance is assigned; edits within the
			// same instance arrive through the sub-change registration.
			set { SetValue(nameof(Name), value != _name, value, ref _name, true); }
		}

		/// <summary>
		/// Throws if no name was given, since the constructor does not reject a null name.
		/// </summary>
		string IName.Name => _name.CurrentOrDefault();

		/// <summary>
		/// Gets true if this port is connected.
		/// </summary>
		public bool IsConnected
		{
			get { return (_inputConnections.Count > 0) || (_outputConnections.Count > 0); }
		}

		/// <summary>
		/// Gets the connections connected to this port.
		/// </summary>
		public IEnumerable<IConnection> Connections => _inputConnections.Concat(_outputConnections);

		/// <summary>
		/// Gets connections where this port is an input.
		/// </summary>
		public IEnumerable<IConnection> InputConnections => _inputConnections;

		/// <summary>
		/// Gets connections where this port is an output.
		/// </summary>
		public IEnumerable<IConnection> OutputConnections => _outputConnections;

		/// <summary>
		/// Gets the maximum number of input connections.
		/// </summary>
		public int MaxInputConnectionCount
		{
			get { return _maxInputConnectionCount; }
		}

		/// <summary>
		/// Gets the maximum number of output connections.
		/// </summary>
		public int MaxOutputConnectionCount
		{
			get { return _maxOutputConnectionCount; }
		}

		/// <summary>
		/// Gets the number of free input connections.
		/// </summary>
		public int FreeInputConnections
		{
			// The count limit is not enforced in Add, so this can go negative, e.g. a max of 1
			// with 2 inputs gives -1.
			get { return MaxInputConnectionCount - _inputConnections.Count; }
		}

		/// <summary>
		/// Gets the the number of free output connections.
		/// </summary>
		public int FreeOutputConnections
		{
			get { return MaxOutputConnectionCount - _outputConnections.Count; }
		}

		/// <summary>
		/// Determines if this port equals another port.
		/// </summary>
		/// <param name="other">The other port.</param>
		/// <returns>True if equal.</returns>
		public bool Equals(IId<Guid> other)
		{
			if (other != null)
			{
				return other.Id.Equals(Id);
			}
			return false;
		}

		/// <summary>
		/// Adds a connection to this port.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public virtual void Add(IConnection connection)
		{
			ValidateAdd(connection);
			// Captured before the list changes: true means the port had no connections, so this
			// add moves IsConnected from false to true.
			var isConnected = !IsConnected;
			// A connection whose input and output are both this port lands only in the input list.
			if (connection.Input == this)
			{
				_inputConnections.Add(connection);
			}
			else
			{
				_outputConnections.Add(connection);
			}
			if (isConnected)
			{
				OnPropertyChanged(nameof(IsConnected), false, true);
			}
		}

		/// <summary>
		/// Removes a connection from this port if the connection is in this port.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public virtual void Remove(IConnection connection)
		{
			ValidateRemove(connection);
			// Captured before removal: exactly one connection left means this removal moves
			// IsConnected from true to false.
			var isConnected = _inputConnections.Count + _outputConnections.Count == 1;
			if (connection.Input == this)
			{
				_inputConnections.Remove(connection);
			}
			else
			{
				_outputConnections.Remove(connection);
			}
			if (isConnected)
			{
				OnPropertyChanged(nameof(IsConnected), true, false);
			}
		}
		#endregion

		#region public methods
		public override string ToString() => Name.CurrentOrDefault();

		/// <summary>
		/// Writes this object to the serialized XML.
		/// </summary>
		/// <param name="data"></param>
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			// The array order below is independent of the activator, which reads only the scalar
			// values; the connection lists are not restored by it.
			data.AddReferenceType(_owner, nameof(Owner));
			data.AddValueType(_id, nameof(Id));
			data.AddReferenceType(_name, nameof(Name));
			data.AddValueType(_maxInputConnectionCount, nameof(MaxInputConnectionCount));
			data.AddValueType(_maxOutputConnectionCount, nameof(MaxOutputConnectionCount));
			data.AddArray(_inputConnections, nameof(InputConnections), true);
			data.AddArray(_outputConnections, nameof(OutputConnections), true);
			// Written a second time under the same key as earlier in this method.
			data.AddValueType(_maxOutputConnectionCount, nameof(MaxOutputConnectionCount));
		}

		/// <summary>
		/// Activator for making new deserialized instances of <see cref="ConnectionPort"/>.
		/// </summary>
		public class Activator : DynamicProperties.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				// The connection lists are left empty here; a port is reconnected by adding
				// connections again after restore.
				var owner = data.GetPropertyValue(nameof(Owner));
				var id = (Guid)data.GetPropertyValue(nameof(Id));
				var name = (IMultiCulture<string>)data.GetPropertyValue(nameof(Name));
				var maxInputConnectionCount = (int)data.GetPropertyValue(nameof(MaxInputConnectionCount));
				var maxOutputConnectionCount = (int)data.GetPropertyValue(nameof(MaxOutputConnectionCount));
				return new ConnectionPort(owner, id, name, maxInputConnectionCount, maxOutputConnectionCount);
			}
		}
		#endregion
		#region protected methods
		protected virtual void ValidateAdd(IConnection connection)
		{
			ValidationHelper.ValidateNonNullArgument(connection, nameof(connection));
			// Rejects duplicates, so each connection appears at most once across both lists.
			if (this.Contains(connection))
			{
				throw new InvalidOperationException("Connection is already in this port.");
			}

			// The connection must already report itself connected before the port accepts it, so
			// the connection sets its state first and then adds itself to its ports.
			if (!connection.IsConnected)
			{
				throw new InvalidOperationException("Connection is not connected.");
			}

			if ((connection.Input != this) && (connection.Output != this))
			{
				throw new InvalidOperationException("Connection does not contain this port.");
			}
		}

		/// <summary>
		/// Mirror of ValidateAdd: the connection must be disconnected first, then removed from its
		/// ports.
		/// </summary>
		protected virtual void ValidateRemove(IConnection connection)
		{
			ValidationHelper.ValidateNonNullArgument(connection, nameof(connection));
			if (connection.Input == this)
			{
				if (!_inputConnections.Contains(connection))
				{
					throw new InvalidOperationException("Port is not connected with this connection.");
				}
			}
			else if ((connection.Output == this) &&
			         !_outputConnections.Contains(connection))
			{
				throw new InvalidOperationException("Port is not connected with this connection.");
			}

			if (connection.IsConnected)
			{
				throw new ArgumentException("Connection is connected.", "connection");
			}
		}

		protected override object DoClone(object context)
		{
			var retVal = base.DoClone(context) as ConnectionPort;

			// A clone gets fresh empty lists; it must not share connections with the original,
			// whose connections still name the original port.
			retVal._inputConnections = new List<IConnection>();
			retVal._outputConnections = new List<IConnection>();
			retVal.RegisterSubChange(true, retVal._name, "Name");
			return retVal;
		}
		#endregion
	}
}
