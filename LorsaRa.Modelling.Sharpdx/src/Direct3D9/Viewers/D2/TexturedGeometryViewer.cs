/*
 * 2D form of the textured geometry viewer. It supplies geometry as an indexed triangle list: the
 * geometry is converted to a TriangleMesh, its points are written into a pooled byte buffer in the
 * order set by the vertex declaration, and the mesh's child indices fill the index buffer. Its
 * constructors pass straight through to the base class; one of them lets the base choose the
 * vertex declaration.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using System;
using System.Buffers;
using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
  public class TexturedGeometryViewer : TexturedGeometryViewer<Vector2>
  {
    /// <summary>
    /// No vertex declaration is passed, so the base class chooses the layout.
    /// </summary>
    public TexturedGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
      : base(effectPath, sortOrder, useWithTransparency)
    {
    }

    public TexturedGeometryViewer(
      string effectPath,
      int sortOrder,
      bool useWithTransparency,
      VertexDeclaration vertexDeclaration)
      : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
    {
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
      TriangleMesh mesh = TexturedGeometryViewer.ToTriangles(geometry, meshParameters);
      // The vertex byte count is points times the declaration's stride, e.g. 3 points with a
      // 16-byte stride give 48 bytes.
      usedVerticesLength = mesh.Points.Count * this.VertexDeclaration.Stride;
      // The rented array may be longer than requested; usedVerticesLength marks the part that
      // holds data.
      vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
      LorsaRa.Modelling.Sharpdx.Helper.UpdatePointsMethod<Vector2>(mesh, this.VertexDeclaration, vertices);
      // The helper fills the index array, its used length and the per-index size, so the index
      // width follows the mesh's indices.
      LorsaRa.Modelling.Sharpdx.Helper.FillIndices(mesh.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);
      primitiveType = PrimitiveType.TriangleList;
    }

    protected static TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector2> meshParameters)
    {
      // A TriangleMesh comes back as a clone, not as the same instance.
      if (geometry is TriangleMesh)
        return geometry.Clone() as TriangleMesh;
      // Geometry that cannot be meshed as a surface yields null.
      if (!(geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable))
        return null;
      return GeometryHelper.ToTriangles(meshable, meshParameters as ISurfaceMeshParameters<Vector2>);
    }
  }
}
