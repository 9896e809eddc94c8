/*
 * Sets up and tears down the application's shared state around a session. Init builds the
 * translations service, the dependency-injection container, a large set of writes into static
 * property-metadata tables (enabled and read-only flags, sort ranks, number formats, units), the
 * settings groups and the projects view model. InitUI then either checks online data right away
 * or, when no install id is stored, runs a first-start path through the welcome wizard and a new
 * project's settings. Stored settings travel as XML strings inside the UserSettings dictionary
 * under the keys "ServerConfiguration" and "ApplicationSettings": the Read methods parse them
 * during Init and the Store methods write them back during Clear, using the serializers and
 * activators registered by the two UserSettings initializers. Clear saves everything into the WPF
 * settings and then releases the rendering, navigation, container and translation resources.
 */
using LorsaRa.Common;
using LorsaRa.Common.Bugs;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Reports;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Data.Project;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.WPF;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Reports;
using Microsoft.Extensions.DependencyInjection;
using CalreLor.Core;
using CalreLor.Core.CabinetPropertiesWizard;
using CalreLor.Core.Documents;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Project;
using CalreLor.Core.ServerServices;
using CalreLor.Core.TemperatureCalculations;
using CalreLor.Core.TemperatureCalculations.Graphs;
using CalreLor.Core.Translations;
using CalreLor.Core.Properties;
using SharpDX.Direct3D9;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Color = System.Windows.Media.Color;
using Metadata = LorsaRa.Common.Metadata;
using Data = LorsaRa.Data;
using Qualities = LorsaRa.Common.Qualities;
using D2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using D3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace CalreLor.Core
{
  /// <summary>
  /// Application-wide initialization object: Init and InitUI fill the properties exposed at the end
  /// of the class (ProjectsViewModel, CatalogsContainer, ServiceProvider, InfoDictionary), and
  /// Clear releases them.
  /// </summary>
  public class CalreLorInitialization : AppInitialization<CalreLorInitialization>, INotifyPropertyChanged
  {
    /// <summary>
    /// The issue reporter goes to the base class unchanged; asynchronous file download is switched
    /// on for every instance from the start.
    /// </summary>
    public CalreLorInitialization(IssueReporter issueReporter) : base(issueReporter)
    {
      CanDownloadFilesAsync = true;
    }

    /// <summary>
    /// Declared async void, so callers cannot await it: the awaited online-data check and delay
    /// below finish after the caller has moved on, and an exception thrown after the first await is
    /// not returned to the caller.
    /// </summary>
    public override async void InitUI()
    {
      base.InitUI();

      // ProjectsViewModel is only assigned in Init, so Init has to run before this method or a
      // null view model is handed to the close handlers.
      LorsaRa.UI.WPF.Helper.RegisterCloseHandlers(true, Application.Current, ProjectsViewModel);

      // A stored install id selects the short path; with no id (empty or null) the first-start
      // path below runs the welcome wizard, makes sure a project exists and only then checks
      // online data.
      if (!string.IsNullOrEmpty(Properties.Settings.Default.InstallId))
      {
        await DeploymentManager.Instance.CheckOnlineDataAsync();
      }
      else
      {
        // The user's own region comes from the current culture's LCID and is passed to the wizard
        // next to the full region list.
        RegionInfo myCurrentRegion = new RegionInfo(CultureInfo.CurrentCulture.LCID);
        // One region per usable culture, in the order CultureInfoHelper gives them.
        List<RegionInfo> regionInfos = CultureInfoHelper.UsableCultures.Select(c => new RegionInfo(c.LCID)).ToList();
        // Inserting at index 1 puts Austria directly after the first region: [A, B, C] becomes [A,
        // AT, B, C]; a list with no entries would make Insert throw ArgumentOutOfRangeException.
        regionInfos.Insert(1, new RegionInfo("de-AT"));

        // All four services are registered in InitServices; GetService returns null for any type
        // the container does not know, and the wizard would then receive null.
        var welcomeWizard = new WellcomeWizard.Data(ServiceProvider.GetService<ILoginService>(), ServiceProvider.GetService<IServerConfigurationService>(), ServiceProvider.GetService<IRegisterUserService>(), ServiceProvider.GetService<IResetPasswordService>(), myCurrentRegion, regionInfos.ToArray());
        NavigationService.Current.NavigateTo(welcomeWizard, true);

        // Command-line arguments are processed before the project count is checked, so a project
        // opened from the command line means no empty project is created.
        ProjectsViewModel.ProcessCommandLine();

        if (ProjectsViewModel.Model.Count == 0)
        {
          // Only when the count is exactly one after Create does the new project get its settings
          // page; any other count skips it.
          ProjectsViewModel.Model.Create();
          if (ProjectsViewModel.Model.Count == 1)
          {
            var project = ProjectsViewModel.Model.Current;
            // Awaiting the delay hands the UI thread back for 250 ms before the Settings command
            // runs on the project captured just above.
            await Task.Delay(250);
            ProjectsViewModel.ExecuteCommand("Settings", project);
          }
        }
        // Both branches end with this check; on first start it comes after the wizard and project
        // setup.
        await DeploymentManager.Instance.CheckOnlineDataAsync();
      }
    }

    /// <summary>
    /// The order of steps matters: the translations service must exist before InitServices
    /// registers it, the container must exist before the projects view model asks it for the
    /// webshop service, and resource strings must be loaded before InitProperties and
    /// InitPropertiesComparer read them.
    /// </summary>
    public override void Init()
    {
      base.Init();
      // The usable cultures (the thread's culture) that InitUI's region list and multi-culture
      // values read.
      CultureSelector.Initialize();

      // Translation files live in a "Translations" folder under the deployment data directory; the
      // configured update URL is passed in and the third argument is null.
      _translationsService = new TranslationsService(Path.Combine(DeploymentManager.Instance.DataDirectory, "Translations"), Properties.Settings.Default.UpdateUrl, null);
      _translationsService.InitResources();

      InitIgnoredResources();
      // Registers the translations instance just created, so it has to follow the assignment
      // above.
      InitServices();

      // One TextMeasurement for the Calibri font is shared by 2D and 3D text nodes.
      var measurement = new TextMeasurement("Calibri");
      TextNode<Vector2>.TextMeasurement = measurement;
      TextNode<Vector3>.TextMeasurement = measurement;
      // Whether the 2D Direct3D9 geometry viewer caches a mesh is decided per view by
      // MeshCachePredicate at the end of this class.
      LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryViewer<Vector2>.MeshCachePredicate = MeshCachePredicate;
      LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryViewer<Vector2>.MeshCachePredicate = MeshCachePredicate;

      // Fills the UserSettings dictionary from the stored WPF setting; ReadSettingsString and
      // ReadApplicationSettingsString later in Init read their entries from it.
      ParseUserSettings(LorsaRa.UI.WPF.Properties.Settings.Default.SerializedUserSettings);

      LorsaRa.UI.WPF.Helper.InitAppInfo();
      CurveDashStyles.Init(10, 3);

      Helper.InitProperties();
      // Throws InvalidOperationException if any static property object it touches is still null.
      CallStaticConstructors();
      InitNumberFormatFromApplicationSettings();

      NavigationService.InitCurent(new NavigationService());

      // The catalogs container is made first because the projects view model takes it in its
      // constructor.
      CatalogsContainer = new CatalogsContainer(false, null);
      // The webshop service comes from the container built in InitServices.
      var viewModel = new Project.ProjectsViewModel(CatalogsContainer, ServiceProvider.GetService<IWebshopService>());
      ProjectsViewModel = viewModel;
      Helper.InitCommands();

      ApplicationInfo.Instance.Version = DeploymentManager.Instance.Version.ToString();

      // Restores the server configuration from UserSettings into the deployment manager.
      ReadSettingsString();

      // The handler is only attached when a WPF Application exists; Clear detaches it either way,
      // and removing a handler that was never attached has no effect.
      if (Application.Current != null)
      {
        DeploymentManager.Instance.PropertyChanged += OnDeploymentManagerPropertyChanged;
      }

      // Both steps read localized resource strings, so they rely on InitResources having run.
      InitProperties();
      InitPropertiesComparer();

      TemperatureCalculations.Graphs.Graphs.LoadFromDatabase();

      // Groups and properties are registered here, before ReadApplicationSettingsString reads the
      // stored settings further down.
      InitApplicationSettings();
      InitInfoKeys();

      // Three document factories are registered in this order; the selection method below picks
      // among them.
      viewModel.Model.Factories.Add(new Documents.DocumentFactory());
      viewModel.Model.Factories.Add(new Documents.TalratixCalculatorFacotry());
      viewModel.Model.Factories.Add(new Documents.TxtExportFactory());
      // Whatever the purpose, the first factory that is an LorsaRa.Common.XML.DocumentFactory is
      // chosen; null if there is none.
      viewModel.Model.SelectFactoryMethod = (factories, purpose) => factories.FirstOrDefault(f => f is LorsaRa.Common.XML.DocumentFactory);

      InitQualities();

      ReadApplicationSettingsString();
      // The projects view model, made before the stored settings were read, takes its save
      // reminder from them when told they changed.
      ApplicationSettings.Instance.NotifyPropertyChanged();

      // The recent-file limit is set before the recent list is loaded.
      viewModel.Model.RecentMaxCount = 5;

      LoadRecentFiles();

      // Reports offer the ISO A sizes from A6 up to A1, smallest first.
      ReportSettingsData.SupportedPageSizes = new[]
  {
        new PageSizeWithName(PageMediaSizeName.ISOA6),
        new PageSizeWithName(PageMediaSizeName.ISOA5),
        new PageSizeWithName(PageMediaSizeName.ISOA4),
        new PageSizeWithName(PageMediaSizeName.ISOA3),
        new PageSizeWithName(PageMediaSizeName.ISOA2),
        new PageSizeWithName(PageMediaSizeName.ISOA1)
  };

      // A failure while checking or setting the browser emulation is logged and does not stop the
      // rest of Init.
      try
      {
        if (!InternetExplorerBrowserEmulation.IsBrowserEmulationSet())
        {
          InternetExplorerBrowserEmulation.SetBrowserEmulationVersion();
        }
      }
      catch (Exception ex)
      {
        ApplicationLog.Instance.AddException(ex);
      }
    }

    /// <summary>
    /// Registers XML serializers on the user-settings writer: the library helpers first, then list
    /// and enum writers for the types the reader below can parse back (IUserSettings and string
    /// lists, the proxy mode enum, the Direct3D9 multisample type).
    /// </summary>
    protected override void InitializeUserSettingsWriter()
    {
      base.InitializeUserSettingsWriter();

      LorsaRa.UI.WPF.Helper.AddXMLSerializators(UserSettingsWriter);
      LorsaRa.Common.Helper.AddXMLSerializators(UserSettingsWriter);
      Core.Helper.AddXmlSerializators(UserSettingsWriter);
      LorsaRa.Common.XML.Helper.AddListSerializator<IUserSettings>(UserSettingsWriter);
      LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ProxySettings.ProxyMode>(UserSettingsWriter);
      LorsaRa.Common.XML.Helper.AddListSerializator<string>(UserSettingsWriter);
      LorsaRa.Common.XML.Helper.AddEnumXmlWriter<MultisampleType>(UserSettingsWriter);
    }

    /// <summary>
    /// Rather than filling activators once, it adds an initializer that receives an IReader and
    /// registers activators and parsers on it, so they are set up for the reader each time that
    /// initializer runs.
    /// </summary>
    protected override void InitializeUserSettingsReader()
    {
      base.InitializeUserSettingsReader();

      UserSettingsReader.Initializators.Add((IReader reader) =>
      {
        Core.Helper.AddXmlActivators(UserSettingsReader);
        // The shared library helpers get the reader's version along with its activator and parser
        // tables.
        LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
        LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
        LorsaRa.UI.WPF.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);

        LorsaRa.Common.XML.Helper.AddListActivator<IUserSettings>(reader.Activators);
        LorsaRa.Common.XML.Helper.AddListActivator<string>(reader.Activators);

        // These keys come from Type.ToString(), which for a generic type is a short form with its
        // type arguments, not the assembly-qualified FullName; the key string has to be the one
        // the reader looks up.
        reader.Activators[typeof(ValueUserSettings<List<string>>).ToString()] = new ValueUserSettings<List<string>>.Activator();
        reader.Activators[typeof(ValueUserSettings<string[]>).ToString()] = new ValueUserSettings<string[]>.Activator();
        reader.Activators[typeof(ValueUserSettings<DateTime>).ToString()] = new ValueUserSettings<DateTime>.Activator();
        // For these non-generic types the key is FullName, the namespace-qualified name.
        reader.Activators[typeof(ProxySettings).FullName] = new ProxySettings.Activator();
        reader.Activators[typeof(ServerConfiguration).FullName] = new ServerConfiguration.Activator();
        LorsaRa.Common.XML.Helper.AddEnumParser<ProxySettings.ProxyMode>(reader.XmlParsers);

        // Activators for the application settings and their items, which
        // ReadApplicationSettingsString needs to rebuild the stored settings.
        reader.Activators[typeof(ApplicationSettings).ToString()] = new ApplicationSettings.Activator();
        reader.Activators[typeof(ApplicationSettings.Item).ToString()] = new ApplicationSettings.Item.Activator();
        LorsaRa.Common.XML.Helper.AddListActivator<ApplicationSettings.Item>(reader.Activators);

        LorsaRa.Common.XML.Helper.AddEnumParser<MultisampleType>(reader.XmlParsers);
        reader.Activators[typeof(MultisampleMode).ToString()] = new MultisampleMode.Activator();
        // Template data is readable on its own, as an array and wrapped in a value setting.
        reader.Activators[typeof(TemplateData).ToString()] = new TemplateData.Activator();
        LorsaRa.Common.XML.Helper.AddArrayActivator<TemplateData>(reader.Activators);
        reader.Activators[typeof(ValueUserSettings<TemplateData[]>).ToString()] = new ValueUserSettings<TemplateData[]>.Activator();
      });
    }

    /// <summary>
    /// Static and free of instance state: it only adds keys to the shared IgnoredResourceKeys
    /// collection of ResourceValue&lt;string&gt;, and Init calls it right after the translation
    /// resources are loaded.
    /// </summary>
    public static void InitIgnoredResources()
    {
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_CIE_a");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_CIE_b");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_CIE_r");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_CIE_g");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_A");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_R");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_G");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_B");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_CIE_Chromaticity");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_L");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_B");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_H");
      ResourceValue<string>.IgnoredResourceKeys.Add("ColorComponent_SC");
      ResourceValue<string>.IgnoredResourceKeys.Add("Colors");
      ResourceValue<string>.IgnoredResourceKeys.Add("Containment");
      ResourceValue<string>.IgnoredResourceKeys.Add("HideColumns");
      ResourceValue<string>.IgnoredResourceKeys.Add("ClearFilters");

      ResourceValue<string>.IgnoredResourceKeys.Add("ReportExportCommand");

      ResourceValue<string>.IgnoredResourceKeys.Add("InsertBefore");
      ResourceValue<string>.IgnoredResourceKeys.Add("InsertAfter");
      ResourceValue<string>.IgnoredResourceKeys.Add("AddToLowerLevel");

      ResourceValue<string>.IgnoredResourceKeys.Add("View");
      ResourceValue<string>.IgnoredResourceKeys.Add("Select");
      ResourceValue<string>.IgnoredResourceKeys.Add("SelectAll");
      ResourceValue<string>.IgnoredResourceKeys.Add("SelectNone");
      ResourceValue<string>.IgnoredResourceKeys.Add("InvertSelection");
      ResourceValue<string>.IgnoredResourceKeys.Add("ToHome");
      ResourceValue<string>.IgnoredResourceKeys.Add("ToEnd");
      ResourceValue<string>.IgnoredResourceKeys.Add("CollapseAll");
      ResourceValue<string>.IgnoredResourceKeys.Add("ExpandAll");
      ResourceValue<string>.IgnoredResourceKeys.Add("ExpandAll");
      ResourceValue<string>.IgnoredResourceKeys.Add("ExpandAll");
      ResourceValue<string>.IgnoredResourceKeys.Add("ExpandAll");
    }

    #region Init Methods

    /// <summary>
    /// Writes display rules into static metadata tables keyed by each property's metadata object,
    /// so the rules apply wherever those properties are shown in this process.
    /// </summary>
    private void InitProperties()
    {
      // Project supplier and customer take their display names from the "Maker" and "Investor"
      // resources.
      Metadata.Name.SetValue(Data.Project.Project.SupplierProperty.Metadata, new ResourceValue<string>("Maker"), null, null);
      Metadata.Name.SetValue(Data.Project.Project.CustomerProperty.Metadata, new ResourceValue<string>("Investor"), null, null);

      // IsEnabled false locks the identity and catalog fields of items and products.
      Metadata.IsEnabled[(Data.Item.IdProperty.Metadata)] = false;
      Metadata.IsEnabled[(Product.ContainerProperty.Metadata)] = false;
      Metadata.IsEnabled[(Product.ContentProperty.Metadata)] = false;

      Metadata.IsEnabled[(LorsaRa.Products.Helper.ProducerProperty.Metadata)] = false;
      Metadata.IsEnabled[(LorsaRa.Products.Helper.GroupsProperty.Metadata)] = false;
      Metadata.IsEnabled[(Product.SpecificationProperty.Metadata)] = false;
      Metadata.IsEnabled[(Product.TypeProperty.Metadata)] = false;
      Metadata.IsEnabled[(Product.AppearancesProperty.Metadata)] = false;
      Metadata.IsEnabled[(Data.Item.IdProperty.Metadata)] = false;

      Metadata.IsEnabled[Data.Company.VATRegistrationNumberProperty.Metadata] = false;
      Metadata.IsEnabled[Data.Company.CompanyRegistrationNumberProperty.Metadata] = false;

      Metadata.IsEnabled[ReportSettingsData.PrintRangeProperty.Metadata] = false;

      // IsReadOnly is a separate table from IsEnabled; these properties are marked read-only
      // rather than disabled.
      Metadata.IsReadOnly[(ItemWithNameDescription.NameProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.DataSheetsUrisProperty.Metadata)] = true;

      // These two product columns are marked to use a text column in grids.
      LorsaRa.UI.WPF.PropertyDefinitions.Metadata.UseTextColumn[Helper.EanCodeProperty.Metadata] = true;
      LorsaRa.UI.WPF.PropertyDefinitions.Metadata.UseTextColumn[Helper.ProductGroupProperty.Metadata] = true;

      // Product dimensions and ratings are read-only in general; the writes below with
      // "CustomProductWizard" set several of them back to editable for that one key.
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.LengthProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.WidthProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.DepthProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.HeightProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.OutputPowerProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.WeightProperty.Metadata)] = true;
      Metadata.IsReadOnly[(LorsaRa.Products.Helper.RatedCurrentProperty.Metadata)] = true;

      // Data-sheet lists are copied through the collection helper; a value that is not an
      // IEnumerable<IMultiCulture<INamedUri>> reaches Clone as null because of the "as" cast.
      LorsaRa.Products.Helper.DataSheetsUrisProperty.CloneValueMethod = list => LorsaRa.Common.Collections.Helper.Clone(list as IEnumerable<IMultiCulture<INamedUri>>);
      // The position property is grouped under the localized "Group_General" text, the same text
      // InitPropertiesComparer ranks first among groups.
      Metadata.Group[Helper.PositionProperty.Metadata] = ResourceValue<string>.GetValue("Group_General");

      // Scene-node and 2D geometry editing fields are disabled: enabled state, name, description,
      // layer and transformations.
      Metadata.IsEnabled[(SceneNode<Vector2>.IsEnabledProperty.Metadata)] = false;
      Metadata.IsEnabled[(SceneItem.NameProperty.Metadata)] = false;
      Metadata.IsEnabled[(SceneItem.DescriptionProperty.Metadata)] = false;
      Metadata.IsEnabled[(SceneNode<Vector2>.LayerProperty.Metadata)] = false;
      Metadata.IsEnabled[(SceneNode<Vector2>.TransformationProperty.Metadata)] = false;
      Metadata.IsEnabled[(ItemWithNameDescription.DescriptionProperty.Metadata)] = false;
      Metadata.IsEnabled[(GeometryWithTransformation<Vector2>.TransformationProperty.Metadata)] = false;

      // Lines, polylines and rectangles keep their geometry editable and lose only the material;
      // points lose both.
      DisableGeometryAndMaterialProperties<D2.Line>(false, true);
      DisableGeometryAndMaterialProperties<D2.Polyline>(false, true);
      DisableGeometryAndMaterialProperties<D2.Rectangle>(false, true);
      DisableGeometryAndMaterialProperties<D2.Point>(true, true);

      Metadata.IsEnabled[(D2.Line.TypeProperty.Metadata)] = false;

      Metadata.IsEnabled[(Rectangle<Vector2>.OriginLocationProperty.Metadata)] = false;
      Metadata.IsEnabled[(TextMaterial<Vector2>.BoxProperty.Metadata)] = false;
      Metadata.IsEnabled[(TextMaterial<Vector2>.DecorationProperty.Metadata)] = false;
      Metadata.IsEnabled[(TextMaterial<Vector2>.StretchProperty.Metadata)] = false;
      Metadata.IsEnabled[(TextMaterial<Vector2>.StyleProperty.Metadata)] = false;
      Metadata.IsEnabled[(TextMaterial<Vector2>.WeightProperty.Metadata)] = false;

      LorsaRa.UI.WPF.PropertyDefinitions.Metadata.UseTextColumn[Helper.EanCodeProperty.Metadata] = true;
      LorsaRa.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[Helper.CatalogNumberProperty.Metadata] = true;
      LorsaRa.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[LorsaRa.Products.Helper.DataSheetsUrisProperty.Metadata] = true;

      // Short-circuit current is displayed in kiloamperes.
      Metadata.DisplayQuality[(LorsaRa.Products.Helper.ShortCircuitCurrentProperty.Metadata)] = Qualities.Helper.Multiply(Qualities.SI.Base.Ampere, Qualities.SI.Prefixes.Kilo);

      // The rectangle size is converted by a factor of two each way: a stored width of 10 is shown
      // as 20, and entering 20 stores 10 again.
      LorsaRa.Common.WPF.Metadata.ValueConverter[(Rectangle<Vector2>.SizeProperty.Metadata)] = new DelegateConverter(o => (Size2)o * 2, o => (Size2)o / 2);

      #region data
      // The application-settings properties in Helper take the company properties' metadata, so
      // they are labeled and formatted like the company fields; InitApplicationSettings registers
      // them later, after this copy.
      Data.Company.NameProperty.Metadata.CopyTo(Helper.NameProperty.Metadata);
      Data.Company.ContactPersonProperty.Metadata.CopyTo(Helper.ContactPersonProperty.Metadata);
      Data.Company.AddressProperty.Metadata.CopyTo(Helper.AddressProperty.Metadata);
      Data.Company.EmailProperty.Metadata.CopyTo(Helper.EmailProperty.Metadata);
      Data.Company.PhoneNumberProperty.Metadata.CopyTo(Helper.PhoneNumberProperty.Metadata);
      Data.Company.WebSiteProperty.Metadata.CopyTo(Helper.WebSiteProperty.Metadata);
      Data.Company.VATRegistrationNumberProperty.Metadata.CopyTo(Helper.VATRegistrationNumberProperty.Metadata);
      Data.Company.CompanyRegistrationNumberProperty.Metadata.CopyTo(Helper.CompanyRegistrationNumberProperty.Metadata);
      #endregion

      // Calls with the extra key "CustomProductWizard" set IsReadOnly false for that key only, so
      // name, dimensions, weight, power loss, cooling and temperature fields can be edited in that
      // wizard while the general value above stays read-only.
      Metadata.IsReadOnly.SetValue(Data.ItemWithNameDescription.NameProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(LorsaRa.Products.Helper.WidthProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(LorsaRa.Products.Helper.HeightProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(LorsaRa.Products.Helper.DepthProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(LorsaRa.Products.Helper.WeightProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.PowerLossProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.CatalogNumberProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.MaxAmbientTemperatureProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.MinAmbientTemperatureProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.CoolingPowerForIP54Property.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.CoolingPowerForIP55Property.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.AirVolumeFlowIP54Property.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.AirVolumeFlowIP55Property.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(LorsaRa.Products.Helper.IPCodeProperty.Metadata, false, null, "CustomProductWizard");
      Metadata.IsReadOnly.SetValue(Helper.PoleCountProperty.Metadata, false, null, "CustomProductWizard");
      // Product memo is relabeled with the "Notices" resource.
      Metadata.Name.SetValue(LorsaRa.Products.Helper.MemoProperty.Property.Metadata, new ResourceValue<string>("Notices"), null, null);

      Metadata.IsEnabled[ReportSettingsData.ReportCultureProperty.Metadata] = false;

      // A single rule instance with a lower bound of 0 and no upper bound is shared by the four
      // dimension properties.
      var rangeValidationRule = new LorsaRa.Common.WPF.RangeValidationRule<double>(0, double.PositiveInfinity);
      LorsaRa.Common.WPF.Metadata.ValidationRule[LorsaRa.Products.Helper.WidthProperty.Metadata] = rangeValidationRule;
      LorsaRa.Common.WPF.Metadata.ValidationRule[LorsaRa.Products.Helper.HeightProperty.Metadata] = rangeValidationRule;
      LorsaRa.Common.WPF.Metadata.ValidationRule[LorsaRa.Products.Helper.DepthProperty.Metadata] = rangeValidationRule;
      LorsaRa.Common.WPF.Metadata.ValidationRule[LorsaRa.Products.Helper.LengthProperty.Metadata] = rangeValidationRule;

      // Item names are checked by the non-empty string validator.
      Metadata.ValueValidator[Data.ItemWithNameDescription.NameProperty.Metadata] = StringValidator.NonEmptyStringValidation;
    }

    /// <summary>
    /// Fills two rank tables on the shared comparer: group ranks keyed by group display text and
    /// property ranks keyed by property name.
    /// </summary>
    private void InitPropertiesComparer()
    {
      // Group keys are localized text read now, so the ranks fit the culture in effect when Init
      // runs; General gets int.MinValue, Geometry and Material the next two values, then Technical
      // -1, delivery address 0, customer 1, Dimensions 4.
      var groupMap = PropertiesGroupNameComparer.Instance.GroupOrderMap;
      groupMap[ResourceValue<string>.GetValue("Group_General")] = int.MinValue;
      groupMap[ResourceValue<string>.GetValue("Group_Technical")] = -1;
      groupMap[ResourceValue<string>.GetValue("Group_Dimensions")] = 4;
      groupMap[ResourceValue<string>.GetValue("Geometry")] = int.MinValue + 1;
      groupMap[ResourceValue<string>.GetValue("Material")] = int.MinValue + 2;
      groupMap[Helper.DeliveryAddressProperty.Property.NameWithMetadata()] = 0;
      groupMap[Data.Project.Project.CustomerProperty.NameWithMetadata()] = 1;

      // The property table is keyed by the Name string alone, so properties on different types
      // that share a name share one rank.
      var map = PropertiesGroupNameComparer.Instance.PropertyMap;
      map[(Data.ItemWithNameDescription.NameProperty.Name)] = int.MinValue;

      // Order number, position prefix and position take the three ranks just above the name's
      // int.MinValue.
      map[(Helper.OrderNumberProperty.Name)] = int.MinValue + 1;
      map[(Helper.PositionPrefixProperty.Name)] = int.MinValue + 2;
      map[(Helper.PositionProperty.Name)] = int.MinValue + 3;

      // Technical and electrical properties use spaced ranks from 68 to 111, which leaves gaps
      // between them.
      map[(Helper.ProductionDateProperty.Name)] = 68;
      map[(Helper.CheckDateProperty.Name)] = 69;
      map[(Helper.NormListProperty.Name)] = 70;
      map[(Helper.EMVNormProperty.Name)] = 71;
      map[(Helper.EanCodeProperty.Name)] = 72;
      map[(Helper.ProductGroupProperty.Name)] = 73;
      map[LorsaRa.Products.Helper.IPCodeProperty.Name] = 75;
      map[Helper.ProtectionClassProperty.Name] = 76;
      map[(LorsaRa.Products.Helper.RatedVoltageProperty.Name)] = 80;
      map[(LorsaRa.Products.Helper.RatedCurrentProperty.Name)] = 81;
      map[(LorsaRa.Products.Helper.InputPowerProperty.Name)] = 82;
      map[(LorsaRa.Products.Helper.VoltageFrequencyProperty.Name)] = 83;
      map[Helper.PhaseCountProperty.Name] = 83;
      map[(LorsaRa.Products.Helper.ShortCircuitCurrentProperty.Name)] = 93;
      map[(Helper.MainFuseCurrentProperty.Name)] = 94;
      map[(Helper.ControlVoltageACProperty.Name)] = 95;
      map[(Helper.ControlVoltageDCProperty.Name)] = 96;
      map[(Helper.VoltageSystemProperty.Name)] = 97;
      map[Helper.PowerLossProperty.Name] = 99;
      map[(Helper.AirVolumeFlowIP54Property.Name)] = 100;
      map[(Helper.AirVolumeFlowIP55Property.Name)] = 101;
      map[(Helper.ALWeightProperty.Name)] = 102;
      map[(Helper.MinAmbientTemperatureProperty.Name)] = 110;
      map[(Helper.MaxAmbientTemperatureProperty.Name)] = 111;
      map[(Helper.DiameterProperty.Name)] = -1;
      map[(Helper.CrossSectionProperty.Name)] = -2;
      // Width, depth and height take ranks 0, 1 and 2 in that order.
      map[LorsaRa.Products.Helper.WidthProperty.Name] = (0);
      map[LorsaRa.Products.Helper.DepthProperty.Name] = (1);
      map[LorsaRa.Products.Helper.HeightProperty.Name] = (2);
      map[(Helper.PowerLossProperty.Name)] = int.MaxValue;
      map[(Helper.AntialiasingProperty.Name)] = int.MaxValue;
      map[(Helper.PageBorderSizeProperty.Name)] = int.MaxValue;
      map[(Helper.AutomaticSchemeDrawingProperty.Name)] = int.MaxValue;
      map[(Helper.DeliveryAddressProperty.Name)] = int.MinValue;
      map[(Helper.DeliveryAddressContactPersonProperty.Name)] = int.MinValue + 1;
      map[(Helper.DeliveryAddressPhoneNumberProperty.Name)] = int.MinValue + 2;
      // Address parts take the lowest ranks in the order street, zip code, city; company fields
      // likewise run name, address, contact person, phone, email, web site.
      map[Data.Address.StreetProperty.Name] = int.MinValue;
      map[Data.Address.ZipCodeProperty.Name] = int.MinValue + 1;
      map[Data.Address.CityProperty.Name] = int.MinValue + 2;
      map[Data.Company.NameProperty.Name] = int.MinValue;
      map[Data.Company.AddressProperty.Name] = int.MinValue + 1;
      map[Data.Company.ContactPersonProperty.Name] = int.MinValue + 2;
      map[Data.Company.PhoneNumberProperty.Name] = int.MinValue + 3;
      map[Data.Company.EmailProperty.Name] = int.MinValue + 4;
      map[Data.Company.WebSiteProperty.Name] = int.MinValue + 5;
      map[Helper.LogoProperty.Name] = int.MaxValue - 10;
      map[D2.Line.StartProperty.Name] = -1;

      #region Proxy
      // Proxy settings: mode and host take the lowest ranks, user name and password 1 and 2.
      map[ProxySettings.ModeProperty.Name] = int.MinValue;
      map[ProxySettings.HostProperty.Name] = int.MinValue + 1;
      map[ProxySettings.UserNameProperty.Name] = 1;
      map[ProxySettings.PasswordProperty.Name] = 2;
      #endregion
    }

    /// <summary>
    /// Releases the Direct3D9 rendering backend; Clear calls it after base.Clear.
    /// </summary>
    private void ClearSharpDX()
    {
      D3D9RenderingBackend.Clear();
    }

    /// <summary>
    /// Sets which units each physical quantity may use and which one it is shown in.
    /// </summary>
    private void InitQualities()
    {
      var kiloContext = new[] { Qualities.SI.Prefixes.Kilo };

      var angles = new[] { Qualities.Units.ArcDegree };
      // Allowed lengths are meters with the milli prefix and allowed masses grams with the kilo
      // prefix; current, voltage and power allow only their base units.
      var lengths = Qualities.Helper.Multiply(Qualities.SI.Base.Meter, new[] { Qualities.SI.Prefixes.Milli });
      var masses = Qualities.Helper.Multiply(Qualities.SI.Base.Gram, kiloContext);
      var currents = Qualities.SI.Base.Ampere;
      var voltage = Qualities.SI.Derived.Volt;
      var power = Qualities.SI.Derived.Watt;

      ContextToQualities.Add(Qualities.Quantities.PlaneAngle, angles);
      ContextToQualities.Add(Qualities.Quantities.Length, lengths);
      ContextToQualities.Add(Qualities.Quantities.Mass, masses);
      ContextToQualities.Add(Qualities.Quantities.ElectricCurrent, new[] { currents });
      ContextToQualities.Add(Qualities.Quantities.Voltage, new[] { voltage });
      ContextToQualities.Add(Qualities.Quantities.Power, new[] { power });

      // Display units: degrees for angles, kilograms for mass, hertz, watts, degrees Celsius, and
      // millimeters for length.
      ContextToDisplayQuality.Add(Qualities.Quantities.PlaneAngle, Qualities.Units.ArcDegree);
      ContextToDisplayQuality.Add(Qualities.Quantities.Mass, Qualities.SI.Base.Kilogram);
      ContextToDisplayQuality.Add(Qualities.Quantities.Frequency, Qualities.SI.Derived.Hertz);
      ContextToDisplayQuality.Add(Qualities.Quantities.Power, Qualities.SI.Derived.Watt);
      ContextToDisplayQuality.Add(Qualities.Quantities.Temperature, Qualities.SI.Derived.Celsius);
      ContextToDisplayQuality.Add(Qualities.Quantities.Length, Qualities.Helper.Multiply(Qualities.SI.Base.Meter, Qualities.SI.Prefixes.Milli));

      // Up/down controls step by 0.025 for values in the meter context.
      UpDownViewModel<double>.QualityContextIdToStep[Qualities.SI.Base.Meter.Context.Id] = 0.025;
      // The angle step is given in radians: 10 degrees gives 10 × π / 180 ≈ 0.1745.
      UpDownViewModel<double>.QualityContextIdToStep[Qualities.Units.ArcDegree.Context.Id] = LorsaRa.Math.AngleHelper.DegreeToRadian(10);
    }

    /// <summary>
    /// Sets up three settings groups under the keys "Main", "Rendering" and "ApplicationSettings"
    /// with localized titles, then registers properties into them by key.
    /// </summary>
    private void InitApplicationSettings()
    {
      ApplicationSettings.Instance.AddGroup("Main", ResourceValue<string>.GetValue("Group_General"));
      ApplicationSettings.Instance.AddGroup("Rendering", ResourceValue<string>.GetValue("Group_Drawing"));
      ApplicationSettings.Instance.AddGroup("ApplicationSettings", ResourceValue<string>.GetValue("ApplicationSettings"));

      // Model and scheme drawing colors, grid settings, antialiasing and page border size go under
      // "Rendering".
      ApplicationSettings.Instance.AddProperties("Rendering", Helper.ModelBackgroundColorProperty, Helper.ModelGridLinesColorProperty, Helper.ModelGridStepProperty, Helper.ModelShowGridProperty, Helper.SchemeBackgroundColorProperty, Helper.SchemeGridLinesColorProperty, Helper.SchemeGridStepProperty, Helper.SchemeShowGridProperty, Helper.AntialiasingProperty, Helper.PageBorderSizeProperty);

      ApplicationSettings.Instance.AddProperties("Main", Helper.NameProperty, Helper.ContactPersonProperty);
      // Properties added with AddProperty get a starting value: a new empty address, phone number,
      // email, web site and registration numbers.
      ApplicationSettings.Instance.AddProperty("Main", Helper.AddressProperty, new Data.Address());
      ApplicationSettings.Instance.AddProperty("Main", Helper.PhoneNumberProperty, new Data.PhoneNumber());
      ApplicationSettings.Instance.AddProperty("Main", Helper.EmailProperty, new Data.Email());
      ApplicationSettings.Instance.AddProperty("Main", Helper.WebSiteProperty, new Data.WebSite());
      ApplicationSettings.Instance.AddProperty("Main", Helper.CompanyRegistrationNumberProperty, new Data.CompanyRegistrationNumber());
      ApplicationSettings.Instance.AddProperty("Main", Helper.VATRegistrationNumberProperty, new Data.VATRegistrationNumber());
      // The logo starts as a null byte array, so no logo is set until one is stored.
      ApplicationSettings.Instance.AddProperty("Main", Helper.LogoProperty, (byte[])null);

      ApplicationSettings.Instance.AddProperties("Main", Helper.LoginDataProperty);

      // Proxy, downloads, save reminder, deployment directions, keyboard shortcuts and automatic
      // scheme drawing go under "ApplicationSettings".
      ApplicationSettings.Instance.AddProperties("ApplicationSettings", Helper.ProxyConfigurationProperty, Helper.AutoDownloadSymbolsProperty, Helper.SaveReminderDelayProperty, Helper.ComponentVerticalDeploymentDirectionProperty, Helper.ComponentHorizontalDeploymentDirectionProperty, Helper.KeyboardShortCutsProperty, Helper.AutomaticSchemeDrawingProperty);
    }

    /// <summary>
    /// Reading a static field makes the runtime run that type's static initializers, so this
    /// touches one static property object per type to have them all initialized before later steps
    /// rely on them.
    /// </summary>
    private void CallStaticConstructors()
    {
      // Each condition reads a static property object; all are expected to be non-null after
      // initialization.
      if (Helper.MaxAmbientTemperatureProperty == null
          || Core.Helper.ManipulationNodeTemplate == null
          || Product.DoNotCloneSpecificationProperty == null
          || Data.Item.IdProperty == null
          || ItemWithNameDescription.NameProperty == null
          || ItemWithNameDescription.NameProperty == null
          || Data.Item.IdProperty == null
          || Appearance.NameProperty == null
          || ImageAppearance.UriProperty == null
          || SceneNode<Vector2>.IsGeneratedProperty == null
          || SceneNode<Vector2>.IsGeneratedProperty == null
          || SceneItem.NameProperty == null
          || TextNode<Vector2>.MaterialProperty == null
          || TextMaterial<Vector2>.SizeProperty == null
          || TextMaterial<Vector3>.SizeProperty == null
          || PointMaterial<Vector3>.FillProperty == null
          || PointMaterial<Vector2>.FillProperty == null
          || SurfaceMaterial<Vector3>.FillProperty == null
          || SurfaceMaterial<Vector2>.FillProperty == null
          || CurveMaterial<Vector3>.ThicknessProperty == null
          || CurveMaterial<Vector2>.ThicknessProperty == null
          || ColorBrush.ColorProperty == null
          || Brush.OpacityProperty == null
          || Ellipse<Vector2>.SizeProperty == null
          || Rectangle<Vector2>.SizeProperty == null
          || PolylineBase<Vector2>.PointsProperty == null
          || Rectangle<Vector2>.SizeProperty == null
          || PolylineBase<Vector2>.PointsProperty == null
          || GeometryWithTransformation<Vector2>.TransformationProperty == null
          || GeometryWithTransformation<Vector3>.TransformationProperty == null
          || GeometryNode<D2.Ellipse, Vector2>.GeometryProperty == null
          || GeometryNode<D2.Rectangle, Vector2>.GeometryProperty == null
          || GeometryNode<D2.Line, Vector2>.GeometryProperty == null
          || GeometryNode<D2.Polyline, Vector2>.GeometryProperty == null
          || GeometryNode<D2.PolylineMesh, Vector2>.GeometryProperty == null
          || GeometryNode<D2.Triangle, Vector2>.GeometryProperty == null
          || GeometryNode<D2.Point, Vector2>.GeometryProperty == null
          || GeometryNode<IGeometry<Vector2>, Vector2>.GeometryProperty == null
          || Ellipse<Vector3>.SizeProperty == null
          || Rectangle<Vector3>.SizeProperty == null
          || D3.Line.StartProperty == null
          || PolylineBase<Vector3>.PointsProperty == null
          || LorsaRa.Math.Helper.IsDifferenceProperty == null
          || SceneNode<Vector3>.IsGeneratedProperty == null
          || TextNode<Vector3>.MaterialProperty == null
          || GeometryNode<D3.Ellipse, Vector3>.GeometryProperty == null
          || GeometryNode<D3.Rectangle, Vector3>.GeometryProperty == null
          || GeometryNode<D3.Line, Vector3>.GeometryProperty == null
          || GeometryNode<D3.Polyline, Vector3>.GeometryProperty == null
          || GeometryNode<D3.PolylineMesh, Vector3>.GeometryProperty == null
          || GeometryNode<D3.Triangle, Vector3>.GeometryProperty == null
          || GeometryNode<D3.Point, Vector3>.GeometryProperty == null
          || CommonChannelsD3.Position == null
          || CommonChannelsD2.Position == null
          || NamedUri.UriProperty == null)
      {
        // Init stops here if any of them is still null after initialization.
        throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Builds a fresh dictionary on each call, replacing any previous one; until Init runs,
    /// InfoDictionary is null.
    /// </summary>
    private void InitInfoKeys()
    {
      // Keys are of mixed kinds, property objects and enum values, hence the object key type; each
      // maps to a localized description text.
      _infoDictionary = new Dictionary<object, object>();
      _infoDictionary[TemperatureCalculationPage.TemplateIProperty] = ResourceValue<string>.GetValue("TemplateDescription");

      _infoDictionary[CalculationData.MinAmbientTemperatureProperty] = ResourceValue<string>.GetValue("MinAmbientTemperatureDescription");
      _infoDictionary[CalculationData.MaxAmbientTemperatureProperty] = ResourceValue<string>.GetValue("MaxAmbientTemperatureDescription");
      _infoDictionary[CalculationData.AssumedLoadingFactorProperty] = ResourceValue<string>.GetValue("AssumedLoadingFactorDescription");
      _infoDictionary[Helper.MainFuseCurrentProperty.Property] = ResourceValue<string>.GetValue("MainFusePropertyDescription");
      _infoDictionary[CalculationData.PlacementProperty] = ResourceValue<string>.GetValue("PlacementDescription");
      _infoDictionary[CalculationData.TypeOfLoadProperty] = ResourceValue<string>.GetValue("TypeOfLoadDescription");
      _infoDictionary[CalculationData.AdditionalPowerLossProperty] = ResourceValue<string>.GetValue("AdditionalPowerLossDescription");
      _infoDictionary[CalculationData.ComponentPowerLossSumProperty] = ResourceValue<string>.GetValue("ComponentPowerLossSumDescription");
      _infoDictionary[CalculationData.RemainingPowerLossCapacityProperty] = ResourceValue<string>.GetValue("RemainingPowerLossCapacityDescription");
      _infoDictionary[CalculationData.MaxAllowedTemperatureProperty] = ResourceValue<string>.GetValue("MaxAllowedTemperatureDescription");
      _infoDictionary[CalculationData.MaxTemperatureProperty] = ResourceValue<string>.GetValue("MaxTemperatureDescription");
      _infoDictionary[CalculationData.MaxMainFuseCurrentProperty] = ResourceValue<string>.GetValue("MaxMainFuseCurrentDescription");
      // The three conductor placement values map to their own descriptions.
      _infoDictionary[ConductorPlacement.B1] = ResourceValue<string>.GetValue("ConductorPlacement_B1_Description");
      _infoDictionary[ConductorPlacement.B2] = ResourceValue<string>.GetValue("ConductorPlacement_B2_Description");
      _infoDictionary[ConductorPlacement.C] = ResourceValue<string>.GetValue("ConductorPlacement_C_Description");
    }

    #endregion Init Methods

    /// <summary>
    /// Teardown order matters: application settings and the server configuration are written into
    /// UserSettings before it is serialized and saved, and ApplicationSettings is cleared only at
    /// the very end, after its string was stored.
    /// </summary>
    public override void Clear()
    {
      // Culture selector data and printer lists are handled first, before any settings are
      // serialized.
      LorsaRa.UI.WPF.Helper.StoreCultureSelectorData();
      ReportViewViewModel.ClearAvailablePrinters();

      // Writes the current application settings into UserSettings while ApplicationSettings still
      // holds them.
      StoreApplicationSettingsString();
      // The handler attached in Init is removed before the deployment manager is cleared.
      DeploymentManager.Instance.PropertyChanged -= OnDeploymentManagerPropertyChanged;
      DeploymentManager.Instance.Clear();

      // Leaves the "CalreLor" entry in place if it already exists.
      IEnumerable<IUserSettings> calreLorList;
      // Makes sure a "CalreLor" entry exists, as an empty list if none was loaded, before the user
      // settings are serialized below.
      if (!UserSettings.TryGetValue("CalreLor", out calreLorList))
      {
        calreLorList = new List<IUserSettings>();
        UserSettings["CalreLor"] = calreLorList;
      }

      // Adds the server configuration to UserSettings when one is set; it must come before
      // SerializeUserSettings below.
      StoreSettingsString();

      // Favorites and user product groups are stored before the catalogs container is cleared.
      DataSource.Instance.StoreIsFavoritedDatabase();
      DataSource.Instance.StoreUserProductGroups();
      CatalogsContainer.Clear();

      // The whole UserSettings dictionary, including the entries written above, is saved to the
      // WPF settings, where Init's ParseUserSettings reads it on the next start.
      string serializedUserSettings = SerializeUserSettings();
      LorsaRa.UI.WPF.Properties.Settings.Default.SerializedUserSettings = serializedUserSettings;
      LorsaRa.UI.WPF.Properties.Settings.Default.Save();
      // The base class clears after the settings are saved; the rendering backend, resource sets
      // and navigation follow.
      base.Clear();
      ClearSharpDX();

      ResourceValue<string>.ClearResourceSets();

      NavigationService.ClearCurrent();
      DeploymentManager.Instance.ClearBackupDirectory();

      (ServiceProvider as IDisposable)?.Dispose();
      // The translations instance was handed to the container already built, and the container
      // does not dispose such instances, so it is disposed and the field cleared here.
      LorsaRa.Common.Helper.DisposeAndClear(ref _translationsService);
      ApplicationSettings.Instance.Clear();
    }

    /// <summary>
    /// Writes nothing when no server configuration is set, so an entry loaded at start-up stays in
    /// UserSettings unchanged.
    /// </summary>
    private void StoreSettingsString()
    {
      if (!DeploymentManager.Instance.ServerConfiguration.IsNull())
      {
        string serverConfigurationSerializedSTring = DeploymentManager.Instance.ServerConfiguration.SerializeToString(UserSettingsWriter);
        // A single-element array holding the XML string is the shape ReadSettingsString looks for.
        UserSettings["ServerConfiguration"] = new[] { new ValueUserSettings<string>("ServerConfiguration", serverConfigurationSerializedSTring) };
      }
    }

    /// <summary>
    /// Reads the entry written by StoreSettingsString; a missing key or a first element that is not
    /// a string value leaves the deployment manager untouched.
    /// </summary>
    private void ReadSettingsString()
    {
      if (UserSettings.TryGetValue("ServerConfiguration", out var userSettings))
      {
        // Only the first element of the entry is used; an empty entry gives null and is skipped.
        if (userSettings.FirstOrDefault() is ValueUserSettings<string> valueSettings)
        {
          using (var reader = new XmlTextReader(new StringReader(valueSettings.Value)))
          {
            UserSettingsReader.Read(reader);
            // Takes the first deserialized ServerConfiguration; if the XML holds none, null is
            // assigned to the deployment manager.
            var serverConfig = UserSettingsReader.Deserialize().OfType<ServerConfiguration>().FirstOrDefault();
            DeploymentManager.Instance.ServerConfiguration = serverConfig;
          }
        }
      }
    }

    /// <summary>
    /// Same entry shape as ReadSettingsString, under the "ApplicationSettings" key.
    /// </summary>
    private void ReadApplicationSettingsString()
    {
      if (UserSettings.TryGetValue("ApplicationSettings", out var userSettings))
      {
        if (userSettings.FirstOrDefault() is ValueUserSettings<string> valueSettings)
        {
          using (var reader = new XmlTextReader(new StringReader(valueSettings.Value)))
          {
            UserSettingsReader.Read(reader);
            // The returned objects are not kept; only what deserializing does through the
            // registered activators takes effect.
            UserSettingsReader.Deserialize();
          }
        }
      }
    }

    /// <summary>
    /// The value is named "Settings" while the key is "ApplicationSettings"; the reader matches
    /// only the key and the value type, so the name does not matter when reading back.
    /// </summary>
    private void StoreApplicationSettingsString()
    {
      string serializedAppSettingsString = ApplicationSettings.Instance.SerializeToString(UserSettingsWriter);
      UserSettings["ApplicationSettings"] = new[] { new ValueUserSettings<string>("Settings", serializedAppSettingsString) };
    }

    /// <summary>
    /// Navigates to the update view when UpdatesState changes to UpdatesAvailable; other properties
    /// and other states are ignored.
    /// </summary>
    private void OnDeploymentManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(DeploymentManager.UpdatesState) && DeploymentManager.Instance.UpdatesState == UpdatesState.UpdatesAvailable)
      {
        NavigationService.Current.NavigateTo(new UpdateViewModel(), false);
      }
    }

    /// <summary>
    /// Recent files are kept in "Recent.db" under the deployment data directory.
    /// </summary>
    private void LoadRecentFiles()
    {
      var dataSource = Data.Project.ProjectsViewModel.CreateXMLRecentFileDataSource(Path.Combine(DeploymentManager.Instance.DataDirectory, "Recent.db"));
      // The call is not awaited, so Init goes on while the recent list loads.
      ProjectsViewModel.LoadRecentFilesAsync(dataSource);
    }

    /// <summary>
    /// Applies one format string to size, vector, transformation, editor and product dimension
    /// fields.
    /// </summary>
    private void InitNumberFormatFromApplicationSettings()
    {
      // "F1" is the .NET fixed-point format with one decimal: 12.345 is shown as "12.3" and 5 as
      // "5.0".
      var numberFormat = "F1";
      Metadata.NumberFormat[Size2ViewModel.WidthIProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Size2ViewModel.HeightIProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Size3ViewModel.WidthIProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Size3ViewModel.HeightIProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Size3ViewModel.DepthIProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Vector3ViewModel.X1IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Vector3ViewModel.X2IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Vector3ViewModel.X3IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Vector2ViewModel.X1IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Vector2ViewModel.X2IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.OffsetX1IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.OffsetX2IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.OffsetX3IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.AngleX1IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.AngleX2IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[TransformationD3ViewModel.AngleX3IProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector3>.WidthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector3>.HeightProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector3>.DepthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector3>.DistanceProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector3>.RadiusProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector2>.WidthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector2>.HeightProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector2>.DepthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector2>.DistanceProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[EditorData<Vector2>.RadiusProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[LorsaRa.Products.Helper.WidthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[LorsaRa.Products.Helper.HeightProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[LorsaRa.Products.Helper.DepthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[LorsaRa.Products.Helper.LengthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Helper.UsedLengthProperty.Metadata] = numberFormat;
      Metadata.NumberFormat[Helper.CoolingPowerForIP54Property.Metadata] = numberFormat;
      Metadata.NumberFormat[Helper.CoolingPowerForIP55Property.Metadata] = numberFormat;
      Metadata.NumberFormat[Helper.AirVolumeFlowIP54Property.Metadata] = numberFormat;
      Metadata.NumberFormat[Helper.AirVolumeFlowIP55Property.Metadata] = numberFormat;
    }

    private void OnPropertyChanged()
    {
      PropertyChanged?.Invoke(this, null);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Set once in Init; null before that.
    /// </summary>
    public LorsaRa.Data.Project.ProjectsViewModel ProjectsViewModel { get; private set; }

    public ProductCatalogs.CatalogsContainer CatalogsContainer { get; private set; }
    /// <summary>
    /// Returns the same list instance as the field, so changes made through it are seen by every
    /// reader of this property.
    /// </summary>
    public IList<MultisampleMode> SupportedMultiSampleTypes => _supportedMultisampleModes;
    /// <summary>
    /// Null until InitInfoKeys has run.
    /// </summary>
    public Dictionary<object, object> InfoDictionary => _infoDictionary;

    private TranslationsService _translationsService;
    private Dictionary<object, object> _infoDictionary;
    private IList<MultisampleMode> _supportedMultisampleModes = new List<MultisampleMode>();

    /// <summary>
    /// Set true by the constructor.
    /// </summary>
    public bool CanDownloadFilesAsync { get; set; }

    public bool UsingDirect3D11 { get; set; }

    /// <summary>
    /// Built by InitServices during Init; InitUI and Init read it afterward, so it is null if read
    /// before Init.
    /// </summary>
    public IServiceProvider ServiceProvider { get; private set; }

    /// <summary>
    /// Registers the services and builds the container once; the translations service must already
    /// exist.
    /// </summary>
    private void InitServices()
    {
      var serviceCollection = new ServiceCollection();
      // The same translations instance is registered under two interfaces, so both resolve to one
      // object.
      serviceCollection.AddSingleton<ITranslationsUpdateService>(_translationsService);
      serviceCollection.AddSingleton<ITranslationsService>(_translationsService);
      // Login and server configuration services are transient: each request makes a new instance.
      serviceCollection.AddTransient<ILoginService, TalratixLoginService>();
      serviceCollection.AddTransient<IServerConfigurationService, TalratixServerConfigurationService>();
      // The register and password-reset services read the tools-service version once, when they
      // are built here.
      serviceCollection.AddSingleton<IRegisterUserService>(new TalratixRegisterUserService(DeploymentManager.Instance.ToolsServiceApplicationVersion));
      serviceCollection.AddSingleton<IResetPasswordService>(new TalratixResetPasswordService(DeploymentManager.Instance.ToolsServiceApplicationVersion));

      serviceCollection.AddSingleton<IWebshopService>(new TalratixWebshopService());
      // Registrations made after this point would not reach the built provider.
      ServiceProvider = serviceCollection.BuildServiceProvider();
    }

    /// <summary>
    /// Writes IsEnabled false for the geometry and/or the material property of a 2D geometry node
    /// of type T, depending on the two flags; with both false nothing is written.
    /// </summary>
    private static void DisableGeometryAndMaterialProperties<T>(bool disableGeometry, bool disableMaterial) where T : class, IGeometry<Vector2>
    {
      if (disableGeometry)
      {
        Metadata.IsEnabled[(GeometryNode<T, Vector2>.GeometryProperty.Metadata)] = false;
      }

      if (disableMaterial)
      {
        Metadata.IsEnabled[(GeometryNode<T, Vector2>.MaterialProperty.Metadata)] = false;
      }
    }

    /// <summary>
    /// Decides whether a 2D view's mesh is cached: highlighted views and working planes never are;
    /// otherwise a view is cached only if its node or one of its parents is a page border or
    /// carries a Product as its tag.
    /// </summary>
    private static bool MeshCachePredicate(ISceneNodeView<Vector2> view)
    {
      // Highlighting is checked first, so a highlighted node under a product is not cached either.
      if (view.IsHighlighted)
      {
        return false;
      }

      if (view.SceneNode is WorkingPlane)
      {
        return false;
      }

      // Walks the node and its parents as returned by WithParents; the first match returns true,
      // and a chain with no page border and no product tag ends in false.
      foreach (var parent in view.SceneNode.WithParents())
      {
        if (parent is PageBorderNode || parent.Tag is Product)
        {
          return true;
        }
      }

      return false;
    }
  }
}
