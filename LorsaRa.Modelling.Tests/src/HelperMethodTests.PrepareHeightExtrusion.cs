/*
 * Tests a scene helper that, given a cuboid factory subscribed to a 3D scene editor host, a start
 * point and an extrusion vector, replaces the host's working plane with a line through that point.
 * Each test builds an editor, sets a perspective camera, translates the scene by (1,1,1),
 * subscribes a CuboidNodeFactory and only then calls the helper. It then reads the host's working
 * plane geometry as a line and checks its start, direction and global transformation. The last
 * test also checks that settings are cached under factory-prefixed keys and that the removal call
 * restores the earlier working plane object.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    public partial class HelperMethodTests
    {
        /// <summary>
        /// Runs five camera setups against one host and one factory, each with its view axis along
        /// the extrusion axis, so every later call replaces the plane left by the one before it
        /// without a removal in between.
        /// </summary>
        [TestMethod]
        public void PrepareHeightExtrusionWorkingPlaneWithCameraViewSameAsExtrusionVector()
        {
            // The three out values share one editor, so the camera set on this render window is
            // the one the helper's result is checked against.
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // set camera view: view direction same as extrusion vector
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(0.0, -1.0, 0.0),
                                                upDirection: new Vector3(0.0, 0.0, -1.0),
                                                45.0,
                                                0.125, 1000.0);

            // transform scene
            sceneManager.Scene.Transform(MatrixD3.Translation(1.0, 1.0, 1.0));

            // create the cuboid node factory and subscribe
            var cuboidNodeFactory = new CuboidNodeFactory();
            // The helper receives only the factory, so this subscription is the shown link through
            // which the host's working plane gets changed; it must come before any prepare call.
            Assert.IsTrue(cuboidNodeFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(cuboidNodeFactory.Observable);

            // prepare the height extrusion working plane
            var extrusionVector = Vector3.E2;
            // Start point (1,2,3) is the camera position and is expected back unchanged as the
            // line start.
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            var extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            // The as-cast yields a line only if the helper set a line geometry; the asserts below
            // read its members directly.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // With look (0,-1,0) and up (0,0,-1), the cross product look × up is (1,0,0), so the
            // expected direction is perpendicular to both the view axis and the extrusion vector
            // E2.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), extrusionWorkingPlaneLine.Direction);
            // The expected transform is the identity even though the scene was translated by
            // (1,1,1) above, so the line's start and direction are checked without that offset.
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());

            // set camera view: camera view vertical to extrusion vector (camera looking to down)
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(0.0, -1.0, 0.0),
                                                upDirection: new Vector3(0.0, 0.0, 1.0),
                                                45.0,
                                                0.125, 1000.0);

            // prepare the height extrusion working plane
            extrusionVector = Vector3.E2;
            // Only the up vector changed, from (0,0,-1) to (0,0,1); the expected direction flips
            // sign accordingly.
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // Look × up is (0,-1,0) × (0,0,1) = (-1,0,0), matching this expectation.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), extrusionWorkingPlaneLine.Direction);
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());

            // set camera view: camera view looking 45 degree angle down (camera looking to down)
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(0.0, -1.0, 0.0),
                                                upDirection: new Vector3(-1.0, 0.0, 1.0).Normalized,
                                                45.0,
                                                0.125, 1000.0);

            // prepare the height extrusion working plane
            extrusionVector = Vector3.E2;
            // The up vector is tilted half toward -x, so look × up is (-1/√2, 0, -1/√2), not an
            // axis vector.
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // The expected direction is still (-1,0,0), not the tilted cross product above; it
            // keeps only the x part, staying perpendicular to both the view axis and E2.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-1.0, 0.0, 0.0), extrusionWorkingPlaneLine.Direction);
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());

            // set camera view: extrusion vector equal to view vector, and left view vector rotate extrusion vector
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(-1.0, 0.0, 0.0),
                                                upDirection: new Vector3(0.0, 1.0, 0.0),
                                                45.0,
                                                0.125, 1000.0);

            // prepare the height extrusion working plane
            extrusionVector = Vector3.E1;
            // The extrusion axis is now E1 and the camera looks along -x with +y up.
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // Look × up is (-1,0,0) × (0,1,0) = (0,0,-1), perpendicular to both the view axis and
            // E1.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.0, 0.0, -1.0), extrusionWorkingPlaneLine.Direction);
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());

            // set camera view: extrusion vector equal to view vector, and left view vector rotate extrusion vector
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(0.0, 0.0, -1.0),
                                                upDirection: new Vector3(0.0, 1.0, 0.0),
                                                45.0,
                                                0.125, 1000.0);

            // prepare the height extrusion working plane
            extrusionVector = Vector3.E3;
            // The extrusion axis is E3 with the camera looking along -z and +y up.
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // Look × up is (0,0,-1) × (0,1,0) = (1,0,0), as expected here.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), extrusionWorkingPlaneLine.Direction);
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());
        }

        /// <summary>
        /// Covers an oblique view along (-1,-1,-1), which lies along none of the axes, with E2 as
        /// the extrusion vector.
        /// </summary>
        [TestMethod]
        public void PrepareHeightExtrusionWorkingPlaneWithCameraViewDifferentToExtrusionVector()
        {
            // A fresh editor is built, so nothing from the previous test's working plane carries
            // over.
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // set camera view: view direction different to extrusion vector
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(-1.0, -1.0, -1.0),
                                                upDirection: new Vector3(0.0, 0.0, -1.0),
                                                45.0,
                                                0.125, 1000.0);

            // transform scene
            sceneManager.Scene.Transform(MatrixD3.Translation(1.0, 1.0, 1.0));

            // create the cuboid node factory and subscribe
            var cuboidNodeFactory = new CuboidNodeFactory();
            Assert.IsTrue(cuboidNodeFactory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(cuboidNodeFactory.Observable);

            // prepare the height extrusion working plane
            var extrusionVector = Vector3.E2;
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // check the result
            var extrusionWorkingPlaneLine = sceneEditorHost.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.0, 2.0, 3.0), extrusionWorkingPlaneLine.Start);
            // Unlike the parallel-view cases, the expected direction here equals the extrusion
            // vector itself, so the line runs along the extrusion axis.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), extrusionWorkingPlaneLine.Direction);
            // The identity transform is expected here too, despite the (1,1,1) scene translation.
            Math.LinearAlgebra.Helper.AssertAreEqual(MatrixD3.Translation(0.0, 0.0, 0.0), sceneEditorHost.WorkingPlane.GlobalTransformation.ToMatrixD3());
        }

        /// <summary>
        /// Checks the prepare/remove pairing: prepare swaps in a new working plane and caches
        /// settings, and remove puts the earlier plane back.
        /// </summary>
        [TestMethod]
        public void PrepareHeightExtrusionWorkingPlaneWillCacheSnapperSettings()
        {
            Helper.InitSceneEditor3D(out SceneManager sceneManager, out SceneEditorHost sceneEditorHost, out Modelling.Scene.RenderWindow<Vector3> renderWindow);

            // set camera view: view direction same as extrusion vector
            renderWindow.SceneViewer.Camera = new PerspectiveCameraNode(
                                                position: new Vector3(1.0, 2.0, 3.0),
                                                lookDirection: new Vector3(0.0, -1.0, 0.0),
                                                upDirection: new Vector3(0.0, 0.0, -1.0),
                                                45.0,
                                                0.125, 1000.0);

            // transform scene
            sceneManager.Scene.Transform(MatrixD3.Translation(1.0, 1.0, 1.0));

            // A snapper is subscribed to the same host as the factory; without it the cached
            // snapping setting this test checks may have no source.
            var snapper = new Snapper();

            // create the cuboid node factory and subscribe
            var cuboidNodeFactory = new CuboidNodeFactory();
            Assert.IsTrue(cuboidNodeFactory.Subscribe(sceneEditorHost));
            // Both subscriptions happen before the plane is captured and before the prepare call.
            Assert.IsTrue(snapper.Subscribe(sceneEditorHost));
            Assert.IsNotNull(cuboidNodeFactory.Observable);

            // The plane is captured by reference, so the later assertions compare object identity
            // rather than geometry.
            var currentWorkingPlane = sceneEditorHost.WorkingPlane;

            // prepare the height extrusion working plane
            var extrusionVector = Vector3.E2;
            Modelling.Scene.Helper.PrepareHeightExtrusionWorkingPlane(cuboidNodeFactory, new Vector3(1.0, 2.0, 3.0), extrusionVector);

            // Prepare must install a different working plane object, not modify the captured one
            // in place.
            Assert.AreNotEqual(currentWorkingPlane, sceneEditorHost.WorkingPlane);

            // check if settings are cached
            Assert.IsTrue(sceneEditorHost.ModellingHelper.ContainsValue("CuboidNodeFactory.HitTestSceneNodes"));
            Assert.IsTrue(sceneEditorHost.ModellingHelper.ContainsValue("CuboidNodeFactory.SnapToWorkingPlane"));

            // restore working plane
            Modelling.Scene.Helper.RemoveHeightExtrusionWorkingPlane(cuboidNodeFactory);

            // Remove takes only the factory, so it relies on the state cached by prepare to
            // restore exactly the captured plane object.
            Assert.AreEqual(currentWorkingPlane, sceneEditorHost.WorkingPlane);
        }
    }
}
