/*
 * A base for specifications that own connection ports and can look a port up by its Guid. When
 * contexts are set, they are also pushed to every connection reached from the owning product's
 * ports, through a per-connection hook. That hook does nothing here and is meant to be overridden.
 * Clearing a product also clears its ports property value.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Contexts;
using LorsaRa.Math.Connections;

namespace LorsaRa.Products.Specifications
{
    public abstract class SpecificationWithPorts : ContextualSpecification, IValueWithIdProvider<IConnectionPort, System.Guid>
    {
        #region methods
        public System.Guid GetValueId(IConnectionPort value) => value.Id;

        public abstract IList<IConnectionPort> Ports { get; }

        /// <summary>
        /// The lookup scans Ports linearly and takes the first port with the id. If throwException
        /// is true and no port matches, First throws InvalidOperationException; otherwise value
        /// becomes null and the result is false.
        /// </summary>
        public bool GetValue(System.Guid id, out IConnectionPort value, bool throwException)
        {
            var collection = from p in Ports where p.Id == id select p;
            if (throwException) { value = collection.First(); }
            else { value = collection.FirstOrDefault(); }

            return value != null;
        }

        public override void Clear(Product product)
        {
            base.Clear(product);
            product.ClearValue(LorsaRa.Products.Helper.PortsProperty);
        }

        protected override void SetContexts(IContext<string>[] contexts)
        {
            base.SetContexts(contexts);
            // Runs after the base has stored the contexts, so connection handlers see the same
            // set.
            SetContextsToConnections(contexts);
        }

        /// <summary>
        /// Walks the ports stored on the owning product rather than the Ports property. It returns
        /// early when the specification has no owner or the product has no ports.
        /// </summary>
        protected void SetContextsToConnections(IContext<string>[] contexts)
        {
            Product product = this.Owner;
            if (product == null) { return; }

            var ports = LorsaRa.Products.Helper.Ports(product);
            if (ports.IsNullOrEmpty()) { return; }

            var connectionPaths = new List<ConnectionPath>();
            var inputs = new List<IConnectionPort>();
            // Fills connectionPaths and inputs from the ports; both lists are then walked to reach
            // each connection.
            LorsaRa.Common.Connections.Helper.FindInputsAndOutputs(ports, connectionPaths, inputs);

            foreach (var connectionPath in connectionPaths)
            {
                foreach (var connection in connectionPath.Connections)
                {
                    SetContextsToConnection(connection, contexts);
                }
            }

            if (inputs != null)
            {
                foreach (var input in inputs)
                {
                    foreach (var connection in input.Connections)
                    {
                        SetContextsToConnection(connection, contexts);
                    }
                }
            }
        }

        /// <summary>
        /// Per-connection hook called for every connection found above; the base does nothing.
        /// </summary>
        protected virtual void SetContextsToConnection(IConnection connection, IContext<string>[] contexts)
        {
        }
        #endregion
    }
}
