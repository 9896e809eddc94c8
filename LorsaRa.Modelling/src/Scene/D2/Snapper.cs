/*
 * Decides on each mouse move in a 2D view where the cursor lands in world space and which node is
 * highlighted. Nodes near the cursor are gathered from the scene hierarchy and from the other
 * children of the root, sorted by the optional index getter, and, when snapping is on, narrowed to
 * geometry nodes whose corner, edge or working-plane snap points compete for the best match. A
 * successful snap moves the cursor and gathers nodes again at the snapped point. Every published
 * world position passes through the optional one-axis constraint, and the working lists are reused
 * across moves and cleared after use.
 */
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using Geometry = LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Scene.D2
{
	public class Snapper : Snapper<Vector2>
	{
		public Snapper(SnapperSettings settings) : base(settings) { }
		public Snapper() : this(new SnapperSettings()) { }

		// Properties
		public new SnapperSettings Settings
		{
			// Yields null when the base settings object is not the 2D subtype, so the methods
			// below need the 2D type assigned.
			get => base.Settings as SnapperSettings;
			set => base.Settings = value;
		}

		// Fields
		private List<ISceneNode<Vector2>> _nodesUnderCursor = new List<ISceneNode<Vector2>>();
		/// <summary>
		/// Geometry nodes chosen as snap candidates in one move; cleared at the end of the snapping
		/// branch so they do not build up.
		/// </summary>
		private List<IGeometryNode<Vector2>> _snappingNodes = new List<IGeometryNode<Vector2>>();

		// Methods
		private void FillNodesUnderCursor(Vector2 cursorPositionInWorld, double tolerance)
		{
			var sceneManager = Observable.SceneManager;
			var settings = Settings;

			// Fill _nodesUnderCursor from hit test (performs intersection test)
			if (settings.HitTestSceneNodes && sceneManager.Scene != null)
			{
				Nodes.Helper.IntersectedNodes(sceneManager.BoundingVolumeHierarchy, cursorPositionInWorld, tolerance, true, settings.HitTestPredicate, _nodesUnderCursor);
				for (int i = _nodesUnderCursor.Count - 1; i >= 0; i--)
				{
					if (settings.IgnoredNodes.Contains(_nodesUnderCursor[i]))
					{
						_nodesUnderCursor.RemoveAt(i);
					}
				}
			}

			// Fill _nodesUnderCursor from helper nodes
			for (int i = 0; i < sceneManager.Root.Children.Count; i++)
			{
				var node = sceneManager.Root.Children[i];
				if (node != sceneManager.Scene &&
					!settings.IgnoredNodes.Contains(node))
				{
					Nodes.Helper.IntersectedNodes(node, cursorPositionInWorld, tolerance, true, null, _nodesUnderCursor);
				}
			}
		}

		protected override void DoOnMouseMove(Vector2 cursorPositionOnViewportWithoutSnap)
		{
			RenderWindow<Vector2> window = Observable.CurrentRenderWindow;
			var sceneManager = Observable.SceneManager;
			var settings = Settings;

			var viewportToWorld = window.SceneViewer.ViewportToWorld;
			Vector2 cursorPositionInWorld = viewportToWorld.TransformPoint(cursorPositionOnViewportWithoutSnap);

			_nodesUnderCursor.Clear();
			// SnapParameters.Tolerance is in viewport units; the largest component of its
			// world-space vector becomes the hit radius.
			Vector2 hitTestVector = new Vector2(SnapParameters.Tolerance);
			viewportToWorld.TransformVector(ref hitTestVector);
			double absMaxHitTest = hitTestVector.AbsMaxComponent;
			FillNodesUnderCursor(cursorPositionInWorld, absMaxHitTest);

			// Nothing near the cursor: publish the raw, possibly axis-constrained position and
			// clear the highlight.
			if (_nodesUnderCursor.Count == 0)
			{
				AxisAlignCursorPosition(ref cursorPositionInWorld);
				Observable.CursorPositionInWorld = cursorPositionInWorld;
				Observable.CursorPositionOnViewport = cursorPositionOnViewportWithoutSnap;
				SetHighlightedNodes(null);
				return;
			}

			if (SceneNodeIndexGetter != null)
			{
				_nodesUnderCursor.Sort((a, b) => { int indexA = SceneNodeIndexGetter(a); int indexB = SceneNodeIndexGetter(b); return indexA.CompareTo(indexB); });
			}

			// No snapping enabled
			if (EnabledSnapTypes == SnapPointType.None)
			{
				RemoveWorkingPlane(_nodesUnderCursor, sceneManager.Scene);

				if (_nodesUnderCursor.Count > 0)
				{
					SetHighlightedNodes(_nodesUnderCursor[0]);
				}
				AxisAlignCursorPosition(ref cursorPositionInWorld);
				Observable.CursorPositionInWorld = cursorPositionInWorld;
			}
			// Snapping is enabled
			else
			{
				// Only nodes passing the predicate become candidates; the working plane joins only
				// when SnapToWorkingPlane is set, a group contributes geometry descendants whose
				// global box lies within the radius of the cursor, and other node kinds are
				// ignored.
				var predicate = settings.HitTestPredicate;

				// Fill _snappingNodes
				foreach (ISceneNode<Vector2> node in _nodesUnderCursor)
				{
					if (predicate == null ||
						predicate(node))
					{
						if (!(node is WorkingPlane<Vector2>) || settings.SnapToWorkingPlane)
						{
							if (node is IGeometryNode<Vector2>)
							{
								_snappingNodes.Add(node as IGeometryNode<Vector2>);
							}
							else if (node is GroupNode<Vector2>)
							{
								foreach (var childs in node.AllChildren())
								{
									if (childs is IGeometryNode<Vector2> node2 && node2.GlobalBoundingBox.Intersects(cursorPositionInWorld, absMaxHitTest))
									{
										_snappingNodes.Add(node2);
									}
								}
							}
						}
					}
				}

				// On failure TrySnap leaves the viewport position unchanged, so the unsnapped
				// world position is published and the first non-plane node is highlighted.
				if (!TrySnap(_snappingNodes, cursorPositionInWorld, ref cursorPositionOnViewportWithoutSnap))
				{
					AxisAlignCursorPosition(ref cursorPositionInWorld);
					Observable.CursorPositionInWorld = cursorPositionInWorld;
					RemoveWorkingPlane(_nodesUnderCursor, sceneManager.Scene);

					if (_nodesUnderCursor.Count > 0)
					{
						SetHighlightedNodes(_nodesUnderCursor[0]);
					}
					else
					{
						SetHighlightedNodes(null);
					}
				}
				else
				{
					// GetNodesIntersectingRayWithIgnoredNodesRemoved
					_nodesUnderCursor.Clear();
					// TrySnap has published the snapped world position, so nodes are gathered
					// again there and the highlight matches the point the cursor jumped to.
					FillNodesUnderCursor(Observable.CursorPositionInWorld, absMaxHitTest);
					RemoveWorkingPlane(_nodesUnderCursor, sceneManager.Scene);

					if (SceneNodeIndexGetter != null)
					{
						_nodesUnderCursor.Sort((a, b) => { int indexA = SceneNodeIndexGetter(a); int indexB = SceneNodeIndexGetter(b); return indexA.CompareTo(indexB); });
					}
					if (_nodesUnderCursor.Count > 0)
					{
						SetHighlightedNodes(_nodesUnderCursor[0]);
					}
					else
					{
						SetHighlightedNodes(null);
					}
				}
				_snappingNodes.Clear();
			}

			// Holds the snapped viewport position when TrySnap succeeded, otherwise the original
			// one.
			Observable.CursorPositionOnViewport = cursorPositionOnViewportWithoutSnap;
			_nodesUnderCursor.Clear();
		}

		/// <summary>
		/// Each node yields at most one candidate: the working plane through its own snap point,
		/// other nodes through the scene manager's cached snap data, trying corners first and edges
		/// only when no corner matched; nodes without snap data are skipped.
		/// </summary>
		private bool TrySnap(IList<IGeometryNode<Vector2>> nodes, Vector2 cursorPositionInWorld, ref Vector2 cursorPositionOnViewport)
		{
			SnapPoint<Vector2> best = new SnapPoint<Vector2>();
			SnapPoint<Vector2> workingPlaneSnap = new SnapPoint<Vector2>();

			SnapData<Vector2> snapData;
			var snapDataDictionary = Observable.SceneManager.SnapData;

			// Parameters which are the same for every node
			SnapParameters.CursorPosition = cursorPositionOnViewport;
			SnapParameters.RayStart = cursorPositionInWorld;
			SnapParameters.WorldToViewport = Observable.CurrentRenderWindow.SceneViewer.WorldToViewport;
			var viewportToWorld = Observable.CurrentRenderWindow.SceneViewer.ViewportToWorld;

			// Loop is not runned if nodes.Count = 0
			for (int i = 0; i < nodes.Count; i++)
			{
				var node = nodes[i];

				// Node is working plane
				if (node is WorkingPlane<Vector2>)
				{
					if (!(node as WorkingPlane<Vector2>).GetSnapPoint(SnapParameters, ref workingPlaneSnap))
					{
						continue;
					}
				}
				// Node is regular snapping node
				else
				{
					if (!snapDataDictionary.TryGetValue(node, out snapData))
					{
						continue;
					}

					SnapParameters.ToWorldTransformation = node.GlobalTransformation;
					if (!Geometry.Helper.GetSnapCorner(snapData.Corners, SnapParameters, ref workingPlaneSnap) && !Geometry.Helper.GetSnapPoint(snapData.Edges, SnapParameters, ref workingPlaneSnap))
					{
						continue;
					}
				}

				// Manipulation nodes are retyped so they are filtered and weighed as manipulators.
				if (Helper.IsFactoryManipulationNode(node))
				{
					workingPlaneSnap.Type = SnapPointType.Manipulator;
				}

				// Candidates of disabled types are dropped. A candidate replaces the best unless
				// the best is strictly more important, so ties go to the later node in the list.
				if (EnabledSnapTypes.HasFlag(workingPlaneSnap.Type))
				{
					bool doComparision = workingPlaneSnap.Type.HasFlag(SnapPointType.WorkingPlane);
					if (!doComparision)
					{
						var testPointWorld = viewportToWorld.TransformPoint(workingPlaneSnap.OnViewportPosition);
						doComparision = true;
					}

					if (doComparision)
					{
						// If there is currently no best snapping point defined
						if (best.Type == SnapPointType.None ||
							// or new point has higher or equal weight
							!SnapPoint<Vector2>.IsFirstMoreImportantThanSecond(cursorPositionOnViewport, best, workingPlaneSnap))
						{
							// Then use new to best
							best = workingPlaneSnap;
						}
					}
				}
			}

			// If there is defined a best snapping point
			if (best.Type != SnapPointType.None)
			{
				// The snapped world point is also axis-constrained, while the viewport position
				// written back to the caller is the snap's own.
				cursorPositionInWorld = best.WorldPosition;
				AxisAlignCursorPosition(ref cursorPositionInWorld);
				cursorPositionOnViewport = best.OnViewportPosition;

				// Set cursor position in world as defined by snap
				Observable.CursorPositionInWorld = cursorPositionInWorld;
				AddSnapNode(best.Type);
				return true;
			}
			// Else (no best defined)
			else
			{
				RemoveSnapNode();
				return false;
			}
		}

		/// <summary>
		/// When one-axis mode is on and an anchor from the last mouse up exists, copies the
		/// anchor's coordinate on the axis of smaller movement: anchor (0,0) and cursor (5,2)
		/// differ most along X, so Y becomes 0 and the result is (5,0).
		/// </summary>
		private void AxisAlignCursorPosition(ref Vector2 cursorPositionInWorld)
		{
			if (!OneAxisConstraint || MouseUpCursorPositionInWorld.IsNaN())
			{
				return;
			}

			var aligningAxisIndex = (MouseUpCursorPositionInWorld - cursorPositionInWorld).AbsMaxComponentIndex;
			if (aligningAxisIndex == 0)
			{
				cursorPositionInWorld[1] = MouseUpCursorPositionInWorld[1];
			}
			else
			{
				cursorPositionInWorld[0] = MouseUpCursorPositionInWorld[0];
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited items; every working plane is
		/// removed, wherever it sits.
		/// </summary>
		private static void RemoveWorkingPlane(IList<ISceneNode<Vector2>> nodes, ISceneNode<Vector2> scene)
		{
			for (int i = nodes.Count - 1; i >= 0; i--)
			{
				if (nodes[i] is WorkingPlane<Vector2>)
				{
					nodes.RemoveAt(i);
				}
			}
		}
	}

	public class SnapperSettings : SnapperSettings<Vector2>
	{
		public virtual System.Predicate<ISceneNode<Vector2>> HitTestPredicate
		{
			// Null when nothing is ignored, letting callers skip filtering; otherwise it rejects
			// ignored nodes.
			get => IgnoredNodes.Count == 0 ? (System.Predicate<ISceneNode<Vector2>>)null : (node => !IgnoredNodes.Contains(node));
		}

		public class Activator : SnapperSettings<Vector2>.Activator
		{
			/// <summary>
			/// Ignores the data and returns default settings.
			/// </summary>
			public override object CreateObject(Common.XML.IDeserializationData data)
			{
				return new SnapperSettings();
			}
		}
	}
}
