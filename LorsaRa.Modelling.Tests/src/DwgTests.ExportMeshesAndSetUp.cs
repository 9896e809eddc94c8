/*
 * Unit tests and shared helpers for the Dwg exporter. One test converts a polyline mesh and
 * another converts a cuboid into WW.Cad entities, with a translation and a thin red curve
 * material. Each test then checks the resulting geometry, visibility, line weight, line type and
 * color. Static text measurement and dash styles are reset before each test, and resource sets are
 * registered once per class. The remaining private helpers build layered DXF entities, input data,
 * a line node, curve and point materials, and an export path through Dwg.Write that uses a fixed
 * view mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Qualities.SI;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.IO.WWCAD;
using static LorsaRa.Modelling.IO.WWCAD.Dwg;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Render;
using LorsaRa.Modelling.Scene.Render.Render2D;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WW.Cad.Drawing;
using WW.Cad.Drawing.GDI;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using WW.Math.Geometry;
using DxfColors = WW.Cad.Drawing.Colors;

namespace LorsaRa.Modelling.Tests
{
    public partial class DwgTests
    {
        /// <summary>
        /// Two triangles sharing the diagonal 0–2 of a unit square become one DxfPolyline3D each,
        /// with the translation (1, 0, 1) applied to every vertex.
        /// </summary>
        [TestMethod]
        public void ConvertPolylineMesh()
        {
            DxfModel model = new DxfModel();

            ExportData exportData = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel());

            ExportData exportData2 = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel(), Base.Meter, false, ThicknessExportBehavior.NonZero);

            // These four vertices are the corners of the unit square in the z = 0 plane, and the
            // contours index into this list.
            List<Vector3> vertices = new List<Vector3>();
            vertices.Add(new Vector3(0, 0, 0));
            vertices.Add(new Vector3(1, 0, 0));
            vertices.Add(new Vector3(1, 1, 0));
            vertices.Add(new Vector3(0, 1, 0));
            List<IndexPolyline> contours = new List<IndexPolyline>();
            contours.Add(new IndexPolyline(0, 1, 2));
            contours.Add(new IndexPolyline(0, 2, 3));

            PolylineMesh polylineMesh = new PolylineMesh(vertices, contours);

            // Each vertex is moved by (1, 0, 1): (0,0,0) becomes (1,0,1), (1,0,0) becomes (2,0,1)
            // and (1,1,0) becomes (2,1,1), which are the positions checked below.
            DxfPolyline3D[] polylines = Dwg.ConvertPolylineMesh(model, polylineMesh, CreateThinRedMaterial(), MatrixD3.Translation(1, 0, 1), exportData).ToArray();

            Assert.AreEqual(2, polylines.Length);

            // The first contour (0, 1, 2) keeps its vertex order in the output, so index 0 is the
            // translated origin.
            DxfPolyline3D part = polylines[0];
            Assert.AreEqual(3, part.Vertices.Count);
            AssertEqual(new Point3D(1, 0, 1), part.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 0, 1), part.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), part.Vertices[2].Position, 1E-12);
            Assert.IsTrue(part.Visible);
            // The expected line weight and color come from the thin red material, and its solid
            // dash style yields a line type with no elements.
            Assert.AreEqual((short)-3, part.LineWeight);
            Assert.AreEqual(0, part.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), part.Color);

            // The second contour (0, 2, 3) maps to (1,0,1), (2,1,1) and (1,1,1).
            part = polylines[1];
            Assert.AreEqual(3, part.Vertices.Count);
            AssertEqual(new Point3D(1, 0, 1), part.Vertices[0].Position, 1E-12);
            AssertEqual(new Point3D(2, 1, 1), part.Vertices[1].Position, 1E-12);
            AssertEqual(new Point3D(1, 1, 1), part.Vertices[2].Position, 1E-12);
            Assert.IsTrue(part.Visible);
            Assert.AreEqual((short)-3, part.LineWeight);
            Assert.AreEqual(0, part.LineType.Elements.Count);
            Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), part.Color);

            // A mesh with no vertices and no contours must yield no polylines rather than an error
            // or an empty polyline.
            polylines = Dwg.ConvertPolylineMesh(model, new PolylineMesh(new List<Vector3>(), new List<IndexPolyline>()), CreateThinRedMaterial(), MatrixD3.Translation(1, 0, 1), exportData).ToArray();
            Assert.AreEqual(0, polylines.Length);
        }

        /// <summary>
        /// A 1×2×3 cuboid is moved by its own transform and then by the export transform, and is
        /// expected to come out as a single polyface mesh.
        /// </summary>
        [TestMethod]
        public void ConvertCuboid()
        {
            DxfModel model = new DxfModel();

            ExportData exportData = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel());

            ExportData exportData2 = new ExportData("Test.dwg", new ISceneNode<Vector3>[0], CreateViewModel(), Base.Meter, false, ThicknessExportBehavior.NonZero);

            List<Vector3> vertices = new List<Vector3>();
            vertices.Add(new Vector3(0, 0, 0));
            vertices.Add(new Vector3(1, 0, 0));
            vertices.Add(new Vector3(1, 1, 0));
            vertices.Add(new Vector3(0, 1, 0));
            List<IndexPolyline> contours = new List<IndexPolyline>();
            contours.Add(new IndexPolyline(0, 1, 2));
            contours.Add(new IndexPolyline(0, 2, 3));

            // The cuboid is translated by (1, 0, 0) before export, so the export transform is
            // applied on top of an already moved shape.
            Cuboid cuboid = new Cuboid(1, 2, 3);
            cuboid.Transform(MatrixD3.Translation(1, 0, 0));

            DxfPolyfaceMesh mesh = Dwg.ConvertSurfaceMeshable(model, cuboid, CreateThinRedMaterial(), MatrixD3.Translation(1, 0, 1), exportData);

            // The expected counts are zero entries in Vertices and twelve faces, which matches two
            // triangles for each of the six sides.
            Assert.AreEqual(0, mesh.Vertices.Count);
            Assert.AreEqual(12, mesh.Faces.Count);

            // Every face must inherit the material's visibility, line weight, empty line type and
            // red color.
            foreach (DxfMeshFace face in mesh.Faces)
            {
                Assert.IsTrue(face.Visible);
                Assert.AreEqual((short)-3, face.LineWeight);
                Assert.AreEqual(0, face.LineType.Elements.Count);
                Assert.AreEqual(EntityColor.CreateFromRgb(255, 0, 0), face.Color);
            }
        }

        /// <summary>
        /// This runs before every test and resets static state shared across tests, so text sizes
        /// and dash patterns do not depend on test order.
        /// </summary>
        [TestInitialize]
        public void Init()
        {
            TextNode<Vector3>.TextMeasurement = new UnitTestTextMeasurement(0.003);
            CurveDashStyles.Init(1, 0.2);
        }

        /// <summary>
        /// This runs once before any test in the class and registers the resource managers that
        /// ResourceValue&lt;string&gt; lookups need.
        /// </summary>
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
        }

        /// <summary>
        /// Three texts are added: the first keeps its default layer, the second is rotated a
        /// quarter of π and placed on layer, and the third is rotated half of π and placed on
        /// zeroLayer.
        /// </summary>
        private static void AddTexts(DxfEntityCollection entities, DxfLayer layer, DxfLayer zeroLayer)
        {
            DxfText firstText = new DxfText("text1", new Point3D(0, 1, 0));
            entities.Add(firstText);
            DxfText part = new DxfText("text2", new Point3D(1, 1, 0));
            part.Rotation = System.Math.PI / 4;
            part.Layer = layer;
            entities.Add(part);
            part = new DxfText("text3", new Point3D(2, 1, 0));
            part.Rotation = System.Math.PI / 2;
            part.Layer = zeroLayer;
            entities.Add(part);
        }

        /// <summary>
        /// The three arcs have identical geometry, so they differ only by layer: the default, layer
        /// and zeroLayer, in that order.
        /// </summary>
        private static void AddArcs(DxfEntityCollection entities, DxfLayer layer, DxfLayer zeroLayer)
        {
            DxfArc firstArc = new DxfArc(new Point3D(1, 2, 3), 1.25, System.Math.PI / 4, System.Math.PI);
            entities.Add(firstArc);
            DxfArc arc = new DxfArc(new Point3D(1, 2, 3), 1.25, System.Math.PI / 4, System.Math.PI);
            arc.Layer = layer;
            entities.Add(arc);
            arc = new DxfArc(new Point3D(1, 2, 3), 1.25, System.Math.PI / 4, System.Math.PI);
            arc.Layer = zeroLayer;
            entities.Add(arc);
        }

        /// <summary>
        /// The three circles share a center and radius and differ only in their layer assignment,
        /// in the same order as the other Add helpers.
        /// </summary>
        private static void AddCircles(DxfEntityCollection entities, DxfLayer layer, DxfLayer zeroLayer)
        {
            DxfCircle firstCircle = new DxfCircle(new Point3D(1, 2, 3), 1.25);
            entities.Add(firstCircle);
            DxfCircle circle = new DxfCircle(new Point3D(1, 2, 3), 1.25);
            circle.Layer = layer;
            entities.Add(circle);
            circle = new DxfCircle(new Point3D(1, 2, 3), 1.25);
            circle.Layer = zeroLayer;
            entities.Add(circle);
        }

        /// <summary>
        /// The three ellipses are identical except for their layer, which follows the same default,
        /// layer, zeroLayer order.
        /// </summary>
        private static void AddEllipses(DxfEntityCollection entities, DxfLayer layer, DxfLayer zeroLayer)
        {
            DxfEllipse firstEllipse = new DxfEllipse(new Point3D(1, 2, 3), new Vector3D(1, 0, 0), 0.5);
            entities.Add(firstEllipse);
            DxfEllipse ellipse = new DxfEllipse(new Point3D(1, 2, 3), new Vector3D(1, 0, 0), 0.5);
            ellipse.Layer = layer;
            entities.Add(ellipse);
            ellipse = new DxfEllipse(new Point3D(1, 2, 3), new Vector3D(1, 0, 0), 0.5);
            ellipse.Layer = zeroLayer;
            entities.Add(ellipse);
        }

        /// <summary>
        /// Each face is the same triangle at z = 0, and only the layer changes across the three
        /// entities.
        /// </summary>
        private static void AddFaces(DxfEntityCollection entities, DxfLayer layer, DxfLayer zeroLayer)
        {
            Dxf3DFace firstFace = new Dxf3DFace(new Point3D[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0) });
            entities.Add(firstFace);
            Dxf3DFace face = new Dxf3DFace(new Point3D[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0) });
            face.Layer = layer;
            entities.Add(face);
            face = new Dxf3DFace(new Point3D[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0) });
            face.Layer = zeroLayer;
            entities.Add(face);
        }

        /// <summary>
        /// These are uniform curve and surface meshers passed positionally, with the file name
        /// "foo.dwg" and a fixed set of boolean flags.
        /// </summary>
        private static InputData CreateInputData()
        {
            SurfaceMeshParameters<Vector3> meshParameters = new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 100);

            return new InputData("foo.dwg", meshParameters, 1, 1, false, true, false, false, false);
        }

        /// <summary>
        /// The material defaults to null and is passed unchanged to Helper.Node3D, so callers can
        /// build the same line with or without a material.
        /// </summary>
        private static GeometryNode<Line, Vector3> CreateLineNode(IMaterial<Vector3> material = null)
        {
            return Helper.Node3D(new Line(new Vector3(15, 16, 17), new Vector3(-11, 25, -2)), material);
        }

        /// <summary>
        /// Single node, node array and explicit unit overloads chain down to one writer, and the
        /// unit defaults to meters.
        /// </summary>
        private void ExportNode(ISceneNode<Vector3> node)
        {
            ExportNodes(new ISceneNode<Vector3>[] { node });
        }

        private void ExportNodes(ISceneNode<Vector3>[] nodes)
        {
            ExportNodes(nodes, Base.Meter);
        }

        private void ExportNodes(ISceneNode<Vector3>[] node, IQuality<double> unit)
        {
            // The view mode renders surfaces as two-sided meshes with a black curve material of
            // width 1, and uses a default text material; every material shares the class's
            // _meshParameters.
            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(new SurfaceMaterial<Vector3>(SurfaceModes.TwoSidedMesh, null, _meshParameters, new CurveMaterial<Vector3>(1, new ColorBrush(Common.Colors.Colors.Black), null, _meshParameters)), new TextMaterial<Vector3>());

            // Thickness is suppressed and the boolean flag is false, so every export through this
            // helper uses the same settings apart from the unit.
            Dwg.Write(new ExportData("Test.dwg", node, viewMode, unit, false, ThicknessExportBehavior.Suppress));
        }

        /// <summary>
        /// The width 1.58 and green brush are shared with the dashed variant, so the two materials
        /// differ only in dash style.
        /// </summary>
        private CurveMaterial<Vector3> CreateThickGreenMaterial()
        {
            return new CurveMaterial<Vector3>(1.58, new ColorBrush(Common.Colors.Colors.Green), CurveDashStyles.Solid, _meshParameters);
        }

        private CurveMaterial<Vector3> CreateThickGreenMaterialWithDash()
        {
            return new CurveMaterial<Vector3>(1.58, new ColorBrush(Common.Colors.Colors.Green), CurveDashStyles.Dash, _meshParameters);
        }

        /// <summary>
        /// Tests expect this material to export as RGB (255, 0, 0) with an element-free line type.
        /// </summary>
        private CurveMaterial<Vector3> CreateThinRedMaterial()
        {
            return new CurveMaterial<Vector3>(1, new ColorBrush(Common.Colors.Colors.Red), CurveDashStyles.Solid, _meshParameters);
        }

        /// <summary>
        /// This builds a red point material from two numeric parameters and a brush.
        /// </summary>
        private PointMaterial<Vector3> CreateRedPointMaterial()
        {
            return new PointMaterial<Vector3>(1, 2, new ColorBrush(Common.Colors.Colors.Red));
        }
    }
}
