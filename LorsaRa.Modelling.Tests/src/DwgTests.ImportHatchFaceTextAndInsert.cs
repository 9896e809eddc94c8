/*
 * Unit tests for the static conversion routines of the Dwg class. They cover a hatch, a 3D face,
 * single-line text and a block insert. Each test builds a fresh empty layer lookup, curve and
 * surface mesher parameters with step 1.0, and an InputData for a unitless drawing. It then calls
 * a Dwg.ConvertDxf* method that appends its results to a caller-owned scene node list. The
 * assertions check how many nodes were produced and, for faces and text, the node's visibility,
 * polygon points or text value and transformation.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.IO.WWCAD;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using static LorsaRa.Modelling.IO.WWCAD.Dwg;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        #region methods

        /// <summary>
        /// The hatch comes from CreateDxfHatch, has its PixelSize set to 0.5 and is added to a
        /// model before conversion. For this setup the converter is expected to produce no scene
        /// nodes.
        /// </summary>
        [TestMethod]
        public void ConvertHatch2()
        {
            var layerLookup = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceMesherParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            var inputData = new InputData("foo.dwg", surfaceMesherParameters, 1.0, 1.0, false, true, false, false, false, DrawingUnits.Unitless);
            var sceneNodes = new List<ISceneNode<Vector3>>();

            var model = new DxfModel();
            var hatch = CreateDxfHatch();
            hatch.PixelSize = 0.5;
            model.Entities.Add(hatch);

            Dwg.ConvertDxfHatch(hatch, layerLookup, inputData, 1.0, sceneNodes, new List<DxfInsert>());
            Assert.AreEqual(0, sceneNodes.Count);
        }

        [TestMethod]
        public void ConvertFace()
        {
            // Every ConvertDxfFace call here gets the same lookup and input data, a scale of 1.0
            // and a new empty insert list.
            var layerLookup = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceMesherParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            var inputData = new InputData("foo.dwg", surfaceMesherParameters, 1.0, 1.0, false, true, false, false, false, DrawingUnits.Unitless);
            List<ISceneNode<Vector3>> nodes;

            #region null face

            nodes = new List<ISceneNode<Vector3>>();
            nodes.Clear();
            // A default-constructed face with no corner points must add nothing to the list.
            Dwg.ConvertDxfFace(new Dxf3DFace(), layerLookup, inputData, 1.0, nodes, new List<DxfInsert>());
            Assert.AreEqual(0, nodes.Count);

            #endregion

            #region triangle

            // The list is cleared before each case because the assertions read nodes[0], which
            // must be the node that the current call produced.
            nodes.Clear();
            var face1 = new Dxf3DFace(
                new [] { new Point3D(0.0, 0.0, 0.0), new Point3D(1.0, 0.0, 0.0), new Point3D(1.0, 1.0, 0.0) });
            // All four edges are hidden, but the face itself keeps its default visibility.
            // Visibility of the resulting node therefore follows the face, not its edges.
            face1.FirstEdgeInvisible = face1.SecondEdgeInvisible = face1.ThirdEdgeInvisible = face1.FourthEdgeInvisible = true;
            Dwg.ConvertDxfFace(face1, layerLookup, inputData, 1.0, nodes, new List<DxfInsert>());
            // The cast yields null if the converter produced a different node type, and the next
            // line would then fail.
            var node1 = nodes[0] as GeometryNode<Polygon>;
            Assert.IsTrue(node1.IsVisible);
            // A three-point face yields a triangle, and the corners come back in input order.
            Assert.AreEqual(3, node1.Geometry.Points.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), node1.Geometry.Points[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), node1.Geometry.Points[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 1.0, 0.0), node1.Geometry.Points[2], 1e-12);

            #endregion
            
            #region quad

            nodes.Clear();
            var face2 = new Dxf3DFace(
                new [] { new Point3D(0.0, 0.0, 0.0), new Point3D(1.0, 0.0, 0.0), new Point3D(1.0, 1.0, 0.0), new Point3D(0.0, 1.0, 0.0) });
            face2.FirstEdgeInvisible = face2.SecondEdgeInvisible = face2.ThirdEdgeInvisible = face2.FourthEdgeInvisible = true;
            // The case is the reverse of the triangle: the face is hidden, so the polygon node
            // must be hidden while all four corners are kept in order.
            face2.Visible = false;
            
            Dwg.ConvertDxfFace(face2, layerLookup, inputData, 1.0, nodes, new List<DxfInsert>());
            var node2 = nodes[0] as GeometryNode<Polygon>;
            Assert.IsFalse(node2.IsVisible);
            Assert.AreEqual(4, node2.Geometry.Points.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), node2.Geometry.Points[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), node2.Geometry.Points[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 1.0, 0.0), node2.Geometry.Points[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), node2.Geometry.Points[3], 1e-12);

            #endregion

            #region quad 2

            nodes.Clear();
            var face3 = new Dxf3DFace(
                new [] { new Point3D(0.0, 0.0, 0.0), new Point3D(1.0, 0.0, 0.0), new Point3D(1.0, 1.0, 0.0), new Point3D(0.0, 1.0, 0.0) });
            face3.FirstEdgeInvisible = face3.SecondEdgeInvisible = face3.ThirdEdgeInvisible = face3.FourthEdgeInvisible = false;
            face3.Visible = true;
            
            Dwg.ConvertDxfFace(face3, layerLookup, inputData, 1.0, nodes, new List<DxfInsert>());
            var node3 = nodes[0] as GeometryNode<Polygon>;
            // Visible is set to true with all edges shown, so the node is expected to be visible,
            // following face3.Visible.
            Assert.IsTrue(node3.IsVisible);
            Assert.AreEqual(4, node3.Geometry.Points.Count);
            Helper.AssertAreEqual(new Vector3(0.0, 0.0, 0.0), node3.Geometry.Points[0], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 0.0, 0.0), node3.Geometry.Points[1], 1e-12);
            Helper.AssertAreEqual(new Vector3(1.0, 1.0, 0.0), node3.Geometry.Points[2], 1e-12);
            Helper.AssertAreEqual(new Vector3(0.0, 1.0, 0.0), node3.Geometry.Points[3], 1e-12);

            #endregion
        }
        
        [TestMethod]
        public void ConvertText()
        {
            // The same text and insert lists are reused across the cases, so each case clears
            // sceneNodes before converting and then reads index 0.
            var layerLookup = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceMesherParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            var inputData = new InputData("foo.dwg", surfaceMesherParameters, 1.0, 1.0, false, true, false, false, false, DrawingUnits.Unitless);
            var sceneNodes = new List<ISceneNode<Vector3>>();
            var inserts = new List<DxfInsert>();

            #region visible empty text

            sceneNodes.Clear();
            // Text scale and height factor are both 1.0 for every case.
            Dwg.ConvertDxfText(new DxfText(), layerLookup, 1.0, 1.0, sceneNodes, inserts, inputData);
            var node1 = sceneNodes[0] as TextNode;
            Assert.AreEqual(string.Empty, node1.Value);
            Assert.IsTrue(node1.IsVisible);
            // The expected matrix appears to store the translation in its last four entries. For
            // empty text the rotation block is the identity and only the y translation is nonzero.
            // The 1e-3 tolerance allows for expected values written to four decimals.
            Helper.AssertAreEqual(new MatrixD3(1,0,0,0,0,1,0,0,0,0,1,0,0,-2.8125,0,1), Helper.ToMatrixD3(node1.Transformation), 1e-3);

            #endregion

            #region invisible text

            // A rotation of pi/4 gives cos and sin of about 0.7071 in the first two rows of the
            // expected matrix.
            var node2 = new DxfText("text1", new Point3D(10.0, 20.0, 30.0)) { Rotation = System.Math.PI / 4.0 };
            node2.Visible = false;
            sceneNodes.Clear();
            Dwg.ConvertDxfText(node2, layerLookup, 1.0, 1.0, sceneNodes, inserts, inputData);
            var node2_ = sceneNodes[0] as TextNode;
            Assert.AreEqual("text1", node2_.Value);
            Assert.IsFalse(node2_.IsVisible);
            // The first row (0.7071, 0.7071) is the text's x axis turned by 45 degrees. The
            // translation (11.9887, 18.0113, 30) is compared directly, not derived from the
            // insertion point (10, 20, 30).
            Helper.AssertAreEqual(new MatrixD3(0.7071,0.7071,0,0,-0.7071,0.7071,0,0,0,0,1,0,11.9887,18.0113,30,1), Helper.ToMatrixD3(node2_.Transformation), 1e-3);

            #endregion
            
            #region backwards text, angle 45

            // Setting IsBackwards mirrors the text along its own x axis.
            var node3 = new DxfText("text2", new Point3D(1.0, 2.0, 0.0), 20) { Rotation = System.Math.PI / 4.0, IsBackwards = true };
            sceneNodes.Clear();
            Dwg.ConvertDxfText(node3, layerLookup, 1.0, 1.0, sceneNodes, inserts, inputData);
            var node3_ = sceneNodes[0] as TextNode;
            Assert.AreEqual("text2", node3_.Value);
            Assert.IsTrue(node3_.IsVisible);
            // Compared with the unmirrored 45-degree case, only the first row changes sign, to
            // (-0.7071, -0.7071). The y axis row stays (-0.7071, 0.7071).
            Helper.AssertAreEqual(new MatrixD3(-0.7071,-0.7071,0,0,-0.7071,0.7071,0,0,0,0,1,0,40.7748,-37.7748,0,1), Helper.ToMatrixD3(node3_.Transformation), 1e-3);

            #endregion

            #region backwards upside down text, angle 45

            var node4 = new DxfText("text3", new Point3D(1.0, 2.0, 0.0), 20)
            {
                HorizontalAlignment = TextHorizontalAlignment.Right,
                VerticalAlignment = TextVerticalAlignment.Top,
                Rotation = System.Math.PI / 4.0,
                IsBackwards = true,
                IsUpsideDown = true
            };
            sceneNodes.Clear();
            Dwg.ConvertDxfText(node4, layerLookup, 1.0, 1.0, sceneNodes, inserts, inputData);
            var node4_ = sceneNodes[0] as TextNode;
            Assert.AreEqual("text3", node4_.Value);
            Assert.IsTrue(node4_.IsVisible);
            // Adding IsUpsideDown flips the second row as well, to (0.7071, -0.7071). The expected
            // translation matches the backwards-only case, even though this text is right and top
            // aligned.
            Helper.AssertAreEqual(new MatrixD3(-0.7071,-0.7071,0,0,0.7071,-0.7071,0,0,0,0,1,0,40.7748,-37.7748,0,1), Helper.ToMatrixD3(node4_.Transformation), 1e-3);

            #endregion
        }
        
        [TestMethod]
        public void ConvertInsertWithoutBlock()
        {
            var layerLookup = new Dictionary<DxfLayer, SceneNodeLayer>();
            var surfaceMesherParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            var inputData = new InputData("foo.dwg", surfaceMesherParameters, 1.0, 1.0, false, true, false, false, false, DrawingUnits.Unitless);
            var sceneNodes = new List<ISceneNode<Vector3>>();
            var inserts = new List<DxfInsert>();

            #region insert without block

            sceneNodes.Clear();
            // A default DxfInsert refers to no block, so the conversion must add no scene nodes.
            // The boolean argument is true here.
            Dwg.ConvertDxfInsert(new DxfInsert(), layerLookup, inputData, 1.0, 1.0, true, sceneNodes, inserts);
            Assert.AreEqual(0, sceneNodes.Count);
            #endregion
        }
        #endregion
    }
}
