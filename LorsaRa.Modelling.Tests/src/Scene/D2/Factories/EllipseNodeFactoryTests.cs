/*
 * Drives the ellipse factory through a scene viewer built by the shared test helper and checks its
 * state machine, prompts, editable properties and resulting nodes. The interactive tests subscribe
 * the factory and a snapper to one SceneEditorHost, then enable the factory. They set viewport
 * cursor positions and send left clicks to the host. The manipulation tests skip clicking and call
 * AddManipulationNodes on a prepared, translated geometry node. They then move the generated
 * handle nodes and read back the ellipse half-size and both offsets.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LinearAlgebraHelper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories {
    [TestClass]
    public class EllipseNodeFactoryTests : TestBase {
        #region testmethods

        /// <summary>
        /// A new factory reports EndState until it is enabled. The mode ids are checked by index,
        /// so reordering FactoryModes breaks this test.
        /// </summary>
        [TestMethod]
        public void Initialization() {
            EllipseNodeFactory factory = new EllipseNodeFactory();
            Helper.AssertDefaultFactoryValues<Ellipse, Vector2>(factory, ObservableWithStateMachine<Vector2>.EndState, 3, 3);

            // Default modes
            Assert.AreEqual("CircleCenterAndCorner", factory.FactoryModes[0].Id);
            Assert.AreEqual("EllipseTwoCorners", factory.FactoryModes[1].Id);
            Assert.AreEqual("CircleTwoCorners", factory.FactoryModes[2].Id);
        }

        /// <summary>
        /// Follows the default mode at index 0: one click fixes the centre and a second click fixes
        /// a point on the circle.
        /// </summary>
        [TestMethod]
        public void CircleCenterAndCornerStateMachine() {
            // Each test gets its own scene, host and render window from the helper, so nothing
            // carries over between tests except the static resource sets reset in Init.
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> renderWindow);

            // Add the node type factory to the SceneEditorHost
            EllipseNodeFactory factory = new EllipseNodeFactory();
            // Subscribe must succeed before Observable is set, and the factory's state machine
            // only reacts to host clicks once IsEnabled is set below.
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            // Add a snapper to improve usability
            Snapper snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            // First beginning state
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(LorsaRa.Modelling.Properties.Resources.SceneNodeFactory_ConfirmCenter, factory.Message);

            IProperty[] props = factory.AvailableProperties.ToArray();
            Assert.AreEqual(1, props.Length);
            // Before the centre is confirmed, only the position inside the observable's editor
            // data is offered for editing.
            Assert.AreEqual<IProperty>(ObservableWithStateMachine<Vector2>.EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty), props[0]);

            // First mouse click -> confirm position
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();
            // After one click the machine sits in the intermediate state named "SecondPoint", and
            // the prompt switches from the centre message to the point message.
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.AreEqual(LorsaRa.Modelling.Properties.Resources.SceneNodeFactory_ConfirmPoint, factory.Message);

            // Check properties of the shown node
            props = factory.AvailableProperties.ToArray();
            Assert.AreEqual(2, props.Length);
            // Once the centre is fixed, the radius becomes editable and is listed ahead of the
            // position; the test compares by index, so this order is part of the contract.
            Assert.AreEqual<IProperty>(ObservableWithStateMachine<Vector2>.EditorDataProperty.SubProperty(EditorData<Vector3>.RadiusProperty), props[0]);
            Assert.AreEqual<IProperty>(ObservableWithStateMachine<Vector2>.EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty), props[1]);

            // Second mouse click -> confirm edges
            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 250);
            // The radius is checked before the second click, so setting the cursor position alone
            // already updates the previewed radius.
            Assert.AreEqual(1.5811, factory.EditorData.Radius, 0.0001);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            // Takes the first scene child whose geometry is an Ellipse; First throws if the click
            // did not add one.
            IGeometryNode<Vector2> node = scene.Scene.Children.Where(n => n is IGeometryNode<Vector2> gn && gn.Geometry is Ellipse).First() as IGeometryNode<Vector2>;
            Assert.IsNotNull(node);
            Ellipse ellipse = node.Geometry as Ellipse;
            LinearAlgebraHelper.AssertAreEqual(new Vector2(-4.2, 2.5), node.GlobalBoundingBox.Position, 1e-12);
            // Both half-size components equal the previewed radius, so this mode always yields a
            // circle rather than a general ellipse.
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1.5811, 1.5811), (Vector2)ellipse.HalfSize, 0.0001);
        }

        /// <summary>
        /// Disabling mid-edit, after the centre click, must abort the edit instead of leaving a
        /// half-built node.
        /// </summary>
        [TestMethod]
        public void DisablingFactoryClearsEditedNode() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            // Add the node type factory to the SceneEditorHost
            EllipseNodeFactory factory = new EllipseNodeFactory();
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            // Add a snapper to improve usability
            Snapper snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // First mouse click -> confirm position
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);

            // Cancel edit
            factory.IsEnabled = false;

            // Disabling from "SecondPoint" jumps straight to EndState without a second click.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);

            // Check that the editedNode is cleared
            Assert.IsNull(factory.EditedNode);
        }

        /// <summary>
        /// Same cancellation with AutoReset on: disabling still ends in EndState, not BeginState,
        /// so AutoReset only restarts after a completed node.
        /// </summary>
        [TestMethod]
        public void DisablingWithAutoResetFactoryClearsEditedNode() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            // Add the node type factory to the SceneEditorHost
            EllipseNodeFactory factory = new EllipseNodeFactory {AutoReset = true};
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            // Add a snapper to improve usability
            Snapper snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // First mouse click -> confirm position
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);

            // Cancel edit
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);

            // Check that the editedNode is cleared
            Assert.IsNull(factory.EditedNode);
        }

        /// <summary>
        /// Builds two ellipses in a row to show that AutoReset returns the machine to BeginState
        /// after each completion and keeps the factory enabled.
        /// </summary>
        [TestMethod]
        public void StateMachineWithAutoReset() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            // Add the node type factory to the SceneEditorHost
            EllipseNodeFactory factory = new EllipseNodeFactory {AutoReset = true};
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            // Add a snapper to improve usability
            Snapper snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            // The helper's scene starts with exactly one child, which is the baseline for the
            // final count.
            Assert.AreEqual(1, scene.Scene.Children.Count);
            int changeCount = 0;
            // The handler is attached after enabling, so the enable transition is not counted;
            // each later PropertyChanged on the state machine adds one.
            factory.StateMachine.PropertyChanged += (s, e) => changeCount++;
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // First mouse click -> confirm position
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.AreEqual(1, changeCount);

            // Second mouse click -> confirm corner (add node to scene)
            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            host.OnSceneViewerMouseLeftButtonClick();
            // Completing a node raises two notifications (count 1 to 3) and ends in BeginState
            // rather than EndState.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(3, changeCount);

            // Third mouse click -> confirm position
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.AreEqual(4, changeCount);

            // Keeps the node edited during the second ellipse, to check after completion that a
            // new node replaces it.
            ISceneNode<Vector2> node = factory.EditedNode;

            // Final mouse click -> confirm corner (add ellipse to scene)
            host.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            // After the reset the factory holds a different edited node, so finished nodes are
            // never reused for the next edit.
            Assert.AreNotEqual(node, factory.EditedNode);

            // Check if Factory is enabled
            Assert.IsTrue(factory.IsEnabled);
            // Two completed ellipses give 1 + 2 + 1 + 2 = 6 notifications.
            Assert.AreEqual(6, changeCount);

            // One initial child plus two created ellipses gives 3.
            Assert.AreEqual(3, scene.Scene.Children.Count);
        }

        /// <summary>
        /// Ellipses have no removable points, so the shared helper checks that point removal is
        /// refused.
        /// </summary>
        [TestMethod]
        public void RemovePoint() {
            Helper.AssertRemovePointIsNotSupported(new EllipseNodeFactory(), new Ellipse(new Size2(1, 2)));
        }

        /// <summary>
        /// Handle order follows ManipulationPointsGeneration: index 0 is the top point, 1 the
        /// right, 2 the bottom and 3 the left. Each move changes only the half-axis that its handle
        /// lies on.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMoved() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            EllipseNodeFactory factory = new EllipseNodeFactory();
            var states = factory.StateMachine.States;

            // Set manipulation node
            factory.ManipulationNodeTemplate =
                new SceneNode<Vector2>();

            // The template is assigned before Subscribe; the handles found below are children of
            // the scene root.
            Assert.IsTrue(factory.Subscribe(host));

            Ellipse ellipse = new Ellipse(new Size2(1, 2));
            GeometryNode<Ellipse> geomNode = Modelling.Scene.Nodes.Helper.Node2D(ellipse);
            geomNode.Transform(MatrixD2.Translation(1, 2));

            // The node is translated by (1,2) first, so the handles start at global positions
            // around centre (1,2).
            Assert.IsTrue(factory.AddManipulationNodes(geomNode));

            ISceneNode<Vector2>[] manipNodes = scene.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(4, manipNodes.Length);

            // Bottom left
            manipNodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));
            // The top handle at (1,3) moves by (-0.01,-0.01): its y drop of 0.01 shrinks
            // half-height from 1 to 0.99, and the x part is ignored.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.5, 0.99), ellipse.HalfSize, 1e-06);
            // The centre stays put: the ellipse keeps a zero offset and the node keeps (1,2), so
            // resizing changes HalfSize only.
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Bottom right
            manipNodes[1].Transform(MatrixD2.Translation(0.01, -0.01));
            // The right handle moves by (0.01,-0.01): only x counts, so half-width grows from 0.5
            // to 0.51.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.51, 0.99), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Top right
            manipNodes[2].Transform(MatrixD2.Translation(0.01, 0.01));
            // The bottom handle moves up by 0.01, which shrinks half-height from 0.99 to 0.98; the
            // x part has no effect.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.51, 0.98), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Top left
            manipNodes[3].Transform(MatrixD2.Translation(-0.02, -0.03));
            // The left handle moves by -0.02 in x, outward, so half-width grows from 0.51 to 0.53;
            // the -0.03 in y is dropped.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.53, 0.98), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);
        }

        /// <summary>
        /// Same moves with the ellipse rotated 0.4712 rad and the node 0.1571 rad, 0.6283 rad
        /// together. A handle counts only the part of its move that lies along the rotated axis.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMovedWithTransformedEllipse() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            EllipseNodeFactory factory = new EllipseNodeFactory();
            var states = factory.StateMachine.States;

            // Set manipulation node
            factory.ManipulationNodeTemplate =
                new SceneNode<Vector2>();

            Assert.IsTrue(factory.Subscribe(host));

            // Add and transform node and geometry
            Ellipse ellipse = new Ellipse(new Size2(1, 2));
            // This rotation goes into the geometry's own transformation, separate from the node
            // rotation below, and both must be included in the projection.
            ellipse.Transform(MatrixD2.Rotation(0.47123889803846897));

            GeometryNode<Ellipse> geomNode = Modelling.Scene.Nodes.Helper.Node2D(ellipse);
            geomNode.Transform(MatrixD2.Rotation(0.15707963267948966));
            geomNode.Transform(MatrixD2.Translation(1, 2));

            Assert.IsTrue(factory.AddManipulationNodes(geomNode));

            ISceneNode<Vector2>[] manipNodes = scene.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(4, manipNodes.Length);

            // Bottom left
            manipNodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));
            // Rotated y axis is about (-0.5878, 0.8090); (-0.01,-0.01)·axis = 0.005878 - 0.008090
            // = -0.002212, so half-height 1 becomes 0.997787.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.5, 0.997787), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Bottom right
            manipNodes[1].Transform(MatrixD2.Translation(0.01, -0.01));
            // Rotated x axis is about (0.8090, 0.5878); (0.01,-0.01)·axis = 0.002212, so
            // half-width 0.5 becomes 0.502212.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.502212, 0.997787), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Top right
            manipNodes[2].Transform(MatrixD2.Translation(0.01, 0.01));
            // The bottom handle pushes by (0.01,0.01); its component along the y axis is 0.002212
            // inward, giving 0.995575.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.502212, 0.995575), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);

            // Top left
            manipNodes[3].Transform(MatrixD2.Translation(-0.02, -0.03));
            // Along the negative x axis, (-0.02,-0.03) projects to 0.01618 + 0.01763 = 0.033814
            // outward, so 0.502212 becomes 0.536026.
            LinearAlgebraHelper.AssertAreEqual(new Size2(0.536026, 0.995575), ellipse.HalfSize, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0, 0), ellipse.Transformation.ToMatrixD2().Offset, 1e-06);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 2), geomNode.Transformation.ToMatrixD2().Offset, 1e-06);
        }

        /// <summary>
        /// Size2(1,2) gives half-size (0.5,1), so the handles sit at centre (1,2) plus or minus
        /// those amounts along each axis. They are generated in the order top, right, bottom, left.
        /// </summary>
        [TestMethod]
        public void ManipulationPointsGeneration() {
            Helper.InitSceneViewer(out SceneManager scene, out SceneEditorHost host, out RenderWindow<Vector2> _);

            EllipseNodeFactory factory = new EllipseNodeFactory();
            var states = factory.StateMachine.States;

            // Set manipulation node
            factory.ManipulationNodeTemplate =
                new SceneNode<Vector2>();

            Assert.IsTrue(factory.Subscribe(host));

            GeometryNode<Ellipse> geomNode = Modelling.Scene.Nodes.Helper.Node2D(new Ellipse(new Size2(1, 2)));
            geomNode.Transform(MatrixD2.Translation(1, 2));

            Assert.IsTrue(factory.AddManipulationNodes(geomNode));

            ISceneNode<Vector2>[] manipNodes = scene.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(4, manipNodes.Length);

            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 3), manipNodes[0].GlobalTransformation.ToMatrixD2().Offset, 0.0001);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1.5, 2), manipNodes[1].GlobalTransformation.ToMatrixD2().Offset, 0.0001);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(1, 1), manipNodes[2].GlobalTransformation.ToMatrixD2().Offset, 0.0001);
            LinearAlgebraHelper.AssertAreEqual(new Vector2(0.5, 2), manipNodes[3].GlobalTransformation.ToMatrixD2().Offset, 0.0001);
        }

        /// <summary>
        /// Uses a one-argument Ellipse, and the shared helper checks that moving a handle works on
        /// a clone of the geometry.
        /// </summary>
        [TestMethod]
        public void CloneGeometryOnManipulationNodeMove() {
            Helper.AssertCloneGeometryOnManipulationNodeMove(new EllipseNodeFactory(), new Ellipse(1));
        }

        #endregion

        /// <summary>
        /// MSTest runs this before every test method. The resource registry is static, so it is
        /// cleared and refilled to give each test the same two sets whatever earlier tests added.
        /// </summary>
        [TestInitialize]
        public void Init() {
            LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
            // The modelling resources provide the factory prompts compared in the state machine
            // tests.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
        }
    }
}
