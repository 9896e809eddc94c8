/*
 * Checks how Convert3DPolylines turns DXF 3D polylines into scene nodes across three cases. All
 * three share one InputData, an empty layer map and one output list. A polyline with no vertices
 * yields no node. An open three-vertex polyline yields one PolylineMesh node with a single index
 * chain 0,1,2, and a closed one appends index 0 again. Points are stored relative to the node's
 * global translation, and the entity's Visible flag carries over to the node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using WW.Cad.Model.Entities;
using IODwg=LorsaRa.Modelling.IO.WWCAD.Dwg;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using Assert = Microsoft.VisualStudio.TestTools.UnitTesting.Assert;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        #region Methods

        [TestMethod]
        public void ConvertPolyline3D()
        {
            // Line
            DxfPolyline3D l = new DxfPolyline3D();
            // Starts empty and is passed unchanged to every conversion call below.
            Dictionary<WW.Cad.Model.Tables.DxfLayer, Scene.SceneNodeLayer> layers = new Dictionary<WW.Cad.Model.Tables.DxfLayer, Scene.SceneNodeLayer>();
            SurfaceMeshParameters<Vector3> meshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            IODwg.InputData input = new IODwg.InputData("foo.dwg", meshParameters, 1.0, 1.0, false, true, false, false, false, WW.Cad.Model.DrawingUnits.Unitless);
            IO.WWCAD.MaterialKey materialKey = input.CreateMaterialKey(l, null, null);
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();
            IODwg.Convert3DPolylines(new DxfPolyline3D[] { l }, materialKey, layers, input, 1.0, new List<DxfInsert>(), nodes);
            // A polyline with no vertices adds nothing, so the list is still empty for the next
            // case and needs no clearing there.
            Assert.AreEqual(0, nodes.Count);

            // Polyline
            l = new DxfPolyline3D(
                new DxfVertex3D(0, 0, 0),
                new DxfVertex3D(1, 0, 0),
                new DxfVertex3D(1, 1, 0));
            // Hidden entity; the result is checked at the end of this case through node.IsVisible.
            l.Visible = false;
            materialKey = input.CreateMaterialKey(l, null, null);
            IODwg.Convert3DPolylines(new DxfPolyline3D[] { l }, materialKey, layers, input, 1.0, new List<DxfInsert>(), nodes);
            GeometryNode<PolylineMesh> node = nodes[0] as GeometryNode<PolylineMesh>;
            // The expected offset is the centre of the vertices' bounding box: x and y each span 0
            // to 1 with z at 0, giving (0.5, 0.5, 0), not the vertex mean (2/3, 1/3, 0). For
            // example, the stored point for (1, 0, 0) is (0.5, -0.5, 0).
            Vector3 t = new Vector3(0.5, 0.5, 0);
            Assert.IsNotNull(node);
            Assert.AreEqual(3, node.Geometry.Points.Count);
            Assert.AreEqual(1, node.Geometry.ChildrenIndexes.Count);
            Assert.AreEqual(3, node.Geometry.ChildrenIndexes[0].Count);
            Helper.AssertAreEqual(MatrixD3.Translation(t), node.GlobalTransformation.ToMatrixD3(), 1e-12);
            // Each stored point has t added back before it is compared with its source vertex.
            Helper.AssertAreEqual(new Vector3(0, 0, 0), node.Geometry.Points[0] + t, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), node.Geometry.Points[1] + t, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 1, 0), node.Geometry.Points[2] + t, 1e-12);
            Assert.AreEqual(0, node.Geometry.ChildrenIndexes[0][0]);
            Assert.AreEqual(1, node.Geometry.ChildrenIndexes[0][1]);
            Assert.AreEqual(2, node.Geometry.ChildrenIndexes[0][2]);
            Assert.IsFalse(node.IsVisible);

            // Closed polyline
            l = new DxfPolyline3D(
                new DxfVertex3D(0, 0, 0),
                new DxfVertex3D(1, 0, 0),
                new DxfVertex3D(1, 1, 0));
            l.Closed = true;
            materialKey = input.CreateMaterialKey(l, null, null);
            // The previous case left one node in the list; without clearing, nodes[0] would still
            // be the open polyline's node.
            nodes.Clear();
            IODwg.Convert3DPolylines(new DxfPolyline3D[] { l }, materialKey, layers, input, 1.0, new List<DxfInsert>(), nodes);
            node = nodes[0] as GeometryNode<PolylineMesh>;
            t = new Vector3(0.5, 0.5, 0);
            Assert.IsNotNull(node);
            Assert.AreEqual(3, node.Geometry.Points.Count);
            Assert.AreEqual(1, node.Geometry.ChildrenIndexes.Count);
            // Closing adds a fourth index that repeats the first, so the chain returns to vertex 0
            // while Points keeps three entries.
            Assert.AreEqual(4, node.Geometry.ChildrenIndexes[0].Count);
            Helper.AssertAreEqual(MatrixD3.Translation(t), node.GlobalTransformation.ToMatrixD3(), 1e-12);
            Helper.AssertAreEqual(new Vector3(0, 0, 0), node.Geometry.Points[0] + t, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), node.Geometry.Points[1] + t, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 1, 0), node.Geometry.Points[2] + t, 1e-12);
            Assert.AreEqual(0, node.Geometry.ChildrenIndexes[0][0]);
            Assert.AreEqual(1, node.Geometry.ChildrenIndexes[0][1]);
            Assert.AreEqual(2, node.Geometry.ChildrenIndexes[0][2]);
            Assert.AreEqual(0, node.Geometry.ChildrenIndexes[0][3]);
            // Visible was never set on this polyline, so this confirms that a newly created
            // polyline converts to a visible node.
            Assert.IsTrue(node.IsVisible);
        }

        #endregion
    }
}
