/*
 * Tests that converting two closed lightweight polylines in one call merges them into a single
 * polyline mesh node. The node holds all six vertices and one index loop per polyline. Its
 * vertices are stored relative to a translation carried in the node's global transformation.
 * Adding that translation back to each stored point must reproduce the original drawing
 * coordinates.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra.Intersections;
using LorsaRa.Modelling.IO.WWCAD;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Traverses;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Drawing;
using WW.Math;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        [TestMethod]
        public void ConvertMultipleLwPolylines()
        {
            // Closed triangle; being closed is what later gives its index loop a fourth entry that
            // repeats its first vertex.
            DxfLwPolyline p1 = new DxfLwPolyline(new[]
            {
                new Point2D(0, 0),
                new Point2D(1, 0),
                new Point2D(1, 1)
            })
            {
                Closed = true
            };
            DxfLwPolyline p2 = new DxfLwPolyline(new[]
            {
                new Point2D(10, 0),
                new Point2D(20, 0),
                new Point2D(20, 1)
            })
            {
                Closed = true
            };
            // Starts empty, so the conversion works with no pre-registered layer mappings.
            Dictionary<DxfLayer, SceneNodeLayer> layers = new Dictionary<DxfLayer, SceneNodeLayer>();
            Dwg.InputData inputData = CreateInputData();
            // The key comes from p1 alone but is passed for both polylines, matching the
            // expectation of one shared node.
            MaterialKey materialKey = inputData.CreateMaterialKey(p1);
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();

            // ACT
            Dwg.ConvertLwPolylines(new[] { p1, p2 }, materialKey, layers, inputData, 1.0,
                new List<DxfInsert>(), nodes);

            // ASSERT
            Assert.AreEqual(1, nodes.Count);
            // The as-cast yields null for any other node type, which the IsNotNull check then
            // reports.
            GeometryNode<PolylineMesh> node = nodes[0] as GeometryNode<PolylineMesh>;

            // Equals the midpoint of both polylines' combined extents: x spans 0 to 20 and y spans
            // 0 to 1, giving (10, 0.5, 0).
            Vector3 offset = new Vector3(10, 0.5, 0);
            Assert.IsNotNull(node);
            Assert.AreEqual(6, node.Geometry.Points.Count);
            Assert.AreEqual(2, node.Geometry.ChildrenIndexes.Count);
            Assert.AreEqual(4, node.Geometry.ChildrenIndexes[0].Count);
            Assert.AreEqual(4, node.Geometry.ChildrenIndexes[1].Count);
            Helper.AssertAreEqual(MatrixD3.Translation(offset), node.GlobalTransformation.ToMatrixD3(), 1e-12);
            // Points follow input order: p1's three vertices, then p2's, so p2 starts at index 3.
            Helper.AssertAreEqual(new Vector3(0, 0, 0), node.Geometry.Points[0] + offset, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), node.Geometry.Points[1] + offset, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 1, 0), node.Geometry.Points[2] + offset, 1e-12);
            Helper.AssertAreEqual(new Vector3(10, 0, 0), node.Geometry.Points[3] + offset, 1e-12);
            Helper.AssertAreEqual(new Vector3(20, 0, 0), node.Geometry.Points[4] + offset, 1e-12);
            Helper.AssertAreEqual(new Vector3(20, 1, 0), node.Geometry.Points[5] + offset, 1e-12);
            Assert.AreEqual(0, node.Geometry.ChildrenIndexes[0][0]);
            Assert.AreEqual(1, node.Geometry.ChildrenIndexes[0][1]);
            Assert.AreEqual(2, node.Geometry.ChildrenIndexes[0][2]);
            // The loop closes by repeating its start index, 0 here and 3 for the second polyline.
            Assert.AreEqual(0, node.Geometry.ChildrenIndexes[0][3]);
            Assert.AreEqual(3, node.Geometry.ChildrenIndexes[1][0]);
            Assert.AreEqual(4, node.Geometry.ChildrenIndexes[1][1]);
            Assert.AreEqual(5, node.Geometry.ChildrenIndexes[1][2]);
            Assert.AreEqual(3, node.Geometry.ChildrenIndexes[1][3]);
        }
    }
}
