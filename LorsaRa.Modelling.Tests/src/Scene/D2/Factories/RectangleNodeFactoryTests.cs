/*
 * Checks RectangleNodeFactory, which builds a rectangle node from two left-clicks on a scene
 * viewer host and edits it afterwards through corner manipulation nodes. Most tests set up a
 * scene, subscribe the factory and a Snapper to the same host, enable the factory, then drive it
 * by setting the cursor position and raising clicks. They assert the state-machine state
 * (BeginState, "SecondPoint", EndState) and the nodes this adds to the scene. Other tests cover
 * how disabling resets the factory, how AutoReset starts a new rectangle after each one, that
 * point add/remove is refused, and how moving a corner handle resizes the rectangle. Init
 * registers string resources anew before every test because ResourceValue keeps them in static
 * state.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using System.Linq;

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
	/// <summary>Tests for factory that is able to create, edit and remove 2D rectangles.</summary>
	[TestClass]
	public class RectangleNodeFactoryTests
	: TestBase
	{
		#region Public methods

		/// <summary>Test of RectangleNodeFactory initialization.</summary>
		[TestMethod]
		public void RectangleNodeFactoryInitialization()
		{
			// act / assert
			Helper.AssertDefaultFactoryValues<Rectangle, Vector2>(
				new RectangleNodeFactory(),
				ObservableWithStateMachine<Vector2>.EndState,
				3,
				3);
		}

		/// <summary>Test of RectangleNodeFactory state machine.</summary>
		[TestMethod]
		public void RectangleNodeFactoryStateMachine()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			// Subscribe must succeed and expose an Observable before enabling, since all click
			// handling below flows through the host subscription.
			var instance = new RectangleNodeFactory();

			// act / assert 
			Assert.IsTrue(instance.Subscribe(sceneViewerHost));
			Assert.IsNotNull(instance.Observable);

			// A snapper on the same host is active while the raw cursor position is set through
			// the WithoutSnap property, so the asserted geometry is checked in scene units, not as
			// the raw 100/200 viewport values.
			var snapper = new Snapper();
			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;

			// Enabling moves the machine from its initial EndState (see the initialization test)
			// to BeginState, ready for the first click.
			instance.IsEnabled = true;

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			// The first click fixes one corner and waits in "SecondPoint" for the opposite corner.
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				"SecondPoint",
				instance.StateMachine.State);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			// Without AutoReset the second click finishes the rectangle and the machine stays in
			// EndState.
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.EndState,
				instance.StateMachine.State);

			// First throws if no rectangle node was added, so a failed creation shows up as an
			// exception rather than at the null check.
			var rectangleNode = scene.Scene.Children
				.Where(n => (n as IGeometryNode<Vector2>)?.Geometry is Rectangle)
				.First() as IGeometryNode<Vector2>;

			Assert.IsNotNull(rectangleNode);

			var rectangle = rectangleNode.Geometry as Rectangle;

			// Both the untransformed middle and the half size are expected to be (0.45, 0.40)
			// within 1e-12.
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.45, 0.40), rectangle.NonTransformMiddle, 1e-12);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.45, 0.40), (Vector2)rectangle.HalfSize, 1e-12);
		}

		/// <summary>Test of RectangleNodeFactory reset when disabling.</summary>
		[TestMethod]
		public void RectangleNodeFactoryDisablingFactoryClearsEditedNode()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			var instance = new RectangleNodeFactory();

			// act / assert 
			Assert.IsTrue(instance.Subscribe(sceneViewerHost));
			Assert.IsNotNull(instance.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;

			instance.IsEnabled = true;

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				"SecondPoint",
				instance.StateMachine.State);

			// Disabling in the middle of drawing, after only one corner, must end the machine and
			// drop the half-built node.
			instance.IsEnabled = false;

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.EndState,
				instance.StateMachine.State);

			Assert.IsNull(instance.EditedNode);
		}

		/// <summary>Test of RectangleNodeFactory reset when disabling. Factory has AutoReset.</summary>
		[TestMethod]
		public void RectangleNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			// Same scenario as the previous test but with AutoReset, so disabling must still end
			// the machine rather than restart it.
			var instance = new RectangleNodeFactory() { AutoReset = true };

			// act / assert 
			Assert.IsTrue(instance.Subscribe(sceneViewerHost));
			Assert.IsNotNull(instance.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;

			instance.IsEnabled = true;

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				"SecondPoint",
				instance.StateMachine.State);

			instance.IsEnabled = false;

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.EndState,
				instance.StateMachine.State);

			Assert.IsNull(instance.EditedNode);
		}

		/// <summary>Test of the state machine with auto-reset setting.</summary>
		[TestMethod]
		public void RectangleNodeFactoryStateMachineWithAutoReset()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			var instance = new RectangleNodeFactory() { AutoReset = true };

			// act / assert 
			Assert.IsTrue(instance.Subscribe(sceneViewerHost));
			Assert.IsNotNull(instance.Observable);

			var snapper = new Snapper();
			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;

			instance.IsEnabled = true;

			// The scene already holds one child before any click; the final count of 3 means two
			// rectangles were added.
			Assert.AreEqual(1, scene.Scene.Children.Count);

			var changeCount = 0;
			// Counts every state change so the test can see the intermediate EndState that
			// AutoReset passes through.
			instance.StateMachine.PropertyChanged += ((s, e) => { ++changeCount; });

			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				"SecondPoint",
				instance.StateMachine.State);
			// Begin to SecondPoint is one change.
			Assert.AreEqual(1, changeCount);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);
			// Finishing goes SecondPoint to EndState to BeginState, two more changes, giving 3.
			Assert.AreEqual(3, changeCount);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreEqual(
				"SecondPoint",
				instance.StateMachine.State);
			Assert.AreEqual(4, changeCount);

			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
			// Kept so the test can check that completion swaps in a new edited node instead of
			// reusing the finished one.
			var lastEditedNode = instance.EditedNode;

			sceneViewerHost.OnSceneViewerMouseLeftButtonClick();

			Assert.AreNotEqual(lastEditedNode, instance.EditedNode);
			Assert.AreEqual(
				ObservableWithStateMachine<Vector2>.BeginState,
				instance.StateMachine.State);
			Assert.IsTrue(instance.IsEnabled);
			// The second rectangle repeats the pattern: 4 after the first click, then two more on
			// completion, giving 6. The factory also stays enabled.
			Assert.AreEqual(6, changeCount);

			Assert.AreEqual(3, scene.Scene.Children.Count);
		}

		/// <summary>Test of RectangleNodeFactory handling of remove points.</summary>
		[TestMethod]
		public void RectangleNodeFactoryRemovePoint()
		{
			// act / assert
			Helper.AssertRemovePointIsNotSupported<Rectangle>(
				new RectangleNodeFactory(),
				new Rectangle(new Size2(1, 2), OriginLocation.Center, GeometryWithBorderModes.All));
		}

		/// <summary>Test of RectangleNodeFactory handling of add points.</summary>
		[TestMethod]
		public void RectangleNodeFactoryAddPoint()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			// A plain SceneNode is given as the template for the manipulation (handle) nodes that
			// AddManipulationNodes creates.
			var sut = new RectangleNodeFactory()
			{
				ManipulationNodeTemplate = new SceneNode<Vector2>()
			};

			Assert.IsTrue(sut.Subscribe(sceneViewerHost));

			var geometry = new Rectangle(new Size2(1, 2), OriginLocation.Center, GeometryWithBorderModes.All);
			var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(geometry);

			// act / assert
			Assert.IsTrue(sut.AddManipulationNodes(geometryNode));

			var beforeCnt = scene.Root.Children
				.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n))
				.ToArray();

			// Rectangles have a fixed set of corners, so adding a point is refused both for the
			// factory's own geometry node and for an unrelated node, and removing one is refused
			// too.
			Assert.IsFalse(sut.AddPoint(geometryNode, null));
			Assert.IsFalse(sut.AddPoint(new SceneNode<Vector2>(), null));
			Assert.IsFalse(sut.RemovePoint(geometryNode));
		}

		/// <summary>Test of RectangleNodeFactory handling of manipulation node move.</summary>
		[TestMethod]
		public void RectangleNodeFactoryManipulationNodeMoved()
		{
			// arrange
			Helper.InitSceneViewer(out var scene, out var sceneViewerHost, out var viewport);
			var sut = new RectangleNodeFactory()
			{
				ManipulationNodeTemplate = new SceneNode<Vector2>()
			};

			// The states collection is read only to check that accessing it works before
			// subscribing; it is not asserted.
			var states = sut.StateMachine.States;

			Assert.IsTrue(sut.Subscribe(sceneViewerHost));

			// act & assert
			var geometry = new Rectangle(new Size2(1, 2), OriginLocation.Center, GeometryWithBorderModes.All);
			var geometryNode = Modelling.Scene.Nodes.Helper.Node2D(geometry);

			// The node is moved to (1, 2) before handles are added, so the handles start at the
			// translated corners.
			geometryNode.Transform(MatrixD2.Translation(1, 2));
			Assert.IsTrue(sut.AddManipulationNodes(geometryNode));

			var beforeCnt = scene.Root.Children
				.Where(n => Modelling.Scene.Helper.IsFactoryManipulationNode(n))
				.ToArray();

			// One manipulation node is expected per corner.
			Assert.AreEqual(4, beforeCnt.Length);

			// The moves are cumulative. The rectangle starts with half size (0.5, 1). Moving
			// handle 0 by (-0.01, -0.01) grows the half size by half the move to (0.505, 1.005)
			// and shifts the node offset by half the move to (0.995, 1.995), so the opposite
			// corner stays where it was. The geometry's own offset stays (0, 0), so the shift is
			// carried by the node transform.
			beforeCnt[0].Transform(MatrixD2.Translation(-0.01, -0.01));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.505, 1.005), geometry.HalfSize, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), geometry.Transformation.ToMatrixD2().Offset, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.995, 1.995), geometryNode.Transformation.ToMatrixD2().Offset, 1E-6);

			// Handle 1 grows with +x and -y: the half size becomes (0.51, 1.01) and the offset
			// becomes (1, 1.99).
			beforeCnt[1].Transform(MatrixD2.Translation(0.01, -0.01));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.51, 1.01), geometry.HalfSize, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), geometry.Transformation.ToMatrixD2().Offset, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1, 1.99), geometryNode.Transformation.ToMatrixD2().Offset, 1E-6);

			// Handle 2 grows with +x and +y: the half size becomes (0.515, 1.015) and the offset
			// becomes (1.005, 1.995).
			beforeCnt[2].Transform(MatrixD2.Translation(0.01, 0.01));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.515, 1.015), geometry.HalfSize, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), geometry.Transformation.ToMatrixD2().Offset, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.005, 1.995), geometryNode.Transformation.ToMatrixD2().Offset, 1E-6);

			// Handle 3 grows with -x but shrinks with -y. The half size becomes (0.525, 1.015 -
			// 0.015 = 1) and the offset becomes (1.005 - 0.01, 1.995 - 0.015) = (0.995, 1.98).
			beforeCnt[3].Transform(MatrixD2.Translation(-0.02, -0.03));
			Math.LinearAlgebra.Helper.AssertAreEqual(new Size2(0.525, 1), geometry.HalfSize, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), geometry.Transformation.ToMatrixD2().Offset, 1E-6);
			Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.995, 1.98), geometryNode.Transformation.ToMatrixD2().Offset, 1E-6);
		}

		/// <summary>Test of clone geometry on manipulation node move.</summary>
		[TestMethod]
		public void CloneGeometryOnManipulationNodeMove()
		{
			// act & assert
			Helper.AssertCloneGeometryOnManipulationNodeMove(
				new RectangleNodeFactory(),
				new Rectangle(1, OriginLocation.Center, GeometryWithBorderModes.All));
		}

		/// <summary>Initialization of the test class.</summary>
		[TestInitialize]
		public void Init()
		{
			// Add test resources.
			LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
			// After the clear, both the Modelling and Math resource managers are added, so each
			// test starts with the same two resource sets and none left from an earlier test.
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Modelling.Properties.Resources.ResourceManager);
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
		}

		#endregion
	}
}
