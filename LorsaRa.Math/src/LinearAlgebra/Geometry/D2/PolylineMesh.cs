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
  /// A mesh of 2D-polylines. A polyline is a connection of points, where
  /// the points are connected by lines.
  /// </summary>
  public class PolylineMesh : Mesh<Polyline, IndexPolyline, Vector2>, ICurve<Vector2>, I3DExpandable
  {
    public static Type StaticType = typeof(PolylineMesh);

    /// <summary>
    /// Initializes a new instance of the <see cref="PolylineMesh"/> class.
    /// </summary>
    public PolylineMesh()
      : this(new NotifyChangeList<Vector2>(false), new NotifyChangeList<IndexPolyline>(false))
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PolylineMesh"/> class.
    /// </summary>
    public PolylineMesh(IList<Vector2> points, params IndexPolyline[] childrenIndexes)
      : base(points, childrenIndexes)
    { }

    /// <inheritdoc/>
    public PolylineMesh(IList<Vector2> points, IList<IndexPolyline> childrenIndexes)
      : base(points, childrenIndexes)
    { }
    #region Interface methods and properties

    /// <summary>
    /// Gets the human-readable name for this object.
    /// </summary>
    public override string Name
    {
      get { return Resources.PolylineMesh; }
    }

    /// <inheritdoc/>
    public override int Dimension
    {
      get { return 2; }
    }

    /// <inheritdoc />
    public D3.IGeometry CreateNonTransformed3DEquivalent()
    {
      return new D3.PolylineMesh(Points.Select(p => new Vector3(p, 0)).ToList(), ChildrenIndexes.ToList());
    }

    /// <summary>
    /// Gets the child at index <paramref name="i"/>. This method returns a new
    /// instance of <see cref="Polyline"/> every time it is called.
    /// </summary>
    public override Polyline CreateGeometry(int i)
    {
      IndexPolyline geomIndexes = ChildrenIndexes[i];
      List<Vector2> points = new List<Vector2>(geomIndexes.Data.Count);
      geomIndexes.GetValues(Points, points);
      return new Polyline(new NotifyChangeList<Vector2>(points, false));
    }

    /// <summary>
    /// Adds the indices as a polyline, where
    /// the number of indices is at least two.
    /// </summary>
    public override void Add(List<int> pointIndexes)
    {
      // A polyline needs at least two indices; fewer throws before anything is added.
      ValidationHelper.ValidateArgument(pointIndexes.Count, 2, ComparisonOperators.GreaterOrEqual, "pointIndexes.Count");
      ChildrenIndexes.Add(new IndexPolyline(pointIndexes));
    }
    /// <summary>
    /// Adds the indices as a polyline, where
    /// the number of indices is at least two.
    /// </summary>
    public override void Add(params int[] pointIndexes)
    {
      ValidationHelper.ValidateArgument(pointIndexes.Length, 2, ComparisonOperators.GreaterOrEqual, "pointIndexes.Length");
      ChildrenIndexes.Add(new IndexPolyline(pointIndexes));
    }

    /// <summary>
    /// Removes edges from this mesh, which represent straight lines.
    /// </summary>
    public void RemoveColinearEdges()
    {
      RemoveColinearEdges(Points, ChildrenIndexes, false);
    }
    #endregion

    /// <inheritdoc />
    public override IIntersectable<Vector2> CreateIntersectable(ITransformation<Vector2, double> transformation)
    {
      Vector2[] points = Points.ToArray();
      // The mesh's own transformation is combined with the given one before the point copy is
      // transformed.
      transformation = Math.LinearAlgebra.Helper.AppendIfNotNull(Transformation, transformation);
      if (transformation != null)
        transformation.TransformPoints(points);
      return new PolylineMeshIntersectable(points, ChildrenIndexes);
    }

    /// <inheritdoc />
    public override void AddSnapData(SnapData<Vector2> snapData)
    {
      int numberOfPre = snapData.Corners.Count;
      base.AddSnapData(snapData);
      for (int i = 0; i < ChildrenIndexes.Count; ++i)
      {
        List<int> currentIndexData = ChildrenIndexes[i].Data;
        if (!currentIndexData.IsNullOrEmpty())
        {
          // Polylines are open, so unlike polygons no edge joins the last corner to the first.
          for (int j = 0; j < currentIndexData.Count - 1; ++j)
            snapData.Edges.Add(new PointTuple<Vector2>(snapData.Corners[currentIndexData[j] + numberOfPre],
              snapData.Corners[currentIndexData[j + 1] + numberOfPre]));
        }
      }
    }

    /// <inheritdoc/>
    public override bool Optimize(IMeshOptimizationParameters parameters)
    {
      bool ret = base.Optimize(parameters);
      if (parameters.ReduceElements)
      {
        // Duplicates are removed before connecting, so identical lines are not joined into one
        // longer line.
        ret |= D3.PolylineMesh.RemoveDuplicateLines(ChildrenIndexes);
        ret |= D3.PolylineMesh.ConnectLines(ChildrenIndexes);
      }
      return ret;
    }

    /// <inheritdoc />
    public override void GrowBoundingBox(ref Vector2 minCorner, ref Vector2 maxCorner, ITransformation<Vector2, double> transformation)
    {
      Geometry.D2.Helper.Grow(Points, ref minCorner, ref maxCorner, Math.LinearAlgebra.Helper.AppendIfNotNull(Transformation, transformation));
    }

    /// <summary>
    /// Gets the cumulated length of all polyline parts.
    /// </summary>
    public double GetLengthOfAllParts()
    {
      double ret = 0;
      for (int i = 0; i < ChildrenIndexes.Count; ++i)
      {
        IndexPolyline index = ChildrenIndexes[i];
        // Children with no data or a single point add no length.
        if (index.Data != null && index.Data.Count >= 2)
          for (int j = 1; j < index.Data.Count; ++j)
          {
            Vector2 p1 = Points[index.Data[j - 1]];
            Vector2 p2 = Points[index.Data[j]];
            ret += p2.Distance(p1);
          }
      }
      return ret;
    }

    #region ICurve<Vector2>

    /// <inheritdoc />
    public bool IsValidCurve
    {
      get { return Points.Count > 0 && ChildrenIndexes.Count > 0; }
    }

    Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
    {
      // The closest point on each polyline is found first, then the closest of those to the query
      // point; mesh transformation is not applied.
      IList<Vector2> points = new List<Vector2>(ChildrenIndexes.Count);
      foreach (IndexPolyline index in ChildrenIndexes)
        points.Add(PolylineBase<Vector2>.ClosestPointTo(Line.Segments(new IndexListView<Vector2>(Points, true, index)), point));
      return Math.LinearAlgebra.Helper.ClosestTo(points, point);
    }

    /// <summary>
    /// Class for XML-deserialization
    /// </summary>
    public class Activator : GeometryWithTransformation<Vector2>.Activator
    {
      /// <inheritdoc />
      public override object CreateObject(IDeserializationData data)
      {
        // Missing or mistyped properties become null here instead of throwing, unlike the polygon
        // mesh activator's casts.
        IList<Vector2> points = data.GetPropertyValue("Points") as IList<Vector2>;
        IList<IndexPolyline> indices = data.GetPropertyValue("ChildrenIndexes") as IList<IndexPolyline>;
        return new PolylineMesh(points, indices);
      }
    }

    #endregion

    #region IParametricMesher
    /// <summary>
    /// Meshes the parametric polygon into the mesh.
    /// </summary>
    public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
    {
      // Children are imported untransformed while the target carries the transformation; the curve
      // parameters are not used.
      mesh.Transformation = Transformation;
      Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
    }
    #endregion

    #region BVH
    protected override Geometry.BoundingVolumeHierarchy<int, Vector2> DoCreateBVH(IList<Vector2> points, IList<IndexPolyline> indices)
    {
      return Math.LinearAlgebra.Geometry.Helper.CreateBVH(points, indices);
    }
    #endregion
  }
}
