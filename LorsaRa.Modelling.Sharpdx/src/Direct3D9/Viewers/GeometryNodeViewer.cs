/*
 * Creates the Direct3D9 view for a geometry node, bound to this viewer and the given scene viewer;
 * a node that is not an IGeometryNode is passed on as null.
 */
using System;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;
namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;


public class GeometryNodeViewer<V> : Scene.Viewers.GeometryNodeViewer<V> where V : struct, IVector<V,Double> {
	public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer) {
		return new GeometryNodeView<V>(node as IGeometryNode<V>, this, sceneViewer);
	}
}
