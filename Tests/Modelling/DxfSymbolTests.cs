/*
 * Tests that scheme symbols read from DXF as the program reads them, and that DXF written as the
 * export writes it reads back. ParseDxfContent reads a file into scene nodes and CollapseTo2D
 * turns a read geometry node into the flat polyline mesh the scheme uses. ConvertTo3D lifts 2D
 * scheme nodes into 3D nodes before they are written. The shared mesh parameters serve both
 * reading and writing. Tests that need a file write it to the temp folder under a fresh GUID name
 * and delete it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.IO;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using D2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using D3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;
using TextNode = LorsaRa.Modelling.Scene.Nodes.D3.TextNode;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace CalreLor.Tests.Modelling
{
    /// <summary>
    /// Scheme symbols read from DXF the way CalreLor.Core's ParseDxfContent and ConvertTo2D read them (Helper itself
    /// holds WPF fields, so it is followed here through the calls it makes), and DXF as DxfExport writes it.
    /// </summary>
    [TestClass]
    public class DxfSymbolTests
    {
        /// <summary>
        /// Shared by ParseDxfContent, the export test's materials and view mode, and the reads that
        /// check written files.
        /// </summary>
        private static readonly SurfaceMeshParameters<Vector3> _meshParameters =
            new SurfaceMeshParameters<Vector3>(new D3.UniformParametricCurveMesher(1), new D3.UniformParametricSurfaceMesher(1, false), 100);

        /// <summary>
        /// Runs once before the first test of the class and adds the resource managers of the three
        /// libraries as resource sets for ResourceValue&lt;string&gt;.
        /// </summary>
        [ClassInitialize]
        public static void RegisterResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
        }

        /// <summary>Dxf.Read with the arguments ParseDxfContent passes: unitless files in millimetres, blocks as groups, curves merged by material.</summary>
        internal static List<ISceneNode<Vector3>> ParseDxfContent(string file) =>
            Dxf.Read(new Dxf.InputData(file, _meshParameters, 0.001, LorsaRa.Common.Helper.MeterToWPFPoint, true, false, true, false, true)).SceneNodes;

        /// <summary>The 2D geometry ConvertTo2D makes of a geometry node: only I2DCollapsible geometry is accepted.</summary>
        internal static D2.PolylineMesh CollapseTo2D(IGeometryNode<Vector3> node)
        {
            // Turns the program's exception into a test failure with a message.
            Assert.IsInstanceOfType(node.Geometry, typeof(D3.I2DCollapsible), "ConvertTo2D throws for geometry that is not I2DCollapsible.");
            // The node's own transformation is not applied, so the points stay in the block's
            // frame. The cast assumes the collapsed geometry is a polyline mesh.
            return (D2.PolylineMesh)((D3.I2DCollapsible)node.Geometry).CreateNonTransformed2DEquivalent();
        }

        /// <summary>
        /// Checks the geometry and the attribute texts read from one inserted block.
        /// </summary>
        [TestMethod]
        public void SymbolBlockReadsIntoCurvesThatCollapseTo2DAndItsAttributeDefinitionsIntoTaggedTexts()
        {
            // A plain (R12) symbol in millimetres: a block of two lines, an arc and two attribute definitions,
            // inserted once with an attribute value, which is not read.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            // Each pair of lines is a DXF group code and its value, and the final empty string
            // ends the file with a newline. Block flag 70=2 marks a block with attribute
            // definitions, and INSERT flag 66=1 means ATTRIB records follow up to SEQEND. The arc
            // is centred at (0, -10.5) with radius 3.5 and runs from 90° to 270°, so it is the
            // left half circle from y -7 to -14 that joins the two lines' ends. In each ATTDEF,
            // code 2 is the tag, 1 the default value and 3 the prompt.
            File.WriteAllText(file, string.Join("\n",
                "0", "SECTION", "2", "BLOCKS",
                "0", "BLOCK", "8", "0", "2", "Q", "70", "2", "10", "0", "20", "0", "30", "0", "3", "Q",
                "0", "LINE", "8", "0", "10", "0", "20", "0", "30", "0", "11", "0", "21", "-7", "31", "0",
                "0", "LINE", "8", "0", "10", "0", "20", "-14", "30", "0", "11", "0", "21", "-21", "31", "0",
                "0", "ARC", "8", "0", "10", "0", "20", "-10.5", "30", "0", "40", "3.5", "50", "90", "51", "270",
                "0", "ATTDEF", "8", "0", "10", "5", "20", "-10.5", "30", "0", "40", "2.5", "1", "-Q?", "3", "Position", "2", "SYMBOL", "70", "0",
                "0", "ATTDEF", "8", "0", "10", "5", "20", "-14", "30", "0", "40", "2", "1", "Breaker", "3", "Description", "2", "DESCRIPTION", "70", "0", "72", "0", "11", "5", "21", "-14", "31", "0", "74", "3",
                "0", "ENDBLK", "8", "0",
                "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES",
                "0", "INSERT", "8", "0", "66", "1", "2", "Q", "10", "10", "20", "20", "30", "0",
                "0", "ATTRIB", "8", "0", "10", "15", "20", "9.5", "30", "0", "40", "2.5", "1", "-Q1", "2", "SYMBOL", "70", "0",
                "0", "SEQEND", "8", "0",
                "0", "ENDSEC", "0", "EOF", ""));
            // The finally block deletes the temporary file even when an assertion fails.
            try
            {
                // The single insert reads as exactly one top-level group node, named after the
                // block.
                var symbol = (LorsaRa.Modelling.Scene.Nodes.D3.GroupNode)ParseDxfContent(file).Single();
                Assert.AreEqual("Q", symbol.Name);

                // The two lines and the arc share a material: one node of three polylines, in metres.
                var curves = CollapseTo2D(symbol.Children.OfType<IGeometryNode<Vector3>>().Single());
                // There is one polyline per entity: two lines and an arc.
                Assert.AreEqual(3, curves.ChildrenIndexes.Count);
                // The arc's left-most point is x = -3.5 mm and the lowest line end is y = -21 mm.
                // Scaled by 0.001, these give -0.0035 m and -0.021 m. The insert point (10, 20)
                // does not appear because the geometry stays in block coordinates.
                Assert.AreEqual(-0.0035, curves.Points.Min(p => p.X1), 1e-9);
                Assert.AreEqual(-0.021, curves.Points.Min(p => p.X2), 1e-9);

                // Keyed by the attribute definition's tag. ToDictionary throws on a duplicate tag,
                // so this also checks that each tag is read once.
                var texts = symbol.Children.OfType<TextNode>().ToDictionary(t => (string)t.Tag);
                CollectionAssert.AreEquivalent(new[] { "SYMBOL", "DESCRIPTION" }, texts.Keys.ToArray());
                // The value is the definition's default, not the inserted attribute's -Q1.
                Assert.AreEqual("-Q?", texts["SYMBOL"].Value);
                Assert.AreEqual("Breaker", texts["DESCRIPTION"].Value);
                // The definition point (5, -10.5) mm becomes (0.005, -0.0105) m, again without the
                // insert offset.
                Assert.IsTrue(texts["SYMBOL"].Transformation.ToMatrixD3().Offset.VectorEqual(new Vector3(0.005, -0.0105, 0), 1e-9));
                // Code 74 holds an attribute definition's vertical alignment (3: top).
                Assert.AreEqual(RelativePositions.TopLeft, texts["DESCRIPTION"].Material.Box.Anchor);
            }
            finally
            {
                // Removes the file written above.
                File.Delete(file);
            }
        }

        /// <summary>
        /// The shipped general symbols, read as ProjectsViewModel and LoadGeneralSymbols read them: each top-level insert
        /// (or each file of the folder) is one symbol whose lines 1 mm below its top edge are its poles, one grid step
        /// (7 mm) apart, and whose top-most, then left-most corner is the first pole's end.
        /// </summary>
        [TestMethod]
        public void ShippedGeneralSymbolsReadIntoSymbolsOfOneAndThreePoles()
        {
            // The data files are read from the test's output folder.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "GeneralSymbols");
            var onePole = ParseDxfContent(Path.Combine(folder, "OnePoleSymbols.dxf"));
            var threePole = ParseDxfContent(Path.Combine(folder, "ThreePoleSymbols.dxf"));
            var files = Directory.GetFiles(Path.Combine(folder, "OnePoleSymbols"));

            // Names are compared as sets, so the order of the inserts does not matter.
            CollectionAssert.AreEquivalent(new[] { "Lamp", "Load", "Motor", "Socket" }, onePole.Select(s => s.Name).ToArray());
            CollectionAssert.AreEquivalent(new[] { "Load", "Motor", "Socket" }, threePole.Select(s => s.Name).ToArray());
            // Each of the four files in the folder is expected to hold exactly one symbol
            // (.Single() below).
            Assert.AreEqual(4, files.Length);
            // Pairs each symbol with its expected pole count: 1 for the one-pole file and the
            // folder's files, 3 for the three-pole file.
            foreach (var (symbol, poles) in onePole.Select(s => (s, 1)).Concat(threePole.Select(s => (s, 3)))
                .Concat(files.Select(f => (ParseDxfContent(f).Single(), 1))))
            {
                // Wraps each collapsed mesh in a 2D geometry node with no material, so that a 2D
                // bounding box and 2D intersections can be computed.
                var curves = symbol.Children.OfType<IGeometryNode<Vector3>>()
                    .Select(n => new LorsaRa.Modelling.Scene.Nodes.D2.GeometryNode<IGeometry<Vector2>>(CollapseTo2D(n), null)).ToList();
                // The bounding box over all of the symbol's curves.
                var box = new LorsaRa.Modelling.Scene.Nodes.D2.GroupNode(curves.ToArray()).GlobalBoundingBox;
                // The probe is a line along X through the box's top-right corner, moved 1 mm down.
                // Each pole crosses it once, at a tolerance of 1 mm.
                var start = box.MaxCorner;
                start.X2 -= 0.001;
                var crossings = new List<PointIntersection<Vector2>>();
                foreach (var curve in curves)
                    curve.Intersectable.IntersectionPoints(crossings, start, Vector2.E1, LineTypes.Line, 0.001);
                // One crossing per pole, with the symbol's name as the failure message.
                Assert.AreEqual(poles, crossings.Count, symbol.Name);
                // For three poles the crossings must lie at x = 0, 0.007 and 0.014 m. Rounding to
                // 9 decimals removes floating-point noise, and sorting removes the dependence on
                // curve order. Because x is absolute, the first pole must lie on x = 0.
                CollectionAssert.AreEqual(Enumerable.Range(0, poles).Select(i => 0.007 * i).ToArray(),
                    crossings.Select(c => System.Math.Round(c.Point.X1, 9)).OrderBy(x => x).ToArray(), symbol.Name);

                // Every vertex of every curve.
                var corners = curves.SelectMany(c => ((D2.PolylineMesh)c.Geometry).Points);
                // Takes the highest vertex (heights rounded to 9 decimals so that equal heights
                // tie), then the left-most of those. It must be the origin, so each symbol is
                // drawn with its first pole's end at (0, 0).
                var attach = corners.OrderByDescending(p => System.Math.Round(p.X2, 9)).ThenBy(p => p.X1).First();
                Assert.IsTrue(attach.VectorEqual(Vector2.Zero, 1e-9), symbol.Name);
            }
        }

        /// <summary>
        /// The motor's text height survives the conversion from millimetres to WPF points.
        /// </summary>
        [TestMethod]
        public void ShippedMotorSymbolsTextKeepsItsDrawnHeight()
        {
            // Motor.dxf, drawn in millimetres: an "M" 3.5 high in a circle about 10 wide.
            var motor = ParseDxfContent(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "GeneralSymbols", "OnePoleSymbols", "Motor.dxf")).Single();
            // Exactly one text node in the symbol.
            var text = motor.Children.OfType<TextNode>().Single();
            Assert.AreEqual("M", text.Value);
            // 3.5 mm, about 13.2 WPF points.
            Assert.AreEqual(0.0035, text.Material.Size * LorsaRa.Common.Helper.WPFPointToMeter, 1e-9);
        }

        /// <summary>
        /// Writes a translated group and checks the DXF record structure and the round trip.
        /// </summary>
        [TestMethod]
        public void DxfAsDxfExportWritesItGivesEveryRecordAHandleAndOwnerAndReadsBack()
        {
            // DxfExport writes millimetres, polylines as LWPOLYLINE with their width, and a group as a block insert.
            var material = new CurveMaterial<Vector3>(0.5, new ColorBrush(Colors.Red), null, _meshParameters);
            // A 10 mm square. The index list returns to 0 to close it, yet only four distinct
            // points exist, and four are expected back.
            var square = new D3.PolylineMesh(new[] { new Vector3(0, 0, 0), new Vector3(0.01, 0, 0), new Vector3(0.01, 0.01, 0), new Vector3(0, 0.01, 0) }, new IndexPolyline(0, 1, 2, 3, 0));
            // The group holds the square and a text, and its name Q1 is expected back as the read
            // group's name.
            var group = new LorsaRa.Modelling.Scene.Nodes.D3.GroupNode(NodeHelper.Node3D(square, material), new TextNode("Q1", new TextMaterial<Vector3>("Arial", 0.005))) { Name = "Q1" };
            // (0.1, 0.2) m, which is (100, 200) mm in the file, is expected back as the read
            // group's offset.
            group.Transform(MatrixD3.Translation(0.1, 0.2, 0));
            var viewMode = new SceneViewMode<Vector3>(new SurfaceMaterial<Vector3>(SurfaceModes.Outline, null, _meshParameters, material), new TextMaterial<Vector3>());
            // A millimetre unit built from the metre and the milli prefix, passed to Dxf.Write as
            // the output unit.
            var millimetre = LorsaRa.Common.Qualities.Helper.Multiply(SI.Base.Meter, SI.Prefixes.Milli, null, null, 0D);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            try
            {
                Dxf.Write(new Dxf.ExportData(file, new ISceneNode<Vector3>[] { group }, viewMode, millimetre, false, Dxf.ThicknessExportBehavior.PolylinePolylines));

                // Every record after the header carries a unique handle below $HANDSEED and its owner (R13 and later).
                var lines = File.ReadAllLines(file).Select(l => l.Trim()).ToArray();
                // Header values follow their variable name after one group-code line, hence + 2.
                Assert.AreEqual("AC1021", lines[Array.IndexOf(lines, "$ACADVER") + 2]);
                // The handle seed is hexadecimal, as every handle is.
                int seed = int.Parse(lines[Array.IndexOf(lines, "$HANDSEED") + 2], NumberStyles.HexNumber);
                var handles = new HashSet<int>();
                // Starts on the code line after the CLASSES value and walks code/value pairs, so i
                // always points at a group code.
                for (int i = Array.IndexOf(lines, "CLASSES") + 1; i + 1 < lines.Length; i += 2)
                {
                    // Only records that start with code 0 are checked. Section and table markers
                    // and EOF carry no handle.
                    if (lines[i] != "0" || new[] { "SECTION", "ENDSEC", "ENDTAB", "EOF" }.Contains(lines[i + 1]))
                        continue;
                    // A table names itself before its handle.
                    int j = lines[i + 1] == "TABLE" ? i + 4 : i + 2;
                    // Handles use code 5, or code 105 (used by DIMSTYLE records).
                    Assert.IsTrue(lines[j] == "5" || lines[j] == "105", lines[i + 1]);
                    int handle = int.Parse(lines[j + 1], NumberStyles.HexNumber);
                    // Each handle must be positive, below $HANDSEED and unique. HashSet.Add
                    // returns false on a duplicate.
                    Assert.IsTrue(handle > 0 && handle < seed && handles.Add(handle), lines[i + 1]);
                    // The owner reference (code 330) must directly follow the handle.
                    Assert.AreEqual("330", lines[j + 2], lines[i + 1]);
                }
                // These names must appear somewhere among the lines.
                CollectionAssert.IsSubsetOf(new[] { "BLOCK_RECORD", "*Model_Space", "*Paper_Space", "AcDbPolyline", "OBJECTS", "ACAD_GROUP" }, lines);

                // Read back with default input data rather than ParseDxfContent's arguments.
                var read = (LorsaRa.Modelling.Scene.Nodes.D3.GroupNode)Dxf.Read(new Dxf.InputData(file, _meshParameters)).SceneNodes.Single();
                Assert.AreEqual("Q1", read.Name);
                Assert.IsTrue(read.Transformation.ToMatrixD3().Offset.VectorEqual(new Vector3(0.1, 0.2, 0), 1e-9));
                var readSquare = read.Children.OfType<IGeometryNode<Vector3>>().Single();
                Assert.AreEqual(4, ((D3.PolylineMesh)readSquare.Geometry).Points.Count);
                // The polyline width of 0.5 survives the round trip.
                Assert.AreEqual(0.5, ((CurveMaterial<Vector3>)readSquare.Material).Thickness, 1e-9);
                Assert.AreEqual("Q1", read.Children.OfType<TextNode>().Single().Value);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The 3D node CalreLor.Core.Helper.ConvertTo3D makes of a scheme's geometry or text node (its calls, for the materials used here).</summary>
        private static ISceneNode<Vector3> ConvertTo3D(ISceneNode<Vector2> node, SurfaceMeshParameters<Vector3> meshParameters)
        {
            // Copies a 2D curve material into 3D with the given mesh parameters.
            CurveMaterial<Vector3> Curve(CurveMaterial<Vector2> c) => new CurveMaterial<Vector3>(c.Thickness, c.Fill, c.Style, meshParameters);
            ISceneNode<Vector3> result;
            // Text nodes keep every material field and their content box. The last argument of
            // both the box and the material is null.
            if (node is LorsaRa.Modelling.Scene.Nodes.D2.TextNode text)
            {
                var m = text.Material;
                var box = new ContentBox<Vector3>(m.Box.Size, m.Box.Anchor, m.Box.HorizontalAlignment, m.Box.VerticalAlignment, m.Box.Padding, null);
                result = new TextNode(text.Value, new TextMaterial<Vector3>(m.Family, m.Size, m.Stretch, m.Style, m.Weight, m.Decoration, null, m.Color, box));
            }
            else
            {
                // Every other node must be a geometry node, or this cast throws.
                var geometryNode = (IGeometryNode<Vector2>)node;
                Assert.IsInstanceOfType(geometryNode.Geometry, typeof(D2.I3DExpandable), "ConvertTo3D throws for geometry that is not I3DExpandable.");
                // A surface material keeps its mode, its fill and its wire. Any other material
                // must be a curve material, or the cast throws.
                IMaterial<Vector3> material = geometryNode.Material is SurfaceMaterial<Vector2> surface
                    ? new SurfaceMaterial<Vector3>(surface.Mode, surface.Fill, meshParameters, Curve(surface.Wire)) : (IMaterial<Vector3>)Curve((CurveMaterial<Vector2>)geometryNode.Material);
                result = NodeHelper.Node3D(((D2.I3DExpandable)geometryNode.Geometry).CreateNonTransformed3DEquivalent(), material);
            }
            // The 2D linear part goes into the upper-left 2×2 of an identity 3D matrix, and the
            // offset gets z = 0. For example, the translation (0.05, 0.04) becomes the offset
            // (0.05, 0.04, 0).
            var t = node.Transformation.ToMatrixD2();
            var t3 = MatrixD3.Identity;
            t3.M11 = t.M11; t3.M12 = t.M12; t3.M21 = t.M21; t3.M22 = t.M22;
            t3.Translate(new Vector3(t.Offset, 0d));
            result.Transformation = t3;
            return result;
        }

        /// <summary>
        /// Writes a converted scheme and checks the text height and the outline's extent.
        /// </summary>
        [TestMethod]
        public void SchemeWithRectangleExportsAsDxfExportDoesWithTextHeightsInMillimetres()
        {
            // The program's mesh parameters and DxfExportViewMode (CalreLor.Core.Helper.SetMeshParameters).
            var mesher = D3.SimpleMesher.FixedCount(50, 1d);
            // Both meshers cut curves into a fixed count of 50, and only the position channel is
            // declared.
            var meshParameters = new SurfaceMeshParameters<Vector3>(mesher, mesher, new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position), new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position), 100d);
            var mesher2D = D2.SimpleMesher.FixedCount(50, 1d);
            var meshParameters2D = new SurfaceMeshParameters<Vector2>(mesher2D, mesher2D, new ChannelSetDeclaration<Vector2>(CommonChannelsD2.Position), new ChannelSetDeclaration<Vector2>(CommonChannelsD2.Position), 25d);
            var viewMode = new SceneViewMode<Vector3>(new SurfaceMaterial<Vector3>(SurfaceModes.FillAndWire, null, meshParameters,
                new CurveMaterial<Vector3>(1d, new ColorBrush(Colors.White), null, meshParameters)), new TextMaterial<Vector3>("Arial", 22d, Colors.White));

            // A scheme's rectangle (as the custom product symbol draws it), a red line and a 10 pt text (Helper.CreateTextMaterial).
            var wire = new CurveMaterial<Vector2>(1d, new ColorBrush(Colors.White), null, meshParameters2D);
            // A 20 × 10 mm rectangle centred on its origin.
            var rectangle = NodeHelper.Node2D(new D2.Rectangle(0.02, 0.01, OriginLocation.Center), new SurfaceMaterial<Vector2>(SurfaceModes.Fill, new ColorBrush(Colors.White), meshParameters2D, wire));
            // Moved to (0.05, 0.04), the rectangle spans x 0.04..0.06 and y 0.035..0.045, the
            // bounds asserted after reading.
            rectangle.Transform(MatrixD2.Translation(0.05, 0.04));
            // Runs up from the middle of the rectangle's top edge. As a two-point mesh, it is not
            // taken for the four-point outline below.
            var line = NodeHelper.Node2D(new D2.Line(new Vector2(0.05, 0.045), new Vector2(0.05, 0.08)), new CurveMaterial<Vector2>(2d, new ColorBrush(Colors.Red), null, meshParameters2D));
            var text = new LorsaRa.Modelling.Scene.Nodes.D2.TextNode("-Q1", new TextMaterial<Vector2>("Arial", 10d, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal,
                TextDecorations.None, null, Colors.White, new ContentBox<Vector2>(Size2.Zero, RelativePositions.Center, Alignment.Near, Alignment.Near, 0d, null)));
            // Puts the text to the right of the rectangle.
            text.Transform(MatrixD2.Translation(0.07, 0.04));
            var scene = new SceneNode<Vector2>();
            scene.Children.Add(rectangle);
            scene.Children.Add(line);
            scene.Children.Add(text);

            var millimetre = LorsaRa.Common.Qualities.Helper.Multiply(SI.Base.Meter, SI.Prefixes.Milli, null, null, 0D);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            try
            {
                // Each of the scene's nodes goes through ConvertTo3D before writing.
                var nodes = scene.Children.Select(n => ConvertTo3D(n, meshParameters)).ToArray();
                Dxf.Write(new Dxf.ExportData(file, nodes, viewMode, millimetre, false, Dxf.ThicknessExportBehavior.PolylinePolylines, Colors.White));

                // Read with a text scale of 1, a text's size is its height in metres: 10 pt (1/96 inch each) is 2.65 mm.
                var read = Dxf.Read(new Dxf.InputData(file, _meshParameters, textScale: 1)).SceneNodes;
                var readText = read.OfType<TextNode>().Single();
                Assert.AreEqual("-Q1", readText.Value);
                // 10 × 0.0254 / 96 = 0.0026458 m.
                Assert.AreEqual(10 * 0.0254 / 96, readText.Material.Size, 1e-9);
                // Exactly one read mesh may have four points: the rectangle's outline.
                var outline = read.OfType<IGeometryNode<Vector3>>().Select(n => (D3.PolylineMesh)n.Geometry).Single(m => m.Points.Count == 4);
                Assert.AreEqual(0.04, outline.Points.Min(p => p.X1), 1e-9);
                Assert.AreEqual(0.06, outline.Points.Max(p => p.X1), 1e-9);
                Assert.AreEqual(0.035, outline.Points.Min(p => p.X2), 1e-9);
                Assert.AreEqual(0.045, outline.Points.Max(p => p.X2), 1e-9);
            }
            finally
            {
                // Removes the exported file.
                File.Delete(file);
            }
        }
    }
}
