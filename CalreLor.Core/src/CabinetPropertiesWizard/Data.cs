/*
 * View model for a window that edits a cabinet's calculation inputs, either when a new cabinet is
 * added or when an existing one is edited. The inputs are temperatures, load, fuse and placement,
 * and named templates of them can be picked, saved and deleted, and are kept in user settings.
 * Picking a template copies its values into the switchgear item's CalculationData. Any edit of
 * CalculationData searches the templates for a match and otherwise selects an "unsaved"
 * placeholder. The _skipTemplateReset flag keeps these two paths from triggering each other, and
 * CheckMinAmbientTemperature opens or closes a heating popup as the inputs and tabs change.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using LorsaRa.Data;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using CalreLor.Core.Project;
using CalreLor.Core.TemperatureCalculations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;
using ProductsHelper = LorsaRa.Products.Helper;
using UserSettingsHelper = LorsaRa.Common.UserSettings.Helper;
using MvvmHelper = LorsaRa.Common.MVVM.Helper;
using WpfHelper = LorsaRa.UI.WPF.Helper;

namespace CalreLor.Core.CabinetPropertiesWizard
{
    public class Data
        : WindowViewModelBase<Product>
        , IHaveUserSettings
    {
        #region Inner Types ...................................................


        #endregion





        #region Static Fields and Constants ...................................
        /// <summary>
        /// Wizard-level size properties, listed by ModelSizeProperties; their values are read from
        /// the switchgear item's computed size, not from the product.
        /// </summary>
        public static readonly IProperty DepthProperty;
        public static readonly IProperty HeightProperty;
        public static readonly IProperty WidthProperty;
        public static readonly IProperty TemplateIProperty;
        #endregion





        #region Constructors and Destructors ..................................
        static Data()
        {
            // Registers the wizard's own property descriptors once per type; the size ones take
            // cloned copies of the product size metadata.
            TemplateIProperty = PropertyHelper.PropertyOf<Data>( nameof( Template ), true, false,
                new ResourceValue<string>( nameof( Template ) ) );
            WidthProperty = PropertyHelper.PropertyOf<Data>( "Width", true, false, ProductsHelper.WidthProperty.Metadata.Clone() );
            HeightProperty = PropertyHelper.PropertyOf<Data>( "Height", true, false, ProductsHelper.HeightProperty.Metadata.Clone() );
            DepthProperty = PropertyHelper.PropertyOf<Data>( "Depth", true, false, ProductsHelper.DepthProperty.Metadata.Clone() );
        }


        /// <summary>
        /// cabinet, switchgearItem and project must be non-null; addingNewCabinet selects add mode
        /// (default template applied, Add button) or edit mode (existing data kept, Save-and-close
        /// button).
        /// </summary>
        public Data( Project.Project project, SwitchgearItem switchgearItem, Product cabinet, bool addingNewCabinet = true )
        {
            ValidationHelper.ValidateNonNullArgument( cabinet, "cabinet" );
            ValidationHelper.ValidateNonNullArgument( switchgearItem, "switchgearItem" );
            ValidationHelper.ValidateNonNullArgument( project, "project" );

            _switchgearItem = switchgearItem;
            // Shared with the switchgear item, so every edit made here lands directly in the
            // item's calculation data.
            _calculationData = switchgearItem.CalculationsData;
            _addingNewCabinet = addingNewCabinet;

            // Each entry below is a path from the wizard into a CalculationData property, so the
            // UI binds through the CalculationData getter.
            var calculationDataProperty = PropertyHelper.PropertyOf<Data>( "CalculationData" );

            _availableProperties = new List<IProperty>( 7 )
            {
                TemplateIProperty,
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.MaxMainFuseCurrentProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.MinAmbientTemperatureProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.MaxAmbientTemperatureProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.AdditionalPowerLossProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.TypeOfLoadProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.AssumedLoadingFactorProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.MainFuseProperty ),
                PropertyHelper.SubProperty( calculationDataProperty, CalculationData.PlacementProperty ),
            };

            // Hinzufügen von Default Kalc - Daten
            TemplateData defaultTemplate = TemplateData.CreateDefault();
            // The built-in default always starts at index 0; stored user templates are appended
            // after it, so FirstOrDefault falls back to the default.
            AvailableTemplates = new TemplateData[] { defaultTemplate };

            // Both branches run before the PropertyChanged subscription on the calculation data,
            // so selecting the template here cannot re-enter OnCalculationDataPropertyChanged.
            if ( addingNewCabinet )
                Template = defaultTemplate;
            else
            {
                // Hier kein NavigateToData, weil das SelectionProcessing dazwischen noch nicht fertig ist,
                // daher wird auf NullItem gegangen und der Wert falsch ermiittelt
                _skipTemplateReset = true;
                Template = defaultTemplate;
                _skipTemplateReset = false;
            }
            // Runs before _project is assigned, so any CheckMinAmbientTemperature reached while
            // settings are applied does nothing.
            UserSettingsHelper.LoadUserSettings( this );

            Model = cabinet;
            _project = project;
            _calculationData.PropertyChanged += OnCalculationDataPropertyChanged;

            // A cabinet without a current name gives an empty suffix, e.g. "Title: ".
            var cabinetName = cabinet.Name.CurrentOrDefault() ?? string.Empty;

            if ( addingNewCabinet )
            {
                WindowTitle = string.Format( "{0}: {1}", ResourceValue<string>.GetValue( "AddCabinet" ), cabinetName );
                WindowIcon = "Add";
            }
            else
            {
                WindowTitle = string.Format( "{0}: {1}", ResourceValue<string>.GetValue( "ProductType_Cabinet" ), cabinetName );
                WindowIcon = "Settings";
            }

            // The 3D preview starts from the current placement; OnCalculationDataPropertyChanged
            // keeps CabinetPlacement in sync afterwards.
            SceneViewer = new SceneViewer
            {
                SwitchgearItem = CalculationData.SwitchgearItem,
                CabinetPlacement = CalculationData.Placement,
            };
            SceneViewer.WorkingPlane.IsVisible = false;
            SceneViewer.AddRenderWindow( SceneViewer.CreateRenderWindow() );
        }
        #endregion





        #region Properties ....................................................
        /// <summary>
        /// Recomputed from the switchgear item on each read, so no size is cached in the wizard.
        /// </summary>
        public double Depth => _switchgearItem.GetSwitchgearSize().Depth;
        public double Height => _switchgearItem.GetSwitchgearSize().Height;
        public double Width => _switchgearItem.GetSwitchgearSize().Width;
        public SwitchgearItem SwitchgearItem => _switchgearItem;
        public CalculationData CalculationData => _calculationData;
        public TemplateData Template
        {
            get => _template;
            // Uses reference inequality, so assigning a different instance with equal values still
            // raises the change and applies that template.
            set => SetValue( nameof( Template ), !ReferenceEquals( _template, value ), value, ref _template );
        }

        public TemplateData[] AvailableTemplates
        {
            get => _availableTemplates;
            set => SetValue( nameof( AvailableTemplates ), _availableTemplates != value, value, ref _availableTemplates );
        }

        /// <summary>
        /// Webadresse des Schaltschrankes in der Produktkatolog
        /// </summary>
        public Uri CabinetUri
        {
            get
            {
                if ( Model == null )
                    return null;
                // Null without a model; otherwise the page link is built from the model's catalog
                // number.
                return Helper.CreateWebpageUri( Model.Value<string>( Helper.CatalogNumberProperty ) );
            }
        }

        public IEnumerable<IProperty> AvailableProperties => _availableProperties;


        /// <summary>
        /// Built anew on each read: product properties minus the three sizes, which
        /// ModelSizeProperties shows instead, and minus the catalog number, with the item name put
        /// first.
        /// </summary>
        public IEnumerable<IProperty> ModelProperties
        {
            get
            {
                if ( Model == null )
                    return null;

                var switchgearItemProperty = PropertyHelper.PropertyOf<Data>( nameof( SwitchgearItem ) );

                var ap = AvailablePropertiesProvider.Instance.PropertiesOf( Model );

                ap = ap.Except( new[]
                {
                        ProductsHelper.DepthProperty.Property,
                        ProductsHelper.WidthProperty.Property,
                        ProductsHelper.HeightProperty.Property
                } );

                // Custom products and default cabinets also hide their power loss; every other
                // model still shows it.
                if ( Helper.IsCabinet( Model ) && ( Helper.IsCustomProduct( Model ) || Helper.IsDefaultCabinet( Model ) ) )
                    ap = ap.Except( new[]
                    {
                            Helper.CatalogNumberProperty.Property,
                            Helper.PowerLossProperty.Property
                    } );
                else
                    ap = ap.Except( Helper.CatalogNumberProperty.Property );

                // Each remaining property is wrapped as a path through the Model property so the
                // editor binds to the product.
                var properties = ap.Select( p => PropertyHelper.SubProperty( ModelProperty, p ) ).ToList();
                properties.Insert( 0, PropertyHelper.SubProperty( switchgearItemProperty, SwitchgearItem.NameProperty ) );
                return properties;
            }
        }

        public IEnumerable<IProperty> ModelSizeProperties
        {
            get
            {
                yield return WidthProperty;
                yield return HeightProperty;
                yield return DepthProperty;
            }
        }


        /// <summary>
        ///     Gets the selected tab index.
        /// </summary>
        /// <value>The selected tab index.</value>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => SetValue( nameof( SelectedTabIndex ), _selectedTabIndex != value, value, ref _selectedTabIndex );
        }

        public SceneViewer SceneViewer { get; private set; }
        #endregion





        #region Methods .......................................................
        /// <summary>
        /// The built-in default and the unsaved placeholder are never deletable; only user-saved
        /// templates are.
        /// </summary>
        private bool OnCanDeleteTemplate()
            => Template != null && !Template.IsDefault && !Template.IsUnsavedTemplate;

        private void OnDeleteTemplate()
        {
            if ( Template == null )
                return;

            var sCaption = ResourceValue<string>.GetValue( "Remove" ) + " : " + Template.Name;
            // Anything other than an explicit Yes cancels the deletion.
            if ( MvvmHelper.ShowMessageBox(
                NavigationService.Current,
                ResourceValue<string>.GetValue( "RemoveItemQuestion" ),
                sCaption,
                BradazaMessageBoxButton.YesNo,
                BradazaMessageBoxImage.Question ) != BradazaMessageBoxResult.Yes )
                return;

            var templates = new List<TemplateData>( AvailableTemplates );
            templates.Remove( Template );
            AvailableTemplates = templates.ToArray();
            // Selects the first remaining template, normally the default, and through
            // DoOnPropertyChanged its values are copied into CalculationData.
            Template = AvailableTemplates.FirstOrDefault();
        }

        private bool OnCanAdd()
        {
            return true;
        }

        private void OnAdd()
        {
            // OK and Add both just close with a positive result; the edits are already in the
            // shared calculation data.
            NavigateBack( true );
        }

        private bool OnCanSaveAsTemplate()
        {
            // Saving as template is only offered on the first tab.
            if ( SelectedTabIndex != 0 )
                return false;

            return true;
        }

        private void OnSaveAsTemplate()
        {
            var navService = NavigationService.Current;

            var vm = new AddTemplateDataViewModel()
            {
                CabinetTemplates = AvailableTemplates
            };
            // A null or false dialog result means the user cancelled, so nothing is added.
            if ( !navService.NavigateTo( vm ).GetValueOrDefault() )
                return;

            // Snapshot of the current calculation inputs under the name the dialog returned in
            // vm.Model.
            var newTemplateData = new TemplateData(
                vm.Model,
                CalculationData.MaxAmbientTemperature,
                CalculationData.MinAmbientTemperature,
                CalculationData.AdditionalPowerLoss,
                CalculationData.TypeOfLoad,
                CalculationData.AssumedLoadingFactor,
                CalculationData.Placement,
                CalculationData.MaxMainFuseCurrent );

            var templates = new List<TemplateData>();
            if ( AvailableTemplates != null )
                templates.AddRange( AvailableTemplates );
            templates.Add( newTemplateData );
            AvailableTemplates = templates.ToArray();

            // Selecting the new template writes the same values back and drops the unsaved
            // placeholder from the list in DoOnPropertyChanged.
            Template = newTemplateData;
            vm.Clear();
        }
        #endregion


        /// <summary>
        /// Reacts to every edit of the shared calculation data: first the side effects for
        /// individual fields, then the template that matches the new values is selected.
        /// </summary>
        private void OnCalculationDataPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            var propertyName = e.SinglePropertyName();
            if ( propertyName == nameof( CalculationData.MinAmbientTemperature ) )
            {
                CheckMinAmbientTemperature();
                // The two temperature limits depend on each other, so after one changes the
                // binding of the other is refreshed so its control reads the value again.
                Helper.UpdatePropertyControlBinding( WpfHelper.FindViewHost( this ), "CalculationData.MaxAmbientTemperature" );
            }
            else if ( propertyName == nameof( CalculationData.MaxAmbientTemperature ) )
                Helper.UpdatePropertyControlBinding( WpfHelper.FindViewHost( this ), "CalculationData.MinAmbientTemperature" );
            else if ( propertyName == nameof( CalculationData.Placement ) )
                SceneViewer.CabinetPlacement = CalculationData.Placement;

            // Set while a template is being applied or the template is being re-selected here, so
            // changes caused by that work do not start another search.
            if ( _skipTemplateReset )
                return;
            _skipTemplateReset = true;

            // Example: the user raises MaxAmbientTemperature so that no template matches; the
            // placeholder is appended once and selected, and because the flag is set,
            // DoOnPropertyChanged does not copy its values over the user's input.
            var template = FindTemplate( AvailableTemplates, CalculationData );
            if ( template == null )
            {
                template = TemplateData.UnsavedTemplate;
                // With a null list the null-conditional yields null, ?? turns it into false, and
                // nothing is appended.
                if ( !AvailableTemplates?.Contains( template ) ?? false )
                    AvailableTemplates = AvailableTemplates.Concat( template ).ToArray();
            }

            Template = template;
            _skipTemplateReset = false;
        }

        #region Fields ........................................................
        private int _selectedTabIndex;
        private TemplateData[] _availableTemplates;
        private TemplateData _template;
        private Project.Project _project;
        /// <summary>
        /// Popup about minimum ambient temperature; it is opened, closed and reset only through the
        /// ref helpers of AddHeatingPopupViewModel.
        /// </summary>
        private AddHeatingPopupViewModel _addHeatingPopupViewModel;
        private SwitchgearItem _switchgearItem;
        private CalculationData _calculationData;
        private List<IProperty> _availableProperties;
        private bool _addingNewCabinet;
        /// <summary>
        /// Guard that decouples template selection from calculation-data edits; every site that
        /// sets it resets it right after its assignment.
        /// </summary>
        private bool _skipTemplateReset;
        #endregion




        #region Eventhandlers .................................................
        protected override void DoOnPropertyChanged( string propertyName, object newValue = null,
            object oldValue = null )
        {
            base.DoOnPropertyChanged( propertyName, newValue, oldValue );

            // The base notification runs first; a template chosen by the user is then applied to
            // CalculationData unless the change came from a guarded path.
            if ( propertyName == nameof( Template ) )
            {
                if ( _skipTemplateReset )
                    return;

                // Neues Verfahren
                if ( newValue is TemplateData template )
                {
                    // Set before SetCalculationData so that any change notifications it raises on
                    // CalculationData skip the template search in
                    // OnCalculationDataPropertyChanged.
                    _skipTemplateReset = true;

                    template.SetCalculationData( CalculationData );
                    // Once a real template is chosen, the unsaved placeholder is removed from the
                    // list, and the chosen template is assigned again after the array is replaced.
                    if ( AvailableTemplates != null && AvailableTemplates.Any( t => t.IsUnsavedTemplate ) )
                    {
                        AvailableTemplates = AvailableTemplates.Where( t => !t.IsUnsavedTemplate ).ToArray();
                        Template = template;
                    }

                    _skipTemplateReset = false;
                }
            }
            else if ( propertyName == nameof( SelectedTabIndex ) )
            {
                // Tab 1 closes the heating popup; for other tabs the check is queued on the
                // dispatcher so it runs after the current tab switch is handled.
                if ( SelectedTabIndex == 1 )
                    AddHeatingPopupViewModel.CloseAddHeatingPopupViewModel( ref _addHeatingPopupViewModel );
                else
                    Dispatcher.CurrentDispatcher.BeginInvoke( (Action)(() =>
                    {
                        CheckMinAmbientTemperature();
                    }) );
            }
        }

        protected override void InitCommands()
        {
            Commands.Add( OnCancel, null, "Cancel", ResourceValue<string>.GetValue( "Cancel" ) );
            Commands.Add( OnSaveAsTemplate, OnCanSaveAsTemplate, "SaveAsTemplate",
                ResourceValue<string>.GetValue( "SaveAsTemplate" ) );
            Commands.Add( OnDeleteTemplate, OnCanDeleteTemplate, "DeleteTemplate",
                ResourceValue<string>.GetValue( "Remove" ) );
            Commands.Add( OnViewHostLoaded, null, "ViewHostLoaded", "ViewHostLoaded" );
            // Both modes use the same OK handler; only the button label differs.
            if ( _addingNewCabinet )
                Commands.Add( OnAdd, OnCanAdd, "OK", ResourceValue<string>.GetValue( "Add" ) );
            else
                Commands.Add( OnAdd, OnCanAdd, "OK", ResourceValue<string>.GetValue( "SaveAndClose" ) );
        }


        /// <summary>
        /// Only user-saved templates are stored, never the built-in default or the unsaved
        /// placeholder, together with the name of the current selection.
        /// </summary>
        public void GetUserSettings( List<IUserSettings> userSettings )
        {
            if ( AvailableTemplates != null )
            {
                var eigeneTemplate = AvailableTemplates.Where( t => !t.IsDefault && !t.IsUnsavedTemplate ).ToArray();
                if ( eigeneTemplate.Length > 0 )
                    userSettings.Add( "Templates", eigeneTemplate );
            }

            if ( Template != null )
                userSettings.Add( "TemplateName", Template.Name );
        }

        /// <summary>
        /// Stored templates are appended after the ones already present, which keeps the default at
        /// index 0.
        /// </summary>
        public void ProcessUserSettings( IEnumerable<IUserSettings> userSettings )
        {
            var eigeneAnlageData = userSettings.GetSettingsValue<TemplateData[]>( "Templates" );
            if ( eigeneAnlageData != null )
            {
                // Eigene Elemente hinzufügen
                var lst = new List<TemplateData>();
                if ( AvailableTemplates != null )
                    lst.AddRange( AvailableTemplates );
                lst.AddRange( eigeneAnlageData );
                AvailableTemplates = lst.ToArray();
            }

            // Wenn ein neuer Schrank hinzugefügt wird, dann die letzte Auswahl wieder laden
            if ( _addingNewCabinet )
            {
                var templateName = userSettings.GetSettingsValue<string>( "TemplateName" );
                if ( AvailableTemplates != null )
                {
                    var template = AvailableTemplates.FirstOrDefault( t => t.Name == templateName );
                    if ( template != null )
                        Template = template;
                }
            }
            else
            {
                // In edit mode the template matching the existing data is only selected for
                // display, guarded so its values are not written back; with no match Template
                // becomes null.
                _skipTemplateReset = true;
                Template = AvailableTemplates.FirstOrDefault( t => t.AreEqual( CalculationData ) );
                _skipTemplateReset = false;
            }
        }


        /// <summary>
        /// Clears the resources used by the view model and releases all references
        /// to other objects.
        /// </summary>
        public override void Clear()
        {
            // Settings are stored first, while AvailableTemplates and Template are still set.
            UserSettingsHelper.StoreSettings( this );

            base.Clear();

            AddHeatingPopupViewModel.CloseAddHeatingPopupViewModel( ref _addHeatingPopupViewModel );

            // Unsubscribes before the field is nulled so the shared calculation data no longer
            // calls into this released instance.
            _calculationData.PropertyChanged -= OnCalculationDataPropertyChanged;
            _switchgearItem = null;
            _calculationData = null;
            _availableProperties = null;
            _project = null;

            // The preview owns a render window, so it is disposed before the reference is dropped.
            SceneViewer.Dispose();
            SceneViewer = null;
        }

        /// <summary>
        /// Does nothing before the constructor assigns _project or after Clear; otherwise the
        /// helper decides whether the heating popup is shown and updates _addHeatingPopupViewModel
        /// by ref.
        /// </summary>
        public void CheckMinAmbientTemperature()
        {
            if ( _project == null )
                return;

            AddHeatingPopupViewModel.CheckMinAmbientTemperature( _project, _switchgearItem,
                ref _addHeatingPopupViewModel, "CabinetProperties" );
        }

        /// <summary>
        /// Returns the first template in array order whose values equal the calculation data, so
        /// the default at index 0 wins over an identical user template; null for a null input or no
        /// match.
        /// </summary>
        private static TemplateData FindTemplate( TemplateData[] availableTemplates,
            CalculationData calculationData )
        {
            if ( availableTemplates == null || calculationData == null )
                return null;

            for ( var i = 0; i < availableTemplates.Length; i++ )
            {
                var templateData = availableTemplates[i];
                if ( templateData.AreEqual( calculationData ) )
                    return templateData;
            }

            return null;
        }

        private void OnCancel()
            => NavigateBack();

        /// <summary>
        /// Runs the heating check once the view exists, because the constructor runs before
        /// _project is set.
        /// </summary>
        private void OnViewHostLoaded()
        {
            CheckMinAmbientTemperature();
        }

        #region IHaveUserSettings Members

        /// <summary>
        ///     Gets the settings prefix.
        /// </summary>
        /// <value>The settings prefix.</value>
        public string Id => "CabinetPropertiesWizardData";

        #endregion
        #endregion
    }
}
