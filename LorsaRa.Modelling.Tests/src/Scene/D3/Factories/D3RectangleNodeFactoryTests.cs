/*
 * Tests the 3D rectangle node factory against a scene editor built by the shared test helper. Each
 * interactive test subscribes the factory to the editor host, enables a snapper on the same host,
 * and then drives the factory's state machine. It does this with cursor positions on the viewport
 * and simulated left clicks, or by writing editor data and calling OnEnter. Two creation modes are
 * covered: the default, with two clicked corners, and TwoEdgesMode, with a width edge followed by
 * a height. Other tests add eight manipulation nodes to an existing rectangle node, move them one
 * by one, and trace how the half size and the node's offset follow. A static resource registry is
 * rebuilt before every test.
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
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using System.ComponentModel;
using static LorsaRa.Modelling.Scene.ObservableWithStateMachine<LorsaRa.Math.LinearAlgebra.Vector3>;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
	/// <summary>
	// Defines test fixture for <see cref="RectangleNodeFactory"/>
	/// </summary>
	[TestClass]
	public class D3RectangleNodeFactoryTests : TestBase
	{
		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void Initialization()
		{
			// Passes a fresh factory, the end state name and two counts to the shared helper,
			// which compares them with the factory's defaults.
			Helper.AssertDefaultFactoryValues(new RectangleNodeFactory(), ObservableWithStateMachine<Vector3>.EndState, 3, 2);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void ActiveModeSetsStates()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			// The factory has to be subscribed to the editor host before clicks reach it;
			// Subscribe returns true when that worked, and Observable is set from then on.
			var target = new RectangleNodeFactory();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));
			Assert.IsNotNull(target.Observable);

			// The snapper listens to the same host, so the clicks below pass through snapping as
			// well as through the factory.
			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			// Captured before any click, so the end of the test can show that cancelling leaves
			// the scene's child count unchanged.
			int childNodesBeforeAdd = sceneEditorHost.SceneManager.Scene.Children.Count;

			// act 
			snapper.IsEnabled = true;
			target.IsEnabled = true;
			// In the default mode there are three states, so one click leads to SecondPoint and a
			// second click to EndState.
			string[] defaultStates = target.StateMachine.States;

			// assert
			Assert.AreEqual(3, defaultStates.Length);
			Assert.AreEqual(BeginState, defaultStates[0]);
			Assert.AreEqual("SecondPoint", defaultStates[1]);
			Assert.AreEqual(EndState, defaultStates[2]);

			// act 
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// asert 
			Assert.AreEqual(defaultStates[1], target.StateMachine.State);

			// act 
			target.ActiveFactoryMode = FactoryMode.TwoEdgesMode;
			// Switching to TwoEdgesMode inserts a ThirdPoint state and puts the machine back into
			// BeginState, even though a first click was already made.
			string[] states = target.StateMachine.States;

			// asert 
			Assert.AreEqual(4, states.Length);
			Assert.AreEqual(BeginState, states[0]);
			Assert.AreEqual("SecondPoint", states[1]);
			Assert.AreEqual("ThirdPoint", states[2]);
			Assert.AreEqual(EndState, states[3]);
			Assert.AreEqual(BeginState, target.StateMachine.State);

			// act 
			Assert.IsTrue(target.IsEnabled);
			// OnCancel turns the factory off; the count check that follows shows that the click
			// made before the mode switch left no node in the scene.
			target.OnCancel();

			// asert 
			Assert.IsFalse(target.IsEnabled);
			Assert.AreEqual(childNodesBeforeAdd, sceneEditorHost.SceneManager.Scene.Children.Count);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void TwoCornersStateMachine()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));
			Assert.IsNotNull(target.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			// act 
			target.IsEnabled = true;

			// asert 
			Assert.AreEqual(BeginState, target.StateMachine.State);
			// Before the first click only the position is offered for editing.
			Assert.AreEqual(1, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// Create rectangle with corners
			// Create first corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			// The first click at viewport (100, 100) fixes one corner and moves the machine to
			// SecondPoint.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// asert 
			Assert.AreEqual("SecondPoint", target.StateMachine.State);
			// With one corner placed, width and height are offered next to the position, three
			// properties in all.
			Assert.AreEqual(3, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Width"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Height"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// create second corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			// The second click at (200, 200) fixes the opposite corner; AutoReset is off here, so
			// the machine stays in EndState.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual(EndState, target.StateMachine.State);

			// The new node is picked by its Rectangle geometry rather than by index, because the
			// scene already holds a child from the editor setup; First throws if no child matches.
			var rectangleNode = sceneManager.Scene.Children
				.Where(delegate (ISceneNode<Vector3> n) { return (n as IGeometryNode<Vector3>)?.Geometry is Rectangle; })
				?.First() as IGeometryNode<Vector3>;
			Assert.IsNotNull(rectangleNode);
			var rectangle = rectangleNode.Geometry as Rectangle;
			// These expected values are the outcome of the two viewport positions under the editor
			// set up by InitSceneEditor3D and its snapping, checked to 1e-12.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-3.75, 0, -2.10), rectangleNode.GlobalBoundingBox.Position, 1e-12);
			// HalfSize is cast to Vector2 here, while the other tests compare it with a Size2.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.45, 0.40), (Vector2)rectangle.HalfSize, 1e-12);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void TwoEdgesStateMachine()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			// The mode is set before subscribing and enabling, so the machine has its four states
			// from the start.
			target.ActiveFactoryMode = FactoryMode.TwoEdgesMode;
			Assert.IsTrue(target.Subscribe(sceneEditorHost));
			Assert.IsNotNull(target.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			// act 
			target.IsEnabled = true;

			// asert 
			Assert.AreEqual(BeginState, target.StateMachine.State);
			// As in the default mode, only the position is offered before the first click.
			Assert.AreEqual(1, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// Create rectangle with two edges
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			// No edge point exists yet, so the width is still zero.
			Assert.AreEqual(0, target.EditorData.Width, 1e-12);

			// create first edge for width and position
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// asert 
			Assert.AreEqual("SecondPoint", target.StateMachine.State);
			// In SecondPoint only width and position are offered; height is not offered until the
			// next state.
			Assert.AreEqual(2, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Width"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// create second edge by mouse for width
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			// Moving the cursor without clicking already updates the width, so the editor data
			// follows the cursor between clicks.
			Assert.AreEqual(1.20415945787923, target.EditorData.Width, 1e-12);
			// This click fixes the width and moves on to ThirdPoint.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual("ThirdPoint", target.StateMachine.State);
			// In ThirdPoint height replaces width, so there are still two properties.
			Assert.AreEqual(2, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Height"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// create second edge by mouse for height
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(300, 400);
			// Height, too, follows the cursor before the final click.
			Assert.AreEqual(0.7391047706982857, target.EditorData.Height, 1e-12);
			// The third click completes the rectangle and ends in EndState.
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual(EndState, target.StateMachine.State);
			var rectangleNode = sceneManager.Scene.Children
				.Where(delegate (ISceneNode<Vector3> n) { return (n as IGeometryNode<Vector3>)?.Geometry is Rectangle; })
				?.First() as IGeometryNode<Vector3>;
			Assert.IsNotNull(rectangleNode);
			var rectangle = rectangleNode.Geometry as Rectangle;
			// A looser tolerance of 0.001 is used because the expected values are rounded.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-3.995, 0, -1.8238), rectangleNode.GlobalBoundingBox.Position, 0.001);
			// The half size is half of each measured length: 1.2042 / 2 ≈ 0.602 and 0.7391 / 2 ≈
			// 0.3696, which is within 0.001 of 0.369.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.602, 0.369), rectangle.HalfSize, 0.001);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void TwoEdgesStateMachineWithoutMouse()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			target.ActiveFactoryMode = FactoryMode.TwoEdgesMode;
			Assert.IsTrue(target.Subscribe(sceneEditorHost));
			Assert.IsNotNull(target.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			// act 
			target.IsEnabled = true;

			// asert 
			Assert.AreEqual(BeginState, target.StateMachine.State);
			Assert.AreEqual(1, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// while width and position of rectangle controled by position of cursor 
			target.EditorData.Position = new Vector3(1, 0, 0);
			Assert.AreEqual(0, target.EditorData.Width, 1e-12);

			// create line 
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// asert 
			Assert.AreEqual("SecondPoint", target.StateMachine.State);
			Assert.AreEqual(2, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Width"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// set width by UI 
			target.EditorData.Width = 0.25;
			// OnEnter commits the typed width and advances the machine to ThirdPoint, the same way
			// a click does.
			target.OnEnter();

			// assert 
			Assert.AreEqual("ThirdPoint", target.StateMachine.State);
			Assert.AreEqual(2, target.AvailableProperties.Count());
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Height"; }));
			Assert.IsTrue(target.AvailableProperties.Any(delegate (IProperty p) { return p.Name == "EditorData.Position"; }));

			// set height by UI 
			target.EditorData.Height = 0.35;
			// The second OnEnter commits the typed height and finishes the rectangle.
			target.OnEnter();

			// assert 
			Assert.AreEqual(EndState, target.StateMachine.State);
			var rectangleNode = sceneManager.Scene.Children
				.Where(delegate (ISceneNode<Vector3> n) { return (n as IGeometryNode<Vector3>)?.Geometry is Rectangle; })
				?.First() as IGeometryNode<Vector3>;
			Assert.IsNotNull(rectangleNode);
			var rectangle = rectangleNode.Geometry as Rectangle;
			// Width 0.25 and height 0.35 give the half size (0.125, 0.175); the bounding box
			// position (1.125, 0, 0.175) is the start point (1, 0, 0) moved by those halves along
			// x and z.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.125, 0, 0.175), rectangleNode.GlobalBoundingBox.Position, 0.001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.125, 0.175), rectangle.HalfSize, 0.001);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void DisablingFactoryClearsEditedNode()
		{
			// The shared helper runs this check for any node factory; here it is given a rectangle
			// factory.
			Helper.AssertNodeFactoryDisablingFactoryClearsEditedNode(new RectangleNodeFactory());
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void StateMachineWithAutoReset()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			// With AutoReset on, finishing a rectangle returns the machine to BeginState and keeps
			// the factory enabled for the next one.
			target.AutoReset = true;
			Assert.IsTrue(target.Subscribe(sceneEditorHost));
			Assert.IsNotNull(target.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneEditorHost);
			snapper.IsEnabled = true;

			// act 
			target.IsEnabled = true;

			// asert 
			Assert.AreEqual(1, sceneManager.Scene.Children.Count);

			int changeCount = 0;
			// Counts every PropertyChanged event the state machine raises, whatever the property
			// name.
			target.StateMachine.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs e) { changeCount++; };
			Assert.AreEqual(BeginState, target.StateMachine.State);

			// Create rectangle with corners
			// Create first corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual("SecondPoint", target.StateMachine.State);
			// One change so far: BeginState to SecondPoint.
			Assert.AreEqual(1, changeCount);

			// create second corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual(BeginState, target.StateMachine.State);
			// The closing click raises two changes, into EndState and straight back to BeginState,
			// so the count goes from 1 to 3.
			Assert.AreEqual(3, changeCount);

			// Create second rectangle with corners
			// Create first corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreEqual("SecondPoint", target.StateMachine.State);
			// Starting the second rectangle adds one more change, from BeginState to SecondPoint.
			Assert.AreEqual(4, changeCount);

			// create second corner by click
			sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
			// The node being edited is kept so the test can show that the reset starts a new node.
			ISceneNode<Vector3> oldNode = target.EditedNode;
			sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

			// assert 
			Assert.AreNotEqual(oldNode, target.EditedNode);
			Assert.AreEqual(BeginState, target.StateMachine.State);
			Assert.IsTrue(target.IsEnabled);
			// Each rectangle costs three changes, so two rectangles give 6.
			Assert.AreEqual(6, changeCount);
			Assert.AreEqual(3, sceneManager.Scene.Children.Count);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void RemovePoint()
		{
			// The shared helper is given a factory and a 1 by 2 rectangle.
			Helper.AssertRemovePointIsNotSupported(new RectangleNodeFactory(), new Rectangle(new Size2(1, 2)));
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void AddPoint()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			// Both templates are set before manipulation nodes are added, as in every test here
			// that adds them.
			target.ManipulationNodeTemplate = new SceneNode<Vector3>();
			target.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));

			var sceneNode = Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(1, 2));
			Assert.IsTrue(target.AddManipulationNodes(sceneNode)); // for in active mode add 4 manipulation nodes in corners 
			// Manipulation nodes are collected from the root's children with the shared predicate.
			var manipulationNodes = sceneManager.Root.Children.Where(delegate (ISceneNode<Vector3> n) { return Modelling.Scene.Helper.IsFactoryManipulationNode(n); }).ToArray();

			// act and assert 
			Assert.IsFalse(target.AddPoint(sceneNode, null));
			Assert.IsFalse(target.AddPoint(new SceneNode<Vector3>(), null));
			Assert.IsFalse(target.AddPoint(manipulationNodes[1], null));
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void AddManipulationNodes()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			target.ManipulationNodeTemplate = new SceneNode<Vector3>();
			target.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));

			// Expected positions are the four corners of a 1 by 2 rectangle at (±0.5, ±1, 0), then
			// the four edge midpoints; corners carry a zero direction and midpoints the axis they
			// sit on.
			var rect = new Rectangle(new Size2(1, 2));
			// The rotation is applied to the geometry itself, not to the node.
			rect.Transform(MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4));

			// geometry node not added to scene tree, so change transformation offset of node to see if transformation will be copy to 5th manipulation node
			var sceneNode = Modelling.Scene.Nodes.Helper.Node3D(rect);
			// The translation goes on the node; the expected transform passed to the helper is the
			// rotation times this translation.
			sceneNode.Transform(MatrixD3.Translation(1, 2, 3));

			// act 
			Assert.IsTrue(target.AddManipulationNodes(sceneNode)); // for in active mode add 4 manipulation nodes in corners 

			// assert 
			Helper.AssertManipulationNodes(
				sceneManager.Root.Children.Where(delegate (ISceneNode<Vector3> n) { return Modelling.Scene.Helper.IsFactoryManipulationNode(n); }).ToArray(),
				new Vector3[] {
					new Vector3(-0.5, 1.0, 0.0), new Vector3(-0.5, -1.0, 0.0),
					new Vector3(0.5, -1.0, 0.0), new Vector3(0.5, 1.0, 0.0),
					new Vector3(-0.5, 0.0, 0.0), new Vector3(0.0, -1.0, 0.0),
					new Vector3(0.5, 0.0, 0.0), new Vector3(0.0, 1.0, 0.0)
				},
				new Vector3[] {
					Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero,
					Vector3.E1Negated, Vector3.E2Negated, Vector3.E1, Vector3.E2
				},
				MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4) * MatrixD3.Translation(1, 2, 3));
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void ManipulationNodeMoved()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			var states = target.StateMachine.States;
			target.ManipulationNodeTemplate = new SceneNode<Vector3>();
			target.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));

			// The rectangle starts with half size (0.5, 1) and the node at (1, 2, 0); indices 0–3
			// are the corners and 4–7 the edge midpoints, in the order listed in
			// AddManipulationNodes.
			var rec = new Rectangle(new Size2(1, 2));
			var sceneNode = Modelling.Scene.Nodes.Helper.Node3D(rec);
			sceneNode.Transform(MatrixD3.Translation(1, 2, 0));

			// add manipulation nodes 
			Assert.IsTrue(target.AddManipulationNodes(sceneNode));
			var manipulationNodes = sceneManager.Root.Children.Where(delegate (ISceneNode<Vector3> n) { return Modelling.Scene.Helper.IsFactoryManipulationNode(n); }).ToArray();
			// Four corner nodes plus four edge midpoint nodes.
			Assert.AreEqual(8, manipulationNodes.Length);

			// move manipulation node 0 
			manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
			// Corner 0 at (-0.5, 1) moves by (-0.01, -0.01): the width grows to 1.01 and the
			// height shrinks to 1.99, giving halves (0.505, 0.995).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 0.995), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			// The centre moves by half the drag, (-0.005, -0.005); that shift goes to the node's
			// offset, while the rectangle's own offset stays zero.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.995, 1.995, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 1 
			manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
			// Corner 1 at (-0.5, -1) moves by (0.01, -0.01): the width goes back to 1.0 and the
			// height to 2.0, and the centre moves by (0.005, -0.005) to (1, 1.99).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.5, 1), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1.99, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 2 
			manipulationNodes[2].Transform(MatrixD3.Translation(0.01, 0.01, 0));
			// Corner 2 at (0.5, -1) moves by (0.01, 0.01): width 1.01, height 1.99, and the centre
			// moves to (1.005, 1.995).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 0.995), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.005, 1.995, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 3 
			manipulationNodes[3].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// Corner 3 at (0.5, 1) moves by (-0.02, -0.03): width 0.99, height 1.96, and the
			// centre moves by (-0.01, -0.015) to (0.995, 1.98).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 0.98), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.995, 1.98, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 4 
			manipulationNodes[4].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// The left midpoint uses only the x part of the drag: the width grows by 0.02 to 1.01
			// and the centre x drops by 0.01, while the y values stay unchanged.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 0.98), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.985, 1.98, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 5 
			manipulationNodes[5].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// The bottom midpoint uses only y: the height grows by 0.03 to 1.99 and the centre y
			// drops by 0.015 to 1.965.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 0.995), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.985, 1.965, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 6 
			manipulationNodes[6].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// The right midpoint moved 0.02 to the left shrinks the width to 0.99 and shifts the
			// centre x to 0.975.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 0.995), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.975, 1.965, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);

			// move manipulation node 7 
			manipulationNodes[7].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// The top midpoint moved 0.03 down shrinks the height to 1.96 and shifts the centre y
			// to 1.95.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 0.98), rec.HalfSize, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 1e-06);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.975, 1.95, 0), sceneNode.Transformation.ToMatrixD3().Offset, 1e-06);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void ManipulationNodeMovedWithRotedNode()
		{
			// arrange 
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost sceneEditorHost,
				out _);

			var target = new RectangleNodeFactory();
			var states = target.StateMachine.States;
			target.ManipulationNodeTemplate = new SceneNode<Vector3>();
			target.EdgeMidPointTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(target.Subscribe(sceneEditorHost));

			var rec = new Rectangle(new Size2(1, 2));
			var sceneNode = Modelling.Scene.Nodes.Helper.Node3D(rec);

			// Rotation of node add to rect and geometry node 
			rec.Transform(MatrixD3.Rotation(rec.PlaneNormal, System.Math.PI / 4));
			// The rectangle's quarter-of-a-half-turn and the node's three quarters add up to a
			// half turn in the rectangle's plane, which reverses both in-plane axes; the same
			// world drags therefore act with the opposite sign in the rectangle's frame.
			sceneNode.Transform(MatrixD3.Rotation(rec.PlaneNormal, System.Math.PI * 3 / 4));

			// add manipulation nodes 
			Assert.IsTrue(target.AddManipulationNodes(sceneNode));
			var manipulationNodes = sceneManager.Root.Children.Where(delegate (ISceneNode<Vector3> n) { return Modelling.Scene.Helper.IsFactoryManipulationNode(n); }).ToArray();
			Assert.AreEqual(8, manipulationNodes.Length);

			// move manipulation node 0 
			manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));
			// The world drag (-0.01, -0.01) is (+0.01, +0.01) locally, so the width shrinks to
			// 0.99 and the height grows to 2.01; the node started at the origin, so its offset
			// becomes half the drag, (-0.005, -0.005).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 1.005), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.005, -0.005, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 1 
			manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.5, 1), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, -0.01, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 2 
			manipulationNodes[2].Transform(MatrixD3.Translation(0.01, 0.01, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 1.005), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.005, -0.005, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 3 
			manipulationNodes[3].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// Corner 3 with the local drag (0.02, 0.03) widens to 1.01 and heightens to 2.04; the
			// centre moves by (-0.01, -0.015) in world coordinates, from (0.005, -0.005) to
			// (-0.005, -0.02).
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 1.02), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.005, -0.02, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 4 
			manipulationNodes[4].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			// The left midpoint moves inward locally, so the width shrinks to 0.99 while the
			// centre x moves by -0.01 to -0.015.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 1.02), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.015, -0.02, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 5 
			manipulationNodes[5].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.495, 1.005), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.015, -0.035, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 6 
			manipulationNodes[6].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 1.005), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.025, -0.035, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);

			// move manipulation node 7 
			manipulationNodes[7].Transform(MatrixD3.Translation(-0.02, -0.03, 0));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 1.02), rec.HalfSize, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), rec.Transformation.ToMatrixD3().Offset, 0.0001);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.025, -0.05, 0), sceneNode.Transformation.ToMatrixD3().Offset, 0.0001);
		}

		/// <summary>
		// Defines test method for <see cref="RectangleNodeFactory"/>
		/// </summary>
		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// The shared helper is given a factory and a rectangle built from a single size value.
			Helper.AssertCloneGeometryOnManipulationNodeMove(new RectangleNodeFactory(), new Rectangle(1));
		}

		#region Test init 

		/// <summary>
		// Initializes the resources used by each test
		/// </summary>
		[TestInitialize]
		public void Init()
		{
			// ResourceValue keeps its resource sets in static state, shared by every test;
			// clearing it and re-adding the Modelling and Math sets before each test gives all
			// tests the same lookup sets.
			LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Modelling.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
		}
		#endregion
	}
}
