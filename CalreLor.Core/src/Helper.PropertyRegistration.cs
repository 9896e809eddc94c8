/*
 * Registers the program's dynamic properties in one pass and attaches display and editing metadata
 * to each. InitProperties assigns every static property field through DynamicProperty.Register or
 * RegisterUnset, then writes name, group, unit quality, display unit, number format, read-only and
 * enabled flags, validation rules and clone behavior into that property's Metadata. Some values
 * are stored under a context key such as "Report", "Settings", "TypeLabel", "CustomProductWizard"
 * or "CablesTable", on top of the plain unkeyed value. Later blocks add metadata to properties
 * registered earlier, and the last blocks touch Cable's properties, so the call order inside the
 * method matters. A non-null EanCodeProperty makes any later call return at once, including after
 * a first run that threw once that field was set.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Common.Text;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Products;
using CalreLor.Core.SchemeDrafting;
using CalreLor.Core.TemperatureCalculations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using QualityHelper = LorsaRa.Common.Qualities.Helper;
using UiMetadata = LorsaRa.UI.WPF.PropertyDefinitions.Metadata;
using WpfMetadata = LorsaRa.Common.WPF.Metadata;

namespace CalreLor.Core
{
    /// <summary>
    /// Class containing several helper methods.
    /// </summary>
    public static partial class Helper
    {
        #region Public  Methods

        /// <summary>
        /// Initializes the Properties of Helper and Settings
        /// </summary>
        public static void InitProperties()
        {
            //Do not initialize twice
            if (EanCodeProperty != null)
                return;

            // One ResourceValue object shared by Position and PoleCount through
            // Metadata.Group.SetValue; the other technical properties instead store what
            // ResourceValue<string>.GetValue("Group_Technical") returns, through the indexer.
            var technicalGroupName = new ResourceValue<string>("Group_Technical");

            #region //ProductProperties

            #region //Position

            // The value is an IMultiCulture<string>, not a plain string, which is why a sort path
            // is set below while the other text properties have none.
            PositionProperty = DynamicProperty.Register<IMultiCulture<string>>("Position", null, true);
            Metadata.Name.SetValue(PositionProperty.Metadata, new ResourceValue<string>("Position"));
            Metadata.Group.SetValue(PositionProperty.Metadata, technicalGroupName);
            // Sorting goes through the "Current" path of the IMultiCulture value rather than
            // through the value object itself.
            Metadata.SortPath[PositionProperty.Metadata] = "Current";

            #endregion

            #region //EanCode

            // This assignment sets the field that the early-return check at the top of the method
            // tests, so it is the marker for a completed or started initialization.
            EanCodeProperty = DynamicProperty.Register<string>("EanCode", null, true);
            // Name.SetValue stores a ResourceValue object built from the key, while the indexer
            // form used for Group stores the result of GetValue at the moment InitProperties runs.
            Metadata.Name.SetValue(EanCodeProperty.Metadata, new ResourceValue<string>("EanCode"));
            Metadata.IsReadOnly[EanCodeProperty.Metadata] = true;
            Metadata.Group[EanCodeProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            // Attaches a PropertyCondition that applies a TextCondition with null text and the
            // Plain find type to this property's string value. ProductGroup below gets the same
            // kind of condition; CatalogNumber does not.
            Metadata<object>.Condition[EanCodeProperty.Metadata] = new PropertyCondition<object, string>(EanCodeProperty.Property, new TextCondition(null, FindTextTypes.Plain));

            #endregion

            #region //PositionPrefix

            // Unlike its neighbors, this property is neither read-only nor given a Condition; its
            // display name comes from the "Prefix" resource, not from a key equal to its
            // registered name.
            PositionPrefixProperty = DynamicProperty.Register<string>("PositionPrefix", null, true);
            Metadata.Group[PositionPrefixProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            Metadata.Name[PositionPrefixProperty.Metadata] = ResourceValue<string>.GetValue("Prefix");

            #endregion

            #region //ProductGroup

            // Set up the same way as EanCode: read-only, in the General group, with a plain-text
            // condition over its own value.
            ProductGroupProperty = DynamicProperty.Register<string>("ProductGroup", null, true);
            Metadata.Name.SetValue(ProductGroupProperty.Metadata, new ResourceValue<string>("ProductGroup"));
            Metadata.IsReadOnly[ProductGroupProperty.Metadata] = true;
            Metadata.Group[ProductGroupProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            Metadata<object>.Condition[ProductGroupProperty.Metadata] = new PropertyCondition<object, string>(ProductGroupProperty.Property, new TextCondition(null, FindTextTypes.Plain));

            #endregion

            #region //CatalogNumber

            // Read-only and in the General group like EanCode, but no Condition is attached.
            CatalogNumberProperty = DynamicProperty.Register<string>("CatalogNumber", null, true);
            Metadata.Name.SetValue(CatalogNumberProperty.Metadata, new ResourceValue<string>("CatalogNumber"));
            Metadata.IsReadOnly[CatalogNumberProperty.Metadata] = true;
            Metadata.Group[CatalogNumberProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //TalratixId

            // Registered with no name, group, quality or flag metadata, so it carries only what
            // Register itself provides.
            TalratixIdProperty = DynamicProperty.Register<string>("TalratixId", null, true);

            #endregion

            #region //PowerLoss

            // The double default is 0. The value is in watts, read-only, and shown in the
            // Electrical group.
            PowerLossProperty = DynamicProperty.Register("PowerLoss", default(double), true);
            SetNumberFormatF1(PowerLossProperty);
            Metadata.Name.SetValue(PowerLossProperty.Metadata, new ResourceValue<string>("PowerLoss"));
            Metadata.IsReadOnly[PowerLossProperty.Metadata] = true;
            Metadata.Quality[PowerLossProperty.Metadata] = Derived.Watt;
            Metadata.Group[PowerLossProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            // The F1 format is written here directly in addition to the SetNumberFormatF1 call
            // above.
            Metadata.NumberFormat[PowerLossProperty.Metadata] = "F1";

            #endregion

            #region //IsFavorited

            // Disabled for ordinary editing, yet ShowEditorDirectly is set, so the flag keeps its
            // own editor setting in property tables.
            IsFavoritedProperty = DynamicProperty.Register("IsFavorited", false, true);
            Metadata.IsEnabled[IsFavoritedProperty.Metadata] = false;
            Metadata.Name.SetValue(IsFavoritedProperty.Metadata, new ResourceValue<string>("IsFavorited"));
            // A WPF DataGridLength of 25 gives this column a fixed width of 25 device-independent
            // units.
            UiMetadata.PropertyTableColumnWidth.SetValue(IsFavoritedProperty.Metadata, new DataGridLength(25));
            UiMetadata.ShowEditorDirectly[IsFavoritedProperty.Metadata] = true;

            #endregion

            #region //Diameter

            // Stored in meters and not marked read-only, unlike the cross-section next to it.
            DiameterProperty = DynamicProperty.Register("Diameter", default(double), true);
            SetNumberFormatF1(DiameterProperty);
            Metadata.Name.SetValue(DiameterProperty.Metadata, new ResourceValue<string>("Diameter"));
            Metadata.Quality[DiameterProperty.Metadata] = Base.Meter;
            Metadata.Group[DiameterProperty.Metadata] = ResourceValue<string>.GetValue("Group_Dimensions");

            #endregion

            #region //CrossSection

            // Read-only value in the Dimensions group, shown with one decimal place.
            CrossSectionProperty = DynamicProperty.Register("CrossSection", default(double), true);
            SetNumberFormatF1(CrossSectionProperty);
            Metadata.Name.SetValue(CrossSectionProperty.Metadata, new ResourceValue<string>("CrossSection"));
            Metadata.IsReadOnly[CrossSectionProperty.Metadata] = true;
            Metadata.Quality[CrossSectionProperty.Metadata] = Derived.SquareMeter;
            // The value is held in square meters but shown in square millimeters; a 2.5 mm²
            // conductor is stored as 0.0000025 m², since 1 mm² equals 1e-6 m².
            Metadata.DisplayQuality[CrossSectionProperty.Metadata] = Derived.SquareMiliMeter;
            Metadata.Group[CrossSectionProperty.Metadata] = ResourceValue<string>.GetValue("Group_Dimensions");

            #endregion

            #region //MainFuseCurrent

            // RegisterUnset takes no default value argument, unlike Register. The current is in
            // amperes and formatted with no decimals (F0).
            MainFuseCurrentProperty = DynamicProperty.RegisterUnset<double>("MainFuseCurrent", false, true);
            SetNumberFormatF0(MainFuseCurrentProperty);
            Metadata.Name.SetValue(MainFuseCurrentProperty.Metadata, new ResourceValue<string>("MainFuseCurrent"));
            Metadata.Quality[MainFuseCurrentProperty.Metadata] = Base.Ampere;
            Metadata.Group[MainFuseCurrentProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion

            #region //MaxAmbientTemperature

            // The default 343.15 is in kelvin (Quality is set to Base.Kelvin in the later block),
            // which is 70 °C. Name, quality and group are added further down, after all properties
            // exist.
            MaxAmbientTemperatureProperty = DynamicProperty.Register("MaxAmbientTemperature", 343.15, true);
            // The step change of 5 moves the value by 5 K per step.
            Metadata.StepChange[MaxAmbientTemperatureProperty.Metadata] = 5;
            Metadata.IsReadOnly[MaxAmbientTemperatureProperty.Metadata] = true;
            SetNumberFormatF1(MaxAmbientTemperatureProperty);
            // The maximum gets an AmbientTemperatureValidationRule built with true; the minimum
            // below gets the same rule built with false.
            WpfMetadata.ValidationRule[MaxAmbientTemperatureProperty.Metadata] = new AmbientTemperatureValidationRule(true);

            #endregion

            #region //MinAmbientTemperature

            // The default 273.15 K equals 0 °C. Like the maximum, its name, kelvin quality and
            // group are set later in the method.
            MinAmbientTemperatureProperty = DynamicProperty.Register("MinAmbientTemperature", 273.15, true);
            Metadata.StepChange[MinAmbientTemperatureProperty.Metadata] = 5;
            Metadata.IsReadOnly[MinAmbientTemperatureProperty.Metadata] = true;
            SetNumberFormatF1(MinAmbientTemperatureProperty);
            // Built with false, which is the only difference from the rule on the maximum
            // temperature.
            WpfMetadata.ValidationRule[MinAmbientTemperatureProperty.Metadata] = new AmbientTemperatureValidationRule(false);

            #endregion

            #region //Cooling

            #region //CoolingPowerForIP54

            // Read-only value in watts per kelvin, grouped under Technical, shown with one decimal
            // place.
            CoolingPowerForIP54Property = DynamicProperty.Register<double>("CoolingPowerForIP54", default(double), true);
            Metadata.Group[CoolingPowerForIP54Property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
            Metadata.Name[CoolingPowerForIP54Property.Metadata] = ResourceValue<string>.GetValue("CoolingPowerForIP54");
            Metadata.Quality[CoolingPowerForIP54Property.Metadata] = Derived.WattPerKelvin;
            Metadata.IsReadOnly[CoolingPowerForIP54Property.Metadata] = true;
            SetNumberFormatF1(CoolingPowerForIP54Property);

            #endregion

            #region //CoolingPowerForIP55

            // Identical setup to the IP54 cooling power; only the registered name and the name
            // resource differ.
            CoolingPowerForIP55Property = DynamicProperty.Register<double>("CoolingPowerForIP55", default(double), true);
            Metadata.Group[CoolingPowerForIP55Property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
            Metadata.Name[CoolingPowerForIP55Property.Metadata] = ResourceValue<string>.GetValue("CoolingPowerForIP55");
            Metadata.Quality[CoolingPowerForIP55Property.Metadata] = Derived.WattPerKelvin;
            Metadata.IsReadOnly[CoolingPowerForIP55Property.Metadata] = true;
            SetNumberFormatF1(CoolingPowerForIP55Property);

            #endregion

            #endregion //Cooling

            #region //Air volume flow

            #region //AirVolumeFlowIP54

            // Stored in cubic meters per second and shown in cubic meters per hour; 1 m³/s is 3600
            // m³/h, so 0.05 m³/s is shown as 180.0.
            AirVolumeFlowIP54Property = DynamicProperty.Register<double>("AirVolumeFlowIP54", default(double), true);
            Metadata.Group[AirVolumeFlowIP54Property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
            Metadata.Quality[AirVolumeFlowIP54Property.Metadata] = Derived.CubicMeterPerSecond;
            Metadata.DisplayQuality[AirVolumeFlowIP54Property.Metadata] = Units.CubicMeterPerHour;
            Metadata.Name[AirVolumeFlowIP54Property.Metadata] = ResourceValue<string>.GetValue("AirVolumeFlowIP54");
            Metadata.IsReadOnly[AirVolumeFlowIP54Property.Metadata] = true;
            SetNumberFormatF1(AirVolumeFlowIP54Property);

            #endregion

            #region //AirVolumeFlowIP55

            // Same units and group as the IP54 flow; IsReadOnly is not set for this one.
            AirVolumeFlowIP55Property = DynamicProperty.Register<double>("AirVolumeFlowIP55", default(double), true);
            Metadata.Group[AirVolumeFlowIP55Property.Metadata] = ResourceValue<string>.GetValue("Group_Technical");
            Metadata.Quality[AirVolumeFlowIP55Property.Metadata] = Derived.CubicMeterPerSecond;
            Metadata.DisplayQuality[AirVolumeFlowIP55Property.Metadata] = Units.CubicMeterPerHour;
            Metadata.Name[AirVolumeFlowIP55Property.Metadata] = ResourceValue<string>.GetValue("AirVolumeFlowIP55");
            SetNumberFormatF1(AirVolumeFlowIP55Property);

            #endregion

            #endregion // Air volume flow

            #region //Weight

            #region //CUWeightPerMeter

            // Only the number format is set here; the name, kg/m quality, kg/km display unit,
            // group and read-only flag are added in the later weight block.
            CUWeightPerMeterProperty = DynamicProperty.Register("CUWeightPerMeter", default(double), true);
            SetNumberFormatF1(CUWeightPerMeterProperty);

            #endregion

            #region //CUWeight

            // Gets its kilogram quality, gram display unit and other metadata in the later weight
            // block.
            CUWeightProperty = DynamicProperty.Register("CUWeight", default(double), true);
            SetNumberFormatF1(CUWeightProperty);

            #endregion

            #region //ALWeight

            // Gets its quality, name, group and read-only flag in the later weight block.
            ALWeightProperty = DynamicProperty.Register("ALWeight", default(double), true);
            SetNumberFormatF1(ALWeightProperty);

            #endregion

            #endregion

            #region //ElectricDescription

            // The unkeyed IsEnabled is false, and the two keyed SetValue calls that follow set it
            // to true under "CustomProductWizard" and "Report" only.
            ElectricDescriptionProperty = DynamicProperty.Register<string>("ElectricDescription", null, true);
            Metadata.IsEnabled[ElectricDescriptionProperty.Metadata] = false;
            Metadata.IsEnabled.SetValue(ElectricDescriptionProperty.Metadata, true, null, "CustomProductWizard");
            Metadata.IsEnabled.SetValue(ElectricDescriptionProperty.Metadata, true, null, "Report");
            Metadata.Name[ElectricDescriptionProperty.Metadata] = ResourceValue<string>.GetValue("ElectricDescription");
            Metadata.Group[ElectricDescriptionProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //ProductionDate

            // A DateTime registered without a default value. It is made read-only only under the
            // "TypeLabel" key; elsewhere no read-only flag is set.
            ProductionDateProperty = DynamicProperty.RegisterUnset<DateTime>("ProductionDate", false, true);
            Metadata.Name[ProductionDateProperty.Metadata] = ResourceValue<string>.GetValue("Production");
            Metadata.IsReadOnly.SetValue(ProductionDateProperty.Metadata, true, null, "TypeLabel");
            Metadata.Group[ProductionDateProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //CheckDate

            // Like the production date, a DateTime without a default value, but with no keyed
            // read-only flag.
            CheckDateProperty = DynamicProperty.RegisterUnset<DateTime>("CheckDate", false, true);
            Metadata.Name[CheckDateProperty.Metadata] = ResourceValue<string>.GetValue("CheckDate");
            Metadata.Group[CheckDateProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //VoltageSystem

            VoltageSystemProperty = DynamicProperty.Register<string>("VoltageSystem", null, true);
            Metadata.Name[VoltageSystemProperty.Metadata] = ResourceValue<string>.GetValue("VoltageSystem");
            Metadata.Group[VoltageSystemProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion

            #region //PhaseCount

            // An int without a default value; its display name comes from the "Phase" resource.
            PhaseCountProperty = DynamicProperty.RegisterUnset<int>("PhaseCount", false, true);
            Metadata.Name[PhaseCountProperty.Metadata] = ResourceValue<string>.GetValue("Phase");
            Metadata.Group[PhaseCountProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion

            #region //ControlVoltageAC

            // The control voltage is in volts and formatted with no decimals; the DC property
            // below is set up the same way.
            ControlVoltageACProperty = DynamicProperty.RegisterUnset<double>("ControlVoltageAC", false, true);
            Metadata.Name[ControlVoltageACProperty.Metadata] = ResourceValue<string>.GetValue("ControlVoltageAC");
            Metadata.Quality[ControlVoltageACProperty.Metadata] = Derived.Volt;
            Metadata.Group[ControlVoltageACProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            SetNumberFormatF0(ControlVoltageACProperty);

            #endregion

            #region //ControlVoltageDC

            ControlVoltageDCProperty = DynamicProperty.RegisterUnset<double>("ControlVoltageDC", false, true);
            Metadata.Name[ControlVoltageDCProperty.Metadata] = ResourceValue<string>.GetValue("ControlVoltageDC");
            Metadata.Quality[ControlVoltageDCProperty.Metadata] = Derived.Volt;
            Metadata.Group[ControlVoltageDCProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            SetNumberFormatF0(ControlVoltageDCProperty);

            #endregion

            #region //NormList

            // The value is a NotifyChangeList<string>. IsReadOnly and IsReadOnlyValue are false
            // while IsReadOnlyValueAccess is true, the reverse of the two value flags on EMVNorm.
            NormListProperty = DynamicProperty.RegisterUnset<NotifyChangeList<string>>("NormList", false, true);
            Metadata.IsReadOnly[NormListProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[NormListProperty.Metadata] = false;
            Metadata.IsReadOnlyValueAccess[NormListProperty.Metadata] = true;
            Metadata.Name[NormListProperty.Metadata] = ResourceValue<string>.GetValue("Norms");
            Metadata.Group[NormListProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //EMVNorm

            // IsReadOnlyValue is true and IsReadOnlyValueAccess false here, whereas NormList above
            // sets them the other way round; IsReadOnly is false for both.
            EMVNormProperty = DynamicProperty.RegisterUnset<string>("EMVNorm", false, true);
            Metadata.IsReadOnly[EMVNormProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[EMVNormProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[EMVNormProperty.Metadata] = false;

            Metadata.Name[EMVNormProperty.Metadata] = ResourceValue<string>.GetValue("EMVNorm");
            Metadata.Group[EMVNormProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion

            #region //ProtectionClass

            // A string registered without a default value, placed in the Electrical group.
            ProtectionClassProperty = DynamicProperty.RegisterUnset<string>("ProtectionClass", false, true);
            Metadata.Name[ProtectionClassProperty.Metadata] = ResourceValue<string>.GetValue("ProtectionClass");
            Metadata.Group[ProtectionClassProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion

            #region Camera
            // The three camera properties hold CameraNode values, use the five-argument Register
            // overload with null and false as extra arguments, and are all disabled.
            ModelCameraProperty = DynamicProperty.Register<CameraNode>("ModelCamera", null, true, null, false);
            Metadata.IsEnabled[ModelCameraProperty.Metadata] = false;

            OnePoleSchemeCameraProperty = DynamicProperty.Register<CameraNode>("OnePoleSchemeCamera", null, true, null, false);
            Metadata.IsEnabled[OnePoleSchemeCameraProperty.Metadata] = false;

            ThreePoleSchemeCameraProperty = DynamicProperty.Register<CameraNode>("ThreePoleSchemeCamera", null, true, null, false);
            Metadata.IsEnabled[ThreePoleSchemeCameraProperty.Metadata] = false;
            #endregion Camera

            #region //ComponentsSet

            // The value is a list of string–double pairs. CreateInstance is chosen as clone mode
            // for it, as for the other list and array properties in this method.
            ComponentsSetProperty = DynamicProperty.Register<List<Tuple<string, double>>>("ComponentsSet", null, true);
            Metadata.IsEnabled[ComponentsSetProperty.Metadata] = false;
            ComponentsSetProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            #endregion //ComponentsSet

            #region //MandatoryAccessories

            // Same type, clone mode and disabled state as ComponentsSet.
            MandatoryAccessoriesProperty = DynamicProperty.Register<List<Tuple<string, double>>>("MandatoryAccessories", null, true);
            Metadata.IsEnabled[MandatoryAccessoriesProperty.Metadata] = false;
            MandatoryAccessoriesProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            #endregion //MandatoryAccessories

            #region //MandatoryAccessoryOwner

            // Holds a Product and uses CopyReference, in contrast to the CreateInstance mode
            // chosen for the accessory lists above.
            MandatoryAccessoryOwnerProperty = DynamicProperty.Register<Product>("MandatoryAccessoryOwner", null, true);
            Metadata.IsEnabled[MandatoryAccessoryOwnerProperty.Metadata] = false;
            MandatoryAccessoryOwnerProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CopyReference;

            #endregion //MandatoryAccessoryOwner

            #region //IsComponent

            // A disabled flag with a default of false.
            IsComponentProperty = DynamicProperty.Register<Boolean>("IsComponent", false, true);
            Metadata.IsEnabled[IsComponentProperty.Metadata] = false;

            #endregion //IsComponent

            #region //UsedLength

            // Length in meters, in the Dimensions group, with its editor shown directly in tables.
            UsedLengthProperty = DynamicProperty.Register("UsedLength", default(double), true);
            Metadata.Quality[UsedLengthProperty.Metadata] = Base.Meter;
            Metadata.Name[UsedLengthProperty.Metadata] = ResourceValue<string>.GetValue("UsedLength");
            Metadata.Group[UsedLengthProperty.Metadata] = ResourceValue<string>.GetValue("Group_Dimensions");
            UiMetadata.ShowEditorDirectly[UsedLengthProperty.Metadata] = true;
            // Each step changes the value by 0.1.
            Metadata.StepChange[UsedLengthProperty.Metadata] = .1;
            // Accepts values from 0 up to positive infinity, so only the lower bound limits input.
            WpfMetadata.ValidationRule[UsedLengthProperty.Metadata] = new LorsaRa.Common.WPF.RangeValidationRule<double>(0, double.PositiveInfinity);

            #region disabled

            // The unkeyed value disables the property, and the keyed value re-enables it only
            // under "Report".
            Metadata.IsEnabled[UsedLengthProperty.Metadata] = false;
            Metadata.IsEnabled.SetValue(UsedLengthProperty.Metadata, true, null, "Report");

            #endregion //disabled

            SetNumberFormatF1(UsedLengthProperty);
            #endregion //UsedLength

            #region //ReducedPowerLoss
            // Disabled and read-only except that IsEnabled is true under "Report". The F1 format
            // is set both directly and through SetNumberFormatF1.
            ReducedPowerLossProperty = DynamicProperty.Register("ReducedPowerLoss", default(double), true);
            Metadata.Name[ReducedPowerLossProperty.Metadata] = ResourceValue<string>.GetValue("ReducedPowerLoss");
            Metadata.NumberFormat[ReducedPowerLossProperty.Metadata] = "F1";
            Metadata.IsEnabled[ReducedPowerLossProperty.Metadata] = false;
            Metadata.IsReadOnly[ReducedPowerLossProperty.Metadata] = true;
            Metadata.Quality[ReducedPowerLossProperty.Metadata] = Derived.Watt;
            Metadata.IsEnabled.SetValue(ReducedPowerLossProperty.Metadata, true, null, "Report");
            SetNumberFormatF1(ReducedPowerLossProperty);
            #endregion //ReducedPowerLoss

            #region //IsOverheated

            // Registered with a default of false and no metadata.
            IsOverheatedProperty = DynamicProperty.Register("IsOverheated", false, true);

            #endregion //IsOverheated

            #region //OrderNumber

            // Editable string in the General group; not marked read-only, unlike EanCode or
            // CatalogNumber.
            OrderNumberProperty = DynamicProperty.Register<string>("OrderNumber", null, true);
            Metadata.Name.SetValue(OrderNumberProperty.Metadata, new ResourceValue<string>("OrderNumber"));
            Metadata.Group[OrderNumberProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion //OrderNumber

            #region //DeliveryAddress

            // The three delivery properties share the "DeliveryAddress" resource as their group,
            // and each takes its display name from a general resource ("Address", "ContactPerson",
            // "PhoneNumber").
            DeliveryAddressProperty = DynamicProperty.Register<Address>("DeliveryAddress", null, true);
            Metadata.Name.SetValue(DeliveryAddressProperty.Metadata, new ResourceValue<string>("Address"));
            Metadata.Group[DeliveryAddressProperty.Metadata] = ResourceValue<string>.GetValue("DeliveryAddress");

            #endregion //DeliveryAddress

            #region //DeliveryAddressContactPerson

            DeliveryAddressContactPersonProperty = DynamicProperty.Register<Person>("DeliveryAddressContactPerson", null, true);
            Metadata.Name.SetValue(DeliveryAddressContactPersonProperty.Metadata, new ResourceValue<string>("ContactPerson"));
            Metadata.Group[DeliveryAddressContactPersonProperty.Metadata] = ResourceValue<string>.GetValue("DeliveryAddress");

            #endregion //DeliveryAddressContactPerson

            #region //DeliveryAddressPhoneNumber

            DeliveryAddressPhoneNumberProperty = DynamicProperty.Register<PhoneNumber>("DeliveryAddressPhoneNumber", null, true);
            Metadata.Name.SetValue(DeliveryAddressPhoneNumberProperty.Metadata, new ResourceValue<string>("PhoneNumber"));
            Metadata.Group[DeliveryAddressPhoneNumberProperty.Metadata] = ResourceValue<string>.GetValue("DeliveryAddress");

            #endregion //DeliveryAddressPhoneNumber

            #endregion //ProductProperties

            #region //Base/general properties

            #region //ProductType

            // A disabled ProductType value that uses the CreateInstance clone mode.
            ProductTypeProperty = DynamicProperty.Register<ProductType>("ProductType", null, true);
            Metadata.Name.SetValue(ProductTypeProperty.Metadata, new ResourceValue<string>("Type"));
            Metadata.IsEnabled[ProductTypeProperty.Metadata] = false;
            ProductTypeProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            #endregion //ProductType

            #region //MemoOwner
            // MemoOwner and ContactTableOwner both hold a Product, use the five-argument Register
            // overload, and are disabled, as is the IsEmptyProduct flag.
            MemoOwnerProperty = DynamicProperty.Register<Product>("MemoOwner", null, true, null, false);
            Metadata.IsEnabled[MemoOwnerProperty.Metadata] = false;

            ContactTableOwnerProperty = DynamicProperty.Register<Product>("ContactTableOwner", null, true, null, false);
            Metadata.IsEnabled[ContactTableOwnerProperty.Metadata] = false;

            IsEmptyProductProperty = DynamicProperty.Register<Boolean>("IsEmptyProduct", false, true);
            Metadata.IsEnabled[IsEmptyProductProperty.Metadata] = false;

            #endregion //MemoOwner

            #region //ComponentPlaceHolders
            // An array of Rectangle values cloned with CreateInstance; the two counts below
            // default to 0 and are disabled and read-only.
            ComponentPlaceHoldersProperty = DynamicProperty.Register<Rectangle[]>("ComponentPlaceHolders", null, true);
            Metadata.IsEnabled[ComponentPlaceHoldersProperty.Metadata] = false;
            ComponentPlaceHoldersProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            ComponentPositionsCountProperty = DynamicProperty.Register<Int32>("ComponentPositionsCount", 0, true);
            Metadata.IsEnabled[ComponentPositionsCountProperty.Metadata] = false;
            Metadata.IsReadOnly[ComponentPositionsCountProperty.Metadata] = true;

            UsedComponentPositionsCountProperty = DynamicProperty.Register<Int32>("UsedComponentPositionsCount", 0, true);
            Metadata.IsEnabled[UsedComponentPositionsCountProperty.Metadata] = false;
            Metadata.IsReadOnly[UsedComponentPositionsCountProperty.Metadata] = true;

            #endregion //ComponentPlaceHolders

            #region //Contact info properties

            #region //Name

            // The group value is computed once from the "Maker" resource through AddDefaultSufix
            // and reused by the eight contact properties below and by the Logo group under
            // "Settings".
            var group = AddDefaultSufix(ResourceValue<string>.GetValue("Maker"));

            // The contact properties from Name to CompanyRegistrationNumber get only this shared
            // group; no Name metadata is set for them here.
            NameProperty = DynamicProperty.Register<IMultiCulture<string>>("Name", null, true);
            Metadata.Group[NameProperty.Metadata] = group;

            #endregion //Name

            #region //ContactPerson

            ContactPersonProperty = DynamicProperty.Register<string>("ContactPerson", null, true);
            Metadata.Group[ContactPersonProperty.Metadata] = group;

            #endregion //ContactPerson

            #region //Address

            AddressProperty = DynamicProperty.Register<Address>("Address", null, true);
            Metadata.Group[AddressProperty.Metadata] = group;

            #endregion //Address

            #region //PhoneNumber

            PhoneNumberProperty = DynamicProperty.Register<PhoneNumber>("PhoneNumber", null, true);
            Metadata.Group[PhoneNumberProperty.Metadata] = group;

            #endregion //PhoneNumber

            #region //Email

            EmailProperty = DynamicProperty.Register<Email>("Email", null, true);
            Metadata.Group[EmailProperty.Metadata] = group;

            #endregion //Email

            #region //WebSite

            WebSiteProperty = DynamicProperty.Register<WebSite>("WebSite", null, true);
            Metadata.Group[WebSiteProperty.Metadata] = group;

            #endregion //WebSite

            #region //VATRegistrationNumber

            VATRegistrationNumberProperty = DynamicProperty.Register<VATRegistrationNumber>("VATRegistrationNumber", null, true);
            Metadata.Group[VATRegistrationNumberProperty.Metadata] = group;

            #endregion //VATRegistrationNumber

            #region //CompanyRegistrationNumber

            CompanyRegistrationNumberProperty = DynamicProperty.Register<CompanyRegistrationNumber>("CompanyRegistrationNumber", null, true);
            Metadata.Group[CompanyRegistrationNumberProperty.Metadata] = group;

            #endregion //CompanyRegistrationNumber

            #region //Logo

            // ImageData registered without a default value and cloned with CreateInstance.
            LogoProperty = DynamicProperty.RegisterUnset<ImageData>("Logo", false, true);
            LogoProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;
            Metadata.Name.SetValue(LogoProperty.Metadata, new ResourceValue<string>("Logo"));
            // The group is stored only under the "Settings" key, and the next line disables the
            // logo under "Report".
            Metadata.Group.SetValue(LogoProperty.Metadata, group, null, "Settings");
            Metadata.IsEnabled.SetValue(LogoProperty.Metadata, false, null, "Report");

            #endregion //Logo

            #endregion //Contact info properties

            #region //Setting properties

            #region //Antialiasing

            // Defaults to MultisampleMode.NoMultisampling, in the Settings group.
            AntialiasingProperty = DynamicProperty.Register<MultisampleMode>("Antialiasing", MultisampleMode.NoMultisampling, true);
            Metadata.Name[AntialiasingProperty.Metadata] = ResourceValue<string>.GetValue("Antialiasing");
            Metadata.Group[AntialiasingProperty.Metadata] = ResourceValue<string>.GetValue("Group_Settings");

            #endregion //Antialiasing

            #region //PageBorderSize

            // Defaults to PageBorderSize.A4.
            PageBorderSizeProperty = DynamicProperty.Register<PageBorderSize>("PageBorderSize", PageBorderSize.A4, true);
            Metadata.Name[PageBorderSizeProperty.Metadata] = ResourceValue<string>.GetValue("PageBorderSize");
            Metadata.Group[PageBorderSizeProperty.Metadata] = ResourceValue<string>.GetValue("Group_Settings");

            #endregion //PageBorderSize

            #region //SchemeBackgroundColor

            // This color is the default for both the scheme and the model grid lines below; the
            // background defaults use Colors.Black instead.
            var colorVal = Colors.Snow;
            SchemeBackgroundColorProperty = DynamicProperty.Register<IColor>("SchemeBackgroundColor", Colors.Black, true);
            Metadata.Group[SchemeBackgroundColorProperty.Metadata] = ResourceValue<string>.GetValue("OnePoleScheme");
            Metadata.Name[SchemeBackgroundColorProperty.Metadata] = ResourceValue<string>.GetValue("Background");

            #endregion //SchemeBackgroundColor

            #region //SchemeShowGrid

            SchemeShowGridProperty = DynamicProperty.Register<Boolean>("SchemeShowGrid", true, true);
            Metadata.Group[SchemeShowGridProperty.Metadata] = ResourceValue<string>.GetValue("OnePoleScheme");
            Metadata.Name[SchemeShowGridProperty.Metadata] = ResourceValue<string>.GetValue("ShowGrid");

            #endregion //SchemeShowGrid

            #region //SchemeGridLinesColor

            // The registered name is "SchemeGridLines", not the field name, so any lookup by name
            // must use that string.
            SchemeGridLinesColorProperty = DynamicProperty.Register<IColor>("SchemeGridLines", colorVal, true);
            Metadata.Group[SchemeGridLinesColorProperty.Metadata] = ResourceValue<string>.GetValue("OnePoleScheme");
            Metadata.Name[SchemeGridLinesColorProperty.Metadata] = ResourceValue<string>.GetValue("GridLinesColor");

            #endregion //SchemeGridLinesColor

            #region //SchemeGridStepColor

            // Defaults to 0.007. The shared GreaterThanZeroValidationRule instance is also used
            // for the model grid step.
            SchemeGridStepProperty = DynamicProperty.Register<double>("SchemeGridStep", .007, true);
            Metadata.Group[SchemeGridStepProperty.Metadata] = ResourceValue<string>.GetValue("OnePoleScheme");
            Metadata.Name[SchemeGridStepProperty.Metadata] = ResourceValue<string>.GetValue("GridStep");
            WpfMetadata.ValidationRule[SchemeGridStepProperty.Metadata] = GreaterThanZeroValidationRule;

            #endregion //SchemeGridStepColor

            #region //ModelBackgroundColor

            // The model view has its own background, grid flag, grid-line color and grid step, set
            // up in the same order as the one-pole scheme ones but in the "Model" group.
            ModelBackgroundColorProperty = DynamicProperty.Register<IColor>("ModelBackgroundColor", Colors.Black, true);
            Metadata.Group[ModelBackgroundColorProperty.Metadata] = ResourceValue<string>.GetValue("Model");
            Metadata.Name[ModelBackgroundColorProperty.Metadata] = ResourceValue<string>.GetValue("Background");

            #endregion //ModelBackgroundColor

            #region //ModelShowGrid

            ModelShowGridProperty = DynamicProperty.Register<Boolean>("ModelShowGrid", true, true);
            Metadata.Group[ModelShowGridProperty.Metadata] = ResourceValue<string>.GetValue("Model");
            Metadata.Name[ModelShowGridProperty.Metadata] = ResourceValue<string>.GetValue("ShowGrid");

            #endregion //ModelShowGrid

            #region //ModelGridLinesColor

            // Registered as "ModelGridLines", matching the scheme property's naming.
            ModelGridLinesColorProperty = DynamicProperty.Register<IColor>("ModelGridLines", colorVal, true);
            Metadata.Group[ModelGridLinesColorProperty.Metadata] = ResourceValue<string>.GetValue("Model");
            Metadata.Name[ModelGridLinesColorProperty.Metadata] = ResourceValue<string>.GetValue("GridLinesColor");

            #endregion //ModelGridLinesColor

            #region //ModelGridStepColor

            // The default is DefaultComponentWidth, so a change to that value also changes this
            // default.
            ModelGridStepProperty = DynamicProperty.Register<double>("ModelGridStep", DefaultComponentWidth, true);
            Metadata.Group[ModelGridStepProperty.Metadata] = ResourceValue<string>.GetValue("Model");
            Metadata.Name[ModelGridStepProperty.Metadata] = ResourceValue<string>.GetValue("GridStep");
            WpfMetadata.ValidationRule[ModelGridStepProperty.Metadata] = GreaterThanZeroValidationRule;
            #endregion //ModelGridStepColor

            #region //ProxyConfiguration

            // A single ProxySettings instance is created here as the default value when
            // InitProperties runs.
            ProxyConfigurationProperty = DynamicProperty.Register<ProxySettings>("ProxyConfiguration", new ProxySettings(), true);
            Metadata.Name.SetValue(ProxyConfigurationProperty.Metadata, new ResourceValue<string>("Proxy"));
            Metadata.Group[ProxyConfigurationProperty.Metadata] = ResourceValue<string>.GetValue("Connection");

            #endregion //ProxyConfiguration

            #region //AutoDownloadSymbols

            // Defaults to true.
            AutoDownloadSymbolsProperty = DynamicProperty.Register<Boolean>("AutoDownloadSymbols", true, true);
            Metadata.Name.SetValue(AutoDownloadSymbolsProperty.Metadata, new ResourceValue<string>("AutoDownloadSymbols"));
            Metadata.Group[AutoDownloadSymbolsProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion //AutoDownloadSymbols

            #region //LoginData

            // The value type is object, so the setting can hold any login data object; the default
            // is null.
            LoginDataProperty = DynamicProperty.Register<object>("LoginData", (object)null, true);
            Metadata.Group[LoginDataProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            Metadata.Name.SetValue(LoginDataProperty.Metadata, new ResourceValue<string>("LoginData"));

            #endregion //LoginData      

            #region //KeyboardShortCuts

            KeyboardShortCutsProperty = DynamicProperty.Register<List<KeyboardShortCutItem>>("KeyboardShortCuts", null, true);
            // Clones a list by copying each item through Clone and casting back with as. A value
            // that is not a List<KeyboardShortCutItem> gives a null source, on which Select throws
            // ArgumentNullException.
            KeyboardShortCutsProperty.CloneValueMethod = t => new List<KeyboardShortCutItem>((t as List<KeyboardShortCutItem>).Select(i => i.Clone() as KeyboardShortCutItem));

            // default
            KeyboardShortCutsProperty.SetDefaultValue(CreateDefaultKeyboardShortCuts());

            // The default list is built once by CreateDefaultKeyboardShortCuts and set through
            // SetDefaultValue, not through the Register call.
            Metadata.Name[KeyboardShortCutsProperty.Metadata] = ResourceValue<string>.GetValue("KeyboardShortcuts");
            Metadata.Group[KeyboardShortCutsProperty.Metadata] = ResourceValue<string>.GetValue("Group_Settings");

            #endregion //KeyboardShortCuts

            #region //AutomaticSchemeDrawing

            // Defaults to SchemeDraftingMode.Auto.
            AutomaticSchemeDrawingProperty = DynamicProperty.Register<SchemeDraftingMode>("AutomaticSchemeDrawing",
                                                                                          SchemeDraftingMode.Auto,
                                                                                          true);
            Metadata.Name[AutomaticSchemeDrawingProperty.Metadata] =
                ResourceValue<string>.GetValue("AutomaticSchemeDrawing");
            Metadata.Group[AutomaticSchemeDrawingProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

            #endregion //AutomaticSchemeDrawing

            #endregion //Setting properties

            #region //NodeTree like properties

            #region //MaxAmbientTemperatureProperty

            // This block must run after the temperature registrations above; on a null field,
            // .Metadata would throw NullReferenceException. It supplies the kelvin quality the
            // defaults rely on.
            Metadata.Name.SetValue(MaxAmbientTemperatureProperty.Metadata, new ResourceValue<string>("MaxAmbientTemperature"));
            Metadata.Quality[MaxAmbientTemperatureProperty.Metadata] = Base.Kelvin;
            Metadata.Group[MaxAmbientTemperatureProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion //MaxAmbientTemperatureProperty

            #region //MinAmbientTemperatureProperty

            Metadata.Name.SetValue(MinAmbientTemperatureProperty.Metadata, new ResourceValue<string>("MinAmbientTemperature"));
            Metadata.Quality[MinAmbientTemperatureProperty.Metadata] = Base.Kelvin;
            Metadata.Group[MinAmbientTemperatureProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");

            #endregion //MinAmbientTemperatureProperty

            #region //CU Weight

            #region//CU Weight/Length

            // Uses the "CUWeight" name resource like CUWeightProperty. Stored in kg/m and shown in
            // kg/km, so 0.5 kg/m is shown as 500.
            Metadata.Name.SetValue(CUWeightPerMeterProperty.Metadata, new ResourceValue<string>("CUWeight"));
            Metadata.Quality[CUWeightPerMeterProperty.Metadata] = QualityHelper.Divide(Base.Kilogram, Base.Meter);
            Metadata.DisplayQuality[CUWeightPerMeterProperty.Metadata] = QualityHelper.Divide(Base.Kilogram, LorsaRa.Common.Qualities.Units.KiloMeter);
            Metadata.Group[CUWeightPerMeterProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            Metadata.IsReadOnly[CUWeightPerMeterProperty.Metadata] = true;
            #endregion//CU Weight/Length

            #region//CU Weight

            // Stored in kilograms and shown in grams; 1.2 kg is shown as 1200.
            Metadata.Name.SetValue(CUWeightProperty.Metadata, new ResourceValue<string>("CUWeight"));
            Metadata.Quality[CUWeightProperty.Metadata] = Base.Kilogram;
            Metadata.DisplayQuality[CUWeightProperty.Metadata] = Base.Gram;
            Metadata.Group[CUWeightProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            Metadata.IsReadOnly[CUWeightProperty.Metadata] = true;

            #endregion//CU

            #endregion //CU Weight

            #region //AL Weight

            #region//AL Weight/Length

            Metadata.Name.SetValue(ALWeightProperty.Metadata, new ResourceValue<string>("ALWeight"));
            // The quality is kg per kilometer directly, and no DisplayQuality is set for this
            // property.
            Metadata.Quality[ALWeightProperty.Metadata] = QualityHelper.Divide(Base.Kilogram, LorsaRa.Common.Qualities.Units.KiloMeter);
            Metadata.Group[ALWeightProperty.Metadata] = ResourceValue<string>.GetValue("Group_Electrical");
            Metadata.IsReadOnly[ALWeightProperty.Metadata] = true;

            #endregion//AL Weight/Length

            #endregion //ALL Weight

            #region //Temporary scenes

            // Three disabled ISceneNode<Vector2> holders for the front view, the three-line scheme
            // and the scheme.
            TmpFrontViewSceneProperty = DynamicProperty.Register<ISceneNode<Vector2>>("TmpFrontViewScene", null, true);
            Metadata.IsEnabled[TmpFrontViewSceneProperty.Metadata] = false;

            TmpThreeLineSchemeSceneProperty = DynamicProperty.Register<ISceneNode<Vector2>>("TmpThreeLineSchemeScene", null, true);
            Metadata.IsEnabled[TmpThreeLineSchemeSceneProperty.Metadata] = false;

            TmpSchemeSceneProperty = DynamicProperty.Register<ISceneNode<Vector2>>("TmpSchemeScene", null, true);
            Metadata.IsEnabled[TmpSchemeSceneProperty.Metadata] = false;

            #endregion //Temporary scenes

            #region //SourceFileCheckSum

            // A disabled string that uses the CreateInstance clone mode.
            SourceFileCheckSumProperty = DynamicProperty.Register<string>("SourceFileCheckSum", null, true);
            Metadata.IsEnabled[SourceFileCheckSumProperty.Metadata] = false;
            SourceFileCheckSumProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            #endregion //SourceFileCheckSum

            #region //BackupFileName

            // Registered under "BackupFileNameProperty". SerializeValue false leaves the value out
            // of serialization, and clones use CopyReference.
            BackupFileNameProperty = DynamicProperty.Register<string>("BackupFileNameProperty", null, true);
            Metadata.IsEnabled[BackupFileNameProperty.Metadata] = false;
            BackupFileNameProperty.SerializeValue = false;
            BackupFileNameProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CopyReference;

            #endregion //BackupFileName

            #region //Maintenance

            #region //SaveReminderDelay

            // An int with a default of 0; no unit quality is attached.
            SaveReminderDelayProperty = DynamicProperty.Register("SaveReminderDelay", default(int), true);
            Metadata.Group[SaveReminderDelayProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            Metadata.Name[SaveReminderDelayProperty.Metadata] = ResourceValue<string>.GetValue("SaveReminderDelay");

            #endregion //SaveReminderDelay

            #region //ComponentVerticalDeploymentDirection

            // The vertical direction is registered under "ComponentDeploymentDirection" and
            // defaults to FromTopToBottom.
            ComponentVerticalDeploymentDirectionProperty =
                DynamicProperty.Register("ComponentDeploymentDirection",
                                         ComponentDeploymentDirection.FromTopToBottom,
                                         true);
            Metadata.Group[ComponentVerticalDeploymentDirectionProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            Metadata.Name[
                ComponentVerticalDeploymentDirectionProperty.Metadata] = ResourceValue<string>.GetValue("ComponentDeploymentDirection");

            #endregion

            #region //ComponentHorizontalDeploymentDirection

            // nameof yields "ComponentHorizontalDeploymentDirection" here, so the two direction
            // properties have different registered names.
            ComponentHorizontalDeploymentDirectionProperty =
                DynamicProperty.Register(nameof(ComponentHorizontalDeploymentDirection),
                                         ComponentHorizontalDeploymentDirection.FromLeftToRight,
                                         true);
            Metadata.Group[ComponentHorizontalDeploymentDirectionProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");
            // Both direction properties take their display name from the same
            // "ComponentDeploymentDirection" resource.
            Metadata.Name[
                ComponentHorizontalDeploymentDirectionProperty.Metadata] = ResourceValue<string>.GetValue("ComponentDeploymentDirection");

            #endregion

            #endregion //Maintenance

            #endregion //NodeTree like properties

            #endregion //Base/general properties

            #region AdditionalProcessingNeeded

            // Makes three Cable properties read-only under the "CablesTable" key; their property
            // fields must already be non-null when this runs.
            Metadata.IsReadOnly.SetValue(Cable.ConductorMaterialProperty.Metadata, true, null, "CablesTable");
            Metadata.IsReadOnly.SetValue(Cable.CrossSectionProperty.Metadata, true, null, "CablesTable");
            Metadata.IsReadOnly.SetValue(Cable.LengthProperty.Metadata, true, null, "CablesTable");

            #endregion //AdditionalProcessingNeeded

            #region //PhaseWireTag

            // A disabled string with a null default.
            PhaseWireTagProperty = DynamicProperty.Register<string>("PhaseWireTag", default(string), true);
            Metadata.IsEnabled[PhaseWireTagProperty.Metadata] = false;
            #endregion //PhaseWireTag

            #region //PoleCount

            // Stored as a string, not a number, and placed in the Technical group through the
            // shared technicalGroupName object.
            PoleCountProperty = DynamicProperty.Register<string>("PoleCount", null, true);
            Metadata.Name.SetValue(PoleCountProperty.Metadata, new ResourceValue<string>("PoleCount"));
            Metadata.Group.SetValue(PoleCountProperty.Metadata, technicalGroupName);

            #endregion //PoleCount


            #region CabinetAvailablePositions

            // A disabled int defaulting to 0.
            CabinetAvailablePositionsProperty = DynamicProperty.Register<Int32>("CabinetAvailablePositions", 0, true);
            Metadata.IsEnabled[CabinetAvailablePositionsProperty.Metadata] = false;

            #endregion //CabinetAvailablePositions


            #region OldCabinetCorner

            // Defaults to Vector2.Zero, is left out of serialization and uses CopyReference when
            // cloned, as BackupFileName does.
            OldCabinetCornerProperty = DynamicProperty.Register<Vector2>("OldCabinetCorner", Vector2.Zero, true);
            OldCabinetCornerProperty.SerializeValue = false;
            OldCabinetCornerProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CopyReference;

            Metadata.IsEnabled[OldCabinetCornerProperty.Metadata] = false;

            #endregion //OldCabinetCorner

            #region //Selectivity

            // A string array that is disabled and cloned with CreateInstance, like the other
            // array-valued properties.
            SelectivityProperty =
            DynamicProperty.Register<String[]>("Selectivity",
                                               null,
                                               true);

            SelectivityProperty.CloneBehavior = DynamicProperty.CloneBehaviorModes.CreateInstance;

            Metadata.IsEnabled[SelectivityProperty.Metadata] = false;

            #endregion //Selectivity
        }

        #endregion Public Methods
    }
}
