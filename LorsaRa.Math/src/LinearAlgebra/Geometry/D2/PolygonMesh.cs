/*
 * Stores a set of shared 2D points and a list of index polygons that refer to them, and resolves
 * those indices into coordinates to compute area, flip winding, build snap edges and grow bounding
 * boxes. Intersection queries go through a triangulation of the polygons. Intersect cuts each
 * segment of a polyline mesh where it crosses this mesh and writes the pieces into a second
 * polyline mesh. Optimize runs the base optimization first and then, if asked, merges polygons
 * with ConnectElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.Properties;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
  /// <summary>
  /// A 2D-mesh, which has <see cref="Polygon"/>s as children.
  /// </summary>
  public class PolygonMesh : Mesh<Polygon, IndexPolygon, Vector2>, IPolygonMesh<Vector2>, IArea, ISurface<Vector2>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonMesh"/> class.
    /// </summary>
    public PolygonMesh(IList<Vector2> points, params IndexPolygon[] childrenIndexes)
      : base(points, childrenIndexes)
    { }

    /// <see cref="Mesh{TChild, TIndex, TPoint}.Mesh{TChild,TIndex,TPoint}(IList{TPoint}, IList{TIndex})"/>
    public PolygonMesh(IList<Vector2> points, IList<IndexPolygon> childrenIndexes)
      : base(points, childrenIndexes)
    { }

    /// <inheritdoc/>
    public override string Name
    {
      get { return Math.Properties.Resources.PolygonMesh; }
    }

    /// <inheritdoc/>
    public bool HasArea
    {
      get { return Points.Count > 0 && ChildrenIndexes.Count > 0; }
    }

    /// <summary>
    /// Gets the absolute area of this mesh.
    /// </summary>
    public double Area
    {
      get
      {
        double ret = 0;
        // One buffer is reused for all polygons; it is cleared after each one so the next
        // GetValues call starts from an empty list.
        List<Vector2> dataBuffer = new List<Vector2>();
        foreach (IndexPolygon element in ChildrenIndexes)
        {
          element.GetValues(Points, dataBuffer);
          // The result is the plain sum of each polygon's PolygonArea, so overlapping polygons are
          // counted twice.
          ret += Polygon.PolygonArea(dataBuffer);
          dataBuffer.Clear();
        }
        return ret;
      }
    }

    /// <inheritdoc/>
    public override int Dimension
    {
      get { return 2; }
    }

    /// <inheritdoc/>
    public override void Add(List<int> pointIndexes)
    {
      // A polygon needs at least three indices, while PolylineMesh.Add accepts two.
      ValidationHelper.ValidateArgument(pointIndexes.Count, 3, ComparisonOperators.GreaterOrEqual, "pointIndexes.Count");
      ChildrenIndexes.Add(new IndexPolygon(pointIndexes));
    }

    /// <inheritdoc/>
    public override void Add(params int[] pointIndexes)
    {
      ValidationHelper.ValidateArgument(pointIndexes.Length, 3, ComparisonOperators.GreaterOrEqual, "pointIndexes.Length");
      ChildrenIndexes.Add(new IndexPolygon(pointIndexes));
    }

    /// <inheritdoc/>
    public bool IsValidSurface
    {
      get { return Points.Count > 0 && ChildrenIndexes.Count > 0; }
    }

    /// <inheritdoc/>
    public bool HasBorder
    {
      get { return false; }
    }

    /// <inheritdoc/>
    public IEnumerable<ICurve<Vector2>> Border
    {
      get { return null; }
    }

    /// <inheritdoc/>
    public void Flip()
    {
      // Reversing each polygon's index list in place flips its winding; Points are not touched.
      for (int i = 0; i < ChildrenIndexes.Count; ++i)
        ChildrenIndexes[i].Data.Reverse();
    }

    /// <inheritdoc/>
    public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
    {
      // The target mesh takes this mesh's transformation, so the imported children keep their
      // placement; parameters is not used.
      mesh.Transformation = Transformation;
      Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
    }

    /// <summary>
    /// Gets the child at index <paramref name="i"/>. This method returns a new
    /// instance of <see cref="Polygon"/> every time it is called.
    /// </summary>
    public override Polygon CreateGeometry(int i)
    {
      IndexPolygon geomIndexes = ChildrenIndexes[i];
      List<Vector2> points = new List<Vector2>(geomIndexes.Data.Count);
      geomIndexes.GetValues(Points, points);
      // The points are copied into a new list, so editing the returned polygon does not change
      // this mesh.
      return new Polygon(new NotifyChangeList<Vector2>(points, false));
    }

    /// <summary>
    /// Creates a polyline mesh representing the intersection of this polygon mesh and a polyline mesh.
    /// </summary>
    public void Intersect(PolylineMesh m2, PolylineMesh m3, double tolerance)
    {
      // The intersectable is built once, from a triangulation of this mesh, and reused for every
      // segment of m2.
      IIntersectable<Vector2> intersectibleSelf = CreateIntersectable(null);
      List<PointIntersection<Vector2>> points = new List<PointIntersection<Vector2>>();
      for (int i = 0; i < m2.ChildrenIndexes.Count; ++i)
        foreach (IndexLine line in m2.ChildrenIndexes[i].Segments)
        {
          Vector2 p0 = m2.Points[line.Index1];
          Vector2 p1 = m2.Points[line.Index2];
          // Segment ends are moved by m2's transformation before testing, so m3 receives
          // transformed coordinates.
          if (m2.HasTransformation)
          {
            m2.Transformation.TransformPoint(ref p0);
            m2.Transformation.TransformPoint(ref p1);
          }
          points.Clear();
          intersectibleSelf.IntersectionPoints(points, p0, p1 - p0, LineTypes.Segment, tolerance);
          if (points.Any())
          {
            // Hits are ordered by squared distance from p0 so that they follow the segment; for
            // p0=(0,0), p1=(10,0) and hits at x=7 and x=3 the order becomes 3, 7.
            points.Sort((v1, v2) =>
            {
              Vector2 vec = v1.Point;
              double dist = vec.DistanceSquared(p0);
              return dist.CompareTo(v2.Point.DistanceSquared(p0));
            });
            // With p0 and p1 added at the ends, the example yields the pieces 0–3, 3–7 and 7–10,
            // each added to m3 as a two-index polyline.
            points.Insert(0, new PointIntersection<Vector2>(p0));
            points.Add(new PointIntersection<Vector2>(p1));
            for (int j = 0; j < points.Count - 1; ++j)
            {
              int j0 = m3.Points.AddNotContainedAndFindIndex(points[j].Point);
              int j1 = m3.Points.AddNotContainedAndFindIndex(points[j + 1].Point);
              m3.Add(j0, j1);
            }
          }
          else
          {
            // A segment with no hits is copied whole into m3.
            int j0 = m3.Points.AddNotContainedAndFindIndex(p0);
            int j1 = m3.Points.AddNotContainedAndFindIndex(p1);
            m3.Add(j0, j1);
          }
        }
    }

    /// <inheritdoc/>
    public override bool Optimize(IMeshOptimizationParameters parameters)
    {
      // The base result is kept, and |= makes the method report a change if either step made one.
      bool ret = base.Optimize(parameters);
      if (parameters.ReduceElements)
        ret |= ConnectElements();
      return ret;
    }

    /// <summary>
    /// Removes edges from this mesh, which represent straight lines.
    /// </summary>
    public void RemoveColinearEdges()
    {
      // PolylineMesh makes the same call with false.
      RemoveColinearEdges(Points, ChildrenIndexes, true);
    }

    /// <inheritdoc />
    public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
    {
      // The polygons are triangulated first, so every intersection query is answered by a triangle
      // mesh intersectable.
      return TriangleMesh.CreateIntersectable(Math.LinearAlgebra.Geometry.D2.Helper.
        ToTriangles(this, new SurfaceMeshParameters<Vector2>(new UniformParametricCurveMesher(1),
        new UniformParametricSurfaceMesher(1, false), 100)), transformation, true);
    }

    /// <inheritdoc />
    public override void AddSnapData(SnapData<Vector2> snapData)
    {
      // Corner count before this mesh adds its corners; every point index is shifted by it, so
      // index 2 with 5 earlier corners maps to corner 7.
      int numberOfPre = snapData.Corners.Count;
      base.AddSnapData(snapData);
      for (int i = 0; i < ChildrenIndexes.Count; ++i)
      {
        List<int> currentIndexData = ChildrenIndexes[i].Data;
        if (!currentIndexData.IsNullOrEmpty())
        {
          for (int j = 0; j < currentIndexData.Count - 1; ++j)
            snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[currentIndexData[j] + numberOfPre],
              snapData.Corners[currentIndexData[j + 1] + numberOfPre]));
          // The closing edge from the last index back to the first makes each polygon closed;
          // PolylineMesh leaves this edge out.
          snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[currentIndexData[currentIndexData.Count - 1] + numberOfPre],
            snapData.Corners[currentIndexData[0] + numberOfPre]));
        }
      }
    }

    /// <inheritdoc />
    public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
    {
      // This mesh's own transformation is combined with the caller's before the points grow the
      // box.
      Geometry.D2.Helper.Grow(Points, ref minCorner, ref maxCorner, Math.LinearAlgebra.Helper.AppendIfNotNull(Transformation, transformation));
    }

    protected override Geometry.BoundingVolumeHierarchy<int, Vector2> DoCreateBVH(IList<Vector2> points, IList<IndexPolygon> indices)
    {
      return Math.LinearAlgebra.Geometry.Helper.CreateBVH(points, indices);
    }

    #region MeshOptimization

    /// <summary>
    /// Tries to connect elements to each other, i.e. <see cref="IndexPolygon"/>s in <see cref="Mesh{TChild,TIndex,TPoint}.ChildrenIndexes"/>.
    /// </summary>
    private bool ConnectElements()
    {
      // Indices of polygons absorbed by a merge are collected here and removed only after all
      // pairs have been tried.
      List<int> removeIndexes = new List<int>();
      for (int i = 0; i < ChildrenIndexes.Count; ++i)
      {
        for (int j = i + 1; j < ChildrenIndexes.Count; ++j)
        {
          if (D3.PolygonMesh.TryConnect(ChildrenIndexes[i].Data, ChildrenIndexes[j].Data))
          {
            removeIndexes.Add(j);
            // Decrementing i and breaking restarts the scan from the same i, so a grown polygon is
            // tried again against the polygons after it.
            --i;
            break;
          }
        }
      }
      // The indices are sorted into descending order, so removing one child does not shift the
      // positions of those still to be removed.
      removeIndexes.Sort();
      removeIndexes.Reverse();
      RemoveChildren(removeIndexes);
      bool ret = removeIndexes.Count > 0;
      // The unnecessary-edge cleanup runs only when at least one merge happened.
      if (ret)
        RemoveUnnecessaryEdges(ChildrenIndexes);
      return ret;
    }

    #endregion MeshOptimization

    #region Activator
    /// <summary>
    /// Class for XML-deserialization
    /// </summary>
    public class Activator : GeometryWithTransformation<Vector2>.Activator
    {
      /// <inheritdoc />
      public override object CreateObject(IDeserializationData data)
      {
        // Direct casts throw InvalidCastException if the stored values have other types.
        IList<Vector2> points = (IList<Vector2>) data.GetPropertyValue("Points");
        IList<IndexPolygon> indices = (IList<IndexPolygon>) data.GetPropertyValue("ChildrenIndexes");
        return new PolygonMesh(points, indices);
      }
    }
    #endregion Activator

    /// <summary>
    /// Equality ignores direction, so Edge(1,2) equals Edge(2,1).
    /// </summary>
    private struct Edge : IEquatable<Edge>
    {
      public int Start;

      public int End;

      public Edge(int start, int end)
      {
        Start = start;
        End = end;
      }

      public bool Equals(Edge other)
      {
        return (Start == other.Start && End == other.End) || (End == other.Start && Start == other.End);
      }
    }
  }
}
