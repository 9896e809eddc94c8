using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;
using SharpDX.Direct3D9;
using System;
using System.Linq;

namespace LorsaRa.Lighting.Sharpdx.Direct3D9.Viewers
{
    public class GeometryPropertyNodeViewer<V> : SceneNodeViewer<V>
        where V : struct, IVector<V, double>
    {
        public GeometryPropertyNodeViewer()
            : base()
        {
        }

        public DynamicProperty GeometryMeshProperty { get; set; }

        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            // A null GeometryMeshProperty rejects every node, so the property must be set before
            // the viewer can accept anything. The base check runs first and rejects a null node
            // before its DP is read.
            if (!base.IsCompatible(sceneNode) || GeometryMeshProperty == null) { return false; }
            return sceneNode.DP.Contains(GeometryMeshProperty);
        }

        public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            // A node that is not an IGeometryNode reaches the view as null.
            return new GeometryPropertyNodeView<V>(node as IGeometryNode<V>, this, sceneViewer, GeometryMeshProperty);
        }
    }
}
