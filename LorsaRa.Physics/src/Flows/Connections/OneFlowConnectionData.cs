/*
 * Connects two distinct ports and exposes the flow at each port, as seen through a string context,
 * as Input and Output, plus their Difference. Reads and writes go through Flows.Helper with the
 * current Context, so changing Context changes which flow values are seen. The ports' change
 * notifications are subscribed under the prefixes "InputPort" and "OutputPort".
 * DoOnPropertyChanged depends on those prefixes to raise Input, Output and Difference again when a
 * port's flow changes.
 */
using System;
using System.ComponentModel;

namespace LorsaRa.Physics.Flows.Connections
{
    using LorsaRa.Common;
    using LorsaRa.Common.Contexts;
    using LorsaRa.Physics.Flows.Intervals;
    using LorsaRa.Common.Events;
	using LorsaRa.Common.Connections;

    public class OneFlowConnectionData : NotifyPropertyChange, IOneFlowData
    {
        private IConnectionPort _inputPort;
        private IConnectionPort _outputPort;
        private IContext<string> _context;
        private object _tag;

        public OneFlowConnectionData(IConnectionPort inputPort, IConnectionPort outputPort, IContext<string> context)
        {
            ValidationHelper.ValidateNonNullArgument(inputPort, "inputPort");
            ValidationHelper.ValidateNonNullArgument(outputPort, "outputPort");
            // == on interface types compares references, so two different port objects pass even
            // if they are equal in value.
            if (inputPort == outputPort)
            {
                throw new ArgumentException("Input port and Output port can not be the same");
            }
            _inputPort = inputPort;
            _outputPort = outputPort;
            // Going through the setter means a null context gets the same non-null validation as a
            // later assignment, and the default instance is stored as null.
            Context = context;
            // Subscribing under these exact prefixes is what makes the "InputPort.Flow" and
            // "OutputPort.Flow" checks in DoOnPropertyChanged match.
            RegisterPortsChange();
        }

        public IConnectionPort InputPort
        {
            get 
            {
                return _inputPort;
            }
        }

        public IConnectionPort OutputPort
        {
            get 
            {
                return _outputPort;
            }
        }

        public Flow Input
        {
            get 
            {
                return Flows.Helper.GetFlow(_inputPort, Context);
            }
            set 
            {
                Flows.Helper.SetFlow(_inputPort, value, Context);
            }
        }

        public Flow Output
        {
            get
            {
                return Flows.Helper.GetFlow(_outputPort, Context);
            }
            set
            {
                Flows.Helper.SetFlow(_outputPort, value, Context);
            }
        }

        /// <summary>
        /// Computed on every read as Output.Minus(Input); it is null whenever either side has no
        /// flow, so callers must handle null.
        /// </summary>
        public Flow Difference
        {
            get
            {
                Flow input = Input;
                Flow output = Output;
                if (input != null && output != null)
                {
                    return output.Minus(input);
                }
                else 
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// This connection defines no tolerance interval; the getter returns null.
        /// </summary>
        public IFlowInterval Tolerance 
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// An unset context is stored as null and read back as the shared default instance, so the
        /// getter never returns null.
        /// </summary>
        public IContext<string> Context 
        {
            get 
            {
                return _context == null ? DefaultContext<string>.Instance : _context;
            }
            set 
            {
                ValidationHelper.ValidateNonNullArgument(value, "Context");
                // Storing the default as null keeps one representation for "no specific context",
                // so setting the default after an unset state is treated as no change and raises
                // no notification.
                if (value == DefaultContext<string>.Instance)
                {
                    value = null;
                }
                if (value == _context)
                {
                    return;
                }
                SetValue("Context", value, _context, _ => {
                    _context = value;
                });
            }
        }

        public Object Tag
        {
            get 
            {
                return _tag;
            }
            set {
                // Compares by reference; assigning the same object again raises no Tag
                // notification.
                if (_tag == value) {
                    return;
                }
                SetValue("Tag", value, _tag, _ => {
                    _tag = value;
                });
            }
        }

        /// <summary>
        /// Repeats the port subscriptions made by the constructor, with the same prefixes.
        /// </summary>
        public virtual void RegisterEventHandlers()
        {
            RegisterPortsChange();
        }

        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);
            // The helper may give no name; a null name stops here before any prefix test.
            String name = LorsaRa.Common.Events.Helper.PropertyName(e);
            if (name == null)
            {
                return;
            }
            // A flow change on either port changes Difference as well, so both are raised; Flow
            // sub-properties are caught by StartsWith.
            if (name.StartsWith("InputPort.Flow"))
            {
                OnPropertyChanged("Input", null, null);
                OnPropertyChanged("Difference", null, null);
            } else if (name.StartsWith("OutputPort.Flow")) {
                OnPropertyChanged("Output", null, null);
                OnPropertyChanged("Difference", null, null);
            }
        }

        private void RegisterPortsChange()
        {
            // The leading true argument is also used when registering in Material and
            // PortFlowData; PortFlowData's Port setter passes false for the port it replaces.
            RegisterSubChange(true, _inputPort, "InputPort");
            RegisterSubChange(true, _outputPort, "OutputPort");
        }
    }
}
