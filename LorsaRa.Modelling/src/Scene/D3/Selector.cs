/*
 * On mouse release in a 3D view, picks scene nodes either by casting a ray from the cursor or,
 * during a box drag, by testing nodes against planes built from the box corners. The ray path
 * collects nodes with exact hit points, can drop nodes struck only from behind, orders them by an
 * optional index and selects the closest single node. The box path gathers enabled, visible nodes
 * that pass the predicate and selects them all. Both paths finish with the base mouse-up handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
	public class Selector : Scene.Selector<Vector3>
	{
		private bool _hitTestOnlyIncomingNormal;
		/// <summary>
		/// Reused across clicks and cleared before each ray test; pairs each hit node with every
		/// intersection point found on it.
		/// </summary>
		private List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>> _intersectedNodes;

		public Selector(Materials.IMaterial<Vector2> boxIntersectMaterial, Materials.IMaterial<Vector2> boxOverlapMaterial) : base(boxIntersectMaterial, boxOverlapMaterial)
		{
			_intersectedNodes = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>>();
		}

		public bool HitTestOnlyIncomingNormal { get { return _hitTestOnlyIncomingNormal; } set { SetValue(nameof(HitTestOnlyIncomingNormal), _hitTestOnlyIncomingNormal != value, value, ref _hitTestOnlyIncomingNormal); } }

		protected override void DoOnMouseUp()
		{
			var boxSelectionState = BoxSelectionState;
			var sceneManager = Observable.SceneManager;
			if (sceneManager.Scene == null)
			{
				sceneManager.SelectedNodes.Clear();
				base.DoOnMouseUp();
				return;
			}
			if (boxSelectionState == BoxSelectionMode.None)
			{
				Helper.RayFromCursorToWorld(Observable, out Vector3 s, out Vector3 d);
				_intersectedNodes.Clear();
				AddIntersectedNodes(sceneManager.BoundingVolumeHierarchy, s, d, LineTypes.Segment, HitTestTolerance, true, SceneNodePredicate, _intersectedNodes);
				if (_intersectedNodes.IsNullOrEmpty())
				{
					// An empty click clears the selection unless Control is held, which keeps the
					// current selection.
					if (!NavigationService.Current.IsKeyDown(MVVMKey.ControlKey))
						sceneManager.SelectedNodes.ClearOneByOne();
					base.DoOnMouseUp();
					return;
				}
				// A node survives if any of its points has a zero normal or a normal facing the
				// ray: with d = (0,0,-1), normal (0,0,1) gives -1 and keeps it, while (0,0,-1)
				// gives 1 and drops it unless another point qualifies. The loop runs backwards so
				// RemoveAt does not skip entries.
				if (HitTestOnlyIncomingNormal)
				{
					for (int i = _intersectedNodes.Count - 1; i >= 0; i--)
					{
						bool remove = true;
						foreach (var c in _intersectedNodes[i].Value)
						{
							if (c.Normal.IsZero || c.Normal.DotProduct(d) < 0)
							{
								remove = false;
								break;
							}
						}
						if (remove)
							_intersectedNodes.RemoveAt(i);
					}
				}
				// The working plane is removed only when something else was hit, so clicking on
				// the plane alone can still select it.
				if (_intersectedNodes.Count > 1)
					_intersectedNodes.Remove(n => n.Key == Observable.WorkingPlane);
				if (_intersectedNodes.Count > 0)
				{
					if (SceneNodeIndexGetter != null)
						_intersectedNodes.Sort((a, b) => SceneNodeIndexGetter(a.Key).CompareTo(SceneNodeIndexGetter(b.Key)));
					ISceneNode<Vector3> closest = Nodes.Helper.ClosestNode(_intersectedNodes, s, MinDepthDifference);
					SetSelectedNodes(new[] { closest }, false);
				}
			}
			else
			{
				var planes = CreatePlanes();
				if (planes != null)
				{
					var nodes = new List<ISceneNode<Vector3>>();
					if (boxSelectionState == BoxSelectionMode.Intersect)
					{
						// Intersect mode also accepts nodes that cross a plane; the other mode
						// passes only FrontSide.
						foreach (var node in Nodes.Helper.NodePlanesIntersection(sceneManager.Scene, planes, 0, PlaneIntersection.FrontSide, PlaneIntersection.Intersects))
						{
							if (node.IsEnabledInStructure && node.IsVisibleInStructure())
								nodes.Add(node);
						}
					}
					else
					{
						foreach (var node in Nodes.Helper.NodePlanesIntersection(sceneManager.Scene, planes, 0, PlaneIntersection.FrontSide))
						{
							if (node.IsEnabledInStructure && node.IsVisibleInStructure())
								nodes.Add(node);
						}
					}
					if (SceneNodePredicate != null)
					{
						for (int i = nodes.Count - 1; i >= 0; i--)
						{
							if (!SceneNodePredicate(nodes[i]))
								nodes.RemoveAt(i);
						}
					}
					SetSelectedNodes(nodes, true);
				}
			}
			base.DoOnMouseUp();
		}

		private IEnumerable<Tuple<Vector3, double>> CreatePlanes()
		{
			var rw = Observable.CurrentRenderWindow;
			var v = rw.SceneViewer2D;
			var p1 = v.WorldToViewport.TransformPoint(FirstCorner);
			var p2 = v.WorldToViewport.TransformPoint(SecondCorner);
			// Left and top come from the first corner, right and bottom from the second, all in
			// viewport coordinates.
			double lo = p1.X1;
			double ro = p2.X1;
			double bo = p2.X2;
			double to = p1.X2;
			return Scene.Helper.IntersectionPlanes(rw.SceneViewer, lo, ro, bo, to);
		}

		/// <summary>
		/// The hierarchy supplies broad-phase candidates along the line; each is then filtered by
		/// enabled state, visibility, predicate and an exact intersection test. Only nodes with at
		/// least one point are appended.
		/// </summary>
		private static void AddIntersectedNodes(BoundingVolumeHierarchy<ISceneNode<Vector3>, Vector3> bvh,
			Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance, bool onlyVisible,
			Predicate<ISceneNode<Vector3>> predicate, List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>> nodes)
		{
			var points = new List<PointIntersection<Vector3>>();
			var ns = new List<ISceneNode<Vector3>>();
			bvh.AddIntersectables(ns, ref lineStart, ref lineDirection, lineType, tolerance);
			for (int i = 0; i < ns.Count; i++)
			{
				var node = ns[i];
				if (node.IsEnabledInStructure)
				{
					if (!onlyVisible || node.IsVisibleInStructure())
					{
						if (predicate == null || predicate(node))
						{
							var intersectable = node.GetIntersectable();
							if (intersectable != null)
							{
								// The shared points buffer is cleared per node and copied out with
								// ToArray, so stored arrays never alias it.
								points.Clear();
								intersectable.IntersectionPoints(points, lineStart, lineDirection, lineType, tolerance);
								if (points.Count > 0)
									nodes.Add(new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>[]>(node, points.ToArray()));
							}
						}
					}
				}
			}
		}
	}
}
