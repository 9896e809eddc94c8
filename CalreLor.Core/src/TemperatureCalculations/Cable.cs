/*
 * Models one cable as editable inputs (length, cross-section, four conductor choices, wire and
 * circuit counts) plus three outputs: power loss per meter, maximum current and total power loss.
 * Static property descriptors carry units, number formats and validation rules for property
 * tables, and AvailableProperties hands them out in display order. Update recomputes the per-meter
 * loss and maximum current for a given ambient temperature through ConductorCalculation. PowerLoss
 * is always the per-meter loss times the length, and its change is raised whenever either factor
 * changes. Serialize writes the stored values, and the nested Activator writes them straight back
 * into the fields.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Windows.Controls;


namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Represents a cable with various properties such as length, cross-section, and conductor details.
    /// Implements notification of property changes and XML serialization.
    /// </summary>
    public class Cable : NotifyPropertyChangeSimple, ISerializable, IHaveAvailableProperties
    {

        #region Static Property Definitions

        /// <summary>
        /// Each descriptor is assigned once in the static constructor and shared by every Cable
        /// instance.
        /// </summary>
        public static readonly IProperty LengthProperty;

        public static readonly IProperty CrossSectionProperty;


        public static readonly IProperty ConductorArrangementProperty;


        public static readonly IProperty ConductorIsolationProperty;


        public static readonly IProperty ConductorPlacementProperty;


        public static readonly IProperty ConductorMaterialProperty;


        public static readonly IProperty NumberOfWiresProperty;


        public static readonly IProperty NumberOfCircuitsProperty;

        public static readonly IProperty PowerLossPerMeterProperty;

        /// <summary>
        /// Describes the computed PowerLoss, which has no backing field or setter.
        /// </summary>
        public static readonly IProperty PowerLossProperty;

        /// <summary>
        /// Its label comes from the "MaximalCurrent" resource rather than from a key named after
        /// the property.
        /// </summary>
        public static readonly IProperty IMaxProperty;

        #endregion

        #region Static Constructors

        /// <summary>
        /// Each descriptor pairs a property name with a resource label before metadata is attached.
        /// The resource labels match the property names, except for IMax.
        /// </summary>
        static Cable()
        {
            LengthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("Length", true, false, new ResourceValue<string>(nameof(Length)));
            LorsaRa.Common.Metadata.Quality[LengthProperty.Metadata] = SI.Base.Meter;
            // Length is in meters and is checked by GreaterThanZeroValidationRule.
            // CablePropertiesViewModel reads that rule and keeps Add disabled while it fails.
            LorsaRa.Common.WPF.Metadata.ValidationRule[LengthProperty.Metadata] = Helper.GreaterThanZeroValidationRule;

            CrossSectionProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("CrossSection", true, false, new ResourceValue<string>(nameof(CrossSection)));
            LorsaRa.Common.Metadata.Quality[CrossSectionProperty.Metadata] = SI.Derived.SquareMeter;
            // The declared quality is square meters, while the display quality is square
            // millimeters.
            LorsaRa.Common.Metadata.DisplayQuality[CrossSectionProperty.Metadata] = SI.Derived.SquareMiliMeter;

            ConductorArrangementProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("ConductorArrangement", true, false, new ResourceValue<string>(nameof(ConductorArrangement)));

            ConductorIsolationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("ConductorIsolation", true, false, new ResourceValue<string>(nameof(ConductorIsolation)));

            ConductorPlacementProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("ConductorPlacement", true, false, new ResourceValue<string>(nameof(ConductorPlacement)));

            ConductorMaterialProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("ConductorMaterial", true, false, new ResourceValue<string>(nameof(ConductorMaterial)));

            NumberOfWiresProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("NumberOfWires", true, false, new ResourceValue<string>(nameof(NumberOfWires)));
            // Wire and circuit counts step by 1 in the editor and are checked by the integer rule.
            // OnCanAdd in CablePropertiesViewModel blocks Add while either fails.
            LorsaRa.Common.Metadata.StepChange[NumberOfWiresProperty.Metadata] = 1.0;
            LorsaRa.Common.WPF.Metadata.ValidationRule[NumberOfWiresProperty.Metadata] = Helper.GreaterThanZeroIntValidationRule;

            NumberOfCircuitsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("NumberOfCircuits", true, false, new ResourceValue<string>(nameof(NumberOfCircuits)));
            LorsaRa.Common.Metadata.StepChange[NumberOfCircuitsProperty.Metadata] = 1.0;
            LorsaRa.Common.WPF.Metadata.ValidationRule[NumberOfCircuitsProperty.Metadata] = Helper.GreaterThanZeroIntValidationRule;

            PowerLossPerMeterProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("PowerLossPerMeter", true, true, new ResourceValue<string>(nameof(PowerLossPerMeter)));
            // The per-meter quality is built by dividing watt by meter; "F1" formats the value
            // with one decimal.
            LorsaRa.Common.Metadata.Quality[PowerLossPerMeterProperty.Metadata] = LorsaRa.Common.Qualities.Helper.Divide(SI.Derived.Watt, SI.Base.Meter, null, null, 0d, null);
            LorsaRa.Common.Metadata.NumberFormat[PowerLossPerMeterProperty.Metadata] = "F1";


            PowerLossProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("PowerLoss", true, true, new ResourceValue<string>(nameof(PowerLoss)));
            LorsaRa.Common.Metadata.Quality[PowerLossProperty.Metadata] = SI.Derived.Watt;
            LorsaRa.Common.Metadata.NumberFormat[PowerLossProperty.Metadata] = "F1";

            IMaxProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Cable>("IMax", true, true, new ResourceValue<string>("MaximalCurrent"));
            LorsaRa.Common.Metadata.Quality[IMaxProperty.Metadata] = SI.Base.Ampere;
            LorsaRa.Common.Metadata.NumberFormat[IMaxProperty.Metadata] = "F1";
        }

        /// <summary>
        /// New cables start with 2 wires, 1 circuit and placement B1. Arrangement, isolation and
        /// material keep their enum default, and length is 0.
        /// </summary>
        public Cable()
        {
            _numberOfWires = 2;
            _numberOfCircuits = 1;
            // Takes the fourth entry of ConductorCalculation.CableCrossSections, so that array
            // must hold at least four values.
            _crossSection = ConductorCalculation.CableCrossSections[3];
            _conductorPlacement = ConductorPlacement.B1;
        }
        #endregion

        #region Properties

        private ConductorPlacement _conductorPlacement;

        private ConductorIsolation _conductorIsolation;
        private ConductorArrangement _conductorArrangement;

        private ConductorMaterial _conductorMaterial;

        private double _crossSection;

        private double _length;

        public double Length
        {
            get => _length;
            set => SetValue(nameof(Length), _length != value, value, ref _length);
        }

        public double CrossSection
        {
            get => _crossSection;
            set => SetValue(nameof(CrossSection), _crossSection != value, value, ref _crossSection);
        }

        public ConductorArrangement ConductorArrangement
        {
            get => _conductorArrangement;
            set => SetValue(nameof(ConductorArrangement), _conductorArrangement != value, value, ref _conductorArrangement);
        }

        public ConductorIsolation ConductorIsolation
        {
            get => _conductorIsolation;
            set => SetValue(nameof(ConductorIsolation), _conductorIsolation != value, value, ref _conductorIsolation);
        }

        public ConductorPlacement ConductorPlacement
        {
            get => _conductorPlacement;
            set => SetValue(nameof(ConductorPlacement), _conductorPlacement != value, value, ref _conductorPlacement);
        }

        public ConductorMaterial ConductorMaterial
        {
            get => _conductorMaterial;
            set => SetValue(nameof(ConductorMaterial), _conductorMaterial != value, value, ref _conductorMaterial);
        }

        private int _numberOfWires;

        public int NumberOfWires
        {
            get => _numberOfWires;
            set => SetValue(nameof(NumberOfWires), _numberOfWires != value, value, ref _numberOfWires);
        }

        private int _numberOfCircuits;

        public int NumberOfCircuits
        {
            get => _numberOfCircuits;
            set => SetValue(nameof(NumberOfCircuits), _numberOfCircuits != value, value, ref _numberOfCircuits);
        }

        private double _powerLossPerMeter;

        public double PowerLossPerMeter
        {
            get => _powerLossPerMeter;
            // The private setter means only Update assigns the per-meter loss through the
            // property. The Activator writes the field directly.
            private set => SetValue(nameof(PowerLossPerMeter), _powerLossPerMeter != value, value, ref _powerLossPerMeter);
        }

        /// <summary>
        /// Computed on every read, for example 12.5 W/m over 8 m gives 100. DoOnPropertyChanged
        /// raises its change notification because no setter exists to do it.
        /// </summary>
        public double PowerLoss => PowerLossPerMeter * Length;

        private double _imax;

        public double IMax
        {
            get => _imax;
            set => SetValue(nameof(IMax), _imax != value, value, ref _imax);
        }

        #endregion

        #region IHaveAvailableProperties

        /// <summary>
        /// Yields eleven descriptors: the inputs first, then IMax, per-meter loss and total loss.
        /// Each enumeration starts the sequence again.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return CrossSectionProperty;
                yield return ConductorPlacementProperty;
                yield return ConductorArrangementProperty;
                yield return ConductorIsolationProperty;
                yield return ConductorMaterialProperty;
                yield return NumberOfWiresProperty;
                yield return NumberOfCircuitsProperty;
                yield return LengthProperty;
                yield return IMaxProperty;
                yield return PowerLossPerMeterProperty;
                yield return PowerLossProperty;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the calculated properties based on the ambient temperature.
        /// </summary>
        /// <param name="ambientTemperature">The ambient temperature in Celsius.</param>
        public void Update(double ambientTemperature)
        {
            // Power loss per meter depends on cross-section and temperature.
            PowerLossPerMeter = ConductorCalculation.PowerLossAtIMax(
                    ConductorIsolation, ConductorPlacement, ConductorMaterial,
                    ConductorArrangement, NumberOfWires, CrossSection, ambientTemperature,
                    NumberOfCircuits);
            // Runs after the per-meter loss is assigned. Each setter raises a change only when its
            // value actually differs.
            IMax = ComputeIMax(ambientTemperature);
         }

        /// <summary>
        /// Serializes the cable data to XML.
        /// </summary>
        /// <param name="data">The serialization data object.</param>
        public void Serialize(ISerializationData data)
        {
            // Writes ten values under their property names, the same names FillProperties reads.
            // PowerLoss is left out because it is rebuilt from PowerLossPerMeter and Length.
            data.AddValueType(Length, nameof(Length));
            data.AddValueType(CrossSection, nameof(CrossSection));
            data.AddValueType(ConductorArrangement, nameof(ConductorArrangement));
            data.AddValueType(ConductorIsolation, nameof(ConductorIsolation));
            data.AddValueType(ConductorPlacement, nameof(ConductorPlacement));
            data.AddValueType(ConductorMaterial, nameof(ConductorMaterial));
            data.AddValueType(NumberOfWires, nameof(NumberOfWires));
            data.AddValueType(NumberOfCircuits, nameof(NumberOfCircuits));
            data.AddValueType(PowerLossPerMeter, nameof(PowerLossPerMeter));
            data.AddValueType(IMax, nameof(IMax));
        }

        /// <summary>
        /// Setting Length to 8 when PowerLossPerMeter is 12.5 raises the Length change and then a
        /// PowerLoss change, so PowerLoss bindings reread 100.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(PowerLossPerMeter) || propertyName == nameof(Length))
            {
                OnPropertyChanged(nameof(PowerLoss));
            }
        }
        #endregion

        /// <summary>
        /// Computes the maximum current (IMax) based on the cable configuration and ambient temperature.
        /// This method encapsulates the domain‐specific logic for calculating IMax.
        /// </summary>
        private double ComputeIMax(double ambientTemperature)
        {
            // I30 uses isolation, placement, material, wire count and cross-section but not
            // temperature. Ambient temperature enters only through K1, with isolation, and
            // grouping enters through K2, from arrangement and circuit count.
            double i30 = ConductorCalculation.I30(ConductorIsolation, ConductorPlacement, ConductorMaterial, NumberOfWires, CrossSection);
            double k1 = ConductorCalculation.K1(ConductorIsolation, ambientTemperature);
            double k2 = ConductorCalculation.K2(ConductorArrangement, NumberOfCircuits);
            return ConductorCalculation.IMax(i30, k1, k2);
        }

        #region Activator Nested Class

        /// <summary>
        /// Deserialization first builds a Cable with its constructor defaults and then overwrites
        /// its fields. Because setters are bypassed, no change notifications fire while loading.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => true;

            public object CreateObject(IDeserializationData data) => new Cable();

            /// <summary>
            /// A missing element falls back to the value given here, not to the constructor
            /// default. A file without NumberOfWires loads 0 wires, and one without
            /// ConductorPlacement loads A1 rather than B1.
            /// </summary>
            public void FillProperties(IDeserializationData data, object item)
            {
                (item as Cable)._length = data.GetPropertyValue(nameof(Length), 0.0);
                (item as Cable)._crossSection = data.GetPropertyValue(nameof(CrossSection), 0.0);
                (item as Cable)._conductorArrangement =
                    data.GetPropertyValue(nameof(ConductorArrangement), ConductorArrangement.InTheAir);
                (item as Cable)._conductorIsolation =
                    data.GetPropertyValue(nameof(ConductorIsolation), ConductorIsolation.PVC);
                (item as Cable)._conductorPlacement =
                    data.GetPropertyValue(nameof(ConductorPlacement), ConductorPlacement.A1);
                (item as Cable)._conductorMaterial =
                    data.GetPropertyValue(nameof(ConductorMaterial), ConductorMaterial.Copper);
                (item as Cable)._numberOfWires = data.GetPropertyValue(nameof(NumberOfWires), 0);
                (item as Cable)._numberOfCircuits = data.GetPropertyValue(nameof(NumberOfCircuits), 0);
                (item as Cable)._powerLossPerMeter = data.GetPropertyValue(nameof(PowerLossPerMeter), 0.0);
                (item as Cable)._imax = data.GetPropertyValue(nameof(IMax), 0.0);
            }
        }

        #endregion
    }
}
