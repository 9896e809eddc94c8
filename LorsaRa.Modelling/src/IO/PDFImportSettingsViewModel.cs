/*
 * Drives a dialog that opens a PDF, previews one page in a 3D scene viewer and calibrates its
 * scale before the user confirms. SelectFile stores the path and page count, then sets
 * CurrentPage, which triggers ReloadSceneNode and ImportCADDrawing. The resulting SceneNode is
 * shown, zoomed and sized, and its distinct layers can be toggled. Measure arms a
 * DistanceMeasurement observer, and the user-entered real distance turns the measured one into a
 * new ratio for a further reload. OK stays disabled until that ratio exists, and IsBusyState
 * blocks the other commands while a read is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.PropertyDefinitions;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.IO
{
    public class PDFImportSettingsViewModel : WindowViewModelBase<object>
    {
        /// <summary>
        /// Registered in the static constructor, with a step change of 1 so page edits move by one
        /// page.
        /// </summary>
        public static IProperty CurrentPageProperty;

        private IPDFDrawingService _pdfDrawingService;
        private ISceneNodeLayer[] _layers;
        private string _path;
        /// <summary>
        /// Holds a resource text while a page is being read or prepared; commands that check it
        /// stay disabled while it is non-null.
        /// </summary>
        private string _isBusyState;
        private string _filesFilter;
        private string _manipulatorMessage;
        private string _contentSizeText;
        private string _contentSizeNumberFormat;
        private ISceneNode<Vector3> _sceneNode;
        private int _currentPage;
        private int _pagesCount;
        private Trackball _trackball;
        /// <summary>
        /// NaN until a measurement has been calibrated; it gates CanOK and makes ToString print "?"
        /// for sizes.
        /// </summary>
        private double _ratio;
        private IQuality _contentSizeQuality;

        static PDFImportSettingsViewModel()
        {
            CurrentPageProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PDFImportSettingsViewModel>(nameof(CurrentPage), true, false, new InvariantValue<string>(nameof(CurrentPage)), null);
            Metadata.StepChange[CurrentPageProperty.Metadata] = 1d;
        }

        public string Path
        {
            get
            {
                return _path;
            }
        }

        public ISceneNode<Vector3> SceneNode
        {
            get { return _sceneNode; }
            // The second argument tells SetValue whether the value differs; a reference comparison
            // is used because nodes are not compared by value.
            set { SetValue(nameof(SceneNode), !ReferenceEquals(_sceneNode, value), value, ref _sceneNode); }
        }

        public int PagesCount
        {
            get { return _pagesCount; }
            set { SetValue(nameof(PagesCount), _pagesCount != value, value, ref _pagesCount); }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set { SetValue(nameof(CurrentPage), _currentPage != value, value, ref _currentPage); }
        }

        public SceneViewerHost SceneViewerHost { get; } = new SceneViewerHost(new SceneManager());
        public ISceneNodeLayer[] Layers { get { return _layers; } private set { SetValue(nameof(Layers), _layers != value, value, ref _layers); } }

        public string ManipulatorMessage
        {
            get
            {
                return _manipulatorMessage;
            }
            set
            {
                SetValue(nameof(ManipulatorMessage), _manipulatorMessage != value, value, ref _manipulatorMessage);
            }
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

        public string ContentSizeText
        {
            get { return _contentSizeText; }
            set { SetValue(nameof(ContentSizeText), _contentSizeText != value, value, ref _contentSizeText); }
        }

        public IQuality ContentSizeQuality
        {
            get { return _contentSizeQuality; }
            set { SetValue(nameof(ContentSizeQuality), !ReferenceEquals(_contentSizeQuality, value), value, ref _contentSizeQuality); }
        }

        public string ContentSizeNumberFormat
        {
            get { return _contentSizeNumberFormat; }
            set { SetValue(nameof(ContentSizeNumberFormat), _contentSizeNumberFormat != value, value, ref _contentSizeNumberFormat); }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so InitSceneViewer in the
        /// constructor sees an empty context rather than null.
        /// </summary>
        private string _renderWindowFactoryContext = "";

        public PDFImportSettingsViewModel(IPDFDrawingService cadDrawingService)
        {
            ValidationHelper.ValidateNonNullArgument(cadDrawingService);
            _pdfDrawingService = cadDrawingService;
            // Marks the drawing as not yet calibrated; ImportCADDrawing substitutes 0.001
            // meanwhile.
            _ratio = double.NaN;
            InitSceneViewer();
            // CanOK, CanSelectAllLayers and CanDeselectLayers read IsBusyState, so commands are
            // re-evaluated whenever it changes.
            RefreshCommandsOnPropertyChange(nameof(IsBusyState));
        }

        public override void Clear()
        {
            base.Clear();
            // The host is disposed only after base.Clear has run.
            SceneViewerHost.Dispose();
        }

        protected override async void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            switch (propertyName)
            {
                case nameof(RenderWindowFactoryContext):
                    // Each context change builds another render window and adds a new snapper,
                    // measurement and trackball to the host's observers.
                    InitSceneViewer();
                    break;
                case nameof(SceneNode):
                    // Nodes whose bounding box is null are still assigned to the scene, but the
                    // zoom and the size text are left untouched.
                    SceneViewerHost.Scene = SceneNode;
                    var bb = SceneNode?.GlobalBoundingBox;
                    if (bb != null)
                    {
                        SceneViewerHost.CurrentRenderWindow.SceneViewer.Zoom(bb, SizeModes3D.LARGER | SizeModes3D.FROM_SIZE1, SceneViewerHost.CurrentRenderWindow.Host.AspectRatio);
                        var size = bb.Size;
                        var quality = GetDimensionsQuality();
                        var format = GetDimensionsFormat();
                        // Sizes are read as meters and converted into the display quality. For
                        // example, a width of 0.42 m shown in meters with "0.##" becomes "0.42",
                        // or "?" while uncalibrated.
                        var x1 = ToString(size.X1.Convert(Base.Meter, quality), format);
                        var x2 = ToString(size.X2.Convert(Base.Meter, quality), format);
                        var x3 = ToString(size.X3.Convert(Base.Meter, quality), format);
                        ContentSizeText = $"{x1} x {x2} x {x3} [{quality.Shortcut}]";
                    }
                    break;
                case nameof(CurrentPage):
                    // DoOnPropertyChanged is async void, so the busy text covers the await and is
                    // cleared only after the reload has finished or failed silently.
                    IsBusyState = ResourceValue<string>.GetValue("ReadingDrawing");
                    await ReloadSceneNode();
                    IsBusyState = null;
                    break;
            }
        }

        protected override void InitCommands()
        {
            Commands.AddCancelCommand(Cancel);
            Commands.Add(OK, CanOK, nameof(OK), ResourceValue<string>.GetValue(nameof(OK)));
            Commands.Add<ISceneNodeLayer>(ToggleLayerVisibility, null, nameof(ToggleLayerVisibility), nameof(ToggleLayerVisibility));
            Commands.Add(SelectAllLayers, CanSelectAllLayers, nameof(SelectAllLayers), ResourceValue<string>.GetValue(nameof(SelectAllLayers)));
            Commands.Add(DeselectLayers, CanDeselectLayers, nameof(DeselectLayers), ResourceValue<string>.GetValue(nameof(DeselectLayers)));
            Commands.Add(Measure, CanMeasure, nameof(Measure), ResourceValue<string>.GetValue("MeasureEdge"));
        }

        public bool SelectFile()
        {
            var data = new OpenDialogData(ApplicationInfo.Instance?.Name, FilesFilter);
            var result = NavigationService.Current.ShowOpenDialog(data);
            // A cancelled dialog leaves the current path and page unchanged.
            if (result.IsNullOrEmpty())
            {
                return false;
            }
            var previousPath = _path;
            _path = result[0];

            try
            {
                PagesCount = _pdfDrawingService.GetPagesCount(Path);
                // The change flag compares against the previous page. Stepping through -1, which
                // reloads to an empty scene, makes setting 1 a real change even when page 1 was
                // already shown, so the new file's first page is read.
                CurrentPage = -1;
                CurrentPage = 1;
            }
            catch
            {
                // Only a failure in GetPagesCount or the page setters lands here, because import
                // failures are swallowed in ReloadSceneNode. The earlier path is then restored.
                _path = previousPath;
                return false;
            }

            return true;
        }

        private void Cancel()
        {
            NavigateBack(false);
        }

        private bool CanDeselectLayers()
        {
            return IsBusyState == null && Layers?.Length > 0;
        }

        private bool CanOK()
        {
            // Requiring a non-NaN ratio means OK is only possible after a successful measurement
            // calibration.
            return IsBusyState == null && SceneNode != null && !double.IsNaN(_ratio);
        }

        private bool CanSelectAllLayers()
        {
            return IsBusyState == null && Layers?.Length > 0;
        }

        private void DeselectLayers()
        {
            if (!CanDeselectLayers())
            {
                return;
            }

            foreach (var layer in Layers)
            {
                layer.IsVisible = false;
            }
        }

        private async Task OK()
        {
            IsBusyState = ResourceValue<string>.GetValue("PreparingDataForImport");
            // The layer list and the displayed scene are dropped before the final import with the
            // calibrated ratio, so the dialog closes with the freshly read node in SceneNode.
            Layers = null;
            SceneViewerHost.Scene = null;

            await ReloadSceneNode();

            IsBusyState = null;
            NavigateBack(true);
        }

        private async Task ReloadSceneNode()
        {
            try
            {
                // Pages are 1-based, so -1, 0 or any page past PagesCount clear the node and
                // layers instead of importing.
                if (CurrentPage >= 1 && CurrentPage <= PagesCount)
                {
                    // Setting SceneNode fires DoOnPropertyChanged, which shows and sizes the node
                    // before the layers are collected.
                    SceneNode = await ImportCADDrawing(Path, CurrentPage);
                    Layers = GetLayers(SceneNode);
                }
                else
                {
                    // On an import exception the catch below swallows it, and SceneNode and Layers
                    // keep their previous values.
                    SceneNode = null;
                    Layers = null;
                }
            }
            catch
            {
                // nothing to do
            }
        }

        private void SelectAllLayers()
        {
            if (!CanSelectAllLayers())
            {
                return;
            }

            foreach (var layer in Layers)
            {
                layer.IsVisible = true;
            }
        }

        private void ToggleLayerVisibility(ISceneNodeLayer layer)
        {
            if (layer != null)
            {
                layer.IsVisible = !layer.IsVisible;
            }
        }

        private bool CanMeasure()
        {
            return SceneNode != null;
        }

        private void Measure()
        {
            // First picks the earliest DistanceMeasurement added by InitSceneViewer and throws if
            // none was added, for example when no render window was created.
            var measurement = SceneViewerHost.Observers.OfType<DistanceMeasurement>().First();
            // The measurement shows values in the same format and quality as the content size
            // text.
            measurement.StringFormat = ContentSizeNumberFormat;
            measurement.DisplayQuality = ContentSizeQuality;
            // Removing before adding keeps a single subscription when Measure is invoked
            // repeatedly.
            measurement.PropertyChanged -= OnMeasurementPropertyChanged;
            measurement.PropertyChanged += OnMeasurementPropertyChanged;
            measurement.IsEnabled = true;
        }

        private async void OnMeasurementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var measurement = sender as DistanceMeasurement;
            var propertyName = e.SinglePropertyName();
            // IsEnabled turning false marks a finished measurement, since AutoRestart is off. The
            // handler detaches itself so that a later Measure starts from a clean subscription.
            if (!measurement.IsEnabled && propertyName == nameof(DistanceMeasurement.IsEnabled))
            {
                measurement.PropertyChanged -= OnMeasurementPropertyChanged;
                var distance = measurement.GetDistance();
                // Zero, negative or NaN distances mean no usable measurement, so no prompt is
                // shown.
                if (distance > 0 && !double.IsNaN(distance))
                {
                    // These metadata entries are keyed by the shared ModelProperty, so the
                    // expected-distance editor displays its value with the same format and quality
                    // as this dialog.
                    Metadata.NumberFormat[SimpleViewModelBase<double>.ModelProperty.Metadata] = GetDimensionsFormat();
                    Metadata.DisplayQuality[SimpleViewModelBase<double>.ModelProperty.Metadata] = GetDimensionsQuality();
                    var vm = new ExpectedDistanceViewModel() { Model = distance };
                    NavigationService.Current.NavigateTo(vm);
                    // Model is read straight after NavigateTo returns, so the entered distance
                    // must be in place by then.
                    var newDistance = vm.Model;
                    if (newDistance > 0 && !double.IsNaN(newDistance))
                    {
                        // The ratio scales the node's stored drawing ratio by entered over
                        // measured length. For example, measured 0.05, entered 2.5 and stored
                        // 0.001 give 2.5 / 0.05 * 0.001 = 0.05.
                        _ratio = newDistance / distance * _pdfDrawingService.GetDrawingRatio(_sceneNode);
                        await ReloadSceneNode();
                    }
                    vm.Clear();
                }
            }
            else if (measurement.IsEnabled)
            {
                // While measuring, the measurement's prompt text is mirrored into
                // ManipulatorMessage.
                if (propertyName == nameof(DistanceMeasurement.Message) || propertyName == nameof(DistanceMeasurement.IsEnabled))
                {
                    ManipulatorMessage = measurement.Message;
                }
            }
        }

        private async Task<ISceneNode<Vector3>> ImportCADDrawing(string path, int page)
        {
            // Uncalibrated imports use 0.001 as a provisional ratio.
            var ratio = double.IsNaN(_ratio) ? 0.001 : _ratio;
            // All inputs are passed as one tuple, so the import lambda reads only its argument and
            // not fields of this instance.
            var node = await LorsaRa.Common.Helper.ProcessAsync((path, _pdfDrawingService, page, ratio), (d) =>
            {
                return d._pdfDrawingService.ImportPDFDrawing(d.path, d.page, null, d.ratio);
            });
            // The ratio is stored on the node so that a later calibration can read it back with
            // GetDrawingRatio.
            _pdfDrawingService.SetDrawingRatio(node, ratio);
            return node;
        }

        private void InitSceneViewer()
        {
            var renderWindow = RenderWindowFactory<Vector3>.Instance.CreateRenderWindow(SceneViewerHost, RenderWindowFactoryContext);
            if (renderWindow != null)
            {
                var camera = new OrthographicCameraNode(Vector3.Zero, Vector3.E2Negated, Vector3.E3Negated, 0.5, 1 / 8d, 1000);
                renderWindow.SceneViewer.Camera = camera;
                renderWindow.SceneViewer.Padding = new Vector3(0.05);
                // This predicate is how the layer commands act on the view: nodes without a layer
                // are always drawn, and others only while their layer is visible.
                renderWindow.SceneViewer.VisibleNodePredicate = (node) => node.Layer == null || node.Layer.IsVisible;
                SceneViewerHost.AddRenderWindow(renderWindow);
                // In manual mode, zooming happens only in the SceneNode change handler and in
                // ResetTrackball.
                SceneViewerHost.ContentViewMode = ContentViewMode.Manual;

                var snapper = new Snapper()
                {
                    IsEnabled = true,
                    EnabledSnapTypes = SnapPointType.ALL,
                };
                snapper.Subscribe(SceneViewerHost);
                SceneViewerHost.Observers.Add(snapper);

                // With AutoRestart off, the measurement disables itself after one distance, which
                // OnMeasurementPropertyChanged treats as completion.
                var measurment = new DistanceMeasurement() { AutoRestart = false };
                measurment.Subscribe(SceneViewerHost);
                SceneViewerHost.Observers.Add(measurment);

                _trackball = new Trackball();
                // Only orbiting and panning are allowed for this trackball.
                _trackball.AllowedModes.Clear();
                _trackball.AllowedModes.Add(TrackballModes.Orbit);
                _trackball.AllowedModes.Add(TrackballModes.Pan);
                _trackball.Subscribe(SceneViewerHost);
                _trackball.TransformChanged += OnTrackballTransformChanged;
                _trackball.IsEnabled = true;
            }
        }

        private void OnTrackballTransformChanged(object sender, EventArgs e)
        {
            var camera = SceneViewerHost?.CurrentRenderWindow?.SceneViewer?.Camera;
            if (camera == null)
            {
                return;
            }

            // The inverse trackball transform is prepended to the camera's existing
            // transformation, so camera moves accumulate across drags.
            var t = _trackball.Transform.Inverse;
            if (camera.Transformation != null)
            {
                camera.Transformation = camera.Transformation.Prepend(t);
            }
            else
            {
                camera.Transformation = t;
            }

            // After each drag the view is re-zoomed and the trackball re-centred, so the next
            // transform is relative to the updated camera.
            ResetTrackball(SceneViewerHost?.CurrentRenderWindow?.SceneViewer);
        }

        private void ResetTrackball(ISceneViewer<Vector3> sceneViewer)
        {
            var bb = SceneViewerHost.Scene?.GlobalBoundingBox;
            if (bb != null)
            {
                sceneViewer.Zoom(bb, SizeModes3D.FROM_SIZE3, sceneViewer.RenderWindowHost.AspectRatio);
                var center = Vector3.Zero;
                // The origin is transformed by the camera view. Its distance along E3 sets the
                // trackball working plane, and the transformed point becomes the rotation centre.
                sceneViewer.Camera.View.TransformPoint(ref center);
                _trackball.SetWorkingPlane(Vector3.E3, System.Math.Abs(Vector3.E3.DotProduct(center)));
                _trackball.Center = center;
            }
        }

        private IQuality GetDimensionsQuality()
        {
            return ContentSizeQuality ?? Base.Meter;
        }

        private string GetDimensionsFormat()
        {
            return ContentSizeNumberFormat ?? "0.##";
        }

        private static ISceneNodeLayer[] GetLayers(ISceneNode<Vector3> node)
        {
            // A set removes layers shared by several nodes, and the array order follows the set's
            // enumeration.
            var layers = new HashSet<ISceneNodeLayer>();
            foreach (var child in node.ThisAndAllChildren())
            {
                if (child.Layer != null)
                {
                    layers.Add(child.Layer);
                }
            }
            return layers.ToArray();
        }

        private string ToString(double value, string format)
        {
            // Until calibration, every dimension prints as "?", so the size text reads "? x ? x ?"
            // followed by the unit shortcut.
            if (double.IsNaN(_ratio))
            {
                return "?";
            }
            return value.ToString(format);
        }
    }
}
