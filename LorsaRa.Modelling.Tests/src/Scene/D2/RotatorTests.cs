/*
 * Unit tests for the 2D Rotator. The first checks its defaults: auto reset is on, and its state
 * machine has three states, with Rotation between the begin and end states. The second builds a
 * scene holding one selected rectangle and subscribes a Rotator and a Snapper to the same editor
 * host. It then simulates mouse clicks to pick a center of rotation and drag out a turn, and
 * checks the picked center and the node's bounding box afterwards.
 */
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using System;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;



namespace LorsaRa.Modelling.Tests.Scene.D2
{
	[TestClass]
	public class RotatorTests :
		TestBase
	{
        #region Methods

        [TestMethod]
		public void Initialization()
		{
			Rotator observer = new Rotator();
			Assert.IsTrue(observer.AutoReset);
			Assert.AreEqual(3, observer.StateMachine.States.Length);
			Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Math.LinearAlgebra.Vector2>.BeginState, observer.StateMachine.States[0]);
			Assert.AreEqual("Rotation", observer.StateMachine.States[1]);
			Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Math.LinearAlgebra.Vector2>.EndState, observer.StateMachine.States[2]);
		}


		[TestMethod]
		public void RotatorD2()
		{
			Modelling.Scene.D2.SceneManager sceneManager;
			Modelling.Scene.D2.SceneEditorHost sceneModel;
			Modelling.Scene.RenderWindow<Math.LinearAlgebra.Vector2> renderWindow;
			Helper.InitSceneViewer(out sceneManager, out sceneModel, out renderWindow);
			sceneManager.Scene = new Modelling.Scene.Nodes.SceneNode<Math.LinearAlgebra.Vector2>();
			Modelling.Scene.Nodes.D2.GeometryNode<Math.LinearAlgebra.Geometry.D2.Rectangle> node = Modelling.Scene.Nodes.Helper.Node2D<Math.LinearAlgebra.Geometry.D2.Rectangle>(
				new Math.LinearAlgebra.Geometry.D2.Rectangle(2, Math.LinearAlgebra.Geometry.OriginLocation.LeftBottom, Math.LinearAlgebra.Geometry.GeometryWithBorderModes.All), null);
			sceneManager.Scene.Children.Add(node);
			sceneManager.SelectedNodes.Add(node);
			Rotator observer = new Rotator();
			observer.Subscribe(sceneModel);
			observer.IsEnabled = true;
			Snapper snapper = new Snapper();
			snapper.Subscribe(sceneModel);
			snapper.IsEnabled = true;
			snapper.LocalSpaceTransformation = Math.LinearAlgebra.MatrixD2.Translation(5, -2);
			Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Math.LinearAlgebra.Vector2>.BeginState, observer.StateMachine.State);
			// Before any click the rotator waits in the begin state with its center at zero.
			Assert.AreEqual(Math.LinearAlgebra.Vector2.Zero, observer.CenterOfRotation);
			Assert.IsNotNull(observer.Message);
			Math.LinearAlgebra.Geometry.IBoundingBox<Math.LinearAlgebra.Vector2> boundingBox = renderWindow.SceneViewer.SceneBoundingBox;
			// Growing the box by 2 before zooming keeps the node inside the viewport, so the
			// viewport point of its corner is a valid click position.
			boundingBox.Grow(2);
			renderWindow.SceneViewer.Zoom(boundingBox, Common.SizeModes3D.Width | Common.SizeModes3D.Height | Common.SizeModes3D.Depth, 1);
			Math.LinearAlgebra.Geometry.IBoundingBox<Math.LinearAlgebra.Vector2> box = node.GlobalBoundingBox;
			Math.LinearAlgebra.Vector2 pos = renderWindow.SceneViewer.WorldToViewport.TransformPoint(box.MaxCorner);
			// A press and release on the corner is one click, which should switch the rotator to
			// Rotation and take that corner as the pivot.
			sceneModel.CursorPositionOnViewportWithoutSnap = new Math.LinearAlgebra.Vector2(pos.X1, pos.X2);
			sceneModel.OnSceneViewerMouseLeftButtonDown();
			sceneModel.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual("Rotation", observer.StateMachine.State);
			// The center is mapped through the snapper's translation (5, -2) before it is
			// compared, so it must be held in the snapper's local frame rather than in world
			// coordinates.
			Math.LinearAlgebra.Helper.AssertAreEqual(box.MaxCorner, snapper.LocalSpaceTransformation.TransformPoint(observer.CenterOfRotation), 1e-12);
			// The press is 10 viewport units to one side of the pivot and the release is 10 units
			// off along the other axis, so the drag spans a right angle.
			sceneModel.CursorPositionOnViewportWithoutSnap = new Math.LinearAlgebra.Vector2(pos.X1 + 10, pos.X2);
			sceneModel.OnSceneViewerMouseLeftButtonDown();
			sceneModel.CursorPositionOnViewportWithoutSnap = new Math.LinearAlgebra.Vector2(pos.X1, pos.X2 - 10);
			sceneModel.OnSceneViewerMouseLeftButtonUp();
			// After the drag the state is still Rotation rather than the begin state.
			Assert.AreEqual("Rotation", observer.StateMachine.State);
			Math.LinearAlgebra.Geometry.IBoundingBox<Math.LinearAlgebra.Vector2> transformedBox = node.GlobalBoundingBox;
            // If the rectangle spans (0,0)–(2,2), a quarter turn counter-clockwise about (2,2)
            // sends (0,0) to (4,0) and (0,2) to (2,0), giving this box.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Math.LinearAlgebra.Vector2(2, 0), transformedBox.MinCorner, 1e-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Math.LinearAlgebra.Vector2(4, 2), transformedBox.MaxCorner, 1e-12);
        }

        #endregion // Methods
    }
}
