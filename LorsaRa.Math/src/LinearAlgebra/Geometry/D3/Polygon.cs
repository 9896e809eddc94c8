/*
 * Models a planar polygon in 3D space on top of the point list held by PolylineBase. The plane
 * normal, plane distance, surface validity and best-fit 2D projection are computed lazily, marked
 * unset by NaN or null, and cleared together by InvalidateCachedValues. Static helpers test point
 * containment and build cuts where the polygon meets a plane or another polygon, and they produce
 * intersectables that other code queries. Mesh chooses between a forced grid split, the configured
 * surface and curve meshers, and a final SimpleMesher triangulation. Extend offsets the vertices
 * so that each edge moves by its own distance within the plane.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using LorsaRa.Common;
  using LorsaRa.Common.Collections;
  using LorsaRa.Common.XML;
  using D2;
  using Channels;

  /// <summary>
  /// Polygon in 3d space
  /// </summary>
  public class Polygon : PolylineBase, IRegion, ISurface<Vector3>, IExtrudable
  {
    /// <summary>
    /// The field starts null on every thread, so the GridMesher property creates one mesher per
    /// thread on first use and threads never share it.
    /// </summary>
    [ThreadStatic]
    private static D2.GridMesher _gridMesher;
    /// <summary>
    /// Border mode. It controls which intersectable CreateIntersectable builds, and it takes part
    /// in IsValidCurve, Equals, the hash and serialization.
    /// </summary>
    private GeometryWithBorderModes _mode;
    /// <summary>
    /// Cache for IsValidSurface. Null means it has not been computed since the last invalidation.
    /// </summary>
    private bool? _isValidSurface;
    /// <summary>
    /// NaN marks the plane distance as not yet computed.
    /// </summary>
    private double _planeD;
    /// <summary>
    /// Cache for EquivalentIn2D. Null until that property is first read.
    /// </summary>
    private D2.Polygon _equivalentIn2D;
    /// <summary>
    /// NaN marks the normal as not yet computed. The PlaneNormal getter checks only X1, because
    /// every component is set to NaN together.
    /// </summary>
    private Vector3 _planeNormal;

    public Polygon(INotifyChangeList<Vector3> points) : base(points)
    {
      // The NaN markers make the first read of PlaneNormal or PlaneD compute the real value.
      _planeD = double.NaN;
      _planeNormal = Vector3.NaN;
    }

    public Polygon(params Vector3[] points) : base(points)
    {
      _planeD = double.NaN;
      _planeNormal = Vector3.NaN;
    }

    public Polygon()
    {
      _planeD = double.NaN;
      _planeNormal = Vector3.NaN;
    }

    #region Properties
    /// <summary>
    /// Gets the plane normal computed from all points.
    /// </summary>
    /// <value>
    /// The plane normal computed from all points.
    /// </value>
    public Vector3 PlaneNormal
    {
      get
      {
        if (double.IsNaN(_planeNormal.X1))
        {
          // An empty polygon gets a zero normal instead of a Newell computation. Zero is not NaN,
          // so this result stays cached as well.
          if (Points.Count > 0)
          {
            _planeNormal = Helper.NewellsNormal(Points);
          }
          else
          {
            _planeNormal = Vector3.Zero;
          }
        }

        return _planeNormal;
      }
    }

    public double PlaneD
    {
      get
      {
        if (double.IsNaN(_planeD))
        {
          if (Points.Count > 0)
          {
            // Reading PlaneNormal here may compute and cache the normal first. The first vertex
            // supplies the point on the plane.
            _planeD = Plane.DistanceFromOrigin(Points[0], PlaneNormal);
          }
          else
          {
            _planeD = 0;
          }
        }

        return _planeD;
      }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Gets a value indicating whether this instance is convex.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is convex; otherwise, <c>false</c>.
    /// </value>
    public bool IsConvex
    {
      // Polygons with three or fewer points count as convex without calling the helper. This
      // covers triangles as well as the degenerate cases with zero to two points.
      get { return Points.Count<=3 || Helper.IsPolygonConvex(Points); }
    }

    /// <summary>
    /// reverses the points order.
    /// this will ensure that the surface normal pointing to the opposite direction.
    /// </summary>
    public void Flip()
    {
      // Notifications are suppressed while the points are reversed, so listeners see one reset
      // from OnItemsReset instead of per-item changes. Reversing the winding also flips the sign
      // of the Newell normal.
      using (Points.SuppressChangeNotifications())
      {
        Points.Reverse();
      }
      Points.OnItemsReset();
    }
 
    public Vector3 Middle
    {
      get
      {
        // With fewer than four points the plain vertex average is returned. Larger polygons use
        // GeometricCenter.
        if (Points.Count < 4)
        {
          return Points.Average();
        }
        
        return Points.GeometricCenter();
      }
    }

    /// <inheritdoc />
    public override string Name
    {
      get
      {
        return LorsaRa.Math.Properties.Resources.Polygon;
      }
    }

    /// <summary>
    /// Gets or sets the border mode of the polygon.
    /// </summary>
    public GeometryWithBorderModes Mode
    {
      get
      {
        return _mode;
      }
      set
      {
        SetValue("Mode", _mode != value, value, ref _mode, false);
      }
    }

    /// <summary> Gets a value indicating whether this polygon contains the specified point.
    /// </summary>
    /// <param name="points"></param>
    /// <param name="point">The point to test.</param>
    /// <returns><c>true</c> if the polygon contains the point; otherwise, <c>false</c></returns>
    public static bool ConvexPolygonContains(IList<Vector3> points, Vector3 point)
    {
      // Sums the angles that each edge subtends at the point. For a point inside a convex polygon
      // and in its plane, the sum is 2π. Example: at the centre of a square each of the four edges
      // subtends π/2, giving 2π, so the result is true. A point outside sees a smaller total.
      double angle = 0;
      Vector3 v0, v1;
      int count = points.Count;
      for (int i = 0; i < count; i++)
      {
        // An exact vertex hit returns at once, before a zero-length vector reaches Angle.
        if (points[i].Equals(point))
        {
          // point is a corner
          return true;
        }

        v0 = points[i] - point;
        // The modulo wraps the last edge back to the first point.
        v1 = points[(i + 1)%count] - point;

        double s1 = v0.NormSquared;
        double s2 = v1.NormSquared;

        // point is degenerate lies just on a corner
        //  triangle sliver collapses with point
        if (DoubleHelper.Equal0(s1*s2, 0))
        {
          return true;
        }

        angle += LinearAlgebra.Helper.Angle(v0, v1);
      }

      // more tolerant on the inside
      return angle.Equal(System.Math.PI*2, 1e-4);
    }

    /// <summary> Gets a value indicating whether this polygon contains the specified point.
    /// </summary>
    /// <param name="points"></param>
    /// <param name="point">The point to test.</param>
    /// <param name="tolerance"></param>
    /// <returns><c>true</c> if the polygon contains the point; otherwise, <c>false</c></returns>
    public static bool ConvexPolygonContains(IList<Vector3> points, Vector3 point, double tolerance)
    {
      // The angle test runs first. Only when it fails is the point tested against the polygon's
      // edge segments using the given tolerance, so points just off an edge still count as
      // contained.
      bool equals = ConvexPolygonContains(points, point);
      if(!equals)
      {
        equals = PolylineBase<Vector3>.Contains(Line.Segments(points.LineSegmentPoints(true)), point, tolerance);
      }
      return equals;
    }

    /// <summary>
    /// Returns the convex hull
    /// </summary>
    /// <returns></returns>
    public override PolylineBase ConvexHull()
    {
      // ConvexHullIndices yields indices into Points, and the hull keeps them in the returned
      // order. The new Polygon carries the default mode, not this instance's mode.
      NotifyChangeList<Vector3> convexPoints = new NotifyChangeList<Vector3>(false);
      foreach (int iHull in ConvexHullIndices(Points))
      {
        convexPoints.Add(Points[iHull]);
      }

      return new Polygon(convexPoints);
    }
    #endregion Methods
    #region IRegion Members

    public bool IsValidSurface
    {
      get
      {
        if (!_isValidSurface.HasValue)
        {
          // The surface is valid only if the area is positive and the normal is not NaN. The
          // result is cached until InvalidateCachedValues runs. Area itself depends on
          // PlaneNormal.
          _isValidSurface = Area > 0 && !(PlaneNormal.IsNaN());
        }

        return _isValidSurface.Value;
      }
    }

    /// <summary>
    /// Returns the cuts along this polygon that describe the intersection with the given plane.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="tolerance"></param>
    /// <param name="cuts"></param>
    public void IntersectionCuts(Plane plane, double tolerance, IList<PointTuple<Vector3>> cuts)
    {
      // Walks the edges in order and keeps only the first plane hit of each edge. Each new hit is
      // paired with the previous one into a candidate cut. A cut is kept only if its midpoint lies
      // on the surface, which drops spans that cross outside a non-convex polygon. The closing
      // step then pairs the last hit with the first one.
      bool pointset = false;
      Vector3 first = new Vector3();
      Vector3 second = new Vector3();
      Vector3 firstPoint = new Vector3();

      var intersections =  new List<PointIntersection<Vector3>>();
      IIntersectable<Vector3> planeIntersectable = plane.CreateIntersectable(null);
      IIntersectable<Vector3> surfaceIntersectable = this.CreateIntersectable(null);

      foreach (var segment in TupleSegments)
      {
        intersections.Clear();
        planeIntersectable.IntersectionPoints(intersections, segment.Point1, segment.Direction, LineTypes.Segment, tolerance);
        if (intersections.Any())
        {
          if (pointset)
          {
            first = second;
            second  = intersections.First().Point;

            Vector3 mid = (first + second)/2;

            // ensures that the cut is inside the surface if there is no edge intersection
            if (surfaceIntersectable.SurfaceContains(mid, tolerance))
            {
              cuts.Add(new PointTuple<Vector3>(first, second));
            }
          }
          else
          {
            // The first hit initialises both second and firstPoint, so the closing step after the
            // loop can join the last hit back to it.
            second = firstPoint = intersections.First().Point;
            pointset = true;
          }
        }
      }

      if (pointset)
      {
        // When only one hit was found, second still equals firstPoint, and no closing cut is made.
        if (second != firstPoint)
        {
          Vector3 mid = (second + firstPoint)/2;

          // ensures that the cut is inside the surface if there is no edge intersection
          if (surfaceIntersectable.SurfaceContains(mid, tolerance))
          {
            cuts.Add(new PointTuple<Vector3>(second, firstPoint));
          }
        }
      }
    }

    /// <summary>
    /// Collects the hits of the first polygon's edges against the second, then the second's edges
    /// against the first, into one list. Consecutive pairs (0,1), (2,3), and so on become cuts.
    /// intersectionsBuffer is cleared before each edge and is reused by the caller.
    /// </summary>
    public static void IntersectionCuts(IIntersectable<Vector3> first,
                                        IIntersectable<Vector3> second,
                                        PointTuple<Vector3>[] firstPolygonSegments,
                                        PointTuple<Vector3>[] secondPolygonSegments,
                                        Vector3 firstPolygonNormal,
                                        Vector3 secondPolygonNormal,
                                        double tolerance,
                                        bool ignoreEdgeIntersections,
                                        VectorEqualityComparer<Vector3> comparer,
                                        List<PointIntersection<Vector3>> intersectionsBuffer,
                                        List<Vector3> pointsBuffer,
                                        List<PointTuple<Vector3>> cuts)
    {
      intersectionsBuffer.Clear();
      pointsBuffer.Clear();

      double tolerancesquared = tolerance*tolerance;

      List<Vector3> intersectionHits = new List<Vector3>();
      foreach (var t in firstPolygonSegments)
      {
        intersectionsBuffer.Clear();
        second.IntersectionPoints(intersectionsBuffer, t.Point1, t.Direction, LineTypes.Segment, tolerance);
        foreach (var hit in intersectionsBuffer)
        {
          // The check runs only when the count is odd, meaning a pair is still open. A hit equal
          // to that pair's start is dropped so that a vertex shared by two edges does not produce
          // a zero-length cut. With an even count, an equal point starts a new pair.
          if (intersectionHits.Count % 2 > 0 && comparer.Equals(hit.Point, intersectionHits[intersectionHits.Count - 1]))
          {
            // previous intersection point was coincident with current so just ignore. 
            continue;
          }
          intersectionHits.Add(hit.Point);
        }
      }

      foreach (var t in secondPolygonSegments)
      {
        intersectionsBuffer.Clear();
        first.IntersectionPoints(intersectionsBuffer, t.Point1, t.Direction, LineTypes.Segment, tolerance);
        foreach (var hit in intersectionsBuffer)
        {
          if (intersectionHits.Count % 2 > 0 && comparer.Equals(hit.Point, intersectionHits[intersectionHits.Count - 1]))
          {
            // previous intersection point was coincident with current so just ignore. 
            continue;
          }
          intersectionHits.Add(hit.Point);
        }
      }

      // A trailing unpaired hit is ignored. With five hits, only (0,1) and (2,3) become cuts.
      for (int i = 1; i < intersectionHits.Count; i += 2)
      {
        Vector3 from = intersectionHits[i - 1];
        Vector3 dir = intersectionHits[i] - intersectionHits[i - 1];

        // Cuts are oriented by the sign of the first normal dotted with (dir × second normal).
        // When that sign is negative, the start moves to the other end and dir is negated, so
        // every cut runs the same way relative to both planes.
        Vector3 test = dir.CrossProduct(secondPolygonNormal);
        if (firstPolygonNormal.DotProduct(test) < 0)
        {
          from = intersectionHits[i];
          dir.Negate();
        }

        // In this mode a cut is dropped when its midpoint lies on the border curve of both
        // polygons, as happens with overlapping coplanar edges. Other cuts are added as usual.
        if (ignoreEdgeIntersections)
        {
          // If both polygons are coplanar, the intersection may not found due to tolerance problems,
          // if one of the points is on the edge of the other polygon,
          // in this case don't just skip the result
          Vector3 mid = from + dir/2;
          if (!(first.CurveContains(mid, tolerance) && second.CurveContains(mid, tolerance)))
          {
            Vector3 end = from + dir;
            // Contains compares start with start and end with end, so a duplicate in reversed
            // direction is not matched.
            if (!Contains(cuts, from, end, tolerancesquared))
            {
              cuts.Add(new PointTuple<Vector3>(from, end));
            }
          }
        }
        else
        {
          Vector3 end = from + dir;
          if (!Contains(cuts, from, end, tolerancesquared))
          {
            cuts.Add(new PointTuple<Vector3>(from, end));
          }
        }
      }
    }

    /// <summary>
    /// Returns the nonintersecting cuts cross line for the given start and end point 
    /// using the surfaceIntersectable and borderIntersectable.
    /// </summary>
    /// <param name="start">The point where intersection computation starts</param>
    /// <param name="end">The point where intersection computation ends</param>
    /// <param name="surfaceIntersectable">The surface intersectable to compute for contains tests</param>
    /// <param name="borderIntersectable">The border intersectable for cuttting</param>
    /// <param name="intersections">Buffer of the cuts that can be nonintersecting</param>
    /// <param name="tolerance">Tolerance to use for intersection detection</param>
    /// <param name="cuts">The cuts that where added</param>
    public static void SegmentIntersectionCuts(Vector3 start,
                                               Vector3 end, 
                                               IIntersectable<Vector3> surfaceIntersectable,
                                               IIntersectable<Vector3> borderIntersectable,
                                               List<PointIntersection<Vector3>> intersections,
                                               double tolerance,
                                               List<PointTuple<Vector3>> cuts)
    {
      // Builds an ordered point list along start to end: start if it is on the surface, then the
      // border hits in the order returned, then end if it is on the surface. Each point passes
      // D2.Polygon.ShouldAddPoint before it is added. D2.Polygon.AddIntersectionCut turns the list
      // into cuts.
      List<Vector3> pointsBuffer = new List<Vector3>();
      Vector3 dir = end - start;

      if (surfaceIntersectable.SurfaceContains(start, tolerance) && D2.Polygon.ShouldAddPoint(pointsBuffer, start, 2))
      {
        pointsBuffer.Add(start);
      }

      intersections.Clear();
      // The caller's intersections list is cleared and overwritten here.
      borderIntersectable.IntersectionPoints(intersections, start, dir, LineTypes.Segment, tolerance);

      foreach (var intersection in intersections)
      {
        if (D2.Polygon.ShouldAddPoint(pointsBuffer, intersection.Point, 2))
        {
          pointsBuffer.Add(intersection.Point);
        }
      }

      if (surfaceIntersectable.SurfaceContains(end, tolerance) && D2.Polygon.ShouldAddPoint(pointsBuffer, end, 2))
      {
        pointsBuffer.Add(end);
      }

      D2.Polygon.AddIntersectionCut(cuts, pointsBuffer, false);
      pointsBuffer.Clear();
    }

    /// <summary>
    /// Creates the polyline intersectable.
    /// </summary>
    /// <param name="polygonPoints"></param>
    /// <returns></returns>
    public static Polyline.PolylineIntersectable CreatePolylineIntersectable(IList<Vector3> polygonPoints)
    {
      // Builds the polyline intersectable from points.AppendFirst(), the same form that Border
      // mode uses in CreateIntersectable.
      return new Polyline.PolylineIntersectable(polygonPoints.AppendFirst());
    }

    public static IIntersectable<Vector3> CreatePolygonIntersectable(IList<Vector3> points, ITransformation<Vector3, double> transformation)
    {
      // A triangle gets a dedicated intersectable, with each vertex transformed when a
      // transformation is given. Any other polygon is first triangulated by SimpleMesher with an
      // identity matrix. The resulting mesh, the original point array and the transformation then
      // go to TriangleMesh.CreateIntersectable.
      if (points.Count == 3)
      {
        if(transformation == null)
        {
          return new Triangle.TriangleIntersectable(
            points[0], 
            points[1], 
            points[2]);
        }

        return new Triangle.TriangleIntersectable(
          transformation.TransformPoint(points[0]), 
          transformation.TransformPoint(points[1]), 
          transformation.TransformPoint(points[2]));
      }

      var mesh = Helper.CreateTriangleMesh(Helper.IntersectableMeshParameters, 0, 0);
      SimpleMesher.MeshPolygon(points, MatrixD3.Identity, mesh, Helper.IntersectableMeshParameters.RequiredSurfaceChannels);
      Vector3[] points1;
      points1 = points.ToArray();
      return TriangleMesh.CreateIntersectable(mesh, points1, transformation, true, false);
    }
    #endregion IRegion Members

    #region IGeometry3D Members

    public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
    {
      bool isMeshed = false;

      // The grid-split path runs only for a surface target mesh, a valid surface and a
      // UniformParametricSurfaceMesher with ForceSplit. Everything else goes through the mesher
      // chain below.
      if ((mesh is ISurface<Vector3>) && IsValidSurface)
      {
        ChannelSetDeclaration<Vector3> usedChannels;


        // PolylineMesh targets are filled with the curve channel set. All other meshes use the
        // surface channel set.
        if (mesh is PolylineMesh)
        {
          usedChannels = parameters.RequiredCurveChannels;
        }
        else
        {
          usedChannels = parameters.RequiredSurfaceChannels;
        }



        if (parameters.SurfaceMesher is UniformParametricSurfaceMesher uniSurfaceMesher && uniSurfaceMesher.ForceSplit)
        {
          isMeshed = true;
          List<Vector3> points;
          List<IndexPolygon> indexPolygons;

          points = new List<Vector3>();
          indexPolygons = new List<IndexPolygon>();

          // GridMesher fills local lists whose polygon indices start at 0 and refer to the local
          // points list.
          GridMesher.Mesh(Points, uniSurfaceMesher.Step, points, indexPolygons);
          // The point count is recorded before appending, so the local indices can be shifted
          // afterwards.
          var currentPointCount = mesh.Points.Count;
          mesh.Points.TryAddRange(points);

          // Every per-point channel must gain one entry per new grid point to stay aligned with
          // mesh.Points. Positions is skipped because the points were already added through
          // mesh.Points.
          foreach (var channel in usedChannels)
          {
            if (channel.BindType != ChannelBind.Points)
            {
              continue;
            }

            if (channel.Name == "Positions")
            {
              continue;
            }
            else if (channel.Name == "TextureCoordinates")
            {
              // Texture coordinates are generated for the grid points, within this polygon's
              // bounding box.
              Helper.GenerateTextureCoordinates(mesh, points, BoundingBox.MinCorner, BoundingBox.MaxCorner);
            }
            else if (channel.Name == "Normals")
            {
              var normals = mesh.PointsChannel<Vector3>("Normals");
              var normal = PlaneNormal;
              for (int i = 0; i < points.Count; i++)
              {
                // The polygon is planar, so every grid point gets the same plane normal.
                normals.Data.Add(normal);
              }
            }
            else
            {
              mesh.PointsChannel(channel.Name).AddDefault(points.Count);
            }
          }


          // Shifts the local indices past the existing points. If the mesh already held 10 points,
          // the grid polygon [0,1,2,3] becomes [10,11,12,13].
          if (currentPointCount > 0)
          {
            foreach (var item in indexPolygons)
            {
              for (int i = 0; i < item.Data.Count; i++)
              {
                item.Data[i] += currentPointCount;
              }
            }
          }


          // A PolygonMesh takes the index polygons directly into ChildrenIndexes. Any other mesh
          // receives each one through Add as an array.
          var polyMesh = mesh as PolygonMesh;
          if (polyMesh != null)
          {
            polyMesh.ChildrenIndexes.TryAddRange(indexPolygons);
          }
          else
          {
            foreach (var item in indexPolygons)
            {
              mesh.Add(item.Data.ToArray());
            }
          }


          // Each child channel that has a Filler receives values for the new children, with
          // indexPolygons.Count passed as the number of children added.
          foreach (var channel in usedChannels)
          {
            if (channel.BindType == ChannelBind.Children && channel.Filler != null)
            {
              IChannel<string> chnl = mesh.ChildrenChannel(channel.Name);
              if (chnl != null)
              {
                LorsaRa.Math.LinearAlgebra.Geometry.Helper.AddSingleValueToChildrenChannel(channel, chnl, indexPolygons.Count);
              }

            }
          }

        }
      }

      if (!isMeshed)
      {
        // The configured surface mesher is tried first.
        isMeshed = parameters.SurfaceMesher.Mesh(this, mesh, parameters);

        // The curve mesher is tried only for meshes that are not surfaces.
        if (!isMeshed && !(mesh is ISurface<Vector3>))
        {
          isMeshed = parameters.CurveMesher.Mesh(this, mesh, parameters);
        }


      }

      if (!isMeshed)
      {
        // Last resort: a direct SimpleMesher triangulation of the points with an identity
        // transform.
        SimpleMesher.MeshPolygon(Points, MatrixD3.Identity, mesh, parameters.RequiredSurfaceChannels);
      }
    }
    #endregion SurfaceD3 Members
    #region IGeometry Members

    public override bool IsValidCurve
    {
      get
      {
        // The polygon is a valid curve only if the base check passes and the mode is a border mode
        // according to IsBorder.
        return base.IsValidCurve && _mode.IsBorder();
      }
    }
    #endregion IGeometry Members

    #region IGeometry<Vector3> Members

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <param name="tolerances"></param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(LorsaRa.Math.LinearAlgebra.Geometry.IGeometry other, LorsaRa.Math.Geometry.Tolerances tolerances)
    {
      // Another Polygon is equal only if the modes match and ListEquals finds the point lists
      // equal within the distance tolerance.
      Polygon g = other as Polygon;

      if (g == null)
      {
        return false;
      }

      if (_mode != g._mode)
      {
        return false;
      }

      return  LorsaRa.Math.LinearAlgebra.Helper.ListEquals(Points, g.Points, tolerances.DistanceTolerance);

    }


    public override void InvalidateCachedValues()
    {
      // Resets every lazy cache, so PlaneNormal, PlaneD, IsValidSurface and EquivalentIn2D are
      // recomputed on their next read.
      base.InvalidateCachedValues();
      _isValidSurface = null;
      _equivalentIn2D = null;
      _planeD = double.NaN;
      _planeNormal = Vector3.NaN;
    }


    /// <summary>
    /// Serializes the object with the provided serialization data holder
    /// </summary>
    /// <param name="data"></param>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      // Mode is stored under "Mode", the key that Activator.FillProperties reads back.
      data.AddValueType(_mode, "Mode");
    }


    /// <summary>
    /// Deserialization builds the polygon from "Points" in CreateObject. FillProperties then sets
    /// Mode through the property setter, which goes through SetValue.
    /// </summary>
    public class Activator : Geometry<Vector3>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new Polygon((INotifyChangeList<Vector3>)data.GetPropertyValue("Points"));
      }


      public override void FillProperties(IDeserializationData data, object item)
      {
        (item as Polygon).Mode = (GeometryWithBorderModes)data.GetPropertyValue("Mode");
      }
    }
    #endregion IGeometry<Vector3> Members



    public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
    {
      // Border mode produces a polyline intersectable over the closed outline, so only edges are
      // hit. Every other mode produces a surface intersectable through CreatePolygonIntersectable.
      if (Mode == GeometryWithBorderModes.Border)
      {
        var points = Points.AppendFirst();

        if (transformation != null)
        {
          transformation.TransformPoints(points);
        }
        return new Polyline.PolylineIntersectable(points);
      }
      return CreatePolygonIntersectable(Points, transformation);
    }

    #region ILengthOperations Members

    public bool HasCircumference
    { 
      get
      {
        return Points.Count > 1;
      }
    }
    
    public double Circumference
    {
      get
      {
        // Sums the lengths of the segments that TupleSegments yields.
        return TupleSegments.Sum(s => s.Point1.Distance(s.Point2));
      }
    }

    #endregion ILengthOperations Members

    
    #region IAreaOperations Members

    public bool HasArea
    {
      get
      {
        // At least three points are needed for an area.
        return Points.Count > 2;
      }
    }

    public double Area
    {
      get
      {
        // The area is computed with the cached plane normal, so reading it may compute that normal
        // first.
        return Helper.PolygonArea(Points, PlaneNormal);
      }
    }
    #endregion IAreaOperations Members


    #region Modifying touching parameters
    /// <summary> Modify polygon points position to fit extuded this exact distances 
    /// (with intersecting neighbor extended/extended directions if need).</summary>
    /// <param name="points"></param>
    /// <param name="normal"></param>
    /// <param name="distances"></param>
    public static void Extend(IList<Vector3> points, Vector3 normal, double[] distances)
    {
      // Moves each vertex to the crossing point of its two neighbouring edges after both are
      // shifted along their in-plane perpendiculars by their distances. The points list is
      // modified in place.
      ValidationHelper.ValidateNonNullArgument(points, "points");
      ValidationHelper.ValidateNonNullArgument(distances, "points");

      // Index i describes the edge from points[i] to points[i+1], with the last edge wrapping back
      // to point 0.
      Vector3[] segmentDirections = new Vector3[points.Count];
      Vector3[] extendDirections = new Vector3[points.Count];


      for (int i = 0; i < points.Count; i++)
      {
        int nextIndex = i + 1;
        if (nextIndex == points.Count)
        {
          nextIndex = 0;
        }

        Vector3 segmentDirection = points[nextIndex] - points[i];
        double normSquared = segmentDirection.NormSquared;
        // Edges shorter than 1e-6 (norm squared below 1e-12) get zero vectors, and GetValues later
        // steps back past them.
        if (normSquared < 1e-12)
        {
          segmentDirections[i] = Vector3.Zero;
          extendDirections[i] = Vector3.Zero;
          continue;
        }
        segmentDirection.DivideBy(System.Math.Sqrt(normSquared));

        // The unit edge direction crossed with normal gives the perpendicular within the plane.
        // Its side depends on the winding relative to normal. A NaN result is stored as zero.
        Vector3 extendDirection = segmentDirection.CrossProduct(normal);
        segmentDirections[i] = segmentDirection;
        if (extendDirection.IsNaN())
        {
          extendDirections[i] = Vector3.Zero;
        }
        else
        {
          extendDirections[i] = extendDirection;
        }
      }

      for (int i = 0; i < points.Count; i++)
      {
        Vector3 testSegmentBefore;
        Vector3 testExtedsionBefore;
        double distanceBefore;
        // The vertex sits between the previous edge (i - 1, wrapped by GetValues) and the next
        // edge i.
        GetValues(i - 1, distances, segmentDirections, extendDirections, out testSegmentBefore, out testExtedsionBefore, out distanceBefore);

        Vector3 testSegment;
        Vector3 testExtedsion;
        double dist;
        GetValues(i, distances, segmentDirections, extendDirections, out testSegment, out testExtedsion, out dist);
        double du;
        double dv;

        // The displacement d = a*dv - b*du must satisfy d·ea = distanceBefore and d·eb = dist,
        // where a and b are the two edge directions and ea and eb are their perpendiculars. This
        // gives du = distanceBefore/(ea·-b) and dv = dist/(a·eb). Example: square
        // (0,0),(1,0),(1,1),(0,1) with normal +Z and all distances 1. At vertex (1,0), both dots
        // are 1, so the vertex moves by (1,-1) to (2,-1).
        double directionDot1 = testExtedsionBefore.DotProduct(-testSegment);
        double directionDot2 = testSegmentBefore.DotProduct(testExtedsion);

        if (System.Math.Abs(directionDot1) < 1e-12)
        {
          du = 0;
        }
        else
        {
          du = distanceBefore / directionDot1;
        }

        if (System.Math.Abs(directionDot2) < 1e-12)
        {
          dv = 0;
        }
        else
        {
          dv = dist / directionDot2;
        }

        // When both dots are near zero, as with collinear edges, the vertex moves along the
        // previous edge's perpendicular by its distance.
        if (du == 0 && dv == 0)
        {
          points[i] += testExtedsionBefore * distanceBefore;
        }
        else
        {
          points[i] += (testSegmentBefore * dv + (-testSegment) * du);
        }

      }
    }

    /// <summary>
    /// Resolves edge data for an index, wrapping -1 to the last edge. An index beyond the distances
    /// array uses its last entry, so a one-element array applies one distance to every edge. For a
    /// degenerate edge, it steps back to earlier edges, and it returns zeros once the search has
    /// stepped back past the start of a full round.
    /// </summary>
    private static void GetValues(int index, double[] distances, Vector3[] segmentDirections, Vector3[] extendDirections, out Vector3 segment, out Vector3 extrusion, out double distance)
    {
      if (index < 0)
      {
        index = segmentDirections.Length + index;
      }

      if (distances.Length > index)
      {
        distance = distances[index];
      }
      else
      {
        distance = distances[distances.Length - 1];
      }
      segment = segmentDirections[index];
      extrusion = extendDirections[index];
      int counter = 0;
      while (segment.IsZero)
      {
        counter++;
        int newIndex = index - counter;
        if (newIndex < 0)
        {
          newIndex = segmentDirections.Length + newIndex;
        }

        if (newIndex < 0)
        {
          distance = 0;
          segment = Vector3.Zero;
          extrusion = Vector3.Zero;
          return;
        }

        if (distances.Length > newIndex)
        {
          distance = distances[newIndex];
        }
        else
        {
          distance = distances[distances.Length - 1];
        }
        segment = segmentDirections[newIndex];
        extrusion = extendDirections[newIndex];
      }

    }
    #endregion Modifying touching parameters

    /// <inheritdoc />
    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      base.FillGeometryHashCode(hash);
      // Adding the mode byte makes polygons that differ only in mode hash differently.
      hash.ValueHashCodes.Add((byte) _mode);
    }

    /// <inheritdoc />
    public override LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector2> CreateNonTransformed2DEquivalent()
    {
      // Each point is reduced to its X12 value, with no projection onto the polygon's plane.
      return new D2.Polygon(Points.Select(p => p.X12).ToArray());
    }



    /// <inheritdoc />
    protected sealed override bool AutoCloseInternal => true;


    /// <summary>
    /// The polygon projected onto its best fitting 2D projection.
    /// </summary>
    protected D2.Polygon EquivalentIn2D
    {
      get
      {
        // BestProjectionTo2D chooses the projection, and its out index is discarded. The result
        // stays cached until InvalidateCachedValues clears it.
        if (_equivalentIn2D == null)
        {
          List<Vector2> arr = new List<Vector2>(Points.Count);
          LinearAlgebra.Helper.BestProjectionTo2D(Points, arr, out int _);
          _equivalentIn2D = new D2.Polygon(new NotifyChangeList<Vector2>(arr, false));
        }

        return _equivalentIn2D;
      }
    }

    /// <inheritdoc />
    public override void AddSnapData(SnapData<Vector3> snapData)
    {
      base.AddSnapData(snapData);
      // For more than two points, the closing edge from the last point to the first is added as a
      // snap edge.
      if (Points.Count > 2)
      {
        snapData.Edges.Add(new PointTuple<Vector3>(Points[Points.Count-1], Points[0]));
      }
    }

    private D2.GridMesher GridMesher
    {
      get 
      {
        if (_gridMesher == null) { _gridMesher = new D2.GridMesher(); }
        return _gridMesher; 
      }
    }

    private static bool Contains(List<PointTuple<Vector3>> pointTuples, Vector3 point, Vector3 endPoint, double tolerancesquared)
    {
      // A tuple matches only if its first point is within tolerance of point and its second point
      // is within tolerance of endPoint, compared by squared distance.
      for (int i = 0; i < pointTuples.Count; i++)
      {
        var tuple = pointTuples[i];
        if (tuple.Point1.DistanceSquared(point) <= tolerancesquared && tuple.Point2.DistanceSquared(endPoint) <= tolerancesquared)
        {
          return true;
        }
      }

      return false;
    }
  }
}
