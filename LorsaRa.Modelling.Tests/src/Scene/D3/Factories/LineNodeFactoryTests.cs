/*
 * Tests a factory that builds 3D line nodes from two left clicks in a scene editor, and that edits
 * existing lines through manipulation nodes. The interaction tests share one setup: a shared
 * helper builds the scene manager and editor host, then the factory and a Snapper are subscribed
 * to the editor and enabled. Each test then sets the cursor position and raises clicks, checking
 * the factory's state machine, its edited node and the scene contents. The manipulation tests
 * attach endpoint nodes to an existing line node and move them to change the line. Init resets the
 * shared string resource sets before every test.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using Line = LorsaRa.Math.LinearAlgebra.Geometry.D3.Line;
using System;
using System.Linq;

using static LorsaRa.Math.LinearAlgebra.Helper;
using static LorsaRa.Modelling.Scene.Helper;
using static LorsaRa.Modelling.Scene.Nodes.Helper;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
	/// <summary>
	/// Defines the tests of the line node factory.
	/// </summary>
	[TestClass]
	public class LineNodeFactoryTests
		: TestBase
	{
		/// <summary>
		/// Verifies the initializer of the <see cref="LineNodeFactory"/> implementation.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryInitialization()
		{
			// Checks the factory's defaults against the given end state and the two counts the
			// helper expects for a line factory.
			Helper.AssertDefaultFactoryValues<Line, Vector3>(
				new LineNodeFactory(), 
				LineNodeFactory.EndState, 
				3, 1);
		}

		/// <summary>
		/// Verifies the initialization of the state machine.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryStateMachine()
		{
			Helper.InitSceneEditor3D(
				out SceneManager manager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			// Subscribe must succeed before Observable is set, and it comes before enabling so
			// that clicks reach the factory.
			Assert.IsTrue(factory.Subscribe(editor));
			Assert.IsNotNull(factory.Observable);

			// The snapper is enabled, so the click positions are snapped, and the expected
			// coordinates below depend on it and on the viewport set up by the helper.
			var snapper = new Snapper();
			snapper.Subscribe(editor);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;

			// Enabling the factory alone puts the state machine in its begin state, before any
			// click.
			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(100,100);
			// The first click fixes the first point and waits for the second.
			editor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("SecondPoint", factory.StateMachine.State);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			editor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(LineNodeFactory.EndState, factory.StateMachine.State);

			// First throws if no scene child holds Line geometry, so this fails loudly if the
			// second click created nothing.
			var geometryNode = manager.Scene.Children.Where(n => (n as IGeometryNode<Vector3>)?.Geometry is Line).First() as IGeometryNode<Vector3>;
			Assert.IsNotNull(geometryNode);
			var line = geometryNode.Geometry as Line;

			// The node's transform is a pure translation held in the last row, placing the node at
			// the first point (-4.2, 0, -2.5).
			Helper.AssertAreEqual(
				new MatrixD3(
					1,0,0,0,
					0,1,0,0,
					0,0,1,0,
					-4.2,0,-2.5,1), 
				geometryNode.GlobalTransformation.ToMatrixD3(),
				0.0001);

			// The line is stored relative to its node, so the start is the origin and the global
			// end is (-4.2+0.9, 0, -2.5+0.8) = (-3.3, 0, -1.7).
			Helper.AssertAreEqual(new Vector3(0, 0, 0), line.Start, 1e-12);
			Helper.AssertAreEqual(new Vector3(0.9, 0, 0.8), line.End, 1e-12);
		}


		/// <summary>
		/// Verifies that disabling the factory clears the edited node.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryDisablingFactoryClearsEditedNode()
		{
			Helper.InitSceneEditor3D(
				out SceneManager manager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			Assert.IsTrue(factory.Subscribe(editor));
			Assert.IsNotNull(factory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(editor);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;

			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(100,100);
			editor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("SecondPoint", factory.StateMachine.State);

			// Disabling halfway through a line moves the machine straight to the end state without
			// a second click.
			factory.IsEnabled = false;

			Assert.AreEqual(LineNodeFactory.EndState, factory.StateMachine.State);

			Assert.IsNull(factory.EditedNode);
		}


		/// <summary>
		/// Verifies that disabling the factory with auto reset clears the edited node.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
		{
			Helper.InitSceneEditor3D(
				out SceneManager manager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			// AutoReset is set before subscribing, and disabling still ends in the end state with
			// no edited node, as it does without auto reset.
			factory.AutoReset = true; 
			Assert.IsTrue(factory.Subscribe(editor));
			Assert.IsNotNull(factory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(editor);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;

			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(100,100);
			editor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("SecondPoint", factory.StateMachine.State);

			factory.IsEnabled = false;

			Assert.AreEqual(LineNodeFactory.EndState, factory.StateMachine.State);

			Assert.IsNull(factory.EditedNode);
		}


		/// <summary>
		/// Verifies the state machine with auto reset.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryStateMachineWithAutoReset()
		{
			Helper.InitSceneEditor3D(
				out SceneManager manager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			factory.AutoReset = true;
			Assert.IsTrue(factory.Subscribe(editor));
			Assert.IsNotNull(factory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(editor);
			snapper.IsEnabled = true;

			factory.IsEnabled = true;

			// The scene starts with the one child the setup helper adds.
			Assert.AreEqual(1, manager.Scene.Children.Count);
			var changeCount = 0;
			// Counts every PropertyChanged raised by the state machine, so each state transition
			// adds one.
			factory.StateMachine.PropertyChanged += (s, e) => changeCount++;

			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(100,100);
			editor.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual("SecondPoint", factory.StateMachine.State);
			Assert.AreEqual(1, changeCount);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			editor.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);
			// With auto reset, the second click passes through the end state and back to begin,
			// adding two changes for a total of 3.
			Assert.AreEqual(3, changeCount);

			editor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			editor.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", factory.StateMachine.State);
			Assert.AreEqual(4, changeCount);

			// Captures the node in progress so the next click can be shown to start a fresh node.
			var editingNode = factory.EditedNode;
			// Clicking again at the same cursor position completes the line and resets: two more
			// changes, 6 in all, and the factory stays enabled.
			editor.OnSceneViewerMouseLeftButtonClick();
			Assert.AreNotEqual(editingNode, factory.EditedNode);
			Assert.AreEqual(LineNodeFactory.BeginState, factory.StateMachine.State);
			Assert.IsTrue(factory.IsEnabled);
			Assert.AreEqual(6, changeCount);
			Assert.AreEqual(2, manager.Scene.Children.Count);
		}


		/// <summary>
		/// Verifies that removing a point is not supported.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryRemovePoint()
		{
			// A line has exactly two endpoints, so the helper expects point removal to be refused.
			Helper.AssertRemovePointIsNotSupported(
				new LineNodeFactory(),
				new Line(
					new Vector3(0, 0, 0),
					new Vector3(1, 0, 0)));
		}


		/// <summary>
		/// Verifies the addition of a new point.
		/// </summary>
		[TestMethod]
		public void LineNodeFactoryAddPoint()
		{
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			// A manipulation node template is set so AddManipulationNodes has something to copy
			// for each endpoint.
			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(editor));

			var geometryNode = Helper.Node3D(
				new Line(
					new Vector3(0,0,0),
					new Vector3(1,0,0)));
			Assert.IsTrue(factory.AddManipulationNodes(geometryNode));

			var manipulationNodes = sceneManager.Root.Children.Where(n => n.IsFactoryManipulationNode()).ToArray();

			// AddPoint is refused for the geometry node, for an unrelated node and even for one of
			// its own manipulation nodes.
			Assert.IsFalse(factory.AddPoint(geometryNode));
			Assert.IsFalse(factory.AddPoint(new SceneNode<Vector3>()));

			Assert.IsFalse(factory.AddPoint(manipulationNodes[1]));
		}


		/// <summary>
		/// Verifies the manipulation of a point.
		/// </summary>
		[TestMethod]
		public void LineNodeNodeFactoryManipulationNodeMoved()
		{
			Helper.InitSceneEditor3D(
				out SceneManager sceneManager,
				out SceneEditorHost editor,
				out _);

			var factory = new LineNodeFactory();
			var states = factory.StateMachine.States;

			factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
			Assert.IsTrue(factory.Subscribe(editor));

			var geometry = new Line(
				new Vector3(0, 0, 0),
				new Vector3(1, 1, 0));
			var geometryNode = Helper.Node3D(
				geometry);

			// The node is translated by (1, 2, 0), and the later checks show the line's points
			// stay in local coordinates regardless.
			geometryNode.Transform(
				MatrixD3.Translation(1, 2, 0));

			Assert.IsTrue(factory.AddManipulationNodes(geometryNode));

			var manipulationNodes = sceneManager.Root.Children.Where(n => n.IsFactoryManipulationNode()).ToArray();
			// One manipulation node per endpoint.
			Assert.AreEqual(2, manipulationNodes.Length);
			// Moving the first node by (-0.01, -0.01, 0) moves Start from the origin to (-0.01,
			// -0.01, 0) and leaves End alone.
			manipulationNodes[0].Transform(MatrixD3.Translation(-0.01,-0.01,0));

			Helper.AssertAreEqual(new Vector3(-0.01,-0.01,0), geometry.Start, 1e-6);
			Helper.AssertAreEqual(new Vector3(1,1,0), geometry.End, 1e-6);

			// The second node moves End from (1, 1, 0) to (1.01, 0.99, 0), while Start keeps the
			// earlier edit.
			manipulationNodes[1].Transform(MatrixD3.Translation(0.01,-0.01,0));

			Helper.AssertAreEqual(new Vector3(-0.01,-0.01,0), geometry.Start, 1e-6);
			Helper.AssertAreEqual(new Vector3(1.01,0.99,0), geometry.End, 1e-6);
		}


		/// <summary>
		/// Verifies the creation of a geometry clone on the manipulation node move operation.
		/// </summary>
		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// The helper checks that moving a manipulation node works on a clone of this geometry.
			Helper.AssertCloneGeometryOnManipulationNodeMove(
				new LineNodeFactory(),
				new Line(
					new Vector3(1,0,0),
					new Vector3(2,0,0)));
		}


		/// <summary>
		/// Initializes the test resources.
		/// </summary>
		[TestInitialize]
		public void Init()
		{
			// The resource sets are static, so they are cleared and re-added before each test to
			// keep lookups the same whatever ran before.
			LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
		}
	}
}
