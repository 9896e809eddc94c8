/*
 * Connects a scene editor to the project's scenes and sets up the 2D drawing tools.
 * DoUpdateSceneFromProject shows the view model's own scene while an enclosure item is current,
 * carrying over nodes drawn in a temporary scene; otherwise it shows a per-view temporary scene
 * whose property changes go to the action stack. InitNodeFactories registers line, polyline,
 * rectangle, ellipse, point, dimension and text factories; they add finished nodes through
 * AddNodeToProject and report state to OnNodeFactoryPropertyChanged. That handler makes an enabled
 * factory active, disables the other observers, arms edge-triggered camera moves and wraps each
 * edited node in an undo transaction. Trackball changes are turned into camera transforms.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Modelling.Scene.Animations.D2;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using CalreLor.Core;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FontStyles = LorsaRa.Modelling.Materials.FontStyles;
using FontWeights = LorsaRa.Modelling.Materials.FontWeights;

namespace CalreLor.Core.Project
{
    public abstract partial class ProjectViewViewModel
        : SimpleViewModelBase<Project>,
        IWeakEventListener
    {
        /// <summary>
        /// Picks the scene the editor shows. With no editor it does nothing; with no model or no
        /// project view model it clears the editor's scene. Observation of any earlier temporary
        /// scene is stopped before a new scene is chosen.
        /// </summary>
        protected virtual void DoUpdateSceneFromProject()
        {
            if (_sceneEditor == null)
            {
                return;
            }
            StopObservingTmpScene();
            Project project = Model;
            if (project.IsNull())
            {
                _sceneEditor.Scene = null;
                return;
            }
            ProjectViewModel viewModel = _projectViewModel;
            if (viewModel == null)
            {
                _sceneEditor.Scene = null;
                return;
            }

            // The view kind selects which temporary scene the project keeps: Scheme by default,
            // Model for the front view and ThreePoleScheme for the three-pole scheme.
            ProjectView projectView = ProjectView.Scheme;
            if (this is FrontViewViewModel)
            {
                projectView = ProjectView.Model;
            }
            else if (this is ThreePoleSchemeViewModel)
            {
                projectView = ProjectView.ThreePoleScheme;
            }

            if (project.EnclosureItems.Current != null)
            {
                // Removing the handler before adding it keeps a single subscription however often
                // this method runs.
                project.EnclosureItems.Current.SelectedItems.CollectionChanged -= OnSelectedItemsCollectionChanged;
                project.EnclosureItems.Current.SelectedItems.CollectionChanged += OnSelectedItemsCollectionChanged;

                var scene = _sceneEditor.Scene;

                var viewScene = viewModel.GetScene(this);
                if (!viewScene.IsNull() && !scene.IsNull())
                {
                    // If the editor still shows the temporary scene, its children are added to the
                    // view scene so shapes drawn before an item became current are kept. This is
                    // skipped while a redo is running. ToArray takes a snapshot of the children
                    // before they are added.
                    if (object.Equals(scene.Tag, "TempScene"))
                    {
                        if (!project.ActionStack.IsRedoInProgress())
                        {
                            viewScene.Children.Add(scene.Children.ToArray());
                        }
                    }
                }
                _sceneEditor.Scene = viewScene;

                // clear tmp scene to recreate
                project.ClearTmpScene(projectView);
            }
            else
            {
                var tmpScene = project.GetOrCreateTmpSceneNode(projectView);
                // Edits in the temporary scene are recorded on the action stack through
                // OnTmpScenePropertyChanged.
                tmpScene.PropertyChanged += OnTmpScenePropertyChanged;

                _sceneEditor.Scene = tmpScene;
            }
        }

        protected void OnSceneEditorMouseLeftButtonDoubleClick(object sender, EventArgs e)
        {
            if (_sceneEditor == null)
            {
                return;
            }
            // Double-click passes the current selection to the "ShowDetails" command.
            ExecuteCommand("ShowDetails", _sceneEditor.SceneManager.SelectedNodes);
        }

        protected virtual ActionStack InitActionStack()
        {
            // Returns null when the project view model has no model.
            return _projectViewModel.Model?.ActionStack;
        }

        protected virtual bool CanTransformNodes(IList<ISceneNode<Vector2>> nodes)
        {
            // The base class lets every node be transformed; subclasses override this to restrict
            // it.
            return true;
        }

        /// <summary>
        /// Lazy iterator that yields two new nodes on each enumeration. The first is a horizontal
        /// line tagged with text; the second is an italic label at the line's start. For example,
        /// length 2 and yOffset 0.5 give a line from (0, 0.5) to (2, 0.5) and a label translated to
        /// (0, 0.5).
        /// </summary>
        protected IEnumerable<ISceneNode<Vector2>> CreateLineNode(double length, double yOffset, string text,
            IMaterial<Vector2> lineMaterial = null)
        {
            // vonal: the busbar of the phases in text, tagged with them, one row per yOffset
            var assemblyLineNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(Vector2.Create(0, yOffset), Vector2.Create(length, yOffset)),
                lineMaterial ?? Helper.CreateCurveMaterial(DefaultColor));
            assemblyLineNode.DP.SetValueFast(Helper.PhaseWireTagProperty, text);
            yield return assemblyLineNode;

            // text
            var layoutPosition = new TextNode(text, Helper.CreateTextMaterial(10, "Arial", RelativePositions.LineDown, FontStyles.Italic,
                FontWeights.Normal, Alignment.Center, DefaultColor));
            layoutPosition.Transformation = MatrixD2.Translation(Vector2.Create(0, yOffset));
            yield return layoutPosition;
        }

        protected virtual TextMaterial<Vector2> CloneTextMaterial(RelativePositions anchor = RelativePositions.LineDown)
        {
            // Each call builds a new material, so nodes never share one instance. Unlike the line
            // labels, this text is upright.
            return Helper.CreateTextMaterial(10, "Arial", anchor, FontStyles.Normal,
                FontWeights.Normal, Alignment.Center,
                DefaultColor);
        }

        /// <summary>
        /// Each factory sits in its own block so the variable name can be reused. Line, polyline,
        /// rectangle and ellipse clone their geometry when a manipulation node moves and get no
        /// material creator; the point factory gets a default point material instead.
        /// </summary>
        protected virtual void InitNodeFactories()
        {
            {
                var lineFactory = new LineNodeFactory() { AutoReset = true };
                lineFactory.CloneGeometryOnManipulationNodeMove = true;
                AddGeometryNodeFactory(lineFactory, null);
            }

            {
                var polylineFactory = new PolylineNodeFactory() { AutoReset = true };
                polylineFactory.CloneGeometryOnManipulationNodeMove = true;
                AddGeometryNodeFactory(polylineFactory, null);
            }

            {
                var factory = new RectangleNodeFactory() { AutoReset = true };
                factory.CloneGeometryOnManipulationNodeMove = true;
                AddGeometryNodeFactory(factory, null);
            }

            {
                var factory = new EllipseNodeFactory() { AutoReset = true };
                factory.CloneGeometryOnManipulationNodeMove = true;
                AddGeometryNodeFactory(factory, null);
            }

            {
                var factory = new PointNodeFactory() { AutoReset = true };
                AddGeometryNodeFactory(factory, () => Helper.CreateDefaultPointMaterial(DefaultColor));
            }

            {
                // The dimension factory is wired by hand rather than through
                // AddGeometryNodeFactory so it can also set text and dimension materials. Its text
                // sits to the right of the line, the end size is 0.005 and the corner offset is
                // 0.001 scene units.
                var factory = new Dimension2Factory() { AutoReset = true };
                factory.AddNodeToEditor = AddNodeToProject;
                factory.CreateTextMaterial = () => CloneTextMaterial(RelativePositions.LineRight);
                factory.CreateMaterial = () => Helper.CreateDimensionMaterial(DefaultColor);
                factory.DimensionEnd = DimensionEnd.Thin;
                factory.DimensionEndSize = 5 / 1000.0;
                factory.CornersOffset = 1 / 1000.0;
                factory.PropertyChanged += OnNodeFactoryPropertyChanged;
                factory.EditorData.PointConfirmed += OnEditorDataPointChanged;
                factory.ManipulationNodeTemplate = Helper.ManipulationNodeTemplate;
                _observers.Add(factory);
            }

            {
                // The text factory gets neither a PointConfirmed handler nor a manipulation node
                // template.
                var factory = new TextNodeFactory() { AutoReset = true };
                factory.AddNodeToEditor = AddNodeToProject;
                factory.CreateMaterial = () => CloneTextMaterial();
                factory.PropertyChanged += OnNodeFactoryPropertyChanged;
                _observers.Add(factory);
            }
        }

        /// <summary>
        /// Shared wiring for geometry factories. Nodes are added through AddNodeToProject, state
        /// changes reach OnNodeFactoryPropertyChanged, and the factory joins _observers so it can
        /// be disabled when another tool starts.
        /// </summary>
        protected void AddGeometryNodeFactory<T>(GeometryNodeFactory<T> factory, Func<IMaterial<Vector2>> createMaterial)
            where T : class, IModellingGeometry<Vector2>
        {
            factory.AddNodeToEditor = AddNodeToProject;
            factory.CreateMaterial = createMaterial;
            factory.PropertyChanged += OnNodeFactoryPropertyChanged;
            factory.EditorData.PointConfirmed += OnEditorDataPointChanged;
            factory.ManipulationNodeTemplate = Helper.ManipulationNodeTemplate;
            _observers.Add(factory);
        }

        /// <summary>
        /// Attached only while a factory is enabled, and reacts only to cursor moves. Each move
        /// cancels any pending camera move. If the cursor is within _borderSize of an edge and
        /// moves are armed, it waits 500 before calling OnTimerElapsed and then disarms. For
        /// example, with a border of 20 and a width of 800, X1 = 790 gives 810 &gt; 800, which
        /// counts as the border zone.
        /// </summary>
        protected virtual async void OnSceneEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SceneEditor.CursorPositionOnViewport))
            {
                return;
            }
            CancelPenndingCameraMove();
            var editor = sender as SceneEditor;
            if (editor.IsNull())
            {
                return;
            }

            var window = editor.CurrentRenderWindow;
            if (window.IsNull())
            {
                return;
            }

            var pos = editor.CursorPositionOnViewport;
            var size = window.Host.Size;

            if (pos.X1 < _borderSize || pos.X1 + _borderSize > size.Width ||
                pos.X2 < _borderSize || pos.X2 + _borderSize > size.Height)
            {
                if (_canMoveCameraDuringModeling)
                {
                    _cameraMoveCancellationTokenSource = new CancellationTokenSource();
                    try
                    {
                        await Task.Delay(500, _cameraMoveCancellationTokenSource.Token);
                    }
                    catch(Exception ex)
                    {
                        // A cancelled wait ends the handler. Any other exception is swallowed, and
                        // the camera move still happens.
                        if(ex is OperationCanceledException)
                        {
                            return;
                        }
                    }

                    OnTimerElapsed(null);
                    _canMoveCameraDuringModeling = false;
                }
            }
            else
            {
                // Moving back into the inner area re-arms the edge move, so one move happens per
                // visit to the border.
                _canMoveCameraDuringModeling = true;
            }
        }

        /// <summary>
        /// Hook with an empty default body for subclasses.
        /// </summary>
        protected virtual void OnNodeAutoDeployed(ISceneNode<Vector2> sceneNode)
        {
        }

        protected virtual void InitSceneManagerPredicates()
        {
            // stop at nodes whose parent is selected, at component root nodes and at nodes outside any component
            _sceneEditor.SceneManager.NodeTranversalEndPredicate = (n =>
                _sceneEditor.SceneManager.SelectedNodes.Contains(n.Parent) ||
                (CalreLor.Core.Helper.FindComponentRootNode(n) is var r && (r == n || r == null)));

            // when sceneNode is a GroupNode then we should transform this node and not its children
            _sceneEditor.SceneManager.NodeTranversalStartPredicate = (n => n is GroupNode<Vector2>);
        }

        protected virtual Translator CreateTranslator()
        {
            // Overridable so subclasses can supply their own translator.
            return new Translator();
        }

        private void OnActiveFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be an ObservableWithStateMachine; disabling it clears ActiveFactory.
            if (e.PropertyName == nameof(ObserverBase<Vector2>.IsEnabled) &&
                !(sender as ObservableWithStateMachine<Vector2>).IsEnabled)
            {
                ActiveFactory = null;
            }
        }

        private void OnTmpScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does nothing when there is no action stack.
            ActionStack?.AddActionFromEvent(this, e);
        }

        private void OnTrackballTransformChanged(object sender, EventArgs e)
        {
            var trackball = sender as Trackball;
            MatrixD2 transform;
            // If the trackball transform cannot be inverted, the change is ignored.
            try
            {
                transform = trackball.Transform.Inverse;
            }
            catch
            {
                return;
            }

            var viewer = _sceneEditor.CurrentRenderWindow.SceneViewer;
            var camera = viewer.Camera;

            if (camera.Transformation is not null)
            {
                // In ViewCenter mode the new transform is combined with the target of a running
                // camera animation when one exists, so quick successive drags build on where the
                // camera is heading. The old animation is then replaced by one of length 125. In
                // other modes the transform is prepended at once.
                if (_trackball.ActiveMode == TrackballModes.ViewCenter)
                {
                    var animation = _animationManager.GetObjectAnimation<SceneNodeTransformationAnimation>(camera);
                    if (animation is not null)
                    {
                        transform.Append(animation.TransformationAnimation.TargetValue);
                        _animationManager.RemoveAnimations(camera);
                    }
                    else
                    {
                        var cameraTransform = camera.Transformation.AsOrValue<MatrixD2>(MatrixD2.Identity);
                        transform.Append(cameraTransform);
                    }
                    _animationManager.AddAnimation(new SceneNodeTransformationAnimation(camera, transform, 125));
                }
                else
                {
                    viewer.Camera.Transformation = viewer.Camera.Transformation.Prepend(transform);
                }
            }
            else
            {
                // A camera with no transformation simply takes the inverse.
                camera.Transformation = transform;
            }

            // Re-centres the trackball after every change so the next drag pivots around the
            // scene.
            ResetTrackball(viewer, camera);
        }

        private void ResetTrackball(ISceneViewer<Vector2> sceneViewer, ICameraNode<Vector2> cameraNode = null)
        {
            // Puts the trackball centre at the bounding box's Position, mapped into camera view
            // space when the camera has a View. Nothing happens when the scene has no bounding
            // box.
            var sceneBoundingBox = sceneViewer.SceneBoundingBox;

            if (sceneBoundingBox is null)
                return;

            if (cameraNode is null)
                cameraNode = sceneViewer.Camera;

            Vector2 sceneBBCenter = sceneBoundingBox.Position;

            if (cameraNode.View is not null)
                cameraNode.View.TransformPoint(ref sceneBBCenter);

            _trackball.Center = sceneBBCenter;
        }

        private void AddNodeToProject(ISceneNode<Vector2> sceneNode, ISceneManager<Vector2> sceneManager)
        {
            // Factories call this when a node is done; it is ignored when the editor has no scene
            // or the view model has no model. Nodes go directly under the scene root.
            if (_sceneEditor?.Scene?.Children == null ||
                Model.IsNull())
            {
                return;
            }

            _sceneEditor.Scene.Children.Add(sceneNode);
        }

        private void OnNodeFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var factory = sender as SceneNodeFactory<Vector2>;
            var editor = factory.Observable as SceneEditor;
            // When a factory is enabled, it becomes the active tool, the other observers are
            // disabled, the editor's cursor is watched for edge moves and BVH regeneration is
            // suppressed. Disabling reverses each of these steps.
            if (e.PropertyName == nameof(factory.IsEnabled))
            {
                if (factory.IsEnabled)
                {
                    factory.ModellingFinished += OnFactoryModellingFinished;
                    ActiveFactory = factory;
                    DisableOtherObservers(factory, true);
                    editor.PropertyChanged += OnSceneEditorPropertyChanged;
                    // Starts disarmed, so a tool started with the cursor at an edge does not move
                    // the camera until the cursor has left the border once.
                    _canMoveCameraDuringModeling = false;

                    SuppressBVHRegeneration();
                }
                else
                {
                    factory.ModellingFinished -= OnFactoryModellingFinished;
                    editor.PropertyChanged -= OnSceneEditorPropertyChanged;
                    // ActiveFactory is cleared only if it is this factory, because another factory
                    // may already have taken over.
                    if (ReferenceEquals(ActiveFactory, factory))
                    {
                        ActiveFactory = null;
                    }
                    PopIsEnabledOnObservers(factory);

                    DisposeBVHSuppressHelper();
                }
            }
            else if (e.PropertyName == nameof(factory.EditedNode))
            {
                // This is the node the factory has just started editing; a
                // non-null value opens one undo transaction that spans the whole shape being
                // drawn.
                var editedNode = factory.EditedNode;
                if (!editedNode.IsNull())
                {
                    ActionStack.BeginTransaction(factory.Name);
                    // In the begin state, new rectangles and ellipses are switched to border mode.
                    if (factory.StateMachine.State == ObservableWithStateMachine<Vector2>.BeginState)
                    {
                        if (editedNode is GeometryNode<Rectangle>)
                        {
                            ((editedNode as GeometryNode<Rectangle>).Geometry).Mode = GeometryWithBorderModes.Border;
                        }
                        else if (editedNode is GeometryNode<Ellipse>)
                        {
                            ((editedNode as GeometryNode<Ellipse>).Geometry).Mode = GeometryWithBorderModes.Border;
                        }
                    }

                    // Selecting the edited node lets manipulation handles and details follow it.
                    _sceneEditor.SceneManager.SelectedNodes.SetFrom(editedNode);
                }
                else
                {
                    // The old value comes from the library's extended event args. A node that
                    // never got a parent was not added to the scene, so its transaction is
                    // discarded. Otherwise the transaction is ended and kept as one undo step.
                    var previousNode = (e as LorsaRa.Common.Events.PropertyChangedEventArgs).OldValue as ISceneNode<Vector2>;
                    if (!previousNode.IsNull())
                    {
                        if (previousNode.Parent.IsNull())
                        {
                            ActionStack.DiscardCurrentTransaction();
                        }
                        else
                        {
                            ActionStack.EndTransaction();
                        }
                    }
                }
            }
        }
    }
}
