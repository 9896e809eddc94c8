/*
 * A dialog view model that keeps a list of CAD files to import, previews the selected entry in its
 * own 3D scene viewer, and lets the user hide or show layers and settle the drawing unit. When
 * Current changes, the unit chosen in the unit selector is written back to the entry being left,
 * and the new entry is imported into the preview. A measure command lets the user pick a distance
 * and type the length it should have, and the drawing unit is inferred from the ratio. OK imports
 * every listed entry again, then navigates back with a true result. DrawingUnitDescription pairs a
 * unit with display text and greys out uncommon units.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WW.Cad.Model;

namespace LorsaRa.Modelling.IO
{
    /// <summary>
    /// The model is the collection of per-file import settings that the dialog edits; entries are
    /// added by AddFiles and imported by ImportCADDrawing.
    /// </summary>
    public class CADImportSettingsViewModel : WindowViewModelBase<ObservableCollection<CADImportSettings>>
    {
        #region --- private ---

        /// <summary>
        /// Performs the actual import and reads a node's drawing unit; it is passed into every
        /// background import.
        /// </summary>
        private ICADDrawingService _cadDrawingService;
        /// <summary>
        /// Handed to the drawing service on every import.
        /// </summary>
        private IColorFactory _colorFactory;

        private CADImportSettings _current;
        /// <summary>
        /// Distinct layers of the previewed drawing, gathered by GetLayers; null while nothing is
        /// loaded, which disables the layer commands.
        /// </summary>
        private ISceneNodeLayer[] _currentLayers;
        private DrawingUnits _currentUnit;
        private string _filesFilter;
        /// <summary>
        /// Non-null while reading or preparing data; most Can* checks require it to be null.
        /// </summary>
        private string _isBusyState;
        private DxfUnitSelectorViewModel _unitSelectorViewModel;

        /// <summary>
        /// Replaced each time InitSceneViewer builds a render window; its transform changes are
        /// folded into the camera.
        /// </summary>
        private Trackball _trackball;
        private string _manipulatorMessage;

        private string _contentSizeNumberFormat;
        private IQuality _contentSizeQuality;

        private string _renderWindowFactoryContext = "";

        /// <summary>
        /// True only while SetupFrom awaits its import, so ImportCADDrawing then uses the entry's
        /// stored unit instead of the selector's.
        /// </summary>
        private bool _isSettingUp;

        #endregion

        #region --- public ---

        /// <summary>
        /// The preview host; InitSceneViewer attaches the render window and observers to it, and
        /// Clear disposes it.
        /// </summary>
        public SceneViewerHost CurrentSceneViewerHost { get; } = new SceneViewerHost(new SceneManager());
        #endregion

        #region --- implementation ---

        /// <summary>
        /// The unit selector is created before InitSceneViewer, and commands are tied to
        /// IsBusyState changes so their enabled state follows the busy flag.
        /// </summary>
        public CADImportSettingsViewModel(ICADDrawingService cadDrawingService, IColorFactory colorFactory)
        {
            ValidationHelper.ValidateNonNullArgument(cadDrawingService);
            ValidationHelper.ValidateNonNullArgument(colorFactory);

            UnitSelectorViewModel = new DxfUnitSelectorViewModel(DrawingUnits.Unitless, Vector3.Zero);

            _cadDrawingService = cadDrawingService;
            _colorFactory = colorFactory;

            InitSceneViewer();

            RefreshCommandsOnPropertyChange(nameof(IsBusyState));
        }

        public CADImportSettings Current
        {
            get { return _current; }
            // The inequality is passed as the change flag; a change to Current reaches
            // DoOnPropertyChanged with the old and new entries.
            set { SetValue(nameof(Current), _current != value, value, ref _current); }
        }

        public ISceneNodeLayer[] CurrentLayers
        {
            get { return _currentLayers; }
            private set { SetValue(nameof(CurrentLayers), _currentLayers != value, value, ref _currentLayers); }
        }

        public DrawingUnits CurrentUnit
        {
            get { return _currentUnit; }
            set { SetValue(nameof(CurrentUnit), _currentUnit != value, value, ref _currentUnit); }
        }

        public string FilesFilter
        {
            get { return _filesFilter; }
            set { SetValue(nameof(FilesFilter), _filesFilter != value, value, ref _filesFilter); }
        }

        public string IsBusyState
        {
            get { return _isBusyState; }
            private set { SetValue(nameof(IsBusyState), _isBusyState != value, value, ref _isBusyState); }
        }

        public string RenderWindowFactoryContext
        {
            get { return _renderWindowFactoryContext; }
            set { SetValue(nameof(RenderWindowFactoryContext), _renderWindowFactoryContext != value, value, ref _renderWindowFactoryContext); }
        }

        public string ManipulatorMessage
        {
            get { return _manipulatorMessage; }
            set { SetValue(nameof(ManipulatorMessage), _manipulatorMessage != value, value, ref _manipulatorMessage); }
        }

        public IQuality ContentSizeQuality
        {
            get { return _contentSizeQuality; }
            set { SetValue(nameof(ContentSizeQuality), _contentSizeQuality != value, value, ref _contentSizeQuality); }
        }

        public string ContentSizeNumberFormat
        {
            get { return _contentSizeNumberFormat; }
            set { SetValue(nameof(ContentSizeNumberFormat), _contentSizeNumberFormat != value, value, ref _contentSizeNumberFormat); }
        }

        public DxfUnitSelectorViewModel UnitSelectorViewModel
        {
            get { return _unitSelectorViewModel; }
            set { SetValue(nameof(UnitSelectorViewModel), _unitSelectorViewModel != value, value, ref _unitSelectorViewModel); }
        }

        public override void Clear()
        {
            base.Clear();
            CurrentSceneViewerHost.Dispose();
            UnitSelectorViewModel?.Clear();
        }

        /// <summary>
        /// Declared async void, so the caller continues at the first await and exceptions from
        /// SetupFrom are not returned to it. The old entry is saved through SetTo before SetupFrom
        /// starts the new import, while the busy text blocks the commands.
        /// </summary>
        protected override async void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Current))
            {
                IsBusyState = ResourceValue<string>.GetValue("ReadingDrawing");
                SetTo(oldValue as CADImportSettings);
                await SetupFrom(newValue as CADImportSettings);
                IsBusyState = null;
            }
            else if (propertyName == nameof(RenderWindowFactoryContext))
            {
                // Builds an additional render window, with fresh observers and trackball, using
                // the new context.
                InitSceneViewer();
            }
        }

        protected override void InitCommands()
        {
            // Command labels come from string resources; ToggleLayerVisibility takes a layer
            // parameter, has no can-execute check, and is labelled with its own name.
            Commands.Add(AddFiles, CanAddFiles, nameof(AddFiles), ResourceValue<string>.GetValue("Add"), null);

            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, Cancel);

            Commands.Add(OK, CanOK, nameof(OK), ResourceValue<string>.GetValue("OK"), null);

            Commands.Add<ISceneNodeLayer>(ToggleLayerVisibility, null, nameof(ToggleLayerVisibility), nameof(ToggleLayerVisibility), null);

            Commands.Add(SelectAllLayers, CanSelectAllLayers, nameof(SelectAllLayers), ResourceValue<string>.GetValue("SelectAllLayers"), null);
            Commands.Add(DeselectLayers, CanDeselectLayers, nameof(DeselectLayers), ResourceValue<string>.GetValue("DeselectLayers"), null);

            Commands.Add(Measure, CanMeasure, nameof(Measure), ResourceValue<string>.GetValue("MeasureEdge"), null);
        }

        /// <summary>
        /// Opens a file dialog filtered by FilesFilter, adds one settings entry per chosen path,
        /// and selects the first new one.
        /// </summary>
        private void AddFiles()
        {
            if (Model == null) { return; }

            OpenDialogData data = new OpenDialogData(ApplicationInfo.Instance?.Name, FilesFilter);

            string[] files = NavigationService.Current.ShowOpenDialog(data);

            // A cancelled dialog or an empty selection adds nothing.
            if (files.IsNullOrEmpty()) { return; }

            // Entries that come back null are dropped before they are added to the model.
            CADImportSettings[] settingsArray = files.Select(CreateSettings).NonNull().ToArray();

            if (settingsArray?.Length != 0)
            {
                Model.Add(settingsArray);
                // Setting Current triggers the preview import through DoOnPropertyChanged.
                Current = settingsArray[0];
            }
        }

        private bool CanAddFiles()
        {
            return IsBusyState == null && Model != null;
        }

        private void Cancel()
        {
            // A false result tells the caller the dialog was cancelled.
            NavigateBack(false);
        }

        private bool CanDeselectLayers()
        {
            return IsBusyState == null && CurrentLayers?.Length > 0;
        }

        private bool CanOK()
        {
            // OK needs at least one entry in the list and no operation in progress.
            return IsBusyState == null && Model?.Count > 0;
        }

        private bool CanSelectAllLayers()
        {
            return IsBusyState == null && CurrentLayers?.Length > 0;
        }

        private void DeselectLayers()
        {
            // The guard is repeated here so that a direct call with no layers loaded, or while
            // busy, does nothing.
            if (!CanDeselectLayers()) { return; }
            foreach (ISceneNodeLayer layer in CurrentLayers)
            {
                layer.IsVisible = false;
            }
        }

        /// <summary>
        /// The busy text disables the commands while every entry is imported; it is cleared before
        /// the dialog closes with a true result.
        /// </summary>
        private async Task OK()
        {
            IsBusyState = ResourceValue<string>.GetValue("PreparingDataForImport");

            await EnsureData();

            IsBusyState = null;

            NavigateBack(true);
        }

        private void SelectAllLayers()
        {
            if (!CanSelectAllLayers()) { return; }
            foreach (ISceneNodeLayer layer in CurrentLayers)
            {
                layer.IsVisible = true;
            }
        }

        /// <summary>
        /// A null layer parameter is ignored.
        /// </summary>
        private void ToggleLayerVisibility(ISceneNodeLayer layer)
        {
            if (layer != null)
            {
                layer.IsVisible = !layer.IsVisible;
            }
        }

        private CADImportSettings CreateSettings(string file)
        {
            return new CADImportSettings(file);
        }

        /// <summary>
        /// Starts one import per model entry so they run concurrently, and waits for all of them;
        /// an empty model skips the wait.
        /// </summary>
        private async Task EnsureData()
        {
            var tasks = Model.Select(ImportCADDrawing).ToArray();

            if (tasks.Length != 0)
            {
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Picks the unit, then runs the import on a tuple of settings, service, color factory and
        /// unit. Failures are logged, reported in a message box and leave Node and Layers null, so
        /// the returned task still completes normally.
        /// </summary>
        private Task ImportCADDrawing(CADImportSettings settings)
        {
            DrawingUnits drawingUnit = settings.DrawingUnit;
            // Outside SetupFrom, the file being previewed takes its unit from the selector, because
            // SetTo only writes the selector back when Current changes.
            if (!_isSettingUp && Current.Path == settings.Path)
            {
                drawingUnit = UnitSelectorViewModel.Model.Unit;
            }

            return (settings, _cadDrawingService, _colorFactory, drawingUnit).ProcessAsync((d) =>
            {
                try
                {
                    // The tuple items are the settings, the drawing service, the color factory and
                    // the chosen unit.
                    var node = d.Item2.ImportCADDrawing(d.Item1.Path, null, d.Item3, d.Item4);

                    d.Item1.Node = node;
                    d.Item1.Layers = GetLayers(node);
                    // On success the stored unit is replaced by the one the service reads back
                    // from the imported node.
                    d.Item1.DrawingUnit = d.Item2.GetDrawingUnit(node);
                }
                catch (UnsuportedDXFFileException exc)
                {
                    ApplicationLog.Instance.AddException(exc);

                    string message = ResourceValue<string>.GetValue("UnknownDXFFile") + "\n" + ResourceValue<string>.GetValue("DXFVersionsInfo");
                    LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, message, ApplicationInfo.Instance?.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Hand, BradazaMessageBoxResult.None);

                    d.Item1.Node = null;
                    d.Item1.Layers = null;
                }
                catch (Exception exc)
                {
                    ApplicationLog.Instance.AddException(exc);

                    LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("ImportFailed"), ApplicationInfo.Instance?.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Hand, BradazaMessageBoxResult.None);

                    d.Item1.Node = null;
                    d.Item1.Layers = null;
                }
            });
        }

        private void InitSceneViewer()
        {
            // The factory may return null, and in that case no camera, snapper, measurement or
            // trackball is set up.
            RenderWindow<Vector3> renderWindow = RenderWindowFactory<Vector3>.Instance.CreateRenderWindow(CurrentSceneViewerHost, RenderWindowFactoryContext);

            if (renderWindow != null)
            {
                // create orthographic camera node

                double fov = 0.5;
                double nearZ = 0.125;
                double farZ = 1000;

                // The orthographic camera starts at the origin with fixed direction vectors;
                // ResetTrackball later refits it to the content.
                OrthographicCameraNode cameraNode = new OrthographicCameraNode(Vector3.Zero, Vector3.E2Negated, Vector3.E3Negated, fov, nearZ, farZ);
                renderWindow.SceneViewer.Camera = cameraNode;

                // Adds a margin of 0.05 on each axis when the viewer zooms to fit.
                renderWindow.SceneViewer.Padding = new Vector3(0.05);
                // Nodes without a layer stay visible, and only a layer explicitly set invisible
                // hides its nodes, so the layer commands directly change the preview.
                renderWindow.SceneViewer.VisibleNodePredicate = node => node.Layer?.IsVisible != false;

                // add render window

                CurrentSceneViewerHost.AddRenderWindow(renderWindow);
                // Manual mode leaves fitting to the explicit Zoom calls in SetupFrom and
                // ResetTrackball.
                CurrentSceneViewerHost.ContentViewMode = ContentViewMode.Manual;

                // subscribe snapper

                Snapper snapper = new Snapper()
                {
                    IsEnabled = true
                };
                // Complementing None sets every flag bit, enabling all snap types.
                snapper.EnabledSnapTypes = ~SnapPointType.None;

                snapper.Subscribe(CurrentSceneViewerHost);
                CurrentSceneViewerHost.Observers.Add(snapper);

                // subscribe measurement

                DistanceMeasurement distanceMeasurement = new DistanceMeasurement();
                // Without auto restart the measurement ends after one distance, and its IsEnabled
                // turning false is what OnMeasurementPropertyChanged waits for.
                distanceMeasurement.AutoRestart = false;

                distanceMeasurement.Subscribe(CurrentSceneViewerHost);
                CurrentSceneViewerHost.Observers.Add(distanceMeasurement);

                // subscribe trackball

                _trackball = new Trackball();
                // Only the two rotation modes are allowed; other trackball modes are removed.
                _trackball.AllowedModes.Clear();
                _trackball.AllowedModes.Add(TrackballModes.RotateAroundCenter);
                _trackball.AllowedModes.Add(TrackballModes.RotateAroundSelf);

                _trackball.Subscribe(CurrentSceneViewerHost);

                // Each trackball transform change is applied to the camera and the trackball is
                // then reset.
                _trackball.TransformChanged += OnTrackballTransformChanged;

                // start
                _trackball.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the layers, unit and scene first, so the preview is empty during the import and
        /// stays empty for a null entry. It then imports with the entry's stored unit and publishes
        /// the results.
        /// </summary>
        private async Task SetupFrom(CADImportSettings settings)
        {
            CurrentLayers = null;
            CurrentUnit = DrawingUnits.Unitless;
            CurrentSceneViewerHost.Scene = null;

            if (settings == null) { return; }

            _isSettingUp = true;
            await ImportCADDrawing(settings);
            _isSettingUp = false;

            CurrentLayers = settings.Layers;
            CurrentUnit = settings.DrawingUnit;

            CurrentSceneViewerHost.Scene = settings.Node;

            // The bounding box comes from Current's node, which is the same entry at both call
            // sites.
            IBoundingBox<Vector3> contentBB = Current?.Node?.GlobalBoundingBox;

            // The unit selector is updated only when the import produced a node; a node without a
            // bounding box gives a zero content size.
            if (settings.Node != null)
            {
                UnitSelectorViewModel.FileUnits = settings.DrawingUnit;

                if (contentBB != null)
                {
                    UnitSelectorViewModel.ContentSize = contentBB.Size;
                }
                else
                {
                    UnitSelectorViewModel.ContentSize = Vector3.Zero;
                }
            }

            if (contentBB != null)
            {
                RenderWindow<Vector3> renderWindow = CurrentSceneViewerHost?.CurrentRenderWindow;
                // Fits all three axes of the content into the view using the host's aspect ratio.
                renderWindow?.SceneViewer.Zoom(contentBB, SizeModes3D.XYZ, renderWindow.Host.AspectRatio);
            }
        }

        /// <summary>
        /// Saves the unit currently chosen in the selector into the entry being left; a null entry
        /// is skipped.
        /// </summary>
        private void SetTo(CADImportSettings settings)
        {
            if (settings != null)
            {
                settings.DrawingUnit = UnitSelectorViewModel.Model.Unit;
            }
        }

        private bool CanMeasure()
        {
            // Measuring needs a previewed node.
            return Current?.Node != null;
        }

        private void Measure()
        {
            // First throws if no DistanceMeasurement observer was added, for example when no
            // render window was created.
            DistanceMeasurement measurement = CurrentSceneViewerHost.Observers.OfType<DistanceMeasurement>().First();

            // A measurement already in progress is left running.
            if (measurement.IsEnabled) { return; }

            // set number format and display quality

            measurement.StringFormat = GetDimensionsFormat();
            measurement.DisplayQuality = GetDimensionsQuality();

            // Removing the handler before adding it keeps a single subscription across repeated
            // starts.
            measurement.PropertyChanged -= OnMeasurementPropertyChanged;
            measurement.PropertyChanged += OnMeasurementPropertyChanged;

            measurement.IsEnabled = true;
        }

        /// <summary>
        /// Waits for the measurement to end, then offers the measured distance for correction. A
        /// positive expected value drives GetUnitFromMeasurement, updates the selector and the
        /// entry, and reloads the preview.
        /// </summary>
        private async void OnMeasurementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DistanceMeasurement measurement = sender as DistanceMeasurement;
            string propertyName = e.SinglePropertyName();

            if (!measurement.IsEnabled && propertyName == nameof(measurement.IsEnabled))
            {
                // Unsubscribed once the measurement ends, so later property changes are ignored
                // until Measure subscribes again.
                measurement.PropertyChanged -= OnMeasurementPropertyChanged;

                double measuredDistance = measurement.GetDistance();

                // Zero, negative or NaN distances end the measurement without opening the dialog.
                if (measuredDistance > 0 && !double.IsNaN(measuredDistance))
                {
                    // ModelProperty is static on SimpleViewModelBase<double>, so this format and
                    // quality apply to every view model of that type, including the one opened
                    // next.
                    global::LorsaRa.Common.Metadata.NumberFormat[LorsaRa.Common.MVVM.SimpleViewModelBase<double>.ModelProperty.Metadata] = GetDimensionsFormat();
                    global::LorsaRa.Common.Metadata.DisplayQuality[LorsaRa.Common.MVVM.SimpleViewModelBase<double>.ModelProperty.Metadata] = GetDimensionsQuality();

                    var vm = new ExpectedDistanceViewModel();
                    vm.Model = measuredDistance;

                    NavigationService.Current.NavigateTo(vm);

                    // The model is read right after NavigateTo returns and is taken as the
                    // expected distance.
                    double expectedDistance = vm.Model;

                    if (expectedDistance > 0 && !double.IsNaN(expectedDistance))
                    {
                        // The conversion starts from the unit stored in the node, not from the
                        // entry's current unit.
                        DrawingUnits drawingUnit = GetUnitFromMeasurement(expectedDistance, measuredDistance, _cadDrawingService.GetDrawingUnit(Current.Node));

                        // First throws if the inferred unit is not among the selector's available
                        // units.
                        UnitSelectorViewModel.Model = UnitSelectorViewModel.AvailableUnits.First(u => u.Unit == drawingUnit);

                        Current.DrawingUnit = drawingUnit;

                        // Re-imports and refits the preview using the corrected unit.
                        await SetupFrom(Current);
                    }

                    vm.Clear();
                }
            }
            else if (measurement.IsEnabled)
            {
                if (propertyName == nameof(measurement.Message) ||
                    propertyName == nameof(measurement.IsEnabled))
                {
                    // While measuring, the measurement's message is forwarded for display,
                    // including when it first becomes enabled.
                    ManipulatorMessage = measurement.Message;
                }
            }
        }

        /// <summary>
        /// The inverse of the trackball transform is prepended to the camera transformation, or
        /// becomes it if there is none, so the camera moves opposite to the drag.
        /// </summary>
        private void OnTrackballTransformChanged(object sender, EventArgs e)
        {
            ISceneViewer<Vector3> sceneViewer = CurrentSceneViewerHost?.CurrentRenderWindow?.SceneViewer;

            ICameraNode<Vector3> camera = sceneViewer?.Camera;

            if (camera == null) { return; }

            MatrixD3 invTransform = _trackball.Transform.Inverse;

            if (camera.Transformation != null)
            {
                camera.Transformation = camera.Transformation.Prepend(invTransform);
            }
            else
            {
                camera.Transformation = invTransform;
            }

            // Resetting after each change keeps later rotations relative to the new camera
            // position.
            ResetTrackball(sceneViewer);
        }

        /// <summary>
        /// Refits the content in X and Y and recentres the trackball; with no scene nothing
        /// changes.
        /// </summary>
        private void ResetTrackball(ISceneViewer<Vector3> sceneViewer)
        {
            IBoundingBox<Vector3> contentBB = CurrentSceneViewerHost.Scene?.GlobalBoundingBox;

            if (contentBB != null)
            {
                sceneViewer.Zoom(contentBB, SizeModes3D.XY, sceneViewer.RenderWindowHost.AspectRatio);

                Vector3 trackballCenter = Vector3.Zero;
                // The origin is transformed by the camera's view to give the trackball centre.
                sceneViewer.Camera.View.TransformPoint(ref trackballCenter);

                // The working plane has normal E3, at the absolute distance of the centre along
                // that axis.
                _trackball.SetWorkingPlane(Vector3.E3, System.Math.Abs(Vector3.E3.DotProduct(trackballCenter)));
                _trackball.Center = trackballCenter;
            }
        }

        /// <summary>
        /// Example: measured 2000 and expected 2 give a ratio of 0.001. Multiplied by the node
        /// unit's conversion ratio c, this gives 0.001·c. The result is the unit in the conversion
        /// table whose ratio has the smallest absolute difference from that value.
        /// </summary>
        public static DrawingUnits GetUnitFromMeasurement(double expectedDistance, double measuredDistance, DrawingUnits drawingUnits)
        {
            double ratio = expectedDistance / measuredDistance;
            double conversion = Dwg.UnitConversionRatio(drawingUnits);

            // A zero or NaN conversion ratio falls back to 1e-3.
            if (conversion == 0 || double.IsNaN(conversion))
            {
                conversion = 1e-3;
            }

            double finalRatio = ratio * conversion;

            return Dwg.UnitConversionRatios.MinItem(r => System.Math.Abs(r.Value - finalRatio)).Key;
        }

        /// <summary>
        /// Walks the node and all its descendants; the set keeps each shared layer once. A null
        /// node gives an empty array, and the array order is not defined.
        /// </summary>
        private static ISceneNodeLayer[] GetLayers(ISceneNode<Vector3> node)
        {
            HashSet<ISceneNodeLayer> layers = new HashSet<ISceneNodeLayer>();
            if (node != null)
            {
                foreach (var nd in node.ThisAndAllChildren())
                {
                    if (nd.Layer != null)
                    {
                        layers.Add(nd.Layer);
                    }
                }
            }
            return layers.ToArray();
        }

        private IQuality GetDimensionsQuality()
        {
            // Measured distances are always shown in meters.
            return SI.Base.Meter;
        }

        private string GetDimensionsFormat()
        {
            // As a .NET custom numeric format this shows up to two decimals, so 1.234 becomes 1.23
            // and 2 becomes 2.
            return "0.##";
        }

        #endregion
    }

    /// <summary>
    /// Pairs a drawing unit with its display text for the unit selector.
    /// </summary>
    public struct DrawingUnitDescription
    {
        /// <summary>
        /// Built once by the static constructor and only read afterwards.
        /// </summary>
        private static HashSet<DrawingUnits> _commonUnits;

        static DrawingUnitDescription()
        {
            _commonUnits = new HashSet<DrawingUnits>();
            _commonUnits.Add(DrawingUnits.Meters);
            _commonUnits.Add(DrawingUnits.Millimeters);
            _commonUnits.Add(DrawingUnits.Kilometers);
            _commonUnits.Add(DrawingUnits.Centimeters);
            _commonUnits.Add(DrawingUnits.Decimeters);
            _commonUnits.Add(DrawingUnits.Feet);
            _commonUnits.Add(DrawingUnits.Inches);
        }

        public DrawingUnitDescription(DrawingUnits unit, string text)
        {
            Unit = unit;
            Text = text;
        }

        public DrawingUnits Unit { get; }
        public string Text { get; }

        /// <summary>
        /// Any unit outside the seven common ones is shown greyed.
        /// </summary>
        public bool IsGray { get => !_commonUnits.Contains(Unit); }
    }
}
