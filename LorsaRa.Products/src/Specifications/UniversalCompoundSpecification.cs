/*
 * A compound specification whose content is defined by a list of ConnectionData entries. Each
 * entry either links a port on one product to a port on another, or is a singleton that holds a
 * product with no connection. ConnectComponents turns the resolvable entries into flow connections
 * and drops the rest. It then exposes as compound ports those component ports that are not tagged
 * on both their input and output side. After connections are updated, the owner's weight and its
 * width, height and depth are recomputed. The data class keeps the entry list, removes a product's
 * singleton once that product appears in another added entry, and serializes and clones the list
 * with products and ports remapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Products.Specifications
{
    public abstract class UniversalCompoundSpecification : CompoundSpecificationWithPorts
    {
        #region properties

        /// <summary>
        /// Typed view of the base data; the getter returns null if the base holds some other data
        /// type.
        /// </summary>
        public UniversalCompoundSpecificationData Data
        {
            get { return base.Data as UniversalCompoundSpecificationData; }
            set { base.Data = value; }
        }

        public override string Name => Products.Properties.Resources.UniversalCompoundSpecification_Name;

        #endregion

        #region methods

        /// <summary>
        /// Given a port of a universal compound product, follows that port's first connection and
        /// returns the port at its other end. The out flag tells whether the given port was the
        /// connection's input. Example: for a connection whose Output is the given port,
        /// portIsInputPort is false and connection.Input is returned. If there is no connection,
        /// the result is null and the flag is false.
        /// </summary>
        public IConnectionPort GetPortOfFirstOrLastContentProduct(IConnectionPort port, out bool portIsInputPort)
        {
            // A null port throws here before its owner is read, as does a port whose owning
            // product has a different specification type.
            if (port == null || !((port.Owner as Product).Specification is UniversalCompoundSpecification))
            {
                throw new ArgumentException("Given port is invalid or it's not a port of universal compbound unit");
            }

            var connection = port.Connections.FirstOrDefault(c => c.Input == port || c.Output == port);
            portIsInputPort = false;
            if (connection == null) { return null; }
            portIsInputPort = connection.Input == port;
            if (!portIsInputPort) { return connection.Input; }
            return connection.Output;
        }

        /// <summary>
        /// Virtual so subclasses can build a derived ConnectionData; CreateBypass goes through it
        /// too.
        /// </summary>
        public virtual UniversalCompoundSpecificationData.ConnectionData CreateConnectionData(Product inputProduct, IConnectionPort inputProductPort, Product outputProduct, IConnectionPort outputProductPort) => new UniversalCompoundSpecificationData.ConnectionData(inputProduct, inputProductPort, outputProduct, outputProductPort);

        /// <summary>
        /// Builds one entry spanning a chain: it takes the input side of first and the output side
        /// of last. Example: A→B and B→C give A→C, skipping B.
        /// </summary>
        public UniversalCompoundSpecificationData.ConnectionData CreateBypass(UniversalCompoundSpecificationData.ConnectionData first, UniversalCompoundSpecificationData.ConnectionData last)
        {
            return CreateConnectionData(first.InputProduct, first.InputProductPort, last.OutputProduct, last.OutputProductPort);
        }

        /// <summary>
        /// Each product connection gets only a default FlowConnectionReactor, with no region
        /// reactor and no processors.
        /// </summary>
        protected virtual IConnection CreateConnection(UniversalCompoundSpecificationData.ConnectionData connectionData) => this.Connect(connectionData.InputProductPort, connectionData.OutputProductPort, new IConnectionReactor[] { new LorsaRa.Physics.Flows.Connections.FlowConnectionReactor() });

        protected override void ConnectComponents(IList<IConnection> connections, IList<IConnectionPort> ports)
        {
            UniversalCompoundSpecificationData data = this.Data;
            // Singletons are skipped because they have no ports to connect. An entry whose port id
            // no longer resolves is removed from the data itself, and i is stepped back so the
            // entry that shifts into slot i is not skipped. Example: entries [E0, E1, E2] with E1
            // unresolved; E1 is removed at i = 1, i becomes 0, and the loop's i++ visits E2 at
            // index 1.
            for (int i = 0; i < data.ProductConnectionsData.Count; i++)
            {
                UniversalCompoundSpecificationData.ConnectionData cd = data.ProductConnectionsData[i];
                if (!cd.IsSingleton)
                {
                    if (cd.InputProductPort == null || cd.OutputProductPort == null)
                    {
                        data.ProductConnectionsData.RemoveAt(i);
                        i--;
                    }
                    else { connections.Add(this.CreateConnection(cd)); }
                }
            }

            // Content is the distinct set of products from all remaining entries, singletons
            // included.
            foreach (Product component in data.ProductContent)
            {
                var componentPorts = component.Ports();
                if (componentPorts != null)
                {
                    foreach (var port in componentPorts)
                    {
                        // tagScore starts at 2 and loses at most one point per side: one if any
                        // input connection carries a non-empty flow tag, one if any output
                        // connection does. Example: a tagged input and an untagged output leave 1,
                        // so the port is exposed; tags on both sides leave 0 and the port stays
                        // internal.
                        int tagScore = 2;
                        foreach (var c in port.InputConnections)
                        {
                            if (!string.IsNullOrEmpty(c.FlowConnectionTag()))
                            {
                                tagScore--;
                                break;
                            }
                        }

                        foreach (var c in port.OutputConnections)
                        {
                            if (!string.IsNullOrEmpty(c.FlowConnectionTag()))
                            {
                                tagScore--;
                                break;
                            }
                        }

                        // The Contains check keeps a port from being listed twice.
                        if (tagScore > 0 && !ports.Contains(port)) { ports.Add(port); }
                    }
                }
            }
        }

        protected override void UpdateComponentConnections()
        {
            base.UpdateComponentConnections();
            // Weight and dimensions are refreshed only after the base has rebuilt the component
            // connections.
            RecomputeWeight();
            RecomputeDimensions();
        }

        /// <summary>
        /// The owner's weight becomes the sum of the distinct content products' weights. It is 0
        /// when there is no data or no content.
        /// </summary>
        private void RecomputeWeight()
        {
            double totalWeight = 0;
            if (Data != null)
            {
                foreach (var component in Data.ProductContent)
                {
                    totalWeight += component.Weight();
                }
            }
            Owner.SetWeight(totalWeight);
        }

        /// <summary>
        /// Size comes from the bounding box of the owner's appearance tagged
        /// "AppearanceTag_3DModel". X1, X2 and X3 map to width, height and depth. A missing
        /// appearance, a non-Vector3 appearance or a null bounding box sets all three to 0.
        /// </summary>
        private void RecomputeDimensions()
        {
            ProductSceneNodeAppearance<Vector3> appearance = Owner.Appearances.FirstOrDefault(a => ("AppearanceTag_3DModel").Equals(a.Tag)) as ProductSceneNodeAppearance<Vector3>;
            if (appearance != null)
            {
                BoundingBox boundingBox = appearance.SceneNode.GetBoundingBox(true, true, null);

                if (boundingBox == null)
                {
                    Owner.SetWidth(0);
                    Owner.SetHeight(0);
                    Owner.SetDepth(0);
                    return;
                }

                Vector3 size = boundingBox.Size;
                Owner.SetWidth(size.X1);
                Owner.SetHeight(size.X2);
                Owner.SetDepth(size.X3);
                return;
            }

            Owner.SetWidth(0);
            Owner.SetHeight(0);
            Owner.SetDepth(0);
        }
        #endregion
    }

    /// <summary>
    /// Holds the entry list behind a UniversalCompoundSpecification and registers it as a property,
    /// so it takes part in serialization and cloning.
    /// </summary>
    public class UniversalCompoundSpecificationData : CompoundSpecificationData
    {
        #region properties

        #region static

        public static readonly IProperty ProductConnectionsDataProperty;

        static UniversalCompoundSpecificationData()
        {
            ProductConnectionsDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<UniversalCompoundSpecificationData>("ProductConnectionsData", true, false, null);
            // Marks the property as not read-only and its value as not read-only, while
            // IsReadOnlyValueAccess is set to true.
            Metadata.IsReadOnly[ProductConnectionsDataProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[ProductConnectionsDataProperty.Metadata] = false;
            Metadata.IsReadOnlyValueAccess[ProductConnectionsDataProperty.Metadata] = true;
        }
        #endregion

        /// <summary>
        /// Change notifications from this list drive RemoveSingletons, so the handler must stay
        /// attached to whichever list instance the object holds.
        /// </summary>
        private INotifyChangeList<ConnectionData> _productConnectionsData;
        #endregion

        #region constructors

        public UniversalCompoundSpecificationData()
        {
            // The handler is attached in the constructor, so entries added later, including by the
            // deserialization activator, pass through OnConnectionsDataChanged.
            _productConnectionsData = new NotifyChangeList<ConnectionData>(false);
            _productConnectionsData.CollectionChanged += OnConnectionsDataChanged;
        }
        #endregion

        #region methods

        /// <summary>
        /// Takes both products of every entry and removes duplicates; a singleton adds its single
        /// product once because its input and output are the same.
        /// </summary>
        public override IEnumerable<Product> ProductContent => (from data in ProductConnectionsData from product in LorsaRa.Common.Collections.Helper.ToEnumerable(data.InputProduct).Concat(new[] { data.OutputProduct }) select product).Distinct();

        public INotifyChangeList<ConnectionData> ProductConnectionsData => _productConnectionsData;

        public override IEnumerable<IProperty> AvailableProperties => base.AvailableProperties.Concat(new IProperty[] { ProductConnectionsDataProperty });

        /// <summary>
        /// A null input matches entries where the component is on either side; true matches only
        /// the input side and false only the output side.
        /// </summary>
        public IEnumerable<ConnectionData> ProductConnectionData(Product component, bool? input = null)
        {
            if (input == null) { return from cd in ProductConnectionsData where cd.InputProduct == component || cd.OutputProduct == component select cd; }
            if (input == true) { return from cd in ProductConnectionsData where cd.InputProduct == component select cd; }
            return from cd in ProductConnectionsData where cd.OutputProduct == component select cd;
        }

        /// <summary>
        /// Same three-way filter as the product overload, but it compares resolved ports. An entry
        /// whose port id no longer resolves has a null port there and so matches nothing.
        /// </summary>
        public IEnumerable<ConnectionData> ProductConnectionData(IConnectionPort connectionPort, bool? input = null)
        {
            if (input == null) { return from cd in ProductConnectionsData where cd.InputProductPort == connectionPort || cd.OutputProductPort == connectionPort select cd; }
            if (input == true) { return from cd in ProductConnectionsData where cd.InputProductPort == connectionPort select cd; }
            return from cd in ProductConnectionsData where cd.OutputProductPort == connectionPort select cd;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Only the entry list is written here; the base writes the rest.
            data.AddArray(_productConnectionsData, "ProductConnectionsData");
        }

        /// <summary>
        /// Products are cloned through a dictionary, so a product shared by several entries maps to
        /// exactly one clone and the cloned entries keep the same topology. Ports are remapped by
        /// position: the index of the original port in its product's Ports() picks the port at the
        /// same index in the clone, and that port's Id is stored. This assumes a clone lists its
        /// ports in the same order.
        /// </summary>
        protected override object DoClone(object context)
        {
            UniversalCompoundSpecificationData clonedData = base.DoClone(context) as UniversalCompoundSpecificationData;
            NotifyChangeList<ConnectionData> clonedConnectionsDataList = new NotifyChangeList<ConnectionData>();
            clonedData._productConnectionsData = clonedConnectionsDataList;
            Dictionary<Product, Product> clonesDictionary = new Dictionary<Product, Product>();
            foreach (ConnectionData connectionData in _productConnectionsData)
            {
                Product inputProduct = connectionData.InputProduct;
                Product outputProduct = connectionData.OutputProduct;
                Product clonedInputProduct = null;
                if (!clonesDictionary.TryGetValue(inputProduct, out clonedInputProduct)) { clonedInputProduct = inputProduct.Clone(); clonesDictionary[inputProduct] = clonedInputProduct; }
                Product clonedOutputProduct = null;
                if (!clonesDictionary.TryGetValue(outputProduct, out clonedOutputProduct)) { clonedOutputProduct = outputProduct.Clone(); clonesDictionary[outputProduct] = clonedOutputProduct; }
                if (connectionData.IsSingleton) { clonedData.ProductConnectionsData.Add(new ConnectionData(clonedInputProduct)); }
                else
                {
                    int inputIndex = inputProduct.Ports().IndexOf(connectionData.InputProductPort);
                    int outputInput = outputProduct.Ports().IndexOf(connectionData.OutputProductPort);
                    Guid clonedInputConnectionPort = clonedInputProduct.Ports().ElementAt(inputIndex).Id;
                    Guid clonedOutputConnectionPort = clonedOutputProduct.Ports().ElementAt(outputInput).Id;
                    clonedData.ProductConnectionsData.Add(new ConnectionData(clonedInputProduct, clonedInputConnectionPort, clonedOutputProduct, clonedOutputConnectionPort));
                }
            }
            // The change handler is attached only after the list is filled, so building the clone
            // does not trigger singleton removal. It is bound to the clone, not to this object.
            clonedConnectionsDataList.CollectionChanged += clonedData.OnConnectionsDataChanged;
            return clonedData;
        }

        /// <summary>
        /// Only Add is handled; removals, including those made by ConnectComponents or
        /// RemoveSingletons itself, cause no further changes.
        /// </summary>
        private void OnConnectionsDataChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        ConnectionData connectionData = item as ConnectionData;
                        RemoveSingletons(connectionData);
                    }
                    break;
            }
        }

        /// <summary>
        /// Drops every other singleton whose product is either product of the added entry. Example:
        /// with singleton(P) in the list, adding P→Q removes singleton(P). Adding a second
        /// singleton(P) removes the older one, because the check is by reference and excludes only
        /// the added entry.
        /// </summary>
        private void RemoveSingletons(ConnectionData connectionData) => _productConnectionsData.Remove(cd => cd != connectionData && cd.IsSingleton && (cd.InputProduct == connectionData.InputProduct || cd.InputProduct == connectionData.OutputProduct));
        #endregion

        #region nested types

        /// <summary>
        /// One content entry: two products with a port id on each, or a singleton that holds one
        /// product as both input and output.
        /// </summary>
        public class ConnectionData : ISerializable
        {
            #region constructors

            /// <summary>
            /// A singleton keeps the product on both sides. IsSingleton depends only on product
            /// identity, not on the port ids.
            /// </summary>
            public ConnectionData(Product product) : this(product, Guid.Empty, product, Guid.Empty) { }

            /// <summary>
            /// Port ids are read at once, so both ports must be non-null.
            /// </summary>
            public ConnectionData(Product inputProduct, IConnectionPort inputProductPort, Product outputProduct, IConnectionPort outputProductPort) : this(inputProduct, inputProductPort.Id, outputProduct, outputProductPort.Id)
            {
            }

            /// <summary>
            /// Both products are validated as non-null; port ids are stored unchecked and only
            /// resolved later.
            /// </summary>
            public ConnectionData(Product inputProduct, Guid inputProductPortID, Product outputProduct, Guid outputProductPortID)
            {
                ValidationHelper.ValidateNonNullArgument(inputProduct, nameof(inputProduct));
                ValidationHelper.ValidateNonNullArgument(outputProduct, nameof(outputProduct));
                this.InputProduct = inputProduct;
                this.InputProductPortId = inputProductPortID;
                this.OutputProduct = outputProduct;
                this.OutputProductPortId = outputProductPortID;
            }
            #endregion

            #region properties

            public Product InputProduct { get; set; }

            public Product OutputProduct { get; set; }

            public Guid InputProductPortId { get; set; }

            public Guid OutputProductPortId { get; set; }

            /// <summary>
            /// Resolved on each access by searching the product's current ports for the stored id.
            /// It is null when the product has no ports or none with that id.
            /// </summary>
            public IConnectionPort InputProductPort
            {
                get
                {
                    var inputPorts = InputProduct.Ports();
                    if (inputPorts == null) { return null; }
                    return inputPorts.FirstOrDefault(p => p.Id == InputProductPortId);
                }
            }

            public IConnectionPort OutputProductPort
            {
                get
                {
                    var outputPorts = OutputProduct.Ports();
                    if (outputPorts == null) { return null; }
                    return outputPorts.FirstOrDefault(p => p.Id == OutputProductPortId);
                }
            }

            /// <summary>
            /// The tag of the first live connection between the two resolved ports. It is null for
            /// a singleton, for an unresolved port, or when the ports are not connected.
            /// </summary>
            public virtual string FlowConnectionTag
            {
                get
                {
                    if (IsSingleton) { return null; }
                    IConnectionPort inputPort = InputProductPort;
                    IConnectionPort outputPort = OutputProductPort;
                    if (inputPort == null || outputPort == null) { return null; }

                    Common.Connections.IConnection[] connections = inputPort.ConnectionsBetweenPorts(outputPort);

                    if (!connections.IsNullOrEmpty()) { return connections.First().FlowConnectionTag(); }
                    return null;
                }
            }

            public bool IsSingleton => InputProduct == OutputProduct;

            /// <summary>
            /// False for singletons as well, because their port ids resolve to no port.
            /// </summary>
            public bool IsValid => InputProductPort != null && OutputProductPort != null;

            /// <summary>
            /// Yields the product once for a singleton and twice, input first, otherwise.
            /// </summary>
            public IEnumerable<Product> Products
            {
                get
                {
                    yield return InputProduct;
                    if (InputProduct != OutputProduct) { yield return OutputProduct; }
                }
            }

            /// <summary>
            /// Yields nothing for a singleton; otherwise both resolved ports, either of which may
            /// be null.
            /// </summary>
            public IEnumerable<IConnectionPort> ConnectionPorts
            {
                get
                {
                    if (IsSingleton) { yield break; }
                    yield return InputProductPort;
                    yield return OutputProductPort;
                }
            }

            #endregion

            #region methods

            /// <summary>
            /// Returns the side that is not the given product. If the product is on neither side,
            /// InputProduct is returned. For a singleton, the product itself comes back.
            /// </summary>
            public Product OtherProduct(Product product)
            {
                if (InputProduct != product) { return InputProduct; }
                return OutputProduct;
            }

            /// <summary>
            /// Same rule as OtherProduct, applied to freshly resolved ports. A port matching
            /// neither side yields InputProductPort.
            /// </summary>
            public IConnectionPort OtherPort(IConnectionPort port)
            {
                if (InputProductPort != port) { return InputProductPort; }
                return OutputProductPort;
            }

            /// <summary>
            /// Whatever the entry held before, both sides end up as the given product and both port
            /// ids are cleared, so the entry becomes a singleton.
            /// </summary>
            public void SetAsSingleton(Product product)
            {
                if (InputProduct == product) { OutputProduct = InputProduct; }
                else if (OutputProduct == product) { InputProduct = OutputProduct; }
                InputProduct = product;
                OutputProduct = product;
                InputProductPortId = Guid.Empty;
                OutputProductPortId = Guid.Empty;
            }

            /// <summary>
            /// Port ids are written as value types and products as references, so a product shared
            /// by several entries stays one object when loaded.
            /// </summary>
            public virtual void Serialize(ISerializationData data)
            {
                data.AddValueType(InputProductPortId, "InputProductPortId");
                data.AddValueType(OutputProductPortId, "OutputProductPortId");
                data.AddReferenceType(InputProduct, "InputProduct");
                data.AddReferenceType(OutputProduct, "OutputProduct");
            }
            #endregion

            #region nested classes

            /// <summary>
            /// Rebuilds an entry in one step through the id-based constructor, so no separate
            /// property fill is needed.
            /// </summary>
            public new class Activator : IObjectActivator
            {
                public bool CanFillProperties => false;

                public virtual object CreateObject(IDeserializationData data)
                {
                    // Both products must be present in the data; a null product makes the
                    // constructor's validation fail.
                    return new ConnectionData(data.GetPropertyValue("InputProduct") as Product, (Guid)data.GetPropertyValue("InputProductPortId"), data.GetPropertyValue("OutputProduct") as Product, (Guid)data.GetPropertyValue("OutputProductPortId"));
                }

                public void FillProperties(IDeserializationData data, object item)
                {
                    //Nothing to do because all properties are set in constructor
                }
            }
            #endregion
        }

        /// <summary>
        /// Creates an empty data object, lets the base fill the inherited properties, then adds the
        /// saved entries.
        /// </summary>
        public new class Activator : CompoundSpecificationData.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new UniversalCompoundSpecificationData();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var connections = data.GetPropertyValue("ProductConnectionsData") as IEnumerable<ConnectionData>;
                // The entries are added to the list whose change handler was attached in the
                // constructor; a missing or non-matching value leaves the list empty.
                if (connections != null) { (item as UniversalCompoundSpecificationData).ProductConnectionsData.Add(connections); }
            }
        }
        #endregion
    }
}
