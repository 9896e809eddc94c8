/*
 * Exercises the polyline node factory through a 3D scene editor built by a shared helper, checking
 * its drawing state machine, its manipulation-node editing and its default values. Most tests
 * subscribe the factory to the editor, enable it, then simulate viewport clicks or transform
 * manipulation nodes and assert on the factory state, the scene children and the polyline points.
 * Subscribing must come before enabling, because enabling is what moves the factory into
 * BeginState. A few tests call UpdateManipulationNodes directly without any editor, and one uses
 * the polygon factory to check empty geometry.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
	[TestClass]
	public class D3PolylineNodeFactoryTests : TestBase
	{
		[TestMethod]
		public void Initialization()
		{
			// Before any subscription or enabling, the factory is expected to sit in EndState; the
			// two numeric expectations are checked by the shared helper.
			Helper.AssertDefaultFactoryValues<Polyline, Vector3>(new PolylineNodeFactory(),
			                                                     ObservableWithStateMachine<Vector3>.EndState, 3, 1);
		}

		[TestMethod]
		public void StateMachine()
		{
			// The helper hands back the scene manager, editor host and render window as out
			// values, so each test gets its own editor instance.
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var polylineNodeFactory = new PolylineNodeFactory();

			// Setup
			Assert.IsTrue(polylineNodeFactory.Subscribe(sceneEditor));
			Assert.IsNotNull(polylineNodeFactory.Observable);

			// A snapper is subscribed to the same editor and enabled, so clicks pass through it
			// before the factory uses the cursor position.
			var snapper = new Snapper();
			snapper.Subscribe(sceneEditor);
			snapper.IsEnabled = true;
			polylineNodeFactory.IsEnabled = true;

			// Assert Initialization
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState,
			                polylineNodeFactory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			// The first click leaves BeginState and enters the "Points" state, where each later
			// click adds a vertex.
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			// Further clicks at new positions keep the factory in "Points" rather than ending the
			// polyline.
			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);

			// Trigger Next Input while in mouse down state
			sceneEditor.OnSceneViewerMouseLeftButtonClick();
			// The repeat click at the last position ends drawing: the state becomes EndState, the
			// factory disables itself, and the point count asserted below stays 3, so the repeat
			// did not add a fourth vertex.
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState,
			                polylineNodeFactory.StateMachine.State);

			// Assert End / Finished
			Assert.IsFalse(polylineNodeFactory.IsEnabled);

			// First() throws if no polyline node was added to the scene, so this line also asserts
			// that the finished node exists.
			var node = sceneManager.Scene.Children.Where(n => n is IGeometryNode<Vector3> g &&
			                                                  g.Geometry is Polyline).First() as
				IGeometryNode<Vector3>;

			Assert.IsNotNull(node);
			var geometry = node.Geometry as Polyline;
			// The expected first point is the origin even though the click was at viewport (100,
			// 100); the asserted value comes from how the editor and enabled snapper resolve that
			// click.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), geometry.Points[0], 1e-12);
			Assert.AreEqual(3, geometry.Points.Count);
		}

		[TestMethod]
		public void DisablingFactoryClearsEditedNode()
		{
			// Same setup as StateMachine, but drawing is interrupted after a single point.
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var factory = new PolylineNodeFactory();

			// Setup
			Assert.IsTrue(factory.Subscribe(sceneEditor));
			Assert.IsNotNull(factory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditor);
			snapper.IsEnabled = true;
			factory.IsEnabled = true;

			// Assert Initialization
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", factory.StateMachine.State);

			// Disable + Cancel
			factory.IsEnabled = false;

			// Assert End / Finished
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState,
			                factory.StateMachine.State);
			// Turning IsEnabled off mid-drawing forces EndState and drops the partially built
			// EditedNode rather than leaving it attached to the factory.
			Assert.IsNull(factory.EditedNode);
		}

		[TestMethod]
		public void DisablingWithAutoResetFactoryClearsEditedNode()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var factory = new PolylineNodeFactory();
			// With AutoReset on, disabling is still expected to end in EndState with no edited
			// node, so auto-reset only applies to a normally finished polyline.
			factory.AutoReset = true;

			// Setup
			Assert.IsTrue(factory.Subscribe(sceneEditor));
			Assert.IsNotNull(factory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditor);
			snapper.IsEnabled = true;
			factory.IsEnabled = true;

			// Assert Initialization
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", factory.StateMachine.State);

			// Disable + Cancel
			factory.IsEnabled = false;

			// Assert End / Finished
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState,
			                factory.StateMachine.State);
			Assert.IsNull(factory.EditedNode);
		}

		[TestMethod]
		public void StateMachineWithAutoReset()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var polylineNodeFactory = new PolylineNodeFactory();
			polylineNodeFactory.AutoReset = true;

			// Setup
			Assert.IsTrue(polylineNodeFactory.Subscribe(sceneEditor));
			Assert.IsNotNull(polylineNodeFactory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditor);
			snapper.IsEnabled = true;
			polylineNodeFactory.IsEnabled = true;
			// The scene starts with one child before drawing; the end of the test expects exactly
			// one more.
			Assert.AreEqual(1, sceneManager.Scene.Children.Count);
			// Faulty excecution may raise an event twice
			int changeCount = 0;
			// Counts state-change notifications so that an event raised twice for one transition
			// makes the counts below fail.
			polylineNodeFactory.StateMachine.PropertyChanged += (s, e) => changeCount++;

			// Assert Initialization
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState,
			                polylineNodeFactory.StateMachine.State);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);
			// One notification for BeginState to "Points"; the next two clicks add vertices
			// without any further notifications.
			Assert.AreEqual(1, changeCount);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);
			Assert.AreEqual(1, changeCount);

			// Mouse Down
			sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("Points", polylineNodeFactory.StateMachine.State);
			Assert.AreEqual(1, changeCount);

			// Kept so the test can check that finishing replaces the edited node instead of
			// reusing it.
			var previousNode = polylineNodeFactory.EditedNode;

			// Trigger Next Input while in mouse down state
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			// With AutoReset the finished polyline is released and a new edited node is prepared,
			// with the state back at BeginState.
			Assert.AreNotEqual(previousNode, polylineNodeFactory.EditedNode);
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, polylineNodeFactory.StateMachine.State);

			// Assert Ready
			Assert.IsTrue(polylineNodeFactory.IsEnabled);
			// The finishing click raises two more notifications, taking the count from 1 to 3,
			// while the factory stays enabled for the next polyline.
			Assert.AreEqual(3, changeCount);

			// The finished polyline is the one node added to the scene: one child before drawing
			// plus one.
			Assert.AreEqual(2, sceneManager.Scene.Children.Count);
		}

		[TestMethod]
		public void RemovePoint()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var factory = new PolylineNodeFactory();
			// Gives the factory a template for the manipulation nodes it places under the scene
			// root, one per polyline point.
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

			Assert.IsTrue(factory.Subscribe(sceneEditor));

			var geometry = new Polyline(new Vector3(0, 0, 0), new Vector3(1, 0, 0),
			                            new Vector3(1, 1, 0));
			var node = Helper.Node3D(geometry, null);
			// The node is translated, yet the point assertions below use untranslated values, so
			// RemovePoint edits the geometry's own coordinates.
			node.Transform(MatrixD3.Translation(1, 2, 3));
			Assert.IsTrue(factory.AddManipulationNodes(node));

			// Manipulation nodes are picked from the root children; the test relies on their order
			// matching the point order, so nodes[1] stands for the middle point.
			var nodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

			// Can't remove a node that isn't a child node.
			Assert.IsFalse(factory.RemovePoint(new SceneNode<Vector3>()));

			// An valid node has been added and can be removed.
			Assert.IsTrue(factory.RemovePoint(nodes[1]));

			// Removing the middle point (1, 0, 0) leaves the first and last points in their
			// original order.
			Assert.AreEqual(2, geometry.Points.Count);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), geometry.Points[0], 1e-12);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), geometry.Points[1], 1e-12);
		}

		[TestMethod]
		public void AddPoint()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var factory = new PolylineNodeFactory();
			// Captured so the test can check that the add-point flow leaves the state list
			// unchanged.
			var states = factory.StateMachine.States;
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

			Assert.IsTrue(factory.Subscribe(sceneEditor));

			var geometry = new Polyline(new Vector3(0, 0, 0), new Vector3(1, 0, 0),
			                            new Vector3(1, 1, 0));
			var node = Helper.Node3D(geometry, null);
			// The untransformed node gets one manipulation node per point before any point can be
			// added.
			Assert.IsTrue(factory.AddManipulationNodes(node));

			var prevNodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

			// Can't add a point if no manipulation nodes are selected
			Assert.IsFalse(factory.AddPoint(new SceneNode<Vector3>()));

			// Add first point
			Helper.AssertAddPointStart<Polyline, Vector3>(factory, node);

			// Update new point
			sceneEditor.CursorPositionInWorld = new Vector3(0.6, 0.7, 0);
			// The expected new point is (0.65, 0.65, 0), not the cursor position (0.6, 0.7, 0), so
			// the asserted value depends on how the click is resolved and not on the cursor alone.
			sceneEditor.OnSceneViewerMouseLeftButtonClick();

			// Check for outcomes
			Assert.IsFalse(factory.IsEnabled);
			Assert.AreEqual(states, factory.StateMachine.States);
			// The flow ends on the last state in the list, which must be EndState, and the factory
			// disables itself afterwards.
			Assert.AreEqual(states.Last(), factory.StateMachine.State);
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);

			// The new point is appended as the fourth point; the three original points keep their
			// positions and order.
			Assert.AreEqual(4, geometry.Points.Count);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), geometry.Points[0], 1e-12);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 0, 0), geometry.Points[1], 1e-12);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), geometry.Points[2], 1e-12);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.65, 0.65, 0), geometry.Points[3], 1e-12);
		}

		[TestMethod]
		public void NewPointNodeIsRemovedWhenCanceled()
		{
			// The shared helper checks that the temporary point node is removed from the scene
			// when adding a point is canceled.
			Helper.AssertNewPointNodeIsRemovedWhenCanceled<Polyline>(new PolylineNodeFactory(),
			                                                         new Polyline(new Vector3(0, 0, 0),
			                                                                      new Vector3(1, 0, 0),
			                                                                      new Vector3(1, 1, 0)));
		}

		[TestMethod]
		public void ManipulationNodeMoved()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);
			var factory = new PolylineNodeFactory();
			var states = factory.StateMachine.States;
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

			Assert.IsTrue(factory.Subscribe(sceneEditor));

			var geometry = new Polyline(new Vector3(0, 0, 0), new Vector3(1, 0, 0),
			                            new Vector3(1, 1, 0));
			var node = Helper.Node3D(geometry, null);
			// The node is translated by (1, 2, 0), but moving a manipulation node shifts only its
			// own point by the same delta in local coordinates.
			node.Transform(MatrixD3.Translation(1, 2, 0));
			Assert.IsTrue(factory.AddManipulationNodes(node));

			var nodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
			Assert.AreEqual(3, nodes.Length);
			// Moving node 0 by (-0.01, -0.01, 0) turns point 0 from (0, 0, 0) into (-0.01, -0.01,
			// 0); the other points are unchanged.
			nodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), geometry.Points[0], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 0, 0), geometry.Points[1], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), geometry.Points[2], 1e-6);

			// Moving node 1 by (0.01, -0.01, 0) turns (1, 0, 0) into (1.01, -0.01, 0); point 0
			// keeps its earlier change.
			nodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), geometry.Points[0], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), geometry.Points[1], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), geometry.Points[2], 1e-6);

			// Moving node 2 by (0, 0.02, 0) turns (1, 1, 0) into (1, 1.02, 0); each edit so far is
			// kept.
			nodes[2].Transform(MatrixD3.Translation(0, 0.02, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), geometry.Points[0], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), geometry.Points[1], 1e-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1.02, 0), geometry.Points[2], 1e-6);
		}

		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// The shared helper checks that moving a manipulation node works on a cloned geometry;
			// this polyline's third point leaves the z = 0 plane.
			Helper.AssertCloneGeometryOnManipulationNodeMove<Polyline>(new PolylineNodeFactory(),
			                                                           new Polyline(new Vector3(0, 0, 0),
			                                                                        new Vector3(1, 0, 0),
			                                                                        new Vector3(1, 0, 1)));
		}

		[TestMethod]
		public void AddManipulationNodesFromPolygonWithoutPoints()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditor,
			                         out RenderWindow<Vector3> renderWindow);

			// Uses the polygon factory with both the point and edge-midpoint templates set, so an
			// empty geometry is the only cause of failure.
			var factory = new PolygonNodeFactory();
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();

			Assert.IsTrue(factory.Subscribe(sceneEditor));

			var node = Helper.Node3D(new Polygon(), null);
			// A polygon with no points yields no manipulation nodes, so AddManipulationNodes
			// returns false and the root gains no manipulation children.
			Assert.IsFalse(factory.AddManipulationNodes(node));

			Assert.AreEqual(0, sceneManager.Root.Children.Count(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)));
		}

		[TestMethod]
		public void UpdateManipulationNodes()
		{
			var nodes = new List<ISceneNode<Vector3>>();
			for (int i = 0; i < 3; i++)
			{
				nodes.Add(new SceneNode<Vector3>());
			}

			var geometry = new Polyline(new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
			                            new Vector3(1, 1, 0));
			var factory = new PolylineNodeFactory();
			var transform = MatrixD3.Translation(0, 2, 0);
			// Each node is positioned at its point under the given transform: (-1, 0, 0)
			// translated by (0, 2, 0) gives (-1, 2, 0), and likewise (1, 2, 0) and (1, 3, 0).
			Assert.IsTrue(factory.UpdateManipulationNodes(transform, geometry, nodes));

			Helper.AssertManipulationNodes(nodes, new[]
			{
				new Vector3(-1, 2, 0),
				new Vector3(1, 2, 0),
				new Vector3(1, 3, 0)
			}, MatrixD3.Identity);
		}

		[TestMethod]
		public void UpdateManipulationNodes_EmptyPolygon_ReturnsFalse()
		{
			var nodes = new List<ISceneNode<Vector3>>();

			var geometry = new Polygon();
			var factory = new PolylineNodeFactory();
			var transform = MatrixD3.Translation(0, 2, 0);
			// A geometry with no points makes UpdateManipulationNodes return false.
			Assert.IsFalse(factory.UpdateManipulationNodes(transform, geometry, nodes));
		}

		[TestMethod]
		public void UpdateManipulationNodes_PolygonPointsCountIsDifferent_ReturnsFalse()
		{
			var nodes = new List<ISceneNode<Vector3>>();

			var geometry = new Polygon(new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
			                           new Vector3(1, 1, 0));
			var factory = new PolylineNodeFactory();
			var transform = MatrixD3.Translation(0, 2, 0);
			// Three points but an empty node list makes UpdateManipulationNodes return false
			// because the counts differ.
			Assert.IsFalse(factory.UpdateManipulationNodes(transform, geometry, nodes));
		}
		
		/// <summary>
		/// Runs once before the tests in this class and sets the shared static resource registry
		/// used by resource-backed strings.
		/// </summary>
		[ClassInitialize]
		public static void InitResources(TestContext context)
		{
			// Clearing first means resource sets registered by earlier test classes do not remain
			// or get added twice.
			Common.Collections.ResourceValue<string>.ClearResources();
			// Registers this test assembly's resources followed by the math and common libraries'
			// resources, in that order.
			Common.Collections.ResourceValue<string>.AddResourceSet(Properties.Resources.ResourceManager);
			Common.Collections.ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
			Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
		}
	}
}
