/*
 * Converts one PDF page, read with PdfPig, into a scene graph: each non-clipping path becomes a
 * polyline geometry node and each word becomes a text node, all under one parent. Every coordinate
 * goes through ConvertPoint, so paths and text share one scale and lie flat in the X–Z plane.
 * Simplify flattens curves first, because only line commands reach the mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;
using Color = LorsaRa.Common.Colors;
using PdfColor = UglyToad.PdfPig.Graphics.Colors;
using PdfPoint = UglyToad.PdfPig.Core.PdfPoint;
using PdfPig = UglyToad.PdfPig.Core;


namespace LorsaRa.Modelling.IO;


public class PdfPigDrawingService : IPDFDrawingService
{
    public PdfPigDrawingService()
    {
        // Runs after the static ratio property is registered, and turns off its metadata flag.
        Metadata.IsEnabled[PdfDrawingRatioProperty.Metadata] = false;
    }

    ///<inheritdoc/>
    public ISceneNode<Vector3> ImportPDFDrawing(string filePath, int pageNumber, ITransformation<Vector3, double> transformation, double ratio)
    {
        filePath.ValidateNonNullOrEmptyArgument(nameof(filePath));

        List<ISceneNode<Vector3>> sceneNodes = [];

        // One mesher and one parameter set are built per import and shared by the line material of
        // every path.
        SimpleMesher mesher = SimpleMesher.FixedCount(25, 0.1);
        SurfaceMeshParameters<Vector3> drawingMeshParameters =
            new(
                mesher,
                mesher,
                new(CommonChannelsD3.Position,
                CommonChannelsD3.PolygonNormal),
                new(CommonChannelsD3.Position,
                CommonChannelsD3.Normal),
                100);

        using (PdfDocument document = PdfDocument.Open(filePath))
        {
            Page page = document.GetPage(pageNumber);

            foreach (PdfPath item in page.Paths)
            {
                // Clipping paths only bound other content, so they are skipped.
                if (!item.IsClipping)
                {
                    GeometryNode<PolylineMesh> node = ConvertPath(item, ratio, drawingMeshParameters);

                    if (node is not null)
                    {
                        sceneNodes.Add(node);
                    }
                }
            }

            // Words are read after paths, so text nodes follow path nodes among the parent's
            // children.
            foreach (Word word in page.GetWords())
            {
                if (!word.Letters.IsNullOrEmpty())
                {
                    TextNode node = ConvertText(word, ratio);

                    if (node is not null)
                    {
                        sceneNodes.Add(node);
                    }
                }
            }
        }

        return new SceneNode<Vector3>(sceneNodes) { Name = Path.GetFileName(filePath), Tag = filePath };
    }
    ///<inheritdoc/>
    public int GetPagesCount(string filePath)
    {
        filePath.ValidateNonNullOrEmptyArgument(nameof(filePath));

        using (PdfDocument document = PdfDocument.Open(filePath))
        {
            return document.NumberOfPages;
        }
    }
    ///<inheritdoc/>
    public double GetDrawingRatio(ISceneNode<Vector3> sceneNode)
    {
        // The value is read from the dynamic property registered at the end of the class.
        return sceneNode.Value<double>(PdfDrawingRatioProperty);
    }
    ///<inheritdoc/>
    public void SetDrawingRatio(ISceneNode<Vector3> sceneNode, double ratio)
    {
        sceneNode.SetValue(PdfDrawingRatioProperty, ratio);
    }


    /// <summary>
    /// Builds a text node from one word, using Calibri and the first letter's colour and point
    /// size. The height is the word's box height. When a text measurer is set, the height is
    /// instead the box width divided by the measured width-to-height ratio, so the text spans the
    /// word.
    /// </summary>
    static TextNode ConvertText(Word word, double ratio)
    {
        string text = word.Text;
        string fontFamily = "Calibri";

        Letter letter = word.Letters.First();

        PdfColor.IColor fillColor = letter.FillColor;

        double fontSize = letter.FontSize;
        double pointSize = letter.PointSize;

        double height = word.BoundingBox.Height;
        Vector3 position;
        double fontHeight;
        TextMaterial<Vector3> textMaterial;
        MatrixD3 textTransform;

        if (TextNode<Vector3>.TextMeasurement is not null)
        {
            Size2 size = TextNode<Vector3>.TextMeasurement.Measure(text, fontFamily, pointSize,
                FontWeights.Normal, FontStyles.Normal, 96, 1.0);

            // A box width of 50 and a measured size of 100 by 20 give an aspect of 5 and a height
            // of 10, which becomes about 8.93 after dividing by 1.12.
            double aspectRatio = size.Width / size.Height;

            height = word.BoundingBox.Width / aspectRatio;
            height /= 1.12;
        }

        position = ConvertPoint(new PdfPoint(word.BoundingBox.BottomLeft.X, word.BoundingBox.BottomLeft.Y), ratio);
        // Adds a quarter of the scaled height to the third coordinate of the converted bottom-left
        // corner.
        position.X3 += height * ratio * 0.25;

        // The scaled height is divided by a fixed factor to give the font height: a height of 10
        // and a ratio of 0.001 give about 22.2.
        fontHeight = height * ratio / 0.0004504504504504505;

        textMaterial = new TextMaterial<Vector3>(fontFamily, fontHeight,
            FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None,
            null, ConvertColor(fillColor),
            new ContentBox<Vector3>(Size2.Zero, RelativePositions.Center));

        TextNode node = new(text, textMaterial);
        // The inverse of the XY-to-XZ matrix, with its offset set to the converted position,
        // places the text node.
        textTransform = MatrixD3.XYToXZ.Inverse;
        textTransform.Offset = position;

        node.Transform(textTransform);

        return node;
    }

    /// <summary>
    /// Flattens each subpath and makes every line segment its own two-point polyline, so moves add
    /// no geometry. Line widths of zero or less become 1, the stroke colour goes through
    /// ConvertColor, and any dash pattern becomes a dash style with zero offset.
    /// </summary>
    static GeometryNode<PolylineMesh> ConvertPath(PdfPath item, double ratio, SurfaceMeshParameters<Vector3> meshParameters)
    {
        PdfColor.IColor fillColor = item.FillColor;
        PdfColor.IColor strokeColor = item.StrokeColor;
        bool isStroked = item.IsStroked;
        double lineWidth = (item.LineWidth > 0) ? item.LineWidth : 1;

        IReadOnlyList<double> dashArray = item.LineDashPattern?.Array;

        CurveMaterial<Vector3> lineMaterial = new CurveMaterial<Vector3>(lineWidth,
            new ColorBrush(ConvertColor(strokeColor)),
            dashArray is null ? null : new CurveDashStyle(0, dashArray.ToArray()),
            meshParameters);

        PolylineMesh drawingMesh = new([], []);

        foreach (PdfSubpath path in item)
        {
            // Each Bezier curve is replaced by four straight segments.
            PdfSubpath reducedPath = Simplify(path, 4);

            foreach (PdfSubpath.IPathCommand command in reducedPath.Commands)
            {
                if (command is PdfSubpath.Line line)
                {
                    drawingMesh.Add([ConvertPoint(line.From, ratio), ConvertPoint(line.To, ratio)]);
                }
            }
        }

        return drawingMesh.Node3D(lineMaterial);
    }

    /// <summary>
    /// Only RGB colours carry over, as float components; other colour spaces and null fall back to
    /// black.
    /// </summary>
    static Color.IColor ConvertColor(PdfColor.IColor color)
    {
        if (color is RGBColor rgb)
        {
            return new ColorScRGB((float)rgb.R, (float)rgb.G, (float)rgb.B);
        }

        return Color.Colors.Black;
    }

    /// <summary>
    /// PDF Y maps to negative Z on the Y = 0 plane: the point (100, 200) at ratio 0.001 becomes
    /// (0.1, 0, -0.2).
    /// </summary>
    static Vector3 ConvertPoint(PdfPoint point, double ratio)
    {
        return new Vector3(point.X * ratio, 0, -point.Y * ratio);
    }


    /// <summary>
    /// Rebuilds a subpath as a move to its first point followed by lines only. Lines keep their end
    /// point, each Bezier curve becomes n pieces, and other commands are dropped. A closed path
    /// gets a closing line unless it already ends at its start. An empty subpath makes First throw.
    /// </summary>
    static PdfSubpath Simplify(PdfSubpath path, int n = 4)
    {
        PdfSubpath reducedPath = new();
        PdfPoint start = GetStartPoint(path.Commands.First());

        reducedPath.MoveTo(start.X, start.Y);

        foreach (PdfSubpath.IPathCommand command in path.Commands)
        {
            if (command is PdfSubpath.Line line)
            {
                reducedPath.LineTo(line.To.X, line.To.Y);
            }
            else if (command is PdfSubpath.BezierCurve curve)
            {
                foreach (PdfSubpath.Line segment in curve.ToLines(n))
                {
                    reducedPath.LineTo(segment.To.X, segment.To.Y);
                }
            }
        }

        if (path.IsClosed())
        {
            PdfPoint end = GetStartPoint(reducedPath.Commands.First());

            if (!end.Equals(GetEndPoint(reducedPath.Commands.Last())))
            {
                reducedPath.LineTo(end.X, end.Y);
            }
        }

        return reducedPath;
    }

    /// <summary>
    /// Any command other than a line, Bezier or move throws, and Simplify passes that on when a
    /// subpath starts with such a command.
    /// </summary>
    static PdfPoint GetStartPoint(PdfSubpath.IPathCommand command)
    {
        if (command is PdfSubpath.Line line)
        {
            return line.From;
        }
        if (command is PdfSubpath.BezierCurve bezier)
        {
            return bezier.StartPoint;
        }
        if (command is PdfSubpath.Move move)
        {
            return move.Location;
        }

        throw new ArgumentException();
    }

    /// <summary>
    /// In Simplify this only sees the rebuilt move and lines, so the throw is not reached there.
    /// </summary>
    static PdfPoint GetEndPoint(PdfSubpath.IPathCommand command)
    {
        if (command is PdfSubpath.Line line)
        {
            return line.To;
        }
        if (command is PdfSubpath.BezierCurve bezier)
        {
            return bezier.EndPoint;
        }
        if (command is PdfSubpath.Move move)
        {
            return move.Location;
        }

        throw new ArgumentException();
    }

    /// <summary>
    /// Per-node scale ratio, registered as PdfDrawingRatio with a default of 0.001.
    /// </summary>
    public static DynamicProperty PdfDrawingRatioProperty =
        DynamicProperty.Register<double>("PdfDrawingRatio",
            0.001,
            true,
            null,
            true);
}
