/*
 * Unit tests for the ellipse node factory in the 3D scene editor. Each test builds a scene and
 * editor host with Helper.InitSceneEditor3D, subscribes a factory and usually a Snapper, then
 * drives the factory with cursor positions and left clicks through the host. The tests check the
 * factory's state machine, the edited node, the nodes added to the scene, and how the ellipse
 * responds when its manipulation nodes are moved. Subscribe must come before IsEnabled is set and
 * before any clicks, because input reaches the factory only through the host.
 */
using System.Linq;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;
using NodesHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories {
    /// <summary>
    /// Derives from TestBase; every test creates its own factory, scene and host, so no state is
    /// shared between tests.
    /// </summary>
    [TestClass]
    public class EllipseNodeFactoryTests : TestBase {
        #region Test methods

        /// <summary>
        /// A factory that has not been subscribed must report default values and expose its three
        /// creation modes in a fixed order.
        /// </summary>
        [TestMethod]
        public void Initialization() {
            var factory = new EllipseNodeFactory();
            // The expected starting state is EndState, not BeginState; BeginState is only asserted
            // after the factory is subscribed and enabled.
            Helper.AssertDefaultFactoryValues(factory, ObservableWithStateMachine<Vector3>.EndState, 3, 3);
            // Mode ids are checked by index, so reordering the modes inside the factory breaks
            // this test.
            Assert.AreEqual("CircleCenterAndCorner", factory.FactoryModes[0].Id);
            Assert.AreEqual("EllipseTwoCorners", factory.FactoryModes[1].Id);
            Assert.AreEqual("CircleTwoCorners", factory.FactoryModes[2].Id);
        }

        /// <summary>
        /// Runs the default center-and-corner mode: the first click fixes the center and the second
        /// fixes the radius.
        /// </summary>
        [TestMethod]
        public void CircleCenterAndCornerStateMachine() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory();

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);
            // The snapper is subscribed to the same host so that cursor positions go through
            // snapping, as they do in the editor.
            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);
            snapper.IsEnabled = true; // this is normally done by the snapper factory
            factory.IsEnabled = true;

            // move to the first point
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(Properties.Resources.SceneNodeFactory_ConfirmCenter, factory.Message);
            // In the begin state only the editor data position is offered for snapping, because
            // only the center is being placed.
            var propertiesToUpdateWhenSnapping = factory.AvailableProperties.ToArray();
            Assert.AreEqual(1, propertiesToUpdateWhenSnapping.Length);
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty),
                propertiesToUpdateWhenSnapping[0]); // the properties to update during snapping
            // Clicks use the unsnapped viewport position; the factory reads the cursor position
            // from the host when the click is raised.
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // second point
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.AreEqual(Properties.Resources.SceneNodeFactory_ConfirmPoint, factory.Message);
            // Once the center is fixed, two properties are offered, in order: radius first, then
            // position.
            propertiesToUpdateWhenSnapping = factory.AvailableProperties.ToArray();
            Assert.AreEqual(2, propertiesToUpdateWhenSnapping.Length);
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(EditorData<Vector3>.RadiusProperty),
                propertiesToUpdateWhenSnapping[0]); // the properties to update during snapping
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty),
                propertiesToUpdateWhenSnapping[1]); // the properties to update during snapping
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 250);
            // The radius follows the cursor before any click, so the preview is already sized when
            // the second click confirms it.
            Assert.AreEqual(1.581d, factory.EditorData.Radius, 0.001);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            // A finished creation leaves the factory in EndState because AutoReset is not set
            // here.
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);

            // there should be a circle node
            var circleNode = scene.Scene.Children
                .First(n => (n as IGeometryNode<Vector3>)?.Geometry is Ellipse) as IGeometryNode<Vector3>;
            // First returns the first child whose geometry is an Ellipse, and the cast to
            // IGeometryNode is what the asserts below use.
            Assert.IsNotNull(circleNode);
            var circle3D = circleNode.Geometry as Ellipse;
            // A circle has equal half sizes, so both components of HalfSize match the 1.581 radius
            // read before the click.
            MathHelper.AssertAreEqual(new Vector3(-4.2, 0, -2.5), circleNode.GlobalBoundingBox.Position, 0.001);
            MathHelper.AssertAreEqual(new Vector2(1.581, 1.581), (Vector2)circle3D.HalfSize, 0.001);
        }

        /// <summary>
        /// Disabling the factory halfway through a creation must cancel it rather than leave a
        /// half-built node behind.
        /// </summary>
        [TestMethod]
        public void DisablingFactoryClearsEditedNode() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory();

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);
            snapper.IsEnabled = true; // this is normally done by the snapper factory
            factory.IsEnabled = true;

            // move to the first point
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // move to the second point and close the factory
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            // Setting IsEnabled to false while in SecondPoint is the only trigger here; no click
            // completes the ellipse.
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
            Assert.IsNull(factory.EditedNode);
        }

        /// <summary>
        /// The same cancellation as the previous test, with AutoReset on: disabling still ends in
        /// EndState and does not restart.
        /// </summary>
        [TestMethod]
        public void DisablingWithAutoResetFactoryClearsEditedNode() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory { AutoReset = true };

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);
            snapper.IsEnabled = true; // this is normally done by the snapper factory
            factory.IsEnabled = true;

            // move to the first point
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // move to the second point and close the factory
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
            Assert.IsNull(factory.EditedNode);
        }

        /// <summary>
        /// With AutoReset, each finished ellipse sends the state machine back to BeginState and the
        /// factory stays enabled, ready for the next one.
        /// </summary>
        [TestMethod]
        public void StateMachineWithAutoReset() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory { AutoReset = true };

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);
            snapper.IsEnabled = true; // this is normally done by the snapper factory
            factory.IsEnabled = true;

            // The scene starts with one child, so the final count of 3 means exactly two ellipses
            // were added.
            Assert.AreEqual(1, scene.Scene.Children.Count);
            // Counts PropertyChanged events on the state machine to check how many transitions
            // each click causes.
            int changeCount = 0;
            factory.StateMachine.PropertyChanged += (s, e) => changeCount++;

            // move to the first point
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // move to the second point and create the ellipse
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            // The first click makes one transition, from BeginState to SecondPoint.
            Assert.AreEqual(1, changeCount);

            // reset the state machine to the begin state
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            // Completing an ellipse with AutoReset raises two events, so the count goes from 1 to
            // 3.
            Assert.AreEqual(3, changeCount);

            // create a second ellipse
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            // Starting the second ellipse makes one transition, so the count is 4.
            Assert.AreEqual(4, changeCount);

            // freeze the ellipse
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
            // The edited node is captured before the click so the test can show that the click
            // replaces it.
            var ellipseNode = factory.EditedNode;
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            // After the auto reset, EditedNode is a different object from the ellipse just
            // finished, so later edits cannot change the node that was added.
            Assert.AreNotEqual(ellipseNode, factory.EditedNode);
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            Assert.IsTrue(factory.IsEnabled);
            Assert.AreEqual(6, changeCount);
            Assert.AreEqual(3, scene.Scene.Children.Count);
        }

        /// <summary>
        /// The helper checks that removing a point from an ellipse is rejected.
        /// </summary>
        [TestMethod]
        public void RemovePoint() {
            Helper.AssertRemovePointIsNotSupported(new EllipseNodeFactory(), new Ellipse(new Size2(1, 2)));
        }

        /// <summary>
        /// AddPoint must refuse every node it is given: the ellipse node itself, an unrelated node,
        /// and one of the ellipse's own manipulation nodes.
        /// </summary>
        [TestMethod]
        public void AddPoint() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            // A plain SceneNode is used as the manipulation node template so that
            // AddManipulationNodes can create handles.
            var factory = new EllipseNodeFactory {
                ManipulationNodeTemplate = new SceneNode<Vector3>()
            };

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            var ellipseNode = NodesHelper.Node3D<Ellipse>(new Ellipse(1, 2), null);
            Assert.IsTrue(factory.AddManipulationNodes(ellipseNode));
            // Manipulation nodes are found as root children marked as factory manipulation nodes;
            // index 1 below needs at least two of them.
            var manipulationNodes = scene.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            Assert.IsFalse(factory.AddPoint(ellipseNode, null));
            Assert.IsFalse(factory.AddPoint(new SceneNode<Vector3>(), null));
            Assert.IsFalse(factory.AddPoint(manipulationNodes[1], null));
        }

        /// <summary>
        /// Moving each of the four manipulation nodes changes only the ellipse's half size; the
        /// position stays on the node transform.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMoved() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory();
            // The States value is read and discarded before the template is set; nothing else in
            // the test uses it.
            _ = factory.StateMachine.States;
            factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            var ellipse = new Ellipse(new Size2(1, 2));
            var ellipseNode = NodesHelper.Node3D<Ellipse>(ellipse, null);
            ellipseNode.Transform(MatrixD3.Translation(1, 2, 0));
            Assert.IsTrue(factory.AddManipulationNodes(ellipseNode));
            var manipulationNodes = scene.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            // An ellipse gets four handles: three on its outline, at indexes 0 to 2, and its
            // center at index 3.
            Assert.AreEqual(4, manipulationNodes.Length);
            // move 1st point
            manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
            // Moving the first handle by -0.01 in y shrinks the half height by 0.01, to 0.99,
            // while the half width stays 0.5.
            MathHelper.AssertAreEqual(new Size2(0.5, 0.99), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            // The ellipse's own offset stays zero and the node keeps its (1, 2, 0) translation, so
            // handle moves never move the shape.
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move 2nd point
            manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
            // The second handle moves +0.01 in x, and the half width grows from 0.5 to 0.51.
            MathHelper.AssertAreEqual(new Size2(0.51, 0.99), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move 3rd point
            manipulationNodes[2].Transform(MatrixD3.Translation(0.01, 0.01, 0));
            // The third handle moves +0.01 in y, and the half height drops again, from 0.99 to
            // 0.98.
            MathHelper.AssertAreEqual(new Size2(0.51, 0.98), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move center
            manipulationNodes[3].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
            // Moving the center handle by (-0.02, -0.03) widens the half width by 0.02, to 0.53,
            // and leaves the half height at 0.98.
            MathHelper.AssertAreEqual(new Size2(0.53, 0.98), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
        }

        /// <summary>
        /// Repeats the handle moves with the ellipse rotated in its plane, both in its own geometry
        /// and on its node, so each move acts in the rotated axes.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMovedWithTransformedEllipse() {
            Helper.InitSceneEditor3D(out var scene, out var sceneEditorHost, out var renderWindow);
            var factory = new EllipseNodeFactory();
            _ = factory.StateMachine.States;
            factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

            // subscribe to editor host
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            var ellipse = new Ellipse(new Size2(1, 2));
            // Together with the node rotation by PI/20, this gives a total in-plane rotation of
            // 0.2 PI, which is 36 degrees.
            ellipse.Transform(MatrixD3.Rotation(ellipse.PlaneNormal, System.Math.PI * 0.15));
            var ellipseNode = NodesHelper.Node3D<Ellipse>(ellipse, null);
            ellipseNode.Transform(MatrixD3.Rotation(ellipse.PlaneNormal, System.Math.PI / 20));
            ellipseNode.Transform(MatrixD3.Translation(1, 2, 0));
            Assert.IsTrue(factory.AddManipulationNodes(ellipseNode));
            var manipulationNodes = scene.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(4, manipulationNodes.Length);
            // move 1st point
            manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
            // The move of (-0.01, -0.01) projected on the rotated y axis is 0.01 * (cos 36° - sin
            // 36°), about 0.002213, so the half height becomes 0.997787.
            MathHelper.AssertAreEqual(new Size2(0.5, 0.997787), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move 2nd point
            manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
            // The second move, projected on the rotated x axis, has the same size, 0.002212, so
            // the half width becomes 0.502212.
            MathHelper.AssertAreEqual(new Size2(0.502212, 0.997787), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move 3rd point
            manipulationNodes[2].Transform(MatrixD3.Translation(0.01, 0.01, 0));
            // Again the same projected size: the half height falls by another 0.002212 to
            // 0.995575.
            MathHelper.AssertAreEqual(new Size2(0.502212, 0.995575), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
            // move center
            manipulationNodes[3].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
            // The center move (-0.02, -0.03) projected on the rotated x axis is 0.02 * cos 36° +
            // 0.03 * sin 36°, about 0.033814, so the half width grows to 0.536026.
            MathHelper.AssertAreEqual(new Size2(0.536026, 0.995575), ellipse.HalfSize);
            MathHelper.AssertAreEqual(new Vector3(), ellipse.Transformation.ToMatrixD3().Offset);
            // Even with the rotations, both offsets stay unchanged, so the edit goes into the half
            // size and not into any transform.
            MathHelper.AssertAreEqual(new Vector3(1, 2, 0), ellipseNode.Transformation.ToMatrixD3().Offset);
        }

        /// <summary>
        /// The helper checks that moving a manipulation node works on a cloned geometry, using a
        /// circle of radius 1.
        /// </summary>
        [TestMethod]
        public void CloneGeometryOnManipulationNodeMove() {
            Helper.AssertCloneGeometryOnManipulationNodeMove(new EllipseNodeFactory(),
                new Ellipse(1));
        }

        #endregion Test methods
    }
}
