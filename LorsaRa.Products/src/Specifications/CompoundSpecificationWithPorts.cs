/*
 * Specification that builds its owner product's content from the ProductContent of its data and
 * presents the components as one unit with its own ports. On SetToOwner it disconnects everything,
 * removes content items the data no longer lists and adds missing components with quantity 1. A
 * subclass then connects the components and reports outward-facing component ports. Each of those
 * ports is cloned onto the owner and joined to it. It follows the owner's content collection and
 * each component's SpecificationSetCompleted event, so a change in a component re-runs Set on the
 * owner. Those component handlers are detached while its own set runs and reattached once it
 * completes.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Specifications;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.Connections;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Products.Specifications
{
    public abstract class CompoundSpecificationWithPorts : SpecificationWithPorts
    {
        protected static readonly string ComponentConnectionsArea = "ComponentConnections";

        private Guid _portId;
        private List<IConnection> _internalConnections;
        private List<IConnectionPort> _productPorts;

        public CompoundSpecificationWithPorts() : base()
        {
            _internalConnections = new List<IConnection>();
            _productPorts = new List<IConnectionPort>();
        }

        /// <summary>
        /// Lazily creates a GUID on first read and then returns that same value.
        /// </summary>
        protected Guid PortId
        {
            get
            {
                if (_portId == Guid.Empty)
                    _portId = Guid.NewGuid();

                return _portId;
            }
        }

        public CompoundSpecificationData Data
        {
            get { return base.Data as CompoundSpecificationData; }
            set { base.Data = value; }
        }

        /// <summary>
        /// Returns the live list that UpdateComponentConnections fills and DisconnectComponents
        /// empties.
        /// </summary>
        public override IList<IConnectionPort> Ports
        {
            get { return _productPorts; }
        }

        public override bool GeneratesOwnerContent
        {
            get { return true; }
        }

        /// <summary>
        /// Because this specification generates the owner's content, clearing it also empties the
        /// product's content.
        /// </summary>
        public override void Clear(Product product)
        {
            base.Clear(product);
            product.Content.Clear();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddArray(_internalConnections, "_internalConnections", true, SerializationType.ReferenceType);
            data.AddArray(_productPorts, "_productPorts", true, SerializationType.ReferenceType);
        }

        public override void OnActivated(IReader reader)
        {
            base.OnActivated(reader);
            // After activation, reattaches contexts and SpecificationSetCompleted handlers for
            // each item already in the owner's content.
            if (Owner != null)
                foreach (var i in Owner.Content)
                    OnOwnerContentChange(i.Item, true);
        }

        /// <summary>
        /// Disconnects every internal connection and then empties both lists. This leaves the
        /// object ready for UpdateComponentConnections to rebuild.
        /// </summary>
        protected virtual void DisconnectComponents()
        {
            foreach (IConnection i in _internalConnections)
                i.Disconnect();
            _internalConnections.Clear();
            _productPorts.Clear();
        }

        protected abstract void ConnectComponents(IList<IConnection> connections, IList<IConnectionPort> ports);

        protected virtual void UpdateComponentConnections()
        {
            DisconnectComponents();

            var compoundSpc = Data;
            // Runs backwards because items can be removed along the way. A forward index would
            // skip the item that slides into a removed slot.
            for (int index = Owner.Content.Count - 1; index >= 0; index--)
            {
                var product = Owner.Content[index].Item;
                if (ShouldRemoveComponent(product))
                    RemoveComponentFromContent(product);
            }

            // With no data, every content item has just been removed by ShouldRemoveComponent, and
            // both lists are empty.
            if (compoundSpc == null)
                return;

            IEnumerable<Product> components = compoundSpc.ProductContent;

            // With no components, the owner's ports are set to null instead of an empty list.
            if (components.IsNullOrEmpty())
            {
                LorsaRa.Products.Helper.SetPorts(Owner, null);
                return;
            }

            foreach (var component in components)
            {
                // Matches by Id, so a component already present under the same Id is not added a
                // second time. New ones get quantity 1.
                if (!Owner.Content.Any(i => i.Item.Id == component.Id))
                    Owner.Content.Add(new ItemQuantity<Product, double>(component, 1));
            }
            var componentPorts = new List<IConnectionPort>();
            // The subclass adds internal connections and outward component ports. Each component
            // port is paired by index with the product port created for it below.
            ConnectComponents(_internalConnections, componentPorts);

            foreach (IConnectionPort componentPort in componentPorts)
            {
                // Each product port is a clone of a component port, re-owned by the owner product,
                // so _productPorts[i] mirrors componentPorts[i].
                var productPort = (componentPort as ConnectionPort).Clone() as ConnectionPort;
                productPort.Owner = Owner;
                _productPorts.Add(productPort);
            }
            ConnectComponentsToUnit(componentPorts, _productPorts, _internalConnections);
            LorsaRa.Products.Helper.SetPorts(Owner, _productPorts);
        }

        protected virtual bool ShouldRemoveComponent(Product p)
        {
            if (Data == null)
                return true;
            // Keeps a component only while the data's ProductContent contains it.
            return !Data.ProductContent.Contains(p);
        }


        protected virtual void ConnectComponentsToUnit(
            IList<IConnectionPort> componentPorts, IList<IConnectionPort> productPorts, IList<IConnection> connections)
        {
            for (int i = 0; i < componentPorts.Count; i++)
            {
                var componentPort = componentPorts[i];
                IConnectionPort from = null, to = null;
                // Direction follows the component port. For an input port at index 2, the
                // connection runs from productPorts[2] into the component. Otherwise it runs from
                // the component out to productPorts[2].
                if (LorsaRa.Products.Helper.IsInput(componentPort.Owner as Product, componentPort))
                {
                    from = productPorts[i];
                    to = componentPort;
                }
                else
                {
                    from = componentPort;
                    to = productPorts[i];
                }
                var connection = LorsaRa.Common.Connections.Helper.Connect(this, from, to, CreateComponentToSpecificationConnectionReactor(from, to));
                // A flow connection takes the first flow tag found among the component port's
                // existing connections.
                if (LorsaRa.Common.Connections.Helper.HasReactorOfType<FlowConnectionReactor>(connection))
                {
                    string tag = LorsaRa.Physics.Flows.Connections.Helper.FirstFlowConnectionTag(componentPort.Connections);
                    LorsaRa.Physics.Flows.Connections.Helper.SetFlowConnectionTagFast(connection, tag);
                }
                connections.Add(connection);
            }
        }

        protected virtual IConnectionReactor CreateComponentToSpecificationConnectionReactor(
            IConnectionPort input, IConnectionPort output)
        {
            // A RegionConnectionReactor is chosen only when both connection lists are non-null and
            // neither holds a connection with a FlowConnectionReactor. For example, if the input
            // port has one output connection with a flow reactor, a FlowConnectionReactor is
            // returned.
            if (input.OutputConnections != null && output.InputConnections != null)
                if (!input.OutputConnections.Any(c =>
                    LorsaRa.Common.Connections.Helper.HasReactorOfType<FlowConnectionReactor>(c)))
                    if (!output.InputConnections.Any(c =>
                    LorsaRa.Common.Connections.Helper.HasReactorOfType<FlowConnectionReactor>(c)))
                        return new RegionConnectionReactor();
            return new FlowConnectionReactor();
        }

        protected override bool DoSet(Product target, bool updateAppearances)
        {
            // This specification can only be set onto its own owner. Any other target throws.
            if (target != Owner)
                throw new NotSupportedException();

            base.DoSet(target, updateAppearances);

            return true;
        }

        protected override bool SetToOwner(bool updateAppearances)
        {
            base.SetToOwner(updateAppearances);
            // Rebuilds the content and connections after the base set, so the owner reflects the
            // current data.
            UpdateComponentConnections();
            return true;
        }

        protected override object DoClone(object context)
        {
            // The clone gets fresh, empty lists, so it shares no connections or ports with the
            // source. It also subscribes to the specifications of the content of its owner.
            var result = (CompoundSpecificationWithPorts)base.DoClone(context);
            result._internalConnections = new List<IConnection>();
            result._productPorts = new List<IConnectionPort>();

            if (result.Owner != null)
                foreach (var content in result.Owner.Content)
                    if (content.Item.Specification != null)
                        content.Item.Specification.SpecificationSetCompleted += result.OnContentSpecificationSetCompleted;

            return result;
        }

        protected override void OnSpecificationSetStarted(object target)
        {
            // Detaches the component handlers before the base set begins, so component completions
            // raised during this set do not call Set again.
            RegisterOwnerContentSpecificationSetCompleted(false);
            base.OnSpecificationSetStarted(target);
        }

        protected override void OnSpecificationSetCompleted(object target)
        {
            base.OnSpecificationSetCompleted(target);
            // Reattaches the handlers only after the base completion has run.
            RegisterOwnerContentSpecificationSetCompleted(true);
        }

        /// <summary>
        /// Removes the content item and stops listening to that component's specification.
        /// </summary>
        protected virtual void RemoveComponentFromContent(Product component)
        {
            Owner.Content.Remove(i => i.Item == component);
            if (component.Specification != null)
                component.Specification.SpecificationSetCompleted -= OnContentSpecificationSetCompleted;
        }

        /// <summary>
        /// Moves the content collection subscription and the per-component handlers from the old
        /// owner to the new one.
        /// </summary>
        protected override void OnOwnerChanged(Product oldOwner, Product newOwner)
        {
            base.OnOwnerChanged(oldOwner, newOwner);
            if (oldOwner != null)
            {
                oldOwner.Content.CollectionChanged -= OnOwnerContentChanged;
                foreach (var c in oldOwner.Content)
                    OnOwnerContentChange(c.Item, false);
            }
            if (newOwner != null)
            {
                newOwner.Content.CollectionChanged += OnOwnerContentChanged;
                foreach (var c in newOwner.Content)
                    OnOwnerContentChange(c.Item, true);
            }
        }

        protected override void SetContexts(IContext<string>[] contexts)
        {
            base.SetContexts(contexts);
            // Passes the contexts on to each component whose specification is contextual. This is
            // skipped when there is no data.
            IEnumerable<Product> components = Data?.ProductContent;
            if (components != null)
            {
                foreach (var component in components)
                {
                    ContextualSpecification s = component.Specification as ContextualSpecification;
                    if (s != null)
                        s.Contexts = contexts;
                }
            }
        }

        protected override void SetData(object value, bool notify = true)
        {
            // Links the data back to this specification before the base stores it.
            if (value is CompoundSpecificationData)
                (value as CompoundSpecificationData).Specification = this;
            base.SetData(value, notify);
        }

        /// <summary>
        /// For an added component, passes this specification's contexts to a contextual component
        /// specification and subscribes to its completion. For a removed component, unsubscribes. A
        /// component without a specification is ignored.
        /// </summary>
        protected virtual void OnOwnerContentChange(Product component, bool added)
        {
            if (added)
            {
                var spc = component.Specification;
                if (component.Specification != null)
                {
                    var contextual = spc as ContextualSpecification;
                    if (contextual != null)
                        contextual.Contexts = Contexts;
                    component.Specification.SpecificationSetCompleted += OnContentSpecificationSetCompleted;
                }
            }
            else
            {
                var spc = component.Specification;
                if (component.Specification != null)
                    component.Specification.SpecificationSetCompleted -= OnContentSpecificationSetCompleted;
            }
        }

        private void OnContentSpecificationSetCompleted(object sender, SpecificationSetEventArgs e)
        {
            // Re-applies this specification to its owner, with appearance updates, unless setting
            // is currently suppressed.
            if (!IsSpecificationSetSuppressed)
                Set(Owner, true);
        }

        private void OnOwnerContentChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Both added and removed items are handled for the same event. Each item is cast to
            // IItemQuantity<Product, double> to reach its product.
            if (e.NewItems != null)
                foreach (var i in e.NewItems)
                    OnOwnerContentChange((i as IItemQuantity<Product, double>).Item, true);
            if (e.OldItems != null)
                foreach (var i in e.OldItems)
                    OnOwnerContentChange((i as IItemQuantity<Product, double>).Item, false);
        }

        private void RegisterOwnerContentSpecificationSetCompleted(bool register)
        {
            var owner = Owner;
            if (owner == null)
                return;

            for (int i = 0; i < owner.Content.Count; i++)
            {
                var spc = owner.Content[i].Item.Specification;
                if (spc != null)
                {
                    // Removing the handler before adding it keeps repeated registration from
                    // attaching it twice.
                    spc.SpecificationSetCompleted -= OnContentSpecificationSetCompleted;
                    if (register)
                        spc.SpecificationSetCompleted += OnContentSpecificationSetCompleted;
                }
            }
        }

        /// <summary>
        /// Adds the stored connections and ports to the lists the constructor created. Missing
        /// values are skipped, and for connections so are empty ones.
        /// </summary>
        public abstract class Activator : ContextualSpecification.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                CompoundSpecificationWithPorts spcs = item as CompoundSpecificationWithPorts;

                var internalConnections = data.GetPropertyValue("_internalConnections") as IEnumerable<IConnection>;
                if (!internalConnections.IsNullOrEmpty())
                    spcs._internalConnections.Add(internalConnections);

                var ports = data.GetPropertyValue("_productPorts") as IEnumerable<IConnectionPort>;
                if (ports != null)
                    spcs._productPorts.Add(ports);
            }
        }
    }
}
