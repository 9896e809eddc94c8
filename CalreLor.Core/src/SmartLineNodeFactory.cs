/*
 * Lets the user draw an orthogonal connection line between two confirmed points, routed on a grid
 * laid over the page border nodes under those points. The first confirmed point makes Init build
 * the grid of Items, each tagged with the Occupancy of the scene geometry at that spot, and pick
 * the Item nearest the point as _startItem. While the cursor moves in the "SecondPoint" state,
 * UpdatePreviewNode reroutes into the preview polyline: first a one-corner path is tried, then a
 * grid search. On the second confirmation the preview geometry is cloned into a new curve node,
 * and leaving for BeginState resets the preview and the start item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using IntersectableItem = LorsaRa.Modelling.Scene.Nodes.ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>;
using LorsaRa.Products;
using PolylineNode2D = LorsaRa.Modelling.Scene.Nodes.D2.GeometryNode<LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline>;

namespace CalreLor.Core
{
	/// <summary>
	/// Creates polyline nodes through a three-state point-confirmation flow; _itemMap, _startItem
	/// and _startCursorPosition carry the routing state between the two confirmed points.
	/// </summary>
	public class SmartLineNodeFactory : LorsaRa.Modelling.Scene.D2.Factories.GeometryNodeFactory<Polyline>
	{
		public SmartLineNodeFactory()
		{
			_nodes = new List<IntersectableItem>();
			// Called on nodes this factory produced; a polyline whose geometry is not a valid
			// curve is detached and dropped from selection and highlighting, while a null node is
			// ignored.
			RemoveNodeFromEditor = (sceneNode, sceneManager) =>
			                       {
				                       if (sceneNode == null)
					                       return;

				                       if (!(sceneNode as PolylineNode2D).Geometry.IsValidCurve)
				                       {
					                       sceneNode.RemoveFromParent();
					                       sceneManager.SelectedNodes.Remove(sceneNode);
					                       sceneManager.HighlightedNodes.Remove(sceneNode);
				                       }
			                       };
			_itemMap = new ItemMap();
		}

		public override string Name => ResourceValue<string>.GetValue("SmartLine");

		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty);
			}
		}
		/// <summary>
		/// Null except while the factory is enabled, since OnIsEnabledChanged creates and removes
		/// it.
		/// </summary>
		public PolylineNode2D ConnectionPreviewNode => _connectionPreviewNode;

		public override string Id => "SmartLine";

		/// <summary>
		/// Moving points of an existing line is not supported here: this returns no transformation,
		/// CreateManipulationNodes adds nothing and UpdateManipulationNodes reports no change.
		/// </summary>
		public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Polyline geometry, List<IntersectableItem> manipulationNodes, int changedNodeIndex)
		{
			return null;
		}

		#region SmartLineNodeFactory methods

		public IEnumerable<Item> Items => _itemMap.Items;

		/// <summary>
		/// Queries the hierarchy at the cursor with a 1e-06 tolerance, then walks every hit and all
		/// its descendants, returning the first geometry node that passes the filters below and
		/// truly contains the cursor. nodesBuffer is cleared on both exits, so a caller can reuse
		/// one buffer across calls.
		/// </summary>
		public static IGeometryNode<Vector2> FindNodeUnderCursor(BoundingVolumeHierarchy<IntersectableItem, Vector2> bvh, List<IntersectableItem> nodesBuffer, Vector2 cursorPosition)
		{
			nodesBuffer.Clear();
			bvh.AddIntersectables(nodesBuffer, ref cursorPosition, 1e-06);
			foreach (var sceneNode in nodesBuffer.SelectMany(n => n.ThisAndAllChildren()).OfType<IGeometryNode<Vector2>>())
			{
				if (sceneNode.FindParent(n => (n as IntersectableItem).Tag is Product) == null // Do not consider components. 
					&& !(sceneNode.Parent is PageBorderNode) // Do not consider nodes of page border.
					&& sceneNode.Intersectable is IIntersectable<Vector2> intersectable
					&& intersectable.Intersects(cursorPosition, 1e-06))
				{
					nodesBuffer.Clear();
					return sceneNode;
				}
			}

			nodesBuffer.Clear();
			return null;
		}

		/// <summary>
		/// Appends an L-shaped path: start, one corner, end. Example: start (0,0), end (5,3) gives
		/// the corner (0,3) with vertical preference and (5,0) without; a corner or end equal to
		/// the previous point within 0.0001 is skipped, so aligned points yield two entries.
		/// </summary>
		public static void CreateSimpleCornerPath(Vector2 start, Vector2 end, bool preferVerticalDirection, IList<Vector2> points)
		{
			ValidationHelper.ValidateNonNullArgument(points, nameof(points));

			points.Add(start);
			Vector2 intermediate = preferVerticalDirection ? new Vector2(start.X1, end.X2) : new Vector2(end.X1, start.X2);

			// The corner is compared with the list's first element, which is start when the list
			// arrives empty.
			if (!LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(points[0], intermediate, 0.0001))
				points.Add(intermediate);

			if (!LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(points.Last(), end, 0.0001))
				points.Add(end);
		}

		/// <summary>
		/// Routes without touching factory state: a throwaway map covers the page borders under
		/// either point, its start Item is the grid point nearest startPoint, and the result is
		/// true only if the route ends at endPoint.
		/// </summary>
		public static bool GeneratePolylinePoints(ISceneManager<Vector2> sceneManager, Vector2 startPoint, Vector2 endPoint, bool preferVerticalDirection, IList<Vector2> points)
		{
			ValidationHelper.ValidateNonNullArgument(sceneManager, nameof(sceneManager));
			ValidationHelper.ValidateNonNullArgument(points, nameof(points));

			var map = new ItemMap();
			Init(map, sceneManager, new[] { startPoint, endPoint}, out var startItem);
			return GeneratePolylinePoints(map, startItem, startPoint, endPoint, preferVerticalDirection, points);
		}
		#endregion

		#region GeometryNodeFactory<Polyline> implementation

		protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Polyline geometry, List<IntersectableItem> manipulationNodes)
		{
			//Not used by SmartLineNodeFactory
		}

		/// <summary>
		/// BeginState waits for the first point, "SecondPoint" for the end point;
		/// MoveStateForwardAfterPointConfirmed always allows advancing.
		/// </summary>
		protected override string[] CreateStates()
		{
			return new[] { BeginState, "SecondPoint", EndState};
		}
		protected override Polyline CreateGeometry()
		{
			return new Polyline();
		}

		

		#region Implementation of abstract functions of ObservableWithStateMachine

		protected override void PointMoved()
		{
			EditorData.SetPosition(CursorPositionRelativeToCreatedNode());

			if (StateMachine.State == "SecondPoint")
			{
				// The grid is rebuilt only once the cursor leaves every page border already in the
				// map, because Init queries the scene for each grid point; both points are passed
				// so borders under either are covered, and _startItem is again the Item nearest
				// the first point.
				if (!_itemMap.Contains(Observable.CursorPositionInWorld))
					Init(_itemMap, Observable.SceneManager, new[] { _startCursorPosition, Observable.CursorPositionInWorld}, out _startItem);
			}

			UpdatePreviewNode();
		}

		protected override bool MoveStateForwardAfterPointConfirmed()
		{
			return true;
		}

		protected override void PointConfirmed(Vector2 point)
		{
			base.PointConfirmed(point);

			// The first point builds the grid and keeps the exact click position, which later
			// starts the preview route.
			if (StateMachine.State == BeginState)
			{
				Init(_itemMap, Observable.SceneManager, new[] { point }, out _startItem);
				_startCursorPosition = point;
			}
			else if (StateMachine.State == "SecondPoint")
			{
				// A preview with fewer than two points means no route was found, so the click is
				// ignored and the state stays.
				if (ConnectionPreviewNode.Geometry.Points.Count > 1) // Add curve node
				{
					ICollection<Vector2> points = ConnectionPreviewNode.Geometry.Points;

					// A node is created only when the route actually reached the confirmed cursor
					// position; otherwise the grid is still cleared.
					if (points.Count > 1 && LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(points.Last(), Observable.CursorPositionInWorld, 0.0001))
					{
						PolylineNode2D geometryNode =
							ConnectionPreviewNode.Geometry.CloneOrDefault()
							                     .Node2D(Core.Helper.CreateCurveMaterial());

						EditedNode = geometryNode;

						AddNodeToEditor(geometryNode, Observable.SceneManager);
					}

					_itemMap.Clear();
					MoveStateForwardAfterPointConfirmed();
				}
			}
		}

		protected override FactoryMode[] CreateFactoryModes()
		{
			return new[] { new FactoryMode("SmartLineNode", Name) };
		}

		protected override string GetMessage(string state)
		{
			if (state == BeginState)
				return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");

			if (state == "SecondPoint")
				return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");

			return null;
		}

		#endregion

		#region IManipulatable

		protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Polyline geometry, List<IntersectableItem> manipulationNodes)
		{
			return false;
		}

		#region StateMachine

		/// <summary>
		/// Returning to BeginState empties the preview and forgets the start Item so no stale route
		/// is shown for the next line.
		/// </summary>
		protected override void OnStateChanged(string oldState, string newState)
		{
			base.OnStateChanged(oldState, newState);
			if (newState == BeginState)
			{
				if (_connectionPreviewNode != null)
					_connectionPreviewNode.Geometry.Points.Clear();
				_startItem = null;
			}
		}

		#endregion

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();

			// A fresh preview node with the preview material is added to the scene root on each
			// enable and removed again on disable.
			if(IsEnabled)
			{
				var material = Core.Helper.CreateCurvePreviewMaterial();
				_connectionPreviewNode = new PolylineNode2D(new Polyline(), material);
				Observable.SceneManager.Root.Children.Add(_connectionPreviewNode);
			}
			else
			{
				if (_connectionPreviewNode != null)
				{
					Observable.SceneManager.Root.Children.Remove(_connectionPreviewNode);
					_connectionPreviewNode = null;
				}
			}
		}

		#endregion

		#endregion

		#region Private static

		/// <summary>
		/// Reroutes from the first point to the cursor, always trying the vertical-first corner,
		/// and writes straight into the preview polyline's points; without a grid or start Item the
		/// preview is left as it is.
		/// </summary>
		private void UpdatePreviewNode()
		{
			if (_itemMap.Items.Count == 0 || _startItem == null)
				return;

			var cursorPosition = Observable.CursorPositionInWorld;
			FindClosestItem(_itemMap, cursorPosition);

			GeneratePolylinePoints(_itemMap, _startItem, _startCursorPosition, cursorPosition, true, _connectionPreviewNode.Geometry.Points);
		}

		/// <summary>
		/// Clears the map, keeps the page borders among the scene's direct children whose box
		/// contains any of the points (tolerance 0.001), sorts them, and lays a grid over each one.
		/// startItem becomes the Item nearest points[0], or stays null when no border contains a
		/// point. Rows restart at 0 per border while column numbers continue from where the
		/// previous border ended, so borders sit side by side in index space.
		/// </summary>
		private static void Init(ItemMap itemMap, ISceneManager<Vector2> sceneManager, Vector2[] points, out Item startItem)
		{
			itemMap.Clear();
			startItem = null;
			Vector2 target = points[0];
			var pageBorderNodes = sceneManager.Scene.Children.OfType<PageBorderNode>();
			foreach (PageBorderNode pageBorderNode in pageBorderNodes)
			{
				IBoundingBox<Vector2> boundingBox = pageBorderNode.GlobalBoundingBox;
				if (boundingBox != null)
				{
					foreach (Vector2 point in points)
					{
						if (boundingBox.Intersects(point, 0.001))
						{
							itemMap.PageBorderNodes.Add(pageBorderNode);
							break;
						}
					}
				}
			}
			itemMap.PageBorderNodes.Sort(Helper.SceneNodePositionComparer);

			double gridStep = ApplicationSettings.Instance.GetValue<Double>(Helper.SchemeGridStepProperty);
			int column = 0;
			var minDist = double.MaxValue;
			foreach (var pageBorderNode in itemMap.PageBorderNodes)
			{
				var border = pageBorderNode.GlobalBoundingBox;

				// minX is the first column's X; maxX is used as the first row's Y, taken from the
				// border's MinCorner.X2 plus four line heights.
				var minX = border.MinCorner.X1 + PageBorderNode.LineHeight;
				var maxX = border.MinCorner.X2 + PageBorderNode.LineHeight * 4;

				minX /= gridStep;
				maxX /= gridStep;

				// Snaps up to the next grid multiple: with gridStep 5, 12 becomes 2.4, then 3 × 5
				// = 15, while 10 stays 10.
				if (minX > Math.Floor(minX))
					minX = (Math.Floor(minX) + 1) * gridStep;
				else
					minX = Math.Floor(minX) * gridStep;

				if (maxX > Math.Floor(maxX))
					maxX = (Math.Floor(maxX) + 1) * gridStep;
				else
					maxX = Math.Floor(maxX) * gridStep;

				double x;
				double y = maxX;
				int firstColumn = column;
				// Rows run until Y reaches the border's top minus one line height, columns until X
				// reaches its right edge minus one line height.
				for (int row = 0; y < border.MaxCorner.X2 - PageBorderNode.LineHeight; row++)
				{
					x = minX;
					column = firstColumn;
					for (; x < border.MaxCorner.X1 - PageBorderNode.LineHeight; column++)
					{
						// Each grid point costs one hierarchy query to learn what blocks it.
						Occupancy occupancy = IsOccluded(sceneManager, new Vector2(x, y), gridStep);

						var newItem = new Item(column, row, new Vector2(x, y), occupancy);

						itemMap.Items.Add(newItem);

						var dist = target.DistanceSquared(newItem.Position);
						if (minDist > dist)
						{
							startItem = newItem;
							minDist = dist;
						}

						x += gridStep;
					}
					
					y += gridStep;
				}
			}
		}

		/// <summary>
		/// Finds the Item nearest endPoint and routes between grid Items; the raw route comes out
		/// ordered from the target side to the start side and is then written into nodePoints in
		/// start-to-end order with the exact endpoints attached. Returns false on an empty map or
		/// null start, or when the route does not end at endPoint.
		/// </summary>
		private static bool GeneratePolylinePoints(ItemMap itemMap, Item startItem, Vector2 startPoint, Vector2 endPoint, bool preferVerticalDirection, IList<Vector2> nodePoints)
		{
			if (itemMap.Items.Count == 0 || startItem == null)
				return false;

			var targetItem = FindClosestItem(itemMap, endPoint);
			nodePoints.Clear();

			var tempStart = startItem;
			var tempTarget = targetItem;

			var gridStep = ApplicationSettings.Instance.GetValue<Double>(Helper.SchemeGridStepProperty);

			// True when the points are more than about 1.22 grid steps apart: with gridStep 5 the
			// limit is 37.5 squared, so 6 apart (36) is false and 7 apart (49) is true. Only then,
			// or on equal Y, are component-covered endpoints moved to a free neighbour.
			bool dist = endPoint.DistanceSquared(startPoint) > gridStep * gridStep * 1.5;
			if(dist || DoubleHelper.Equal(startPoint.X2, endPoint.X2))
			{
				if(targetItem.Occupancy.HasFlag(Occupancy.Component))
				{
					targetItem = FindFreeNeighbour(itemMap, targetItem);
				}
				
				if (startItem.Occupancy.HasFlag(Occupancy.Component))
				{
					tempStart = FindFreeNeighbour(itemMap, startItem);

				}
			}
	

			List<Vector2> points = new List<Vector2>();
			// The target is passed first, so the simple path, like the search fallback, is listed
			// from the target to the start.
			CheckSimplePathBetweenItems(itemMap, targetItem, tempStart, preferVerticalDirection, points);
			if (points.IsNullOrEmpty())
				FindOptimalPath(itemMap, tempStart, targetItem, points);

			// When the end was moved off a component, the original nearest grid point is put back
			// in front so the route still reaches it.
			if (targetItem != tempTarget)
			{
				points.Insert(0, tempTarget.Position);
			}

			// Appends the original start Item, which also covers a start that was moved to a
			// neighbour.
			if (targetItem != startItem)
			{
				points.Add(startItem.Position);
			}

			if (points.Count > 1)
			{
				List<int> indices = LorsaRa.Common.Collections.Helper.GenerateIndices(0, points.Count - 1);
				PolylineMesh polylineMesh = new PolylineMesh(points, new[]{new IndexPolyline(indices)});
				polylineMesh.RemoveColinearEdges();
				// Reversing the indices walks the mesh points from the start side towards the end
				// side.
				indices.Reverse();
				
				for (var i = 0; i < indices.Count; i++)
				{
					var point = polylineMesh.Points[indices[i]];
					if (i == 0)
					{
						// The exact first click is prepended unless it lies within 1e-04 of the
						// first grid point.
						if (startPoint.DistanceSquared(point) > 1E-08)
							nodePoints.Add(startPoint);
						nodePoints.Add(point);
					}
					else if (i == indices.Count - 1)
					{
						var lastPoint = nodePoints[nodePoints.Count - 1];
						// If endPoint lies on the last segment it replaces the last grid point; if
						// it is within one grid step it follows that point; otherwise the route
						// stops at the grid and the method returns false.
						if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineContains(endPoint, lastPoint, point - lastPoint, LineTypes.Segment, 0.0001))
						{
							nodePoints.Add(endPoint);
						}
						else if(endPoint.Distance(point) < gridStep)
						{
							nodePoints.Add(point);
							nodePoints.Add(endPoint);
						}
						else
						{
							nodePoints.Add(point);
						}
					}
					else
						nodePoints.Add(point);
				}
			}

			return nodePoints.Count > 1 && LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(nodePoints.Last(), endPoint, 0.0001);
		}

		/// <summary>
		/// Tries two L-shapes. The first call always goes from the Item with the smaller column,
		/// and flipping the preference on a swap keeps the same corner geometrically; if it is
		/// blocked the reverse call gives the mirrored corner. Reversal leaves the points ordered
		/// from targetItem to startItem in all four cases.
		/// </summary>
		private static void CheckSimplePathBetweenItems(ItemMap itemMap, Item targetItem, Item startItem, bool preferVerticalDirection, List<Vector2> points)
		{
			var itemArray = new[] { startItem, targetItem};
			bool wasSwapped = false;
			if (startItem.X > targetItem.X)
			{
				itemArray.Swap(0,1);
				wasSwapped = true;
				preferVerticalDirection = !preferVerticalDirection;
			}

			FindOptimalPathSimple(itemMap, itemArray[0], itemArray[1], preferVerticalDirection, points);
			if (points.IsNullOrEmpty())
			{
				FindOptimalPathSimple(itemMap, itemArray[1], itemArray[0], preferVerticalDirection, points);
				if (wasSwapped)
					points.Reverse();
			}
			else if (!wasSwapped)
				points.Reverse();

		}
		
		/// <summary>
		/// Checks both legs of one L-shape and adds the corner path only if no Item other than the
		/// two ends blocks it. With vertical preference the vertical leg runs in the start column
		/// and the horizontal leg in the target row; otherwise the vertical leg is in the target
		/// column and the horizontal leg in the start row.
		/// </summary>
		private static void FindOptimalPathSimple(ItemMap itemMap, Item startItem, Item targetItem, bool preferVerticalDirection, IList<Vector2> points)
		{
			bool success = true;
			foreach (var item in itemMap.Items)
			{
				if(!item.IndexEqual(startItem) && !item.IndexEqual(targetItem))
				{
					if (preferVerticalDirection)
					{
						// A vertical leg is blocked only by Items with the Vertical flag, a
						// horizontal leg only by Horizontal ones, so a line may cross a
						// perpendicular wire.
						if (IsInRange(item.Y, startItem.Y, targetItem.Y) && item.X == startItem.X && (item.Occupancy & Occupancy.Vertical) != 0)
						{
							success = false;
							break;
						}

						if (!(IsInRange(item.X, startItem.X, targetItem.X) && item.Y == targetItem.Y && (item.Occupancy & Occupancy.Horizontal) != 0))
							continue;

						success = false;
						break;

					}

					if (IsInRange(item.Y, startItem.Y, targetItem.Y) && item.X == targetItem.X && (item.Occupancy & Occupancy.Vertical) != 0)
					{
						success = false;
						break;
					}
					
					if (IsInRange(item.X, startItem.X, targetItem.X) && item.Y == startItem.Y && (item.Occupancy & Occupancy.Horizontal) != 0)
					{
						success = false;
						break;
					}
				}
			}

			if (success)
				CreateSimpleCornerPath(startItem.Position, targetItem.Position, preferVerticalDirection, points);
		}

		/// <summary>
		/// Inclusive range test in either order: IsInRange(3, 5, 2) is true, IsInRange(6, 5, 2) is
		/// false.
		/// </summary>
		private static bool IsInRange(int value, int start, int target)
		{
			if (start < target)
				return value >= start && value <= target;
			
			return value >= target && value <= start;

		}
		
		/// <summary>
		/// Linear scan by squared distance; ties keep the first Item found and an empty map returns
		/// null.
		/// </summary>
		private static Item FindClosestItem(ItemMap itemMap, Vector2 cursorPosition)
		{
			double dist = double.MaxValue;
			Item item = null;
			foreach (Item i in itemMap.Items)
			{
				var tempDist = i.Position.DistanceSquared(cursorPosition);
				if (dist > tempDist)
				{
					dist = tempDist;
					item = i;
				}
			}

			return item;
		}

		/// <summary>
		/// Returns the Occupancy of the first hit that truly contains the point, or Free. Every
		/// non-Free result has Horizontal or Vertical set, and a component hit also has Component
		/// set.
		/// </summary>
		private static Occupancy IsOccluded(ISceneManager<Vector2> sceneManager, Vector2 point, double gridStep, double tolerance = 0.0001)
		{
			var result = new List<ISceneNode<Vector2>>();
			sceneManager.BoundingVolumeHierarchy.AddIntersectables(result, ref point, tolerance);

			for (int i = 0; i < result.Count; i++)
			{
				Occupancy occupancy = Occupancy.Free;
				IIntersectable<Vector2> intersectable = null;
				// A hit inside a group tagged with a Product counts as a component and is tested
				// as an axis-aligned rectangle instead of its own shape.
				if (result[i].WithParents().FirstOrDefault(n => n is GroupNode<Vector2>) is ISceneNode<Vector2> parentNode &&
				    parentNode.Tag is Product)
				{
					// Compute the bounding box of the parent node and set it up as an intersectable
					IBoundingBox<Vector2> bb = result[i].GlobalBoundingBox;
					Vector2 halfSize = bb.HalfSize;

					intersectable = new LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle.RectangleIntersectable(new Size2(halfSize.X1, halfSize.X2),
					                                                 MatrixD2.Translation(bb.Position));
					occupancy |= Occupancy.Component;
				}
				else
				{
					intersectable = (result[i] as IGeometryNode<Vector2>)?.Intersectable;
					if (intersectable == null)
						intersectable = (result[i] as TextNode<Vector2>)?.CreateIntersectable(null);
				}
				
				if (intersectable != null && intersectable.Intersects(point, tolerance))
				{
					// Probes a tenth of a grid step either side on each axis: a horizontal line
					// passes only the horizontal probes and yields Horizontal, while a filled area
					// (both pass) or a point-like hit such as a line end (neither passes) blocks
					// both directions.
					bool intersectHorizontal = intersectable.Intersects(point + new Vector2(gridStep * 0.1, 0), tolerance) && intersectable.Intersects(point - new Vector2(gridStep * 0.1, 0), tolerance);
					bool intersectVertical = intersectable.Intersects(point + new Vector2(0, gridStep * 0.1), tolerance) && intersectable.Intersects(point - new Vector2(0, gridStep * 0.1), tolerance);
					
					if ((intersectHorizontal && intersectVertical) || (!intersectHorizontal && !intersectVertical))
						occupancy |= Occupancy.Horizontal | Occupancy.Vertical;
					else if (intersectHorizontal)
						occupancy |= Occupancy.Horizontal;
					else if (intersectVertical)
						occupancy |= Occupancy.Vertical;
					return occupancy;
				}
			}

			return Occupancy.Free;
		}

		/// <summary>
		/// A*-style search over four-connected grid Items. G is set to the count of expansions so
		/// far, not to the path length, and H comes from ComputeHScore. The route is traced back
		/// through Parent links from the last Item taken, so if the target is never reached the
		/// points start at that Item rather than at the target.
		/// </summary>
		private static void FindOptimalPath(ItemMap itemMap, Item start, Item target, List<Vector2> points)
		{
			Item current = null;


			List<Item> openList = new List<Item>();
			List<Item> closedList = new List<Item>();

			List<Item> adjacentSquares = new List<Item>();
			int g = 0;


			openList.Add(start);
			while (openList.Count > 0)
			{
				int lowest = openList.Min(l => l.F);
				// Among equal F scores the first Item in the open list wins, and new Items are
				// inserted at the front.
				current = openList.First(l => l.F == lowest);

				if (current.X == target.X && current.Y == target.Y)
				{
					break;
				}

				closedList.Add(current);
				openList.Remove(current);

				adjacentSquares.Clear();
				GetWalkableAdjacentSquares(current.X, current.Y, itemMap, target, adjacentSquares);
				// Same-column (vertical) neighbours are sorted first; inserting each at the front
				// then leaves the horizontal ones ahead in the open list.
				adjacentSquares.Sort((a, b) =>
				                     {
					                     return (b.X == current.X).CompareTo(a.X == current.X);
				                     });
				g++;

				foreach (var adjacentSquare in adjacentSquares)
				{
					// if this adjacent square is already in the closed list, ignore it
					if (closedList.Any(l => l.X == adjacentSquare.X && l.Y == adjacentSquare.Y))
						continue;

					// if it's not in the open list...
					if (!openList.Any(l => l.X == adjacentSquare.X && l.Y == adjacentSquare.Y))
					{
						adjacentSquare.G = g;
						adjacentSquare.H = ComputeHScore(current, adjacentSquare, target);
						adjacentSquare.Parent = current;

						openList.Insert(0, adjacentSquare);
					}
					else // test if using the current G score make the aSquare F score lower, if yes update the parent because it means its a better path
					{
						// A shorter score re-parents an open Item but leaves its H unchanged.
						if (g + adjacentSquare.H < adjacentSquare.F)
						{
							adjacentSquare.G = g;
							adjacentSquare.Parent = current;
						}
					}
				} // end foreach 
			} // end while

			while (current != null)
			{
				points.Add(current.Position);
				current = current.Parent;
			}

		}

		/// <summary>
		/// Looks for a Free Item in the same column: row Y-1 first, then rows Y+1 to Y+3, then rows
		/// Y-2 and Y-3. Each scan stops at the grid edge or at a component, and the Item itself is
		/// returned if nothing is found. Example: a component at row 5 with Free row 4 gives row 4.
		/// </summary>
		private static Item FindFreeNeighbour(ItemMap itemMap, Item item)
		{
			var neighbour = itemMap.Items.FirstOrDefault(i => i.Y == item.Y - 1 && i.X == item.X);
			if (neighbour == null || neighbour.Occupancy.HasFlag(Occupancy.Component))
			{
				for (var offset = 1; offset <= 3; offset++)
				{
					neighbour = itemMap.Items.FirstOrDefault(i => i.Y == item.Y + offset && i.X == item.X);
					if (neighbour == null || (neighbour.Occupancy & Occupancy.Component) == Occupancy.Component)
						break;

					if (neighbour.Occupancy == Occupancy.Free)
						return neighbour;
				}
			}

			if (neighbour != null && neighbour.Occupancy == Occupancy.Free)
				return neighbour;

			for (var offset = 2; offset <= 3; offset++)
			{
				neighbour = itemMap.Items.FirstOrDefault(i => i.Y == item.Y - offset && i.X == item.X);
				if (neighbour == null || (neighbour.Occupancy & Occupancy.Component) == Occupancy.Component)
					break;

				if (neighbour.Occupancy == Occupancy.Free)
					return neighbour;
			}

			return item;
		}

		/// <summary>
		/// Collects the four grid neighbours: horizontal steps are refused into Horizontal or
		/// Component Items, vertical steps into Vertical or Component Items, and the target is
		/// always accepted so a route can end on an occupied cell.
		/// </summary>
		private static void GetWalkableAdjacentSquares(int x, int y, ItemMap itemMap, Item target, List<Item> result)
		{
			var left = GetItem(itemMap, x - 1, y);
			if (left != null)
			{
				// Check the last item from source
				if (left == target || (!left.Occupancy.HasFlag(Occupancy.Horizontal) && !left.Occupancy.HasFlag(Occupancy.Component)))
					result.Add(left);
			}

			left = GetItem(itemMap, x + 1, y);
			if (left != null)
			{
				// Check the last item from source
				if (left == target || (!left.Occupancy.HasFlag(Occupancy.Horizontal) && !left.Occupancy.HasFlag(Occupancy.Component)))
					result.Add(left);
			}

			left = GetItem(itemMap, x, y - 1);
			if (left != null)
			{
				if (left == target || (!left.Occupancy.HasFlag(Occupancy.Vertical) && !left.Occupancy.HasFlag(Occupancy.Component)))
					result.Add(left);
			}

			left = GetItem(itemMap, x, y + 1);
			if (left != null)
			{
				if (left == target || (!left.Occupancy.HasFlag(Occupancy.Vertical) && !left.Occupancy.HasFlag(Occupancy.Component)))
					result.Add(left);
			}
		}

		/// <summary>
		/// Manhattan distance from the current Item (not the neighbour) to the target, plus one for
		/// a disfavoured step. Example: current (2,5), target (6,1) gives 8; a horizontal step to
		/// (3,5) scores 9 because current is above the target, and a vertical step scores 8.
		/// </summary>
		private static int ComputeHScore(Item currentItem, Item neighbour, Item target)
		{
			int stepCosts = Math.Abs(target.X - currentItem.X) + Math.Abs(target.Y - currentItem.Y);
			
			if (currentItem.Y > target.Y)
			{
				if (neighbour.Y == currentItem.Y)
					stepCosts += 1;

			}
			else if (currentItem.Y < target.Y)
			{
				if (neighbour.Y != currentItem.Y)
					stepCosts += 1;
			}

			return stepCosts;
		}

		/// <summary>
		/// Linear lookup by grid index; returns null outside the grid.
		/// </summary>
		private static Item GetItem(ItemMap itemMap, int x, int y)
		{
			return itemMap.Items.FirstOrDefault(i => i.X == x && i.Y == y);
		}
		#endregion

		#region Inner class, enum

		/// <summary>
		/// One grid point: X is the column, Y the row, and Position is in world coordinates. G, H
		/// and Parent are scratch fields written by FindOptimalPath.
		/// </summary>
		[DebuggerDisplay("{X}:{Y}")]
		public class Item
		{
			public int G;

			public int H;

			public Item Parent;

			public Item(int x, int y, Vector2 position, Occupancy occupancy)
			{
				X = x;
				Y = y;
				Position = position;
				Occupancy = occupancy;
			}

			public int X { get; private set; }

			public int Y { get; private set; }

			public Vector2 Position { get; private set; }

			public Occupancy Occupancy { get; private set; }

			public bool IndexEqual(Item other)
			{
				return this.X == other.X && this.Y == other.Y;
			}

			public int F 
			{
				get {
					return this.G + this.H;
				}
			}
		}

		/// <summary>
		/// The grid Items plus the page borders they were built over; Contains tests a point
		/// against those borders with tolerance 0.001 and is false for an empty map.
		/// </summary>
		public class ItemMap
		{
			public ItemMap()
			{
				Items = new List<Item>();
				PageBorderNodes = new List<PageBorderNode>();
			}

			public List<PageBorderNode> PageBorderNodes { get; }

			public List<Item> Items { get; }

			public void Clear()
			{
				Items.Clear();
				PageBorderNodes.Clear();
			}

			public bool Contains(Vector2 point)
			{
				foreach (var node in PageBorderNodes)
				{
					IBoundingBox<Vector2> boundingBox = node.GlobalBoundingBox;
					if (boundingBox != null && boundingBox.Intersects(point, 0.001))
						return true;

				}

				return false;
			}
		}
		
		/// <summary>
		/// Flags combine, as in Horizontal | Vertical | Component; since Free is zero, the code
		/// tests it with equality rather than HasFlag.
		/// </summary>
		[Flags]
		public enum Occupancy
		{
			Free = 0,

			Horizontal = 1,

			Vertical = 2,

			Component = 4
		};
		
		#endregion

		#region Private

		private List<IntersectableItem> _nodes;
		private PolylineNode2D _connectionPreviewNode;
		private ItemMap _itemMap;
		/// <summary>
		/// Grid Item nearest the first confirmed point, recomputed whenever the grid is rebuilt.
		/// </summary>
		private Item _startItem;
		/// <summary>
		/// Exact first click position, used as the preview route's start and when rebuilding the
		/// grid.
		/// </summary>
		private Vector2 _startCursorPosition;
		#endregion
	}

}
