/*
 * Drives interactive creation of scene nodes and the editing of existing nodes through handle
 * nodes. Creation runs on a state machine: OnBeginState drops any unfinished node, creates a fresh
 * disabled one with CreateObject and adds it to the scene. A confirmed point enables it, and
 * OnEndState removes it if invalid, then restarts or disables the factory. Editing attaches
 * handles with AddManipulationNodes, and two property-change handlers keep a node and its handles
 * in step both ways, sharing one reentrancy flag. For polylines, SetupNewPointManipulationNode
 * previews an insertion point and AddNewPointToList commits it, using the segment index stored
 * between the two calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Factories
{
    /// <summary>
    /// The abstract base class for scene node factories.
    /// <see cref="ISceneNodeFactory"/>
    /// </summary>
    public abstract partial class SceneNodeFactory<V> : ObservableWithStateMachine<V>, ISceneNodeFactory<V> where V : struct, IVector<V, double>
    {
        #region [Declarations] 

        /// <summary>
        /// Links a node back to the factory that owns it; AddManipulationNode sets it on each
        /// handle, and the removal methods clear it from the manipulated node.
        /// </summary>
        public static readonly DynamicProperty SceneNodeFactoryProperty =
            DynamicProperty.Register<SceneNodeFactory<V>>("SceneNodeFactory", typeof(SceneNode<V>), null, true, null, true);

        /// <summary>
        /// AddPointState is the default state that SetStateMachineToAddPoint installs, and it is
        /// the one state in which RemoveEditedNodeOnCancel keeps the edited node.
        /// </summary>
        public const string AddPointState = "AddPoint";
        public const string SecondPointState = "SecondPoint";
        public const string ThirdPointState = "ThirdPoint";
        public const string HeightState = "Height";
        public const string PointsState = "Points";

        /// <summary>
        /// Reentrancy guard shared by both property-change handlers. While one handler pushes
        /// updates between a node and its handles, the notifications those updates raise are
        /// ignored, so the two handlers do not trigger each other endlessly.
        /// </summary>
        private bool _updatingManipulatedNode;
        /// <summary>
        /// Set on left mouse down, so that a mouse up is acted on only after a press this factory
        /// has seen.
        /// </summary>
        private bool _buttonDown;

        /// <summary>
        /// Built once in the constructor; the first entry is the starting ActiveFactoryMode.
        /// </summary>
        private FactoryMode[] _factoryModes;
        private FactoryMode _activeFactoryMode;

        private ISceneNode<V> _editedNode;
        private Action<ISceneNode<V>, ISceneManager<V>> _addNodeToEditor;
        private Action<ISceneNode<V>, ISceneManager<V>> _removeNodeFromEditor;

        /// <summary>
        /// Holds one entry per node currently being edited, together with its handles and geometry.
        /// </summary>
        private List<SceneNodeData> _manipulationNodes; // used to manipulate existing nodes
        /// <summary>
        /// Preview handle for polyline insertion. It is created lazily by
        /// SetupNewPointManipulationNode and dropped by RemoveNewPointNode.
        /// </summary>
        private ISceneNode<V> _newPointNode; // used to dynamically create a new polyline points

        /// <summary>
        /// Endpoints of the segment nearest the cursor; _closestIndex is that segment's start
        /// index, and it is reset to -1 after a point is committed.
        /// </summary>
        private readonly List<V> _closestPoints = new List<V>();
        private int _closestIndex;

        /// <summary>
        /// Normal state list saved by SetStateMachineToAddPoint and restored by OnIsEnabledChanged
        /// when the factory is disabled; it is null otherwise.
        /// </summary>
        private string[] _statesCache;

        /// <summary>
        /// Bundles an edited node with its handle nodes and the geometry they act on. Mesh caching
        /// stays disabled for that geometry while the entry exists.
        /// </summary>
        protected class SceneNodeData
        {
            /// <summary>
            /// The node and the handle list must be non-null; geometry is not checked and may be
            /// null.
            /// </summary>
            public SceneNodeData(ISceneNode<V> sceneNode, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes)
            {
                ValidationHelper.ValidateNonNullArgument(sceneNode, nameof(sceneNode));
                ValidationHelper.ValidateNonNullArgument(manipulationNodes, nameof(manipulationNodes));

                SceneNode = sceneNode;
                Geometry = geometry;
                ManipulationNodes = manipulationNodes;
            }

            public ISceneNode<V> SceneNode { get; private set; }
            public IGeometry<V> Geometry { get; private set; }
            public List<ISceneNode<V>> ManipulationNodes { get; private set; }
            /// <summary>
            /// Becomes true after the first real swap in ReplaceGeometry and is never reset here.
            /// </summary>
            public bool GeometryReplaced { get; private set; }
            
            /// <summary>
            /// Swaps the edited geometry: caching is restored for the old one and disabled for the
            /// new one, and the new one is pushed onto the node if it is a geometry node. Passing
            /// the same instance does nothing.
            /// </summary>
            public void ReplaceGeometry(IGeometry<V> newGeometry)
            {
                if (ReferenceEquals(newGeometry, Geometry))
                    return;
                
                MeshCacheBase.EnableCacheForGeometry(Geometry);
                MeshCacheBase.DisableCacheForGeometry(newGeometry);
                GeometryReplaced = true;
                Geometry = newGeometry;
                if (SceneNode is IGeometryNode<V> node)
                    node.Geometry = newGeometry;
            }
        }

        #endregion

        #region [Constructor] 

        /// <summary>
        /// CreateFactoryModes runs from this base constructor, so a derived override runs after
        /// derived field initializers but before the derived constructor body. It must return at
        /// least one mode, or FactoryModes[0] throws.
        /// </summary>
        protected SceneNodeFactory() : base(false, false)
        {
            _manipulationNodes = new List<SceneNodeData>();

            _factoryModes = CreateFactoryModes();
            _activeFactoryMode = FactoryModes[0];

            InitStateMachine();

            // Default add policy: with exactly one node selected, the new node becomes its child.
            // Otherwise it joins the scene's children, or becomes the scene itself when there is
            // none. A null node is ignored.
            AddNodeToEditor = (sceneNode, sceneManager) =>
            {
                if (sceneNode == null)
                    return;
                
                if (sceneManager.SelectedNodes.Count == 1)
                {
                    sceneManager.SelectedNodes[0].Children.Add(sceneNode);
                }
                else
                {
                    var scene = sceneManager.Scene;
                    if (scene != null)
                        scene.Children.Add(sceneNode);
                    else
                        sceneManager.Scene = sceneNode;
                }
            };
            // Default removal: the node is detached from its parent if it has one, otherwise taken
            // out of the root's children. It is then deselected.
            RemoveNodeFromEditor = (sceneNode, sceneManager) =>
            {  
                if (sceneNode == null)
                    return;
                
                if (sceneNode.Parent != null)
                    sceneNode.RemoveFromParent();
                else
                    sceneManager.Root.Children.Remove(sceneNode);

                sceneManager.SelectedNodes.Remove(sceneNode);
            };
        }

        #endregion

        #region [Public Properties] 

        /// <summary>
        /// Assigning the same reference returns before SetValue, so no change is recorded.
        /// </summary>
        public ISceneNode<V> EditedNode
        {
            get => _editedNode;
            protected set
            {
                if (ReferenceEquals(value, _editedNode))
                    return;

                SetValue(nameof(EditedNode), value, ref _editedNode);
            }
        }

        public FactoryMode[] FactoryModes => _factoryModes;

        public FactoryMode ActiveFactoryMode
        {
            get => _activeFactoryMode;
            // The changed flag comes from Equals, so an equal mode passed in is not treated as a
            // change. A real change makes DoOnPropertyChanged rebuild the states.
            set => SetValue(nameof(ActiveFactoryMode), !value.Equals(_activeFactoryMode), value, ref _activeFactoryMode);
        }

        /// <summary>
        /// Replaceable hooks; they default to the lambdas installed in the constructor.
        /// </summary>
        public Action<ISceneNode<V>, ISceneManager<V>> AddNodeToEditor
        {
            get => _addNodeToEditor;
            set => _addNodeToEditor = value;
        }

        public Action<ISceneNode<V>, ISceneManager<V>> RemoveNodeFromEditor
        {
            get => _removeNodeFromEditor;
            set => _removeNodeFromEditor = value;
        }

        public ISceneNode<V> ManipulationNodeTemplate { get; set; }
        public ISceneNode<V> EdgeMidPointTemplate { get; set; }

        public abstract string Id { get; }

        /// <summary>
        /// Lazy projection over the live list, so enumerating it while handles are added or removed
        /// throws, as List enumeration does.
        /// </summary>
        public IEnumerable<ISceneNode<V>> ManipulatedNodes =>
            _manipulationNodes.Select(data => data.SceneNode);

        #endregion

        #region [Public Methods] 

        /// <summary>
        /// Returns false and registers nothing if there is no template or observable, if the
        /// derived class creates no handles, or if the first UpdateManipulationNodes fails.
        /// Otherwise the handles go into the scene and the node is watched for changes.
        /// </summary>
        public bool AddManipulationNodes(ISceneNode<V> manipulatedNode)
        {
            ValidationHelper.ValidateNonNullArgument(manipulatedNode, nameof(manipulatedNode));
            if (ManipulationNodeTemplate.IsNull() || Observable.IsNull())
                return false;

            var manipulationNodes = new List<ISceneNode<V>>(); 
            CreateManipulationNodes(manipulatedNode,manipulationNodes, out var geometry);

            if (manipulationNodes.Count == 0)
                return false;

            if (!UpdateManipulationNodes(manipulatedNode, geometry, manipulationNodes))
               return false;
            
            AddManipulationNodes(manipulatedNode, geometry, manipulationNodes); 

            return true;
        }

        /// <summary>
        /// Finds the entry for this exact node instance. It unhooks the node, takes its handles out
        /// of the scene and snapping, drops the entry and re-enables mesh caching for its geometry.
        /// </summary>
        public void RemoveManipulationNodes(ISceneNode<V> node)
        {
            for (var i = 0; i < _manipulationNodes.Count; i++)
            {
                var data = _manipulationNodes[i];
                if (!ReferenceEquals(data.SceneNode, node))
                    continue;

                data.SceneNode.DP.ClearValueFast(SceneNodeFactoryProperty);
                data.SceneNode.PropertyChanged -= OnManipulatedNodePropertyChanged;

                foreach (var manipulationNode in data.ManipulationNodes)
                    RemoveManipulationNode(manipulationNode);

                data.ManipulationNodes.Clear();
                _manipulationNodes.RemoveAt(i);
                MeshCacheBase.EnableCacheForGeometry(data.Geometry);
            }
        }

        /// <summary>
        /// Does the same cleanup as RemoveManipulationNodes for every entry, then clears the whole
        /// list at once.
        /// </summary>
        public void RemoveAllManipulationNodes()
        {
            foreach (var data in _manipulationNodes)
            { 
                MeshCacheBase.EnableCacheForGeometry(data.Geometry);
                data.SceneNode.DP.ClearValueFast(SceneNodeFactoryProperty);
                data.SceneNode.PropertyChanged -= OnManipulatedNodePropertyChanged;

                foreach (var manipulationNode in data.ManipulationNodes)
                    RemoveManipulationNode(manipulationNode);
            }
            _manipulationNodes.Clear();
        }

        /// <summary>
        /// Looks up the entry owning this handle and returns false if there is none. Otherwise it
        /// delegates to the virtual overload, whose base version also returns false.
        /// </summary>
        public bool RemovePoint(ISceneNode<V> manipulationNode)
        {
            ValidationHelper.ValidateNonNullArgument(manipulationNode, nameof(manipulationNode));
            var data = _manipulationNodes.FirstOrDefault(d => d.ManipulationNodes.Contains(manipulationNode));
            if (data == null)
                return false;

            return RemovePoint(data, manipulationNode);
        }

        /// <summary>
        /// Looks up the entry by manipulated node rather than by handle; unknown nodes return
        /// false.
        /// </summary>
        public bool AddPoint(ISceneNode<V> manipulatedNode, object parameter = null)
        {
            ValidationHelper.ValidateNonNullArgument(manipulatedNode, nameof(manipulatedNode));
            var data = _manipulationNodes.FirstOrDefault(d => ReferenceEquals(d.SceneNode, manipulatedNode));
            if (data == null)
                return false;

            return AddPoint(data, manipulatedNode, parameter);
        }

        /// <summary>
        /// Get a cursor position relative to created node parent space
        /// </summary>
        public V CursorPositionRelativeToCreatedNode()
        {
            // If there is no edited node, parent or inverse transform, the world position comes
            // back unchanged.
            var cursor = Observable.CursorPositionInWorld;
            EditedNode?.Parent?.InverseGlobalTransformation?.TransformPoint(ref cursor);
            return cursor;
        }

        /// <summary>
        /// Cursor position relative to current edited node position.
        /// </summary>
        public V CursorPositionInEditedNodeSpace()
        {
            // Unlike the method above, this uses the edited node's own transform rather than its
            // parent's.
            var cursor = Observable.CursorPositionInWorld;
            EditedNode?.InverseGlobalTransformation?.TransformPoint(ref cursor);
            return cursor;
        }

        /// <summary>
        /// Get the cursor position normal relative to created node space.
        /// </summary>
        public V CursorNormalInEditedNodeSpace()
        {
            var cursor = Observable.CursorPositionNormal;
            EditedNode?.InverseGlobalTransformation?.TransformVector(ref cursor);
            return cursor;
        }

        /// <summary>
        /// Get the cursor position normal relative to created node parent space.
        /// </summary>
        public V CursorNormalRelativeToCreatedNode()
        {
            var cursor = Observable.CursorPositionNormal;
            EditedNode?.Parent?.InverseGlobalTransformation?.TransformVector(ref cursor);
            return cursor;
        }

        /// <summary>
        /// Called by OnBeginState at the start of every edit; a null result leaves the factory with
        /// no edited node.
        /// </summary>
        public abstract ISceneNode<V> CreateObject();

        #endregion

        #region [Protected Methods]

        /// <summary>
        /// Must return a non-empty array, because the constructor reads element 0.
        /// </summary>
        protected abstract FactoryMode[] CreateFactoryModes();

        /// <summary>
        /// Base version reports that removing points is not supported.
        /// </summary>
        protected virtual bool RemovePoint(SceneNodeData nodeData, ISceneNode<V> manipulationNode)
        {
            return false;
        }

        /// <summary>
        /// Base version reports that adding points is not supported.
        /// </summary>
        protected virtual bool AddPoint(SceneNodeData nodeData, ISceneNode<V> manipulationNode, object parameter)
        {
            return false;
        }

        /// <summary>
        /// The first overload produces the geometry and is used when editing starts. The second
        /// reuses the stored geometry when handles are rebuilt after a failed update.
        /// </summary>
        protected abstract void CreateManipulationNodes(ISceneNode<V> manipulatedNode, List<ISceneNode<V>> manipulationNodes, out IGeometry<V> geometry);

        protected abstract void CreateManipulationNodes(ISceneNode<V> manipulatedNode, List<ISceneNode<V>> manipulationNodes, IGeometry<V> geometry);

        /// <summary>
        /// Checked in OnEndState; a node that fails here is taken out of the editor.
        /// </summary>
        protected abstract bool IsNodeValid(ISceneNode<V> sceneNode);

        /// <summary>
        /// Returning false means the existing handles no longer fit the node, which makes
        /// OnManipulatedNodePropertyChanged rebuild them.
        /// </summary>
        protected abstract bool UpdateManipulationNodes(ISceneNode<V> manipulatedNode, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes);
        
        /// <summary>
        /// Finishing is possible only while a node is being created or edited.
        /// </summary>
        public override bool OnCanFinish()
        {
            if (EditedNode.IsNull())
                return false;
            return true;
        }

        /// <summary>
        /// Outside AddPointState the unfinished node is removed from the scene. In AddPointState
        /// only the reference is dropped and the node stays.
        /// </summary>
        public override void OnCancel()
        {
            if (RemoveEditedNodeOnCancel())
                DoRemoveNodeFromEditor();
            else
                EditedNode = null;

            base.OnCancel();
        }

        public override bool OnCanBack()
        {
            if (EditedNode == null)
                return false;
            return base.OnCanBack();
        }

        protected ISceneNode<V> NewPointNode => _newPointNode;
        protected List<SceneNodeData> ManipulationNodes => _manipulationNodes;

        /// <summary>
        /// Makes visible the node that OnBeginState created disabled, before the base class handles
        /// the point.
        /// </summary>
        protected override void PointConfirmed(V point)
        {
            if (EditedNode != null)
                EditedNode.IsEnabled = true;

            base.PointConfirmed(point);
        }

        /// <summary>
        /// Any leftover unfinished node is removed first, so that each state start owns exactly one
        /// new node.
        /// </summary>
        protected override void OnBeginState()
        {
            base.OnBeginState();

            if (!EditedNode.IsNull())
                DoRemoveNodeFromEditor();

            var editedNode = CreateObject();
            if (editedNode != null)
                editedNode.IsEnabled = false;

            EditedNode = editedNode;
            AddNodeToEditor(EditedNode, Observable.SceneManager);

            // Places the editor's point at the cursor, expressed in the new node's parent space.
            EditorData.SetPosition(CursorPositionRelativeToCreatedNode());
        }

        /// <summary>
        /// Validity is checked, and OnModellingFinished runs, while EditedNode is still set. Then
        /// the reference and the preview handle are cleared, and the factory either moves on to a
        /// new round or disables itself.
        /// </summary>
        protected override void OnEndState()
        {
            if (EditedNode != null && !IsNodeValid(EditedNode))
                DoRemoveNodeFromEditor();

            OnModellingFinished();
            EditedNode = null;
            RemoveNewPointNode();

            if (AutoReset && IsEnabled && !SkipReset)
                StateMachine.MoveStateForward();
            else
                IsEnabled = false;
        }

        /// <summary>
        /// Enabling jumps to the first state. Disabling in mid-edit removes the unfinished node and
        /// jumps to the last state, and disabling always removes all handles. A mode change
        /// rebuilds the states, starting at the first state when enabled and the last when
        /// disabled. newValue must be a boxed bool for IsEnabled.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(IsEnabled))
            {
                if ((bool)newValue)
                {
                    StateMachine.State = StateMachine.States[0];
                    EditorData.SetPosition(CursorPositionRelativeToCreatedNode());
                }
                else
                {
                    var endState = StateMachine.States.Last();
                    if (StateMachine.State != endState)
                    {
                        DoRemoveNodeFromEditor();
                        StateMachine.State = endState;
                    }
                    RemoveAllManipulationNodes();
                }
            }
            else if (propertyName == nameof(ActiveFactoryMode))
            {
                var states = CreateStates();
                if (IsEnabled)
                    StateMachine.Set(states, states[0]);
                else
                    StateMachine.Set(states, states.Last());
            }
        }

        /// <summary>
        /// Handles are removed after the base unsubscribes; RemoveManipulationNode tolerates a
        /// missing observable.
        /// </summary>
        protected override void DoUnsubscribe(ISceneViewerHost<V> observable)
        {
            base.DoUnsubscribe(observable);
            RemoveAllManipulationNodes();
        }

        #endregion

        #region [Virtual Methods] 

        /// <summary>
        /// Hook for writing back into the node the change of the handle at changedNodeIndex in
        /// sceneNodeData.ManipulationNodes. The base version does nothing.
        /// </summary>
        protected virtual void UpdateManipulatedNode(SceneNodeData sceneNodeData, int changedNodeIndex)
        {
        }

        #endregion

        #region [Private Methods] 

        /// <summary>
        /// Forwards the editor's confirmed point into the state machine.
        /// </summary>
        private void OnEditorDataPointConfirmed(object sender, EventArgs e)
        {
            PointConfirmed(EditorData.Point);
        }

        /// <summary>
        /// Only cursor movement counts here; other viewer property changes are ignored.
        /// </summary>
        private void OnSceneViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CursorPositionInWorld")
                PointMoved();
        }

        /// <summary>
        /// The sender is an edited node, and its handles are refreshed to match it. If the refresh
        /// fails, the entry is removed and then rebuilt from the same data object and geometry. If
        /// even the rebuilt handles fail to update, the entry is re-added with an empty handle
        /// list, so the node stays watched.
        /// </summary>
        private void OnManipulatedNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_updatingManipulatedNode)
                return;

            _updatingManipulatedNode = true;

            SceneNodeData sceneNodeData = null;
            foreach (var data in _manipulationNodes)
            {
                if (!ReferenceEquals(data.SceneNode, sender))
                    continue;

                sceneNodeData = data;
                break;
            }

            if (sceneNodeData != null)
            {
                var succeeded = UpdateManipulationNodes(sceneNodeData.SceneNode, sceneNodeData.Geometry, sceneNodeData.ManipulationNodes);
                if (!succeeded)
                { 
                    RemoveManipulationNodes(sceneNodeData.SceneNode);
                    sceneNodeData.ManipulationNodes.Clear();

                    CreateManipulationNodes(sceneNodeData.SceneNode, sceneNodeData.ManipulationNodes, sceneNodeData.Geometry);
                    if (!UpdateManipulationNodes(sceneNodeData.SceneNode, sceneNodeData.Geometry, sceneNodeData.ManipulationNodes))
                        sceneNodeData.ManipulationNodes.Clear();

                    AddManipulationNodes(sceneNodeData.SceneNode, sceneNodeData.Geometry, sceneNodeData.ManipulationNodes);
                }
            }

            _updatingManipulatedNode = false;
        }

        /// <summary>
        /// The sender is a handle, and only GlobalTransformation changes count. The first entry
        /// holding this handle writes the change into its node and then realigns all its handles.
        /// </summary>
        private void OnManipulationNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_updatingManipulatedNode)
                return;
            
            var name = e.SinglePropertyName();
            if (name == nameof(ISceneNode<V>.GlobalTransformation))
            {
                _updatingManipulatedNode = true;

                foreach (var data in _manipulationNodes)
                {
                    var changedNodeIndex = data.ManipulationNodes.IndexOf(sender as ISceneNode<V>);
                    if (changedNodeIndex < 0)
                        continue;

                    UpdateManipulatedNode(data, changedNodeIndex);
                    UpdateManipulationNodes(data.SceneNode, data.Geometry, data.ManipulationNodes);
                    break;
                }

                _updatingManipulatedNode = false;
            }
        }

        private void OnSceneEditorLeftMouseDown(object sender, EventArgs e)
        {
            _buttonDown = true;
        }

        /// <summary>
        /// The mouse up is acted on only after a matching press, and the flag is cleared
        /// afterwards, so a second mouse up with no new press does nothing.
        /// </summary>
        private void OnSceneEditorLeftMouseUp(object sender, EventArgs e)
        {
            if (_buttonDown)
            {
                OnSceneEditorLeftMouseUp();
                _buttonDown = false;
            }
        }

        /// <summary>
        /// The handle goes into the root rather than under the edited node, and it is also
        /// registered for snapping.
        /// </summary>
        private void AddManipulationNode(ISceneNode<V> manipulationNode)
        {
            manipulationNode.DP.SetValueFast(SceneNodeFactoryProperty, this);
            manipulationNode.PropertyChanged += OnManipulationNodePropertyChanged;
            Observable.SceneManager.Root.Children.Add(manipulationNode);
            Observable.SceneManager.AddRootSnapNode(manipulationNode);
        }

        /// <summary>
        /// The event is unhooked first. Scene removal is skipped when no observable or scene
        /// manager exists, for example after unsubscribing.
        /// </summary>
        private void RemoveManipulationNode(ISceneNode<V> manipulationNode)
        {
            manipulationNode.PropertyChanged -= OnManipulationNodePropertyChanged;
            var sceneManager = Observable?.SceneManager;
            if (sceneManager != null)
            {
                sceneManager.Root.Children.Remove(manipulationNode);
                sceneManager.RemoveSnapNode(manipulationNode);
            }
        }

        /// <summary>
        /// Caching for the geometry is disabled because the handles will keep changing it. A new
        /// entry is appended, and the node is then watched for changes.
        /// </summary>
        protected void AddManipulationNodes(ISceneNode<V> manipulatedNode, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes)
        {
            foreach (var manipulationNode in manipulationNodes)
                AddManipulationNode(manipulationNode);
            
            MeshCacheBase.DisableCacheForGeometry(geometry); 
                   
            manipulatedNode.PropertyChanged += OnManipulatedNodePropertyChanged;
            _manipulationNodes.Add(new SceneNodeData(manipulatedNode, geometry, manipulationNodes));
        }

        /// <summary>
        /// Commits the previewed point. Starting from the origin, the preview handle's global
        /// transform gives the world position. The edited node's inverse brings it into node space
        /// and the geometry's inverse into geometry space. It is inserted after the segment start:
        /// nearest segment 2→3 inserts at 3, and a closing segment from the last point inserts at
        /// the end. Everything is then cleared, handles included. Without a fresh setup,
        /// _closestIndex of -1 inserts at 0.
        /// </summary>
        protected void AddNewPointToList(IList<V> points)
        {
            var point = new V();
            _newPointNode?.GlobalTransformation?.TransformPoint(ref point);
            EditedNode?.InverseGlobalTransformation?.TransformPoint(ref point);
            (((EditedNode as IGeometryNode<V>)?.Geometry) as IGeometryWithTransformation<V>)?.InverseTransformation?.TransformPoint(ref point);

            points.Insert(_closestIndex + 1, point);

            RemoveNewPointNode();

            _closestIndex = -1;
            _closestPoints.Clear();

            EditedNode = null;
            RemoveAllManipulationNodes();
        }

        /// <summary>
        /// Saves the current states and installs a two-state list of the given state and EndState,
        /// starting at EndState. The normal list comes back when the factory is disabled.
        /// </summary>
        protected void SetStateMachineToAddPoint(string state = AddPointState)
        {
            _statesCache = StateMachine.States;
            StateMachine.Set(new[] { state, EndState }, EndState);
        }

        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();
            if (!IsEnabled && _statesCache != null)
            {
                StateMachine.Set(_statesCache, _statesCache.Last());
                _statesCache = null;
            }
        }

        /// <summary>
        /// Goes through the replaceable RemoveNodeFromEditor hook, so custom removal policies apply
        /// here too.
        /// </summary>
        protected void DoRemoveNodeFromEditor()
        {
            if (EditedNode == null)
                return;
 
            RemoveNodeFromEditor(EditedNode, Observable.SceneManager);
        }

        /// <summary>
        /// Shows where a point would be inserted: the point of the polyline (closed: including the
        /// segment from the last point to the first) nearest the cursor, in the geometry's space. The
        /// segment's start index is kept for AddNewPointToList.
        /// </summary>
        protected void SetupNewPointManipulationNode(IList<V> points, bool closed)
        {
            // At least two points are needed to form a segment.
            if (points == null || points.Count < 2 || ManipulationNodeTemplate.IsNull() || Observable.IsNull())
                return;
            var geometry = ((EditedNode as IGeometryNode<V>)?.Geometry) as IGeometryWithTransformation<V>;
            // The cursor is moved into the same space as the points: node space, then geometry
            // space.
            V cursor = CursorPositionInEditedNodeSpace();
            geometry?.InverseTransformation?.TransformPoint(ref cursor);
            double best = double.MaxValue;
            V nearest = default(V);
            // A closed polyline also checks the wrap-around segment from the last point to the
            // first.
            int segments = closed ? points.Count : points.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                V start = points[i], along = points[(i + 1) % points.Count], toCursor = cursor;
                along.Minus(start);
                toCursor.Minus(start);
                double lengthSquared = along.DotProduct(along);
                // Projects the cursor onto the segment with t clamped to [0, 1]. For example,
                // start (0,0), end (4,0) and cursor (1,3) give t = 4/16 = 0.25, the point (1,0)
                // and a squared distance of 9. A zero-length segment gives t = 0, which is its
                // start point.
                along.Product(lengthSquared > 0 ? System.Math.Max(0, System.Math.Min(1, toCursor.DotProduct(along) / lengthSquared)) : 0);
                start.Plus(along);
                double distance = start.DistanceSquared(cursor);
                // The comparison is strict, so on a tie the earlier segment wins.
                if (distance < best)
                {
                    best = distance;
                    nearest = start;
                    _closestIndex = i;
                }
            }
            _closestPoints.Clear();
            _closestPoints.Add(points[_closestIndex]);
            _closestPoints.Add(points[(_closestIndex + 1) % points.Count]);
            // The nearest point is taken back to world space, in the reverse order of the cursor's
            // conversion.
            geometry?.Transformation?.TransformPoint(ref nearest);
            EditedNode?.GlobalTransformation?.TransformPoint(ref nearest);
            // The preview handle is cloned once and reused on later calls until RemoveNewPointNode
            // drops it.
            if (_newPointNode == null)
            {
                _newPointNode = (ISceneNode<V>)ManipulationNodeTemplate.Clone();
                Observable.SceneManager.Root.Children.Add(_newPointNode);
            }
            // Positioning happens only for Vector3 or Vector2 nodes; for any other vector type the
            // handle is left where it is.
            if (_newPointNode is ISceneNode<Vector3> node3)
                Scene.Helper.UpdateManipulationNodes(null, new List<ISceneNode<Vector3>> { node3 }, new[] { (Vector3)(object)nearest });
            else if (_newPointNode is ISceneNode<Vector2> node2)
                Scene.Helper.UpdateManipulationNodes(null, new List<ISceneNode<Vector2>> { node2 }, new[] { (Vector2)(object)nearest });
        }

        /// <summary>
        /// Needs a live observable with a scene manager.
        /// </summary>
        protected void RemoveNewPointNode()
        {
            Observable.SceneManager.Root.Children.Remove(_newPointNode);
            _newPointNode = null;
        }

        /// <summary>
        /// In AddPointState an existing node is being extended, so cancelling must not delete it.
        /// </summary>
        protected virtual bool RemoveEditedNodeOnCancel()
        {
            return StateMachine.State != AddPointState;
        }

        #endregion
    }
}
