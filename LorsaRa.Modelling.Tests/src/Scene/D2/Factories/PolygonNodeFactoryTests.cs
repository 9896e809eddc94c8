using System.Collections.Generic;
using System.Linq;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
	/// <summary>
	/// Unit tests for class <see cref="PolygonNodeFactory"/>.
	/// </summary>
	[TestClass]
	public class PolygonNodeFactoryTests : TestBase
	{
		/// <summary>
		/// Tests the <see cref="PolygonNodeFactory.Initialization()"/> and
		/// initial values of the factory.
		/// </summary>
		[TestMethod]
		public void Initialization()
		{
			var sut = new PolygonNodeFactory();

			Helper.AssertDefaultFactoryValues(sut, ObservableWithStateMachine<Vector2>.EndState, 3, 1);
		}

		/// <summary>
		/// Tests the state machine of the factory.
		/// </summary>
		[TestMethod]
		public void StateMachine()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			// The factory must be subscribed to the host before it is enabled, so that the clicks
			// reach it.
			Assert.IsTrue(sut.Subscribe(sceneEditorHost));
			Assert.IsNotNull(sut.Observable);

			var snapper = new Snapper();
			// The snapper listens on the same host, so the positions the factory receives are the
			// snapped ones.
			snapper.Subscribe(sceneEditorHost);

			snapper.IsEnabled = true;
			sut.IsEnabled = true;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, sut.StateMachine.State);

			// Only the unsnapped cursor position is set here. The snapped position is derived from
			// it by the enabled snapper.
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Act 1

			// State must have changed to state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Act 2

			// State must remain in state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Act 3

			// State must remain in state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			// No cursor move happens before this click, so it lands on the same position as the
			// third point. It ends the polygon instead of adding a fourth point, which is why the
			// count below stays at 3.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, sut.StateMachine.State);

			// Must be disabled after node was created
			Assert.IsFalse(sut.IsEnabled);

			// Check that a node with a polygon geometry exists
			var node = sceneManager.Scene.Children.Where(n => (n as IGeometryNode<Vector2>)?.Geometry as Polygon != null).First() as IGeometryNode<Vector2>;
			Assert.IsNotNull(node);

			// Check that the polygon contains 3 points
			var g = node.Geometry as Polygon;
			// The clicks were made at viewport coordinates (100, 100), (200, 200) and (100, 300)
			// with the snapper enabled, yet the first stored point is expected at the origin. This
			// assertion therefore depends on the viewport-to-world mapping and snapping set up by
			// InitSceneViewer and Snapper, so changing either one changes this expectation.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), g.Points[0]);
			Assert.AreEqual(3, g.Points.Count);
		}

		/// <summary>
		/// Tests that after disabling a factory the edited node is cleared.
		/// </summary>
		[TestMethod]
		public void DisablingFactoryClearsEditedNode()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));
			Assert.IsNotNull(sut.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);

			snapper.IsEnabled = true;
			sut.IsEnabled = true;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, sut.StateMachine.State);

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);

			// Act

			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// State must have changed to state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			// Disabling in the middle of an edit must force the end state and drop the edited
			// node, not leave a half-built polygon in the Points state.
			sut.IsEnabled = false;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, sut.StateMachine.State);
			Assert.IsNull(sut.EditedNode);
		}

		/// <summary>
		/// Tests that after disabling a factory with AutoReset=true the edited node is cleared.
		/// </summary>
		[TestMethod]
		public void DisablingWithAutoResetFactoryClearsEditedNode()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			// AutoReset is set before subscribing and enabling, so the factory is already
			// configured when the first click arrives.
			sut.AutoReset = true;

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));
			Assert.IsNotNull(sut.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);

			snapper.IsEnabled = true;
			sut.IsEnabled = true;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, sut.StateMachine.State);

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);

			// Act

			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// State must have changed to state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			// Even with AutoReset set, disabling ends in the end state rather than resetting to
			// the begin state, and the edited node is still cleared.
			sut.IsEnabled = false;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, sut.StateMachine.State);
			Assert.IsNull(sut.EditedNode);
		}

		/// <summary>
		/// Tests the reinitialization of the state machine after adding a node and
		/// the start of editing of a child node,
		/// no geometry shared checks.
		/// </summary>
		[TestMethod]
		public void StateMachineWithAutoReset()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			sut.AutoReset = true;

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));
			Assert.IsNotNull(sut.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);

			snapper.IsEnabled = true;
			sut.IsEnabled = true;

			// Check initial value of the scene
			Assert.AreEqual(1, sceneManager.Scene.Children.Count());

			var changeCount = 0;
			// The handler counts every PropertyChanged event of the state machine. The expected
			// totals of 1 and 3 below assume that each state transition raises exactly one event.
			sut.StateMachine.PropertyChanged += (s, e) => changeCount++;

			Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, sut.StateMachine.State);

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);

			// Act 1

			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// State must have changed to state Points
			Assert.AreEqual("Points", sut.StateMachine.State);
			// The handler was attached after enabling, so the initial transition is not counted.
			// The first click causes exactly one state change, from the begin state to Points.
			Assert.AreEqual(1, changeCount);

			// Act 2

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// State must remain in state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			// Still one change of state machine further because the last point was no yet selected
			Assert.AreEqual(1, changeCount);

			// Act 3

			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert 3

			// State must remain in state Points
			Assert.AreEqual("Points", sut.StateMachine.State);

			// Still one change of state machine further because the last point was not yet selected
			Assert.AreEqual(1, changeCount);

			// Preparation 4

			var n = sut.EditedNode;

			// Act 4

			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert 4

			// Must be a new node
			Assert.AreNotEqual(n, sut.EditedNode);

			// State must have changed back to the begin state
			Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, sut.StateMachine.State);

			// Must still be enabled when auto reset=true
			Assert.IsTrue(sut.IsEnabled);

			// Two further changes of the state machine after the last point was selected
			Assert.AreEqual(3, changeCount);

			// Check that a second node was added
			Assert.AreEqual(2, sceneManager.Scene.Children.Count());
		}

		#region Factory operations

		/// <summary>
		/// Tests the <see cref="GeometryNodeFactory{GEOMETRY, POINT}.RemovePoint(ISceneNode{POINT})"/> method.
		/// </summary>
		[TestMethod]
		public void RemovePoint()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Preparation for AddManipulationNodes

			var g = new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
			// Node2D ties the geometry to the node, so the transform below applies to both, while
			// the stored points remain in local coordinates.
			var n = g.Node2D();

			// Move node and geometry
			n.Transform(MatrixD2.Translation(1, 2));

			Assert.IsTrue(sut.AddManipulationNodes(n));

			// The filter keeps only the factory's handles, leaving out the child the scene already
			// holds. Their order is relied on when indexing by point.
			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			// Act with false result

			Assert.IsFalse(sut.RemovePoint(new SceneNode<Vector2>()));

			// Act with true result

			Assert.IsTrue(sut.RemovePoint(nodes[1]));

			// Assert

			// Check that 1 point was removed
			Assert.AreEqual(2, g.Points.Count);

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), g.Points[0]);
			// Removing nodes[1] removed the point (1, 0). This relies on the manipulation nodes
			// being listed in the same order as the polygon points, and the remaining order must
			// be preserved.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[1]);
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.OnRemoveNewPointNode(ISceneNode{POINT})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void NewPointNodeIsRemovedWhenCanceled()
		{
			// The shared helper checks that a point node that was started and then canceled is
			// removed again.
			Helper.AssertNewPointNodeIsRemovedWhenCanceled(
				new PolygonNodeFactory(),
				new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1)));
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddPoint()"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void AddPoint()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			// Reads the states from the xaml code
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Preparation for AddManipulationNodes

			var p = new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
			var n = p.Node2D();

			// Move node and geometry
			n.Transform(MatrixD2.Translation(1, 2));

			Assert.IsTrue(sut.AddManipulationNodes(n));

			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			// Act AddPoint -> false

			Assert.IsFalse(sut.AddPoint(new SceneNode<Vector2>()));

			// This helper starts an AddPoint edit on n and checks the factory state before the
			// placing click.
			Helper.AssertAddPointStart(sut, n);

			// Act - Move to point and select new 3 point

			sceneEditorHost.CursorPositionInWorld = new Vector2(4, 3);

			// This click places the pending point and finishes the edit, which also disables the
			// factory.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// Editing is finished
			Assert.IsFalse(sut.IsEnabled);
			// Inserting a point must not replace the state list read from the state machine before
			// editing. The finished edit must also stop in the last of those states.
			Assert.AreEqual(states, sut.StateMachine.States);

			Assert.AreEqual(states.Last(), sut.StateMachine.State);
			Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, sut.StateMachine.State);

			Assert.AreEqual(4, p.Points.Count);

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), p.Points[0]);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 0), p.Points[1]);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), p.Points[2]);
			// The cursor was set to (4, 3), but the added fourth point is expected to equal the
			// previous last point (1, 1). This pins down where the factory puts the new point, so
			// any change to that placement must update these checks.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), p.Points[3]);
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddPoint()"/>
		/// method on a node where the geometry is not the node geometry.
		/// </summary>
		[TestMethod]
		public void AddPointToNodeWithSeparateGeometry()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			// Reads the states from the xaml code
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Preparation for AddManipulationNodes

			var g = new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
			// This plain node carries no polygon, so the geometry has to be passed explicitly to
			// the two-argument AddManipulationNodes overload.
			var n = new SceneNode<Vector2>();

			// Move node
			n.Transform(MatrixD2.Translation(1, 2));

			// The handles are built from g combined with the node's transform, not from any
			// geometry held by the node.
			Assert.IsTrue(sut.AddManipulationNodes(n, g));

			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			// Act AddPoint -> false

			Assert.IsFalse(sut.AddPoint(new SceneNode<Vector2>()));

			Helper.AssertAddPointStart(sut, n);

			// Act - Move to point and select new 3 point

			sceneEditorHost.CursorPositionInWorld = new Vector2(4, 3);

			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// Assert

			// Editing is finished
			Assert.IsFalse(sut.IsEnabled);
			// The same applies when the geometry is separate from the node: the state list stays
			// the same object and the edit finishes in the end state.
			Assert.AreEqual(states, sut.StateMachine.States);

			Assert.AreEqual(states.Last(), sut.StateMachine.State);
			Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, sut.StateMachine.State);

			// Check polylines
			Assert.AreEqual(4, g.Points.Count);

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), g.Points[0]);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 0), g.Points[1]);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[2]);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[3]);
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddManipulationNodes(ISceneNode{POINT})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void ManipulationNodeMoved()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Preparation for AddManipulationNodes

			var g = new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
			var n = g.Node2D();

			// Move node and geometry
			n.Transform(MatrixD2.Translation(1, 2));

			Assert.IsTrue(sut.AddManipulationNodes(n));

			// Just take the first node and do a arbitrary move
			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			// 3 corner nodes
			Assert.AreEqual(3, nodes.Length);

			// Act - Check if the manipulation nodes are at the right place

			// Do small move to the first node
			nodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));

			// The owning node was translated by (1, 2), but the points are expected to stay in
			// local coordinates. Moving a handle by (-0.01, -0.01) therefore shifts only point 0,
			// from (0, 0) to (-0.01, -0.01), and leaves the other points untouched.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 0), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[2], 0.000001);

			// Do small move to the second node
			nodes[1].Transform(MatrixD2.Translation(0.01, -0.01));

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.01, -0.01), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[2], 0.000001);

			// Do small move to the third node
			nodes[2].Transform(MatrixD2.Translation(0.0, 0.02));

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.01, -0.01), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1.02), g.Points[2], 0.000001);
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddManipulationNodes(ISceneNode{POINT})"/>
		/// method with a wrong node because of wrong geometry type.
		/// </summary>
		[TestMethod]
		public void AddManipulationNodesWithWrongNode()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// This node has no polygon geometry, so AddManipulationNodes must return false without
			// adding any handle.
			var n = new SceneNode<Vector2>();

			// Act

			Assert.IsFalse(sut.AddManipulationNodes(n));

			// Assert

			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			Assert.AreEqual(0, nodes.Length);
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddManipulationNodes(ISceneNode{POINT})"/>
		/// method with a node containing an polygon without points.
		/// </summary>
		[TestMethod]
		public void AddManipulationNodesFromPolygonWithoutPoints()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();

			// Use a generic nodes
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();
			// The edge midpoint template is set as well, so a false result here can only come from
			// the empty polygon and not from a missing template.
			sut.EdgeMidPointTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// A polygon without points must yield false and add no handles at all.
			var n = new Polygon().Node2D();

			// Act

			Assert.IsFalse(sut.AddManipulationNodes(n));

			// Assert

			Assert.AreEqual(0, sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).Count());
		}

		/// <summary>
		/// Tests the <see cref="IGeometryNodeFactory{GEOMETRY, POINT}.UpdateManipulationNodes(
		/// ITransformation{POINT, double}, IGeometry{POINT}, IList{ISceneNode{POINT}})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void UpdateManipulationNodes()
		{
			// Only 3 nodes are supplied, but six positions are expected: the 3 corners translated
			// by (0, 2), then the 3 edge midpoints. For example, the midpoint of (-1, 0) and (1,
			// 0) is (0, 0), which becomes (0, 2). The midpoint of (1, 0) and (1, 1) becomes (1,
			// 2.5), and the closing edge from (1, 1) to (-1, 0) gives (0, 2.5).
			var nodeList = new List<ISceneNode<Vector2>>();

			// Add 3 nodes needed for a factory with 3 points
			for (var i = 0; i < 3; i++)
				nodeList.Add(new SceneNode<Vector2>());

			// Preparation
			var sut = new PolygonNodeFactory();

			// Act 2

			Assert.IsTrue(sut.UpdateManipulationNodes(
				MatrixD2.Translation(0, 2),
				new Polygon(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, 1)),
				nodeList));

			// Assert 2

			Helper.AssertManipulationNodes(
				nodeList,
				new[]
				{
					new Vector2(-1, 2),
					new Vector2(1, 2),
					new Vector2(1, 3),
					new Vector2(0, 2),
					new Vector2(1, 2.5),
					new Vector2(0, 2.5)
				},
				MatrixD2.Identity);
		}

		/// <summary>
		/// Tests the <see cref="IGeometryNodeFactory{GEOMETRY, POINT}.UpdateManipulationNodes(
		/// ITransformation{POINT, double}, IGeometry{POINT}, IList{ISceneNode{POINT}})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void UpdateManipulationNodes_EmptyPolygon_ReturnsFalse()
		{
			// A polygon without points returns false even though the node list is empty too, so
			// matching counts of zero are not treated as success.
			var nodeList = new List<ISceneNode<Vector2>>();

			// Act

			Assert.IsFalse(new PolygonNodeFactory().UpdateManipulationNodes(
				MatrixD2.Translation(0, 2),
				new Polygon(),
				nodeList));
		}

		/// <summary>
		/// Tests the
		/// <see cref="IGeometryNodeFactory{GEOMETRY, POINT}.UpdateManipulationNodes(ITransformation{POINT, double}, IGeometry{POINT}, IList{ISceneNode{POINT}})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void UpdateManipulationNodes_PolygonPointsCountIsDifferent_ReturnsFalse()
		{
			// The polygon has 3 points but the node list is empty. A mismatch between the point
			// count and the node count must return false rather than add nodes.
			var nodeList = new List<ISceneNode<Vector2>>();

			// Act

			Assert.IsFalse(new PolygonNodeFactory().UpdateManipulationNodes(
				MatrixD2.Translation(0, 2),
				new Polygon(new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, 1)),
				nodeList));
		}

		/// <summary>
		/// Tests the <see cref="IGeometryNodeFactory{GEOMETRY, POINT}.AddManipulationNodes(ISceneNode{POINT})"/>
		/// method.
		/// </summary>
		[TestMethod]
		[ExpectedException(typeof(System.ArgumentNullException))]
		public void AddManipulationNodesWithoutNodeWillThrow()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Act

			Assert.IsFalse(sut.AddManipulationNodes(null));
		}

		/// <summary>
		/// Tests the
		/// <see cref="GeometryNodeFactory{GEOMETRY, POINT}.AddManipulationNodes(ISceneNode{POINT})"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void ManipulationNodeMovedWithSeparateNodeAndGeometry()
		{
			// Preparation

			Helper.InitSceneViewer(out var sceneManager, out SceneEditorHost sceneEditorHost, out RenderWindow<Vector2> renderWindow);

			var sut = new PolygonNodeFactory();
			var states = sut.StateMachine.States;

			// Use a generic node
			sut.ManipulationNodeTemplate = new SceneNode<Vector2>();

			Assert.IsTrue(sut.Subscribe(sceneEditorHost));

			// Preparation for AddManipulationNodes

			var g = new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1));
			var n = new SceneNode<Vector2>();

			// Move node
			n.Transform(MatrixD2.Translation(1, 2));

			// Act 1

			Assert.IsTrue(sut.AddManipulationNodes(n, g));

			// Assert 1

			// Just take the first node and do a arbitrary move
			var nodes = sceneManager.Root.Children.Where(child => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(child)).ToArray();

			// 3 corner nodes
			Assert.AreEqual(3, nodes.Length);

			// Act 2

			// Check if the manipulation nodes are at the right place

			// Do small move to the first node
			nodes[0].Transform(MatrixD2.Translation(-0.01, -0.01));

			// This gives the same local-coordinate result as the shared-geometry case. The
			// separate geometry passed to AddManipulationNodes is edited even though the node does
			// not hold it.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 0), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[2], 0.000001);

			// Do small move to the second node
			nodes[1].Transform(MatrixD2.Translation(0.01, -0.01));

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.01, -0.01), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1), g.Points[2], 0.000001);

			// Do small move to the third node
			nodes[2].Transform(MatrixD2.Translation(0.0, 0.02));

			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01, -0.01), g.Points[0], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.01, -0.01), g.Points[1], 0.000001);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1.02), g.Points[2], 0.000001);
		}

		/// <summary>
		/// Tests the <see cref="CloneGeometryOnManipulationNodeMove {T}"/>
		/// method.
		/// </summary>
		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// The shared helper checks how a polygon factory behaves for cloning when a handle is
			// moved.
			Helper.AssertCloneGeometryOnManipulationNodeMove(
				new PolygonNodeFactory(),
				new Polygon(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1)));
		}

		#endregion

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		[TestInitialize]
		public void Init()
		{
			// Clear resources to ensure a possible changes in the texts are updated
			LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
			// All resources are cleared first and the sets are then added one by one, so each test
			// sees the current texts of the Modelling, Math and Common libraries.
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
		}
	}
}
