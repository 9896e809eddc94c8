/*
 * Drives box selection through a scene editor host the way a user would. Each test builds a scene
 * viewer, subscribes a snapper and a selector to the same host, and places line nodes in a fresh
 * scene. It then sends cursor moves and left-button presses and checks two things: the selector's
 * box mode while the drag is in progress, and the scene manager's selected nodes after release. In
 * these tests a drag toward larger x reports Overlap and a drag toward smaller x reports
 * Intersect.
 */
namespace LorsaRa.Modelling.Tests.Scene.D2
{
    using LorsaRa.Common.Collections;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry.D2;
    using LorsaRa.Modelling.Scene;
    using LorsaRa.Modelling.Scene.D2;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Nodes;
    using LorsaRa.Modelling.Scene.Nodes.D2;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;

    /// <summary>Tests the <see cref="Selector"/> class.</summary>
    public partial class SelectorTests : TestBase
    {
        #region Public methods

        /// <summary>Tests box-selection with two levels of group nodes.</summary>
        /// <remarks>This test is just there to figure out if the a group node transformation can lead
        ///  to, the filtering will not include a leaf node.</remarks>
        [TestMethod]
        public void BoxSelectionWithTwoLevelsOfGroupNodes()
        {
            // Arrange
            SceneManager sceneManager;
            SceneEditorHost sceneInputHost;
            RenderWindow<Vector2> renderWindow;
            // The helper hands back the manager, the input host and the render window through out
            // parameters. All later input goes through the host, and the selection is read back
            // from the manager.
            Tests.Helper.InitSceneViewer(out sceneManager, out sceneInputHost, out renderWindow);

            var snapper = new Snapper();
            snapper.Subscribe(sceneInputHost);
            snapper.IsEnabled = true;

            var sceneViewMode = Modelling.Scene.Helper.CreateDefaultSceneViewMode2D();
            var material = sceneViewMode.DefaultMaterial;
            var selector = new Selector(material, material);
            selector.HitTestTolerance = 1e-12; // Circumvening the tolerance range.
            selector.Subscribe(sceneInputHost);
            selector.IsEnabled = true;

            // A new empty root replaces any previous scene, so only the nodes added below can be
            // hit.
            sceneManager.Scene = new SceneNode<Vector2>();

            GeometryNode<Line> lineNode = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
            GeometryNode<Line> lineNode2 = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(0, 1)));
            GroupNode group = new GroupNode(lineNode, lineNode2);
            // The variables are reassigned to new nodes so that group2 gets its own line instances
            // rather than sharing the ones already placed under group.
            lineNode = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
            lineNode2 = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(0, 1)));
            GroupNode group2 = new GroupNode(lineNode, lineNode2);
            // After these translations, group's lines cover x from -3 to -2 and group2's cover x
            // from 3 to 4, both with y from 0 to 1.
            group.Transformation = MatrixD2.Translation(-3, 0);
            group2.Transformation = MatrixD2.Translation(3, 0);
            GroupNode supergroup = new GroupNode(group, group2);
            // Only supergroup is a direct child of the scene, and every selection asserted below
            // reports supergroup itself, never an inner group or line.
            sceneManager.Scene.Children.Add(supergroup);

            // Act1
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-4, -1));
            // The cursor position at button-down fixes one corner of the box, and each later move
            // sets the opposite corner. The mode is therefore read before release.
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-1, 1));

            // Assert1
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);

            // Act2
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert2
            Assert.AreEqual(0, sceneManager.SelectedNodes.Count);

            // Arrange2
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-4, -1));
            // This box spans x from -4 to 4, which encloses both translated groups. With that drag
            // direction, the whole supergroup ends up selected.
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(4, 1));

            // Assert3
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);

            // Act3
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert4
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            // The result replaces the earlier empty selection rather than adding to it.
            Assert.AreEqual(supergroup, sceneManager.SelectedNodes[0]);

            // Arrange3
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-1, 1));
            // Dragging from x -1 back to -4 switches the mode. The box again only reaches group,
            // yet supergroup is selected, unlike the first drag over the same area.
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-4, -1));

            // Assert5
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);

            // Act4
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert6
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.AreEqual(supergroup, sceneManager.SelectedNodes[0]);

            // Arrange4
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(2, 1));
            // This box spans x from -1 to 2, which lies between the groups and touches neither.
            // Even with the Intersect mode nothing is selected, and the earlier selection is
            // cleared.
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-1, -1));

            // Assert7
            Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);

            // Act5
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert8
            Assert.AreEqual(0, sceneManager.SelectedNodes.Count);

            // Arrange5
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-1, 1));
            // The same empty gap dragged the other way also selects nothing.
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(2, -1));

            // Assert9
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);

            // Act6
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert10
            Assert.AreEqual(0, sceneManager.SelectedNodes.Count);
        }

        /// <summary>Tests box-selection with a scene node predicate.</summary>
        [TestMethod]
        public void BoxSelectionWithPredicate()
        {
            // Arrange
            SceneManager sceneManager;
            SceneEditorHost sceneInputHost;
            RenderWindow<Vector2> renderWindow;
            Tests.Helper.InitSceneViewer(out sceneManager, out sceneInputHost, out renderWindow);

            var snapper = new Snapper();
            snapper.Subscribe(sceneInputHost);
            snapper.IsEnabled = true;

            var sceneViewMode = Modelling.Scene.Helper.CreateDefaultSceneViewMode2D();
            var material = sceneViewMode.DefaultMaterial;
            var selector = new Selector(material, material);
            // Both lines start at the origin, so the box from -5 to 5 below encloses them
            // completely.
            selector.HitTestTolerance = 1e-12; // Circumvening the tolerance range.
            selector.Subscribe(sceneInputHost);
            selector.IsEnabled = true;

            sceneManager.Scene = new SceneNode<Vector2>();

            GeometryNode<Line> lineNode = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
            GeometryNode<Line> lineNode2 = Tests.Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(0, 1)));
            sceneManager.Scene.Children.Add(lineNode);
            sceneManager.Scene.Children.Add(lineNode2);

            // Act1
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-5, -5));
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(5, 5));

            // Assert1
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);

            // Act2
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert2
            Assert.AreEqual(2, sceneManager.SelectedNodes.Count);

            // Arrange2
            selector.SceneNodePredicate = (n) => n != lineNode; // Filter away lineNode from being selectable.
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(-5, -5));
            sceneInputHost.OnSceneViewerMouseLeftButtonDown();
            Tests.Helper.MoveCursor(sceneInputHost, new Vector2(5, 5));

            // Assert3
            Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);

            // Act3
            sceneInputHost.OnSceneViewerMouseLeftButtonUp();

            // Assert4
            Assert.AreEqual(1, sceneManager.SelectedNodes.Count);
            Assert.AreEqual(lineNode2, sceneManager.SelectedNodes[0]);
        }

        /// <summary>Tests <see cref="Selector.ProcessNodes(ISceneNode{Vector2} sceneNode, INotifyChangeList{ISceneNode{Vector2}} selectedNodes,
        /// Predicate{ISceneNode{Vector2}} findPredicate, Predicate{ISceneNode{Vector2}} createPredicate,
        /// Predicate{ISceneNode{Vector2}} sceneNodePredicate, Func{ISceneNode{Vector2}, ISceneNode{Vector2}, bool} handler)"/> without predicates.</summary>
        [TestMethod]
        public void ProcessNodes_WithoutPredicates_WillReturnTheSameNode()
        {
            // Arrange
            var sceneNode = new SceneNode<Vector2>();
            // The node is passed by reference, which lets ProcessNodes swap in a different node.
            // With an empty selection list and all predicates and the handler null, the test
            // expects the original reference back.
            ISceneNode<Vector2> processedSceneNode = sceneNode;

            // Act
            Selector.ProcessNodes(ref processedSceneNode, new NotifyChangeList<ISceneNode<Vector2>>(),
                null, null, null, null);

            // Assert
            Assert.AreEqual(sceneNode, processedSceneNode);
        }
        #endregion
    }
}
