/*
 * Builds a 2D constrained Delaunay triangulation of Points and returns triangles as index triples
 * into that list. Triangulate first tries a direct split for three or four vertices. Otherwise it
 * appends a large enclosing triangle and inserts every point Bowyer–Watson style, carving out each
 * triangle whose circumcircle holds the point. It then forces each boundary and constraint segment
 * into the mesh by flipping the edges it crosses. Triangles and their circumcircles live in two
 * parallel lists that every add and remove keeps index-aligned. Finally it drops triangles
 * touching the enclosing vertices or lying outside the boundary polygon, and restores Points to
 * its input state.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2 {
    /// <summary>
    /// Holds the inputs (points, boundary, constraints) and reusable scratch collections, so one
    /// instance serves repeated runs; Triangulate mutates Points and the shared buffers, so two
    /// calls on one instance must not overlap.
    /// </summary>
    public class DelaunayTriangulation : IDelanayTriangulation<Vector2> {
        /// <summary>
        /// Input points; during Triangulate they are shifted around the bounding-box centre and
        /// three enclosing vertices are appended at indices n, n+1 and n+2, both undone before the
        /// general path returns.
        /// </summary>
        private List<Vector2> _points;
        /// <summary>
        /// World positions of the four quad corners around an edge, used for the convexity test
        /// before a flip.
        /// </summary>
        private List<Vector2> _polygonPoints;
        /// <summary>
        /// Boundary positions gathered only to test the polygon's winding.
        /// </summary>
        private List<Vector2> _pointsClockWiseBuffer;
        private HashSet<IndexLine> _edgeConstraints;
        /// <summary>
        /// Indices into _points tracing the outer polygon in order; the closing edge from last to
        /// first is implied.
        /// </summary>
        private List<int> _boundaryIndexes;
        private List<int> _indices;
        /// <summary>
        /// Positions in the triangle list of the triangles sharing one edge, which is two for any
        /// interior edge.
        /// </summary>
        private List<int> _commonTriangles;
        /// <summary>
        /// Cavity outline collected while inserting one point; an edge shared by two removed
        /// triangles cancels out because the neighbour stores it reversed.
        /// </summary>
        private HashSet<IndexLine> _tmpEdges;
        /// <summary>
        /// Mesh edges still crossing the constraint being inserted, processed first-in first-out
        /// and re-queued when a flip is not yet possible.
        /// </summary>
        private Queue<IndexLine> _edges;
        /// <summary>
        /// Circumcircle of the triangle at the same position in the working triangle list, stored
        /// as (centre x, centre y, radius squared).
        /// </summary>
        private List<Vector3> _triangleCircles;
        private HashSet<int> _indicesSet;
        /// <summary>
        /// Diagonals created by flips that no longer cross the current constraint.
        /// </summary>
        private List<IndexLine> _newEdges;
        /// <summary>
        /// Boundary edges plus user constraints after splitting at near-touching endpoints; entries
        /// set to (-1,-1) have been replaced by two halves.
        /// </summary>
        private List<IndexLine> _constraintsBuffer;
        /// <summary>
        /// The sizes only preset list capacities. CheckConstraintIntersections starts true while
        /// ConstraintIntersectionTolerance stays 0, which makes the splitting pass fall back to the
        /// tolerance given to Triangulate.
        /// </summary>
        public DelaunayTriangulation(int pointsSize, int boundaryIndexesSize) {
            _points = new List<Vector2>(pointsSize);
            _polygonPoints = new List<Vector2>();
            _pointsClockWiseBuffer = new List<Vector2>();
            _edgeConstraints = new HashSet<IndexLine>();
            _boundaryIndexes = new List<int>(boundaryIndexesSize);
            _tmpEdges = new HashSet<IndexLine>();
            _edges = new Queue<IndexLine>();
            _triangleCircles = new List<Vector3>();
            _indicesSet = new HashSet<int>();
            _indices = new List<int>();
            _commonTriangles = new List<int>(2);
            _newEdges = new List<IndexLine>();
            _constraintsBuffer = new List<IndexLine>();
            CheckConstraintIntersections = true;
        }
        public DelaunayTriangulation() : this(0, 0) { }
        public List<int> BoundaryIndexes {
            get { return _boundaryIndexes; }
        }
        public List<Vector2> Points {
            get { return _points; }
        }
        public HashSet<IndexLine> EdgeConstraints {
            get { return _edgeConstraints; }
        }
        /// <summary>
        /// When true, segments are first split where an endpoint of one lies on another, then
        /// inserted; when false they are inserted exactly as given.
        /// </summary>
        public bool CheckConstraintIntersections {
            get;
            set;
        }
        /// <summary>
        /// Only values above zero override the tolerance used when splitting constraints; zero or
        /// negative means Triangulate's tolerance is used.
        /// </summary>
        public double ConstraintIntersectionTolerance {
            get;
            set;
        }
        /// <summary>
        /// Appends triangles to the given list, and fewer than three points add nothing. The
        /// tolerance only affects the constraint-splitting pass; zero is replaced by the scale
        /// value from the enclosing triangle.
        /// </summary>
        public void Triangulate(List<IndexTriangle> triangles, double tolerance = 0.0) {
            int tmp_PointCountWithoutBoundary = _points.Count;
            if(tmp_PointCountWithoutBoundary < 3) {
                return;
            }
            // Three or four vertices with compatible constraints are split directly; the result is
            // appended and Points is left untouched.
            if(TryFastTriangulationTriangulation(Points, BoundaryIndexes, EdgeConstraints, true, triangles)) {
                return;
            }
            // compute area triangle and tolerance and remove boundary
            Vector2 tmp_Center;
            // Appends three enclosing vertices at indices n, n+1 and n+2 and returns a small scale
            // value (enclosing square side times 1e-9), which is used as circumcircle slack.
            double tmp_TriangleArea = CreateBoundaryTriangleAndComputeTolerance(out tmp_Center);
            if(tolerance == 0) {
                tolerance = tmp_TriangleArea;
            }
            // Shifting by the bounding-box centre keeps the squared norms in the circumcircle
            // determinants small; the enclosing vertices are shifted too.
            for(int i = 0; i < _points.Count; i++) {
                _points[i] -= tmp_Center;
            }
            // add base triangle
            _triangleCircles.Clear();
            // Vertices n, n+1 and n+2 are top, right and left, which runs clockwise. The order is
            // reversed for a counter-clockwise boundary so the seed, and the triangles built from
            // it, take the boundary's winding.
            if(GetClockWiseValue()) {
                AddTriangle(triangles, _triangleCircles, tmp_PointCountWithoutBoundary, tmp_PointCountWithoutBoundary + 1, tmp_PointCountWithoutBoundary + 2, Points);
            } else {
                AddTriangle(triangles, _triangleCircles, tmp_PointCountWithoutBoundary + 2, tmp_PointCountWithoutBoundary + 1, tmp_PointCountWithoutBoundary, Points);
            }
            // Only the original points are inserted, and the slack passed here is the scale value,
            // not the tolerance argument.
            InsertPoints(triangles, _triangleCircles, tmp_TriangleArea);
            if(CheckConstraintIntersections) {
                AddConstraintsWithIntersectionCheck(triangles, tolerance);
            } else {
                // Scratch for the four quad corners filled by each flip.
                int[] tmp_Points = new int[4];
                // add boundary
                for(int i = 0; i < BoundaryIndexes.Count - 1; i++) {
                    AddConstaint(BoundaryIndexes[i], BoundaryIndexes[i + 1], triangles, tmp_Points);
                }
                if(BoundaryIndexes.Count > 2) {
                    AddConstaint(BoundaryIndexes[BoundaryIndexes.Count - 1], BoundaryIndexes[0], triangles, tmp_Points);
                }
                foreach(IndexLine sf_Line in EdgeConstraints) {
                    AddConstaint(sf_Line.Index1, sf_Line.Index2, triangles, tmp_Points);
                }
            }
            // remove triangles with boundary indices
            for(int i = triangles.Count - 1; i >= 0; i--) {
                IndexTriangle tmp_Triangle = triangles[i];
                // Any triangle using an enclosing vertex (index n or above) lies outside the input
                // hull.
                if(tmp_Triangle.Index1 >= tmp_PointCountWithoutBoundary || tmp_Triangle.Index2 >= tmp_PointCountWithoutBoundary || tmp_Triangle.Index3 >= tmp_PointCountWithoutBoundary) {
                    triangles.RemoveAt(i);
                    _triangleCircles.RemoveAt(i);
                }
            }
            // With a closed boundary, triangles whose centroid falls outside the polygon are
            // dropped; a centroid always lies strictly inside its own triangle.
            if(_boundaryIndexes.Count >= 3) {
                // Boundary positions are read from the shifted Points, the same frame as the
                // centroids.
                Vector2[] tmp_BoundaryPoints = new Vector2[BoundaryIndexes.Count];
                for(int i = 0; i < BoundaryIndexes.Count; i++) {
                    tmp_BoundaryPoints[i] = Points[BoundaryIndexes[i]];
                }
                for(int i = triangles.Count - 1; i >= 0; i--) {
                    IndexTriangle tmp_Triangle = triangles[i];
                    Vector2 tmp_Centroid = (Points[tmp_Triangle.Index1] + Points[tmp_Triangle.Index2] + Points[tmp_Triangle.Index3]) / 3.0;
                    if(!Polygon.SurfaceContains(tmp_BoundaryPoints, tmp_Centroid, double.Epsilon)) {
                        triangles.RemoveAt(i);
                        _triangleCircles.RemoveAt(i);
                    }
                }
            }
            // Removes the three enclosing vertices and undoes the shift, so output indices refer
            // to Points as supplied.
            _points.RemoveRange(tmp_PointCountWithoutBoundary, 3);
            for(int i = 0; i < _points.Count; i++) {
                _points[i] += tmp_Center;
            }
        }
        /// <summary>
        /// Empties the inputs and all scratch collections. _constraintsBuffer is emptied only here,
        /// while each run with intersection checking appends to it.
        /// </summary>
        public void Clear() {
            _points.Clear();
            _edgeConstraints.Clear();
            _boundaryIndexes.Clear();
            _tmpEdges.Clear();
            _edges.Clear();
            _triangleCircles.Clear();
            _indices.Clear();
            _indicesSet.Clear();
            _newEdges.Clear();
            _commonTriangles.Clear();
            _polygonPoints.Clear();
            _pointsClockWiseBuffer.Clear();
            _constraintsBuffer.Clear();
        }
        /// <summary>
        /// Pairs an index triple with its circumcentre and squared radius, using the same
        /// determinant formula as AddTriangle.
        /// </summary>
        private struct Triangle {
            private IndexTriangle _indexTriangle;
            private Vector2 _center;
            private double _radiusSquared;
            public Triangle(int i1, int i2, int i3, List<Vector2> points) : this(new IndexTriangle(i1, i2, i3), points) { }
            public Triangle(IndexTriangle indexTriangle, List<Vector2> points) {
                Vector2 v1 = points[indexTriangle.Index1], v2 = points[indexTriangle.Index2], v3 = points[indexTriangle.Index3];
                double n1 = v1.NormSquared, n2 = v2.NormSquared, n3 = v3.NormSquared;
                double determinantX = MatrixD2.GetDeterminant2(n1, v1.X2, n2, v2.X2, n3, v3.X2), determinantY = MatrixD2.GetDeterminant2(v1.X1, n1, v2.X1, n2, v3.X1, n3);
                double determinantDiv = MatrixD2.GetDeterminant2(v1.X1, v1.X2, v2.X1, v2.X2, v3.X1, v3.X2);
                _indexTriangle = indexTriangle;
                _center = new Vector2(0.5 * determinantX / determinantDiv, 0.5 * determinantY / determinantDiv);
                _radiusSquared = _center.DistanceSquared(v1);
            }
            public IndexTriangle IndexTriangle {
                get { return _indexTriangle; }
            }
            public Vector2 Center {
                get { return _center; }
            }
            public double RadiusSquared {
                get { return _radiusSquared; }
            }
        }
        /// <summary>
        /// Handles exactly three or four relevant vertices without the general algorithm, and
        /// returns false whenever that is not possible so the caller falls through. The relevant
        /// vertices are the boundary when one is given, else all points.
        /// </summary>
        public static bool TryFastTriangulationTriangulation<V>(IList<V> points, IList<int> boundaryIndices, IEnumerable<IndexLine> edgeConstraints, bool isPointCloud, IList<IndexTriangle> triangles) where V : struct, IVector<V, double> {
            bool isBoundary = !LorsaRa.Common.Collections.Helper.IsNullOrEmpty(boundaryIndices);
            int vertexCount = isBoundary ? boundaryIndices.Count : points.Count;
            // no fast triangulation possible for this case
            if(vertexCount != 3 && vertexCount != 4) {
                return false;
            }
            // all vertices have to be boundary
            if(isPointCloud & isBoundary && boundaryIndices.Count != points.Count) {
                return false;
            }
            // check if constraints fit in
            if(edgeConstraints != null) {
                if(isBoundary) {
                    foreach(IndexLine line in edgeConstraints) {
                        // check if constraint vertices are in boundary
                        int index1 = boundaryIndices.IndexOf(line.Index1);
                        if(index1 < 0) {
                            return false;
                        }
                        int index2 = boundaryIndices.IndexOf(line.Index2);
                        if(index2 < 0) {
                            return false;
                        }
                        // make sure diff of indices is 1
                        if(index2 < index1) {
                            // swap
                            LorsaRa.Common.Helper.Swap(ref index1, ref index2);
                        }
                        if(index2 - index1 > 1) {
                            if(!(index2 == boundaryIndices.Count - 1 && index1 == 0)) {
                                return false;
                            }
                        }
                    }
                } else {
                    foreach(IndexLine line in edgeConstraints) {
                        // Without a boundary, indices must be in range; for four points taken in
                        // order, indices two apart form a diagonal.
                        if(line.Index1 >= points.Count || line.Index2 >= points.Count) {
                            return false;
                        }
                        // a diagonal of the quad cannot be honoured by the fast split
                        if(vertexCount == 4 && System.Math.Abs(line.Index1 - line.Index2) == 2) {
                            return false;
                        }
                    }
                }
            }
            // check if triangle
            if(vertexCount == 3) {
                if(isBoundary) {
                    triangles.Add(new IndexTriangle(boundaryIndices[0], boundaryIndices[1], boundaryIndices[2]));
                } else {
                    triangles.Add(new IndexTriangle(0, 1, 2));
                }
                return true;
            } else if(vertexCount == 4) {
                if(isBoundary) {
                    // check if all are vertices
                    int i1 = boundaryIndices[0], i2 = boundaryIndices[1], i3 = boundaryIndices[2], i4 = boundaryIndices[3];
                    // Only a convex quad can be split along either diagonal.
                    if(!LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsPolygonConvex(new V[] { points[i1], points[i2], points[i3], points[i4] })) {
                        return false;
                    }
                    // split at shortes distance
                    double d1 = points[i1].DistanceSquared(points[i3]), d2 = points[i2].DistanceSquared(points[i4]);
                    if(d1 < d2) {
                        triangles.Add(new IndexTriangle(i1, i2, i3));
                        triangles.Add(new IndexTriangle(i3, i4, i1));
                    } else {
                        triangles.Add(new IndexTriangle(i2, i3, i4));
                        triangles.Add(new IndexTriangle(i4, i1, i2));
                    }
                    return true;
                } else {
                    // check if all are vertices
                    if(!LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsPolygonConvex(points)) {
                        return false;
                    }
                    // split at shortes distance
                    double d1 = points[0].DistanceSquared(points[2]), d2 = points[1].DistanceSquared(points[3]);
                    if(d1 < d2) {
                        triangles.Add(new IndexTriangle(0, 1, 2));
                        triangles.Add(new IndexTriangle(2, 3, 0));
                    } else {
                        triangles.Add(new IndexTriangle(1, 2, 3));
                        triangles.Add(new IndexTriangle(3, 0, 1));
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Squares up the bounding box around its centre and appends an enclosing triangle. With D
        /// the larger extent, the square spans centre ±D and the vertices land at (cx, cy+2D),
        /// (cx+3D, cy-D) and (cx-3D, cy-D). For points spanning x 0..4 and y 0..2, this gives D 4,
        /// centre (2,1), vertices (2,9), (14,-3), (-10,-3) and a return of 8e-9.
        /// </summary>
        private double CreateBoundaryTriangleAndComputeTolerance(out Vector2 center) {
            Vector2 min, max;
            LorsaRa.Math.LinearAlgebra.Helper.MinMaxCoordinates(Points, out min, out max);
            center = (max + min) / 2.0;
            double deltaX = max.X1 - min.X1;
            double deltaY = max.X2 - min.X2;
            double centerX = (max.X1 + min.X1) / 2.0;
            double centerY = (max.X2 + min.X2) / 2.0;
            // If all points coincide, D is 0 and the three added vertices coincide with the
            // centre.
            if(deltaX > deltaY) {
                deltaY = deltaX;
            } else {
                deltaX = deltaY;
            }
            min.X2 = centerY - deltaY;
            max.X2 = centerY + deltaY;
            min.X1 = centerX - deltaX;
            max.X1 = centerX + deltaX;
            deltaX = max.X1 - min.X1;
            deltaY = max.X2 - min.X2;
            Points.Add(new Vector2(centerX, max.X2 + 0.5 * deltaY));
            Points.Add(new Vector2(max.X1 + deltaX, min.X2));
            Points.Add(new Vector2(min.X1 - deltaX, min.X2));
            return System.Math.Max(deltaX, deltaY) * 1E-9;
        }
        /// <summary>
        /// Inserts points 0 to n-1, leaving out the last three, which are the enclosing vertices.
        /// For each point, every triangle whose circumcircle contains it is removed, and the point
        /// is joined to each edge of the resulting cavity outline.
        /// </summary>
        private void InsertPoints(List<IndexTriangle> triangles, List<Vector3> triangleCircles, double tolerance) {
            for(int i = 0; i < _points.Count - 3; i++) {
                _tmpEdges.Clear();
                Vector2 point = _points[i];
                // Iterates backwards because matches are removed in place from both parallel
                // lists.
                for(int j = triangleCircles.Count - 1; j >= 0; j--) {
                    Vector3 triangleRadiusSquared = triangleCircles[j];
                    double deltaX = triangleRadiusSquared.X1 - point.X1, deltaY = triangleRadiusSquared.X2 - point.X2;
                    // The slack is subtracted from the squared distance before comparing with the
                    // squared radius, so points on or just outside a circle still count as inside.
                    if(deltaX * deltaX + deltaY * deltaY - tolerance <= triangleRadiusSquared.X3) {
                        IndexTriangle tmp_Triangle = triangles[j];
                        int index1 = tmp_Triangle.Index1, index2 = tmp_Triangle.Index2, index3 = tmp_Triangle.Index3;
                        // The first removed triangle contributes all three edges; later ones
                        // cancel an edge whose reverse is already present, meaning it was shared
                        // with an earlier removed triangle.
                        if(_tmpEdges.Count == 0) {
                            _tmpEdges.Add(new IndexLine(index1, index2));
                            _tmpEdges.Add(new IndexLine(index2, index3));
                            _tmpEdges.Add(new IndexLine(index3, index1));
                        } else {
                            if(!_tmpEdges.Remove(new IndexLine(index2, index1))) {
                                _tmpEdges.Add(new IndexLine(index1, index2));
                            }
                            if(!_tmpEdges.Remove(new IndexLine(index3, index2))) {
                                _tmpEdges.Add(new IndexLine(index2, index3));
                            }
                            if(!_tmpEdges.Remove(new IndexLine(index1, index3))) {
                                _tmpEdges.Add(new IndexLine(index3, index1));
                            }
                        }
                        triangles.RemoveAt(j);
                        triangleCircles.RemoveAt(j);
                    }
                }
                // Skips cavity edges collinear with the point, which would give a zero-area
                // triangle and a zero divisor in the circumcircle.
                foreach(IndexLine tmp_Indices in _tmpEdges) {
                    if(LorsaRa.Math.LinearAlgebra.Geometry.D2.Triangle.TriangleHasArea(Points[tmp_Indices.Index1], Points[tmp_Indices.Index2], point)) {
                        AddTriangle(triangles, triangleCircles, tmp_Indices.Index1, tmp_Indices.Index2, i, Points);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when there is no boundary; otherwise it reports the winding of the boundary
        /// polygon.
        /// </summary>
        private bool GetClockWiseValue() {
            bool tmp_IsClockWise = true;
            if(!LorsaRa.Common.Collections.Helper.IsNullOrEmpty<int>(BoundaryIndexes)) {
                _pointsClockWiseBuffer.Clear();
                LorsaRa.Common.Collections.Helper.EnsureCapacity(_pointsClockWiseBuffer, BoundaryIndexes.Count);
                foreach(int i in BoundaryIndexes) {
                    _pointsClockWiseBuffer.Add(Points[i]);
                }
                tmp_IsClockWise = LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsClockwise(_pointsClockWiseBuffer);
                _pointsClockWiseBuffer.Clear();
            }
            return tmp_IsClockWise;
        }
        /// <summary>
        /// Gathers boundary edges and constraints, splits them where an endpoint lies on another
        /// segment within the tolerance, then inserts each surviving segment; entries marked
        /// (-1,-1) are skipped.
        /// </summary>
        private void AddConstraintsWithIntersectionCheck(List<IndexTriangle> triangles, double tolerance) {
            LorsaRa.Common.Collections.Helper.EnsureCapacity(_constraintsBuffer, BoundaryIndexes.Count + 1 + EdgeConstraints.Count);
            for(int i = 0; i < BoundaryIndexes.Count - 1; i++) {
                _constraintsBuffer.Add(new IndexLine(BoundaryIndexes[i], BoundaryIndexes[i + 1]));
            }
            if(BoundaryIndexes.Count > 2) {
                _constraintsBuffer.Add(new IndexLine(BoundaryIndexes[BoundaryIndexes.Count - 1], BoundaryIndexes[0]));
            }
            _constraintsBuffer.AddRange(EdgeConstraints);
            double tmp_ConstraintIntersectionTolerance = tolerance;
            if(ConstraintIntersectionTolerance > 0.0) {
                tmp_ConstraintIntersectionTolerance = ConstraintIntersectionTolerance;
            }
            AddConstraintsIntersections(tmp_ConstraintIntersectionTolerance, Points, _constraintsBuffer, _constraintsBuffer);
            int[] tmp_Points = new int[4];
            foreach(IndexLine tmp_Line in _constraintsBuffer) {
                if(tmp_Line.Index1 >= 0 && tmp_Line.Index2 >= 0) {
                    AddConstaint(tmp_Line.Index1, tmp_Line.Index2, triangles, tmp_Points);
                }
            }
        }
        /// <summary>
        /// Forces segment index1–index2 into the mesh by flipping the diagonal of each quad it
        /// crosses until no edge crosses it. The points array receives the quad corners in this
        /// order: edge start, the opposite vertex where the edge runs reversed, edge end, and the
        /// opposite vertex where it runs forward.
        /// </summary>
        private void AddConstaint(int index1, int index2, List<IndexTriangle> triangles, int[] points) {
            // Two indices in one triangle are already joined by one of its edges, so nothing is to
            // be done.
            foreach(IndexTriangle tmp_Triangle in triangles) {
                if(tmp_Triangle.Index1 == index1 || tmp_Triangle.Index2 == index1 || tmp_Triangle.Index3 == index1) {
                    if(tmp_Triangle.Index1 == index2 || tmp_Triangle.Index2 == index2 || tmp_Triangle.Index3 == index2) {
                        // triangle already exists
                        return;
                    }
                }
            }
            // An empty queue means the segment is degenerate or crosses no edge.
            FillIntersectedEdges(triangles, Points, index1, index2, _edges);
            if(_edges.Count == 0) {
                return;
            }
            _newEdges.Clear();
            _commonTriangles.Clear();
            _polygonPoints.Clear();
            // The loop counter allows one round over the queue of deferred edges; it is refreshed
            // only when the queue length changed since the last round.
            int tmp_EdgesCountBefore = _edges.Count;
            int tmp_LoopCounter = _edges.Count;
            int tmp_Counter = 0;
            while(_edges.Count > 0) {
                _commonTriangles.Clear();
                IndexLine tmp_Edge = _edges.Dequeue();
                FillCommonTriangles(triangles, tmp_Edge, _commonTriangles);
                // An interior edge must be shared by exactly two triangles; any other count logs
                // and abandons this constraint.
                if(_commonTriangles.Count != 2) {
                    ApplicationLog.Instance.AddEntry("There should be always two common triangles!");
                    return;
                }
                // Counts edges whose first shared triangle is among the two most recently added,
                // i.e. created by a recent flip; more than ten such cases abandon the constraint.
                if(_commonTriangles[0] >= triangles.Count - 2 && _commonTriangles[0] >= triangles.Count - 2) {
                    tmp_Counter = tmp_Counter + 1;
                    // prevent enless loop
                    if(tmp_Counter > 10) {
                        _commonTriangles.Clear();
                        return;
                    }
                }
                points[0] = tmp_Edge.Index1;
                points[2] = tmp_Edge.Index2;
                // Follows how each triangle orients the edge: where it runs Index1 to Index2 the
                // third vertex becomes points[3], and where it runs reversed it becomes points[1].
                for(int j = 0; j < 2; j++) {
                    IndexTriangle tmp_Triangle = triangles[_commonTriangles[j]];
                    if(tmp_Triangle.Index1 == tmp_Edge.Index1 && tmp_Triangle.Index2 == tmp_Edge.Index2) {
                        points[3] = tmp_Triangle.Index3;
                    }
                    if(tmp_Triangle.Index2 == tmp_Edge.Index1 && tmp_Triangle.Index1 == tmp_Edge.Index2) {
                        points[1] = tmp_Triangle.Index3;
                    }
                    if(tmp_Triangle.Index2 == tmp_Edge.Index1 && tmp_Triangle.Index3 == tmp_Edge.Index2) {
                        points[3] = tmp_Triangle.Index1;
                    }
                    if(tmp_Triangle.Index3 == tmp_Edge.Index1 && tmp_Triangle.Index2 == tmp_Edge.Index2) {
                        points[1] = tmp_Triangle.Index1;
                    }
                    if(tmp_Triangle.Index3 == tmp_Edge.Index1 && tmp_Triangle.Index1 == tmp_Edge.Index2) {
                        points[3] = tmp_Triangle.Index2;
                    }
                    if(tmp_Triangle.Index1 == tmp_Edge.Index1 && tmp_Triangle.Index3 == tmp_Edge.Index2) {
                        points[1] = tmp_Triangle.Index2;
                    }
                }
                _polygonPoints.Clear();
                foreach(int tmp_Index in points) {
                    _polygonPoints.Add(Points[tmp_Index]);
                }
                // Both triangles after the flip must have area and the quad must be convex within
                // 1e-9; otherwise the new diagonal would leave the quad.
                bool tmp_TrianglesHaveArea = LorsaRa.Math.LinearAlgebra.Geometry.D2.Triangle.TriangleHasArea(Points[points[0]], Points[points[1]], Points[points[3]]) && LorsaRa.Math.LinearAlgebra.Geometry.D2.Triangle.TriangleHasArea(Points[points[1]], Points[points[2]], Points[points[3]]);
                if(!Helper.IsPolygonConvex(_polygonPoints, 1E-9) || !tmp_TrianglesHaveArea) {
                    // try next
                    if(_edges.Count == 0) {
                        ApplicationLog.Instance.AddEntry("Failed to triangulate points.");
                        return;
                    }
                    _edges.Enqueue(tmp_Edge);
                    // prevent endless loop
                    if(tmp_LoopCounter-- == 0) {
                        if(tmp_EdgesCountBefore != _edges.Count) {
                            tmp_LoopCounter = tmp_EdgesCountBefore = _edges.Count;
                        } else {
                            ApplicationLog.Instance.AddEntry("Probably infinite loop in triangulation.");
                            return;
                        }
                    }
                    continue;
                }
                // Removing the larger position first keeps the smaller one valid.
                _commonTriangles.Sort();
                for(int j = _commonTriangles.Count - 1; j >= 0; j--) {
                    triangles.RemoveAt(_commonTriangles[j]);
                    _triangleCircles.RemoveAt(_commonTriangles[j]);
                }
                // The flip replaces diagonal points[0]–points[2] with points[1]–points[3].
                AddTriangle(triangles, _triangleCircles, points[0], points[1], points[3], Points);
                AddTriangle(triangles, _triangleCircles, points[1], points[2], points[3], Points);
                // check intersection new edge
                Vector2 constraintIndex1 = Points[index1], constraintIndex2 = Points[index2];
                Vector2 newEdgeIndex1 = Points[points[1]], newEdgeIndex2 = Points[points[3]];
                // Positions, not indices, are compared, so a diagonal touching a constraint
                // endpoint never counts as crossing; a diagonal that still crosses is queued again
                // and the loop budget grows by one.
                if(newEdgeIndex1 != constraintIndex1 && newEdgeIndex1 != constraintIndex2 && newEdgeIndex2 != constraintIndex1 && newEdgeIndex2 != constraintIndex2 && Line.LineSegmentsIntersects(ref constraintIndex1, ref constraintIndex2, ref newEdgeIndex1, ref newEdgeIndex2)) {
                    _edges.Enqueue(new IndexLine(points[1], points[3]));
                    tmp_LoopCounter = tmp_LoopCounter + 1;
                    continue;
                }
                _newEdges.Add(new IndexLine(points[1], points[3]));
            }
        }
        /// <summary>
        /// Collects, in ascending order, the positions of all triangles that contain both edge
        /// vertices.
        /// </summary>
        private static void FillCommonTriangles(List<IndexTriangle> triangles, IndexLine edge, List<int> commonTriangles) {
            for(int i = 0; i < triangles.Count; i++) {
                IndexTriangle tmp_Triangle = triangles[i];
                if(tmp_Triangle.Index1 == edge.Index1 || tmp_Triangle.Index2 == edge.Index1 || tmp_Triangle.Index3 == edge.Index1) {
                    if(tmp_Triangle.Index1 == edge.Index2 || tmp_Triangle.Index2 == edge.Index2 || tmp_Triangle.Index3 == edge.Index2) {
                        commonTriangles.Add(i);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the connection is invalid: an index is out of range, or the two
        /// boundary positions are not neighbours. Equal indices return false. With five boundary
        /// points, (0,4) differs by 4, which is count-1, and is valid, while (1,3) differs by 2 and
        /// is invalid.
        /// </summary>
        public static bool AddConstraintEdge(int boundaryPointsCount, int firstConstraintPointIndex, int secondConstraintPointIndex) {
            bool invalid_connection = false;
            if(firstConstraintPointIndex != secondConstraintPointIndex) {
                invalid_connection = firstConstraintPointIndex >= boundaryPointsCount || !(secondConstraintPointIndex < boundaryPointsCount);
                if(!invalid_connection) {
                    if(firstConstraintPointIndex > secondConstraintPointIndex) {
                        invalid_connection = firstConstraintPointIndex - secondConstraintPointIndex > 1 && !(firstConstraintPointIndex - secondConstraintPointIndex == boundaryPointsCount - 1);
                    } else {
                        invalid_connection = secondConstraintPointIndex - firstConstraintPointIndex > 1 && !(secondConstraintPointIndex - firstConstraintPointIndex == boundaryPointsCount - 1);
                    }
                }
            }
            return invalid_connection;
        }
        /// <summary>
        /// Splits target segments at source endpoints lying within the tolerance of them. Source
        /// and target may be the same list: the source count is fixed on entry, so halves appended
        /// here are never sources but are visited as targets and can be split again. Segments
        /// sharing an index with the source are skipped, and only the source endpoint closer to the
        /// target is tested.
        /// </summary>
        private static void AddConstraintsIntersections(double tolerance, List<Vector2> points, List<IndexLine> sourceConstraints, List<IndexLine> targetConstraints) {
            int tmp_IntersectionsCount = sourceConstraints.Count;
            for(int i = 0; i < tmp_IntersectionsCount; i++) {
                IndexLine tmp_SourceConstraint = sourceConstraints[i];
                if(tmp_SourceConstraint.Index1 >= 0 && tmp_SourceConstraint.Index2 >= 0) {
                    Vector2 tmp_SourceConstraintP1 = points[tmp_SourceConstraint.Index1], tmp_SourceConstraintP2 = points[tmp_SourceConstraint.Index2];
                    for(int j = 0; j < targetConstraints.Count; j++) {
                        IndexLine tmp_TargetConstraint = targetConstraints[j];
                        if(tmp_TargetConstraint.Index1 >= 0 && tmp_TargetConstraint.Index2 >= 0 && tmp_SourceConstraint.Index1 != tmp_TargetConstraint.Index1 && tmp_SourceConstraint.Index1 != tmp_TargetConstraint.Index2 && tmp_SourceConstraint.Index2 != tmp_TargetConstraint.Index1 && tmp_SourceConstraint.Index2 != tmp_TargetConstraint.Index2) {
                            Vector2 tmp_TargetConstraintP1 = points[tmp_TargetConstraint.Index1], tmp_TargetConstraintP2 = points[tmp_TargetConstraint.Index2], tmp_TargetConstraintDirection = tmp_TargetConstraintP2 - tmp_TargetConstraintP1;
                            double tmp_SourceConstraintP1ClosestDistance = tmp_SourceConstraintP1.DistanceSquared(LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint<Vector2>(tmp_SourceConstraintP1, tmp_TargetConstraintP1, tmp_TargetConstraintDirection, LineTypes.Segment));
                            double tmp_SourceConstraintP2ClosestDistance = tmp_SourceConstraintP2.DistanceSquared(LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint<Vector2>(tmp_SourceConstraintP2, tmp_TargetConstraintP1, tmp_TargetConstraintDirection, LineTypes.Segment));
                            // Example: target (0,0)–(10,0), a source endpoint at (4,1e-12) and
                            // tolerance 1e-9 give a squared distance below 1e-18, so the target is
                            // replaced by its two halves through that endpoint and marked (-1,-1).
                            if(tmp_SourceConstraintP1ClosestDistance < tmp_SourceConstraintP2ClosestDistance) {
                                if(tmp_SourceConstraintP1ClosestDistance < tolerance * tolerance && !LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tmp_SourceConstraintP1, tmp_TargetConstraintP1, tolerance) && !LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tmp_SourceConstraintP1, tmp_TargetConstraintP2, tolerance)) {
                                    targetConstraints.Add(new IndexLine(tmp_TargetConstraint.Index1, tmp_SourceConstraint.Index1));
                                    targetConstraints.Add(new IndexLine(tmp_SourceConstraint.Index1, tmp_TargetConstraint.Index2));
                                    targetConstraints[j] = new IndexLine(-1, -1);
                                }
                            } else {
                                if(tmp_SourceConstraintP2ClosestDistance < tolerance * tolerance && !LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tmp_SourceConstraintP2, tmp_TargetConstraintP1, tolerance) && !LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tmp_SourceConstraintP2, tmp_TargetConstraintP2, tolerance)) {
                                    targetConstraints.Add(new IndexLine(tmp_TargetConstraint.Index1, tmp_SourceConstraint.Index2));
                                    targetConstraints.Add(new IndexLine(tmp_SourceConstraint.Index2, tmp_TargetConstraint.Index2));
                                    targetConstraints[j] = new IndexLine(-1, -1);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends the triangle and its circumcircle at matching positions. The three determinants
        /// follow the circumcentre formula centre = (Dx, Dy) / (2D); for (0,0), (2,0), (0,2) this
        /// gives centre (1,1) and squared radius 2. Collinear vertices make D zero, which is why
        /// InsertPoints and the flip test area first.
        /// </summary>
        private static void AddTriangle(List<IndexTriangle> triangles, List<Vector3> triangleCircles, int index1, int index2, int index3, List<Vector2> points) {
            triangles.Add(new IndexTriangle(index1, index2, index3));
            Vector2 v1 = points[index1], v2 = points[index2], v3 = points[index3];
            double n1 = v1.NormSquared, n2 = v2.NormSquared, n3 = v3.NormSquared;
            double determinantX = MatrixD2.GetDeterminant2(n1, v1.X2, n2, v2.X2, n3, v3.X2), determinantY = MatrixD2.GetDeterminant2(v1.X1, n1, v2.X1, n2, v3.X1, n3);
            double determinantDiv = MatrixD2.GetDeterminant2(v1.X1, v1.X2, v2.X1, v2.X2, v3.X1, v3.X2);
            Vector2 center = new Vector2(0.5 * determinantX / determinantDiv, 0.5 * determinantY / determinantDiv);
            triangleCircles.Add(new Vector3(center, center.DistanceSquared(v1)));
        }
        /// <summary>
        /// Queues every triangle edge that the segment crosses. Edges touching a segment endpoint
        /// by position are skipped, and each edge is taken only in the direction where its first
        /// index is smaller, so an edge shared by two oppositely wound triangles is queued once. A
        /// segment with squared length at most 1e-15 produces no edges.
        /// </summary>
        private static void FillIntersectedEdges(List<IndexTriangle> triangles, List<Vector2> points, int index1, int index2, Queue<IndexLine> edges) {
            edges.Clear();
            Vector2 edgeV1 = points[index1], edgeV2 = points[index2];
            if(edgeV1.DistanceSquared(edgeV2) <= 1E-15) {
                return;
            }
            Vector2[] tmp_Points = new Vector2[4];
            foreach(IndexTriangle tmp_Triangle in triangles) {
                Vector2 v1 = points[tmp_Triangle.Index1], v2 = points[tmp_Triangle.Index2], v3 = points[tmp_Triangle.Index3];
                tmp_Points[0] = v1;
                tmp_Points[1] = v2;
                tmp_Points[2] = v3;
                tmp_Points[3] = v1;
                if(tmp_Triangle.Index2 < tmp_Triangle.Index3 && v2 != edgeV1 && v2 != edgeV2 && v3 != edgeV1 && v3 != edgeV2 && Line.LineSegmentsIntersects(ref edgeV1, ref edgeV2, ref v2, ref v3)) {
                    edges.Enqueue(new IndexLine(tmp_Triangle.Index2, tmp_Triangle.Index3));
                }
                if(tmp_Triangle.Index3 < tmp_Triangle.Index1 && v3 != edgeV1 && v3 != edgeV2 && v1 != edgeV1 && v1 != edgeV2 && Line.LineSegmentsIntersects(ref edgeV1, ref edgeV2, ref v3, ref v1)) {
                    edges.Enqueue(new IndexLine(tmp_Triangle.Index3, tmp_Triangle.Index1));
                }
                if(tmp_Triangle.Index1 < tmp_Triangle.Index2 && v1 != edgeV1 && v1 != edgeV2 && v2 != edgeV1 && v2 != edgeV2 && Line.LineSegmentsIntersects(ref edgeV1, ref edgeV2, ref v1, ref v2)) {
                    edges.Enqueue(new IndexLine(tmp_Triangle.Index1, tmp_Triangle.Index2));
                }
            }
        }
    }
}
