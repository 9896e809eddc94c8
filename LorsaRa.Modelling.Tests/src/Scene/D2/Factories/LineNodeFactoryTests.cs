/*
 * Unit tests for LineNodeFactory, which builds two-point line nodes from left clicks on a mocked
 * scene viewer. Each interactive test wires the factory and a Snapper to the same mock host,
 * enables both, and then drives the factory's state machine through BeginState, "SecondPoint" and
 * EndState by setting a cursor position and sending a click. Other tests attach the factory to an
 * existing line node and check that moving its manipulation nodes edits the geometry. Shared
 * Helper routines cover default values, removing points and cloning. Init resets static resource
 * lookups before each test.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
	[TestClass]
	public class LineNodeFactoryTests : TestBase
	{
		[TestMethod]
		public void LineNodeFactoryInitialization()
		{
			Helper.AssertDefaultFactoryValues<Line, Vector2>(
				new LineNodeFactory(),
				LineNodeFactory.EndState,
				3,1);
		}

		[TestMethod]
		public void LineNodeFactoryStateMachine()
		{
			// The discarded out value is not needed here; sceneManager is used afterwards to find
			// the created node in the scene.
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));
			Assert.IsNotNull(lineNodeFactory.Observable);

			// The snapper subscribes to the same host as the factory, so clicks reach both while
			// both are enabled.
			var snapper = new Snapper();
			snapper.Subscribe(mockSceneViewerHost);
			snapper.IsEnabled = true;
			lineNodeFactory.IsEnabled = true;

			// The states:
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(100,100);
			// A click in BeginState records the first point and moves to "SecondPoint"; the second
			// click completes the line and stops in EndState because AutoReset is off.
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", lineNodeFactory.StateMachine.State);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(200,200);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(LineNodeFactory.EndState, lineNodeFactory.StateMachine.State);

			// First() throws if no line node exists, so a missing line fails the test here, before
			// IsNotNull is reached.
			var line = sceneManager.Scene.Children
				.Where(n => (n as IGeometryNode<Vector2>)?.Geometry is Line).First() as IGeometryNode<Vector2>;
			Assert.IsNotNull(line);
			var area=line.Geometry as Line;
			// The expected points are scene coordinates, not the viewport values (100,100) and
			// (200,200), because clicks pass through the viewer set up by InitSceneViewer and the
			// enabled snapper. The 1e-12 tolerance absorbs floating-point rounding.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-4.2,2.5),area.Start,1e-12);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-3.3,1.7),area.End,1e-12);
		}

		[TestMethod]
		public void LineNodeFactoryDisablingFactoryClearsEditedNode()
		{
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));
			Assert.IsNotNull(lineNodeFactory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(mockSceneViewerHost);
			snapper.IsEnabled = true;
			lineNodeFactory.IsEnabled = true;

			// The states:
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(100,100);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", lineNodeFactory.StateMachine.State);
			// Disabling while only the first point is set sends the state machine straight to
			// EndState and drops the half-built node.
			lineNodeFactory.IsEnabled = false;
			Assert.AreEqual(LineNodeFactory.EndState, lineNodeFactory.StateMachine.State);
			Assert.IsNull(lineNodeFactory.EditedNode);
		}

		[TestMethod]
		public void LineNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
		{
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			// AutoReset is set before subscribing and enabling; the disabling test still expects
			// EndState, so AutoReset does not return a disabled factory to BeginState.
			lineNodeFactory.AutoReset = true;

			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));
			Assert.IsNotNull(lineNodeFactory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(mockSceneViewerHost);
			snapper.IsEnabled = true;
			lineNodeFactory.IsEnabled = true;

			// The states:
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(100,100);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", lineNodeFactory.StateMachine.State);
			lineNodeFactory.IsEnabled = false;
			Assert.AreEqual(LineNodeFactory.EndState, lineNodeFactory.StateMachine.State);
			Assert.IsNull(lineNodeFactory.EditedNode);
		}

		[TestMethod]
		public void LineNodeFactoryStateMachineWithAutoReset()
		{
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			lineNodeFactory.AutoReset = true;

			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));
			Assert.IsNotNull(lineNodeFactory.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(mockSceneViewerHost);
			snapper.IsEnabled = true;
			lineNodeFactory.IsEnabled = true;

			// InitSceneViewer leaves one child in the scene before any line is drawn; the
			// assertion at the end of the test compares against this count.
			Assert.AreEqual(1, sceneManager.Scene.Children.Count);

			var changeCount = 0;
			// Counts every PropertyChanged raised by the state machine, so the test can tell how
			// many transitions each click causes.
			lineNodeFactory.StateMachine.PropertyChanged +=
				(s, e) => { changeCount++; };

			// The states:
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(100,100);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", lineNodeFactory.StateMachine.State);
			Assert.AreEqual(1, changeCount);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(200,200);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			// The second click raises two more notifications (1 to 3) yet ends in BeginState,
			// because AutoReset restarts the sequence after the line is finished.
			Assert.AreEqual(3, changeCount);
			mockSceneViewerHost.CursorPositionOnViewportWithoutSnap=new Vector2(100,300);
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual("SecondPoint", lineNodeFactory.StateMachine.State);
			// Starting the next line raises one more notification, giving 4.
			Assert.AreEqual(4, changeCount);
			var lastEditedNode=lineNodeFactory.EditedNode;
			// Clicking again without moving the cursor finishes a second line with both points at
			// (100,300). AutoReset then starts a fresh EditedNode, which is why the reference
			// differs, and the count reaches 6.
			mockSceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreNotEqual(lastEditedNode, lineNodeFactory.EditedNode);
			Assert.AreEqual(LineNodeFactory.BeginState, lineNodeFactory.StateMachine.State);
			// AutoReset keeps the factory enabled after finishing a line, so clicking can go on.
			Assert.IsTrue(lineNodeFactory.IsEnabled);
			Assert.AreEqual(6, changeCount);
			Assert.AreEqual(2, sceneManager.Scene.Children.Count);
		}

		[TestMethod]
		public void LineNodeFactoryRemovePoint()
		{
			Helper.AssertRemovePointIsNotSupported(
				new LineNodeFactory(),
				new Line(new Vector2(0,0),new Vector2(1,0)));
		}

		[TestMethod]
		public void LineNodeFactoryAddPoint()
		{
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			// A ManipulationNodeTemplate must be set before AddManipulationNodes can create
			// handles for a line node.
			lineNodeFactory.ManipulationNodeTemplate=new SceneNode<Vector2>();
			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));
			var lineNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(
				new Line(new Vector2(0,0),new Vector2(1,0)),
				null);
			Assert.IsTrue(lineNodeFactory.AddManipulationNodes(lineNode));

			sceneManager.Root.Children.Where(n => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

			// Point without value:
			Assert.IsFalse(lineNodeFactory.AddPoint(lineNode,null));
			// Node that is not managed by factory:
			Assert.IsFalse(lineNodeFactory.AddPoint(new SceneNode<Vector2>(), null));
			// Only two points are supported - removing one fails:
			Assert.IsFalse(lineNodeFactory.RemovePoint(lineNode));
		}

		[TestMethod]
		public void LineNodeNodeFactoryManipulationNodeMoved()
		{
			Helper.InitSceneViewer(out var sceneManager, out var mockSceneViewerHost, out _);
			var lineNodeFactory = new LineNodeFactory();
			var states=lineNodeFactory.StateMachine.States;
			lineNodeFactory.ManipulationNodeTemplate=new SceneNode<Vector2>();
			Assert.IsTrue(lineNodeFactory.Subscribe(mockSceneViewerHost));

			var line = new Line(
				new Vector2(0,0),
				new Vector2(1,1));
			var lineNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(line,null);
			// The node's (1,2) translation is not expected in line.Start or line.End below. The
			// geometry stays in local coordinates, and only the handles' own moves change it.
			lineNode.Transform(MatrixD2.Translation(1,2));
			Assert.IsTrue(lineNodeFactory.AddManipulationNodes(lineNode));

			// push the line:
			var manipulationNodes=sceneManager.Root.Children
				.Where(n=>LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
			// One manipulation node per endpoint: index 0 drives Start and index 1 drives End.
			Assert.AreEqual(2,manipulationNodes.Length);
			manipulationNodes[0].Transform(MatrixD2.Translation(-0.01,-0.01));
			// Start (0,0) is moved by (-0.01,-0.01) to (-0.01,-0.01), while End stays at (1,1).
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01,-0.01),line.Start,1e-6);
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1,1),line.End,1e-6);
			manipulationNodes[1].Transform(MatrixD2.Translation(0.01,-0.01));
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(-0.01,-0.01),line.Start,1e-6);
			// End (1,1) is moved by (0.01,-0.01) to (1.01,0.99), and Start keeps its earlier
			// value.
			LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.01,0.99),line.End,1e-6);
		}
		
		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			Helper.AssertCloneGeometryOnManipulationNodeMove(
				new LineNodeFactory(),
				new Line(new Vector2(1,0), new Vector2(2,0)));
		}

		[TestInitialize]
		public void Init()
		{
			// ResourceValue<string> keeps its resource sets in static state shared by all tests,
			// so they are cleared and re-added before each test so that lookups start from the
			// same three managers every time.
			LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
		}
	}
}
