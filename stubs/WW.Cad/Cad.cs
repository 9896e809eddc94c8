// Stand-in for WW.Cad: the model, entity and table classes as plain objects holding the values they
// are given, and the wireframe graphics factory base. It reads and writes no CAD file.
using System.Collections.Generic;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Drawing;
using WW.Math;
using WW.Math.Geometry;


namespace WW.Cad.Model
{
    /// <summary>Drawing units as numbered by DXF $INSUNITS; the singular names are aliases.</summary>
    public enum DrawingUnits
    {
        Unitless = 0, Unspecified = 0, Inches = 1, Inch = 1, Feet = 2, Foot = 2, Miles = 3, Mile = 3,
        Millimeters = 4, Millimeter = 4, Centimeters = 5, Centimeter = 5, Meters = 6, Meter = 6,
        Kilometers = 7, Kilometer = 7, Microinches = 8, Microinch = 8, Mils = 9, Milliinch = 9,
        Yards = 10, Yard = 10, Angstroms = 11, Angstrom = 11, Nanometers = 12, Nanometer = 12,
        Microns = 13, Mum = 13, Decimeters = 14, Decimeter = 14, Dekameters = 15, Decameter = 15,
        Hectometers = 16, Hectometer = 16, Gigameters = 17, Gigameter = 17,
        Astronomical = 18, AstronomicalUnit = 18, LightYears = 19, LightYear = 19, Parsecs = 20, Parsec = 20
    }

    public enum ColorType { ByLayer, ByBlock, ByColor, ByColorIndex, None }

    public struct Color
    {
        private readonly int _value;
        private Color(ColorType type, int value) { ColorType = type; _value = value; }
        public ColorType ColorType { get; }
        /// <summary>The RGB value, or the palette index of an indexed colour.</summary>
        public int Rgb => _value;
        public byte R => (byte)(_value >> 16);
        public byte G => (byte)(_value >> 8);
        public byte B => (byte)_value;
        public static Color ByLayer => new Color(ColorType.ByLayer, 256);
        public static Color ByBlock => new Color(ColorType.ByBlock, 0);
        public static Color CreateFromColorIndex(short index) => new Color(ColorType.ByColorIndex, index);
        public static Color CreateFromRgb(byte r, byte g, byte b) => new Color(ColorType.ByColor, (r << 16) | (g << 8) | b);
    }

    public class TransformConfig { }

    public class DxfModel
    {
        public DxfLayerCollection Layers { get; } = new DxfLayerCollection();
        public DxfEntityCollection Entities { get; } = new DxfEntityCollection();
    }

    public class DxfLayerCollection : List<DxfLayer>
    {
        public DxfLayer this[string name] => Find(l => l.Name == name);
    }
}

namespace WW.Cad.Base
{
    public static class DxfIndexedColorSet
    {
        public static readonly ArgbColor[] AcadBlackBackgroundIndexedColors = Create();

        /// <summary>The 256 ACI colours: 1-9 fixed, 10-249 by hue (15° steps) with five levels, full and half saturation, 250-255 greys.</summary>
        private static ArgbColor[] Create()
        {
            var c = new ArgbColor[256];
            int[] fix = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
            for (int i = 0; i < 10; i++) c[i] = new ArgbColor((byte)(fix[i] >> 16), (byte)(fix[i] >> 8), (byte)fix[i]);
            int[] levels = { 255, 204, 153, 127, 76 };
            for (int i = 10; i < 250; i++)
            {
                double v = levels[(i % 10) / 2], min = i % 2 == 1 ? v / 2 : 0, h = (i - 10) / 10 * 15 / 60.0;
                double f(double n) { double k = (n + h) % 6; return v - (v - min) * System.Math.Max(0, System.Math.Min(System.Math.Min(k, 4 - k), 1)); }
                c[i] = new ArgbColor((byte)System.Math.Round(f(5)), (byte)System.Math.Round(f(3)), (byte)System.Math.Round(f(1)));
            }
            int[] grey = { 51, 91, 132, 173, 214, 255 };
            for (int i = 0; i < 6; i++) c[250 + i] = new ArgbColor((byte)grey[i], (byte)grey[i], (byte)grey[i]);
            return c;
        }
    }
}

namespace WW.Cad.Model.Tables
{
    public class DxfLayer
    {
        public DxfLayer() { }
        public DxfLayer(string name) { Name = name; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Frozen { get; set; }
        public short LineWeight { get; set; } = -3;
        public Color Color { get; set; } = Color.CreateFromColorIndex(7);
        public DxfLineType LineType { get; set; }
    }

