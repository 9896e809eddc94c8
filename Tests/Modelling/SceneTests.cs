/*
 * Integration tests for the modelling layer. They cover a group's bounding box after a child and
 * then the group are moved, and a DXF write and read round trip of two lines and a text. They also
 * cover dragging the end of a wire placed by its transformation, and Cartesian and polar snapping
 * on working planes. Resource sets are registered once before any test, and the static mesh
 * parameters are shared by the materials and the DXF reader.
 */
using System;
using System.IO;
using System.Linq;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.IO;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using CalreLor.Core.Project;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using D2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using GroupNode = LorsaRa.Modelling.Scene.Nodes.D3.GroupNode;
using TextNode = LorsaRa.Modelling.Scene.Nodes.D3.TextNode;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace CalreLor.Tests.Modelling
{
    /// <summary>
    /// Scenes built the way the program builds them: geometry nodes made with Node3D, grouped, and
    /// moved through their transformations.
    /// </summary>
    [TestClass]
    public class SceneTests
    {
        /// <summary>
        /// One read-only set of parameters is handed to the materials and to Dxf.Read.
        /// </summary>
        private static readonly SurfaceMeshParameters<Vector3> _meshParameters =
            new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 100);

        /// <summary>
        /// Runs once, before any test in this class, and adds the resource managers of the three
        /// libraries to ResourceValue&lt;string&gt;.
        /// </summary>
        [ClassInitialize]
        public static void RegisterResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
        }

        [TestMethod]
        public void GroupBoundingBoxTakesTheMovedChildAtItsNewPlace()
        {
            var first = NodeHelper.Node3D(new Line(new Vector3(0, 0, 0), new Vector3(1, 1, 0)));
            var second = NodeHelper.Node3D(new Line(new Vector3(0, 0, 0), new Vector3(1, 0, 0)));
            // The second line moves from (0,0,0)-(1,0,0) to (4,2,3)-(5,2,3). Its union with the
            // first line's (0,0,0)-(1,1,0) gives min (0,0,0) and max (5,2,3).
            second.Transform(MatrixD3.Translation(4, 2, 3));
            var group = new GroupNode(first, second);

            var box = group.GlobalBoundingBox;

            Assert.IsTrue(box.MinCorner.VectorEqual(new Vector3(0, 0, 0), 1e-12));
            Assert.IsTrue(box.MaxCorner.VectorEqual(new Vector3(5, 2, 3), 1e-12));

            // Shifting the whole group by -1 in x moves the max corner to (4,2,3). The group's own
            // transformation is applied on top of the children's.
            group.Transform(MatrixD3.Translation(-1, 0, 0));
            Assert.IsTrue(group.GlobalBoundingBox.MaxCorner.VectorEqual(new Vector3(4, 2, 3), 1e-12));
        }

        [TestMethod]
        public void DxfWriteAndReadKeepTwoLinesAndAText()
        {
            var material = new CurveMaterial<Vector3>(1.58, new ColorBrush(Colors.Red), null, _meshParameters);
            var first = NodeHelper.Node3D(new Line(new Vector3(0, 0, 0), new Vector3(1, 2, 0)), material);
            var second = NodeHelper.Node3D(new Line(new Vector3(0.5, 0.25, 0), new Vector3(0.75, 0.25, 0.125)), material);
            // A hidden layer on only the second line checks that layer name and visibility
            // survive, while the first line must come back without one.
            second.Layer = new SceneNodeLayer(Guid.NewGuid(), "Wires", false);
            var text = new TextNode("Q1", new TextMaterial<Vector3>("Arial", 0.5));
            text.Transform(MatrixD3.Translation(1, 0.5, 0));
            var viewMode = new SceneViewMode<Vector3>(new SurfaceMaterial<Vector3>(SurfaceModes.Outline, null, _meshParameters, material), new TextMaterial<Vector3>());
            // A millimetre unit, built from the metre and the milli prefix, is what the export
            // scales coordinates by.
            var millimetre = LorsaRa.Common.Qualities.Helper.Multiply(SI.Base.Meter, SI.Prefixes.Milli, null, null, 0D);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            try
            {
                // ExportAsLineWeight stores the curve thickness in the file; the value 1.58 is
                // checked again after reading.
                Dxf.Write(new Dxf.ExportData(file, new ISceneNode<Vector3>[] { first, second, text }, viewMode, millimetre, false, Dxf.ThicknessExportBehavior.ExportAsLineWeight));
                // The file holds millimetres: the first line ends at 1000, 2000.
                StringAssert.Contains(File.ReadAllText(file), "2000");

                // Reading back yields the written metre values again, so the millimetre scaling is
                // undone on input.
                var result = Dxf.Read(new Dxf.InputData(file, _meshParameters));

                Assert.AreEqual(3, result.SceneNodes.Count);
                // Only the two lines are geometry nodes; the text comes back as a TextNode.
                var lines = result.SceneNodes.OfType<IGeometryNode<Vector3>>().ToArray();
                Assert.AreEqual(2, lines.Length);
                AssertPoints(lines[0], new Vector3(0, 0, 0), new Vector3(1, 2, 0));
                AssertPoints(lines[1], new Vector3(0.5, 0.25, 0), new Vector3(0.75, 0.25, 0.125));
                Assert.IsNull(lines[0].Layer);
                Assert.AreEqual("Wires", lines[1].Layer.Name);
                Assert.IsFalse(lines[1].Layer.IsVisible);
                Assert.AreEqual(1.58, ((CurveMaterial<Vector3>)lines[0].Material).Thickness, 1e-12);

                var readText = result.SceneNodes.OfType<TextNode>().Single();
                Assert.AreEqual("Q1", readText.Value);
                Assert.AreEqual(0.5, readText.Material.Size, 1e-9);
                // The text's position returns through its transformation's offset rather than
                // through geometry.
                Assert.IsTrue(readText.Transformation.ToMatrixD3().Offset.VectorEqual(new Vector3(1, 0.5, 0), 1e-9));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file is always removed.
                File.Delete(file);
            }
        }

        [TestMethod]
        public void MovedSchemeWireBendsOnceToTheDraggedEnd()
        {
            // A vertical wire placed by its transformation, as a pasted one is, must bend to follow an end dragged off
            // its axis: it becomes a polyline in its own space.
            var wire = NodeHelper.Node2D(new D2.Line(new Vector2(0, 0), new Vector2(0, 1)));
            // The wire's own geometry is (0,0)-(0,1), so in world space it runs from (10,0) to
            // (10,1).
            wire.Transformation = MatrixD2.Translation(10, 0);
            new LorsaRa.Modelling.Scene.Nodes.D2.GroupNode(wire);
            var dragged = NodeHelper.Node2D(new D2.Line(new Vector2(10, 1), new Vector2(12, 1)));
            // The dragged line starts at (10, 1), the wire's upper end in world space, which ties
            // the two nodes together there.
            var data = new ConnectedNodeData(new Vector2(10, 1), wire, dragged);

            data.SetEnd(new Vector2(11, 2), new LorsaRa.Modelling.Scene.D2.SceneManager());

            // The dragged world end (11, 2) becomes (1, 2) once the x offset of 10 is taken off.
            // The bend adds (1, 0), so the wire goes straight across and then up.
            CollectionAssert.AreEqual(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 2) }, ((D2.Polyline)data.ConnectedNode.Geometry).Points.ToArray());
        }

        [TestMethod]
        public void MovedWorkingPlaneSnapsToItsOwnGrid()
        {
            // A working plane moved by half a step snaps to its own grid, taken in world space once.
            var plane = new LorsaRa.Modelling.Scene.Nodes.D2.WorkingPlane(new LorsaRa.Modelling.WorkingPlane.D2.Plane { SnapPointsStep = 1 });
            // The grid points become (0.5 + i, 0.25 + j). The cursor (2.52, 3.26) is about 0.022
            // from (2.5, 3.25), within tolerance. Applying the offset twice would put the nearest
            // point at (3, 3.5), about 0.54 away, and the snap would fail.
            plane.Transformation = MatrixD2.Translation(0.5, 0.25);
            // With an identity world-to-viewport matrix, world and viewport coordinates coincide.
            var snapParameters = new SnapParameters<Vector2> { WorldToViewport = MatrixD2.Identity, Tolerance = 0.1, RayStart = new Vector2(2.52, 3.26), CursorPosition = new Vector2(2.52, 3.26) };
            var snapPoint = new SnapPoint<Vector2>();

            // Returns whether a snap was found and fills snapPoint through the ref.
            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.IsTrue(snapPoint.WorldPosition.VectorEqual(new Vector2(2.5, 3.25), 1e-12), snapPoint.WorldPosition.ToString());
        }

        [TestMethod]
        public void PolarWorkingPlaneSnapsAboveItsAxisOnTheCursorsSide()
        {
            // A cursor above the X axis, at about 53 degrees, snaps to the 45 degree step on its own side.
            var plane = new LorsaRa.Modelling.Scene.Nodes.D2.WorkingPlane(new LorsaRa.Modelling.WorkingPlane.D2.Plane { UsePolarSnapPoints = true });
            // The cursor (0.6, 0.8) lies at radius 1, at about 53°. The 45° point (√0.5, √0.5) is
            // about 0.14 away, within 0.3. The point below the axis at -45° would be about 1.51
            // away.
            var snapParameters = new SnapParameters<Vector2> { WorldToViewport = MatrixD2.Identity, Tolerance = 0.3, RayStart = new Vector2(0.6, 0.8), CursorPosition = new Vector2(0.6, 0.8) };
            var snapPoint = new SnapPoint<Vector2>();

            Assert.IsTrue(plane.GetSnapPoint(snapParameters, ref snapPoint));
            Assert.IsTrue(snapPoint.WorldPosition.VectorEqual(new Vector2(System.Math.Sqrt(0.5), System.Math.Sqrt(0.5)), 1e-12), snapPoint.WorldPosition.ToString());
        }

        /// <summary>
        /// The cast throws, failing the test, unless the line came back as a polyline mesh. The
        /// tolerance of 1e-9 allows for rounding in the unit conversion.
        /// </summary>
        private static void AssertPoints(IGeometryNode<Vector3> node, Vector3 start, Vector3 end)
        {
            var mesh = (PolylineMesh)node.Geometry;
            Assert.AreEqual(2, mesh.Points.Count);
            Assert.IsTrue(mesh.Points[0].VectorEqual(start, 1e-9), mesh.Points[0].ToString());
            Assert.IsTrue(mesh.Points[1].VectorEqual(end, 1e-9), mesh.Points[1].ToString());
        }
    }
}
