/*
 * Holds the inputs and results of a heat-rise estimate for the cabinet of one SwitchgearItem, and
 * recomputes the results when an input changes. Input changes reach DoOnPropertyChanged, which
 * runs Calculate. Calculate sums power losses, scales them by the square of the loading factor,
 * removes ventilation capacity and passes the rest to the static helpers (ComputeAe, ComputeD,
 * Compute and the Graphs lookups), which give the rise at the middle and at the top.
 * Deserialization writes fields directly, so the SwitchgearItem must be attached through
 * FixDeserialization, FixDeserialization2 or OnActivated before Cabinet or any calculation is
 * used.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CalreLor.Core.TemperatureCalculations.Graphs;
using Metadata = LorsaRa.Common.Metadata;
using WPFMetadata = LorsaRa.Common.WPF.Metadata;
using UIMetadata = LorsaRa.UI.WPF.PropertyDefinitions.Metadata;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace CalreLor.Core.TemperatureCalculations
{
  /// <summary>
  /// Setters pass SetValue an exact inequality test and the new value. The DoOnPropertyChanged
  /// override reacts to change notifications by name, so the names passed to SetValue and the names
  /// listed there must stay in step.
  /// </summary>
  public class CalculationData : NotifyPropertyChange, ISerializable, IDeserializable
  {
    #region Preconfigured properties

    /// <summary>
    /// Property descriptors used by the UI. The static constructor fills them, and
    /// SummaryProperties and InputProperties hand out fixed subsets of them.
    /// </summary>
    public static IProperty AssumedLoadingFactorProperty;
    public static IProperty TypeOfLoadProperty;
    public static IProperty ComponentPowerLossSumProperty;
    public static IProperty MinAmbientTemperatureProperty;
    public static IProperty MaxAmbientTemperatureProperty;
    public static IProperty PlacementProperty;
    public static IProperty MaxTemperatureRiseProperty;
    public static IProperty MaxTemperatureProperty;
    public static IProperty MaxAllowedTemperatureProperty;
    public static IProperty RemainingPowerLossCapacityProperty;
    public static IProperty MainFuseProperty;
    public static IProperty AdditionalPowerLossProperty;
    public static IProperty CabinetProperty;
    public static IProperty VentilationIPCodeProperty;
    public static IProperty MaxMainFuseCurrentProperty;

    /// <summary>
    /// Each descriptor is built from the property name, two flags and a resource key for its label.
    /// Metadata is then attached to it: the unit (Quality), the display format, the step for spin
    /// edits and validation rules. A descriptor whose nameof target is renamed must be updated here
    /// too.
    /// </summary>
    static CalculationData()
    {
      // The resource key "ComponentPowerLossSum" is a literal and is not derived from the property
      // name ComponentsPowerLossSum, so renaming one does not rename the other.
      ComponentPowerLossSumProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(ComponentsPowerLossSum), true, true,
        new ResourceValue<string>("ComponentPowerLossSum"));
      Metadata.Quality[ComponentPowerLossSumProperty.Metadata] = SI.Derived.Watt;
      Metadata.NumberFormat[ComponentPowerLossSumProperty.Metadata] = "F1";

      MaxAmbientTemperatureProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(MaxAmbientTemperature), true, false, 
        new ResourceValue<string>("MaxAmbientTemperature"));
      Metadata.Quality[MaxAmbientTemperatureProperty.Metadata] = SI.Base.Kelvin;
      Metadata.StepChange[MaxAmbientTemperatureProperty.Metadata] = 1.0;
      // The max and min ambient temperatures share one rule type, constructed with true for the
      // max and false for the min.
      WPFMetadata.ValidationRule[MaxAmbientTemperatureProperty.Metadata] = 
        new AmbientTemperatureValidationRule(true);

      MinAmbientTemperatureProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(MinAmbientTemperature), true, false, 
        new ResourceValue<string>("MinAmbientTemperature"));
      Metadata.Quality[MinAmbientTemperatureProperty.Metadata] = SI.Base.Kelvin;
      Metadata.StepChange[MinAmbientTemperatureProperty.Metadata] = 1.0;
      WPFMetadata.ValidationRule[MinAmbientTemperatureProperty.Metadata] = 
        new AmbientTemperatureValidationRule(false);

      PlacementProperty = PropertyHelper.PropertyOf<CalculationData>(nameof(Placement), true, 
        false, new ResourceValue<string>("Placement"));
      // Each PlacementType value is displayed by looking up its enum name as a string resource, so
      // every enum member needs a matching resource entry.
      UIMetadata.ToTextConverter[PlacementProperty.Metadata] = EnumToTextConverter.Create<PlacementType>(
        (name) => new LorsaRa.Common.Collections.ResourceValue<string>(name));

      MaxTemperatureRiseProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(MaxTemperatureRise), true, true, 
        new ResourceValue<string>("MaxTemperatureRise"));
      Metadata.NumberFormat[MaxTemperatureRiseProperty.Metadata] = "F1";
      Metadata.Quality[MaxTemperatureRiseProperty.Metadata] = SI.Derived.KelvinDifference;

      MaxTemperatureProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(MaxTemperature), true, true, 
        new ResourceValue<string>(nameof(MaxTemperature)));
      Metadata.NumberFormat[MaxTemperatureProperty.Metadata] = "F1";
      Metadata.Quality[MaxTemperatureProperty.Metadata] = SI.Base.Kelvin;

      AssumedLoadingFactorProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(AssumedLoadingFactor), true, false, 
        new ResourceValue<string>("AssumedLoadingFactor"));
      // The UI rule is limited to 0..1. The setter enforces the range itself, rejecting 0 and
      // accepting 1, so both must change together.
      WPFMetadata.ValidationRule[AssumedLoadingFactorProperty.Metadata] =
        new RangeValidationRule<double>(0, 1, false, true);
      Metadata.StepChange[AssumedLoadingFactorProperty.Metadata] = 0.05;
      Metadata.NumberFormat[AssumedLoadingFactorProperty.Metadata] = "F3";

      MaxAllowedTemperatureProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(MaxAllowedTemperature), true, true, 
        new ResourceValue<string>("MaximalAllowedTemperature"));
      Metadata.NumberFormat[MaxAllowedTemperatureProperty.Metadata] = "F1";
      Metadata.Quality[MaxAllowedTemperatureProperty.Metadata] = SI.Base.Kelvin;

      RemainingPowerLossCapacityProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(RemainingPowerLossCapacity), true, true, 
        new ResourceValue<string>("RemainingPowerLossCapacity"));
      Metadata.NumberFormat[RemainingPowerLossCapacityProperty.Metadata] = "F1";
      Metadata.Quality[RemainingPowerLossCapacityProperty.Metadata] = SI.Derived.Watt;

      AdditionalPowerLossProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(AdditionalPowerLoss), true, false, 
        new ResourceValue<string>("AdditionalPowerLoss"));
      Metadata.NumberFormat[AdditionalPowerLossProperty.Metadata] = "F1";
      Metadata.Quality[AdditionalPowerLossProperty.Metadata] = SI.Derived.Watt;
      // Additional loss is limited to non-negative values only in the UI. The AdditionalPowerLoss
      // setter accepts any double.
      WPFMetadata.ValidationRule[AdditionalPowerLossProperty.Metadata] = 
        new RangeValidationRule<double>(0, double.PositiveInfinity, true, false);
      Metadata.StepChange[AdditionalPowerLossProperty.Metadata] = 1.0;

      MaxMainFuseCurrentProperty = PropertyHelper.PropertyOf<CalculationData>(nameof(MaxMainFuseCurrent), true, false,
        new ResourceValue<string>("MaxMainFuseCurrent"));

      TypeOfLoadProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(TypeOfLoad), true, false, 
        new ResourceValue<string>("TypeOfLoad"));

      VentilationIPCodeProperty = PropertyHelper.PropertyOf<CalculationData>(
        nameof(VentilationIPCode), true, false, 
        new ResourceValue<string>(nameof(VentilationIPCode)));

      // Cabinet gets no resource label. MainFuseProperty is a sub-property reached through the
      // cabinet product. InputProperties exposes MainFuseProperty, not MaxMainFuseCurrentProperty.
      CabinetProperty = PropertyHelper.PropertyOf<CalculationData>(nameof(Cabinet), true, false);
      MainFuseProperty = PropertyHelper.SubProperty(CabinetProperty, 
        Helper.MainFuseCurrentProperty.Property);

      // The two IP codes offered to the UI. GetCoolingPowerProperty treats 55 specially and maps
      // every other value to the IP54 cooling property.
      _availableVentilationIPCodes = new int[] { 54, 55 };
    }

    #endregion

    /// <summary>
    /// 70 °C expressed in kelvin. It is the starting value for MaxAllowedTemperature and the upper
    /// cap in GetMaxAllowedTemperatureFromComponets.
    /// </summary>
    private static double _defaultMaxAllowedTemerature = 70 + 273.15; // K

    /// <summary>
    /// This constructor is used for deserialization only
    /// </summary>
    private CalculationData() 
    {
    }

    /// <summary>
    /// Fields are assigned directly, so construction raises no notifications and runs no Calculate.
    /// MaxTemperature starts equal to the max ambient temperature, which means zero rise until
    /// Calculate runs. TypeOfLoad and MaxMainFuseCurrent keep their enum defaults, OneCircuit and
    /// UpTo630A, while the loading factor starts at 0.8. The TypeOfLoad-to-factor mapping only
    /// applies when TypeOfLoad later changes.
    /// </summary>
    public CalculationData(SwitchgearItem switchgearItem, double minAmbientTemperature,
      double maxAmbientTemperature, PlacementType placement)
    {
      _assumedLoadingFactor = 0.8;
      _switchgearItem = switchgearItem;
      _ventilationIPCode = 54;
      _minAmbientTemperature = minAmbientTemperature;
      _maxAmbientTemperature = maxAmbientTemperature;
      _maxAllowedTemperature = _defaultMaxAllowedTemerature;
      _maxTemperature = maxAmbientTemperature;
      _placement = placement;
    }

    public SwitchgearItem SwitchgearItem
    {
      get { return _switchgearItem; }
    }

    /// <summary>
    /// Dereferences _switchgearItem. After the private constructor it throws NullReferenceException
    /// until a deserialization fix-up has attached an item.
    /// </summary>
    public Product Cabinet
    {
      get { return _switchgearItem.Cabinet; }
    }

    // in K
    public double MaxAmbientTemperature
    {
      get { return _maxAmbientTemperature; }
      set
      {
        // The changed flag is an exact double comparison, so any difference at all, however tiny,
        // counts as a change and, through DoOnPropertyChanged, triggers Calculate.
        SetValue(nameof(MaxAmbientTemperature), _maxAmbientTemperature != value, value,
          ref _maxAmbientTemperature);
      }
    }

    // in K
    public double MinAmbientTemperature
    {
      get { return _minAmbientTemperature; }
      set
      {
        SetValue(nameof(MinAmbientTemperature), _minAmbientTemperature != value, value,
          ref _minAmbientTemperature);
      }
    }

    // in K
    public double MaxTemperatureRise
    {
      get { return _maxTemperatureRise; }
      // Private setter: only Calculate writes this, with the top rise from ComputeTemperatureRise,
      // or 0 when the switchgear size is zero.
      private set
      {
        SetValue(nameof(MaxTemperatureRise), _maxTemperatureRise != value, value,
          ref _maxTemperatureRise);
      }
    }

    // in K
    public double MaxTemperature
    {
      get { return _maxTemperature; }
      private set
      {
        SetValue(nameof(MaxTemperature), _maxTemperature != value, value,
          ref _maxTemperature);
      }
    }

    // in K
    public double TemperatureAtTheMiddle
    {
      get { return _temperatureAtTheMiddle; }
      // Calculate sets this to the max ambient temperature plus the middle rise.
      // GetTemperatureAtThreeQuarters and UpdateOverheatedComponents read it. It is not in the
      // DoOnPropertyChanged list, so writing it never starts a recalculation.
      set
      {
        SetValue(nameof(TemperatureAtTheMiddle), _temperatureAtTheMiddle != value, 
          value, ref _temperatureAtTheMiddle, true);
      }
    }

    public PlacementType Placement
    {
      get { return _placement; }
      set
      {
        SetValue(nameof(Placement), _placement != value, value, ref _placement);
      }
    }

    public MainFuseCurrent MaxMainFuseCurrent
    { 
      get { return _maxMainFuseCurrent; }
      set
      {
        SetValue(nameof(MaxMainFuseCurrent), _maxMainFuseCurrent != value, value, ref _maxMainFuseCurrent, true);
      }
    }

    public string MainFuseWarning
    {
      get
      {
        // Only UpTo1600A gives 1600. Every other value formats the warning with 630.
        if (MaxMainFuseCurrent == MainFuseCurrent.UpTo1600A)
          return string.Format(ResourceValue<string>.GetValue("MainFuseWarning"), 1600);
        else
          return string.Format(ResourceValue<string>.GetValue("MainFuseWarning"), 630);
      }
    }

    // in W
    public double ComponentsPowerLossSum
    {
      // Recomputed on every read from the whole cabinet tree. Unlike GetPowerLossSum, it leaves
      // out AdditionalPowerLoss and cable losses. Because it has no setter,
      // OnBusbarsUsedLengthChanged raises its change notification by hand.
      get { return GetProductsPowerLossSum(Cabinet.AllContent().Select(i => i.Item)); }
    }

    public double AssumedLoadingFactor
    {
      get { return _assumedLoadingFactor; }
      set
      {
        // Enforces 0 < value <= 1. For example, 0.8 passes and 0 throws. The deserialization
        // activator writes the field directly and skips this check.
        if (value <= 0.0 || value > 1.0)
          throw new InvalidOperationException($"Invalid assumed loading factor value: {value}");

        SetValue(nameof(AssumedLoadingFactor), _assumedLoadingFactor != value, value,
          ref _assumedLoadingFactor, true);
      }
    }

    public TypesOfLoad TypeOfLoad
    {
      get { return _typeOfLoad; }
      set
      {
        SetValue(nameof(TypeOfLoad), _typeOfLoad != value, value, ref _typeOfLoad, true);
      }
    }

    /// <summary>
    /// Computed on each read. Calculate raises its change notification explicitly after updating
    /// the overheating flags.
    /// </summary>
    public bool IsResultGood
    {
      get
      {
        // With the 630 A fuse only the overall temperature limit counts. With 1600 A, any direct
        // cabinet child flagged by UpdateOverheatedComponents also fails the result, even when
        // MaxTemperature is within the limit.
        if (MaxMainFuseCurrent == MainFuseCurrent.UpTo630A)
        {
          return MaxTemperature <= MaxAllowedTemperature;
        }
        else
        {
          if (MaxTemperature > MaxAllowedTemperature)
            return false;
          // Only the direct Content of the cabinet is checked, not AllContent, which matches where
          // UpdateOverheatedComponents clears the flags.
          foreach (var item in SwitchgearItem.Cabinet.Content)
          {
            if (item.Item.Value<bool>(Helper.IsOverheatedProperty))
            {
              return false;
            }
          } 

          return true;  
        }
      }
    }

    // in K
    public double MaxAllowedTemperature
    {
      get { return _maxAllowedTemperature; }
      private set
      {
        // This SetValue overload gets no changed flag. Its value comes from
        // UpdateMaxAllowedTemperature. A change here refreshes the button text through
        // DoOnPropertyChanged.
        SetValue(nameof(MaxAllowedTemperature), value, ref _maxAllowedTemperature);
      }
    }

    // in W
    public double RemainingPowerLossCapacity
    {
      get { return _remainingPowerLossCapacity; }
      private set
      {
        SetValue(nameof(RemainingPowerLossCapacity), value != _remainingPowerLossCapacity,
          value, ref _remainingPowerLossCapacity);
      }
    }

    /// <summary>
    /// Results shown in the summary, in display order.
    /// </summary>
    public IEnumerable<IProperty> SummaryProperties
    {
      get 
      {
        yield return MaxTemperatureRiseProperty;
        yield return MaxTemperatureProperty;
        yield return MaxAllowedTemperatureProperty;
        yield return RemainingPowerLossCapacityProperty;
      }
    }

    /// <summary>
    /// Editable inputs, in display order. MinAmbientTemperature and VentilationIPCode are not
    /// listed here.
    /// </summary>
    public IEnumerable<IProperty> InputProperties
    {
      get 
      {
        yield return MaxAmbientTemperatureProperty;
        yield return PlacementProperty;
        yield return TypeOfLoadProperty;
        yield return AssumedLoadingFactorProperty;
        yield return MainFuseProperty;
        yield return AdditionalPowerLossProperty;
      }

    }

    // in W
    public double AdditionalPowerLoss
    {
      get { return _additionalPowerLoss; }
      set
      {
        SetValue(nameof(AdditionalPowerLoss), _additionalPowerLoss != value, value,
          ref _additionalPowerLoss);
      }
    }

    /// <summary>
    /// Summary text to be displayed on button in the project's components
    /// overview list.
    /// </summary>
    public string ButtonStatusText
    {
      // Written by UpdateButtonStatusText, either through this setter or, without notification,
      // straight into the field.
      get => _buttonStatusText;
      set => SetValue(nameof(ButtonStatusText), value, ref _buttonStatusText);
    }

    public int VentilationIPCode
    {
      get => _ventilationIPCode;
      set
      {
        SetValue(nameof(VentilationIPCode), _ventilationIPCode != value, value, ref _ventilationIPCode, true);
      }
    }

    /// <summary>
    /// Returns the static array itself, not a copy.
    /// </summary>
    public static int[] AvailableVentilationIPCodes => _availableVentilationIPCodes;

    /// <summary>
    /// Every item of componentsWithPowerLosses (= result) represent summed power losses of components which are in 
    /// series. Components which have equal content (catalog number),equal values of positions and which were not 
    /// defined as components in catalogs (model field is empty (null)) are summed.
    /// </summary>
    public IEnumerable<SummaryItem> SummedCabinetContentWithPowerLosses
    {
      // Returns null when Cabinet is null. That check is only reached once a switchgear item is
      // attached, because Cabinet dereferences it first.
      get
      {
        if (Cabinet == null)
          return null;

        // Keeps only products directly inside a cabinet, not flagged as components, with a
        // positive PowerLoss and not busbars. The filter reads PowerLossProperty even where a
        // reduced loss exists.
        var allComponentsWithPowerLosses = Cabinet.AllContent()
          .Where(p =>
            Helper.IsCabinet(p.Item.Container) &&
            !p.Item.Value<bool>(Helper.IsComponentProperty) &&
            p.Item.Value<double>(Helper.PowerLossProperty) > 0 &&
           !Helper.IsBusbar(p.Item)
          ).ToArray();

        var componentsWithPowerLosses = new List<SummaryItem>();
        foreach (var item in allComponentsWithPowerLosses)
        {
          var added = false;
          // Linear search over the groups built so far, comparing against each group's first
          // product. The cost grows with the square of the item count.
          foreach (var componentsWithPowerLoss in componentsWithPowerLosses)
          {
            if (Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(
                componentsWithPowerLoss.Products[0], item.Item))
            {
              componentsWithPowerLoss.Products.Add(item.Item);
              added = true;
              // Once the item has joined a group, the group keeps the smallest non-empty position.
              // For example, a group at "B2" joined by an item at "A1" becomes "A1" because
              // Compare("A1", "B2") < 0. An empty group position is replaced by any non-empty one,
              // and an empty item position changes nothing.
              var positiion = item.Item.Value<IMultiCulture<string>>(Helper.PositionProperty)?.Current;
              if (string.IsNullOrEmpty(positiion))
                break;
              if (!string.IsNullOrEmpty(componentsWithPowerLoss.Position) &&
                  string.Compare(positiion, componentsWithPowerLoss.Position) >= 0)
                break;
              componentsWithPowerLoss.Position = positiion;
              break;
            }
          }

          if (!added)
          {
            componentsWithPowerLosses.Add(new SummaryItem(item.Item)
            {
              Position = item.Item.Value<IMultiCulture<string>>(Helper.PositionProperty)?.Current
            });
          }
        }

        // Non-empty positions come first, in ascending order under the current culture's string
        // comparison. Groups without a position go to the end.
        componentsWithPowerLosses.Sort((a, b) =>
        {
          var positionAIsEmpty = string.IsNullOrEmpty(a.Position);
          var positionBIsEmpty = string.IsNullOrEmpty(b.Position);
          if (positionAIsEmpty && !positionBIsEmpty)
            return 1;
          if (!positionAIsEmpty && positionBIsEmpty)
            return -1;
          return string.Compare(a.Position, b.Position);
        });

        return componentsWithPowerLosses;
      }
    }

    // in W/K
    public double ComponentsCoolingPowerSum(DynamicProperty property)
    {
      // Adds the property's value (W/K) over every product in the cabinet tree that defines it.
      // Products without it add nothing, and an empty cabinet gives 0.
      var sum = 0.0;
      foreach (var item in Cabinet.AllContent())
      {
        var product = item.Item;
        if (product.Contains(property))
        {
          sum += product.Value<double>(property);
        }
      }

      return sum;
    }

    /// <summary>
    /// This method calculates temperature rise in cabinet using formulaes.
    /// </summary>
    public void Calculate()
    {
      // Cables are updated with the max ambient temperature before GetPowerLossSum reads each
      // cable's PowerLoss.
      foreach (var cable in SwitchgearItem.Cables)
      {
        cable.Update(MaxAmbientTemperature);
      }
      // busbars can be already calculated, but other properties might be changed
      UpdateBusbarsUsedLenght();

      // A zero size skips the formulas. MaxTemperatureRise becomes 0, so MaxTemperature equals the
      // ambient temperature, and TemperatureAtTheMiddle keeps its previous value.
      var cabinetSize = SwitchgearItem.GetSwitchgearSize();

      // seems to not be initialized yet
      if (cabinetSize == Size3.Zero)
      {
        MaxTemperatureRise = 0;
      }
      else
      {
        // this is very important! needs to be calculated BEFORE calculations!!!!
        UpdateMaxAllowedTemperature();

        var powerLossSum = GetPowerLossSum();

        // Loss scales with the square of the loading factor. For example, a 500 W sum at factor
        // 0.8 gives a ratio of 0.64 and 320 W.
        var initialRatio = Math.Pow(AssumedLoadingFactor, 2);
        // adjust original power loss by set Current Loading so temp increase is calculated for partially loaded switchgear
        var powerLossAdjustedSum = powerLossSum * initialRatio;

        var componentsCoolingPowerSum = ComponentsCoolingPowerSum(GetCoolingPowerProperty());
        // The cooling budget uses the lowest component limit, not MaxAllowedTemperature. For
        // example, 343.15 K minus 308.15 K ambient gives 35 K, and 10 W/K of cooling then gives
        // 350 W.
        var componentsMaxAllowedTemperature = GetMaxAllowedTemperatureFromComponets() - MaxAmbientTemperature;
        var ventilationPowerCapacity =
          ComputeVentilationPowerCapacity(componentsCoolingPowerSum, componentsMaxAllowedTemperature);

        // Capacity is computed against the scaled loss before the ventilation capacity is
        // subtracted. Adding the ventilation capacity and dividing by the ratio converts the
        // result back to full-load watts. For example, (-20 + 350) / 0.64 ≈ 515.6 W.
        var remainingPowerLossCapacity = ComputeRemainingPowerLossCapacity(
          cabinetSize.Width, cabinetSize.Height, cabinetSize.Depth,
          0, 0, Placement, MaxAllowedTemperature, MaxAmbientTemperature,
          powerLossAdjustedSum);
        RemainingPowerLossCapacity = (remainingPowerLossCapacity + ventilationPowerCapacity) / initialRatio;

        // if ventilation is sufficient powerLoss has to be adjusted for the ventilation power also
        powerLossAdjustedSum -= ventilationPowerCapacity;
        // Ventilation larger than the loss gives zero effective loss, not a negative one. For
        // example, 320 - 350 gives 0, and Math.Pow(0, x) then yields a rise of 0.
        if (powerLossAdjustedSum < 0)
        {
          powerLossAdjustedSum = 0;
        }

        // Both values are fixed at zero, so Compute always takes its no-openings branch and
        // ComputeD returns 1.0.
        const double areaOfVentilationOpenings = 0;// not supported  

        const int horizontalWallCount = 0; // not supported

        var result = ComputeTemperatureRise(cabinetSize.Width, cabinetSize.Height,
          cabinetSize.Depth, areaOfVentilationOpenings, horizontalWallCount, Placement, powerLossAdjustedSum);
        MaxTemperatureRise = result.AtTheTop;

        TemperatureAtTheMiddle = MaxAmbientTemperature + result.InTheMiddle;
      }

      // Runs on both branches. UpdateOverheatedComponents and the IsResultGood notification read
      // MaxTemperature and TemperatureAtTheMiddle, so they must come after these assignments.
      MaxTemperature = MaxAmbientTemperature + MaxTemperatureRise;
      UpdateMaxAllowedTemperature();
      UpdateOverheatedComponents();
      OnPropertyChanged(nameof(IsResultGood), null, null);
      // Also runs indirectly when MaxTemperature or MaxAllowedTemperature changes. Calling it here
      // covers the case where neither value changed but the cabinet did.
      UpdateButtonStatusText();
    }

    /// <summary>
    /// This method calculates temperature rise in cabinet without ventilation components.
    /// </summary>
    /// <returns>True if the max temperature in cabinet does not exceed the max allowed temperature.</returns>
    public bool IsComputationResultGoodWithoutVentilation()
    {
      // busbars can be already calculated, but other properties might be changed
      UpdateBusbarsUsedLenght();

      // Here the allowed temperature is refreshed before the size check. Only
      // MaxAllowedTemperature and busbar used lengths change state; the stored results are not
      // touched.
      UpdateMaxAllowedTemperature();

      var cabinetSize = SwitchgearItem.GetSwitchgearSize();

      // seems to not be initialized yet
      if (cabinetSize == Size3.Zero)
      {
        return false;
      }

      // Every ventilation component's loss is left out and no ventilation cooling is subtracted.
      // Cables are not updated first, unlike in Calculate.
      var powerLossSum = GetPowerLossSum(SwitchgearItem.VentilationComponents);

      var initialRatio = Math.Pow(AssumedLoadingFactor, 2);
      // adjust original power loss by set Current Loading so temp increase is calculated for partially loaded switchgear
      var powerLossAdjustedSum = powerLossSum * initialRatio;

      const double areaOfVentilationOpenings = 0;// not supported  

      const int horizontalWallCount = 0; // not supported

      var result = ComputeTemperatureRise(cabinetSize.Width, cabinetSize.Height,
        cabinetSize.Depth, areaOfVentilationOpenings, horizontalWallCount, Placement, powerLossAdjustedSum);
      var maxTemperatureRise = result.AtTheTop;

      var maxTemperature = MaxAmbientTemperature + maxTemperatureRise;
      return maxTemperature <= MaxAllowedTemperature;
    }

    /// <summary>
    /// Calculates remaining power loss capacity WITHOUT VENTILATION.
    /// </summary>
    /// <param name="maxAmbientTemperature"></param>
    /// <returns>Remaining power loss capacity WITHOUT VENTILATION</returns>
    public double GetRemainingPowerLossCapacityWithoutVentilation(double maxAmbientTemperature, 
      double powerLossSumOfConsideredVentilations)
    {
      // busbars can be already calculated, but other properties might be changed
      UpdateBusbarsUsedLenght();

      UpdateMaxAllowedTemperature();

      // Returns 0 for an unset size, the same value as when the limit is below ambient.
      var cabinetSize = SwitchgearItem.GetSwitchgearSize();

      // seems to not be initialized yet
      if (cabinetSize == Size3.Zero)
      {
        return 0;
      }

      // All ventilation components are excluded, then the caller's chosen ventilation losses are
      // added back as a single sum.
      var powerLossSum = GetPowerLossSum(SwitchgearItem.VentilationComponents) +
        powerLossSumOfConsideredVentilations;

      var initialRatio = Math.Pow(AssumedLoadingFactor, 2);
      // adjust original power loss by set Current Loading so temp increase is calculated for partially loaded switchgear
      var powerLossAdjustedSum = powerLossSum * initialRatio;

      const double areaOfVentilationOpenings = 0; // not supported  

      const int horizontalWallCount = 0; // not supported

      // The limit is the lower of MaxAllowedTemperature and the argument, while the ambient side
      // always uses the MaxAmbientTemperature property. For example, an argument of 333.15 K with
      // 343.15 K allowed uses 333.15 K, and a limit below ambient returns 0.
      var remainingPowerLossCapacity = ComputeRemainingPowerLossCapacity(
        cabinetSize.Width, cabinetSize.Height, cabinetSize.Depth,
        areaOfVentilationOpenings, horizontalWallCount, Placement,
        Math.Min(MaxAllowedTemperature, maxAmbientTemperature),
        MaxAmbientTemperature, powerLossAdjustedSum);

      // Dividing by the squared factor converts the capacity back to full-load watts. A negative
      // result means the loss already exceeds what the limit allows.
      return remainingPowerLossCapacity / initialRatio;
    }
    public DynamicProperty GetCoolingPowerProperty()
    {
      DynamicProperty coolingPowerProperty = Helper.CoolingPowerForIP54Property;
      // Only 55 selects the IP55 property. Any other code, including values outside
      // AvailableVentilationIPCodes, falls back to IP54.
      if (VentilationIPCode == 55)
      {
        coolingPowerProperty = Helper.CoolingPowerForIP55Property;
      }
      return coolingPowerProperty;

    }

    public void OnBusbarsUsedLengthChanged()
    {
      // The summed loss has no setter, so its notification is raised before the recalculation.
      OnPropertyChanged(nameof(ComponentsPowerLossSum), null, null);
      Calculate();
    }

    /// <summary>
    /// Skips components with negative values for Max Ambient Temperature
    /// </summary>
    public double GetMaxAllowedTemperatureFromComponets()
    {
      // Takes the lowest positive component limit, capped at 343.15 K. For example, components at
      // 333.15 K and 353.15 K give 333.15 K. Values of 0 or below are skipped, and with none left
      // the cap is returned.
      var result = _defaultMaxAllowedTemerature;
      foreach (var item in Cabinet.AllContent())
      {
        var value = item.Item.Value<double>(Helper.MaxAmbientTemperatureProperty);
        if (value > 0)
        {
          if (value < result)
            result = value;
        }
      }
      return result;
    }

    /// <summary>
    /// Calculates powerloss that cabinet produced.
    /// Formula: sum of powerlosses of all the components and subcomponents + 
    /// additional powerloss (user defined) + 
    /// powerlosses of switchgearItems cables
    /// </summary>
    public double GetPowerLossSum(IEnumerable<Product> ignoredComponents = null)
    {
      var content = Cabinet.AllContent().Select(pq => pq.Item);
      // Enumerable.Except also removes duplicates, so a product appearing twice in the tree is
      // counted once only when an exclusion list is passed.
      if (ignoredComponents != null)
        content = content.Except(ignoredComponents);

      // The reduced loss is used where present, then the user-entered extra loss and every cable's
      // loss are added.
      var powerLoss = GetProductsPowerLossSum(content) + AdditionalPowerLoss + SwitchgearItem.Cables.Sum(c => c.PowerLoss);
      return powerLoss;
    }

    #region ISerializable members

    public void Serialize(ISerializationData data)
    {
      // MaxAmbientTemperature is stored under the key "AmbientTemperature", which the activator
      // reads back. MaxAllowedTemperature and ButtonStatusText are not stored; the fix-up methods
      // recompute them.
      data.AddValueType(MaxAmbientTemperature, "AmbientTemperature");
      data.AddValueType(MinAmbientTemperature, nameof(MinAmbientTemperature));
      data.AddValueType(MaxTemperatureRise, nameof(MaxTemperatureRise));
      data.AddValueType(TemperatureAtTheMiddle, nameof(TemperatureAtTheMiddle));
      data.AddValueType(MaxTemperature, nameof(MaxTemperature));
      data.AddValueType(Placement, nameof(Placement));
      data.AddValueType(AssumedLoadingFactor, nameof(AssumedLoadingFactor));
      data.AddValueType(TypeOfLoad, nameof(TypeOfLoad));
      data.AddReferenceType(SwitchgearItem, nameof(SwitchgearItem));
      data.AddValueType(RemainingPowerLossCapacity, nameof(RemainingPowerLossCapacity));
      data.AddValueType(AdditionalPowerLoss, nameof(AdditionalPowerLoss));
      data.AddValueType(VentilationIPCode, nameof(VentilationIPCode));
      data.AddValueType(MaxMainFuseCurrent, "MaxMainFuseCurrent");

    }

    /// <summary>
    /// Builds instances through the private constructor and fills fields directly, so no
    /// notifications or Calculate run during loading.
    /// </summary>
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties { get { return true; } }

      public object CreateObject(IDeserializationData data)
      {
        return new CalculationData();
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        var calculationData = item as CalculationData;
        // Absent keys fall back to the defaults given here. Min ambient defaults to 288.15 K, IP
        // code to 54, fuse to UpTo630A, and the loading factor to 0.0, which the setter would
        // reject.
        calculationData._maxAmbientTemperature = data.GetPropertyValue<double>("AmbientTemperature", 0);
        calculationData._minAmbientTemperature = data.GetPropertyValue(
          nameof(MinAmbientTemperature), 15 + 273.15);
        calculationData._maxTemperatureRise =
          data.GetPropertyValue(nameof(MaxTemperatureRise), 0.0);
        calculationData._temperatureAtTheMiddle =
          data.GetPropertyValue(nameof(TemperatureAtTheMiddle), 0.0);
        calculationData._maxTemperature = data.GetPropertyValue(nameof(MaxTemperature), 0.0);
        calculationData._placement = data.GetPropertyValue(nameof(Placement), PlacementType.FreeStanding);
        calculationData._assumedLoadingFactor = data.GetPropertyValue(nameof(AssumedLoadingFactor), 0.0);
        calculationData._typeOfLoad = data.GetPropertyValue(nameof(TypeOfLoad), TypesOfLoad.OneCircuit);
        calculationData._remainingPowerLossCapacity =
          data.GetPropertyValue(nameof(RemainingPowerLossCapacity), 0.0);
        calculationData._additionalPowerLoss = data.GetPropertyValue(nameof(AdditionalPowerLoss), 0.0);
        calculationData._ventilationIPCode = data.GetPropertyValue(nameof(VentilationIPCode), 54);
        calculationData._maxMainFuseCurrent = data.GetPropertyValue(nameof(MaxMainFuseCurrent), MainFuseCurrent.UpTo630A);
        calculationData._switchgearItem = data.GetPropertyValue<SwitchgearItem>(
          nameof(SwitchgearItem), null);
        // A Cabinet value is read only when no switchgear reference was found. FixDeserialization
        // uses it later to locate the owning item.
        if (TypeHelper.IsNull(calculationData._switchgearItem))
        {
          calculationData._deserializedCabinet = data.GetPropertyValue<Product>(
            nameof(Cabinet), null);
        }
      }
    }
    #endregion

    #region IDeserializable members

    /// <summary>
    /// Returns true at once if an item is already attached. Otherwise it attaches the first
    /// enclosure item whose Cabinets contains the stored cabinet, hands this object back to that
    /// item, and refreshes the allowed temperature with notification. It returns false when no item
    /// matches.
    /// </summary>
    public bool FixDeserialization(Project.Project project)
    {
      if (_switchgearItem != null)
        return true;
      foreach (var item in project.EnclosureItems)
      {
        if (item.Cabinets.Contains(_deserializedCabinet))
        {
          _switchgearItem = item;
          _switchgearItem.FixDeserialization(this);
          UpdateMaxAllowedTemperature();
          return true;
        }
      }
      return false;
    }

    internal void FixDeserialization2(SwitchgearItem switchgearItem)
    {
      // Attaches only when nothing is attached yet, so an existing link wins.
      if (_switchgearItem == null)
      {
        _switchgearItem = switchgearItem;
        UpdateMaxAllowedTemperature();
        UpdateButtonStatusText();
      }
    }

    /// <summary>
    /// Refreshes the derived values that were not serialized, without notifications. The serialized
    /// results such as MaxTemperature are kept as loaded and not recalculated.
    /// </summary>
    public void OnActivated(IReader reader)
    {
      if (SwitchgearItem == null)
        return;

      UpdateMaxAllowedTemperature(notify: false);
      UpdateButtonStatusText(notify: false);
    }

    #endregion

    /// <summary>
    /// Copy this object to the CalculationData object passed as parameter.
    /// </summary>
    /// <param name="calculationData">The destination CalculationData object.</param>
    public void CopyTo(CalculationData calculationData)
    {
      ValidationHelper.ValidateNonNullArgument(calculationData, nameof(calculationData));

      // Goes through the public setters so the target's notifications fire, and the target may
      // recalculate several times. TypeOfLoad is copied before AssumedLoadingFactor so that the
      // copied factor overwrites any default mapped from the load type.
      calculationData.MaxAmbientTemperature = MaxAmbientTemperature;
      calculationData.MinAmbientTemperature = MinAmbientTemperature;
      calculationData.AdditionalPowerLoss = AdditionalPowerLoss;
      calculationData.Placement = Placement;
      calculationData.VentilationIPCode = VentilationIPCode;
      calculationData.TypeOfLoad = TypeOfLoad;
      calculationData.AssumedLoadingFactor = AssumedLoadingFactor;
      calculationData.MaxMainFuseCurrent = MaxMainFuseCurrent;
    }

    public double ComputeRequiredCoolingPowerCapacity(double maxAllowedTemperature,
      double powerLossSumOfConsideredVentilations)
    {
      // The argument becomes the upper temperature limit in
      // GetRemainingPowerLossCapacityWithoutVentilation, not an ambient temperature.
      var remainingPowerLossCapacity = GetRemainingPowerLossCapacityWithoutVentilation(
        maxAllowedTemperature, powerLossSumOfConsideredVentilations);
      // Multiplying by the squared factor converts back to loaded watts, and Math.Abs makes the
      // result non-negative. For example, -200 W at factor 0.8 gives 128 W, and +200 W gives 128 W
      // as well.
      return Math.Abs(remainingPowerLossCapacity * AssumedLoadingFactor * AssumedLoadingFactor);
    }

    /// <summary>
    /// The temperature used to decide whether it's necessary to overheat all components up to 100 °C
    /// (when the quarters of the switchgear width are taken into account), or not. This method
    /// returns the temperature of above-mentioned three quarters of an enclosure.
    /// </summary>
    public double GetTemperatureAtThreeQuarters()
    {
      var switchgearSize = SwitchgearItem.GetSwitchgearSize();
      var splitRatio = 0.0;
      // The split ratio is produced but not read here.
      var ae = ComputeAe(switchgearSize.Width, switchgearSize.Height,
        switchgearSize.Depth, Placement, out splitRatio);
      // For ae up to 1.25 the top temperature is used. Above that, the midpoint between middle and
      // top is used. For example, 320 K and 330 K give 325 K.
      return ae <= 1.25 ? MaxTemperature : TemperatureAtTheMiddle + (MaxTemperature - TemperatureAtTheMiddle) * 0.5;
    }

    /// <summary>
    /// Picks the highest min-ambient value among the products that define it, which is the tightest
    /// lower bound. Returns false and leaves double.MinValue when none define it. For example,
    /// 263.15 K and 278.15 K give 278.15 K.
    /// </summary>
    public static bool GetMinAllowedTemperature(IEnumerable<Product> products,
      out double minAllowedTemerature)
    {
      minAllowedTemerature = double.MinValue;
      var minAllowedTemperatureFound = false;

      foreach (var product in products)
      {
        if (product.Contains(Helper.MinAmbientTemperatureProperty))
        {
          var prodMinTemp = product.Value<double>(Helper.MinAmbientTemperatureProperty);
          if (prodMinTemp > minAllowedTemerature)
          {
            minAllowedTemerature = prodMinTemp;
            minAllowedTemperatureFound = true;
          }
        }
      }
      return minAllowedTemperatureFound;
    }

    /// <summary>
    /// Sums face areas weighted by placement. Enclosures wider than 1.5 are treated as equal
    /// sections, and the area of one section is returned, with its split count in splitRatio.
    /// </summary>
    public static double ComputeAe(double width, double height, double depth,
      PlacementType placement, out double splitRatio)
    {
      splitRatio = 1.0;
      // splitRatio is floor(width / 1.5) + 1. For example, 4.0 gives 3 sections of about 1.333,
      // and exactly 3.0 also gives 3 sections of 1.0. A width of 1.5 is not split.
      if (width > 1.5)
      {
        splitRatio = (int)(width / 1.5) + 1;
        width = width / splitRatio;
      }

      var frontA = width * depth;
      var frontB = width * height;
      var frontC = depth * height;

      var ae = 0.0;

      // The width×depth area is weighted 1.4, or 0.7 for the covered-top placement. For example,
      // width 1.0, height 2.0, depth 0.5 free-standing gives 0.7 + 3.6 + 1.8 = 6.1.
      if (placement == PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop)
        ae += frontA * 0.7;
      else
        ae += frontA * 1.4;

      if (placement == PlacementType.FreeStanding ||
        placement == PlacementType.NextToWallFromBothSides ||
        placement == PlacementType.NextToWallFromOneSide)
      {
        // Two width×height faces, both weighted 0.9 for placements without a back wall and 0.9
        // plus 0.5 for the rest.
        ae += frontB * 0.9 + frontB * 0.9;
      }
      else
      {
        ae += frontB * 0.9 + frontB * 0.5;
      }

      if (placement == PlacementType.FreeStanding ||
        placement == PlacementType.NextToWallFromBack)
      {
        // A split section counts only one depth×height face.
        if (splitRatio > 1)
          ae += frontC * 0.9;
        else
          ae += frontC * 0.9 + frontC * 0.9;
      }
      else if (placement == PlacementType.NextToWallFromOneSide ||
        placement == PlacementType.NextToWallFromBackAndOneSide)
      {
        if (splitRatio > 1)
          ae += frontC * 0.5;
        else
          ae += frontC * 0.9 + frontC * 0.5;
      }
      else if (placement == PlacementType.NextToWallFromBackAndBothSides ||
        placement == PlacementType.NextToWallFromBothSides ||
        placement == PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop)
      {
        if (splitRatio > 1)
          ae += frontC * 0.5;
        else
          ae += frontC * 0.5 + frontC * 0.5;
      }
      else
      {
        // Reached only for values outside the declared PlacementType members, since all seven
        // members are handled above.
        throw new NotSupportedException($"Unsuported placement type: {placement}.");
      }
      return ae;
    }

    public static double ComputeD(int horizontalWallCount, double areaOfVentilationOpenings)
    {
      // Valid wall counts are 0 to 3, so the default branch below cannot be reached after this
      // validation.
      ValidationHelper.ValidateArgument(horizontalWallCount, 0, ComparisonOperators.GreaterThanOrEqual,
        nameof(horizontalWallCount));
      ValidationHelper.ValidateArgument(horizontalWallCount, 3, ComparisonOperators.LessThanOrEqual,
        nameof(horizontalWallCount));

      switch (horizontalWallCount)
      {
        case 0:
          return 1.0;
        case 1:
          return 1.05;
        case 2:
          // With openings, two or three walls get the smaller factor: 1.1 instead of 1.15, and
          // 1.15 instead of 1.3.
          if (areaOfVentilationOpenings > 0)
            return 1.1;
          return 1.15;
        case 3:
          if (areaOfVentilationOpenings > 0)
            return 1.15;
          return 1.3;
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Height^1.35 divided by the width×depth area. For example, height 1.0 with width 1.0 and
    /// depth 0.5 gives 2.0.
    /// </summary>
    public static double ComputeF(double cabinetWidth, double cabinetHeight, double cabinetDepth)
    {
      var frontA = cabinetWidth * cabinetDepth;
      return Math.Pow(cabinetHeight, 1.35) / frontA;
    }

    /// <summary>
    /// Height-to-width ratio. Compute passes the section width, so a split enclosure uses the
    /// narrower width.
    /// </summary>
    public static double ComputeG(double cabinetWidth, double cabinetHeight)
    {
      return cabinetHeight / cabinetWidth;
    }

    /// <summary>
    /// Numeric input for the large-ae c graph. Several placements share a value: 3 for back wall or
    /// both sides, and 4 for back plus one side or the covered top. Unknown values throw
    /// InvalidOperationException, while ComputeAe throws NotSupportedException.
    /// </summary>
    public static double ComputePlacementRatio(PlacementType placement)
    {

      switch (placement)
      {
        case PlacementType.FreeStanding:
          return 1.0;
        case PlacementType.NextToWallFromBack:
          return 3.0;
        case PlacementType.NextToWallFromOneSide:
          return 2.0;
        case PlacementType.NextToWallFromBackAndOneSide:
          return 4.0;
        case PlacementType.NextToWallFromBothSides:
          return 3.0;
        case PlacementType.NextToWallFromBackAndBothSides:
          return 5.0;
        case PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop:
          return 4.0;
        default:
          throw new InvalidOperationException($"Unknown placement value: {placement}");
      }
    }
    /// <summary>
    /// Temperature rises in K at the top and in the middle, relative to ambient.
    /// </summary>
    public struct Result
    {
      public Result(double atTheTop, double inTheMiddle)
      {
        AtTheTop = atTheTop;
        InTheMiddle = inTheMiddle;
      }

      public double AtTheTop { get; private set; }
      public double InTheMiddle { get; private set; }
    }
    /// <summary>
    /// Applies following formulaes for temperature calculation:
    /// temperature rise in the middle = k * d * (e / splitRatio)^x,
    /// temperature rise at the top = c * temperature rise in the middle
    /// </summary>
    /// <param name="cabinetWidth">Width of the cabinet.</param>
    /// <param name="cabinetHeight">Height of the cabinet.</param>
    /// <param name="cabinetDepth">Depth of the cabinet.</param>
    /// <param name="areaOfVentilationOpenings">Area of ventilation openings.</param>
    /// <param name="horizontalWallCount">Horizontal wall count.</param>
    /// <param name="powerLossSum">Power loss of all the components in cabinet.</param>
    /// <returns>Calculation result, which is struct of temperature rise that is calculated with previous formulaes.</returns>
    public static Result ComputeTemperatureRise(double cabinetWidth, double cabinetHeight,
      double cabinetDepth, double areaOfVentilationOpenings, int horizontalWallCount,
      PlacementType placement, double powerLossSum)
    {
      // All coefficients come from Compute, so this method and both capacity inversions use the
      // same k, d, c, split ratio and exponent for a given geometry.
      Compute(cabinetWidth, cabinetHeight, cabinetDepth, areaOfVentilationOpenings,
        horizontalWallCount, placement, out var k, out var d, out var c, out var splitRatio, out var x);

      // The loss is divided among sections before the power law is applied. For example, 600 W
      // with splitRatio 3 is evaluated as 200 W per section.
      var valueToMulltiply = k * d * Math.Pow(powerLossSum / splitRatio, x);
      return new Result(c * valueToMulltiply, valueToMulltiply);
    }

    /// <summary>
    /// Calculates the power loss that can still be added until the temperature rise at the top
    /// (c * k * d * (e / splitRatio)^x) reaches the difference between max and ambient temperature.
    /// </summary>
    /// <param name="cabinetWidth">Width of the cabinet.</param>
    /// <param name="cabinetHeight">Height of the cabinet.</param>
    /// <param name="cabinetDepth">Depth of the cabinet.</param>
    /// <param name="areaOfVentilationOpenings">Area of ventilation openings.</param>
    /// <param name="horizontalWallCount">Horizontal wall count.</param>
    /// <param name="powerLossSum">Power loss of all the components in cabinet.</param>
    /// <returns>Remaining power loss capacity.</returns>
    public static double ComputeRemainingPowerLossCapacity(double cabinetWidth, double cabinetHeight,
      double cabinetDepth, double areaOfVentilationOpenings, int horizontalWallCount,
      PlacementType placement, double maxTemperature, double ambientTemperature, double powerLossSum)
    {
      // A limit below ambient gives 0. A limit equal to ambient gives -powerLossSum, because
      // Math.Pow(0, 1/x) is 0.
      var remainingTemperature = maxTemperature - ambientTemperature;
      if (remainingTemperature < 0)
      {
        return 0;
      }

      Compute(cabinetWidth, cabinetHeight, cabinetDepth, areaOfVentilationOpenings,
        horizontalWallCount, placement, out var k, out var d, out var c, out var splitRatio, out var x);

      // Inverts the top-rise formula: ΔT = c·k·d·(P/split)^x gives P = (ΔT/(c·k·d))^(1/x)·split. A
      // negative result is the overload in watts.
      var remainingPowerLossCapacity =
        Math.Pow(remainingTemperature / (c * k * d), 1 / x) * splitRatio - powerLossSum;

      return remainingPowerLossCapacity;
    }

    /// <summary>
    /// Calculates ventilation power capacity from cooling power (W/K) and temperature difference.
    /// </summary>
    /// <param name="wattPerKelvin"></param>
    /// <param name="temperatureDifference"></param>
    public static double ComputeVentilationPowerCapacity(
      double wattPerKelvin, double temperatureDifference)
    {
      // W/K times K gives W. For example, 10 W/K × 35 K = 350 W.
      return wattPerKelvin * temperatureDifference;
    }

    public static double GetMaxAllowedTemperature(double componentsMaxAllowedTemperature,
      double maxAmbientTemperature, Size3 size, MainFuseCurrent mainFuseCurrent, PlacementType placement)
    {
      // With a 1600 A fuse, the loss that would raise the middle exactly to the component limit is
      // found first, and the top rise for that loss is then taken. Since k, d and the split ratio
      // cancel, the result is ambient + c·(limit − ambient). For example, with c = 1.2, a 343.15 K
      // limit and 308.15 K ambient give 350.15 K.
      if (mainFuseCurrent == MainFuseCurrent.UpTo1600A)
      {
        double powerLossSum = 0;
        var nominalCooling = ComputeRemainingPowerLossCapacityUsedForMaxAllowedTemperatureCalculation(
          size.Width, size.Height, size.Depth, 0, 0, placement, componentsMaxAllowedTemperature,
        maxAmbientTemperature, powerLossSum);
        var tempIncrease = ComputeTemperatureRise(size.Width, size.Height, size.Depth,
        0, 0, placement, nominalCooling);
        var mtemp = maxAmbientTemperature + tempIncrease.AtTheTop;
        return mtemp;
      }
      else
      {
        // Any fuse value other than UpTo1600A uses the component limit unchanged.
        return componentsMaxAllowedTemperature;
      }
    }

    public static double GetProductsPowerLossSum(IEnumerable<Product> products)
    {
      // A null sequence is rejected. An empty one gives 0.
      ValidationHelper.ValidateNonNullArgument(products, nameof(products));

      var sum = 0.0;
      foreach (var item in products)
      {
        double powerLoss;
        // A product's reduced loss replaces its normal loss when present. Zero or negative losses
        // are ignored rather than subtracted.
        if (item.Contains(Helper.ReducedPowerLossProperty))
        {
          powerLoss = item.Value<double>(Helper.ReducedPowerLossProperty);
        }
        else
        {
          powerLoss = item.Value<double>(Helper.PowerLossProperty);
        }

        if (powerLoss > 0)
        {
          sum += powerLoss;
        }
      }
      return sum;
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      // The base handling runs before any recalculation so that listeners see the input change
      // first.
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);

      // MinAmbientTemperature and TypeOfLoad are not in this list, so changing them does not run
      // Calculate directly. Result properties are excluded, so the writes inside Calculate do not
      // re-enter it.
      if (propertyName == nameof(Cabinet) ||
        propertyName == nameof(Placement) ||
        propertyName == nameof(AssumedLoadingFactor) ||
        propertyName == nameof(MaxAmbientTemperature) ||
        propertyName == nameof(AdditionalPowerLoss) ||
        propertyName == nameof(VentilationIPCode) ||
        propertyName == nameof(MaxMainFuseCurrent))
      {
        Calculate();
        return;
      }

      if (propertyName == nameof(TypeOfLoad))
      {
        // Each load type sets a fixed factor through the validating setter, so the change is
        // handled like a user edit of the factor. Any value not listed leaves the factor
        // unchanged.
        switch (TypeOfLoad)
        {
          case TypesOfLoad.OneCircuit:
            AssumedLoadingFactor = 1.0;
            break;
          case TypesOfLoad.TwoOrThreeCircuits:
            AssumedLoadingFactor = 0.9;
            break;
          case TypesOfLoad.FourOrFiveCircuits:
            AssumedLoadingFactor = 0.8;
            break;
          case TypesOfLoad.SixToNineCircuits:
            AssumedLoadingFactor = 0.7;
            break;
          case TypesOfLoad.TenAndMoreCircuits:
            AssumedLoadingFactor = 0.6;
            break;
        }
        return;
      }

      // Both values appear in the button text, so it is rebuilt whenever either changes.
      if (propertyName == nameof(MaxTemperature) || propertyName == nameof(MaxAllowedTemperature))
      {
        UpdateButtonStatusText();
      }
    }

    #region Private members

    /// <summary>
    /// Computes ae and the split ratio first, because every coefficient depends on them. f and g
    /// use the section width, not the full width.
    /// </summary>
    private static void Compute(double cabinetWidth, double cabinetHeight,
      double cabinetDepth, double areaOfVentilationOpenings, int horizontalWallCount,
      PlacementType placement, out double k, out double d, out double c,
      out double splitRatio, out double x)
    {
      var ae = ComputeAe(cabinetWidth, cabinetHeight, cabinetDepth, placement, out splitRatio);

      // With openings, k and c are read from the cooling graphs using the opening area per
      // section, and the exponent is 0.715.
      if (areaOfVentilationOpenings > 0)
      {
        x = 0.715;
        k = Graphs.Graphs.Instance.KConstantWithCoolingGraph
          .Evaluate(ae, areaOfVentilationOpenings / splitRatio);

        var f = ComputeF(cabinetWidth / splitRatio, cabinetHeight, cabinetDepth);
        c = Graphs.Graphs.Instance.CConstantWithCoolingGraph
          .Evaluate(f, areaOfVentilationOpenings / splitRatio);
      }
      else
      {
        x = 0.804;
        // Without openings, ae above 1.25 takes k from ae and c from the placement ratio and f.
        // Otherwise both come from the small-ae graphs, with c read from g.
        if (ae > 1.25)
        {
          k = Graphs.Graphs.Instance.KConstantWithoutCoolingGraph.Evaluate(ae);

          var f = ComputeF(cabinetWidth / splitRatio, cabinetHeight, cabinetDepth);
          var placementRatio = ComputePlacementRatio(placement);
          c = Graphs.Graphs.Instance.CConstantWithoutCoolingForBigAeGraph
            .Evaluate(placementRatio, f);
        }
        else
        {
          var g = ComputeG(cabinetWidth / splitRatio, cabinetHeight);
          k = Graphs.Graphs.Instance.KConstantWithoutCoolingForSmallAeGraph.Evaluate(ae);
          c = Graphs.Graphs.Instance.CConstantWithoutCoolingForSmallAeGraph.Evaluate(g);
        }
      }

      d = ComputeD(horizontalWallCount, areaOfVentilationOpenings);
    }

    /// <summary>
    /// Same as ComputeRemainingPowerLossCapacity but without c, so it inverts the middle rise
    /// instead of the top rise. GetMaxAllowedTemperature depends on that difference.
    /// </summary>
    private static double ComputeRemainingPowerLossCapacityUsedForMaxAllowedTemperatureCalculation(double cabinetWidth, double cabinetHeight,
      double cabinetDepth, double areaOfVentilationOpenings, int horizontalWallCount,
      PlacementType placement, double maxTemperature, double ambientTemperature, double powerLossSum)
    {
      var remainingTemperature = maxTemperature - ambientTemperature;
      if (remainingTemperature < 0)
      {
        return 0;
      }

      Compute(cabinetWidth, cabinetHeight, cabinetDepth, areaOfVentilationOpenings,
        horizontalWallCount, placement, out var k, out var d, out var c, out var splitRatio, out var x);

      var remainingPowerLossCapacity =
        Math.Pow(remainingTemperature / (k * d), 1 / x) * splitRatio - powerLossSum;

      return remainingPowerLossCapacity;

    }

    private void UpdateButtonStatusText(bool notify = true)
    {
      string text = null;
      // The default cabinet gets null text. Otherwise both values are shown in °C with no
      // decimals. For example, 335.15 K and 343.15 K give "62 / 70 °C ", with a trailing space.
      if (!Helper.IsDefaultCabinet(Cabinet))
      {
        text = string.Format("{0:F0} / {1:F0} °C ", MaxTemperature - 273.15, MaxAllowedTemperature - 273.15);
      }

      // notify is false only from OnActivated, where writing the field directly avoids raising
      // change events while loading.
      if (notify)
        ButtonStatusText = text;
      else
        _buttonStatusText = text;
    }

    private void UpdateMaxAllowedTemperature(bool notify = true)
    {
      // The component limit is computed first and then adjusted for the fuse rating. Needs an
      // attached SwitchgearItem, because both Cabinet and GetSwitchgearSize go through it.
      var temperature = GetMaxAllowedTemperatureFromComponets();

      temperature = GetMaxAllowedTemperature(temperature, MaxAmbientTemperature,
        SwitchgearItem.GetSwitchgearSize(), MaxMainFuseCurrent, Placement);

      if (notify)
        MaxAllowedTemperature = temperature;
      else
        _maxAllowedTemperature = temperature;
    }

    private void UpdateBusbarsUsedLenght()
    {
      // Sets a product's used length to its Length() only when it has none. Existing values are
      // kept, so lengths set elsewhere are not overwritten.
      foreach (var pq in Cabinet.AllContent())
      {
        if (!pq.Item.Contains(Helper.UsedLengthProperty))
        {
          pq.Item.SetValueFast(Helper.UsedLengthProperty, pq.Item.Length());
        }
      }
    }

    private void UpdateOverheatedComponents()
    {
      // Flags are cleared on every direct child first, so stale flags from a previous run never
      // remain. With the 630 A fuse, the method stops after clearing.
      foreach (var item in SwitchgearItem.Cabinet.Content)
      {
        item.Item.ClearValue(Helper.IsOverheatedProperty);
      }

      if (MaxMainFuseCurrent == MainFuseCurrent.UpTo630A)
        return;

      var geometry = SwitchgearItem.GetScene(ProjectView.Model);
      var boundingBox = SwitchgearItem.GetEnclosuresBoundingBox();
      // Without a scene or bounding box no component is flagged, and IsResultGood then depends on
      // the temperature limit alone.
      if (geometry == null || boundingBox == null)
        return;

      // Zones along the X2 axis. For example, with minX 0 and maxX 2.0 the middle is at 1.0 and
      // three quarters at 1.5.
      var minX = boundingBox.MinCorner.X2;
      var maxX = boundingBox.MaxCorner.X2;
      var middle = minX + (maxX - minX) * 0.5;
      var threeQuarters = minX + (maxX - minX) * 0.75;

      var temperatureAtThreeQuarters = GetTemperatureAtThreeQuarters();

      foreach (var node in geometry.Children)
      {
        // Only top-level scene nodes tagged with a non-cabinet product that defines a max ambient
        // temperature are checked.
        var product = node.Tag as Product;
        if (product == null || Helper.IsCabinet(product) ||
          !product.Contains(Helper.MaxAmbientTemperatureProperty))
        {
          continue;
        }

       var maxAmbientTemperature = product.Value<double>(Helper.MaxAmbientTemperatureProperty);
        var boundingBoxOfGeometryNodes = Helper.GetBoundingBoxOfGeometryNodes(node);
        if (boundingBoxOfGeometryNodes == null)
          continue;
        // The node's left edge chooses the zone. For example, an edge at 1.6 is compared with
        // MaxTemperature, 1.2 with the three-quarters temperature, and 0.8 with
        // TemperatureAtTheMiddle.
        var x = boundingBoxOfGeometryNodes.MinCorner.X2;
        if (x > threeQuarters)
        {
          if (maxAmbientTemperature < MaxTemperature)
          {
            product.SetValue(Helper.IsOverheatedProperty, true);
            continue;
          }
        }
        else if (x > middle)
        {
          if (maxAmbientTemperature < temperatureAtThreeQuarters)
          {
            product.SetValue(Helper.IsOverheatedProperty, true);
            continue;
          }
        }
        else if (maxAmbientTemperature < TemperatureAtTheMiddle)
        {
          product.SetValue(Helper.IsOverheatedProperty, true);
          continue;
        }
      }
    }

    #endregion Private members

    #region Members

    private PlacementType _placement;
    private double _maxAmbientTemperature; // in K
    private double _minAmbientTemperature; // in K
    private double _maxTemperatureRise; // in K
    private double _maxTemperature; // in K
    private double _assumedLoadingFactor;
    private double _remainingPowerLossCapacity; // in W
    private double _additionalPowerLoss; // in W
    private double _maxAllowedTemperature; // in K
    private double _temperatureAtTheMiddle; // in K
    /// <summary>
    /// Set once by the static constructor and exposed by AvailableVentilationIPCodes.
    /// </summary>
    private static int[] _availableVentilationIPCodes;
    private string _buttonStatusText;
    private int _ventilationIPCode;
    private TypesOfLoad _typeOfLoad;
    private SwitchgearItem _switchgearItem;
    /// <summary>
    /// Holds the cabinet read during deserialization until FixDeserialization finds the
    /// SwitchgearItem that owns it.
    /// </summary>
    private Product _deserializedCabinet;
    private MainFuseCurrent _maxMainFuseCurrent;


    /// <summary>
    /// Each member has its own branch in ComputeAe and its own value in ComputePlacementRatio, so a
    /// new member needs entries in both.
    /// </summary>
    public enum PlacementType
    {
      FreeStanding,
      NextToWallFromBack,
      NextToWallFromOneSide,
      NextToWallFromBackAndOneSide,
      NextToWallFromBothSides,
      NextToWallFromBackAndBothSides,
      NextToWallFromBackAndBothSidesWithCoveredTop,
    }

    /// <summary>
    /// UpTo630A is the default value, so new and deserialized objects without a stored fuse both
    /// start with the simpler limit rules.
    /// </summary>
    public enum MainFuseCurrent
    {
      UpTo630A,
      UpTo1600A,
    }

    /// <summary>
    /// DoOnPropertyChanged maps each member to a loading factor, from 1.0 for OneCircuit down to
    /// 0.6 for TenAndMoreCircuits.
    /// </summary>
    public enum TypesOfLoad
    {
      OneCircuit,
      TwoOrThreeCircuits,
      FourOrFiveCircuits,
      SixToNineCircuits,
      TenAndMoreCircuits,
    }

    #endregion Members
  }
}
