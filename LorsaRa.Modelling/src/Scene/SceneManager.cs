/*
 * Manages a scene graph over vector type V. A permanent RootNode holds the current Scene node as a
 * child, alongside lists of selected and highlighted nodes. The manager lazily builds a bounding
 * volume hierarchy over the global boxes of the scene's nodes and of extra root snap nodes, and
 * lazily collects snap data from geometry nodes. Once built, the hierarchy is dropped when the
 * Scene reports a sub-change or is replaced, and snap data and snap lines are cleared with it.
 * SuppressBVHRegeneration pauses this until its handle is disposed, and subclasses supply the
 * concrete hierarchy through CreateBoundingVolumeHierarchy.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using System.Linq;
using LorsaRa.Common.Events;

namespace LorsaRa.Modelling.Scene
{
    public abstract partial class SceneManager<V> : NotifyPropertyChange, ISceneManager<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Fixed top of the graph: it has no layer, transformation or parent, and setters that
        /// would change these throw NotSupportedException.
        /// </summary>
        public class RootNode : SceneItem, ISceneNode<V>
        {
            private NotifyChangeList<ISceneNode<V>> _children;
            public RootNode()
            {
                _children = new NotifyChangeList<ISceneNode<V>>();
                // Registers the children list for sub-change tracking under the name Children.
                RegisterSubChanged(true, _children, nameof(Children));
            }
            public bool IsValid => true;

            public ISceneNodeLayer Layer
            {
                get => null;
                set => throw new NotSupportedException();
            }

            public bool HasTransformation => false;

            public ITransformation<V, double> Transformation
            {
                get => null;
                set => throw new NotSupportedException();
            }
            public ITransformation<V, double> InverseTransformation => null;

            public ITransformation<V, double> GlobalTransformation => null;
            public ITransformation<V, double> InverseGlobalTransformation => null;

            public IBoundingBox<V> GlobalBoundingBox => BoundingBox;
            public IBoundingBox<V> GlobalBoundingBoxOfThisNode => null;
            public IBoundingBox<V> VisibleGlobalBoundingBox => BoundingBox;
            public bool HasChildren => _children.Count > 0;
            public INotifyChangeList<ISceneNode<V>> Children => _children;
            public ISceneNode<V> Parent => null;

            public void SetParent(ISceneNode<V> parent, bool removeFromOldParent = true)
            {
                throw new NotSupportedException();
            }

            IEnumerable<ISceneNode<V>> IChildren<ISceneNode<V>>.Children => Children;

            public bool IsEnabled { get => true; set => throw new NotSupportedException(); }
            public bool IsVisible { get => true; set => throw new NotSupportedException(); }
            public bool IsEnabledInStructure => IsEnabled;
            public bool IsVisibleInStructure => IsVisible;
            public IBoundingRegion<V> BoundingRegion => BoundingBox;

            /// <summary>
            /// Recomputed on each access by merging the children's boxes, with null boxes filtered
            /// out first; the global variants return the same box because the root has no
            /// transformation.
            /// </summary>
            public IBoundingBox<V> BoundingBox => LorsaRa.Math.LinearAlgebra.Geometry.Helper.MergeGeneric<V>(LorsaRa.Common.Collections.Helper.NonNull<IBoundingBox<V>>(Children.Select<ISceneNode<V>, IBoundingBox<V>>((n) => n.BoundingBox)));
            public IBoundingBox<V> VisibleBoundingBox => BoundingBox;
            public IBoundingBox<V> GlobalVisibleBoundingBox => GlobalBoundingBox;

            public void InvalidateGlobalTransformation()
            {
            }

            public void InvalidateCachedValues()
            {
            }

            public void Transform(ITransformation<V, double> transformation)
            {
                throw new NotSupportedException();
            }

            public IBoundingBox<V> GetBoundingBox(ITransformation<V, double> transformation)
            {
                return BoundingBox;
            }

            public OrientedBoundingBox<V> CreateOrientedBoundingBox(ITransformation<V, double> transformation)
            {
                return BoundingBox.CreateOrientedBoundingBox(transformation);
            }

            /// <summary>
            /// Leaves min and max unchanged: the root adds no extent of its own.
            /// </summary>
            public void GrowBoundingBox(ref V min, ref V max, bool onlyEnabled, bool onlyVisible, ITransformation<V, double> transformation)
            {
            }

            public void GrowBoundingBoxByThisNode(ref V min, ref V max, ITransformation<V, double> transformation)
            {
            }
        }

        /// <summary>
        /// Handle returned by SuppressBVHRegeneration; Dispose first clears the suppression field,
        /// then drops any built hierarchy once for all edits made meanwhile.
        /// </summary>
        private class BVHInvalidationHelper : System.IDisposable
        {
            private SceneManager<V> _sceneManager;

            public BVHInvalidationHelper(SceneManager<V> sceneManager)
            {
                _sceneManager = sceneManager;
            }

            public void Dispose()
            {
                _sceneManager._bvhRegenerationSuppressHelper = null;
                _sceneManager.InvalidateBVH(_sceneManager.Scene);
                _sceneManager = null;
            }
        }
        /// <summary>
        /// nodes[i] belongs to boundingBoxes[i]; both are the manager's reused buffers, which the
        /// next build or invalidation clears.
        /// </summary>
        protected abstract BoundingVolumeHierarchy<ISceneNode<V>, V> CreateBoundingVolumeHierarchy(IList<ISceneNode<V>> nodes, IList<PointTuple<V>> boundingBoxes);

        public SceneManager()
        {
            _selectedNodes = new NotifyChangeList<ISceneNode<V>>();
            _highlightedNodes = new NotifyChangeList<ISceneNode<V>>();

            _nodesBVHBuffer = new List<ISceneNode<V>>();
            _boxesBVHBuffer = new List<PointTuple<V>>();
            _root = new RootNode();
            _rootSnapNodes = new List<ISceneNode<V>>();

            // By default this is true only when the child is generated and its parent is not.
            _nodeTranversalUseParentPredicate = (child, parent) => Nodes.Helper.IsGenerated<V>(child) && !Nodes.Helper.IsGenerated<V>(parent);
        }

        /// <summary>
        /// Non-null exactly while suppression is active.
        /// </summary>
        private IDisposable _bvhRegenerationSuppressHelper;

        /// <summary>
        /// Extra nodes outside Scene that are added to both the hierarchy and the snap data.
        /// </summary>
        private List<ISceneNode<V>> _rootSnapNodes;

        private List<ISceneNode<V>> _nodesBVHBuffer;
        private List<PointTuple<V>> _boxesBVHBuffer;
        private BoundingVolumeHierarchy<ISceneNode<V>, V> _bvh;
        private ISceneNode<V> _root;
        private ISceneNode<V> _scene;
        private INotifyChangeList<ISceneNode<V>> _selectedNodes;
        private INotifyChangeList<ISceneNode<V>> _highlightedNodes;
        private Dictionary<ISceneNode<V>, SnapData<V>> _snapData;
        private System.Predicate<ISceneNode<V>> _nodeTranversalEndPredicate;
        private System.Predicate<ISceneNode<V>> _nodeTranversalStartPredicate;
        private System.Func<ISceneNode<V>, ISceneNode<V>, bool> _nodeTranversalUseParentPredicate;

        public ISceneNode<V> Root => _root;

        public ISceneNode<V> Scene
        {
            get => _scene;
            set => SetValue(nameof(Scene), _scene != value, value, ref _scene);
        }
        public INotifyChangeList<ISceneNode<V>> SelectedNodes => _selectedNodes;
        public INotifyChangeList<ISceneNode<V>> HighlightedNodes => _highlightedNodes;

        /// <summary>
        /// Builds on first access with observeScene true, so later Scene changes invalidate it
        /// again.
        /// </summary>
        public BoundingVolumeHierarchy<ISceneNode<V>, V> BoundingVolumeHierarchy
        {
            get
            {
                if (_bvh == null)
                {
                    BuildBVH(true);
                }

                return _bvh;
            }
        }
        /// <summary>
        /// Fills entries from Scene.AllChildren() and then from the root snap nodes, so a node in
        /// both keeps the later entry. It also builds the hierarchy if missing, because
        /// InvalidateBVH returns early without one, and only InvalidateBVH clears this cache on
        /// scene changes.
        /// </summary>
        public Dictionary<ISceneNode<V>, SnapData<V>> SnapData
        {
            get
            {
                if (_snapData == null)
                {
                    _snapData = new Dictionary<ISceneNode<V>, SnapData<V>>();

                    if (Scene != null)
                    {
                        FillSnapData(Scene.AllChildren());
                    }

                    if (_rootSnapNodes.Count > 0)
                    {
                        FillSnapData(_rootSnapNodes);
                    }

                    if (_bvh == null)
                    {
                        BuildBVH(true);
                    }
                }

                return _snapData;
            }
        }

        public Predicate<ISceneNode<V>> NodeTranversalEndPredicate { get => _nodeTranversalEndPredicate; set => SetValue(nameof(NodeTranversalEndPredicate), _nodeTranversalEndPredicate != value, value, ref _nodeTranversalEndPredicate); }
        public Predicate<ISceneNode<V>> NodeTranversalStartPredicate { get => _nodeTranversalStartPredicate; set => SetValue(nameof(NodeTranversalStartPredicate), _nodeTranversalStartPredicate != value, value, ref _nodeTranversalStartPredicate); }
        public Func<ISceneNode<V>, ISceneNode<V>, bool> NodeTranversalUseParentPredicate { get => _nodeTranversalUseParentPredicate; set => SetValue(nameof(NodeTranversalUseParentPredicate), _nodeTranversalUseParentPredicate != value, value, ref _nodeTranversalUseParentPredicate); }
        public bool IsBVHRegenerationSuppressed => _bvhRegenerationSuppressHelper != null;

        public IEnumerable<ISceneNode<V>> RootSnapNodes => _rootSnapNodes;

        /// <summary>
        /// Clears snap data so the next access includes the node; the hierarchy is not invalidated,
        /// so the node enters it only at the next rebuild.
        /// </summary>
        public void AddRootSnapNode(ISceneNode<V> sceneNode)
        {
            _snapData = null;
            _rootSnapNodes.Add(sceneNode);
        }

        public void RemoveSnapNode(ISceneNode<V> sceneNode)
        {
            _snapData = null;
            _rootSnapNodes.Remove(sceneNode);
        }

        /// <summary>
        /// Only geometry nodes whose geometry is IModellingGeometry get an entry.
        /// </summary>
        private void FillSnapData(IEnumerable<ISceneNode<V>> nodes)
        {
            foreach (ISceneNode<V> node in nodes)
            {
                if (node is IGeometryNode<V> geometryNode)
                {
                    if(geometryNode.Geometry is IModellingGeometry<V> modellingGeometry)
                    {
                        SnapData<V> snapData = new SnapData<V>();
                        modellingGeometry.AddSnapData(snapData);
                        _snapData[node] = snapData;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves cached snap data and the hierarchy untouched.
        /// </summary>
        protected void AddRootSnapNodeWithoutInvalidation(ISceneNode<V> sceneNode)
        {
            _rootSnapNodes.Add(sceneNode);
        }

        /// <summary>
        /// Only one suppression at a time. Unregistering Scene and the early return in OnSubChanged
        /// together stop edits from invalidating the hierarchy.
        /// </summary>
        public IDisposable SuppressBVHRegeneration()
        {
            if (_bvhRegenerationSuppressHelper != null)
            {
                throw new InvalidOperationException("BVH regeneration is already suppressed.");
            }

            RegisterSubChange(false, Scene, nameof(Scene));
            _bvhRegenerationSuppressHelper = new BVHInvalidationHelper(this);
            return _bvhRegenerationSuppressHelper;
        }

        /// <summary>
        /// Does nothing unless suppressed. Rebuilds with observeScene false, so the scene stays
        /// unregistered and later edits still do not invalidate.
        /// </summary>
        public void RegenerateBVHIfSuppressed()
        {
            if (_bvhRegenerationSuppressHelper == null)
            {
                return;
            }

            InvalidateBVH(Scene);
            BuildBVH(false);
        }

        /// <summary>
        /// Builds the hierarchy over the global boxes of the scene's nodes (the scene node and each descendant, each by its own extent,
        /// without its children) and of the root snap nodes; with observeScene, scene changes
        /// invalidate it again.
        /// </summary>
        private void BuildBVH(bool observeScene)
        {
            _nodesBVHBuffer.Clear();
            _boxesBVHBuffer.Clear();
            var nodes = Scene == null ? _rootSnapNodes : Scene.ThisAndAllChildren().Concat(_rootSnapNodes);
            foreach (var node in nodes)
            {
                // NaN marks an empty box; a node that adds no extent leaves min as NaN and is
                // skipped, so it is absent from both buffers.
                V min = default(V), max = default(V);
                min.Set(double.NaN);
                max.Set(double.NaN);
                node.GrowBoundingBoxByThisNode(ref min, ref max, node.GlobalTransformation);
                if (min.IsNaN())
                    continue;
                _nodesBVHBuffer.Add(node);
                _boxesBVHBuffer.Add(new PointTuple<V>(min, max));
            }
            // Registration happens only for observed builds; the rebuild from
            // RegenerateBVHIfSuppressed keeps the scene unobserved.
            if (observeScene && Scene != null)
                RegisterSubChange(true, Scene, nameof(Scene));
            _bvh = CreateBoundingVolumeHierarchy(_nodesBVHBuffer, _boxesBVHBuffer);
        }

        /// <summary>
        /// No-op when nothing is built, so snap data and snap lines then stay too. The passed scene
        /// is unregistered, which is the old one on replacement.
        /// </summary>
        private void InvalidateBVH(ISceneNode<V> scene)
        {
            if (_bvh == null)
            {
                return;
            }

            RegisterSubChange(false, scene, nameof(Scene));
            _bvh = null;
            _snapData = null;
            _nodesBVHBuffer.Clear();
            _boxesBVHBuffer.Clear();

            RemoveAllSnapLines();
        }

        public void RemoveAllSnapLines()
        {
            // Removes nodes whose IsSnapLineProperty value is true, from both the root snap nodes
            // and the root's children.
            _rootSnapNodes.Remove((n) => LorsaRa.Common.Collections.Helper.Value<bool>(n, Nodes.Helper.IsSnapLineProperty));
            Root.Children.Remove((n) => LorsaRa.Common.Collections.Helper.Value<bool>(n, Nodes.Helper.IsSnapLineProperty));
        }

        /// <summary>
        /// On replacement, the old scene is invalidated, or only unregistered while suppressed. The
        /// old scene is then swapped out of Root.Children for the new one.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Scene))
            {
                if (_bvhRegenerationSuppressHelper == null)
                {
                    InvalidateBVH(oldValue as ISceneNode<V>);
                }
                else
                {
                    RegisterSubChange(false, oldValue as ISceneNode<V>, nameof(Scene));
                }

                if (oldValue is ISceneNode<V>)
                {
                    Root.Children.Remove(oldValue as ISceneNode<V>);
                }

                if (newValue is ISceneNode<V>)
                {
                    Root.Children.Add(newValue as ISceneNode<V>);
                }
            }
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);

            if (_bvhRegenerationSuppressHelper != null)
            {
                return;
            }

            // Changes to the list of available properties are ignored; any other sub-change whose
            // sender is the current Scene invalidates.
            if (LorsaRa.Common.Events.Helper.LastSubArguments(e).PropertyName() == nameof(ISceneNode<V>.AvailableProperties))
            {
                return;
            }
            else if(sender == Scene)
            {
                InvalidateBVH(Scene);
            }
        }
    }
}
