/*
 * Tests how the snapper handles generated working planes when the cursor hovers over a planar
 * rectangle in a 3D viewer. Each test builds the same setup: a fresh scene, an orthographic
 * camera, a 2D camera, an enabled snapper subscribed to the viewer host, and a unit rectangle
 * rotated and translated into place. Each test records the root's child count, moves the cursor
 * onto the rectangle, and checks for one highlighted node. It then checks whether a root child was
 * added and whether the host's working plane stayed visible. The last two tests then change
 * snapper settings and check that the added child goes away and the working plane shows again.
 */
using System;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;


using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
	public partial class SnapperTests : TestBase
	{
		#region public methods

		[TestMethod]
		public void Snapping_PlanarGeometryLiesBehindExistingWorkingPlane_WorkingPlaneWillNotBeGenerated()
		{
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost consumerHost, out RenderWindow<Vector3> renderWindow);
			sceneManager.Scene = new SceneNode<Vector3>();
			// The camera sits at y = 10 and looks toward negative y. The rectangle is later moved
			// to y = -1, so it lies past the origin as seen from the camera, which the test name
			// calls lying behind the existing working plane.
			renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0.0, 10.0, 0.0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
			renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10.0);

			Snapper snapper = new Snapper(new SnapperSettings());
			snapper.SnapParameters.HitTestTolerance = 1e-3;
			snapper.Subscribe(consumerHost);
			snapper.IsEnabled = true;
			snapper.HitTestOnlyIncomingNormal = false;

			Modelling.Scene.Nodes.D3.GeometryNode<Rectangle> node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(new Size2(1.0), OriginLocation.Center, GeometryWithBorderModes.All));
			node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2, Vector3.Zero));
			node.Transform(MatrixD3.Translation(0.0, -1.0, 0.0));

			sceneManager.Scene.Children.Add(node);

			// The baseline is taken after the rectangle is added, so any later change in the
			// root's child count comes only from the cursor move or the settings changes.
			int numberOfChildrenBefore = consumerHost.SceneManager.Root.Children.Count;

			// Moving the cursor to the rectangle's bounding-box position drives the snapper's hit
			// test, and the highlight assertion below confirms the rectangle was hit.
			Helper.MoveCursor<Vector3>(consumerHost, node.GlobalBoundingBox.Position);

			Assert.AreEqual(1, consumerHost.SceneManager.HighlightedNodes.Count);
			// An unchanged child count plus a still-visible working plane means no plane was
			// generated for this hit.
			Assert.AreEqual(numberOfChildrenBefore, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsTrue(consumerHost.WorkingPlane.IsVisible);
		}

		[TestMethod]
		public void Snapping_CameraIsBehindWorkingPlanePlanarGeometryLiesBehindExistingWorkingPlane_WorkingPlaneWillBeGenerated()
		{
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost consumerHost, out RenderWindow<Vector3> renderWindow);
			sceneManager.Scene = new SceneNode<Vector3>();
			// This mirrors the first test, with the camera at y = -10 looking toward positive y
			// and the rectangle at y = 1. The rectangle is again past the origin from the camera,
			// but here the expected outcome flips.
			renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0.0, -10.0, 0.0), Vector3.E2, Vector3.E3Negated, 10.0, 0.125, 1000.0);
			renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10.0);

			Snapper snapper = new Snapper(new SnapperSettings());
			snapper.SnapParameters.HitTestTolerance = 1e-3;
			snapper.Subscribe(consumerHost);
			snapper.IsEnabled = true;
			snapper.HitTestOnlyIncomingNormal = false;

			Modelling.Scene.Nodes.D3.GeometryNode<Rectangle> node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(new Size2(1.0), OriginLocation.Center, GeometryWithBorderModes.All));
			node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated, Vector3.Zero));
			node.Transform(MatrixD3.Translation(0.0, 1.0, 0.0));

			sceneManager.Scene.Children.Add(node);

			int numberOfChildrenBefore = consumerHost.SceneManager.Root.Children.Count;

			Helper.MoveCursor<Vector3>(consumerHost, node.GlobalBoundingBox.Position);

			Assert.AreEqual(1, consumerHost.SceneManager.HighlightedNodes.Count);
			// The one extra root child is the generated working plane, and while it exists the
			// host's own working plane is hidden.
			Assert.AreEqual(numberOfChildrenBefore + 1, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsFalse(consumerHost.WorkingPlane.IsVisible);
		}

		[TestMethod]
		public void Snapping_EnabledSnapTypesChange_GeneratedWorkingPlanesWillBeRemoved()
		{
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost consumerHost, out RenderWindow<Vector3> renderWindow);
			sceneManager.Scene = new SceneNode<Vector3>();
			renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0.0, 10.0, 0.0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
			renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10.0);

			Snapper snapper = new Snapper(new SnapperSettings());
			snapper.SnapParameters.HitTestTolerance = 1e-3;
			snapper.Subscribe(consumerHost);
			snapper.IsEnabled = true;
			snapper.HitTestOnlyIncomingNormal = false;

			Modelling.Scene.Nodes.D3.GeometryNode<Rectangle> node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(new Size2(1.0), OriginLocation.Center, GeometryWithBorderModes.All));
			node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated, Vector3.Zero));
			// The rectangle is placed at (1, 2, 3), between the camera at y = 10 and the origin,
			// so hovering over it generates a plane, as the first asserts check.
			node.Transform(MatrixD3.Translation(1.0, 2.0, 3.0));

			sceneManager.Scene.Children.Add(node);

			int numberOfChildrenBefore = consumerHost.SceneManager.Root.Children.Count;

			Helper.MoveCursor<Vector3>(consumerHost, node.GlobalBoundingBox.Position);

			Assert.AreEqual(1, consumerHost.SceneManager.HighlightedNodes.Count);
			Assert.AreEqual(numberOfChildrenBefore + 1, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsFalse(consumerHost.WorkingPlane.IsVisible);

			// Changing the enabled snap types while the cursor still hovers must remove the
			// generated plane and restore the working plane without another cursor move.
			snapper.EnabledSnapTypes = SnapPointType.Destination;
			Assert.AreEqual(numberOfChildrenBefore, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsTrue(consumerHost.WorkingPlane.IsVisible);
		}

		[TestMethod]
		public void Snapping_Disabled_GeneratedWorkingPlanesWillBeRemoved()
		{
			Helper.InitSceneViewer3D(out SceneManager sceneManager, out SceneViewerHost consumerHost, out RenderWindow<Vector3> renderWindow);
			sceneManager.Scene = new SceneNode<Vector3>();
			renderWindow.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0.0, 10.0, 0.0), Vector3.E2Negated, Vector3.E3Negated, 10.0, 0.125, 1000.0);
			renderWindow.SceneViewer2D.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(10.0);

			Snapper snapper = new Snapper(new SnapperSettings());
			snapper.SnapParameters.HitTestTolerance = 1e-3;
			snapper.Subscribe(consumerHost);
			snapper.IsEnabled = true;
			snapper.HitTestOnlyIncomingNormal = false;

			Modelling.Scene.Nodes.D3.GeometryNode<Rectangle> node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(new Size2(1.0), OriginLocation.Center, GeometryWithBorderModes.All));
			node.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2Negated, Vector3.Zero));
			// This is the same placement as the snap-type test, so both removal paths start from
			// the same generated plane.
			node.Transform(MatrixD3.Translation(1.0, 2.0, 3.0));

			sceneManager.Scene.Children.Add(node);

			int numberOfChildrenBefore = consumerHost.SceneManager.Root.Children.Count;

			Helper.MoveCursor<Vector3>(consumerHost, node.GlobalBoundingBox.Position);

			Assert.AreEqual(1, consumerHost.SceneManager.HighlightedNodes.Count);
			Assert.AreEqual(numberOfChildrenBefore + 1, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsFalse(consumerHost.WorkingPlane.IsVisible);

			snapper.IsEnabled = false; // disabled while the cursor hovers over the geometry
			// Disabling alone, with no further cursor move, brings the root back to its baseline
			// count and shows the working plane again.
			Assert.AreEqual(numberOfChildrenBefore, consumerHost.SceneManager.Root.Children.Count);
			Assert.IsTrue(consumerHost.WorkingPlane.IsVisible);
		}
		#endregion
	}
}
