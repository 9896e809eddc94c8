/*
 * Specification that owns its own connection ports and mirrors them onto the owning product. Its
 * own Ports are built lazily from PortContexts. The owner's ports are built from the same
 * contexts, with ids derived from the owner's Id, and each is joined to its own port by a
 * connection owned by this specification. Applying to the owner disconnects those bridges,
 * rebuilds the owner ports, reusing old ones that keep the same id, runs SetupPorts, installs the
 * ports on the owner and reconnects. Derived types supply PortContexts and SetupPorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;

using LorsaRa.Modelling;

using LorsaRa.Physics.Flows.Connections;

using LorsaRa.Products;

namespace LorsaRa.Products.Specifications
{
    public abstract class SpecificationWithOwnPorts : SpecificationWithPorts
    {

        #region Constructors

        protected SpecificationWithOwnPorts()
        {
        }

        #endregion

        #region Instance Variables

        private IConnectionPort[] _ports;

        #endregion

        #region Properties
        protected abstract IEnumerable<MultiCultureContext<Guid>> PortContexts { get; }

        protected abstract void SetupPorts(IConnectionPort[] ports, Boolean ownerPorts);

        /// <summary>
        /// Built on first access and then cached; DoClone resets the cache so a clone builds its
        /// own ports.
        /// </summary>
        public override IList<IConnectionPort> Ports
        {
            get
            {
                if (_ports == null) UpdatePorts();
                return _ports;
            }
        }

        /// <summary>
        /// Null when there is no owner; the setter requires Owner to be set.
        /// </summary>
        public IList<IConnectionPort> OwnerPorts
        {
            get
            {
                if (Owner == null) return null;
                return Owner.Ports();
            }
            protected set
            {
                Owner.SetPorts(value);
            }
        }

        /// <summary>
        /// Keeps only connections whose Owner is this specification, so other connections on the
        /// owner ports are left alone.
        /// </summary>
        protected IEnumerable<IConnection> ConnectionsToOwner
        {
            get
            {
                IList<IConnectionPort> ownerPorts = OwnerPorts;
                if (ownerPorts.IsNullOrEmpty()) return Enumerable.Empty<IConnection>();

                return ownerPorts.SelectMany(p => (p.Connections)).Where(c => c.Owner == this);
            }
        }

        #endregion

        #region Methods

        protected virtual Boolean PortsState(IEnumerable<IConnectionPort> ports)
        {
            return !ports.IsNullOrEmpty();
        }

        /// <summary>
        /// Returns a lazy Select, so each enumeration creates new port objects; callers take
        /// ToArray once. For the owner, each id is formed from the context id and the owner's Id
        /// through Add, so Owner must be set; own ports use the context id unchanged.
        /// </summary>
        protected virtual IEnumerable<IConnectionPort> CreatePorts(Boolean forOwner)
        {
            IEnumerable<MultiCultureContext<Guid>> portContexts = PortContexts;
            if (portContexts == null)
                return Enumerable.Empty<IConnectionPort>();

            MultiCultureContext<Guid>[] portCntxts = portContexts.ToArray();

            object owner = this;
            Guid ownerId = Guid.Empty;
            if (forOwner)
            {
                owner = Owner;
                ownerId = Owner.Id;
            }

            return portCntxts.Select(context =>
            {
                Guid id = context.Id;
                if (forOwner) id = id.Add(ownerId);
                return CreatePort(owner, context, id);
            });
        }

        protected virtual IConnectionPort CreatePort(object owner, MultiCultureContext<Guid> context, Guid id)
        {
            return new ConnectionPort(owner, id, context.Name, 1, 1);
        }

        /// <summary>
        /// Builds and sets up this specification's own ports before caching them, so Ports never
        /// returns them unconfigured.
        /// </summary>
        protected void UpdatePorts()
        {
            IConnectionPort[] ownerPorts = CreatePorts(false).ToArray();

            SetupPorts(ownerPorts, false);

            _ports = ownerPorts;
        }

        /// <summary>
        /// Does nothing without Data. The old bridges are disconnected before the owner ports are
        /// replaced. The reuse loop runs only when the old ports are held as an array and differ
        /// from the new ones.
        /// </summary>
        protected void UpdateOwnerPorts()
        {
            if (Data == null) return;
            ConnectPortsToOwner(false);

            IConnectionPort[] oldOwnerPorts = OwnerPorts as IConnectionPort[];
            IConnectionPort[] newOwnerPorts = CreatePorts(true).ToArray();

            // Maintan the most important data from old port, like Geometry. Here we should not copy the data which are relative to the model, for example port reactors.
            // It may happen that the model changes so drastically, that the port reactor of the old port are not present in the new ownerPorts.
            if (oldOwnerPorts != null && !newOwnerPorts.SequenceEqual(oldOwnerPorts))
                foreach (IConnectionPort oldPort in oldOwnerPorts)
                {
                    // An old port with the same id takes the new port's slot, so per the comment
                    // above its data is kept; SetupPorts then applies the new settings to it.
                    int index = newOwnerPorts.IndexOf(p => p.Id == oldPort.Id, true);
                    if (index >= 0)
                        newOwnerPorts[index] = oldPort;
                }

            SetupPorts(newOwnerPorts, true);

            OwnerPorts = newOwnerPorts;
            ConnectPortsToOwner(true);
        }

        /// <summary>
        /// Pairs Ports[i] with ownerPorts[i] by position, so both lists must come from the same
        /// PortContexts order and the owner must have at least as many ports. The flow tag of an
        /// own port's first existing connection is copied to the bridge, which then gets a
        /// FlowConnectionReactor. The port order in the Connection constructor is swapped when the
        /// own port is input-connected.
        /// </summary>
        protected virtual void ConnectPortsToOwner(Boolean connect)
        {
            if (connect)
            {
                IList<IConnectionPort> ownerPorts = OwnerPorts;
                for (int i = 0; i < Ports.Count; i++)
                {
                    IConnectionPort origPort = Ports[i];
                    IConnection connection = origPort.Connections.FirstOrDefault();
                    String tag = null;
                    if (connection != null) tag = connection.FlowConnectionTag();
                    IConnectionReactor reactor = null;
                    if (!String.IsNullOrEmpty(tag)) reactor = new FlowConnectionReactor();
                    IConnectionPort ownerPort = ownerPorts[i];
                    IConnection conn = origPort.IsInputConnected() ? new Common.Connections.Connection(this, reactor, ownerPort, origPort) :
                                                                      new Common.Connections.Connection(this, reactor, origPort, ownerPort);
                    if (!String.IsNullOrEmpty(tag))
                        conn.SetFlowConnectionTagFast(tag);
                    conn.Connect();
                }

                return;
            }

            // Takes a snapshot first so the filtered sequence is not being enumerated while
            // connections are removed.
            foreach (IConnection conn in ConnectionsToOwner.ToArray())
                conn.Disconnect();

        }

        /// <summary>
        /// Always reports true whatever the base returned, since the owner ports are rebuilt on
        /// every call.
        /// </summary>
        protected override Boolean SetToOwner(Boolean updateAppearances)
        {
            base.SetToOwner(updateAppearances);

            UpdateOwnerPorts();
            return true;
        }

        protected override object DoClone(object context)
        {
            SpecificationWithOwnPorts clone = base.DoClone(context) as SpecificationWithOwnPorts;
            clone._ports = null;

            return clone;
        }

        #endregion
    }
}
