/*
 * A four-page wizard view model for a switchgear temperature calculation, with a general page,
 * then busbars, cables and ventilation. Model holds the CalculationData, and the project and
 * project view model are taken at construction. Commands registered in InitCommands edit the
 * switchgear item's busbars, cables and ventilation, mostly inside named ActionStack transactions,
 * and then rerun Calculate. The ventilation page keeps two recommendation slots, and the Use,
 * Replace and Remove commands map them to the switchgear's ventilation items at positions 0 and 1.
 * Page brushes follow page changes to show progress, and Clear drops every reference and closes
 * the heating popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.UI.WPF;
using LorsaRa.Products;
using CalreLor.Core.CabinetPropertiesWizard;
using CalreLor.Core.ComponentSearchWizard;
using CalreLor.Core.Project;

namespace CalreLor.Core.TemperatureCalculations
{
	/// <summary>
	/// Wizard data for the calculation; the pages receive this instance and reach the commands and
	/// data through it.
	/// </summary>
	public class CalculationViewModel : SimpleWizardDataBase
	{
		#region Construction

		/// <summary>
		/// The base gets null and Model is set afterwards; calculationData itself is not validated,
		/// and a null one just leaves the busbar list null. UpdateBusbars is called explicitly at
		/// the end because any earlier call returns early while _busbarPage is still null.
		/// </summary>
		public CalculationViewModel ( ProjectViewModel projectViewModel, CalculationData calculationData )
		: base ( null )
		{
			ValidationHelper.ValidateNonNullArgument ( projectViewModel, "projectViewModel" );

			Model = calculationData;

			_conductorsPage = new CablesPage ( this );
			_busbarPage = new BusbarsPage ( this );
			_ventilationPage = new VentilationPage ( this );

			// Page order is fixed: index 0 general, 1 busbars, 2 cables, 3 ventilation. GoNext's
			// index 3 test and the brush pattern in UpdateBrushes rely on this order.
			Pages.Add ( new TemperatureCalculationPage ( this ) );
			Pages.Add ( _busbarPage );
			Pages.Add ( _conductorsPage );
			Pages.Add ( _ventilationPage );
			Pages.CurrentIndex = 0;

			// Most commands read _project, so it must be set before any command runs.
			_project = projectViewModel.Model;
			_projectViewModel = projectViewModel;

			UpdateBrushes ();
			UpdateBusbars ();
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Null when Model is null or not a CalculationData.
		/// </summary>
		public CalculationData CalculationData
		{
			get { return Model as CalculationData; }
		}

		public Project.Project Project
		{
			get { return _project; }
		}

		/// <summary>
		/// One brush per page step; the second SetValue argument is the reference-inequality test,
		/// so assigning the same Brush instance again counts as no change.
		/// </summary>
		public Brush FirstPageBrush
		{
			get { return _firstPageBrush; }
			set { SetValue ( "FirstPageBrush", !ReferenceEquals ( _firstPageBrush, value ), value, ref _firstPageBrush ); }
		}

		public Brush SecondPageBrush
		{
			get { return _secondPageBrush; }
			set { SetValue ( "SecondPageBrush", !ReferenceEquals ( _secondPageBrush, value ), value, ref _secondPageBrush ); }
		}

		public Brush ThirdPageBrush
		{
			get { return _thirdPageBrush; }
			set { SetValue ( "ThirdPageBrush", !ReferenceEquals ( _thirdPageBrush, value ), value, ref _thirdPageBrush ); }
		}

		public Brush FourthPageBrush
		{
			get { return _fourthPageBrush; }
			set { SetValue ( "FourthPageBrush", !ReferenceEquals ( _fourthPageBrush, value ), value, ref _fourthPageBrush ); }
		}

		#endregion
		#region Overridden

		/// <summary>
		/// Finish is offered only on the ventilation page, the last of the four.
		/// </summary>
		public override bool CanFinish ()
		{
			return CurrentPage is VentilationPage;
		}

		/// <summary>
		/// The base is cleared first, then the page and project references are dropped. After this,
		/// the ventilation can-execute handlers that guard _ventilationPage with ?. return false.
		/// </summary>
		public override void Clear ()
		{
			base.Clear ();

			_project = null;
			_projectViewModel = null;
			_busbarPage = null;
			_ventilationPage = null;
			_conductorsPage = null;

			// Passed by ref so the helper can reset the field as well as close the popup.
			AddHeatingPopupViewModel.CloseAddHeatingPopupViewModel ( ref _addHeatingPopupViewModel );
		}

		/// <summary>
		/// The popup is closed whenever the wizard moves forward. Brushes are updated after
		/// base.GoNext so they reflect the new page.
		/// </summary>
		public override void GoNext ()
		{
			base.GoNext ();

			AddHeatingPopupViewModel.CloseAddHeatingPopupViewModel ( ref _addHeatingPopupViewModel );

			UpdateBrushes ();

			// Index 3 is the ventilation page, which refreshes its state each time it is entered
			// by GoNext.
			if ( Pages.CurrentIndex == 3 )
				_ventilationPage.UpdateState ();
		}

		/// <summary>
		/// Going back only recolours the steps; it neither closes the popup nor refreshes the
		/// ventilation page.
		/// </summary>
		public override void GoBack ()
		{
			base.GoBack ();
			UpdateBrushes ();
		}

		/// <summary>
		/// The popup field is passed by ref so the helper can open or store the popup; the string
		/// is the context key passed to the helper.
		/// </summary>
		public void CheckMinAmbientTemperature ()
		{
			AddHeatingPopupViewModel.CheckMinAmbientTemperature ( Project, CalculationData.SwitchgearItem, ref _addHeatingPopupViewModel, "TemperatureCalculation" );
		}
		#endregion

		/// <summary>
		/// Each command gets an execute handler, an optional can-execute handler, the name used by
		/// ExecuteCommand and CanExecuteCommand, and resource text. OnPrint relies on the base's
		/// "GoNext" and "Finish" names.
		/// </summary>
		protected override void InitCommands ()
		{
			base.InitCommands ();

			Commands.Add ( OnPrint, OnCanPrint, "Print", ResourceValue<string>.GetValue ( "ReportPrint_PrintCommand" ) );
			Commands.Add<object> ( OnReplaceCabinet, OnCanReplaceCabinet, "ReplaceCabinet", ResourceValue<string>.GetValue ( "ReplaceCabinet" ) );

			Commands.Add<object> ( OnSetUsedLenghtFromCabinetDimesions, OnCanSetUsedLenghtFromCabinetDimesions, "SetUsedLenghtFromCabinetDimesions", ResourceValue<string>.GetValue ( "SetUsedLenghtFromCabinetDimesions" ) );
			Commands.Add<object> ( OnSetUsedLenghtToDefault, OnCanSetUsedLenghtToDefault, "SetDefaults", ResourceValue<string>.GetValue ( "SetDefaults" ) );

			Commands.Add ( OnAddBusbar, null, "AddBusbar", ResourceValue<string>.GetValue ( "AddBusbar" ) );
			Commands.Add<Product> ( OnRemoveBusbars, null, "RemoveBusbar", ResourceValue<string>.GetValue ( "Remove" ) );

			Commands.Add ( OnAddCable, null, "AddCable", ResourceValue<string>.GetValue ( "AddCable" ) );
			Commands.Add<Cable> ( OnRemoveCable, null, "RemoveCable", ResourceValue<string>.GetValue ( "Remove" ) );

			// Suffix 1 and 2 refer to the ventilation page's first and second recommendation
			// slots, which correspond to positions 0 and 1 among the switchgear's ventilation
			// items.
			Commands.Add ( OnSelectVentilation1, OnCanSelectVentilation1, "SelectVentilation1", ResourceValue<string>.GetValue ( "SelectVentilation" ) );
			Commands.Add ( OnSelectVentilation2, OnCanSelectVentilation2, "SelectVentilation2", ResourceValue<string>.GetValue ( "SelectVentilation" ) );

			Commands.Add ( OnSelectDifferentVentilation1, OnCanSelectDifferentVentilation1, "SelectDifferentVentilation1", ResourceValue<string>.GetValue ( "SelectDifferentVentilation" ) );
			Commands.Add ( OnSelectDifferentVentilation2, OnCanSelectDifferentVentilation2, "SelectDifferentVentilation2", ResourceValue<string>.GetValue ( "SelectDifferentVentilation" ) );

			Commands.Add ( OnRemoveRecommendedVentilation1, OnCanRemoveRecommendedVentilation1, "RemoveRecommendedVentilation1", ResourceValue<string>.GetValue ( "Remove" ) );
			Commands.Add ( OnRemoveRecommendedVentilation2, OnCanRemoveRecommendedVentilation2, "RemoveRecommendedVentilation2", ResourceValue<string>.GetValue ( "Remove" ) );

			// Use and Replace for the same slot share one execute handler and differ only in their
			// can-execute test, which depends on how many ventilation components already exist.
			Commands.Add ( OnUseRecomendedVentilation1, OnCanUseRecomendedVentilation1, "UseRecommendedVentilation1", ResourceValue<string>.GetValue ( "UseSelectedVentilation" ) );
			Commands.Add ( OnUseRecomendedVentilation1, OnCanReplaceCurrentVentilation1, "ReplaceCurrentVentilation1", ResourceValue<string>.GetValue ( "ReplaceCurrentVentilation" ) );
			Commands.Add ( OnUseRecomendedVentilation2, OnCanUseRecomendedVentilation2, "UseRecommendedVentilation2", ResourceValue<string>.GetValue ( "UseSelectedVentilation" ) );
			Commands.Add ( OnUseRecomendedVentilation2, OnCanReplaceCurrentVentilation2, "ReplaceCurrentVentilation2", ResourceValue<string>.GetValue ( "ReplaceCurrentVentilation" ) );

			Commands.Add ( OnAddVentilation, OnCanAddVentilation, "AddVentilation", ResourceValue<string>.GetValue ( "AddVentilation" ) );

			Commands.Add<object> ( OnShowDetails, OnCanShowDetails, "ShowDetails", ResourceValue<string>.GetValue ( "ShowDetails" ) );

			Commands.Add ( OnContactConsultant, null, "ContactConsultant", ResourceValue<string>.GetValue ( "ContactConsultant" ) );

			// Has no display text; it runs the minimum ambient temperature check.
			Commands.Add ( OnViewHostLoaded, null, "ViewHostLoaded", null );
		}

		/// <summary>
		/// A new Model means a different cabinet, so the busbar list is rebuilt.
		/// </summary>
		protected override void OnModelChanged ( object newValue, object oldValue )
		{
			base.OnModelChanged ( newValue, oldValue );

			UpdateBusbars ();
		}

		#region Ventilation

		/// <summary>
		/// Remove 1 is enabled only while the first slot holds a product.
		/// </summary>
		private bool OnCanRemoveRecommendedVentilation1 ()
		{
			return _ventilationPage?.RecomendedVentilation != null;
		}

		/// <summary>
		/// The second slot moves up into the first. For example, slots A,B become B,null, and the
		/// switchgear's first ventilation item is removed.
		/// </summary>
		private void OnRemoveRecommendedVentilation1 ()
		{
			_ventilationPage.RecomendedVentilation = _ventilationPage.SecondRecomendedVentilation;
			_ventilationPage.SecondRecomendedVentilation = null;

			RemoveVentilation ( 0 );
		}

		private bool OnCanRemoveRecommendedVentilation2 ()
		{
			return _ventilationPage?.SecondRecomendedVentilation != null;
		}

		/// <summary>
		/// Clears only the second slot and removes the switchgear's second ventilation item, if one
		/// exists.
		/// </summary>
		private void OnRemoveRecommendedVentilation2 ()
		{
			_ventilationPage.SecondRecomendedVentilation = null;

			RemoveVentilation ( 1 );
		}

		/// <summary>
		/// Select 1 needs an empty first slot, and Select 2 needs a filled first slot and an empty
		/// second one, so the slots fill in order.
		/// </summary>
		private bool OnCanSelectVentilation1 ()
		{
			if ( _ventilationPage == null ) return false;
			return _ventilationPage.RecomendedVentilation == null;
		}

		/// <summary>
		/// Same as "select different"; it only sets the slot and leaves the switchgear contents
		/// unchanged.
		/// </summary>
		private void OnSelectVentilation1 ()
		{
			OnSelectDifferentVentilation1 ();
		}

		private bool OnCanSelectVentilation2 ()
		{
			if ( _ventilationPage == null ) return false;
			return _ventilationPage.RecomendedVentilation != null && _ventilationPage.SecondRecomendedVentilation == null;
		}

		private void OnSelectVentilation2 ()
		{
			OnSelectDifferentVentilation2 ();
		}
		#endregion
		#region Busbar and Cable

		/// <summary>
		/// Removal, list rebuild and recalculation run inside one transaction named after the
		/// remove command and the busbar. A null busbar or a non-CalculationData model does
		/// nothing.
		/// </summary>
		private void OnRemoveBusbars ( Product busbar )
		{
			if ( !( Model is CalculationData calculationData ) || busbar == null ) return;

			string actionName = Helper.GetActionName ( CommandHelper.RemoveCommand.Text, busbar );
			using ( _project.ActionStack.BeginTransaction ( actionName ) )
			{
				calculationData.SwitchgearItem.RemoveProduct ( busbar, true );
				UpdateBusbars ();
				calculationData.Calculate ();
			}
		}

		/// <summary>
		/// Busbars are added through the search view, opened inside a transaction so whatever it
		/// adds is grouped with the refresh and recalculation. This uses the project's current
		/// enclosure item, not CalculationData.SwitchgearItem.
		/// </summary>
		private void OnAddBusbar ()
		{
			SwitchgearItem switchgearItem = _project.EnclosureItems.Current;
			if ( _project == null || switchgearItem == null ) return;

			using ( _project.ActionStack.BeginTransaction ( ResourceValue<string>.GetValue ( "AddBusbar" ) ) )
			{
				NavigationService.Current.NavigateTo ( new BusbarSearchViewModel ( _project ) );
				UpdateBusbars ();

				switchgearItem.CalculationsData.Calculate ();
			}
		}

		/// <summary>
		/// Rebuilds the page's busbar array from the items of Cabinet.AllContent(1) that
		/// Helper.IsBusbar accepts. A null model gives null, and a cabinet without busbars gives an
		/// empty array. Used-length listeners are notified before the array is published.
		/// </summary>
		private void UpdateBusbars ()
		{
			if ( _busbarPage == null ) return;

			var calculationData = CalculationData;
			if ( calculationData == null )
			{
				_busbarPage.Busbars = null;
				return;
			}

			var busbars = new List<Product> ();
			var items = calculationData.Cabinet.AllContent ( 1 );
			foreach ( var item in items )
			{
				if ( Helper.IsBusbar ( item.Item ) )
					busbars.Add ( item.Item );
			}

			calculationData.OnBusbarsUsedLengthChanged ();
			_busbarPage.Busbars = busbars.ToArray ();
		}

		/// <summary>
		/// The new cable starts with Length 0.25. It is updated for the maximum ambient
		/// temperature, added and recalculated only when the properties dialog returns true; on
		/// false or null the transaction closes with nothing added.
		/// </summary>
		private void OnAddCable ()
		{
			SwitchgearItem switchgearItem = CalculationData.SwitchgearItem;
			if ( _project == null || switchgearItem == null ) return;

			using ( _project.ActionStack.BeginTransaction ( ResourceValue<string>.GetValue ( "AddCable" ) ) )
			{
				var cable = new Cable ();
				cable.Length = 0.25;
				if ( NavigationService.Current.NavigateTo ( new CablePropertiesViewModel ( cable ) ) == true )
				{
					cable.Update ( CalculationData.MaxAmbientTemperature );
					switchgearItem.Cables.Add ( cable );

					switchgearItem.CalculationsData.Calculate ();
				}
			}
		}

		/// <summary>
		/// The action name is built from two resource texts joined by ": ".
		/// </summary>
		private void OnRemoveCable ( Cable cable )
		{
			var calculationData = Model as CalculationData;
			if ( calculationData == null || cable == null ) return;

			string actionName = ResourceValue<string>.GetValue ( "Remove" ) + ": " + ResourceValue<string>.GetValue ( "Cables" );
			using ( _project.ActionStack.BeginTransaction ( actionName ) )
			{
				calculationData.SwitchgearItem.Cables.Remove ( cable );

				calculationData.Calculate ();
			}
		}
		#endregion
		#region Cabinet

		/// <summary>
		/// Enabled only when a model exists and the parameter is a Product.
		/// </summary>
		private bool OnCanReplaceCabinet ( object parameter )
		{
			return Model != null && parameter is Product;
		}

		/// <summary>
		/// Opens the cabinet search for the current switchgear item and the given product; this
		/// handler wraps it in no transaction.
		/// </summary>
		private void OnReplaceCabinet ( object parameter )
		{
			var switchgearItem = ( Model as CalculationData )?.SwitchgearItem;
			var product = parameter as Product;
			if ( switchgearItem == null || product == null ) return;

			NavigationService.Current.NavigateTo ( new CabinetSearchViewModel ( _project, switchgearItem, product ), false );
		}
		#endregion

		#region Calculation Data

		/// <summary>
		/// Both used-length commands need at least one selected busbar.
		/// </summary>
		private bool OnCanSetUsedLenghtToDefault ( object parameter )
		{
			if ( _busbarPage == null ) return false;

			return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty ( _busbarPage.SelectedBusbars );
		}

		private bool OnCanSetUsedLenghtFromCabinetDimesions ( object parameter )
		{
			if ( _busbarPage == null ) return false;

			return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty ( _busbarPage.SelectedBusbars );
		}

		/// <summary>
		/// Each selected busbar's used length is capped at the switchgear width. For example, width
		/// 800 with length 1000 gives 800, and length 600 stays 600. Listeners are notified once
		/// after the loop.
		/// </summary>
		private void OnSetUsedLenghtFromCabinetDimesions ( object parameter )
		{
			CalculationData calculationData = Model as CalculationData;
			if ( calculationData.IsNull () || _busbarPage == null ) return;

			double width = calculationData.SwitchgearItem.GetSwitchgearSize ().Width;
			foreach ( Product product in _busbarPage.SelectedBusbars )
			{
				double length = product.Length ();
				if ( length > width )
					length = width;

				product.SetValue ( Helper.UsedLengthProperty, length );
			}

			calculationData.OnBusbarsUsedLengthChanged ();
		}

		/// <summary>
		/// Resets each selected busbar's used length to its full Length(), then notifies once.
		/// </summary>
		private void OnSetUsedLenghtToDefault ( object parameter )
		{
			CalculationData calculationData = Model as CalculationData;
			if ( calculationData.IsNull () || _busbarPage == null ) return;

			foreach ( Product product in _busbarPage.SelectedBusbars )
			{
				product.SetValue ( Helper.UsedLengthProperty, product.Length () );
			}

			calculationData.OnBusbarsUsedLengthChanged ();
		}
		#endregion

		#region Commands

		/// <summary>
		/// Always enabled; OnPrint itself stops when the wizard cannot advance.
		/// </summary>
		private bool OnCanPrint ()
		{
			return true;
		}

		/// <summary>
		/// The wizard is driven to its last page and finished before the print command goes to the
		/// projects view model, so the report is built from completed data. Where GoNext refuses (a
		/// field of the page in error), printing stops on that page, whose field shows its error.
		/// </summary>
		private void OnPrint ()
		{
			// Ensure the wizard has completed. Otherwise the required data for the report might not be available.
			while ( !CanExecuteCommand ( "Finish" ) )
			{
				if ( !CanExecuteCommand ( "GoNext" ) )
					return;
				ExecuteCommand ( "GoNext" );
			}
			ExecuteCommand ( "Finish" );

			// Reached only after Finish ran. The projects view model comes from the application
			// initialization instance.
			AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.ExecuteCommand ( "PrintCurrentSwitchgearItem" );
		}
		#endregion

		/// <summary>
		/// Select different 1 needs a filled first slot; select different 2 needs both slots
		/// filled.
		/// </summary>
		private bool OnCanSelectDifferentVentilation1 ()
		{
			if ( _ventilationPage == null ) return false;
			return _ventilationPage.RecomendedVentilation != null;
		}

		private bool OnCanSelectDifferentVentilation2 ()
		{
			if ( _ventilationPage == null ) return false;
			return _ventilationPage.RecomendedVentilation != null && _ventilationPage.SecondRecomendedVentilation != null;
		}

		/// <summary>
		/// Puts the wizard's pick into the first slot without touching the switchgear; cancelling
		/// leaves the slot as it was.
		/// </summary>
		private void OnSelectDifferentVentilation1 ()
		{
			SwitchgearItem switchgearItem = _project.EnclosureItems.Current;
			if ( _project == null || switchgearItem == null ) return;

			Product ventilation = SelectVentilation ();
			if ( ventilation == null )
				return;

			_ventilationPage.RecomendedVentilation = ventilation;
		}

		private void OnSelectDifferentVentilation2 ()
		{
			SwitchgearItem switchgearItem = _project.EnclosureItems.Current;
			if ( _project == null || switchgearItem == null ) return;

			Product ventilation = SelectVentilation ();
			if ( ventilation == null )
				return;

			_ventilationPage.SecondRecomendedVentilation = ventilation;
		}

		/// <summary>
		/// Disabled when the page reports that the cabinet is too thin for ventilation.
		/// </summary>
		private bool OnCanAddVentilation ()
		{
			return _ventilationPage != null && !_ventilationPage.CabinetIsTooThinForVentilation;
		}

		/// <summary>
		/// Selection happens outside the transaction, so only the add is recorded. Afterwards the
		/// page state is refreshed and the added product overwrites the first slot.
		/// </summary>
		private void OnAddVentilation ()
		{
			if ( _project == null ) return;

			Product ventilation = SelectVentilation ();
			if ( ventilation == null )
				return;

			using ( _project.ActionStack.BeginTransaction ( ResourceValue<string>.GetValue ( "AddVentilation" ) ) )
				DoAddVentilation ( ventilation );

			_ventilationPage.UpdateState ();
			_ventilationPage.RecomendedVentilation = ventilation;
		}

		/// <summary>
		/// Opens a component search limited to ventilation products usable with the current
		/// cabinet, which is read once before the filter is built. The selection is taken only when
		/// navigation returns true; the wizard data is cleared either way. Returns null when there
		/// is no current switchgear item or the search is cancelled.
		/// </summary>
		private Product SelectVentilation ()
		{
			SwitchgearItem switchgearItem = _project.EnclosureItems.Current;
			if ( switchgearItem == null ) return null;

			Product cabinet = switchgearItem.Cabinet;

			var wizardData = new ComponentSearchWizard.Data ( ResourceValue<string>.GetValue ( "SelectVentilation" ), _project,
				new PredicateCondition<Product> ( p => p.IsVentilation () && p.IsVentilationUsableWithCabinet ( cabinet ) ), false );
			Product product = null;
			if ( NavigationService.Current.NavigateTo ( wizardData, false ) == true )
			{
				product = wizardData.GetCloneOfSelectedProduct ();
			}
			wizardData.Clear ();

			return product;
		}

		private bool OnCanShowDetails ( object parameter )
		{
			return parameter is Product;
		}

		/// <summary>
		/// Forwards the parameter unchanged to the project view model's ShowDetails command.
		/// </summary>
		private void OnShowDetails ( object parameter )
		{
			_projectViewModel.ExecuteCommand ( "ShowDetails", parameter );
		}

		private void OnContactConsultant ()
		{
			try
			{
				// Builds a mailto URI from the configured support address with a fixed subject.
				// Any exception, such as Uri rejecting the string or no mail client opening, is
				// logged and reported in a message box.
				string emailUri = string.Format ( "mailto:{0}?subject=CalreLor", DeploymentManager.Instance.ServerConfiguration.SupportEmail );

				new HyperlinkEx () { NavigateUri = new Uri ( emailUri ) }.DoClickEx ();
			}
			catch ( Exception ex )
			{
				ApplicationLog.Instance.AddException ( ex );
				NavigationService.Current.ShowErrorMessageBox ( ResourceValue<string>.GetValue ( "FailedtoOpenEmailClient" ) );
			}
		}

		/// <summary>
		/// Replace 1 needs a filled first slot and at least one ventilation component. Replace 2
		/// needs a filled second slot and at least two.
		/// </summary>
		private bool OnCanReplaceCurrentVentilation1 ()
		{
			var ventilationComponents = CalculationData.SwitchgearItem.VentilationComponents;
			if ( ventilationComponents == null || _ventilationPage?.RecomendedVentilation == null )
				return false;

			return ventilationComponents.Count > 0;
		}

		private bool OnCanReplaceCurrentVentilation2 ()
		{
			var ventilationComponents = CalculationData.SwitchgearItem.VentilationComponents;
			if ( ventilationComponents == null || _ventilationPage?.SecondRecomendedVentilation == null )
				return false;

			return ventilationComponents.Count > 1;
		}

		/// <summary>
		/// Use 1 needs a filled first slot that is not yet in use and no ventilation components at
		/// all (null or empty), which makes it the complement of Replace 1.
		/// </summary>
		private bool OnCanUseRecomendedVentilation1 ()
		{
			return _ventilationPage?.RecomendedVentilation != null && !_ventilationPage.RecommendedVentilationIsUsed &&
					LorsaRa.Common.Collections.Helper.IsNullOrEmpty ( CalculationData.SwitchgearItem.VentilationComponents );
		}

		/// <summary>
		/// Index 1 is removed before index 0 so that index 1 still points at the second item. For
		/// example, with items [V1,V2] and an empty second slot, V2 then V1 are removed and the
		/// first slot's product is added; with the second slot filled, only V1 goes.
		/// </summary>
		private void OnUseRecomendedVentilation1 ()
		{
			using ( _project.ActionStack.BeginTransaction ( ResourceValue<string>.GetValue ( "UseSelectedVentilation" ) ) )
			{
				if( _ventilationPage.SecondRecomendedVentilation == null )
					RemoveVentilation ( 1 );
				RemoveVentilation ( 0 );

				if ( _ventilationPage.RecomendedVentilation != null )
					DoAddVentilation ( _ventilationPage.RecomendedVentilation );

				_ventilationPage.UpdateUsedVentilations ();
			}
		}

		/// <summary>
		/// Use 2 needs a filled second slot that is not yet in use and fewer than two ventilation
		/// components.
		/// </summary>
		private bool OnCanUseRecomendedVentilation2 ()
		{
			var ventilationComponents = CalculationData.SwitchgearItem.VentilationComponents;
			return _ventilationPage?.SecondRecomendedVentilation != null && !_ventilationPage.RecommendedVentilationIsUsed2 &&
					( ventilationComponents == null || ventilationComponents.Count < 2 );
		}

		/// <summary>
		/// With only one ventilation component, RemoveVentilation(1) removes nothing and the second
		/// slot's product is simply added.
		/// </summary>
		private void OnUseRecomendedVentilation2 ()
		{
			using ( _project.ActionStack.BeginTransaction ( ResourceValue<string>.GetValue ( "UseSelectedVentilation" ) ) )
			{
				RemoveVentilation ( 1 );
				if ( _ventilationPage.SecondRecomendedVentilation != null ) 
					DoAddVentilation ( _ventilationPage.SecondRecomendedVentilation );

				_ventilationPage.UpdateUsedVentilations ();
			}
		}

		/// <summary>
		/// Index counts only ventilation items, in switchgear Items order, and an index beyond the
		/// count removes nothing. A negative index or one above 2 throws. Every call refreshes the
		/// page and recalculates, even when nothing was removed.
		/// </summary>
		private void RemoveVentilation ( int index )
		{
			if ( index < 0 || index > 2 )
				throw new Exception ( $"Index must be either zero or one. Actual value: {index}" );

			var ventilations = CalculationData.SwitchgearItem.Items
					.Where ( i => i.Item.IsVentilation () )
					.ToArray ();
			if ( ventilations.Length > index )
			{
				_project.RemoveComponents ( new[] { ventilations [ index ] } );
			}

			_ventilationPage.UpdateUsedVentilations ();
			CalculationData.Calculate ();
		}

		/// <summary>
		/// Steps up to and including the current page are blue and later ones gray. Any other page,
		/// including the general page or no page, gets the first-page pattern.
		/// </summary>
		private void UpdateBrushes ()
		{
			object currentPage = CurrentPage;
			if ( currentPage is BusbarsPage )
			{
				FirstPageBrush = Helper.CalreLortBlue;
				SecondPageBrush = Helper.CalreLortBlue;
				ThirdPageBrush = Helper.CalreLortGray;
				FourthPageBrush = Helper.CalreLortGray;
			}
			else if ( currentPage is CablesPage )
			{
				FirstPageBrush = Helper.CalreLortBlue;
				SecondPageBrush = Helper.CalreLortBlue;
				ThirdPageBrush = Helper.CalreLortBlue;
				FourthPageBrush = Helper.CalreLortGray;
			}
			else if ( currentPage is VentilationPage )
			{
				FirstPageBrush = Helper.CalreLortBlue;
				SecondPageBrush = Helper.CalreLortBlue;
				ThirdPageBrush = Helper.CalreLortBlue;
				FourthPageBrush = Helper.CalreLortBlue;
			}
			else
			{
				FirstPageBrush = Helper.CalreLortBlue;
				SecondPageBrush = Helper.CalreLortGray;
				ThirdPageBrush = Helper.CalreLortGray;
				FourthPageBrush = Helper.CalreLortGray;
			}
		}

		/// <summary>
		/// Runs the minimum ambient temperature check.
		/// </summary>
		private void OnViewHostLoaded ()
		{
			CheckMinAmbientTemperature ();
		}

		/// <summary>
		/// Does nothing without a project or current enclosure item; callers supply the surrounding
		/// transaction.
		/// </summary>
		private void DoAddVentilation ( Product ventilation )
		{
			if ( _project == null ) return;

			SwitchgearItem switchgearItem = _project.EnclosureItems.Current;
			if ( switchgearItem == null ) return;

			_project.AddProduct ( ventilation, true );

			switchgearItem.CalculationsData.Calculate ();
		}

		/// <summary>
		/// Backing fields for the four page-step brush properties.
		/// </summary>
		private System.Windows.Media.Brush _firstPageBrush;
		private System.Windows.Media.Brush _secondPageBrush;
		private System.Windows.Media.Brush _thirdPageBrush;
		private System.Windows.Media.Brush _fourthPageBrush;

		/// <summary>
		/// The same page instances held in Pages; Clear sets them to null.
		/// </summary>
		private CablesPage _conductorsPage;
		private BusbarsPage _busbarPage;

		private VentilationPage _ventilationPage;

		/// <summary>
		/// Taken from projectViewModel.Model at construction and released by Clear.
		/// </summary>
		private CalreLor.Core.Project.Project _project;
		private ProjectViewModel _projectViewModel;

		/// <summary>
		/// Opened and closed only through AddHeatingPopupViewModel's static helpers, which receive
		/// this field by ref.
		/// </summary>
		private AddHeatingPopupViewModel _addHeatingPopupViewModel;
	}
}
