/*
 * View model of the temperature calculation wizard step. It exposes a Template selector plus a
 * fixed set of sub-properties of the parent's CalculationData, loads saved cabinet templates from
 * user settings, and drives a 3D scene viewer of the switchgear. Choosing a template writes its
 * values into CalculationData through DoOnPropertyChanged. Any change in CalculationData
 * re-selects whichever template now matches, guarded by a flag so that write-back does not
 * re-enter the reset. Clear detaches the handler and disposes the viewer, so it must run when the
 * page is dropped.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Viewmodel for the temperature calculation wizard step.
    /// </summary>
    public class TemperatureCalculationPage : SimpleWizardSubDataBase<CalculationViewModel>
    {
        // Constants:
        public static readonly object TemplateKey = new ComponentResourceKey(typeof(TemperatureCalculationPage), "TemplateKey");

        // Properties:
        public static readonly IProperty TemplateIProperty;

        // Members:
        private CabinetPropertiesWizard.TemplateData[] _availableTemplates;
        private CabinetPropertiesWizard.TemplateData _template;
        /// <summary>
        /// True only while the change handler re-selects the template. Setting Template writes
        /// values back into CalculationData, which raises PropertyChanged again, and this flag
        /// stops that nested call from resetting the template once more.
        /// </summary>
        private bool _skipTemplateReset;

        /// <summary>
        /// Template comes first, then the calculation inputs, then the computed result values; the
        /// order of the Adds is the order the page lists them.
        /// </summary>
        private List<IProperty> _availableProperties;

        // Constructors:
        public TemperatureCalculationPage(CalculationViewModel data)
            : base(data)
        {
            // The property named CalculationData serves as the parent path, so each sub-property
            // binds as `CalculationData.X` on this page.
            IProperty calculationDataIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TemperatureCalculationPage>(nameof(CalculationData));
            _availableProperties = new List<IProperty>(7);
            _availableProperties.Add(TemplateIProperty);

            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.MinAmbientTemperatureProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.MaxAmbientTemperatureProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.AdditionalPowerLossProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.TypeOfLoadProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.AssumedLoadingFactorProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.MainFuseProperty));

            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.MaxTemperatureProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.MaxAllowedTemperatureProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.RemainingPowerLossCapacityProperty));
            _availableProperties.Add(LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(calculationDataIProperty, CalculationData.ComponentPowerLossSumProperty));

            // Returns null when no templates were saved, in which case AvailableTemplates and
            // Template stay null.
            CabinetPropertiesWizard.TemplateData[] templates = LorsaRa.Common.UserSettings.Helper.GetSettingsValue<CabinetPropertiesWizard.TemplateData[]>(
                CalreLorInitialization.Instance.TryGetUserSettings("CabinetPropertiesWizardData"), "Templates");
            if (templates != null)
            {
                AvailableTemplates = templates.ToArray();
                // The initial selection is the first template equal to the current data, or null.
                // The handler is subscribed only after this, so the write-back that this
                // assignment triggers does not reach OnCalculationDataPropertyChanged.
                Template = templates.FirstOrDefault(t => t.AreEqual(CalculationData));
            }

            CalculationData.PropertyChanged += OnCalculationDataPropertyChanged;

            // The viewer starts with the current switchgear and placement; later placement changes
            // are forwarded by the change handler.
            SceneViewer = new SceneViewer()
            {
                SwitchgearItem = CalculationData.SwitchgearItem,
                CabinetPlacement = CalculationData.Placement
            };
            SceneViewer.WorkingPlane.IsVisible = false;
            SceneViewer.AddRenderWindow(SceneViewer.CreateRenderWindow());
        }

        // Static constructor:
        static TemperatureCalculationPage()
        {
            TemplateIProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TemperatureCalculationPage>(nameof(Template), true, false, new ResourceValue<string>(nameof(Template)));
        }

        // Properties:
        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return _availableProperties; }
        }
        public CabinetPropertiesWizard.TemplateData Template
        {
            get { return _template; }
            // Notifies only when a different reference is assigned, so re-selecting the same
            // template does not write its values again.
            set { SetValue(nameof(Template), _template != value, value, ref _template); }
        }
        public CabinetPropertiesWizard.TemplateData[] AvailableTemplates
        {
            get { return _availableTemplates; }
            set { SetValue(nameof(AvailableTemplates), _availableTemplates != value, value, ref _availableTemplates); }
        }
        public CalculationData CalculationData
        {
            // Always reads through the parent, so this page has no copy of its own to go stale.
            get { return ParentData.CalculationData; }
        }

        public SceneViewer SceneViewer { get; private set; }

        // Methods:
        public override void Clear()
        {
            // Unsubscribing first keeps later CalculationData changes from reaching a disposed
            // viewer. SceneViewer is null after Clear.
            CalculationData.PropertyChanged -= OnCalculationDataPropertyChanged;
            SceneViewer.Dispose();
            SceneViewer = null;
            base.Clear();
        }
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Template))
            {
                // A null template, meaning no match, writes nothing into CalculationData.
                Template?.SetCalculationData(CalculationData);
            }
        }

        // Event handlers:
        private void OnCalculationDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_skipTemplateReset)
            {
                // For example, a user edits MaxAmbientTemperature: the matching template, or null,
                // is selected; a non-null template writes its values back; those nested change
                // events skip this block because the flag is set.
                _skipTemplateReset = true;
                Template = AvailableTemplates?.FirstOrDefault(t => t.AreEqual(CalculationData));
                _skipTemplateReset = false;
            }

            string name = LorsaRa.Common.Events.Helper.SinglePropertyName(e);
            if (name == nameof(CalculationData.MinAmbientTemperature))
            {
                // A new minimum is checked by the parent, and the maximum field's binding is
                // refreshed so its display re-evaluates against the new minimum.
                ParentData.CheckMinAmbientTemperature();
                Helper.UpdatePropertyControlBinding(LorsaRa.UI.WPF.Helper.GetCurrentWindow(), $"{nameof(CalculationData)}.{nameof(CalculationData.MaxAmbientTemperature)}");
            }
            else if (name == nameof(CalculationData.MaxAmbientTemperature))
            {
                // The reverse case: a new maximum refreshes the minimum field's binding.
                Helper.UpdatePropertyControlBinding(LorsaRa.UI.WPF.Helper.GetCurrentWindow(), $"{nameof(CalculationData)}.{nameof(CalculationData.MinAmbientTemperature)}");
            }
            else if (name == nameof(CalculationData.Placement))
            {
                SceneViewer.CabinetPlacement = CalculationData.Placement;
            }
        }
    }
}
