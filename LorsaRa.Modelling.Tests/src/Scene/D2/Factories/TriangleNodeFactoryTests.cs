/*
 * Exercises the factory that builds a triangle from three mouse clicks in a 2D scene viewer. Each
 * test creates a viewer through the shared helper and subscribes a factory to its host. Most of
 * them also enable a snapper, then drive the factory's state machine by setting a viewport cursor
 * position and raising a left click. Other tests check the result: the triangle added to the
 * scene, the cleared or replaced edited node, and how moving manipulation handles changes the
 * underlying geometry. Static string resources are reset before every test.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Linq;
using static LorsaRa.Modelling.Tests.Scene.Factories.Helper;
using Helper = LorsaRa.Modelling.Tests.Scene.Factories.Helper;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
    [TestClass]
    public class TriangleNodeFactoryTests : TestBase
    {
        [TestMethod]
        public void TriangleNodeFactoryInitialization()
        {
            var factory = new TriangleNodeFactory();
            // A freshly constructed factory sits in the End state; the helper checks the remaining
            // defaults, and the end state means it stays idle until it is enabled.
            Helper.AssertDefaultFactoryValues<Triangle, Vector2>(factory, ObservableWithStateMachine<Vector2>.EndState, 4, 1);
        }

        [TestMethod]
        public void TriangleNodeFactoryStateMachine()
        {
            // The helper creates the scene manager, the viewer host that raises the mouse events
            // and a render window; only the first two are used here.
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();

            // Subscribing to the host is what routes its clicks into the factory, so it must
            // happen before any click is simulated.
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            // The snapper listens to the same host, so each viewport cursor position is mapped and
            // snapped before the factory turns it into a vertex.
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            // Enabling the factory moves it from End to Begin, which the next assertion confirms.
            factory.IsEnabled = true;
            var state = ObservableWithStateMachine<Vector2>.BeginState;
            Assert.AreEqual(state, factory.StateMachine.State);

            // Test transition from 'Begin' to 'SecondPoint' with executing action:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = "SecondPoint";
            Assert.AreEqual(state, factory.StateMachine.State);

            // Test transition from 'SecondPoint' to 'ThirdPoint' with executing action:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = "ThirdPoint";
            Assert.AreEqual(state, factory.StateMachine.State);

            // Test transition from 'ThirdPoint' to 'End' with executing action:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = ObservableWithStateMachine<Vector2>.EndState;
            Assert.AreEqual(state, factory.StateMachine.State);

            // Without AutoReset, the factory switches itself off once the third vertex is placed.
            Assert.IsFalse(factory.IsEnabled);

            // First throws if no triangle node was added, so reaching the null check already means
            // the scene gained a triangle; the check then guards the cast to the geometry node
            // interface.
            var drawingNode1 = sceneManager.Scene.Children.Where(n => n is IGeometryNode<Vector2> && (n as IGeometryNode<Vector2>).Geometry is Triangle).First() as IGeometryNode<Vector2>;

            Assert.IsNotNull(drawingNode1);

            var triangle = drawingNode1.Geometry as Triangle;
            // The vertices are in scene coordinates after viewer mapping and snapping, not
            // viewport pixels. Clicks one and two share viewport y 100, so both points get y 2.5.
            // Clicks two and three share x 200, so both get x -3.3.
            MathHelper.AssertAreEqual(new Vector2(-4.2, 2.5), triangle.Point1, 1e-12);
            MathHelper.AssertAreEqual(new Vector2(-3.3, 2.5), triangle.Point2, 1e-12);
            MathHelper.AssertAreEqual(new Vector2(-3.3, 1.7), triangle.Point3, 1e-12);
        }

        [TestMethod]
        public void TriangleNodeFactoryDisablingFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            var state = ObservableWithStateMachine<Vector2>.BeginState;
            Assert.AreEqual(state, factory.StateMachine.State);

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = "SecondPoint";
            Assert.AreEqual(state, factory.StateMachine.State);

            // Disabling in the middle of a drawing, after only one vertex, must force the state
            // machine back to End.
            factory.IsEnabled = false;

            state = ObservableWithStateMachine<Vector2>.EndState;
            Assert.AreEqual(state, factory.StateMachine.State);

            // The half-built node is dropped instead of being left as the edited node.
            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod]
        public void TriangleNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();
            factory.AutoReset = true;
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            var state = ObservableWithStateMachine<Vector2>.BeginState;
            Assert.AreEqual(state, factory.StateMachine.State);

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

            // With AutoReset the factory is already back in Begin and still enabled after the
            // third click; disabling it must still reach End and release the edited node.
            factory.IsEnabled = false;

            state = ObservableWithStateMachine<Vector2>.EndState;
            Assert.AreEqual(state, factory.StateMachine.State);

            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod]
        public void TriangleNodeFactoryStateMachineWithAutoReset()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();
            factory.AutoReset = true;
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneViewerHost);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            // The viewer setup leaves exactly one child in the scene before any drawing starts.
            Assert.AreEqual(1, sceneManager.Scene.Children.Count);

            var changeCount = 0;
            // Counts every property change the state machine raises, so the test can tell how many
            // transitions each click caused.
            factory.StateMachine.PropertyChanged += (s, e) => changeCount++;

            var state = ObservableWithStateMachine<Vector2>.BeginState;
            Assert.AreEqual(state, factory.StateMachine.State);

            // Test transition from 'Begin' to 'SecondPoint' with executing action:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = "SecondPoint";
            Assert.AreEqual(state, factory.StateMachine.State);
            // One click gives one transition: Begin to SecondPoint.
            Assert.AreEqual(1, changeCount);

            // Test transition from 'SecondPoint' to 'ThirdPoint' with executing action:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            state = "ThirdPoint";
            Assert.AreEqual(state, factory.StateMachine.State);
            Assert.AreEqual(2, changeCount);

            // Test transition from 'ThirdPoint' to 'End' with executing action and start a new drawing:
            sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            // The node being edited is captured before the final click, so the test can prove a
            // new one replaces it.
            var currentNode = factory.EditedNode;
            sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreNotEqual(currentNode, factory.EditedNode);
            state = ObservableWithStateMachine<Vector2>.BeginState;
            Assert.AreEqual(state, factory.StateMachine.State);
            Assert.IsTrue(factory.IsEnabled);
            // The last click raises two changes, ThirdPoint to End and then End back to Begin.
            // That takes the count from 2 to 4, and the factory stays enabled for the next
            // triangle.
            Assert.AreEqual(4, changeCount);

            // Across the whole run the scene grows by exactly one child, from 1 to 2.
            Assert.AreEqual(2, sceneManager.Scene.Children.Count);
        }

        [TestMethod]
        public void TriangleNodeFactoryRemovePoint()
        {
            // A triangle has a fixed three vertices, so the shared helper checks that the factory
            // refuses to remove one.
            AssertRemovePointIsNotSupported<Triangle>(new TriangleNodeFactory(), new Triangle(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1)));
        }

        [TestMethod]
        public void TriangleNodeFactoryAddPoint()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();
            // AddManipulationNodes needs a template to copy handles from, so it is set before
            // subscribing.
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));

            var geometry = new Triangle(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));

            var node = NodeHelper.Node2D(geometry);
            Assert.IsTrue(factory.AddManipulationNodes(node));

            var manipulationNodes = sceneManager.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();

            // AddPoint fails for the triangle node, whose vertex count is fixed. It also fails for
            // an unrelated empty node, and RemovePoint fails as well.
            Assert.IsFalse(factory.AddPoint(node, null));
            Assert.IsFalse(factory.AddPoint(new SceneNode<Vector2>(), null));
            Assert.IsFalse(factory.RemovePoint(node));
        }

        [TestMethod]
        public void TriangleNodeFactoryManipulationNodeMoved()
        {
            Helper.InitSceneViewer(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var factory = new TriangleNodeFactory();

            var states = factory.StateMachine.States;

            // A handle template is required before handles can be created for the node.
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(factory.Subscribe(sceneViewerHost));

            var model = new Triangle(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
            var node = NodeHelper.Node2D(model);
            // The node is translated by (1, 2), yet the later assertions read the model's corners
            // in its own untransformed coordinates. So handle moves are applied to the geometry,
            // not to the node's placement.
            node.Transform(MatrixD2.Translation(1, 2));

            Assert.IsTrue(factory.AddManipulationNodes(node));

            var manipulationNodes = sceneManager.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            // One handle is created per vertex, in vertex order, which the indexed moves below
            // rely on.
            Assert.AreEqual(3, manipulationNodes.Length);

            manipulationNodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));
            // Moving handle 0 by (-0.01, -0.01) shifts only corner 0, from (0, 0) to (-0.01,
            // -0.01). The other two corners keep their values.
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), model.BorderCorners[0]);
            MathHelper.AssertAreEqual(new Vector2(1, 0), model.BorderCorners[1]);
            MathHelper.AssertAreEqual(new Vector2(1, 1), model.BorderCorners[2]);

            manipulationNodes[1].Transform(MatrixD2.Translation(0.01, -0.01));
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), model.BorderCorners[0]);
            // Handle 1 moves corner 1 from (1, 0) by (0.01, -0.01) to (1.01, -0.01). Corner 0
            // keeps its earlier change.
            MathHelper.AssertAreEqual(new Vector2(1.01, -0.01), model.BorderCorners[1]);
            MathHelper.AssertAreEqual(new Vector2(1, 1), model.BorderCorners[2]);

            manipulationNodes[2].Transform(MatrixD2.Translation(0, 0.02));
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), model.BorderCorners[0]);
            MathHelper.AssertAreEqual(new Vector2(1.01, -0.01), model.BorderCorners[1]);
            // Handle 2 moves corner 2 from (1, 1) by (0, 0.02) to (1, 1.02). All three edits have
            // now accumulated independently.
            MathHelper.AssertAreEqual(new Vector2(1, 1.02), model.BorderCorners[2]);
        }

        [TestMethod]
        public void CloneGeometryOnManipulationNodeMove()
        {
            // The shared helper runs the manipulation-move scenario against a unit right triangle.
            Helper.AssertCloneGeometryOnManipulationNodeMove<Triangle>(new TriangleNodeFactory(), new Triangle(new Vector2(0.0, 0.0), new Vector2(1.0, 0.0), new Vector2(1.0, 1.0)));
        }

        [TestInitialize]
        public void Init()
        {
            // The resource registry is static and outlives a single test, so it is cleared first.
            // Each test then starts with the same two resource sets, from the modelling and math
            // assemblies, registered in the same order.
            LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
        }
    }
}
