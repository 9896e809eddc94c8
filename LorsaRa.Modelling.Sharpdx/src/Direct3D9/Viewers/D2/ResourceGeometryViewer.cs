/*
 * Renders 2D surfaces whose fill is a ResourceBrush by texturing them with an image file loaded
 * through Direct3D 9. GetGeometryData turns the geometry into a triangle list. It packs the points
 * into a pooled byte buffer laid out by the vertex declaration, which by default holds 2D
 * positions plus texture coordinates, and then builds the index buffer. At draw time SetData sets
 * the depth test and the scene's view-projection matrix for the pass. UpdateParametersBlock then
 * sets each mesh's texture, world matrix and opacity. Loaded textures are kept in the device
 * container's cache, keyed by file path.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System;
using System.Buffers;
using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;
using MaterialHelper = LorsaRa.Modelling.Scene.Materials.Helper;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
  public class ResourceGeometryViewer : FilledGeometryViewer<Vector2>
  {
    /// <summary>
    /// The default layout is a 2D position followed by texture coordinates; its Stride sets the
    /// vertex buffer size in GetGeometryData.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration(LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D, LorsaRa.Modelling.Sharpdx.Helper.TextureCoordinatesElement);

    public ResourceGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
      : base(effectPath, sortOrder, useWithTransparency, ResourceGeometryViewer._vertexDeclaration)
    {
    }

    public ResourceGeometryViewer(
      string effectPath,
      int sortOrder,
      bool useWithTransparency,
      VertexDeclaration vertexDeclaration)
      : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
    {
    }

    public override void UpdateParametersBlock(Mesh<Vector2> mesh, Effect effect)
    {
      // Meshes whose brush is not a ResourceBrush get no parameters here.
      if (!(MaterialHelper.Brush<Vector2>(mesh.Material) is ResourceBrush brush))
        return;
      // The mesh's scene viewer must be the Direct3D 9 SceneViewer<Vector2>, because the `as` cast
      // yields null for any other viewer before its control is read.
      DeviceContainer deviceContainer = (mesh.SceneNodeView.SceneViewer as LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.SceneViewer<Vector2>).SharpDXControl.DeviceContainer;
      Texture texture = this.GetTexture(brush, deviceContainer);
      effect.SetTexture(Helper.TextureHandle, texture);
      effect.SetValue<RawMatrix>(Helper.WorldHandle, this.GetTransformation(mesh));
      effect.SetValue<float>(Helper.OpacityHandle, (float) brush.Opacity);
    }

    protected override string GetTechniqueName(SharpDXControl sharpDXControl) => null;

    protected override bool IsCompatible(IGeometry<Vector2> geometry, IMaterial<Vector2> material)
    {
      // A material qualifies only when it is a SurfaceMaterial whose Fill is a ResourceBrush; the
      // base check runs only after both type tests pass.
      return material is SurfaceMaterial<Vector2> surfaceMaterial && surfaceMaterial.Fill is ResourceBrush && base.IsCompatible(geometry, material);
    }

    public override void SetData(Device device, Effect effect, LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.SceneViewer<Vector2> sceneViewer, int pass)
    {
      // Depth testing follows the viewer's EnableDepthTest setting.
      device.SetRenderState(RenderState.ZEnable, this.EnableDepthTest);
      effect.SetValue<RawMatrix>(Helper.ViewProjectionHandle, sceneViewer.SharpDXViewProjection);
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
      TriangleMesh mesh = ResourceGeometryViewer.ToTriangles(geometry, meshParameters);
      // The byte count is points times stride; for example, 4 points with a 16-byte stride need 64
      // bytes.
      usedVerticesLength = mesh.Points.Count * this.VertexDeclaration.Stride;
      // The pool may hand back a larger array, so consumers must rely on usedVerticesLength rather
      // than vertices.Length.
      vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
      LorsaRa.Modelling.Sharpdx.Helper.UpdatePointsMethod<Vector2>(mesh, this.VertexDeclaration, vertices);
      LorsaRa.Modelling.Sharpdx.Helper.FillIndices(mesh.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);
      primitiveType = PrimitiveType.TriangleList;
    }

    protected static TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector2> meshParameters)
    {
      // A TriangleMesh is returned as a clone rather than as the caller's instance. Geometry that
      // is neither a TriangleMesh nor surface-meshable yields null, and GetGeometryData reads
      // mesh.Points on that result.
      if (geometry is TriangleMesh)
        return geometry.Clone() as TriangleMesh;
      if (!(geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable))
        return null;
      // If meshParameters is not ISurfaceMeshParameters<Vector2>, the `as` cast passes null to the
      // helper.
      return GeometryHelper.ToTriangles(meshable, meshParameters as ISurfaceMeshParameters<Vector2>);
    }

    private Texture GetTexture(ResourceBrush brush, DeviceContainer deviceContainer)
    {
      // The cache key is the URI's local file path, so brushes that point at the same file share one
      // texture per device container.
      Uri uri = brush.Uri.Value;
      // Absolute URIs use LocalPath; relative ones use the unescaped original string, so
      // "my%20image.png" becomes "my image.png".
      string absolutePath = uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
      Texture texture;
      if (!deviceContainer.TextureCache.TryGetValue(absolutePath, out texture))
      {
        // On a cache miss the file is loaded onto this container's device and stored, so later
        // brushes with the same path reuse it.
        texture = Texture.FromFile(deviceContainer.Device, absolutePath);
        deviceContainer.TextureCache[absolutePath] = texture;
      }
      return texture;
    }
  }
}
