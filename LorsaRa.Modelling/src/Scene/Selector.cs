/*
 * Turns mouse input from a scene viewer host into selection changes. It supports two gestures: a
 * click, and a box drag drawn as a rectangle node in the host's 2D scene viewer. Dragging right to
 * left produces an Intersect box and dragging left to right an Overlap box, each with its own
 * material. A first corner whose X1 is -10 means no drag is in progress; button, enter, leave and
 * enable events set or reset this marker. Descendants find the hit nodes and pass them to
 * SetSelectedNodes, which walks each node's ancestors through FillBuffer and ProcessNodes to pick
 * the node to select. Holding Ctrl toggles nodes in and out of the selection instead of replacing
 * it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
    public abstract class Selector<V> : ObserverBase<V> where V : struct, IVector<V, double>
    {
        #region fields

        /// <summary>
        /// When set, only nodes passing this predicate are considered while walking ancestors; null
        /// accepts every node.
        /// </summary>
        private Predicate<ISceneNode<V>> _sceneNodePredicate;

        /// <summary>
        /// None when no box is visible; set to Intersect or Overlap on mouse move by the drag
        /// direction.
        /// </summary>
        private BoxSelectionMode _boxSelectionState;
        private bool _enableBoxSelection;
        private double _hitTestTolerance;
        private double _minDepthDiference;
        /// <summary>
        /// The value -10 in X1 marks that no drag is in progress; DoOnMouseMove does nothing while
        /// it holds.
        /// </summary>
        private Vector2 _firstCorner;
        private Vector2 _secondCorner;
        /// <summary>
        /// A single rectangle node reused for every drag; it is added to and removed from the 2D
        /// scene root rather than recreated.
        /// </summary>
        private GeometryNode<Rectangle> _rectangleNode;
        private Func<ISceneNode<V>, Int32> _sceneNodeIndexGetter;

        private IMaterial<Vector2> _boxIntersectMaterial;
        private IMaterial<Vector2> _boxOverlapMaterial;

        #endregion

        #region protected constructor

        /// <summary>
        /// The box materials are not checked for null and are assigned to the rectangle node as
        /// given during a drag.
        /// </summary>
        protected Selector(IMaterial<Vector2> boxIntersectMaterial, IMaterial<Vector2> boxOverlapMaterial)
        {
            _rectangleNode = Nodes.Helper.Node2D(new Rectangle(), null);
            // Both corners start at the idle marker, so no box is drawn before the first button
            // press.
            _firstCorner = _secondCorner = new Vector2(-10, -10);
            _enableBoxSelection = true;
            _boxIntersectMaterial = boxIntersectMaterial;
            _boxOverlapMaterial = boxOverlapMaterial;
        }

        #endregion

        #region public properties

        public Boolean EnableBoxSelection
        {
            get { return _enableBoxSelection; }
            set { SetValue(nameof(EnableBoxSelection), value != _enableBoxSelection, value, ref _enableBoxSelection); }
        }

        public Double HitTestTolerance
        {
            get { return _hitTestTolerance; }
            set { SetValue(nameof(HitTestTolerance), value != _hitTestTolerance, value, ref _hitTestTolerance); }
        }

        /// <summary>
        /// The <see cref="BoxSelectionMode">BoxSelectionMode</see> of the <see cref="Selector{V}"/>.
        /// </summary>
        public BoxSelectionMode BoxSelectionState
        {
            get { return _boxSelectionState; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Func{T, TResult}"/> used to get a (probably) increasing int index value 
        /// for a <see cref="ISceneNode{V}"/>. The <see cref="Selector{V}"/> uses this value to sort the intersected nodes. 
        /// The default implementation of this property is null meaning the final <see cref="SceneTreeNode{V}.DepthInViewer">SceneTreeNode.DepthInViewer</see>
        /// is used for sorting.
        /// </summary>
        public Func<ISceneNode<V>, Int32> SceneNodeIndexGetter
        {
            get { return _sceneNodeIndexGetter; }
            set { SetValue(nameof(SceneNodeIndexGetter), _sceneNodeIndexGetter != value, value, ref _sceneNodeIndexGetter); }
        }

        public double MinDepthDifference
        {
            get { return _minDepthDiference; }
            set { SetValue(nameof(MinDepthDifference), _minDepthDiference != value, value, ref _minDepthDiference); }
        }

        public IMaterial<Vector2> BoxIntersectMaterial
        {
            get { return _boxIntersectMaterial; }
            set { SetValue(nameof(BoxIntersectMaterial), _boxIntersectMaterial != value, value, ref _boxIntersectMaterial); }
        }

        public IMaterial<Vector2> BoxOverlapMaterial
        {
            get { return _boxOverlapMaterial; }
            set { SetValue(nameof(BoxOverlapMaterial), _boxOverlapMaterial != value, value, ref _boxOverlapMaterial); }
        }

        public override string Name
        {
            get { return "Selector"; }
        }

        public Predicate<ISceneNode<V>> SceneNodePredicate
        {
            get { return _sceneNodePredicate; }
            set { SetValue(nameof(SceneNodePredicate), value != _sceneNodePredicate, value, ref _sceneNodePredicate); }
        }

        #endregion

        #region protected properties

        protected Vector2 FirstCorner
        {
            get { return _firstCorner; }
        }

        protected Vector2 SecondCorner
        {
            get { return _secondCorner; }
        }

        #endregion

        #region protected Observer implementation

        protected override void DoSubscribe(ISceneViewerHost<V> observable)
        {
            // The rectangle's geometry is excluded from the mesh cache while subscribed, and
            // DoUnsubscribe restores it; each handler added here must be removed there.
            MeshCacheBase.DisableCacheForGeometry(_rectangleNode.Geometry);
            observable.PropertyChanged += OnObservablePropertyChanged;
            observable.SceneViewerMouseLeftButtonUp += OnMouseLeftButtonUp;
            observable.SceneViewerMouseLeftButtonDown += OnMouseLeftButtonDown;
            observable.SceneViewerMouseEnter += OnMouseEnter;
            observable.SceneViewerMouseLeave += OnMouseLeave;
        }

        protected override void DoUnsubscribe(ISceneViewerHost<V> observable)
        {
            MeshCacheBase.EnableCacheForGeometry(_rectangleNode.Geometry);
            observable.PropertyChanged -= OnObservablePropertyChanged;
            observable.SceneViewerMouseLeftButtonUp -= OnMouseLeftButtonUp;
            observable.SceneViewerMouseLeftButtonDown -= OnMouseLeftButtonDown;
            observable.SceneViewerMouseEnter -= OnMouseEnter;
            observable.SceneViewerMouseLeave -= OnMouseLeave;
        }

        #endregion

        #region protected methods

        protected void DoOnMouseMove()
        {
            // Only X1 is compared with the marker; a press stores a real world position there,
            // which starts the drag.
            if (EnableBoxSelection && _firstCorner.X1 != -10)
            {
                ISceneViewer<Vector2> sceneViewer2D = Observable.CurrentRenderWindow.SceneViewer2D;
                // The cursor is converted from viewport to world coordinates so both corners share
                // the 2D scene's space.
                _secondCorner = sceneViewer2D.ViewportToWorld.TransformPoint(Observable.CursorPositionOnViewport);

                // Example: a first corner at (5, 0) and a cursor at (2, 3) give 5 > 2, so a
                // right-to-left drag selects in Intersect mode.
                if (_firstCorner.X1 > _secondCorner.X1)
                {
                    _boxSelectionState = BoxSelectionMode.Intersect;
                    _rectangleNode.Material = BoxIntersectMaterial;
                }
                else
                {
                    _boxSelectionState = BoxSelectionMode.Overlap;
                    _rectangleNode.Material = BoxOverlapMaterial;
                }

                // Half of each side's length; for the corners (5, 0) and (2, 3) this is (1.5,
                // 1.5), and the rectangle is centred at (3.5, 1.5).
                Size2 halfSize = new Size2(System.Math.Abs(_firstCorner.X1 - _secondCorner.X1) / 2d, System.Math.Abs(_firstCorner.X2 - _secondCorner.X2) / 2d);
                // A box smaller than 2e-4 on either half axis counts as no box, so a plain click
                // does not show a rectangle or set a box mode.
                if (halfSize.Width > 2e-4 && halfSize.Height > 2e-4)
                {
                    _rectangleNode.Geometry.HalfSize = halfSize;
                    _rectangleNode.Transformation = MatrixD2.Translation((_firstCorner + _secondCorner) / 2d);

                    // The check avoids adding the shared rectangle node to the root a second time
                    // on later moves.
                    if (!sceneViewer2D.SceneManager.Root.Children.Contains(_rectangleNode))
                        sceneViewer2D.SceneManager.Root.Children.Add(_rectangleNode);
                }
                else
                {
                    _boxSelectionState = BoxSelectionMode.None;
                    Observable.CurrentRenderWindow.SceneViewer2D.SceneManager.Root.Children.Remove(_rectangleNode);
                }
            }
        }

        /// <summary>
        /// Overrides that complete a box selection should read FirstCorner and SecondCorner before
        /// calling this base method; the caller resets the first corner only after this returns.
        /// </summary>
        protected virtual void DoOnMouseUp()
        {
            if (EnableBoxSelection)
            {
                _boxSelectionState = BoxSelectionMode.None;
                Observable.CurrentRenderWindow.SceneViewer2D.SceneManager.Root.Children.Remove(_rectangleNode);
            }
        }

        protected virtual void DoOnMouseLeftButtonDown(object sender, EventArgs e)
        {
            if (!EnableBoxSelection)
                return;

            // Stores the press position as the first corner, which ends the idle state that
            // DoOnMouseMove checks.
            _firstCorner = Observable.CurrentRenderWindow.SceneViewer2D.ViewportToWorld.TransformPoint(Observable.CursorPositionOnViewport);
            _secondCorner = new Vector2(-10, -10);
            // The second corner and the size are reset so that the rectangle left from an earlier
            // drag is not reused.
            _rectangleNode.Geometry.HalfSize = new Size2(0, 0);
        }

        /// <summary>
        /// Rewrites entries of selectedNodes in place with the node chosen for each, so the
        /// caller's list changes, and then updates the scene manager's SelectedNodes.
        /// </summary>
        protected void SetSelectedNodes(IList<ISceneNode<V>> selectedNodes, bool isBoxSelection)
        {
            ISceneManager<V> sceneManager = Observable.SceneManager;
            INotifyChangeList<ISceneNode<V>> selectedNodeList = sceneManager.SelectedNodes;
            bool isCtrlDown = NavigationService.Current.IsKeyDown(MVVMKey.LeftCtrl);
            List<ISceneNode<V>> buffer = new List<ISceneNode<V>>();

            // A single click goes through ProcessNodes, which takes the current selection into
            // account; box or multi-node hits are resolved separately for each node.
            if (!isBoxSelection && selectedNodes.Count == 1)
            {
                Predicate<ISceneNode<V>> startPredicate = sceneManager.NodeTranversalStartPredicate;
                Predicate<ISceneNode<V>> endPredicate = sceneManager.NodeTranversalEndPredicate;
                Func<ISceneNode<V>, ISceneNode<V>, bool> parentPredicate = sceneManager.NodeTranversalUseParentPredicate;
                // With Ctrl held, the parent predicate is dropped, so only group nodes are added
                // above the clicked node.
                if (isCtrlDown)
                    parentPredicate = null;

                ISceneNode<V> buf = selectedNodes[0];
                ProcessNodes(ref buf, selectedNodeList, SceneNodePredicate, startPredicate, endPredicate, parentPredicate);
                selectedNodes[0] = buf;
            }
            else
            {
                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    // No parent predicate is passed, so non-group ancestors are never added; each
                    // node is replaced by the last entry, and left as it is when the buffer is
                    // empty.
                    FillBuffer(selectedNodes[i], SceneNodePredicate, sceneManager.NodeTranversalStartPredicate, sceneManager.NodeTranversalEndPredicate, buffer, null);
                    if (buffer.Count > 0)
                        selectedNodes[i] = buffer.Last();
                }
            }

            // Ctrl toggles each node: a node already selected is removed, and any other node is
            // added. Two hits that resolve to the same node cancel each other out.
            if (isCtrlDown)
            {
                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    ISceneNode<V> node = selectedNodes[i];
                    int indexOf = selectedNodeList.IndexOf(node);
                    if (indexOf >= 0)
                        selectedNodeList.RemoveAt(indexOf);
                    else
                        selectedNodeList.Add(node);
                }
            }
            else
            {
                // Without Ctrl, the whole selection is replaced, with duplicates removed, in
                // first-seen order.
                selectedNodeList.SetFrom(selectedNodes.Distinct<ISceneNode<V>>().ToList());
            }
        }

        #endregion

        #region protected Enablable implementation

        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();
            // Enabling or disabling cancels any drag in progress, but the rectangle stays in the
            // scene until the next mouse-up, enter or small-box move removes it.
            _firstCorner = new Vector2(-10);
            _boxSelectionState = BoxSelectionMode.None;
        }

        #endregion

        #region private event methods

        private void OnMouseLeftButtonUp(object sender, EventArgs e)
        {
            DoOnMouseUp();
            // The reset comes after DoOnMouseUp so that overrides can still see the first corner
            // of the finished drag.
            _firstCorner = new Vector2(-10);
        }

        private void OnObservablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            String propertyName = Common.Events.Helper.SinglePropertyName(e);
            // Mouse movement is detected through this property change, not through a separate move
            // event.
            if (propertyName == nameof(ISceneViewerHost<V>.CursorPositionOnViewportWithoutSnap))
                DoOnMouseMove();
        }

        private void OnMouseLeftButtonDown(object sender, EventArgs e)
        {
            DoOnMouseLeftButtonDown(sender, e);
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            // Re-entering the viewer cancels any drag and hides the box, unless the middle button
            // is down.
            if (!NavigationService.Current.IsMouseMiddleButtonDown() && EnableBoxSelection)
            {
                _firstCorner = new Vector2(-10);
                _boxSelectionState = BoxSelectionMode.None;
                Observable.CurrentRenderWindow.SceneViewer2D.SceneManager.Root.Children.Remove(_rectangleNode);
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // A drag survives leaving the viewer only while the left button is still held.
            if (!NavigationService.Current.IsMouseLeftButtonDown())
                _firstCorner = new Vector2(-10);
        }

        #endregion

        #region implementation of traversal

        /// <summary>
        /// Chooses which node in source's ancestor chain to select for a click and returns it
        /// through source. Example: with a buffer [A, G1, G2] in which G2 is already selected, the
        /// index is 2, so source becomes G1. When nothing in the buffer is selected, a buffered
        /// node that shares its parent with the first selected node is preferred; otherwise the
        /// last buffered node is used. An empty buffer leaves source unchanged.
        /// </summary>
        public static void ProcessNodes(
            ref ISceneNode<V> source,
            INotifyChangeList<ISceneNode<V>> target,
            Predicate<ISceneNode<V>> predicate,
            Predicate<ISceneNode<V>> startPredicate,
            Predicate<ISceneNode<V>> endPredicate,
            Func<ISceneNode<V>, ISceneNode<V>, Boolean> addParentPredicate
            )
        {
            ValidationHelper.ValidateNonNullArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullArgument(target, nameof(target));

            List<ISceneNode<V>> buffer = new List<ISceneNode<V>>();
            FillBuffer(source, predicate, startPredicate, endPredicate, buffer, addParentPredicate);

            if (buffer.Count == 0)
                return;

            // The position of the first buffered node that is already in the target selection, or
            // -1 when there is none.
            Int32 index = buffer.IndexOf(n => target.Contains(n), true);
            if (index > 0)
            {
                // Cuts the buffer at the found node, which leaves index entries, so index - 1 is a
                // valid position.
                buffer.RemoveToEnd(index);
                source = buffer[index - 1];
            }
            else if (index == -1)
            {
                ISceneNode<V> parent = target.FirstOrDefault<ISceneNode<V>>()?.Parent;
                if (parent != null)
                {
                    ISceneNode<V> node = buffer.FirstOrDefault(n => n.Parent == parent);
                    if (node != null)
                    {
                        source = node;
                        return;
                    }
                }
            }

            // Also reached when the found index is 0 and when no sibling of the current selection
            // is buffered.
            source = buffer.Last();
        }

        /// <summary>
        /// Collects from source and its ancestors, in the order WithParents returns them, the nodes
        /// a click may resolve to. Nodes that fail predicate are skipped. Nodes are skipped until
        /// one passes startPredicate, and that node starts the buffer. After that, every group node
        /// is added, and collection stops right after a group that passes endPredicate. A non-group
        /// node is added only if addParentPredicate accepts it together with the last buffered
        /// node.
        /// </summary>
        private static void FillBuffer(
            ISceneNode<V> source, 
            Predicate<ISceneNode<V>> predicate,
            Predicate<ISceneNode<V>> startPredicate,
            Predicate<ISceneNode<V>> endPredicate,
            List<ISceneNode<V>> buffer,
            Func<ISceneNode<V>, ISceneNode<V>, bool> addParentPredicate
            )
        {
            // The buffer is cleared first because SetSelectedNodes reuses one list for every node
            // it processes.
            buffer.Clear();
            foreach (ISceneNode<V> children in source.WithParents())
            {
                if (predicate == null || predicate(children))
                {
                    if (buffer.Count == 0)
                    {
                        if (startPredicate == null || startPredicate(children))
                            buffer.Add(children);
                    }
                    else
                    {
                        if (children is GroupNode<V>)
                        {
                            buffer.Add(children);
                            if (endPredicate != null && endPredicate(children as GroupNode<V>))
                                return;
                        }
                        else
                        {
                            if (buffer.Count > 0)
                            {
                                ISceneNode<V> lastItem = buffer.Last();
                                if (addParentPredicate != null && addParentPredicate(lastItem, children))
                                    buffer.Add(children);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
