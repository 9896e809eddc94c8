/*
 * Tests for a 3D rotation tool, driven by simulated cursor moves and left-button clicks on a scene
 * viewer host. Each test gets a scene manager, host and render window from Helper. It subscribes a
 * Rotator and a Snapper to the same host and enables them. It then raises pointer events and
 * checks the rotator's state, its center of rotation, its arc and ellipse gizmo nodes and the
 * angle label. Two tests call the static arc-angle normalisers directly with pairs of radian
 * values.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Cuboid = LorsaRa.Math.LinearAlgebra.Geometry.D3.Cuboid;
using Ellipse = LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipse;
using LinearAlgebraHelper = LorsaRa.Math.LinearAlgebra.Helper;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
	[TestClass]
	public class RotatorTests : TestBase
	{
		/// <summary>
		/// Full workflow: the first click picks the pivot, a press and a drag rotate the selected
		/// cube, and disabling the tool removes the gizmo nodes.
		/// </summary>
		[TestMethod]
		public void RotatorD3()
		{
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost,
				out RenderWindow<Vector3> renderWindow);


			// Setup scene
			sceneManager.Scene = new SceneNode<Vector3>();

			// A cuboid of size 2 centred at the origin, so its global bounding box runs from
			// (-1,-1,-1) to (1,1,1), as asserted below.
			var node = NodeHelper.Node3D(new Cuboid(2), null);

			sceneManager.Scene.Children.Add(node);

			// The rotator acts on the selected nodes, so the cube must be selected before the drag
			// for its bounding box to change.
			sceneManager.SelectedNodes.Add(node);


			var rotator = new Rotator();

			// Subscribe comes before IsEnabled, which lets the rotator receive the host's pointer
			// events from the start.
			rotator.Subscribe(sceneViewerHost);

			rotator.IsEnabled = true;

			rotator.AutoReset = true;

			var snapper = new Snapper(new SnapperSettings());

			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;
			// The snapper's local space is shifted by (5,-2,3), and the rotator reports
			// CenterOfRotation in that space rather than in global coordinates.
			snapper.LocalSpaceTransformation = MatrixD3.Translation(5, -2, 3);


			//***************
			// Start state *
			//***************
			Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, rotator.StateMachine.State);
			// No pivot has been picked yet, so the center still holds its default zero vector.
			Assert.AreEqual(Vector3.Zero, rotator.CenterOfRotation);
			Assert.IsNotNull(rotator.Message);

			// Zoom in
			IBoundingBox<Vector3> viewBoundingBox = renderWindow.SceneViewer.SceneBoundingBox;
			// The viewer box is enlarged before zooming so that the camera frames the cube with a
			// margin.
			viewBoundingBox.Grow(2);

			// The zoom must happen before the corner is projected, because the viewport position
			// depends on the camera that this call sets.
			renderWindow.SceneViewer.Zoom(viewBoundingBox, SizeModes3D.All, 1);

			IBoundingBox<Vector3> globalBoundingBox = node.GlobalBoundingBox;
			LinearAlgebraHelper.AssertAreEqual(new Vector3(-1, -1, -1), globalBoundingBox.MinCorner, 1e-12);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), globalBoundingBox.MaxCorner, 1e-12);

			// The cube's global max corner in viewport coordinates, used later as the base for
			// pixel offsets of the drag.
			Vector3 cornerInViewport = renderWindow.SceneViewer.WorldToViewport.TransformPoint(globalBoundingBox.MaxCorner);

			//*************************************
			// Move and click - pick the CoR *
			//*************************************
			Helper.MoveCursorAndClick(sceneViewerHost, globalBoundingBox.MaxCorner);

			// Worked example: the clicked global point (1,1,1) minus the snapper translation
			// (5,-2,3) gives the local center (-4,3,-2).
			LinearAlgebraHelper.AssertAreEqual(new Vector3(-4, 3, -2), rotator.CenterOfRotation, 1e-6);

			// Both gizmo nodes sit at the clicked global point (1,1,1), not at the local center
			// value.
			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			Assert.IsFalse(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			// The cursor has not left the pivot yet, so both gizmo shapes have zero half size.
			LinearAlgebraHelper.AssertAreEqual(Size2.Zero, rotator.ArcNode.Geometry.HalfSize, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(Size2.Zero, rotator.EllipseNode.Geometry.HalfSize, 1e-6);


			//*****************************
			// MouseLeftButtonDown - start*
			//*****************************
			Assert.AreEqual("Rotation", rotator.StateMachine.State);
			// Mapping the local center back through the snapper transform must give the clicked
			// global corner again.
			LinearAlgebraHelper.AssertAreEqual(globalBoundingBox.MaxCorner, snapper.LocalSpaceTransformation.TransformPoint(rotator.CenterOfRotation), 1e-12);

			// The cursor is put 100 pixels to the right of the projected corner, so the press sets
			// a start direction away from the pivot.
			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(cornerInViewport.X1 + 100, cornerInViewport.X2);
			sceneViewerHost.OnSceneViewerMouseLeftButtonDown();

			LinearAlgebraHelper.AssertAreEqual(new Vector3(-4, 3, -2), rotator.CenterOfRotation, 1e-6);

			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			Assert.IsTrue(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			// After the press the gizmo radius follows the cursor distance from the pivot; with
			// this zoom and the 100-pixel offset, that distance is 0.5.
			LinearAlgebraHelper.AssertAreEqual(new Size2(0.5, 0.5), rotator.ArcNode.Geometry.HalfSize, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Size2(0.5, 0.5), rotator.EllipseNode.Geometry.HalfSize, 1e-6);

			//***********************
			// MouseLeftButtonUp - *
			//***********************
			sceneViewerHost.CursorPositionOnViewportWithoutSnap = new Vector2(cornerInViewport.X1, cornerInViewport.X2 - 100);
			// Releasing the button 100 pixels above the corner, a quarter turn from the press
			// direction, applies the rotation.
			sceneViewerHost.OnSceneViewerMouseLeftButtonUp();

			// After the release the state is "Rotation" again and the tool stays enabled, so
			// another drag can follow.
			Assert.AreEqual("Rotation", rotator.StateMachine.State);
			Assert.IsTrue(rotator.IsEnabled);

			LinearAlgebraHelper.AssertAreEqual(new Vector3(-4, 3, -2), rotator.CenterOfRotation, 1e-6);

			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(1, 1, 1), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			// The arc is shown only while the button is held; the ellipse stays visible.
			Assert.IsFalse(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			IBoundingBox<Vector3> newGlobalBoundingBox = node.GlobalBoundingBox;
			// The cube's centre moves from (0,0,0) to (-2,0,-6). Measured from (-4,3,-2), the
			// offset (4,-3,2) becomes (2,-3,-4). That is a quarter turn about the Y axis, so the
			// box stays axis-aligned with size 2.
			LinearAlgebraHelper.AssertAreEqual(new Vector3(-3, -1, -7), newGlobalBoundingBox.MinCorner, 1e-12);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(-1, 1, -5), newGlobalBoundingBox.MaxCorner, 1e-12);

			// Disabling the rotator sets its gizmo nodes to null, as asserted next.
			rotator.IsEnabled = false;
			Assert.IsNull(rotator.ArcNode);
			Assert.IsNull(rotator.EllipseNode);
		}

		/// <summary>
		/// Checks the counterclockwise normaliser. Equal angles are left unchanged. When the right
		/// angle is below the left one, 2π is added to it, e.g. (0, -π/2) gives (0, 1.5π) and (25°,
		/// 10°) gives (25°, 370°).
		/// </summary>
		[TestMethod]
		public void EnsureArcAnglesCCW()
		{
			double leftPoint = 0, rightPoint = 0;

			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(0, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = System.Math.PI / 2;
			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI / 2, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = System.Math.PI;
			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = -System.Math.PI / 2;
			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 1.5, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = -1.0.DegreeToRadian();
			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 2 - 1.0.DegreeToRadian(), rightPoint, 1e-4);

			leftPoint = 25.0.DegreeToRadian();
			rightPoint = 10.0.DegreeToRadian();
			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(25.0.DegreeToRadian(), leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 2 + 10.0.DegreeToRadian(), rightPoint, 1e-4);
		}

		/// <summary>
		/// Checks the clockwise normaliser. A right angle already below the left one is kept.
		/// Otherwise the two values swap and the new right gets 2π added: (0, π/2) gives (π/2, 2π)
		/// and (10°, 25°) gives (25°, 370°).
		/// </summary>
		[TestMethod]
		public void EnsureArcAnglesCW()
		{
			double leftPoint = 0, rightPoint = 0;

			Rotator<Vector3>.EnsureArcAnglesCCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(0, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = -System.Math.PI / 2;
			Rotator<Vector3>.EnsureArcAnglesCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(-System.Math.PI / 2, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = -System.Math.PI;
			Rotator<Vector3>.EnsureArcAnglesCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(0, leftPoint, 1e-4);
			Assert.AreEqual(-System.Math.PI, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = System.Math.PI / 2;
			Rotator<Vector3>.EnsureArcAnglesCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(System.Math.PI / 2, leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 2, rightPoint, 1e-4);

			leftPoint = 0;
			rightPoint = 1.0.DegreeToRadian();
			Rotator<Vector3>.EnsureArcAnglesCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(1.0.DegreeToRadian(), leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 2, rightPoint, 1e-4);

			leftPoint = 10.0.DegreeToRadian();
			rightPoint = 25.0.DegreeToRadian();
			Rotator<Vector3>.EnsureArcAnglesCW(ref leftPoint, ref rightPoint);
			Assert.AreEqual(25.0.DegreeToRadian(), leftPoint, 1e-4);
			Assert.AreEqual(System.Math.PI * 2 + 10.0.DegreeToRadian(), rightPoint, 1e-4);
		}

		/// <summary>
		/// Checks that the gizmo radius follows the cursor only until the first press and release,
		/// and then stays fixed.
		/// </summary>
		[TestMethod]
		public void GizmoSizeIsFixedWhenUserStartsRotating()
		{
			// *********
			// * Setup *
			// *********
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost,
				out RenderWindow<Vector3> renderWindow);

			// Setup scene
			sceneManager.Scene = new SceneNode<Vector3>();

			var rotator = new Rotator();

			rotator.Subscribe(sceneViewerHost);

			rotator.IsEnabled = true;

			rotator.AutoReset = true;

			var snapper = new Snapper(new SnapperSettings());

			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;
			// With a translation of (1,2,3), the picked global point (3,4,5) and the gizmo
			// positions below are compared in global coordinates.
			snapper.LocalSpaceTransformation = MatrixD3.Translation(1, 2, 3);

			Helper.MoveCursorAndClick(sceneViewerHost, new Vector3(3, 4, 5));

			Assert.AreEqual("Rotation", rotator.StateMachine.State);

			Helper.MoveCursor(sceneViewerHost, new Vector3(4, 4, 5));

			//******
			// t0 *
			//******
			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			// The gizmo is placed at (3,0,5), while the picked point is (3,4,5).
			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			Assert.IsFalse(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			// The cursor at (4,4,5) is 1 unit from the picked point (3,4,5), which gives half size
			// 1.
			LinearAlgebraHelper.AssertAreEqual(new Size2(1), rotator.ArcNode.Geometry.HalfSize, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Size2(1), rotator.EllipseNode.Geometry.HalfSize, 1e-6);

			// Resize while hovering over a point
			Helper.MoveCursor(sceneViewerHost, new Vector3(-2, 4, 3));

			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			Assert.IsFalse(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			// The offset from (3,4,5) to (-2,4,3) is (-5,0,-2), so the radius becomes sqrt(25+4) =
			// sqrt(29).
			LinearAlgebraHelper.AssertAreEqual(new Size2(System.Math.Sqrt(29)), rotator.ArcNode.Geometry.HalfSize, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Size2(System.Math.Sqrt(29)), rotator.EllipseNode.Geometry.HalfSize, 1e-6);

			//********
			// t0+1 *
			//********
			sceneViewerHost.OnSceneViewerMouseLeftButtonDown();
			// This press-and-release pair fixes the gizmo size; later cursor moves no longer
			// resize it.
			sceneViewerHost.OnSceneViewerMouseLeftButtonUp();

			// Resize while hovering over a point
			Helper.MoveCursor(sceneViewerHost, new Vector3(-3, 4, 2));

			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.ArcNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Vector3(3, 0, 5), rotator.EllipseNode.GlobalTransformation.ToMatrixD3().Offset, 1e-6);

			Assert.IsFalse(rotator.ArcNode.IsVisible);
			Assert.IsTrue(rotator.EllipseNode.IsVisible);

			// The cursor at (-3,4,2) is sqrt(45) from the pivot, yet the size stays sqrt(29) from
			// before the click.
			LinearAlgebraHelper.AssertAreEqual(new Size2(System.Math.Sqrt(29)), rotator.ArcNode.Geometry.HalfSize, 1e-6);
			LinearAlgebraHelper.AssertAreEqual(new Size2(System.Math.Sqrt(29)), rotator.EllipseNode.Geometry.HalfSize, 1e-6);
		}

		/// <summary>
		/// Checks the text of the angle label during a drag about the pivot (3,4,5), with the start
		/// direction set by the cursor at (4,4,5).
		/// </summary>
		[TestMethod]
		public void AngleValueNodeWillGetUpdatedWhileRotating()
		{
			// *********
			// * Setup *
			// *********
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost sceneViewerHost,
				out RenderWindow<Vector3> renderWindow);

			// Setup scene
			sceneManager.Scene = new SceneNode<Vector3>();

			var rotator = new Rotator();

			rotator.Subscribe(sceneViewerHost);

			rotator.IsEnabled = true;

			rotator.AutoReset = true;

			rotator.TickTextMaterial = new TextMaterial<Vector3>();
			// The formatter converts radians to degrees with three decimals. The expected strings
			// below assume the current culture uses a comma as decimal separator.
			rotator.AngleFormatter = (angle) => $"{angle.RadianToDegree():F3}[°]";

			var snapper = new Snapper(new SnapperSettings());

			snapper.Subscribe(sceneViewerHost);
			snapper.IsEnabled = true;
			snapper.LocalSpaceTransformation = MatrixD3.Translation(1, 2, 3);

			// The label node is null until a pivot has been picked.
			Assert.IsNull(rotator.AngleValueNode);

			//*****************************************
			// * MouseLeftButtonDown - CenterOfRotation*
			//*****************************************
			Helper.MoveCursorAndClick(sceneViewerHost, new Vector3(3, 4, 5));

			Assert.AreEqual("Rotation", rotator.StateMachine.State);

			Helper.MoveCursor(sceneViewerHost, new Vector3(4, 4, 5));
			// Once the pivot is picked the node exists, but its text stays null until a drag
			// starts.
			Assert.IsNull(rotator.AngleValueNode.Value);

			sceneViewerHost.OnSceneViewerMouseLeftButtonDown();
			Assert.AreEqual("0,000[°]", rotator.AngleValueNode.Value);

			Helper.MoveCursor(sceneViewerHost, new Vector3(5, 4, 5));
			// Moving along the start direction, from offset (1,0,0) to (2,0,0), leaves the angle
			// at zero.
			Assert.AreEqual("0,000[°]", rotator.AngleValueNode.Value);

			Helper.MoveCursor(sceneViewerHost, new Vector3(5, 4, 6));
			// The offset (2,0,1) makes an angle of atan(1/2) = 26.565° with the start direction; a
			// positive Z offset is reported as negative.
			Assert.AreEqual("-26,565[°]", rotator.AngleValueNode.Value);

			Helper.MoveCursor(sceneViewerHost, new Vector3(5, 4, 7));
			// The offset (2,0,2) gives atan(1) = 45°, negative for the same reason.
			Assert.AreEqual("-45,000[°]", rotator.AngleValueNode.Value);

			Helper.MoveCursor(sceneViewerHost, new Vector3(5, 4, 4));
			// The offset (2,0,-1) mirrors the earlier case, so the sign flips to +26.565°.
			Assert.AreEqual("26,565[°]", rotator.AngleValueNode.Value);
		}
	}
}
