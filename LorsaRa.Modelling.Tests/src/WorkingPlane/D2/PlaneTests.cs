/*
 * Checks the 2D working plane's defaults and how it snaps a viewport cursor position to grid
 * points or to the plane's axes. GetSnapPoint builds a world-to-viewport chain from a camera view,
 * its projection and a homogeneous-to-viewport mapping. It also builds the inverse chain, which
 * turns a cursor pixel into the world point passed as RayStart. Each case moves the cursor around
 * the viewport centre, recomputes RayStart and reuses one SnapPoint through ref, then checks the
 * world position, its pixel position and the snap type.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using Plane = LorsaRa.Modelling.WorkingPlane.D2.Plane;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests.WorkingPlane.D2
{
    [TestClass]
    public class PlaneTests
    {
        [TestMethod]
        public void Initialization()
        {
            var plane = new Plane();
            Assert.AreEqual(0.1, plane.SnapPointsStep, 0.000001);
            Assert.AreEqual(System.Math.PI / 4, plane.AngleSnappingStep, 0.000001);
            Assert.IsFalse(plane.UsePolarSnapPoints);
        }

        [TestMethod]
        public void GetSnapPoint()
        {
            SnapParameters<Vector2> snapParameters = new SnapParameters<Vector2>();
            Size2 viewportSize = new Size2(1000, 1000);

            CameraNode camera = new CameraNode(10);
            // The aspect ratio is 1000/1000 = 1, and the same view and projection are built again
            // below without the final viewport step so that their inverse can be composed
            // separately.
            var vpTransform = camera.View.Append(camera.Projection(viewportSize.Width / viewportSize.Height))
                                    .Append(MatrixD2.HomogenousToViewport(viewportSize));

            var worldToViewport = camera.View.Append(camera.Projection(viewportSize.Width / viewportSize.Height));

            // The inverse runs in reverse order: pixels are first mapped back to homogeneous
            // coordinates, then through the inverse projection and view.
            var viewportToWorld = MatrixD2.HomogenousToViewport(viewportSize).Inverse.Append(worldToViewport.Inverse);

            Vector2 rayStart = new Vector2(500, 500);
            Vector2 rayDirection = viewportToWorld.TransformPoint(new Vector2(500, 500));

            Plane plane = new Plane() {  SnapPointsStep = 500};
            snapParameters.WorldToViewport = vpTransform;
            snapParameters.HitTestTolerance = 0.000001;
            snapParameters.Tolerance = 20;
            snapParameters.RayStart = rayDirection;

            // From the asserts, 1000 world units span about 26.458 pixels, and viewport y grows as
            // world y falls. Cursor (540,510) maps to about (1512,-378), which rounds to the 500
            // step as (1500,-500) and is drawn at about (539.7,513.2).
            snapParameters.CursorPosition = rayStart + new Vector2(40,10);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);
            SnapPoint<Vector2> snapPoint = new SnapPoint<Vector2>();

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(1500, -500), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(540, 513), snapPoint.OnViewportPosition, 0.5);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

            // This mirrors the first case across the vertical centre line, so only the sign of the
            // x result changes.
            snapParameters.CursorPosition = rayStart + new Vector2(-40, 10);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(-1500, -500), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(460, 513), snapPoint.OnViewportPosition, 0.5);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

            // With a 2 pixel tolerance, the nearest grid point (1000,0) at about x 526.5 is too
            // far away, but the x axis is 2 pixels away. The cursor is therefore projected onto
            // the axis: 20 px / 0.026458 ≈ 755.905, with type EndPoint.
            snapParameters.CursorPosition = rayStart + new Vector2(20, 2);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);
            snapParameters.Tolerance = 2;
            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(755.905, 0), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(520, 500), snapPoint.OnViewportPosition, 0.5);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);

            // This is the same case on the y axis: 20 pixels down gives a world y of about
            // -755.905.
            snapParameters.CursorPosition = rayStart + new Vector2(-2, 20);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(0, -755.905), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(500, 520), snapPoint.OnViewportPosition, 0.5);
            Assert.AreEqual(SnapPointType.EndPoint, snapPoint.Type);

            // Nothing lies within 2 pixels here: grid point (1000,-1000) is about 9 pixels away
            // and both axes are 20 pixels away. The call fails until AlwaysSnapToGrid is set,
            // after which that grid point is returned.
            snapParameters.CursorPosition = rayStart + new Vector2(20, 20);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);

            Assert.IsFalse(plane.GetSnapPoint(snapParameters, ref snapPoint));
            plane.AlwaysSnapToGrid = true;
            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(1000, -1000), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(526.458, 526.458), snapPoint.OnViewportPosition, 0.001);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);


            // AlwaysSnapToGrid stays set: 51 px is about 1927.6 world units, which rounds to 2000.
            // The grid point is returned even though the cursor sits on the x axis.
            snapParameters.CursorPosition = rayStart + new Vector2(51, 0);
            snapParameters.RayStart = viewportToWorld.TransformPoint(snapParameters.CursorPosition);

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Helper.AssertAreEqual(new Vector2(2000, 0), snapPoint.WorldPosition, 0.001);
            Helper.AssertAreEqual(new Vector2(552.917, 500), snapPoint.OnViewportPosition, 0.001);
            Assert.AreEqual(SnapPointType.WorkingPlanePoint, snapPoint.Type);

        }
    }
}
