/*
 * Places scene nodes into the current view scene, either automatically beside the last moved node
 * or under the cursor for dragging, and starts interactive translation of the selection.
 * AutoDeployNode and PrepareDragging follow the same path: clear node transformations, regenerate
 * product positions, measure nodes with GetAlignBounding, offset them with GetAlignTranslation,
 * then add them to the scene and select them. A stack of last moved nodes is shared state:
 * SetLastMovedNode pushes onto it, and GetLastMovedNode drops entries no longer parented by the
 * editor scene before GetAutoDeployTransformation uses the top one as the anchor. Zoom animates
 * the camera toward a bounding box.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Modelling.Scene.Animations.D2;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using CalreLor.Core.Report;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace CalreLor.Core.Project
{
    public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
    {
        public bool AutoDeployNode(ISceneNode<Vector2> sceneNode, out bool zoomToNode)
        {
            // Only the cabinet branch sets this to true, so every other path, including each early
            // return, reports no zoom.
            zoomToNode = false;

            var project = Model;
            if (project.IsNull() ||
                project.EnclosureItems.Current.IsNull())
            {
                return false;
            }

            var currentScene = ProjectViewModel.GetCurrentViewScene();
            if (currentScene.IsNull())
            {
                return false;
            }

            DisableFactoriesAndPanTrackball();
            var actionName = Helper.GetActionName(ResourceValue<string>.GetValue("Translator"), sceneNode);
            // The using block ends the transaction on every exit, including the early return when
            // no placement is found.
            using (ActionStack.BeginTransaction(actionName))
            {
                // The old transformation is kept so it can be restored if no auto-deploy placement
                // exists; clearing it means the node is measured without its previous placement.
                var currentTransformation = sceneNode.Transformation;
                sceneNode.Transformation = null;

                Helper.GeneratePosition(project.EnclosureItems.Current, sceneNode.Tag as Product);
                Helper.UpdateProductPositionAppearance(sceneNode.Tag as Product);

                var itemBoundingBox = GetAlignBounding(sceneNode, IncludeTextNodesToAutoZoom);
                if (Helper.IsCabinetNode(sceneNode))
                {
                    // A cabinet goes to the right of everything already in the scene, e.g. scene
                    // max X 500 and item min X 20 give a shift of 480, so the item's left edge
                    // meets the scene's right edge.
                    var bbox = Helper.GetBoundingBoxOfGeometryNodes(currentScene, IncludeTextNodesToAutoZoom, false);
                    
                    if (bbox != null && itemBoundingBox != null)
                    {
                        double xTranslation = bbox.MaxCorner.X1 - itemBoundingBox.MinCorner.X1;
                        sceneNode.Transform(MatrixD2.Translation(xTranslation, 0));
                    }
                    zoomToNode = true;
                }
                else
                {
                    // A null result means there is no usable anchor, so the node keeps its old
                    // transformation, is not added to the scene, and the method reports failure.
                    var transformationToApply = GetAutoDeployTransformation(sceneNode, itemBoundingBox);
                    if (transformationToApply.IsNull())
                    {
                        sceneNode.Transformation = currentTransformation;
                        return false;
                    }
                    sceneNode.Transformation = transformationToApply;
                }

                // The node is added, becomes the new anchor for the next auto-deploy, and replaces
                // the whole selection.
                currentScene.Children.Add(sceneNode);
                SetLastMovedNode(sceneNode);
                LorsaRa.Common.Collections.Helper.SetFrom(Editor.SceneManager.SelectedNodes, sceneNode);
                OnNodeAutoDeployed(sceneNode);
            }

            return true;
        }

        public void Zoom(IBoundingBox<Vector2> boundingBox)
        {
            // An empty or zero-size box has nothing to fit, so the camera stays as it is.
            if (boundingBox.IsNull() || boundingBox.HalfSize.IsZero)
            {
                return;
            }

            RenderWindow<Vector2> currentRenderWindow = _sceneEditor.CurrentRenderWindow;
            if (currentRenderWindow.IsNull())
            {
                return;
            }

            // A copy of the camera is zoomed and used as the animation target, so the visible
            // camera changes only through the animation below.
            var camera = LorsaRa.Common.Helper.CloneOrDefault(currentRenderWindow.SceneViewer.Camera, null);

            camera.Zoom(boundingBox, 
                        currentRenderWindow.SceneViewer.Padding, 
                        SizeModes3D.WidthHeight, 
                        currentRenderWindow.Host.AspectRatio);

            ResetTrackball(currentRenderWindow.SceneViewer, camera);

            _animationManager.AddAnimation(
                new CameraAnimation(currentRenderWindow.SceneViewer.Camera as CameraNode,
                                    camera as CameraNode, 250));
        }

        public ISceneNode<Vector2> GetLastMovedNode()
        {
            if (_sceneEditor is null || _sceneEditor.Scene is null)
            {
                return _lastMovedNodesStack.Peek();
            }

            var currentParent = _sceneEditor.Scene;
            
            // Entries whose parent is not the current scene are popped for good; if none remain,
            // null is returned.
            while (_lastMovedNodesStack.Count > 0)
            {
                var topNode = _lastMovedNodesStack.Peek();
                if (currentParent == topNode.Parent)
                {
                    return topNode;
                }
                _lastMovedNodesStack.Pop();
            }
            return null;
        }

        public void SetLastMovedNode(ISceneNode<Vector2> node)
        {
            if (node is null)
            {
                return;
            }

            // Consecutive duplicates are skipped, so a node sits twice on the stack only when
            // another node lies between.
            if (_lastMovedNodesStack.Count == 0 || _lastMovedNodesStack.Peek() != node)
            {
                _lastMovedNodesStack.Push(node);
            }
        }

        public virtual ITransformation<Vector2, double> GetAutoDeployTransformation(
            ISceneNode<Vector2> sceneNode,
            IBoundingBox<Vector2> nodeBoundingBox)
        {
            var lastMovedNode = GetLastMovedNode();

            // A missing or cabinet anchor gives no placement, and a front plate or meter box
            // anchor accepts only another front plate or meter box.
            if (lastMovedNode.IsNull() || Helper.IsCabinetNode(lastMovedNode))
            {
                return null;
            }

            if (Helper.IsFrontplateNode(lastMovedNode) || Helper.IsMeterBoxNode(lastMovedNode))
            {
                if (!(Helper.IsFrontplateNode(sceneNode) || Helper.IsMeterBoxNode(sceneNode)))
                {
                    return null;
                }
            }

            // The horizontal setting picks right or left, but front plates and meter boxes are
            // stacked vertically instead, using the vertical setting.
            var offsetDirection = OffsetDirection.ToTheRight;

            if (ApplicationSettings.Instance.GetValue<ComponentHorizontalDeploymentDirection>(Helper.ComponentHorizontalDeploymentDirectionProperty) == ComponentHorizontalDeploymentDirection.FromRightToLeft)
            {
                offsetDirection = OffsetDirection.ToTheLeft;
            }
                
            if (Helper.IsFrontplateNode(sceneNode) || Helper.IsMeterBoxNode(sceneNode))
            {
                if (ApplicationSettings.Instance.GetValue<ComponentDeploymentDirection>(Helper.ComponentVerticalDeploymentDirectionProperty) == ComponentDeploymentDirection.FromBottomToTop)
                {
                    offsetDirection = OffsetDirection.Above;
                }
                else
                {
                    offsetDirection = OffsetDirection.Bellow;
                }
            }

            var boundingBox = GetAlignBounding(lastMovedNode, IncludeTextNodesToAutoZoom);
                
            // The scheme grid step is used only when text nodes count toward alignment; otherwise
            // the offset is not snapped to a grid step.
            double gridStep = 0;

            if (IncludeTextNodesToAutoZoom)
            {
                gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
            }

            return MatrixD2.Translation(GetAlignTranslation(boundingBox, nodeBoundingBox, gridStep, offsetDirection));
        }

        public void TryStartDrag(ComponentItem[] componentItems)
        {
            if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(componentItems))
            {
                return;
            }

            if (_isDnD || ProjectViewModel?.Model is null)
            {
                return;
            }

            var manager = _sceneEditor?.SceneManager;
            if (manager?.Scene is null)
            {
                return;
            }

            _dragData.Clear();
            // Only items that pass CanDragSymbol for this view are queued for ProcessDragData.
            _dragData.ComponentItems.Add(componentItems.Where(ci => CanDragSymbol(ci.Item, ProjectView)));
            ProcessDragData();
        }

        public void PrepareDragging(List<ISceneNode<Vector2>> draggedNodes)
        {
            if (draggedNodes is null || draggedNodes.Count == 0)
            {
                return;
            }

            DisableFactoriesAndPanTrackball();
            
            foreach (var node in draggedNodes)
            {
                node.Transformation = null;
            }

            var firstNode = draggedNodes[0];

            // An existing transaction is reused; a new one is kept in _actionTransaction, which
            // this method does not end.
            if (!ActionStack.IsTransactionInProgress)
            {
                var actionName = Helper.GetActionName(DraggingTransactionText, firstNode);
                _actionTransaction = ActionStack.BeginTransaction(actionName);
            }

            // Each product's position is generated against the products placed before it in this
            // drag, then it is added to that list.
            List<Product> siblings = new List<Product>();

            foreach (var p in draggedNodes.Select(n => n.Tag as Product).NonNull())
            {
                Helper.GeneratePosition(Model.EnclosureItems.Current, p, siblings);
                Helper.UpdateProductPositionAppearance(p);
                siblings.Add(p);
            }

            double gridStep = 0;
            // Only the scheme view aligns dragged nodes to its grid step.
            if (this is SchemeViewModel)
            {
                gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
            }
                    
            // Starting at index 1 keeps the first node as the base and places each later node to
            // the right of the one before it.
            for (int i = 1; i < draggedNodes.Count; i++)
            {
                var lastBoundingBox = GetAlignBounding(draggedNodes[i - 1], IncludeTextNodesToAutoZoom);
                var boundingBox = GetAlignBounding(draggedNodes[i], IncludeTextNodesToAutoZoom);
                draggedNodes[i].Transformation = MatrixD2.Translation(
                    GetAlignTranslation(lastBoundingBox, boundingBox, gridStep, OffsetDirection.ToTheRight));
            }

            // The whole group is shifted so the first node's drag point lands on the cursor, e.g.
            // cursor (100, 50) and drag point (10, 5) give a translation of (90, 45).
            var selectedPointInItemSpace = SelectDragPoint(firstNode);
            var translation = MatrixD2.Translation(Editor.CursorPositionInWorld - selectedPointInItemSpace);
            foreach (var node in draggedNodes)
            {
                node.Transform(translation);
            }

            // The flag is raised only around the add and select steps and lowered right after
            // them.
            ProjectViewModel.SkipSelectedNodesChange = true;
            Editor.SceneManager.Scene.Children.Add(draggedNodes);
            LorsaRa.Common.Collections.Helper.SetFrom(Editor.SceneManager.SelectedNodes, draggedNodes);
            OnNodesAddedToScene(draggedNodes);
            ProjectViewModel.SkipSelectedNodesChange = false;
        }

        public static IBoundingBox<Vector2> GetAlignBounding(ISceneNode<Vector2> sceneNode, bool includeTextNodes)
        {
            // The box measured with text nodes supplies the X range, and the box measured without
            // them supplies the Y range, e.g. X -5..40 and Y 0..30 give corners (-5, 0) and (40,
            // 30).
            var bbox = Helper.GetBoundingBoxOfGeometryNodes(sceneNode, includeTextNodes, true);
            if (includeTextNodes)
            {
                var bboxText = Helper.GetBoundingBoxOfGeometryNodes(sceneNode, false, true);
                if (bboxText != null)
                {
                    bbox = BoundingBox.FromCorners(
                                    new Vector2(bbox.MinCorner.X1, bboxText.MinCorner.X2),
                                    new Vector2(bbox.MaxCorner.X1, bboxText.MaxCorner.X2));
                }
            }
            return bbox;
        }

        public void StartDraggingSelectedNodes(bool stopDraggingIfButtonIsNotPressed)
        {
            var draggedNodes = Editor?.SceneManager?.SelectedNodes;
            // Dragging starts only when something is selected and the selection may be
            // transformed.
            if (draggedNodes.IsNullOrEmpty() || !CanTransformNodes(draggedNodes))
            {
                return;
            }
            // Selection is switched off and translation on, so mouse movement now moves the
            // selected nodes.
            _sceneEditor.SceneManager.HighlightedNodes.Clear();
            _selector.IsEnabled = false;
            _translator.IsEnabled = true;

            _translator.UpdatePreviousPosition();

            // The dragged nodes and all their descendants are excluded from snapping so they are
            // not used as their own snap targets.
            var snapperIgnoredNodes = _snapper.Settings.IgnoredNodes;
            snapperIgnoredNodes.Clear();

            snapperIgnoredNodes.Add(Editor.SceneManager.SelectedNodes.SelectMany(n => n.ThisAndAllChildren()));

            _canMoveCameraDuringModeling = false;
            if (_translator.Observable != null)
            {
                _translator.StartTranslatingSelectedNodes();
            }

            // For drag-and-drop, _isDnD is set, which makes TryStartDrag ignore new requests, and
            // the render host's preview mouse moves are routed to OnPreviewMouseMove.
            if (stopDraggingIfButtonIsNotPressed)
            {
                _isDnD = true;

                if (Editor.CurrentRenderWindow.Host is UIElement uiElement)
                {
                    uiElement.PreviewMouseMove += OnPreviewMouseMove;
                }
            }

            Focus();
        }

        public void UpdateSnapper(DragDropEventArgs e)
        {
            // Only events raised from an Image update the unsnapped cursor position, taken from
            // the event's point.
            if (e.OriginalSource is Image)
            {
                Editor.CursorPositionOnViewportWithoutSnap = new Vector2(e.PointX, e.PointY);
            }
        }
    }
}
