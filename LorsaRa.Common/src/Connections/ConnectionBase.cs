/*
 * Shared behaviour for connections: an owner, an optional reactor, a connected flag, and two-way
 * dependency links to other connections. Connect registers the connection with both ports,
 * subscribes to their changes and then announces IsConnected; Disconnect runs those steps in the
 * reverse order. Property changes raised on the object are forwarded to the reactor, except
 * changes from the ports while Connect is running. Dependency lists are created lazily and kept
 * symmetric: adding or removing on one side calls the matching method on the other.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common.Connections
{
    public abstract class ConnectionBase : DynamicProperties, IConnection
    {
        /// <summary>
        /// Both lists stay null until the first link is added, so Dependents and DependsOn return
        /// null for a connection that never had one.
        /// </summary>
        private NotifyChangeList<IConnection> _dependents;
        private NotifyChangeList<IConnection> _dependsOn;

        /// <summary>
        /// True only while Connect runs, so DoOnPropertyChanged can filter port changes.
        /// </summary>
        private bool _isConnecting;
        private bool _isConnected;

        private IConnectionReactor _reactor;
        private object _owner;

        protected ConnectionBase(object owner, IConnectionReactor reactor)
        {
            // The reactor is not validated and may be null; DoOnPropertyChanged then forwards
            // nothing.
            _reactor = reactor;

            ValidationHelper.ValidateNonNullArgument(owner, "Owner");
            _owner = owner;
        }

        public abstract IConnectionPort Input { get; }
        public abstract IConnectionPort Output { get; }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            private set
            {
                this.SetValue("IsConnected", value != _isConnected, value, ref _isConnected, false);
            }
        }

        public IConnectionReactor Reactor
        {
            get
            {
                return _reactor;
            }
        }

        public IEnumerable<IConnectionPort> Ports
        {
            get
            {
                // Evaluated lazily, so each enumeration reads the current Input and Output.
                yield return Input;
                yield return Output;
            }
        }

        public object Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Owner");

                this.SetValue("Owner", value, ref _owner, true);
            }
        }

        public void Connect()
        {
            if (IsConnected)
                return;

            _isConnecting = true;

            // The field is set directly rather than through IsConnected, so the one notification
            // is raised explicitly at the end, after the ports and subscriptions are in place.
            _isConnected = true;

            foreach (var p in Ports)
            {
                p.Add(this);
            }

            RegisterPortsChange(true);

            OnPropertyChanged("IsConnected", true, false);

            _isConnecting = false;
        }

        public void Disconnect()
        {
            if (!IsConnected)
                return;

            _isConnected = false;

            // Subscriptions to the ports are dropped before the ports are told to remove this
            // connection, the reverse of Connect's order.
            RegisterPortsChange(false);

            foreach (var p in Ports)
            {
                p.Remove(this);
            }

            OnPropertyChanged("IsConnected", false, true);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType(_isConnected, "IsConnected");
            data.Add(_owner, "Owner");
            data.Add(_reactor, "Reactor");
        }

        public IEnumerable<IConnection> Dependents
        {
            get
            {
                return _dependents;
            }
        }

        public IEnumerable<IConnection> DependsOn
        {
            get
            {
                return _dependsOn;
            }
        }

        public void AddDependent(ConnectionBase dependent)
        {
            ValidationHelper.ValidateNonNullArgument(dependent, "dependent");

            // This presence check ends the mutual recursion with AddDependsOn: this side adds
            // first, so when the other side calls back here the dependent is already listed and
            // the call returns.
            if ((_dependents != null) && _dependents.Contains(dependent)) return;

            if (_dependents == null)
            {
                _dependents = new NotifyChangeList<IConnection>();
                RegisterDependentsChange();
            }

            _dependents.Add(dependent);

            dependent.AddDependsOn(this);
        }

        public void AddDependsOn(ConnectionBase dependsOn)
        {
            ValidationHelper.ValidateNonNullArgument(dependsOn, "dependsOn");

            if ((_dependsOn != null) && _dependsOn.Contains(dependsOn)) return;

            if (_dependsOn == null)
            {
                _dependsOn = new NotifyChangeList<IConnection>();
                RegisterDependsOnChange();
            }

            _dependsOn.Add(dependsOn);

            dependsOn.AddDependent(this);
        }

        public void RemoveDependent(ConnectionBase dependent)
        {
            ValidationHelper.ValidateNonNullArgument(dependent, "dependent");

            if (_dependents == null) return;
            if (!_dependents.Contains(dependent)) return;

            _dependents.Remove(dependent);

            // The partner's callback to RemoveDependent returns early because the entry was
            // removed first, which ends the recursion.
            dependent.RemoveDependsOn(this);
        }

        public void RemoveDependsOn(ConnectionBase dependsOn)
        {
            ValidationHelper.ValidateNonNullArgument(dependsOn, "dependsOn");

            if (_dependsOn == null) return;
            if (!_dependsOn.Contains(dependsOn)) return;

            _dependsOn.Remove(dependsOn);

            dependsOn.RemoveDependent(this);
        }

        private void RegisterDependentsChange()
        {
            RegisterSubChange(true, _dependents, "Dependents");
        }

        private void RegisterDependsOnChange()
        {
            RegisterSubChange(true, _dependsOn, "DependsOn");
        }

        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);

            if (_isConnecting)
            {
                // While connecting, changes whose sub-sender is the Input or Output port are not
                // passed on; the base handling above still runs for them.
                var sender = e.SubSender();

                if ((sender == Input) || (sender == Output))
                    return;
            }

            Reactor?.ProcessChange(this, e);
        }

        protected override object DoClone(object context)
        {
            // Connections cannot be cloned; any clone request throws.
            throw new System.NotSupportedException();
        }

        private void RegisterPortsChange(bool register)
        {
            RegisterSubChange(register, Input, "Input");
            RegisterSubChange(register, Output, "Output");
        }
    }
}
