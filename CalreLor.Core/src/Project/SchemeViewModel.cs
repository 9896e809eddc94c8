using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using CalreLor.Core.AddGeneralSymbolWizard;
using CalreLor.Core.AddLoadWizard;
using CalreLor.Core.SchemeDrafting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalreLor.Core.Project
{
	/// <summary>
	///   Represents a view of the scheme of the project.
	/// </summary>
	public class SchemeViewModel : ProjectViewViewModel
	{
		#region Private DraggingLoad enum

		/// <summary>
		/// Which kind of load placement is running: None when no load is dragged, Load for an
		/// output load started by OnAddOutputLoad, LoadSymbol for a symbol group started by
		/// OnAddSymbol. Any value other than None makes cursor moves rebuild preview wires and
		/// stops UpdateConnectedLines from moving attached wires.
		/// </summary>
		private enum DraggingLoad { None, Load, LoadSymbol }

		#endregion

		#region Private NodeLinksData class

		/// <summary>
		/// Per-page working set for CreateLineLinks, built by GetDataForLineLinks. LinkNodes holds
		/// the wires whose ends may receive a cross-page link, and a polyline appears there twice
		/// when both of its ends qualify. AllNodes holds every line and polyline considered on the
		/// page and is what CanCreateLink searches for another wire passing through a connection
		/// point.
		/// </summary>
		private class NodeLinksData
		{
			#region Public constructors

			public NodeLinksData(PageBorderNode pageBorderNode)
			{
				PageBorderNode = pageBorderNode;
				LinkNodes = new List<IGeometryNode<Vector2>>();
				AllNodes = new List<IGeometryNode<Vector2>>();
			}

			#endregion

			#region Public properties

			public PageBorderNode PageBorderNode
			{
				get;
			}

			public List<IGeometryNode<Vector2>> LinkNodes
			{
				get;
			}

			public List<IGeometryNode<Vector2>> AllNodes
			{
				get;
			}

			#endregion
		}

		#endregion

		#region Private fields

		/// <summary>
		///  Nodes connected to the dragged node.
		/// </summary>
		private List<ConnectedNodeData> _connectedNodes;

		/// <summary>
		/// Template of the output load being placed; each left mouse-button release clones it and
		/// starts dragging a new copy, until OnCancel sets it back to null.
		/// </summary>
		private ISceneNode<Vector2> _loadNode;
		/// <summary>
		/// Reset to None by OnCancel and by a change of the ActiveFactory property;
		/// OnTranslatorDisabled reads it to decide whether the preview wires are turned into real
		/// wires.
		/// </summary>
		private DraggingLoad _draggingLoad;
		/// <summary>
		/// Preview wires currently in the scene; AddPreviewNode and ClearPreviewNodes keep this
		/// list, the Root's children and the snapper's ignore list in step.
		/// </summary>
		private List<IGeometryNode<Vector2>> _previewLines;
		/// <summary>
		/// Scratch list for bounding-volume queries, cleared and refilled by FindConnectedNodes and
		/// FindLineOnOppositeSideOfSymbol. Because each of them clears it first, neither may be
		/// called while the other is still iterating it.
		/// </summary>
		private List<ISceneNode<Vector2>> _buffer;

		#endregion

		#region Public constructors

		public SchemeViewModel(ProjectViewModel projectViewModel)
			: base(projectViewModel)
		{
			_connectedNodes = new List<ConnectedNodeData>();
			_previewLines = new List<IGeometryNode<Vector2>>();
			_buffer = new List<ISceneNode<Vector2>>();
		}

		#endregion

		#region Public properties

		/// <summary>
		///   Gets the dynamic background color brush property.
		/// </summary>
		public override DynamicProperty BackGroundColorProperty
		{
			get { return Helper.SchemeBackgroundColorProperty; }
		}

		/// <summary>
		/// Chooses the link list by runtime type: a ThreePoleSchemeViewModel works on the model's
		/// three-pole links and every other instance on the one-pole links, so all link code in
		/// this class serves both schemes.
		/// </summary>
		public NotifyChangeList<NodeLink> NodeLinks
		{
			get
			{
				if (this is ThreePoleSchemeViewModel)
					return ProjectViewModel.Model.ThreePoleSchemeLinks;

				return ProjectViewModel.Model.OnePoleSchemeLinks;
			}
		}

		/// <summary>
		/// Read-only view of the wires attached to the current drag, filled by FillConnectedNodes
		/// when the translator is enabled and emptied when it is disabled or the view is cleared.
		/// </summary>
		public IEnumerable<ConnectedNodeData> ConnectedNodeData => _connectedNodes;

		#endregion

		#region Public methods

		/// <summary>
		/// The editor handler is detached first so no cursor change can reach UpdateConnectedLines
		/// while the drag state is being emptied; the base class clears the rest afterwards.
		/// </summary>
		public override void Clear()
		{
			Editor.PropertyChanged -= OnEditorPropertyChanged;
			_connectedNodes.Clear();
			_buffer.Clear();
			base.Clear();
		}

		/// <summary>
		/// Places junction dots and picks wire materials for a batch of edited wires. The scene's
		/// segments, materials and per-node index ranges are gathered once, before any edited node
		/// is processed, so every node is compared against the same snapshot. oldPoints starts with
		/// the positions of the existing top-level point nodes and grows as dots are added, so two
		/// edited wires meeting at one spot get a single dot.
		/// </summary>
		public void AddPointsAndChangeMaterial(IEnumerable<IGeometryNode<Vector2>> editedNodes)
		{
			List<Vector2> nodePoints = new List<Vector2>();
			List<Vector2> sceneLineSegments = new List<Vector2>();
			List<CurveMaterial<Vector2>> sceneLineMaterials = new List<CurveMaterial<Vector2>>();
			Dictionary<ISceneNode<Vector2>, Tuple<int, int>> nodeDataRanges = new Dictionary<ISceneNode<Vector2>, Tuple<int, int>>();
			GetSegmentPointsAndMaterials(Editor.Scene, sceneLineSegments, sceneLineMaterials, nodeDataRanges);
			List<Vector2> oldPoints = new List<Vector2>();

			for (int i = 0; i < Editor.Scene.Children.Count; i++)
			{
				IGeometryNode<Vector2> node = Editor.Scene.Children[i] as IGeometryNode<Vector2>;
				if (node != null && node.Geometry is Point) // Existing junction points.
					oldPoints.Add(Editor.Scene.Children[i].GlobalTransformation.ToMatrixD2().Offset);
			}

			foreach (IGeometryNode<Vector2> node in editedNodes)
			{
				// The point list is reused; clearing it per node keeps the points of the previous
				// node out of the next count.
				nodePoints.Clear();
				Helper.AddPointsInGlobalSpace(node, nodePoints);
				AddPointsAndChangeMaterial(node, nodePoints, sceneLineSegments, sceneLineMaterials, nodeDataRanges,
					oldPoints);
			}
		}

		/// <summary>
		///  Tries to set color from connected symbol. It is used in situations when we connect a new line to a symbol pole.
		/// </summary>
		/// <param name="editedNode">The new node connected to the symbol.</param>
		/// <remarks>It is assumed that the node is already added to the scene.</remarks>
		public void TrySetMaterialFromConnectedSymbolLine(IGeometryNode<Vector2> editedNode)
		{
			var nodePoints = new List<Vector2>();
			Helper.AddPointsInGlobalSpace(editedNode, nodePoints);
			// connectedPoints[0] describes the first segment and connectedPoints[1] the last one.
			// For the polyline (0,0), (0,0.01), (0.02,0.01) the first segment is (0,0.01), whose
			// largest component is X2, so it is flagged; the last is (0.02,0), so it is not.
			bool[] connectedPoints = new bool[2];
			if (nodePoints.Count > 2)
			{
				connectedPoints[0] = (nodePoints[1] - nodePoints[0]).AbsMaxComponentIndex == 1; // switched coordinates - Line vertical
				connectedPoints[1] = (nodePoints[nodePoints.Count - 1] - nodePoints[nodePoints.Count - 2]).AbsMaxComponentIndex == 1;
				// Interior points are dropped only after both directions are known, so the two
				// remaining ends line up with connectedPoints by index; in the example above
				// RemoveRange(1, 1) keeps (0,0) and (0.02,0.01). A single point is still tested,
				// with its flag left false.
				nodePoints.RemoveRange(1, nodePoints.Count - 2);
			}
			else if (nodePoints.Count > 1)
				connectedPoints[0] = connectedPoints[1] = (nodePoints[1] - nodePoints[0]).AbsMaxComponentIndex == 1;

			List<ISceneNode<Vector2>> symbols = new List<ISceneNode<Vector2>>();

			for (int i = 0; i < nodePoints.Count; i++)
			{
				symbols.Clear();
				Vector2 pointAnchor = nodePoints[i];
				// Every node within 0.0001 of the end is a candidate; only candidates inside a
				// GroupNode count as a symbol, and the first symbol with a wire on its opposite
				// side supplies the material, after which the method returns without testing the
				// other end.
				Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(symbols, ref pointAnchor, 0.0001);
				foreach (ISceneNode<Vector2> node in symbols)
				{
					GroupNode symbol = node.FindParent(p => p is GroupNode) as GroupNode;
					if (symbol != null)
					{
						IGeometryNode<Vector2> node2 = FindLineOnOppositeSideOfSymbol(symbol, pointAnchor, connectedPoints[i]);
						if (node2 != null)
						{
							editedNode.Material = node2.Material.CloneOrDefault();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		///  Finds nodes whose geometries are part of a connection network of a specified node
		/// </summary>
		/// <param name="node">Node from whose geometry we start searching</param>
		/// <param name="point">If point is defined, we'll limit the search to the ribbon of support nodes</param>
		public List<Tuple<ISceneNode<Vector2>, Vector2>> FindConnectedNodes(IGeometryNode<Vector2> node,
			Vector2 point)
		{
			ValidationHelper.ValidateNonNullArgument(node, nameof(node));
			var nodeBv = node.GlobalBoundingBox;
			if (nodeBv == null)
				return null;
			// Helper.AddPointsInGlobalSpace fills both lists: pairOfPoints is walked below as
			// consecutive segments, while borderPoints only ranks the intersections that are
			// found.
			List<Vector2> pairOfPoints = new List<Vector2>();
			List<Vector2> borderPoints = new List<Vector2>();
			List<PointIntersection<Vector2>> intersectionPoints = new List<PointIntersection<Vector2>>();
			Helper.AddPointsInGlobalSpace(node, pairOfPoints, borderPoints);

			// if point is defined and the node is part of a product symbol,
			// keep only the points with the same X1 value as the given point
			if (!point.IsNaN() && node.FindParent(n => n is GroupNode && (n as GroupNode).Tag is Product) != null)
			{
				// Backward loops keep RemoveAt from shifting unvisited items. For a product symbol
				// with points at X1 0.100 and 0.105 and point.X1 = 0.105, only the points at 0.105
				// survive, so the search follows that one vertical strip of the symbol.
				for (int i = pairOfPoints.Count - 1; i >= 0; i--)
				{
					if (!DoubleHelper.Equal(pairOfPoints[i].X1, point.X1, 0.0001))
						pairOfPoints.RemoveAt(i);
				}

				for (int i = borderPoints.Count - 1; i >= 0; i--)
				{
					if (!DoubleHelper.Equal(borderPoints[i].X1, point.X1, 0.0001))
						borderPoints.RemoveAt(i);
				}
			}

			// set the ribbon around the node
			Vector2 minPos = nodeBv.MinCorner;
			// The ribbon is the node's global bounding box; the query collects every intersectable
			// touching it within 0.0001.
			Vector2 maxPos = nodeBv.MaxCorner;
			_buffer.Clear();
			Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(_buffer, ref minPos, ref maxPos,
				0.0001);

			List<Vector2> pointsInScene =
				new List<Vector2>(); // positions of all point nodes in the ribbon
			// iterate everything that intersects with ribbon
			for (int i = _buffer.Count - 1; i >= 0; i--)
			{
				// if node is point, save its X1 and Y1 value
				if (_buffer[i] is GeometryNode<Point>)
				{
					// Point nodes are not reported as connections; their positions go to
					// pointsInScene and serve as the fallback rule for accepting an intersection.
					// Page-border parts and the node itself are removed so they can never be
					// reported.
					pointsInScene.Add(_buffer[i].GlobalBoundingBox.Position);                                            // set the X1 and Y1 value of current point
					_buffer.RemoveAt(i);
				}
				// remove all pageborders from evaluation
				else if (_buffer[i].Parent is PageBorderNode)
					_buffer.RemoveAt(i);
				// remove given node itself
				else if (_buffer[i] == node)
					_buffer.RemoveAt(i);
			}

			// connected nodes is a list of tuples containing the node we intersect with and the point of intersection.
			var connectedNodes =
				new List<Tuple<ISceneNode<Vector2>, Vector2>>();
			// Explicit cross-page links count as connections regardless of geometry. They carry a
			// NaN point, which GetConnectedPhaseRecursive passes on, so the linked node is then
			// searched without the X1 filter above.
			foreach (NodeLink link in NodeLinks)                                                                // nodes linked to our node
				if (link.FirstNode == node)
					connectedNodes.Add(new Tuple<ISceneNode<Vector2>, Vector2>(link.SecondNode,
						Vector2.NaN));
				else if (link.SecondNode == node)
					connectedNodes.Add(new Tuple<ISceneNode<Vector2>, Vector2>(link.FirstNode, Vector2.NaN));

			// Find intersections with all nodes in the ribbon
			for (int i = _buffer.Count - 1; i >= 0; i--)
			{
				IIntersectable<Vector2> bufferIntersectable =
					(_buffer[i] as IGeometryNode<Vector2>)?.Intersectable;
				if (bufferIntersectable == null)
					continue;

				intersectionPoints.Clear();
				if (pairOfPoints.Count > 0)
				{
					// Each consecutive pair of points forms one segment. When the segment test
					// adds nothing, both endpoints are tested on their own, so a candidate
					// touching the node only at an end is still recorded.
					for (int j = 0;
						j < pairOfPoints.Count - 1;
						j++)
					{
						int oldCount = intersectionPoints.Count;
						bufferIntersectable.IntersectionPoints(intersectionPoints, pairOfPoints[j],
							pairOfPoints[j + 1] - pairOfPoints[j],
							LineTypes.Segment, 0.0001);

						// if we can't find any intersection points, test the segment end points
						if (intersectionPoints.Count == oldCount)
						{
							if (bufferIntersectable.Intersects(pairOfPoints[j], 0.0001))
								intersectionPoints.Add(new PointIntersection<Vector2>(pairOfPoints[j]));
							if (bufferIntersectable.Intersects(pairOfPoints[j + 1], 0.0001))
								intersectionPoints.Add(new PointIntersection<Vector2>(pairOfPoints[j + 1]));
						}
					}
				}
				else // otherwise test only the given point
				{
					// Reached when filtering removed every point, or when the node yielded none;
					// then only the supplied point is tested.
					if (bufferIntersectable.Intersects(point, 0.0001))
						intersectionPoints.Add(new PointIntersection<Vector2>(point));
				}

				// Acceptance rule: an intersection lying on a border point is taken; otherwise one
				// lying on an existing point node; a candidate that only crosses elsewhere is not
				// connected. Two wires crossing with no junction dot and no shared border point
				// therefore give no entry, while a T-joint marked by a dot does.
				int index = -1;
				if (pairOfPoints.Count > 0)
				{
					// find index of intersection which lies on a border point
					index = intersectionPoints.IndexOf(p => borderPoints.Contains(p.Point, 0.0001), true);
				}

				if (index >=
					0) // if the intersection is on a border point, take this intersection
				{
					// store intersection searching results (intersected scene object(_buffer), and interesction point)
					connectedNodes.Add(new Tuple<ISceneNode<Vector2>, Vector2>(_buffer[i],
						intersectionPoints[index].Point));
				}
				else // if not, take the intersection on a point node in the scene
				{
					index = intersectionPoints.IndexOf(p => pointsInScene.Contains(p.Point, 0.0001), true);
					if (index >= 0) // it's possible we haven't found any intersection (index = -1)
						connectedNodes.Add(new Tuple<ISceneNode<Vector2>, Vector2>(_buffer[i],
							intersectionPoints[index].Point));
				}
			}

			return connectedNodes;
		}

		/// <summary>
		/// Walks the wire network from testedPoint until a node carrying a phase tag is found and
		/// returns that tag, or null when none is reachable. Each node under the point starts a
		/// depth-first search; when the node belongs to a product symbol, the search starts instead
		/// from the wire on the symbol's opposite side, treating the connection as vertical, so a
		/// phase is traced through a device. testedNodes is shared by all starts, so no node is
		/// visited twice.
		/// </summary>
		public string GetConnectedPhase(Vector2 testedPoint)
		{
			const double eps = 0.0001;

			// nodes that intersect with our testedPoint
			var nodes = new List<ISceneNode<Vector2>>();

			// fill nodes that contain our testedPoint
			Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(nodes, ref testedPoint, eps);

			// remove all page border parts and non geometry nodes
			nodes.Remove(n => n.Parent is PageBorderNode);
			// Non-geometry nodes are dropped because the loop below casts every remaining node to
			// IGeometryNode.
			nodes.Remove(n => !(n is IGeometryNode<Vector2>));

			// search current intersections
			HashSet<ISceneNode<Vector2>> testedNodes = new HashSet<ISceneNode<Vector2>>();
			foreach (var node in nodes)
			{
				IIntersectable<Vector2> nodeIntersectable = (node as IGeometryNode<Vector2>).Intersectable;
				if (nodeIntersectable != null && nodeIntersectable.Intersects(testedPoint, eps))
				{
					// try to find the product symbol container
					var group = node.FindParent(n => (n as ISceneNode<Vector2>)?.Tag is Product) as ISceneNode<Vector2>;
					if (group != null)
					{
						testedNodes.Add(node);
						var seccondRequit = FindLineOnOppositeSideOfSymbol(group, testedPoint, true);
						var result = GetConnectedPhaseRecursive(seccondRequit, testedPoint, testedNodes);
						if (result != null)
							return result;
					}
					else
					{
						if (node is IGeometryNode<Vector2>)
						{
							var result = GetConnectedPhaseRecursive(node, testedPoint, testedNodes);
							if (result != null)
								return result;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		///  Sets new positions of all node link texts.
		/// </summary>
		public void UpdateNodeLinks()
		{
			// Renumbering runs first so the page numbers written into the texts below match the
			// sorted order.
			SortPageBorders();

			ISceneNode<Vector2> root = Editor.SceneManager?.Scene;
			if (root == null)
				return;

			PageBorderNode[] pageBorders = root.Children.OfType<PageBorderNode>().ToArray();
			IBoundingBox<Vector2>[] pageBorderBoxes = pageBorders.Select(n => n.GlobalBoundingBox).ToArray();

			foreach (NodeLink nodeLink in NodeLinks)
			{
				// Both texts move to their link's connection points and each shows the opposite
				// end's page and column, so the text beside the first node tells where the second
				// node continues. The anchors follow the flags returned by GetConnectionPoint. A
				// node's page is found from its bounding-box center, and when that center lies on
				// no page, the text value becomes null.
				Vector2 firstConnectionPoint = NodeLink.GetConnectionPoint(this, nodeLink.FirstNode, false, out bool firstLineVertical);
				Vector2 secondConnectionPoint = NodeLink.GetConnectionPoint(this, nodeLink.SecondNode, true, out bool secondLineVertical);
				PageBorderNode firstNodePageBorder = FindPageBorderNode(nodeLink.FirstNode, pageBorders, pageBorderBoxes);
				PageBorderNode secondNodePageBorder = FindPageBorderNode(nodeLink.SecondNode, pageBorders, pageBorderBoxes);
				nodeLink.FirstNodeText.Transformation = MatrixD2.Translation(firstConnectionPoint);
				nodeLink.SecondNodeText.Transformation = MatrixD2.Translation(secondConnectionPoint);
				GetTextAnchors(firstLineVertical, secondLineVertical, out RelativePositions firstLineAnchor, out RelativePositions secondLineAnchor);
				nodeLink.FirstNodeText.Material =
					nodeLink.FirstNodeText.Material.CloneWithChange(nodeLink.FirstNodeText.Material.Size, firstLineAnchor);
				nodeLink.SecondNodeText.Material =
					nodeLink.SecondNodeText.Material.CloneWithChange(nodeLink.SecondNodeText.Material.Size, secondLineAnchor);
				nodeLink.FirstNodeText.Value = GetLinkText(secondNodePageBorder, secondConnectionPoint);
				nodeLink.SecondNodeText.Value = GetLinkText(firstNodePageBorder, firstConnectionPoint);
			}

			// Contact tables print page positions as well, so they are regenerated after the
			// renumbering.
			UpdateContactTables(root, pageBorders, pageBorderBoxes);
		}

		/// <summary>
		/// Adds node for preview.
		/// </summary>
		/// <param name="previewNode">Preview node to add.</param>
		public void AddPreviewNode(IGeometryNode<Vector2> previewNode)
		{
			// The preview wire is added to the children of the scene manager's Root and registered
			// as ignored by the snapper, so the cursor does not snap to it; ClearPreviewNodes
			// undoes both steps.
			ValidationHelper.ValidateNonNullArgument(previewNode, nameof(previewNode));
			Editor.SceneManager.Root.Children.Add(previewNode);
			Snapper.Settings.IgnoredNodes.Add(previewNode);
			_previewLines.Add(previewNode);
		}

		public void ClearPreviewNodes()
		{
			for (int i = _previewLines.Count - 1; i >= 0; i--)
			{
				Editor.SceneManager.Root.Children.Remove(_previewLines[i]);
				Snapper.Settings.IgnoredNodes.Remove(_previewLines[i]);
			}

			_previewLines.Clear();
		}

		/// <summary>
		/// Creates LNPE wires.
		/// </summary>
		public virtual ISceneNode<Vector2>[] CreateLNPEWires()
		{
			// Two groups are built with the length from GetWiresLength: L1, L2, L3 and N at
			// vertical offset 0, and PE one grid step lower with a dash-dot material. With a grid
			// step of 0.005 the PE wire lies at offset -0.005.
			double length = GetWiresLength();
			double verticalDistance = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			var enumerable1 = CreateLineNode(length, 0.0, "L1,L2,L3,N", null);
			var enumerable2 = CreateLineNode(length, -verticalDistance, "PE", Helper.CreateCurveDashedDotMaterial(DefaultColor));
			return enumerable1.Concat(enumerable2).ToArray();
		}

		/// <summary>
		/// Creates lpen wires.
		/// </summary>
		public virtual ISceneNode<Vector2>[] CreateLPENWires()
		{
			// Same layout as CreateLNPEWires, except that the upper group has no N and the lower
			// wire is labelled PEN.
			double length = GetWiresLength();
			double verticalDistance = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			var enumerable1 = CreateLineNode(length, 0.0, "L1,L2,L3", null);
			var enumerable2 = CreateLineNode(length, -verticalDistance, "PEN", Helper.CreateCurveDashedDotMaterial(DefaultColor));
			return enumerable1.Concat(enumerable2).ToArray();
		}

		/// <summary>
		/// Creates l wires.
		/// </summary>
		public virtual ISceneNode<Vector2>[] CreateLWires()
		{
			return CreateLineNode(GetWiresLength(), 0.0, "L1,L2,L3", null).ToArray();
		}

		/// <summary>
		/// Appends to buffer the nodes that belong to a page. Only entries added by this call, from
		/// startCount on, are inspected, so whatever the caller already had in buffer is left
		/// alone.
		/// </summary>
		public void AddNodesInPageBorder(PageBorderNode pageBorder, List<ISceneNode<Vector2>> buffer)
		{
			ValidationHelper.ValidateNonNullArgument(pageBorder, nameof(pageBorder));
			ValidationHelper.ValidateNonNullArgument(buffer, nameof(buffer));
			IBoundingBox<Vector2> bb = pageBorder.GlobalBoundingBox;
			if (bb == null)
				return;

			Vector2[] corners = bb.Corners;
			ISceneManager<Vector2> sceneManager = Editor.SceneManager;
			int startCount = buffer.Count;

			// Nodes intersecting the page border.
			sceneManager.BoundingVolumeHierarchy.AddIntersectables(buffer, pageBorder.GlobalBoundingBox, 1e-06);

			// Symbol nodes can cross more than one page.
			HashSet<ISceneNode<Vector2>> additionalNodes = new HashSet<ISceneNode<Vector2>>();
			// Page borders, their parts and nodes without a bounding box are discarded. A node
			// reaching outside the page is kept only when its intersectable crosses one of the
			// page's four edges. A nested node lying fully inside is replaced by its top-level
			// ancestor under the Scene, collected in a set so that a shared ancestor enters once.
			for (int i = buffer.Count - 1; i >= startCount; i--)
			{
				ISceneNode<Vector2> node = buffer[i];
				if (node is PageBorderNode || node.Parent is PageBorderNode)
				{
					buffer.RemoveAt(i);
					continue;
				}

				Vector2[] corners2 = node.GlobalBoundingBox?.Corners;
				if (corners2 == null)
				{
					buffer.RemoveAt(i);
					continue;
				}

				if (!corners2.All(c => bb.Intersects(c, 1e-06)))
				{
					// 'node' can go outside page boundaries (symbol).
					// We remove it if its intersectable doesn't intersect any edge of the page border.
					IIntersectable<Vector2> intersectable = ((node as IGeometryNode<Vector2>)?.Intersectable
						?? (node as IIntersectableSource<Vector2>)?.CreateIntersectable(null));
					// The corners are taken as a closed loop, so the four tests cover the edges
					// 0-1, 1-2, 2-3 and 3-0.
					if (intersectable == null || !intersectable.Intersects(corners[0], corners[1] - corners[0], LineTypes.Segment, 1e-06)
						&& !intersectable.Intersects(corners[1], corners[2] - corners[1], LineTypes.Segment, 1e-06)
						&& !intersectable.Intersects(corners[2], corners[3] - corners[2], LineTypes.Segment, 1e-06)
						&& !intersectable.Intersects(corners[3], corners[0] - corners[3], LineTypes.Segment, 1e-06))
						buffer.RemoveAt(i);
				}
				else if (node.Parent != sceneManager.Scene)
				{
					while (node.Parent != sceneManager.Scene)
						node = node.Parent;

					additionalNodes.Add(node);
					buffer.RemoveAt(i);
				}
			}

			// Lifted ancestors are appended after the scan, so the backward loop never examines
			// them.
			buffer.Add(additionalNodes);
		}

		/// <summary>
		/// Cuts a line that crosses several page borders into separate lines and links them.
		/// </summary>
		/// <param name="geometryNode">The line node.</param>
		public bool CutAcrossPageBorderNodeBoundaries(IGeometryNode<Vector2> geometryNode)
		{
			// Returns true only when the wire was replaced by several pieces;
			// OnFactoryModellingFinished then ends the open transaction.
			if (geometryNode == null || geometryNode.Parent == null)
				return false;
			IBoundingBox<Vector2> bb = geometryNode.GlobalBoundingBox;
			_ = geometryNode.Intersectable;
			if (bb == null)
				return false;

			// Only geometries that mesh themselves into polylines are handled; the mesh is moved
			// into global space so it can be compared with the page-border boxes.
			PolylineMesh polylines = null;
			if (geometryNode.Geometry is IMeshable<ICurveMeshParameters<Vector2>, Vector2>)
				polylines = (geometryNode.Geometry as IMeshable<ICurveMeshParameters<Vector2>, Vector2>).ToPolylines(
					Helper.MeshParameters2D);

			if (polylines == null)
				return false;

			if (geometryNode.GlobalTransformation != null)
				polylines.Transform(geometryNode.GlobalTransformation);
			polylines.ApplyTransformation(false);
			List<PageBorderNode> pageBorderNodes = new List<PageBorderNode>();
			foreach (PageBorderNode rectangle in Editor.SceneManager.Scene.Children.OfType<PageBorderNode>())
			{
				IBoundingBox<Vector2> b = rectangle.GlobalBoundingBox;
				if (b != null && b.Intersects(bb, 0.0001))
					pageBorderNodes.Add(rectangle);
			}

			// A wire touching fewer than two page borders stays whole.
			if (pageBorderNodes.Count < 2)
				return false;

			double wireOffset = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			var polylineMeshes = new List<PolylineMesh>();
			polylineMeshes.Add(polylines);
			// Every page after the first, in scene-children order, cuts the current remainder
			// twice at grid-aligned X1 values one grid step to the left and right of that page's
			// left edge, and only what lies beyond the second cut is kept as the next piece.
			// Example: a grid step of 0.005 and a left edge at X1 0.25 give cutStart X1 =
			// floor(0.245) = 0.245 and cutEnd X1 = ceiling(0.255) = 0.255.
			for (int i = 1; i < pageBorderNodes.Count; i++)
			{
				Vector2 currentBorderLowerLeft = pageBorderNodes[i].GlobalBoundingBox.MinCorner;
				Vector2 cutStart = new Vector2(LorsaRa.Common.Helper.FloorToMultiple(currentBorderLowerLeft.X1 - wireOffset,
					wireOffset, 12), currentBorderLowerLeft.X2);
				Vector2 cutEnd = new Vector2(LorsaRa.Common.Helper.CeilingToMultiple(currentBorderLowerLeft.X1 + wireOffset,
					wireOffset), currentBorderLowerLeft.X2);
				Helper.CutMesh(polylineMeshes.Last(), cutStart, Vector2.E2, LineTypes.Ray,
					out PolylineMesh polylinesAfterBorder);
				if (polylinesAfterBorder != null)
					Helper.CutMesh(polylinesAfterBorder, cutEnd, Vector2.E2, LineTypes.Ray,
						out polylinesAfterBorder);
				if (polylinesAfterBorder != null)
					polylineMeshes.Add(polylinesAfterBorder);
			}

			// Empty pieces are dropped; with fewer than two pieces left the wire is not replaced.
			polylineMeshes.Remove(m => m.ChildrenIndexes.Count == 0);
			if (polylineMeshes.Count > 1)
			{
				List<GeometryNode<Polyline>> newNodes = new List<GeometryNode<Polyline>>();
				IMaterial<Vector2> newNodesMaterial = geometryNode.Material;
				foreach (PolylineMesh m in polylineMeshes)
					for (int i = 0; i < m.ChildrenIndexes.Count; ++i)
					{
						// Each polyline of each piece becomes its own node with the original
						// material, added under the original node's parent.
						var geometryNode2 = m.CreateGeometry(i).Node2D(
							newNodesMaterial.CloneOrDefault());
						geometryNode2.Transformation = geometryNode2.Transformation;
						geometryNode.Parent.Children.Add(geometryNode2);
						newNodes.Add(geometryNode2);
					}

				// The original is removed and the hierarchy regenerated before linking, since
				// CreateLineLinks finds the pieces through bounding-volume queries.
				geometryNode.RemoveFromParent();
				Editor.SceneManager.RegenerateBVHIfSuppressed();
				// Consecutive pieces are linked pairwise. Passing the pair as the selection limits
				// CreateLineLinks to these two nodes and turns its distance tests off, so the
				// maxDistance of ten grid steps does not restrict them.
				for (int i = 0; i < newNodes.Count - 1; ++i)
				{
					ISceneManager<Vector2> sm = Editor.SceneManager;
					CreateLineLinks(sm, new[] { newNodes[i], newNodes[i + 1] }, wireOffset * 10.0, false);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		///  Applies background and grid settings to the editor.
		/// </summary>
		public override void SetFromSettings()
		{
			if (TypeHelper.IsNull(Editor))
				return;

			// Every render window's background, the grid color, the snap step and the grid
			// visibility are read from application settings; the grid keeps its existing curve
			// material except for the new brush.
			ApplicationSettings settings = ApplicationSettings.Instance;
			RenderWindow<Vector2>[] renderWindows = Editor.RenderWindows;
			if (renderWindows != null)
				foreach (RenderWindow<Vector2> renderWindow in renderWindows)
					renderWindow.Host.BackgroundColor = settings.GetValue<IColor>(Helper.SchemeBackgroundColorProperty);
			WorkingPlane<Vector2> workingPlane = Editor.WorkingPlane;
			CurveMaterial<Vector2> material = workingPlane.Material as CurveMaterial<Vector2>;
			workingPlane.Material = material.CloneWithChange(new ColorBrush(settings.GetValue<IColor>(Helper.SchemeGridLinesColorProperty), 0.25, true));
			workingPlane.Geometry.SnapPointsStep = settings.GetValue<double>(Helper.SchemeGridStepProperty);
			workingPlane.IsVisible = settings.GetValue<bool>(Helper.SchemeShowGridProperty);
		}

		/// <summary>
		///   Gets a length of wires.
		/// </summary>
		public static double GetWiresLength()
		{
			// Only A4 and A3 are handled, giving 0.25 and 0.38; any other size throws
			// NotSupportedException.
			PageBorderSize borderSize = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
			switch (borderSize)
			{
				case PageBorderSize.A4:
					return 250 * 0.001;

				case PageBorderSize.A3:
					return 380 * 0.001;

				default:
					throw new NotSupportedException($"Page border size {borderSize} is not supported.");
			}
		}

		/// <summary>
		///   Sorts page borders from the top to the bottom and left to right.
		/// </summary>
		public static void SortPageBorders(List<PageBorderNode> pageBorderNodes)
		{
			// Pages whose X2 positions differ by more than 0.05 are ordered with the larger X2
			// first; otherwise they count as one row and are ordered by X1. Example: A at (0,
			// 0.30) and B at (0.30, 0.27) differ by 0.03, form one row, and A comes first by X1;
			// with B at (0.30, 0.20) A still comes first, now as the higher page.
			pageBorderNodes.Sort((a, b) =>
			{
				Vector2 posA = a.GlobalBoundingBox.Position;
				Vector2 posB = b.GlobalBoundingBox.Position;
				const double yUncertainty = 0.05;
				int sortResult = 0;
				if (!DoubleHelper.Equal(posA.X2, posB.X2, yUncertainty))
					sortResult = posB.X2.CompareTo(posA.X2);
				if (sortResult == 0)
					sortResult = posA.X1.CompareTo(posB.X1);
				return sortResult;
			});
		}

		/// <summary>
		///  Adds a new page border to the right of the existing ones.
		/// </summary>
		public static PageBorderNode AddPageBorderNode(Project project, ISceneNode<Vector2> scene, IColor textColor)
		{
			// The new page takes the position after the highest existing one and is shifted right
			// by the largest X1 of the merged local boxes of the existing pages, keeping X2 at 0;
			// when the merge returns null the page is not moved.
			ValidationHelper.ValidateNonNullArgument(project, nameof(project));
			ValidationHelper.ValidateNonNullArgument(scene, nameof(scene));
			int position = GetPositionForNewPageBorderNode(scene);
			PageBorderSize borderSize = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
			PageBorderNode pageBorderNode = new PageBorderNode(project, borderSize, textColor, position, false, false);
			IBoundingBox<Vector2> bb =
				LorsaRa.Math.LinearAlgebra.Geometry.Helper.Merge(scene.Children.OfType<PageBorderNode>().Select(n => n.BoundingBox));
			if (bb != null)
			{
				var right = bb.MaxCorner.X1;
				pageBorderNode.Transform(MatrixD2.Translation(right, 0.0));
			}

			scene.Children.Add(pageBorderNode);
			return pageBorderNode;
		}

		public override Vector2 SelectDragPoint(ISceneNode<Vector2> dragedNode)
		{
			// Page borders are dragged by their top-left corner, that is min X1 and max X2 of the
			// local box; other nodes follow the base rule.
			PageBorderNode pageBorderNode = dragedNode as PageBorderNode;
			if (pageBorderNode != null)
			{
				IBoundingBox<Vector2> bb = pageBorderNode.BoundingBox;
				return new Vector2(bb.MinCorner.X1, bb.MaxCorner.X2);
			}
			return base.SelectDragPoint(dragedNode);
		}

		/// <summary>
		///  Gets the point on the opposite side of a symbol in the direction of a segment.
		/// </summary>
		public static Vector2 GetPointOnOppositeSymbolSide(BoundingBox symbolBV, Vector2 point, Vector2 segmentDirection)
		{
			// The point is moved by the symbol's full size along the segment's dominant axis, and
			// the result is kept only when it is as far from the box center as the start point.
			// Example: center (0,0), half size (1,0.5), point (-1,0), direction (1,0): the offset
			// (2,0) gives (1,0) with squared distance 1 on both sides, so (1,0) is returned; from
			// (1,0) the result (3,0) has 9 against 1, so (1,0) itself is returned.
			Vector2 offset = symbolBV.HalfSize * 2.0;
			if (segmentDirection.AbsMaxComponentIndex == 0)
				offset.X2 = 0.0;
			else
				offset.X1 = 0.0;

			Vector2 oppositePoint = point + offset;
			if (DoubleHelper.Equal(oppositePoint.DistanceSquared(symbolBV.Position), point.DistanceSquared(symbolBV.Position), 1e-06))
				return oppositePoint;

			return point;
		}

		/// <summary>
		///  Gets the contact table column for a contact name (main, normally open, normally closed).
		/// </summary>
		public static int GetContactTableColumn(string name)
		{
			// Prefixes are checked case-insensitively in the order m, no, nc; "NO 13" gives 1,
			// "nc2" gives 2, "Main" gives 0, while null or "X1" give -1. The result indexes the
			// three columns built by GenerateContactTable.
			if (name == null)
				return -1;
			if (name.StartsWith("m", StringComparison.OrdinalIgnoreCase))
				return 0;
			if (name.StartsWith("no", StringComparison.OrdinalIgnoreCase))
				return 1;
			if (name.StartsWith("nc", StringComparison.OrdinalIgnoreCase))
				return 2;
			return -1;
		}
		#endregion

		#region Protected properties

		protected override double InitialCameraWidth => 0.2;

		protected override DynamicProperty ProjectCameraProperty => Helper.OnePoleSchemeCameraProperty;

		/// <summary>
		/// Virtual so a derived view can supply its own symbol set; OnCanAddSymbol disables
		/// AddSymbol when the set is null or empty.
		/// </summary>
		protected virtual IList<ISceneNode<Vector2>> GeneralSymbols =>
			(AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel as ProjectsViewModel).OnePoleSchemeSymbols;

		/// <summary>
		///  Gets the text to be shown in the dragging transaction in the undo/redo stack.
		/// </summary>
		protected override string DraggingTransactionText => ResourceValue<string>.GetValue("ProductsAddedToScheme");

		protected override ProjectView ProjectView => ProjectView.Scheme;

		#endregion

		#region Protected methods

		/// <summary>
		///  Takes care of the initial commands creation.
		/// </summary>
		protected override void InitCommands()
		{
			// Each command is registered with its handler, an optional can-execute check and a
			// resource text; the five commands with a check are available only while it returns
			// true.
			base.InitCommands();

			Commands.Add(OnAddCornerPolyline, null, "CornerLine", ResourceValue<string>.GetValue("CornerLine"));
			Commands.Add(OnAddSmartPolyline, null, "SmartLine", ResourceValue<string>.GetValue("SmartLine"));
			Commands.Add(OnAddLWires, null, "AddLWires", ResourceValue<string>.GetValue("LWires"));
			Commands.Add(OnAddLPENWires, null, "AddLPENWires", ResourceValue<string>.GetValue("LPENWires"));
			Commands.Add(OnAddLNPEWires, null, "AddLNPEWires", ResourceValue<string>.GetValue("LNPEWires"));
			Commands.Add(OnAddOutputLoad, null, "AddLoadOutput", ResourceValue<string>.GetValue("AddOutputLoad"));
			Commands.Add(OnAddPageBorderCommand, null, "AddPageBorder", ResourceValue<string>.GetValue("AddPageBorder"));
			Commands.Add(OnAddSymbol, OnCanAddSymbol, "AddSymbol", ResourceValue<string>.GetValue("AddOutputLoad"));
			Commands.Add(OnCreateLinks, OnCanCreateLinks, "CreateLinks", ResourceValue<string>.GetValue("CreateLinks"));
			Commands.Add(OnAddContactTable, OnCanAddContactTable, "AddContactTable", ResourceValue<string>.GetValue("AddContactTable"));
			Commands.Add(OnRemoveLinks, null, "RemoveLinks", ResourceValue<string>.GetValue("RemoveLinks"));
			Commands.Add(OnChangePageBorderSizeToA4, OnCanChangePageBorderSizeToA4, "ChangePageBorderSizeToA4", ResourceValue<string>.GetValue("SetPageBorderToA4"));
			Commands.Add(OnChangePageBorderSizeToA3, OnCanChangePageBorderSizeToA3, "ChangePageBorderSizeToA3", ResourceValue<string>.GetValue("SetPageBorderToA3"));
		}

		/// <summary>
		///  Executed after factories modelling is finished.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Parameter for the event.</param>
		protected override void OnFactoryModellingFinished(object sender, EventArgs e)
		{
			// Order matters: junction dots and the adopted material come first, the symbol-based
			// material may then replace it, and the split runs last so every piece is given the
			// final material. When a split happened, the action stack's transaction is ended here,
			// before the base handler runs.
			IGeometryNode<Vector2> editedNode = ((sender as SceneNodeFactory<Vector2>).EditedNode as IGeometryNode<Vector2>);
			if (editedNode != null)
			{
				AddPointsAndChangeMaterial(new[] { editedNode });
				TrySetMaterialFromConnectedSymbolLine(editedNode);
				if (CutAcrossPageBorderNodeBoundaries(editedNode))
					Model.ActionStack.EndTransaction();
			}
			base.OnFactoryModellingFinished(sender, e);
		}

		/// <summary>
		///  Changes translator value after translator is enabled.
		/// </summary>
		/// <remarks>It goes through translated nodes and add labels that are linkes to those nodes.</remarks>
		protected override void OnTranslatorEnabled()
		{
			// Link texts move with their wires: for each translated node that is an end of a link,
			// that end's text is added to the translated set when it is in the scene. The loop
			// only walks the entries that were present at the start, from the back, so appended
			// texts are not examined themselves, and the translator's list is replaced only when
			// something was added.
			base.OnTranslatorEnabled();
			if (Translator.TranslatedNodes == null)
				return;

			var translatedNodes = new List<ISceneNode<Vector2>>(Translator.TranslatedNodes);
			NotifyChangeList<NodeLink> links = NodeLinks;
			for (int i = translatedNodes.Count - 1; i >= 0; --i)
			{
				foreach (NodeLink link in links)
				{
					if (link.FirstNode == translatedNodes[i])
					{
						if (link.FirstNodeText?.Parent != null)
							translatedNodes.AddNotContained(link.FirstNodeText);
					}
					else if (link.SecondNode == translatedNodes[i])
					{
						if (link.SecondNodeText?.Parent != null)
							translatedNodes.AddNotContained(link.SecondNodeText);
					}
				}
			}

			if (translatedNodes.Count != Translator.TranslatedNodes.Count)
				Translator.TranslatedNodes = translatedNodes;

			// Wires attached to the dragged nodes are collected and ignored by the snapper, so the
			// cursor does not snap to lines that move with it; subscribing afterwards makes each
			// cursor change run UpdateConnectedLines.
			FillConnectedNodes();
			foreach (ConnectedNodeData connectedNode in _connectedNodes)
				Snapper.Settings.IgnoredNodes.Add(connectedNode.ConnectedNode);

			Editor.PropertyChanged += OnEditorPropertyChanged;
		}

		/// <summary>
		///  Updates links, preview lines and line materials after dragging is finished.
		/// </summary>
		protected override void OnTranslatorDisabled()
		{
			// Unsubscribing and clearing first stops further wire updates; the link texts are
			// repositioned with the action stack suppressed, so this repositioning is not recorded
			// as an undo step.
			base.OnTranslatorDisabled();
			Editor.PropertyChanged -= OnEditorPropertyChanged;
			_connectedNodes.Clear();
			ActionStack actionStack = ProjectViewModel.Model.ActionStack;
			using (actionStack.Suppress())
			{
				UpdateNodeLinks();
			}

			// After a load drag the preview wires become real: clones with material and tag
			// cleared are added to the scene inside the transaction at the front of UndoActions,
			// so they belong to the same undo step as the load, and junctions and materials are
			// computed for them. _draggingLoad is left unchanged here; OnCancel and a change of
			// ActiveFactory reset it.
			if (_draggingLoad != DraggingLoad.None)
			{
				Transaction transaction = actionStack.UndoActions.FirstOrDefault() as Transaction;
				if (transaction != null)
				{
					using (Model.ActionStack.ResumeTransaction(transaction))
					{
						IGeometryNode<Vector2>[] lines = _previewLines.Select(n => n.CloneOrDefault()).ToArray();
						foreach (IGeometryNode<Vector2> line in lines)
						{
							line.Material = null;
							line.Tag = null;
							Editor.SceneManager.Scene.Children.Add(line);
						}

						AddPointsAndChangeMaterial(lines);
						ClearPreviewNodes();
					}
				}
			}

			// Wires changed by the active factories during the drag also get junctions and
			// materials. The work joins the last transaction when that entry is a Transaction;
			// otherwise a transaction is begun from the last action.
			if (actionStack.UndoActionsCount() > 0)
			{
				HashSet<IGeometryNode<Vector2>> manipulatedNodes = new HashSet<IGeometryNode<Vector2>>();
				foreach (SceneNodeFactory<Vector2> factory in Observers.OfType<SceneNodeFactory<Vector2>>())
					foreach (IGeometryNode<Vector2> node in factory.ManipulatedNodes.OfType<IGeometryNode<Vector2>>())
						manipulatedNodes.Add(node);

				if (manipulatedNodes.Count > 0)
				{
					Transaction lastTransaction = actionStack.UndoActions.First() as Transaction;
					if (lastTransaction != null)
					{
						using (actionStack.ResumeTransaction(lastTransaction))
						{
							AddPointsAndChangeMaterial(manipulatedNodes);
							foreach (IGeometryNode<Vector2> node in manipulatedNodes)
								TrySetMaterialFromConnectedSymbolLine(node);
						}
						return;
					}

					using (actionStack.BeginTransactionFromLastAction())
					{
						AddPointsAndChangeMaterial(manipulatedNodes);
						foreach (IGeometryNode<Vector2> node in manipulatedNodes)
							TrySetMaterialFromConnectedSymbolLine(node);
					}
				}
			}
		}

		/// <summary>
		///  Removes a node together with its links and junction points that are no longer needed.
		/// </summary>
		protected override void DoRemoveNode(ISceneNode<Vector2> node)
		{
			// Links touching the node are removed, pages are renumbered when a page border was
			// removed, and contact tables are regenerated because the page positions they print
			// may have changed.
			base.DoRemoveNode(node);
			RemoveNodeLinks(node);
			if (node is PageBorderNode)
				SortPageBorders();
			ISceneNode<Vector2> scene = Editor.Scene;
			PageBorderNode[] pageBorders = scene.Children.OfType<PageBorderNode>().ToArray();
			IBoundingBox<Vector2>[] pageBorderBoxes = pageBorders.Select(n => n.GlobalBoundingBox).ToArray();
			UpdateContactTables(scene, pageBorders, pageBorderBoxes);

			if (node is IGeometryNode<Vector2> geometryNode)
			{
				// Each point of a removed wire is counted against the remaining segments. A count
				// of exactly 2 means the point now lies inside one wire or where two wire ends
				// meet, so the first point node found there is removed; counts of 3 or more keep
				// it. Example: removing the branch of a T leaves the point inside the straight
				// wire with count 2, so its dot goes.
				List<Vector2> nodePoints = new List<Vector2>();
				Helper.AddPointsInGlobalSpace(geometryNode, nodePoints);
				List<Vector2> sceneLineSegments = new List<Vector2>();
				Dictionary<ISceneNode<Vector2>, Tuple<int, int>> nodeDataRanges = new Dictionary<ISceneNode<Vector2>, Tuple<int, int>>();
				GetSegmentPointsAndMaterials(Editor.Scene, sceneLineSegments, null, nodeDataRanges);
				int beginIndex = -1;
				int endIndex = -1;
				// If the node still has a segment range, its own segments are excluded; without
				// one, -1/-1 excludes nothing.
				if (nodeDataRanges.TryGetValue(node, out Tuple<int, int> data))
				{
					beginIndex = data.Item1;
					endIndex = data.Item2;
				}

				int[] nodesIntersections = new int[nodePoints.Count];
				FindIntersectionsAndSetMaterials(nodePoints, nodesIntersections, sceneLineSegments, null, beginIndex, endIndex);
				List<ISceneNode<Vector2>> pointNodes = new List<ISceneNode<Vector2>>();
				for (int i = 0; i < nodesIntersections.Length; ++i)
				{
					if (nodesIntersections[i] == 2)
					{
						Vector2 point = nodePoints[i];
						// A tolerance of 1e-17 makes this an exact-position lookup.
						Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(pointNodes, ref point, 1e-17);
						for (int j = 0; j < pointNodes.Count; ++j)
						{
							IGeometryNode<Vector2> pointNode = pointNodes[j] as IGeometryNode<Vector2>;
							if (pointNode != null && pointNode.Geometry is Point && pointNode.Parent != null)
							{
								pointNode.Parent.Children.Remove(pointNode);
								break;
							}
						}

						pointNodes.Clear();
					}
				}
			}
		}

		/// <summary>
		///  Moves the nodes so that the drag point of the first node is under the cursor.
		/// </summary>
		protected void EnsureDragPoint(IList<ISceneNode<Vector2>> nodes)
		{
			// All nodes are moved by the same offset, from the first node's drag point to the
			// cursor, so their relative layout is kept.
			if (nodes.IsNullOrEmpty())
				return;

			Vector2 dragPoint = SelectDragPoint(nodes[0]);
			foreach (ISceneNode<Vector2> node in nodes)
			{
				node.Transform(MatrixD2.Translation(-dragPoint));
				node.Transform(MatrixD2.Translation(Editor.CursorPositionInWorld));
			}
		}

		protected override void InitNodeFactories()
		{
			base.InitNodeFactories();
			this.AddGeometryNodeFactory<Polyline>(new CornerLineNodeFactory { AutoReset = true }, null);
			this.AddGeometryNodeFactory<Polyline>(new SmartLineNodeFactory { AutoReset = true }, null);
		}

		protected override void OnCancel()
		{
			// While an output load is being placed, cancelling ends the repeated placement and
			// removes the nodes still held by the translator from the scene. Load dragging then
			// stops, and the preview wires are removed after the base cancel.
			if (_loadNode != null)
			{
				Editor.SceneViewerMouseLeftButtonUp -= OnSceneViewerMouseLeftButtonUp;
				_loadNode = null;
				if (Translator.TranslatedNodes != null)
				{
					foreach (ISceneNode<Vector2> node in Translator.TranslatedNodes)
						node.RemoveFromParent();
				}
			}

			_draggingLoad = DraggingLoad.None;
			base.OnCancel();
			ClearPreviewNodes();
		}

		/// <summary>
		/// Drag point used for symbols added by OnAddSymbol; virtual so a derived view can choose
		/// another, and by default equal to SelectDragPoint.
		/// </summary>
		protected virtual Vector2 SelectedLoadNodeDragPoint(ISceneNode<Vector2> sceneNode)
		{
			return SelectDragPoint(sceneNode);
		}

		/// <summary>
		///  Shows preview lines from the dragged load to the nearest wires.
		/// </summary>
		protected override void OnSceneEditorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnSceneEditorPropertyChanged(sender, e);
			if (e.PropertyName != "CursorPositionOnViewport")
				return;

			// During a load drag the preview wires are rebuilt from scratch on each cursor move.
			// For every translated node, one preview is drawn per estimated pole, from the point
			// returned by CornerLineNodeFactory.FindClosestPoint to the pole position; poles are
			// spread right of the cursor one grid step apart, so three poles with a step of 0.005
			// end at cursor X1 + 0, + 0.005 and + 0.01. A NaN closest point means no preview for
			// that pole.
			if (_draggingLoad != DraggingLoad.None)
			{
				ClearPreviewNodes();
				double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
				// The hierarchy is regenerated first so the searches below see the current scene.
				Editor.SceneManager.RegenerateBVHIfSuppressed();
				IEnumerable<IBoundingBox<Vector2>> pageBorderBoxes = Editor.SceneManager.Scene.Children.OfType<PageBorderNode>().Select(n => n.GlobalBoundingBox);
				foreach (ISceneNode<Vector2> node in Translator.TranslatedNodes)
				{
					if (node.BoundingBox != null)
					{
						int polesCount = PhaseConnection.EstimateNumberOfPolesFromGeometry(node);
						List<Vector2> points = new List<Vector2>();
						List<ISceneNode<Vector2>> nodes = new List<ISceneNode<Vector2>>();
						List<ISceneNode<Vector2>> nodesUnderCursor = new List<ISceneNode<Vector2>>();
						for (int i = 0; i < polesCount; i++)
						{
							Vector2 lineEnd = Editor.CursorPositionInWorld + new Vector2(gridStep * i, 0.0);
							IGeometryNode<Vector2> nodeUnderCursor = CornerLineNodeFactory.FindNodeUnderCursor(Editor.SceneManager.BoundingVolumeHierarchy, nodesUnderCursor, lineEnd);
							IBoundingBox<Vector2> pageBorderBox = pageBorderBoxes.FirstOrDefault(b => b.Intersects(lineEnd, 1e-06));
							Vector2 closestPoint = CornerLineNodeFactory.FindClosestPoint(nodeUnderCursor, pageBorderBox, nodes, points,
								Editor.SceneManager.BoundingVolumeHierarchy, lineEnd, Vector2.E2);
							if (!closestPoint.IsNaN())
							{
								GeometryNode<Polyline> previewNode = new Polyline(new[] { closestPoint, lineEnd }).Node2D(Helper.CreateCurvePreviewMaterial());
								previewNode.Tag = Helper.PreviewNodeTag;
								AddPreviewNode(previewNode);
							}
						}
					}
				}
			}
		}

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			// Any change of the active factory ends load dragging, which stops preview rebuilding.
			if (propertyName == "ActiveFactory")
				_draggingLoad = DraggingLoad.None;
		}

		/// <summary>
		///  Sorts page borders and renumbers their positions.
		/// </summary>
		private void SortPageBorders()
		{
			// Positions become 1-based in sorted order, so the top-left page is number 1.
			ISceneNode<Vector2> scene = Editor?.SceneManager?.Scene;
			if (scene == null)
				return;

			List<PageBorderNode> pageBorders = scene.Children.OfType<PageBorderNode>().ToList();
			SortPageBorders(pageBorders);
			for (int i = 0; i < pageBorders.Count; i++)
				pageBorders[i].Position = i + 1;
		}

		private void OnAddCornerPolyline()
		{
			this.EnableFactory<CornerLineNodeFactory>();
		}

		private void OnAddSmartPolyline()
		{
			this.EnableFactory<SmartLineNodeFactory>();
		}

		private bool OnCanChangePageBorderSizeToA4()
		{
			// Available when at least one selected page is not A4 yet; OnChangePageBorderSizeToA4
			// then sets every selected page inside one transaction.
			IEnumerable<PageBorderNode> pageBorders = Editor?.SceneManager?.SelectedNodes?.OfType<PageBorderNode>();
			if (pageBorders == null)
				return false;

			return pageBorders.Any(n => n.Size != PageBorderSize.A4);
		}

		private bool OnCanChangePageBorderSizeToA3()
		{
			// Mirror of the A4 check, for A3.
			IEnumerable<PageBorderNode> pageBorders = Editor?.SceneManager?.SelectedNodes?.OfType<PageBorderNode>();
			if (pageBorders == null)
				return false;

			return pageBorders.Any(n => n.Size != PageBorderSize.A3);
		}

		private void OnChangePageBorderSizeToA4()
		{
			IEnumerable<PageBorderNode> pageBorders = Editor?.SceneManager?.SelectedNodes?.OfType<PageBorderNode>();
			if (pageBorders == null)
				return;

			using (Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("SetPageBorderToA4")))
			{
				foreach (PageBorderNode pageBorder in pageBorders)
					pageBorder.Size = PageBorderSize.A4;
			}
		}

		private void OnChangePageBorderSizeToA3()
		{
			IEnumerable<PageBorderNode> pageBorders = Editor?.SceneManager?.SelectedNodes?.OfType<PageBorderNode>();
			if (pageBorders == null)
				return;

			using (Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("SetPageBorderToA3")))
			{
				foreach (PageBorderNode pageBorder in pageBorders)
					pageBorder.Size = PageBorderSize.A3;
			}
		}

		private void RemoveNodeLinks(ISceneNode<Vector2> node)
		{
			NotifyChangeList<NodeLink> links = NodeLinks;
			// Backward iteration keeps RemoveAt from skipping the entry after a removed one; each
			// removed link takes its two texts out of the scene.
			for (int i = links.Count - 1; i >= 0; i--)
			{
				NodeLink link = links[i];
				if (link.Contains(node))
				{
					link.RemoveTextNodesFromScene();
					links.RemoveAt(i);
				}
			}
		}

		private void RemoveNodeLinksWithFirstNodeEqual(ISceneNode<Vector2> node)
		{
			// Called before a new link is made, so the new link replaces any earlier one starting
			// at the same node; RemoveNodeLinksWithSecondNodeEqual does the same for the far end.
			NotifyChangeList<NodeLink> links = NodeLinks;
			for (int i = links.Count - 1; i >= 0; i--)
			{
				NodeLink link = links[i];
				if (link.FirstNode == node)
				{
					link.RemoveTextNodesFromScene();
					links.RemoveAt(i);
				}
			}
		}

		private void RemoveNodeLinksWithSecondNodeEqual(ISceneNode<Vector2> node)
		{
			NotifyChangeList<NodeLink> links = NodeLinks;
			for (int i = links.Count - 1; i >= 0; i--)
			{
				NodeLink link = links[i];
				if (link.SecondNode == node)
				{
					link.RemoveTextNodesFromScene();
					links.RemoveAt(i);
				}
			}
		}

		/// <summary>
		///  Collects, per page border, the line nodes that can be linked to other pages.
		/// </summary>
		private List<NodeLinksData> GetDataForLineLinks(ISceneNode<Vector2>[] selectedNodes)
		{
			// With selectedNodes null, every line and polyline on a page is considered and an end
			// becomes a candidate only when its segment is horizontal, an X2 change within 0.0001.
			// With a selection, only selected nodes are considered and each qualifies whatever its
			// direction. A polyline is tested at its first segment and, with more than two points,
			// again at its last. Pages without candidates are left out.
			PageBorderNode[] pageBorders = Editor.SceneManager.Scene.Children.OfType<PageBorderNode>().ToArray();
			List<NodeLinksData> result = new List<NodeLinksData>(pageBorders.Length);
			List<ISceneNode<Vector2>> nodesInPage = new List<ISceneNode<Vector2>>();
			for (int i = 0; i < pageBorders.Length; i++)
			{
				nodesInPage.Clear();
				AddNodesInPageBorder(pageBorders[i], nodesInPage);
				if (nodesInPage.Count == 0)
					continue;

				NodeLinksData data = new NodeLinksData(pageBorders[i]);
				for (int j = 0; j < nodesInPage.Count; j++)
				{
					IGeometryNode<Vector2> geometryNode = nodesInPage[j] as IGeometryNode<Vector2>;
					if (geometryNode == null)
						continue;

					bool isSelected = selectedNodes != null && Array.IndexOf(selectedNodes, geometryNode) >= 0;
					if (selectedNodes != null && !isSelected)
						continue;

					if (geometryNode.Geometry is Line)
					{
						Line line = geometryNode.Geometry as Line;
						if (isSelected || DoubleHelper.Equal0(line.Direction.X2, 0.0001))
							data.LinkNodes.Add(geometryNode);
						data.AllNodes.Add(geometryNode);
					}
					else if (geometryNode.Geometry is Polyline)
					{
						var points = (geometryNode.Geometry as Polyline).Points;
						if (points.Count > 1)
						{
							Vector2 first = points[0];
							Vector2 second = points[1];
							if (isSelected || DoubleHelper.Equal0((second - first).X2, 0.0001))
								data.LinkNodes.Add(geometryNode);

							if (points.Count > 2)
							{
								first = points[points.Count - 1];
								second = points[points.Count - 2];
								if (isSelected || DoubleHelper.Equal0((second - first).X2, 0.0001))
									data.LinkNodes.Add(geometryNode);
							}

							data.AllNodes.Add(geometryNode);
						}
					}
				}

				if (data.LinkNodes.Count > 0)
					result.Add(data);
			}

			return result;
		}

		/// <summary>
		///  Creates links between line ends on neighbouring pages.
		/// </summary>
		private void CreateLineLinks(ISceneManager<Vector2> sceneManager, ISceneNode<Vector2>[] selectedNodes, double maxDistance, bool testDistances)
		{
			// Pages are ordered by X1 and only neighbours in that order, among pages with
			// candidates, are paired. For each candidate on the left page the scan over the right
			// page stops at the first fitting candidate. With testDistances both connection points
			// must share X2 within 0.0001 and lie at most maxDistance apart in X1: with
			// maxDistance 0.1, (0.24, 0.1) and (0.27, 0.1) fit, while (0.24, 0.1) and (0.27,
			// 0.105) do not.
			List<NodeLinksData> linksData = GetDataForLineLinks(selectedNodes);
			if (linksData.Count == 0)
				return;

			linksData.Sort((a, b) => a.PageBorderNode.BoundingBox.Position.X1.CompareTo(b.PageBorderNode.BoundingBox.Position.X1));
			// Phase labels are the top-level text nodes carrying a phase tag; CreateConnection
			// moves those that collide with a new link text.
			TextNode[] phaseTextNodes = sceneManager.Scene.Children.OfType<TextNode>()
				.Where(n => LorsaRa.Common.Collections.Helper.Value<string>(n, Helper.PhaseWireTagProperty) != null)
				.ToArray();
			double gridStep = ApplicationSettings.Instance.GetValue<double>(Helper.SchemeGridStepProperty);
			for (int i = 0; i < linksData.Count - 1; i++)
			{
				NodeLinksData firstData = linksData[i];
				NodeLinksData secondData = linksData[i + 1];
				for (int j = firstData.LinkNodes.Count - 1; j >= 0; j--)
				{
					IGeometryNode<Vector2> firstNode = firstData.LinkNodes[j];
					Vector2 firstConnectionPoint = NodeLink.GetConnectionPoint(this, firstNode, false, out bool firstTextAbove);
					if (!CanCreateLink(firstConnectionPoint, firstData, firstNode))
						continue;

					for (int k = secondData.LinkNodes.Count - 1; k >= 0; k--)
					{
						IGeometryNode<Vector2> secondNode = secondData.LinkNodes[k];
						Vector2 secondConnectionPoint = NodeLink.GetConnectionPoint(this, secondNode, true, out bool secondTextAbove);
						if (testDistances && !DoubleHelper.Equal(firstConnectionPoint.X2, secondConnectionPoint.X2, 0.0001))
							continue;
						if (testDistances && secondConnectionPoint.X1 - firstConnectionPoint.X1 > maxDistance)
							continue;
						if (!CanCreateLink(secondConnectionPoint, secondData, secondNode))
							continue;

						// Links starting at the left node and ending at the right node are removed
						// first, so the new link replaces them.
						RemoveNodeLinksWithFirstNodeEqual(firstNode);
						RemoveNodeLinksWithSecondNodeEqual(secondNode);
						CreateConnection(sceneManager, firstData.PageBorderNode, secondData.PageBorderNode, firstNode,
							firstConnectionPoint, firstTextAbove, secondNode, secondConnectionPoint, secondTextAbove,
							phaseTextNodes, gridStep);
						break;
					}
				}
			}
		}

		/// <summary>
		/// A connection point is blocked when any other wire in the page's AllNodes passes through
		/// it within 0.001; the wire the point belongs to is skipped.
		/// </summary>
		private bool CanCreateLink(Vector2 secondConnectionPoint, NodeLinksData data, IGeometryNode<Vector2> sourceNode)
		{
			foreach (IGeometryNode<Vector2> node in data.AllNodes)
			{
				if (node == sourceNode)
					continue;

				IIntersectable<Vector2> intersectable = node.Intersectable;
				if (intersectable != null && intersectable.CurveContains(secondConnectionPoint, 0.001))
					return false;
			}

			return true;
		}

		/// <summary>
		///  Adds link texts for two connected nodes and moves phase texts that overlap them.
		/// </summary>
		private void CreateConnection(ISceneManager<Vector2> sceneManager, PageBorderNode firstPageBorderNode,
			PageBorderNode secondPageBorderNode, IGeometryNode<Vector2> firstNode, Vector2 firstConnectionPoint,
			bool firstNodeTextAbove, IGeometryNode<Vector2> secondNode, Vector2 secondConnectionPoint,
			bool secondNodeTextAbove, TextNode<Vector2>[] phaseTextNodes, double gridStep)
		{
			// Each text names the opposite end: the text at the first node shows the second node's
			// page and column, and vice versa, so with the second end on page 2 in column 3 the
			// first node gets "2.3". The first text uses right-side anchors and the second
			// left-side ones, top or bottom as the flags say.
			string firstLinkText = GetLinkText(firstPageBorderNode, firstConnectionPoint);
			string secondLinkText = GetLinkText(secondPageBorderNode, secondConnectionPoint);
			GetTextAnchors(firstNodeTextAbove, secondNodeTextAbove, out RelativePositions firstAnchor, out RelativePositions secondAnchor);
			TextNode firstNodeText = new TextNode(secondLinkText, Helper.CreateTextMaterial(10, "Arial", firstAnchor, FontStyles.Normal, FontWeights.Normal, Alignment.Center, DefaultColor));
			firstNodeText.Transform(MatrixD2.Translation(firstConnectionPoint));
			sceneManager.Scene.Children.Add(firstNodeText);
			TextNode secondNodeText = new TextNode(firstLinkText, Helper.CreateTextMaterial(10, "Arial", secondAnchor, FontStyles.Normal, FontWeights.Normal, Alignment.Center, DefaultColor));
			secondNodeText.Transform(MatrixD2.Translation(secondConnectionPoint));
			sceneManager.Scene.Children.Add(secondNodeText);
			NodeLinks.Add(new NodeLink(firstNode, secondNode, firstNodeText, secondNodeText));

			// Phase labels overlapping the second text are pushed right by the overlap rounded to
			// the grid plus one grid step. Example: grid 0.005, text right edge 0.312 and label
			// left edge 0.305 give an overlap of 0.007, which rounds to 0.005, so the label moves
			// 0.010.
			if (secondNodeText.GlobalBoundingBox != null)
			{
				foreach (TextNode<Vector2> phaseText in phaseTextNodes)
				{
					IBoundingBox<Vector2> phaseTextBox = phaseText.GlobalBoundingBox;
					if (phaseTextBox != null && phaseTextBox.Intersects(secondNodeText.GlobalBoundingBox, 0.001))
					{
						double offset = LorsaRa.Common.Helper.RoundToMultiple(secondNodeText.GlobalBoundingBox.MaxCorner.X1 - phaseTextBox.MinCorner.X1, gridStep);
						phaseText.Transform(MatrixD2.Translation(offset + gridStep, 0.0));
					}
				}
			}
		}

		/// <summary>
		///  Handles property changed from the editor.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments of the event.</param>
		private void OnEditorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ISceneViewerHost<Vector2>.CursorPositionOnViewport))
				UpdateConnectedLines();
		}

		/// <summary>
		///  Fills nodes connected to the translated nodes.
		/// </summary>
		private void FillConnectedNodes()
		{
			// For each geometry inside the translated nodes, candidates come from its global box.
			// A candidate counts only when it is a top-level Line or Polyline that is not itself
			// translated, with an end inside that box lying within 0.0001 of a point of the
			// translated geometry. The entry records that end, the candidate wire and the top
			// translated node.
			_connectedNodes.Clear();
			List<ISceneNode<Vector2>> nodes = new List<ISceneNode<Vector2>>();
			ISceneNode<Vector2> sceneRoot = Editor.SceneManager.Scene;
			Vector2[] corners = new Vector2[2]; // cached array 
			List<Vector2> translatedPoints = new List<Vector2>();
			for (int i = 0; i < Translator.TranslatedNodes.Count; ++i)
				AddPointsOfTranslatedNode(translatedPoints, Translator.TranslatedNodes[i]);

			foreach (var node in Translator.TranslatedNodes)
				foreach (var geometryNode in node.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>()) 
				{
					// check if selected item is a geometry (ex. cursor is hovering over the page border area while a label is being dragged)
					if (geometryNode != null)
					{
						var bv = geometryNode.GlobalBoundingBox;
						if (bv != null)
						{
							double eps = 0.0001;
							nodes.Clear();
							Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(nodes, bv, eps);
							for (int i = nodes.Count - 1; i >= 0; --i)
							{
								var intersected = nodes[i] as IGeometryNode<Vector2>;
								if (intersected == geometryNode || Translator.TranslatedNodes.Contains(intersected)) // intersecting geometry, to be removed
								{
									nodes.RemoveAt(i);
								}
								else if (intersected == null || intersected.Parent != sceneRoot)
								{
									nodes.RemoveAt(i);
								}
								else  // is this intersection point, the first or the last
								{
									var intersectedGeometry = intersected?.Geometry;
									if (intersectedGeometry is Line)
									{
										corners[0] = (intersectedGeometry as Line).Start;
										corners[1] = (intersectedGeometry as Line).End;
									}
									else if (intersectedGeometry is Polyline)
									{
										var points = (intersectedGeometry as Polyline).Points;
										corners[0] = points[0];
										corners[1] = points[points.Count - 1];
									}
									else
									{
										nodes.RemoveAt(i);
										continue;
									}
									// The ends are read in local coordinates and moved to global
									// space before they are compared with the box and the
									// translated points.
									intersected.GlobalTransformation?.TransformPoints(corners);
									if (!bv.Intersects(corners[0], eps) && !bv.Intersects(corners[1], eps))
									{
										nodes.RemoveAt(i);
										continue;
									}
									// When the start is connected it is used, even if the end is
									// connected too; the candidate's geometry is then reversed in
									// place, so the recorded point is always the wire's last
									// point.
									if (translatedPoints.Contains(corners[0], eps)) // first point is connected
									{
										LorsaRa.Common.Helper.Swap(ref corners[0], ref corners[1]);
										Line line = intersectedGeometry as Line;
										if (line != null)
										{
											// swap line points
											var temp = line.Start;
											line.Start = line.End;
											line.End = temp;
										}
										else
										{
											(intersectedGeometry as Polyline).Points.Reverse();
										}
									}
									else if (!translatedPoints.Contains(corners[1], eps)) // second point is not connected
									{
										// skip this intersection, it is not connected to any of dragged nodes
										nodes.RemoveAt(i);
										continue;
									}
									// Point 1 is always the connected one, if we got here.
									_connectedNodes.Add(new ConnectedNodeData(corners[1], intersected, node));
								}
							}
						}
					}
				}
		}

		/// <summary>
		/// Adds Page-Border from SchemeViewModel.
		/// New PageBorderNode is placed to the right of the existing ones and the view is zoomed to it.
		/// Creates one new Model transaction for adding new PageBorderNode.
		/// </summary>
		private void OnAddPageBorderCommand()
		{
			ExecuteCommand("Cancel");
			Project project = Model;
			ISceneNode<Vector2> scene = Editor?.SceneManager?.Scene;
			if (TypeHelper.IsNull(project) || TypeHelper.IsNull(scene))
				return;
			using (project.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("AddPageBorder")))
			{
				var pageBorderNode = AddPageBorderNode(project, scene, DefaultColor);
				Zoom(pageBorderNode.BoundingBox);
			}
		}

		/// <summary>
		/// Adds Output-Load from SchemeViewModel. New output load with some text is added to the scene.
		/// </summary>
		private void OnAddOutputLoad()
		{
			// The wizard supplies pole count and text; on confirmation the node's drag point is
			// put under the cursor, the node is remembered for repeated placement and dragging
			// starts. The handler is removed before it is added, so repeated commands never attach
			// it twice.
			ExecuteCommand("Cancel", null);
			AddLoadWizard.ViewModel viewModel = new AddLoadWizard.ViewModel();
			if (NavigationService.Current.NavigateTo(viewModel, false) == true)
			{
				var outputNode = AddLoadWizard.ViewModel.CreateOutputNode(viewModel.PolesCount, viewModel.Text, DefaultColor);
				Vector2 dragPoint = SelectDragPoint(outputNode);
				outputNode.Transform(MatrixD2.Translation(-dragPoint));
				outputNode.Transform(MatrixD2.Translation(Editor.CursorPositionInWorld));
				_loadNode = outputNode;
				AddAndStartDrag(new[] { outputNode }, ResourceValue<string>.GetValue("AddOutputLoad"));
				Editor.SceneViewerMouseLeftButtonUp -= OnSceneViewerMouseLeftButtonUp;
				Editor.SceneViewerMouseLeftButtonUp += OnSceneViewerMouseLeftButtonUp;
				_draggingLoad = DraggingLoad.Load;
			}
			// The wizard model is cleared whether or not it was confirmed.
			viewModel.Clear();
		}

		/// <summary>
		/// Checks if it is possible to add symbol from SchemeViewModel.
		/// </summary>
		private bool OnCanAddSymbol()
		{
			return !GeneralSymbols.IsNullOrEmpty();
		}

		/// <summary>
		/// Adds Symbol from SchemeViewModel. New symbol with some text is added to the scene.
		/// </summary>
		private void OnAddSymbol()
		{
			ExecuteCommand("Cancel", null);
			AddGeneralSymbolWizard.Data viewModel = new AddGeneralSymbolWizard.Data(GeneralSymbols, ResourceValue<string>.GetValue("AddOutputLoad"), true);
			if (NavigationService.Current.NavigateTo(viewModel, false) == true)
			{
				ISceneNode<Vector2> symbol = viewModel.Model;
				if (symbol != null)
				{
					List<ISceneNode<Vector2>> nodes = new List<ISceneNode<Vector2>>();
					nodes.Add(symbol.CloneOrDefault());     // the symbol is shared, so a clone is added
					Vector2 dragPoint = SelectedLoadNodeDragPoint(nodes[0]);
					nodes[0].Transform(MatrixD2.Translation(-dragPoint));
					nodes[0].Transform(MatrixD2.Translation(Editor.CursorPositionInWorld));
					// The label is centred under the symbol, 1.5 half-heights below its center:
					// with a half-height of 0.004 it sits at center - 0.006, that is 0.002 below
					// the bottom edge.
					if (!string.IsNullOrEmpty(viewModel.Text))
					{
						double x = 0;
						double y = 0;
						var groupBV = Helper.GetBoundingBoxOfGeometryNodes(nodes[0], false, true);
						if (groupBV != null)
						{
							x = groupBV.Position.X1;
							y = groupBV.Position.X2 - groupBV.HalfSize.X2 * 1.5;
						}

						// Label below the symbol
						var labelNode = new TextNode(viewModel.Text, Helper.CreateTextMaterial(10, "Arial", RelativePositions.Center, FontStyles.Normal, FontWeights.Normal, Alignment.Center, DefaultColor));
						labelNode.Transform(MatrixD2.Translation(x, y));
						nodes.Add(labelNode);
					}
					// Symbol and label are grouped so they drag as one. _loadNode is not set here,
					// so the repeated placement of OnSceneViewerMouseLeftButtonUp does not apply
					// to symbols.
					GroupNode groupOfObj = new GroupNode(nodes);                // creating a group of objects
					AddAndStartDrag(new[] { groupOfObj }, ResourceValue<string>.GetValue("AddOutputLoad"));
					_draggingLoad = DraggingLoad.LoadSymbol;
				}
			}
			viewModel.Clear();
		}

		/// <summary>
		/// Detached nodes and nodes without a bounding box are skipped. The node's own segment
		/// range is excluded so it never counts as touching itself, and the most relevant material
		/// among the touching segments, by IsMoreRelevant, replaces the node's material.
		/// </summary>
		private void AddPointsAndChangeMaterial(IGeometryNode<Vector2> newNode, List<Vector2> nodePoints,
			List<Vector2> sceneLineSegments, List<CurveMaterial<Vector2>> sceneLineMaterials,
			Dictionary<ISceneNode<Vector2>, Tuple<int, int>> nodeDataRanges, List<Vector2> oldPoints)
		{
			if (TypeHelper.IsNull(newNode) || TypeHelper.IsNull(newNode.Parent) || newNode.GlobalBoundingBox == null)
				return;

			if (Editor == null || Editor.Scene == null)
				return;

			int beginIndex = -1;
			int endIndex = -1;
			if (nodeDataRanges.TryGetValue(newNode, out Tuple<int, int> data))
			{
				beginIndex = data.Item1;
				endIndex = data.Item2;
			}

			int[] nodesIntersections = new int[nodePoints.Count];
			var material = FindIntersectionsAndSetMaterials(nodePoints, nodesIntersections, sceneLineSegments,
				sceneLineMaterials, beginIndex, endIndex);
			if (material != null)
				newNode.Material = material.CloneOrDefault();
			// A dot is added where the count exceeds 1: two other wire ends meet the point, the
			// point lies inside another wire, or it sits on a polyline corner; a single touching
			// wire end gives 1 and no dot. oldPoints uses a 1e-6 comparer, matching the counting
			// tolerance.
			for (int i = 0; i < nodesIntersections.Length; ++i)
			{
				if (nodesIntersections[i] > 1
					&& !oldPoints.Contains(nodePoints[i], VectorEqualityComparer<Vector2>.Comparer1E6Instance))
				{
					var intersection = new Point().Node2D(Helper.CreateDefaultPointMaterial(DefaultColor));
					intersection.SetTransformationFast(MatrixD2.Translation(nodePoints[i]));
					Editor.Scene.Children.Add(intersection);
					oldPoints.Add(nodePoints[i]);
				}
			}
		}

		/// <summary>
		///  Updates transformation of all connected lines to a dragged node.
		/// </summary>
		private void UpdateConnectedLines()
		{
			// Skipped during load drags. For each recorded wire, the dragged node's transformation
			// stored in ConnectedNodeData is combined with the inverse of its current global
			// transformation, the recorded point is mapped through the inverse of that
			// combination, and SetEnd moves the wire's connected end there.
			if (_draggingLoad != DraggingLoad.None)
				return;

			for (int i = 0; i < _connectedNodes.Count; ++i)
			{
				var connectedNodeData = _connectedNodes[i];
				Vector2 anchor = connectedNodeData.ConnectedPoint;
				ITransformation<Vector2, double> transform =
					connectedNodeData.OriginalTransformation.AppendIfNotNull(connectedNodeData.DraggedNode
						.InverseGlobalTransformation);
				transform?.Inverse.TransformPoint(ref anchor);
				connectedNodeData.SetEnd(anchor, Editor.SceneManager);
			}
		}

		/// <summary>
		///  Checks if it is possible to create links from the SchemeViewModel.
		/// </summary>
		private bool OnCanCreateLinks()
		{
			ISceneManager<Vector2> sceneManager = Editor?.SceneManager;
			if (sceneManager == null)
				return false;

			// Link creation works on all pages with no selection, or on exactly two selected
			// nodes; any other selection disables it, and OnCreateLinks repeats the same guard.
			return sceneManager.SelectedNodes.Count == 0 || sceneManager.SelectedNodes.Count == 2;
		}

		/// <summary>
		///  Creates links between lines on neighbouring pages.
		/// </summary>
		private void OnCreateLinks()
		{
			if (Editor.SceneManager.SelectedNodes.Count > 0 && Editor.SceneManager.SelectedNodes.Count != 2)
				return;

			ISceneNode<Vector2>[] selectedNodes = null;
			if (Editor.SceneManager.SelectedNodes.Count == 2)
				selectedNodes = Editor.SceneManager.SelectedNodes.ToArray();

			using (ProjectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("CreateLinks")))
			{
				// No selection means automatic pairing with the distance tests and maxDistance
				// 0.1; two selected nodes are linked without distance tests.
				CreateLineLinks(Editor.SceneManager, selectedNodes, 0.1, selectedNodes == null);
			}
		}

		/// <summary>
		///  Removes selected links (straight lines between nodes and text nodes).
		/// </summary>
		private void OnRemoveLinks()
		{
			NotifyChangeList<NodeLink> links = NodeLinks;
			if (links.IsNullOrEmpty())
				return;

			using (ProjectViewModel.Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("RemoveLinks")))
			{
				// With a selection, only links touching a selected node are removed; with none,
				// every link is. Both paths take the link texts out of the scene and run in one
				// transaction.
				if (!Editor.SceneManager.SelectedNodes.IsNullOrEmpty())
				{
					foreach (ISceneNode<Vector2> node in Editor.SceneManager.SelectedNodes)
					{
						for (int i = links.Count - 1; i >= 0; i--)
						{
							NodeLink nodeLink = links[i];
							if (nodeLink.FirstNode == node || nodeLink.SecondNode == node)
							{
								RemoveLinkFromScene(nodeLink);
								links.RemoveAt(i);
							}
						}
					}
				}
				else
				{
					for (int i = links.Count - 1; i >= 0; --i)
					{
						RemoveLinkFromScene(links[i]);
						links.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Adds LNPE Wires from the SchemeViewModel.
		/// </summary>
		private void OnAddLNPEWires()
		{
			ExecuteCommand("Cancel");
			ISceneNode<Vector2>[] wires = CreateLNPEWires();
			EnsureDragPoint(wires);
			AddAndStartDrag(wires, ResourceValue<string>.GetValue("LNPEWires"));
		}

		/// <summary>
		/// Adds LPEN Wires from the SchemeViewModel.
		/// </summary>
		private void OnAddLPENWires()
		{
			ExecuteCommand("Cancel");
			ISceneNode<Vector2>[] wires = CreateLPENWires();
			EnsureDragPoint(wires);
			AddAndStartDrag(wires, ResourceValue<string>.GetValue("LPENWires"));
		}

		/// <summary>
		/// Adds L Wires from the SchemeViewModel.
		/// </summary>
		private void OnAddLWires()
		{
			ExecuteCommand("Cancel");
			ISceneNode<Vector2>[] wires = CreateLWires();
			EnsureDragPoint(wires);
			AddAndStartDrag(wires, ResourceValue<string>.GetValue("LWires"));
		}

		private void OnAddContactTable()
		{
			// The transaction is stored in ActionTransaction instead of a using block, so this
			// method does not end it.
			ActionTransaction = Model.ActionStack.BeginTransaction(ResourceValue<string>.GetValue("AddContactTable"));

			PageBorderNode[] pageBorderNodes =
				Editor.SceneManager.Scene.Children.OfType<PageBorderNode>().ToArray();
			IBoundingBox<Vector2>[] pageBorderNodeBoundings = pageBorderNodes.Select(n => n.GlobalBoundingBox).ToArray();
			var products = Editor.SceneManager.SelectedNodes
				.Select(n => n.Tag as Product)
				.NonNull()
				.Where(p => p.IsContactor())
				.Distinct()
				.ToArray();

			List<ISceneNode<Vector2>> toAdd = new List<ISceneNode<Vector2>>();
			// The break means only the first contactor whose table has content is added, even when
			// several are selected.
			foreach (Product p in products)
			{
				List<ISceneNode<Vector2>> table = new List<ISceneNode<Vector2>>();
				GenerateContactTable(p, pageBorderNodes, pageBorderNodeBoundings, table);
				if (table.Count != 0)
				{
					GroupNode group = new GroupNode(table);
					group.SetValueFast(Helper.ContactTableOwnerProperty, p);
					toAdd.Add(group);
					break;
				}
			}

			PrepareDragging(toAdd);
			StartDraggingSelectedNodes(false);
		}

		private bool OnCanAddContactTable()
		{
			if (Editor.SceneManager.SelectedNodes.Count == 0)
				return false;
			foreach (ISceneNode<Vector2> node in Editor.SceneManager.SelectedNodes)
				if ((node.Tag as Product).IsContactor())
					return true;
			return false;
		}

		private void RemoveLinkFromScene(NodeLink item)
		{
			Editor.SceneManager.Scene.Children.Remove(item.FirstNodeText);
			Editor.SceneManager.Scene.Children.Remove(item.SecondNodeText);
		}

		/// <summary>
		/// Finds a line connected on the opposite side of a symbol.
		/// </summary>
		/// <param name="symbolNode">The symbol node.</param>
		/// <param name="point">Connection point on the symbol.</param>
		/// <param name="vertical">Whether the connection is vertical.</param>
		/// <returns>The line node on the opposite side of the symbol or null.</returns>
		private IGeometryNode<Vector2> FindLineOnOppositeSideOfSymbol(ISceneNode<Vector2> symbolNode, Vector2 point,
			bool vertical)
		{
			// The point across the symbol comes from
			// CalreLor.Core.Helper.GetPointOnOppositeSymbolSide, the overload taking the vertical
			// flag. The first Line or Polyline not tagged with a product whose intersectable
			// passes within 0.0001 of that point is returned, and _buffer is emptied again before
			// returning.
			BoundingBox symbolBV = Helper.GetBoundingBoxOfGeometryNodes(symbolNode, false, true);
			if (symbolBV == null)
				return null;
			var pointAfterSymbol = CalreLor.Core.Helper.GetPointOnOppositeSymbolSide(symbolBV, point, vertical);

			IGeometryNode<Vector2> ret = null;
			_buffer.Clear();
			Editor.SceneManager.BoundingVolumeHierarchy.AddIntersectables(_buffer, ref pointAfterSymbol, 0.0001);
			foreach (ISceneNode<Vector2> childNode in _buffer)
			{
				var geometryNode = childNode as IGeometryNode<Vector2>;
				if (geometryNode != null && (geometryNode.Tag is Product) == false &&
					(geometryNode.Geometry is Line || geometryNode.Geometry is Polyline))
				{
					var intersectable = geometryNode.Intersectable;
					if (intersectable != null && intersectable.Intersects(pointAfterSymbol, 0.0001))
					{
						ret = geometryNode;
						break;
					}
				}
			}
			_buffer.Clear();
			return ret;
		}

		private void OnSceneViewerMouseLeftButtonUp(object sender, EventArgs e)
		{
			if (_loadNode == null)
			{
				Editor.SceneViewerMouseLeftButtonUp -= OnSceneViewerMouseLeftButtonUp;
				return;
			}

			// Each release while a load template exists clones it, puts the clone's drag point
			// under the cursor and starts dragging it, so output loads can be placed one after
			// another until cancelled; remove-then-add keeps a single subscription.
			ISceneNode<Vector2> loadNode = _loadNode.CloneOrDefault();
			Vector2 dragPoint = SelectDragPoint(loadNode);
			loadNode.Transform(MatrixD2.Translation(-dragPoint));
			loadNode.Transform(MatrixD2.Translation(Editor.CursorPositionInWorld));
			AddAndStartDrag(new[] { loadNode }, ResourceValue<string>.GetValue("AddOutputLoad"));
			Editor.SceneViewerMouseLeftButtonUp -= OnSceneViewerMouseLeftButtonUp;
			Editor.SceneViewerMouseLeftButtonUp += OnSceneViewerMouseLeftButtonUp;
		}

		private string GetConnectedPhaseRecursive(ISceneNode<Vector2> node, Vector2 point, HashSet<ISceneNode<Vector2>> testedNodes)
		{
			// Depth-first search: each neighbour's own tag is checked and, if absent, the search
			// descends into it before the next neighbour is tried. The intersection point of each
			// neighbour becomes the point for the next FindConnectedNodes call, which restricts a
			// product symbol to that X1.
			if (node == null || testedNodes.Contains(node))
				return null;

			testedNodes.Add(node);
			List<Tuple<ISceneNode<Vector2>, Vector2>> connectedNodes = FindConnectedNodes(node as IGeometryNode<Vector2>, point);
			if (connectedNodes != null)
			{
				foreach (Tuple<ISceneNode<Vector2>, Vector2> connected in connectedNodes)
				{
					string phase = connected.Item1.Value<string>(Helper.PhaseWireTagProperty);
					if (phase != null)
						return phase;

					phase = GetConnectedPhaseRecursive(connected.Item1, connected.Item2, testedNodes);
					if (phase != null)
						return phase;
				}
			}

			return null;
		}

		private void UpdateContactTables(ISceneNode<Vector2> scene, PageBorderNode[] pageBorderNodes, IBoundingBox<Vector2>[] pageBorderBoxes)
		{
			// Contact tables are the top-level scene children holding an owner product. Each is
			// rebuilt from the product's current appearances; since GenerateContactTable always
			// adds the header row when pages exist, a table is emptied and removed only when there
			// are no page borders.
			ISceneNode<Vector2>[] contactTables = scene.Children.Where(n => n.DP.Contains(Helper.ContactTableOwnerProperty)).ToArray();
			List<ISceneNode<Vector2>> tableContent = new List<ISceneNode<Vector2>>();
			foreach (ISceneNode<Vector2> contactTable in contactTables)
			{
				Product owner = contactTable.Value<Product>(Helper.ContactTableOwnerProperty);
				tableContent.Clear();
				GenerateContactTable(owner, pageBorderNodes, pageBorderBoxes, tableContent);
				if (tableContent.Count == 0)
					contactTable.RemoveFromParent();
				else
					contactTable.Children.SetFrom(tableContent);
			}
		}

		private static int GetPositionForNewPageBorderNode(ISceneNode<Vector2> scene)
		{
			if (scene == null)
				return 1;

			// Takes the highest position present plus one, so positions 1 and 3 give 4; gaps are
			// not reused, and no pages give 1.
			int previousPosition = 0;
			for (int i = 0; i < scene.Children.Count; ++i)
				if (scene.Children[i] is PageBorderNode pageBorderNode && pageBorderNode.Position > previousPosition)
					previousPosition = pageBorderNode.Position;

			return previousPosition + 1;
		}

		private static CurveMaterial<Vector2> FindIntersectionsAndSetMaterials(
			List<Vector2> nodePoints, int[] intersections, List<Vector2> sceneLineSegments,
			List<CurveMaterial<Vector2>> sceneLineMaterials, int ignoredRangeStart, int ignoredRangeEnd)
		{
			double eps = 0.000_001;
			CurveMaterial<Vector2> sceneCurveMaterial = null;
			// Each point gets +1 for every segment whose start or end matches it and +2 for every
			// segment containing it elsewhere, within 1e-6. A polyline corner counts 2, one end
			// from each neighbouring segment, exactly like a point inside a straight wire.
			// Segments are read in pairs of points, hence j += 2.
			for (int i = 0; i < nodePoints.Count; ++i)
			{
				for (int j = 0; j < sceneLineSegments.Count - 1; j += 2) // nodeLines
				{
					// Indexes inside [ignoredRangeStart, ignoredRangeEnd) belong to the node being
					// tested, so it is never counted as touching itself. With -1/-1 nothing is
					// skipped.
					if (j < ignoredRangeStart || j >= ignoredRangeEnd)
					{
						Vector2 sceneLineStart = sceneLineSegments[j];
						Vector2 sceneLineEnd = sceneLineSegments[j + 1];
						Vector2 nodePoint = nodePoints[i];
						if (sceneLineStart.VectorEqual(nodePoint, eps) || sceneLineEnd.VectorEqual(nodePoint, eps))
						{
							++intersections[i];
							// The material list holds two entries per segment, so index j points
							// to the material of the segment starting at point j.
							if (sceneLineMaterials != null && IsMoreRelevant(sceneCurveMaterial, sceneLineMaterials[j]))
								sceneCurveMaterial = sceneLineMaterials[j];
						}
						else if (Line.Contains(sceneLineStart, sceneLineEnd - sceneLineStart, LineTypes.Segment, nodePoint, eps))
						{
							intersections[i] += 2;
							if (sceneLineMaterials != null && IsMoreRelevant(sceneCurveMaterial, sceneLineMaterials[j]))
								sceneCurveMaterial = sceneLineMaterials[j];
						}
					}
				}
			}

			return sceneCurveMaterial;
		}

		/// <summary>
		/// Decides is the second material is more relevant than the first. This is used in drawing connections between nodes.
		/// </summary>
		/// <param name="first">First material used in node connection.</param>
		/// <param name="second">Second material used in node connection.</param>
		/// <returns>True if the second material is more relevant than the first.</returns>
		private static bool IsMoreRelevant(CurveMaterial<Vector2> first, CurveMaterial<Vector2> second)
		{
			// Rules in order: any material beats none; a thickness other than 1 beats thickness 1;
			// a non-solid style beats a solid one; then any color beats none, and a non-white
			// color beats white. Example: a solid white first and a solid red second with equal
			// thickness 1 give true; a red first and a white second give false.
			if (first == null)
				return true;
			if (second == null)
				return false;
			if (first.Thickness == 1 && second.Thickness != 1)
				return true;
			if (first.Style == CurveDashStyles.Solid && second.Style != CurveDashStyles.Solid)
				return true;

			var firstColor = first.Color();
			var secondColor = second.Color();
			if (firstColor == null)
				return true;
			if (secondColor == null)
				return false;

			// If a node is not white (default line color) do not overwrite it.
			if (firstColor.ToScRGB().Equals(new ColorScRGB(1, 1, 1)))
				if (!secondColor.ToScRGB().Equals(new ColorScRGB(1, 1, 1)))
					return true;

			// Do not overwrite anything else.
			return false;
		}

		/// <summary>
		/// Gets scene line segments and line segments materials and nodeDataRanges from the given scene.
		/// Makes sure all geometries are transformed to a global space.
		/// </summary>
		private static void GetSegmentPointsAndMaterials(ISceneNode<Vector2> scene, List<Vector2> sceneLineSegments,
			List<CurveMaterial<Vector2>> sceneLineMaterials,
			Dictionary<ISceneNode<Vector2>, Tuple<int, int>> nodeDataRanges)
		{
			foreach (ISceneNode<Vector2> currentNode in scene.ThisAndAllChildren())
			{
				if (currentNode is IGeometryNode<Vector2> geometryNode)
				{
					// The range stored is [begin, end), in point indexes. The caller skips while
					// j < endIndex, so only the node's own segments are left out.
					int beginIndex = sceneLineSegments.Count;
					if (geometryNode.Geometry is Line)
					{
						Line line = geometryNode.Geometry as Line;
						AddSegment(sceneLineSegments, sceneLineMaterials,
							line.Start, line.End,
							geometryNode.GlobalTransformation, geometryNode.Material as CurveMaterial<Vector2>);
					}
					else if (geometryNode.Geometry is Polyline)
					{
						Polyline polyline = geometryNode.Geometry as Polyline;
						for (int j = 0; j < polyline.Points.Count - 1; ++j)
						{
							var p0 = polyline.Points[j];
							var p1 = polyline.Points[j + 1];
							AddSegment(sceneLineSegments, sceneLineMaterials, p0, p1,
								geometryNode.GlobalTransformation, geometryNode.Material as CurveMaterial<Vector2>);
						}
					}

					int endIndex = sceneLineSegments.Count;
					if (beginIndex != endIndex)
						nodeDataRanges[currentNode] = new Tuple<int, int>(beginIndex, endIndex);
				}
			}
		}

		private static void AddSegment(List<Vector2> sceneLineSegments,
			List<CurveMaterial<Vector2>> sceneLineMaterials, Vector2 start, Vector2 end,
			ITransformation<Vector2, double> transformation, CurveMaterial<Vector2> material)
		{
			// Points are moved to global space before storing; each segment adds two points and,
			// when materials are collected, the same material twice, keeping both lists
			// index-aligned.
			if (transformation != null)
			{
				transformation.TransformPoint(ref start);
				transformation.TransformPoint(ref end);
			}

			if (sceneLineSegments != null)
			{
				sceneLineSegments.Add(start);
				sceneLineSegments.Add(end);
			}

			if (sceneLineMaterials != null)
			{
				sceneLineMaterials.Add(material);
				sceneLineMaterials.Add(material);
			}
		}

		/// <summary>
		///  Adds all points (including points of all children) to a list.
		/// </summary>
		/// <param name="points">Points list to be update.</param>
		/// <param name="translatedNode">Node from which points will be added.</param>
		private static void AddPointsOfTranslatedNode(List<Vector2> points, ISceneNode<Vector2> translatedNode)
		{
			foreach (ISceneNode<Vector2> node in translatedNode.ThisAndAllChildren())
			{
				IGeometry<Vector2> geometry = (node as IGeometryNode<Vector2>)?.Geometry;
				if (geometry != null)
				{
					// Points are appended in local coordinates and then, from index onward, moved
					// by the mesh's own transformation for a PolylineMesh and by the node's global
					// transformation, so earlier entries are not transformed again.
					int index = points.Count;
					if (geometry is Line)
					{
						var line = geometry as Line;
						points.Add(line.Start);
						points.Add(line.End);
					}
					else if (geometry is Polyline)
					{
						var polyline = geometry as Polyline;
						points.AddRange(polyline.Points);
					}
					else if (geometry is PolylineMesh)
					{
						var mesh = geometry as PolylineMesh;
						points.AddRange(mesh.Points);
						if (mesh.Transformation != null)
							points.TransformPoints(mesh.Transformation, index, points.Count - index);
					}

					if (node.GlobalTransformation != null)
						points.TransformPoints(node.GlobalTransformation, index, points.Count - index);
				}
			}
		}

		private static PageBorderNode FindPageBorderNode(ISceneNode<Vector2> sceneNode,
			PageBorderNode[] pageBorderNodes, IBoundingBox<Vector2>[] pageBorderBoxes)
		{
			// The node's page is the first page whose box contains the center of the node's global
			// box, within 1e-6; null when none does.
			IBoundingBox<Vector2> bb = sceneNode?.GlobalBoundingBox;
			if (bb == null)
				return null;

			Vector2 connectionPoint = bb.Position;
			for (int i = 0; i < pageBorderBoxes.Length; ++i)
			{
				if (pageBorderBoxes[i].Intersects(connectionPoint, 1e-06))
					return pageBorderNodes[i];
			}

			return null;
		}

		private static string GetLinkText(PageBorderNode pageBorderNode, Vector2 connectionData)
		{
			if (pageBorderNode == null)
				return null;

			// Produces "page.column"; page 2 and column 3 give "2.3", and no page gives null.
			return string.Format($"{pageBorderNode.Position}.{PageBorderNode.ColumnIndex(pageBorderNode, connectionData)}");
		}

		private static string GetContactText(PageBorderNode pageBorderNode, Vector2 connectionData)
		{
			if (pageBorderNode == null)
				return null;

			// Produces "page/column/row" for contact-table cells; page 2, column 3 and row 1 give
			// "2/3/1", and no page gives null.
			return string.Format($"{pageBorderNode.Position}/{PageBorderNode.ColumnIndex(pageBorderNode, connectionData)}/{PageBorderNode.RowIndex(pageBorderNode, connectionData)}");
		}

		private static void GetTextAnchors(bool firstPlaceTextAbove, bool secondPlaceTextAbove, out RelativePositions firstNodeAnchor,
			out RelativePositions secondNodeAnchor)
		{
			// The first node's text uses the right-hand anchors and the second node's the
			// left-hand ones; each flag chooses top or bottom.
			if (firstPlaceTextAbove)
			{
				firstNodeAnchor = RelativePositions.TopRight;
			}
			else
			{
				firstNodeAnchor = RelativePositions.BottomRight;
			}

			if (secondPlaceTextAbove)
			{
				secondNodeAnchor = RelativePositions.TopLeft;
			}
			else
			{
				secondNodeAnchor = RelativePositions.BottomLeft;
			}
		}

		private void GenerateContactTable(Product product, PageBorderNode[] pageBorderNodes,
			IBoundingBox<Vector2>[] pageBorderNodeBoundings, List<ISceneNode<Vector2>> tableContent)
		{
			ValidationHelper.ValidateNonNullArgument(product, nameof(product));
			if (pageBorderNodes.IsNullOrEmpty())
				return;

			List<ISceneNode<Vector2>> appearanceNodes = new List<ISceneNode<Vector2>>();
			Helper.AddSceneNodeAppearances(product, ProjectView, appearanceNodes);
			appearanceNodes.Remove(n => n.Parent == null);
			var material = Helper.CreateTextMaterial(6, "Arial", RelativePositions.Center, FontStyles.Normal,
				FontWeights.Normal, Alignment.Center, DefaultColor);
			// The column centers 0.007, 0.021 and 0.035 sit in the middle of columns 0.014 wide,
			// the separation used for the frame's vertical lines below.
			double[] columnPositions = { 7e-3, 21e-3, 35e-3 };
			var menuListText = new TextNode(ResourceValue<string>.GetValue("MainContactShortcut"), material);
			menuListText.Transform(MatrixD2.Translation(columnPositions[0], 0));
			tableContent.Add(menuListText);
			menuListText = new TextNode(ResourceValue<string>.GetValue("NOContactShortcut"), material);
			menuListText.Transform(MatrixD2.Translation(columnPositions[1], 0));
			tableContent.Add(menuListText);
			menuListText = new TextNode(ResourceValue<string>.GetValue("NCContactShortcut"), material);
			menuListText.Transform(MatrixD2.Translation(columnPositions[2], 0));
			tableContent.Add(menuListText);
			const double separation = 0.014;
			var height = menuListText.BoundingBox.HalfSize.X2 * 2;
			// Every column starts at row 1 because row 0 holds the header; each cell is placed at
			// -counter * height and then advances its own column's counter.
			int[] counter = { 1, 1, 1 };
			foreach (ISceneNode<Vector2> node in appearanceNodes)
			{
				if (node.Parent != null)
				{
					int col = GetContactTableColumn(node.Name);
					if (col >= 0)
					{
						// A contact whose name maps to no column, or that lies on no page,
						// produces no cell.
						string tableCell = GetContactText(FindPageBorderNode(node, pageBorderNodes, pageBorderNodeBoundings), node.GlobalBoundingBox.Position);
						if (!string.IsNullOrEmpty(tableCell))
						{
							TextNode cell = new TextNode(tableCell, material);
							cell.Transform(MatrixD2.Translation(columnPositions[col], -counter[col] * height));
							tableContent.Add(cell);
							++counter[col];
						}
					}
				}
			}

			if (tableContent.Count > 0)
			{
				// The frame is 0.042 wide, with its top half a row above the header's center and
				// its bottom counter.Max() rows lower. Example: counters [2, 3, 1] give three
				// rows, the bottom at -2.5 * height, vertical dividers at 0.014 and 0.028, and row
				// lines at -1.5 * height and -0.5 * height.
				Vector2 topRight = new Vector2(42e-3, height / 2);
				Vector2 bottomLeft = new Vector2(0, topRight.X2 - counter.Max() * height);
				List<Vector2> points = new List<Vector2>();
				points.Add(bottomLeft);
				points.Add(new Vector2(topRight.X1, bottomLeft.X2));
				points.Add(topRight);
				points.Add(new Vector2(bottomLeft.X1, topRight.X2));
				points.Add(points[0] + new Vector2(separation, 0));
				points.Add(points[3] + new Vector2(separation, 0));
				points.Add(points[0] + new Vector2(separation * 2, 0));
				points.Add(points[3] + new Vector2(separation * 2, 0));
				List<IndexPolyline> lines = new List<IndexPolyline>();
				lines.Add(new IndexPolyline(0, 1, 2, 3, 0));
				lines.Add(new IndexPolyline(4, 5));
				lines.Add(new IndexPolyline(6, 7));
				for (int i = 1; i < counter.Max(); ++i)
				{
					points.Add(points[0] + new Vector2(0, height * i));
					points.Add(points[1] + new Vector2(0, height * i));
					lines.Add(new IndexPolyline(points.Count - 2, points.Count - 1));
				}

				tableContent.Add(new PolylineMesh(points, lines).Node2D());
			}
		}
		#endregion
	}
}
