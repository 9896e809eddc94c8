/*
 * Wraps one connection port and exposes its flow, read and written through Flows.Helper under a
 * string context, with change notifications. The Port setter moves the sub-change subscription
 * from the old port to the new one, and DoOnPropertyChanged turns "Port.Flow…" and
 * "Port.RequestedFlow…" notifications into Flow and RequestedFlow. Serialize writes the port and
 * the stored context by name.
 */
using System;
using System.ComponentModel;

namespace LorsaRa.Physics.Flows.Connections
{
    using LorsaRa.Common;
    using LorsaRa.Common.Connections;
    using LorsaRa.Common.Contexts;
    using LorsaRa.Physics.Flows.Intervals;
    using LorsaRa.Common.Events;
    using LorsaRa.Common.XML;

    public class PortFlowData : NotifyPropertyChange, IRegisterEventHandlers, ISerializable
    {
        private IConnectionPort _port;
        private IContext<string> _context;
                
        public PortFlowData(IConnectionPort port, IContext<string> context)
        {
            // Port is set first because Flow and the subscriptions below both read _port.
            Port = port;
            Context = context;
            RegisterPortsChange();
        }

        public IConnectionPort Port
        {
            get
            {
                return _port;
            }
            private set 
            {
                // Setting the port already held does nothing, which also skips the null check when
                // both are null.
                if (value == _port) {
                    return;
                }
                ValidationHelper.ValidateNonNullArgument(value, "Port");
                // On the first assignment Port is still null, so there is no old subscription to
                // remove.
                if (Port != null)
                {
                    RegisterSubChange(false, _port, "Port");
                }
                _port = value;
                RegisterSubChange(true, _port, "Port");
            }
        }
        
        public Flow Flow
        {
            get
            {
                return Flows.Helper.GetFlow(_port, Context);
            }
            set
            {
                Flows.Helper.SetFlow(_port, value, Context);
            }
        }
        
        /// <summary>
        /// No tolerance is defined for a single port; the getter returns null.
        /// </summary>
        public IFlowInterval Tolerance
        {
            get
            {
                return null;
            }
        }

        public IContext<string> Context
        {
            get
            {
                // A null field means the default context; the getter substitutes the shared
                // instance.
                return _context == null ? DefaultContext<string>.Instance : _context;
            }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Context");
                // The default instance is stored as null, so the getter's substitution and the
                // equality check below treat it as unset.
                if (value == DefaultContext<string>.Instance)
                {
                    value = null;
                }
                if (value == _context)
                {
                    return;
                }
                SetValue("Context", value, _context, _ =>
                {
                    _context = value;
                });
            }
        }

        public virtual void RegisterEventHandlers()
        {
            RegisterPortsChange();
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_port, "Port", SerializationType.Name);
            // Writes the raw field, so a port using the default context is serialized with a null
            // context.
            data.Add(_context, "Context", SerializationType.Name);
        }

        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);
            // Unlike OneFlowConnectionData this reads e.PropertyName directly instead of going
            // through the Events helper.
            String name = e.PropertyName;
            if (name == null)
            {
                return;
            }
            // The two checks are separate ifs, so a name matching either prefix raises its own
            // notification.
            if (name.StartsWith("Port.Flow"))
            {
                OnPropertyChanged("Flow", null, null);
            }
            if (name.StartsWith("Port.RequestedFlow"))
            {
                OnPropertyChanged("RequestedFlow", null, null);
            }
        }

        private void RegisterPortsChange()
        {
            RegisterSubChange(true, _port, "Port");
        }
    }
}
