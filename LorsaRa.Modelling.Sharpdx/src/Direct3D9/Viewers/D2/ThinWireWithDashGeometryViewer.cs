/*
 * Draws 2D curves as thin dashed lines with the effect's "ColorDash" technique. GetGeometryData
 * converts the geometry to a polyline mesh and writes line-list vertices, each a 2D position plus
 * one float weight, with no index buffer. For each pass, SetData sets the view and projection
 * matrices and a dash length ratio computed from the view, the camera width and the window width.
 * For each mesh, UpdateParametersBlock sets the world matrix, the color with the brush opacity as
 * alpha, the dash texture for the curve style, a fixed half line width and the pattern length.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System.Buffers;
using MaterialHelper = LorsaRa.Modelling.Scene.Materials.Helper;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
  public class ThinWireWithDashGeometryViewer : WireGeometryViewer<Vector2>
  {
    /// <summary>
    /// Each vertex carries a 2D position and one float bound to the points channel under the
    /// blend-weight usage.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D, new VertexElement<float, float>(string.Empty, ElementUsage.BlendWeight, ChannelBind.Points, null));

    public ThinWireWithDashGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
      : base(ThinWireWithDashGeometryViewer._vertexDeclaration, effectPath, sortOrder, useWithTransparency)
    {
    }

    public override void SetData(
      Device device,
      Effect effect,
      SceneViewer<Vector2> sceneViewer,
      int pass)
    {
      base.SetData(device, effect, sceneViewer, pass);
      effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
      effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);
      // The camera must be a CameraNode; the `as` cast gives null otherwise, and camera.Width is
      // read on the next line.
      CameraNode camera = sceneViewer.Camera as CameraNode;
      float dashLengthRatio = LorsaRa.Modelling.Sharpdx.Helper.CommputeDashLengthRatio(sceneViewer.View, camera.Width, sceneViewer.RenderWindowHost.Size.Width);
      effect.SetValue(Helper.DashLengthRatioHandle, dashLengthRatio);
    }

    public override void UpdateParametersBlock(Mesh<Vector2> mesh, Effect effect)
    {
      CurveMaterial<Vector2> curveMaterial = mesh.Material as CurveMaterial<Vector2>;
      // Nothing is set unless the material is a CurveMaterial whose brush is a ColorBrush.
      if (!((curveMaterial != null ? MaterialHelper.Brush<Vector2>(curveMaterial) : null) is ColorBrush colorBrush))
        return;
      RawColor4 color = LorsaRa.Modelling.Sharpdx.Helper.ToSharpDXColor(colorBrush.Color);
      // The brush opacity replaces the color's own alpha, so opacity 0.5 gives A = 0.5 whatever
      // the color held.
      color.A = (float) colorBrush.Opacity;
      effect.SetValue<RawMatrix>(Helper.WorldHandle, this.GetTransformation(mesh));
      effect.SetValue<RawColor4>(Helper.ColorHandle, color);
      // Without a style the pattern length stays 1; otherwise it is taken from the style's dashes.
      float patternLength = 1f;
      if (curveMaterial.Style != null)
        patternLength = curveMaterial.Style.DashesSum();
      // The style is passed as is, even when null, and the render host must be a SharpDXControl
      // for the `as` cast to give a control.
      Texture texture = Helper.GetLineDashTexture(mesh.SceneNodeView.SceneViewer.RenderWindowHost as SharpDXControl, curveMaterial.Style);
      effect.SetTexture(Helper.DashTextureHandle, texture);
      // The half line width is fixed at 0.5 for every mesh.
      effect.SetValue<float>(Helper.HalfLineWidthHandle, 0.5f);
      effect.SetValue<float>(Helper.PatternLengthHandle, patternLength);
    }

    protected override void GetGeometryData(
      IGeometry geometry,
      IMaterial<Vector2> material,
      IMeshParameters<Vector2> meshParameters,
      ISceneViewer<Vector2> sceneViewer,
      out byte[] vertices,
      out int usedVerticesLength,
      out byte[] indices,
      out int usedIndicesLength,
      out int singleIndexSize,
      out PrimitiveType primitiveType)
    {
      PolylineMesh mesh = WireGeometryViewer.CreateGeometryMesh(geometry, meshParameters);
      int segmentVerticesCount = LorsaRa.Modelling.Sharpdx.Helper.GetSegmentVerticesCount(mesh);
      // The byte length grows linearly with the segment vertex count; for example, 10 vertices
      // give 10 × 16 × 2 = 320 bytes.
      usedVerticesLength = segmentVerticesCount * 16 * 2;
      vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
      LorsaRa.Modelling.Sharpdx.Helper.UpdateThinWireWithDashGeometryPoints2D(mesh, vertices);
      // Line lists are drawn without indices, so the index outputs are null and zero.
      primitiveType = PrimitiveType.LineList;
      indices = null;
      usedIndicesLength = 0;
      singleIndexSize = 0;
    }

    protected override string GetTechniqueName(SharpDXControl sharpDXControl) => "ColorDash";
  }
}
