/*
 * Answers line and point queries against a polyline mesh whose points have already been
 * transformed. A bounding-volume hierarchy holds one axis-aligned box per child and narrows each
 * query to the children whose boxes are near the line or point. The segments of those children are
 * then read from a flattened index array and tested one by one. The same tolerance is used for
 * both the box query and the segment tests.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class PolylineMeshIntersectable : IIntersectable<Vector3>, ILineIntersectable<Vector3>, IPointIntersectable<Vector3>
    {
        private Vector3[] _points;
        /// <summary>
        /// Each child is read as a length followed by its indices, starting at the child's offset.
        /// CreateBVH spaces the offsets Count + 1 apart, so children [0,1,2] and [2,5] start at 0
        /// and 4. This layout only works if Flatten writes the same form.
        /// </summary>
        private int[] _indices;
        /// <summary>
        /// Maps each child's start offset in _indices to that child's bounding box.
        /// </summary>
        private BoundingVolumeHierarchy<int, Vector3> _bvh;

        public PolylineMeshIntersectable(Vector3[] points, IList<IndexPolyline> indices)
        {
            this._points = points;
            this._indices = D2.PolylineMeshIntersectable.Flatten(indices);
            _bvh = CreateBVH(points, indices);
        }

        public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> entries = new List<int>();
            // entries receives the offsets of the children whose boxes the line passes within
            // tolerance. Only those children are tested segment by segment.
            _bvh.AddIntersectables(entries, ref lineStart, ref lineDirection, lineType, tolerance);
            if (entries.Count == 0)
                return;

            int startcount = buffer.Count;

            Vector3 intersectionPoint = Vector3.Zero;
            // Candidates are visited from last to first, and the order of hits in the buffer
            // follows that order.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                int entry = entries[i];
                int length = _indices[entry];
                // Children with fewer than two indices have no segment and are skipped.
                if (length >= 2)
                {
                    for (int j = 0; j < length - 1; j++)
                    {
                        Vector3 a1 = _points[_indices[entry + j + 1]];
                        Vector3 a2 = _points[_indices[entry + j + 2]];

                        if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, a1, a2 - a1, LineTypes.Segment, tolerance, ref intersectionPoint))
                        {
                            buffer.Add(new PointIntersection<Vector3>(intersectionPoint));
                        }
                    }
                }
            }

            // Gleiche Punkte rausfiltern
            if (buffer.Count > (startcount + 1))
            {
                // Only hits added by this call are filtered. The backward walk keeps RemoveAt from
                // shifting entries that have not yet been checked.
                for (int i = buffer.Count - 1; i >= startcount; i--)
                {
                    Vector3 p = buffer[i].Point;
                    if (buffer.Contains(p, startcount, i - startcount, tolerance))
                        buffer.RemoveAt(i);
                }
            }
        }

        public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
        {
            List<int> entries = new List<int>();
            _bvh.AddIntersectables(entries, ref lineStart, ref lineDirection, lineType, tolerance);
            if (entries.Count == 0)
                return false;

            Vector3 intersectionPoint = Vector3.Zero;
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                int entry = entries[i];
                int length = _indices[entry];
                if (length >= 2)
                {
                    for (int j = 0; j < length - 1; j++)
                    {
                        Vector3 a1 = _points[_indices[entry + j + 1]];
                        Vector3 a2 = _points[_indices[entry + j + 2]];

                        if (Line.LinesIntersectionPoint(lineStart, lineDirection, lineType, a1, a2 - a1, LineTypes.Segment, tolerance, ref intersectionPoint))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool Intersects(Vector3 point, double tolerance)
        {
            List<int> entries = new List<int>();
            // The point query selects only the children whose boxes lie within tolerance of the
            // point.
            _bvh.AddIntersectables(entries, ref point, tolerance);
            if (entries.Count == 0)
                return false;

            for (int i = entries.Count - 1; i >= 0; i--)
            {
                int entry = entries[i];
                int length = _indices[entry];
                if (length >= 2)
                {
                    for (int j = 0; j < length - 1; j++)
                    {
                        Vector3 a1 = _points[_indices[entry + j + 1]];
                        Vector3 a2 = _points[_indices[entry + j + 2]];
                        if (Line.Contains(a1, a2 - a1, LineTypes.Segment, point, tolerance))
                            return true;
                    }
                }
            }
            return false;
        }

        public bool SolidContains(Vector3 point, double tolerance)
        {
            return false;
        }

        public bool SurfaceContains(Vector3 point, double tolerance)
        {
            return false;
        }

        public bool CurveContains(Vector3 point, double tolerance)
        {
            return this.Intersects(point, tolerance);
        }

        /// <summary>
        /// Records each child's start offset in the flattened layout, with one slot for the length
        /// plus one per index. It also records the axis-aligned min and max corners of the points
        /// that child uses.
        /// </summary>
        private BoundingVolumeHierarchy<int> CreateBVH(Vector3[] points, IList<IndexPolyline> indices2)
        {
            int[] elementStart = new int[indices2.Count];
            PointTuple<Vector3>[] boundingboxes = new PointTuple<Vector3>[elementStart.Length];

            int start = 0;
            for (int i = 0; i < elementStart.Length; i++)
            {
                elementStart[i] = start;
                var length = indices2[i].Count + 1;
                start += length;

                Vector3 p1, p2;
                LinearAlgebra.Helper.MinMaxCoordinates(points, indices2[i], out p1, out p2);
                boundingboxes[i] = new PointTuple<Vector3>(p1, p2);
            }
            return new BoundingVolumeHierarchy<int>(elementStart, boundingboxes);
        }
    }
}
