/*
 * Triangulates a polygon given as an ordered ring of 2D points, or of 3D points first reduced to
 * 2D, and appends index triangles to the caller's list. Each public entry point drops consecutive
 * duplicate vertices into a working list of indices, then calls Triangulate repeatedly.
 * Triangulate clips the ear at the leftmost usable vertex or, when other vertices lie inside that
 * ear, splits the ring along a diagonal into two sub-rings handled recursively. All scratch state
 * lives in a reusable Data object whose lists are shared through the recursion. Every list is
 * cleared at the end of each entry point, so the caller must refill the input buffer before each
 * call.
 */
using System;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public static class EarClippingTriangulation
    {
        /// <summary>
        /// Reusable scratch space: the caller fills PointsBuffer or Points2DBuffer, and the other
        /// lists are filled and emptied during a run, so one instance can serve repeated
        /// triangulations without reallocating these lists.
        /// </summary>
        public class Data
        {
            public Data()
            {
                PointsBuffer = new List<Vector3>();
                Points2DBuffer = new List<Vector2>();
                PointsIndices = new List<int>();
                PointsInsideTriangle = new List<int>();
            }
            /// <summary>
            /// 3D input ring, read only by Triangulate3DPoints.
            /// </summary>
            public List<Vector3> PointsBuffer { get; }
            /// <summary>
            /// 2D ring whose positions are the vertex indices written into each IndexTriangle.
            /// </summary>
            public List<Vector2> Points2DBuffer { get; }
            /// <summary>
            /// Working ring of indices into Points2DBuffer; entries are removed from it as ears are
            /// clipped.
            /// </summary>
            public List<int> PointsIndices { get; }
            /// <summary>
            /// Scratch list of positions in the current working ring that fall inside a candidate
            /// ear; it is expected to be empty when Triangulate is entered, and FindSplitPoint
            /// empties it before recursing.
            /// </summary>
            public List<int> PointsInsideTriangle { get;  }
            public void Clear()
            {
                PointsBuffer.Clear();
                Points2DBuffer.Clear();
                PointsIndices.Clear();
                PointsInsideTriangle.Clear();
            }
        }

        public static void Triangulate3DPoints(Data data, IList<IndexTriangle> triangles)
        {
            // Fewer than three points cannot form a triangle. The buffers are then cleared
            // without producing any triangles.
            if (data.PointsBuffer.Count < 3)
            {
                data.Clear();
                return;
            }

            // Expected to fill Points2DBuffer from the 3D points; from here on only the 2D copy is
            // read, so triangle indices refer to its positions.
            LinearAlgebra.Helper.BestProjectionTo2D(data.PointsBuffer, data.Points2DBuffer);

            var points = data.PointsIndices;
            // Position 0 is always kept, and each later point is compared only with the last kept
            // one, so only runs of consecutive equal vertices collapse; e.g. a ring A,A,B,A keeps
            // positions 0,2,3.
            points.Add(0);
            for (int i = 1; i < data.Points2DBuffer.Count; i++)
            {
                // Removes duplicate vertices
                if (!LinearAlgebra.Helper.VectorEqual(data.Points2DBuffer[points[points.Count - 1]], data.Points2DBuffer[i]))
                    points.Add(i);
            }
            // Each Triangulate call either clips one vertex or empties the list through the base
            // case, the colinear exit or a split, and this loop repeats until the list is empty.
            while (points.Count > 0)
            {
                Triangulate(data.Points2DBuffer, points, data.PointsInsideTriangle, triangles);
            }
            // Resets every buffer, including the caller's input, ready for the next run.
            data.Clear();
        }

        /// <summary>
        /// Same flow as Triangulate3DPoints, except that the caller fills Points2DBuffer directly.
        /// </summary>
        public static void Triangulate2DPoints(Data data, IList<IndexTriangle> triangles)
        {
            if (data.Points2DBuffer.Count < 3)
            {
                data.Clear();
                return;
            }

            var pointsInsideTriangle = data.PointsInsideTriangle;
            var points = data.PointsIndices;
            points.Add(0);

            for (int i = 1; i < data.Points2DBuffer.Count; i++)
            {
                // Removes duplicate vertices
                if (!LinearAlgebra.Helper.VectorEqual(data.Points2DBuffer[points[points.Count - 1]], data.Points2DBuffer[i]))
                    points.Add(i);
            }
            // Stops once fewer than three indices remain; any leftover is discarded by data.Clear
            // below.
            while (points.Count > 2)
            {
                Triangulate(data.Points2DBuffer, points, pointsInsideTriangle, triangles);
            }
            data.Clear();
        }

        /// <summary> Performs the ear clipping triangulation algorithm. </summary>
        private static void Triangulate(List<Vector2> originalPoints, List<int> triangulatedPoints, List<int> pointsInsideTriangle,IList<IndexTriangle> triangles)
        {
            // Base case: triangle
            if (triangulatedPoints.Count == 3)
            {
                // Emits the last three vertices in ring order and empties the list, which ends the
                // caller's loop.
                triangles.Add(new IndexTriangle(triangulatedPoints[0], triangulatedPoints[1], triangulatedPoints[2]));
                triangulatedPoints.Clear();
                return;
            }

            // Positions in the variables below index into triangulatedPoints; the "original"
            // variables hold the Points2DBuffer indices stored at those positions.
            int leftMostVertexIndex = 0;
            int leftMostVertexIndex_n1 = 0, leftMostVertexIndex_n2 = 0;
            int originalLeftMostVertexIndex = triangulatedPoints[0];
            int point2OriginalIndex = 0, point3OriginalIndex = 0;
            Vector2 leftMostVertex = originalPoints[originalLeftMostVertexIndex];
            Vector2 point2 = Vector2.Zero, point3 = Vector2.Zero;

            // Finds leftmost vertex
            for (int i = 1; i < triangulatedPoints.Count; i++)
            {
                var vertex = originalPoints[triangulatedPoints[i]];
                // The strict comparison keeps the first vertex on ties in X1; e.g. X1 values 3,1,1
                // choose position 1.
                if (vertex.X1 < leftMostVertex.X1)
                {
                    leftMostVertex = vertex;
                    leftMostVertexIndex = i;
                    originalLeftMostVertexIndex = triangulatedPoints[i];
                }
            }

            // This may move the chosen vertex forward past colinear triples, and it fills in the
            // vertex's next (n1) and previous (n2) neighbours.
            if (!FindLeftMostPoint(originalPoints, triangulatedPoints, ref leftMostVertexIndex, ref leftMostVertexIndex_n1, 
                ref leftMostVertexIndex_n2, ref originalLeftMostVertexIndex, ref point2OriginalIndex, ref point3OriginalIndex, 
                ref leftMostVertex, ref point2, ref point3))
            {
                // Can only happen if all points are colinear
                triangulatedPoints.Clear();
                return;
            }

            // The candidate ear is the chosen vertex together with its next and previous
            // neighbours.
            TriangleMeshIntersectable.TriangleData triangle = new TriangleMeshIntersectable.TriangleData(leftMostVertex, point2, point3);

            // FInds all points inside the triangle
            for (int i = 0; i < triangulatedPoints.Count; i++)
            {
                // The three corners are skipped by position; the equality test below also skips
                // other vertices that repeat a corner's coordinates, which consecutive-duplicate
                // removal leaves in place.
                if (i != leftMostVertexIndex && i != leftMostVertexIndex_n1 && i != leftMostVertexIndex_n2)
                {
                    var point = originalPoints[triangulatedPoints[i]];
                    if (triangle.Intersects(point))
                    {
                        if (!LinearAlgebra.Helper.VectorEqual(triangle.Point1, point) && !LinearAlgebra.Helper.VectorEqual(triangle.Point2, point) && !LinearAlgebra.Helper.VectorEqual(triangle.Point3, point))
                        {
                            pointsInsideTriangle.Add(i);
                        }
                    }
                }
            }

            // There are no points inside the triangle in which case we can
            // clip it off
            if (pointsInsideTriangle.Count == 0)
            {
                // The triangle order is vertex, next, previous; removing only the ear vertex
                // leaves its two neighbours adjacent, so the ring shrinks by one per clip.
                triangles.Add(new IndexTriangle(originalLeftMostVertexIndex, point2OriginalIndex, point3OriginalIndex));
                triangulatedPoints.RemoveAt(leftMostVertexIndex);
                return;
            }

            // There are points inside the triangle. Find the most isolated
            // point from the triangle edges and use that as a split point
            var splitPointIndex = FindSplitPoint(originalPoints, triangulatedPoints, pointsInsideTriangle, point2, point3);
            // The split vertex is a position in triangulatedPoints; both sub-rings start at the
            // ear vertex and end at the split vertex, so they share the diagonal between the two.
            List<int> leftSidePoints;
            GenerateLeftSidePoints(triangulatedPoints, leftMostVertexIndex, splitPointIndex, out leftSidePoints);
            List<int> rightSidePoints;
            GenerateRightSidePoints(triangulatedPoints, leftMostVertexIndex, splitPointIndex, out rightSidePoints);
            // The left side runs first and may remove vertices from triangulatedPoints; the right
            // side finds vertices by value with IndexOf, so shifted positions do not affect it.
            TriangulateLeftSide(originalPoints, triangulatedPoints, pointsInsideTriangle, triangles, leftSidePoints);
            TriangulateRightSide(originalPoints, triangulatedPoints, pointsInsideTriangle, triangles, rightSidePoints);
            // Together the two sub-rings cover the whole ring, so nothing in it remains to
            // triangulate.
            triangulatedPoints.Clear();
        }

        /// <summary>
        /// Tries at most Count vertices in ring order, starting from the chosen one, and returns
        /// true at the first vertex whose neighbours are not colinear with it; the ref outputs then
        /// describe that vertex, and on false the caller discards them.
        /// </summary>
        private static bool FindLeftMostPoint(List<Vector2> originalPoints, List<int> triangulatedPoints, ref int leftMostVertexIndex, ref int leftMostVertexIndex_n1, 
            ref int leftMostVertexIndex_n2, ref int originalLeftMostVertexIndex, ref int point2OriginalIndex, ref int point3OriginalIndex,
            ref Vector2 leftMostVertex, ref Vector2 point2, ref Vector2 point3)
        {
            bool result = false;
            int testedPointsCount = 0;
            while (!result)
            {
                // Find the higher index n1
                leftMostVertexIndex_n1 = GetHigherIndex(triangulatedPoints, leftMostVertexIndex);
                // Find the lower index n2
                leftMostVertexIndex_n2 = GetLowerIndex(triangulatedPoints, leftMostVertexIndex);
                point2OriginalIndex = triangulatedPoints[leftMostVertexIndex_n1];
                point3OriginalIndex = triangulatedPoints[leftMostVertexIndex_n2];
                point2 = originalPoints[point2OriginalIndex];
                point3 = originalPoints[point3OriginalIndex];

                // Check if the points are colinear
                if (LinearAlgebra.Helper.AreColinearPoints(leftMostVertex, point2, point3))
                {
                    // Keep searching for a non colinear point
                    leftMostVertexIndex = leftMostVertexIndex + 1;
                    // Wraps around; e.g. with 5 vertices, position 4 moves to 0.
                    if (leftMostVertexIndex >= triangulatedPoints.Count)
                    {
                        leftMostVertexIndex = 0;
                    }
                    leftMostVertex = originalPoints[triangulatedPoints[leftMostVertexIndex]];
                    originalLeftMostVertexIndex = triangulatedPoints[leftMostVertexIndex];
                    testedPointsCount++;
                }
                else
                {
                    result = true;
                    break;
                }
                if (testedPointsCount == triangulatedPoints.Count)
                {
                    break;
                }
            }
            return result;
        }

        // Get the lower index from the triangulatedPoints list
        private static int GetLowerIndex(List<int> triangulatedPoints, int leftMostVertexIndex)
        {
            // Previous position with wraparound; e.g. for Count 5, position 0 gives 4.
            var index_n2 = leftMostVertexIndex - 1;
            index_n2 = index_n2 >= 0 ? index_n2 : triangulatedPoints.Count + index_n2;
            return index_n2;
        }

        // Get the higher index from the triangulatedPoints list
        private static int GetHigherIndex(List<int> triangulatedPoints, int leftMostVertexIndex)
        {
            // Next position with wraparound; e.g. for Count 5, position 4 gives 0.
            var index_n1 = leftMostVertexIndex + 1;
            index_n1 = index_n1 < triangulatedPoints.Count ? index_n1 : index_n1 - triangulatedPoints.Count;
            return index_n1;
        }

        /// <summary> Finds the most isolated point from the triangle edges. </summary>
        private static int FindSplitPoint(List<Vector2> originalPoints, List<int> points, List<int> pointsInsideTriangle, Vector2 point2, Vector2 point3)
        {
            // v32 runs from point2 toward point3, so the segment query below measures distance to
            // the ear edge joining the two neighbours, which lies opposite the ear vertex.
            Vector2 v32 = point3 - point2; // Vector2 from 3rd to 2nd point
            // Init the max variables with the first point
            int pointIndex = pointsInsideTriangle[0];
            Vector2 maxPoint = originalPoints[points[pointIndex]];
            Vector2 p1 = Helper.LineClosestPoint<Vector2>(maxPoint, point2, v32, LineTypes.Segment);
            // Squared distances skip the square root while keeping the same ordering; on ties the
            // earliest inside point is kept.
            double maxD = p1.DistanceSquared(maxPoint);
            for (int i = 1; i < pointsInsideTriangle.Count; i++)
            {
                int pIndex = pointsInsideTriangle[i];
                var point1 = originalPoints[points[pIndex]];
                var point = Helper.LineClosestPoint<Vector2>(point1, point2, v32, LineTypes.Segment);
                var d = point.DistanceSquared(point1);

                // Found a new most isolated point
                if(d > maxD)
                {
                    pointIndex = pIndex;
                    maxD = d;
                }
            }

            // Emptied here so that nested Triangulate calls start with an empty scratch list; the
            // return value is a position in points, not an original index.
            pointsInsideTriangle.Clear();
            return pointIndex;
        }

        /// <summary> Triangulates the right side of the split triangle. </summary>
        private static void TriangulateRightSide(List<Vector2> originalPoints, List<int> triangulatedPoints, List<int> pointsInsideTriangle, IList<IndexTriangle> triangles, List<int> rightSidePoints)
        {
            // Triangulates the right side
            rightSidePoints.Reverse();
            // After the reversal, the list runs from the split vertex to the ear vertex in the
            // parent's forward order; e.g. entries taken at positions 4,3,2,1 become 1,2,3,4.
            while (rightSidePoints.Count > 0)
            {
                int toRemoveIndex = -1;
                // With three vertices left, the nested call will emit them as the final triangle
                // and clear the sub-list, so this block first locates them in the parent ring by
                // value.
                if (rightSidePoints.Count == 3)
                {
                    // The base case can't remove an invalid point from the main list so instead
                    // we remove it now
                    int l1 = triangulatedPoints.IndexOf(rightSidePoints[0]);
                    int l2 = triangulatedPoints.IndexOf(rightSidePoints[1]);
                    int l3 = triangulatedPoints.IndexOf(rightSidePoints[2]);

                    // t and t2 are the cyclic next and previous positions around one vertex in the
                    // parent ring; a block whose checks match sets the removal position to that
                    // vertex, and later blocks override earlier ones.
                    int t = l1 + 1 < triangulatedPoints.Count ? l1 + 1 : (l1 + 1) - triangulatedPoints.Count;
                    int t2 = l1 - 1 >= 0 ? l1 - 1 : triangulatedPoints.Count + (l1 - 1);

                    if (l3 == t || l3 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemoveIndex = l1;
                        }
                    }

                    t = l2 + 1 < triangulatedPoints.Count ? l2 + 1 : (l2 + 1) - triangulatedPoints.Count;
                    t2 = l2 - 1 >= 0 ? l2 - 1 : triangulatedPoints.Count + (l2 - 1);
                    if (l3 == t || l3 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemoveIndex = l2;
                        }
                    }

                    t = l3 + 1 < triangulatedPoints.Count ? l3 + 1 : (l3 + 1) - triangulatedPoints.Count;
                    t2 = l3 - 1 >= 0 ? l3 - 1 : triangulatedPoints.Count + (l3 - 1);
                    if (l2 == t || l2 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemoveIndex = l3;
                        }
                    }
                }

                // Each call removes at least one entry from rightSidePoints or empties it, which
                // is what ends the loop.
                Triangulate(originalPoints, rightSidePoints, pointsInsideTriangle, triangles);

                if (toRemoveIndex >= 0)
                {
                    // The parent ring has not changed since the lookup, because the nested call
                    // works only on the sub-list, so the stored position is still valid.
                    triangulatedPoints.RemoveAt(toRemoveIndex);
                }
            }
        }

        /// <summary> Triangulates the left side of the split triangle. </summary>
        private static void TriangulateLeftSide(List<Vector2> originalPoints, List<int> triangulatedPoints, List<int> pointsInsideTriangle, IList<IndexTriangle> triangles, List<int> leftSidePoints)
        {
            // Triangulates the left side
            while (leftSidePoints.Count > 0)
            {
                // Mirrors TriangulateRightSide without the reversal, because this list already
                // follows the parent ring's forward order.
                int toRemove = -1;
                if (leftSidePoints.Count == 3)
                {
                    // The base cases can't remove an invalid point from the main list so instead
                    // we remove it now
                    int l1 = triangulatedPoints.IndexOf(leftSidePoints[0]);
                    int l2 = triangulatedPoints.IndexOf(leftSidePoints[1]);
                    int l3 = triangulatedPoints.IndexOf(leftSidePoints[2]);

                    int t = l1 + 1 < triangulatedPoints.Count ? l1 + 1 : (l1 + 1) - triangulatedPoints.Count;
                    int t2 = l1 - 1 >= 0 ? l1 - 1 : triangulatedPoints.Count + (l1 - 1);

                    if (l3 == t || l3 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemove = l1;
                        }
                    }

                    t = l2 + 1 < triangulatedPoints.Count ? l2 + 1 : (l2 + 1) - triangulatedPoints.Count;
                    t2 = l2 - 1 >= 0 ? l2 - 1 : triangulatedPoints.Count + (l2 - 1);
                    if (l3 == t || l3 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemove = l2;
                        }
                    }

                    t = l3 + 1 < triangulatedPoints.Count ? l3 + 1 : (l3 + 1) - triangulatedPoints.Count;
                    t2 = l3 - 1 >= 0 ? l3 - 1 : triangulatedPoints.Count + (l3 - 1);
                    if (l2 == t || l2 == t2)
                    {
                        if (l1 == t || l1 == t2)
                        {
                            toRemove = l3;
                        }
                    }
                }
                Triangulate(originalPoints, leftSidePoints, pointsInsideTriangle, triangles);
                if (toRemove >= 0)
                {
                    triangulatedPoints.RemoveAt(toRemove);
                }
            }
        }

        /// <summary> Generates a list containing the required vertices in the right side of the polygon. </summary>
        private static void GenerateRightSidePoints(List<int> triangulatedPoints, int index, int splitPointIndex, out List<int> rightSidePoints)
        {
            // Walks backward with wraparound from the ear vertex, collecting entries up to and
            // including the split position; e.g. Count 6, ear 4 and split 1 give the entries at
            // 4,3,2,1.
            rightSidePoints = new List<int>();

            do
            {
                rightSidePoints.Add(triangulatedPoints[index--]);

                if (index == -1)
                {
                    // When the split is at position 0, the walk ends there instead of wrapping.
                    if (index == splitPointIndex - 1)
                        break;
                    index = triangulatedPoints.Count - 1;
                }
            } while (index != splitPointIndex - 1);
        }

        /// <summary> Generates a list containing the required vertices in the left side of the polygon. </summary>
        private static void GenerateLeftSidePoints(List<int> triangulatedPoints, int index, int splitPointIndex, out List<int> leftSidePoints)
        {
            // Walks forward with wraparound from the ear vertex through the split position; e.g.
            // Count 6, ear 4 and split 1 give the entries at 4,5,0,1.
            leftSidePoints = new List<int>();

            do
            {
                leftSidePoints.Add(triangulatedPoints[index++]);

                if (index == triangulatedPoints.Count)
                {
                    // When the split is at the last position, the walk ends there instead of
                    // wrapping to 0.
                    if (index == splitPointIndex + 1)
                        break;
                    index = 0;
                }
            } while (index != splitPointIndex + 1);
        }
    }
}
