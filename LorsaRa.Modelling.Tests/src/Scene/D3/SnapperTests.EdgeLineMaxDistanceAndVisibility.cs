#define SkipAppVeyror
using LorsaRa.Modelling.Scene;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Properties;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.WorkingPlane;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    public partial class SnapperTests : TestBase
    {
#if SkipAppVeyror

        [TestMethod]
        public void SnappingToEdgeLine()
        {
            SceneManager manager;
            SceneViewerHost host;
            RenderWindow<Vector3> window;
            Helper.InitSceneViewer3D(out manager, out host, out window);

            manager.Scene = new SceneNode<Vector3>();
            window.SceneViewer.Camera = new PerspectiveCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated);
            window.SceneViewer2D.Camera = new CameraNode();

            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Settings.SnapToWorkingPlane = false;
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            host.WorkingPlane.Geometry.SnapPointsStep = 0.05;

            var rect = Helper.Node3D(new Rectangle(new Size2(6, 6)), null);
            rect.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2, Vector3.Zero));
            manager.Scene.Children.Add(rect);

            manager.GenerateSnapLines(window.SceneViewer.SceneViewMode.DefaultCurveMaterial(), null, Vector3.E2, 0);

            // act
            var windowPos = host.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(rect.GlobalBoundingBox.MaxCorner);

            // hit edge line
            host.CursorPositionOnViewportWithoutSnap = new Vector2(windowPos[0] + snapper.SnapParameters.Tolerance * 2.2, windowPos[1] + snapper.SnapParameters.Tolerance * 0.5);

            Assert.AreEqual(1, host.SceneManager.HighlightedNodes.Count);
            Assert.AreEqual(snapper.LineSnapNode, host.SceneManager.HighlightedNodes[0]);
            Assert.IsNotNull(snapper.SnapNode);
            Assert.IsNotNull(snapper.LineSnapNode);
            Helper.AssertAreEqual(new Vector3(3.15, 0, 3), host.CursorPositionInWorld, 0.0001);

            // miss edge line
            host.CursorPositionOnViewportWithoutSnap = new Vector2(windowPos[0] + snapper.SnapParameters.Tolerance * 2.2, windowPos[1] + snapper.SnapParameters.Tolerance * 1.1);

            Assert.AreEqual(0, host.SceneManager.HighlightedNodes.Count);
            Assert.IsNull(snapper.SnapNode);
            Assert.IsNull(snapper.LineSnapNode);
            Helper.AssertAreEqual(new Vector3(3.1518, 0, 3.0759), host.CursorPositionInWorld, 0.0001);
        }

        [TestMethod]
        public void SnappingToCornerOfPlanarGeometryWithMaxDistanceFromWorkingPlaneSet()
        {
            SceneManager manager;
            SceneViewerHost host;
            RenderWindow<Vector3> window;
            Helper.InitSceneViewer3D(out manager, out host, out window);

            manager.Scene = new SceneNode<Vector3>();
            window.SceneViewer.Camera = new PerspectiveCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated);
            window.SceneViewer2D.Camera = new CameraNode();

            var snapper = new Snapper(new SnapperSettings());
            snapper.SnapParameters.HitTestTolerance = 0.001;
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            host.WorkingPlane.Geometry.SnapPointsStep = 0.05;

            var rect = Helper.Node3D(new Rectangle(new Size2(6, 6)), null);
            rect.Transform(MatrixD3.Rotation(Vector3.E3, Vector3.E2, Vector3.Zero));
            rect.Transform(MatrixD3.Translation(0, 0.1, 0));
            manager.Scene.Children.Add(rect);

            // act
            var windowPos = host.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(rect.GlobalBoundingBox.MaxCorner);

            
            host.CursorPositionOnViewportWithoutSnap = new Vector2(windowPos[0] + snapper.SnapParameters.Tolerance * 1.1, windowPos[1]);            
            Assert.AreEqual(0, host.SceneManager.HighlightedNodes.Count); // plane is not hit
            Helper.AssertAreEqual(new Vector3(3.1, 0, 3.05), host.CursorPositionInWorld, 0.0001); // snap point also unabvailable

            
            host.CursorPositionOnViewportWithoutSnap = new Vector2(windowPos[0] + snapper.SnapParameters.Tolerance * 0.9, windowPos[1]);
            Assert.AreEqual(1, host.SceneManager.HighlightedNodes.Count); 
            Assert.AreEqual(rect, manager.HighlightedNodes[0]);
            Helper.AssertAreEqual(new Vector3(3, 0.1, 3), host.CursorPositionInWorld, 0.0001);


            snapper.MaxDistanceFromWorkingPlane = 0.09;
            host.CursorPositionOnViewportWithoutSnap = new Vector2(windowPos[0] + snapper.SnapParameters.Tolerance * 0.9000001, windowPos[1]);

            Assert.AreEqual(0, host.SceneManager.HighlightedNodes.Count); // plane is not hit
            Helper.AssertAreEqual(new Vector3(3.1, 0, 3.05), host.CursorPositionInWorld, 0.0001);
        }
#endif

        [TestMethod]
        public void TestSnapPointVisibility()
        {
            // prepare manager
            SceneManager manager;
            SceneViewerHost host;
            RenderWindow<Vector3> window;
            Helper.InitSceneViewer3D(out manager, out host, out window);

            manager.Scene = new SceneNode<Vector3>();
            window.SceneViewer.Camera = new OrthographicCameraNode(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated);
            window.SceneViewer2D.Camera = new CameraNode();

            var snapper = new Snapper(new SnapperSettings());
            snapper.Subscribe(host);
            snapper.IsEnabled = true;

            // add origin
            GeometryNode<Cuboid, Vector3> origin = Helper.Node3D(new Cuboid(0.25, 0.25, 0.25), null);
            GeometryNode<Cuboid, Vector3> box1 = Helper.Node3D(new Cuboid(0.5, 0.5, 0.5), null);
            
            box1.Transform(MatrixD3.Translation(0, 1, 0));


            manager.Scene.Children.Add(origin);
            manager.Scene.Children.Add(box1);

            window.SceneViewer.Camera.Zoom(manager.Scene.BoundingBox, new Vector3(1), SizeModes3D.Height, window.Host.AspectRatio);


            // snapping
            snapper.TestSnapPointVisibility = false;
            Helper.MoveCursor(host, origin.Geometry.BoundingBox.MaxCorner);
            Assert.AreEqual(snapper.CornerSnapNode, snapper.SnapNode);

            Helper.MoveCursor(host, origin.Geometry.BoundingBox.MinCorner);
            Assert.AreEqual(snapper.CornerSnapNode, snapper.SnapNode);


            snapper.TestSnapPointVisibility = true;
            Helper.MoveCursor(host, origin.Geometry.BoundingBox.MaxCorner);
            Assert.IsNull(snapper.SnapNode);


            Helper.MoveCursor(host, origin.Geometry.BoundingBox.MinCorner);
            Assert.IsNull(snapper.SnapNode);
        }

        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Resources.ResourceManager);
        }
    }
}
