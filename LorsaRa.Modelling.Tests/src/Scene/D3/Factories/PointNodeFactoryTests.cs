/*
 * Tests a factory that creates point nodes in a 3D scene editor by driving it through a
 * scene-editor host. Most tests build a scene manager, host and render viewport, subscribe the
 * factory and a Snapper to the same host, and enable both. They then simulate left clicks at
 * viewport cursor positions and check the factory's state machine, its edited node and the scene's
 * children. Without AutoReset one click takes the state machine from its begin state to its end
 * state; with AutoReset each click returns it to the begin state and adds another node.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using System.Linq;

using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
    [TestClass]
    public class PointNodeFactoryTests : TestBase
    {
        [TestMethod]
        public void PointNodeFactoryInitialization()
        {
            // Checks the defaults of a factory that has not been subscribed to any host, expecting
            // it to sit in the end state; the two numbers are passed to the helper as they stand.
            Helper.AssertDefaultFactoryValues<Point, Vector3>(new PointNodeFactory(), ObservableWithStateMachine<Vector3>.EndState, 2, 1);
        }

        [TestMethod]
        public void PointNodeFactoryStateMachine()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector3> renderViewport);

            var snapperFactory = new PointNodeFactory();

            // Subscribe reports success, and only after it is the Observable expected to be set.
            Assert.IsTrue(snapperFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(snapperFactory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            snapperFactory.IsEnabled = true;

            // Enabling the factory moves it into the begin state, where it reports that it can
            // finish.
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, snapperFactory.StateMachine.State);
            Assert.IsTrue(snapperFactory.OnCanFinish());

            // The cursor is set in viewport pixels without snapping; the enabled Snapper on the
            // same host may still adjust the point that the click produces.
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // A single click completes the point, so without AutoReset the factory ends and can no
            // longer finish.
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, snapperFactory.StateMachine.State);
            Assert.IsFalse(snapperFactory.OnCanFinish());

            // First throws if no child holds a Point geometry; the as-cast turns a child that is
            // not a geometry node into null, so only point nodes pass the filter.
            var pointNode = sceneManager.Scene.Children.Where(n => (n as IGeometryNode<Vector3>)?.Geometry is Point).First() as IGeometryNode<Vector3>;

            Assert.IsNotNull(pointNode);

            var pointPosition = pointNode.GlobalBoundingBox.Position;
            // For a point, the global bounding box position is the point itself; the click at
            // (100, 100) is expected to land at (-4.2, 0, -2.5) within 1e-12.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-4.200, 0, -2.50), pointPosition, 1e-12);
        }

        [TestMethod]
        public void PointNodeFactoryDisablingFactoryClearsEditedNode()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector3> renderViewport);

            var pointFactory = new PointNodeFactory();
            Assert.IsTrue(pointFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(pointFactory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            pointFactory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);

            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, pointFactory.StateMachine.State);
            // Once the click has ended the state machine, the factory no longer holds an edited
            // node.
            Assert.IsNull(pointFactory.EditedNode);
        }

        [TestMethod]
        public void PointNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector3> renderViewport);

            var pointFactory = new PointNodeFactory();
            pointFactory.AutoReset = true;
            Assert.IsTrue(pointFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(pointFactory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            pointFactory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);

            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // With AutoReset the factory goes back to the begin state right after the click
            // instead of stopping in the end state.
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);

            // Disabling the factory moves it to the end state and drops the node that AutoReset
            // had started.
            pointFactory.IsEnabled = false;
            Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, pointFactory.StateMachine.State);
            Assert.IsNull(pointFactory.EditedNode);
        }

        [TestMethod]
        public void PointNodeFactoryStateMachineWithAutoReset()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector3> renderViewport);

            var pointFactory = new PointNodeFactory();
            pointFactory.AutoReset = true;
            Assert.IsTrue(pointFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(pointFactory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            pointFactory.IsEnabled = true;

            // The scene set up by the helper already holds one child before any click.
            Assert.AreEqual(1, sceneManager.Scene.Children.Count);

            int changeCount = 0;
            // Counts every PropertyChanged raised by the state machine, so each click can be
            // checked to raise exactly two changes: 0, 2, 4, 6, 8.
            pointFactory.StateMachine.PropertyChanged += (s, e) => changeCount++;

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);

            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);
            Assert.AreEqual(2, changeCount);


            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);
            Assert.AreEqual(4, changeCount);

            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);
            Assert.AreEqual(6, changeCount);

            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
            // The node being edited is captured before the fourth click so the test can show that
            // the click moves on to a new node.
            var editedNode = pointFactory.EditedNode;
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreNotEqual(editedNode, pointFactory.EditedNode);

            Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, pointFactory.StateMachine.State);
            Assert.IsTrue(pointFactory.IsEnabled);
            Assert.AreEqual(8, changeCount);

            // One child from setup plus one point per click, four clicks in all, gives 5.
            Assert.AreEqual(5, sceneManager.Scene.Children.Count);
        }

        [TestMethod]
        public void PointNodeFactoryRemovePoint()
        {
            // The helper checks that removing a point is refused by this factory.
            Helper.AssertRemovePointIsNotSupported<Point>(new PointNodeFactory(), new Point());
        }

        [TestMethod]
        public void PointNodeFactoryAddPoint()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector3> renderViewport);

            var pointFactory = new PointNodeFactory();
            // A manipulation node template is given so that AddManipulationNodes has one to work
            // with, yet it is still expected to return false.
            pointFactory.ManipulationNodeTemplate = new SceneNode<Vector3>();
            Assert.IsTrue(pointFactory.Subscribe(sceneEditorHost));

            var pointNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D<Point>(new Point(), null);

            // Adding a point returns false both for an existing point node and for a plain scene
            // node.
            Assert.IsFalse(pointFactory.AddPoint(pointNode, null));
            Assert.IsFalse(pointFactory.AddManipulationNodes(pointNode));
            Assert.IsFalse(pointFactory.AddPoint(new SceneNode<Vector3>(), null));
        }

        [TestInitialize]
        public void Init()
        {
            // Resources are cleared and reloaded, Modelling first and then Math, so each test
            // starts with the same string resource sets.
            LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
        }
    }
}
