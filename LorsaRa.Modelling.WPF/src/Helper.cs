using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using FontStyles = LorsaRa.Modelling.Materials.FontStyles;
using FontWeights = LorsaRa.Modelling.Materials.FontWeights;

namespace LorsaRa.Modelling.WPF
{
  /// <summary>
  /// The first and last point (both inclusive) of one contour in a point buffer.
  /// </summary>
  public struct Indices
  {
    public Indices(int from, int to)
    {
      From = from;
      To = to;
    }

    public int From { get; }
    public int To { get; }
  }

  public static class Helper
  {
    #region XML

    /// <summary>
    /// The part saves none of its own types, so nothing is registered.
    /// </summary>
    public static void AddXMLSerializators(IWriter writer)
    {
    }

    public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
    {
    }

    #endregion

    #region Text

    /// <summary>
    /// Font sizes are given in WPF units, the em size FormattedText takes.
    /// </summary>
    public static double ComputeEmSize(double fontSize)
    {
      return fontSize;
    }

    /// <summary>
    /// The installed family with the given name (case-insensitive), or null.
    /// </summary>
    public static FontFamily GetFontFamily(string familyName)
    {
      if (string.IsNullOrEmpty(familyName))
        return null;
      return Fonts.SystemFontFamilies.FirstOrDefault(f => string.Equals(f.Source, familyName, StringComparison.InvariantCultureIgnoreCase));
    }

    public static FontWeight Convert(FontWeights fontWeight)
    {
      return FontWeight.FromOpenTypeWeight((int)fontWeight);
    }

    public static FontStyle Convert(FontStyles fontStyle)
    {
      switch (fontStyle)
      {
        case FontStyles.Italic:
          return System.Windows.FontStyles.Italic;
        case FontStyles.Oblique:
          return System.Windows.FontStyles.Oblique;
        default:
          return System.Windows.FontStyles.Normal;
      }
    }

    public static TextAlignment Convert(Alignment alignment) => LorsaRa.Common.WPF.Converters.TextAlignmentConverter.Convert(alignment);

    public static Alignment Convert(this TextAlignment alignment) => LorsaRa.Common.WPF.Converters.TextAlignmentConverter.Convert(alignment);

    /// <summary>
    /// The outline of the text in WPF units (y down), scaled by the factor that fits it into a
    /// width x height box; a zero box side does not constrain.
    /// </summary>
    public static Geometry CreateText(FontFamily family, string text, double emSize, FontWeight fontWeight, FontStyle fontStyle, TextAlignment textAlignment, double width, double height)
    {
      var geometry = CreateText(family, text, emSize, fontWeight, fontStyle, textAlignment, out double scale, width, height);
      if (geometry != null && scale != 1.0)
        geometry.Transform = new ScaleTransform(scale, scale);
      return geometry;
    }

    /// <summary>
    /// The outline of the text in WPF units (y down) at emSize; finalScale is the factor that fits
    /// it into a width x height box (1 when neither side is given).
    /// </summary>
    public static Geometry CreateText(FontFamily family, string text, double emSize, FontWeight fontWeight, FontStyle fontStyle, TextAlignment textAlignment, out double finalScale, double width, double height)
    {
      finalScale = 1.0;
      if (family == null || string.IsNullOrEmpty(text) || emSize <= 0)
        return null;

      var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface(family, fontStyle, fontWeight, FontStretches.Normal), emSize, Brushes.Black, 1.0) { TextAlignment = textAlignment };
      if (width > 0 && formattedText.Width > 0)
        finalScale = width / formattedText.Width;
      if (height > 0 && formattedText.Height > 0)
        finalScale = width > 0 ? System.Math.Min(finalScale, height / formattedText.Height) : height / formattedText.Height;
      return formattedText.BuildGeometry(new Point());
    }

