/*
 * A test drags a selection box across a 2D scene whose node traversal start predicate returns
 * false for every node. It checks that the three top-level children are still selected, in the
 * order they were added, and that the translated group is selected as one node rather than as its
 * two lines.
 */
#nullable disable
using System;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Tests.Scene.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
    public partial class SelectorTests : TestBase
    {
        [TestMethod]
        public void BoxSelection_StartPredicateRejectsEveryNode()
        {
            Helper.InitSceneViewer(out SceneManager iSceneManager, out SceneEditorHost iSceneViewerHost, out RenderWindow<Vector2> iRenderWindow);

            #region Init items on the canvas

            // Snapper
            Snapper iSnapper = new Snapper();
            iSnapper.Subscribe(iSceneViewerHost);
            iSnapper.IsEnabled = true;

            // Selector
            IMaterial<Vector2> iDefaultMaterial = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
            Selector iSelector = new Selector(iDefaultMaterial, iDefaultMaterial);
            // With a tolerance this small, only the geometry itself can count as hit, not the
            // space near it.
            iSelector.HitTestTolerance = 1e-12;
            iSelector.Subscribe(iSceneViewerHost);
            iSelector.IsEnabled = true;

            SceneNode<Vector2> iScene = new SceneNode<Vector2>();
            iSceneManager.Scene = iScene;
            // The predicate rejects every node, so the assertions below show what selection yields
            // when traversal is refused everywhere.
            iSceneManager.NodeTranversalStartPredicate = node => false;

            GeometryNode<Line> iNodeL0 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
            GeometryNode<Line> iNodeL1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(0, 1)));

            GeometryNode<Line> iNodeR0 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
            GeometryNode<Line> iNodeR1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(0, 1)));
            GroupNode iGroupR = new GroupNode(iNodeR0, iNodeR1);
            // Translating by 3 in x places the group's lines at x 3..4 and y 0..1, which is still
            // inside the dragged box.
            iGroupR.Transformation = MatrixD2.Translation(3, 0);

            iScene.Children.Add(iNodeL0);
            iScene.Children.Add(iNodeL1);
            iScene.Children.Add(iGroupR);

            #endregion

            // The drag runs from (-10,-10) to (10,10), which encloses the left lines (0..1) and
            // the group's lines (3..4).
            Helper.MoveCursor(iSceneViewerHost, new Vector2(-10, -10));
            iSceneViewerHost.OnSceneViewerMouseLeftButtonDown();

            Helper.MoveCursor(iSceneViewerHost, new Vector2(10, 10));
            Assert.AreEqual(BoxSelectionMode.Overlap, iSelector.BoxSelectionState);
            iSceneViewerHost.OnSceneViewerMouseLeftButtonUp();
            // The count is 3, not 4, because the group's two lines are not selected separately.
            Assert.AreEqual(3, iSceneManager.SelectedNodes.Count);
            Assert.AreEqual(iNodeL0, iSceneManager.SelectedNodes[0]);
            Assert.AreEqual(iNodeL1, iSceneManager.SelectedNodes[1]);
            Assert.AreEqual(iGroupR, iSceneManager.SelectedNodes[2]);
        }
    }
}
