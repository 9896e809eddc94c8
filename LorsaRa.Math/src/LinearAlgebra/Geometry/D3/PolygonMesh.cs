/*
 * Stores a 3D mesh as one shared Points list plus polygons that are lists of indexes into it, and
 * derives area, snap edges, bounds and meshes from those indexes. Several methods rewrite the mesh
 * in place: one drops degenerate polygons, others merge polygons that share an edge, and one
 * merges coincident points. Merging starts with FindPolygonsOnEqualPlane, which groups polygons by
 * plane distance and normal into a list sorted by that distance. TryConnect then splices one
 * polygon's index list into another, and RemoveChildren deletes emptied polygons in descending
 * index order so that pending indexes stay valid.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using LorsaRa.Math.Geometry;
  using Common.Collections;
  using PolygonMeshArea = System.Tuple<Vector3, double, System.Collections.Generic.List<int>>;

  /// <summary>
  /// Class Polygon mesh.
  /// </summary>
  public class PolygonMesh : Mesh<Polygon, IndexPolygon, Vector3>, IPolygonMesh<Vector3>, I2DCollapsible, ISurface<Vector3>, IGeometry
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonMesh" /> class.
    /// </summary>
    /// <param name="points">The points.</param>
    /// <param name="childrenIndexes">The triangle indexes.</param>
    public PolygonMesh(IList<Vector3> points, IList<IndexPolygon> childrenIndexes) : base(points, childrenIndexes)
    {
    }

    /// <inheritdoc/>
    public override string Name
    {
      get
      {
        return Properties.Resources.PolygonMesh;
      }
    }

    /// <summary>
    /// returns true if IsValidSurface
    /// </summary>
    public bool HasArea
    {
      get
      {
        // Only counts are checked, so a mesh whose polygons all have zero area still reports true;
        // this is the same test as IsValidSurface.
        return Points.Count > 0 && ChildrenIndexes.Count > 0;
      }
    }


    /// <inheritdoc/>
    public double Area
    {
      get
      {
        // Points are used as stored, so Transformation is not applied to this area.
        double area = 0;
        // One scratch list is reused for every polygon and cleared after each one, so only a
        // single list is allocated.
        List<Vector3> list = new List<Vector3>();
        foreach (IndexPolygon polygonIndex in ChildrenIndexes)
        {
          polygonIndex.GetValues(Points, list);

          // Each polygon's area is measured against its own Newell normal, so polygons facing
          // different directions all add a positive amount.
          area += Helper.PolygonArea(list, Helper.NewellsNormal(list));

          list.Clear();
        }

        return area;
      }
    }


    /// <inheritdoc />
    public IGeometry<Vector2> CreateNonTransformed2DEquivalent()
    {
      // Each point keeps only its X12 part, and the index polygons are copied into a new list
      // unchanged, so the 2D mesh has the same topology.
      return new D2.PolygonMesh(
        Points.Select(p => p.X12).ToList(),
        ChildrenIndexes.ToList());
    }


    /// <inheritdoc/>
    public override int Dimension
    {
      get
      {
        return 3;
      }
    }

    
    /// <inheritdoc/>
    public override Polygon CreateGeometry(int i)
    {
      IndexPolygon polygon = ChildrenIndexes[i];
      // The capacity is preset to the vertex count because GetValues appends exactly one
      // coordinate per index.
      List<Vector3> points = new List<Vector3>(polygon.Data.Count);

      polygon.GetValues(Points, points);
      // The returned Polygon holds copies of the coordinates, so edits to it do not reach Points
      // or ChildrenIndexes.
      return new Polygon(new NotifyChangeList<Vector3>(points));
    }

    /// <summary>
    /// Adds a polygon (that has to have the pointsIndexes in the correct STL winding order) to the mesh.
    /// </summary>
    public override void Add(params int[] pointIndexes)
    {
      // Fewer than three indexes is rejected, but the indexes are not checked against the range of
      // Points.
      LorsaRa.Common.ValidationHelper.ValidateArgument(pointIndexes.Length, 3, LorsaRa.Common.ComparisonOperators.GreaterThanEqualTo, "pointIndexes.Length");
      ChildrenIndexes.Add(new IndexPolygon(pointIndexes));
    }

    /// <summary>
    /// Adds a polygon (that has to have the pointsIndexes in the correct STL winding order) to the mesh.
    /// </summary>
    public override void Add(List<int> pointIndexes)
    {
      LorsaRa.Common.ValidationHelper.ValidateArgument(pointIndexes.Count, 3, LorsaRa.Common.ComparisonOperators.GreaterThanEqualTo, "pointIndexes.Count");
      ChildrenIndexes.Add(new IndexPolygon(pointIndexes));
    }

    #region ISurface<Vector3> Members
    /// <inheritdoc />
    public bool IsValidSurface
    {
      get
      {
        return Points.Count > 0 && ChildrenIndexes.Count > 0;
      }
    }

    /// <inheritdoc />
    public bool HasBorder
    {
      get
      {
        // Polygon meshes always report no border, and Border returns null rather than an empty
        // sequence, so callers must check HasBorder first.
        return false;
      }
    }

    /// <inheritdoc />
    public IEnumerable<ICurve<Vector3>> Border
    {
      get
      {
        return null;
      }
    }

    /// <inheritdoc />
    public Vector3 ClosestPointTo(Vector3 point)
    {
      // Squared distances are compared so no square root is needed; the result is the nearest
      // stored vertex, not a point on a polygon face.
      double min = Double.MaxValue;
      int minIndex = -1;

      for (int i = 0; i < Points.Count; i++)
      {
        double distanceSquared = Points[i].DistanceSquared(point);
        // The strict comparison means that among equally distant vertices the one with the lowest
        // index wins.
        if (distanceSquared < min)
        {
          min = distanceSquared;
          minIndex = i;
        }
      }

      // When Points is empty no index was found and the origin is returned.
      if (minIndex < 0)
        return Vector3.Zero;

      return Points[minIndex];
    }

    /// <summary>
    /// Flips this instance.
    /// </summary>
    public void Flip()
    {
      // Reversing each index list flips the winding of every polygon, and with it the Newell
      // normal direction; the points themselves are not moved.
      for (int i = 0; i < ChildrenIndexes.Count; i++)
        ChildrenIndexes[i].Data.Reverse();
    }

    /// <inheritdoc />
    public void Mesh(IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
    {
      // The target mesh inherits this mesh's transformation before any geometry is copied into it.
      mesh.Transformation = Transformation;
      UniformParametricSurfaceMesher uniformMesher = parameters.SurfaceMesher as UniformParametricSurfaceMesher;
      // Unless a uniform mesher forces splitting, the polygons are imported as they are; otherwise
      // each polygon is meshed on its own through one reused Polygon.
      if (uniformMesher == null || !uniformMesher.ForceSplit)
      {
        LinearAlgebra.Geometry.Helper.ImportChildren(mesh, this, 0, ChildrenIndexes.Count, false, true);
      }
      else
      {
        Polygon polygon = new Polygon();
        foreach (IndexPolygon polygonIndex in ChildrenIndexes)
        {
          polygon.Points.Clear();
          polygonIndex.GetValues(Points, polygon.Points);
          polygon.Mesh(mesh, parameters);
        }
      }

      // Normals are generated for the target mesh only when they were requested and this mesh has
      // no Normals point channel of its own.
      if (parameters.RequiredSurfaceChannels.Contains("Normals")
          && PointsChannel("Normals") == null)
      {
        if (mesh is TriangleMesh)
          Helper.ComputeNormals(mesh as TriangleMesh);
        else if (mesh is PolygonMesh)
          Helper.ComputeNormals(mesh as PolygonMesh);
      }
    }
    #endregion

    /// <inheritdoc />
    public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
    {
      // Only the bounding box is tested against the plane; if it is not a D3 BoundingBox the mesh
      // is reported as lying on the back side.
      BoundingBox boundingBox = BoundingBox as BoundingBox;

      if (boundingBox != null)
        return boundingBox.Intersection(normal, d, tolerance);

      return PlaneIntersection.BackSide;
    }

    /// <inheritdoc />
    public override bool Optimize(IMeshOptimizationParameters parameters)
    {
      // The |= keeps the result true when either the base optimization or the polygon merge
      // changed anything.
      bool optimized = base.Optimize(parameters);

      if (parameters.ReduceElements)
        optimized |= ConnectElements(parameters.Tolerances);

      return optimized;
    }

    /// <summary>
    /// removes invalid polygons and polygons whose area does not exceed the minimal element area
    /// </summary>
    public void RemoveInvalidParts(double minimalElementArea = 0d)
    {
      // One scratch coordinate list is reused for every polygon's normal and area checks.
      List<Vector3> polygon = new List<Vector3>();

      // The loop runs backward so that RemoveAt only shifts polygons that have already been
      // visited.
      for (int i = ChildrenIndexes.Count - 1; i >= 0; i--)
      {
        IndexPolygon indices = ChildrenIndexes[i];

        // polygons with less then 3 items are invalid to begin with
        if (indices.Count < 3)
        {
          ChildrenIndexes.RemoveAt(i);
          continue;
        }


        // remove duplicit consequent values
        if (indices.Data.RemoveSucceedingDuplicates() && indices.Count < 3)
        {
          // The count is checked again only when duplicates were removed; for example, [1,1,2]
          // shrinks to [1,2] and is dropped.
          ChildrenIndexes.RemoveAt(i);
          continue;
        }

        polygon.Clear();
        indices.GetValues(Points, polygon);

        // check normal
        Vector3 normal = Helper.NewellsNormal(polygon);
        // A zero or NaN Newell normal means the vertices are coincident or collinear, so the
        // polygon has no orientation.
        if (normal.IsZero || normal.IsNaN())
        {
          ChildrenIndexes.RemoveAt(i);
          continue;
        }

        // check area
        if (Helper.PolygonArea(polygon, normal) <= minimalElementArea)
        {
          ChildrenIndexes.RemoveAt(i);
          continue;
        }
      }
    }

    /// <summary>
    /// Removes unnecessary points from the polygon that do not change the shape.
    /// </summary>
    public void RemoveColinearEdges()
    {
      RemoveColinearEdges(Points, ChildrenIndexes, true);
    }


    /// <inheritdoc />
    public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
    {
      // The mesh is triangulated on every call, and intersection queries are answered by the
      // resulting TriangleMesh.
      TriangleMesh triangleMesh = Helper.ToTriangles(this,
        new SurfaceMeshParameters<Vector3>(new UniformParametricCurveMesher(1),
          new UniformParametricSurfaceMesher(1), 100));

      return triangleMesh.CreateIntersectable(transformation);
    }


    /// <inheritdoc />
    public override void AddSnapData(SnapData<Vector3> snapData)
    {
      // The corner count is captured before the base call appends this mesh's corners, so polygon
      // index k maps to Corners[k + offset].
      int offset = snapData.Corners.Count;
      base.AddSnapData(snapData);

      for (int j = 0; j < ChildrenIndexes.Count; j++)
      {
        List<int> polygonIndices = ChildrenIndexes[j].Data;

        // skip empty polygons
        if (polygonIndices.IsNullOrEmpty())
          continue;

        // Consecutive vertices give the open edges; for [a,b,c] this adds a-b and b-c, and the
        // closing edge c-a follows. An edge shared by two polygons is added once for each polygon.
        for (int k = 0; k < polygonIndices.Count - 1; k++)
        {
          snapData.Edges.Add(new PointTuple<Vector3>(
            snapData.Corners[polygonIndices[k] + offset],
            snapData.Corners[polygonIndices[k + 1] + offset]));
        }

        snapData.Edges.Add(new PointTuple<Vector3>(
          snapData.Corners[polygonIndices[polygonIndices.Count - 1] + offset],
          snapData.Corners[polygonIndices[0] + offset]));
      }
    }


    /// <inheritdoc />
    public override void GrowBoundingBox(ref Vector3 minCorner, ref Vector3 maxCorner,
      ITransformation<Vector3, double> transformation)
    {
      // Points are grown into the box after this mesh's own Transformation, with the caller's
      // transformation appended when one is given.
      Helper.Grow(Points, ref minCorner, ref maxCorner, Transformation.AppendIfNotNull(transformation));
    }


    /// <summary>
    /// ensures that the indices in the polygon items are not used in multiple polygons
    /// </summary>
    public void EnsurePointsAreNotSharedAcrossPolygons()
    {
      EnsurePointsAreNotShared(PointsChannels, Points, ChildrenIndexes, BVH);
    }



    /// <summary>
    /// Connects the elements.
    /// </summary>
    /// <param name="maxDimension">Only connect  polygon to others when the resulting polygon
    /// does not have the min/max x, y or z dimensions larger then maxDimension. 
    /// So no very wide or thing polygons are created.</param>
    public void ConnectElements(Tolerances tolerances, double desiredPolygonArea, bool canCreateConcavePolygons, double maxDimension = Double.NegativeInfinity)
    {
      // Each group holds the polygons that lie on one plane within tolerance; only polygons in the
      // same group are ever merged.
      List<PolygonMeshArea> polygonsOnEqualPlanes = FindPolygonsOnEqualPlane(tolerances);

      // no connections
      if (polygonsOnEqualPlanes.Count == ChildrenIndexes.Count)
        return;

      // if no maxDimension was specified then try to create the nicer maximum polygon as possible
      if (maxDimension < 0)
        maxDimension = System.Math.Sqrt(desiredPolygonArea) * 1.25;

      // A 1% slack is allowed, so with a desired area of 100 a polygon of 99 already counts as big
      // enough.
      double areaTolerance = desiredPolygonArea * 0.01;


      List<Vector3> list1 = new List<Vector3>();

      List<int> polygonsToRemove = new List<int>();
      List<int> poly1Copy = new List<int>();
      List<int> poly2Copy = new List<int>();

      foreach (PolygonMeshArea polygonArea in polygonsOnEqualPlanes)
      {
        List<int> polygons = polygonArea.Item3;

        if (polygons.Count == 1)
          continue;

        // Area, convexity and axis-aligned box are computed once per polygon in the group; skipped
        // entries keep area 0, false and a default box.
        PointTuple<Vector3>[] boundingBoxes = new PointTuple<Vector3>[polygons.Count];
        double[] areas = new double[polygons.Count];
        bool[] isConvexPolygon = new bool[polygons.Count];
        for (int i = 0; i < polygons.Count; i++)
        {
          IndexPolygon item = ChildrenIndexes[polygons[i]];
          if (item.Data.Count < 3)
            continue; // invalid polygon

          list1.Clear();
          item.GetValues(Points, list1);
          // The group's shared normal is used here, so all areas in a group are measured in the
          // same plane.
          areas[i] = Helper.PolygonArea(list1, polygonArea.Item1);

          isConvexPolygon[i] = Helper.IsPolygonConvex(list1);

          Vector3 min, max;
          list1.MinMaxCoordinates(out min, out max);
          boundingBoxes[i] = new PointTuple<Vector3>(min, max);
        }

        for (int i = 0; i < polygons.Count; i++)
        {
          // Polygons emptied by an earlier merge have zero vertices and fail this check.
          IndexPolygon currentPolygon1 = ChildrenIndexes[polygons[i]];
          if (currentPolygon1.Data.Count < 3) 
            continue; // invalid polygon

          double currentArea = areas[i];
          if (currentArea >= desiredPolygonArea - areaTolerance)
            continue; // already big enough


          // skip polygons without area
          if (currentArea == 0)
            continue;

          // bb1 is a reference into the array, so the box reassigned after a merge below is seen
          // by the later candidates in the same pass.
          ref PointTuple<Vector3> bb1 = ref boundingBoxes[i];

          bool connected = false;

          // try to connect polygons
          for (int j = 0; j < polygons.Count; j++)
          {
            if (i == j) continue;
            int j1 = polygons[j];

            IndexPolygon otherPolygon = ChildrenIndexes[j1];
            // A polygon emptied by TryConnect has Count 0 and is passed over.
            if (otherPolygon.Data.Count == 0)
              continue; // invalid polygon

            ref PointTuple<Vector3> bb2 = ref boundingBoxes[j];

            // Two polygons can only share an edge if their boxes overlap, allowing twice the
            // distance tolerance of slack.
            if (!D3.BoundingBox.Intersects(bb1.Point1, bb1.Point2, bb2.Point1, bb2.Point2,
              tolerances.DistanceTolerance * 2))
              continue; // polygons too far away from each other

            double otherArea = areas[j];

            // prevent merging two almost desiredPolygonArea polygons
            if (otherArea > desiredPolygonArea / 10 && otherArea + currentArea > desiredPolygonArea + areaTolerance)
              continue;

            // check if merge is allowed by dimensions
            Vector3 newPoint1 = bb1.Point1;
            Vector3 newPoint2 = bb1.Point2;
            // newPoint1 and newPoint2 become the corners of the box that would enclose both
            // polygons.
            Vector3.Min(ref newPoint1, bb2.Point1);
            Vector3.Max(ref newPoint2, bb2.Point2);


            // The size limit only applies while the current polygon is still below maxDimension; a
            // polygon already larger than that is not held back.
            if (bb1.Direction.MaxComponent < maxDimension)
            {
              if ((newPoint2 - newPoint1).MaxComponent > maxDimension)
              {
                // polygon would become too big
                continue;
              }
            }

            // Both index lists are backed up because TryConnect rewrites the first and clears the
            // second.
            poly1Copy.Clear();
            poly2Copy.Clear();
            poly1Copy.AddRange(currentPolygon1.Data);
            poly2Copy.AddRange(otherPolygon.Data);

            // On success the first list also holds the other polygon's vertices and the other list
            // is empty.
            if (TryConnect(currentPolygon1.Data, otherPolygon.Data))
            {
              // remove unnecessary points
              RemoveColinearEdges(Points, new[] { currentPolygon1 }, true);

              // check concavity
              list1.Clear();
              currentPolygon1.GetValues(Points, list1);

              // A merge is undone only when concave results are forbidden and the polygon was
              // convex before; a polygon that was already concave may keep growing.
              if (!canCreateConcavePolygons && isConvexPolygon[i] && !Helper.IsPolygonConvex(list1))
              {
                currentPolygon1.Data.Clear();
                otherPolygon.Data.Clear();
                currentPolygon1.Data.AddRange(poly1Copy);
                otherPolygon.Data.AddRange(poly2Copy);
                continue; // concave polygon connected search again for connections
              }

              // The emptied polygon is only recorded here and is deleted after all groups are
              // processed, so group indexes stay valid during the loops.
              polygonsToRemove.Add(j1);
              currentArea += otherArea;
              areas[i] = currentArea;

              // The box is rebuilt from the merged vertices after collinear points were removed.
              list1.MinMaxCoordinates(out newPoint1, out newPoint2);
              boundingBoxes[i] = new PointTuple<Vector3>(newPoint1, newPoint2);

              connected = true;
            }
          }

          // The i-- together with the loop increment repeats the same polygon, because its larger
          // box may now reach neighbours it missed; it stops after a pass with no merge.
          if (connected)
          {
            // retry connecting this polygon
            i--;
          }
        }
      }

      // Descending order makes each removal leave the still-pending lower indexes unchanged.
      polygonsToRemove.Sort();
      polygonsToRemove.Reverse();
      RemoveChildren(polygonsToRemove);

      // remove edges that have no effect
      if (polygonsToRemove.Count > 0)
        RemoveUnnecessaryEdges(ChildrenIndexes);

      // recalculate normals
      InvalidateCachedValues();
    }


    /// <summary>
    /// removes duplicit points on same plane
    /// </summary>
    public void RemoveDuplicitPointsWithTheSameOrientation(Tolerances tolerances)
    {
      // Coincident points are searched only between polygons of the same plane group.
      List<PolygonMeshArea> polygonsOnEqualPlanes = FindPolygonsOnEqualPlane(tolerances);

      // no duplicates
      if (polygonsOnEqualPlanes.Count == this.ChildrenIndexes.Count)
        return;
      
      // Both thresholds get 1e-12 added, so they stay positive even when DistanceTolerance is 0.
      double tolerance = tolerances.DistanceTolerance + 1e-12;
      double tolerance_sq = tolerances.DistanceTolerance * tolerances.DistanceTolerance + 1e-12;
      
      List<int> tempList = new List<int>();
      
      foreach (PolygonMeshArea polygonArea in polygonsOnEqualPlanes)
      {
        // Groups contain only polygons with at least three points, so every box is built from real
        // coordinates.
        PointTuple<Vector3>[] boundingBoxes = new PointTuple<Vector3>[polygonArea.Item3.Count];
        List<Vector3> list1 = new List<Vector3>();
        for (int i = 0; i < boundingBoxes.Length; i++)
        {
          IndexPolygon item = ChildrenIndexes[polygonArea.Item3[i]];

          list1.Clear();
          item.GetValues(Points, list1);
          Vector3 min, max;
          list1.MinMaxCoordinates(out min, out max);
          boundingBoxes[i] = new PointTuple<Vector3>(min, max);
        }


        // A bounding volume hierarchy over the group's polygon indexes limits the point
        // comparisons to polygons whose boxes overlap.
        BoundingVolumeHierarchy<int> bv = new BoundingVolumeHierarchy<int>(polygonArea.Item3, boundingBoxes);

        for (int i = 0; i < polygonArea.Item3.Count; i++)
        {
          int polygonIndex = polygonArea.Item3[i];
          IndexPolygon currentPolygon = ChildrenIndexes[polygonIndex];
          PointTuple<Vector3> boundingBox = boundingBoxes[i];

          tempList.Clear();
          // The results include the polygon itself, which is skipped just below.
          bv.AddIntersectables(tempList, ref boundingBox.Point1, ref boundingBox.Point2, tolerance);

          for (int j = 0; j < tempList.Count; j++)
          {
            if (tempList[j] == polygonIndex)
              continue; // same polygon

            IndexPolygon otherPolygon = ChildrenIndexes[tempList[j]];

            for (int k = 0; k < currentPolygon.Data.Count; k++)
            {
              int index1 = currentPolygon.Data[k];
              Vector3 point1 = Points[index1];

              for (int l = 0; l < otherPolygon.Data.Count; l++)
              {
                   int index2 = otherPolygon.Data[l];
                  // Squared distances are compared, so no square root is taken.
                  if (point1.DistanceSquared(Points[index2]) <= tolerance_sq)
                  {
                    // points are coincident, replace to one of the indices with the other
                    if (index1 < index2)
                      otherPolygon.Data[l] = index1;
                    else
                      currentPolygon.Data[k] = index2;
                  }
              }
            }
          }
        }
      }


      // finally remove unused points
      List<Vector3> newPoints = this.Points.ToList();
      int[] index_in_new = new int[this.Points.Count];
      int[] new_offsets = new int[this.Points.Count];

      // The arrays are sized by the original point count and filled by the helpers below to map
      // old indexes to new ones.
      InitIndicesAndOffsets(newPoints, ChildrenIndexes, index_in_new, new_offsets);

      RemoveUnusedPoints(tolerances.DistanceTolerance * tolerances.DistanceTolerance, newPoints, index_in_new, new_offsets);

      // dirty check if points have been removed
      if (this.Points.Count != newPoints.Count)
      {
        this.Points.Clear();
        foreach (var point in newPoints) this.Points.Add(point);
      }
    }


    /// <inheritdoc/>
    public override void Validate()
    {
      base.Validate();

      foreach (var polygon in ChildrenIndexes)
      {
        // Each polygon must be non-null, have at least three vertices and contain no equal
        // adjacent indexes; the last and first entries are not compared with each other.
        if (polygon.Data == null)
          throw new Exception("Polygon data cant be null.");

        if (polygon.Data.Count < 3)
          throw new Exception("Polygon has to have at least 3 vertices.");

        // no following values can have the same value
        for (int j = 1; j < polygon.Data.Count; j++)
        {
          if (polygon.Data[j - 1] == polygon.Data[j])
            throw new System.InvalidOperationException("Two following vertices should not be equal, this can cause issues.");
        }
      }
    }

    
    /// <summary>
    /// Performs no validation for polygon meshes.
    /// </summary>
    public static void ValidatePolygonsDoNotIntersect<T>(IList<Vector3> meshPoints, IList<T> elements) where T : IIndexes
    {
    }


    /// <summary>
    /// Tries the connect
    /// </summary>
    public static bool TryConnect(List<int> firstPolygonIndices, List<int> secondPolygonIndices)
    {
      // The search looks for an edge c0→c1 in the first polygon that appears as c1→c0 in the
      // second, which is how two adjacent polygons with the same winding share an edge.
      for (int i = 0; i < firstPolygonIndices.Count; i++)
      {
        int next_i = LinearAlgebra.Geometry.Helper.Increment(i, firstPolygonIndices.Count);
        int c0 = firstPolygonIndices[i];
        int c1 = firstPolygonIndices[next_i];

        // The second polygon is walked backward, so other1 is the entry before other0, wrapping to
        // the last entry when j is 0.
        for (int j = secondPolygonIndices.Count - 1; j >= 0; j--)
        {
          int next_j = LinearAlgebra.Geometry.Helper.Decrement(j, secondPolygonIndices.Count);
          int other0 = secondPolygonIndices[j];
          int other1 = secondPolygonIndices[next_j];

          if (c0 == other0 && c1 == other1)
          {
            // Example: first [0,1,2,3] and second [1,0,4,5] match at i=0 and j=1; entries 2..3 are
            // inserted after position 0, giving [0,4,5,1,2,3].
            if (j > 0)
            {
              int insert_offset = i + 1;
              for (int k = j + 1; k < secondPolygonIndices.Count; k++)
              {
                firstPolygonIndices.Insert(insert_offset++, secondPolygonIndices[k]);
              }
              // This adds the entries that wrap around before the shared pair; the shared vertices
              // second[next_j] and second[j] are never copied.
              for (int k = 0; k < next_j; k++)
              {
                firstPolygonIndices.Insert(insert_offset++, secondPolygonIndices[k]);
              }
            }
            else
            {
              // When j is 0, the shared edge is second[0] and the last entry, so only entries 1 to
              // Count-2 lie between them.
              int insert_offset = i + 1;
              for (int k = j + 1; k < secondPolygonIndices.Count - 1; k++)
              {
                firstPolygonIndices.Insert(insert_offset++, secondPolygonIndices[k]);
              }
            }

            // Only the first shared edge found is used; if there is none, both lists are left
            // unchanged and false is returned.
            RemoveUnnecessaryEdges(firstPolygonIndices);

            // The emptied second list is how callers recognise the absorbed polygon.
            secondPolygonIndices.Clear();

            return true;
          }
        }
      }

      return false;
    }


    /// <summary>
    /// gets the two first points that are shared in the two provided polygons
    /// </summary>
    public static void GetSharedEdge(List<int> firstPolygonIndices, List<int> secondPolygonIndices,
      out int firstIndex, out int secondIndex)
    {
      // The edge search is the same as in TryConnect, but nothing is changed; the pair is returned
      // in the first polygon's order.
      for (int i = 0; i < firstPolygonIndices.Count; i++)
      {
        int next_i = LinearAlgebra.Geometry.Helper.Increment(i, firstPolygonIndices.Count);
        int c0 = firstPolygonIndices[i];
        int c1 = firstPolygonIndices[next_i];

        for (int j = secondPolygonIndices.Count - 1; j >= 0; j--)
        {
          int next_j = LinearAlgebra.Geometry.Helper.Decrement(j, secondPolygonIndices.Count);
          int other0 = secondPolygonIndices[j];
          int other1 = secondPolygonIndices[next_j];

          if (c0 == other0 && c1 == other1)
          {
            firstIndex = c0;
            secondIndex = c1;
            return;
          }
        }
      }

      // Both outputs are -1 when the polygons share no edge in opposite directions.
      firstIndex = secondIndex = -1;
    }


    /// <inheritdoc/>
    protected override BoundingVolumeHierarchy<int, Vector3> DoCreateBVH(IList<Vector3> points, IList<IndexPolygon> indices)
    {
      return LinearAlgebra.Geometry.Helper.CreateBVH(points, indices);
    }


    /// <summary>
    /// Finds the polygons on equal planes.
    /// </summary>
    private List<PolygonMeshArea> FindPolygonsOnEqualPlane(Tolerances tolerances)
    {
      // Each result tuple holds the group's normal, its plane distance and the indexes of its
      // polygons, and the list is kept sorted by ascending distance.
      List<Vector3> T = new List<Vector3>();
      List<PolygonMeshArea> polygonsOnEqualPlane = new List<PolygonMeshArea>(ChildrenIndexes.Count);


      for (int i = 0; i < ChildrenIndexes.Count; i++)
      {
        T.Clear();
        ChildrenIndexes[i].GetValues(this.Points, T);

        // dont take polygons with less than 3 points
        if (T.Count < 3)
          continue;

        // Polygons with a NaN normal join no group, so they can never be merged or deduplicated.
        Vector3 normal = Helper.NewellsNormal(T);
        if (normal.IsNaN())
          continue;

        // The plane distance is measured from the first vertex, using the polygon's own normal.
        double d = Plane.DistanceFromOrigin(T[0], normal);

        bool found = false;

        // Starting at this index skips groups whose distance is certainly too small to match.
        int index = GetIndexOfLastItemWithSmallerPlaneDistance(polygonsOnEqualPlane, d, tolerances.DistanceTolerance);
        
        for (int j = index; j < polygonsOnEqualPlane.Count; j++)
        {
          PolygonMeshArea compareItem = polygonsOnEqualPlane[j];

          // A polygon joins the first group that matches both in distance and, within the angle
          // tolerance, in normal; the group's normal is the one from its first polygon.
          if (Common.DoubleHelper.Equal(d, compareItem.Item2, tolerances.DistanceTolerance))
          {
            // normals are equal
            if (System.Math.Abs(LinearAlgebra.Helper.AngleNormalized(compareItem.Item1, normal)) <= tolerances.AngleTolerance)
            {
              compareItem.Item3.Add(i);
              found = true;
              break;
            }
          }
        }

        // add new if not found
        if (!found)
        {
          int newIndex = -1;

          // A new group is inserted before the first group with a greater distance, or appended,
          // so the list stays sorted.
          for (int j = index; j < polygonsOnEqualPlane.Count; j++)
          {
            if (polygonsOnEqualPlane[j].Item2 > d)
            {
              newIndex = j;
              break;
            }
          }

          List<int> list = new List<int>();
          list.Add(i);

          if (newIndex < 0)
          {
            polygonsOnEqualPlane.Add(Tuple.Create(normal, d, list));
          }
          else
          {
            polygonsOnEqualPlane.Insert(newIndex, Tuple.Create(normal, d, list));
          }
        }
      }

      return polygonsOnEqualPlane;
    }


    /// <summary>
    /// tries to connect polygons with equal plane orientation
    /// </summary>
    /// <param name="tolerances">The tolerance.</param>
    private bool ConnectElements(Tolerances tolerances)
    {
      // This path has no area, size or convexity limits; any two polygons in a group that share an
      // edge are merged.
      List<PolygonMeshArea> polygonsOnEqualPlanes = FindPolygonsOnEqualPlane(tolerances);

      // no connections
      if (polygonsOnEqualPlanes.Count == ChildrenIndexes.Count)
        return false;

      List<int> polygonsToRemove = new List<int>();

      // try to connect polygons
      foreach (PolygonMeshArea polygonArea in polygonsOnEqualPlanes)
      {
        List<int> polys = polygonArea.Item3;
        if (polys.Count == 1)
          continue; // nothing to do

        for (int i = 0; i < polys.Count; i++)
        {
          int index1 = polys[i];
          for (int j = i + 1; j < polys.Count; j++)
          {
            int index2 = polys[j];

            // After a merge the absorbed index is dropped from the group and i is repeated, so the
            // grown polygon is tried against the remaining polygons.
            if (TryConnect(ChildrenIndexes[index1].Data, ChildrenIndexes[index2].Data))
            {
              polygonsToRemove.Add(index2);
              polys.RemoveAt(j);
              i--;
              break;
            }
          }
        }
      }

      // Descending order keeps pending indexes valid while children are removed.
      polygonsToRemove.Sort();
      polygonsToRemove.Reverse();

      RemoveChildren(polygonsToRemove);

      bool hasConnected = polygonsToRemove.Count > 0;

      // remove edges that have no effect
      if (hasConnected)
        RemoveUnnecessaryEdges(ChildrenIndexes);

      return hasConnected;
    }


    /// <summary>
    /// Gets the index from which the plane items sorted by their distance may match the given plane distance.
    /// </summary>
    private static int GetIndexOfLastItemWithSmallerPlaneDistance(List<PolygonMeshArea> polygonsOnEqualPlane, double planeD, double tolerance)
    {
      // With fewer than two groups the scan simply starts at 0.
      if (polygonsOnEqualPlane.Count < 2)
        return 0;

      // The step is halved on every pass, moving toward the given distance until an item within
      // tolerance is hit or the step reaches 1.
      int index = polygonsOnEqualPlane.Count / 2;
      int step = index;

      do
      {
        PolygonMeshArea item = polygonsOnEqualPlane[index];
        step /= 2;

        if (item.Item2 > planeD + tolerance)
          index -= step;
        else if (item.Item2 < planeD - tolerance)
          index += step;
        else
          break;
      }
      while (step > 1);

      // step back to the first item that may be on the same plane
      while (polygonsOnEqualPlane[index].Item2 >= planeD - tolerance && index > 0)
        index--;

      return index;
    }



    /// <inheritdoc/>
    public class Activator : GeometryWithTransformation<Vector3>.Activator
    {
      public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
      {
        // The deserialized values are cast directly, so a missing or wrongly typed property fails
        // here.
        IList<Vector3> points = (IList<Vector3>)data.GetPropertyValue("Points");
        IList<IndexPolygon> indexes
          = (IList<IndexPolygon>)data.GetPropertyValue("ChildrenIndexes");

        return new PolygonMesh(points, indexes);
      }
    }
  }
}