    /// <summary>
    /// Flattens the geometry to polylines within the tolerance: the points of every figure are
    /// appended to points (a closed figure ends on its start point) and its range to indices.
    /// </summary>
    public static void ConvertGeometry(this Geometry geometry, List<Vector2> points, List<Indices> indices, double tolerance)
    {
      points.Clear();
      indices.Clear();
      var flattened = geometry.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
      var matrix = flattened.Transform?.Value ?? System.Windows.Media.Matrix.Identity;
      foreach (var figure in flattened.Figures)
      {
        int from = points.Count;
        points.Add(ToVector(figure.StartPoint, matrix));
        foreach (var segment in figure.Segments)
        {
          if (segment is LineSegment line)
            points.Add(ToVector(line.Point, matrix));
          else if (segment is PolyLineSegment polyline)
            foreach (var p in polyline.Points)
              points.Add(ToVector(p, matrix));
        }
        if (figure.IsClosed && points[points.Count - 1] != points[from])
          points.Add(points[from]);
        if (points.Count - from < 2)
          points.RemoveRange(from, points.Count - from);
        else
          indices.Add(new Indices(from, points.Count - 1));
      }
    }

    private static Vector2 ToVector(Point point, System.Windows.Media.Matrix matrix)
    {
      point = matrix.Transform(point);
      return new Vector2(point.X, point.Y);
    }

    /// <summary>
    /// One polyline per contour over a copy of the points.
    /// </summary>
    public static LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh CreatePolylineMesh(this List<Vector2> points, List<Indices> indices)
    {
      return new LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh(new List<Vector2>(points),
        indices.Select(i => new IndexPolyline(Common.Collections.Helper.GenerateIndices(i.From, i.To))).ToList());
    }

    /// <summary>
    /// Triangulates the area the contours enclose (non-zero winding, so holes stay open): a
    /// Delaunay triangulation constrained to the contour edges, of which the triangles whose
    /// centre lies outside are dropped. Both outputs are null when nothing is enclosed.
    /// </summary>
    public static void CreateTriangleMesh(this List<Vector2> contourPoints, List<Indices> indices, out Vector2[] points, out IndexTriangle[] triangles)
    {
      points = null;
      triangles = null;
      var triangulation = new LorsaRa.Math.LinearAlgebra.Geometry.D2.DelaunayTriangulation();
      foreach (var contour in indices)
      {
        int first = triangulation.Points.Count;
        int to = contour.To;
        if (to > contour.From && contourPoints[to] == contourPoints[contour.From])
          to--;
        for (int i = contour.From; i <= to; i++)
          if (triangulation.Points.Count == first || triangulation.Points[triangulation.Points.Count - 1] != contourPoints[i])
            triangulation.Points.Add(contourPoints[i]);
        int last = triangulation.Points.Count - 1;
        if (last - first < 2)
          continue;
        for (int i = first; i < last; i++)
          triangulation.EdgeConstraints.Add(new IndexLine(i, i + 1));
        triangulation.EdgeConstraints.Add(new IndexLine(last, first));
      }
      var result = new List<IndexTriangle>();
      triangulation.Triangulate(result);
      var vertices = triangulation.Points.ToArray();
      result.RemoveAll(t => Winding(contourPoints, indices, (vertices[t.Index1] + vertices[t.Index2] + vertices[t.Index3]) / 3.0) == 0);
      if (result.Count == 0)
        return;
      points = vertices;
      triangles = result.ToArray();
    }

    private static int Winding(List<Vector2> points, List<Indices> indices, Vector2 p)
    {
      int winding = 0;
      foreach (var contour in indices)
      {
        for (int i = contour.From; i <= contour.To; i++)
        {
          var a = points[i];
          var b = points[i == contour.To ? contour.From : i + 1];
          double side = (b.X1 - a.X1) * (p.X2 - a.X2) - (p.X1 - a.X1) * (b.X2 - a.X2);
          if (a.X2 <= p.X2 && b.X2 > p.X2 && side > 0)
            winding++;
          else if (a.X2 > p.X2 && b.X2 <= p.X2 && side < 0)
            winding--;
        }
      }
      return winding;
    }

    #endregion
  }
}
