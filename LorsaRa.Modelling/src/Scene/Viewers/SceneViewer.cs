/*
 * Keeps a tree of node views in step with a scene graph and turns camera and window settings into
 * the transformations used to draw it. Views are stored per parent node: for each child, every
 * node viewer of the current view mode that accepts the child adds one view, and the list is kept
 * under the parent in _nodeChilndrenViews. Change notifications from observed nodes, from the
 * selected and highlighted node sets, from the scene manager and from the render window host lead
 * to disposing and rebuilding views, setting selection flags, or queuing work. OnBeforeRendering
 * drains the queued recreations and updates. When the host can be asynchronous this happens in
 * time-limited batches of five, and any work left over asks for another redraw. Camera, size and
 * DPI changes recompute View and Projection, then the composed world-to-viewport transformation
 * and its inverse.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public abstract partial class SceneViewer<V>
        : NotifyPropertyChangeSimple, ISceneViewer<V>
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// The value is in Stopwatch ticks, so it follows the timer's resolution. For example, at a
        /// frequency of 10,000,000 ticks per second the cap is 500,000 ticks.
        /// </summary>
        private static double _tickLimit = Stopwatch.Frequency * 0.05; //50 milliseconds for tick cap

        /// <summary>
        /// Carries a single node property change to UpdateRequestEvent subscribers, who state what
        /// the viewer must do in response. GetUpdateRequest reuses one instance for every change,
        /// so a handler must not keep it after returning.
        /// </summary>
        public class UpdateRequestEventArgs : EventArgs
        {
            public UpdateRequestEventArgs()
            {
                Request = UpdateRequest.None;
            }
            public UpdateRequestEventArgs(PropertyChangedEventArgs args, object sender)
            {
                Args = args;
                Sender = sender;
                Request = UpdateRequest.None;
            }

            public UpdateRequest Request { private set; get; }
            public PropertyChangedEventArgs Args { private set; get; }
            public object Sender { private set; get; }
            
            /// <summary>
            /// Only raises the request and never lowers it. If another subscriber has already asked
            /// for RecreateViews, this call leaves it in place. That way the strongest request
            /// among several handlers is the one that survives.
            /// </summary>
            public void RequestUpdate()
            {
                if (Request < UpdateRequest.UpdateViews)
                    Request = UpdateRequest.UpdateViews;
            }
            /// <summary>
            /// RecreateViews is the highest value, so it can be set unconditionally.
            /// </summary>
            public void RequestRecreate()
            {
                Request = UpdateRequest.RecreateViews;
            }
            /// <summary>
            /// Clears Request back to None so the shared instance does not carry the previous
            /// change's answer into the next one.
            /// </summary>
            public void Reset(PropertyChangedEventArgs args, object sender)
            {
                Request = UpdateRequest.None;
                Sender = sender;
                Args = args;
            }
        }

        /// <summary>
        /// The declaration order is significant: RequestUpdate compares values with &lt;, so each
        /// member must rank above the ones before it.
        /// </summary>
        public enum UpdateRequest : int
        {
            None,
            UpdateViews,
            RecreateViews
        }

        public event EventHandler<UpdateRequestEventArgs> UpdateRequestEvent;

        /// <summary>
        /// Scratch set that the selection and highlight handlers fill and empty around each
        /// FindViews call, so they do not allocate a new set each time.
        /// </summary>
        private HashSet<ISceneNodeView<V>> _viewsBuffer = new HashSet<ISceneNodeView<V>>();
        
        /// <summary>
        /// Maps a parent node to the views of its direct children, with possibly several views per
        /// child, one for each compatible viewer. The root gets no view of its own; a node's views
        /// are found in its parent's list.
        /// </summary>
        private Dictionary<ISceneNode<V>, List<ISceneNodeView<V>>> _nodeChilndrenViews;
        private HashSet<ISceneNode<V>> _recreateViewsQueue = new HashSet<ISceneNode<V>>();
        /// <summary>
        /// Views waiting for UpdateViews. A HashSet keeps a view from being updated twice in one
        /// pass.
        /// </summary>
        private HashSet<ISceneNodeView<V>> _viewUpdateQueue = new HashSet<ISceneNodeView<V>>();
        /// <summary>
        /// Takes the requests that arrive while UpdateViews is enumerating _viewUpdateQueue. Adding
        /// to a HashSet during its own enumeration would throw. UpdateViews moves these requests
        /// back into the main queue once it finishes.
        /// </summary>
        private HashSet<ISceneNodeView<V>> _tmpViewUpdateQueue = new HashSet<ISceneNodeView<V>>();
        /// <summary>
        /// Sets the batch size of the time-sliced paths in UpdateViews and RecreateViews. Each pass
        /// copies at most five queue entries into this array.
        /// </summary>
        private ISceneNodeView<V>[] _viewUpdateBuffer = new ISceneNodeView<V>[5];
        private ISceneNode<V>[] _nodeUpdateBuffer = new ISceneNode<V>[5];
        
        private ISceneManager<V> _sceneManager;
        private IRenderWindowHost _renderWindowHost;

        private ITransformation<V, double> _view;
        private ITransformation<V, double> _projection;
        private ITransformation<V, double> _homogenousToViewport;

        private ITransformation<V, double> _worldToViewport;
        private ITransformation<V, double> _viewportToWorld;

        private ISceneViewMode<V> _sceneViewMode;
        private ICameraNode<V> _cameraNode;
        private V _padding;
        private Predicate<ISceneNode<V>> _visibleNodePredicate;
        /// <summary>
        /// True only while UpdateViews is running; the EnqueViewUpdate overloads use it to choose
        /// which queue receives a request.
        /// </summary>
        private bool _updatingViews;
        /// <summary>
        /// Limits the synchronous re-runs of UpdateViews to three nested calls. It is reset to zero
        /// when the outermost call returns.
        /// </summary>
        private int _recursionDepth;
        private UpdateRequestEventArgs _updateRequestEventArgs = new UpdateRequestEventArgs();
        /// <summary>
        /// CreateDefaultTransformation is abstract and runs here, before the derived constructor
        /// body. An override must not rely on fields that the derived constructor sets.
        /// </summary>
        protected SceneViewer(ISceneViewMode<V> sceneViewMode)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewMode, "sceneViewMode");

            SceneViewMode = sceneViewMode;

            // All five transformations start as the same default instance until a camera and a
            // sized host replace them.
            _homogenousToViewport = _view =
                _projection = _worldToViewport =
                _viewportToWorld = CreateDefaultTransformation();

            _nodeChilndrenViews = new Dictionary<ISceneNode<V>, List<ISceneNodeView<V>>>();
        }

        public IRenderWindowHost RenderWindowHost
        {
            set
            {
                // Without this early return, assigning the same host again would tear down and
                // rebuild every view.
                if (value == _renderWindowHost)
                    return;

                IRenderWindowHost oldValue = _renderWindowHost;
                // The old host is unsubscribed and the views it rendered are disposed before the
                // field changes. DisposeViewersCache is abstract, so what it releases is decided
                // by the subclass.
                if (_renderWindowHost != null)
                {
                    _renderWindowHost.PropertyChanged -= OnRenderWindowHostPropertyChanged;
                    DisposeSceneView();
                    DisposeViewersCache();
                }
                _renderWindowHost = value;
                if (RenderWindowHost != null)
                {
                    RenderWindowHost.PropertyChanged += OnRenderWindowHostPropertyChanged;
                    
                    // The field is assigned directly, not through the HomogeneousToViewport
                    // setter. UpdateProjectionMatrix then recomputes the projection and the
                    // composed transformations from it.
                    if (RenderWindowHost.HasSize)
                        _homogenousToViewport = CreateHomogeneousToViewport();
                    else
                        _homogenousToViewport = CreateDefaultTransformation();

                    UpdateProjectionMatrix();
                }

                OnRenderWindowHostChanged(oldValue, value);
            }
            get
            {
                return _renderWindowHost;
            }
        }
        public ISceneManager<V> SceneManager
        {
            set
            {
                if (value == _sceneManager)
                    return;
                
                // Views of the old manager's root are disposed while _sceneManager still points at
                // it. DisposeSceneView reads the root through that field, so it must run before
                // the field changes.
                if(_sceneManager != null)
                {
                    DisposeSceneView();
                    _sceneManager.PropertyChanged -= OnSceneManagerPropertyChanged;
                    _sceneManager.SelectedNodes.PropertyChanged -= OnSelectedNodesChanged;
                    _sceneManager.HighlightedNodes.PropertyChanged -= OnHighlightedNodesChanged;
                }
                _sceneManager = value;
                if (_sceneManager != null)
                {
                    // UpdateSceneView only builds views once the render host reports IsReady.
                    // Otherwise building waits for the host's IsReady change.
                    UpdateSceneView();
                    _sceneManager.PropertyChanged += OnSceneManagerPropertyChanged;
                    _sceneManager.SelectedNodes.PropertyChanged += OnSelectedNodesChanged;
                    _sceneManager.HighlightedNodes.PropertyChanged += OnHighlightedNodesChanged;
                }
            }
            get
            {
                return _sceneManager;
            }
        }
        
        public ISceneViewMode<V> SceneViewMode
        {
            set
            {
                SetValue(nameof(SceneViewMode), value != _sceneViewMode, value, ref _sceneViewMode);
            }
            get
            {
                return _sceneViewMode;
            }
        }
        public ICameraNode<V> Camera
        {
            set
            {
                SetValue(nameof(Camera), _cameraNode != value, value, ref _cameraNode);
            }
            get
            {
                return _cameraNode;
            }
        }

        public ITransformation<V, double> View
        {
            private set
            {
                SetValue(nameof(View), value, ref _view);
            }
            get
            {
                return _view;
            }
        }
        public ITransformation<V, double> Projection
        {
            private set
            {
                SetValue(nameof(Projection), value, ref _projection);
            }
            get
            {
                return _projection;
            }
        }
        /// <summary>
        /// Composes View followed by Projection. It is computed on each read, not stored.
        /// </summary>
        public ITransformation<V, double> ViewProjection
        {
            get
            {
                return View.AppendIfNotNull(Projection);
            }
        }

        public ITransformation<V, double> HomogeneousToViewport
        {
            private set
            {
                SetValue(nameof(HomogeneousToViewport), value, ref _homogenousToViewport);
            }
            get
            {
                return _homogenousToViewport;
            }
        }
        public ITransformation<V, double> WorldToViewport
        {
            private set
            {
                SetValue(nameof(WorldToViewport), value, ref _worldToViewport);
            }
            get
            {
                return _worldToViewport;
            }
        }
        public ITransformation<V, double> ViewportToWorld
        {
            private set
            {
                SetValue(nameof(ViewportToWorld), value, ref _viewportToWorld);
            }
            get
            {
                return _viewportToWorld;
            }
        }

        public double MeterToPixelRatio
        {
            get
            {
                // 96 is used when no host is attached. At 96 DPI the ratio is 96 × 100 / 2.54 ≈
                // 3779.5 pixels per meter.
                double dpi = 96;
                if (RenderWindowHost != null)
                    dpi = RenderWindowHost.DPI;

                // DPI counts pixels per inch; 1 inch equals 2.54 centimeters, so this yields pixels per meter.
                return dpi * 100 / 2.54;
            }
        }
        /// <summary>
        /// Passed to the camera by Zoom as the margin around the zoomed bounding box.
        /// </summary>
        public V Padding
        {
            get
            {
                return _padding;
            }
            set { SetValue(nameof(Padding), !_padding.Equals(value), value, ref _padding); }
        }
        /// <summary>
        /// Appended after the camera's view in UpdateViewMatrix, so View maps into pixel units
        /// whenever this is set.
        /// </summary>
        public ITransformation<V, double> MeterToPixel
        {
            protected set; get;
        }
        public ITransformation<V, double> PixelToMeter
        {
            protected set; get;
        }
        /// <summary>
        /// Null when there is no scene manager or no scene, in which case ZoomScene does nothing.
        /// </summary>
        public virtual IBoundingBox<V> SceneBoundingBox
        {
            get
            {
                return SceneManager?.Scene?.VisibleGlobalBoundingBox;
            }
        }
        /// <summary>
        /// When set, nodes it rejects get no views, and neither do their descendants: both AddChild
        /// and AddAllChildrenViews stop at a rejected node.
        /// </summary>
        public Predicate<ISceneNode<V>> VisibleNodePredicate
        {
            set
            {
                SetValue(nameof(VisibleNodePredicate), (_visibleNodePredicate != value), value, ref _visibleNodePredicate);
            }
            get
            {
                return _visibleNodePredicate;
            }
        }
        /// <summary>
        /// Flattens every child-view list lazily. Enumerating it while views are being added or
        /// removed changes the dictionary and throws.
        /// </summary>
        public IEnumerable<ISceneNodeView<V>> AllSceneNodeViews
        {
            get
            {
                return from i in _nodeChilndrenViews
                       from v in i.Value
                       select v;
            }
        }
        /// <summary>
        /// Changing it through SetRenderingOffset leads, by default, to a full view rebuild through
        /// DoOnRenderingOffsetChanged.
        /// </summary>
        public V RenderingOffset
        {
            get;
            private set;
        }       
        /// <summary>
        /// Disposes every view under the root and builds them again. Nothing happens without a root
        /// or while the host is missing or not ready.
        /// </summary>
        public void ForceCompleteViewRecreation()
        {
            if (SceneManager?.Root == null)
                return;

            if (RenderWindowHost == null || !RenderWindowHost.IsReady)
                return;

            DisposeSceneView();
            CreateRootView();
            ForceRedraw();
        }        
        /// <summary>
        /// Disposes the node's current views at once but builds the new ones later, when
        /// RecreateViews runs. A parentless node is looked up under the scene root.
        /// </summary>
        public void EnqueViewRecreation(ISceneNode<V> sceneNode)
        {
            if (sceneNode == null)
                return;

            ISceneNode<V> parent = sceneNode.Parent;
            if (parent == null)
                parent = SceneManager?.Root;

            // RemoveChild clears the node's subtree with isDisposingNodeView set, which also stops
            // observing the node and removes it from the recreate queue. Observing and queuing
            // must therefore come after this call.
            if(parent != null)
                RemoveChild(parent, sceneNode, false);

            StartObserving(sceneNode);
            _recreateViewsQueue.Add(sceneNode);
            ForceRedraw();
        }
        /// <summary>
        /// FindViews runs recursively here, so the node's own views and every view stored under its
        /// descendants are queued.
        /// </summary>
        public void EnqueViewUpdate(ISceneNode<V> sceneNode)
        {
            if (_updatingViews)
                FindViews(sceneNode, _tmpViewUpdateQueue, true);
            else
                FindViews(sceneNode, _viewUpdateQueue, true);

            ForceRedraw();
        }
        public void EnqueViewUpdate(ISceneNodeView<V> sceneNodeView)
        {
            // A view that is neither enabled nor has geometry views is not queued.
            if (!sceneNodeView.IsEnabled && !sceneNodeView.HasGeometryViews)
                return;

            if (_updatingViews)
                _tmpViewUpdateQueue.Add(sceneNodeView);
            else
                _viewUpdateQueue.Add(sceneNodeView);

            ForceRedraw();
        }
        /// <summary>
        /// Only the main queue is checked; a request waiting in _tmpViewUpdateQueue during an
        /// update pass stays there.
        /// </summary>
        public void DequeViewUpdate(ISceneNodeView<V> sceneNodeView)
        {
            _viewUpdateQueue.Remove(sceneNodeView);
        }
        /// <summary>
        /// Does not count _tmpViewUpdateQueue, which is only filled while UpdateViews runs and is
        /// emptied before it returns.
        /// </summary>
        public bool HasViewsToUpdate()
        {
            return _viewUpdateQueue.Count > 0 || _recreateViewsQueue.Count > 0;
        }
        public bool IsViewUpdateQueued(ISceneNodeView<V> sceneNodeView)
        {
            return _viewUpdateQueue.Contains(sceneNodeView);
        }
        public bool IsViewRecreateQueued(ISceneNode<V> sceneNode)
        {
            return _recreateViewsQueue.Contains(sceneNode);
        }
        public void UpdateViews()
        {
            if (_viewUpdateQueue.Count == 0)
                return;

            _updatingViews = true;
            // Time-slicing is only used for an asynchronous host with more queued views than one
            // batch holds. Every other case updates the whole queue at once.
            if (RenderWindowHost != null && RenderWindowHost.CanBeAsync && _viewUpdateQueue.Count > _viewUpdateBuffer.Length)
            {
                long start = Stopwatch.GetTimestamp();
                // The do-while always runs at least one batch, even if the time limit has already
                // passed. It stops when the queue is empty or 50 milliseconds have elapsed.
                do
                {
                    int count = System.Math.Min(_viewUpdateQueue.Count, _viewUpdateBuffer.Length);
                    _viewUpdateQueue.CopyTo(_viewUpdateBuffer, 0, count);
                    for (int i = 0; i < count; i++)
                    {
                        ISceneNodeView<V> nodeView = _viewUpdateBuffer[i];
                        // One failing view is logged and does not stop the rest of the batch from
                        // updating.
                        try
                        {
                            nodeView.UpdateViews();
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.Instance.AddException(ex);
                        }
                    }

                    // Views leave the queue only after the batch has run. A view that asks for
                    // another update during its own UpdateViews goes to the temporary queue, so
                    // that request is not lost.
                    foreach (ISceneNodeView<V> nodeView in _viewUpdateBuffer)
                        _viewUpdateQueue.Remove(nodeView);

                    if (_viewUpdateQueue.Count == 0)
                        break;

                } while (Stopwatch.GetTimestamp() - start < _tickLimit);
            }
            else
            {
                // Enumerating the live queue is allowed here because _updatingViews sends new
                // requests to the temporary queue.
                foreach (ISceneNodeView<V> nodeView in _viewUpdateQueue)
                {
                    try
                    {
                        nodeView.UpdateViews();
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.Instance.AddException(ex);
                    }
                }
                _viewUpdateQueue.Clear();
            }

            _updatingViews = false;
            // Requests made during the pass are merged back only after _updatingViews is false, so
            // later calls write to the main queue again.
            if (_tmpViewUpdateQueue.Count > 0)
            {
                foreach (ISceneNodeView<V> sceneNodeView in _tmpViewUpdateQueue)
                    _viewUpdateQueue.Add(sceneNodeView);

                _tmpViewUpdateQueue.Clear();
            }
            if (_viewUpdateQueue.Count > 0)
            {
                // An asynchronous host finishes the work on a later frame by asking for a redraw.
                // A synchronous host re-runs the update here, at most three times.
                if (RenderWindowHost.CanBeAsync)
                    RenderWindowHost.NeedsRedraw = true;
                else if(_recursionDepth < 0x3)
                {
                    _recursionDepth++;
                    UpdateViews();
                }
            }
            else
            {
                // Once the queue is drained, the buffer slots are cleared so the array does not
                // keep references to views.
                for (int i = 0; i < _viewUpdateBuffer.Length; i++)
                    _viewUpdateBuffer[i] = null;
            }
            _recursionDepth = 0;
        }
        /// <summary>
        /// Builds the views of each queued node under its parent, or under the root for a
        /// parentless node. AddChild also builds the views of the node's descendants.
        /// </summary>
        public void RecreateViews()
        {
            if (_recreateViewsQueue.Count == 0)
                return;

            // Same batching and 50-millisecond cap as UpdateViews, with the same batch size of
            // five. Nodes left over trigger another redraw so the next OnBeforeRendering continues
            // with them.
            if (RenderWindowHost != null && RenderWindowHost.CanBeAsync && _recreateViewsQueue.Count > _nodeUpdateBuffer.Length)
            {
                long start = Stopwatch.GetTimestamp();
                int count;
                do
                {
                    count = System.Math.Min(_recreateViewsQueue.Count, _nodeUpdateBuffer.Length);
                    _recreateViewsQueue.CopyTo(_nodeUpdateBuffer, 0, count);
                    for (int i = 0; i < count; i++)
                    {
                        ISceneNode<V> sceneNode = _nodeUpdateBuffer[i];
                        // A node whose views fail to build is logged and still removed from the
                        // queue with the rest of the batch.
                        try
                        {
                            ISceneNode<V> parent = sceneNode.Parent;
                            if (parent == null)
                                parent = SceneManager?.Root;

                            if (parent != null)
                                AddChild(parent, sceneNode);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.Instance.AddException(ex);
                        }
                    }

                    foreach (ISceneNode<V> sceneNode in _nodeUpdateBuffer)
                        _recreateViewsQueue.Remove(sceneNode);

                    if (_recreateViewsQueue.Count == 0)
                        break;

                } while (Stopwatch.GetTimestamp() - start < _tickLimit);

                if (_recreateViewsQueue.Count > 0)
                    RenderWindowHost.NeedsRedraw = true;
                else
                {
                    for (int i = 0; i < _nodeUpdateBuffer.Length; i++)
                        _nodeUpdateBuffer[i] = null;
                }

                return;
            }

            // The non-batched path enumerates the queue directly and empties it after every node
            // has been processed.
            foreach (ISceneNode<V> sceneNode in _recreateViewsQueue)
            {
                ISceneNode<V> parent = sceneNode.Parent;
                if (parent == null)
                    parent = SceneManager?.Root;

                if (parent != null)
                    AddChild(parent, sceneNode);
            }
            _recreateViewsQueue.Clear();
        }
        public void ForceRedraw()
        {
            if (RenderWindowHost != null)
                RenderWindowHost.NeedsRedraw = true;
        }
        /// <summary>
        /// Does nothing without a camera or a bounding box. The camera receives Padding together
        /// with the box.
        /// </summary>
        public void Zoom(IBoundingBox<V> boundingBox, SizeModes3D sizeMode, double aspectRatio)
        {
            if (Camera != null && boundingBox != null)
                Camera.Zoom(boundingBox, Padding, sizeMode, aspectRatio);
        }
        public void ZoomScene(SizeModes3D sizeMode, double aspectRatio)
        {
            Zoom(SceneBoundingBox, sizeMode, aspectRatio);
        }
        public void OnViewersSetChanged()
        {
            CreateRootView();
        }
        public void SetRenderingOffset(V renderingOffset)
        {
            RenderingOffset = renderingOffset;
            DoOnRenderingOffsetChanged();
        }
        /// <summary>
        /// Returns the views of the node and of all its descendants. The set removes any duplicates
        /// before the array is made.
        /// </summary>
        public ISceneNodeView<V>[] FindViews(ISceneNode<V> sceneNode, bool recursive = true)
        {
            HashSet<ISceneNodeView<V>> sceneNodeViews = new HashSet<ISceneNodeView<V>>();
            FindViews(sceneNode, sceneNodeViews, recursive);
            return sceneNodeViews.ToArray();
        }
        /// <summary>
        /// Builds views for the root's descendants. The root itself gets no view, but it is
        /// observed so that changes to its children are caught.
        /// </summary>
        public void CreateRootView()
        {
            ISceneNode<V> root = _sceneManager?.Root;
            if (root == null)
                return;

            AddAllChildrenViews(root);
            ForceRedraw();
        }
        /// <summary>
        /// Queued recreations run before queued updates, both before the frame is drawn.
        /// </summary>
        public virtual void OnBeforeRendering(object sender, EventArgs e)
        {
            RecreateViews();
            UpdateViews();
        }
        public abstract Size2 GetSizeOfCurrentView();
        public abstract void OnRendering(object sender, EventArgs e);
        /// <summary>
        /// The base implementation runs first, and then particular properties get extra handling.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(SceneViewMode))
            {
                OnSceneViewModeChanged(newValue as ISceneViewMode<V>, oldValue as ISceneViewMode<V>);
            }
            else if (propertyName == nameof(Camera))
            {
                // Only the concrete CameraNode type is subscribed and unsubscribed. Another
                // ICameraNode implementation is not observed for later View or Projection changes.
                if(oldValue is CameraNode<V>)
                    (oldValue as CameraNode<V>).PropertyChanged -= OnCameraChanged;
                if(newValue is CameraNode<V>)
                {
                    (newValue as CameraNode<V>).PropertyChanged += OnCameraChanged;
                    // The view matrix is rebuilt for any new camera. The projection needs the
                    // aspect ratio, so it is only rebuilt once the host has a size.
                    UpdateViewMatrix();
                    if (RenderWindowHost != null && RenderWindowHost.HasSize)
                        UpdateProjectionMatrix();
                }

                ForceRedraw();
            }

            else if(propertyName == "RenderableComparer")
            {
                ForceRedraw();
            }

            else if (propertyName == nameof(VisibleNodePredicate))
            {
                ForceRedraw();
            }
        }
        /// <summary>
        /// Moves the ViewerSetsChanged subscription from the old mode to the new one. A change of
        /// viewer sets later rebuilds every view.
        /// </summary>
        protected virtual void OnSceneViewModeChanged(ISceneViewMode<V> newValue, ISceneViewMode<V> oldValue)
        {
            if (oldValue != null)
                oldValue.ViewerSetsChanged -= OnViewModeSetsChanged;

            if(newValue != null)
                newValue.ViewerSetsChanged += OnViewModeSetsChanged;

            UpdateSceneView();
        }
        protected virtual void OnViewModeSetsChanged(object sender, EventArgs e)
        {
            ForceCompleteViewRecreation();
        }
        protected virtual void OnRenderWindowHostChanged(IRenderWindowHost oldValue, IRenderWindowHost newValue)
        {
        }
        protected abstract void DisposeViewersCache();
        protected abstract ITransformation<V, double> CreateDefaultTransformation();
        protected abstract ITransformation<V, double> CreateHomogeneousToViewport();
        protected virtual void DoOnRenderingOffsetChanged()
        {
            ForceCompleteViewRecreation();
        }
        /// <summary>
        /// Sets the flag on each view and then continues into the views stored under that view's
        /// node. Under a group node every child view follows; under any other node only views of
        /// generated child nodes do.
        /// </summary>
        private void SetIsSelected(IEnumerable<ISceneNodeView<V>> sceneNodeViews, bool value)
        {
            foreach (ISceneNodeView<V> sceneNodeView in sceneNodeViews)
            {
                sceneNodeView.IsSelected = value;
                List<ISceneNodeView<V>> childenViews;
                if (_nodeChilndrenViews.TryGetValue(sceneNodeView.SceneNode, out childenViews))
                {
                    if (sceneNodeView.SceneNode is GroupNode<V>)
                        SetIsSelected(childenViews, value);
                    else
                        SetIsSelected(childenViews.Where(v => v.SceneNode.IsGenerated()), value);
                }
            }
        }
        private void SetIsHighlighted(IEnumerable<ISceneNodeView<V>> sceneNodeViews, bool value)
        {
            foreach (ISceneNodeView<V> sceneNodeView in sceneNodeViews)
            {
                sceneNodeView.IsHighlighted = value;
                List<ISceneNodeView<V>> childenViews;
                if (_nodeChilndrenViews.TryGetValue(sceneNodeView.SceneNode, out childenViews))
                {
                    if (sceneNodeView.SceneNode is GroupNode<V>)
                        SetIsHighlighted(childenViews, value);
                    else
                        SetIsHighlighted(childenViews.Where(v => v.SceneNode.IsGenerated()), value);
                }
            }
        }
        /// <summary>
        /// Only a change of Root rebuilds views, and only when the host is ready to render.
        /// </summary>
        private void OnSceneManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.SinglePropertyName() == nameof(SceneManager.Root))
            {
                if (RenderWindowHost != null && RenderWindowHost.IsReady)
                    ForceCompleteViewRecreation();
            }
        }
        /// <summary>
        /// Removing the handler first means repeated calls leave exactly one subscription.
        /// </summary>
        private void StartObserving(ISceneNode<V> sceneNode)
        {
            sceneNode.PropertyChanged -= OnNodePropertyChanged; //Just to make sure that we dont register the event more than once
            sceneNode.PropertyChanged += OnNodePropertyChanged;
        }
        private void StopObserving(ISceneNode<V> sceneNode)
        {
            sceneNode.PropertyChanged -= OnNodePropertyChanged;
        }
        /// <summary>
        /// Builds one view per node viewer that accepts the child, adds them to the parent's list
        /// and then builds the child's subtree. A child rejected by VisibleNodePredicate gets no
        /// views at all.
        /// </summary>
        private void AddChild(ISceneNode<V> parent, ISceneNode<V> child)
        {
            ValidationHelper.ValidateNonNullArgument(child, "node");
            
            if (VisibleNodePredicate != null && !VisibleNodePredicate(child))
                return;

            ISceneNodeViewer<V>[] viewers = SceneViewMode.NodeViewers;
            if (viewers == null)
                return;

            List<ISceneNodeView<V>> childrenViewList = GetChildrenViewList(parent, true);
            for (int i = 0; i < viewers.Length; i++)
            {
                if (viewers[i].IsCompatibleAndSuitable(child))
                {
                    ISceneNodeView<V> view = viewers[i].CreateView(child, this);
                    if (view != null)
                    {
                        // The ancestor walk is skipped entirely while nothing is selected or
                        // highlighted.
                        if (_sceneManager.SelectedNodes.Count > 0 || _sceneManager.HighlightedNodes.Count > 0)
                            EnsureIsSelectedIsHighlighted(child, view);

                        childrenViewList.Add(view);
                    }
                }
            }
            AddAllChildrenViews(child);
            ForceRedraw();
        }
        /// <summary>
        /// A new view inherits selection and highlighting from its own node and from the ancestors
        /// it follows. The walk goes up while the current node is generated or its parent is a
        /// group. For example, a generated node under a group node under a plain root is flagged if
        /// it, the group or the root is selected. The flags are only ever set with |=, never
        /// cleared.
        /// </summary>
        private void EnsureIsSelectedIsHighlighted(ISceneNode<V> child, ISceneNodeView<V> view)
        {
            ISceneNode<V> parent = child;
            while (parent.IsGenerated() || parent.Parent is GroupNode<V>)
            {
                parent = parent.Parent;
                if (parent == null)
                    break;

                view.IsHighlighted |= _sceneManager.HighlightedNodes.Contains(parent);
                view.IsSelected |= _sceneManager.SelectedNodes.Contains(parent);
            }

            view.IsHighlighted |= _sceneManager.HighlightedNodes.Contains(child);
            view.IsSelected |= _sceneManager.SelectedNodes.Contains(child);
        }
        /// <summary>
        /// With canCreate false, a node that has no list yields null and nothing is added to the
        /// dictionary.
        /// </summary>
        private List<ISceneNodeView<V>> GetChildrenViewList(ISceneNode<V> node, bool canCreate)
        {
            List<ISceneNodeView<V>> childView;
            if (_nodeChilndrenViews.TryGetValue(node, out childView))
                return childView;

            if (canCreate)
            {
                childView = new List<ISceneNodeView<V>>();
                _nodeChilndrenViews[node] = childView;
                return childView;
            }

            return null;
        }
        /// <summary>
        /// Disposes the child's views from the parent's list, then every view in its subtree.
        /// ClearChildrenViews is called with true, so the child and every descendant stop being
        /// observed whatever stopObservingChild says.
        /// </summary>
        private void RemoveChild(ISceneNode<V> parent, ISceneNode<V> child, bool stopObservingChild)
        {            
            ValidationHelper.ValidateNonNullArgument(parent, "parent");            
            ValidationHelper.ValidateNonNullArgument(child, "node");

            List<ISceneNodeView<V>> childrenViewList = GetChildrenViewList(parent, false);

            if (childrenViewList != null)
            {
                bool needsRedraw = false;
                // Walking backwards keeps the indices that are still to be visited valid while
                // RemoveAt shifts later entries.
                for (int i = childrenViewList.Count - 1; i >= 0; i--)
                {
                    ISceneNodeView<V> view = childrenViewList[i];
                    if (view.SceneNode == child)
                    {
                        DequeViewUpdate(view);
                        view.Dispose();
                        childrenViewList.RemoveAt(i);
                        needsRedraw = true;
                    }
                }

                // An empty list is dropped, so the dictionary only keeps parents that have child
                // views.
                if (childrenViewList.Count == 0)
                    _nodeChilndrenViews.Remove(parent);

                if (needsRedraw)
                    ForceRedraw();
            }
            _recreateViewsQueue.Remove(child);
            if (stopObservingChild)
                StopObserving(child);

            ClearChildrenViews(child, true);
        }
        /// <summary>
        /// The node is observed even when it has no children, so children added later still raise a
        /// change here.
        /// </summary>
        private void AddAllChildrenViews(ISceneNode<V> sceneNode)
        {            
            if (VisibleNodePredicate != null && !VisibleNodePredicate(sceneNode))
                return;

            StartObserving(sceneNode);
            
            if (sceneNode.Children.Count == 0)
                return;

            ISceneNodeViewer<V>[] viewers = SceneViewMode.NodeViewers;
            if (viewers == null)
                return;
            
            List<ISceneNodeView<V>> childrenViewList = GetChildrenViewList(sceneNode, true);
            // Each child is handled like AddChild, minus the per-child redraw, and then its own
            // children are visited recursively.
            for (int i = 0; i < sceneNode.Children.Count; i++)
            {
                ISceneNode<V> child = sceneNode.Children[i];

                if (VisibleNodePredicate != null && !VisibleNodePredicate(child))
                    continue;

                for (int j = 0; j < viewers.Length; j++)
                {
                    if (viewers[j].IsCompatibleAndSuitable(child))
                    {
                        ISceneNodeView<V> view = viewers[j].CreateView(child, this);
                        if (view != null)
                        {
                            if (_sceneManager.SelectedNodes.Count > 0 || _sceneManager.HighlightedNodes.Count > 0)
                                EnsureIsSelectedIsHighlighted(child, view);

                            childrenViewList.Add(view);
                        }
                    }
                }
                AddAllChildrenViews(child);
            }            
        }
        /// <summary>
        /// Disposes the views of every descendant. A node's own views, which live in its parent's
        /// list, are not touched. Passing false keeps the nodes observed, which
        /// OnNodeChildrenChanged relies on for a Reset.
        /// </summary>
        private void ClearChildrenViews(ISceneNode<V> sceneNode, bool isDisposingNodeView)
        {
            ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");
            List<ISceneNodeView<V>> childrenViewList = GetChildrenViewList(sceneNode, false);

            if (childrenViewList != null)
            {
                bool needsRedraw = false;
                for (int i = childrenViewList.Count - 1; i >= 0; i--)
                {
                    ISceneNodeView<V> view = childrenViewList[i];
                    DequeViewUpdate(view);
                    _recreateViewsQueue.Remove(view.SceneNode);
                    view.Dispose();
                    needsRedraw = true;
                }
                childrenViewList.Clear();
                _nodeChilndrenViews.Remove(sceneNode);

                if (needsRedraw)
                    ForceRedraw();
            }
            if (isDisposingNodeView)
            {
                _recreateViewsQueue.Remove(sceneNode);
                StopObserving(sceneNode);
            }

            // The recursion follows the node's current Children, not the dictionary. Descendants
            // that were already detached are not visited.
            foreach (ISceneNode<V> child in sceneNode.Children)
                ClearChildrenViews(child, isDisposingNodeView);
        }
        /// <summary>
        /// Only indexed item changes are handled; any other notification is ignored.
        /// </summary>
        private void OnSelectedNodesChanged(object sender, PropertyChangedEventArgs e)
        {
            IndexedItemsChangedEventArgs<int> args = e as IndexedItemsChangedEventArgs<int>;
            if (args == null)
                return;

            switch (args.Change)
            {
                case ItemsChanges.Add:
                case ItemsChanges.Remove:
                case ItemsChanges.Replace:
                    var oldNode = args.OldValue as ISceneNode<V>;
                    if (oldNode != null)
                    {
                        _viewsBuffer.Clear();
                        FindViews(oldNode, _viewsBuffer, true);
                        SetIsSelected(_viewsBuffer, false);
                        _viewsBuffer.Clear();

                        // Unselecting a subtree can clear views that another still-selected node
                        // also covers. When the removed node had children, every selected node is
                        // therefore applied again.
                        if (args.Change == ItemsChanges.Replace || args.Change == ItemsChanges.Remove)
                        {
                            if (oldNode.Children.Count > 0)
                                SelectViewFromSelectedNodes();
                        }
                    }
                    oldNode = args.NewValue as ISceneNode<V>;
                    if (oldNode != null)
                    {
                        _viewsBuffer.Clear();
                        FindViews(oldNode, _viewsBuffer, true);
                        SetIsSelected(_viewsBuffer, true);
                        _viewsBuffer.Clear();
                    }
                    ForceRedraw();
                    break;

                // A Reset carries no old or new item, so every view is cleared and the selection
                // is rebuilt from SelectedNodes.
                case ItemsChanges.Reset:
                    foreach(ISceneNodeView<V> view in AllSceneNodeViews)
                        view.IsSelected = false;
                    SelectViewFromSelectedNodes();
                    ForceRedraw();
                    break;
            }
        }
        private void SelectViewFromSelectedNodes()
        {
            foreach(ISceneNode<V> node in _sceneManager.SelectedNodes)
            {
                _viewsBuffer.Clear();
                FindViews(node, _viewsBuffer, true);
                SetIsSelected(_viewsBuffer, true);
                _viewsBuffer.Clear();
            }
        }
        /// <summary>
        /// Works like OnSelectedNodesChanged but sets IsHighlighted, and a removal does not reapply
        /// the other highlighted nodes.
        /// </summary>
        private void OnHighlightedNodesChanged(object sender, PropertyChangedEventArgs e)
        {
            IndexedItemsChangedEventArgs<int> args = e as IndexedItemsChangedEventArgs<int>;
            if (args == null)
                return;

            switch (args.Change)
            {
                case ItemsChanges.Add:
                case ItemsChanges.Remove:
                case ItemsChanges.Replace:

                    var oldNode = args.OldValue as ISceneNode<V>;
                    if (oldNode != null)
                    {
                        _viewsBuffer.Clear();
                        FindViews(oldNode, _viewsBuffer, true);
                        SetIsHighlighted(_viewsBuffer, false);
                        _viewsBuffer.Clear();
                    }
                    oldNode = args.NewValue as ISceneNode<V>;
                    if (oldNode != null)
                    {
                        _viewsBuffer.Clear();
                        FindViews(oldNode, _viewsBuffer, true);
                        SetIsHighlighted(_viewsBuffer, true);
                        _viewsBuffer.Clear();
                    }
                    
                    ForceRedraw();
                    break;

                case ItemsChanges.Reset:

                    foreach (ISceneNodeView<V> view in AllSceneNodeViews)
                        view.IsHighlighted = false;

                    foreach(ISceneNode<V> node in _sceneManager.HighlightedNodes)
                    {
                        _viewsBuffer.Clear();
                        FindViews(node, _viewsBuffer, true);
                        SetIsHighlighted(_viewsBuffer, true);
                        _viewsBuffer.Clear();
                    }

                    ForceRedraw();
                    break;
            }
        }
        /// <summary>
        /// A node's own views sit in its parent's list, with the root standing in for a parentless
        /// node. If there is neither a parent nor a root, nothing is found, not even descendants.
        /// </summary>
        private void FindViews(ISceneNode<V> sceneNode, ICollection<ISceneNodeView<V>> sceneNodeViews, bool recursive)
        {
            ISceneNode<V> parent = sceneNode.Parent;
            if (parent == null)
                parent = SceneManager?.Root;

            if (parent == null)
                return;

            List<ISceneNodeView<V>> childrenViews;
            _nodeChilndrenViews.TryGetValue(parent, out childrenViews);
            if(childrenViews != null)
            {
                foreach (ISceneNodeView<V> nodeView in childrenViews)
                {
                    if (nodeView.SceneNode == sceneNode)
                    {
                        sceneNodeViews.Add(nodeView);
                    }
                }
            }
            if (!recursive)
                return;
            
            AddAllChildrenViews(sceneNode, sceneNodeViews);
        }
        /// <summary>
        /// Collects every view stored under the node, then every view stored under each descendant.
        /// </summary>
        private void AddAllChildrenViews(ISceneNode<V> sceneNode, ICollection<ISceneNodeView<V>> sceneNodeViews)
        {
            List<ISceneNodeView<V>> childrenViews;
            _nodeChilndrenViews.TryGetValue(sceneNode, out childrenViews);

            if (childrenViews == null)
                return;

            foreach(ISceneNodeView<V> childrenView in childrenViews)
            {
                sceneNodeViews.Add(childrenView);
            }

            foreach (ISceneNode<V> child in sceneNode.Children)
                AddAllChildrenViews(child, sceneNodeViews);
        }    
        private void OnRenderWindowHostPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Views are built when the host becomes ready and disposed, together with the
                // subclass's viewer cache, when it stops being ready.
                case nameof(IRenderWindowHost.IsReady):
                    if (RenderWindowHost.IsReady)
                        UpdateSceneView();
                    else
                    {
                        DisposeViewersCache();
                        DisposeSceneView();
                    }
                    break;

                case nameof(IRenderWindowHost.Size):
                    if (!RenderWindowHost.HasSize)
                    {
                        // An unsized host gets default transformations for both projection and
                        // viewport mapping, with the projection set through its notifying setter.
                        Projection = _homogenousToViewport = CreateDefaultTransformation();
                        UpdateWorldToViewport();
                    }
                    else
                    {
                        _homogenousToViewport = CreateHomogeneousToViewport();
                        UpdateProjectionMatrix();
                    }
                    break;

                // DPI changes the meter-to-pixel ratio, so both matrices and their composition are
                // recomputed.
                case nameof(IRenderWindowHost.DPI):
                    UpdateViewMatrix();
                    UpdateProjectionMatrix();
                    break;

                case nameof(IRenderWindowHost.BackgroundColor):
                    ForceRedraw();
                    break;
            }
        }        
        /// <summary>
        /// Reuses the Root change handler by raising a synthetic Root change for the current
        /// manager. The handler's ready check therefore also applies here.
        /// </summary>
        private void UpdateSceneView()
        {
            if (_sceneManager != null)
                OnSceneManagerPropertyChanged(_sceneManager, new LorsaRa.Common.Events.PropertyChangedEventArgs(nameof(SceneManager.Root), _sceneManager.Root, null));
        }
        /// <summary>
        /// The queues are emptied because every view they could refer to has just been disposed.
        /// _tmpViewUpdateQueue is not cleared here.
        /// </summary>
        private void DisposeSceneView()
        {            
            ISceneNode<V> root = _sceneManager?.Root;
            if(root != null)
                ClearChildrenViews(root, true);
            
            _recreateViewsQueue.Clear();
            _viewUpdateQueue.Clear();
        }    
        /// <summary>
        /// World to viewport applies ViewProjection and then HomogeneousToViewport. The inverse
        /// applies the inverses in the opposite order.
        /// </summary>
        private void UpdateWorldToViewport()
        {
            ITransformation<V, double> viewProjection = ViewProjection;
            WorldToViewport = viewProjection.Append(HomogeneousToViewport);

            try
            {
                ViewportToWorld = HomogeneousToViewport.Inverse.Append(viewProjection.Inverse);
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                ViewportToWorld = null;
            }

            ForceRedraw();
        }
        /// <summary>
        /// Without a camera or a sized host the previous projection is kept, but the composed
        /// transformations are still rebuilt.
        /// </summary>
        private void UpdateProjectionMatrix()
        {   
            if (Camera != null && RenderWindowHost != null && RenderWindowHost.HasSize)
                Projection = Camera.Projection(RenderWindowHost.AspectRatio);
            
            UpdateWorldToViewport();
        }
        /// <summary>
        /// The camera's view is followed by MeterToPixel, so camera-space meters map to pixels
        /// before projection.
        /// </summary>
        private void UpdateViewMatrix()
        {
            ITransformation<V, double> tr = Camera?.View;

            View = tr.AppendIfNotNull(MeterToPixel);
            UpdateWorldToViewport();
        }
        private void OnCameraChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICameraNode<V>.View))
                UpdateViewMatrix();
            
            else if (e.PropertyName == nameof(ICameraNode<V>.Projection))
                UpdateProjectionMatrix();
        }
        /// <summary>
        /// Move only reorders children and leaves the set of views unchanged, so it is ignored.
        /// Reset clears and rebuilds the whole subtree while the node stays observed.
        /// </summary>
        private void OnNodeChildrenChanged(ISceneNode<V> sceneNode, IndexedItemsChangedEventArgs<int> e)
        {
            if (e.Change == ItemsChanges.Move)
                return;

            if (e.Change == ItemsChanges.Reset)
            {
                ClearChildrenViews(sceneNode, false);
                AddAllChildrenViews(sceneNode);
                ForceRedraw();
                return;
            }

            // For Set, the old child is removed before the new one is added, so re-setting the
            // same node builds its views again.
            ISceneNode<V> child = e.OldValue as ISceneNode<V>;
            if (child != null)
                RemoveChild(sceneNode, child, true);               

            child = e.NewValue as ISceneNode<V>;
            if (child != null)
                AddChild(sceneNode, child);
        }
        /// <summary>
        /// Handles three cases in turn: the node being detached, its Children collection changing,
        /// and whatever UpdateRequestEvent subscribers ask for.
        /// </summary>
        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ISceneNode<V> node = sender as ISceneNode<V>;
            // A node whose Parent became null has been detached. Its subtree views and its own
            // views in the old parent's list are disposed, and observation stops.
            if (node.Parent == null && e.SinglePropertyName() == nameof(ISceneNode<V>.Parent))
            {
                ClearChildrenViews(node, true);
                ISceneNode<V> child = (e as LorsaRa.Common.Events.PropertyChangedEventArgs)?.OldValue as ISceneNode<V>; //Since node.Parent already changed, we must get the old parent from the event
                RemoveChild(child, node, true);
            }

            // Changes to the Children collection arrive wrapped as a sub-property change whose
            // sender is that collection.
            if (e is SubPropertyChangedEventArgs args && args.Sender == node.Children)
            {
                IndexedItemsChangedEventArgs<int> children = args.Arguments as IndexedItemsChangedEventArgs<int>;
                if (children != null)
                    OnNodeChildrenChanged(node, children);
            }

            UpdateRequest request = GetUpdateRequest(sender, e);
            if (request == UpdateRequest.UpdateViews)
            {
                EnqueViewUpdate(node);
            }
            else if (request == UpdateRequest.RecreateViews)
                EnqueViewRecreation(node);
        }
        /// <summary>
        /// With no subscribers the answer is always None. With several, they share one argument
        /// object, so the highest request any of them makes is returned.
        /// </summary>
        private UpdateRequest GetUpdateRequest(object sender, PropertyChangedEventArgs e)
        {
            if (UpdateRequestEvent != null)
            {
                _updateRequestEventArgs.Reset(e, sender);
                UpdateRequestEvent.Invoke(this, _updateRequestEventArgs);
                return _updateRequestEventArgs.Request;
            }
            return UpdateRequest.None;
        }
    }
}
