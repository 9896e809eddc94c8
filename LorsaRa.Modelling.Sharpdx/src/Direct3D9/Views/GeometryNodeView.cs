/*
 * Binds the generic scene geometry view to the Direct3D 9 Mesh type. GeometryPropertyNodeView
 * reads its geometry from a dynamic property of the scene node. When that property changes, it
 * asks the scene viewer to rebuild the node's view rather than patching it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views
{
    public class GeometryNodeView<V> : Scene.Views.GeometryNodeView<Mesh<V>, V>
        where V : struct, IVector<V, double>
    {
        public GeometryNodeView(IGeometryNode<V> geometryNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(geometryNode, sceneNodeViewer, sceneViewer)
        {
        }

        public GeometryNodeView(ISceneNode<V> sceneNode, IGeometry<V> geometry, IMaterial<V> material, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(sceneNode, geometry, material, sceneNodeViewer, sceneViewer)
        {
        }

        /// <summary>
        /// Protected for subclasses that build the view without a material.
        /// </summary>
        protected GeometryNodeView(ISceneNode<V> sceneNode, IGeometry<V> geometry, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer) 
            : base(sceneNode, geometry, sceneNodeViewer, sceneViewer)
        {
        }
    }
    
    public class GeometryPropertyNodeView<V> : GeometryNodeView<V>
        where V : struct, IVector<V, double>
    {
        public GeometryPropertyNodeView(IGeometryNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, DynamicProperty geometryMeshProperty)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
            GeometryMeshProperty = geometryMeshProperty;
        }

        /// <summary>
        /// Reads the geometry from the node through the property once, at construction, and passes
        /// it to the base view.
        /// </summary>
        public GeometryPropertyNodeView(ISceneNode<V> sceneNode, IMaterial<V> material, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, DynamicProperty geometryMeshProperty)
            : base(sceneNode, LorsaRa.Common.Collections.Helper.Value<IGeometry<V>>(sceneNode, geometryMeshProperty), material, sceneNodeViewer, sceneViewer)
        {
            GeometryMeshProperty = geometryMeshProperty;
        }

        /// <summary>
        /// Read from the node on each access, not cached, so it follows the property's current
        /// value.
        /// </summary>
        public IMeshable<ISurfaceMeshParameters<V>, V> GeometryMesh
        {
            get
            {
                return LorsaRa.Common.Collections.Helper.Value<IMeshable<ISurfaceMeshParameters<V>, V>>(SceneNode, GeometryMeshProperty);
            }
        }
        
        public DynamicProperty GeometryMeshProperty
        {
            get;
            private set;
        }

        protected override bool DoOnSceneNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, string singlePropertyName)
        {
            // The base handler gets the first chance; a change it handles is not also treated as a
            // mesh change.
            if (base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName))
            {
                return true;
            }

            // GeometryMeshProperty must be non-null here; a match queues recreation of the whole
            // view for this node and reports the change as handled.
            if (singlePropertyName == GeometryMeshProperty.Name)
            {
                SceneViewer.EnqueViewRecreation(SceneNode);
                return true;
            }
            return false;
        }
    }
}
