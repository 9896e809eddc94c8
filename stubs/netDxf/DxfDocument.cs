// Stand-in for netDxf's DxfDocument: holds entities, blocks, layers and line types, and reads them from
// ASCII DXF (header units, LTYPE and LAYER tables, BLOCKS with their attribute definitions, ENTITIES) and
// writes them as ASCII DXF R2007.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    /// <summary>
    /// Keeps entities, blocks, layers and line types in plain lists and handles only ASCII DXF,
    /// whereas netDxf's DxfDocument keeps its tables in named collections and can read and write
    /// binary DXF as well.
    /// </summary>
    public class DxfDocument
    {
        private static readonly CultureInfo _ci = CultureInfo.InvariantCulture;

        public List<EntityObject> Entities { get; } = new List<EntityObject>();
        public List<Block> Blocks { get; } = new List<Block>();
        public List<Layer> Layers { get; } = new List<Layer>();
        public List<Linetype> Linetypes { get; } = new List<Linetype>();
        /// <summary>The $INSUNITS value: 0 unitless, 1 inches, 4 millimetres, 5 centimetres, 6 metres, 7 kilometres, 14 decimetres, ...</summary>
        public int InsUnits { get; set; }

        public void AddEntity(EntityObject entity) => Entities.Add(entity);

        #region Save

        /// <summary>
        /// Returns nothing and always writes ASCII DXF R2007, unlike netDxf's Save, which returns a
        /// bool, takes a flag for binary output and writes the version set in the document's
        /// DrawingVariables.
        /// </summary>
        public void Save(string file)
        {
            var layers = new Dictionary<string, Layer>();
            var ltypes = new Dictionary<string, Linetype>(StringComparer.OrdinalIgnoreCase);
            var blocks = new List<Block>();
            void Collect(IEnumerable<EntityObject> entities)
            {
                foreach (var e in entities)
                {
                    if (e.Layer != null && !layers.ContainsKey(e.Layer.Name)) layers.Add(e.Layer.Name, e.Layer);
                    if (e.Linetype != null && !ltypes.ContainsKey(e.Linetype.Name)) ltypes.Add(e.Linetype.Name, e.Linetype);
                    if (e is Insert i && i.Block != null && !blocks.Contains(i.Block)) { blocks.Add(i.Block); Collect(i.Block.Entities); }
                }
            }
            foreach (var l in Layers) layers[l.Name] = l;
            foreach (var t in Linetypes) ltypes[t.Name] = t;
            foreach (var b in Blocks) if (!blocks.Contains(b)) blocks.Add(b);
            Collect(Entities);
            foreach (var b in blocks.ToArray()) Collect(b.Entities);
            if (!layers.ContainsKey("0")) layers.Add("0", Layer.Default);
            foreach (var l in layers.Values) if (l.Linetype != null && !ltypes.ContainsKey(l.Linetype.Name)) ltypes.Add(l.Linetype.Name, l.Linetype);

            // Written as DXF R2007 (AC1021), whose text is UTF-8 and which holds line weights and true colours, with
            // what every version from R13 on requires: handles and owners, subclass markers, the BLOCK_RECORD
            // table, the model and paper space blocks, and an OBJECTS section with the root dictionary.
            foreach (var t in new[] { Linetype.ByBlock, Linetype.ByLayer, Linetype.Continuous })
                if (!ltypes.ContainsKey(t.Name)) ltypes.Add(t.Name, t);
            TextWriter w = new StringWriter(_ci);
            int handle = 0;
            string H() => (++handle).ToString("X", _ci);
            void P(int code, object value) { w.WriteLine(code.ToString(_ci).PadLeft(3)); w.WriteLine(Convert.ToString(value, _ci)); }
            void D(int code, double value) => P(code, value.ToString("R", _ci));
            void V(int code, Vector3 v) { D(code, v.X); D(code + 10, v.Y); D(code + 20, v.Z); }
            string Table(string name, int count) { string h = H(); P(0, "TABLE"); P(2, name); P(5, h); P(330, 0); P(100, "AcDbSymbolTable"); P(70, count); return h; }
            string Record(string type, string table, string subclass, string name, int flags = 0)
            {
                string h = H();
                P(0, type); P(type == "DIMSTYLE" ? 105 : 5, h); P(330, table); P(100, "AcDbSymbolTableRecord"); P(100, subclass); P(2, name); P(70, flags);
                return h;
            }

            P(0, "SECTION"); P(2, "CLASSES"); P(0, "ENDSEC");
            P(0, "SECTION"); P(2, "TABLES");
            Table("VPORT", 0); P(0, "ENDTAB");
            string table = Table("LTYPE", ltypes.Count);
            foreach (var t in ltypes.Values)
            {
                Record("LTYPE", table, "AcDbLinetypeTableRecord", t.Name); P(3, t.Description ?? string.Empty); P(72, 65);
                P(73, t.Segments.Count); D(40, t.Segments.Sum(Math.Abs));
                foreach (var s in t.Segments) { D(49, s); P(74, 0); }
            }
            P(0, "ENDTAB");
            table = Table("LAYER", layers.Count);
            foreach (var l in layers.Values)
            {
                Record("LAYER", table, "AcDbLayerTableRecord", l.Name, l.IsFrozen ? 1 : 0);
                short index = l.Color?.Index ?? 7;
                P(62, l.IsVisible ? index : (short)-index);
                if (l.Color != null && l.Color.UseTrueColor) P(420, l.Color.ToTrueColor());
                P(6, l.Linetype?.Name ?? "Continuous"); P(370, (short)l.Lineweight);
            }
            P(0, "ENDTAB");
            table = Table("STYLE", 1);
            Record("STYLE", table, "AcDbTextStyleTableRecord", "Standard"); D(40, 0); D(41, 1); D(50, 0); P(71, 0); D(42, 2.5); P(3, "txt"); P(4, string.Empty);
            P(0, "ENDTAB");
            Table("VIEW", 0); P(0, "ENDTAB");
            Table("UCS", 0); P(0, "ENDTAB");
            table = Table("APPID", 1); Record("APPID", table, "AcDbRegAppTableRecord", "ACAD"); P(0, "ENDTAB");
            table = Table("DIMSTYLE", 1); P(100, "AcDbDimStyleTable"); Record("DIMSTYLE", table, "AcDbDimStyleTableRecord", "Standard"); P(0, "ENDTAB");
            blocks.RemoveAll(b => b.Name.Equals("*Model_Space", StringComparison.OrdinalIgnoreCase) || b.Name.Equals("*Paper_Space", StringComparison.OrdinalIgnoreCase));
            table = Table("BLOCK_RECORD", blocks.Count + 2);
            string model = Record("BLOCK_RECORD", table, "AcDbBlockTableRecord", "*Model_Space"), paper = Record("BLOCK_RECORD", table, "AcDbBlockTableRecord", "*Paper_Space");
            var owners = blocks.ToDictionary(b => b, b => Record("BLOCK_RECORD", table, "AcDbBlockTableRecord", b.Name));
            P(0, "ENDTAB");
            P(0, "ENDSEC");

            void Entity(EntityObject e, string owner)
            {
                string h = H(), layer = e.Layer?.Name ?? "0";
                void Head(string type, string subclass)
                {
                    P(0, type); P(5, h); P(330, owner); P(100, "AcDbEntity"); P(8, layer);
                    if (e.Linetype != null) P(6, e.Linetype.Name);
                    if (e.Color != null) { P(62, e.Color.Index); if (e.Color.UseTrueColor) P(420, e.Color.ToTrueColor()); }
                    P(370, (short)e.Lineweight);
                    if (e.LinetypeScale != 1) D(48, e.LinetypeScale);
                    if (!e.IsVisible) P(60, 1);
                    P(100, subclass);
                    if (e.Thickness != 0) D(39, e.Thickness);
                }
                switch (e)
                {
                    case Line l: Head("LINE", "AcDbLine"); V(10, l.StartPoint); V(11, l.EndPoint); V(210, l.Normal); break;
                    case LwPolyline p:
                        Head("LWPOLYLINE", "AcDbPolyline"); P(90, p.Vertexes.Count); P(70, p.IsClosed ? 1 : 0); D(38, p.Elevation); D(43, p.ConstantWidth);
                        foreach (var v in p.Vertexes) { D(10, v.Position.X); D(20, v.Position.Y); if (v.Bulge != 0) D(42, v.Bulge); }
                        V(210, p.Normal); break;
                    case Polyline p:
                        Head("POLYLINE", "AcDb3dPolyline"); P(66, 1); V(10, new Vector3()); P(70, 8 | (p.IsClosed ? 1 : 0));
                        foreach (var v in p.Vertexes)
                        {
                            P(0, "VERTEX"); P(5, H()); P(330, h); P(100, "AcDbEntity"); P(8, layer); P(100, "AcDbVertex"); P(100, "AcDb3dPolylineVertex");
                            V(10, v); P(70, 32);
                        }
                        P(0, "SEQEND"); P(5, H()); P(330, h); P(100, "AcDbEntity"); P(8, layer); break;
                    case Arc a: Head("ARC", "AcDbCircle"); V(10, a.Center); D(40, a.Radius); V(210, a.Normal); P(100, "AcDbArc"); D(50, a.StartAngle); D(51, a.EndAngle); break;
                    case Circle c: Head("CIRCLE", "AcDbCircle"); V(10, c.Center); D(40, c.Radius); V(210, c.Normal); break;
                    case Ellipse el:
                        Head("ELLIPSE", "AcDbEllipse"); V(10, el.Center); V(11, el.MajorAxis); V(210, el.Normal); D(40, el.Ratio);
                        D(41, el.StartParameter); D(42, el.EndParameter); break;
                    case Text t:
                        Head("TEXT", "AcDbText"); V(10, t.Position); D(40, t.Height); P(1, (t.Value ?? string.Empty).Replace("\r\n", "\\P").Replace("\n", "\\P"));
                        D(50, t.Rotation); D(41, t.WidthFactor);
                        var (th, tv) = Split(t.Alignment);
                        P(72, th); V(11, t.Position); V(210, t.Normal); P(100, "AcDbText"); P(73, tv); break;
                    case Insert i:
                        Head("INSERT", "AcDbBlockReference"); P(2, i.Block.Name); V(10, i.Position); D(41, i.Scale.X); D(42, i.Scale.Y); D(43, i.Scale.Z);
                        D(50, i.Rotation); V(210, i.Normal); break;
                }
            }

            void Block(string owner, string name, Vector3 origin, string description, IEnumerable<EntityObject> entities, bool onPaper = false)
            {
                P(0, "BLOCK"); P(5, H()); P(330, owner); P(100, "AcDbEntity"); if (onPaper) P(67, 1); P(8, "0"); P(100, "AcDbBlockBegin");
                P(2, name); P(70, 0); V(10, origin); P(3, name); P(1, string.Empty); if (description != null) P(4, description);
                foreach (var e in entities) Entity(e, owner);
                P(0, "ENDBLK"); P(5, H()); P(330, owner); P(100, "AcDbEntity"); if (onPaper) P(67, 1); P(8, "0"); P(100, "AcDbBlockEnd");
            }

            P(0, "SECTION"); P(2, "BLOCKS");
            Block(model, "*Model_Space", new Vector3(), null, new EntityObject[0]);
            Block(paper, "*Paper_Space", new Vector3(), null, new EntityObject[0], true);
            foreach (var b in blocks) Block(owners[b], b.Name, b.Origin, b.Description, b.Entities);
            P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "ENTITIES");
            foreach (var e in Entities) Entity(e, model);
            P(0, "ENDSEC");

            string root = H(), groups = H();
            P(0, "SECTION"); P(2, "OBJECTS");
            P(0, "DICTIONARY"); P(5, root); P(330, 0); P(100, "AcDbDictionary"); P(281, 1); P(3, "ACAD_GROUP"); P(350, groups);
            P(0, "DICTIONARY"); P(5, groups); P(330, root); P(100, "AcDbDictionary"); P(281, 1);
            P(0, "ENDSEC");
            P(0, "EOF");

            string body = w.ToString();
            using (w = new StreamWriter(file))
            {
                // The header holds only $ACADVER, $HANDSEED and $INSUNITS, whereas netDxf writes
                // the full set of header variables its DrawingVariables keep.
                P(0, "SECTION"); P(2, "HEADER");
                P(9, "$ACADVER"); P(1, "AC1021");
                P(9, "$HANDSEED"); P(5, H());
                P(9, "$INSUNITS"); P(70, InsUnits);
                P(0, "ENDSEC");
                w.Write(body);
            }
        }

        private static (int, int) Split(TextAlignment a)
        {
            switch (a)
            {
                case TextAlignment.Aligned: return (3, 0);
                case TextAlignment.Middle: return (4, 0);
                case TextAlignment.Fit: return (5, 0);
            }
            int i = (int)a;
            int[] vertical = { 3, 2, 1, 0 };
            return (i % 3, vertical[i / 3]);
        }

        private static TextAlignment Join(int h, int v)
        {
            if (h >= 3) return h == 3 ? TextAlignment.Aligned : h == 4 ? TextAlignment.Middle : TextAlignment.Fit;
            int[] row = { 3, 2, 1, 0 };
            return (TextAlignment)(row[v < 0 || v > 3 ? 0 : v] * 3 + h);
        }
        #endregion Save

        #region Load

        /// <summary>
        /// Reads the file only as ASCII text, taking lines in pairs, and throws FormatException on
        /// a line that is not a group code, whereas netDxf's Load also reads binary DXF.
        /// </summary>
        public static DxfDocument Load(string file)
        {
            var lines = File.ReadAllLines(file);
            var pairs = new List<(int Code, string Value)>(lines.Length / 2);
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, _ci, out int code))
                    throw new FormatException($"Invalid group code in line {i + 1} of {file}.");
                pairs.Add((code, lines[i + 1].Trim()));
            }
            var doc = new DxfDocument();
            new Reader(doc, pairs).Read();
            return doc;
        }

        private class Reader
        {
            private readonly DxfDocument _doc;
            private readonly List<(int Code, string Value)> _pairs;
            private readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, Linetype> _ltypes = new Dictionary<string, Linetype>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, Block> _blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
            private readonly List<(Insert Insert, string Name)> _inserts = new List<(Insert, string)>();
            private int _pos;

            public Reader(DxfDocument doc, List<(int, string)> pairs) { _doc = doc; _pairs = pairs; }

            public void Read()
            {
                while (_pos < _pairs.Count)
                {
                    var p = _pairs[_pos++];
                    if (p.Code != 0 || p.Value != "SECTION" || _pos >= _pairs.Count) continue;
                    string name = _pairs[_pos++].Value;
                    if (name == "HEADER") ReadHeader();
                    else if (name == "TABLES") ReadTables();
                    else if (name == "BLOCKS") ReadBlocks();
                    else if (name == "ENTITIES") _doc.Entities.AddRange(ReadEntities());
                    else SkipTo("ENDSEC");
                }
                foreach (var (insert, name) in _inserts)
                    insert.Block = _blocks.TryGetValue(name, out var b) ? b : null;
                _doc.Layers.AddRange(_layers.Values);
                _doc.Linetypes.AddRange(_ltypes.Values);
                _doc.Blocks.AddRange(_blocks.Values);
            }

            private void SkipTo(string marker)
            {
                while (_pos < _pairs.Count && !(_pairs[_pos].Code == 0 && _pairs[_pos].Value == marker)) _pos++;
                _pos++;
            }

            /// <summary>The group codes of one record, up to the next code 0.</summary>
            private List<(int Code, string Value)> Record()
            {
                var r = new List<(int, string)>();
                while (_pos < _pairs.Count && _pairs[_pos].Code != 0) r.Add(_pairs[_pos++]);
                return r;
            }

            private void ReadHeader()
            {
                while (_pos < _pairs.Count && !(_pairs[_pos].Code == 0 && _pairs[_pos].Value == "ENDSEC"))
                {
                    var p = _pairs[_pos++];
                    if (p.Code == 9 && p.Value == "$INSUNITS" && _pos < _pairs.Count) _doc.InsUnits = I(_pairs[_pos++].Value);
                }
                _pos++;
            }

            private void ReadTables()
            {
                while (_pos < _pairs.Count)
                {
                    var p = _pairs[_pos++];
                    if (p.Code != 0) continue;
                    if (p.Value == "ENDSEC") return;
                    var r = Record();
                    if (p.Value == "LTYPE")
                    {
                        var t = new Linetype(S(r, 2, "Continuous")) { Description = S(r, 3, string.Empty) };
                        t.Segments.AddRange(r.Where(g => g.Code == 49).Select(g => F(g.Value)));
                        _ltypes[t.Name] = t;
                    }
                    else if (p.Value == "LAYER")
                    {
                        var l = new Layer(S(r, 2, "0"));
                        int color = I(S(r, 62, "7"));
                        l.IsVisible = color >= 0;
                        l.IsFrozen = (I(S(r, 70, "0")) & 1) != 0;
                        l.Color = Has(r, 420) ? AciColor.FromTrueColor(I(S(r, 420, "0"))) : new AciColor((short)Math.Abs(color));
                        l.Linetype = LinetypeOf(S(r, 6, "Continuous"));
                        l.Lineweight = (Lineweight)I(S(r, 370, "-3"));
                        _layers[l.Name] = l;
                    }
                }
            }

            private void ReadBlocks()
            {
                while (_pos < _pairs.Count)
                {
                    var p = _pairs[_pos++];
                    if (p.Code != 0) continue;
                    if (p.Value == "ENDSEC") return;
                    if (p.Value != "BLOCK") continue;
                    var r = Record();
                    var b = new Block(S(r, 2, string.Empty)) { Origin = V(r, 10), Description = Has(r, 4) ? S(r, 4, null) : null };
                    b.Entities.AddRange(ReadEntities("ENDBLK"));
                    _blocks[b.Name] = b;
                }
            }

            /// <summary>Reads entities up to the end marker (ENDSEC or ENDBLK); entities of other types are skipped.</summary>
            private List<EntityObject> ReadEntities(string end = "ENDSEC")
            {
                var list = new List<EntityObject>();
                while (_pos < _pairs.Count)
                {
                    var type = _pairs[_pos++].Value;
                    if (type == end) { Record(); break; }
                    var r = Record();
                    EntityObject e = null;
                    switch (type)
                    {
                        case "LINE": e = new Line(V(r, 10), V(r, 11)); break;
                        case "CIRCLE": e = new Circle(V(r, 10), F(S(r, 40, "0"))); break;
                        case "ARC": e = new Arc(V(r, 10), F(S(r, 40, "0")), F(S(r, 50, "0")), F(S(r, 51, "360"))); break;
                        case "ELLIPSE":
                            e = new Ellipse(V(r, 10), V(r, 11), F(S(r, 40, "1"))) { StartParameter = F(S(r, 41, "0")), EndParameter = F(S(r, 42, (2 * Math.PI).ToString("R", _ci))) };
                            break;
                        case "TEXT":
                        case "ATTDEF":
                            // An attribute definition keeps its tag in code 2 and its vertical alignment in code 74.
                            var (h, v) = (I(S(r, 72, "0")), I(S(r, type == "TEXT" ? 73 : 74, "0")));
                            var (value, position, height) = (S(r, 1, string.Empty).Replace("\\P", "\r\n"), h == 0 && v == 0 || !Has(r, 11) ? V(r, 10) : V(r, 11), F(S(r, 40, "1")));
                            // An attribute definition is kept as an ordinary entity in its block's
                            // entity list, whereas netDxf keeps attribute definitions apart in
                            // Block.AttributeDefinitions.
                            var text = type == "TEXT" ? new Text(value, position, height) : new AttributeDefinition(S(r, 2, string.Empty), value, position, height);
                            text.Rotation = F(S(r, 50, "0"));
                            text.WidthFactor = F(S(r, 41, "1"));
                            text.Alignment = Join(h, v);
                            e = text;
                            break;
                        case "LWPOLYLINE":
                            var lw = new LwPolyline { IsClosed = (I(S(r, 70, "0")) & 1) != 0, Elevation = F(S(r, 38, "0")), ConstantWidth = F(S(r, 43, "0")) };
                            foreach (var g in r)
                            {
                                if (g.Code == 10) lw.Vertexes.Add(new LwPolylineVertex(new Vector2(F(g.Value), 0)));
                                else if (g.Code == 20 && lw.Vertexes.Count > 0) { var last = lw.Vertexes[lw.Vertexes.Count - 1]; last.Position = new Vector2(last.Position.X, F(g.Value)); }
                                else if (g.Code == 42 && lw.Vertexes.Count > 0) lw.Vertexes[lw.Vertexes.Count - 1].Bulge = F(g.Value);
                            }
                            e = lw;
                            break;
                        case "POLYLINE":
                            var pl = new Polyline { IsClosed = (I(S(r, 70, "0")) & 1) != 0 };
                            while (_pos < _pairs.Count && _pairs[_pos].Value == "VERTEX")
                            {
                                _pos++;
                                var vr = Record();
                                // Face records of polyface meshes (flag 128 without 64) carry no position.
                                if ((I(S(vr, 70, "0")) & 192) != 128) pl.Vertexes.Add(V(vr, 10));
                            }
                            if (_pos < _pairs.Count && _pairs[_pos].Value == "SEQEND") { _pos++; Record(); }
                            e = pl;
                            break;
                        case "INSERT":
                            var ins = new Insert(null, V(r, 10))
                            {
                                Scale = new Vector3(F(S(r, 41, "1")), F(S(r, 42, "1")), F(S(r, 43, "1"))), Rotation = F(S(r, 50, "0"))
                            };
                            _inserts.Add((ins, S(r, 2, string.Empty)));
                            e = ins;
                            break;
                    }
                    // Only the types in the switch above are kept, so MTEXT, SPLINE, HATCH,
                    // DIMENSION and the ATTRIB records that follow an INSERT are dropped, whereas
                    // netDxf reads all of these, the attributes into Insert.Attributes.
                    if (e == null) continue;
                    e.Layer = LayerOf(S(r, 8, "0"));
                    e.Linetype = LinetypeOf(S(r, 6, "ByLayer"));
                    int color = I(S(r, 62, "256"));
                    e.Color = Has(r, 420) ? AciColor.FromTrueColor(I(S(r, 420, "0"))) : new AciColor((short)color);
                    e.Lineweight = (Lineweight)I(S(r, 370, "-1"));
                    e.LinetypeScale = F(S(r, 48, "1"));
                    e.Thickness = F(S(r, 39, "0"));
                    e.IsVisible = S(r, 60, "0") != "1";
                    e.Normal = Has(r, 210) ? V(r, 210) : Vector3.UnitZ;
                    list.Add(e);
                }
                return list;
            }

            private Layer LayerOf(string name)
            {
                if (!_layers.TryGetValue(name, out var l)) _layers.Add(name, l = new Layer(name));
                return l;
            }

            private Linetype LinetypeOf(string name)
            {
                if (!_ltypes.TryGetValue(name, out var t)) { t = new Linetype(name); if (!name.StartsWith("By", StringComparison.OrdinalIgnoreCase)) _ltypes.Add(name, t); }
                return t;
            }

            private static bool Has(List<(int Code, string Value)> r, int code) => r.Any(g => g.Code == code);
            private static string S(List<(int Code, string Value)> r, int code, string def) { foreach (var g in r) if (g.Code == code) return g.Value; return def; }
            private static double F(string s) => double.Parse(s, NumberStyles.Float, _ci);
            private static int I(string s) => int.Parse(s, NumberStyles.Integer, _ci);
            private static Vector3 V(List<(int Code, string Value)> r, int code) => new Vector3(F(S(r, code, "0")), F(S(r, code + 10, "0")), F(S(r, code + 20, "0")));
        }
        #endregion Load
    }
}
