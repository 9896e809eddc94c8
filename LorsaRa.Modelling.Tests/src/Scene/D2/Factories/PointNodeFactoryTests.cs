/*
 * Tests a point-creating factory that subscribes to a scene viewer host and drives an
 * `ObservableWithStateMachine<Vector2>` state machine from mouse clicks. Each interactive test
 * builds a viewer with `Helper.InitSceneViewer`, subscribes the factory and an enabled `Snapper`
 * to the same host, and then simulates input by setting the cursor position and raising a left
 * click. Without `AutoReset` one click creates a point and leaves the machine in `EndState`. With
 * `AutoReset` the machine returns to `BeginState`, so every click adds another point until the
 * factory is disabled. Resource sets are rebuilt before each test so lookups see the Modelling and
 * Math resources.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
    [TestClass]
    public class PointNodeFactoryTests : TestBase
    {
        #region Public Methods

        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // This registers the Common resources once for the class, but `Init` calls
            // `ClearResources` before every test, so tests only see the sets `Init` adds
            // afterwards.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
        }

        [TestInitialize]
        public void Init()
        {
            LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
        }

        [TestMethod]
        public void PointNodeFactoryInitialization()
        {
            // A freshly constructed factory, not yet subscribed or enabled, is expected to sit in
            // `EndState`; the other two expected values are passed to the helper as given.
            Helper.AssertDefaultFactoryValues<Point, Vector2>(
                new PointNodeFactory(),
                ObservableWithStateMachine<Vector2>.EndState,
                2,
                1);
        }

        [TestMethod]
        public void PointNodeFactoryStateMachine()
        {
            Helper.InitSceneViewer(
                out var manager,
                out var host,
                out _);

            var factory = new PointNodeFactory();
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            // Enabling a subscribed factory moves the machine from `EndState` to `BeginState`,
            // ready for the first click.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // `OnCanFinish` reports true while the point is still to be placed and false once it
            // has been created.
            Assert.IsTrue(factory.OnCanFinish());

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());

            // The scene already holds a child from the viewer setup, so the created node is found
            // by its `Point` geometry rather than by position in the list.
            var createdNode = manager.Scene.Children.First(
                n => n is IGeometryNode<Vector2> g && g.Geometry is Point) as IGeometryNode<Vector2>;

            Assert.IsNotNull(createdNode);

            var bb = createdNode.GlobalBoundingBox;
            var position = bb.Position;

            // The expected position results from converting the viewport cursor (100, 100) to
            // scene coordinates and applying the enabled snapper, so it differs from the raw pixel
            // values; it is compared with a 1e-12 tolerance.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-4.200, 2.500), position, 1e-12);
        }

        [TestMethod]
        public void PointNodeFactoryDisablingFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(
                out _,
                out var host,
                out _);

            var factory = new PointNodeFactory();
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            // Without `AutoReset`, the single click completes the point and the machine stays in
            // `EndState`.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);

            // Once creation has finished, no node is left in editing.
            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod]
        public void PointNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(
                out _,
                out var host,
                out _);

            var factory = new PointNodeFactory { AutoReset = true };
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            // With `AutoReset` the click completes the point and immediately restarts, so the
            // state reads `BeginState` again.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // Disabling while restarted ends the machine and must drop the node prepared for the
            // next click.
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);

            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod]
        public void PointNodeFactoryStateMachineWithAutoReset()
        {
            Helper.InitSceneViewer(
                out var manager,
                out var host,
                out _);

            var factory = new PointNodeFactory { AutoReset = true };
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            factory.IsEnabled = true;

            // Before any click the scene holds only the one child created by the viewer setup.
            Assert.AreEqual(1, manager.Scene.Children.Count);

            var changeCount = 0;
            // Counts state notifications. Each click completes and restarts, raising two changes,
            // so the count after n clicks is 2n: 2, 4, 6 and then 8.
            factory.StateMachine.PropertyChanged += (s, e) => { changeCount++; };

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(2, changeCount);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(4, changeCount);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.AreEqual(6, changeCount);

            host.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
            // The node captured before the fourth click must differ afterwards, showing a new node
            // is prepared after every automatic restart.
            var node1 = factory.EditedNode;
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreNotEqual(node1, factory.EditedNode);
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.IsTrue(factory.IsEnabled);
            Assert.AreEqual(8, changeCount);

            // Four clicks add four points to the initial child: 1 + 4 = 5.
            Assert.AreEqual(5, manager.Scene.Children.Count);
        }

        [TestMethod]
        public void PointNodeFactoryRemovePoint()
        {
            // Point creation has no removable vertices, so the helper expects removal to be
            // rejected.
            Helper.AssertRemovePointIsNotSupported<Point>(new PointNodeFactory(), new Point());
        }

        [TestMethod]
        public void PointNodeFactoryAddPoint()
        {
            Helper.InitSceneViewer(
                out _,
                out var host,
                out _);

            var factory = new PointNodeFactory();
            // A manipulation template is set so that the rejection below comes from the point
            // geometry and not from a missing template.
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(factory.Subscribe(host));

            var manipulationNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(
                new Point(),
                null);

            // Adding manipulation nodes for a point node returns false.
            Assert.IsFalse(factory.AddManipulationNodes(manipulationNode));
        }

        #endregion Public Methods
    }
}
