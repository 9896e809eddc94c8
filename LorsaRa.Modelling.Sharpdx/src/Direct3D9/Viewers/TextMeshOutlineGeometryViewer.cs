/*
 * Draws text outlines as a line list. GetGeometryAndMaterial wraps the view's TextMeshData in the
 * filled viewer's Geometry type. GetGeometryData reads that data back and calls
 * CreateTextOutlineGeometry, which flattens WPF text geometry into points and index ranges and
 * then shifts and scales the points by the anchor, alignment and fit scale. FillData then encodes
 * the points and the consecutive point pairs into byte buffers. SetData binds the view, the
 * projection and a perspective flag once per pass, and UpdateParametersBlock binds the world
 * transform and the color for each mesh.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Modelling.WPF;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9;
using SharpDX.Direct3D9;
using Font = System.Windows.Media.FontFamily;
using Helper = LorsaRa.Modelling.WPF.Helper;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public class TextMeshOutlineGeometryViewer<V> : WireGeometryViewer<V> where V : struct, IVector<V, double>
{
    private List<Vector2> _pointsBuffer;
    private List<Indices> _indicesBuffer;

    /// <summary>
    /// The default layout has a single 2D position element.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(new IVertexElement[] { LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D });
    
    public TextMeshOutlineGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration) : base(vertexDeclaration, effectPath, sortOrder, useWithTransparency)
    {
        PassCount = 1;
        _pointsBuffer = new List<Vector2>();
        _indicesBuffer = new List<Indices>();
    }

    public TextMeshOutlineGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : this(effectPath, sortOrder, useWithTransparency, _vertexDeclaration)
    {
        
    }
    
    public override bool IsCompatible(ISceneNodeView<V> sceneNodeView)
    {
        // The view is accepted only when it is a text mesh view with outline creation switched on.
        return sceneNodeView is TextMeshNodeView<V> textView && ((TextMeshNodeView<V>)sceneNodeView).CreateOutlineMesh;
    }

    public override void SetData(SharpDX.Direct3D9.Device device, Effect effect, SceneViewer<V> sceneViewer, int pass)
    {
        base.SetData(device, effect, sceneViewer, pass);
        // A perspective projection matrix has 0 in M44 and an orthographic one has 1, so the
        // effect receives 1 for perspective and 0 otherwise.
        effect.SetValue(Direct3D9.Helper.IsPerspectiveHandle, sceneViewer.SharpDXProjection.M44 == 0 ? 1 : 0);
        effect.SetValue(Direct3D9.Helper.ViewHandle, sceneViewer.SharpDXView);
        effect.SetValue(Direct3D9.Helper.ProjectionHandle, sceneViewer.SharpDXProjection);
    }

    public override void UpdateParametersBlock(Views.Mesh<V> mesh, Effect effect)
    {
        // For a mesh without a text material, no world transform or color is set.
        var textMaterial = mesh.Material as TextMaterial<V>;
        if (textMaterial is null)
        {
            return;
        }

        effect.SetValue(Direct3D9.Helper.WorldHandle, GetTransformation(mesh));
        effect.SetValue(Direct3D9.Helper.ColorHandle, LorsaRa.Modelling.Sharpdx.Helper.ToSharpDXColor(textMaterial.Color));
    }

    protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry geometry, out IMaterial<V> material, out IMeshParameters<V> meshParameters)
    {
        var textView = (TextMeshNodeView<V>)view;
        material = textView.ActualMaterial;
        meshParameters = null;
        var data = textView.CreateTextMeshData();
        // A null text description yields null geometry. Reusing the filled viewer's wrapper lets
        // GetGeometryData get the description back through its Data property.
        geometry = data != null ? new TextMeshFilledGeometryViewer<V>.Geometry(data) : null;
    }

    public static void CreateTextOutlineGeometry(TextMeshData inputData, List<Vector2> pointsBuffer, List<Indices> indicesBuffer, out Vector2[] points, out IndexPolyline[] polylines)
    {
        // The text is laid out into the box size, and the scale is returned through the out
        // parameter. A null geometry makes both outputs null.
        var geometry = WPF.Helper.CreateText(inputData.FontFamily, inputData.Value, inputData.FontSize, inputData.FontWeight, inputData.FontStyle, inputData.TextAlignment, out var scale, inputData.BoxSize.Width, inputData.BoxSize.Height);
        if (geometry == null)
        {
            points = null;
            polylines = null;
            return;
        }

        // The geometry is flattened to within the interpolation tolerance. The points go into
        // pointsBuffer, and each figure's From/To range goes into indicesBuffer.
        WPF.Helper.ConvertGeometry(geometry, pointsBuffer, indicesBuffer, inputData.InterpolationTolerance);
        // The offset is computed in unscaled text units from the anchor, the alignment and half
        // the content box size. It is then multiplied by the same scale as the glyph points.
        var halfSize = inputData.SizeWithContentBox / 2;
        var offset = Modelling.Materials.Helper.GetTextGeometryOffset(inputData.Anchor, WPF.Helper.Convert(inputData.TextAlignment), halfSize);
        offset *= scale;

        polylines = new IndexPolyline[indicesBuffer.Count];
        // The transform combines the offset translation with scaling by scale. It is applied to
        // every point once the polylines are built.
        var shiftScaleTransform = MatrixD2.Translation(offset);
        shiftScaleTransform.Scale(new Vector2(scale), offset);
        for (int i = 0; i < indicesBuffer.Count; i++)
        {
            // Each index range becomes a polyline of consecutive point indices into the shared
            // point array.
            polylines[i] = new IndexPolyline(Common.Collections.Helper.GenerateIndices(indicesBuffer[i].From, indicesBuffer[i].To));
        }
        
        points = pointsBuffer.ToArray();

        if (points != null && polylines != null)
        {
            shiftScaleTransform.TransformPoints(points);
        }
    }
    
    protected override void GetGeometryData(IGeometry geometry, IMaterial<V> material, IMeshParameters<V> meshParameters, ISceneViewer<V> sceneViewer, out byte[] vertices,
        out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
    {
        var data = (geometry as TextMeshFilledGeometryViewer<V>.Geometry)?.Data;
        if (data != null)
        {
            // The buffers are instance fields reused on every call, so they are cleared to keep
            // points from the previous text out of this result.
            _pointsBuffer.Clear();
            _indicesBuffer.Clear();
            CreateTextOutlineGeometry(data, _pointsBuffer, _indicesBuffer, out var points, out var polylines);
            if (points != null && polylines != null)
            {
                FillData(out vertices, out usedVerticesLength, out indices, out usedIndicesLength, out singleIndexSize, out primitiveType, points, polylines);
                return;
            }
        }
        
        // When there is nothing to draw, the buffers are null and all lengths are zero.
        vertices = null;
        usedVerticesLength = 0;
        indices = null;
        usedIndicesLength = 0;
        singleIndexSize = 0;
        primitiveType = PrimitiveType.TriangleList;
    }

    protected void FillData(out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType, Vector2[] points,
        IndexPolyline[] polylines)
    {
        // The buffer comes from the shared ArrayPool and can be longer than requested, so only
        // usedVerticesLength bytes are meaningful. Each point writes X1 and X2 as floats in 12
        // bytes.
        usedVerticesLength = points.Length * VertexDeclaration.Stride;
        vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);
        var offset = 0;
        for (int pointIterator = 0; pointIterator < points.Length; pointIterator++)
        {
            ref var point = ref points[pointIterator];
            FastBitConverter.GetBytes((float)point.X1, vertices, offset);
            FastBitConverter.GetBytes((float)point.X2, vertices, offset + 4);
            // Rented arrays are not cleared, so bytes 8 to 11 are zeroed explicitly, which is 0f.
            for (int i = 0; i < 4; i++)
            {
                vertices[offset + 8 + i] = 0;
            }
            offset += 12;
        }
            
        // This counts indices, not lines. A polyline of n points gives n-1 segments of 2 indices
        // each. For example, polylines of 4 points and 1 point give (3 + 0) * 2 = 6 indices, which
        // is 12 bytes.
        var lineCount = polylines.Sum(p => p.Count > 0 ? p.Count - 1 : 0) * 2;
        // Indices are 16-bit, and each point index is cast to short.
        singleIndexSize = 2;
        usedIndicesLength = singleIndexSize * lineCount;
        indices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedIndicesLength);
        offset = 0;
        for (int i = 0; i < polylines.Length; i++)
        {
            var pointIndices = polylines[i].Data;
            if (pointIndices == null || pointIndices.Count == 0)
            {
                continue;
            }

            // Each consecutive pair becomes one line. For example, indices 5, 6, 7 write 5, 6, 6,
            // 7.
            for (int elementsIterator = 0; elementsIterator < pointIndices.Count - 1; elementsIterator++)
            {
                FastBitConverter.GetBytes((short)pointIndices[elementsIterator], indices, offset);
                FastBitConverter.GetBytes((short)pointIndices[elementsIterator + 1], indices, offset + 2);
                offset += 4;
            }
        }

        primitiveType = PrimitiveType.LineList;
    }


    protected override string GetTechniqueName(SharpDXControl sharpDXControl)
    {
        // Every outline mesh uses the ColorDash technique.
        return "ColorDash";
    }
}
