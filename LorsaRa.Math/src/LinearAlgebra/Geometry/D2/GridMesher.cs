using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    /// <summary>
    /// A class for meshing a polygon so that the mesh has a regular grid-like structure.
    /// It tries to avoid mesh edges that are parallel to polygon edges.
    /// </summary>
    public class GridMesher
    {
        #region Private Fields

        private Vector2 _rectMin,
                        _rectMax;

        private DelaunayTriangulation _triangulation;
        private int[,] _gridIndices;
        private List<int> _polygonIndices;
        private HashSet<int> _intersections;
        private List<IndexTriangle> _indexTriangles;
        private List<Vector2> _intersectionPoints;
        private List<int> _intersectionsBuffer;
        private TriangleMesh _triangleMesh;
        private ChannelSetDeclaration<Vector2> _channels;
        private int[][] _xIsecs,
                        _yIsecs;
        private List<int> _indices;
        private List<Vector2> _trianglePoints,
                              _points2D,
                              _pointsBuffer;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public GridMesher()
        {
            _triangulation = new DelaunayTriangulation();
            _polygonIndices = new List<int>();
            _indices = new List<int>();
            _trianglePoints = new List<Vector2>();
            _intersections = new HashSet<int>();
            _indexTriangles = new List<IndexTriangle>();
            _intersectionPoints = new List<Vector2>();
            _intersectionsBuffer = new List<int>();
            _triangleMesh = new TriangleMesh(new List<Vector2>(), new List<IndexTriangle>());
            _channels = new ChannelSetDeclaration<Vector2>(CommonChannelsD2.Position);
            _points2D = new List<Vector2>();
            _pointsBuffer = new List<Vector2>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a mesh from the given polygon.
        /// </summary>
        /// <param name="polygonPoints">A list containing the points of the polygon 
        /// which should be filled by the returned mesh</param>
        /// <param name="gridStep">The distances between the mesh grid points</param>
        /// <param name="meshPoints">The mesh points</param>
        /// <param name="polygons">The polygons of the mesh. A polygon is described
        /// by indices. The indices refer to the mesh points.</param>
        public void Mesh(IList<Vector2> polygonPoints, Vector2 gridStep, List<Vector2> meshPoints, List<IndexPolygon> polygons)
        {
            MeshWithoutClear(polygonPoints, gridStep, meshPoints, polygons);
            // Shared buffers are cleared after each call so the instance can be reused. Because
            // those buffers are shared, one instance must not run two meshings at the same time.
            Clear();
        }

        /// <summary>
        /// Creates a mesh from a 3D polygon.
        /// </summary>
        /// <param name="polygonPoints">The polygon points.</param>
        /// <param name="gridStep">The grid step of the mesh.</param>
        /// <param name="meshPoints">The points of the resulting mesh.</param>
        /// <param name="polygons">The polygons of the mesh are added to this list.</param>
        public void Mesh(IList<Vector3> polygonPoints, double gridStep, List<Vector3> meshPoints,
                                                                       List<IndexPolygon> polygons)
        {
            // Projection drops the axis where the normal has its largest absolute component. That
            // keeps the projected polygon from collapsing to a line.
            var planeNormal = D3.Helper.NewellsNormal(polygonPoints);
            double planeD = D3.Plane.DistanceFromOrigin(polygonPoints[0], planeNormal);
            int dim = planeNormal.AbsMaxComponentIndex;
            double xStep = gridStep;
            double yStep = gridStep;
            Vector2 gridStepXY;
            Vector2 gridStepYZ;
            Vector2 gridStepXZ;

            switch (dim)
            {
                case 0:
                    LinearAlgebra.Helper.YZProjection(polygonPoints, _points2D);
                    gridStepYZ = new Vector2(planeNormal.X2, planeNormal.X1).Perpendicular.Normalized;
                    gridStepXY = new Vector2(planeNormal.X3, planeNormal.X1).Perpendicular.Normalized;
                    // The 2D steps are gridStep times the absolute first component of a normalized
                    // perpendicular. For example, with normal (0,0,1) and dim 2, that component is
                    // ±1 and xStep equals gridStep.
                    xStep = System.Math.Abs(gridStep * gridStepYZ.X1);
                    yStep = System.Math.Abs(gridStep * gridStepXY.X1);
                    break;
                case 1:
                    LinearAlgebra.Helper.XZProjection(polygonPoints, _points2D);
                    gridStepXZ = new Vector2(planeNormal.X1, planeNormal.X2).Perpendicular.Normalized;
                    gridStepYZ = new Vector2(planeNormal.X3, planeNormal.X2).Perpendicular.Normalized;
                    xStep = System.Math.Abs(gridStep * gridStepXZ.X1);
                    yStep = System.Math.Abs(gridStep * gridStepYZ.X1);
                    break;
                case 2:
                    LinearAlgebra.Helper.XYProjection(polygonPoints, _points2D);
                    gridStepXZ = new Vector2(planeNormal.X1, planeNormal.X3).Perpendicular.Normalized;
                    gridStepXY = new Vector2(planeNormal.X2, planeNormal.X3).Perpendicular.Normalized;
                    xStep = System.Math.Abs(gridStep * gridStepXZ.X1);
                    yStep = System.Math.Abs(gridStep * gridStepXY.X1);
                    break;
            }

            MeshWithoutClear(_points2D, new Vector2(xStep, yStep), _pointsBuffer, polygons);
            // Mesh points are computed in 2D and then lifted back onto the plane by solving for
            // the dropped coordinate.
            ProjectPointsTo3D(planeNormal, planeD, dim, _pointsBuffer, meshPoints);
            Clear();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a mesh from the given polygon.
        /// </summary>
        /// <param name="polygonPoints">The points of the polygon. The polygon supports only clockwise
        /// or counter-clockwise contours. No 
        /// holes or spikes should be in the polygon.</param>
        /// <param name="gridStep">The distances between the mesh grid points</param>
        /// <param name="meshPoints">The mesh points</param>
        /// <param name="polygons">The polygons of the mesh. A polygon is described
        /// by indices. The indices refer to the mesh points.</param>
        private void MeshWithoutClear(IList<Vector2> polygonPoints, Vector2 gridStep, List<Vector2> meshPoints,
                                                List<IndexPolygon> polygons)
        {
            // Fewer than three points, or a NaN or non-positive step, leaves meshPoints and
            // polygons untouched.
            if (polygonPoints.Count < 3 || gridStep.IsNaN() || gridStep.X1 <= 1e-12 || gridStep.X2 <= 1e-12)
            {
                return;
            }

            LinearAlgebra.Helper.MinMaxCoordinates(polygonPoints, out Vector2 min, out Vector2 max);
            var mid = (max + min) / 2;
            // The orientation is recorded so that every emitted polygon can be given the input's
            // winding.
            bool clockwise = polygonPoints.IsClockwise();

            if (clockwise)
            {
                polygonPoints.Reverse();
            }

            // A triangle mesh of the polygon is built so that point-in-surface tests can be made
            // against it.
            SimpleMesher.MeshPolygon(polygonPoints, MatrixD2.Identity, _triangleMesh, _channels);

            var polygonSurface = new Polygon.Intersectable(polygonPoints.ToArray(),
                                                           TriangleMesh.CreateIntersectable(_triangleMesh, null, false) as TriangleMeshIntersectable);

            GetCounts(gridStep, min, max, out int xcount, out int ycount);

            // The grid is centred on the bounding box, and its total size is at least the box
            // size. For example, a width of 2.5 with step 1 gives xcount 3 and totalWidth 3. xMin
            // is then mid - 1.5, so the grid overhangs the box by 0.25 on each side.
            var totalWidth = xcount * gridStep.X1;
            var totalHeight = ycount * gridStep.X2;
            var xMin = mid.X1 - totalWidth / 2d;
            var yMin = mid.X2 - totalHeight / 2d;

            // There are (xcount + 1) x (ycount + 1) grid nodes. A node outside the polygon is
            // stored as -1.
            _gridIndices = new int[xcount + 1, ycount + 1];
            _xIsecs = new int[xcount + 1][];
            _yIsecs = new int[ycount + 1][];

            FillMeshPointsAndIndices(polygonSurface, polygonPoints, gridStep, 1e-06, xcount, ycount,
                                     xMin, yMin, meshPoints, out int maxGridPointsIndex);

            FillXIntersections(gridStep, 1e-06, polygonPoints, xcount, xMin, yMin, meshPoints, _intersectionPoints,
                               _intersectionsBuffer, gridStep, maxGridPointsIndex + 1);

            FillYIntersections(gridStep, 1e-06, polygonPoints, ycount, xMin, yMin, meshPoints, _intersectionPoints,
                               _intersectionsBuffer, gridStep, maxGridPointsIndex + 1);

            var rectIndices = new int[4];
            int initialPolygonCount = polygons.Count;
            var x = xMin;

            for (int i = 0; i < xcount; ++i)
            {
                var y = yMin;

                for (int j = 0; j < ycount; ++j)
                {
                    // The cell is widened by the tolerance so that crossings and vertices lying
                    // exactly on its border count as inside.
                    _rectMin = new Vector2(x - 1e-06, y - 1e-06);
                    _rectMax = new Vector2(x + gridStep.X1 + 1e-06, y + gridStep.X2 + 1e-06);
                    // Corners are taken in the order (i, j+1), (i, j), (i+1, j), (i+1, j+1). With
                    // y pointing up, that is top-left, bottom-left, bottom-right, top-right. This
                    // order is what makes the quad counter-clockwise, and the constraint loop
                    // below depends on it.
                    rectIndices[0] = _gridIndices[i, j + 1];
                    rectIndices[1] = _gridIndices[i, j];
                    rectIndices[2] = _gridIndices[i + 1, j];
                    rectIndices[3] = _gridIndices[i + 1, j + 1];
                    _intersections.Clear();

                    if (_xIsecs[i] != null)
                    {
                        AddXIntersections(_xIsecs[i], _intersections, meshPoints, _rectMin.X2, _rectMax.X2);
                    }

                    if (_yIsecs[j] != null)
                    {
                        AddYIntersections(_yIsecs[j], _intersections, meshPoints, _rectMin.X1, _rectMax.X1);
                    }

                    if (_xIsecs[i + 1] != null)
                    {
                        AddXIntersections(_xIsecs[i + 1], _intersections, meshPoints, _rectMin.X2, _rectMax.X2);
                    }

                    if (_yIsecs[j + 1] != null)
                    {
                        AddYIntersections(_yIsecs[j + 1], _intersections, meshPoints, _rectMin.X1, _rectMax.X1);
                    }

                    // True only when all four corners are grid nodes inside the polygon, since
                    // outside nodes are stored as -1.
                    bool existsAtLeastOneGridPointAndNoIntersection = rectIndices[0] >= 0 &&
                                                                      rectIndices[1] >= 0 &&
                                                                      rectIndices[2] >= 0 &&
                                                                      rectIndices[3] > -1;

                    bool noIntersectionAndRectSurfaceContainedInPolygon = _intersections.Count == 0;
                    if (!noIntersectionAndRectSurfaceContainedInPolygon)
                    {
                        // Crossings that coincide with the cell's own corners do not cut the cell.
                        // In that case the cell is still whole when its centre lies in the
                        // polygon.
                        noIntersectionAndRectSurfaceContainedInPolygon = _intersections.Count <= 4 &&
                                                                         _intersections.All(intersection => Array.IndexOf(rectIndices, intersection) >= 0) &&
                                                                         polygonSurface.SurfaceContains((_rectMax + _rectMin) / 2, 1e-06);
                    }

                    if (existsAtLeastOneGridPointAndNoIntersection  && (noIntersectionAndRectSurfaceContainedInPolygon))
                    {
                        if (clockwise)
                        {
                            // The corner order is reversed so that the emitted quad follows the
                            // winding the input polygon had.
                            polygons.Add(new IndexPolygon(rectIndices[3], rectIndices[2], rectIndices[1], rectIndices[0]));
                        }
                        else
                        {
                            polygons.Add(new IndexPolygon(rectIndices.ToArray()));
                        }
                    }
                    else if (_intersections.Count == 0 && xcount == 1 && ycount == 1)
                    {
                        // A single cell with no crossings means the whole polygon fits inside it,
                        // so the polygon's own vertices are looked up in the mesh points.
                        var indices = polygonPoints.Select(p => meshPoints.IndexOf(p, (a, b) => a.VectorEqual(b, 1e-06)))
                                                   .ToArray();

                        if (clockwise)
                        {
                            indices.Reverse();
                        }

                        polygons.Add(new IndexPolygon(indices));
                    }
                    else if (_intersections.Count > 0 || rectIndices[0] >= 0 || rectIndices[1] >= 0 || rectIndices[2] >= 0 || rectIndices[3] >= 0)
                    {
                        _triangulation.Clear();
                        _indexTriangles.Clear();
                        _indices.Clear();

                        // Corners are visited in the cyclic order 0..3. A constraint is added
                        // between consecutive corners that are both inside the polygon. Constraint
                        // indices are positions in _indices, not mesh indices. When corner 3 wraps
                        // to corner 0, the partner is local index 0, because any present corner 0
                        // was added first.
                        for (int k = 0; k < rectIndices.Length; ++k)
                        {
                            if (rectIndices[k] >= 0)
                            {
                                _indices.Add(rectIndices[k]);
                                var nextIndex = k + 1;

                                if (nextIndex > 3)
                                {
                                    nextIndex = 0;
                                }

                                if (rectIndices[nextIndex] >= 0)
                                {
                                    if (nextIndex == 0)
                                    {
                                        _triangulation.EdgeConstraints.Add(new IndexLine(_indices.Count - 1, 0));
                                    }
                                    else
                                    {
                                        _triangulation.EdgeConstraints.Add(new IndexLine(_indices.Count - 1, _indices.Count));
                                    }
                                }
                            }
                        }

                        // Contour crossings on the cell border follow the corners. Their order
                        // comes from the hash set and carries no meaning.
                        _indices.AddRange(_intersections);

                        // Polygon vertices are added only when they fall within the
                        // tolerance-expanded cell.
                        foreach (var index in _polygonIndices)
                        {
                            if (RectContains(meshPoints[index]))
                            {
                                _indices.Add(index);
                            }
                        }

                        Intersect(polygonSurface, polygonPoints, 1e-06, _indexTriangles, meshPoints);

                        if (_indexTriangles.Count > 0)
                        {
                            // things are intersecting with contour or grid points of the rect.
                            foreach (var triangle in _indexTriangles)
                            {
                                if (clockwise)
                                {
                                    // Swapping the second and third index restores the clockwise
                                    // input winding.
                                    polygons.Add(new IndexPolygon(new[] { triangle.Index1, triangle.Index3, triangle.Index2 }));
                                }
                                else
                                {
                                    polygons.Add(new IndexPolygon(new[] { triangle.Index1, triangle.Index2, triangle.Index3 }));
                                }
                            }
                        }
                    }

                    y += gridStep.X2;
                }

                x += gridStep.X1;
            }

            // If no cell produced anything but the polygon has off-grid vertices, the polygon
            // itself is emitted as a single face.
            if (polygons.Count == initialPolygonCount && _polygonIndices.Count > 0)
            {
                // The polygon surface is small, only one rect covers the whole surface.
                var polygon = _polygonIndices.ToList();
                if (clockwise)
                {
                    polygon.Reverse();
                }

                polygons.Add(new IndexPolygon(polygon));
            }
        }

        /// <summary>
        /// Fills both the intersections buffer and the yIsecs array that store y intersections.  
        /// </summary>
        private void FillYIntersections(Vector2 gridStep, double tolerance, IList<Vector2> polygonPoints, int ycount,
                                        double xMin, double yMin, List<Vector2> meshPoints,
                                        List<Vector2> intersectionPoints, List<int> intersectionsBuffer, Vector2 step,
                                        int indexOfFirstNonGridPoint)
        {
            var y = yMin;

            for (int j = 0; j < ycount + 1; ++j)
            {
                // First intersect the polygon contour with the ray and find all the corresponding intersection points.

                intersectionPoints.Clear();
                YIntersections(polygonPoints, y, tolerance, intersectionPoints);

                // Then convert the intersection points to indexes ppointing to the mesh points and 
                // store those indexes under the yIsecs array. Each y value in the yIsecs
                // array points to a list of all the intersection indexes between the polygon contour and the
                // ray, which goes through (0, y).

                _yIsecs[j] = CreateIndexes(meshPoints, intersectionPoints, intersectionsBuffer, _gridIndices,
                                           indexOfFirstNonGridPoint, step, xMin, yMin, tolerance);

                y += gridStep.X2;
            }
        }

        /// <summary>
        /// Fills both the intersections buffer and the xIsecs array that store x intersections.  
        /// </summary>
        private void FillXIntersections(Vector2 gridStep, double tolerance, IList<Vector2> polygonPoints, int xcount,
                                        double xMin, double yMin, List<Vector2> meshPoints,
                                        List<Vector2> intersectionPoints, List<int> intersectionsBuffer, Vector2 step,
                                        int indexOfFirstNonGridPoint)
        {
            var x = xMin;

            for (int i = 0; i < xcount + 1; ++i)
            {
                // First intersect the polygon contour with the ray and find all the corresponding intersection points.

                intersectionPoints.Clear();
                XIntersections(polygonPoints, x, tolerance, intersectionPoints);

                // Then convert the intersection points to indexes ppointing to the mesh points and 
                // store those indexes under the xIsecs array. Each x value in the xIsecs
                // array points to a list of all the intersection indexes between the polygon contour and the
                // ray, which goes through (x, 0).

                _xIsecs[i] = CreateIndexes(meshPoints, intersectionPoints, intersectionsBuffer,
                                           _gridIndices, indexOfFirstNonGridPoint, step, xMin, yMin, tolerance);
                x += gridStep.X1;
            }
        }

        /// <summary>
        /// Fills both the meshPoints and gridIndices members which store the mesh points 
        /// in a regular grid pattern
        /// and the indices for referring to the grid points.  
        /// </summary>
        private void FillMeshPointsAndIndices(IIntersectable<Vector2> polygonSurface, IList<Vector2> polygonPoints,
                                              Vector2 gridStep, double tolerance, int xcount, int ycount,
                                              double xMin, double yMin, List<Vector2> meshPoints,
                                              out int maxGridPointsIndex)
        {
            // The points inside the polygon surface are stored to the meshPoints list. 
            // All the other points are omitted.

            var x = xMin;

            for (int i = 0; i <= xcount; ++i)
            {
                var y = yMin;

                for (int j = 0; j <= ycount; ++j)
                {
                    var p = new Vector2(x, y);

                    // Points on the contour count as inside, so that boundary nodes become shared
                    // mesh points.
                    if (polygonSurface.SurfaceContains(p, tolerance) ||
                        polygonSurface.CurveContains(p, tolerance))
                    {
                        _gridIndices[i, j] = meshPoints.AddAndFindIndex(p);
                    }
                    else
                    {
                        _gridIndices[i, j] = -1;
                    }

                    y += gridStep.X2;
                }

                x += gridStep.X1;
            }

            // Mesh point indices up to this value are grid nodes; anything added later is a
            // polygon vertex or a contour crossing. CreateIndexes relies on this split and
            // searches only from maxGridPointsIndex + 1 when looking for an existing non-grid
            // point.
            maxGridPointsIndex = meshPoints.Count - 1;

            _polygonIndices.Clear();

            for (int i = 0; i < polygonPoints.Count; ++i)
            {
                var p = polygonPoints[i];

                // If the polygon point and mesh grid point intersect, do nothing.
                // In addition, we have already added all the grid points to the meshPoints.
                if (ContainsPoint(ref p, ref gridStep, xMin, yMin, tolerance))
                    continue;

                _polygonIndices.Add(meshPoints.AddAndFindIndex(p));
            }
        }

        /// <summary>
        /// Fills indices and indexTriangles buffers, triangulates points 
        /// stored to the grid rect and 
        /// those of the polygon points and 
        /// surface those are inside of and stored to the grid rect.
        /// Stores intersection points between the contour of the polygon and edges of
        /// the rect to the surfacePoints buffer.
        /// </summary>
        /// <param name="polygonSurface">The surface of the polygon</param>
        /// <param name="polygonPoints">The points of the polygon</param>
        /// <param name="tolerance">The tolerance</param>
        private void Intersect(IIntersectable<Vector2> polygonSurface, IList<Vector2> polygonPoints,
                               double tolerance, List<IndexTriangle> indexTriangles, IList<Vector2> meshPoints)
        {
            _trianglePoints.Clear();

            // First analyze the points and remove the duplicates (stored to the points buffer).

            for (var i = 0; i < _indices.Count; ++i)
            {
                var pi = meshPoints[_indices[i]];

                // Points closer than the tolerance are merged. Removing the entry from _indices as
                // well keeps _indices[k] paired with _triangulation.Points[k]. The triangles built
                // later index into Points and are mapped back to mesh indices through _indices, so
                // the two lists must stay the same length and order.
                if (_triangulation.Points.Count > 0)
                {
                    if (_triangulation.Points.Contains(pi, tolerance))
                    {
                        _indices.RemoveAt(i);
                        --i;
                    }
                    else
                    {
                        _triangulation.Points.Add(pi);
                    }
                }
                else
                {
                    _triangulation.Points.Add(pi);
                }
            }

            // Then collect all the polygon points and grid points bound to the polygon surface to the 
            // points buffer. 

            for (int index1 = 0; index1 < polygonPoints.Count; ++index1)
            {
                var index2 = index1 + 1;

                if (index2 >= polygonPoints.Count)
                {
                    index2 = 0;
                }

                var p1 = polygonPoints[index1];
                var p2 = polygonPoints[index2];
                int index1Backup = -1;

                // For each polygon edge, the first two triangulation points found on that segment
                // become a constraint. This keeps the contour from being crossed by a triangle
                // edge inside this cell.
                for (int j = 0; j < _triangulation.Points.Count; ++j)
                {
                    if (_triangulation.Points[j].LineContains(p1, p2 - p1, LineTypes.Segment, tolerance))
                    {
                        if (index1Backup < 0)
                        {
                            index1Backup = j;
                        }
                        else
                        {
                            _triangulation.EdgeConstraints.AddNotContained(new IndexLine(index1Backup, j));
                            break;
                        }
                    }
                }
            }

            // Then triangulate the points (topologically).

            if (!DelaunayTriangulation.TryFastTriangulationTriangulation(_triangulation.Points,
                                                                        _triangulation.BoundaryIndexes,
                                                                        _triangulation.EdgeConstraints,
                                                                        false, indexTriangles))
            {
                _triangulation.Triangulate(indexTriangles, 0);
            }

            // Analyze all condidates the triangulator yielded, but which actually
            // don't belong to the polygon. They are removed.

            for (var i = indexTriangles.Count - 1; i >= 0; --i)
            {
                var tri = indexTriangles[i];

                _trianglePoints.Clear();
                tri.GetValues(_triangulation.Points, _trianglePoints);

                // The centroid decides whether a candidate triangle is kept. A triangle that lies
                // outside the polygon has its centroid outside the surface.
                var center = (_trianglePoints[0] + _trianglePoints[1] + _trianglePoints[2]) / 3;

                if (!polygonSurface.Intersects(center, tolerance))
                {
                    // It was not contained by the polygon surface -> scrap it.
                    indexTriangles.RemoveAt(i);
                }
                else
                {
                    // The triangle is rewritten from local triangulation indices into mesh point
                    // indices. Its winding is also normalized so that every kept triangle has the
                    // orientation IsClockwise reports as false.
                    if (_trianglePoints.IsClockwise())
                    {
                        indexTriangles[i] = new IndexTriangle(
                                                    _indices[tri.Index1],
                                                    _indices[tri.Index3],
                                                    _indices[tri.Index2]);
                    }
                    else
                    {
                        indexTriangles[i] = new IndexTriangle(
                                                    _indices[tri.Index1],
                                                    _indices[tri.Index2],
                                                    _indices[tri.Index3]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, if the given point is contained by the rect that is created by _rectMin and _rectMax.
        /// </summary>
        private bool RectContains(Vector2 point)
        {
            return point.X1 >= _rectMin.X1 &&
                   point.X1 <= _rectMax.X1 &&
                   point.X2 >= _rectMin.X2 &&
                   point.X2 <= _rectMax.X2;
        }

        /// <summary>
        /// Clears all member buffers.
        /// </summary>
        private void Clear()
        {
            _triangulation.Clear();
            _polygonIndices.Clear();
            _indices.Clear();
            _trianglePoints.Clear();
            _intersections.Clear();
            _indexTriangles.Clear();
            _intersectionPoints.Clear();
            _intersectionsBuffer.Clear();
            _triangleMesh.Clear();
            _points2D.Clear();
            _pointsBuffer.Clear();
        }

        private static void AddXIntersections(int[] source, HashSet<int> intersections, List<Vector2> points,
                                              double min, double max)
        {
            foreach (var intersection in source)
            {
                var yValue = points[intersection].X2;

                // Both bounds are inclusive, so a crossing at a cell corner belongs to both
                // neighbouring cells.
                if (yValue >= min && yValue <= max)
                {
                    intersections.Add(intersection);
                }
            }
        }

        private static void AddYIntersections(int[] source, HashSet<int> intersections, List<Vector2> points,
                                              double min, double max)
        {
            foreach (var intersection in source)
            {
                var xValue = points[intersection].X1;

                if (xValue >= min && xValue <= max)
                {
                    intersections.Add(intersection);
                }
            }
        }

        private static int[] CreateIndexes(List<Vector2> meshPoints, List<Vector2> intersectionPoints,
                                           List<int> indexesBuffer, int[,] gridIndices, int indexOfFirstNonGridPoint,
                                           Vector2 step,
                                           double minX, double minY, double tolerance)
        {
            indexesBuffer.Clear();

            foreach (var p in intersectionPoints)
            {
                GetGridIndex(p, step, minX, minY, tolerance, out int gridIndexX, out int gridIndexY);

                // A crossing that falls on a grid node reuses that node's index. A node stored as
                // -1 adds nothing.
                if (gridIndexX >= 0 && gridIndexY >= 0)
                {
                    var index = gridIndices[gridIndexX, gridIndexY];

                    if (index >= 0)
                    {
                        indexesBuffer.Add(index);
                    }
                }
                else
                {
                    // Squared distance is compared with the squared tolerance, which avoids a
                    // square root.
                    var tol = tolerance * tolerance;
                    var indexFound = false;

                    // Look whether some polygon vertex was almost on the same place with intersections.
                    for (var i = indexOfFirstNonGridPoint; i < meshPoints.Count; ++i)
                    {
                        if (meshPoints[i].DistanceSquared(p) <= tol)
                        {
                            indexFound = true;
                            indexesBuffer.Add(i);
                            break;
                        }
                    }

                    if (!indexFound)
                    {
                        indexesBuffer.Add(meshPoints.AddAndFindIndex(p));
                    }
                }
            }

            if (indexesBuffer.Count > 0)
            {
                return indexesBuffer.ToArray();
            }

            // Null stands for "no crossing on this grid line". The cell loop skips null entries.
            return null;
        }

        private static void GetGridIndex(Vector2 point, Vector2 step, double minX, double minY, double tolerance,
                                         out int indexX, out int indexY)
        {
            var xDistance = point.X1 - minX;
            var yDistance = point.X2 - minY;
            // The floating-point remainder tells whether the point lies on a grid line. It is near
            // 0 just above a line and near the step just below one. For example, with step 0.5 and
            // distance 1.4999999, xMod is 0.4999999, so step - xMod = 1e-7, which is under the
            // 1e-6 tolerance.
            var xMod = xDistance % step.X1;
            var yMod = yDistance % step.X2;

            if ((xMod < tolerance || step.X1 - xMod < tolerance) &&
                (yMod < tolerance || step.X2 - yMod < tolerance))
            {
                // The tolerance is added before truncating so that a point lying just below a grid
                // line still maps to that line. For example, with step 1 and xDistance 2.9999999,
                // (2.9999999 + 1e-6) / 1 truncates to 3 instead of 2.
                indexX = (int)((xDistance + tolerance) / step.X1);
                indexY = (int)((yDistance + tolerance) / step.X2);
            }
            else
            {
                // Both indices become -1 when the point is off a grid node in either axis. Callers
                // treat any negative value as "not a grid point".
                indexX = indexY = -1;
            }
        }

        private static void XIntersections(IList<Vector2> polygonPoints, double xValue, double tolerance,
                                           List<Vector2> intersections)
        {
            var point = Vector2.Zero;
            int i;

            for (i = 0; i < polygonPoints.Count - 1; ++i)
            {
                var p1 = polygonPoints[i];
                var p2 = polygonPoints[i + 1];

                if (Line.XValueIntersection(xValue, tolerance, p1, p2 - p1, LineTypes.Segment, ref point))
                {
                    intersections.Add(point);
                }
            }

            // This is the closing edge from the last point back to the first, which the loop does
            // not cover.
            var p = polygonPoints[polygonPoints.Count - 1];
            var d = polygonPoints[0];

            if (Line.XValueIntersection(xValue, tolerance, p, d - p, LineTypes.Segment, ref point))
            {
                intersections.Add(point);
            }
        }

        private static void YIntersections(IList<Vector2> polygonPoints, double yValue, double tolerance,
                                           List<Vector2> intersections)
        {
            var point = Vector2.Zero;
            int i;

            for (i = 0; i < polygonPoints.Count - 1; ++i)
            {
                var p1 = polygonPoints[i];
                var p2 = polygonPoints[i + 1];

                if (Line.YValueIntersection(yValue, tolerance, p1, p2 - p1, LineTypes.Segment, ref point))
                {
                    intersections.Add(point);
                }
            }

            var p = polygonPoints[polygonPoints.Count - 1];
            var d = polygonPoints[0];

            if (Line.YValueIntersection(yValue, tolerance, p, d - p, LineTypes.Segment, ref point))
            {
                intersections.Add(point);
            }
        }

        private static bool ContainsPoint(ref Vector2 point, ref Vector2 step, double minX, double minY, double tolerance)
        {
            double xMod = (point.X1 - minX) % step.X1;
            // This is the same on-grid test as GetGridIndex, without producing indices.
            double yMod = (point.X2 - minY) % step.X2;

            return ((xMod < tolerance || step.X1 - xMod < tolerance) &&
                    (yMod < tolerance || step.X2 - yMod < tolerance));
        }

        private static void ProjectPointsTo3D(Vector3 planeNormal, double planeD, int dim, List<Vector2> points2D, 
                                              List<Vector3> points3D)
        {
            points3D.EnsureCapacity(points2D.Count);

            switch (dim)
            {
                case 0:
                    foreach (var p2 in points2D)
                    {
                        points3D.Add(D3.Plane.YZValueIntersection(planeNormal, planeD, p2.X1, p2.X2));
                    }
                    break;
                case 1:
                    foreach (var p2 in points2D)
                    {
                        // The two 2D components are passed in swapped order compared with the
                        // other two cases.
                        points3D.Add(D3.Plane.XZValueIntersection(planeNormal, planeD, p2.X2, p2.X1));
                    }
                    break;
                case 2:
                    foreach (var p2 in points2D)
                    {
                        points3D.Add(D3.Plane.XYValueIntersection(planeNormal, planeD, p2.X1, p2.X2));
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the counts.
        /// </summary>
        /// <param name="gridStep">Size of the grid step.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="xcount">The x-count.</param>
        /// <param name="ycount">The y-count.</param>
        private static void GetCounts(Vector2 gridStep, Vector2 min, Vector2 max, out int xcount, out int ycount)
        {
            var size = max - min;

            try
            {
                // Convert.ToInt32 throws when the ratio is out of int range. The fallback is then
                // a single cell. A zero extent gives a count of 0, and no cells are produced.
                xcount = Convert.ToInt32(System.Math.Ceiling(size.X1 / gridStep.X1));
                ycount = Convert.ToInt32(System.Math.Ceiling(size.X2 / gridStep.X2));
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                xcount = 1;
                ycount = 1;
            }
        }

        #endregion
    }
}
