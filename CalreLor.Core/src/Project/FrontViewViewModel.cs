/*
 * Drives the front view of an enclosure. It places dropped products into the placeholder rows
 * stored on enclosure nodes, and it shows a temperature distribution with dimension labels and
 * matching viewers. It also keeps cabinets fixed unless the translate-enclosures command has been
 * run. Weak events from Model.EnclosureItems raise the pending level in _dimensionsUpdate and hook
 * a BeforeRendering handler, so the dimensions are refreshed or rebuilt once, just before the next
 * frame. Products from a drag are kept in _addedProducts until the translator is disabled, when
 * scheme drafting is offered for them; auto-deployed products are drafted at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Events;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Dimensions;
using D2 = LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Products;
using LorsaRa.Modelling;
using LorsaRa.Modelling.WorkingPlane;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math;
using LorsaRa.Modelling.WPF;
using CalreLor.Core.SchemeDrafting;
using CalreLor.Core.TemperatureCalculations;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Sharpdx.Direct3D9;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using WPFBrush = System.Windows.Media.Brush;
using WPFColor = System.Windows.Media.Color;

using static CalreLor.Core.Helper;
using System.Windows.Controls;
using LorsaRa.Math;

namespace CalreLor.Core.Project
{
	public class FrontViewViewModel : ProjectViewViewModel
	{
		/// <summary>
		/// Products tagged on the nodes of the last drag; set in OnNodesAddedToScene, consumed and
		/// reset to null in OnTranslatorDisabled.
		/// </summary>
		private LorsaRa.Products.Product[] _addedProducts;
		/// <summary>
		/// Set by OnTranslateEnclosures; while true, CanTransformNodes defers to the base so
		/// cabinets can move. OnTranslatorDisabled clears it together with the selection.
		/// </summary>
		private bool _allowEnclosureTransformation;
		/// <summary>
		/// Overlay geometry nodes showing placeholder rectangles during a translation; they live
		/// under the scene root and are removed in OnTranslatorDisabled.
		/// </summary>
		private List<ISceneNode<Vector2>> _placeholderNodes = new List<ISceneNode<Vector2>>();
		/// <summary>
		/// Strongest dimension work requested since the last render; reset to NoUpdate by
		/// UpdateDimension1ValuesBeforeRendering.
		/// </summary>
		private DimensionUpdate _dimensionsUpdate = DimensionUpdate.NoUpdate;
		
		/// <summary>
		/// Declaration order matters: the code compares levels with &lt;, so Regenerate outranks
		/// UpdateValues, which outranks NoUpdate.
		/// </summary>
		private enum DimensionUpdate
		{
			NoUpdate,
			UpdateValues,
			Regenerate
		}
		
		/// <summary>
		/// Initializes a new instance of the FrontViewViewModel class.
		/// </summary>
		public FrontViewViewModel(ProjectViewModel projectViewModel) :
			base(projectViewModel)
		{
            // Both handlers are detached again in Clear.
            Editor.RenderWindowAdded += OnRenderWindowAdded;
            Editor.RenderWindowRemoved += OnRenderWindowRemoved;
        }

		#region Properties

		/// <summary>
		/// Gets a value indicating if Text nodes are obligatory included to auto zoom.
		/// </summary>
		public override bool IncludeTextNodesToAutoZoom
		{
			get
			{
                return false;
            }
		}

		/// <summary>
		/// Starts true, so the temperature view appears as soon as the fuse-current condition in
		/// EnsureNodeViewers holds.
		/// </summary>
		private bool _showTemperatureDistribution = true;

		public bool ShowTemperatureDistribution
		{
			get
			{
				return _showTemperatureDistribution;
			}
			set
			{
				// DoOnPropertyChanged reacts to this property's name by calling EnsureNodeViewers,
				// which swaps viewers and adds or removes the dimensions.
				SetValue(nameof(ShowTemperatureDistribution), (_showTemperatureDistribution != value), value, ref _showTemperatureDistribution);
			}
		}

		/// <summary>
		/// Gets the dynamic property used as background color.
		/// </summary>
		public override DynamicProperty BackGroundColorProperty
		{
			get
			{
				return CalreLor.Core.Helper.ModelBackgroundColorProperty;
			}
		}

		#endregion

		#region Methods

		public override Vector2 SelectDragPoint(ISceneNode<Vector2> dragedNode)
		{
			return DoSelectDragPoint(dragedNode);
		}

		/// <summary>
		/// Starts at the left edge of the geometry bounding box, a fixed 0.0225 above its centre
		/// height, and snaps that point to a child geometry corner within 0.001. Ellipses are
		/// skipped. For example, a box with MinCorner.X1 = 0.1 and centre X2 = 0.5 gives the cursor
		/// (0.1, 0.5225). The first corner found is returned in world space; with no hit the base
		/// snap-data choice is used.
		/// </summary>
		public static Vector2 DoSelectDragPoint(ISceneNode<Vector2> sceneNode)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, nameof(sceneNode));

			var boundingBox = Helper.GetBoundingBoxOfGeometryNodes(sceneNode, false, false);
			// With no geometry box, the node's own bounding-box position is used, or NaN when the
			// node has no bounding region.
			if (boundingBox == null) return (sceneNode as IHaveBoundingRegion<Vector2>)?.BoundingBox?.Position ?? Vector2.NaN;

			var dragPoint = new Vector2(boundingBox.MinCorner.X1, boundingBox.Position.X2 + 0.0225);

			var snapParameters = new SnapParameters<Vector2>();
			snapParameters.CursorPosition = dragPoint;
			snapParameters.Tolerance = 0.001;
			snapParameters.HitTestTolerance = 0.001;

			var snapData = new SnapData<Vector2>();
			var bestSnapPoint = new SnapPoint<Vector2>();

			// The same snapData object is filled on every iteration, so each GetSnapCorner call
			// sees the corners added by all nodes visited so far.
			foreach (var node in sceneNode.ThisAndAllChildren())
			{
				var modellingGeometry = (node as IGeometryNode<Vector2>)?.Geometry as IModellingGeometry<Vector2>;
				if (modellingGeometry is null || modellingGeometry is LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse) continue;

				modellingGeometry.AddSnapData(snapData);

				snapParameters.ToWorldTransformation = LorsaRa.Modelling.Scene.Nodes.Helper.Transformation(node, sceneNode);
				if (LorsaRa.Math.LinearAlgebra.Geometry.Helper.GetSnapCorner(snapData.Corners, snapParameters, ref bestSnapPoint))
				{
					var globalPoint = bestSnapPoint.WorldPosition;
					sceneNode.GlobalTransformation?.TransformPoint(ref globalPoint);
					return globalPoint;
				}
			}

			return ProjectViewViewModel.SelectDragPointFromSnapData(sceneNode);
		}

		/// <summary>
		/// Finds where a dropped component lands. It starts from the base transformation, or from a
		/// translation onto the highest starting row, and collects the boxes of already placed
		/// components as obstacles. It then walks each enclosure's placeholder rows in deployment
		/// order. If both ends of the component lie in a row, it steps sideways past the obstacles.
		/// If only one end does, it tries the starting points of the following rows, and after the
		/// last row it moves on to the next enclosure.
		/// </summary>
		public override ITransformation<Vector2, double> GetAutoDeployTransformation(ISceneNode<Vector2> sceneNode, IBoundingBox<Vector2> nodeBoundingBox)
		{
			var scene = Editor.Scene;
			if (scene is null)
			{
				return base.GetAutoDeployTransformation(sceneNode, nodeBoundingBox);
			}
			var verticalDirection = ApplicationSettings.Instance.GetValue<ComponentDeploymentDirection>(CalreLor.Core.Helper.ComponentVerticalDeploymentDirectionProperty);
			var horizontalDirection = ApplicationSettings.Instance.GetValue<ComponentHorizontalDeploymentDirection>(CalreLor.Core.Helper.ComponentHorizontalDeploymentDirectionProperty);
			// width is the full horizontal extent; the offset is 0.001 shorter and serves as the
			// segment length in the obstacle tests. For example, HalfSize.X1 = 0.009 gives width
			// 0.018 and offset 0.017, so a neighbour touching only the right edge does not count.
			var width = nodeBoundingBox.HalfSize.X1 * 2;
			var otherCornerOffsetWithOffset = nodeBoundingBox.HalfSize.X1 * 2 - 0.001;
			var transformation = base.GetAutoDeployTransformation(sceneNode, nodeBoundingBox);
			if (transformation is null)
			{
				// GetAutoDeployTransformationFromPlaceholders returns Vector2.Zero when no
				// enclosure has placeholders, so this is then an identity translation.
				transformation = MatrixD2.Translation(GetAutoDeployTransformationFromPlaceholders(sceneNode, scene, verticalDirection, horizontalDirection, width));
			}
			bool returnTransformation = false;
			// Obstacles: world boxes of placed products, leaving out cabinets, busbars,
			// frontplates, meter boxes and any node whose subtree carries placeholders.
			var placeHolders = scene.Children
				.Where
				(
					n =>
					{
						if (!(n.Tag is Product p) ||
							Core.Helper.IsCabinet(p) ||
							Core.Helper.IsBusbar(p) ||
							Core.Helper.IsFrontplate(p) ||
							Core.Helper.IsMeterBox(p))
						{
							return false;
						}
						if (n.ThisAndAllChildren().Any(n2 => n2.DP.Contains(ComponentPlaceHoldersProperty)))
						{
							return false;
						}
						return true;
					}
				)
				.Select(n => Helper.GetBoundingBoxOfGeometryNodes(n, false, true))
				.ToArray();
			var bottomTopPoint = SelectDragPoint(sceneNode);
			var horizontalStep = new Vector2(Helper.DefaultComponentWidth, 0);
			var localLeftPoint = new Vector2(nodeBoundingBox.MinCorner.X1, nodeBoundingBox.Position.X2);
			// Steps are one DefaultComponentWidth, negated when deploying from right to left.
			if (horizontalDirection == ComponentHorizontalDeploymentDirection.FromRightToLeft)
			{
				horizontalStep.X1 *= -1;
			}
			transformation?.TransformPoint(ref localLeftPoint);

			foreach (var node in scene.Children)
			{
				var placeHoldersNodes = node.DP.Value<LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle[]>(CalreLor.Core.Helper.ComponentPlaceHoldersProperty);
				if (placeHoldersNodes is null || placeHoldersNodes.IsNullOrEmpty())
				{
					continue;
				}
				// check if starting point
				if (returnTransformation)
				{
					var startingPoint = GetStartingPoint(placeHoldersNodes, verticalDirection, horizontalDirection, width);
					node.GlobalTransformation?.TransformPoint(ref startingPoint);
					return MatrixD2.Translation(startingPoint);
				}
				var leftPoint = localLeftPoint;
				var rightPoint = new Vector2(leftPoint.X1 + width, leftPoint.X2);
				// Top-to-bottom walks the array in order; bottom-to-top reverses the index, so row
				// 0 of a 4-row array is visited last.
				for (int i = 0; i < placeHoldersNodes.Length; i++)
				{
					var index = i;
					if (verticalDirection == ComponentDeploymentDirection.FromBottomToTop)
					{
						index = placeHoldersNodes.Length - 1 - i;
					}

					// check placeholder for left and right
					var placeHolderNodeIntersectable = placeHoldersNodes[index].CreateIntersectable(node.GlobalTransformation);
					bool leftIntersects = placeHolderNodeIntersectable.Intersects(leftPoint, 0.001);
					bool rightIntersects = placeHolderNodeIntersectable.Intersects(rightPoint, 0.001);
					if (leftIntersects || rightIntersects)
					{
						if (leftIntersects && rightIntersects)
						{
							// Slides the component one step at a time while any obstacle crosses
							// the segment starting 0.001 inside its left end in the step
							// direction, and appends each step to the transformation. If the left
							// end has then left the row, the next row is tried.
							while (placeHolders.Any(b => b.Intersects(leftPoint + new Vector2(0.001 * System.Math.Sign(horizontalStep.X1), 0), new Vector2(otherCornerOffsetWithOffset, 0), LineTypes.Segment, 1e-06)))
							{
								leftPoint += horizontalStep;
								transformation = transformation.Append(MatrixD2.Translation(horizontalStep));
							}
							if (placeHolderNodeIntersectable.Intersects(leftPoint, 1e-06))
							{
								return transformation;
							}
							continue;
						}
						// Only one end is inside the row, so the component straddles a row
						// boundary. This loop advances i itself, so the outer loop resumes after
						// the rows consumed here.
						while (i < placeHoldersNodes.Length)
						{
							var placeHolder = FindNextPlaceHolder(verticalDirection, placeHoldersNodes, i++);
							if (placeHolder != null)
							{
								var phBoundingBox = placeHolder.BoundingBox;
								// Candidate point: row start raised by ComponentPlaceHolderHeight,
								// taken to world space and then stepped past obstacles.
								var testedPoint = GetStartingPoint(phBoundingBox, horizontalDirection, width) + new Vector2(0, Helper.ComponentPlaceHolderHeight);
								node.GlobalTransformation?.TransformPoint(ref testedPoint);
								while (placeHolders.Any(b => b.Intersects(testedPoint, new Vector2(otherCornerOffsetWithOffset, 0), LineTypes.Segment, 0.0001)))
								{
									testedPoint += horizontalStep;
								}
								var localTestedPoint = testedPoint;
								node.GlobalTransformation?.Inverse?.TransformPoint(ref localTestedPoint);
								// The right end, converted back to the enclosure's local space,
								// must still lie in the row; otherwise the next row is tried.
								if (placeHolder
										.CreateIntersectable(null)
										.Intersects(localTestedPoint + new Vector2(otherCornerOffsetWithOffset, 0), 0.000001))
								{
									return MatrixD2.Translation(testedPoint - bottomTopPoint);
								}
								continue;
							}
							// No further row in this enclosure; the next enclosure that has
							// placeholders supplies its starting point.
							returnTransformation = true;
							break;
						}
					}
				}
			}
			return transformation;
		}

		/// <summary>
		/// Raises the pending level without ever lowering it: UpdateValues then Regenerate gives
		/// Regenerate, and Regenerate then UpdateValues stays Regenerate. Removing the handler
		/// before adding it keeps a single subscription, so bursts of events produce one update per
		/// frame. Without a host only the level is stored, and a later call with a host hooks the
		/// handler.
		/// </summary>
		private void EnqueDimensionUpdate(DimensionUpdate update)
		{
			if (_dimensionsUpdate < update) _dimensionsUpdate = update;
			var host = Editor?.CurrentRenderWindow?.Host;
            if (host != null)
			{
                host.BeforeRendering -= UpdateDimension1ValuesBeforeRendering;
				host.BeforeRendering += UpdateDimension1ValuesBeforeRendering;
			}
		}

		/// <summary>
		/// Reacts only to events from EnclosureItems, matched by exact property-path strings. A
		/// cabinet added or removed, or a fuse-current change, rebuilds the viewers. A cabinet
		/// moving queues a regeneration of the dimensions.
		/// </summary>
		public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (sender == Model?.EnclosureItems)
			{
				var propertyName = e.PropertyName();
				if (propertyName == "Item[Int32].Model.Children.Item[Int32]")
				{
					var indexedItemsArgs = e.LastSubArguments() as IndexedItemsChangedEventArgs<int>;
					if (indexedItemsArgs.NewValue is ISceneNode<Vector2> && IsCabinetNode(indexedItemsArgs.NewValue as ISceneNode<Vector2>) ||
						indexedItemsArgs.OldValue is ISceneNode<Vector2> && IsCabinetNode(indexedItemsArgs.OldValue as ISceneNode<Vector2>))
					{
						EnsureNodeViewers();
					}
				}
				else if (propertyName == "Item[Int32].CalculationData.MaxMainFuseCurrent")
				{
					EnsureNodeViewers();
				}
				else if (propertyName == "Item[Int32].Model.Children.Item[Int32].GlobalTransformation")
				{
					// Skipped when a regeneration is already pending, since the level cannot rise
					// further.
					if (_dimensionsUpdate < DimensionUpdate.Regenerate)
					{
						if (e.SubSenders().Last() is ISceneNode<Vector2> senderNode)
						{
							if (IsCabinetNode(senderNode))
							{
								EnqueDimensionUpdate(DimensionUpdate.Regenerate);
							}
						}
					}
				}
				// Every EnclosureItems event, matched above or not, queues at least a value
				// refresh.
				EnqueDimensionUpdate(DimensionUpdate.UpdateValues);
			}

			return base.ReceiveWeakEvent(managerType, sender, e);
		}

		/// <summary>
		/// Detaches the constructor's render-window handlers before the base cleanup.
		/// </summary>
		public override void Clear()
		{
            Editor.RenderWindowAdded -= OnRenderWindowAdded;
            Editor.RenderWindowRemoved -= OnRenderWindowRemoved;
            base.Clear();
		}
		
		/// <summary>
		/// Gets the bounding boxes of all placeholders within the boundingBox.
		/// </summary>
		/// <param name="boundingBox">The BoundingBox to check</param>
		/// <returns>An array of Placeholder rectangles, or null if no enclosure with placeholders intersects the boundingBox.</returns>
		public IBoundingBox<Vector2>[] GetPlaceHolders(BoundingBox boundingBox)
		{
			// Only the first scene child with placeholders whose global box meets the given box
			// (tolerance 1e-12) is used; its rectangles' boxes are returned in world space.
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(boundingBox, nameof(boundingBox));

			foreach (var n in Editor.SceneManager.Scene.Children)
			{
				var placeHolders = n.DP.Value<Rectangle[]>(CalreLor.Core.Helper.ComponentPlaceHoldersProperty);
				if (!placeHolders.IsNullOrEmpty())
				{
					var nodeBoundingBox = n.GlobalBoundingBox;
					if (nodeBoundingBox != null && nodeBoundingBox.Intersects(boundingBox, 1e-12))
					{
						var transformation = n.GlobalTransformation;
						return transformation is null ?
							placeHolders.Select(ph => ph.BoundingBox).ToArray() : placeHolders.Select(ph => ph.BoundingBox).Select(b => b.TransformClone(transformation)).ToArray();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the ViewModel properties from the application settings.
		/// </summary>
		public override void SetFromSettings()
		{
			if (Editor is null) return;

			var settings = ApplicationSettings.Instance;
			var windows = Editor.RenderWindows;
			if (windows != null)
			{
				foreach (var window in windows)
				{
					// Every render window gets the same background colour.
					window.Host.BackgroundColor = settings.GetValue<LorsaRa.Common.Colors.IColor>(CalreLor.Core.Helper.ModelBackgroundColorProperty);
				}
			}
			var curveMaterial = Editor.WorkingPlane.Material as CurveMaterial<Vector2>;
			// The grid-line colour is applied with 0.25 opacity.
			Editor.WorkingPlane.Material = curveMaterial.CloneWithChange
			(
				new ColorBrush
				(
					settings.GetValue<IColor>(CalreLor.Core.Helper.ModelGridLinesColorProperty),
					0.25,
					true
				)
			);
			Editor.WorkingPlane.Geometry.SnapPointsStep = settings.GetValue<double>(CalreLor.Core.Helper.ModelGridStepProperty);
			Editor.WorkingPlane.IsVisible = settings.GetValue<bool>(CalreLor.Core.Helper.ModelShowGridProperty);
		}

		/// <summary>
		/// i is the position in deployment order; returns the row that follows it, or null after
		/// the last one. For top-to-bottom it returns placeholders[i + 1]. For any other direction
		/// the index is reversed first: with length 4 and bottom-to-top, i = 1 maps to index 2 and
		/// returns placeholders[1], while i = 3 maps to index 0 and returns null.
		/// </summary>
		private static LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle FindNextPlaceHolder(ComponentDeploymentDirection direction, LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle[] placeHolders, int i)
		{
			var index = i;
			if (direction == ComponentDeploymentDirection.FromBottomToTop)
			{
				index = placeHolders.Length - 1 - i;
			}
			if (direction == ComponentDeploymentDirection.FromTopToBottom)
			{
				if (placeHolders.Length > (i + 1))
				{
					return placeHolders[i + 1];
				}
			}
			else if (index > 0)
			{
				return placeHolders[index - 1];
			}
			return null;
		}

		/// <summary>
		/// Uses the first row in deployment order: element 0 for top-to-bottom, the last element
		/// otherwise. Left-to-right returns the row's MinCorner. Otherwise X1 is MaxCorner.X1 minus
		/// width, so the component's right edge meets the row's right edge; for example, a row from
		/// 0 to 0.5 with width 0.018 gives 0.482.
		/// </summary>
		public static Vector2 GetStartingPoint(
			LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle[] placeHolders,
			ComponentDeploymentDirection verticalDirection,
			ComponentHorizontalDeploymentDirection horizontalDirection,
			double width)
		{
			IBoundingBox<Vector2> verticalPlaceHolder;
			if (verticalDirection == ComponentDeploymentDirection.FromTopToBottom)
			{ 
				verticalPlaceHolder = placeHolders[0]?.BoundingBox; 
			}
			else
			{ 
				verticalPlaceHolder = placeHolders.Last()?.BoundingBox; 
			}
			if (horizontalDirection == ComponentHorizontalDeploymentDirection.FromLeftToRight)
			{ 
				return verticalPlaceHolder.MinCorner;
			}
			return new Vector2(verticalPlaceHolder.MaxCorner.X1 - width, verticalPlaceHolder.MinCorner.X2);
		}

		/// <summary>
		/// Single-row form of the rule above, used for candidate rows during the straddle search.
		/// </summary>
		public static Vector2 GetStartingPoint(
		    IBoundingBox<Vector2> placeHolder,
		    ComponentHorizontalDeploymentDirection horizontalDirection,
		    double width)
		{
			if (horizontalDirection == ComponentHorizontalDeploymentDirection.FromLeftToRight)
			{ 
				return placeHolder.MinCorner;
			}
			return new Vector2(placeHolder.MaxCorner.X1 - width, placeHolder.MinCorner.X2);
		}

		/// <summary>
		/// Picks the starting point with the greatest X2 (the highest) over all enclosures. Adding
		/// (0, ComponentPlaceHolderHeight) and subtracting the drag point yields a translation that
		/// puts the drag point on the top of that row.
		/// </summary>
		private Vector2 GetAutoDeployTransformationFromPlaceholders(ISceneNode<Vector2> sceneNode, ISceneNode<Vector2> scene, ComponentDeploymentDirection verticalDirection, ComponentHorizontalDeploymentDirection horizontalDirection, double width)
		{
			var bestMatch = Vector2.NaN;
			foreach (var node in scene.Children)
			{
				var placeHoldersNodes = node.DP.Value<LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle[]>(CalreLor.Core.Helper.ComponentPlaceHoldersProperty);
				if (!placeHoldersNodes.IsNullOrEmpty())
				{
					// check if starting point
					var point = GetStartingPoint(placeHoldersNodes, verticalDirection, horizontalDirection, width);
					node.GlobalTransformation?.TransformPoint(ref point);
					if (bestMatch.IsNaN() || point.X2 > bestMatch.X2)
					{
						bestMatch = point;
					}
				}
			}
			if (!bestMatch.IsNaN())
			{
				var localCorner = new Vector2(0, Helper.ComponentPlaceHolderHeight) - SelectDragPoint(sceneNode);
				return bestMatch + localCorner;
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Creates the translator used in the front view.
		/// </summary>
		protected override LorsaRa.Modelling.Scene.D2.Translator CreateTranslator()
		{
			return new FrontViewTranslator();
		}

		protected override void DoUpdateSceneFromProject()
		{
			base.DoUpdateSceneFromProject();

			// Viewers and dimensions depend on the rebuilt scene, so they are re-evaluated after
			// the base update.
			EnsureNodeViewers();
		}
		
		/// <summary>
		/// The temperature view needs ShowTemperatureDistribution and a MaxMainFuseCurrent of
		/// UpTo1600A. In that case the dimensions are regenerated and the overheating viewer is
		/// added; otherwise the dimensions are removed and plain viewers are used. Under Direct3D
		/// 11 the list stays empty.
		/// </summary>
		private void EnsureNodeViewers()
		{
			var m = Model?.EnclosureItems?.Current;
			if (m is null) return;

			var viewMode = Editor?.CurrentRenderWindow?.SceneViewer?.SceneViewMode;
			if (viewMode is null) return;

			var viewers = new List<ISceneNodeViewer<Vector2>>();

			if (ShowTemperatureDistribution && m.CalculationsData.MaxMainFuseCurrent == CalculationData.MainFuseCurrent.UpTo1600A)
			{
				RegenerateDimensions();

				if (!AppInitialization<CalreLorInitialization>.Instance.UsingDirect3D11)
				{
					var d3d9Viewer = new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector2>();
					var heatingViewer = new D3D9RenderingBackend.OverHeatingViewer();
					// The plain geometry viewer declines every node the overheating viewer can
					// draw, so each node is drawn by one of the two.
					d3d9Viewer.IsSuitable = n => !heatingViewer.IsCompatible(n);
					viewers.Add(d3d9Viewer);
					viewers.Add(heatingViewer);
					viewers.Add(D3D9RenderingBackend.TextMeshNodeViewer);
					viewers.Add(new HatchGeometryNodeViewer());
				}
			}
			else
			{
				RemoveDimensions();

				if (!AppInitialization<CalreLorInitialization>.Instance.UsingDirect3D11)
				{
					viewers.Add(new LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector2>());
					viewers.Add(D3D9RenderingBackend.TextMeshNodeViewer);
					viewers.Add(new HatchGeometryNodeViewer());
				}
			}
			// These viewers are Direct3D 9's; without a Direct3D 9 device the editor draws with the
			// WPF backend, whose viewers the view mode keeps.
			if (LorsaRa.Modelling.Sharpdx.Helper.IsDirect3D9Supported())
				viewMode.SetViewers(viewers.ToArray(), viewMode.GeometryViewers?.ToArray());
		}

		/// <summary>
		/// Always clears the old dimensions first, then rebuilds them only under the same condition
		/// EnsureNodeViewers checks, and fills the temperature texts.
		/// </summary>
		private void RegenerateDimensions()
		{
			RemoveDimensions();

			var m = Model?.EnclosureItems?.Current;
			if (ShowTemperatureDistribution && m != null && m.CalculationsData.MaxMainFuseCurrent == CalculationData.MainFuseCurrent.UpTo1600A)
			{
				var dimensions = GenerateSwitchgearDimensions();
				if (dimensions != null)
				{
					Editor.SceneManager.Root.Children.Add(dimensions);
				}
				var dimensions1 = GenerateSwitchgearDimensions1();
				if (dimensions1 != null)
				{
					Editor.SceneManager.Root.Children.Add(dimensions1);
				}
				UpdateDimension1Values();
			}
		}

		private void RemoveDimensions()
		{
			// Removes every Dimension2 and Dimension1 under the root, not only the ones made here.
			Editor.SceneManager.Root.Children.RemoveWhere(n => n is Dimension2 || n is Dimension1);
		}

        /// <summary>
        /// Runs once per request: UpdateValues only rewrites the texts, and any other pending level
        /// rebuilds the dimensions. It then unhooks itself and resets the level.
        /// </summary>
        private void UpdateDimension1ValuesBeforeRendering(object sender, EventArgs e)
        {
			var host = sender as IRenderWindowHost;
			if (_dimensionsUpdate == DimensionUpdate.UpdateValues)
			{
				UpdateDimension1Values();
            }
			else
			{
				RegenerateDimensions();
			}
			host.BeforeRendering -= UpdateDimension1ValuesBeforeRendering;
			_dimensionsUpdate = DimensionUpdate.NoUpdate;
		}

		/// <summary>
		/// Builds three stacked vertical dimensions up the right edge of the enclosures, labelled
		/// 0-50%, 50-75% and 75-100%. Here width holds the vertical (X2) extent and offset the
		/// horizontal one. A height of 2.0 gives break points 0, 1.0, 1.5 and 2.0.
		/// </summary>
		private Dimension2<Vector2>[] GenerateSwitchgearDimensions()
		{
			var m = Model?.EnclosureItems.Current;
			if (m is null) return null;

			var boundingbox = m.GetEnclosuresBoundingBox();
			if (boundingbox is null) return null;

			var width = boundingbox.HalfSize.X2 * 2;
			var offset = boundingbox.HalfSize.X1 * 2;
			var corner = new Vector2(boundingbox.MaxCorner.X1, boundingbox.MinCorner.X2);
			var dimensionStart = corner + new Vector2(0, 0);
			var dimension1End = corner + new Vector2(0, width * 0.5);
			var dimension2End = corner + new Vector2(0, width * 0.75);
			var dimensionEnd = corner + new Vector2(0, width);
			var dimensions = new D2.Dimension2[]
			{
				new D2.Dimension2(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter)),
				new D2.Dimension2(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter)),
				new D2.Dimension2(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter))
			};

			// Updates stay suppressed while the properties are set; disposing the suppressors at
			// the end releases them.
			var supressors = dimensions.Select(d => d.SuppressUpdate()).ToArray();

			dimensions[0].PointA = dimensionStart;
			dimensions[0].PointB = dimension1End;
			dimensions[0].Value = "0-50%";
			dimensions[1].PointA = dimension1End;
			dimensions[1].PointB = dimension2End;
			dimensions[1].Value = "50-75%";
			dimensions[2].PointA = dimension2End;
			dimensions[2].PointB = dimensionEnd;
			dimensions[2].Value = "75-100%";

			foreach (var dimension in dimensions)
			{
				dimension.Material = Helper.CreateDimensionMaterial(DefaultColor);
				// Leaders extend by 10% of the enclosure width; the gaps are 1% of it, and the end
				// marks are 2% of the height.
				dimension.OutgoingDirection = new Vector2(offset * 0.1, 0);
				dimension.InvertText = true;
				dimension.DimensionEndSize = width * 0.02;
				dimension.SkipedLenght = offset * 0.01;
				dimension.CornersOffset = offset * 0.01;
			}

			foreach (var supressor in supressors)
			{
				supressor.Dispose();
			}
			return dimensions;
		}

		/// <summary>
		/// Three markers at 5%, 55% and 80% of the enclosure height, so a height of 2.0 gives 0.1,
		/// 1.1 and 1.6. Their texts are filled by UpdateDimension1Values in this array order. The
		/// leaders reach 0.005 beyond those of the range dimensions.
		/// </summary>
		private Dimension1<Vector2>[] GenerateSwitchgearDimensions1()
		{
			var m = Model?.EnclosureItems.Current;
			if (m is null) return null;

			var boundingbox = m.GetEnclosuresBoundingBox();
			if (boundingbox is null) return null;

			var width = boundingbox.HalfSize.X2 * 2;
			var offset = boundingbox.HalfSize.X1 * 2;
			var corner = new Vector2(boundingbox.MaxCorner.X1, boundingbox.MinCorner.X2);
			var value0EndPoint = corner + new Vector2(0, width * 0.05);
			var value1EndPoint = corner + new Vector2(0, width * 0.55);
			var value2EndPoint = corner + new Vector2(0, width * 0.8);
			var dimensions = new D2.Dimension1[]
			{
				new D2.Dimension1(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter)),
				new D2.Dimension1(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter)),
				new D2.Dimension1(Helper.CreateTextMaterial(16, "Arial",  RelativePositions.RightCenter))
			};
			List<IDisposable> supressors = new List<IDisposable>(6);

			supressors.AddRange(dimensions.Select(d => d.SuppressUpdate()));

			dimensions[0].TargetPoint = value0EndPoint;
			dimensions[1].TargetPoint = value1EndPoint;
			dimensions[2].TargetPoint = value2EndPoint;

			foreach (var dimension in dimensions)
			{
				dimension.Material = Helper.CreateDimensionMaterial(DefaultColor);
				dimension.OutgoingDirection = new Vector2(offset * 0.1 + 0.005, 0);
				dimension.ValueDirection = Vector2.E1;
				dimension.DimensionEndSize = 0.005;
			}

			foreach (var supressor in supressors)
			{
				supressor.Dispose();
			}
			return dimensions;
		}

		/// <summary>
		/// Needs exactly three Dimension1 nodes under the root, taken in child order, which matches
		/// the order GenerateSwitchgearDimensions1 created them.
		/// </summary>
		private void UpdateDimension1Values()
		{
			var scene = Editor?.SceneManager.Root;
			if (scene is null) return;
			var dims = scene.Children.OfType<D2.Dimension1>().ToArray();
			if (dims.Length != 3) return;

			var calc = Model?.EnclosureItems.Current?.CalculationsData;
			if (calc is null) return;

			// The calculated temperatures are converted from kelvin to Celsius: 313.15 K shows as
			// 40.0 °C.
			dims[0].Value = $"{ResourceValue<string>.GetValue("Temperature")}: {calc.TemperatureAtTheMiddle - 273.15:F1} °C";
			dims[1].Value = $"{ResourceValue<string>.GetValue("Temperature")}: {calc.GetTemperatureAtThreeQuarters() - 273.15:F1} °C";
			dims[2].Value = $"{ResourceValue<string>.GetValue("Temperature")}: {calc.MaxTemperature - 273.15:F1} °C";
		}
        
		private void OnRenderWindowAdded(object sender, ValueEventArgs<RenderWindow<Vector2>> e)
		{
			// A new window may carry a new view mode, so the viewers are set again.
			EnsureNodeViewers();
		}

		private void OnRenderWindowRemoved(object sender, ValueEventArgs<RenderWindow<Vector2>> e)
		{
			// Unhooks the pending dimension handler so the removed window's host no longer calls
			// back.
			var host = e.Value?.Host;
			if (host != null)
			{
				host.BeforeRendering -= UpdateDimension1ValuesBeforeRendering;
			}
		}

		/// <summary>
		/// Works only in Easy drafting mode. For an RCCB, MCB, qualifying terminal or main fuse, it
		/// opens three-pole scheme drafting when none of the product's "multiline" appearances has
		/// a parent yet. A product with no such appearances qualifies too. A failure while building
		/// the MCB drafter is swallowed, and nothing is navigated.
		/// </summary>
		private void OnProjectAddedToFrontView(Product product)
		{
			if (ApplicationSettings.Instance.GetValue<SchemeDraftingMode>(CalreLor.Core.Helper.AutomaticSchemeDrawingProperty) != SchemeDraftingMode.Easy)
			{
				return;
			}
			SchemeDraftingViewModel drafter = null;
			if (Helper.IsRCCB(product))
			{
				if (product.Appearances
					.OfType<LorsaRa.Modelling.SceneNodeAppearance<Vector2>>()
					.Where(a => "multiline".Equals(a.Tag))
					.All(a => a.SceneNode.Parent is null))
				{
					drafter = new SchemeDraftingViewModel(ProjectViewModel, product, ProjectView.ThreePoleScheme);
				}
			}
			else if (Helper.IsMCB(product) || SchemeDraftingViewModel.ShouldDrawSchemeForTerminal(product))
			{
				if (product.Appearances
					.OfType<LorsaRa.Modelling.SceneNodeAppearance<Vector2>>()
					.Where(a => "multiline".Equals(a.Tag))
					.All(a => a.SceneNode.Parent is null))
				{
					try
					{
						drafter = new SchemeDraftingViewModel(ProjectViewModel, product, ProjectView.ThreePoleScheme);
					}
					catch
					{
					}
				}
			}
			else if (Helper.IsMainFuse(product))
			{
				if (product.Appearances
					.OfType<LorsaRa.Modelling.SceneNodeAppearance<Vector2>>()
					.Where(a => "multiline".Equals(a.Tag))
					.All(a => a.SceneNode.Parent is null))
				{
					drafter = new SchemeDraftingViewModel(ProjectViewModel, product, ProjectView.ThreePoleScheme);
				}
			}
			if (drafter != null)
			{
				NavigationService.Current.NavigateTo(drafter, true);
			}
		}

		protected override void OnNodesAddedToScene(List<ISceneNode<Vector2>> draggedNodes)
		{
			base.OnNodesAddedToScene(draggedNodes);
			// Kept until OnTranslatorDisabled drafts schemes for them; untagged nodes are dropped.
			_addedProducts = draggedNodes
				.Select(n => n.Tag as Product)
				.NonNull()
				.ToArray();
		}

		protected override void OnNodeAutoDeployed(ISceneNode<Vector2> sceneNode)
		{
			base.OnNodeAutoDeployed(sceneNode);
			// Positions are recomputed before the calculation so it runs on the new layout;
			// drafting follows at once.
			this.ProjectViewModel.Model.EnclosureItems.Current.RecomputeComponentPositions();
			this.Model.EnclosureItems.Current.CalculationsData.Calculate();
			if (sceneNode.Tag is Product product)
			{
				OnProjectAddedToFrontView(product);
			}
		}

		protected override void OnEditBlock()
		{
			// Only selected group nodes can be edited; with none selected nothing opens.
			var blocks = Editor.SceneManager.SelectedNodes.OfType<D2.GroupNode>().ToArray();
			if (blocks.IsNullOrEmpty())
			{
				return;
			}
			var blockEditor = new FrontViewBlockEditorViewModel(ProjectViewModel)
			{
				Model = Model,
				EditedNodes = blocks
			};
			blockEditor.SetFromSettings();
			NavigationService.Current.NavigateTo(blockEditor, true);
		}

		/// <summary>
		/// While any non-cabinet product is being moved, the placeholder rows of the other nodes
		/// are drawn as filled overlays (outline width 2.0, fill opacity 0.25) in world space. They
		/// are tracked in _placeholderNodes for removal.
		/// </summary>
		protected override void OnTranslatorEnabled()
		{
			base.OnTranslatorEnabled();
			if (Editor is null || Translator.TranslatedNodes is null)
			{
				return;
			}
			if (Translator.TranslatedNodes.Any(n => n.Tag is Product && !IsCabinetNode(n)))
			{
				_placeholderNodes.Clear();
				var color = new ColorSRGB(34, 181, 115);
				var curve = new CurveMaterial<Vector2>(2.0, new ColorBrush(color), null, Helper.MeshParameters2D);
				var surface = new SurfaceMaterial<Vector2>(SurfaceModes.Fill, new ColorBrush(color, 0.25, true), Helper.MeshParameters2D, curve);

				foreach (var node in Editor.Scene.Children)
				{
					if (!Translator.TranslatedNodes.Contains(node))
					{
						var rectangles = node.DP.Value<LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle[]>(CalreLor.Core.Helper.ComponentPlaceHoldersProperty);
						if (rectangles != null)
						{
							foreach (var rectangle in rectangles)
							{
								var geometryNode = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(rectangle, surface);
								geometryNode.Transform(node.GlobalTransformation);
								Editor.SceneManager.Root.Children.Add(geometryNode);
								_placeholderNodes.Add(geometryNode);
							}
						}
					}
				}
			}
		}

		protected override void OnTranslatorDisabled()
		{
			// Ends the enclosure-move mode, removes the overlays and recalculates. Then it offers
			// drafting for the last drag's products inside one transaction begun from the last
			// action, and clears the list.
			base.OnTranslatorDisabled();
			if (_allowEnclosureTransformation)
			{
				_allowEnclosureTransformation = false;
				Editor.SceneManager.SelectedNodes.Clear();
			}
			if (Editor != null)
			{
				foreach (var n in _placeholderNodes)
				{
					Editor.SceneManager.Root.Children.Remove(n);
				}
				_placeholderNodes.Clear();
			}

			var switchgearItem = Model.EnclosureItems.Current;
			if (switchgearItem != null)
			{
				switchgearItem.CalculationsData.Calculate();
			}
			if (_addedProducts != null)
			{
				using (var transaction = ActionStack.BeginTransactionFromLastAction())
				{
					foreach (var product in _addedProducts)
					{
						OnProjectAddedToFrontView(product);
					}
					_addedProducts = null;
				}
			}
		}

		protected override void DoRemoveNode(ISceneNode<Vector2> node)
		{
			base.DoRemoveNode(node);
			// Removing a component changes the layout, so the calculation is run again.
			Model?.EnclosureItems.Current?.CalculationsData?.Calculate();
		}

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if (propertyName == nameof(ShowTemperatureDistribution))
			{
				EnsureNodeViewers();
			}
		}

		protected override void InitCommands()
		{
			base.InitCommands();
			// Registers the command that lets the cabinets be moved.
			Commands.Add(OnTranslateEnclosures, OnCanTranslateEnclosures, "TranslateEnclosures", ResourceValue<String>.GetValue("TranslateEnclosures"));
		}
		/// <summary>
		/// Available only when there is a current item whose cabinet is not the default cabinet.
		/// </summary>
		private bool OnCanTranslateEnclosures()
		{
			var sw = Model?.EnclosureItems.Current;
			return (sw != null && !Helper.IsDefaultCabinet(sw.Cabinet));
		}
		/// <summary>
		/// Selects every cabinet node and sets the flag that CanTransformNodes checks.
		/// </summary>
		private void OnTranslateEnclosures()
		{
			var enclosures = Editor.Scene.Children.Where((n) => IsCabinetNode(n)).ToArray();
			Editor.SceneManager.SelectedNodes.SetFrom(enclosures);
			_allowEnclosureTransformation = true;
		}

		/// <summary>
		/// Any selection containing a cabinet is refused unless enclosure translation was enabled
		/// by the command.
		/// </summary>
		protected override bool CanTransformNodes(IList<ISceneNode<Vector2>> nodes)
		{
			if (_allowEnclosureTransformation)
			{
				return base.CanTransformNodes(nodes);
			}
			foreach (var node in nodes)
			{
				if (node.Tag is Product && Helper.IsCabinet(node.Tag as Product))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the intial value of camera witdh.
		/// </summary>
		protected override double InitialCameraWidth => 0.75;

		/// <summary>
		/// Gets the DynamicProperty used to store project camera.
		/// </summary>
		protected override DynamicProperty ProjectCameraProperty
		{
			get { return CalreLor.Core.Helper.ModelCameraProperty; }
		}

		/// <summary>
		/// Gets the text used to manage dragging transactions.
		/// </summary>
		protected override string DraggingTransactionText => ResourceValue<string>.GetValue("ProductsAddedToFrontView");

		/// <summary>
		/// Gets the used project view.
		/// </summary>
		protected override ProjectView ProjectView => ProjectView.Model;

		/// <summary>
		/// Merges the base box with the boxes of all dimension nodes under the root so the labels
		/// stay in view; returns null when the base box is null.
		/// </summary>
		protected override IBoundingBox<Vector2> AutoZoomBoundingBox
		{
			get
			{
				var bbox = base.AutoZoomBoundingBox;
				if (bbox == null)
				{
					return null;
				}
				var bboxDimensions = LorsaRa.Math.LinearAlgebra.Geometry.Helper.Merge
				(
					Editor.SceneManager.Root.Children
						.OfType<IDimension<Vector2>>()
						.Select(n => (n as ISceneNode<Vector2>).GlobalBoundingBox)
						.NonNull()
				);
				if (bboxDimensions == null)
				{
					return bbox;
				}
				return LorsaRa.Math.LinearAlgebra.Geometry.Helper.Merge(new IBoundingBox<Vector2>[] { bbox, bboxDimensions });
			}
		}

		protected override Orientation GetDefaultNumberingOrientation()
		{
			return Orientation.Horizontal;
		}

		protected override TextMaterial<Vector2> CloneTextMaterial(RelativePositions anchor = RelativePositions.LeftCenter)
		{
			// Front-view text uses size 72 Arial in the default colour, centred, with the
			// requested anchor.
			return Core.Helper.CreateTextMaterial(72, "Arial", anchor, FontStyles.Normal, FontWeights.Normal, Alignment.Center, DefaultColor);
		}
		#endregion
	}
}
