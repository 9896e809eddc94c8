/*
 * Provides a generic base for factories that create and edit scene nodes whose geometry has one
 * concrete type G. New nodes are built from an optional material delegate and a geometry supplied
 * by the subclass. Untyped IGeometry<V> entry points, from the base factory and from
 * IGeometryNodeFactory<V>, are type-checked against G and then forwarded to abstract G-typed
 * hooks. When the edited node changes, mesh caching is toggled for the old and new geometry, and
 * the snapper's ignored nodes are updated in the begin and end states. Moving a manipulation node
 * runs through UpdateManipulatedNode, which may clone the geometry before the subclass rewrites
 * it.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

using Helper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Scene.Factories
{
    /// <summary>
    /// G is constrained to a class so that every `as G` conversion below yields null on a type
    /// mismatch instead of throwing.
    /// </summary>
    public abstract class GeometryNodeFactory<G, V> : SceneNodeFactory<V>, IGeometryNodeFactory<V>
        where G : class, IGeometry<V>
        where V : struct, IVector<V, double>
    {

        /// <summary>
        /// Backing field for CreateMaterial; when it is null, CreateObject passes a null material
        /// to CreateGeometryNode.
        /// </summary>
        private Func<IMaterial<V>> _createMaterial;

        public Func<IMaterial<V>> CreateMaterial
        {
            get { return _createMaterial; }
            set { _createMaterial = value; }
        }

        /// <summary>
        /// When true, UpdateManipulatedNode edits a clone while the node data's GeometryReplaced
        /// flag is false, so the first move does not alter the original geometry instance.
        /// </summary>
        public bool CloneGeometryOnManipulationNodeMove { get; set; }


        /// <summary>
        /// Subclass hook that rewrites the geometry from the manipulation node at changedNodeIndex;
        /// a non-null result is applied to the scene node as an extra transformation.
        /// </summary>
        public abstract ITransformation<V, double> UpdateManipulatedNodeGeometry(ITransformation<V, double> inverseGlobalTransformation, ITransformation<V, double> transformation,
                                                                                 G geometry, List<ISceneNode<V>> manipulationNodes, Int32 changedNodeIndex);

        /// <summary>
        /// Sealed so that every subclass keeps the same order: the material is resolved first, then
        /// the geometry is created, then both are combined into the node.
        /// </summary>
        public sealed override ISceneNode<V> CreateObject()
        {
            IMaterial<V> material = CreateMaterial?.Invoke();
            G geometry = CreateGeometry();
            return CreateGeometryNode(geometry, material);
        }

        public bool CanEditGeometry(IGeometry<V> geometry)
        {
            // A null geometry, or one of another type, gives false.
            return geometry is G;
        }

        public override Boolean OnCanFinish()
        {
            if (!base.OnCanFinish())
            {
                return false;
            }
            // Finishing is refused while the state machine is still in AddPointState, even if the
            // geometry is already valid.
            if (StateMachine.State == AddPointState)
            {
                return false;
            }

            G geometry = this.EditedGeometry;
            if (geometry == null)
            {
                return false;
            }

            return LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsValid<V>(geometry, true);
        }

        /// <summary>
        /// A non-G geometry returns null, which is the same value the typed hook uses for "no
        /// transformation", so callers cannot tell the two cases apart.
        /// </summary>
        ITransformation<V, double> IGeometryNodeFactory<V>.UpdateManipulatedNodeGeometry(ITransformation<V, double> inverseGlobalTransformation, ITransformation<V, double> transformation,
                                                                                         IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes, Int32 changedNodeIndex)
        {
            if (geometry is G)
            {
                return UpdateManipulatedNodeGeometry(inverseGlobalTransformation, transformation, geometry as G, manipulationNodes, changedNodeIndex);
            }
            return null;
        }

        public Boolean AddManipulationNodes(ISceneNode<V> manipulatedNode, IGeometry<V> geometry)
        {
            ValidationHelper.ValidateNonNullArgument(manipulatedNode, "manipulatedNode");

            // Without a manipulation node template or an Observable, nothing is created and the
            // call reports false.
            if (TypeHelper.IsNull(ManipulationNodeTemplate) || TypeHelper.IsNull(Observable))
            {
                return false;
            }

            if (!this.CanEditGeometry(geometry))
            {
                return false;
            }

            List<ISceneNode<V>> manipulationNodes = new List<ISceneNode<V>>();
            CreateManipulationNodes(manipulatedNode.GlobalTransformation, geometry as G, manipulationNodes);
            // An empty list is treated as nothing to edit, and nothing is registered.
            if (manipulationNodes.Count == 0)
            {
                return false;
            }
            // Positions are set right after creation so the nodes match the geometry before they
            // are added; the update result is ignored here.
            UpdateManipulationNodes(manipulatedNode.GlobalTransformation, geometry as G, manipulationNodes);

            this.AddManipulationNodes(manipulatedNode, geometry, manipulationNodes);

            return true;
        }

        public Boolean UpdateManipulationNodes(ITransformation<V, double> globalTransformation, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes)
        {
            // The && short-circuits, so a non-G geometry returns false without calling the hook.
            return geometry is G && UpdateManipulationNodes(globalTransformation, geometry as G, manipulationNodes);
        }

        public void CreateManipulationNodes(ITransformation<V, double> globalTransformation, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes)
        {
            // The geometry is converted with `as`, so a non-G geometry reaches the abstract hook
            // as null.
            CreateManipulationNodes(globalTransformation, geometry as G, manipulationNodes);
        }

        /// <summary>
        /// The edited node's geometry takes priority; the fallback is used only when exactly one
        /// manipulation node exists and its geometry is a G.
        /// </summary>
        protected G EditedGeometry
        {
            get
            {
                IGeometryNode<V> node = this.EditedNode as IGeometryNode<V>;
                if (node?.Geometry is G)
                {
                    return node.Geometry as G;
                }
                else
                {
                    if (ManipulationNodes.Count == 1 && ManipulationNodes[0].Geometry is G)
                    {
                        return ManipulationNodes[0].Geometry as G;
                    }
                }
                return null;
            }
        }

        protected override void DoOnPropertyChanged(String propertyName, Object newValue = null, Object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(this.EditedNode))
            {
                // Caching is disabled for the geometry that is now being edited and re-enabled for
                // the one that was left. For a switch from node A to node B, B's geometry is
                // disabled first, then A's is re-enabled.
                if (newValue is IGeometryNode<V>)
                {
                    MeshCacheBase.DisableCacheForGeometry((newValue as IGeometryNode<V>).Geometry);
                }
                if (oldValue is IGeometryNode<V>)
                {
                    MeshCacheBase.EnableCacheForGeometry((oldValue as IGeometryNode<V>).Geometry);
                }

                // In BeginState the new edited node is added to the snapper's ignored nodes, and
                // in EndState the old one is removed; in any other state the list stays unchanged.
                if(StateMachine.State == ObservableWithStateMachine<V>.BeginState)
                {
                    IGeometryNode<V> newEditedNode = newValue as IGeometryNode<V>;
                    if (newEditedNode != null)
                    {
                        Snapper<V> snapper = GetSnapper();
                        snapper?.Settings.IgnoredNodes.Add(newEditedNode);
                    }
                }
                else if (StateMachine.State == ObservableWithStateMachine<V>.EndState)
                {
                    IGeometryNode<V> oldEditedNode = oldValue as IGeometryNode<V>;
                    if (oldEditedNode != null)
                    {
                        Snapper<V> snapper = GetSnapper();
                        snapper?.Settings.IgnoredNodes.Remove(oldEditedNode);
                    }
                }
            }
        }

        protected override Boolean IsNodeValid(ISceneNode<V> sceneNode)
        {
            // A node is valid only if it is a geometry node whose geometry is a G that passes
            // IsValid with the flag set to true.
            IGeometryNode<V> geometryNode = sceneNode as IGeometryNode<V>;
            if (TypeHelper.IsNull(geometryNode))
            {
                return false;
            }
            G geometry = geometryNode.Geometry as G;
            if (geometry == null)
            {
                return false;
            }

            return LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsValid<V>(geometry, true);
        }

        protected sealed override Boolean UpdateManipulationNodes(ISceneNode<V> manipulatedNode, IGeometry<V> geometry, List<ISceneNode<V>> manipulationNodes)
        {
            // Nodes that are disabled or hidden anywhere in the structure are not updated, and the
            // call returns false.
            if (!manipulatedNode.IsEnabledInStructure || !Nodes.Helper.IsVisibleInStructure(manipulatedNode))
            {
                return false;
            }

            return geometry is G && UpdateManipulationNodes(manipulatedNode.GlobalTransformation, geometry as G, manipulationNodes);
        }

        protected sealed override void UpdateManipulatedNode(SceneNodeData sceneNodeData, Int32 changedNodeIndex)
        {
            ISceneNode<V> sceneNode = sceneNodeData.SceneNode;
            List<ISceneNode<V>> manipulationNodes = sceneNodeData.ManipulationNodes;
            G geometry = sceneNodeData.Geometry as G;
            if (geometry == null)
            {
                return;
            }
            // The clone happens only while GeometryReplaced is false. Later moves keep editing
            // whatever geometry the node data already holds.
            if (CloneGeometryOnManipulationNodeMove && !sceneNodeData.GeometryReplaced)
            {
                geometry = geometry.Clone() as G;
            }

            // The hook receives the node's inverse global transformation and its local
            // transformation. The transformation it returns is applied before the geometry is
            // stored.
            ITransformation<V, double> transformation = UpdateManipulatedNodeGeometry(sceneNode.InverseGlobalTransformation, sceneNode.Transformation, geometry, manipulationNodes, changedNodeIndex);
            if (transformation != null)
            {
                sceneNode.Transform(transformation);
            }

            // The geometry is stored back even when it was not cloned, so the node data always
            // holds the instance the hook edited.
            sceneNodeData.ReplaceGeometry(geometry);
        }

        /// <summary>
        /// The out geometry is the node's geometry even when it is not a G, in which case no
        /// manipulation nodes are created. For nodes that are not geometry nodes it is null.
        /// </summary>
        protected sealed override void CreateManipulationNodes(ISceneNode<V> manipulatedNode, List<ISceneNode<V>> manipulationNodes, out IGeometry<V> geometry)
        {
            if (manipulatedNode is IGeometryNode<V>)
            {
                geometry = (manipulatedNode as IGeometryNode<V>).Geometry;
                if (geometry is G)
                {
                    CreateManipulationNodes(manipulatedNode.GlobalTransformation, geometry as G, manipulationNodes);
                }
            }
            else
            {
                geometry = null;
            }
        }

        protected override void CreateManipulationNodes(ISceneNode<V> manipulatedNode, List<ISceneNode<V>> manipulationNodes, IGeometry<V> geometry)
        {
            // Unlike the out overload, this overload receives the geometry from the caller and
            // ignores any that is not a G.
            if (geometry is G)
            {
                CreateManipulationNodes(manipulatedNode.GlobalTransformation, geometry as G, manipulationNodes);
            }
        }

        /// <summary>
        /// The subclass fills the list with one node per editable feature, placed using
        /// globalTransformation; the list arrives empty from AddManipulationNodes.
        /// </summary>
        protected abstract void CreateManipulationNodes(ITransformation<V, double> globalTransformation, G geometry, List<ISceneNode<V>> manipulationNodes);

        protected abstract GeometryNode<G, V> CreateGeometryNode(G geometry, IMaterial<V> material);

        protected abstract G CreateGeometry();

        /// <summary>
        /// Repositions existing manipulation nodes from the geometry; false means the update did
        /// not apply.
        /// </summary>
        protected abstract Boolean UpdateManipulationNodes(ITransformation<V, double> globalTransformation, G geometry, List<ISceneNode<V>> manipulationNodes);
    }
}
