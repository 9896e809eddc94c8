/*
 * Overloaded Convert extension methods translate between the LorsaRa math, geometry and colour
 * types and their WPF media counterparts: matrices, transforms, points, sizes, colours and
 * triangle meshes. The matrix conversions sit at the bottom and the transformation and mesh
 * conversions build on them. The class also registers an inherited attached property that holds a
 * render window index.
 */
using System.Windows.Media.Media3D;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Modelling.WPF.Scene
{
  public static class Helper
  {
    #region WPF to LorsaRa.Math

    /// <summary>
    /// Matrix3D keeps its translation in the fourth row, so copying all sixteen entries in order
    /// maps M41..M43 onto OffsetX/Y/Z.
    /// </summary>
    public static Matrix3D Convert(this MatrixD3 matrix)
    {
      return new Matrix3D(matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                          matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                          matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                          matrix.M41, matrix.M42, matrix.M43, matrix.M44);
    }

    /// <summary>
    /// Matrix3D exposes the fourth-row translation as OffsetX/Y/Z rather than M41..M43, so those
    /// names are read here.
    /// </summary>
    public static MatrixD3 Convert(this Matrix3D matrix)
    {
      return new MatrixD3(matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                          matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                          matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                          matrix.OffsetX, matrix.OffsetY, matrix.OffsetZ, matrix.M44);
    }

    public static System.Windows.Media.Matrix Convert(this MatrixD2 matrix)
    {
      // WPF Matrix is affine with an implicit third column of 0,0,1, so M13, M23 and M33 of the
      // MatrixD2 are dropped and M31/M32 become the offsets.
      return new System.Windows.Media.Matrix(matrix.M11, matrix.M12,
                        matrix.M21, matrix.M22,
                        matrix.M31, matrix.M32);
    }

    public static MatrixD2 Convert(this System.Windows.Media.Matrix matrix)
    {
      // The fixed third column 0,0,1 is restored, so an affine MatrixD2 survives a round trip
      // unchanged.
      return new MatrixD2(matrix.M11, matrix.M12, 0, matrix.M21, matrix.M22, 0,
                          matrix.OffsetX, matrix.OffsetY, 1);
    }

    public static Transform3D Convert(this ITransformation<Vector3, double> transformation)
    {
      // A null transformation and an identity transformation both map to the shared identity
      // transform.
      if (transformation == null || transformation.IsIdentity)
        return Transform3D.Identity;

      if (transformation is MatrixD3)
        return new MatrixTransform3D(((MatrixD3)transformation).Convert());

      // Any ITransformation that is not a MatrixD3 is rejected.
      throw new System.ArgumentException("Only MatrixD3 is supported.", nameof(transformation));
    }

    public static ITransformation<Vector3, double> Convert(this Transform3D transformation)
    {
      ValidationHelper.ValidateNonNullArgument(transformation, nameof(transformation));
      // Value is the single composed matrix of the transform, including transform groups.
      return transformation.Value.Convert();
    }

    public static System.Windows.Media.Matrix Convert(this ITransformation<Vector2, double> transformation)
    {
      if (transformation == null || transformation.IsIdentity)
        return System.Windows.Media.Matrix.Identity;

      if (transformation is MatrixD2)
        return ((MatrixD2)transformation).Convert();

      throw new System.ArgumentException("Only MatrixD2 is supported.", nameof(transformation));
    }

    public static ITransformation<Vector2, double> Convert(this System.Windows.Media.Transform transformation)
    {
      // There is no null check here; a null transform throws when Value is read.
      return transformation.Value.Convert();
    }

    public static Point3D Convert(this Vector3 point)
    {
      return new Point3D(point.X1, point.X2, point.X3);
    }

    public static System.Collections.Generic.IEnumerable<Point3D> Convert(this System.Collections.Generic.IEnumerable<Vector3> points)
    {
      // Lazy: the source is enumerated only when the result is iterated.
      foreach (var p in points)
        yield return p.Convert();
    }

    public static System.Windows.Point Convert(this Vector2 point)
    {
      return new System.Windows.Point(point.X1, point.X2);
    }

    public static System.Collections.Generic.IEnumerable<System.Windows.Point> Convert(this System.Collections.Generic.IEnumerable<Vector2> points)
    {
      foreach (var p in points)
        yield return p.Convert();
    }

    /// <summary>
    /// Each triangle gets its own three positions and TriangleIndices stays empty, so WPF reads
    /// consecutive triples of positions as triangles. For example, a mesh with 4 points and 2
    /// triangles yields 6 positions.
    /// </summary>
    public static MeshGeometry3D Convert(this TriangleMesh mesh)
    {
      var meshGeometry3D = new MeshGeometry3D();
      var positions = new Point3DCollection(mesh.Points.Convert());
      if (mesh.HasTransformation)
      {
        var transformation = mesh.Transformation.Convert();
        // The mesh transformation is applied to the distinct points before expansion, so a vertex
        // shared by several triangles is transformed once.
        positions.Transform(p => transformation.Transform(p));
      }

      // The capacity is preallocated at three positions per triangle.
      meshGeometry3D.Positions = new Point3DCollection(mesh.ChildrenIndexes.Count * 3);
      foreach (var triangle in mesh.ChildrenIndexes)
      {
        meshGeometry3D.Positions.Add(positions[triangle.Index1]);
        meshGeometry3D.Positions.Add(positions[triangle.Index2]);
        meshGeometry3D.Positions.Add(positions[triangle.Index3]);
      }

      // With no normals WPF generates them, and because no vertices are shared, each triangle is
      // shaded flat.
      meshGeometry3D.Normals = null;
      return meshGeometry3D;
    }

    public static System.Windows.Size Convert(this Size2 size)
    {
      return new System.Windows.Size(size.Width, size.Height);
    }

    public static System.Windows.Media.Color Convert(this IColor color)
    {
      var scRGB = ColorHelper.ToScRGB(color);
      // The scRGB channels are scaled to 0–255 and truncated by the cast, so 0.5 becomes 127.
      // Alpha is always fully opaque.
      return new System.Windows.Media.Color { R = (byte)(scRGB.R * 255), G = (byte)(scRGB.G * 255), B = (byte)(scRGB.B * 255), A = 255 };
    }

    #endregion

    /// <summary>
    /// This is an attached, inherited int with a default of 0, so an index set on an ancestor flows
    /// down to nested containers. SingleRenderWindowContainer reads it to pick one of the host's
    /// render windows.
    /// </summary>
    public static readonly System.Windows.DependencyProperty RenderWindowIndexProperty =
      System.Windows.DependencyProperty.RegisterAttached(
        "RenderWindowIndex",                 
        typeof(int),
        typeof(Helper),
        new System.Windows.FrameworkPropertyMetadata(0,System.Windows.FrameworkPropertyMetadataOptions.Inherits));

    public static int GetRenderWindowIndex(System.Windows.DependencyObject obj)
    {
      return (int)obj.GetValue(RenderWindowIndexProperty);
    }

    public static void SetRenderWindowIndex(System.Windows.DependencyObject obj, int value)
    {
      obj.SetValue(RenderWindowIndexProperty, value);
    }
  }
}