    public class DxfLineType
    {
        public DxfLineType() { }
        public DxfLineType(string name) { Name = name; }
        public DxfLineType(string name, params double[] lengths) : this(name)
        {
            foreach (var l in lengths) Elements.Add(new Element(l));
        }
        public string Name { get; set; }
        public List<Element> Elements { get; } = new List<Element>();

        public class Element
        {
            public Element() { }
            public Element(double length) { Length = length; }
            public double Length { get; set; }
            public bool IsShape { get; set; }
            public bool IsText { get; set; }
        }
    }
}

namespace WW.Cad.Model.Entities
{
    public class EntityColor
    {
        private readonly Color _color;
        private EntityColor(Color color) { _color = color; }
        public ColorType ColorType => _color.ColorType;
        public int Rgb => _color.Rgb;
        public byte R => _color.R;
        public byte G => _color.G;
        public byte B => _color.B;
        public static EntityColor ByLayer => new EntityColor(Color.ByLayer);
        public static EntityColor ByBlock => new EntityColor(Color.ByBlock);
        public static EntityColor Default => ByLayer;
        public static EntityColor CreateFromColorIndex(short index) => new EntityColor(Color.CreateFromColorIndex(index));
        public static EntityColor CreateFromColorIndex(ColorType type, short index) => type == ColorType.ByColorIndex ? CreateFromColorIndex(index) : type == ColorType.ByBlock ? ByBlock : ByLayer;
        public static EntityColor CreateFromRgb(byte r, byte g, byte b) => new EntityColor(Color.CreateFromRgb(r, g, b));
        public override bool Equals(object obj) => obj is EntityColor c && c.ColorType == ColorType && c.Rgb == Rgb;
        public override int GetHashCode() => Rgb ^ (int)ColorType;
        public static bool operator ==(EntityColor a, EntityColor b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(EntityColor a, EntityColor b) => !(a == b);
    }

    public enum BoundaryPathType { Default, External, Polyline, Derived, Textbox, Outermost }
    public enum TextHorizontalAlignment { Left, Center, Right, Aligned, Middle, Fit }
    public enum TextVerticalAlignment { Baseline, Bottom, Middle, Top }

    public abstract class DxfEntity
    {
        public bool Visible { get; set; } = true;
        public DxfLayer Layer { get; set; }
        public EntityColor Color { get; set; } = EntityColor.ByLayer;
        public DxfLineType LineType { get; set; }
        public short LineWeight { get; set; } = -2;
        public Vector3D ZAxis { get; set; } = new Vector3D(0, 0, 1);

        /// <summary>Applies the matrix to the entity's points.</summary>
        public virtual void TransformMe(TransformConfig config, Matrix4D matrix) { }
    }

    public class DxfEntityCollection : List<DxfEntity> { }

    public class DxfInsert : DxfEntity
    {
        public Point3D InsertionPoint { get; set; }
        public object Block { get; set; }
    }

    public class DxfLine : DxfEntity
    {
        public DxfLine() { }
        public DxfLine(Point3D start, Point3D end) { Start = start; End = end; }
        public Point3D Start { get; set; }
        public Point3D End { get; set; }
        public override void TransformMe(TransformConfig config, Matrix4D matrix) { Start = matrix.Transform(Start); End = matrix.Transform(End); }
    }

    public class DxfCircle : DxfEntity
    {
        public DxfCircle() { }
        public DxfCircle(Point3D center, double radius) { Center = center; Radius = radius; }
        public Point3D Center { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// Moves only the centre: the radius, the normal and an arc's angles are left unchanged by
        /// scaling or rotation, unlike in WW.Cad.
        /// </summary>
        public override void TransformMe(TransformConfig config, Matrix4D matrix) => Center = matrix.Transform(Center);
    }

