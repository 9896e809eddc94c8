/*
 * Tests for PolylineNodeFactory, which builds polyline nodes from clicks on a scene viewer and
 * keeps manipulation nodes in step with polyline vertices. Most tests set up a viewer through
 * Helper.InitSceneViewer, subscribe the factory to the host, and often enable a Snapper before
 * enabling the factory. They then simulate cursor moves and left clicks on the host and check the
 * state machine's state, the edited node and the scene contents. Other tests attach manipulation
 * nodes to an existing translated polyline, then remove points, add points or move nodes, and
 * check the polyline's points. Shared assertion routines in Helper cover behaviour that several
 * factory types have in common, and InitResources registers string resource sets once before any
 * test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
    /// <summary>
    /// MSTest class; TestBase supplies common setup, and InitResources at the end runs once before
    /// all tests in the class.
    /// </summary>
    [TestClass()]
    public class PolylineNodeFactoryTests : TestBase
    {
        [TestMethod()]
        public void Initialization()
        {
            var factory = new PolylineNodeFactory();
            // A new, unsubscribed factory is checked against the shared default expectations, with
            // EndState as the expected state; the numeric arguments are passed as the helper
            // requires.
            Helper.AssertDefaultFactoryValues<Polyline, Vector2>(factory, ObservableWithStateMachine<Vector2>.EndState, 3, 1);
        }

        [TestMethod()]
        public void StateMachine()
        {
            // sm gives access to the scene the factory writes into, and host is the viewer that
            // receives the simulated cursor and click input.
            Helper.InitSceneViewer(out var sm, out var host, out _);
            var factory = new PolylineNodeFactory();
            // Subscribe must succeed before Observable is set; the factory is enabled only after
            // subscribing and after the snapper is active.
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            // Enabling the factory moves it from EndState to BeginState, ready for the first
            // vertex.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            // The first click leaves BeginState and starts collecting vertices in the "Points"
            // state.
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            // A second click without moving the cursor repeats the last position; this finishes
            // the polyline instead of adding a vertex.
            host.OnSceneViewerMouseLeftButtonClick();

            // Finishing without AutoReset leaves the factory in EndState and disabled.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            Assert.IsFalse(factory.IsEnabled);
            // The finished node is found by its geometry type among the scene's top-level
            // children.
            var node = sm.Scene.Children.Where(n => n is IGeometryNode<Vector2> gNode && gNode.Geometry is Polyline)
                .First() as IGeometryNode<Vector2>;
            Assert.IsNotNull(node);
            var poly = node.Geometry as Polyline;
            // The first click at viewport (100,100) is expected to map to world (0,0) in the
            // viewer built by InitSceneViewer.
            MathHelper.AssertAreEqual(new Vector2(0, 0), poly.Points[0], 1E-12);
            // Three distinct clicks give three vertices; the repeated final click added none.
            Assert.AreEqual(3, poly.Points.Count);
        }

        [TestMethod()]
        public void DisablingFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out _, out var host, out _);
            var factory = new PolylineNodeFactory();
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            // Disabling the factory halfway through a drawing aborts it.
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            // After the abort no edited node is kept, so a later enable starts from nothing.
            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod()]
        public void DisablingWithAutoResetFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out _, out var host, out _);
            // Same as the previous test but with AutoReset on: a user disable still ends in
            // EndState rather than restarting.
            var factory = new PolylineNodeFactory { AutoReset = true };
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            factory.IsEnabled = false;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            Assert.IsNull(factory.EditedNode);
        }

        [TestMethod()]
        public void StateMachineWithAutoReset()
        {
            Helper.InitSceneViewer(out var sm, out var host, out _);
            var factory = new PolylineNodeFactory() { AutoReset = true };
            Assert.IsTrue(factory.Subscribe(host));
            Assert.IsNotNull(factory.Observable);
            var snapper = new Snapper();
            snapper.Subscribe(host);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;
            // Before drawing, the scene holds a single child, so a finished polyline raises the
            // count to 2.
            Assert.AreEqual(1, sm.Scene.Children.Count);
            int changeCount = 0;
            // Counts PropertyChanged events on the state machine to show how many state changes
            // each click causes.
            factory.StateMachine.PropertyChanged += (s, e) => changeCount++;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            // BeginState to "Points" is one change.
            Assert.AreEqual(1, changeCount);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            // Adding a vertex while in "Points" raises no state change.
            Assert.AreEqual(1, changeCount);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Points", factory.StateMachine.State);
            Assert.AreEqual(1, changeCount);
            // Keep the node being drawn so the test can check that a new one replaces it after the
            // reset.
            var node = factory.EditedNode;
            // Finishing with AutoReset goes to EndState and back to BeginState, two more changes,
            // so 1 + 2 = 3, and the factory stays enabled with a fresh edited node.
            host.OnSceneViewerMouseLeftButtonClick();

            Assert.AreNotEqual(node, factory.EditedNode);
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);
            Assert.IsTrue(factory.IsEnabled);
            Assert.AreEqual(3, changeCount);
            Assert.AreEqual(2, sm.Scene.Children.Count);
        }

        [TestMethod()]
        public void RemovePoint()
        {
            Helper.InitSceneViewer(out var sm, out var host, out _);
            // Manipulation nodes for the polyline's vertices are built from this template.
            var factory = new PolylineNodeFactory
                { ManipulationNodeTemplate = new SceneNode<Vector2>() };
            Assert.IsTrue(factory.Subscribe(host));
            var poly = new Polyline(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) });
            var node = poly.Node2D();
            // The node is translated by (1,2), yet the point assertions below use the untranslated
            // coordinates, so poly.Points stay in the node's local space.
            node.Transform(MatrixD2.Translation(1, 2));
            Assert.IsTrue(factory.AddManipulationNodes(node));
            // Manipulation nodes are added to the root, one per vertex, in vertex order.
            var nodes = sm.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            // A node that is not one of the factory's manipulation nodes is rejected and nothing
            // changes.
            Assert.IsFalse(factory.RemovePoint(new SceneNode<Vector2>()));
            // Removing the middle node deletes vertex (1,0), leaving (0,0) and (1,1).
            Assert.IsTrue(factory.RemovePoint(nodes[1]));
            Assert.AreEqual(2, poly.Points.Count);
            MathHelper.AssertAreEqual(new Vector2(0, 0), poly.Points[0], 1E-12);
            MathHelper.AssertAreEqual(new Vector2(1, 1), poly.Points[1], 1E-12);
        }

        [TestMethod()]
        public void AddPoint()
        {
            Helper.InitSceneViewer(out var sm, out var host, out _);
            var factory = new PolylineNodeFactory();
            // The list of states is kept so the test can check that adding a point leaves it
            // unchanged.
            var states = factory.StateMachine.States;
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(factory.Subscribe(host));
            var poly = new Polyline(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) });
            var node = poly.Node2D();
            node.Transform(MatrixD2.Translation(1, 2));
            Assert.IsTrue(factory.AddManipulationNodes(node));
            // ReSharper disable once UnusedVariable
            var nodes = sm.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            // AddPoint rejects a node the factory did not create.
            Assert.IsFalse(factory.AddPoint(new SceneNode<Vector2>()));
            // The shared helper starts the add-point mode on the polyline node and checks its
            // starting state.
            Helper.AssertAddPointStart(factory, node);
            // Here the cursor is set in world coordinates rather than viewport coordinates, so no
            // viewport mapping is involved.
            host.CursorPositionInWorld = new Vector2(4, 3);
            // The click confirms the new point; afterwards the factory is disabled and in
            // EndState, the last entry of the unchanged states list.
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.IsFalse(factory.IsEnabled);
            Assert.AreEqual(states, factory.StateMachine.States);
            Assert.AreEqual(states.Last(), factory.StateMachine.State);
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, factory.StateMachine.State);
            // The test expects four vertices, with the appended one equal to the previous last
            // vertex (1,1).
            Assert.AreEqual(4, poly.Points.Count);
            MathHelper.AssertAreEqual(new Vector2(0, 0), poly.Points[0], 1E-12);
            MathHelper.AssertAreEqual(new Vector2(1, 0), poly.Points[1], 1E-12);
            MathHelper.AssertAreEqual(new Vector2(1, 1), poly.Points[2], 1E-12);
            MathHelper.AssertAreEqual(new Vector2(1, 1), poly.Points[3], 1E-12);
        }

        [TestMethod()]
        public void NewPointNodeIsRemovedWhenCanceled()
        {
            // The shared helper checks that a point node started by add-point is removed again
            // when the operation is cancelled.
            Helper.AssertNewPointNodeIsRemovedWhenCanceled(new PolylineNodeFactory(),
                new Polyline(new[]
                    { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) }));
        }

        [TestMethod()]
        public void ManipulationNodeMoved()
        {
            Helper.InitSceneViewer(out var sm, out var host, out _);
            var factory = new PolylineNodeFactory();
            // ReSharper disable once UnusedVariable
            var states = factory.StateMachine.States;
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(factory.Subscribe(host));
            var poly = new Polyline(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) });
            var node = poly.Node2D();
            node.Transform(MatrixD2.Translation(1, 2));
            Assert.IsTrue(factory.AddManipulationNodes(node));
            var nodes = sm.Root.Children.Where(n => SceneHelper.IsFactoryManipulationNode(n)).ToArray();
            // One manipulation node per vertex of the three-point polyline.
            Assert.AreEqual(3, nodes.Length);
            // Moving a manipulation node moves only its own vertex by the same offset: (0,0) +
            // (-0.01,-0.01) = (-0.01,-0.01).
            nodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), poly.Points[0], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1, 0), poly.Points[1], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1, 1), poly.Points[2], 1E-6);
            // (1,0) + (0.01,-0.01) = (1.01,-0.01); vertices 0 and 2 keep their values.
            nodes[1].Transform(MatrixD2.Translation(0.01, -0.01));
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), poly.Points[0], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1.01, -0.01), poly.Points[1], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1, 1), poly.Points[2], 1E-6);
            // (1,1) + (0,0.02) = (1,1.02); the tolerance 1E-6 absorbs floating-point error from
            // composing transforms.
            nodes[2].Transform(MatrixD2.Translation(0, 0.02));
            MathHelper.AssertAreEqual(new Vector2(-0.01, -0.01), poly.Points[0], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1.01, -0.01), poly.Points[1], 1E-6);
            MathHelper.AssertAreEqual(new Vector2(1, 1.02), poly.Points[2], 1E-6);
        }

        [TestMethod()]
        public void CloneGeometryOnManipulationNodeMove()
        {
            // The shared helper checks that moving a manipulation node works on a copy of the
            // geometry rather than the original instance.
            Helper.AssertCloneGeometryOnManipulationNodeMove(
                new PolylineNodeFactory(),
                new Polyline(new[]
                    { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) }));
        }

        [TestMethod()]
        public void UpdateManipulationNodes()
        {
            var nodes = new List<ISceneNode<Vector2>>();
            for (int i = 0; i < 3; i++)
                nodes.Add(new SceneNode<Vector2>());
            var factory = new PolylineNodeFactory();
            // The existing nodes are repositioned at each vertex transformed by the matrix:
            // translating by (0,2) turns (-1,0), (1,0), (1,1) into (-1,2), (1,2), (1,3).
            Assert.IsTrue(factory.UpdateManipulationNodes(MatrixD2.Translation(0, 2),
                new Polyline(new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, 1) }), nodes));
            // Identity is passed as the helper's matrix argument alongside the expected node
            // positions.
            Helper.AssertManipulationNodes(nodes, new[] { new Vector2(-1, 2), new Vector2(1, 2), new Vector2(1, 3) },
                MatrixD2.Identity);
        }

        [TestMethod()]
        public void UpdateManipulationNodes_EmptyPolygon_ReturnsFalse()
        {
            var nodes = new List<ISceneNode<Vector2>>();
            var factory = new PolylineNodeFactory();
            // A Polygon with no points and an empty node list yields false.
            Assert.IsFalse(factory.UpdateManipulationNodes(MatrixD2.Translation(0, 2),
                new Polygon(Array.Empty<Vector2>()), nodes));
        }

        [TestMethod()]
        public void UpdateManipulationNodes_PolygonPointsCountIsDifferent_ReturnsFalse()
        {
            var nodes = new List<ISceneNode<Vector2>>();
            var factory = new PolylineNodeFactory();
            // Three polygon points against an empty node list is a count mismatch, so the update
            // returns false.
            Assert.IsFalse(factory.UpdateManipulationNodes(MatrixD2.Translation(0, 2),
                new Polygon(new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, 1) }), nodes));
        }

        [TestMethod()]
        public void PolygonPointConfirmedAfterBackToOnePoint()
        {
            Helper.InitSceneViewer(out _, out var host, out _);
            // This test uses PolygonNodeFactory without a snapper, so clicks go through unchanged.
            var factory = new PolygonNodeFactory();
            Assert.IsTrue(factory.Subscribe(host));
            factory.IsEnabled = true;

            host.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            host.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("Points", factory.StateMachine.State);

            // Back drops the trailing vertex and leaves one point in the points state; the next
            // confirmed point has no previous vertex to compare with.
            factory.OnBack();
            // After OnBack the edited polygon holds only the first vertex.
            Assert.AreEqual(1, ((Polygon)((IGeometryNode<Vector2>)factory.EditedNode).Geometry).Points.Count);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(200, 300);
            host.OnSceneViewerMouseLeftButtonClick();

            // The confirmed click keeps the factory in "Points" rather than ending or throwing,
            // though there is no earlier vertex to compare against.
            Assert.AreEqual("Points", factory.StateMachine.State);
        }

        /// <summary>
        /// Runs once before the tests in this class; it clears the shared resource registry and
        /// then registers the resource managers of three assemblies so resource lookups in the
        /// tested code can resolve.
        /// </summary>
        [ClassInitialize()]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources
                .ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources
                .ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources
                .ResourceManager);
        }
    }
}
