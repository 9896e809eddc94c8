// Stand-in for netDxf: vectors, colours, line weights, tables, blocks and entities.
using System;
using System.Collections.Generic;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf
{
    public struct Vector2
    {
        public double X, Y;
        public Vector2(double x, double y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public double X, Y, Z;
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3 UnitZ => new Vector3(0, 0, 1);
    }

    /// <summary>Line weight in hundredths of a millimetre.</summary>
    public enum Lineweight : short
    {
        Default = -3, ByBlock = -2, ByLayer = -1, W0 = 0, W5 = 5, W9 = 9, W13 = 13, W15 = 15, W18 = 18, W20 = 20, W25 = 25,
        W30 = 30, W35 = 35, W40 = 40, W50 = 50, W53 = 53, W60 = 60, W70 = 70, W80 = 80, W90 = 90, W100 = 100, W106 = 106,
        W120 = 120, W140 = 140, W158 = 158, W200 = 200, W211 = 211
    }

    /// <summary>An AutoCAD colour index (0 by block, 256 by layer), or a true colour.</summary>
    public class AciColor : IEquatable<AciColor>
    {
        private static readonly byte[][] _palette = CreatePalette();

        public AciColor(short index)
        {
            Index = index;
            // An index outside 0–255 silently takes the RGB of entry 7 in this stub, whereas
            // netDxf's public index constructor throws ArgumentOutOfRangeException for any index
            // outside 1–255, so ByLayer (256) and ByBlock (0) built through it here would fail
            // there.
            var c = _palette[index >= 0 && index < 256 ? index : 7];
            R = c[0]; G = c[1]; B = c[2];
        }

        public AciColor(byte r, byte g, byte b)
        {
            R = r; G = g; B = b;
            UseTrueColor = true;
            Index = NearestIndex(r, g, b);
        }

        public short Index { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public bool UseTrueColor { get; }
        public bool IsByLayer => !UseTrueColor && Index == 256;
        public bool IsByBlock => !UseTrueColor && Index == 0;

        public static AciColor ByLayer => new AciColor(256);
        public static AciColor ByBlock => new AciColor(0);
        public static AciColor Default => new AciColor(7);
        public static AciColor Red => new AciColor(1);
        public static AciColor Yellow => new AciColor(2);
        public static AciColor Green => new AciColor(3);
        public static AciColor Cyan => new AciColor(4);
        public static AciColor Blue => new AciColor(5);
        public static AciColor Magenta => new AciColor(6);

        public int ToTrueColor() => (R << 16) | (G << 8) | B;
        public static AciColor FromTrueColor(int value) => new AciColor((byte)(value >> 16), (byte)(value >> 8), (byte)value);

        /// <summary>The palette entry closest in RGB to the given colour; an exact palette colour gives its index.</summary>
        public static short NearestIndex(byte r, byte g, byte b)
        {
            short best = 7; int dist = int.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                var c = _palette[i];
                int d = (c[0] - r) * (c[0] - r) + (c[1] - g) * (c[1] - g) + (c[2] - b) * (c[2] - b);
                if (d < dist) { dist = d; best = i; }
            }
            return best;
        }

        public bool Equals(AciColor other) => other != null && other.Index == Index && other.UseTrueColor == UseTrueColor && other.R == R && other.G == G && other.B == B;
        public override bool Equals(object obj) => Equals(obj as AciColor);
        public override int GetHashCode() => ToTrueColor() ^ Index;

        /// <summary>The 256 ACI colours: 1-9 fixed, 10-249 by hue (15° steps) with five levels, full and half saturation, 250-255 greys.</summary>
        private static byte[][] CreatePalette()
        {
            var p = new byte[257][];
            int[] fix = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
            for (int i = 0; i < 10; i++) p[i] = new[] { (byte)(fix[i] >> 16), (byte)(fix[i] >> 8), (byte)fix[i] };
            int[] levels = { 255, 204, 153, 127, 76 };
            for (int i = 10; i < 250; i++)
            {
                double v = levels[(i % 10) / 2], min = i % 2 == 1 ? v / 2 : 0, h = (i - 10) / 10 * 15 / 60.0;
                byte f(double n) { double k = (n + h) % 6; return (byte)Math.Round(v - (v - min) * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))); }
                p[i] = new[] { f(5), f(3), f(1) };
            }
            int[] grey = { 51, 91, 132, 173, 214, 255 };
            for (int i = 0; i < 6; i++) p[250 + i] = new[] { (byte)grey[i], (byte)grey[i], (byte)grey[i] };
            p[256] = p[7];
            return p;
        }
    }
}

namespace netDxf.Tables
{
    public abstract class TableObject
    {
        protected TableObject(string name) { Name = name; }
        public string Name { get; set; }

