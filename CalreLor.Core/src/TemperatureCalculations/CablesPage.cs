/*
 * Drives a wizard sub-page of CalculationViewModel that shows the switchgear item's cables in a
 * table. The columns are material, cross-section, length, maximum current, both power-loss values
 * and the empty column. The static constructor makes the empty property writable and shows its
 * editor directly under the "CablesTable" key.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System.Collections.Generic;

namespace CalreLor.Core.TemperatureCalculations
{
    public class CablesPage : SimpleWizardSubDataBase<CalculationViewModel>
    {
        private IList<Cable> _cables;
        private ObservableCollectionEx<IProperty> _cableProperties;

        static CablesPage()
        {
            LorsaRa.Common.Metadata.IsReadOnly.SetValue(EmptyProperty.Instance.Metadata, false, 
                null, "CablesTable");
            LorsaRa.Common.Metadata.IsReadOnlyValue.SetValue(EmptyProperty.Instance.Metadata, false, 
                null, "CablesTable");
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess.SetValue(EmptyProperty.Instance.Metadata, false, 
                null, "CablesTable");
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.ShowEditorDirectly.SetValue(EmptyProperty.Instance.Metadata,true,
                null, "CablesTable");
        }

        public CablesPage(CalculationViewModel data) : base(data)
        {
            // The order of this initializer is the column order of the table.
            _cableProperties = new ObservableCollectionEx<IProperty>
            {
                Cable.ConductorMaterialProperty,
                Cable.CrossSectionProperty,
                Cable.LengthProperty,
                Cable.IMaxProperty,
                Cable.PowerLossPerMeterProperty,
                Cable.PowerLossProperty,
                EmptyProperty.Instance
            };

            // Holds a reference to the switchgear item's own list, so this page and the
            // calculation data work on the same Cable objects. Clear drops only this page's
            // reference.
            Cables = data.CalculationData.SwitchgearItem.Cables;
        }

        public IList<Cable> Cables
        {
            get => _cables;
            set => SetValue(nameof(Cables), _cables != value, value, ref _cables, true);
        }

        public ObservableCollectionEx<IProperty> CableProperties
        {
            get => _cableProperties;
        }

        public override void Clear()
        {
            base.Clear();
            Cables = null;
        }
    }
}
