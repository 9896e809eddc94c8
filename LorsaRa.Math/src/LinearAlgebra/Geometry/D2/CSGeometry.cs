/*
 * Combines two 2D meshable objects into one region by the CSGOperation Add, Intersect or Subtract.
 * Mesh sends polyline meshes to MeshPolyline, which keeps the pieces of each operand's outline
 * that survive the operation. All other meshes go to MeshPolygon, which cuts the operands' polygon
 * meshes against each other and then trims mesh1 with Helper.DoSubtract or Helper.DoIntersect.
 * Point and line queries go through CSGIntersectable, which applies the same Boolean rules to the
 * operands' intersectables. Both meshing paths share _intersectable1 and _intersectable2, which
 * EnsureIntersectables builds lazily and InvalidateCachedValues drops, while Serialize and the
 * nested Activator store and restore the operands, Operation and Mode.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  public class CSGeometry : GeometryWithTransformation<Vector2>,ISurface<Vector2>
  {
    /// <summary>
    /// Within this class _mode is read only for equality, hashing and serialization; no meshing or
    /// query here uses it.
    /// </summary>
    private GeometryWithBorderModes _mode;
    private CSGOperation _operation;
    private IMeshable<ISurfaceMeshParameters<Vector2>,Vector2> _object1, _object2;
    /// <summary>
    /// Cached operand intersectables made with no outer transformation. They are null until
    /// EnsureIntersectables runs, and null again after InvalidateCachedValues.
    /// </summary>
    private IIntersectable<Vector2> _intersectable1, _intersectable2;

    public CSGeometry(IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> object1, IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> object2, CSGOperation operation)
    {
      ValidationHelper.ValidateNonNullArgument(object1, nameof(object1));
      ValidationHelper.ValidateNonNullArgument(object2, nameof(object2));
      _object1 = object1;
      _object2 = object2;
      _operation = operation;
    }

    /// <summary>
    /// The as-cast yields null when the operand does not implement IGeometry&lt;Vector2&gt;.
    /// </summary>
    public IGeometry<Vector2> Object1 { get { return _object1 as IGeometry<Vector2>; } }
    public IGeometry<Vector2> Object2 { get { return _object2 as IGeometry<Vector2>; } }
    /// <summary>
    /// DidMeshChanged below reports Operation as mesh-changing, while Mode is left to the base.
    /// </summary>
    public CSGOperation Operation { get { return _operation; } set { SetValue(nameof(Operation), value != _operation, value, ref _operation, false); } }
    public GeometryWithBorderModes Mode { get { return _mode; } set { SetValue(nameof(Mode), value != _mode, value, ref _mode, false); } }

    public override String Name { get { return ResourceValue<String>.GetValue("CSGGeometry"); } }
    public override Int32 Dimension { get { return 2; } }

    public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
    {
      // The mesh is a polyline
      if (mesh is PolylineMesh)
      {
        MeshPolyline(mesh as PolylineMesh, parameters);
        return;
      }

      // The mesh is a polygon
      MeshPolygon(mesh, parameters);
    }

    #region ISurface<Vector2>

    /// <summary>
    /// Each operand is cast to ISurface&lt;Vector2&gt;, and the combination counts as valid only if
    /// both are.
    /// </summary>
    public Boolean IsValidSurface { get { return ((Object1 as ISurface<Vector2>).IsValidSurface && (Object2 as ISurface<Vector2>).IsValidSurface); } }

    public void Flip()
    {
    }

    #endregion
    #region IGeometry<Vector2>

    public override void InvalidateCachedValues()
    {
      base.InvalidateCachedValues();
      (_object1 as IGeometry<Vector2>).InvalidateCachedValues();
      (_object2 as IGeometry<Vector2>).InvalidateCachedValues();
      // Clearing both caches makes EnsureIntersectables rebuild them from the current operands at
      // the next meshing.
      _intersectable1 = _intersectable2 = null;
    }
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.Add(_object1, nameof(Object1), SerializationType.ReferenceType | SerializationType.ReferenceType);
      data.Add(_object2, nameof(Object2), SerializationType.ReferenceType | SerializationType.ReferenceType);

      data.AddValueType(_operation, nameof(Operation));
      data.AddValueType(_mode, nameof(Mode));
    }

    public override void AddSnapData(SnapData<Vector2> snapData)
    {
    }

    /// <summary>
    /// Add and Intersect grow the box by both operands, and Subtract by Object1 alone, since
    /// subtracting can only remove area from Object1. Any other value leaves the box unchanged.
    /// </summary>
    public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, Double> transformation)
    {
      switch (Operation)
      {
        case CSGOperation.Add:
          Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
          Object2.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
          return;
        case CSGOperation.Subtract:
          Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
          return;
        case CSGOperation.Intersect:
          Object1.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
          Object2.GrowBoundingBox(ref minCorner, ref maxCorner, transformation);
          return;
      }
    }

    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      base.FillGeometryHashCode(hash);
      // Operation goes in as two bytes through BitConverter, in the platform's byte order, then
      // Mode as one byte, then each operand's hash in order. Swapping Object1 and Object2
      // therefore changes the byte sequence.
      hash.ValueHashCodes.AddRange(BitConverter.GetBytes((Int16)(Byte)Operation));
      hash.ValueHashCodes.Add((Byte)_mode);
      _object1.FillGeometryHashCode(hash);
      _object2.FillGeometryHashCode(hash);
    }

    #endregion

    protected override Boolean CanCacheValues { get { return false; } }

    /// <summary>
    /// The caller's transformation is appended to this geometry's Transformation via
    /// AppendIfNotNull, and the same result is handed to both operands so they are evaluated in one
    /// frame.
    /// </summary>
    public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, Double> transformation)
    {
      transformation = Transformation.AppendIfNotNull(transformation);
      return new CSGIntersectable((_object1 as IGeometry<Vector2>).CreateIntersectable(transformation),
        (_object2 as IGeometry<Vector2>).CreateIntersectable(transformation), _operation);
    }

    /// <summary>
    /// The region that the operation makes of two regions: its outline is the part of each outline
    /// that the other region keeps.
    /// </summary>
    public class CSGIntersectable : IIntersectable<Vector2>
    {
      private readonly IIntersectable<Vector2> _object1, _object2;
      private readonly CSGOperation _operation;

      public CSGIntersectable(IIntersectable<Vector2> object1, IIntersectable<Vector2> object2, CSGOperation operation)
      {
        _object1 = object1;
        _object2 = object2;
        _operation = operation;
      }

      /// <summary>
      /// True for points in o's region that are not on its outline within tolerance. This lets one
      /// operand's outline points count as boundary rather than interior.
      /// </summary>
      private static Boolean Interior(IIntersectable<Vector2> o, Vector2 p, Double tolerance)
      {
        return o.SurfaceContains(p, tolerance) && !o.CurveContains(p, tolerance);
      }

      /// <summary>
      /// Add keeps a point that is in either operand, and Intersect one that is in both. Every
      /// other value, Subtract included, keeps points of Object1 not strictly inside Object2, so
      /// Object2's outline stays in the result as its new edge.
      /// </summary>
      public Boolean SurfaceContains(Vector2 point, Double tolerance)
      {
        Boolean in1 = _object1.SurfaceContains(point, tolerance), in2 = _object2.SurfaceContains(point, tolerance);
        switch (_operation)
        {
          case CSGOperation.Add: return in1 || in2;
          case CSGOperation.Intersect: return in1 && in2;
          default: return in1 && !Interior(_object2, point, tolerance);
        }
      }

      /// <summary>
      /// A result outline point is an operand outline point that the other operand does not hide.
      /// For Subtract with Object1 the square [0,2]x[0,2] and Object2 the square [1,3]x[0,2], (1,1)
      /// is on Object2's outline and inside Object1, so it is kept. (2,1) is on Object1's outline
      /// but strictly inside Object2, so it is not.
      /// </summary>
      public Boolean CurveContains(Vector2 point, Double tolerance)
      {
        Boolean c1 = _object1.CurveContains(point, tolerance), c2 = _object2.CurveContains(point, tolerance);
        switch (_operation)
        {
          case CSGOperation.Add: return c1 && !Interior(_object2, point, tolerance) || c2 && !Interior(_object1, point, tolerance);
          case CSGOperation.Intersect: return c1 && _object2.SurfaceContains(point, tolerance) || c2 && _object1.SurfaceContains(point, tolerance);
          default: return c1 && !Interior(_object2, point, tolerance) || c2 && _object1.SurfaceContains(point, tolerance);
        }
      }

      /// <summary>
      /// In 2D the solid and the surface are the same region.
      /// </summary>
      public Boolean SolidContains(Vector2 point, Double tolerance)
      {
        return SurfaceContains(point, tolerance);
      }

      public Boolean Intersects(Vector2 point, Double tolerance)
      {
        return SurfaceContains(point, tolerance) || CurveContains(point, tolerance);
      }

      /// <summary>
      /// Collects every intersection point just to test for any, so it costs as much as a full
      /// IntersectionPoints call.
      /// </summary>
      public Boolean Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, Double tolerance)
      {
        var points = new List<PointIntersection<Vector2>>();
        IntersectionPoints(points, lineStart, lineDirection, lineType, tolerance);
        return points.Count > 0;
      }

      public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, Double tolerance)
      {
        // Entries before offset belong to the caller and are never examined or removed.
        Int32 offset = buffer.Count;
        _object1.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);
        _object2.IntersectionPoints(buffer, lineStart, lineDirection, lineType, tolerance);

        // Walking backwards keeps the indices of unchecked entries valid across RemoveAt. An entry
        // is removed if it is not on the combined outline, or if an earlier new entry in [offset,
        // i) equals it within tolerance. Example: if both operands report P at indices 3 and 5,
        // index 5 is removed, and index 3 stays if P is on the outline.
        for (Int32 i = buffer.Count - 1; i >= offset; i--)
          if (!CurveContains(buffer[i].Point, tolerance) || buffer.FindIndex(offset, i - offset, b => b.Point.VectorEqual(buffer[i].Point, tolerance)) >= 0)
            buffer.RemoveAt(i);
      }
    }

    #region Meshes

    protected void MeshPolygon(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
    {
      // Both operands' polygon meshes are cloned and transformed with ApplyTransformation(true).
      // IntersectPolygonPolygon then cuts them against each other, using a DelaunayTriangulation
      // context and tolerance 1e-6.
      PolygonMesh mesh1 = Helper.GetPolygonMesh(_object1, parameters, true).Clone() as PolygonMesh;
      PolygonMesh mesh2 = Helper.GetPolygonMesh(_object2, parameters, true).Clone() as PolygonMesh;

      mesh1.ApplyTransformation(true);
      mesh2.ApplyTransformation(true);

      Helper.IntersectPolygonPolygon(mesh1, mesh2, new MeshIntersectionContext<Vector2>(new DelaunayTriangulation()), 1e-6);

      // This must be done after the meshes of the two objects are created
      mesh.Transformation = Transformation;
      // The intersectables carry no outer transformation, which matches operand meshes that
      // already have their own transformations applied. This geometry's Transformation stays on
      // the output mesh.
      EnsureIntersectables();

      switch (Operation)
      {
        // mesh1 is trimmed by _intersectable2 with DoSubtract and then imported together with all
        // of mesh2, so the overlap comes from mesh2 alone.
        case CSGOperation.Add: // The union of the two objects
          Helper.DoSubtract(mesh1, _intersectable2, 1e-6);
          LinearAlgebra.Geometry.Helper.ImportChildren(mesh, mesh1, 0, mesh1.ChildrenIndexes.Count, false, false);
          LinearAlgebra.Geometry.Helper.ImportChildren(mesh, mesh2, 0, mesh2.ChildrenIndexes.Count, false, false);
          return;
        // For Intersect and Subtract only mesh1's children are imported; mesh2 only served to cut
        // mesh1.
        case CSGOperation.Intersect: // The intersection of the two objects
          Helper.DoIntersect(mesh1, _intersectable2);
          LinearAlgebra.Geometry.Helper.ImportChildren(mesh, mesh1, 0, mesh1.ChildrenIndexes.Count, false, false);
          return;
        case CSGOperation.Subtract: // The difference
          Helper.DoSubtract(mesh1, _intersectable2, 1e-6);
          LinearAlgebra.Geometry.Helper.ImportChildren(mesh, mesh1, 0, mesh1.ChildrenIndexes.Count, false, false);
          return;
      }
    }
    protected void MeshPolyline(PolylineMesh mesh, ISurfaceMeshParameters<Vector2> parameters)
    {
      // As in MeshPolygon, these meshes are cloned before ApplyTransformation is called on
      // them.
      PolygonMesh mesh1 = Helper.GetPolygonMesh(_object1, parameters, true).Clone() as PolygonMesh;
      PolygonMesh mesh2 = Helper.GetPolygonMesh(_object2, parameters, true).Clone() as PolygonMesh;
      PolylineMesh pmesh1 = Helper.GetPolylineMesh(_object1, parameters, true).Clone() as PolylineMesh;
      PolylineMesh pmesh2 = Helper.GetPolylineMesh(_object2, parameters, true).Clone() as PolylineMesh;

      // The output carries this geometry's Transformation, while the four operand meshes below get
      // their own transformations applied.
      mesh.Transformation = Transformation;
      EnsureIntersectables();

      mesh1.ApplyTransformation(true);
      mesh2.ApplyTransformation(true);
      pmesh1.ApplyTransformation(true);
      pmesh2.ApplyTransformation(true);

      PolylineMesh newMesh = new PolylineMesh(new List<Vector2>(), new List<IndexPolyline>());

      // First pass: Object1's outline is cut against Object2's polygon mesh into newMesh, so each
      // resulting segment can be classified by its midpoint alone.
      mesh2.Intersect(pmesh1, newMesh, 1e-6);

      for (Int32 i = 0; i < newMesh.ChildrenIndexes.Count; i++)
        foreach (IndexLine line in newMesh.ChildrenIndexes[i].Segments)
        {
          Vector2 start = newMesh.Points[line.Index1];
          Vector2 end = newMesh.Points[line.Index2];
          // Example: segment (0,0)-(2,0) is tested at (1,0).
          Vector2 point = (start + end) / 2;
          // This pass tests pieces of Object1's outline against Object2's region through
          // _intersectable2.
          Boolean isInsideObject1 = _intersectable2.SurfaceContains(point, 1e-6);

          switch (Operation)
          {
            case CSGOperation.Add: // Uninon
              // Union drops Object1 outline pieces strictly inside Object2, but keeps pieces lying
              // on Object2's outline.
              if (isInsideObject1 && !_intersectable2.CurveContains(point, 1e-6))
                continue;

              // AddNotContainedAndFindIndex reuses an existing point's index, so segments meeting
              // at an endpoint share it. Each kept segment is added as its own two-point polyline.
              Int32 index1 = mesh.Points.AddNotContainedAndFindIndex(start),
                index2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { index1, index2 });
              continue;
            case CSGOperation.Intersect: // Intersection
              // Intersection keeps only the Object1 outline pieces whose midpoint lies in
              // Object2's region.
              if (!isInsideObject1)
                continue;

              Int32 iindex1 = mesh.Points.AddNotContainedAndFindIndex(start),
                iindex2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { iindex1, iindex2 });
              continue;
            case CSGOperation.Subtract: // Difference
              // Difference keeps only the Object1 outline pieces whose midpoint is outside
              // Object2's region.
              if (isInsideObject1)
                continue;

              Int32 sindex1 = mesh.Points.AddNotContainedAndFindIndex(start),
                sindex2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { sindex1, sindex2 });
              continue;
          }
        }

      // A fresh mesh, so the second pass reads only its own segments.
      newMesh = new PolylineMesh(new ChannelList<Vector2, String>(new List<Vector2>()), new ChannelList<IndexPolyline, String>(new List<IndexPolyline>()));

      // Second pass: Object2's outline is cut against Object1's mesh and tested against
      // _intersectable1.
      mesh1.Intersect(pmesh2, newMesh, 1e-6);

      for (Int32 i = 0; i < newMesh.ChildrenIndexes.Count; i++)
        foreach (IndexLine line in newMesh.ChildrenIndexes[i].Segments)
        {
          Vector2 start = newMesh.Points[line.Index1];
          Vector2 end = newMesh.Points[line.Index2];
          Vector2 point = (start + end) / 2;
          Boolean isInsideObject1 = _intersectable1.SurfaceContains(point, 1e-6);

          switch (Operation)
          {
            case CSGOperation.Add: // Uninon
              // Unlike the first pass, union drops a piece even when it lies on Object1's outline,
              // so stretches where both outlines coincide are not added a second time.
              if (isInsideObject1)
                continue;

              Int32 index1 = mesh.Points.AddNotContainedAndFindIndex(start),
                index2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { index1, index2 });
              continue;
            case CSGOperation.Intersect: // Intersection
              if (!isInsideObject1)
                continue;

              Int32 iindex1 = mesh.Points.AddNotContainedAndFindIndex(start),
                iindex2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { iindex1, iindex2 });
              continue;
            case CSGOperation.Subtract: // Difference
              // Difference keeps Object2's outline only where it is strictly inside Object1; those
              // pieces form the edge of the cut.
              if (!isInsideObject1 || _intersectable1.CurveContains(point, 1e-6))
                continue;

              Int32 sindex1 = mesh.Points.AddNotContainedAndFindIndex(start),
                sindex2 = mesh.Points.AddNotContainedAndFindIndex(end);

              mesh.Add(new Int32[] { sindex1, sindex2 });
              continue;
          }
        }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Operands are compared in order, so Add(A,B) and Add(B,A) are not equal here even though they
    /// describe one region.
    /// </summary>
    protected override Boolean DoEquals(IGeometryWithTransformation<Vector2> other, LorsaRa.Math.Geometry.Tolerances tolerances)
    {
      CSGeometry otherCSG = other as CSGeometry;
      if (otherCSG == null)
        return false;

      return (otherCSG.Operation == Operation && otherCSG.Mode == Mode && 
        otherCSG.Object1.Equals(Object1, tolerances) && otherCSG.Object2.Equals(Object2, tolerances));
    }
    protected override Object DoClone(Object context)
    {
      CSGeometry clone = base.DoClone(context) as CSGeometry;
      clone._object1 = LorsaRa.Common.Helper.CloneOrDefault(_object1, null);
      clone._object2 = LorsaRa.Common.Helper.CloneOrDefault(_object2, null);
      return clone;
    }
    /// <summary>
    /// A change of Operation needs a new mesh; other property names are left to the base.
    /// </summary>
    protected override Boolean DidMeshChanged(String propertyName)
    {
      return propertyName == nameof(Operation) || base.DidMeshChanged(propertyName);
    }

    #endregion

    private void EnsureIntersectables()
    {
      // Only _intersectable1 is checked because both fields are assigned and cleared together. The
      // ?. yields null when an operand is not an IGeometry<Vector2>.
      if (_intersectable1 == null)
      {
        _intersectable1 = (_object1 as IGeometry<Vector2>)?.CreateIntersectable(null);
        _intersectable2 = (_object2 as IGeometry<Vector2>)?.CreateIntersectable(null);
      }
    }

    #region Activator

    public class Activator : GeometryWithTransformation<Vector2>.Activator
    {
      /// <summary>
      /// Rebuilds the geometry through its constructor from the stored Object1, Object2 and
      /// Operation.
      /// </summary>
      public override Object CreateObject(IDeserializationData data)
      {
        IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> geometry1 = (IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)data.GetPropertyValue(nameof(CSGeometry.Object1));
        IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> geometry2 = (IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)data.GetPropertyValue(nameof(CSGeometry.Object2));
        CSGOperation operation = (CSGOperation)data.GetPropertyValue(nameof(CSGeometry.Operation));

        return new CSGeometry(geometry1, geometry2, operation);
      }

      public override void FillProperties(IDeserializationData data, Object item)
      {
        // The fields are written directly, bypassing the SetValue-based setters, and Operation
        // falls back to Add when it is absent.
        base.FillProperties(data, item);
        (item as CSGeometry)._mode = (GeometryWithBorderModes)data.GetPropertyValue(nameof(CSGeometry.Mode));
        (item as CSGeometry)._operation = data.GetPropertyValue(nameof(CSGeometry.Operation), CSGOperation.Add);
      }
    }

    #endregion
  }
}
