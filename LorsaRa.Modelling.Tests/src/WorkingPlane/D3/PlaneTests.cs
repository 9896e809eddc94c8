/*
 * Checks the 3D working plane's defaults and how it snaps a cursor ray to grid points or to axis
 * lines on the plane. GetSnapPoint sets up an orthographic camera placed on the y axis above the
 * plane through the origin with normal E2. It composes the world-to-viewport chain and its
 * inverse, then rebuilds the world ray with SceneHelper.RayFromViewportToWorld for each cursor
 * position. One SnapPoint is reused by ref across the calls, and each case asserts the snapped
 * world point, where it lands on the viewport, and whether it came from the grid or from an axis.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using Plane = LorsaRa.Modelling.WorkingPlane.D3.Plane;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.WorkingPlane.D3
{
    [TestClass]
    public class PlaneTests
    {
        [TestMethod]
        public void Initialization()
        {
            var plane = new Plane();
            Helper.AssertAreEqual(Vector3.E2, plane.Normal);
            Assert.AreEqual(0, plane.D, 0.000001);
            Assert.AreEqual(System.Math.PI / 4, plane.AngleSnappingStep, 0.000001);
            Assert.AreEqual(0.1, plane.SnapPointsStep, 0.000001);
            Assert.IsFalse(plane.UsePolarSnapPoints);
        }

        [TestMethod]
        public void GetSnapPoint()
        {
            SnapParameters<Vector3> snapParameters = new SnapParameters<Vector3>();
            // The viewport is 800 by 400, so the projection gets an aspect ratio of 2, and in the
            // asserts the world origin lands on the viewport centre (400,200).
            Size2 viewportSize = new Size2(800, 400);

            OrthographicCameraNode camera = new OrthographicCameraNode(position: new Vector3(0, 10, 0),
                                                                       target: new Vector3(0, -1, 0),
                                                                       up: new Vector3(0, 0, -1),
                                                                       nearClip: 0.0005, farClip: 0.001,
                                                                       viewHeight: 100);
            
            // The composition order matches the 2D test: view, then projection for that aspect,
            // then homogeneous-to-viewport. worldToViewport leaves out the last step so that
            // viewportToWorld can undo the pixel mapping first and the camera second.
            var vpTransform = camera.View
                                    .Append(camera.Projection(viewportSize.Width / viewportSize.Height))
                                    .Append(MatrixD3.HomogenousToViewport(viewportSize));

            var worldToViewport = camera.View
                                        .Append(camera.Projection(viewportSize.Width / viewportSize.Height));
            ITransformation<Vector3, double> viewportToWorld = MatrixD3.HomogenousToViewport(viewportSize).Inverse
                                                                       .Append(worldToViewport.Inverse);

            Vector3 rayStart;
            Vector3 rayDirection;
            // This centre ray is replaced before the first snap, because each case recomputes both
            // RayStart and RayDirection from its own cursor position.
            SceneHelper.RayFromViewportToWorld(viewportToWorld, new Vector2(400, 200), out rayStart, out rayDirection);
            Plane plane = new Plane(Vector3.E2, 0);
            plane.SnapPointsStep = 1;
            // The grid step in effect is 0.1 world units, and together with the 10 pixel Tolerance
            // it decides between grid and axis in the cases below.
            plane.SnapPointsStep = 0.1;
            snapParameters.WorldToViewport = vpTransform;
            snapParameters.HitTestTolerance = 0.000001;
            snapParameters.Tolerance = 10;
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;



            // From the asserts, one world unit spans about 423 pixels, so a grid step is about 42
            // pixels, with +x to the right and +z down the viewport. Cursor (404,196) is about 5.7
            // pixels from the origin, inside the tolerance, so it snaps there.
            snapParameters.CursorPosition = new Vector2(404, 196);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            SnapPoint<Vector3> snapPoint = new SnapPoint<Vector3>();

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.AreEqual(new Vector3(0, 0, 0), snapPoint.WorldPosition);
            Assert.AreEqual(new Vector2(400, 200), snapPoint.OnViewportPosition);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);



            // This case and the next two put the cursor 4 pixels off the centre along the other
            // diagonals, and each one also snaps to the origin.
            snapParameters.CursorPosition = new Vector2(404, 204);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.AreEqual(new Vector3(0, 0, 0), snapPoint.WorldPosition);
            Assert.AreEqual(new Vector2(400, 200), snapPoint.OnViewportPosition);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

            snapParameters.CursorPosition = new Vector2(396, 204);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.AreEqual(new Vector3(0, 0, 0), snapPoint.WorldPosition);
            Assert.AreEqual(new Vector2(400, 200), snapPoint.OnViewportPosition);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

            snapParameters.CursorPosition = new Vector2(396, 196);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.AreEqual(new Vector3(0, 0, 0), snapPoint.WorldPosition);
            Assert.AreEqual(new Vector2(400, 200), snapPoint.OnViewportPosition);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

            // Grid point (0.1,0,0), near x 442, is about 15 pixels away and outside the tolerance,
            // but the x axis is 8 pixels away. The cursor is projected onto the axis: 55 px ≈
            // 0.1299 world units, shown at (455,200) with type EndPoint.
            snapParameters.CursorPosition = new Vector2(455, 208);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector3(0.1299, 0, 0), snapPoint.WorldPosition, 0.0001);
            Helper.AssertAreEqual(new Vector2(455, 200), snapPoint.OnViewportPosition, 0.0001);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);

            // The cursor is about 22 pixels or more from the nearest grid points but 9 pixels from
            // the x axis, so it projects to 22 px ≈ 0.0519.
            snapParameters.CursorPosition = new Vector2(422, 191);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector3(0.0519, 0, 0), snapPoint.WorldPosition, 0.0001);
            Helper.AssertAreEqual(new Vector2(422, 200), snapPoint.OnViewportPosition, 0.0001);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);

            // The z axis, drawn as the vertical line at x 400, is 6 pixels away, while grid point
            // (0,0,0.1) near y 242 is about 11 pixels away. The result is therefore 33 px ≈ 0.0779
            // along z.
            snapParameters.CursorPosition = new Vector2(406, 233);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector3(0, 0, 0.0779), snapPoint.WorldPosition, 0.0001);
            Helper.AssertAreEqual(new Vector2(400, 233), snapPoint.OnViewportPosition, 0.0001);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);

            // The cursor is 5 pixels from the z axis, giving 22 px ≈ 0.0519 along z, which matches
            // the x-axis case at the same offset.
            snapParameters.CursorPosition = new Vector2(395, 222);
            SceneHelper.RayFromViewportToWorld(viewportToWorld, snapParameters.CursorPosition, out rayStart, out rayDirection);
            snapParameters.RayStart = rayStart;
            snapParameters.RayDirection = rayDirection;

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector3(0, 0, 0.0519), snapPoint.WorldPosition, 0.0001);
            Helper.AssertAreEqual(new Vector2(400, 222), snapPoint.OnViewportPosition, 0.0001);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);
        }
    }
}
