/*
 * Registers the view model's commands, starts drawing factories and the automatic numbering view,
 * decides whether a product symbol may be dragged, and computes translations that place one
 * bounding box against another. Dragging runs as a cycle. AddAndStartDrag opens an action
 * transaction, adds and selects the nodes, hides them from the snapper and starts the translator.
 * OnTranslatorEnabled and OnTranslatorDisabled then switch the selector, the snapper's ignore
 * list, the scene editor listener and BVH suppression on and off as a pair. Model changes move
 * listeners to the new project's enclosure items, rebuild the scene and zoom to fit it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF;
using LorsaRa.Products;
using CalreLor.Core.AutomaticNumbering;

namespace CalreLor.Core.Project
{
    public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
    {
        /// <summary>
        /// Each registration pairs an execute handler, a can-execute handler (null where none is
        /// given), a command key and a localized label. The key is how a command is found again;
        /// UpdateSceneFromProject runs "ZoomAll" by that key.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(OnDxfExport, OnCanDxfExport, "DxfExport", ResourceValue<string>.GetValue("DxfExport"));
            Commands.AddRemoveCommand(OnRemove, OnCanRemove);


            Commands.Add<object>(OnShowDetails, OnCanShowDetails,
                                                "ShowDetails",
                                                ResourceValue<string>.GetValue("ShowDetails"));
                                                
            Commands.Add(OnAddLine, null, "LineTwoPoints", ResourceValue<string>.GetValue("Line"));

            Commands.Add(OnAddPolyline, null, "PolylineByPoints", ResourceValue<string>.GetValue("Polyline"));

            Commands.Add(OnAddRectangle, null, "RectangleTwoCorners", ResourceValue<string>.GetValue("Rectangle"));

            Commands.Add(OnAddEllipse, null, "EllipseTwoCorners", ResourceValue<string>.GetValue("Ellipse"));

            Commands.Add(OnAddText, null, "Text", ResourceValue<string>.GetValue("Text"));

            Commands.Add(OnAddPoint, null, "Point", ResourceValue<string>.GetValue("Point"));

            Commands.Add(OnAddDimension2, null, "Dimension2", ResourceValue<string>.GetValue("Dimension"));
            Commands.Add(OnAutomaticNumbering, null, "AutomaticNumbering", ResourceValue<string>.GetValue("AutomaticNumbering"));



            Commands.Add(OnImportImage, null, "ImportImage", ResourceValue<string>.GetValue("ImportImage"));
            Commands.Add(OnAutoZoom, null, "ZoomAll", ResourceValue<string>.GetValue("AutoZoomCamera"));
            Commands.Add(OnZoomIn, null, "ZoomIn", ResourceValue<string>.GetValue("ZoomIn"));
            Commands.Add(OnZoomOut, null, "ZoomOut", ResourceValue<string>.GetValue("ZoomOut"));
            // Both rotation commands share OnCanRotate, so they are enabled or disabled together.
            Commands.Add(OnRotateLeft, OnCanRotate, "RotateLeft", ResourceValue<string>.GetValue("RotateLeft"));
            Commands.Add(OnRotateRight, OnCanRotate, "RotateRight", ResourceValue<string>.GetValue("RotateRight"));
            Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Cancel"));

            Commands.Add(OnTranslate, OnCanTranslate, "Translate", ResourceValue<string>.GetValue("Translate"));
            
            Commands.Add(OnAddWindow, OnCanAddWindow, "AddWindow", ResourceValue<string>.GetValue("AddWindow"));
            // The command key is "RemoveWindow", but its label comes from the "HideWindow"
            // resource.
            Commands.Add(OnRemoveWindow, OnCanRemoveWindow, "RemoveWindow", ResourceValue<string>.GetValue("HideWindow"));

            Commands.Add(OnEditBlock, CanEditBlock, "EditBlock", ResourceValue<string>.GetValue("EditBlock"));
        }

        /// <summary>
        /// The base implementation does nothing, so derived view models override it to react to
        /// nodes added by dragging.
        /// </summary>
        protected virtual void OnNodesAddedToScene(List<ISceneNode<Vector2>> draggedNodes)
        {
            
        }

        #region AddCommands
        /// <summary>
        /// Each add command only switches on its node factory; the node is created later, through
        /// the factory's own interaction.
        /// </summary>
        private void OnAddEllipse()
        {
            EnableFactory<EllipseNodeFactory>();
        }

        private void OnAddText()
        {
            EnableFactory<TextNodeFactory>();
        }

        private void OnAddPoint()
        {
            EnableFactory<PointNodeFactory>();
        }

        /// <summary>
        /// Builds the numbering view model and navigates to it. The current selection is numbered
        /// if there is one; otherwise every top-level child of the scene is numbered. SceneNode is
        /// set to the whole scene either way.
        /// </summary>
        private void OnAutomaticNumbering()
        {
            ViewModel vm = new ViewModel(Model);
            vm.Orientation = GetDefaultNumberingOrientation();
            if (!Editor.SceneManager.SelectedNodes.IsNullOrEmpty())
            {
                vm.SceneNodes = ViewModel.SelectSceneNodes(Editor.SceneManager.SelectedNodes);
            }
            else
            {
                vm.SceneNodes = ViewModel.SelectSceneNodes(Editor.SceneManager.Scene.Children);
            }
            vm.SceneNode = Editor.SceneManager.Scene;
            vm.SetStyleFromScene();
            // If the scene supplies no style, the first entry of Styles is used, so Styles must
            // not be empty at this point.
            if(vm.Style == null)
            {
                vm.Style = ViewModel.Styles[0];
            }
            // The prefix map is filled from the same node set that will be numbered, and the
            // resulting change list is handed to the view model.
            NotifyChangeList<PrefixItem> prefixChanges = new NotifyChangeList<PrefixItem>(false);
            ViewModel.InitializePrefixMap(vm.SceneNodes, prefixChanges);
            vm.PrefixChanges = prefixChanges;
            NavigationService.Current.NavigateTo(vm, true);
        }

        #endregion
        /// <summary>
        /// A cabinet outside the Scheme view is draggable only if none of its content items has an
        /// appearance node that already has a parent. A component with a parent that has
        /// appearances in this view is draggable only if that parent is a cabinet outside Scheme
        /// whose appearance nodes are all roots. Every other product, including a component with no
        /// such parent, returns true.
        /// </summary>
        public static Boolean CanDragSymbol(Product product, ProjectView projectView)
        {
            ValidationHelper.ValidateNonNullArgument(product, "product");
            if(Helper.IsCabinet(product) && projectView != ProjectView.Scheme)
            {
                List<ISceneNode<Vector2>> nodes = new List<ISceneNode<Vector2>>();
                // The node list is cleared after each item, so each check sees only the current
                // item's appearances, and the first parented node ends the loop with false.
                foreach(var item in product.AllContent())
                {
                    Helper.AddSceneNodeAppearances(item.Item, projectView, nodes);
                    if(nodes.Any(n => n.Parent != null))
                    {
                        return false;
                    }
                    nodes.Clear();
                }
                return true;
            }
            else if(product.Value<Boolean>(Helper.IsComponentProperty))
            {
                Product parentProduct;
                // If no parent with appearances is found, the branch is skipped and the method
                // falls through to true.
                if (product.HasParentWithApperances(projectView, out parentProduct))
                {
                    if(Helper.IsCabinet(parentProduct) && projectView != ProjectView.Scheme)
                    {
                        List<ISceneNode<Vector2>> nodes = new List<ISceneNode<Vector2>>();
                        Helper.AddSceneNodeAppearances(parentProduct, projectView, nodes);
                        if (nodes.All(a => a.Parent == null))
                        {
                            return true;
                        }       
                    }
                    return false;
                }   
            }
            return true;
        }
        #region Align methods
        /// <summary>
        /// Returns the shift that moves the right box against the side of the left box named by
        /// direction, with Position treated as the box centre. The other axis is set so the two
        /// centres line up. Either box being null gives a zero shift. Example for ToTheRight: left
        /// centre (0,0) with half size (2,1), right centre (10,5) with half size (1,1). The shift
        /// is (0-10+2+1, 0-5) = (-7,-5), so the right centre lands at (3,0) and its left edge meets
        /// the left box's right edge at 2.
        /// </summary>
        public static Vector2 GetAlignTranslation(IBoundingBox<Vector2> leftNodeBounding, IBoundingBox<Vector2> rightNodeBounding, Double gridAlignmentStep, OffsetDirection direction)
        {            
            if(leftNodeBounding == null || rightNodeBounding == null)
            {
                return Vector2.Zero;
            }
            var rightNodeBB = rightNodeBounding.Position;
            var leftNodeBB = leftNodeBounding.Position;
            Vector2 translation;
            if (direction == OffsetDirection.ToTheRight)
            {
                translation = new Vector2(leftNodeBB.X1 - rightNodeBB.X1 + leftNodeBounding.HalfSize.X1 + rightNodeBounding.HalfSize.X1, leftNodeBounding.Position.X2 - rightNodeBounding.Position.X2);
            }
            else if(direction == OffsetDirection.ToTheLeft)
            {
                // The right box's centre moves to the left box's left edge minus its own half
                // width, so its right edge touches that edge.
                translation = new Vector2(leftNodeBB.X1 - leftNodeBounding.HalfSize.X1 - rightNodeBB.X1 - rightNodeBounding.HalfSize.X1, leftNodeBounding.Position.X2 - rightNodeBounding.Position.X2);
            }
            else if(direction == OffsetDirection.Above)
            {
                translation = new Vector2(leftNodeBounding.Position.X1 - rightNodeBounding.Position.X1, leftNodeBB.X2 - rightNodeBB.X2 + leftNodeBounding.HalfSize.X2 + rightNodeBounding.HalfSize.X2);
            }
            else
            {
                // Any direction other than right, left or above falls here. The right box's top
                // edge is placed on the left box's bottom edge.
                translation = new Vector2(leftNodeBounding.Position.X1 - rightNodeBounding.Position.X1, (leftNodeBB.X2 - leftNodeBounding.HalfSize.X2) - (rightNodeBB.X2 + rightNodeBounding.HalfSize.X2));
            }

            // Only the axis of the offset is snapped, and it is always rounded up. For right and
            // left that axis is X, and for above and below it is Y.
            // Example: step 5 and a shift of 18 gives 20. A step of zero or below leaves the exact
            // value.
            if (gridAlignmentStep > 0)
            {
                if (direction == OffsetDirection.ToTheRight || direction == OffsetDirection.ToTheLeft)
                {
                    translation.X1 = Math.Ceiling(translation.X1 / gridAlignmentStep) * gridAlignmentStep;
                }
                else
                {
                    translation.X2 = Math.Ceiling(translation.X2 / gridAlignmentStep) * gridAlignmentStep;
                }
            }
            return translation;
        }

        /// <summary>
        /// Works on corners rather than centres. ToTheRight puts the moved box's minimum X on the
        /// base's maximum X and lines up the minimum Y values. Above puts its minimum Y on the
        /// base's maximum Y and lines up the minimum X values. Every other direction, ToTheLeft
        /// included, puts its maximum Y on the base's minimum Y. Example: base (0,0)-(10,4), moved
        /// (20,20)-(23,22), ToTheRight gives (-10,-20), which moves the moved box's minimum corner
        /// to (10,0).
        /// </summary>
        public static ITransformation<Vector2, Double> GetTransformation(IBoundingBox<Vector2> boundingBoxOfNodeThatWillBeMoved, IBoundingBox<Vector2> baseNodeBoundingBox, Boolean alignToSchemeGridStep, OffsetDirection direction)
        {
            Vector2 translation;
            if (direction == OffsetDirection.ToTheRight)
            {
                translation = new Vector2(baseNodeBoundingBox.MaxCorner.X1 - boundingBoxOfNodeThatWillBeMoved.MinCorner.X1, baseNodeBoundingBox.MinCorner.X2 - boundingBoxOfNodeThatWillBeMoved.MinCorner.X2);
            }
            else if (direction == OffsetDirection.Above)
            {
                translation = new Vector2(baseNodeBoundingBox.MinCorner.X1 - boundingBoxOfNodeThatWillBeMoved.MinCorner.X1, baseNodeBoundingBox.MaxCorner.X2 - boundingBoxOfNodeThatWillBeMoved.MinCorner.X2);
            }
            else
            {
                translation = new Vector2(baseNodeBoundingBox.MinCorner.X1 - boundingBoxOfNodeThatWillBeMoved.MinCorner.X1, baseNodeBoundingBox.MinCorner.X2 - boundingBoxOfNodeThatWillBeMoved.MaxCorner.X2);
            }

            // The grid step is read from application settings. Only ToTheRight rounds X; every
            // other direction rounds Y.
            if (alignToSchemeGridStep)
            {
                var gridStep = ApplicationSettings.Instance.GetValue<Double>(Helper.SchemeGridStepProperty);
                if (direction == OffsetDirection.ToTheRight)
                {
                    translation.X1 = LorsaRa.Common.Helper.CeilingToMultiple(translation.X1, gridStep);
                }
                else
                {
                    translation.X2 = LorsaRa.Common.Helper.CeilingToMultiple(translation.X2, gridStep);
                }
            }
            // The shift is returned wrapped as a 2D translation matrix.
            return MatrixD2.Translation(translation);
        }
        #endregion
        #region Drag and drop

        /// <summary>
        /// Does nothing without a scene or a model. The transaction is opened before the nodes are
        /// added, so the addition falls inside it, and it is kept in _actionTransaction.
        /// </summary>
        protected void AddAndStartDrag(IList<ISceneNode<Vector2>> sceneNodes, String transactionName)
        {
            var scene = _sceneEditor.Scene;
            if (scene.IsNull())
            {
                return;
            }
            if (Model.IsNull())
            {
                return;
            }
            DisableFactoriesAndPanTrackball();
            _actionTransaction = ActionStack.BeginTransaction(transactionName);
            scene.Children.Add(sceneNodes);
            // The new nodes become the selection because the translator moves the selected nodes.
            _sceneEditor.SceneManager.SelectedNodes.SetFrom(sceneNodes);

            for (int i = 0; i < sceneNodes.Count; ++i)
            {
                var node = sceneNodes[i];
                // Each dragged node and all of its children are added to the snapper's ignore
                // list, so the snapper leaves them out while they move. OnTranslatorDisabled
                // clears this list.
                _snapper.Settings.IgnoredNodes.Add(node.ThisAndAllChildren());
            }
            // The previous position is recorded before translation starts, so the first move is
            // measured from the current position.
            _translator.UpdatePreviousPosition();
            _translator.StartTranslatingSelectedNodes();

            _canMoveCameraDuringModeling = false;
        }
        
        /// <summary>
        /// Null if the editor, its current render window or that window's viewer is missing.
        /// </summary>
        protected virtual IBoundingBox<Vector2> AutoZoomBoundingBox
        {
            get
            {
                return _sceneEditor?.CurrentRenderWindow?.SceneViewer?.SceneBoundingBox;
            }
        }

        /// <summary>
        /// Ignores senders that are not 2D scene node factories; for those, the BVH is regenerated
        /// if regeneration had been suppressed.
        /// </summary>
        protected virtual void OnFactoryModellingFinished(object sender, EventArgs e)
        {
            if(sender.As<SceneNodeFactory<Vector2>>().IsNull())
            {
                return;
            }
            Editor.SceneManager.RegenerateBVHIfSuppressed();
        }
        /// <summary>
        /// Exposes _observers as a read-only sequence.
        /// </summary>
        protected IEnumerable<ObserverBase<Vector2>> Observers
        {
            get
            {
                return _observers;
            }
        }
        #endregion

        /// <summary>
        /// The base handling runs first. A PanCamera change clears the selection and copies the new
        /// value onto the trackball, so newValue must be a Boolean there.
        /// </summary>
        protected override void DoOnPropertyChanged(String propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if(propertyName == nameof(PanCamera))
            {
                var panTrackball = _panTrackball;
                if(panTrackball.IsNotNull())
                {
                    _sceneEditor.SceneManager.SelectedNodes.Clear();
                    panTrackball.IsEnabled = (Boolean)newValue;
                }
            }
            else if(propertyName == nameof(ActiveFactory))
            {
                // The PropertyChanged subscription moves from the old active factory to the new
                // one, so only the current factory reports changes. Values that do not implement
                // INotifyPropertyChanged are skipped.
                var oldFactory = oldValue.As<INotifyPropertyChanged>();
                if (oldFactory.IsNotNull())
                {
                    oldFactory.PropertyChanged -= OnActiveFactoryPropertyChanged;
                }
                var newFactory = newValue.As<INotifyPropertyChanged>();
                if (newFactory.IsNotNull())
                {
                    newFactory.PropertyChanged += OnActiveFactoryPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Vertical is the default numbering orientation; derived view models can return another.
        /// </summary>
        protected virtual Orientation GetDefaultNumberingOrientation()
        {
            return System.Windows.Controls.Orientation.Vertical;
        }

        #region NodesInScene

        /// <summary>
        /// Handlers are removed from the old project before any are added to the new one. The empty
        /// property name makes the weak listener receive every property change of EnclosureItems.
        /// </summary>
        protected override void OnModelChanged(Project newValue, Project oldValue)
        {
            base.OnModelChanged(newValue, oldValue);
            if (oldValue.IsNotNull())
            {
                if (oldValue.EnclosureItems?.Current != null)
                {
                    oldValue.EnclosureItems.Current.SelectedItems.CollectionChanged -= OnSelectedItemsCollectionChanged;
                }
                PropertyChangedEventManager.RemoveListener(oldValue.EnclosureItems, this, String.Empty);
            }
            if(newValue.IsNotNull())
            {
                PropertyChangedEventManager.AddListener(newValue.EnclosureItems, this, String.Empty);
                // The scene is rebuilt, and then zoomed, before the action stack switches to the
                // new project's stack.
                UpdateSceneFromProject();

                SetActionStackFromModel(newValue);
            }
        }

        /// <summary>
        /// A null project leaves ActionStack null.
        /// </summary>
        protected virtual void SetActionStackFromModel(Project project)
        {
            ActionStack = project?.ActionStack;
        }

        /// <summary>
        /// Reverses OnTranslatorEnabled. Observer states are restored and the editor listener is
        /// removed. The whole ignore list is cleared, including the nodes added by AddAndStartDrag.
        /// The selector is switched back on, BVH suppression ends and the drag flag is reset.
        /// </summary>
        protected virtual void OnTranslatorDisabled()
        {
            PopIsEnabledOnObservers(_translator);
            _sceneEditor.PropertyChanged -= OnSceneEditorPropertyChanged;
            _snapper.Settings.IgnoredNodes.Clear();
            _selector.IsEnabled = true;
            DisposeBVHSuppressHelper();
            _isDnD = false;
        }

        protected virtual void OnTranslatorEnabled()
        {
            // Highlighted nodes are moved only when there are some and all of them are roots.
            // Otherwise, including when any highlighted node has a parent, the selected nodes are
            // moved.
            if(_sceneEditor.SceneManager.HighlightedNodes.Count > 0)
            {
                //All highlighted nodes are root nodes -> we can 'move' all highlighted nodes
                if(_sceneEditor.SceneManager.HighlightedNodes.All(n => n.Parent == null))
                {
                    _translator.TranslatedNodes = _sceneEditor.SceneManager.HighlightedNodes.ToArray();
                }
                else
                {
                    _translator.TranslatedNodes = _sceneEditor.SceneManager.SelectedNodes.ToArray();
                }
            }
            else
            {
                _translator.TranslatedNodes = _sceneEditor.SceneManager.SelectedNodes.ToArray();
            }
            _sceneEditor.PropertyChanged += OnSceneEditorPropertyChanged;
            _selector.IsEnabled = false;
            _snapper.Settings.IgnoredNodes.Add(_translator.TranslatedNodes
                                                 .SelectMany(n => n.ThisAndAllChildren()));

            // BVH regeneration stays suppressed while nodes move; DisposeBVHSuppressHelper in
            // OnTranslatorDisabled ends it.
            SuppressBVHRegeneration();
        }

        #endregion
        /// <summary>
        /// Runs the "ZoomAll" command registered in InitCommands after rebuilding, so the view fits
        /// any nodes that were added.
        /// </summary>
        protected void UpdateSceneFromProject()
        {
            DoUpdateSceneFromProject();
            //It is possible that we have new nodes in the scene, so auto zoom
            ExecuteCommand("ZoomAll", null);
        }
    }
}
