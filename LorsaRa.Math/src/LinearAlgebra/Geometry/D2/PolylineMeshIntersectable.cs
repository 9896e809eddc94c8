/*
 * Answers line and point queries against a set of polylines that share one point array. The
 * constructor packs every polyline's point indices into one flat array. It also builds a bounding
 * volume hierarchy over each polyline's min/max box, whose items are the offsets of those
 * polylines in the flat array. Each query first asks the hierarchy for candidate offsets, then
 * tests each consecutive segment of those polylines with the Line helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
    public class PolylineMeshIntersectable : IIntersectable<Vector2>
    {
        private Vector2[] _points;
        /// <summary>
        /// Flat layout from Flatten: for each polyline, its point count followed by its indices
        /// into _points.
        /// </summary>
        private int[] _indices;
        private BoundingVolumeHierarchy<int, Vector2> _bvh;

        public PolylineMeshIntersectable(Vector2[] points, IList<IndexPolyline> indices)
        {
            _points = points;
            _indices = Flatten(indices);
            // CreateBVH steps its offsets by count plus one, the same stride as Flatten, so every
            // hierarchy item lands on a count slot in _indices.
            _bvh = CreateBVH(points, indices);
        }

        /// <summary>
        /// Appends one hit per crossed segment, then drops new hits that repeat an earlier new hit
        /// within tolerance; entries already in buffer before the call are never removed.
        /// </summary>
        public void IntersectionPoints(List<PointIntersection<Vector2>> buffer, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> intersectables = new List<int>();
            _bvh.AddIntersectables(intersectables, ref lineStart, ref lineDirection, lineType, tolerance);
            if (intersectables.Count == 0)
                return;

            int oldCount = buffer.Count;
            Vector2 temp = Vector2.Zero;
            for (int i = intersectables.Count - 1; i >= 0; i--)
            {
                int index = intersectables[i];
                int polylineIndicesCount = _indices[index];
                // A polyline with fewer than two points has no segment.
                if (polylineIndicesCount < 2)
                    continue;
                for (int j = 0; j < polylineIndicesCount - 1; j++)
                {
                    // Segment j joins the polyline's j-th and (j+1)-th points, and the +1 skips
                    // the count slot. For offset 4 and count 2, the only segment uses _indices[5]
                    // and _indices[6].
                    Vector2 P1 = _points[_indices[index + j + 1]];
                    Vector2 direction = _points[_indices[index + j + 2]] - P1;
                    if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, P1, direction, LineTypes.Segment, tolerance, ref temp))
                        buffer.Add(new PointIntersection<Vector2>(temp, direction.GetPerpendicular(lineDirection).Normalized));
                }
            }
            // Zero or one new hit cannot hold a duplicate.
            if (buffer.Count <= oldCount + 1)
                return;
            // Walking backward means RemoveAt only shifts entries that were already checked; each
            // new hit is compared with the new hits before it.
            for (int i = buffer.Count - 1; i >= oldCount; i--)
            {
                Vector2 p = buffer[i].Point;
                if (LinearAlgebra.Helper.Contains(buffer, p, oldCount, i- oldCount, tolerance))
                {
                    buffer.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Same candidate walk as IntersectionPoints, but it returns at the first crossed segment
        /// without recording a point.
        /// </summary>
        public bool Intersects(Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> intersectables = new List<int>();
            _bvh.AddIntersectables(intersectables, ref lineStart, ref lineDirection, lineType, tolerance);
            if (intersectables.Count == 0)
                return false;

            Vector2 temp = Vector2.Zero;
            for (int i = intersectables.Count - 1; i >= 0; i--)
            {
                int index = intersectables[i];
                int polylineIndicesCount = _indices[index];
                if (polylineIndicesCount < 2)
                    continue;
                for (int j = 0; j < polylineIndicesCount - 1; j++)
                {
                    Vector2 P1 = _points[_indices[index + j + 1]];
                    Vector2 direction = _points[_indices[index + j + 2]] - P1;
                    if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, P1, direction, LineTypes.Segment, tolerance, ref temp))
                        return true;
                }
            }
            return false;
        }

        public bool Intersects(Vector2 point, double tolerance)
        {
            List<int> intersectables = new List<int>();
            // Candidates are the polylines whose boxes the point touches within tolerance.
            _bvh.AddIntersectables(intersectables, ref point, tolerance);
            if (intersectables.Count == 0)
                return false;

            for (int i = intersectables.Count - 1; i >= 0; i--)
            {
                int index = intersectables[i];
                int polylineIndicesCount = _indices[index];
                if (polylineIndicesCount < 2)
                    continue;
                for (int j = 0; j < polylineIndicesCount - 1; j++)
                {
                    Vector2 P1 = _points[_indices[index + j + 1]];
                    Vector2 P2 = _points[_indices[index + j + 2]];
                    if (Line.Contains(P1, P2 - P1, LineTypes.Segment, point, tolerance))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Polylines are treated as curves with no enclosed area, so this and SurfaceContains
        /// report false for every point.
        /// </summary>
        public bool SolidContains(Vector2 point, double tolerance)
        {
            return false;
        }

        public bool SurfaceContains(Vector2 point, double tolerance)
        {
            return false;
        }

        public bool CurveContains(Vector2 point, double tolerance)
        {
            // A point lies on the curves when it lies on some segment, which the point overload of
            // Intersects tests.
            return Intersects(point, tolerance);
        }

        /// <summary>
        /// Packs polylines back to back as count, then indices. Polylines {0,1,2} and {3,4} give
        /// [3,0,1,2,2,3,4].
        /// </summary>
        public static int[] Flatten(IList<IndexPolyline> indices)
        {
            // Length is the total index count plus one count slot per polyline: 5 + 2 = 7 in the
            // example above.
            int[] result = new int[indices.Sum(i => i.Count) + indices.Count];
            int currentIndex = 0;
            for (int i = 0; i < indices.Count; i++)
            {
                List<int> polylineIndices = indices[i].Data;
                result[currentIndex++] = polylineIndices.Count;
                for (int j = 0; j < polylineIndices.Count; j++)
                {
                    result[currentIndex++] = polylineIndices[j];
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one hierarchy item per polyline, made of its offset in the flattened array and
        /// the box spanned by its points.
        /// </summary>
        private BoundingVolumeHierarchy<int> CreateBVH(Vector2[] points, IList<IndexPolyline> indexPolylines)
        {
            int[] indices = new int[indexPolylines.Count];
            PointTuple<Vector2>[] regions = new PointTuple<Vector2>[indices.Length];
            Vector2 min, max;
            int indexCount = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = indexCount;
                // Advance by the polyline's length plus its count slot, matching Flatten; the
                // example polylines get offsets 0 and 4.
                indexCount += indexPolylines[i].Count + 1;
                LinearAlgebra.Helper.MinMaxCoordinates(points, indexPolylines[i], out min, out max);
                regions[i] = new PointTuple<Vector2>(min, max);
            }

            return new BoundingVolumeHierarchy<int>(indices, regions);
        }
    }
}
