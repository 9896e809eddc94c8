/*
 * Round-trip tests for the DXF reader and writer in LorsaRa.Modelling.IO.Dxf. Most tests build
 * scene nodes with the private Create* factories and write them to Test.dxf through
 * ExportSceneNodes or ExportNode. They then read the same path back with Dxf.Read and compare node
 * count, bounding boxes, curve thickness, text properties, block names or layers with what was
 * written. Each round trip overwrites the same relative file, so every read sees only the file
 * written just before it in that test. A few tests instead call the converters ConvertArcInterval
 * and ToLineWeight directly, check ExportData defaults, or build DXF files with netDxf to compare
 * text alignments.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Linq;
using static LorsaRa.Common.Qualities.SI.Base;
using static LorsaRa.Modelling.IO.Dxf;
using TextAlignment = netDxf.Entities.TextAlignment;

namespace LorsaRa.Modelling.Tests
{
    /// <summary>
    /// MSTest creates a new instance of this class for every test method, so the constructor below
    /// rebuilds the fixture lists before each test. InitResources runs once for the class, and
    /// InitDXF runs before each test.
    /// </summary>
    [TestClass]
    public class DXFTests
    {
        /// <summary>
        /// Expected difference between the positions imported from baseline-aligned and
        /// bottom-aligned text of height 0.01 in the two baseline tests. It is compared with a
        /// tolerance of 1e-12, so any change to how the importer places baseline text must keep
        /// this exact value.
        /// </summary>
        private const double _baselineAlignmentOffset = 0.0163124999999999949D;

        /// <summary>
        /// Shared by both curve materials below and passed to every Dxf.Read call, so exported and
        /// imported geometry are meshed with the same settings.
        /// </summary>
        private SurfaceMeshParameters<Vector3> _meshParameters;
        /// <summary>
        /// Two curve materials that differ only in thickness and colour. The line, polyline,
        /// triangle, rectangle, circle, ellipse and arc tests loop over both, and CompareMaterials
        /// checks only the thickness.
        /// </summary>
        private List<CurveMaterial<Vector3>> _materials;
        /// <summary>
        /// Fifteen transforms: the identity, a translation by (1, 2, 3), and thirteen rotations
        /// about E3. The text tests run once for each entry.
        /// </summary>
        private List<MatrixD3> _transformations;
        /// <summary>
        /// A one-line and a two-line sample text. The second holds a CRLF surrounded by spaces, so
        /// the exact string, line break included, must survive export and import for
        /// CompareTextNodes to match the Value.
        /// </summary>
        private List<string> _texts;

        public DXFTests()
        {
            // The same measurement object is assigned to a static property on both generic
            // TextNode variants. It is therefore global state, and every text size that
            // CompareTextNodes compares on export and import comes from this one object.
            UnitTestTextMeasurement m = new UnitTestTextMeasurement(0.003D);

            TextNode<Vector2>.TextMeasurement = m;
            TextNode<Vector3>.TextMeasurement = m;

            _transformations = new List<MatrixD3>();
            _transformations.Add(MatrixD3.Identity);
            _transformations.Add(MatrixD3.Translation(1D, 2D, 3D));
            // j takes the values 0, 30, …, 360 inclusive, which gives 13 rotations. The rotations
            // at 0 and 360 degrees both leave points where they were, the second up to rounding of
            // 2π.
            for (int j = 0; j <= 360; j += 30)
            {
                _transformations.Add(MatrixD3.Rotation(Vector3.E3, AngleHelper.DegreeToRadian(j)));
            }

            _texts = new List<string>();
            _texts.Add("Northwind Trading Ltd.");
            _texts.Add("Northwind \r\n Trading Ltd.");

            _meshParameters = new SurfaceMeshParameters<Vector3>(
                new UniformParametricCurveMesher(1D),
                new UniformParametricSurfaceMesher(1D, false),
                100D);
            // Index 0, thickness 1, is also the material that the block, group and scene-node
            // tests use.
            _materials = new List<CurveMaterial<Vector3>>();
            // ExportSceneNodes writes with ExportAsLineWeight, so the thickness has to come back
            // within 1e-12 through a DXF line weight. DXFLineWeight expects 1 to map to W100.
            _materials.Add(new CurveMaterial<Vector3>(1D,
                new ColorBrush(Colors.Red), CurveDashStyles.Solid, _meshParameters));
            // 1.58 lies between 1.5 and 1.6, both of which DXFLineWeight expects to map to W158.
            _materials.Add(new CurveMaterial<Vector3>(1.58D,
                new ColorBrush(Colors.Green), CurveDashStyles.Solid, _meshParameters));
        }

        /// <summary>
        /// For each material, a new line node is exported on its own. The file must then hold
        /// exactly one scene node, whose global bounding box and curve thickness match the
        /// original.
        /// </summary>
        [TestMethod]
        public void DXFLineExportImport()
        {
            foreach (CurveMaterial<Vector3> material in _materials)
            {
                GeometryNode<Line, Vector3> exported = CreateLineNode(material);

                ExportNode(exported);

                Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                    "Test.dxf",
                    _meshParameters));

                Assert.AreEqual(1, result.SceneNodes.Count);

                Assert.IsTrue(
                    CompareBoundings(
                        exported.GlobalBoundingBox,
                        result.SceneNodes[0].GlobalBoundingBox));

                // The imported node is cast to a geometry node to read its material;
                // CompareMaterials then compares only Thickness.
                Assert.IsTrue(
                    CompareMaterials(
                        exported.Material,
                        (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
            }
        }

        /// <summary>
        /// The line is translated by (1, 2, 3), then wrapped in a group that is translated by (1,
        /// 2, 3) again. The test expects a single block node whose first child has the line's
        /// global box and whose own global box equals the group's, so both levels of transformation
        /// have to survive.
        /// </summary>
        [TestMethod]
        public void DXFGroupNodeExportImport()
        {
            GeometryNode<Line, Vector3> exported = CreateLineNode(_materials[0]);

            // This translation is applied to the line itself, before it is placed in the group.
            exported.Transform(MatrixD3.Translation(1D, 2D, 3D));

            GroupNode node = new GroupNode(exported);
            node.Transform(MatrixD3.Translation(1D, 2D, 3D));

            ExportNode(node);

            Result result = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters));

            Assert.AreEqual(1, result.SceneNodes.Count);

            ISceneNode<Vector3> blockNode = result.SceneNodes[0];
            // The line is expected to come back as the first child of the imported block.
            ISceneNode<Vector3> importedNode = blockNode.Children[0];

            Assert.IsTrue(
                CompareBoundings(
                    exported.GlobalBoundingBox,
                    importedNode.GlobalBoundingBox));

            Assert.IsTrue(
                CompareBoundings(
                    node.GlobalBoundingBox,
                    blockNode.GlobalBoundingBox));

            Assert.IsTrue(
                CompareMaterials(
                    exported.Material,
                    (exported as IGeometryNode<Vector3>).Material));
        }

        /// <summary>
        /// Same setup as the group test, but with a plain SceneNode as the parent. Here the single
        /// imported node's own global box is compared directly with the line's global box.
        /// </summary>
        [TestMethod]
        public void DXFSceneNodeExportImport()
        {
            GeometryNode<Line, Vector3> exported = CreateLineNode(_materials[0]);

            exported.Transform(MatrixD3.Translation(1D, 2D, 3D));

            SceneNode<Vector3> node = new SceneNode<Vector3>(exported);
            node.Transform(MatrixD3.Translation(1D, 2D, 3D));

            ExportNode(node);

            Result result = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters));

            Assert.AreEqual(1, result.SceneNodes.Count);

            ISceneNode<Vector3> blockNode = result.SceneNodes[0];

            Assert.IsTrue(
                CompareBoundings(
                    exported.GlobalBoundingBox,
                    blockNode.GlobalBoundingBox));

            Assert.IsTrue(
                CompareMaterials(
                    exported.Material,
                    (exported as IGeometryNode<Vector3>).Material));
        }

        /// <summary>
        /// Three groups, each wrapping a line, are written with a generator that builds block names
        /// from its integer argument. The expected names _1_, _2_ and _3_ show that the writer
        /// passes a 1-based count in export order and that the reader returns the blocks in that
        /// same order.
        /// </summary>
        [TestMethod]
        public void DXFGenerateBlockName()
        {
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();

            for (Int32 i = 0; i < 3; i++)
            {
                GeometryNode<Line, Vector3> exported = CreateLineNode(_materials[0]);

                nodes.Add(new GroupNode(exported));
            }

            // An outline surface material with a black curve material of thickness 1 and a null
            // dash style, plus a default text material. This is the same view mode that
            // CreateViewModel builds.
            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());

            // Positional ExportData arguments, in the order DXFExportDataInitialization checks
            // them: file name, nodes, view mode, unit, UseDefaultColor, thickness behaviour,
            // default colour, block-name generator.
            LorsaRa.Modelling.IO.Dxf.Write(
                new ExportData(
                    "Test.dxf",
                    nodes,
                    viewMode,
                    Meter,
                    false,
                    ThicknessExportBehavior.ExportAsLineWeight,
                    null,
                    (n, i) => { return $"UnitTestBlockName_{ i }_"; }));

            Result importResult = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters));

            Assert.AreEqual($"UnitTestBlockName_1_", importResult.SceneNodes[0].Name);
            Assert.AreEqual($"UnitTestBlockName_2_", importResult.SceneNodes[1].Name);
            Assert.AreEqual($"UnitTestBlockName_3_", importResult.SceneNodes[2].Name);
        }

        /// <summary>
        /// The generator returns the same name for all three groups. Each imported block is
        /// expected to keep exactly that name, and each block's first child must carry PolylineMesh
        /// geometry. This holds both for the first group, which wraps a line, and for the two that
        /// wrap ellipses.
        /// </summary>
        [TestMethod]
        public void DXFGenerateBlockNameWithDuplicitNames()
        {
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();

            for (Int32 i = 0; i < 3; i++)
            {
                // With i == 0 the group gets a line; with i equal to 1 or 2 it gets a 1-by-1
                // ellipse. Blocks with equal names therefore hold different content.
                if (i > 0)
                {
                    nodes.Add(new GroupNode(CreateEllipseNode(MatrixD3.Identity, 1D, 1D)));
                }
                else
                {
                    nodes.Add(new GroupNode(CreateLineNode(_materials[0])));
                }
            }

            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());

            LorsaRa.Modelling.IO.Dxf.Write(
                new ExportData(
                    "Test.dxf",
                    nodes,
                    viewMode,
                    Meter,
                    false,
                    ThicknessExportBehavior.ExportAsLineWeight,
                    null,
                    (n, i) => { return $"UnitTestBlockName"; }));

            Result importResult = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters));

            Assert.AreEqual($"UnitTestBlockName", importResult.SceneNodes[0].Name);
            Assert.AreEqual($"UnitTestBlockName", importResult.SceneNodes[1].Name);
            Assert.AreEqual($"UnitTestBlockName", importResult.SceneNodes[2].Name);

            Assert.IsTrue(importResult.SceneNodes[0].Children[0] is IGeometryNode<Vector3> geomNode1 && geomNode1.Geometry is PolylineMesh);
            Assert.IsTrue(importResult.SceneNodes[1].Children[0] is IGeometryNode<Vector3> geomNode2 && geomNode2.Geometry is PolylineMesh);
            Assert.IsTrue(importResult.SceneNodes[2].Children[0] is IGeometryNode<Vector3> geomNode3 && geomNode3.Geometry is PolylineMesh);
        }

        /// <summary>
        /// Creates one ellipse for each character in netDxf's TableObject.InvalidCharacters, each
        /// on its own layer named LayerName followed by that character. Every imported layer is
        /// expected to be named LayerName_, so each invalid character is replaced by a single
        /// underscore.
        /// </summary>
        [TestMethod]
        public void DXFLayerNameWithInvalidCharacters()
        {
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();

            foreach (string c in netDxf.Tables.TableObject.InvalidCharacters)
            {
                var node = CreateEllipseNode(MatrixD3.Identity, 1D, 1D);

                // A new Guid for each layer gives every node a distinct layer identity, even
                // though the names differ only in their last character.
                node.Layer = new SceneNodeLayer(Guid.NewGuid(), $"LayerName{ c }");

                nodes.Add(node);
            }

            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());

            // No block-name generator is given, since this test checks layer names, not block
            // names.
            LorsaRa.Modelling.IO.Dxf.Write(
                new ExportData(
                    "Test.dxf",
                    nodes,
                    viewMode,
                    Meter,
                    false,
                    ThicknessExportBehavior.ExportAsLineWeight,
                    null,
                    null));

            foreach (ISceneNode<Vector3> importedNodes in LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters)).SceneNodes)
            {
                Assert.AreEqual("LayerName_", importedNodes.Layer.Name);
            }
        }

        /// <summary>
        /// The generator returns "?*" only when its count argument is 1, which is the first node
        /// given the 1-based count seen in DXFGenerateBlockName. For the second node it returns
        /// null. The expected names are "__", with each of the two characters replaced by an
        /// underscore, and "Default" where the generator gave null.
        /// </summary>
        [TestMethod]
        public void DXFGenerateBlockNameWithInvalidCharacters()
        {
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();

            // Both factories are called without a material, so the nodes carry null materials.
            nodes.Add(new GroupNode(CreateLineNode()));
            nodes.Add(new GroupNode(CreateRectangleNode()));

            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());

            LorsaRa.Modelling.IO.Dxf.Write(
                new ExportData(
                    "Test.dxf",
                    nodes,
                    viewMode,
                    Meter,
                    false,
                    ThicknessExportBehavior.ExportAsLineWeight,
                    null,
                    (a, b) => { return (b == 1) ? $"?*" : null; }));

            Result importResult = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters));

            Assert.AreEqual($"__", importResult.SceneNodes[0].Name);
            Assert.AreEqual($"Default", importResult.SceneNodes[1].Name);
        }

        /// <summary>
        /// Runs every RelativePositions value against each of the 15 transforms and both texts.
        /// Each combination overwrites Test.dxf and reads it back without moving rectangles to the
        /// bounding-box centre. CompareTextNodes then checks value, size, transformation, anchor
        /// and global box.
        /// </summary>
        [TestMethod]
        public void DXFTextNodeExportImport()
        {
            // Enum.GetValues followed by OfType yields every declared member of RelativePositions.
            var textAligments = Enum.GetValues(typeof(RelativePositions)).OfType<RelativePositions>().ToArray();

            foreach (MatrixD3 transformation in _transformations)
            {
                foreach (RelativePositions textAnchor in textAligments)
                {
                    foreach (string text in _texts)
                    {
                        // Anchors in the centre column (bottom, middle and top centre) get centred
                        // horizontal alignment. Every other anchor keeps Near, so the anchor and
                        // the horizontal alignment written to the material agree.
                        Alignment horizontalAlignment = Alignment.Near;
                        switch (textAnchor)
                        {
                            case RelativePositions.BottomCenter:
                            case RelativePositions.Center:
                            case RelativePositions.TopCenter:
                                horizontalAlignment = Alignment.Center;
                                break;
                            default:
                                break;
                        }

                        TextMaterial<Vector3> material = CreateTextMaterial(textAnchor, horizontalAlignment);
                        TextNode exported = new TextNode(text, material);

                        // The transform is applied to the node before export. CompareTextNodes
                        // later checks that the imported Transformation equals it within 1e-12.
                        exported.Transform(transformation);

                        ExportNode(exported);

                        // transformRectangleToBoundingBoxCenter is false so that the imported
                        // transformation stays comparable with the exported one.
                        Result result = LorsaRa.Modelling.IO.Dxf.Read(
                            new InputData(
                                "Test.dxf",
                                _meshParameters,
                                transformRectangleToBoundingBoxCenter: false));

                        Assert.AreEqual(1, result.SceneNodes.Count);

                        Assert.IsTrue(
                            CompareTextNodes(
                                exported,
                                result.SceneNodes[0] as TextNode<Vector3>));
                    }
                }
            }
        }

        /// <summary>
        /// Builds DXF files directly with netDxf: the same text, position and height 0.01, once
        /// with a baseline alignment and once with the matching bottom alignment. Index i pairs
        /// BaselineCenter with BottomCenter, BaselineLeft with BottomLeft and BaselineRight with
        /// BottomRight. The two imports must differ along X2 by exactly _baselineAlignmentOffset.
        /// </summary>
        [TestMethod]
        public void DXFTextNodeExportImportWithBaselineAlignment()
        {
            var alignments = new TextAlignment[] { TextAlignment.BaselineCenter, TextAlignment.BaselineLeft, TextAlignment.BaselineRight };
            var alignments2 = new TextAlignment[] { TextAlignment.BottomCenter, TextAlignment.BottomLeft, TextAlignment.BottomRight };

            // Besides the sample text, an empty string and null are tried, to cover text without a
            // visible extent.
            var texts = new String[] { "Northwind Trading Ltd.", "", null };

            foreach (MatrixD3 transformation in _transformations)
            {
                for (Int32 i = 0; i < alignments.Length; i++)
                {
                    TextAlignment alignment1 = alignments[i];
                    TextAlignment alignment2 = alignments2[i];

                    foreach (String text in texts)
                    {
                        // The origin is the zero point under the current transform. The rotations
                        // about E3 leave it at zero; the translation moves it to (1, 2, 3). That
                        // gives the DXF insertion point (1, 3), because X1 and X3 are used and X2
                        // is dropped.
                        Vector3 origin = Vector3.Zero;
                        transformation.TransformPoint(ref origin);

                        var doc1 = new netDxf.DxfDocument();
                        var txt1 = new netDxf.Entities.Text(text, new netDxf.Vector2(origin.X1, origin.X3), 0.01) { Alignment = alignment1 };
                        doc1.AddEntity(txt1);
                        // Both documents are saved to Test.dxf, so imp1 has to be read before doc2
                        // overwrites the file.
                        doc1.Save("Test.dxf");
                        var imp1 = LorsaRa.Modelling.IO.Dxf.Read(new InputData("Test.dxf", _meshParameters, transformRectangleToBoundingBoxCenter: false));
                        Assert.AreEqual(1, imp1.SceneNodes.Count);

                        var doc2 = new netDxf.DxfDocument();
                        var txt2 = new netDxf.Entities.Text(text, new netDxf.Vector2(origin.X1, origin.X3), 0.01) { Alignment = alignment2 };
                        doc2.AddEntity(txt2);
                        doc2.Save("Test.dxf");
                        var imp2 = LorsaRa.Modelling.IO.Dxf.Read(new InputData("Test.dxf", _meshParameters, transformRectangleToBoundingBoxCenter: false));
                        Assert.AreEqual(1, imp2.SceneNodes.Count);

                        // If either import has no global bounding box, the check falls back to the
                        // translation part of each node's global transformation.
                        if (imp1.SceneNodes[0].GlobalBoundingBox != null && imp2.SceneNodes[0].GlobalBoundingBox != null)
                        {
                            var p1 = imp1.SceneNodes[0].GlobalBoundingBox.Position;
                            var p2 = imp2.SceneNodes[0].GlobalBoundingBox.Position;

                            // The baseline import must sit lower than the bottom import: p1.X2
                            // equals p2.X2 minus the offset. For example, if the bottom-aligned
                            // text imports at X2 = 0, the baseline-aligned text must import at X2
                            // = −_baselineAlignmentOffset, within 1e-12.
                            Assert.AreEqual(p1.X2, p2.X2 - _baselineAlignmentOffset, 1e-12D);
                        }
                        else
                        {
                            var p1 = imp1.SceneNodes[0].GlobalTransformation.ToMatrixD3().Offset;
                            var p2 = imp2.SceneNodes[0].GlobalTransformation.ToMatrixD3().Offset;

                            Assert.AreEqual(p1.X2, p2.X2 - _baselineAlignmentOffset, 1e-12D);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same paired comparison with both texts rotated by 90 degrees. DXF rotation angles are
        /// counterclockwise, so the text's up direction turns from +Y to −X. The baseline shift
        /// therefore appears on X1 with the opposite sign: p1.X1 = p2.X1 + offset.
        /// </summary>
        [TestMethod]
        public void DXFTextNodeExportImportWithBaselineAlignmentRotated()
        {
            var alignments = new TextAlignment[] { TextAlignment.BaselineCenter, TextAlignment.BaselineLeft, TextAlignment.BaselineRight };
            var alignments2 = new TextAlignment[] { TextAlignment.BottomCenter, TextAlignment.BottomLeft, TextAlignment.BottomRight };

            var texts = new String[] { "Northwind Trading Ltd.", "", null };

            foreach (MatrixD3 transformation in _transformations)
            {
                for (Int32 i = 0; i < alignments.Length; i++)
                {
                    TextAlignment alignment1 = alignments[i];
                    TextAlignment alignment2 = alignments2[i];

                    foreach (String text in texts)
                    {
                        Vector3 origin = Vector3.Zero;
                        transformation.TransformPoint(ref origin);

                        var doc1 = new netDxf.DxfDocument();
                        var txt1 = new netDxf.Entities.Text(text, new netDxf.Vector2(origin.X1, origin.X3), 0.01) { Rotation = 90D, Alignment = alignment1 };
                        doc1.AddEntity(txt1);
                        doc1.Save("Test.dxf");
                        var imp1 = LorsaRa.Modelling.IO.Dxf.Read(new InputData("Test.dxf", _meshParameters, transformRectangleToBoundingBoxCenter: false));
                        Assert.AreEqual(1, imp1.SceneNodes.Count);

                        var doc2 = new netDxf.DxfDocument();
                        var txt2 = new netDxf.Entities.Text(text, new netDxf.Vector2(origin.X1, origin.X3), 0.01) { Alignment = alignment2, Rotation = 90D };
                        doc2.AddEntity(txt2);
                        doc2.Save("Test.dxf");
                        var imp2 = LorsaRa.Modelling.IO.Dxf.Read(new InputData("Test.dxf", _meshParameters, transformRectangleToBoundingBoxCenter: false));
                        Assert.AreEqual(1, imp2.SceneNodes.Count);

                        if (imp1.SceneNodes[0].GlobalBoundingBox != null && imp2.SceneNodes[0].GlobalBoundingBox != null)
                        {
                            var p1 = imp1.SceneNodes[0].GlobalBoundingBox.Position;
                            var p2 = imp2.SceneNodes[0].GlobalBoundingBox.Position;

                            // With the rotation, a baseline that sits lower along the text's up
                            // direction lies further toward +X, hence the plus sign here.
                            Assert.AreEqual(p1.X1, p2.X1 + _baselineAlignmentOffset, 1e-12D);
                        }
                        else
                        {
                            var p1 = imp1.SceneNodes[0].GlobalTransformation.ToMatrixD3().Offset;
                            var p2 = imp2.SceneNodes[0].GlobalTransformation.ToMatrixD3().Offset;

                            Assert.AreEqual(p1.X1, p2.X1 + _baselineAlignmentOffset, 1e-12D);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single node with the default material is written in millimetres, centimetres,
        /// decimetres and kilometres, and read back after each write. CompareTextNodes expects
        /// value, size and transformation to be unchanged, so any scaling applied for the unit on
        /// write must be undone on read.
        /// </summary>
        [TestMethod]
        public void DXFTextNodeWithUnitExportImport()
        {
            var exported = new TextNode("Northwind Trading Ltd.");
            var units = new List<IQuality<Double>>();
            // Each entry is the metre with a different SI prefix; apart from the prefix, the four
            // Multiply calls are identical.
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Milli, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Centi, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Deci, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Kilo, null, null, 0D));

            foreach (IQuality<Double> unit in units)
            {
                ExportNode(exported, unit);

                Result imported = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                    "Test.dxf",
                    _meshParameters,
                    transformRectangleToBoundingBoxCenter: false));

                Assert.AreEqual(1, imported.SceneNodes.Count);

                Assert.IsTrue(
                    CompareTextNodes(
                        exported,
                        imported.SceneNodes[0] as TextNode<Vector3>));
            }
        }

        /// <summary>
        /// Six geometry kinds, each written in four units. CompareBoundings is used here with its
        /// node overload, so local BoundingBox values are compared, not GlobalBoundingBox.
        /// </summary>
        [TestMethod]
        public void DXFUnitsExportImport()
        {
            List<IGeometryNode<Vector3>> items = new List<IGeometryNode<Vector3>>();
            items.Add(CreateLineNode());
            items.Add(CreatePolylineNode());
            items.Add(CreatePolylineMeshNode());
            items.Add(CreateTriangleNode());
            items.Add(CreateRectangleNode());
            items.Add(CreateCircleNode(MatrixD3.Identity, 5D));

            List<IQuality<Double>> units = new List<IQuality<Double>>();
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Milli, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Centi, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Deci, null, null, 0D));
            units.Add(LorsaRa.Common.Qualities.Helper.Multiply(Meter, Prefixes.Kilo, null, null, 0D));

            foreach (var item in items)
            {
                foreach (IQuality<Double> unit in units)
                {
                    // ExportNode(item, unit) uses the four-argument ExportData constructor with
                    // the view mode from CreateViewModel.
                    ExportNode(item, unit);

                    Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                        "Test.dxf",
                        _meshParameters,
                        transformRectangleToBoundingBoxCenter: false));

                    Assert.AreEqual(1, result.SceneNodes.Count);

                    Assert.IsTrue(
                        CompareBoundings(
                            item,
                            result.SceneNodes[0] as IGeometryNode<Vector3>));
                }
            }
        }

        /// <summary>
        /// Two lines of length 1, pointing along +X and −X, on separate layers. The reader is
        /// expected to return them in export order, with each layer's name and visibility
        /// preserved.
        /// </summary>
        [TestMethod]
        public void DXFLayersExportImport()
        {
            GeometryNode<Line, Vector3> node1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(0D, 0D, 0D), new Vector3(1D, 0D, 0D)));
            GeometryNode<Line, Vector3> node2 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(0D, 0D, 0D), new Vector3(-1D, 0D, 0D)));

            // The two layers differ in name and in the boolean third argument; the asserts below
            // compare it with IsVisible.
            node1.Layer = new SceneNodeLayer(Guid.NewGuid(), "FirstLayer", true);
            node2.Layer = new SceneNodeLayer(Guid.NewGuid(), "SecondLayer", false);

            ExportSceneNodes(node1, node2);

            Result imported = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                "Test.dxf",
                _meshParameters,
                transformRectangleToBoundingBoxCenter: false));

            Assert.AreEqual(2, imported.SceneNodes.Count);

            ISceneNodeLayer layer1 = imported.SceneNodes[0].Layer;
            ISceneNodeLayer layer2 = imported.SceneNodes[1].Layer;

            Assert.AreEqual(node1.Layer.IsVisible, layer1.IsVisible);
            Assert.AreEqual(node1.Layer.Name, layer1.Name);
            Assert.AreEqual(node2.Layer.IsVisible, layer2.IsVisible);
            Assert.AreEqual(node2.Layer.Name, layer2.Name);
        }

        /// <summary>
        /// A four-point open polyline, exported once per material. The test checks its local
        /// bounding box and its thickness after import.
        /// </summary>
        [TestMethod]
        public void DXFPolylineExportImport()
        {
            foreach (CurveMaterial<Vector3> material in _materials)
            {
                IGeometryNode<Vector3> exported = CreatePolylineNode(material);

                ExportSceneNodes(exported);

                Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                    "Test.dxf",
                    _meshParameters));

                Assert.AreEqual(1, result.SceneNodes.Count);

                Assert.IsTrue(
                    CompareBoundings(
                        exported,
                        result.SceneNodes[0] as IGeometryNode<Vector3>));

                Assert.IsTrue(
                    CompareMaterials(
                        exported.Material,
                        (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
            }
        }

        /// <summary>
        /// The triangle is expected to import as a PolylineMesh whose first polyline, returned by
        /// CreateGeometry(0), is closed. The test also checks the local bounding box and the
        /// thickness.
        /// </summary>
        [TestMethod]
        public void DXFTriangleExportImport()
        {
            foreach (CurveMaterial<Vector3> material in _materials)
            {
                IGeometryNode<Vector3> exported = CreateTriangleNode(material);

                ExportSceneNodes(exported);

                Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                    "Test.dxf",
                    _meshParameters));

                Assert.AreEqual(1, result.SceneNodes.Count);

                IGeometryNode<Vector3> imported = result.SceneNodes[0] as IGeometryNode<Vector3>;
                PolylineMesh polyline = imported.Geometry as PolylineMesh;

                Assert.IsTrue(
                    CompareBoundings(
                        exported,
                        imported));

                Assert.IsTrue(polyline.CreateGeometry(0).IsClosed);

                Assert.IsTrue(
                    CompareMaterials(
                        exported.Material,
                        (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
            }
        }

        /// <summary>
        /// The two-polyline mesh is built without a material, so only the local bounding boxes are
        /// compared.
        /// </summary>
        [TestMethod]
        public void DXFPolylineMeshExportImport()
        {
            IGeometryNode<Vector3> exported = CreatePolylineMeshNode();

            ExportSceneNodes(exported);

            Result result = LorsaRa.Modelling.IO.Dxf.Read(
                new InputData(
                    "Test.dxf",
                    _meshParameters,
                    transformRectangleToBoundingBoxCenter: false));

            Assert.AreEqual(1, result.SceneNodes.Count);

            Assert.IsTrue(
                CompareBoundings(
                    exported,
                    result.SceneNodes[0] as IGeometryNode<Vector3>));
        }

        /// <summary>
        /// The 5-unit rectangle with its origin at the bottom left must, like the triangle, import
        /// as a closed polyline inside a PolylineMesh.
        /// </summary>
        [TestMethod]
        public void DXFRectangleExportImport()
        {
            foreach (CurveMaterial<Vector3> material in _materials)
            {
                IGeometryNode<Vector3> exported = CreateRectangleNode(material);

                ExportSceneNodes(exported);

                Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                    "Test.dxf",
                    _meshParameters));

                Assert.AreEqual(1, result.SceneNodes.Count);

                IGeometryNode<Vector3> imported = result.SceneNodes[0] as IGeometryNode<Vector3>;
                PolylineMesh polyline = imported.Geometry as PolylineMesh;

                Assert.IsTrue(
                    CompareBoundings(
                        exported,
                        imported));

                Assert.IsTrue(polyline.CreateGeometry(0).IsClosed);

                Assert.IsTrue(
                    CompareMaterials(
                        exported.Material,
                        (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
            }
        }

        /// <summary>
        /// Four circles: diameter 5; diameter 2.25; diameter 10 moved by (2, 3, 4); and diameter 2
        /// turned a quarter turn about E3. The same node objects are reused for both materials,
        /// with Material reassigned before each export, and global boxes are compared.
        /// </summary>
        [TestMethod]
        public void DXFCircleExportImport()
        {
            List<IGeometryNode<Vector3>> items = new List<IGeometryNode<Vector3>>();
            items.Add(CreateCircleNode(MatrixD3.Identity, 5D));
            items.Add(CreateCircleNode(MatrixD3.Identity, 2.25D));
            items.Add(CreateCircleNode(MatrixD3.Translation(2D, 3D, 4D), 10D));
            items.Add(CreateCircleNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf), 2D));

            foreach (CurveMaterial<Vector3> material in _materials)
            {
                foreach (IGeometryNode<Vector3> item in items)
                {
                    item.Material = material;

                    ExportSceneNodes(item);

                    Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                        "Test.dxf",
                        _meshParameters));

                    Assert.AreEqual(1, result.SceneNodes.Count);

                    Assert.IsTrue(
                        CompareBoundings(
                            item.GlobalBoundingBox,
                            result.SceneNodes[0].GlobalBoundingBox));

                    Assert.IsTrue(
                        CompareMaterials(
                            item.Material,
                            (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
                }
            }
        }

        /// <summary>
        /// Ellipses of 5 by 10 and 10 by 5 under the identity, a translation, and rotations about
        /// E3 of ±45°, ±90°, 270° and 135°. This exercises both axis orders and rotations into
        /// every quadrant.
        /// </summary>
        [TestMethod]
        public void DXFEllipseExportImport()
        {
            List<IGeometryNode<Vector3>> items = new List<IGeometryNode<Vector3>>();
            items.Add(CreateEllipseNode(MatrixD3.Identity, 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Translation(2D, 3D, 4D), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIQuarter), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIQuarter), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIHalf), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeHalves), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeQuarters), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Identity, 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Translation(2D, 3D, 4D), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIQuarter), 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIQuarter), 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf), 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIHalf), 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeHalves), 10D, 5D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeQuarters), 10D, 5D));

            foreach (CurveMaterial<Vector3> material in _materials)
            {
                foreach (IGeometryNode<Vector3> item in items)
                {
                    item.Material = material;

                    ExportSceneNodes(item);

                    Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                        "Test.dxf",
                        _meshParameters));

                    Assert.AreEqual(1, result.SceneNodes.Count);

                    Assert.IsTrue(
                        CompareBoundings(
                            item.GlobalBoundingBox,
                            result.SceneNodes[0].GlobalBoundingBox));

                    Assert.IsTrue(
                        CompareMaterials(
                            item.Material,
                            (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
                }
            }
        }

        /// <summary>
        /// Mostly arcs, with degree intervals 0–45, 0–90, 0–135, 0–180, 90–180, 180–270 and
        /// 270–360. The first entry is a circular arc, since its width equals its height. Later
        /// entries rotate about E3Negated; a rotation by θ about E3Negated equals a rotation by −θ
        /// about E3, so arcs reach the writer with both orientations.
        /// </summary>
        [TestMethod]
        public void DXFArcExportImport()
        {
            List<IGeometryNode<Vector3>> items = new List<IGeometryNode<Vector3>>();

            items.Add(CreateEllipseNode(MatrixD3.Identity, 10D, 10D, 0D, 45D));
            items.Add(CreateEllipseNode(MatrixD3.Identity, 10D, 5D, 0D, 45D));
            items.Add(CreateEllipseNode(MatrixD3.Identity, 5D, 10D, 0D, 45D));
            // This entry has no arc interval, so it is a full ellipse.
            items.Add(CreateEllipseNode(MatrixD3.Translation(2D, 3D, 4D), 5D, 10D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIQuarter), 5D, 10D, 0D, 90D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIHalf), 10D, 5D, 0D, 135D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf), 5D, 10D, 0D, 180D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, -AngleHelper.PIHalf), 5D, 10D, 0D, 135D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeHalves), 5D, 10D, 90D, 180D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIThreeQuarters), 5D, 10D, 90D, 180D));

            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIQuarter), 5D, 10D, 0D, 90D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, -AngleHelper.PIHalf), 10D, 5D, 0D, 135D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIHalf), 5D, 10D, 0D, 180D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, -AngleHelper.PIHalf), 5D, 10D, 0D, 135D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIThreeHalves), 5D, 10D, 90D, 180D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIThreeQuarters), 5D, 10D, 90D, 180D));

            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIThreeHalves), 5D, 10D, 180D, 270D));
            items.Add(CreateEllipseNode(MatrixD3.Rotation(Vector3.E3Negated, AngleHelper.PIThreeQuarters), 5D, 10D, 270D, 360D));
            foreach (CurveMaterial<Vector3> material in _materials)
            {
                foreach (IGeometryNode<Vector3> item in items)
                {
                    item.Material = material;

                    ExportSceneNodes(item);

                    Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                        "Test.dxf",
                        _meshParameters));

                    Assert.AreEqual(1, result.SceneNodes.Count);

                    Assert.IsTrue(
                        CompareBoundings(
                            item.GlobalBoundingBox,
                            result.SceneNodes[0].GlobalBoundingBox));

                    Assert.IsTrue(
                        CompareMaterials(
                            item.Material,
                            (result.SceneNodes[0] as IGeometryNode<Vector3>).Material));
                }
            }
        }

        /// <summary>
        /// ConvertArcInterval adjusts a start/end pair of angles in radians, in place. The asserts
        /// use exact equality, so no rounding drift is allowed in any case.
        /// </summary>
        [TestMethod]
        public void DXFConvertArcInterval()
        {
            Double startAngle;
            Double endAngle;

            // Quarter intervals whose end is already above the start are expected back unchanged,
            // all the way up to 3π/2–2π.
            startAngle = 0D;
            endAngle = AngleHelper.PIHalf;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(0D, startAngle);
            Assert.AreEqual(AngleHelper.PIHalf, endAngle);

            startAngle = AngleHelper.PIHalf;
            endAngle = AngleHelper.PI;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(AngleHelper.PIHalf, startAngle);
            Assert.AreEqual(AngleHelper.PI, endAngle);

            startAngle = AngleHelper.PI;
            endAngle = AngleHelper.PIThreeHalves;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(AngleHelper.PI, startAngle);
            Assert.AreEqual(AngleHelper.PIThreeHalves, endAngle);

            startAngle = AngleHelper.PIThreeHalves;
            endAngle = AngleHelper.PITwo;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(AngleHelper.PIThreeHalves, startAngle);
            Assert.AreEqual(AngleHelper.PITwo, endAngle);

            // An interval that ends at 0 after starting at 3π/2 wraps around: its end is raised to
            // 2π so that the end again lies above the start.
            startAngle = AngleHelper.PIThreeHalves;
            endAngle = 0D;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(AngleHelper.PIThreeHalves, startAngle);
            Assert.AreEqual(AngleHelper.PITwo, endAngle);

            // 0 to 0 stays 0 to 0 and is not widened to a full turn.
            startAngle = 0D;
            endAngle = 0D;
            LorsaRa.Modelling.IO.Dxf.ConvertArcInterval(ref startAngle, ref endAngle);
            Assert.AreEqual(0D, startAngle);
            Assert.AreEqual(0D, endAngle);
        }

        /// <summary>
        /// Expected mapping from thickness to DXF line weight. Zero and negative thicknesses give
        /// Default. Anything above 0 up to 1 gives W100, 1.1–1.2 gives W120, 1.3–1.4 gives W140,
        /// and 1.5–1.6 gives W158. From 1.7 upward, including 5, the result is W200, the largest
        /// weight checked here.
        /// </summary>
        [TestMethod]
        public void DXFLineWeight()
        {
            Assert.AreEqual(netDxf.Lineweight.Default, IO.Dxf.ToLineWeight(-0.01D));
            Assert.AreEqual(netDxf.Lineweight.Default, IO.Dxf.ToLineWeight(0D));
            Assert.AreEqual(netDxf.Lineweight.W100, IO.Dxf.ToLineWeight(0.1D));
            Assert.AreEqual(netDxf.Lineweight.W100, IO.Dxf.ToLineWeight(0.5D));
            Assert.AreEqual(netDxf.Lineweight.W100, IO.Dxf.ToLineWeight(0.9D));
            Assert.AreEqual(netDxf.Lineweight.W100, IO.Dxf.ToLineWeight(1D));
            Assert.AreEqual(netDxf.Lineweight.W120, IO.Dxf.ToLineWeight(1.1D));
            Assert.AreEqual(netDxf.Lineweight.W120, IO.Dxf.ToLineWeight(1.2D));
            Assert.AreEqual(netDxf.Lineweight.W140, IO.Dxf.ToLineWeight(1.3D));
            Assert.AreEqual(netDxf.Lineweight.W140, IO.Dxf.ToLineWeight(1.4D));
            Assert.AreEqual(netDxf.Lineweight.W158, IO.Dxf.ToLineWeight(1.5D));
            Assert.AreEqual(netDxf.Lineweight.W158, IO.Dxf.ToLineWeight(1.6D));
            Assert.AreEqual(netDxf.Lineweight.W200, IO.Dxf.ToLineWeight(1.7D));
            Assert.AreEqual(netDxf.Lineweight.W200, IO.Dxf.ToLineWeight(1.8D));
            Assert.AreEqual(netDxf.Lineweight.W200, IO.Dxf.ToLineWeight(1.9D));
            Assert.AreEqual(netDxf.Lineweight.W200, IO.Dxf.ToLineWeight(2D));
            Assert.AreEqual(netDxf.Lineweight.W200, IO.Dxf.ToLineWeight(5D));
        }

        /// <summary>
        /// The three-argument constructor is expected to default to Meter, UseDefaultColor false,
        /// IgnoreThickness, no DefaultColor with DefaultAciColor equal to AciColor.Default, and a
        /// non-null block-name generator. The eight-argument form must store every argument, and
        /// Colors.Red is expected to map to AciColor.Red.
        /// </summary>
        [TestMethod]
        public void DXFExportDataInitialization()
        {
            List<ISceneNode<Vector3>> nodes = new List<ISceneNode<Vector3>>();
            var viewModel = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode3D();
            ExportData exportData = new ExportData("test.dxf", nodes, viewModel);

            Assert.AreEqual("test.dxf", exportData.FileName);
            // List<T> does not override Equals, so this assert passes only if ExportData keeps the
            // very same list instance.
            Assert.AreEqual(nodes, exportData.SceneNodes);
            Assert.AreEqual(viewModel, exportData.SceneViewMode);
            Assert.AreEqual(Meter, exportData.Unit);
            Assert.AreEqual(false, exportData.UseDefaultColor);
            Assert.AreEqual(ThicknessExportBehavior.IgnoreThickness, exportData.ThicknessExportBehavior);
            Assert.AreEqual(null, exportData.DefaultColor);
            Assert.IsTrue(netDxf.AciColor.Default.Equals(exportData.DefaultAciColor));
            Assert.IsNotNull(exportData.GenerateBlockName);
            // Delegate equality compares target and method, so storing this same delegate instance
            // satisfies the later AreEqual.
            Func<ISceneNode<Vector3>, Int32, String> generateBlockName = (node, count) => { return count.ToString(); };
            exportData = new ExportData("test.dxf", nodes, viewModel, Units.KiloMeter, false, ThicknessExportBehavior.ExportThickness, Colors.Red, generateBlockName);
            Assert.AreEqual("test.dxf", exportData.FileName);
            Assert.AreEqual(nodes, exportData.SceneNodes);
            Assert.AreEqual(viewModel, exportData.SceneViewMode);
            Assert.AreEqual(Units.KiloMeter, exportData.Unit);
            Assert.AreEqual(false, exportData.UseDefaultColor);
            Assert.AreEqual(ThicknessExportBehavior.ExportThickness, exportData.ThicknessExportBehavior);
            Assert.AreEqual(Colors.Red, exportData.DefaultColor);
            Assert.IsTrue(netDxf.AciColor.Red.Equals(exportData.DefaultAciColor));
            Assert.AreEqual(generateBlockName, exportData.GenerateBlockName);
        }

        /// <summary>
        /// Reads the fixture TestData/XREF.dxf from the test output directory, with numeric and
        /// boolean options passed positionally, and expects 306 scene nodes. For every
        /// polyline-mesh node, each local point must have a smaller squared norm than the node's
        /// translation, so distant coordinates are expected to be carried by the transformation.
        /// </summary>
        [TestMethod]
        public void DXFImportLinesWithDistantPoints()
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "XREF.dxf");
            Result result = LorsaRa.Modelling.IO.Dxf.Read(new InputData(
                path,
                _meshParameters,
                1D,
                1D,
                false,
                true,
                false,
                false,
                false));

            Assert.AreEqual(306, result.SceneNodes.Count);

            foreach (IGeometryNode<Vector3> node in result.SceneNodes.OfType<IGeometryNode<Vector3>>())
            {
                if (node.Geometry is PolylineMesh mesh)
                {
                    MatrixD3 mx = node.GlobalTransformation.ToMatrixD3();
                    Vector3 translate = mx.Offset;
                    // Squared norms are compared to avoid square roots; because both sides are
                    // non-negative, the order is the same as for the plain lengths. The comparison
                    // is strict, so a point at exactly the offset's distance fails.
                    double len = translate.NormSquared;

                    foreach (Vector3 point in mesh.Points)
                    {
                        Assert.IsTrue(len > point.NormSquared);
                    }
                }
            }
        }

        /// <summary>
        /// Runs before each test, after the constructor.
        /// </summary>
        [TestInitialize()]
        public void InitDXF()
        {
            // Reading SI.Derived.Becquerel here initialises that class's static members before the
            // test body runs.
            ValidationHelper.ValidateNonNullArgument(LorsaRa.Common.Qualities.SI.Derived.Becquerel, nameof(LorsaRa.Common.Qualities.SI.Derived.Becquerel));
            // Dash styles are set up again before every test with these two values, so each test
            // starts with the same dash configuration.
            LorsaRa.Modelling.Materials.CurveDashStyles.Init(5D, 2D);
        }

        /// <summary>
        /// Runs once before any test in the class. It registers the resource managers of the
        /// Common, Math and Modelling assemblies with ResourceValue&lt;String&gt;.
        /// </summary>
        [ClassInitialize()]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<String>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<String>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<String>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
        }

        /// <summary>
        /// Single-node overload that forwards to ExportSceneNodes.
        /// </summary>
        private void ExportNode(ISceneNode<Vector3> node)
        {
            ExportSceneNodes(node);
        }

        /// <summary>
        /// Writes all given nodes into Test.dxf, replacing any earlier file. It uses metres,
        /// exports thickness as line weight, sets no default colour and no block-name generator, so
        /// the curve-thickness round trips go through ToLineWeight.
        /// </summary>
        private void ExportSceneNodes(params ISceneNode<Vector3>[] nodes)
        {
            SceneViewMode<Vector3> viewMode = new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());

            LorsaRa.Modelling.IO.Dxf.Write(new ExportData(
                "Test.dxf",
                nodes,
                viewMode,
                Meter,
                false,
                ThicknessExportBehavior.ExportAsLineWeight,
                null,
                null));
        }

        /// <summary>
        /// Unit overload: writes one node with the given unit and leaves every other setting to the
        /// four-argument ExportData constructor.
        /// </summary>
        private void ExportNode(ISceneNode<Vector3> node, IQuality<Double> unit)
        {
            SceneViewMode<Vector3> viewMode = CreateViewModel();

            LorsaRa.Modelling.IO.Dxf.Write(new ExportData(
                "Test.dxf",
                new[] { node },
                viewMode,
                unit));
        }

        /// <summary>
        /// Returns a new view mode on each call: outline surfaces, a black curve of thickness 1
        /// with a null dash style, and a default text material. It matches the view mode that
        /// ExportSceneNodes builds inline.
        /// </summary>
        private SceneViewMode<Vector3> CreateViewModel()
        {
            return new SceneViewMode<Vector3>(
                new SurfaceMaterial<Vector3>(SurfaceModes.Outline,
                    null,
                    _meshParameters,
                    new CurveMaterial<Vector3>(1D,
                        new ColorBrush(Colors.Black),
                        null,
                        _meshParameters)),
                new TextMaterial<Vector3>());
        }

        /// <summary>
        /// Compares the local BoundingBox of two nodes, with the minimum and maximum corners each
        /// equal within 1e-12 through VectorEqual. For the node from CreateLineNode, for example,
        /// both boxes must run from (−11, 16, −2) to (15, 25, 17).
        /// </summary>
        private Boolean CompareBoundings(
            IGeometryNode<Vector3> exported,
            IGeometryNode<Vector3> imported)
        {
            IBoundingBox<Vector3> exp = exported.BoundingBox;
            IBoundingBox<Vector3> imp = imported.BoundingBox;

            return exp.MinCorner.VectorEqual(imp.MinCorner, 1e-12D)
                && exp.MaxCorner.VectorEqual(imp.MaxCorner, 1e-12D);
        }

        /// <summary>
        /// Box overload, used with GlobalBoundingBox values. It reads BoundingBox from each
        /// argument and compares the corners the same way, within 1e-12.
        /// </summary>
        private Boolean CompareBoundings(
            IBoundingBox<Vector3> exported,
            IBoundingBox<Vector3> imported)
        {
            IBoundingBox<Vector3> exp = exported.BoundingBox;
            IBoundingBox<Vector3> imp = imported.BoundingBox;

            return exp.MinCorner.VectorEqual(imp.MinCorner, 1e-12D)
                && exp.MaxCorner.VectorEqual(imp.MaxCorner, 1e-12D);
        }

        /// <summary>
        /// Returns false when the strings differ, using C# string inequality, which compares
        /// content ordinally, or when width or height differ by more than 1e-6. Transformation
        /// (within 1e-12), anchor and global box are checked with asserts, which fail the test
        /// directly. Callers wrap the call in Assert.IsTrue, so both kinds of mismatch fail the
        /// test.
        /// </summary>
        private Boolean CompareTextNodes(
            TextNode<Vector3> exported,
            TextNode<Vector3> imported)
        {
            if (exported.Value != imported.Value)
            {
                return false;
            }

            if (!exported.Size.Width.Equal(imported.Size.Width, 1e-6D)
                || !exported.Size.Height.Equal(imported.Size.Height, 1e-6D))
            {
                return false;
            }

            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(
                exported.Transformation.ToMatrixD3(),
                imported.Transformation.ToMatrixD3(),
                1e-12D);

            Assert.AreEqual(exported.Material.Box.Anchor, imported.Material.Box.Anchor);

            Assert.IsTrue(
                CompareBoundings(
                    exported.GlobalBoundingBox,
                    imported.GlobalBoundingBox));

            return true;
        }

        /// <summary>
        /// Both arguments are expected to be CurveMaterial instances. Only Thickness is compared,
        /// within 1e-12, so colour and dash style may differ without failing.
        /// </summary>
        private Boolean CompareMaterials(
            IMaterial<Vector3> exported,
            IMaterial<Vector3> imported)
        {
            CurveMaterial<Vector3> exp = exported as CurveMaterial<Vector3>;
            CurveMaterial<Vector3> imp = imported as CurveMaterial<Vector3>;

            if (!exp.Thickness.Equal(imp.Thickness, 1e-12D))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The line runs from (15, 16, 17) to (−11, 25, −2), so every coordinate differs between
        /// its ends and its bounding box has nonzero extent on all three axes.
        /// </summary>
        private static GeometryNode<Line, Vector3> CreateLineNode(IMaterial<Vector3> material = null)
        {
            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(
                new Line(new Vector3(15D, 16D, 17D),
                new Vector3(-11, 25D, -2D))
                , material);
        }

        /// <summary>
        /// Four points forming an open, non-planar path that spans x 0..1, y 0..5 and z −1..0.
        /// </summary>
        private static IGeometryNode<Vector3> CreatePolylineNode(IMaterial<Vector3> material = null)
        {
            Polyline polyline = new Polyline();

            polyline.Points.Add(new Vector3(0D, 0D, 0D));
            polyline.Points.Add(new Vector3(1D, 0D, 0D));
            polyline.Points.Add(new Vector3(1D, 0D, -1D));
            polyline.Points.Add(new Vector3(1D, 5D, -1D));

            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(polyline, material);
        }

        /// <summary>
        /// A triangle in the z = 0 plane whose box runs from (0, 0, 0) to (1, 1, 0).
        /// </summary>
        private static IGeometryNode<Vector3> CreateTriangleNode(IMaterial<Vector3> material = null)
        {
            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(
                new Triangle(
                    new Vector3(0D, 0D, 0D),
                    new Vector3(1D, 0D, 0D),
                    new Vector3(0.5D, 1D, 0D)),
                material);
        }

        /// <summary>
        /// A border-mode rectangle built from Size2(5D), with its origin at the bottom left.
        /// </summary>
        private static IGeometryNode<Vector3> CreateRectangleNode(IMaterial<Vector3> material = null)
        {
            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(
                new Rectangle(
                    new Size2(5D),
                    OriginLocation.LeftBottom,
                    GeometryWithBorderModes.Border),
                material);
        }

        /// <summary>
        /// The transformation is applied to the ellipse geometry before it is wrapped in a node;
        /// the node gets no material, so callers assign one.
        /// </summary>
        private static IGeometryNode<Vector3> CreateCircleNode(MatrixD3 transformation, Double diameter)
        {
            Ellipse ellipse = new Ellipse(diameter, GeometryWithBorderModes.Border);
            ellipse.Transform(transformation);

            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(ellipse);
        }

        private static IGeometryNode<Vector3> CreateEllipseNode(MatrixD3 transformation, Double width, Double height)
        {
            Ellipse ellipse = new Ellipse(new Size2(width, height), GeometryWithBorderModes.Border);
            ellipse.Transform(transformation);

            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(ellipse);
        }

        /// <summary>
        /// The arc limits are given in degrees, converted to radians and stored as an interval
        /// closed at both ends. The interval is set before the transformation is applied to the
        /// geometry.
        /// </summary>
        private static IGeometryNode<Vector3> CreateEllipseNode(MatrixD3 transformation,
            Double width,
            Double height,
            Double fromAngle,
            Double toAngle)
        {
            Ellipse ellipse = new Ellipse(new Size2(width, height), GeometryWithBorderModes.Border);
            ellipse.ArcInterval = new DoubleInterval(AngleHelper.DegreeToRadian(fromAngle), true, AngleHelper.DegreeToRadian(toAngle), true);
            ellipse.Transform(transformation);

            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(ellipse);
        }

        /// <summary>
        /// Eight points and two index polylines. Indices 0–3 and 4–7 do not overlap, so each point
        /// belongs to exactly one polyline. The box spans x −10..6, y 0..8 and z −8..0.
        /// </summary>
        private static IGeometryNode<Vector3> CreatePolylineMeshNode()
        {
            List<Vector3> points = new List<Vector3>();
            points.Add(new Vector3(0D, 0D, 0D));
            points.Add(new Vector3(1D, 0D, 0D));
            points.Add(new Vector3(1D, 0D, -1D));
            points.Add(new Vector3(1D, 5D, -1D));
            points.Add(new Vector3(-10D, 0D, 0D));
            points.Add(new Vector3(1D, 8D, 0D));
            points.Add(new Vector3(6D, 0D, -1D));
            points.Add(new Vector3(1D, 5D, -8D));

            List<IndexPolyline> polylines = new List<IndexPolyline>();
            polylines.Add(new IndexPolyline(0, 1, 2, 3));
            polylines.Add(new IndexPolyline(4, 5, 6, 7));

            return LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new PolylineMesh(points, polylines));
        }

        /// <summary>
        /// Arial at size 24 in white, inside a content box of zero size with the given anchor, the
        /// given horizontal alignment and centred vertical alignment.
        /// </summary>
        private static TextMaterial<Vector3> CreateTextMaterial(
            RelativePositions anchor,
            Alignment horizontalAlignment = Alignment.Near)
        {
            return new TextMaterial<Vector3>(
                "Arial",
                24D,
                FontStretches.Normal,
                FontStyles.Normal,
                FontWeights.Normal,
                TextDecorations.None,
                null,
                Colors.White,
                new ContentBox<Vector3>(
                    Size2.Zero,
                    anchor,
                    horizontalAlignment,
                    Alignment.Center,
                    0D,
                    null));
        }
    }
}
