/*
 * Specializes the generic bounding volume hierarchy to Vector3 boxes and answers queries against
 * it: planes, frustum, box, line, point and a custom box predicate. Every query walks down from
 * Root the same way. It tests each child's MinCorner/MaxCorner box and descends only into children
 * that pass, then tests the node's own items. Those items keep their boxes in _boxes and their
 * values in _data at the same indices, from DataStartIndex for DataCount entries. Matches are
 * appended depth-first, children before a node's own items, and the root's own box is never
 * tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
	public class BoundingVolumeHierarchy<G> : Geometry.BoundingVolumeHierarchy<G, Vector3>
	{
		public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<Vector3>> boundings) : base(data, boundings)
		{
		}

		public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<Vector3>> boundings, int maxInBounding) : base(data, boundings, maxInBounding)
		{
		}

		public BoundingVolumeHierarchy(IList<G> data, IList<PointTuple<Vector3>> boundings, Predicate<Node> splitNodePredicate) : base(data, boundings, splitNodePredicate)
		{
		}

		/// <summary>
		/// Returns a new list instead of filling a caller's buffer.
		/// </summary>
		public IEnumerable<G> Intersectables(Plane[] planes, double tolerance)
		{
			double toleranceSquared = tolerance * tolerance;
			// A box is dropped when some plane has its center more than tolerance behind it, with
			// the squared distance above the squared half-diagonal plus tolerance squared. For the
			// box (0,0,0)-(2,2,2) the center is (1,1,1) and the squared limit is 3 + tolerance². A
			// plane that puts the center at -1.5 keeps the box (2.25 <= 3), and one at -2 culls it
			// (4 > 3).
			Predicate<PointTuple<Vector3>> nodePredicate = bb =>
			{
				Vector3 dir = (bb.Point2 - bb.Point1) / 2;
				Vector3 position = bb.Point1 + dir;
				double maximalDistanceSquared = dir.NormSquared + toleranceSquared;
				return planes.All(plane =>
				{
					double d = plane.PointDistance(position);
					return d >= -tolerance || d * d <= maximalDistanceSquared;
				});
			};
			List<G> buffer = new List<G>();
			AddIntersectables(Root, buffer, nodePredicate);
			return buffer;
		}

		public void AddIntersectables(IList<G> buffer, Frustum frustum, double tolerance)
		{
			AddIntersectables(Root, buffer, frustum, tolerance);
		}

		public override void AddIntersectables(IList<G> buffer, ref Vector3 minCorner, ref Vector3 maxCorner, double tolerance)
		{
			AddIntersectables(Root, buffer, minCorner, maxCorner, tolerance);
		}

		public override void AddIntersectables(IList<G> buffer, IBoundingBox<Vector3> bounding, double tolerance)
		{
			AddIntersectables(Root, buffer, bounding.MinCorner, bounding.MaxCorner, tolerance);
		}

		public override void AddIntersectables(IList<G> buffer, ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, double tolerance)
		{
			AddIntersectables(Root, buffer, ref lineStart, ref lineDirection, lineType, tolerance);
		}

		public override void AddIntersectables(IList<G> buffer, ref Vector3 point, double tolerance)
		{
			AddIntersectables(Root, buffer, ref point, tolerance);
		}

		/// <summary>
		/// The predicate gets each child box and each item box as a (min, max) corner pair.
		/// </summary>
		public override void AddIntersectables(IList<G> buffer, Predicate<PointTuple<Vector3>> predicate)
		{
			if (Root != null)
			{
				AddIntersectables(Root, buffer, predicate);
			}
		}

		/// <summary>
		/// Returns true as soon as an item whose box the line hits also satisfies predicate, which
		/// skips the rest of the tree. Returns false if no item does.
		/// </summary>
		public override bool Intersects(Predicate<G> predicate, ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, double tolerance)
		{
			return AddIntersectables(Root, predicate, ref lineStart, ref lineDirection, lineType, tolerance);
		}

		/// <summary>
		/// Sets the node box to the component-wise minimum of its items' Point1 and the maximum of
		/// their Point2, seeded from the first item. Items (0,2,1)-(1,3,2) and (-1,0,4)-(0,1,5)
		/// give (-1,0,1)-(1,3,5). A node with no items returns early and keeps its corners.
		/// </summary>
		protected override void UpdateBoundingFromBoxes(Node node)
		{
			if (node.DataCount == 0)
			{
				return;
			}
			node.MinCorner = _boxes[node.DataStartIndex].Point1;
			node.MaxCorner = _boxes[node.DataStartIndex].Point2;
			for (int i = 1; i < node.DataCount; i++)
			{
				ref PointTuple<Vector3> bounds = ref _boxes[i + node.DataStartIndex];
				if (bounds.Point1.X1 < node.MinCorner.X1)
				{
					node.MinCorner.X1 = bounds.Point1.X1;
				}
				if (bounds.Point1.X2 < node.MinCorner.X2)
				{
					node.MinCorner.X2 = bounds.Point1.X2;
				}
				if (bounds.Point1.X3 < node.MinCorner.X3)
				{
					node.MinCorner.X3 = bounds.Point1.X3;
				}
				if (bounds.Point2.X1 > node.MaxCorner.X1)
				{
					node.MaxCorner.X1 = bounds.Point2.X1;
				}
				if (bounds.Point2.X2 > node.MaxCorner.X2)
				{
					node.MaxCorner.X2 = bounds.Point2.X2;
				}
				if (bounds.Point2.X3 > node.MaxCorner.X3)
				{
					node.MaxCorner.X3 = bounds.Point2.X3;
				}
			}
		}

		/// <summary>
		/// Keeps nodes and items whose box BoundingBox.Intersects reports within tolerance of the
		/// point.
		/// </summary>
		private void AddIntersectables(Node node, IList<G> buffer, ref Vector3 point, double tolerance)
		{
			if (node.Left != null && BoundingBox.Intersects(node.Left.MinCorner, node.Left.MaxCorner, point, tolerance))
			{
				AddIntersectables(node.Left, buffer, ref point, tolerance);
			}
			if (node.Right != null && BoundingBox.Intersects(node.Right.MinCorner, node.Right.MaxCorner, point, tolerance))
			{
				AddIntersectables(node.Right, buffer, ref point, tolerance);
			}
			for (int i = 0; i < node.DataCount; i++)
			{
				ref PointTuple<Vector3> bb = ref _boxes[i + node.DataStartIndex];
				if (BoundingBox.Intersects(bb.Point1, bb.Point2, point, tolerance))
				{
					buffer.Add(_data[node.DataStartIndex + i]);
				}
			}
		}

		/// <summary>
		/// The same walk for a line of the given LineTypes, testing each box with
		/// BoundingBox.Intersects.
		/// </summary>
		private void AddIntersectables(Node node, IList<G> buffer, ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, double tolerance)
		{
			if (node.Left != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Left.MinCorner, ref node.Left.MaxCorner, tolerance))
			{
				AddIntersectables(node.Left, buffer, ref lineStart, ref lineDirection, lineType, tolerance);
			}
			if (node.Right != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Right.MinCorner, ref node.Right.MaxCorner, tolerance))
			{
				AddIntersectables(node.Right, buffer, ref lineStart, ref lineDirection, lineType, tolerance);
			}
			for (int i = 0; i < node.DataCount; i++)
			{
				ref PointTuple<Vector3> bb = ref _boxes[node.DataStartIndex + i];
				if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref bb.Point1, ref bb.Point2, tolerance))
				{
					buffer.Add(_data[node.DataStartIndex + i]);
				}
			}
		}

		/// <summary>
		/// The left subtree is searched fully before the right, and both before the node's own
		/// items, so the first match in that order ends the search.
		/// </summary>
		private bool AddIntersectables(Node node, Predicate<G> predicate, ref Vector3 lineStart, ref Vector3 lineDirection, LineTypes lineType, double tolerance)
		{
			if (node.Left != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Left.MinCorner, ref node.Left.MaxCorner, tolerance))
			{
				if (AddIntersectables(node.Left, predicate, ref lineStart, ref lineDirection, lineType, tolerance))
				{
					return true;
				}
			}
			if (node.Right != null && BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref node.Right.MinCorner, ref node.Right.MaxCorner, tolerance))
			{
				if (AddIntersectables(node.Right, predicate, ref lineStart, ref lineDirection, lineType, tolerance))
				{
					return true;
				}
			}
			for (int i = 0; i < node.DataCount; i++)
			{
				PointTuple<Vector3> bb = _boxes[node.DataStartIndex + i];
				if (BoundingBox.Intersects(ref lineStart, ref lineDirection, lineType, ref bb.Point1, ref bb.Point2, tolerance))
				{
					if (predicate(_data[node.DataStartIndex + i]))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A node or item is kept when its box overlaps the query box within tolerance, as
		/// BoundingBox.Intersects reports.
		/// </summary>
		private void AddIntersectables(Node node, IList<G> buffer, Vector3 minCorner, Vector3 maxCorner, double tolerance)
		{
			if (node.Left != null && BoundingBox.Intersects(minCorner, maxCorner, node.Left.MinCorner, node.Left.MaxCorner, tolerance))
			{
				AddIntersectables(node.Left, buffer, minCorner, maxCorner, tolerance);
			}
			if (node.Right != null && BoundingBox.Intersects(minCorner, maxCorner, node.Right.MinCorner, node.Right.MaxCorner, tolerance))
			{
				AddIntersectables(node.Right, buffer, minCorner, maxCorner, tolerance);
			}
			for (int i = 0; i < node.DataCount; i++)
			{
				PointTuple<Vector3> bb = _boxes[i + node.DataStartIndex];
				if (BoundingBox.Intersects(bb.Point1, bb.Point2, minCorner, maxCorner, tolerance))
				{
					buffer.Add(_data[node.DataStartIndex + i]);
				}
			}
		}

		/// <summary>
		/// Child boxes are wrapped as new PointTuple corner pairs, while item boxes are passed
		/// straight from _boxes.
		/// </summary>
		private void AddIntersectables(Node node, IList<G> buffer, Predicate<PointTuple<Vector3>> predicate)
		{
			if (node.Left != null && predicate(new PointTuple<Vector3>(node.Left.MinCorner, node.Left.MaxCorner)))
			{
				AddIntersectables(node.Left, buffer, predicate);
			}
			if (node.Right != null && predicate(new PointTuple<Vector3>(node.Right.MinCorner, node.Right.MaxCorner)))
			{
				AddIntersectables(node.Right, buffer, predicate);
			}
			for (int i = 0; i < node.DataCount; i++)
			{

				if (predicate(_boxes[node.DataStartIndex + i]))
				{
					buffer.Add(_data[node.DataStartIndex + i]);
				}
			}
		}

		/// <summary>
		/// Nodes and items are kept only when frustum.Contains accepts their box within tolerance.
		/// </summary>
		private void AddIntersectables(Node node, IList<G> buffer, Frustum frustum, double tolerance)
		{
			if (node.Left != null && frustum.Contains(node.Left.MinCorner, node.Left.MaxCorner, tolerance))
			{
				AddIntersectables(node.Left, buffer, frustum, tolerance);
			}
			if (node.Right != null && frustum.Contains(node.Right.MinCorner, node.Right.MaxCorner, tolerance))
			{
				AddIntersectables(node.Right, buffer, frustum, tolerance);
			}
			for (int i = 0; i < node.DataCount; i++)
			{
				PointTuple<Vector3> bb = _boxes[node.DataStartIndex + i];
				if (frustum.Contains(bb.Point1, bb.Point2, tolerance))
				{
					buffer.Add(_data[node.DataStartIndex + i]);
				}
			}
		}


	}
}
