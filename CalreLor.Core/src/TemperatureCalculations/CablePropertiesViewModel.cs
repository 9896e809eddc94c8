using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// ViewModel for managing a Cable model. It exposes editable cable properties,
    /// composes available cross-sections, and handles user commands.
    /// </summary>
    public class CablePropertiesViewModel : SimpleViewModelBase<Cable>
    {
        #region Fields

        private double[] _availableCrossSections;

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to the cable passed in directly, because the base constructor may set Model
        /// without going through OnModelChanged.
        /// </summary>
        public CablePropertiesViewModel(Cable cable) : base(cable)
        {
            cable.PropertyChanged += OnCablePropertyChanged;

            // The list of offered cross-sections depends on the conductor material.
            AvailableCrossSections = ConductorCalculation.GetCableCrossSections(cable.ConductorMaterial);
        }

        #endregion

        #region Editable Properties

        public IEnumerable<IProperty> CableProperties
        {
            get
            {
                yield return Cable.CrossSectionProperty;
                yield return Cable.ConductorArrangementProperty;
                yield return Cable.ConductorPlacementProperty;
                yield return Cable.ConductorMaterialProperty;
                yield return Cable.ConductorIsolationProperty;
                yield return Cable.NumberOfWiresProperty;
                yield return Cable.NumberOfCircuitsProperty;
                yield return Cable.LengthProperty;
            }
        }

        #endregion

        #region Available Cross-Sections

        public double[] AvailableCrossSections
        {
            get => _availableCrossSections;
            set => SetValue(nameof(AvailableCrossSections), _availableCrossSections != value, value, ref _availableCrossSections, true);
        }

        #endregion

        #region Overridden Methods

        /// <summary>Clears the model and resets internal state.</summary>
        public override void Clear()
        {
            base.Clear();
            // Setting Model to null unhooks the cable's PropertyChanged handler through
            // OnModelChanged.
            Model = null;
        }

        /// <summary>
        /// Called when a property changes. Resets the cross-section if it is not in the available list.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // When the offered list changes and the current cross-section is not in it, the first
            // entry is picked. This keeps the editor from showing a value that cannot be selected.
            // The list must not be empty.
            if (propertyName == nameof(AvailableCrossSections) && Model != null && AvailableCrossSections != null && !LorsaRa.Common.Collections.Helper.Contains(AvailableCrossSections, Model.CrossSection, null))
            {
                Model.CrossSection = AvailableCrossSections[0];
            }
        }

        /// <summary>Initializes the commands (Add and Cancel).</summary>
        protected override void InitCommands()
        {
            Commands.AddCancelCommand(OnCancel);
            Commands.Add(OnAdd, OnCanAdd, "Add", ResourceValue<string>.GetValue("Add"));
        }

        /// <summary>
        /// Recomposes available properties when the model changes.
        /// </summary>
        protected override void OnModelChanged(Cable newValue, Cable oldValue)
        {
            base.OnModelChanged(newValue, oldValue);

            // The handler is moved from the old model to the new one, so edits to a cable that has
            // been replaced no longer update this view model.
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnCablePropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += OnCablePropertyChanged;

                AvailableCrossSections = ConductorCalculation.GetCableCrossSections(newValue.ConductorMaterial);
            }
        }

        /// <summary>
        /// Add waits until each value meets the rule its property carries (LorsaRa.Common.WPF.Metadata.ValidationRule,
        /// read as the property controls read it): with no wire or circuit the cable's Update throws.
        /// </summary>
        private bool OnCanAdd()
        {
            return Model != null && CableProperties.All(p =>
                LorsaRa.Common.WPF.Metadata.ValidationRule.GetValue(p.Metadata, Model)?.Validate(p[Model], CultureInfo.CurrentCulture).IsValid != false);
        }

        private void OnAdd()
        {
            NavigateBack(true);
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        /// <summary>
        /// Handles property changes on the Cable model.
        /// When the conductor material changes, the available cross-sections are recomposed.
        /// </summary>
        private void OnCablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Cable.ConductorMaterial))
            {
                // This sets AvailableCrossSections, which in turn may reset CrossSection through
                // DoOnPropertyChanged.
                AvailableCrossSections = ConductorCalculation.GetCableCrossSections(Model.ConductorMaterial);
            }
        }

        #endregion
    }
}
