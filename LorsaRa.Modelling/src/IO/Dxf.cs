/*
 * Converts between DXF drawings, loaded and saved through netDxf, and 3D scene nodes, scaling
 * between drawing units and metres with the $INSUNITS table. Read hands the model entities to a
 * Reader, which recurses into block inserts, flattens curve entities into point chains and gathers
 * chains with equal material keys into polyline mesh nodes. Texts, circles and ellipses outside
 * inserts, and inserts themselves become nodes of their own, and the Reader caches materials and
 * layers for the whole read. Write walks the scene nodes depth first through a Writer that emits
 * lines, ellipses, polylines and texts into the model, or into blocks for nodes with children,
 * caching layers and block names. Both directions share the Placement, Decompose and Ocs helpers,
 * whose matrices keep the translation in the fourth row, so a product a * b applies a first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using N = netDxf;
using NE = netDxf.Entities;
using GroupNode = LorsaRa.Modelling.Scene.Nodes.D3.GroupNode;
using TextNode = LorsaRa.Modelling.Scene.Nodes.D3.TextNode;

namespace LorsaRa.Modelling.IO
{
    /// <summary>
    /// Reads DXF files into scene nodes and writes scene nodes as DXF files. Scene coordinates are
    /// metres; curves come back as polyline meshes, texts as text nodes (attribute definitions
    /// tagged with their tags), block inserts as group nodes and layers as scene node layers.
    /// </summary>
    public static class Dxf
    {
        /// <summary>
        /// Flattening density for arcs, circles and ellipses: a full turn gives 72 segments of 5
        /// degrees each, and a partial sweep gets its share rounded up, as Segments computes.
        /// </summary>
        private const int _segmentsPerTurn = 72;

        /// <summary>Drawing units per metre, indexed by the DXF $INSUNITS code (0 = unitless).</summary>
        private static readonly double[] _unitsPerMeter =
        {
            0, 1 / 0.0254, 1 / 0.3048, 1 / 1609.344, 1000, 100, 1, 0.001, 1 / 2.54e-8, 1 / 2.54e-5, 1 / 0.9144, 1e10, 1e9, 1e6, 10, 0.1, 0.01, 1e-9,
            1 / 1.495978707e11, 1 / 9.4607304725808e15, 1 / 3.0856775814913673e16
        };

        /// <summary>
        /// Add in WriteGeometry handles the first three; PolylinePolylines gets the default weight
        /// there and carries the thickness only as the width of lightweight polylines written for
        /// chains whose points share one Z.
        /// </summary>
        public enum ThicknessExportBehavior
        {
            /// <summary>Curves keep the default line weight.</summary>
            IgnoreThickness,
            /// <summary>The curve thickness (millimetres) becomes the entity thickness.</summary>
            ExportThickness,
            /// <summary>The curve thickness (millimetres) becomes the nearest line weight at or above it.</summary>
            ExportAsLineWeight,
            /// <summary>Curves in the XY plane become polylines whose width is the curve thickness (millimetres).</summary>
            PolylinePolylines
        }

        /// <summary>
        /// Immutable options of one Read; Read uses Scale only when the file's $INSUNITS code lies
        /// outside 1 to 20.
        /// </summary>
        public class InputData
        {
            /// <param name="scale">Metres per drawing unit for files that declare no unit.</param>
            /// <param name="textScale">Font size per metre of text height; by default WPF points (1/96 inch) per metre, the unit of a text material's size.</param>
            /// <param name="importTexts">Whether texts are read.</param>
            /// <param name="transformRectangleToBoundingBoxCenter">Whether each geometry is moved so that its bounding box is centred on the origin, the offset going into the node's transformation.</param>
            /// <param name="importBlocks">Whether a block insert becomes a group node; otherwise its entities are placed directly.</param>
            /// <param name="importInvisible">Whether invisible entities are read (as hidden nodes).</param>
            /// <param name="mergeByMaterial">Whether the curves of one block (or of the model) that share a material become one node.</param>
            public InputData(string fileName, SurfaceMeshParameters<Vector3> meshParameters, double scale = 1, double textScale = 96 / 0.0254, bool importTexts = true,
                bool transformRectangleToBoundingBoxCenter = false, bool importBlocks = true, bool importInvisible = false, bool mergeByMaterial = true)
            {
                FileName = fileName;
                MeshParameters = meshParameters;
                Scale = scale;
                TextScale = textScale;
                ImportTexts = importTexts;
                TransformRectangleToBoundingBoxCenter = transformRectangleToBoundingBoxCenter;
                ImportBlocks = importBlocks;
                ImportInvisible = importInvisible;
                MergeByMaterial = mergeByMaterial;
            }

            public string FileName { get; }
            public SurfaceMeshParameters<Vector3> MeshParameters { get; }
            public double Scale { get; }
            /// <summary>
            /// Multiplied with a text height already converted to metres: a height of 0.01 m and
            /// the default 96/0.0254 (about 3779.5) give a font size of about 37.8.
            /// </summary>
            public double TextScale { get; }
            public bool ImportTexts { get; }
            public bool TransformRectangleToBoundingBoxCenter { get; }
            public bool ImportBlocks { get; }
            public bool ImportInvisible { get; }
            public bool MergeByMaterial { get; }
        }

        /// <summary>
        /// Immutable options of one Write; the Writer derives its drawing-units-per-metre scale
        /// from Unit.
        /// </summary>
        public class ExportData
        {
            /// <param name="unit">The drawing unit; null means metres.</param>
            /// <param name="useDefaultColor">Whether every entity takes the default colour instead of its material's.</param>
            /// <param name="defaultColor">The colour of entities without one; null gives the DXF default colour.</param>
            /// <param name="generateBlockName">Names the block of a node with children from the node and its 1-based block number.</param>
            public ExportData(string fileName, IList<ISceneNode<Vector3>> sceneNodes, ISceneViewMode<Vector3> sceneViewMode, IQuality<double> unit = null,
                bool useDefaultColor = false, ThicknessExportBehavior thicknessExportBehavior = ThicknessExportBehavior.IgnoreThickness, IColor defaultColor = null,
                Func<ISceneNode<Vector3>, int, string> generateBlockName = null)
            {
                FileName = fileName;
                SceneNodes = sceneNodes;
                SceneViewMode = sceneViewMode;
                // Metres give the Writer a scale of 1, which Write matches to $INSUNITS code 6,
                // the table entry equal to 1.
                Unit = unit ?? SI.Base.Meter;
                UseDefaultColor = useDefaultColor;
                ThicknessExportBehavior = thicknessExportBehavior;
                DefaultColor = defaultColor;
                // Computed once, so every entity without a colour of its own, or every entity at
                // all under UseDefaultColor, shares this ACI colour.
                DefaultAciColor = defaultColor == null ? N.AciColor.Default : ToAciColor(defaultColor);
                // The default ignores the block number, so nodes with equal names rely on
                // WriteNode appending $2, $3 and so on.
                GenerateBlockName = generateBlockName ?? ((node, index) => node.Name);
            }

            public string FileName { get; }
            public IList<ISceneNode<Vector3>> SceneNodes { get; }
            public ISceneViewMode<Vector3> SceneViewMode { get; }
            public IQuality<double> Unit { get; }
            public bool UseDefaultColor { get; }
            public ThicknessExportBehavior ThicknessExportBehavior { get; }
            public IColor DefaultColor { get; }
            public N.AciColor DefaultAciColor { get; }
            public Func<ISceneNode<Vector3>, int, string> GenerateBlockName { get; }
        }

        /// <summary>
        /// SceneNodes holds the top-level nodes in entity order; Layers holds every scene layer the
        /// Reader created, layer 0 never among them.
        /// </summary>
        public class Result
        {
            public List<ISceneNode<Vector3>> SceneNodes { get; } = new List<ISceneNode<Vector3>>();
            public List<ISceneNodeLayer> Layers { get; } = new List<ISceneNodeLayer>();
        }

        #region helpers

        /// <summary>
        /// The line weight for a thickness (millimetres): up to 1 mm W100, up to 1.2 W120, up to 1.4
        /// W140, up to 1.6 W158, above that W200; a thickness of zero or less gives the default weight.
        /// </summary>
        public static N.Lineweight ToLineWeight(double thickness)
        {
            // WriteGeometry passes 0 when a node has no curve material, which keeps the default
            // weight.
            if (thickness <= 0)
                return N.Lineweight.Default;
            // The first bracket the thickness fits wins, so 1.3 mm gives W140 and 5 mm gives W200.
            return thickness <= 1 ? N.Lineweight.W100 : thickness <= 1.2 ? N.Lineweight.W120 : thickness <= 1.4 ? N.Lineweight.W140
                : thickness <= 1.6 ? N.Lineweight.W158 : N.Lineweight.W200;
        }

        /// <summary>An arc whose end angle lies below its start angle gets the end lifted by a full turn.</summary>
        public static void ConvertArcInterval(ref double startAngle, ref double endAngle)
        {
            // Adds a single turn: start 300 and end 30 degrees (in radians) become a 90 degree
            // sweep; equal angles stay equal, which the ellipse handling in Chains and ReadEllipse
            // treats as a full turn.
            if (endAngle < startAngle)
                endAngle += 2 * System.Math.PI;
        }

        private static N.AciColor ToAciColor(IColor color)
        {
            // The first output of ToASRGB is discarded; only the sRGB channels are used.
            color.ToASRGB(out _, out ColorSRGB rgb);
            var indexed = new N.AciColor(N.AciColor.NearestIndex(rgb.R, rgb.G, rgb.B));
            // The nearest ACI index is kept only when its palette colour matches channel for
            // channel; any difference writes the exact RGB as a true colour, so the colour is not
            // shifted.
            return indexed.R == rgb.R && indexed.G == rgb.G && indexed.B == rgb.B ? indexed : new N.AciColor(rgb.R, rgb.G, rgb.B);
        }

        private static string ValidName(string name)
        {
            // Null or empty names become Default, so layers, blocks and linetypes always get a
            // name.
            name = string.IsNullOrEmpty(name) ? "Default" : name;
            // Each character netDxf rejects in table names becomes an underscore; distinct names
            // can thus coincide, which block naming resolves with suffixes and layer lookup merges
            // into one layer.
            foreach (var c in N.Tables.TableObject.InvalidCharacters)
                name = name.Replace(c, "_");
            return name;
        }

        /// <summary>The DXF object coordinate system of a normal (arbitrary axis algorithm): its X and Y axes.</summary>
        private static void Ocs(Vector3 normal, out Vector3 ax, out Vector3 ay)
        {
            // Callers may pass an unnormalised normal, such as a raw insert or text normal, so it
            // is normalised before the 1/64 test.
            normal = normal.Normalized;
            // The arbitrary axis rule: a normal within 1/64 of the Z axis in both X and Y is
            // crossed with world Y, any other with world Z; for the normal (0, 0, 1) this gives X
            // along world X, so the object system equals the world system.
            ax = (System.Math.Abs(normal.X1) < 1 / 64d && System.Math.Abs(normal.X2) < 1 / 64d ? Vector3.E2 : Vector3.E3).CrossProduct(normal).Normalized;
            // Y completes a right-handed orthonormal frame with the normal, which Placement,
            // Decompose and the OCS conversions rely on.
            ay = normal.CrossProduct(ax).Normalized;
        }

        private static Vector3 V(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        private static N.Vector3 V(Vector3 v) => new N.Vector3(v.X1, v.X2, v.X3);
        /// <summary>
        /// Drops the fourth component of a matrix row so Decompose can read the axis vectors.
        /// </summary>
        private static Vector3 Xyz(Vector4 v) => new Vector3(v.X1, v.X2, v.X3);

        /// <summary>The matrix placing the XY plane of an object coordinate system, rotated by angle (radians) and scaled, at origin.</summary>
        private static MatrixD3 Placement(Vector3 normal, double angle, Vector3 origin, Vector3 scale)
        {
            Ocs(normal, out var ax, out var ay);
            // Rotates the OCS X axis within its plane; at angle π/2, x becomes ay and y becomes
            // minus ax.
            var x = ax * System.Math.Cos(angle) + ay * System.Math.Sin(angle);
            var y = ay * System.Math.Cos(angle) - ax * System.Math.Sin(angle);
            // The scaled axes fill the first three rows and the origin the fourth, so a point
            // multiplied from the left is scaled, rotated, lifted into the plane and moved to
            // origin, in that order.
            return new MatrixD3 { R1 = new Vector4(x * scale.X1, 0), R2 = new Vector4(y * scale.X2, 0), R3 = new Vector4(normal.Normalized * scale.X3, 0), R4 = new Vector4(origin, 1) };
        }

        /// <summary>Splits a placement matrix into normal, rotation about it (radians), origin and scale.</summary>
        private static void Decompose(MatrixD3 m, out Vector3 normal, out double angle, out Vector3 origin, out Vector3 scale)
        {
            // z comes from x × y rather than the third row, so a placement mirrored in its plane,
            // such as an X scale of -1, yields a flipped normal instead of a negative scale.
            Vector3 x = Xyz(m.R1), y = Xyz(m.R2), z = x.CrossProduct(y);
            // Zero or parallel X and Y rows fall back to the Z axis so Ocs always gets a usable
            // normal.
            normal = z.IsZero ? Vector3.E3 : z.Normalized;
            Ocs(normal, out var ax, out var ay);
            // Measures X against the OCS of the recovered normal, undoing the cos/sin mix in
            // Placement; an unrotated placement gives 0.
            angle = System.Math.Atan2(x.DotProduct(ay), x.DotProduct(ax));
            origin = m.Offset;
            // Scales are row lengths and therefore never negative.
            scale = new Vector3(x.Norm, y.Norm, Xyz(m.R3).Norm);
        }

        #endregion helpers

        #region Read

        public static Result Read(InputData data)
        {
            var document = N.DxfDocument.Load(data.FileName);
            // A unit code from 1 to 20 gives metres per drawing unit as the reciprocal of its
            // entry, e.g. code 4 (1000 per metre) gives 0.001; a unitless file or an unlisted code
            // falls back to the caller's Scale.
            var reader = new Reader(data, document.InsUnits > 0 && document.InsUnits < _unitsPerMeter.Length ? 1 / _unitsPerMeter[document.InsUnits] : data.Scale);
            var result = new Result();
            // Top-level entities need no placement and have no enclosing insert, so ByBlock colour
            // and weight fall back to defaults and a ByBlock linetype to none.
            result.SceneNodes.AddRange(reader.ReadEntities(document.Entities, MatrixD3.Identity, null));
            // Layers are created only when an entity uses them, so unused DXF layers are not
            // returned.
            result.Layers.AddRange(reader.Layers.Values);
            return result;
        }

        /// <summary>
        /// Per-read state: the metres-per-unit scale, one curve material per distinct material key
        /// shared by every block, and one scene layer per DXF layer name.
        /// </summary>
        private class Reader
        {
            private readonly InputData _data;
            private readonly double _scale;
            /// <summary>
            /// Filled only by Key; CreateNode and ReadEllipse look up keys that Key has already
            /// produced.
            /// </summary>
            private readonly Dictionary<NetDxfMaterialKey, CurveMaterial<Vector3>> _materials = new Dictionary<NetDxfMaterialKey, CurveMaterial<Vector3>>();

            public Reader(InputData data, double scale)
            {
                _data = data;
                _scale = scale;
            }

            public Dictionary<string, SceneNodeLayer> Layers { get; } = new Dictionary<string, SceneNodeLayer>();

            /// <summary>A run of curves sharing one material; it becomes one polyline mesh node.</summary>
            private class Curves
            {
                public NetDxfMaterialKey Key;
                /// <summary>
                /// All polylines of the run share this list and refer to it by index.
                /// </summary>
                public List<Vector3> Points = new List<Vector3>();
                public List<IndexPolyline> Polylines = new List<IndexPolyline>();
            }

            /// <summary>Reads entities placed by matrix m (a block's entities when exploded); insert is the enclosing insert or null.</summary>
            public List<ISceneNode<Vector3>> ReadEntities(IEnumerable<NE.EntityObject> entities, MatrixD3 m, NE.Insert insert)
            {
                // Finished nodes and open runs sit side by side so the output keeps entity order,
                // a run holding the place of its first curve even when later curves join it.
                var items = new List<object>();
                // Local to each call, so merging never crosses a block boundary: an exploded
                // block's curves form runs of their own.
                var runs = new Dictionary<NetDxfMaterialKey, Curves>();
                foreach (var e in entities)
                {
                    // Invisible entities read under ImportInvisible keep their hidden state
                    // through Hide or through the key's visibility.
                    if (!e.IsVisible && !_data.ImportInvisible)
                        continue;
                    switch (e)
                    {
                        // An insert without a block reaches the default case, where Chains yields
                        // nothing, so it is skipped.
                        case NE.Insert i when i.Block != null:
                            // Applied left to right: the block origin moves to zero, then scale
                            // and rotation act in the insert's OCS, then the result moves to the
                            // insert point; with origin (1,0,0), scale 2, no rotation and position
                            // (5,0,0), block point (3,0,0) lands at (9,0,0).
                            var place = MatrixD3.Translation(-P(i.Block.Origin)) * Placement(V(i.Normal), i.Rotation * System.Math.PI / 180, Ocs(i.Normal, i.Position), new Vector3(i.Scale.X, i.Scale.Y, i.Scale.Z));
                            // With ImportBlocks the block's entities are read unplaced into a
                            // group carrying the placement; otherwise they are read with the
                            // placement folded into m and added directly, nested inserts
                            // compounding.
                            if (_data.ImportBlocks)
                            {
                                // The insert is passed down so ByBlock properties inside resolve
                                // to it; the group takes the block description, or the block name
                                // when the description is null.
                                var group = new GroupNode(ReadEntities(i.Block.Entities, MatrixD3.Identity, i)) { Name = i.Block.Description ?? i.Block.Name, Layer = Layer(i.Layer) };
                                group.Transformation = place * m;
                                Hide(group, i);
                                items.Add(group);
                            }
                            else
                                items.AddRange(ReadEntities(i.Block.Entities, place * m, i));
                            break;
                        // With ImportTexts off, a text reaches the default case, gets no chains
                        // and is dropped.
                        case NE.Text t when _data.ImportTexts:
                            items.Add(ReadText(t, m, insert));
                            break;
                        // Only outside inserts do circles and ellipses stay exact ellipse nodes;
                        // inside a block they fall to the default case and are flattened into the
                        // block's runs.
                        case NE.Circle _ when insert == null:
                        case NE.Ellipse _ when insert == null:
                            items.Add(ReadEllipse(e, m));
                            break;
                        default:
                            // Entity types Chains does not handle give no chains and are skipped
                            // without a run or material being created.
                            var chains = Chains(e);
                            if (chains.Count == 0)
                                break;
                            // Key also registers the material on first sight, which CreateNode
                            // later looks up.
                            var key = Key(e, insert);
                            // Without merging, every entity opens its own run that is never
                            // registered, so nothing else can join it.
                            if (!_data.MergeByMaterial || !runs.TryGetValue(key, out var run))
                            {
                                run = new Curves { Key = key };
                                if (_data.MergeByMaterial)
                                    runs.Add(key, run);
                                items.Add(run);
                            }
                            // Each chain becomes one polyline; m is the identity here unless a
                            // block is being exploded.
                            foreach (var (points, closed) in chains)
                            {
                                var indexes = new List<int>();
                                foreach (var p in points)
                                {
                                    indexes.Add(run.Points.Count);
                                    run.Points.Add(m.TransformPoint(p));
                                }
                                // A closed chain repeats its first index at the end, so a 72-point
                                // circle becomes a 73-index polyline; Collect recognises exactly
                                // this shape when writing.
                                if (closed)
                                    indexes.Add(indexes[0]);
                                run.Polylines.Add(new IndexPolyline(indexes));
                            }
                            break;
                    }
                }
                return items.Select(i => i is Curves c ? CreateNode(c) : (ISceneNode<Vector3>)i).ToList();
            }

            /// <summary>
            /// Only ever hides; a visible entity leaves the node's own visibility untouched.
            /// </summary>
            private void Hide(ISceneNode<Vector3> node, NE.EntityObject e)
            {
                if (!e.IsVisible)
                    node.IsVisible = false;
            }

            private ISceneNode<Vector3> CreateNode(Curves curves)
            {
                var offset = Vector3.Zero;
                // Centres the run's bounding box on the origin and moves the offset into the node:
                // points (0,0,0) and (4,2,0) become (-2,-1,0) and (2,1,0) under a translation by
                // (2,1,0); the run's point list changes in place.
                if (_data.TransformRectangleToBoundingBoxCenter)
                {
                    Vector3 min = Vector3.MaxValue, max = Vector3.MinValue;
                    foreach (var p in curves.Points)
                        Vector3.MinMax(ref min, ref max, p);
                    offset = (min + max) / 2;
                    for (int i = 0; i < curves.Points.Count; i++)
                        curves.Points[i] -= offset;
                }
                // The layer comes from the key, so merged curves share it as they share the
                // material.
                var node = new Scene.Nodes.D3.GeometryNode<PolylineMesh>(new PolylineMesh(curves.Points, curves.Polylines), _materials[curves.Key]) { Layer = Layer(curves.Key.Layer) };
                // Visibility is part of the key, so a run never mixes visible and hidden curves.
                if (!curves.Key.IsVisible)
                    node.IsVisible = false;
                if (!offset.IsZero)
                    node.Transformation = MatrixD3.Translation(offset);
                return node;
            }

            private SceneNodeLayer Layer(N.Tables.Layer layer)
            {
                // DXF layer 0 and entities without a layer map to no scene layer, so layer 0 is
                // never added to Layers.
                if (layer == null || layer.Name == "0")
                    return null;
                if (!Layers.TryGetValue(layer.Name, out var result))
                    Layers.Add(layer.Name, result = new SceneNodeLayer(Guid.NewGuid(), layer.Name, layer.IsVisible && !layer.IsFrozen));
                return result;
            }

            /// <summary>
            /// Scales drawing units to metres with no OCS conversion.
            /// </summary>
            private Vector3 P(N.Vector3 v) => V(v) * _scale;

            /// <summary>A point given in the object coordinate system of normal, in world coordinates (scaled).</summary>
            private Vector3 Ocs(N.Vector3 normal, N.Vector3 p) => Ocs(normal, p.X, p.Y, p.Z);

            private Vector3 Ocs(N.Vector3 normal, double x, double y, double z)
            {
                Dxf.Ocs(V(normal), out var ax, out var ay);
                // The z value runs along the normalised normal; all three parts are then scaled to
                // metres.
                return (ax * x + ay * y + V(normal).Normalized * z) * _scale;
            }

            /// <summary>The point chains of a curve entity in world coordinates, each with whether it is closed.</summary>
            private List<(List<Vector3>, bool)> Chains(NE.EntityObject e)
            {
                var chains = new List<(List<Vector3>, bool)>();
                switch (e)
                {
                    case NE.Line l:
                        chains.Add((new List<Vector3> { P(l.StartPoint), P(l.EndPoint) }, false));
                        break;
                    // Polyline vertexes are scaled as they stand, with no OCS step; empty
                    // polylines produce no chain.
                    case NE.Polyline p when p.Vertexes.Count > 0:
                        chains.Add((p.Vertexes.Select(P).ToList(), p.IsClosed));
                        break;
                    case NE.LwPolyline p when p.Vertexes.Count > 0:
                        var points = new List<Vector3>();
                        // A closed lightweight polyline has one segment per vertex, the last
                        // returning to vertex 0, and an open one has one fewer: 4 vertices give 4
                        // or 3 segments.
                        int count = p.Vertexes.Count, segments = p.IsClosed ? count : count - 1;
                        // Vertex positions are 2D in the polyline's OCS; the elevation supplies
                        // their z.
                        points.Add(Ocs(p.Normal, p.Vertexes[0].Position.X, p.Vertexes[0].Position.Y, p.Elevation));
                        for (int i = 0; i < segments; i++)
                        {
                            N.Vector2 a = p.Vertexes[i].Position, b = p.Vertexes[(i + 1) % count].Position;
                            // The bulge stored on vertex i shapes the segment from i to the next
                            // vertex.
                            double bulge = p.Vertexes[i].Bulge;
                            if (bulge == 0)
                                points.Add(Ocs(p.Normal, b.X, b.Y, p.Elevation));
                            else
                            {
                                // The arc from a to b turns by 4 atan(bulge), counter-clockwise for a positive bulge.
                                double sweep = 4 * System.Math.Atan(bulge), dx = b.X - a.X, dy = b.Y - a.Y, half = System.Math.Sqrt(dx * dx + dy * dy) / 2;
                                // half is half the chord, sagitta the signed arc height, radius
                                // carries the bulge's sign, and along is the centre's distance
                                // from the chord midpoint per unit of chord length; bulge 1 from
                                // (0,0) to (2,0) gives half 1, sagitta 1, radius 1 and along 0.
                                double sagitta = bulge * half, radius = (half * half + sagitta * sagitta) / (2 * sagitta), along = (radius - sagitta) / (2 * half);
                                // The centre lies on the chord's left perpendicular (-dy, dx)
                                // scaled by along; in the example it stays at the midpoint (1,0).
                                double cx = (a.X + b.X) / 2 - dy * along, cy = (a.Y + b.Y) / 2 + dx * along;
                                // The arc starts at a's angle about the centre, π in the example,
                                // and sweeps π counter-clockwise through (1,-1) to b; its first
                                // point equals a, already added, so it is skipped, and the
                                // absolute radius lets a negative sweep run clockwise on the
                                // correct side.
                                points.AddRange(Arc(p.Normal, cx, cy, p.Elevation, System.Math.Abs(radius), System.Math.Atan2(a.Y - cy, a.X - cx), sweep).Skip(1));
                            }
                        }
                        // A closed polyline ends on its first point, which the chain repeats by closing.
                        if (p.IsClosed)
                            points.RemoveAt(points.Count - 1);
                        // After the trim the closed flag supplies the closing segment, so no point
                        // appears twice.
                        chains.Add((points, p.IsClosed));
                        break;
                    case NE.Arc a:
                        // DXF arc angles are degrees in the arc's OCS, so the centre also goes
                        // through the OCS conversion inside Arc.
                        double start = a.StartAngle * System.Math.PI / 180, end = a.EndAngle * System.Math.PI / 180;
                        ConvertArcInterval(ref start, ref end);
                        // Example: 350 to 10 degrees becomes a 20 degree sweep of ceil(20/360 ×
                        // 72) = 4 segments, so 5 points in an open chain.
                        chains.Add((Arc(a.Normal, a.Center.X, a.Center.Y, a.Center.Z, a.Radius, start, end - start), false));
                        break;
                    case NE.Circle c:
                        var circle = Arc(c.Normal, c.Center.X, c.Center.Y, c.Center.Z, c.Radius, 0, 2 * System.Math.PI);
                        // The full turn yields 73 points whose last repeats the first; it is
                        // dropped and the closed flag used instead, leaving 72.
                        circle.RemoveAt(circle.Count - 1);
                        chains.Add((circle, true));
                        break;
                    case NE.Ellipse el:
                        double from = el.StartParameter, to = el.EndParameter;
                        ConvertArcInterval(ref from, ref to);
                        // A span of a full turn (within 1e-12) or equal parameters counts as a
                        // complete ellipse, and equal parameters are widened to one turn so the
                        // sampling covers it.
                        bool full = to - from >= 2 * System.Math.PI - 1e-12 || to == from;
                        if (to == from)
                            to = from + 2 * System.Math.PI;
                        // Centre and major axis are scaled with no OCS step; the minor axis is the
                        // normal crossed with the major axis, shortened by the ratio.
                        Vector3 center = P(el.Center), major = P(el.MajorAxis), minor = V(el.Normal).Normalized.CrossProduct(major) * el.Ratio;
                        int n = Segments(to - from);
                        var ellipse = new List<Vector3>();
                        // The n+1 samples include both ends; for a complete ellipse the last
                        // repeats the first and is removed, as for circles.
                        for (int i = 0; i <= n; i++)
                        {
                            double t = from + (to - from) * i / n;
                            ellipse.Add(center + major * System.Math.Cos(t) + minor * System.Math.Sin(t));
                        }
                        if (full)
                            ellipse.RemoveAt(n);
                        chains.Add((ellipse, full));
                        break;
                }
                return chains;
            }

            /// <summary>
            /// The 1e-9 keeps rounding noise from adding a segment: a quarter turn gives exactly
            /// 18, and a sweep computed a hair above it still 18, not 19; a zero sweep still gets
            /// one segment.
            /// </summary>
            private static int Segments(double sweep) => System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Abs(sweep) / (2 * System.Math.PI) * _segmentsPerTurn - 1e-9));

            /// <summary>Points of an arc in the object coordinate system of normal, from angle start turning by sweep (radians).</summary>
            private List<Vector3> Arc(N.Vector3 normal, double cx, double cy, double z, double radius, double start, double sweep)
            {
                // Both ends are included, each point converted from the OCS of normal and scaled;
                // callers drop duplicates themselves.
                int n = Segments(sweep);
                var points = new List<Vector3>(n + 1);
                for (int i = 0; i <= n; i++)
                {
                    double t = start + sweep * i / n;
                    points.Add(Ocs(normal, cx + radius * System.Math.Cos(t), cy + radius * System.Math.Sin(t), z));
                }
                return points;
            }

            private NetDxfMaterialKey Key(NE.EntityObject e, NE.Insert insert)
            {
                // ByLayer takes the layer's colour and ByBlock the enclosing insert's; anything
                // still unresolved, including ByBlock outside an insert, becomes the default ACI
                // colour.
                var color = e.Color.IsByLayer ? e.Layer?.Color : e.Color.IsByBlock ? insert?.Color : e.Color;
                if (color == null || color.IsByLayer || color.IsByBlock)
                    color = N.AciColor.Default;
                var linetype = e.Linetype;
                // Linetypes resolve by name the same way, but an unresolved one stays null and
                // yields a solid material.
                if (linetype != null && string.Equals(linetype.Name, "ByLayer", StringComparison.OrdinalIgnoreCase))
                    linetype = e.Layer?.Linetype;
                else if (linetype != null && string.Equals(linetype.Name, "ByBlock", StringComparison.OrdinalIgnoreCase))
                    linetype = insert?.Linetype;
                // Weights resolve alike, falling back to the default weight when no layer or
                // insert supplies one.
                var weight = e.Lineweight == N.Lineweight.ByLayer ? e.Layer?.Lineweight ?? N.Lineweight.Default : e.Lineweight == N.Lineweight.ByBlock ? insert?.Lineweight ?? N.Lineweight.Default : e.Lineweight;
                // The weight's numeric value is read as hundredths of a millimetre, so 35 gives
                // 0.35 mm; any value of zero or less gives 1 mm.
                double thickness = (short)weight > 0 ? (short)weight / 100.0 : 1;
                // A lightweight polyline's constant width wins, converted from drawing units to
                // millimetres: width 2 in a millimetre drawing gives 2 × 0.001 × 1000 = 2.
                if (e is NE.LwPolyline lw && lw.ConstantWidth > 0)
                    thickness = lw.ConstantWidth * _scale * 1000;
                // Visibility, thickness, linetype scale, colour, linetype and layer together
                // decide which curves share a material and, when merging, a run.
                var key = new NetDxfMaterialKey(e.IsVisible, thickness, e.LinetypeScale, color, linetype, e.Layer);
                if (!_materials.ContainsKey(key))
                {
                    CurveDashStyle style = null;
                    // Dash lengths are taken as absolute values times the linetype scale, which
                    // reads back the signed segments Linetype writes, dashes positive and gaps
                    // negative.
                    if (linetype != null && linetype.Segments.Count > 0)
                        style = new CurveDashStyle(0, linetype.Segments.Select(s => System.Math.Abs(s) * e.LinetypeScale).ToArray());
                    // The ACI colour's RGB becomes the brush, and every material gets the mesh
                    // parameters from InputData.
                    _materials.Add(key, new CurveMaterial<Vector3>(thickness, new ColorBrush(new ColorSRGB(color.R, color.G, color.B)), style, _data.MeshParameters));
                }
                return key;
            }

            /// <summary>
            /// A circle, arc or ellipse outside blocks stays an exact ellipse geometry.
            /// </summary>
            private ISceneNode<Vector3> ReadEllipse(NE.EntityObject e, MatrixD3 m)
            {
                Vector3 center, major, normal = V(e.Normal).Normalized;
                double ratio = 1, from = 0, to = 2 * System.Math.PI;
                if (e is NE.Ellipse ellipse)
                {
                    // An ellipse's centre and axis are scaled with no OCS step, while a circle's
                    // centre goes through the OCS of its normal.
                    center = P(ellipse.Center);
                    major = P(ellipse.MajorAxis);
                    ratio = ellipse.Ratio;
                    from = ellipse.StartParameter;
                    to = ellipse.EndParameter;
                }
                else
                {
                    var circle = (NE.Circle)e;
                    center = Ocs(circle.Normal, circle.Center);
                    Dxf.Ocs(normal, out var ax, out _);
                    // A circle's major axis runs along its OCS X axis, from which its arc angles
                    // are measured, with the radius as its length in metres.
                    major = ax * circle.Radius * _scale;
                    if (circle is NE.Arc arc)
                    {
                        from = arc.StartAngle * System.Math.PI / 180;
                        to = arc.EndAngle * System.Math.PI / 180;
                    }
                }
                ConvertArcInterval(ref from, ref to);
                // minor is only a unit direction; the axis lengths travel in the size, not in the
                // placement rows.
                Vector3 minor = normal.CrossProduct(major).Normalized;
                // The rows put the ellipse's X along the major axis, Y along the minor, Z along
                // the normal and its origin at the centre; m applies afterwards.
                var placement = new MatrixD3 { R1 = new Vector4(major.Normalized, 0), R2 = new Vector4(minor, 0), R3 = new Vector4(normal, 0), R4 = new Vector4(center, 1) } * m;
                // Full turns and equal ends give no interval; otherwise the closed interval in
                // radians, so an arc from 0 to 90 degrees gives [0, π/2].
                IInterval<double> interval = to - from >= 2 * System.Math.PI - 1e-12 || to == from ? null : new DoubleInterval(from, true, to, true);
                // The size holds full axis lengths: a circle of radius 2 in a metre drawing gives
                // 4 by 4, a major semi-axis of 3 with ratio 0.5 gives 6 by 3.
                var geometry = new Ellipse(new Size2(2 * major.Norm, 2 * major.Norm * ratio), GeometryWithBorderModes.Border, interval, placement);
                // No insert is passed since this path only runs for entities outside inserts.
                var node = new Scene.Nodes.D3.GeometryNode<Ellipse>(geometry, _materials[Key(e, null)]) { Layer = Layer(e.Layer) };
                Hide(node, e);
                return node;
            }

            private ISceneNode<Vector3> ReadText(NE.Text t, MatrixD3 m, NE.Insert insert)
            {
                // Colour resolves as in Key: ByLayer from the layer, ByBlock from the enclosing
                // insert, the default ACI colour otherwise.
                var color = t.Color.IsByLayer ? t.Layer?.Color : t.Color.IsByBlock ? insert?.Color : t.Color;
                if (color == null || color.IsByLayer || color.IsByBlock)
                    color = N.AciColor.Default;
                var name = t.Alignment.ToString();
                string vertical = name.StartsWith("Top") ? "Top" : name.StartsWith("Middle") ? "Middle" : "Bottom";
                // A name starting with Top or Middle keeps that row and any other becomes Bottom,
                // so a name such as BaselineLeft would give BottomLeft; a bare Middle takes Center
                // horizontally, giving MiddleCenter.
                string horizontal = name.EndsWith("Center") || name == "Middle" ? "Center" : name.EndsWith("Right") ? "Right" : "Left";
                var anchor = (RelativePositions)Enum.Parse(typeof(RelativePositions), vertical + horizontal);
                // Height goes to metres and then through TextScale into a font size; the box has
                // zero size and carries only the anchor.
                var material = new TextMaterial<Vector3>("Arial", t.Height * _scale * _data.TextScale, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal,
                    TextDecorations.None, null, new ColorSRGB(color.R, color.G, color.B), new ContentBox<Vector3>(Size2.Zero, anchor));
                // An attribute definition becomes a text node tagged with the attribute's tag (SYMBOL, DESCRIPTION, ...).
                var node = new TextNode(t.Value, material) { Layer = Layer(t.Layer), Tag = (t as NE.AttributeDefinition)?.Tag };
                // The placement uses unit scale, so the text's size stays in the material rather
                // than the matrix.
                node.Transformation = Placement(V(t.Normal), t.Rotation * System.Math.PI / 180, Ocs(t.Normal, t.Position), Vector3.One) * m;
                Hide(node, t);
                return node;
            }
        }

        #endregion Read

        #region Write

        public static void Write(ExportData data)
        {
            var writer = new Writer(data);
            var document = new N.DxfDocument();
            // Keeps the code whose units per metre matches the writer's scale within a relative
            // 1e-9, so metres give code 6 and millimetres code 4; a unit without a table entry
            // leaves $INSUNITS at the document default.
            for (int code = 1; code < _unitsPerMeter.Length; code++)
                if (System.Math.Abs(_unitsPerMeter[code] / writer.Scale - 1) < 1e-9)
                    document.InsUnits = code;
            // Top-level nodes go into the model entities; blocks collect in one shared list,
            // nested blocks ahead of the blocks that use them.
            foreach (var node in data.SceneNodes)
                writer.WriteNode(node, document.Entities, document.Blocks);
            document.Save(data.FileName);
        }

        /// <summary>
        /// Per-write state: DXF layers by validated name, used block names compared
        /// case-insensitively, and a block counter for the whole write.
        /// </summary>
        private class Writer
        {
            private readonly ExportData _data;
            private readonly Dictionary<string, N.Tables.Layer> _layers = new Dictionary<string, N.Tables.Layer>();
            private readonly HashSet<string> _blockNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Incremented before each use, so block numbers start at 1 and count every block,
            /// nested ones included.
            /// </summary>
            private int _blockIndex;

            public Writer(ExportData data)
            {
                _data = data;
                // Converting one metre into the export unit gives drawing units per metre, 1000
                // for millimetres.
                Scale = LorsaRa.Common.Qualities.Helper.Convert(1.0, SI.Base.Meter, data.Unit);
            }

            /// <summary>Drawing units per metre.</summary>
            public double Scale { get; }

            /// <summary>Writes a node into a block or the model; a node with children (other than a geometry or text node) becomes a block insert.</summary>
            public void WriteNode(ISceneNode<Vector3> node, List<NE.EntityObject> entities, List<N.Blocks.Block> blocks)
            {
                // The node's transformation is relative to its parent: a block's entities for
                // children, the model for top-level nodes.
                var m = node.Transformation.ToMatrixD3();
                var layer = Layer(node.Layer);
                // Geometry and text nodes are tested first, so any children they have are not
                // written; a node of neither kind without children writes nothing.
                if (node is IGeometryNode<Vector3> geometryNode)
                    WriteGeometry(geometryNode, m, layer, entities);
                else if (node is TextNode<Vector3> textNode)
                    entities.Add(WriteText(textNode, m, layer));
                else if (node.HasChildren)
                {
                    // The title is numbered and validated once; on a clash the suffix counts up
                    // from 2 until the case-insensitive set accepts it, so a second Door becomes
                    // Door$2 while its description stays Door.
                    string title = ValidName(_data.GenerateBlockName(node, ++_blockIndex)), name = title;
                    for (int i = 2; !_blockNames.Add(name); i++)
                        name = title + "$" + i;
                    var block = new N.Blocks.Block(name) { Description = title };
                    // Children are written before the block is added, which puts nested blocks
                    // ahead of their parent in the list.
                    foreach (var child in node.Children)
                        WriteNode(child, block.Entities, blocks);
                    blocks.Add(block);
                    // Split so the placement fits the insert's normal, rotation, scale and
                    // insertion point.
                    Decompose(m, out var normal, out var angle, out var origin, out var scale);
                    Dxf.Ocs(normal, out var ax, out var ay);
                    // Only the origin converts to drawing units, the block's entities already
                    // being in them; dotting with the OCS axes then expresses it in the normal's
                    // OCS.
                    origin *= Scale;
                    entities.Add(new NE.Insert(block, new N.Vector3(origin.DotProduct(ax), origin.DotProduct(ay), origin.DotProduct(normal)))
                    {
                        // Rotation returns to degrees; the scale factors are the unitless row
                        // lengths from Decompose.
                        Layer = layer, Normal = V(normal), Rotation = angle * 180 / System.Math.PI, Scale = new N.Vector3(scale.X1, scale.X2, scale.X3), IsVisible = node.IsVisible
                    });
                }
            }

            private N.Tables.Layer Layer(ISceneNodeLayer sceneLayer)
            {
                // Nodes without a scene layer go on netDxf's default layer.
                if (sceneLayer == null)
                    return N.Tables.Layer.Default;
                var name = ValidName(sceneLayer.Name);
                // Cached by validated name, so scene layers whose names validate alike share one
                // DXF layer with the first one's visibility.
                if (!_layers.TryGetValue(name, out var layer))
                    _layers.Add(name, layer = new N.Tables.Layer(name) { IsVisible = sceneLayer.IsVisible });
                return layer;
            }

            private N.AciColor Color(IColor color) => _data.UseDefaultColor || color == null ? _data.DefaultAciColor : ToAciColor(color);

            private void WriteGeometry(IGeometryNode<Vector3> node, MatrixD3 m, N.Tables.Layer layer, List<NE.EntityObject> entities)
            {
                // A node without a material takes the view mode's default material, or none when
                // there is no view mode.
                var material = node.Material ?? _data.SceneViewMode?.DefaultMaterial;
                // Curve materials apply directly and surfaces contribute their wire, whose
                // thickness, dash style and mesh parameters are then used.
                var curve = material as CurveMaterial<Vector3> ?? (material as SurfaceMaterial<Vector3>)?.Wire;
                var meshParameters = (ICurveMeshParameters<Vector3>)curve?.MeshParameters ?? (material as SurfaceMaterial<Vector3>)?.MeshParameters;
                // The wire's colour brush wins over the surface fill; anything that is not a
                // colour brush yields null and so the default colour.
                var color = Color((curve?.Fill as ColorBrush)?.Color ?? ((material as SurfaceMaterial<Vector3>)?.Fill as ColorBrush)?.Color);
                double thickness = curve?.Thickness ?? 0;
                var linetype = Linetype(curve?.Style);

                void Add(NE.EntityObject e)
                {
                    // Every entity emitted for this node gets its layer, colour, linetype and
                    // visibility here.
                    e.Layer = layer;
                    e.Color = color;
                    e.Linetype = linetype;
                    e.IsVisible = node.IsVisible;
                    if (_data.ThicknessExportBehavior == ThicknessExportBehavior.ExportAsLineWeight)
                        e.Lineweight = ToLineWeight(thickness);
                    else if (_data.ThicknessExportBehavior == ThicknessExportBehavior.ExportThickness)
                        e.Thickness = thickness / 1000 * Scale;
                    else
                        e.Lineweight = N.Lineweight.Default;
                    entities.Add(e);
                }

                var points = new List<Vector3>();
                var chains = new List<(int, int, bool)>();
                switch (node.Geometry)
                {
                    case Line line:
                        Add(new NE.Line(V(m.TransformPoint(line.Start) * Scale), V(m.TransformPoint(line.End) * Scale)));
                        return;
                    // When WriteEllipse declines a sheared ellipse, the switch moves on to the
                    // following cases, so the geometry can still be meshed into polylines.
                    case Ellipse ellipse when WriteEllipse(ellipse, m, Add):
                        return;
                    case PolylineMesh mesh:
                        Collect(mesh, points, chains);
                        break;
                    // Other curve geometries are meshed with the material's parameters; without
                    // parameters, or for any other geometry, nothing is written.
                    case IMeshable<ICurveMeshParameters<Vector3>, Vector3> meshable when meshParameters != null:
                        var meshed = new PolylineMesh(new List<Vector3>(), new List<IndexPolyline>());
                        meshable.Mesh(meshed, meshParameters);
                        Collect(meshed, points, chains);
                        break;
                    default:
                        return;
                }
                // Collect has already applied each mesh's own transformation; m and the unit scale
                // complete the move into drawing coordinates.
                for (int i = 0; i < points.Count; i++)
                    points[i] = m.TransformPoint(points[i]) * Scale;
                foreach (var (start, count, closed) in chains)
                {
                    var chain = points.GetRange(start, count);
                    // Only chains lying exactly at one height fit a lightweight polyline's 2D
                    // vertices at an elevation; others fall through to the cases below even in
                    // this mode.
                    if (_data.ThicknessExportBehavior == ThicknessExportBehavior.PolylinePolylines && chain.All(p => p.X3 == chain[0].X3))
                    {
                        // Width converts millimetres to drawing units as ExportThickness does;
                        // with the default normal the 2D vertices are world X and Y.
                        var polyline = new NE.LwPolyline { IsClosed = closed, Elevation = chain[0].X3, ConstantWidth = thickness / 1000 * Scale };
                        polyline.Vertexes.AddRange(chain.Select(p => new NE.LwPolylineVertex(new N.Vector2(p.X1, p.X2))));
                        Add(polyline);
                    }
                    else if (count == 2 && !closed)
                        Add(new NE.Line(V(chain[0]), V(chain[1])));
                    else
                        Add(new NE.Polyline(chain.Select(V), closed));
                }
            }

            /// <summary>
            /// Writes an ellipse (or arc of one) as an ELLIPSE entity; false when its placement shears
            /// it, so it cannot be one.
            /// </summary>
            private bool WriteEllipse(Ellipse ellipse, MatrixD3 m, Action<NE.EntityObject> add)
            {
                // The ellipse's own transformation applies first, then the node's.
                var t = ellipse.Transformation.ToMatrixD3() * m;
                Vector3 center = t.TransformPoint(Vector3.Zero), major = t.TransformVector(Vector3.E1 * ellipse.HalfSize.Width), minor = t.TransformVector(Vector3.E2 * ellipse.HalfSize.Height);
                // Zero or non-perpendicular axes (relative test 1e-9) mean the placement collapses
                // or shears the ellipse, which an ELLIPSE entity cannot hold.
                if (major.IsZero || minor.IsZero || System.Math.Abs(major.DotProduct(minor)) > 1e-9 * major.Norm * minor.Norm)
                    return false;
                double from = ellipse.ArcInterval?.FromValue ?? 0, to = ellipse.ArcInterval?.ToValue ?? 2 * System.Math.PI;
                if (minor.Norm > major.Norm)
                {
                    // The longer axis must be the major one: with it the parameter runs a quarter turn behind.
                    var longer = minor;
                    // Swapping keeps major × minor, and so the normal, unchanged; a half size of 1
                    // by 3 with an arc from π/2 to π becomes an arc from 0 to π/2 along the axis
                    // of length 3.
                    minor = -major;
                    major = longer;
                    from -= System.Math.PI / 2;
                    to -= System.Math.PI / 2;
                }
                // Centre and major axis are scaled to drawing units; the ratio is unitless and at
                // most 1 after the swap.
                add(new NE.Ellipse(V(center * Scale), V(major * Scale), minor.Norm / major.Norm)
                {
                    Normal = V(major.CrossProduct(minor).Normalized), StartParameter = from, EndParameter = to
                });
                return true;
            }

            /// <summary>Copies the polylines of a mesh (in the mesh's own placement) as runs of points; a polyline ending on its first index is closed.</summary>
            private static void Collect(PolylineMesh mesh, List<Vector3> points, List<(int, int, bool)> chains)
            {
                // The mesh's own transformation is applied while copying, so the caller only adds
                // the node's placement.
                var t = mesh.Transformation.ToMatrixD3();
                foreach (var indexes in mesh.ChildrenIndexes)
                {
                    var list = indexes.ToList();
                    // More than two indices ending on the first mark a closed chain, and the
                    // repeat is dropped for the closed flag to carry, so [0,1,2,0] gives three
                    // points, closed.
                    bool closed = list.Count > 2 && list[0] == list[list.Count - 1];
                    if (closed)
                        list.RemoveAt(list.Count - 1);
                    if (list.Count < 2)
                        continue;
                    // Records the chain's start in points and its point count.
                    chains.Add((points.Count, list.Count, closed));
                    points.AddRange(list.Select(i => t.TransformPoint(mesh.Points[i])));
                }
            }

            private N.Tables.Linetype Linetype(CurveDashStyle style)
            {
                if (style == null || style.IsSolid())
                    return N.Tables.Linetype.Continuous;
                // Even entries are dashes and stay positive, odd entries are gaps and turn
                // negative: dashes {5, 2} become segments {5, -2}.
                var dashes = style.Dashes.Select((d, i) => i % 2 == 0 ? d : -d).ToArray();
                // The name is built from the dash lengths, so equal styles produce equal names.
                return new N.Tables.Linetype(ValidName("Dash_" + string.Join("_", style.Dashes)), dashes);
            }

            private NE.Text WriteText(TextNode<Vector3> node, MatrixD3 m, N.Tables.Layer layer)
            {
                var material = node.Material;
                // By value: a position's name may come back as any of its aliases.
                var anchor = (int)(material.Box?.Anchor ?? RelativePositions.BottomLeft);
                // The anchor value is read row by row over Top, Middle, Bottom and Left, Center,
                // Right: value 5 gives MiddleRight, and a missing box counts as BottomLeft.
                string vertical = new[] { "Top", "Middle", "Bottom" }[anchor / 3], horizontal = new[] { "Left", "Center", "Right" }[anchor % 3];
                // The scale is discarded because the text height comes from the material.
                Decompose(m, out var normal, out var angle, out var origin, out _);
                Dxf.Ocs(normal, out var ax, out var ay);
                // Scaled to drawing units and expressed in the normal's OCS, as for block inserts.
                origin *= Scale;
                // The size goes from WPF points to metres to drawing units, undoing reading's
                // TextScale multiplication when TextScale counts points per metre.
                return new NE.Text(node.Value, new N.Vector3(origin.DotProduct(ax), origin.DotProduct(ay), origin.DotProduct(normal)), material.Size * LorsaRa.Common.Helper.WPFPointToMeter * Scale)
                {
                    // Rotation returns to degrees, and the alignment name joins the same vertical
                    // and horizontal words that ReadText splits.
                    Layer = layer, Color = Color(material.Color), Normal = V(normal), Rotation = angle * 180 / System.Math.PI, IsVisible = node.IsVisible,
                    Alignment = (NE.TextAlignment)Enum.Parse(typeof(NE.TextAlignment), vertical + horizontal)
                };
            }
        }

        #endregion Write
    }
}