        /// <summary>Characters a table name (layer, line type, block) may not hold.</summary>
        public static IEnumerable<string> InvalidCharacters { get; } = new[] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", ";", ",", "=", "`" };

        public static bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var c in InvalidCharacters) if (name.Contains(c)) return false;
            return true;
        }
    }

    public class Linetype : TableObject
    {
        public Linetype(string name) : base(name) { }
        public Linetype(string name, IEnumerable<double> segments) : base(name) { Segments.AddRange(segments); }
        public string Description { get; set; } = string.Empty;
        /// <summary>Dash lengths: positive drawn, negative gap, zero a dot.</summary>
        public List<double> Segments { get; } = new List<double>();
        public static Linetype ByLayer => new Linetype("ByLayer");
        public static Linetype ByBlock => new Linetype("ByBlock");
        public static Linetype Continuous => new Linetype("Continuous");
    }

    public class Layer : TableObject
    {
        public Layer(string name) : base(name) { }
        public AciColor Color { get; set; } = AciColor.Default;
        public Linetype Linetype { get; set; } = Linetype.Continuous;
        public Lineweight Lineweight { get; set; } = Lineweight.Default;
        public bool IsVisible { get; set; } = true;
        public bool IsFrozen { get; set; }
        public static Layer Default => new Layer("0");
    }
}

namespace netDxf.Blocks
{
    public class Block : TableObject
    {
        public Block(string name) : base(name) { }
        public Block(string name, IEnumerable<Entities.EntityObject> entities) : base(name) { Entities.AddRange(entities); }
        public string Description { get; set; }
        public Vector3 Origin { get; set; }
        public List<Entities.EntityObject> Entities { get; } = new List<Entities.EntityObject>();
    }
}

namespace netDxf.Entities
{
    public enum TextAlignment
    {
        TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight,
        BaselineLeft, BaselineCenter, BaselineRight, Aligned, Middle, Fit
    }

    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = Layer.Default;
        public Linetype Linetype { get; set; } = Linetype.ByLayer;
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Lineweight Lineweight { get; set; } = Lineweight.ByLayer;
        public double LinetypeScale { get; set; } = 1;
        /// <summary>Extrusion thickness along the normal.</summary>
        public double Thickness { get; set; }
        public bool IsVisible { get; set; } = true;
        public Vector3 Normal { get; set; } = Vector3.UnitZ;
    }

    public class Line : EntityObject
    {
        public Line(Vector3 start, Vector3 end) { StartPoint = start; EndPoint = end; }
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
    }

    public class LwPolylineVertex
    {
        public LwPolylineVertex(Vector2 position, double bulge = 0) { Position = position; Bulge = bulge; }
        public Vector2 Position { get; set; }
        public double Bulge { get; set; }
    }

    /// <summary>A 2D polyline in the plane of its normal, at its elevation.</summary>
    public class LwPolyline : EntityObject
    {
        public List<LwPolylineVertex> Vertexes { get; } = new List<LwPolylineVertex>();
        public double Elevation { get; set; }
        public double ConstantWidth { get; set; }
        public bool IsClosed { get; set; }
    }

    /// <summary>A 3D polyline.</summary>
    public class Polyline : EntityObject
    {
        public Polyline() { }
        public Polyline(IEnumerable<Vector3> vertexes, bool isClosed = false) { Vertexes.AddRange(vertexes); IsClosed = isClosed; }
        public List<Vector3> Vertexes { get; } = new List<Vector3>();
        public bool IsClosed { get; set; }
    }

    public class Circle : EntityObject
    {
        public Circle(Vector3 center, double radius) { Center = center; Radius = radius; }
        public Vector3 Center { get; set; }
        public double Radius { get; set; }
    }

    /// <summary>An arc; angles in degrees, counter-clockwise from start to end.</summary>
    public class Arc : Circle
    {
        public Arc(Vector3 center, double radius, double startAngle, double endAngle) : base(center, radius) { StartAngle = startAngle; EndAngle = endAngle; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    /// <summary>An ellipse in world coordinates: major axis end point relative to the centre, ratio minor/major, parameters in radians.</summary>
    public class Ellipse : EntityObject
    {
        public Ellipse(Vector3 center, Vector3 majorAxis, double ratio) { Center = center; MajorAxis = majorAxis; Ratio = ratio; }
        public Vector3 Center { get; set; }
        public Vector3 MajorAxis { get; set; }
        public double Ratio { get; set; }
        public double StartParameter { get; set; }
        public double EndParameter { get; set; } = 2 * Math.PI;
    }

    /// <summary>A single-line text; Position is the alignment point, Rotation in degrees.</summary>
    public class Text : EntityObject
    {
        public Text(string value, Vector2 position, double height) : this(value, new Vector3(position.X, position.Y, 0), height) { }
        public Text(string value, Vector3 position, double height) { Value = value; Position = position; Height = height; }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;
    }

    /// <summary>An attribute definition of a block: a text holding the attribute's default value, named by its tag.</summary>
    public class AttributeDefinition : Text
    {
        public AttributeDefinition(string tag, string value, Vector3 position, double height) : base(value, position, height) { Tag = tag; }
        public string Tag { get; set; }
    }

    public class Insert : EntityObject
    {
        public Insert(Block block, Vector3 position) { Block = block; Position = position; }
        public Block Block { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);
        public double Rotation { get; set; }
    }
}