    public class DxfArc : DxfCircle
    {
        public DxfArc() { }
        public DxfArc(Point3D center, double radius, double startAngle, double endAngle) : base(center, radius) { StartAngle = startAngle; EndAngle = endAngle; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    public class DxfEllipse : DxfEntity
    {
        public DxfEllipse() { }
        public DxfEllipse(Point3D center, Vector3D majorAxisEndPoint, double minorToMajorRatio) { Center = center; MajorAxisEndPoint = majorAxisEndPoint; MinorToMajorRatio = minorToMajorRatio; }
        public Point3D Center { get; set; }
        public Vector3D MajorAxisEndPoint { get; set; }
        public double MinorToMajorRatio { get; set; }
        public double StartParameter { get; set; }
        public double EndParameter { get; set; } = 2 * System.Math.PI;
    }

    public class DxfText : DxfEntity
    {
        public DxfText() { }
        public DxfText(string text, Point3D alignmentPoint1) { Text = text; AlignmentPoint1 = alignmentPoint1; }
        public DxfText(string text, Point3D alignmentPoint1, double height) : this(text, alignmentPoint1) { Height = height; }
        public string Text { get; set; }
        public Point3D AlignmentPoint1 { get; set; }
        public double Height { get; set; } = 1;
        public double Rotation { get; set; }
        public bool IsBackwards { get; set; }
        public bool IsUpsideDown { get; set; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }
        public TextVerticalAlignment VerticalAlignment { get; set; }
    }

    public class Dxf3DFace : DxfEntity
    {
        public Dxf3DFace() { }
        public Dxf3DFace(Point3D[] points) { Points = points; }
        public Point3D[] Points { get; set; } = new Point3D[4];
        public bool FirstEdgeInvisible { get; set; }
        public bool SecondEdgeInvisible { get; set; }
        public bool ThirdEdgeInvisible { get; set; }
        public bool FourthEdgeInvisible { get; set; }
    }

    public class DxfVertex2D
    {
        public DxfVertex2D() { }
        public DxfVertex2D(double x, double y) { Position = new Point2D(x, y); }
        public Point2D Position { get; set; }
        public double Bulge { get; set; }
    }

    public class DxfPolyline2D : DxfEntity
    {
        public DxfPolyline2D() { }
        public DxfPolyline2D(params DxfVertex2D[] vertices) { Vertices.AddRange(vertices); }
        public bool Closed { get; set; }
        public List<DxfVertex2D> Vertices { get; } = new List<DxfVertex2D>();
    }

    public class DxfLwPolyline : DxfEntity
    {
        public DxfLwPolyline() { }
        public DxfLwPolyline(params Point2D[] points) { foreach (var p in points) Vertices.Add(new DxfVertex2D(p.X, p.Y)); }
        public bool Closed { get; set; }
        public List<DxfVertex2D> Vertices { get; } = new List<DxfVertex2D>();
    }

    public class DxfVertex3D
    {
        public DxfVertex3D() { }
        public DxfVertex3D(double x, double y, double z) { Position = new Point3D(x, y, z); }
        public Point3D Position { get; set; }
    }

    public class DxfPolyline3D : DxfEntity
    {
        public DxfPolyline3D() { }
        public DxfPolyline3D(params DxfVertex3D[] vertices) { Vertices.AddRange(vertices); }
        public DxfPolyline3D(params Point3D[] points) { foreach (var p in points) Vertices.Add(new DxfVertex3D(p.X, p.Y, p.Z)); }
        public bool Closed { get; set; }
        public List<DxfVertex3D> Vertices { get; } = new List<DxfVertex3D>();
        public override void TransformMe(TransformConfig config, Matrix4D matrix) { foreach (var v in Vertices) v.Position = matrix.Transform(v.Position); }
    }

    public class DxfMeshFace
    {
        public List<DxfVertex3D> Corners { get; } = new List<DxfVertex3D>();
    }

    public class DxfPolyfaceMesh : DxfEntity
    {
        public List<DxfVertex3D> Vertices { get; } = new List<DxfVertex3D>();
        public List<DxfMeshFace> Faces { get; } = new List<DxfMeshFace>();
    }

    public class DxfHatch : DxfEntity
    {
        public double PixelSize { get; set; }
        public List<BoundaryPath> BoundaryPaths { get; } = new List<BoundaryPath>();

        public class BoundaryPath
        {
            public BoundaryPath() { }
            public BoundaryPath(BoundaryPathType type) { Type = type; }
            public BoundaryPathType Type { get; set; }
            public Polyline PolylineData { get; set; }
            public List<object> Edges { get; } = new List<object>();

            public class Polyline
            {
                public Polyline() { }
                public Polyline(params Point2D[] points) { Vertices.AddRange(points); }
                public List<Point2D> Vertices { get; } = new List<Point2D>();
                public bool Closed { get; set; }
            }

            public class SplineEdge
            {
                public int Degree { get; set; }
                public List<Point2D> ControlPoints { get; } = new List<Point2D>();
                public List<double> Knots { get; } = new List<double>();
            }
        }
    }
}

namespace WW.Cad.Drawing
{
    public class DrawContext
    {
        public class Wireframe : DrawContext { }
    }

    /// <summary>Receives the wireframe graphics of entities; a subclass overrides what it collects.</summary>
    public abstract class BaseWireframeGraphicsFactory
    {
        protected BaseWireframeGraphicsFactory() { }
        public virtual void CreateDot(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, Vector4D position) { }
        public virtual void CreateLine(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, Vector4D start, Vector4D end) { }
        public virtual void CreatePath(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IList<Polyline4D> polylines, bool fill, bool correctForBackgroundColor) { }
        public virtual void CreatePathAsOne(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IList<Polyline4D> polylines, bool fill, bool correctForBackgroundColor) { }
        public virtual void CreateShape(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IShape4D shape) { }
    }
}
