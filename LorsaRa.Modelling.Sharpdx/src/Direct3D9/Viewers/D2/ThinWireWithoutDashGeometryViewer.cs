/*
 * Draws two-dimensional thin solid lines as an unindexed line list. GetGeometryData turns geometry
 * into a polyline mesh with the shared D2 WireGeometryViewer converter and fills a pooled byte
 * buffer with line vertices. SetData passes the view and projection matrices for each pass.
 * UpdateParametersBlock then sets each mesh's world transform and colour.
 */
using System.Buffers;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using MaterialHelper = LorsaRa.Modelling.Scene.Materials.Helper;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
  /// <summary>
  /// Draws thin solid lines in a single colour, with a position-only vertex format.
  /// </summary>
  public class ThinWireWithoutDashGeometryViewer : WireGeometryViewer<Vector2>
  {
    /// <summary>
    /// One static layout with a single 2D position element, shared by every instance.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D);

    public ThinWireWithoutDashGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
      : base(ThinWireWithoutDashGeometryViewer._vertexDeclaration, effectPath, sortOrder, useWithTransparency)
    {
    }

    /// <summary>
    /// The view and projection are set separately here, where the resource viewer sets one combined
    /// matrix.
    /// </summary>
    public override void SetData(
      Device device,
      Effect effect,
      SceneViewer<Vector2> sceneViewer,
      int pass)
    {
      base.SetData(device, effect, sceneViewer, pass);
      effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
      effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);
    }

    public override void UpdateParametersBlock(Mesh<Vector2> mesh, Effect effect)
    {
      // Meshes without a ColorBrush are skipped and keep the previous effect values.
      if (!(MaterialHelper.Brush<Vector2>(mesh.Material) is ColorBrush colorBrush))
        return;
      RawColor4 color = LorsaRa.Modelling.Sharpdx.Helper.ToSharpDXColor(colorBrush.Color);
      // The brush opacity replaces the colour's own alpha.
      color.A = (float) colorBrush.Opacity;
      effect.SetValue<RawMatrix>(Helper.WorldHandle, this.GetTransformation(mesh));
      effect.SetValue<RawColor4>(Helper.ColorHandle, color);
    }

    protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector2> material, IMeshParameters<Vector2> meshParameters, ISceneViewer<Vector2> sceneViewer,
      out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
    {
      // Geometry that is neither a polyline mesh nor meshable as a surface or curve throws
      // NotSupportedException here.
      PolylineMesh mesh = WireGeometryViewer.CreateGeometryMesh(geometry, meshParameters);
      // The helper's count is multiplied by two vertices of 12 bytes each; for example, 5 segments
      // need 5 * 12 * 2 = 120 bytes.
      usedVerticesLength = LorsaRa.Modelling.Sharpdx.Helper.GetSegmentVerticesCount(mesh) * 12 * 2;
      // The rented array may be longer than requested, so only the first usedVerticesLength bytes
      // hold vertex data.
      vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
      LorsaRa.Modelling.Sharpdx.Helper.UpdateThinWireWithoutDashGeometryPoints2D2(mesh, vertices);
      primitiveType = PrimitiveType.LineList;
      // A line list needs no index buffer, so all index outputs stay empty.
      indices = null;
      usedIndicesLength = 0;
      singleIndexSize = 0;
    }

    /// <summary>
    /// The same effect technique is used whatever control is passed in.
    /// </summary>
    protected override string GetTechniqueName(SharpDXControl sharpDXControl) => "ColorLineWithoutDash";
  }
}
