/*
 * Filters products down to cabinets that fit the current design. IsSatisfied rejects anything that
 * is not a cabinet. When enabled, it then requires the product to combine with CurrentCabinet in
 * CabinetOrientation. When the size-and-temperature flag is set, it also requires an acceptable
 * temperature rise and enough room for the components. All criteria come from properties that
 * raise change notifications through SetValue. The static helpers take every input as an argument,
 * so they can also be used without a condition instance.
 */
using LorsaRa.Common.Conditions;
using LorsaRa.Data;
using LorsaRa.Products;
using CalreLor.Core.TemperatureCalculations;
using LorsaRa.Common.Collections;
using LorsaRa.Common;

namespace CalreLor.Core
{
    /// <summary>
    /// Represents a search condition for cabinets only.
    /// </summary>
    public class CabinetSearchCondition : Condition<Product>
    {
        /// <summary>
        /// Reserves 20% of a cabinet dimension or area, so values are scaled by 0.8 before
        /// comparison.
        /// </summary>
        public const double CabinetSizeCorrectionFactor = 0.2d; //0-1 corresponding to 0 - 100% 

        /// <summary>
        /// A value above zero switches the size check from dimension and area comparisons to
        /// counting positions.
        /// </summary>
        private int _usedComponentPositionsCount;
        private double _componentsPowerLoss;
        private double _contentSize;
        private double _maxAllowedTemperature;
        private double _maxAmbientTemperature;
        private double _maxComponentHeight;
        private double _maxComponentWidth;
        private CabinetOrientation _cabinetOrientation;
        private Product _currentCabinet;
        private bool _enableCabinetSizeAndTemperatureRiseCondition;
        private bool _enableCabinetSizeCondition;
        private TemperatureCalculations.CalculationData.PlacementType _placementType;

        public CabinetOrientation CabinetOrientation
        {
            get { return _cabinetOrientation; }
            set { SetValue(nameof(CabinetOrientation), _cabinetOrientation != value, value, ref _cabinetOrientation); }
        }

        public Product CurrentCabinet
        {
            get
            {
                return _currentCabinet;
            }
            set
            {
                SetValue(nameof(CurrentCabinet), _currentCabinet != value, value, ref _currentCabinet);
            }
        }

        public double ComponentsPowerLoss
        {
            get { return _componentsPowerLoss; }
            set { SetValue(nameof(ComponentsPowerLoss), _componentsPowerLoss != value, value, ref _componentsPowerLoss); }
        }

        public double ContentSize
        {
            get { return _contentSize; }
            set { SetValue(nameof(ContentSize), _contentSize != value, value, ref _contentSize); }
        }

        public int UsedComponentPositionsCount
        {
            get { return _usedComponentPositionsCount; }
            set { SetValue(nameof(UsedComponentPositionsCount), _usedComponentPositionsCount != value, value, ref _usedComponentPositionsCount); }
        }

        public bool EnableCabinetSizeAndTemperatureRiseCondition
        {
            get { return _enableCabinetSizeAndTemperatureRiseCondition; }
            set { SetValue(nameof(EnableCabinetSizeAndTemperatureRiseCondition), _enableCabinetSizeAndTemperatureRiseCondition != value, value, ref _enableCabinetSizeAndTemperatureRiseCondition); }
        }

        public bool EnableCabinetSizeCondition
        {
            get { return _enableCabinetSizeCondition; }
            set { SetValue(nameof(EnableCabinetSizeCondition), _enableCabinetSizeCondition != value, value, ref _enableCabinetSizeCondition); }
        }

        public double MaxAllowedTemperature
        {
            get { return _maxAllowedTemperature; }
            set { SetValue(nameof(MaxAllowedTemperature), _maxAllowedTemperature != value, value, ref _maxAllowedTemperature); }
        }

        public double MaxAmbientTemperature
        {
            get { return _maxAmbientTemperature; }
            set { SetValue(nameof(MaxAmbientTemperature), _maxAmbientTemperature != value, value, ref _maxAmbientTemperature); }
        }

        public double MaxComponentWidth
        {
            get { return _maxComponentWidth; }
            set { SetValue(nameof(MaxComponentWidth), _maxComponentWidth != value, value, ref _maxComponentWidth); }
        }

        public double MaxComponentHeight
        {
            get { return _maxComponentHeight; }
            set { SetValue(nameof(MaxComponentHeight), _maxComponentHeight != value, value, ref _maxComponentHeight); }
        }

        public TemperatureCalculations.CalculationData.PlacementType PlacementType
        {
            get { return _placementType; }
            set { SetValue(nameof(PlacementType), _placementType != value, value, ref _placementType); }
        }

