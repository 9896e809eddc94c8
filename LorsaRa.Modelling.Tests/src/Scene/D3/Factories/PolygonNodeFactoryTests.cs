/*
 * Unit tests for PolygonNodeFactory, which builds polygon scene nodes from viewport clicks and
 * edits existing polygons through manipulation nodes. Creation tests drive a 3D scene editor host:
 * the factory and an enabled Snapper subscribe to the same host, then simulated left clicks at set
 * cursor positions move the factory's state machine from its begin state through "Points" to its
 * end state, and the test checks the resulting scene children and polygon points. Editing tests
 * attach manipulation nodes to a polygon, one per vertex followed by one per edge midpoint. They
 * then check that removing, adding or moving those nodes rewrites the polygon's local points.
 * Setup and shared assertions come from Helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
	/// <summary>
	/// Tests for <see cref="PolygonNodeFactory"/>.
	/// </summary>
	[TestClass()]
	public class PolygonNodeFactoryTests : TestBase
	{
		/// <summary>
		/// Tests the initialization of a <see cref="PolygonNodeFactory"/>.
		/// </summary>
		[TestMethod()]
		public void Initialization()
		{
			// A freshly constructed factory must already sit in the end state, so it does nothing
			// until it is enabled.
			Helper.AssertDefaultFactoryValues<Polygon, Vector3>(new PolygonNodeFactory(), ObservableWithStateMachine<Vector3>.EndState, 3, 1);
		}

		/// <summary>
		/// Tests the state machine of a <see cref="PolygonNodeFactory"/>.
		/// </summary>
		[TestMethod()]
		public void StateMachine()
		{
			// Builds a scene manager and an editor host; the scene already holds one child before
			// any polygon is created, as StateMachineWithAutoReset checks.
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);

			PolygonNodeFactory factory = new PolygonNodeFactory();
			// Subscribe must succeed and expose an Observable before the host's clicks can reach
			// the factory.
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));
			Assert.IsNotNull(factory.Observable);

			// An enabled Snapper on the same host adjusts the click positions, so the expected
			// world coordinates below are the snapped ones.
			Snapper snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			// Enabling moves the factory from the end state to the begin state, ready for the
			// first click.
			factory.IsEnabled = true;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			// The first click starts the polygon and switches to "Points"; the next clicks stay in
			// that state and each adds a vertex.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			// A fourth click with the cursor unchanged closes the polygon. Without AutoReset the
			// factory finishes in the end state and disables itself.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
			Assert.IsFalse(factory.IsEnabled);

			// First throws if no polygon node was added to the scene, so this line also checks
			// that creation produced a node.
			IGeometryNode<Vector3> generatedNode = sceneManager.Scene.Children.Where(n => (n as IGeometryNode<Vector3>)?.Geometry is Polygon).First() as IGeometryNode<Vector3>;
			Assert.IsNotNull(generatedNode);
			Polygon polygon = generatedNode.Geometry as Polygon;
			// The first vertex lands at (0, 0, 1.7) for the viewport point (100, 100), given this
			// editor setup and snapping. Three clicks give three points, and the closing click
			// adds none.
			Helper.AssertAreEqual(new Vector3(0, 0, 1.7), polygon.Points[0]);
			Assert.AreEqual(3, polygon.Points.Count);
		}

		/// <summary>
		/// Tests that the edited node is cleared when the factory is disabled.
		/// </summary>
		[TestMethod()]
		public void DisablingFactoryClearsEditedNode()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);

			PolygonNodeFactory factory = new PolygonNodeFactory();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));
			Assert.IsNotNull(factory.Observable);

			Snapper snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			// Disabling in the middle of creation, after one point, must abort it: the state goes
			// straight to the end state and the half-built EditedNode is dropped.
			factory.IsEnabled = false;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
			Assert.IsNull(factory.EditedNode);
		}

		/// <summary>
		/// Tests that the edited node is cleared when the factory is auto reset is true and the factory is disabled.
		/// </summary>
		[TestMethod()]
		public void DisablingWithAutoResetFactoryClearsEditedNode()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);

			PolygonNodeFactory factory = new PolygonNodeFactory();
			// With AutoReset on, disabling still ends in the end state and clears EditedNode; the
			// factory does not restart creation.
			factory.AutoReset = true;
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));
			Assert.IsNotNull(factory.Observable);

			Snapper snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			factory.IsEnabled = false;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
			Assert.IsNull(factory.EditedNode);
		}

		/// <summary>
		/// Tests the state machine of a <see cref="PolygonNodeFactory"/> with auto reset.
		/// </summary>
		[TestMethod()]
		public void StateMachineWithAutoReset()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);

			PolygonNodeFactory factory = new PolygonNodeFactory();
			factory.AutoReset = true;
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));
			Assert.IsNotNull(factory.Observable);

			Snapper snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;
			Assert.AreEqual(1, sceneManager.Scene.Children.Count);
			int changeCount = 0;
			// Counts PropertyChanged events raised by the state machine, to show when the state
			// actually changes.
			factory.StateMachine.PropertyChanged += (s, e) => changeCount++;
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			// Begin to "Points" is a single change, and the later clicks inside "Points" raise no
			// further events, so the count stays at 1.
			Assert.AreEqual(1, changeCount);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			Assert.AreEqual(1, changeCount);
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("Points", factory.StateMachine.State);
			Assert.AreEqual(1, changeCount);
			ISceneNode<Vector3> editedNode = factory.EditedNode;

			// With AutoReset the closing click finishes the polygon and prepares a new one. It
			// raises two more events (3 in all), leaves the factory enabled in the begin state
			// with a different EditedNode, and adds the finished polygon to the scene (children go
			// from 1 to 2).
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreNotEqual(editedNode, factory.EditedNode);
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
			Assert.IsTrue(factory.IsEnabled);
			Assert.AreEqual(3, changeCount);
			Assert.AreEqual(2, sceneManager.Scene.Children.Count);
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.RemovePoint(ISceneNode{Vector3})"/>.
		/// </summary>
		[TestMethod()]
		public void RemovePoint()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			PolygonNodeFactory factory = new PolygonNodeFactory();
			// Every test here that calls AddManipulationNodes sets both templates first, one for
			// vertex nodes and one for edge midpoint nodes.
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			Polygon polygon = new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) });
			GeometryNode<Polygon> node = Modelling.Scene.Nodes.Helper.Node3D<Polygon>(polygon);
			// The node translation (1, 2, 0) does not reach the stored points: the asserts below
			// still use the untranslated local coordinates.
			node.Transform(MatrixD3.Translation(1, 2, 0));

			Assert.IsTrue(factory.AddManipulationNodes(node));
			// Manipulation nodes are added under the scene root. Vertex nodes come first in
			// polygon order, so index 1 belongs to the vertex (1, 0, 0).
			ISceneNode<Vector3>[] manipulationNodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

			// A node that is not one of this factory's manipulation nodes is refused with false.
			Assert.IsFalse(factory.RemovePoint(new SceneNode<Vector3>()));
			// Removing the vertex node at index 1 deletes (1, 0, 0), leaving the first and third
			// points in their original order.
			Assert.IsTrue(factory.RemovePoint(manipulationNodes[1]));
			Assert.AreEqual(2, polygon.Points.Count);
			Helper.AssertAreEqual(new Vector3(0, 0, 0), polygon.Points[0]);
			Helper.AssertAreEqual(new Vector3(1, 1, 0), polygon.Points[1]);
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.AddPoint(ISceneNode{Vector3}, object)"/>.
		/// </summary>
		[TestMethod()]
		public void AddPoint()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			PolygonNodeFactory factory = new PolygonNodeFactory();
			// The state list is captured before adding a point, to prove that add-point mode
			// leaves the factory's set of states unchanged.
			string[] states = factory.StateMachine.States;
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			Polygon polygon = new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) });
			GeometryNode<Polygon> node = Modelling.Scene.Nodes.Helper.Node3D<Polygon>(polygon);

			Assert.IsTrue(factory.AddManipulationNodes(node));
			ISceneNode<Vector3>[] manipulationNodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

			// AddPoint refuses a node that is not one of its manipulation nodes.
			Assert.IsFalse(factory.AddPoint(new SceneNode<Vector3>(), null));
			Helper.AssertAddPointStart(factory, node, null);
			sceneEditorHost.CursorPositionInWorld = new Vector3(0.6, 0.7, 0);
			// The world cursor (0.6, 0.7, 0) is nearest the closing edge from (1, 1, 0) back to
			// (0, 0, 0): it lies about 0.07 from it, against 0.4 from the edge x = 1. Projecting
			// onto that edge gives ((0.6 + 0.7) / 2) per axis, that is (0.65, 0.65, 0).
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
			// A single click completes the insertion: the factory disables itself and ends in the
			// end state, which is also the last entry of its state list.
			Assert.IsFalse(factory.IsEnabled);
			Assert.AreEqual(states, factory.StateMachine.States);
			Assert.AreEqual(states.Last(), factory.StateMachine.State);
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
			// The new point sits between the last vertex and the first, so it is appended at index
			// 3 and the other three keep their indices.
			Assert.AreEqual(4, polygon.Points.Count);
			Helper.AssertAreEqual(new Vector3(0, 0, 0), polygon.Points[0]);
			Helper.AssertAreEqual(new Vector3(1, 0, 0), polygon.Points[1]);
			Helper.AssertAreEqual(new Vector3(1, 1, 0), polygon.Points[2]);
			Helper.AssertAreEqual(new Vector3(0.65, 0.65, 0), polygon.Points[3]);
		}

		/// <summary>
		/// Tests that the new point node is removed when canceled.
		/// </summary>
		[TestMethod()]
		public void NewPointNodeIsRemovedWhenCanceled()
		{
			// The shared helper cancels an add-point operation on a three-point polygon and checks
			// that the temporary point node is taken out again.
			Helper.AssertNewPointNodeIsRemovedWhenCanceled(
				new PolygonNodeFactory(),
				new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }),
				null);
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.AddManipulationNodes(ISceneNode{Vector3}, IGeometry{Vector3})"/>.
		/// </summary>
		[TestMethod()]
		public void AddManipulationNodes()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			// Expects six nodes for three vertices: the vertices first, then the midpoints of
			// edges 0-1, 1-2 and the closing edge 2-0, e.g. (1, 1, 0) and (0, 0, 0) give (0.5,
			// 0.5, 0).
			PolygonNodeFactory factory = new PolygonNodeFactory();
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			Polygon polygon = new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) });
			GeometryNode<Polygon> node = Modelling.Scene.Nodes.Helper.Node3D<Polygon>(polygon);

			// Action.
			Assert.IsTrue(factory.AddManipulationNodes(node));

			// Verification.
			Helper.AssertManipulationNodes(
				sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray(),
				new[]
				{
					new Vector3(0, 0, 0),
					new Vector3(1, 0, 0),
					new Vector3(1, 1, 0),
					new Vector3(0.5, 0, 0),
					new Vector3(1, 0.5, 0),
					new Vector3(0.5, 0.5, 0)
				},
				new[]
				{
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero
				},
				MatrixD3.Identity);
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.AddManipulationNodes(ISceneNode{Vector3}, IGeometry{Vector3})"/> from a polygon without points.
		/// </summary>
		[TestMethod()]
		public void AddManipulationNodesFromPolygonWithoutPoints()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			PolygonNodeFactory factory = new PolygonNodeFactory();
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			// A polygon with no points cannot be edited: AddManipulationNodes returns false and
			// adds no manipulation nodes to the root.
			GeometryNode<Polygon> polygonNode = Modelling.Scene.Nodes.Helper.Node3D<Polygon>(new Polygon());

			// Action.
			Assert.IsFalse(factory.AddManipulationNodes(polygonNode));

			// Verification.
			Assert.AreEqual(
				0,
				sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).Count());
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.UpdateManipulationNodes(ITransformation{Vector3, double}, IGeometry{Vector3}, IEnumerable{ISceneNode{Vector3}})"/>.
		/// </summary>
		[TestMethod()]
		public void UpdateManipulationNodes()
		{
			// The caller supplies the nodes here, so no templates or editor host are needed; the
			// count must be 2 × 3 = 6 for a triangle.
			var manipulationNodes = new List<ISceneNode<Vector3>>();
			for (int i = 0; i < 6; i++)
			{
				manipulationNodes.Add(new SceneNode<Vector3>());
			}

			// Action.
			PolygonNodeFactory factory = new PolygonNodeFactory();
			// Each position is the local point moved by the translation (0, 2, 0). For example,
			// the midpoint of (1, 1, 0) and (-1, 0, 0) is (0, 0.5, 0), which becomes (0, 2.5, 0).
			Assert.IsTrue(factory.UpdateManipulationNodes(
				MatrixD3.Translation(0, 2, 0),
				new Polygon(new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }),
				manipulationNodes));

			// Verification.
			Helper.AssertManipulationNodes(
				manipulationNodes,
				new[]
				{
					new Vector3(-1, 2, 0),
					new Vector3(1, 2, 0),
					new Vector3(1, 3, 0),
					new Vector3(0, 2, 0),
					new Vector3(1, 2.5, 0),
					new Vector3(0, 2.5, 0)
				},
				new[]
				{
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero
				},
				MatrixD3.Identity);
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.UpdateManipulationNodes(ITransformation{Vector3, double}, IGeometry{Vector3}, IEnumerable{ISceneNode{Vector3}})"/>
		/// when the polygon is empty returns false.
		/// </summary>
		[TestMethod()]
		public void UpdateManipulationNodes_EmptyPolygon_ReturnsFalse()
		{
			var manipulationNodes = new List<ISceneNode<Vector3>>();

			// Action.
			PolygonNodeFactory factory = new PolygonNodeFactory();
			// An empty polygon makes the update fail even though the empty node list would match
			// its zero points.
			Assert.IsFalse(factory.UpdateManipulationNodes(
				MatrixD3.Translation(0, 2, 0),
				new Polygon(),
				manipulationNodes));
		}

		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.UpdateManipulationNodes(ITransformation{Vector3, double}, IGeometry{Vector3}, IEnumerable{ISceneNode{Vector3}})"/>
		/// when the point count of polygon and nodes are different returns false.
		/// </summary>
		[TestMethod()]
		public void UpdateManipulationNodes_PolygonPointsCountIsDifferent_ReturnsFalse()
		{
			var manipulationNodes = new List<ISceneNode<Vector3>>();

			// Action.
			PolygonNodeFactory factory = new PolygonNodeFactory();
			// A triangle needs six nodes, so an empty list is a count mismatch and the update
			// returns false without touching anything.
			Assert.IsFalse(factory.UpdateManipulationNodes(
				MatrixD3.Translation(0, 2, 0),
				new Polygon(new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }),
				manipulationNodes));
		}

		/// <summary>
		/// Tests that the object is transformed when the manipulation node is moved.
		/// </summary>
		[TestMethod()]
		public void ManipulationNodeMoved()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			PolygonNodeFactory factory = new PolygonNodeFactory();
			var states = factory.StateMachine.States;
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			Polygon polygon = new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) });
			GeometryNode<Polygon> node = Modelling.Scene.Nodes.Helper.Node3D<Polygon>(polygon);
			// The node is translated by (1, 2, 0), yet moving a manipulation node changes the
			// local points only by the node's own offset.
			node.Transform(MatrixD3.Translation(1, 2, 0));

			Assert.IsTrue(factory.AddManipulationNodes(node));
			ISceneNode<Vector3>[] manipulationNodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
			Assert.AreEqual(6, manipulationNodes.Length);
			// Moving a vertex node changes only that vertex: point 0 goes from (0, 0, 0) to
			// (-0.01, -0.01, 0).
			manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 0, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1, 0), polygon.Points[2], 1e-6);
			manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1, 0), polygon.Points[2], 1e-6);
			manipulationNodes[2].Transform(MatrixD3.Translation(0, 0.02, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1.02, 0), polygon.Points[2], 1e-6);
			// Node 3 is the midpoint of edge 0-1, so its move of (0, 0.02, 0) shifts both ends: y
			// goes from -0.01 to 0.01 for points 0 and 1, and point 2 stays put.
			manipulationNodes[3].Transform(MatrixD3.Translation(0, 0.02, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, 0.01, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01, 0.01, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1.02, 0), polygon.Points[2], 1e-6);
			// Node 4 is the midpoint of edge 1-2: points 1 and 2 rise from 0.01 and 1.02 to 0.03
			// and 1.04.
			manipulationNodes[4].Transform(MatrixD3.Translation(0, 0.02, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, 0.01, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01, 0.03, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1.04, 0), polygon.Points[2], 1e-6);
			// Node 5 is the midpoint of the closing edge 2-0, so it moves points 2 and 0 and
			// leaves point 1 alone.
			manipulationNodes[5].Transform(MatrixD3.Translation(0, 0.02, 0));
			Helper.AssertAreEqual(new Vector3(-0.01, 0.03, 0), polygon.Points[0], 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01, 0.03, 0), polygon.Points[1], 1e-6);
			Helper.AssertAreEqual(new Vector3(1, 1.06, 0), polygon.Points[2], 1e-6);
		}

		/// <summary>
		/// Tests that the object is transformed when the manipulation node of the separate node/geometry is moved.
		/// </summary>
		[TestMethod()]
		public void ManipulationNodeMovedWithSeparateNodeAndGeometry()
		{
			Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out _);
			PolygonNodeFactory factory = new PolygonNodeFactory();
			var states = factory.StateMachine.States;
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(sceneEditorHost));

			Polygon polygon = new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) });
			SceneNode<Vector3> sceneNode = new SceneNode<Vector3>();
			sceneNode.Transform(MatrixD3.Translation(1, 2, 0));

			// This overload takes the scene node and the geometry separately, here a plain
			// SceneNode with no geometry of its own.
			Assert.IsTrue(factory.AddManipulationNodes(sceneNode, polygon));
			ISceneNode<Vector3>[] manipulationNodes = sceneManager.Root.Children.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
			Assert.AreEqual(6, manipulationNodes.Length);
			manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
			// The midpoint nodes are recomputed after a vertex move. With point 0 at (-0.01,
			// -0.01, 0), edge 0-1 gives ((-0.01 + 1) / 2, -0.01 / 2) = (0.495, -0.005) and edge
			// 2-0 gives (0.495, 0.495). The last argument is the scene node's translation (1, 2,
			// 0).
			Helper.AssertManipulationNodes(
				manipulationNodes,
				new[]
				{
					new Vector3(-0.01, -0.01, 0),
					new Vector3(1, 0, 0),
					new Vector3(1, 1, 0),
					new Vector3(0.495, -0.005, 0),
					new Vector3(1, 0.5, 0),
					new Vector3(0.495, 0.495, 0)
				},
				new Vector3[]
				{
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero
				},
				MatrixD3.Translation(1, 2, 0));
			// Moving vertex 1 to (1.01, -0.01, 0) updates both edges that touch it: edge 0-1
			// becomes (0.5, -0.01) and edge 1-2 becomes ((1.01 + 1) / 2, (-0.01 + 1) / 2) =
			// (1.005, 0.495).
			manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
			Helper.AssertManipulationNodes(
				manipulationNodes,
				new[]
				{
					new Vector3(-0.01, -0.01, 0),
					new Vector3(1.01, -0.01, 0),
					new Vector3(1, 1, 0),
					new Vector3(0.5, -0.01, 0),
					new Vector3(1.005, 0.495, 0),
					new Vector3(0.495, 0.495, 0)
				},
				new Vector3[]
				{
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero
				},
				MatrixD3.Translation(1, 2, 0));
			// Raising vertex 2 to y = 1.02 moves the midpoints of edges 1-2 and 2-0 to y = 0.505
			// and leaves edge 0-1 unchanged.
			manipulationNodes[2].Transform(MatrixD3.Translation(0, 0.02, 0));
			Helper.AssertManipulationNodes(
				manipulationNodes,
				new[]
				{
					new Vector3(-0.01, -0.01, 0),
					new Vector3(1.01, -0.01, 0),
					new Vector3(1, 1.02, 0),
					new Vector3(0.5, -0.01, 0),
					new Vector3(1.005, 0.505, 0),
					new Vector3(0.495, 0.505, 0)
				},
				new Vector3[]
				{
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero,
					Vector3.Zero
				},
				MatrixD3.Translation(1, 2, 0));
		}

		/// <summary>
		/// Tests that the geometry is cloned when the manipulation node is moved.
		/// </summary>
		[TestMethod()]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// The shared helper checks that moving a manipulation node works on a clone of the
			// geometry, here a triangle in the x-z plane.
			Helper.AssertCloneGeometryOnManipulationNodeMove(new PolygonNodeFactory(), new Polygon(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1) }));
		}
	}
}
