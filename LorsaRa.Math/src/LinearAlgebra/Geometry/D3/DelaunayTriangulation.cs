/*
 * Triangulates 3D points by dropping one coordinate and running the 2D Delaunay triangulation on
 * the projection. Boundary indexes, edge constraints and the constraint settings are forwarded to
 * the inner 2D object, so both views share them. Only the 3D point list is kept here, and it is
 * projected into the 2D list on each run.
 */
using System.Collections.Generic;

using static LorsaRa.Math.LinearAlgebra.Helper;
using static LorsaRa.Math.LinearAlgebra.Geometry.D2.DelaunayTriangulation;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class DelaunayTriangulation : IDelanayTriangulation<Vector3>
    {
        private List<Vector3> _points;
        private D2.DelaunayTriangulation _delaunay2D;

        public DelaunayTriangulation()
        {
            _points = new List<Vector3>();
            _delaunay2D = new D2.DelaunayTriangulation();
        }

        /// <summary>
        /// Both the 3D list and the inner 2D triangulation are presized with pointsSize.
        /// </summary>
        public DelaunayTriangulation(int pointsSize, int boundaryIndexesSize)
        {
            _points = new List<Vector3>(pointsSize);
            _delaunay2D = new D2.DelaunayTriangulation(pointsSize, boundaryIndexesSize);
        }

        public List<int> BoundaryIndexes => _delaunay2D.BoundaryIndexes;

        public List<Vector3> Points => _points;

        public HashSet<IndexLine> EdgeConstraints => _delaunay2D.EdgeConstraints;

        public bool CheckConstraintIntersections { get => _delaunay2D.CheckConstraintIntersections; set => _delaunay2D.CheckConstraintIntersections = value; }
        public double ConstraintIntersectionTolerance { get => _delaunay2D.ConstraintIntersectionTolerance; set => _delaunay2D.ConstraintIntersectionTolerance = value; }

        /// <summary>
        /// Fewer than three points produce nothing. A fast path is tried on the 3D points first. If
        /// it fails, the 2D point list is cleared and refilled by projection: 0 drops X, 1 drops Y,
        /// 2 drops Z, and any other value lets BestProjectionTo2D choose.
        /// </summary>
        public void Triangulate(List<IndexTriangle> triangles, int ommitedDimension, double tolerance = 0)
        {
            if (Points.Count < 3)
                return;

            if (D2.DelaunayTriangulation.TryFastTriangulationTriangulation(Points, BoundaryIndexes, EdgeConstraints, true, triangles))
                return;

            _delaunay2D.Points.Clear();
            if (ommitedDimension == 0)
                LinearAlgebra.Helper.YZProjection(Points, _delaunay2D.Points);
            else if (ommitedDimension == 1)
                LinearAlgebra.Helper.XZProjection(Points, _delaunay2D.Points);
            else if (ommitedDimension == 2)
                LinearAlgebra.Helper.XYProjection(Points, _delaunay2D.Points);
            else
                LinearAlgebra.Helper.BestProjectionTo2D(Points, _delaunay2D.Points, out ommitedDimension);

            _delaunay2D.Triangulate(triangles, tolerance);
        }

        /// <summary>
        /// Passes -1, which matches none of the fixed axes, so BestProjectionTo2D picks the
        /// projection.
        /// </summary>
        public void Triangulate(List<IndexTriangle> triangles, double tolerance = 0)
        {
            Triangulate(triangles, -1, tolerance);
        }

        /// <summary>
        /// Boundary indexes and constraints live in the 2D object, so clearing them here also
        /// clears them there, followed by its own Clear.
        /// </summary>
        public void Clear()
        {
            Points.Clear();
            EdgeConstraints.Clear();
            BoundaryIndexes.Clear();
            _delaunay2D.Clear();
        }
    }
}
