/*
 * Supplies two test viewers for SceneViewer over Vector2 nodes, both deriving from
 * GeometryNodeViewer and differing only in the view type CreateView builds: GeometryNodeView or
 * RecursiveGeometryNodeView.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Runtime;

using LorsaRa.Common.MVVM;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Tests
{
	/// <summary>
	/// Test for SceneViewer
	/// </summary>
    public partial class SceneViewerTests
    {
        #region ISceneElementView

        private class GeometryNodeViewer : GeometryNodeViewer<Vector2>
        {
            public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
            {
                // The as cast yields null when the node is not an IGeometryNode, and the viewer
                // passes itself as the view's owning viewer along with the scene viewer.
                return new GeometryNodeView(node as IGeometryNode<Vector2>, this, sceneViewer);
            }
        }

        private class RecursiveGeometryNodeViewer : GeometryNodeViewer<Vector2>
        {
            public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
            {
                return new RecursiveGeometryNodeView(node as IGeometryNode<Vector2>, this, sceneViewer);
            }
        }

        #endregion
    }
}
