/*
 * Unit tests for the DWG import: they build entities from the WW.Cad model in memory, pass them to
 * the static converters on `Dwg`, and check the scene nodes appended to the caller's list. The 3D
 * polyline test checks several closed polylines merged into one `PolylineMesh` node, with points
 * stored relative to the node's translation. The hatch tests check that hatches lacking a model or
 * boundary data add no node, while a full hatch adds one flat polyline node.
 */
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {

        [TestMethod]
        public void ConvertMultiple3DPolylines()
        {
            {
                // Two closed triangles, the second shifted 10 units along x and twice as wide, so
                // their points and index lists can be told apart in the merged mesh.
                var polyline1 = new DxfPolyline3D(new WW.Math.Point3D(0, 0, 0), new WW.Math.Point3D(1, 0, 0), new WW.Math.Point3D(1, 1, 0));
                polyline1.Closed = true;
                var polyline2 = new DxfPolyline3D(new WW.Math.Point3D(10, 0, 0), new WW.Math.Point3D(20, 0, 0), new WW.Math.Point3D(20, 1, 0));
                polyline2.Closed = true;

                var sceneNodeLayerByLayer = new Dictionary<DxfLayer, SceneNodeLayer>();
                var inputData = CreateInputData();

                // One material key is built from the first polyline and shared by both polylines
                // in the call below.
                var materialKey = inputData.CreateMaterialKey(polyline1, null, null);
                var scene = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector3>>();

                // The converter appends to `scene` instead of returning a node, so the result is
                // read back from the list.
                Dwg.Convert3DPolylines(new[] { polyline1, polyline2 }, materialKey, sceneNodeLayerByLayer, inputData, 1, new List<DxfInsert>(), scene);
                // `as` yields null for any other node type, so the `IsNotNull` check below also
                // checks the node's type.
                var exportNode = scene[0] as GeometryNode<PolylineMesh>;
                // Expected offset is the centre of the combined extent: x from 0 to 20 gives 10, y
                // from 0 to 1 gives 0.5, z stays 0.
                var offset = new LorsaRa.Math.LinearAlgebra.Vector3(10, 0.5, 0);
                Assert.IsNotNull(exportNode);
                // Three points per triangle give 6 points in one shared list; closing a polyline
                // adds no extra point.
                Assert.AreEqual(6, exportNode.Geometry.Points.Count);
                Assert.AreEqual(2, exportNode.Geometry.ChildrenIndexes.Count);
                // A closed triangle gives 4 indices because its first index is repeated at the
                // end, e.g. 0,1,2,0.
                Assert.AreEqual(4, exportNode.Geometry.ChildrenIndexes[0].Count);
                Assert.AreEqual(4, exportNode.Geometry.ChildrenIndexes[1].Count);
                // The node's global transform must be exactly a translation by the offset, within
                // 1e-12.
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(LorsaRa.Math.LinearAlgebra.MatrixD3.Translation(offset), LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD3(exportNode.GlobalTransformation), 1e-12);
                // Stored points are local to that translation: adding the offset back must restore
                // the source coordinates, e.g. stored (-10,-0.5,0) + (10,0.5,0) = (0,0,0).
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(0, 0, 0), exportNode.Geometry.Points[0] + offset, 1e-12);
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(1, 0, 0), exportNode.Geometry.Points[1] + offset, 1e-12);
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(1, 1, 0), exportNode.Geometry.Points[2] + offset, 1e-12);
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(10, 0, 0), exportNode.Geometry.Points[3] + offset, 1e-12);
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(20, 0, 0), exportNode.Geometry.Points[4] + offset, 1e-12);
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new LorsaRa.Math.LinearAlgebra.Vector3(20, 1, 0), exportNode.Geometry.Points[5] + offset, 1e-12);
                Assert.AreEqual(0, exportNode.Geometry.ChildrenIndexes[0][0]);
                Assert.AreEqual(1, exportNode.Geometry.ChildrenIndexes[0][1]);
                Assert.AreEqual(2, exportNode.Geometry.ChildrenIndexes[0][2]);
                Assert.AreEqual(0, exportNode.Geometry.ChildrenIndexes[0][3]);
                // Indices of the second polyline start at 3, after the first polyline's points, so
                // the two parts share one point list without overlapping.
                Assert.AreEqual(3, exportNode.Geometry.ChildrenIndexes[1][0]);
                Assert.AreEqual(4, exportNode.Geometry.ChildrenIndexes[1][1]);
                Assert.AreEqual(5, exportNode.Geometry.ChildrenIndexes[1][2]);
                Assert.AreEqual(3, exportNode.Geometry.ChildrenIndexes[1][3]);
            }
        }

        [TestMethod]
        public void ConvertHatchWithoutModel()
        {
            var sceneNodeLayerByLayer = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceStrategy = new UniformParametricSurfaceMesher(1, false);
            var surfaceMeshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), surfaceStrategy, 100);

            // The same input settings are repeated in each hatch test, with drawing units set to
            // unitless.
            var inputData = new Dwg.InputData(@"foo.dwg", surfaceMeshParameters, 1, 1, false, true, false, false, false, WW.Cad.Model.DrawingUnits.Unitless);

            var sceneNode = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector3>>();
            // Argument order differs from `Convert3DPolylines`: here the scene list comes before
            // the `DxfInsert` list. The hatch is not added to any `DxfModel` here.
            Dwg.ConvertDxfHatch(new DxfHatch(), sceneNodeLayerByLayer, inputData, 1, sceneNode, new List<DxfInsert>());
            // Nothing may be appended for this hatch.
            Assert.AreEqual(0, sceneNode.Count);
        }

        [TestMethod]
        public void ConvertEmptyHatch()
        {
            var sceneNodeLayerByLayer = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceStrategy = new UniformParametricSurfaceMesher(1, false);
            var surfaceMeshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), surfaceStrategy, 100);

            var inputData = new Dwg.InputData(@"foo.dwg", surfaceMeshParameters, 1, 1, false, true, false, false, false, WW.Cad.Model.DrawingUnits.Unitless);

            var sceneNode = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector3>>();
            var model = new WW.Cad.Model.DxfModel();
            var dxfHatch = new DxfHatch();
            // This hatch belongs to a model but has no boundary paths, and the test still expects
            // no node.
            model.Entities.Add(dxfHatch);
            Dwg.ConvertDxfHatch(dxfHatch, sceneNodeLayerByLayer, inputData, 1, sceneNode, new List<DxfInsert>());
            Assert.AreEqual(0, sceneNode.Count);
        }

        [TestMethod]
        public void ConvertHatchWithoutPattern()
        {
            var sceneNodeLayerByLayer = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceStrategy = new UniformParametricSurfaceMesher(1, false);
            var surfaceMeshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), surfaceStrategy, 100);

            var inputData = new Dwg.InputData(@"foo.dwg", surfaceMeshParameters, 1, 1, false, true, false, false, false, WW.Cad.Model.DrawingUnits.Unitless);

            var sceneNode = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector3>>();
            var model = new WW.Cad.Model.DxfModel();
            var dxfHatch = new DxfHatch();
            {
                // A polyline boundary path over the triangle (0,0), (1,0), (1,1), scoped to this
                // block.
                var boundaryPath = new DxfHatch.BoundaryPath(WW.Cad.Model.Entities.BoundaryPathType.Polyline);
                boundaryPath.PolylineData = new DxfHatch.BoundaryPath.Polyline(new[] { new WW.Math.Point2D(0, 0), new WW.Math.Point2D(1, 0), new WW.Math.Point2D(1, 1) });
            }
            model.Entities.Add(dxfHatch);
            Dwg.ConvertDxfHatch(dxfHatch, sceneNodeLayerByLayer, inputData, 1, sceneNode, new List<DxfInsert>());
            // The test expects no node for this hatch.
            Assert.AreEqual(0, sceneNode.Count);
        }

        [TestMethod]
        public void ConvertHatch()
        {
            var sceneNodeLayerByLayer = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceStrategy = new UniformParametricSurfaceMesher(1, false);
            var surfaceMeshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), surfaceStrategy, 100);

            var inputData = new Dwg.InputData(@"foo.dwg", surfaceMeshParameters, 1, 1, false, true, false, false, false, WW.Cad.Model.DrawingUnits.Unitless);

            var sceneNode = new List<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector3>>();
            var model = new WW.Cad.Model.DxfModel();
            var dxfHatch = CreateDxfHatch();
            model.Entities.Add(dxfHatch);
            Dwg.ConvertDxfHatch(dxfHatch, sceneNodeLayerByLayer, inputData, 1, sceneNode, new List<DxfInsert>());
            // A complete hatch yields exactly one scene node.
            Assert.AreEqual(1, sceneNode.Count);
            var exportNode = sceneNode[0] as GeometryNode<PolylineMesh>;
            Assert.IsNotNull(exportNode);
            // The hatch is turned into 160 points, all used in order by a single index list of the
            // same length.
            Assert.AreEqual(160, exportNode.Geometry.Points.Count);
            Assert.AreEqual(1, exportNode.Geometry.ChildrenIndexes.Count);
            Assert.AreEqual(160, exportNode.Geometry.ChildrenIndexes[0].Count);
            // Both bounding box corners lie at z = 3, so the mesh is flat in that plane and spans
            // 2 units in x and 3 in y, checked within 1e-4.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0.5, 3), exportNode.GlobalBoundingBox.MinCorner, 0.0001);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(2, 3.5, 3), exportNode.GlobalBoundingBox.MaxCorner, 0.0001);
        }
    }
}
