/*
 * Turns a mouse release in a 2D view into a selection change. Without a box it hit-tests the
 * cursor against the scene's bounding volume hierarchy within a world-space tolerance and selects
 * the lowest-indexed hit. With a box it collects nodes whose global bounding boxes lie fully
 * inside it; intersect mode also adds nodes crossed by the box edges. The base handler runs on
 * every path, and a missing scene simply clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using Collections = LorsaRa.Common.Collections;
using Geometry = LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Scene.D2
{
	public class Selector : Selector<Vector2>
	{
		public Selector(IMaterial<Vector2> boxIntersectMaterial, IMaterial<Vector2> boxOverlapMaterial)
			: base(boxIntersectMaterial, boxOverlapMaterial)
		{
			// Reused by every point pick and cleared after use, so hits never carry over to the
			// next release.
			_intersectionsBuffer = new List<Nodes.ISceneNode<Vector2>>();
		}

		// Fields
		private List<Nodes.ISceneNode<Vector2>> _intersectionsBuffer;

		// Methods
		protected override void DoOnMouseUp()
		{
			BoxSelectionMode boxMode = BoxSelectionState;
			var sceneManager = Observable.SceneManager;
			var window = Observable.CurrentRenderWindow;
			if (sceneManager.Scene != null)
			{
				// The tolerance is in viewport units; transforming it as a vector and taking the
				// largest absolute component gives one world radius, e.g. 4 viewport units at 0.5
				// world units each give 2.
				Vector2 hitTestVector = new Vector2(HitTestTolerance);
				window.SceneViewer.ViewportToWorld.TransformVector(ref hitTestVector);
				double absMaxHitTest = hitTestVector.AbsMaxComponent;
				if (boxMode == BoxSelectionMode.None)
				{
					Vector2 pickedLocation = Observable.CursorPositionInWorld;
					Nodes.Helper.IntersectedNodes<Vector2>(sceneManager.BoundingVolumeHierarchy, pickedLocation, absMaxHitTest, false, SceneNodePredicate, _intersectionsBuffer);

					if (_intersectionsBuffer.Count == 0)
					{
						// With Ctrl held, a click on empty space keeps the current selection.
						if (!NavigationService.Current.IsKeyDown(MVVMKey.Ctrl))
						{
							sceneManager.SelectedNodes.Clear();
						}

						base.DoOnMouseUp();
						return;
					}

					// The working plane is dropped only when something else was hit too, so
					// clicking the plane alone can still select it.
					if (_intersectionsBuffer.Count > 1)
					{
						// Delete working plane
						Collections.Helper.Remove(_intersectionsBuffer, i => i == Observable.WorkingPlane);
					}

					if (SceneNodeIndexGetter != null)
					{
						// Ascending by the supplied index, so the node with the smallest index is
						// the one selected.
						_intersectionsBuffer.Sort((a, b) => { int indexA = SceneNodeIndexGetter(a); int indexB = SceneNodeIndexGetter(b); return indexA.CompareTo(indexB); });
					}
					SetSelectedNodes(new Nodes.ISceneNode<Vector2>[1] { _intersectionsBuffer[0] }, false);
					_intersectionsBuffer.Clear();
				}
				else
				{
					var sceneViewer = window.SceneViewer;
					var sceneViewer2D = window.SceneViewer2D;
					var bb = sceneManager.BoundingVolumeHierarchy;
					double left, bottom, right, top;
					// Corners go to the viewport with the 2D viewer and back with the scene
					// viewer, then are ordered per axis so any drag direction works: (5,2) and
					// (1,7) give left 1, right 5, bottom 2, top 7.
					Vector2 p1 = sceneViewer2D.WorldToViewport.TransformPoint(FirstCorner);
					Vector2 p2 = sceneViewer2D.WorldToViewport.TransformPoint(SecondCorner);
					sceneViewer.ViewportToWorld.TransformPoint(ref p1);
					sceneViewer.ViewportToWorld.TransformPoint(ref p2);
					if (p1.X1 > p2.X1)
					{
						left = p2.X1;
						right = p1.X1;
					}
					else
					{
						left = p1.X1;
						right = p2.X1;
					}

					if (p1.X2 > p2.X2)
					{
						bottom = p2.X2;
						top = p1.X2;
					}
					else
					{
						bottom = p1.X2;
						top = p2.X2;
					}

					List<Nodes.ISceneNode<Vector2>> nodes = new List<Nodes.ISceneNode<Vector2>>();
					// Intersect mode grows the containment box by the tolerance and traces the
					// top, bottom, left and right edges as segments from a corner along the box
					// width or height.
					if (boxMode == BoxSelectionMode.Intersect)
					{
						var direction = new Vector2(right - left, 0);
						AddNodesInsideBox(sceneManager.Scene, left - absMaxHitTest, bottom - absMaxHitTest, right + absMaxHitTest, top + absMaxHitTest, nodes);
						AddIntersectedNodes(new Vector2(left, top), direction, bb, absMaxHitTest, nodes);
						AddIntersectedNodes(new Vector2(left, bottom), direction, bb, absMaxHitTest, nodes);
						direction = new Vector2(0, top - bottom);
						AddIntersectedNodes(new Vector2(left, bottom), direction, bb, absMaxHitTest, nodes);
						AddIntersectedNodes(new Vector2(right, bottom), direction, bb, absMaxHitTest, nodes);
					}
					else if (boxMode == BoxSelectionMode.Overlap)
					{
						AddNodesInsideBox(sceneManager.Scene, left, bottom, right, top, nodes);
					}

					if (SceneNodePredicate != null)
					{
						// Box results are filtered afterwards because the containment and edge
						// searches take no predicate.
						Collections.Helper.Remove(nodes, node => !SceneNodePredicate(node));
					}
					SetSelectedNodes(nodes, true);
				}
			}
			else
			{
				sceneManager.SelectedNodes.Clear();
			}

			base.DoOnMouseUp();
		}

		/// <summary>
		/// The hierarchy proposes candidates near the segment and each is confirmed by its own
		/// intersectable at the same tolerance; nodes already listed are skipped, so the four edge
		/// passes add a node once, and nodes without an intersectable are never added.
		/// </summary>
		private static void AddIntersectedNodes(Vector2 lineStart, Vector2 lineDirection, Geometry.BoundingVolumeHierarchy<Nodes.ISceneNode<Vector2>, Vector2> bvh, double tolerance, List<Nodes.ISceneNode<Vector2>> nodes)
		{
			List<Nodes.ISceneNode<Vector2>> candidates = new List<Nodes.ISceneNode<Vector2>>();
			bvh.AddIntersectables(candidates, ref lineStart, ref lineDirection, Geometry.LineTypes.Segment, tolerance);
			for (int i = 0; i < candidates.Count; i++)
			{
				Nodes.ISceneNode<Vector2> node = candidates[i];
				if (!nodes.Contains(node))
				{
					Geometry.IIntersectable<Vector2> intersectable = node.GetIntersectable();
					if (intersectable != null && intersectable.Intersects(lineStart, lineDirection, Geometry.LineTypes.Segment, tolerance))
					{
						nodes.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// A disabled or hidden node is skipped together with its whole subtree.
		/// </summary>
		private static void AddNodesInsideBox(Nodes.ISceneNode<Vector2> node, double left, double bottom, double right, double top, List<Nodes.ISceneNode<Vector2>> nodes)
		{
			if (!node.IsEnabledInStructure || !node.IsVisibleInStructure())
			{
				return;
			}

			// A group is added as a whole only when every child box fits inside; its children are
			// not examined one by one. A group with no child boxes passes, since All is true for
			// an empty sequence.
			if (node is Nodes.GroupNode<Vector2>)
			{
				var boundingBoxes = new List<Geometry.IBoundingBox<Vector2>>();
				foreach (var child in node.AllChildren())
				{
					var bb = child.GetGlobalBoundingBoxOfThisNode();
					if (bb != null)
					{
						boundingBoxes.Add(bb);
					}
				}

				if (boundingBoxes.All(boundingBox =>
				{
					var boundingBoxMinCorner = boundingBox.MinCorner;
					var boundingBoxMaxCorner = boundingBox.MaxCorner;
					return boundingBoxMaxCorner.X1 <= right && boundingBoxMinCorner.X1 >= left &&
						boundingBoxMaxCorner.X2 <= top && boundingBoxMinCorner.X2 >= bottom;
				})
				)
				{
					nodes.Add(node);
					return;
				}
			}
			else
			{
				// Other nodes are tested by their own box, and their children are searched whether
				// or not the node was added or has a box.
				var boundingBox = node.GetGlobalBoundingBoxOfThisNode();
				if (boundingBox != null)
				{
					var boundingBoxMinCorner = boundingBox.MinCorner;
					var boundingBoxMaxCorner = boundingBox.MaxCorner;
					if (boundingBoxMaxCorner.X1 <= right && boundingBoxMinCorner.X1 >= left &&
						boundingBoxMaxCorner.X2 <= top && boundingBoxMinCorner.X2 >= bottom)
					{
						nodes.Add(node);
					}
				}

				foreach (Nodes.ISceneNode<Vector2> child in node.Children)
				{
					AddNodesInsideBox(child, left, bottom, right, top, nodes);
				}
			}
		}
	}
}
