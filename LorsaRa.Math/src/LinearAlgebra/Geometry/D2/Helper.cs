/*
 * Two-dimensional geometry helpers. They test the orientation and convexity of point lists, build
 * and cache meshes, split and clip polygon meshes, recognise rectangles, and compute texture
 * coordinates and bounding boxes. Each GetXMesh method looks in MeshCache under a key made from
 * the meshable, the parameters' ValueHash and the mesh type. On a miss it calls ToX, which builds
 * an empty mesh with CreateXMesh and has the meshable fill it; ApplyTransformation(false) then
 * runs before the optional cache insert. The polygon intersection methods reject meshes that still
 * carry a transformation. The bounding box methods use a NaN min corner to mean "nothing seen
 * yet".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D2
{
	public static class Helper
	{
		/// <summary>
		/// Sums (x1 - x0) * (y1 + y0) over every edge, starting from the last point so the closing
		/// edge is included. For the square (0,0),(1,0),(1,1),(0,1) only the top edge contributes,
		/// (0 - 1) * (1 + 1) = -2, so the result is false.
		/// </summary>
		public static bool IsClockwise(this IList<Vector2> points)
		{
			var sum = 0.0;
			var p1 = points[points.Count-1];
			for (int i = 0; i < points.Count; i++)
			{
				var p2 = p1;
				p1 = points[i];
				sum += (p1.X1 - p2.X1) * (p1.X2 + p2.X2);
			}

			// Sums within 1E-12 of zero, meaning degenerate or zero-area input, also return false,
			// the same answer as counterclockwise.
			if(sum < -1E-12)
				return false;
			if (sum > 1E-12)
				return true;
			return false;
		}

		/// <summary>
		/// The first loop skips collinear triples and stops at the first turn whose cross product
		/// is not near zero, leaving i on the following triple. The second loop requires every
		/// later non-collinear turn to have that same sign. Indices wrap modulo the count, so the
		/// closing turns are checked too.
		/// </summary>
		public static bool IsPolygonConvex(this IList<Vector2> polygonPoints, double tolerance = 1E-9)
		{
			var numPoints = polygonPoints.Count;
			double cross;
			int i = 0;
			do
			{
				var current = polygonPoints[i];
				var next = polygonPoints[(i + 1) % numPoints];
				var afterNext = polygonPoints[(i + 2) % numPoints];

				var v1 = next - current;
				var v2 = afterNext - next;
				cross = v1.X1 * v2.X2 - v1.X2 * v2.X1;

				i++;
			} while(cross.Equal0(tolerance) && i < numPoints);

			// If every triple was collinear, i has reached numPoints, so the second loop does
			// nothing and the result is true.
			var initialSign = cross > 0;
			for (; i < numPoints; i++)
			{
				var current = polygonPoints[i];
				var next = polygonPoints[(i + 1) % numPoints];
				var afterNext = polygonPoints[(i + 2) % numPoints];

				var v1 = next - current;
				var v2 = afterNext - next;
				cross = v1.X1 * v2.X2 - v1.X2 * v2.X1;

				if(!cross.Equal0(tolerance))
				{
					if (initialSign != cross > 0)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Point channels come from RequiredCurveChannels and index channels from the parameters.
		/// The capacity arguments only size the backing storage.
		/// </summary>
		public static PolylineMesh CreatePolylineMesh(ICurveMeshParameters<Vector2> parameters, int pointsCapacity = 0, int indicesCapacity = 0)
		{
			var channels = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePointsChannels<Vector2>(parameters.RequiredCurveChannels, pointsCapacity);
			var indices = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePolylineChildrenChannels<Vector2>(parameters, indicesCapacity);
			return new PolylineMesh(channels, indices);
		}

		/// <summary>
		/// The point channels here also come from RequiredCurveChannels, even though the parameters
		/// are surface parameters.
		/// </summary>
		public static PolylineMesh CreatePolylineMesh(ISurfaceMeshParameters<Vector2> parameters, int pointsCapacity = 0, int indicesCapacity = 0)
		{
			var channels = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePointsChannels<Vector2>(parameters.RequiredCurveChannels, pointsCapacity);
			var indices = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePolylineChildrenChannels<Vector2>(parameters, indicesCapacity);
			return new PolylineMesh(channels, indices);
		}

		public static TriangleMesh CreateTriangleMesh(ISurfaceMeshParameters<Vector2> parameters, int pointsCapacity = 0, int indicesCapacity = 0)
		{
			var channels = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePointsChannels<Vector2>(parameters.RequiredSurfaceChannels, pointsCapacity);
			var indices = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreateTriangleChildrenChannels<Vector2>(parameters.RequiredSurfaceChannels, indicesCapacity);
			return new TriangleMesh(channels, indices);
		}

		public static PolygonMesh CreatePolygonMesh(ISurfaceMeshParameters<Vector2> parameters, int pointsCapacity = 0, int indicesCapacity = 0)
		{
			var channels = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePointsChannels<Vector2>(parameters.RequiredSurfaceChannels, pointsCapacity);
			var indices = LorsaRa.Math.LinearAlgebra.Geometry.Helper.CreatePolygonChildrenChannels<Vector2>(parameters.RequiredSurfaceChannels, indicesCapacity);
			return new PolygonMesh(channels, indices);
		}

		/// <summary>
		/// With null parameters and a PolylineMesh source, the result is a direct copy instead of a
		/// meshing call. The points are copied, each child's indices go into a new array so the
		/// copy shares no index storage, and the transformation is carried over. In every other
		/// case the meshable fills the new mesh itself, with parameters passed as given.
		/// </summary>
		public static PolylineMesh ToPolylines(this IMeshable<ICurveMeshParameters<Vector2>, Vector2> meshable, ICurveMeshParameters<Vector2> parameters)
		{
			var toReturn = parameters == null ? new PolylineMesh(new List<Vector2>(), new List<IndexPolyline>()) : CreatePolylineMesh(parameters);
			if (toReturn.Points is List<Vector2> points && toReturn.ChildrenIndexes is List<IndexPolyline> polylines && parameters == null && meshable is PolylineMesh polyline)
			{
				points.AddRange(polyline.Points);
				foreach (var child in polyline.ChildrenIndexes)
				{
					toReturn.ChildrenIndexes.Add(new IndexPolyline(child.Data.ToArray()));
				}

				toReturn.Transformation = polyline.Transformation;
			}
			else
			{
				meshable.Mesh(toReturn, parameters);
			}

			return toReturn;
		}

		public static PolylineMesh ToPolylines(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters)
		{
			var toReturn = CreatePolylineMesh(parameters);
			meshable.Mesh(toReturn, parameters);
			return toReturn;
		}

		public static TriangleMesh ToTriangles(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters)
		{
			var toReturn = CreateTriangleMesh(parameters);
			meshable.Mesh(toReturn, parameters);
			return toReturn;
		}

		public static PolygonMesh ToPolygons(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters)
		{
			var toReturn = CreatePolygonMesh(parameters);
			meshable.Mesh(toReturn, parameters);
			return toReturn;
		}

		/// <summary>
		/// Calls ApplyTransformation(false) on a freshly built mesh before caching it. With
		/// canAddValueToCache false, the mesh is returned but not stored, so the next call builds
		/// it again.
		/// </summary>
		public static TriangleMesh GetTriangleMesh(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters, bool canAddValueToCache)
		{
			var meshKey = MeshCache<TriangleMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(TriangleMesh));
			var toReturn = MeshCache<TriangleMesh>.Instance.GetCachedMesh(meshKey);
			if (toReturn == null)
			{
				toReturn = meshable.ToTriangles(parameters);
				toReturn.ApplyTransformation(false);
				if(canAddValueToCache)
					MeshCache<TriangleMesh>.Instance.Add(meshKey, toReturn);
			}
			return toReturn;
		}
		public static PolygonMesh GetPolygonMesh(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters, bool canAddValueToCache)
		{
			var meshKey = MeshCache<PolygonMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(PolygonMesh));
			var toReturn = MeshCache<PolygonMesh>.Instance.GetCachedMesh(meshKey);
			if (toReturn == null)
			{
				toReturn = meshable.ToPolygons(parameters);
				toReturn.ApplyTransformation(false);
				if(canAddValueToCache)
					MeshCache<PolygonMesh>.Instance.Add(meshKey, toReturn);
			}
			return toReturn;
		}

		public static PolylineMesh GetPolylineMesh(this IMeshable<ISurfaceMeshParameters<Vector2>, Vector2> meshable, ISurfaceMeshParameters<Vector2> parameters, bool canAddValueToCache)
		{
			var meshKey = MeshCache<PolylineMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(PolylineMesh));
			var toReturn = MeshCache<PolylineMesh>.Instance.GetCachedMesh(meshKey);
			if (toReturn == null)
			{
				toReturn = meshable.ToPolylines(parameters);
				toReturn.ApplyTransformation(false);
				if(canAddValueToCache)
					MeshCache<PolylineMesh>.Instance.Add(meshKey, toReturn);
			}
			return toReturn;
		}

		public static PolylineMesh GetPolylineMesh(this IMeshable<ICurveMeshParameters<Vector2>, Vector2> meshable, ICurveMeshParameters<Vector2> parameters, bool canAddValueToCache)
		{
			var meshKey = MeshCache<PolylineMesh>.CreateMeshKey(meshable, parameters.ValueHash, typeof(PolylineMesh));
			var toReturn = MeshCache<PolylineMesh>.Instance.GetCachedMesh(meshKey);
			if (toReturn == null)
			{
				toReturn = meshable.ToPolylines(parameters);
				toReturn.ApplyTransformation(false);
				if(canAddValueToCache)
					MeshCache<PolylineMesh>.Instance.Add(meshKey, toReturn);
			}

			return toReturn;
		}

		/// <summary>
		/// Every child of m1 whose bounding box overlaps children of m2 (found through m2's BVH) is
		/// cut against each candidate. m1 children are split at once. The cuts each m2 child
		/// receives are collected and applied after the loop.
		/// </summary>
		public static void IntersectPolygonPolygon(PolygonMesh m1, PolygonMesh m2, MeshIntersectionContext<Vector2> context, double tolerance)
		{
			if(m1.HasTransformation || m2.HasTransformation)
				throw new ArgumentException("Transformation should be applied on input meshes before calling this function.");

			context.Clear();

			// These lists are borrowed from the context, cleared after each use and handed back at
			// the end.
			var points = context.RequestValuesList();
			var points2 = context.RequestValuesList();

            var childrenCount1 = m1.ChildrenIndexes.Count;
			var childrenCount2 = m2.ChildrenIndexes.Count;
			// One list of cut tuples per m2 child, left null until that child receives a cut.
			var discardedPolys2 = new List<PointTuple<Vector2>>[childrenCount2];
			var childrenIntersectables = context.RequestIntList();
			for (int i = 0; i < childrenCount1; i++)
			{
				Vector2 min, max;
				m1.Points.MinMaxCoordinates(m1.ChildrenIndexes[i], out min, out max);

				context.Constraints.Clear();
				m1.ChildrenIndexes[i].GetValues(m1.Points, points);
				childrenIntersectables.Clear();
				m2.BVH.AddIntersectables(childrenIntersectables, ref min, ref max, tolerance);
				foreach (var idx in childrenIntersectables)
				{
					m2.ChildrenIndexes[idx].GetValues(m2.Points, points2);
					// Remembering the count lets the code tell which constraints this pair of
					// polygons added.
					var nIdsBeforeIter = context.Constraints.Count;
					Polygon.IntersectionCuts(points, points2, tolerance, context.Constraints, context);
					points2.Clear();

					// there are new cuts
					if (nIdsBeforeIter < context.Constraints.Count)
					{
						var disIdx = discardedPolys2[idx];
						if(disIdx == null)
							disIdx = discardedPolys2[idx] = new List<PointTuple<Vector2>>(context.Constraints.Count);

						// If nothing was there before, every constraint came from this pair, so
						// they are copied in one call.
						if(nIdsBeforeIter == 0)
							disIdx.AddRange(context.Constraints);
						else
						{
							for (int j = nIdsBeforeIter; j < context.Constraints.Count; j++)
							{
								disIdx.Add(context.Constraints[j]);
							}
						}
					}
				}

				points.Clear();
				if (context.Constraints.Count > 0)
				{
					context.Triangulation.Clear();
					m1.SplitPolygon(context, i, context.Constraints,  true,false, 1E-6);
					// Stepping i back and shrinking the count makes the loop examine whatever
					// child now sits at i. It also stops the loop before reaching children beyond
					// the reduced count.
					i--;
					childrenCount1--;
				}
			}

			for (int i = 0; i < childrenCount2; i++)
			{
				if (!discardedPolys2[i].IsNullOrEmpty())
				{
					context.Triangulation.Clear();
					m2.SplitPolygon(context, i, discardedPolys2[i], false,false, 1E-6);
					// This loop adds indices in ascending order. Reversing them below removes the
					// highest first, so the lower indices stay valid.
					context.DeletedIndices.Add(i);
				}
			}

			foreach (var i in context.DeletedIndices.Reverse())
			{
				m2.RemoveChild(i);
			}

			// The children of both meshes have changed, so anything cached from them is
			// invalidated.
			m1.InvalidateCachedValues();
			m2.InvalidateCachedValues();

			context.RecycleValuesList(points);
			context.RecycleValuesList(points2);
			context.RecycleIntList(childrenIntersectables);
		}

		/// <summary>
		/// Needs a mesh without a transformation and at least three polygon points. The actual
		/// splitting is done by SplitPolygon2 on child 0.
		/// </summary>
		public static void IntersectPolygonPolygon(PolygonMesh mesh, IList<Vector2> polygonPoints, MeshIntersectionContext<Vector2> context)
		{
			if(mesh.HasTransformation)
				throw new ArgumentException("Transformation should be applied on input meshes before calling this function.");
			if (polygonPoints == null || polygonPoints.Count < 3)
				throw new ArgumentException("Not enough polygon points.");

			context.Clear();
			mesh.SplitPolygon2(context, 0, polygonPoints,  true,false);
		}

		public static void AddIntersectionPointsToMesh(PolylineMesh mesh, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, double tolerance)
		{
			// The line is moved into the mesh's untransformed frame, so the inserted points match
			// the stored coordinates.
			if (mesh.Transformation != null)
				mesh.InverseTransformation!.TransformLine(ref lineStart, ref lineDirection);

			var squaredTol = tolerance * tolerance;
			for (int j = 0; j < mesh.ChildrenCount; j++)
			{
				var iPoly = mesh.ChildrenIndexes[j];
				for (var i = 0; i < iPoly.Count - 1; ++i)
				{
					int i1 = iPoly[i];
					int i2 = iPoly[i+1];
					
					var x = Vector2.Zero;
					var p1 = mesh.Points[i1];
					var p2 = mesh.Points[i2];
					var p12 = p2 - p1;
					// Each segment from index i to index i+1 is intersected with the line.
					// Comparing squared distances with tolerance² avoids square roots.
					if (Line.LinesIntersectionPoint(p1,p12, LineTypes.Segment, lineStart,lineDirection, lineType, tolerance, ref x))
					{
						// Intersections within tolerance of either endpoint are ignored, so
						// existing vertices are not duplicated.
						if (!(x.DistanceSquared(p1) < squaredTol) && !(x.DistanceSquared(p2) < squaredTol))
						{
							mesh.Points.Add(x);
							iPoly.Data.Insert(i+1, mesh.Points.Count - 1);
							// After an insert, the extra increment skips the new half-segment. For
							// example, [a, b] becomes [a, k, b] and the loop moves on to b's next
							// segment.
							i++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every child whose vertices all lie inside the surface. Containment is tested
		/// once per point and then looked up by index.
		/// </summary>
		public static void DoSubtract(this PolygonMesh mesh, IIntersectable<Vector2> surface, double tolerance = 1E-6)
		{
			var removeIdx = new List<int>();
			var containments = mesh.Points.Select(p => surface.SurfaceContains(p, tolerance)).ToArray();
			// Going from last to first stores the indices in descending order, so each removal
			// leaves the remaining indices valid.
			for (var i = mesh.ChildrenIndexes.Count - 1; i >= 0; i--)
			{
				if (mesh.ChildrenIndexes[i].All(x => containments[x]))
					removeIdx.Add(i);
			}

			foreach (var i in removeIdx)
			{
				mesh.RemoveChild(i);
			}
		}

		/// <summary>
		/// Removes children with any vertex outside the surface. A fully inside child is also
		/// removed when its geometric center satisfies CurveContains. The reverse loop makes the
		/// removals run from the highest index down.
		/// </summary>
		public static void DoIntersect(this PolygonMesh mesh, IIntersectable<Vector2> surface)
		{
			var removeIdx = new List<int>();
			var points = new List<Vector2>();
			var containments = mesh.Points.Select(p => surface.SurfaceContains(p, 1E-6)).ToArray();
			for (var i = mesh.ChildrenIndexes.Count - 1; i >= 0; i--)
			{
				var child = mesh.ChildrenIndexes[i];
				if (child.Any(x => !containments[x]))
				{
					removeIdx.Add(i);
				}
				else
				{
					child.GetValues(mesh.Points, points);
					if (surface.CurveContains(points.GeometricCenter(), 1E-6))
						removeIdx.Add(i);
					points.Clear();
				}
			}

			foreach (var i in removeIdx)
			{
				mesh.RemoveChild(i);
			}
		}

		/// <summary>
		/// Four points form a rectangle when both diagonals have the same length and share a
		/// midpoint. For (0,0),(2,0),(2,1),(0,1), both squared diagonals are 5 and both midpoints
		/// are (1,0.5), giving width 2 and height 1.
		/// </summary>
		public static Rectangle? PolygonPointsToRectangle(IList<Vector2> points,
			GeometryWithBorderModes mode,double tolerance)
		{
			if (points.Count != 4)
				return null;
			if (!points[0].DistanceSquared(points[2]).Equal(points[1].DistanceSquared(points[3]), tolerance))
				return null;

			var c1 = (points[0] + points[2]) * 0.5;
			var c2 = (points[1] + points[3]) * 0.5;
			if (!c1.VectorEqual(c2, tolerance))
				return null;

			// Width is edge 0→1 and height is edge 1→2.
			var rectangle = new Rectangle(points[0].Distance(points[1]), points[1].Distance(points[2]));
			var transform = new MatrixD2();
			// The rows hold the unit edge directions and then the center with a 1. For the example
			// above they are (1,0,0), (0,1,0) and (1,0.5,1).
			transform.R1 = new Vector3((points[1] - points[0]).Normalized,0.0);
			transform.R2 = new Vector3((points[2] - points[1]).Normalized,0.0);
			transform.R3 = new Vector3(c1,1.0);
			rectangle.Transformation = transform;
			return rectangle;
		}

		/// <summary>
		/// Does nothing unless the mesh has a "TextureCoordinates" channel. The coordinates are
		/// appended, so points must be passed in the same order they were added to the mesh.
		/// </summary>
		public static void GenerateTextureCoordinates(this IMesh<Vector2> mesh, IList<Vector2> points, Vector2 min,
			Vector2 max)
		{
			var textureCoordinates = mesh.PointsChannel<Vector2>("TextureCoordinates")?.Data;
			if (textureCoordinates == null)
				return;

			var width = max.X1 - min.X1;
			var height = max.X2 - min.X2;
			foreach (var point in points)
			{
				// X maps min to 0 and max to 1, while Y maps min to 0 and max to -1. With min
				// (0,0) and max (4,2), the point (2,1) becomes (0.5,-0.5).
				textureCoordinates.Add(new Vector2((point.X1 - min.X1) / width, (point.X2 - min.X2) / (-height)));
			}
		}

		/// <summary>
		/// Both corners start as NaN. If the geometry grows nothing, the min corner stays NaN and
		/// null is returned.
		/// </summary>
		public static BoundingBox CreateBoundingBox(this IGeometry<Vector2> geometry,
			ITransformation<Vector2, double>? transformation = null)
		{
			var minCorner = Vector2.NaN;
			var maxCorner = Vector2.NaN;
			geometry.GrowBoundingBox(ref minCorner,ref maxCorner, transformation);
			if (minCorner.IsNaN())
				return null;
			return new BoundingBox() {MinCorner = minCorner, MaxCorner = maxCorner};
		}

		public static void Grow(this Vector2 point, ref Vector2 minCorner, ref Vector2 maxCorner)
		{
			// The first point seeds both corners, so later comparisons never involve NaN.
			if (minCorner.IsNaN())
			{
				minCorner = maxCorner = point;
				return;
			}

			Vector2.Max(ref maxCorner, point);
			Vector2.Min(ref minCorner, point);
		}

		public static void Grow(this IList<Vector2> points, ref Vector2 minCorner, ref Vector2 maxCorner,
			ITransformation<Vector2, double>? transformation)
		{
			// An empty list leaves the corners untouched, including an unseeded NaN state.
			if (points.Count == 0)
				return;
			if (minCorner.IsNaN())
			{
				// Seeding from the first point, transformed when needed, gives UpdateMinMax real
				// values to compare against. That point is seen again in the loop, which changes
				// nothing.
				if (transformation != null)
					minCorner = maxCorner = transformation.TransformPoint(points[0]);
				else
					minCorner = maxCorner = points[0];
			}

			if (transformation == null)
			{
				for (int i = 0; i < points.Count; i++)
				{
					UpdateMinMax(ref minCorner, ref maxCorner, points[i]);
				}

				return;
			}

			var transform = transformation.ToMatrixD2();
			// Affine transforms take the matrix fast path. Any other transform goes through
			// TransformPoint for each point.
			if (transform.IsAffine)
			{
				for (int i = 0; i < points.Count; i++)
				{
					var point = points[i];
					transform.TransformPointWithAffineMatrix(ref point);
					UpdateMinMax(ref minCorner, ref maxCorner, point);
				}
			}
			else
			{
				for (int i = 0; i < points.Count; i++)
				{
					UpdateMinMax(ref minCorner, ref maxCorner, transformation.TransformPoint(points[i]));
				}
			}
		}

		/// <summary>
		/// Updates each axis on its own, so the corners can come from different points.
		/// </summary>
		private static void UpdateMinMax(ref Vector2 minCorner, ref Vector2 maxCorner, Vector2 point)
		{
			if (point.X1 < minCorner.X1)
				minCorner.X1 = point.X1;
			if (point.X1 > maxCorner.X1)
				maxCorner.X1 = point.X1;
			if (point.X2 < minCorner.X2)
				minCorner.X2 = point.X2;
			if (point.X2 > maxCorner.X2)
				maxCorner.X2 = point.X2;
		}
	}
}
