using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Runtime;

using LorsaRa.Common.Controls;
using LorsaRa.Common.Graphics;
using LorsaRa.Common.Math;
using LorsaRa.Common.Math.Raw;
using LorsaRa.Common.Mvvm;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.View;
using LorsaRa.Common.View.Controls;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Models;
using LorsaRa.Modelling.Scene.Content;
using LorsaRa.Modelling.Scene.Content.Boxes;
using LorsaRa.Modelling.Scene.Content.Grids;
using LorsaRa.Modelling.Scene.Content.Points;
using LorsaRa.Modelling.Scene.Content.PolyLines;
using LorsaRa.Modelling.Scene.Models;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Scenes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Viewers;
using LorsaRa.Common.IO.FileSystem;
using LorsaRa.Common.Graphics.Colors;

namespace LorsaRa.Modelling.Tests
{
	/// <summary>
	/// Test for SceneViewer
	/// </summary>
    public partial class SceneViewerTests
    {
        #region ISceneElementView

        /// <summary>
        /// Test viewer that always builds a plain GeometryNodeView, so scene tests can plug in a
        /// known view type.
        /// </summary>
        private class GeometryNodeViewer : GeometryNodeViewer<Vector2>
        {
            /// <summary>
            /// The node is cast with "as", so a node that is not an IGeometryNode&lt;Vector2&gt;
            /// reaches the view constructor as null.
            /// </summary>
            public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
            {
                return new GeometryNodeView(node as IGeometryNode<Vector2>, this, sceneViewer);
            }
        }

        /// <summary>
        /// Same as GeometryNodeViewer but builds a RecursiveGeometryNodeView, letting tests compare
        /// the two view kinds under one scene viewer.
        /// </summary>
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
