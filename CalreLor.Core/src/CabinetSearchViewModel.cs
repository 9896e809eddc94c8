/*
 * Drives a one-page wizard in which the user picks a catalog cabinet, either to add it to a
 * switchgear item or to replace one or all of its cabinets. The constructor decides which
 * orientation and search-option choices are offered, based on whether a cabinet is being replaced.
 * It then builds a catalog container whose filter condition comes from the item's content sizes
 * and temperature data. Changing CabinetOrientation or SearchOptions rebuilds that filter and the
 * user message. Finish applies the chosen cabinet inside one undoable transaction and
 * recalculates. Clear drops every reference, so the instance cannot be used afterwards.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF.Wizard;
using CalreLor.Core.Project;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.TemperatureCalculations;
using System;

using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core
{
  /// <summary>
  /// Represents view model for cabinet search
  /// </summary>
  public class CabinetSearchViewModel : SimpleOnePageWizardDataBase
  {
    /// <summary>
    /// Used by Finish and CalculateCabinetContentSize; it is set to null by Clear.
    /// </summary>
    private Project.Project _project;
    private CabinetOrientation _cabinetOrientation;
    private string _message;
    private CabinetSearchOptions _searchOptions;

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public CabinetSearchViewModel(
        Project.Project project,
        SwitchgearItem switchgearItem,
        Product replacedCabinet) : base(null)
    {
      ValidationHelper.ValidateNonNullArgument(project, "project");
      ValidationHelper.ValidateNonNullArgument(switchgearItem, "oldEnclosure");

      // Orientation can only be chosen when a cabinet is being added (no replaced cabinet) to an
      // item that does not already hold several cabinets.
      if (TypeHelper.IsNull(replacedCabinet) && !switchgearItem.HasMultipleCabinets)
      {
        this.CanChangeCabinetOrientation = true;
      }
      else
      {
        this.CanChangeCabinetOrientation = false;
      }

      // When no cabinet is replaced, CanChangeCabinetSearchOptions keeps its default of false,
      // since only one option is offered.
      if (replacedCabinet != null)
      {
        this.CanChangeCabinetSearchOptions = true;
      }

      // Adding offers only ShowCabinetsWithEqualSize. Replacing a default cabinet offers all or
      // recommended, starting at ShowAllCabinets. Replacing any other cabinet offers all three
      // options, starting at ShowCabinetsWithEqualSize.
      if (replacedCabinet == null)
      {
        this.AllSearchOptions = new CabinetSearchOptions[] { CabinetSearchOptions.ShowCabinetsWithEqualSize };
        this.SearchOptions = CabinetSearchOptions.ShowCabinetsWithEqualSize;
      }
      else if (Helper.IsDefaultCabinet(replacedCabinet))
      {
        this.AllSearchOptions = new CabinetSearchOptions[] { CabinetSearchOptions.ShowAllCabinets, CabinetSearchOptions.ShowRecomendedCabinets };
        this.SearchOptions = CabinetSearchOptions.ShowAllCabinets;
      }
      else
      {
        this.AllSearchOptions = new CabinetSearchOptions[] { CabinetSearchOptions.ShowAllCabinets, CabinetSearchOptions.ShowCabinetsWithEqualSize, CabinetSearchOptions.ShowRecomendedCabinets };
        this.SearchOptions = CabinetSearchOptions.ShowCabinetsWithEqualSize;
      }

      this.SwitchgearItem = switchgearItem;
      this.ReplacedCabinet = replacedCabinet;
      _project = project;

      this.AvailableOrientations = new CabinetOrientation[] { CabinetOrientation.Horizontal, CabinetOrientation.Vertical };
      // The search starts from the orientation the switchgear item already has.
      this.CabinetOrientation = switchgearItem.CabinetOrientation;

      // This must come after SwitchgearItem, ReplacedCabinet, _project and CabinetOrientation are
      // assigned, because CreateCatalogContainerCondition reads all of them.
      this.CatalogsContainer = new CatalogsContainer(true, this.CreateCatalogContainerCondition());
      // Confirming a selection inside the catalog runs the Finish command directly. The handler is
      // removed again in Clear.
      this.CatalogsContainer.SelectionConfirmed += OnSelectionConfirmed;

      // Sets the initial message text. Later changes are handled in DoOnPropertyChanged.
      this.SetupMessage();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets switchgear item
    /// </summary>
    public SwitchgearItem SwitchgearItem
    {
      get;
      private set;
    }

    /// <summary>
    /// All the catalogs
    /// </summary>
    public CatalogsContainer CatalogsContainer
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets replaced cabinet
    /// </summary>
    public Product ReplacedCabinet
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets and sets cabinet orientation
    /// </summary>
    public CabinetOrientation CabinetOrientation
    {
      get
      {
        return _cabinetOrientation;
      }
      set
      {
        // "CabinetOrientation" is the name that DoOnPropertyChanged matches to rebuild the catalog
        // filter and the message.
        SetValue("CabinetOrientation", !Equals(_cabinetOrientation, value), value, ref _cabinetOrientation);
      }
    }

    /// <summary>
    /// Gets message
    /// </summary>
    public String Message
    {
      get
      {
        return _message;
      }
      set
      {
        SetValue("Message", !Equals(_message, value), value, ref _message);
      }
    }

    /// <summary>
    /// Gets all the possible cabinet orientations
    /// </summary>
    public CabinetOrientation[] AvailableOrientations
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets whether cabinet orientation can be changed
    /// </summary>
    public bool CanChangeCabinetOrientation
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets whether cabinet search options can be changed
    /// </summary>
    public bool CanChangeCabinetSearchOptions
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets and sets search options
    /// </summary>
    public CabinetSearchOptions SearchOptions
    {
      get
      {
        return _searchOptions;
      }
      set
      {
        // "SearchOptions" is the name that DoOnPropertyChanged matches to rebuild the catalog
        // filter and the message.
        SetValue("SearchOptions", !Equals(_searchOptions, value), value, ref _searchOptions);
      }
    }

    /// <summary>
    /// Gets all the possible search options
    /// </summary>
    public CabinetSearchOptions[] AllSearchOptions
    {
      get;
      private set;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true if this instance can finish, otherwise returns false
    /// </summary>
    public override bool CanFinish()
    {
      // Exactly one selected item is required; zero or several selected items return false. Finish
      // relies on this when it takes First().
      if (this.CatalogsContainer != null &&
          this.CatalogsContainer.SelectedItems != null &&
          this.CatalogsContainer.SelectedItems.Count() == 1)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Finishes wizard
    /// </summary>
    public override void Finish()
    {
      // The object returned by CloneOrDefault, not the catalog entry itself, is what gets inserted
      // into the project below.
      Product newCabinet = this.CatalogsContainer.SelectedItems.First().CloneOrDefault<Product>();
      // There are three paths. With no replaced cabinet the new one is added. If
      // CanCombineCabinets accepts it, only the replaced cabinet is swapped. Otherwise every
      // cabinet of the item is replaced by its own copy.
      if (TypeHelper.IsNull(this.ReplacedCabinet))
      {
        // All steps inside the using block are recorded as one action on the project's action
        // stack, labelled with the "AddCabinet" resource text.
        using (ActionStack.NewTransactionRecord transaction = _project.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("AddCabinet")))
        {
          Helper.ConvertAppearances(_project, transaction.Transaction, newCabinet);
          // The chosen orientation is applied before AddCabinet, so the new cabinet is placed with
          // it.
          this.SwitchgearItem.CabinetOrientation = this.CabinetOrientation;
          this.SwitchgearItem.AddCabinet(newCabinet);
          Helper.AddSetComponents(_project, newCabinet, transaction.Transaction);
          Helper.AddMandatoryAccessories(_project, newCabinet, null);
        }
      }
      else if (Helper.CanCombineCabinets(newCabinet, this.ReplacedCabinet, this.CabinetOrientation))
      {
        using (ActionStack.NewTransactionRecord transaction = _project.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("ReplaceCabinet")))
        {
          Helper.ConvertAppearances(_project, transaction.Transaction, newCabinet);
          _project.ReplaceCabinet(newCabinet, this.ReplacedCabinet, this.SwitchgearItem);
          Helper.AddSetComponents(_project, newCabinet, transaction.Transaction);
          Helper.AddMandatoryAccessories(_project, newCabinet, null);
        }
      }
      else
      {
        // Collects the 2D scene nodes of the current cabinets and sorts them by position. The
        // bounding box of the first node then gives the corner used to anchor the replacement set.
        var nodes = new List<ISceneNode<Vector2>>();
        foreach (Product cabinet in this.SwitchgearItem.Cabinets)
        {
          Helper.AddSceneNodeAppearances(cabinet, Project.ProjectView.Model, nodes);
        }
        nodes.Sort(Helper.SceneNodePositionComparer);
        var boundingBox = nodes.Count > 0 ?
          Helper.GetBoundingBoxOfGeometryNodes(nodes[0], false, true) : null;
        using (ActionStack.NewTransactionRecord transaction = _project.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("ReplaceCabinet")))
        {
          Product firstCombinedCabinet = null;
          // Iterates over an array snapshot, so that replacing cabinets does not alter the
          // sequence being enumerated.
          foreach (Product oldCabinet in this.SwitchgearItem.Cabinets.ToArray())
          {
            // Each old cabinet receives a separate clone of the chosen cabinet.
            Product cabinet = newCabinet.Clone();
            Helper.ConvertAppearances(_project, transaction.Transaction, cabinet);
            _project.ReplaceCabinet(cabinet, oldCabinet, this.SwitchgearItem);
            Helper.AddSetComponents(_project, cabinet, transaction.Transaction);
            Helper.AddMandatoryAccessories(_project, cabinet, null);
            if (firstCombinedCabinet == null)
            {
              firstCombinedCabinet = cabinet;
              if (boundingBox != null)
              {
                // Only the first replacement is marked, with the box's minimum X1 and maximum X2.
                // For a box from (0,0) to (600,2000) this gives (0,2000).
                cabinet.SetValueFast(Helper.OldCabinetCornerProperty, new Vector2(
                  boundingBox.MinCorner.X1, boundingBox.MaxCorner.X2));
              }
            }
          }
          // Once appearances have been synchronized, the temporary corner marker is removed from
          // every cabinet so it is not kept on the product.
          this.SwitchgearItem.SynchronizeCabinetModelAppearances();
          foreach (Product cabinet in this.SwitchgearItem.Cabinets)
          {
            cabinet?.ClearValueFast(Helper.OldCabinetCornerProperty);
          }
        }
      }

      // Runs after all three paths, outside the transaction, so temperature data reflects the new
      // cabinets.
      this.SwitchgearItem.CalculationsData.Calculate();

      base.Finish();
    }

    /// <summary>
    /// Clears all the data contained within this instance
    /// </summary>
    public override void Clear()
    {
      base.Clear();

      // The handler is unsubscribed before the container is cleared and released, so the container
      // no longer calls back into this view model.
      this.CatalogsContainer.SelectionConfirmed -= this.OnSelectionConfirmed;
      this.CatalogsContainer.Clear();

      this.CatalogsContainer = null;
      this.SwitchgearItem = null;
      this.ReplacedCabinet = null;
      _project = null;
    }

    /// <summary>
    /// Calculate content, content area and maximum width and height
    /// </summary>
    public void CalculateCabinetContentSize(out double contentArea, out Size2 maxSize)
    {
      // The content comes from the project's current enclosure item, not from SwitchgearItem. If
      // there is none, both outputs are zero.
      double totalArea = 0;
      double width = 0;
      double height = 0;
      var enclosure = _project.EnclosureItems.Current;
      if (enclosure != null)
      {
        foreach (var item in enclosure.Items)
        {
          foreach (SceneNodeAppearance<Vector2> appearance in
            item.Item.Appearances.OfType<SceneNodeAppearance<Vector2>>())
          {
            // Only "cadsymbol" appearances of products that have a power loss or an IP54/IP55
            // cooling power property are counted. A product with several such appearances is
            // counted once per appearance.
            if (Equals("cadsymbol", appearance.Tag))
            {
              var product = item.Item;
              if (product.Contains(Helper.PowerLossProperty) ||
                  product.Contains(Helper.CoolingPowerForIP54Property) ||
                  product.Contains(Helper.CoolingPowerForIP55Property))
              {
                var boundingBox = Helper.GetBoundingBoxOfGeometryNodes(appearance.SceneNode, false, false);
                Double lengthX = boundingBox.Size.X1;
                Double lengthY = boundingBox.Size.X2;
                // A stored used length overrides the symbol's X extent; the Y extent always comes
                // from the bounding box.
                if (product.Contains(Helper.UsedLengthProperty))
                {
                  lengthX = product.Value<double>(Helper.UsedLengthProperty);
                }

                // Area is multiplied by quantity, but the maximum width and height are not. For
                // example, a 100×200 symbol with quantity 3 adds 60000 to the total and at most
                // 100 and 200 to the maxima.
                double area = lengthX * lengthY;
                totalArea += (area * item.Quantity);
                if (lengthX > width)
                {
                  width = lengthX;
                }
                if (lengthY > height)
                {
                  height = lengthY;
                }
              }
            }
          }
        }
      }
      contentArea = totalArea;
      maxSize = new Size2(width, height);
    }

    /// <summary>
    /// When property value changes, implement additional handling
    /// </summary>
    /// <param name="propertyName">Name of the property, whose value has changed</param>
    /// <param name="newValue">New property value</param>
    /// <param name="oldValue">Old property value</param>
    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);

      // Both user choices feed the search condition and the message text, so each change rebuilds
      // both.
      if (String.Equals(propertyName, "CabinetOrientation") || String.Equals(propertyName, "SearchOptions"))
      {
        // CatalogsContainer is null before the constructor creates it and after Clear.
        if (this.CatalogsContainer != null)
        {
          this.CatalogsContainer.AdditionalCondition = this.CreateCatalogContainerCondition();
        }
        this.SetupMessage();
      }
    }

    private void OnSelectionConfirmed(object sender, EventArgs e)
    {
      this.ExecuteCommand("Finish");
    }

    /// <summary>
    /// Heat that the components must shed into the cabinet is the summed power loss times the
    /// squared loading factor, minus what ventilation can remove at the allowed temperature
    /// difference, floored at zero. For example, 500 W at factor 0.8 gives 320 W; with 400 W of
    /// ventilation capacity the result is 0.
    /// </summary>
    private double GetComponentsPowerLoss()
    {
      CalculationData calculationData = this.SwitchgearItem.CalculationsData;

      double powerLossSum = calculationData.GetPowerLossSum();
      double loadingFactorSquared =
        Math.Pow(calculationData.AssumedLoadingFactor, 2D);

      double componentsPowerLoss = powerLossSum * loadingFactorSquared;
      double ventilationPowerCapacity = CalculationData.ComputeVentilationPowerCapacity(calculationData.ComponentsCoolingPowerSum(calculationData.GetCoolingPowerProperty()), calculationData.MaxAllowedTemperature - calculationData.MaxAmbientTemperature);
      
      componentsPowerLoss -= ventilationPowerCapacity;

      if (componentsPowerLoss < 0)
        componentsPowerLoss = 0;

      return componentsPowerLoss;
    }

    private CabinetSearchCondition CreateCatalogContainerCondition()
    {
      bool hasMultipleCabinets = this.SwitchgearItem.HasMultipleCabinets;
      Product currentCabinet = this.SwitchgearItem.Cabinet;
      CabinetSearchCondition condition = new CabinetSearchCondition();
      // The temperature-rise check is enabled only for ShowRecomendedCabinets.
      condition.EnableCabinetSizeAndTemperatureRiseCondition =
          this.SearchOptions == CabinetSearchOptions.ShowRecomendedCabinets;
      // ShowAllCabinets disables the size condition. The other options enable it only when adding,
      // or when the item has several cabinets. Replacing the cabinet of a single-cabinet item
      // therefore never filters by size.
      if (this.SearchOptions == CabinetSearchOptions.ShowAllCabinets)
      {
        condition.EnableCabinetSizeCondition = false;
      }
      else
      {
        condition.EnableCabinetSizeCondition =
          this.ReplacedCabinet == null || hasMultipleCabinets;
      }
      condition.CurrentCabinet = this.SwitchgearItem.Cabinet;
      condition.CabinetOrientation = this.CabinetOrientation;
      double contentArea;
      Size2 maxSize;
      this.CalculateCabinetContentSize(out contentArea, out maxSize);
      condition.ContentSize = contentArea;
      // Value is called on currentCabinet, so the switchgear item must already have a cabinet when
      // the condition is built.
      condition.UsedComponentPositionsCount =
        currentCabinet.Value<int>(Helper.UsedComponentPositionsCountProperty);
      condition.MaxComponentWidth = maxSize.Width;
      condition.MaxComponentHeight = maxSize.Height;
      CalculationData calculationData = this.SwitchgearItem.CalculationsData;
      condition.MaxAllowedTemperature = calculationData.MaxAllowedTemperature;
      condition.MaxAmbientTemperature = calculationData.MaxAmbientTemperature;
      condition.PlacementType = calculationData.Placement;
      // The computed heat load makes the filter depend on the item's current calculation data each
      // time the condition is rebuilt.
      condition.ComponentsPowerLoss = GetComponentsPowerLoss();

      return condition;
    }

    private void SetupMessage()
    {
      // This mirrors the size rule in CreateCatalogContainerCondition. When the only cabinet of an
      // item is being replaced, the message never mentions equal dimensions, whatever the
      // orientation.
      if (!TypeHelper.IsNull(this.ReplacedCabinet) && !this.SwitchgearItem.HasMultipleCabinets)
      {
        if (this.SearchOptions == CabinetSearchOptions.ShowRecomendedCabinets)
        {
          this.Message = ResourceValue<string>.GetValue("ShowingAllRecommendedEnclosures");
        }
        else
        {
          this.Message = ResourceValue<string>.GetValue("ShowingAllEnclosures");
        }
      }
      else if (this.SearchOptions == CabinetSearchOptions.ShowAllCabinets)
      {
        this.Message = ResourceValue<string>.GetValue("ShowingAllEnclosures");
      }
      else if (this.CabinetOrientation == CabinetOrientation.Horizontal)
      {
        if (this.SearchOptions == CabinetSearchOptions.ShowRecomendedCabinets)
        {
          this.Message = ResourceValue<string>.GetValue("ShowingRecommendedEnclosuresWithEqualHeightAndDepth");
        }
        else
        {
          this.Message = ResourceValue<string>.GetValue("ShowingEnclosuresWithEqualHeightAndDepth");
        }
      }
      else
      {
        if (this.SearchOptions == CabinetSearchOptions.ShowRecomendedCabinets)
        {
          this.Message = ResourceValue<string>.GetValue("ShowingRecommendedEnclosuresWithEqualWidthAndDepth");
        }
        else
        {
          this.Message = ResourceValue<string>.GetValue("ShowingEnclosuresWithEqualWidthAndDepth");
        }
      }
    }
    #endregion

    #region SearchOptions enum type

    /// <summary>
    /// Cabinet search options
    /// </summary>
    public enum CabinetSearchOptions
    {
      /// <summary>
      /// Show all cabinets
      /// </summary>
      ShowAllCabinets = 0,
      /// <summary>
      /// Show cabinets with the equal size
      /// </summary>
      ShowCabinetsWithEqualSize,
      /// <summary>
      /// Show recomended cabinets
      /// </summary>
      ShowRecomendedCabinets
    }

    #endregion
  }
}
