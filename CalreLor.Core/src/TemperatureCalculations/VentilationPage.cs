/*
 * View model of the ventilation wizard step. It decides whether the cabinet needs ventilation and
 * which one or two ventilation products to recommend. UpdateState first reads the ventilations
 * already in the switchgear. It then either reports that none is needed, or searches all
 * ventilation products usable with the cabinet, weakest cooling power first, for the first single
 * unit or pair that passes CheckVentilation. Setting a recommendation updates its brush and the
 * flags that tell whether the installed ventilations match, via DoOnPropertyChanged. A change of
 * VentilationIPCode on the calculation data reruns UpdateState.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.Products;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace CalreLor.Core.TemperatureCalculations
{
    /// <summary>
    /// Provides data for the ventilation wizard step.
    /// </summary>
    public class VentilationPage : SimpleWizardSubDataBase<CalculationViewModel>
    {
        // Members:
        private VentilationState _state;
        /// <summary>
        /// Null rather than empty when the switchgear holds no ventilation.
        /// </summary>
        private IList<Product> _usedVentilations;

        /// <summary>
        /// Whether the first and second installed ventilations match the first and second
        /// recommendation, compared by position.
        /// </summary>
        private bool _recommendedVentilationIsUsed;
        private bool _recommendedVentilationIsUsed2;
        private Product _recomendedVentilation;
        private Product _secondRecomendedVentilation;
        /// <summary>
        /// Transparent while the matching recommendation is null, White otherwise.
        /// </summary>
        private Brush _firstVentilationBrush;
        private Brush _secondVentilationBrush;

        // Constructors:
        public VentilationPage(CalculationViewModel data)
            : base(data)
        {
            data.CalculationData.PropertyChanged += OnCalculationDataPropertyChanged;
        }

        // Properties:
        public VentilationState State
        {
            get { return _state; }
            set { SetValue(nameof(State), _state != value, value, ref _state); }
        }
        public IList<Product> UsedVentilations
        {
            get { return _usedVentilations; }
            set { SetValue(nameof(UsedVentilations), _usedVentilations != value, value, ref _usedVentilations); }
        }
        public bool RecommendedVentilationIsUsed
        {
            get { return _recommendedVentilationIsUsed; }
            set { SetValue(nameof(RecommendedVentilationIsUsed), _recommendedVentilationIsUsed != value, value, ref _recommendedVentilationIsUsed); }
        }
        public bool RecommendedVentilationIsUsed2
        {
            get { return _recommendedVentilationIsUsed2; }
            set { SetValue(nameof(RecommendedVentilationIsUsed2), _recommendedVentilationIsUsed2 != value, value, ref _recommendedVentilationIsUsed2); }
        }
        public Product RecomendedVentilation
        {
            get { return _recomendedVentilation; }
            set { SetValue(nameof(RecomendedVentilation), _recomendedVentilation != value, value, ref _recomendedVentilation); }
        }
        public Product SecondRecomendedVentilation
        {
            get { return _secondRecomendedVentilation; }
            set { SetValue(nameof(SecondRecomendedVentilation), _secondRecomendedVentilation != value, value, ref _secondRecomendedVentilation); }
        }
        public Brush FirstVentilationBrush
        {
            get { return _firstVentilationBrush; }
            set { SetValue(nameof(FirstVentilationBrush), _firstVentilationBrush != value, value, ref _firstVentilationBrush); }
        }
        public Brush SecondVentilationBrush
        {
            get { return _secondVentilationBrush; }
            set { SetValue(nameof(SecondVentilationBrush), _secondVentilationBrush != value, value, ref _secondVentilationBrush); }
        }

        /// <summary>
        /// Set to true only in the no-ventilation-needed branch of UpdateState; every call resets
        /// it first.
        /// </summary>
        public bool CabinetIsTooThinForVentilation { get; private set; }

        // Methods:
        public override void Clear()
        {
            ParentData.CalculationData.PropertyChanged -= OnCalculationDataPropertyChanged;
            base.Clear();
        }
        
        public void UpdateState()
        {
            // Must run first, because the branch below tests UsedVentilations.
            UpdateUsedVentilations();

            CabinetIsTooThinForVentilation = false;
            // Clearing the recommendations here drops the previous run's results and, through
            // DoOnPropertyChanged, turns both brushes transparent.
            RecomendedVentilation = null;
            SecondRecomendedVentilation = null;
            CalculationData calculationData = ParentData.CalculationData;
            // Installed ventilations force the search branch even when the result is good without
            // them, so they can be compared with a recommendation.
            if (calculationData.IsComputationResultGoodWithoutVentilation() && UsedVentilations.IsNullOrEmpty())
            {
                Product cabinet = ParentData.CalculationData.Cabinet;
                State = VentilationState.NoVentilationNecessary;
                // This check queries only the main data source, not the imported products.
                if (!DataSource.Instance.Query<Product>().Where(p => Helper.IsVentilation(p)).Any(v => Helper.IsVentilationUsableWithCabinet(v, cabinet)))
                {
                    CabinetIsTooThinForVentilation = true;
                }
            }
            else
            {
                Product cabinet = ParentData.CalculationData.Cabinet;
                DynamicProperty coolingPowerProperty = calculationData.GetCoolingPowerProperty();
                Product[] ventilations = DataSource.Instance.Query<Product>().Where(p => Helper.IsVentilation(p)).ToArray();
                Product[] ventilations2;
                // ToArray runs the query inside the using block, before the imported source is
                // disposed.
                using (ImportedProductsDataSource importedProductsDataSource = new ImportedProductsDataSource())
                {
                    ventilations2 = importedProductsDataSource.Query<Product>().Where(p => Helper.IsVentilation(p)).ToArray();
                }
                Product[] usableVentilation = ventilations.Concat(ventilations2).ToArray().Where(v => Helper.IsVentilationUsableWithCabinet(v, cabinet)).ToArray();
                if (usableVentilation.Length > 0)
                {
                    // Sorts the products by their cooling power values, ascending. For example,
                    // keys 30, 10, 20 put the 10 product first, so the search below tries the
                    // weakest units first.
                    Array.Sort(usableVentilation.Select(p => p.Value<double>(coolingPowerProperty)).ToArray(), usableVentilation);
                    // Success means VentilationInUse, failure means CoolingNecessary, and no
                    // usable product at all means EnclosureTooThin.
                    if (SetRecomendedVentilation(calculationData, usableVentilation, coolingPowerProperty))
                    {
                        State = VentilationState.VentilationInUse;
                        UpdateRecommendedVentilationIsUsed();
                    }
                    else
                        State = VentilationState.CoolingNecessary;
                }
                else
                    State = VentilationState.EnclosureTooThin;
            }
        }
        public void UpdateUsedVentilations()
        {
            Product[] result = ParentData.CalculationData.SwitchgearItem.Items.Where(i => Helper.IsVentilation(i.Item)).Select(i => i.Item).ToArray();
            UsedVentilations = result.Length > 0 ? result : null;
            UpdateRecommendedVentilationIsUsed();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(RecomendedVentilation))
            {
                if (RecomendedVentilation == null)
                    FirstVentilationBrush = Brushes.Transparent;
                else
                    FirstVentilationBrush = Brushes.White;
                UpdateRecommendedVentilationIsUsed();
            }
            else if (propertyName == nameof(SecondRecomendedVentilation))
            {
                if (SecondRecomendedVentilation == null)
                    SecondVentilationBrush = Brushes.Transparent;
                else
                    SecondVentilationBrush = Brushes.White;
                UpdateRecommendedVentilationIsUsed();
            }
        }

        private bool SetRecomendedVentilation(CalculationData calculationData, Product[] usableVentilation, DynamicProperty property)
        {
            double maxAllowedTemperature = calculationData.GetMaxAllowedTemperatureFromComponets();
            // One array is reused for every test; slot 1 stays null while single units are tried.
            Product[] productsTestArray = new Product[2];
            foreach (Product ventilation in usableVentilation)
            {
                productsTestArray[0] = ventilation;
                productsTestArray[1] = null;
                if (CheckVentilation(productsTestArray, maxAllowedTemperature, calculationData, property))
                {
                    RecomendedVentilation = productsTestArray[0].Clone();
                    return true;
                }
            }
            // Pairs are tried only after every single unit fails, in index order: with three
            // products, (0,1), (0,2), then (1,2). The later-index product, which has equal or
            // higher cooling power, becomes the first recommendation.
            for (int i = 0; i < usableVentilation.Length - 1; i++)
            {
                for (int j = i + 1; j < usableVentilation.Length; j++)
                {
                    productsTestArray[0] = usableVentilation[i];
                    productsTestArray[1] = usableVentilation[j];
                    if (CheckVentilation(productsTestArray, maxAllowedTemperature, calculationData, property))
                    {
                        RecomendedVentilation = productsTestArray[1].Clone();
                        SecondRecomendedVentilation = productsTestArray[0].Clone();
                        return true;
                    }
                }
            }
            // Also reached when only one product is usable and it fails, since the pair loop then
            // does not run.
            return false;
        }
        private static bool CheckVentilation(Product[] ventilations, double componentsMaxAllowedTemperature, CalculationData calculationData, DynamicProperty property)
        {
            Product v1 = ventilations[0];
            Product v2 = ventilations[1];
            double maxAllowedTemperature = componentsMaxAllowedTemperature;
            double coolingPower = v1.Value<double>(property);
            // The temperature limit drops to the lowest valid maximum ambient temperature among
            // the tested ventilations. For example, components allowing 55 and a ventilation rated
            // 50 give a limit of 50.
            IncludeVentilationMaxAllowedTemperature(v1, ref maxAllowedTemperature);
            if (v2 != null)
            {
                IncludeVentilationMaxAllowedTemperature(v2, ref maxAllowedTemperature);
                coolingPower += v2.Value<double>(property);
            }
            // NonNull drops the empty second slot, so a single unit counts only its own loss,
            // added to the required capacity.
            double powerLossSum = CalculationData.GetProductsPowerLossSum(ventilations.NonNull());
            double requiredCoolingPower = calculationData.ComputeRequiredCoolingPowerCapacity(maxAllowedTemperature, powerLossSum);
            double deltaTemperature = maxAllowedTemperature - calculationData.MaxAmbientTemperature;
            // With a limit of 50 and a maximum ambient of 35, delta is 15, so a cooling power of
            // 20 yields 300 and must reach the required value. A delta of zero or below fails
            // against any positive requirement.
            return coolingPower * deltaTemperature >= requiredCoolingPower;
        }
        private static void IncludeVentilationMaxAllowedTemperature(Product ventilation, ref double maxAllowedTemperature)
        {
            double ventilationMaxAllowedTempeature = ventilation.Value<double>(Helper.MaxAmbientTemperatureProperty);
            // Zero or negative ratings are treated as having no limit and leave the value
            // unchanged.
            if (ventilationMaxAllowedTempeature > 0 && ventilationMaxAllowedTempeature < maxAllowedTemperature)
            {
                maxAllowedTemperature = ventilationMaxAllowedTempeature;
            }
        }
        private void UpdateRecommendedVentilationIsUsed()
        {
            IList<Product> usedVentilations = UsedVentilations;
            if (usedVentilations.IsNullOrEmpty())
            {
                RecommendedVentilationIsUsed = false;
                RecommendedVentilationIsUsed2 = false;
            }
            else if (usedVentilations.Count == 1)
            {
                RecommendedVentilationIsUsed = RecomendedVentilation != null && Helper.CatalogNumberAndIsComponentComparer.Equals(usedVentilations[0], RecomendedVentilation);
                RecommendedVentilationIsUsed2 = false;
            }
            else
            {
                // Only the first two installed ventilations are compared; any further ones are
                // ignored.
                RecommendedVentilationIsUsed = RecomendedVentilation != null && Helper.CatalogNumberAndIsComponentComparer.Equals(usedVentilations[0], RecomendedVentilation);
                RecommendedVentilationIsUsed2 = SecondRecomendedVentilation != null && Helper.CatalogNumberAndIsComponentComparer.Equals(usedVentilations[1], SecondRecomendedVentilation);
            }
        }

        // Event handlers:
        private void OnCalculationDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of VentilationIPCode triggers a recalculation; other property changes
            // are ignored here.
            if (LorsaRa.Common.Events.Helper.SinglePropertyName(e) == nameof(CalculationData.VentilationIPCode))
                UpdateState();
        }
    }
}
