/*
 * Connects one port that is held directly with a second port that is looked up by Guid through a
 * provider. A flag decides which of the two is Input, and the other becomes Output. Serialize
 * writes the direct port, the provider and the id, but not the looked-up port. The Activator reads
 * those same property names back, rebuilds the connection and calls Connect if it was connected.
 * The looked-up port is resolved in the constructor and again whenever its cache is null. Each
 * time it resolves, a connected instance adds itself to that port with change notifications
 * suppressed.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
    public class ProxyConnection : ConnectionBase
    {
        bool _isDirected;

        bool _serializedPortIsInput;
        IConnectionPort _serializedPort;

        /// <summary>
        /// Only this id is kept and serialized; the port itself is recovered through the provider.
        /// </summary>
        Guid _nonSerializedPortId;

        IValueWithIdProvider<IConnectionPort, Guid> _nonSerializedPortProvider;

        /// <summary>
        /// Cached lookup result; null means it has not been resolved yet.
        /// </summary>
        IConnectionPort _nonSerializedPort;

        public ProxyConnection(
            object owner, IConnectionReactor reactor,
            IConnectionPort serializedPort, bool serializedPortIsInput,
            Guid nonSerializedPortId, IValueWithIdProvider<IConnectionPort, Guid> nonSerializedPortProvider,
            bool isDirected = true)
            : base(owner, reactor)
        {
            ValidationHelper.ValidateNonNullArgument(serializedPort, "serializedPort");
            ValidationHelper.ValidateNonNullArgument(nonSerializedPortProvider, "nonSerializedPortProvider");

            _isDirected = isDirected;

            _serializedPort = serializedPort;
            _serializedPortIsInput = serializedPortIsInput;

            _nonSerializedPortId = nonSerializedPortId;
            _nonSerializedPortProvider = nonSerializedPortProvider;

            // Resolved as soon as the connection is built; the lookup is asked to throw on
            // failure.
            GetNonSerializedPort();
        }

        public bool IsDirected
        {
            get { return _isDirected; }
        }
        public override IConnectionPort Input
        {
            get
            {
                // When serializedPortIsInput is true, Input is the direct port and Output the
                // looked-up one; when false, the roles swap.
                if (_serializedPortIsInput)
                    return _serializedPort;
                else
                    return NonSerializedPort;
            }
        }
        public override IConnectionPort Output
        {
            get
            {
                if (!_serializedPortIsInput)
                    return _serializedPort;
                else
                    return NonSerializedPort;
            }
        }

        public IConnectionPort SerializedPort
        {
            get { return _serializedPort; }
        }
        public bool SerializedPortIsInput
        {
            get { return _serializedPortIsInput; }
        }

        public IConnectionPort NonSerializedPort
        {
            get
            {
                // Looks the port up again whenever the cache is null.
                if (_nonSerializedPort == null)
                    GetNonSerializedPort();

                return _nonSerializedPort;
            }
        }
        public IValueWithIdProvider<IConnectionPort, Guid> NonSerializedPortProvider
        {
            get { return _nonSerializedPortProvider; }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // These property names are the ones the Activator reads back, so the two must change
            // together.
            data.AddValueType(_isDirected, "IsDirected");

            data.AddValueType(_serializedPortIsInput, "SerializedPortIsInput");
            data.Add(_serializedPort, "SerializedPort");

            data.AddValueType(_nonSerializedPortId, "NonSerializedPortId");
            data.Add(_nonSerializedPortProvider, "NonSerializedPortProvider");
        }

        private void GetNonSerializedPort()
        {
            var provider = _nonSerializedPortProvider;

            provider.GetValue(_nonSerializedPortId, out _nonSerializedPort, true);

            IConnectionPort nonSerializedPort = _nonSerializedPort;

            // This connection is added only when it is connected and not already in the port, so
            // re-resolving never adds it twice. The add happens inside the suppression scope, so
            // the port raises no change notification for it.
            if (IsConnected && !Helper.Contains(nonSerializedPort, this))
            {
                using ((nonSerializedPort as ISuppressChangeNotifications).SuppressChangeNotifications())
                {
                    nonSerializedPort.Add(this);
                }
            }
        }

        public new class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                object owner = data.GetPropertyValue("Owner");
                IConnectionReactor reactor = data.GetPropertyValue("Reactor") as IConnectionReactor;

                // The casts unbox directly, so a missing property or one of another type throws
                // here.
                bool isConected = (bool)data.GetPropertyValue("IsConnected");
                bool isDirected = (bool)data.GetPropertyValue("IsDirected");

                bool serializedPortIsInput = (bool)data.GetPropertyValue("SerializedPortIsInput");
                IConnectionPort serializedPort = (IConnectionPort)data.GetPropertyValue("SerializedPort");

                Guid nonSerializedPortId = (Guid)data.GetPropertyValue("NonSerializedPortId");
                var nonSerializedPortProvider = (IValueWithIdProvider<IConnectionPort, Guid>)data.GetPropertyValue("NonSerializedPortProvider");

                // The constructor resolves the looked-up port before Connect is called below.
                var connection = new ProxyConnection(
                    owner, reactor,
                    serializedPort, serializedPortIsInput,
                    nonSerializedPortId, nonSerializedPortProvider,
                    isDirected);

                if (isConected)
                    connection.Connect();

                return connection;
            }
        }
    }
}
