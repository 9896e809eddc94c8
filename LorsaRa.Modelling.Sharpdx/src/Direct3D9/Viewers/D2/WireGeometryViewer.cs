/*
 * Draws 2D geometry as thick, optionally dashed wire lines with a Direct3D9 effect.
 * GetGeometryData converts the geometry to a polyline mesh and expands each segment into four
 * vertices and six indices of a triangle list. SetData gives the effect per-pass camera, dash and
 * size values and turns culling off until UnsetData restores it, while UpdateParametersBlock sets
 * each mesh's transform, color, dash texture and width.
 */
using System;
using System.Buffers;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2;

public class WireGeometryViewer : WireGeometryViewer<Vector2>
{
    #region constructors

    public WireGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : base(_vertexDeclaration, effectPath, sortOrder, useWithTransparency)
    {
    }

    #endregion

    #region methods

    public override void SetData(Device device, Effect effect, SceneViewer<Vector2> sceneViewer, int pass)
    {
        base.SetData(device, effect, sceneViewer, pass);

        effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
        effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);

        // The scene camera must be a CameraNode here, since its Width feeds the dash length ratio.
        var width = (sceneViewer.Camera as CameraNode).Width;
        var view = sceneViewer.View;
        var renderWindowHost = sceneViewer.RenderWindowHost;

        var renderWindowWidth = renderWindowHost.Size.Width;

        var dashLengthRatio = Modelling.Sharpdx.Helper.CommputeDashLengthRatio(view, width, renderWindowWidth);

        effect.SetValue(Helper.DashLengthRatioHandle, dashLengthRatio);

        var controlSize = sceneViewer.SharpDXControl.Size;

        effect.SetValue(Helper.SizeHandle, new RawVector2 { X = (float)controlSize.Width, Y = (float)controlSize.Height });

        // Culling is off so the expanded line triangles draw whatever their winding; UnsetData
        // restores the viewer's default cull mode, so the two calls stay paired.
        device.SetRenderState(RenderState.CullMode, Cull.None);
    }

    public override void UnsetData(Device device, Effect effect, SceneViewer<Vector2> sceneViewer)
    {
        base.UnsetData(device, effect, sceneViewer);

        device.SetRenderState(RenderState.CullMode, sceneViewer.DefaultSettings.Cull);
    }

    protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector2> material, IMeshParameters<Vector2> meshParameters, ISceneViewer<Vector2> sceneViewer, out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
    {
        var curveMesh = CreateGeometryMesh(geometry, meshParameters);

        var segmentsCount = Modelling.Sharpdx.Helper.GetSegmentVerticesCount(curveMesh);

        // Four vertices per segment, each of eight four-byte floats: for 10 segments this is 10 ×
        // 4 × 8 × 4 = 1280 bytes.
        usedVerticesLength = segmentsCount * sizeof(float) * 8 * 4;

        // The pooled array may be longer than requested, so usedVerticesLength marks the filled
        // bytes.
        vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);

        Modelling.Sharpdx.Helper.UpdateThickWireWithDashGeometryPoints2D(curveMesh, vertices);

        // Six indices per segment form two triangles over its four vertices, for example 60
        // indices for 10 segments.
        UpdateIndices(segmentsCount * 6, 0, out indices, out usedIndicesLength, out singleIndexSize);

        primitiveType = PrimitiveType.TriangleList;
    }

    public static PolylineMesh CreateGeometryMesh(IGeometry geometry, IMeshParameters<Vector2> meshParameters)
    {
        if (geometry is PolylineMesh polylineMesh)
            return polylineMesh;

        // Surfaces are tested before curves, so geometry meshable both ways is converted as a
        // surface; parameters of the wrong type reach ToPolylines as null.
        if (geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> surface)
            return Math.LinearAlgebra.Geometry.D2.Helper.ToPolylines(surface, meshParameters as ISurfaceMeshParameters<Vector2>);

        if (geometry is IMeshable<ICurveMeshParameters<Vector2>, Vector2> curve)
            return Math.LinearAlgebra.Geometry.D2.Helper.ToPolylines(curve, meshParameters as ICurveMeshParameters<Vector2>);

        throw new NotSupportedException();
    }

    public override void UpdateParametersBlock(Mesh<Vector2> mesh, Effect effect)
    {
        var style = mesh.Material as CurveMaterial<Vector2>;

        // Without a curve material that has a color brush, the method returns before setting any
        // effect value, including the world transform.
        if (style == null || Scene.Materials.Helper.Brush(style) is not ColorBrush brush)
            return;

        var color = brush.Color;

        var rawColor = Modelling.Sharpdx.Helper.ToSharpDXColor(color);

        // The brush opacity replaces whatever alpha the color had.
        rawColor.A = (float)brush.Opacity;

        effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
        effect.SetValue(Helper.ColorHandle, rawColor);

        // With no dash style the pattern length stays 1; otherwise it is the sum of the style's
        // dashes.
        var pattern = 1f;
        if (style.Style != null)
        {
            pattern = style.Style.DashesSum();
        }

        var texture = Helper.GetLineDashTexture(mesh.SceneNodeView.SceneViewer.RenderWindowHost as SharpDXControl, style.Style);

        effect.SetTexture(Helper.DashTextureHandle, texture);

        // The effect receives half the thickness, so a thickness of 3 gives 1.5.
        effect.SetValue(Helper.HalfLineWidthHandle, (float)(style.Thickness / 2));

        effect.SetValue(Helper.PatternLengthHandle, pattern);
    }


    #endregion

    #region instances

    /// <summary>
    /// Each vertex holds two 2D position elements and then two float blend-weight elements, all
    /// bound to the points channel.
    /// </summary>
    private readonly static VertexDeclaration _vertexDeclaration = new(
        Modelling.Sharpdx.Helper.PositionsElement2D,
        Modelling.Sharpdx.Helper.PositionsElement2D,
        new VertexElement<float, float>(string.Empty, ElementUsage.BlendWeight, ChannelBind.Points, Modelling.Sharpdx.Helper.GetBytes),
        new VertexElement<float, float>(string.Empty, ElementUsage.BlendWeight, ChannelBind.Points, Modelling.Sharpdx.Helper.GetBytes));

    #endregion
}