        #region Overrides

        /// <summary>
        /// Determines if the condition is always satisfied in which case all conditions are skipped.
        /// </summary>
        /// <returns>True if the condition is always satisfied, false otherwise.</returns>
        public override bool IsAlwaysSatisfied()
        {
            // Returning false means the per-product check always runs.
            return false;
        }

        /// <summary>
        /// Determines if the specified product satisfies the condition.
        /// </summary>
        /// <param name="product">The product object, must not be null.</param>
        /// <returns>True if the specified product satisfies the condition. Otherwise returns false.</returns>
        public override bool IsSatisfied(Product product)
        {
            // Non-cabinets are rejected before any flag is looked at; with both flags off, every
            // cabinet passes.
            if (!Helper.IsCabinet(product))
                return false;

            if (EnableCabinetSizeCondition)
            {
                // Only used with EnableCabinetSizeCondition; it compares the candidate with
                // CurrentCabinet in the chosen orientation.
                if (!Helper.CanCombineCabinets(product, this.CurrentCabinet, CabinetOrientation))
                    return false;
            }

            if (EnableCabinetSizeAndTemperatureRiseCondition)
            {
                // Both the temperature check and the size check must pass; temperature is tested
                // first, so size is skipped for cabinets that would overheat.
                if (!IsCabinetTemperatureRiseSatisfied(product, PlacementType, ComponentsPowerLoss, MaxAmbientTemperature, MaxAllowedTemperature))
                    return false;
                if (!IsCabinetSizeSatisfied(product, UsedComponentPositionsCount, ContentSize, MaxComponentWidth, MaxComponentHeight))
                    return false;
            }

            return true;
        }

        #endregion

        #region Utils
        public static double CorrectValueByCabinetSizeCorrectionFactor(double value)
        {
            // For example, 600 becomes 600 × 0.8 = 480.
            return value * (1 - CabinetSizeCorrectionFactor);
        }

        public static bool IsCabinetTemperatureRiseSatisfied(Product cabinet, TemperatureCalculations.CalculationData.PlacementType placementType, double componentsPowerLoss, double maxAmbientTemperature, double maxAllowedTemperature)
        {
            ValidationHelper.ValidateNonNullArgument(cabinet, nameof(cabinet));

            double W = cabinet.Value<double>(LorsaRa.Products.Helper.WidthProperty);
            double H = cabinet.Value<double>(LorsaRa.Products.Helper.HeightProperty);
            double D = cabinet.Value<double>(LorsaRa.Products.Helper.DepthProperty);

            // Only the cabinet's outer dimensions, placement and component power loss feed the
            // calculation; the two zero arguments leave busbar power loss out.
            var result = TemperatureCalculations.CalculationData.ComputeTemperatureRise(W, H, D, 0, 0, placementType, componentsPowerLoss); //no busbar power loss considered
            // The comparison is strict: ambient 35 plus a top rise of 10 against an allowed 45
            // gives 45 < 45, which fails.
            return ((maxAmbientTemperature + result.AtTheTop) < maxAllowedTemperature);
        }

        public static bool IsCabinetSizeSatisfied(Product cabinet, int takenPositions, double contentSize, double maxComponentWidth, double maxComponentHeight)
        {
            ValidationHelper.ValidateNonNullArgument(cabinet, nameof(cabinet));

            // With no positions taken, fit is judged by component dimensions and total content
            // size.
            if(takenPositions <= 0)
            {
                double W = cabinet.Value<double>(LorsaRa.Products.Helper.WidthProperty);
                double H = cabinet.Value<double>(LorsaRa.Products.Helper.HeightProperty);

                // For a 600-wide cabinet the usable width is 480, so a 500-wide component rejects
                // it.
                if (CorrectValueByCabinetSizeCorrectionFactor(W) < maxComponentWidth)
                    return false;

                if (CorrectValueByCabinetSizeCorrectionFactor(H) < maxComponentHeight)
                    return false;

                // The factor is applied once to the area, not to each side: 600 × 800 = 480000
                // becomes 384000, not 480 × 640 = 307200.
                double correctedContentSize = CorrectValueByCabinetSizeCorrectionFactor(W * H);

                return (contentSize <= correctedContentSize);
            }
            else
            {
                // In this path the sizes and content area are ignored; only the cabinet's
                // available position count matters.
                int availablePositions = cabinet.Value<int>(Helper.CabinetAvailablePositionsProperty);
                
                // An exact match passes: 12 available positions hold 12 taken ones.
                return availablePositions >= takenPositions;
            }
        }
        #endregion
    }
}
