/*
 * Collects the product library's extension methods, property registrations and activator
 * registrations in one static class. The static constructor runs InitProperties once.
 * InitProperties registers each DynamicProperty field and gives most of them a name, group, unit
 * and format. The typed getters and setters below read and write those fields, and the
 * context-dependent ones do so per context string. Appearance lookups find a product's
 * schema-symbol or 3D scene node by tag, and the transform helpers move such a node together with
 * the orientation data stored on its ports. ConnectModel3DNodes builds on those helpers,
 * SequenceConnectProducts chains products by connecting each output port to the next input port,
 * and Disconnect and ProductsBetweenPorts undo or inspect such chains.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Physics;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Products.Specifications;
using LorsaRa.Products.Specifications.Flows;
using System;
using System.Linq;
using System.Collections.Generic;
using LorsaRa.Math;
using LorsaRa.Common.Specifications;
using LorsaRa.Products.Conditions;
using LorsaRa.Products.Connections;

namespace LorsaRa.Products
{
    /// <summary>
    /// Static class providing additional helper methods.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Tag that marks an appearance as the product's 3D model. Model3DAppearance compares it
        /// with string.Equals against each appearance's Tag, so the match is ordinal and
        /// case-sensitive.
        /// </summary>
        public const string AppearanceTag_3DModel = "AppearanceTag_3DModel";
        /// <summary>
        /// Tag that marks the schema-symbol appearance. SchemaSymbolAppearance matches it the same
        /// way as the 3D tag.
        /// </summary>
        public const string AppearanceTag_SchemaSymbol = "AppearanceTag_SchemaSymbol";

        #region DynamicProperty registration
        /// <summary>
        /// Dynamic property which holds serialized port.
        /// </summary>
        public static DynamicProperty Appearance3DModelPortDataProperty;
        /// <summary>
        /// Holds a port's 2D orientation data for the schema symbol. AppearanceSchemaSymbolPortData
        /// reads it, and TransformSchemaSymbol transforms it along with the symbol node. Like the
        /// 3D counterpart, it is registered context-independent with a null default and gets no
        /// display metadata.
        /// </summary>
        public static DynamicProperty AppearanceSchemaSymbolPortDataProperty;
        /// <summary>
        /// These fields are null until InitProperties assigns them. Because Helper has an explicit
        /// static constructor that calls it, the first access to any member of Helper triggers
        /// registration, so callers see the fields already set.
        /// </summary>
        public static DynamicProperty KindProperty;
        public static DynamicProperty InvestorProperty;
        public static DynamicProperty DocumentCodeProperty;
        public static DynamicProperty WeightProperty;
        public static DynamicProperty WidthProperty;
        public static DynamicProperty HeightProperty;
        public static DynamicProperty DepthProperty;
        public static DynamicProperty LengthProperty;
        public static DynamicProperty VolumeProperty;
        public static DynamicProperty PortsProperty;
        public static DynamicProperty RevolutionsProperty;
        /// <summary>
        /// The Immediate fields are registered with isContextIndependent false. The accessors shown
        /// for them call ForContext with a context string, so each context keeps its own value,
        /// while the plain counterparts hold a single value per item.
        /// </summary>
        public static DynamicProperty ImmediateRevolutionsProperty;
        public static DynamicProperty ImmediateInputPowerProperty;
        public static DynamicProperty InputPowerProperty;
        public static DynamicProperty OutputPowerProperty;
        public static DynamicProperty MaterialProperty;
        public static DynamicProperty DataSheetsUrisProperty;
        public static DynamicProperty TorqueProperty;
        public static DynamicProperty EfficiencyProperty;
        public static DynamicProperty LifetimeProperty;
        public static DynamicProperty HangingHeightProperty;
        public static DynamicProperty MemoProperty;
        public static DynamicProperty ProducerProperty;

        /// <summary>
        /// Registered in InitProperties with CloneBehavior CopyReference, so a cloned owner refers
        /// to the same Group array instead of getting its own copy.
        /// </summary>
        public static DynamicProperty GroupsProperty;
        public static DynamicProperty RatedCurrentProperty;
        public static DynamicProperty ImmediateCurrentProperty;
        public static DynamicProperty RatedVoltageProperty;
        public static DynamicProperty ImmediateVoltageProperty;
        public static DynamicProperty VoltageFrequencyProperty;
        public static DynamicProperty ImmediateFrequencyProperty;
        public static DynamicProperty SpoolVoltageProperty;
        public static DynamicProperty ShortCircuitCurrentProperty;
        public static DynamicProperty FaultCurrentProperty;
        public static DynamicProperty UsesNeutralWireProperty;
        public static DynamicProperty IPCodeProperty;
        /// <summary>
        /// The product position; the application registers it, so it is looked up by its name.
        /// </summary>
        public static DynamicProperty PositionProperty => DynamicProperty.FromFullName(DynamicProperty.GetFullName("Position", typeof(DynamicProperties)), false, true);

        /// <summary>
        /// Stays true until InitProperties has registered everything; after that, further calls
        /// return at once. If a registration throws part way, the flag stays true and a later call
        /// starts again from the first registration.
        /// </summary>
        static private  bool _initProperties = true;
        /// <summary>
        /// Runs InitProperties before Helper is first used. An outside call to
        /// Helper.InitProperties therefore first triggers this constructor and then returns at the
        /// guard. An exception escaping this constructor turns every later use of Helper into a
        /// TypeInitializationException.
        /// </summary>
        static Helper()
        {
            InitProperties();
        }
        #endregion

        #region Scene nodes

        /// <summary>
        /// Gets schema symbol appearance instance associated with product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <returns>Schema symbol appearance instance if found; otherwise null.</returns>
        public static SceneNodeAppearance<Vector2> SchemaSymbolAppearance(this Product product)
        {
            // A null product gives null instead of throwing, but product.Appearances itself is
            // indexed without a null check.
            if (product == null)
                return null;
            // Scans the list in order and stops at the first appearance whose Tag matches. If that
            // match is not a SceneNodeAppearance<Vector2>, the as cast yields null and any later
            // matching entries are never looked at.
            for (int i = 0; i < product.Appearances.Count; i++)
            {
                var item = product.Appearances[i];
                // item?.Tag lets null entries through harmlessly: Equals(null) is false, so they
                // are skipped.
                if (AppearanceTag_SchemaSymbol.Equals(item?.Tag))
                    return item as SceneNodeAppearance<Vector2>;
            }
            return null;
        }
        /// <summary>
        /// Gets schema symbol appearance node associated with product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <returns>Schema symbol appearance node if found; otherwise null.</returns>
        public static ISceneNode<Vector2> SchemaSymbolNode(this Product product)
        {
            // Gives null both for a null product and when no schema-symbol appearance exists. The
            // extension call tolerates a null product, and ?. stops before reading SceneNode.
            return product.SchemaSymbolAppearance()?.SceneNode;
        }

        /// <summary>
        /// Gets 3D appearance instance associated with product.
        /// </summary>
        /// <typeparam name="T">Appearance type.</typeparam>
        /// <param name="appearances">Product appearances.</param>
        /// <returns>3D appearance instance if found; otherwise null.</returns>
        public static SceneNodeAppearance<Vector3> Model3DAppearance<T>(this AppearanceList<T> appearances)
            where T : IAppearance
        {
            // Same first-match scan as SchemaSymbolAppearance, but over any AppearanceList and for
            // the 3D tag. A null list gives null.
            if (appearances == null)
                return null;
            for (int i = 0; i < appearances.Count; i++)
            {
                var item = appearances[i];
                // A tagged entry that is not a SceneNodeAppearance<Vector3> ends the search with
                // null, as in the 2D lookup.
                if (AppearanceTag_3DModel.Equals(item?.Tag))
                    return item as SceneNodeAppearance<Vector3>;
            }
            return null;
        }
        /// <summary>
        /// Gets 3D appearance appearance node associated with product.
        /// </summary>
        /// <typeparam name="T">Appearance type.</typeparam>
        /// <param name="appearances">Product appearance.</param>
        /// <returns>3D appearance appearance node if found; otherwise null.</returns>
        public static ISceneNode<Vector3> Model3DNode<T>(this AppearanceList<T> appearances)
            where T : IAppearance
        {
            // Null for a null list, for a list with no tagged entry, or for a tagged entry of
            // another type. Callers that go on to use the node have to expect this.
            return appearances.Model3DAppearance()?.SceneNode;
        }

        /// <summary>
        /// True when any connection entering the port has the product's specification as its Owner
        /// (compared with ==). The port must not be null. A null or empty InputConnections returns
        /// false before product is touched, so a null product only throws once there is a
        /// connection to compare.
        /// </summary>
        public static bool IsInput(this Product product, IConnectionPort port)
        {
            var connections = port.InputConnections;
            if (connections.IsNullOrEmpty())
                return false;
            foreach (var connection in connections)
            {
                if (connection.Owner == product.Specification)
                    return true;
            }
            return false;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Registers each property and then attaches metadata to it: the chained assignment stores
        /// the new property first, then the Metadata setters work on property.Metadata. Although
        /// public, by the time outside code can call it the static constructor has already run it,
        /// so the guard makes such calls no-ops.
        /// </summary>
        public static void InitProperties()
        {
            if(!_initProperties)
                return;
            // The two port-orientation properties get a null default, are context-independent, and
            // receive no name or group metadata, unlike everything registered after them.
            Appearance3DModelPortDataProperty = DynamicProperty.Register<PortOrientation<Vector3>>(
                name: "Appearance3DModelPortData",
                defaultValue: null,
                isContextIndependent: true);
            AppearanceSchemaSymbolPortDataProperty = DynamicProperty.Register<PortOrientation<Vector2>>(
                name: "AppearanceSchemaSymbolPortData",
                defaultValue: null,
                isContextIndependent: true);

            // Scratch reference. Each chained assignment below puts the newly registered property
            // both in its static field and in this local, so the following Metadata lines can
            // address it without repeating the field name.
            DynamicProperty property;
            // Group captions shared by several properties. Each ResourceValue is built once and
            // the same instance is handed to every Metadata.Group.SetValue that uses it. There is
            // no local for Group_Physical, so those properties fetch their group through
            // ResourceValue<string>.GetValue instead.
            var general = new ResourceValue<string>("Group_General");
            var technical = new ResourceValue<string>("Group_Technical");
            var dimention = new ResourceValue<string>("Group_Dimensions");
            var bussines = new ResourceValue<string>("Group_Business");
            var electric = new ResourceValue<string>("Group_Electrical");

            // Multi-culture text properties use SortPath "Current", naming the member path to sort
            // by rather than the IMultiCulture object itself.
            KindProperty = property = DynamicProperty.Register<IMultiCulture<string>>("Kind", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Kind"));
            Metadata.Group.SetValue(property.Metadata, technical);
            Metadata.SortPath[property.Metadata] = "Current";

            // Subject-valued properties such as Investor and Producer sort by the deeper path
            // Text.Current. Investor takes its technical group through GetValue rather than
            // through the technical local.
            InvestorProperty = property = DynamicProperty.Register<Subject>("Investor", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Investor"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
            Metadata.SortPath[property.Metadata] = "Text.Current";

            DocumentCodeProperty = property = DynamicProperty.Register<string>("DocumentCode", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("DocumentCode"));
            Metadata.Group.SetValue(property.Metadata, technical);

            // Numeric physical quantities share one pattern. The default is 0, the write coercion
            // is built from the bound 0 with ComparisonOperators.GreaterThan, and a Quality names
            // the SI unit of the stored number. Weight is kept in kilograms.
            WeightProperty = property =
                DynamicProperty.Register<double>("Weight", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Weight"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Kilogram;

            // Width, Height, Depth and Length all use the dimensions group and meters. Volume
            // further down uses cubic meters in the physical group.
            WidthProperty = property =
                DynamicProperty.Register<double>("Width", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Width"));
            Metadata.Group.SetValue(property.Metadata, dimention);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Meter;

            HeightProperty = property =
                DynamicProperty.Register<double>("Height", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Height"));
            Metadata.Group.SetValue(property.Metadata, dimention);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Meter;

            DepthProperty = property =
                DynamicProperty.Register<double>("Depth", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Depth"));
            Metadata.Group.SetValue(property.Metadata, dimention);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Meter;

            LengthProperty = property =
                DynamicProperty.Register<double>("Length", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Length"));
            Metadata.Group.SetValue(property.Metadata, dimention);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Meter;

            VolumeProperty = property =
                DynamicProperty.Register<double>("Volume", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Volume"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.CubicMeter;

            // Ports() and SetPorts() read and write this list, and SequenceConnectProducts and
            // Disconnect take a product's ports from it. IsSortable is false for it, as it is for
            // Groups.
            PortsProperty = property = DynamicProperty.Register<IList<IConnectionPort>>("Ports", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Ports"));
            Metadata.Group.SetValue(property.Metadata, technical);
            Metadata.IsSortable[property.Metadata] = false;

            // Revolutions keeps Quality in revolutions per second and DisplayQuality in
            // revolutions per minute. With format F0 (no decimals), a stored 25 corresponds to a
            // displayed 1500.
            RevolutionsProperty = property =
                DynamicProperty.Register<double>("Revolutions", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Revolutions"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.NumberFormat[property.Metadata] = "F0";
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.RevolutionsPerSecond;
            Metadata.DisplayQuality[property.Metadata] = Common.Qualities.Units.RevolutionsPerMinute;

            // Context-dependent twin of Revolutions with the same units and format.
            // ImmediateRevolutions and SetImmediateRevolutions reach it through ForContext.
            ImmediateRevolutionsProperty = property =
                DynamicProperty.Register<double>("ImmediateRevolutions", 0d, isContextIndependent: false, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ImmediateRevolutions"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.NumberFormat[property.Metadata] = "F0";
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.RevolutionsPerSecond;
            Metadata.DisplayQuality[property.Metadata] = Common.Qualities.Units.RevolutionsPerMinute;

            // InputPower and its immediate twin are formatted with one decimal (F1). OutputPower
            // gets no NumberFormat entry.
            InputPowerProperty = property =
                DynamicProperty.Register<double>("InputPower", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("InputPower"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Watt;
            Metadata.NumberFormat[property.Metadata] = "F1";

            ImmediateInputPowerProperty = property =
                DynamicProperty.Register<double>("ImmediateInputPower", 0d, isContextIndependent: false, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ImmediateInputPower"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.NumberFormat[property.Metadata] = "F1";
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Watt;

            OutputPowerProperty = property =
                DynamicProperty.Register<double>("OutputPower", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("OutputPower"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Watt;

            // Material holds a nested DynamicProperties object and sorts by its Name.Current path.
            MaterialProperty = property = DynamicProperty.Register<DynamicProperties>("Material", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Material"));
            Metadata.Group[property.Metadata] = ResourceValue<string>.GetValue("Group_Physical");
            Metadata.SortPath[property.Metadata] = "Name.Current";

            // Registered under the name DataSheetsUris but captioned with the DataSheets resource
            // key. DataSheetUris and SetDataSheetUris read and write it.
            DataSheetsUrisProperty = property = DynamicProperty.Register<IEnumerable<IMultiCulture<INamedUri>>>("DataSheetsUris", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("DataSheets"));
            Metadata.Group.SetValue(property.Metadata, bussines);

            // Torque, and HangingHeight further down, are registered without a write coercion,
            // unlike the other numeric quantities in this method.
            TorqueProperty = property = DynamicProperty.Register<double>("Torque", 0d);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Torque_Name"));
            Metadata.Group.SetValue(property.Metadata, technical);
            Metadata.NumberFormat[property.Metadata] = "F0";
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.NewtonMeter;

            EfficiencyProperty = property =
                DynamicProperty.Register<double>("Efficiency", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Efficiency"));
            Metadata.Group.SetValue(property.Metadata, technical);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Effectivity;

            // Lifetime is stored in seconds and displayed in hours, so 7200 corresponds to 2. Both
            // IsReadOnly and IsReadOnlyValueAccess are set, and this class offers no setter for
            // it.
            LifetimeProperty = property =
                DynamicProperty.Register<double>("Lifetime", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Lifetime"));
            Metadata.Group.SetValue(property.Metadata, technical);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Second;
            Metadata.DisplayQuality[property.Metadata] = Common.Qualities.Units.Hour;
            Metadata.IsReadOnly[property.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[property.Metadata] = true;

            HangingHeightProperty = property = DynamicProperty.Register<double>("HangingHeight", 0d);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("HangingHeight"));
            Metadata.Group.SetValue(property.Metadata, dimention);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Meter;

            // Memo is the only property in the general group apart from Groups.
            MemoProperty = property = DynamicProperty.Register<IMultiCulture<string>>("Memo", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Memo"));
            Metadata.Group.SetValue(property.Metadata, general);
            Metadata.SortPath[property.Metadata] = "Current";

            ProducerProperty = property = DynamicProperty.Register<Subject>("Producer", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Producer"));
            Metadata.Group.SetValue(property.Metadata, bussines);
            Metadata.SortPath[property.Metadata] = "Text.Current";

            // Electrical quantities follow the numeric pattern in the electrical group. Voltages
            // and frequencies use F0, RatedCurrent uses F1, and its ImmediateCurrent twin uses F0.
            RatedVoltageProperty = property =
                DynamicProperty.Register<double>("RatedVoltage", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("RatedVoltage"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Volt;
            Metadata.NumberFormat[property.Metadata] = "F0";

            // ImmediateVoltage and ImmediateFrequency are context-dependent like the other
            // Immediate fields, but this class has no accessor methods for them.
            ImmediateVoltageProperty = property =
                DynamicProperty.Register<double>("ImmediateVoltage", 0d, isContextIndependent: false, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ImmediateVoltage"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Volt;
            Metadata.NumberFormat[property.Metadata] = "F0";

            VoltageFrequencyProperty = property =
                DynamicProperty.Register<double>("VoltageFrequency", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("VoltageFrequency"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Hertz;
            Metadata.NumberFormat[property.Metadata] = "F0";

            ImmediateFrequencyProperty = property =
                DynamicProperty.Register<double>("ImmediateFrequency", 0d, isContextIndependent: false, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ImmediateFrequency"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Hertz;
            Metadata.NumberFormat[property.Metadata] = "F0";

            RatedCurrentProperty = property =
                DynamicProperty.Register<double>("RatedCurrent", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("RatedCurrent"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Ampere;
            Metadata.NumberFormat[property.Metadata] = "F1";

            ImmediateCurrentProperty = property =
                DynamicProperty.Register<double>("ImmediateCurrent", 0d, isContextIndependent: false, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ImmediateCurrent"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Ampere;
            Metadata.NumberFormat[property.Metadata] = "F0";

            SpoolVoltageProperty = property =
                DynamicProperty.Register<double>("SpoolVoltage", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("SpoolVoltage"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Derived.Volt;

            ShortCircuitCurrentProperty = property =
                DynamicProperty.Register<double>("ShortCircuitCurrent", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("ShortCircuitCurrent"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Ampere;

            FaultCurrentProperty = property =
                DynamicProperty.Register<double>("FaultCurrent", 0d, coerceWriteValue: DynamicProperty.CoerceWriteValidate(0d, ComparisonOperators.GreaterThan));
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("FaultCurrent"));
            Metadata.Group.SetValue(property.Metadata, electric);
            Metadata.Quality[property.Metadata] = Common.Qualities.SI.Base.Ampere;

            // A plain bool defaulting to false, with only name and group metadata.
            UsesNeutralWireProperty = property = DynamicProperty.Register<bool>("UsesNeutralWire", false);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("UsesNeutralWire"));
            Metadata.Group.SetValue(property.Metadata, electric);

            IPCodeProperty = property = DynamicProperty.Register<string>("IPCode", null);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("IPCode"));
            Metadata.Group.SetValue(property.Metadata, electric);

            // Registered through the positional Register overload rather than named arguments. Its
            // CloneBehavior is set on the field right after registration.
            GroupsProperty = property = DynamicProperty.Register<Group[]>("Groups", null, true, null, false);
            GroupsProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CopyReference;
            Metadata.Group.SetValue(property.Metadata, general);
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("Groups"));
            Metadata.IsSortable[property.Metadata] = false;

            // Cleared only after every registration above has succeeded; that is what turns later
            // calls into no-ops at the guard.
            _initProperties = false;
        }
        #endregion

        #region IHaveDynamicProperties
        /// <summary>
        /// Casts with as, so a product whose Specification is not a T, or is null, gives null
        /// rather than an exception.
        /// </summary>
        public static T Specification<T>(this Product product)
             where T : class, ISpecification<Product>
        {
            return product.Specification as T;
        }
        #endregion

        #region DynamicProperties
        /// <summary>
        /// as gives null both when the property is unset and when it holds something other than an
        /// IList&lt;IConnectionPort&gt;. Disconnect treats null as "no ports", and
        /// SequenceConnectProducts filters such products out.
        /// </summary>
        public static IList<IConnectionPort> Ports(this DynamicProperties product)
        {
            return product[PortsProperty] as IList<IConnectionPort>;
        }
        /// <summary>
        /// Stores the list object itself, so later Ports() calls return this same list.
        /// </summary>
        public static void SetPorts(this DynamicProperties product, IList<IConnectionPort> ports)
        {
            product[PortsProperty] = ports;
        }
        #endregion

        #region IHaveDynamicProperties

        /// <summary>
        /// Gets volume of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Volume (double).</returns>
        public static double Volume(this IHaveDynamicProperties item)
        {
            // Each getter and setter in this region is a thin typed wrapper over one registered
            // property. No checks happen here; writes go straight to SetValue with the property as
            // registered in InitProperties.
            return item.Value<double>(VolumeProperty);
        }
        /// <summary>
        /// Sets volume to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="volume">Volume value.</param>
        public static void SetVolume(this IHaveDynamicProperties item, double volume)
        {
            item.SetValue(VolumeProperty, volume);
        }

        /// <summary>
        /// Reads the length through LengthProperty, which is stored in meters.
        /// </summary>
        public static double Length(this IHaveDynamicProperties item)
        {
            return item.Value<double>(LengthProperty);
        }

        /// <summary>
        /// Sets length to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="length">Length value.</param>
        public static void SetLength(this IHaveDynamicProperties item, double length)
        {
            item.SetValue(LengthProperty, length);
        }

        /// <summary>
        /// Gets width of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Width (double).</returns>
        public static double Width(this IHaveDynamicProperties item)
        {
            return item.Value<double>(WidthProperty);
        }
        /// <summary>
        /// Sets width to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="width">Width value.</param>
        public static void SetWidth(this IHaveDynamicProperties item, double width)
        {
            item.SetValue(WidthProperty, width);
        }

        /// <summary>
        /// Gets depth of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Depth (double).</returns>
        public static double Depth(this IHaveDynamicProperties item)
        {
            return item.Value<double>(DepthProperty);
        }
        /// <summary>
        /// Sets depth to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="depth">Depth value.</param>
        public static void SetDepth(this IHaveDynamicProperties item, double depth)
        {
            item.SetValue(DepthProperty, depth);
        }

        /// <summary>
        /// Gets weight of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Weight (double).</returns>
        public static double Weight(this IHaveDynamicProperties item)
        {
            return item.Value<double>(WeightProperty);
        }
        /// <summary>
        /// Sets weight to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="weight">Weight value.</param>
        public static void SetWeight(this IHaveDynamicProperties item, double weight)
        {
            item.SetValue(WeightProperty, weight);
        }

        /// <summary>
        /// Gets height of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Height (double).</returns>
        public static double Height(this IHaveDynamicProperties item)
        {
            return item.Value<double>(HeightProperty);
        }

        /// <summary>
        /// Sets height to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="height">Height value.</param>
        public static void SetHeight(this IHaveDynamicProperties item, double height)
        {
            item.SetValue(HeightProperty, height);
        }

        /// <summary>
        /// Orientation data live on the port itself as a context-independent value registered with
        /// a null default. The transform helpers and ConnectModel3DNodes check the result for null
        /// before using it.
        /// </summary>
        public static PortOrientation<Vector3> Appearance3DModelPortData(this IConnectionPort port)
        {
            return port.Value<PortOrientation<Vector3>>(Appearance3DModelPortDataProperty);
        }
        public static void SetAppearance3DModelPortData(this IConnectionPort port, PortOrientation<Vector3> data)
        {
            port.SetValue(Appearance3DModelPortDataProperty, data);
        }

        /// <summary>
        /// 2D counterpart used for the schema symbol. TransformSchemaSymbol reads it for each port
        /// it moves.
        /// </summary>
        public static PortOrientation<Vector2> AppearanceSchemaSymbolPortData(this IConnectionPort port)
        {
            return port.Value<PortOrientation<Vector2>>(AppearanceSchemaSymbolPortDataProperty);
        }
        public static void SetAppearanceSchemaSymbolPortData(this IConnectionPort port, PortOrientation<Vector2> data)
        {
            port.SetValue(AppearanceSchemaSymbolPortDataProperty, data);
        }

        /// <summary>
        /// Reads the data-sheet entries as an IEnumerable of multi-culture named URIs. The
        /// property's registered default is null.
        /// </summary>
        public static IEnumerable<IMultiCulture<INamedUri>> DataSheetUris(this IHaveDynamicProperties item)
        {
            return item.Value<IEnumerable<IMultiCulture<INamedUri>>>(DataSheetsUrisProperty);
        }
        /// <summary>
        /// Sets an dataSheets uri's to item.
        /// </summary>
        /// <param name="item">IHaveDynamicProperties item.</param>
        /// <param name="dataSheetUris">Uris.</param>
        public static void SetDataSheetUris(this IHaveDynamicProperties item, IEnumerable<IMultiCulture<INamedUri>> dataSheetUris)
        {
            item.SetValue(DataSheetsUrisProperty, dataSheetUris);
        }

        /// <summary>
        /// Gets input power of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Input power (double).</returns>
        public static double InputPower(this IHaveDynamicProperties item)
        {
            return item.Value<double>(InputPowerProperty);
        }
        /// <summary>
        /// Sets input power to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="inputPower">Input power value.</param>
        public static void SetInputPower(this IHaveDynamicProperties item, double inputPower)
        {
            item.SetValue(InputPowerProperty, inputPower);
        }
        /// <summary>
        /// Gets torque of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Torque (double).</returns>
        public static double Torque(this IHaveDynamicProperties item)
        {
            return item.Value<double>(TorqueProperty);
        }
        /// <summary>
        /// Sets torque to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="torque">Torque value.</param>
        public static void SetTorque(this IHaveDynamicProperties item, double torque)
        {
            item.SetValue(TorqueProperty, torque);
        }

        /// <summary>
        /// Gets rotation speed of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Rotations per second.</returns>
        public static double Revolutions(this IHaveDynamicProperties item)
        {
            // Values are in revolutions per second, the Quality set at registration; revolutions
            // per minute is only the DisplayQuality.
            return item.Value<double>(RevolutionsProperty);
        }
        /// <summary>
        /// Sets rotation speed to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="revolutions">Rotations per second.</param>
        public static void SetRevolutions(this IHaveDynamicProperties item, double revolutions)
        {
            item.SetValue(RevolutionsProperty, revolutions);
        }

        /// <summary>
        /// Gets immediate rotation speed of item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <returns>Rotations per second value.</returns>
        public static double ImmediateRevolutions(this IHaveDynamicProperties item, string context)
        {
            // ForContext(context) selects the per-context slot of the context-dependent property,
            // so two contexts on the same item keep separate immediate values.
            return item.Value<double>(ImmediateRevolutionsProperty.ForContext(context));
        }
        /// <summary>
        /// Sets immediate rotation speed to item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <param name="immediateRevolutions">Rotations per second for context value.</param>
        public static void SetImmediateRevolutions(this IHaveDynamicProperties item, string context, double immediateRevolutions)
        {
            // Writes into the same per-context slot that ImmediateRevolutions reads for the same
            // context string.
            item.SetValue(ImmediateRevolutionsProperty.ForContext(context), immediateRevolutions);
        }
        /// <summary>
        /// Gets immediate input power of item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <returns>Immediate power value.</returns>
        public static double ImmediateInputPower(this IHaveDynamicProperties item, string context)
        {
            // Same per-context scheme as ImmediateRevolutions, applied to input power in watts.
            return item.Value<double>(ImmediateInputPowerProperty.ForContext(context));
        }
        /// <summary>
        /// Sets immediate input power to item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <param name="immediatePower">Immediate power for context value.</param>
        public static void SetImmediateInputPower(this IHaveDynamicProperties item, string context, double immediatePower)
        {
            item.SetValue(ImmediateInputPowerProperty.ForContext(context), immediatePower);
        }
        /// <summary>
        /// Gets immediate electric current of item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <returns>Immediate electric current value.</returns>
        public static double ImmediateCurrent(this IHaveDynamicProperties item, string context)
        {
            // Per-context immediate current in amperes, read through ForContext like the other
            // immediate values.
            return item.Value<double>(ImmediateCurrentProperty.ForContext(context));
        }
        /// <summary>
        /// Sets immediate electric current to item for specified context id.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="context">Context id.</param>
        /// <param name="immediateRevolutions">Immediate electric current for context value.</param>
        public static void SetImmediateCurrent(this IHaveDynamicProperties item, string context, double immediateRevolutions)
        {
            item.SetValue(ImmediateCurrentProperty.ForContext(context), immediateRevolutions);
        }

        /// <summary>
        /// Gets height to hang product on the rope measured from hook.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Hanging height (double).</returns>
        public static double HangingHeight(this IHaveDynamicProperties item)
        {
            // Stored in meters, with no write coercion attached at registration.
            return item.Value<double>(HangingHeightProperty);
        }

        /// <summary>
        /// Sets height to hang product on the rope measured from hook to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="height">Hanging height value.</param>
        public static void SetHangingHeight(this IHaveDynamicProperties item, double height)
        {
            item.SetValue(HangingHeightProperty, height);
        }

        /// <summary>
        /// Gets efficiency of item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <returns>Efficiency (double).</returns>
        public static double Efficiency(this IHaveDynamicProperties item)
        {
            return item.Value<double>(EfficiencyProperty);
        }
        /// <summary>
        /// Sets efficiency to item.
        /// </summary>
        /// <param name="item">IPersistable item.</param>
        /// <param name="efficiency">Efficiency value.</param>
        public static void SetEfficiency(this IHaveDynamicProperties item, double efficiency)
        {
            item.SetValue(EfficiencyProperty, efficiency);
        }


        /// <summary>
        /// Gets nominal voltage of product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <returns>Nominal voltage value.</returns>
        public static double RatedVoltage(this DynamicProperties product)
        {
            // The electrical accessors extend DynamicProperties rather than
            // IHaveDynamicProperties, so they are available only on DynamicProperties instances.
            return product.Value<double>(RatedVoltageProperty);
        }
        /// <summary>
        /// Sets nominal voltage to product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <param name="ratedVoltage">Nominal voltage value.</param>
        public static void SetRatedVoltage(this DynamicProperties product, double ratedVoltage)
        {
            product.SetValue(RatedVoltageProperty, ratedVoltage);
        }

        /// <summary>
        /// Gets nominal current of product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <returns>Nominal current value.</returns>
        public static double RatedCurrent(this DynamicProperties product)
        {
            return product.Value<double>(RatedCurrentProperty);
        }
        /// <summary>
        /// Sets nominal current to product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <param name="ratedCurrent">Nominal current value.</param>
        public static void SetRatedCurrent(this DynamicProperties product, double ratedCurrent)
        {
            product.SetValue(RatedCurrentProperty, ratedCurrent);
        }

        /// <summary>
        /// Gets IP Code of product
        /// </summary>
        /// <param name="product">Product instance</param>
        /// <returns>IP Code value</returns>
        public static string IPCode(this DynamicProperties product)
        {
            // The IP code is a plain string whose registered default is null.
            return product.Value<string>(IPCodeProperty);
        }
        /// <summary>
        /// Sets IP Code to product.
        /// </summary>
        /// <param name="product">Product instance.</param>
        /// <param name="ipCode">IP Code value.</param>
        public static void SetIPCode(this DynamicProperties product, string ipCode)
        {
            product.SetValue(IPCodeProperty, ipCode);
        }

        #endregion
        #region Comparison
        /// <summary>
        /// Orders products by Type and falls back to Name only on a tie. For example, two products
        /// with equal types named A and B compare as A against B. Neither product may be null,
        /// since Type is read directly.
        /// </summary>
        public static int Compare(Product p1, Product p2)
        {
            int result = CompareByType(p1, p2);
            if (result == 0)
            {
                result = CompareByName(p1, p2);
            }

            return result;
        }

        /// <summary>
        /// Compares the Type values through CompareCurrent with CompareOptions.None, so no
        /// ignore-case or similar flags are passed.
        /// </summary>
        public static int CompareByType(Product p1, Product p2)
        {
            var t1 = p1.Type;
            var t2 = p2.Type;
            return Common.Collections.Helper.CompareCurrent(t1, t2, System.Globalization.CompareOptions.None);
        }

        /// <summary>
        /// Same comparison as CompareByType, applied to the Name values.
        /// </summary>
        public static int CompareByName(Product p1, Product p2)
        {
            var t1 = p1.Name;
            var t2 = p2.Name;
            return Common.Collections.Helper.CompareCurrent(t1, t2, System.Globalization.CompareOptions.None);
        }
        #endregion

        #region Connect/Disconnect
        /// <summary>
        /// Chains products into one flow. Each product's output port, chosen by getOutputPort, is
        /// connected to the next product's input port, chosen by getInputPort. Every new connection
        /// gets a fresh reactor from createReactor and is added to connections. Ports left unused
        /// go into ports. Returns the chain's free input port and free output port. For products A,
        /// B, C this creates A.out to B.in and B.out to C.in, so two connections.
        /// </summary>
        public static Tuple<IConnectionPort, IConnectionPort> SequenceConnectProducts(IEnumerable<Product> products, object owner, IList<IConnection> connections,
                IList<IConnectionPort> ports, Func<IEnumerable<IConnectionPort>, IConnectionPort> getInputPort, Func<IEnumerable<IConnectionPort>, IConnectionPort> getOutputPort,
                Func<IConnectionReactor> createReactor)
        {
            // A null or empty sequence, or one in which no product has ports (checked next), gives
            // a pair of nulls and touches neither list.
            if (products.IsNullOrEmpty())
                return new Tuple<IConnectionPort, IConnectionPort>(null, null);

            // Products without ports are dropped before chaining, so they neither break the chain
            // nor appear in the result.
            var productsWitPorts = products.Where(p => !p.Ports().IsNullOrEmpty()).ToArray();
            if (productsWitPorts.IsNullOrEmpty())
                return new Tuple<IConnectionPort, IConnectionPort>(null, null);

            IConnectionPort output = null;
            var first = productsWitPorts.First();
            var last = productsWitPorts.Last();

            IEnumerable<IConnectionPort> connection1 = null;
            IEnumerable<IConnectionPort> connection2 = null;
            if (first == last) // Single product
            {
                // With one product nothing is connected: all its ports are collected, and the
                // selectors pick both ends from the same port set.
                connection2 = connection1 = first.Ports();
                ports.Add(connection1);
            }
            else
            {
                // Holds the flow tag of the first product's existing outgoing connection, which is
                // copied onto every new connection so the whole chain carries one tag.
                string connectionTag = string.Empty;
                foreach (var product in productsWitPorts)
                {
                    // The first product contributes its output port only. Its other ports,
                    // including the one that becomes the chain's input, go into ports.
                    if (product == first)
                    {
                        connection1 = product.Ports();
                        output = getOutputPort(connection1);
                        ports.Add(connection1.Where(p => p != output));
                        // First() requires the chosen output port to already have at least one
                        // output connection; otherwise it throws InvalidOperationException.
                        connectionTag = output.OutputConnections.First().FlowConnectionTag();
                    }
                    else
                    {
                        var newPorts = product.Ports();
                        // The input selector runs on the current product's ports, while output
                        // still holds the previous product's output port; the next line joins the
                        // two.
                        var input = getInputPort(newPorts);
                        // Connects the previous output to this input with owner as the
                        // connection's owner and a new reactor from createReactor.
                        var newConnection = Common.Connections.Helper.Connect(owner, output, input, createReactor());
                        newConnection.SetFlowConnectionTagFast(connectionTag);
                        connections.Add(newConnection);
                        // Advances output to this product's output port so that the next product
                        // connects to it.
                        output = getOutputPort(newPorts);
                        // Collects only this product's ports that take no part in the chain. The
                        // ones just used as input and output are left out.
                        ports.Add(newPorts.Where(p => p != output && p != input));

                        // On the last product its port set becomes connection2, and its output,
                        // the chain's free end, is inserted at index 1 of ports instead of being
                        // appended.
                        if (product == last)
                        {
                            connection2 = newPorts;
                            ports.Insert(1, output);
                        }
                    }
                }
            }

            // The selectors run again on the first and last products' port sets. They must return
            // the same ports as in the loop for the returned pair to be the chain's ends.
            return new Tuple<IConnectionPort, IConnectionPort>(getInputPort(connection1), getOutputPort(connection2));
        }
        /// <summary>
        /// Removes every connection that leads into or out of the product's ports. A null product
        /// is rejected by ValidateNonNullArgument, and a product without a port list is left
        /// unchanged.
        /// </summary>
        public static void Disconnect(this Product product)
        {
            product.ValidateNonNullArgument(nameof(product));
            var ports = product.Ports();
            if (ports == null)
                return;

            var paths = new List<ConnectionPath>();
            // FindInputsAndOutputs fills paths from the product's ports; each path supplies an
            // Input and an Output port whose outside connections are cut below.
            Common.Connections.Helper.FindInputsAndOutputs(ports, paths, null);
            foreach (var path in paths)
            {
                // ToArray takes a snapshot, so the loop does not walk the live collection while
                // Disconnect changes the connections.
                foreach (var connection in path.Input.OutputConnections.ToArray())
                {
                    connection.Disconnect();
                }
                // Same snapshot approach for the connections entering the path's output port.
                foreach (var connection in path.Output.InputConnections.ToArray())
                {
                    connection.Disconnect();
                }
            }
        }

        /// <summary>
        /// Lists the products whose specifications own the connections between the two ports. By
        /// default, products with a Container are skipped, so only top-level products appear;
        /// includeComponents keeps them too. The result is empty when no connections are found.
        /// </summary>
        public static IEnumerable<Product> ProductsBetweenPorts(
            IConnectionPort input, IConnectionPort output, bool includeComponents = false)
        {
            var result = new List<Product>();
            var connections = Common.Connections.Helper.ConnectionsBetweenPorts(input, output);
            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    // Connections owned by something other than a Specification, or by a
                    // specification with no owning product, are ignored.
                    var specification = connection.Owner as Specifications.Specification;
                    if (specification != null && specification.Owner != null)
                    {
                        // AddNotContained is used so that a product owning several connections
                        // along the path is added once.
                        if (includeComponents || specification.Owner.Container == null)
                            result.AddNotContained(specification.Owner);
                    }
                }
            }
            return result;
        }
        #endregion

        #region Transformation
        /// <summary>
        /// Moves a schema symbol: the node and the 2D orientation data of every given port receive
        /// the same matrix, so the port positions stay aligned with the drawn symbol. A null node
        /// or null port list is skipped, as is a port without data.
        /// </summary>
        public static void TransformSchemaSymbol(this MatrixD2 transformation, ISceneNode<Vector2> node, IEnumerable<IConnectionPort> ports)
        {
            if (node != null)
                node.Transform(transformation);
            if (ports != null)
            {
                foreach (var item in ports)
                {
                    var data = item.AppearanceSchemaSymbolPortData();
                    // Transform's return value is not used, so any effect comes from the call on
                    // the stored data object itself.
                    if (data != null)
                        data.Transform(transformation);
                }
            }
        }
        /// <summary>
        /// 3D counterpart of TransformSchemaSymbol, applying a MatrixD3 to the model node and to
        /// each port's 3D orientation data.
        /// </summary>
        public static void Transform3DModel(this MatrixD3 transformation, ISceneNode<Vector3> node, IEnumerable<IConnectionPort> ports)
        {
            if (node != null)
                node.Transform(transformation);
            if (ports != null)
            {
                foreach (var item in ports)
                {
                    var data = item.Appearance3DModelPortData();
                    if (data != null)
                        data.Transform(transformation);
                }
            }
        }
        /// <summary>
        /// Places the second product's 3D model so that its port meets the first product's port,
        /// then makes its node a child of the first product's node. The steps run in this order:
        /// rotate, translate, re-parent.
        /// </summary>
        public static void ConnectModel3DNodes(Product first, IConnectionPort firstPort, Product second, IConnectionPort secondPort)
        {
            var firstData = firstPort.Appearance3DModelPortData();
            var secondData = secondPort.Appearance3DModelPortData();
            // Without orientation data on both ports, nothing is moved or re-parented.
            if (firstData == null || secondData == null)
                return;

            // first and second may be null here thanks to ?., but second.Ports() and both nodes
            // are used below without a null check.
            var firstNode = first?.Appearances.Model3DNode();
            var secondNode = second?.Appearances.Model3DNode();

            var firstDir = firstData.Direction;
            var secondDir = secondData.Direction;
            // The rotation is skipped when both directions are already equal under !=.
            if (firstDir != secondDir)
            {
                // The rotation is built by MatrixD3.Rotation from the second direction, the first
                // direction and Vector3.Zero. It is applied to the second node and all of its
                // ports, which also turns secondData when secondPort is one of them.
                var matrix = MatrixD3.Rotation(secondDir, firstDir, Vector3.Zero);
                matrix.Transform3DModel(secondNode, second.Ports());
            }

            // Positions are read after the rotation, so the translation uses the rotated second
            // position. For example, with the first port at (1,0,0) and the rotated second port at
            // (3,2,0), the translation is (-2,-2,0).
            var firstPos = firstData.Position;
            var secondPos = secondData.Position;
            // Translating after rotating keeps the ports together; rotating afterwards would move
            // the second port away from the first again.
            MatrixD3.Translation(firstPos - secondPos).Transform3DModel(secondNode, second.Ports());

            // The node is detached from any current parent first, so it ends up with exactly one
            // parent after the Add below.
            if (secondNode.Parent != null)
            {
                secondNode.Parent.Children.Remove(secondNode);
            }

            // Adding the node as a child puts the second model under the first model's node.
            firstNode.Children.Add(secondNode);
        }

        #endregion

        #region Activators registration
        /// <summary>
        /// Registers an product activators.
        /// </summary>
        public static void AddXMLActivators(int version,
            IDictionary<string, Common.XML.IObjectActivator> activators, IDictionary<string, Common.XML.IXmlParser> parsers)
        {
            // For versions below 32, an extra activator is registered under a literal type-name
            // key for ResourceValue<string>, used when loading data written by those versions.
            if (version < 32)
                activators["LorsaRa.Products.ResourceValue`1[System.String]"] = new ResourceValue<string>.Activator();
            
            // The remaining keys are the types' ToString() names. The dictionary indexer replaces
            // existing entries, so a key assigned more than once, or by another registration,
            // keeps the last activator.
            activators[typeof(Model3DConnectionReactor).ToString()] = new Model3DConnectionReactor.Activator();
            activators[typeof(SchemaSymbolConnectionReactor).ToString()] = new SchemaSymbolConnectionReactor.Activator();
            activators[typeof(Specifications.PortData).ToString()] = new Specifications.PortData.Activator();
            activators[typeof(Specifications.Flows.PortData).ToString()] = new Specifications.Flows.PortData.Activator();
            activators[typeof(Product).ToString()] = new Product.Activator();
            activators[typeof(UniversalCompoundSpecificationData).ToString()] = new UniversalCompoundSpecificationData.Activator();
            activators[typeof(Specifications.ConnectionData).ToString()] = new Specifications.ConnectionData.Activator();
            activators[typeof(Specifications.Flows.PressureData).ToString()] = new Specifications.Flows.PressureData.Activator();
            activators[typeof(Specifications.Flows.PortData).ToString()] = new Specifications.Flows.PortData.Activator();
            // ContentList gets the generic item-quantity list activator, and ItemQuantity<Product,
            // double> entries get their own activator on the next line.
            activators[typeof(Product.ContentList).ToString()] = Common.XML.Helper.CreateItemQuantityListActivator<Product, double>();
            activators[typeof(ItemQuantity<Product, double>).ToString()] = new ItemQuantity<Product, double>.Activator();
            activators[typeof(ProductSceneNodeAppearance<Vector2>).ToString()] = new ProductSceneNodeAppearance<Vector2>.Activator();
            activators[typeof(ProductSceneNodeAppearance<Vector3>).ToString()] = new ProductSceneNodeAppearance<Vector3>.Activator();
            activators[typeof(PortOrientation<Vector2>).ToString()] = new PortOrientation<Vector2>.Activator();
            activators[typeof(PortOrientation<Vector3>).ToString()] = new PortOrientation<Vector3>.Activator();
            activators[typeof(UniversalCompoundSpecificationData.ConnectionData).ToString()] = new UniversalCompoundSpecificationData.ConnectionData.Activator();

            // The notify-change list activators for Product and for compound connection data are
            // added through Common.XML.Helper rather than assigned here directly.
            Common.XML.Helper.AddNotifyChangeListActivator<Product>(activators);
            Common.XML.Helper.AddNotifyChangeListActivator<UniversalCompoundSpecificationData.ConnectionData>(activators);

            // Activators for the two group conditions are registered last.
            activators[typeof(GroupsCondition).ToString()] = new GroupsCondition.Activator();
            activators[typeof(GroupsNameCondition).ToString()] = new GroupsNameCondition.Activator();
        }
        #endregion
    }
}
