/*
 * Base class for scene viewer observers that, as the cursor moves, let a subclass find a snap
 * point and show a small red 2D marker whose shape shows the kind of snap. Subscribing hooks the
 * host's property-change, left-button and key events. A change of the unsnapped viewport cursor
 * position reaches Update, which records it, reads Shift into OneAxisConstraint and calls the
 * abstract DoOnMouseMove, logging anything it throws. The subclass then calls AddSnapNode or
 * RemoveSnapNode, which set SnapNode and mirror it onto the host, and may call SetHighlightedNodes
 * to sync the scene manager's highlights.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using System;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
	public abstract class Snapper<V> : ObserverBase<V> where V : struct, IVector<V, Double>
	{
		/// <summary>
		/// A shared result meaning no snap was found: a false flag paired with a default SnapPoint.
		/// As a static field it exists once per closed generic type.
		/// </summary>
		protected static readonly Tuple<Boolean, SnapPoint<V>> EmptySnapData = new Tuple<Boolean, SnapPoint<V>>(false, new SnapPoint<V>());
		/// <summary>
		/// The six marker nodes are built in the constructor and chosen by AddSnapNode. They share
		/// _snapNodeMaterial until SnapNodeMaterial is set.
		/// </summary>
		public IGeometryNode<Vector2> CornerSnapNode;
		public IGeometryNode<Vector2> CenterSnapNode;
		public IGeometryNode<Vector2> GridSnapNode;
		public IGeometryNode<Vector2> IntersectionSnapNode;
		public IGeometryNode<Vector2> EdgeSnapNode;
		public IGeometryNode<Vector2> EdgePointSnapNode;

		#region Fields
		private Boolean _oneAxisConstraint = false;
		private SnapperSettings<V> _settings;
		private ISnapParameters<V> _snapParameters;
		private IGeometryNode<Vector2> _snapNode;
		private SurfaceMaterial<Vector2> _snapNodeMaterial;
		/// <summary>
		/// Bit flags for the allowed snap kinds. The constructor starts this at All, and setting
		/// None removes the shown marker.
		/// </summary>
		private SnapPointType _enabledSnapTypes;
		private Func<ISceneNode<V>, Int32> _sceneNodeIndexGetter;
		private Double _minDepthDiference;
		/// <summary>
		/// Last position passed to Update, used to skip repeated calls with an identical position.
		/// </summary>
		private Vector2 _previousPosition;
		private V _mouseUpCursorPositionInWorld;
		#endregion

		protected Snapper(SnapperSettings<V> settings)
		{
			ValidationHelper.ValidateNonNullArgument(settings, "settings");
			_settings = settings;
			// Default parameters with Tolerance 8. They can be replaced through SnapParameters,
			// which rejects null.
			_snapParameters = new SnapParameters<V> { Tolerance = 8 };
			_enabledSnapTypes = SnapPointType.All;
			// This runs after the property initializer, so a new snapper has highlighting on even
			// though the initializer says false.
			UpdateHighlightedNodesOnMouseMove = true;

			// The markers are drawn red in the 2D overlay at the snap point, s = 0.003 from their centre as the cursor cross is.
			var mesher = Math.LinearAlgebra.Geometry.D2.SimpleMesher.FixedCount(25, 1);
			var meshParameters = new SurfaceMeshParameters<Vector2>(mesher, mesher, 100);
			var brush = new Modelling.Materials.ColorBrush(Common.Colors.Colors.Red);
			// Line mode makes the markers render as outlines, with a curve material that shares
			// the red brush.
			_snapNodeMaterial = new SurfaceMaterial<Vector2>(Modelling.Materials.SurfaceModes.Line, brush, meshParameters, new CurveMaterial<Vector2>(1, brush, null, meshParameters));
			double s = 3 / 1000.0;
			// Square with corners at ±s. Repeating index 0 closes the outline.
			CornerSnapNode = Marker(new[] { new Vector2(-s, -s), new Vector2(s, -s), new Vector2(s, s), new Vector2(-s, s) }, new IndexPolyline(0, 1, 2, 3, 0));
			// Sixteen points on a circle of radius s, one every π/8 (22.5°). The index list 0..15
			// followed by 0 closes the ring.
			CenterSnapNode = Marker(Enumerable.Range(0, 16).Select(i => new Vector2(s * System.Math.Cos(i * System.Math.PI / 8), s * System.Math.Sin(i * System.Math.PI / 8))).ToArray(),
				new IndexPolyline(Enumerable.Range(0, 16).Concat(new[] { 0 }).ToArray()));
			// Diamond with its vertices on the axes at distance s.
			GridSnapNode = Marker(new[] { new Vector2(0, -s), new Vector2(s, 0), new Vector2(0, s), new Vector2(-s, 0) }, new IndexPolyline(0, 1, 2, 3, 0));
			// An X made of two separate diagonal segments.
			IntersectionSnapNode = Marker(new[] { new Vector2(-s, -s), new Vector2(s, s), new Vector2(-s, s), new Vector2(s, -s) }, new IndexPolyline(0, 1), new IndexPolyline(2, 3));
			// Two parallel horizontal lines at y = ±s/2.
			EdgeSnapNode = Marker(new[] { new Vector2(-s, -s / 2), new Vector2(s, -s / 2), new Vector2(-s, s / 2), new Vector2(s, s / 2) }, new IndexPolyline(0, 1), new IndexPolyline(2, 3));
			// Closed triangle with its base at y = -s and its apex at (0, s).
			EdgePointSnapNode = Marker(new[] { new Vector2(-s, -s), new Vector2(s, -s), new Vector2(0, s) }, new IndexPolyline(0, 1, 2, 0));
		}

		/// <summary>
		/// Wraps the points and polylines in a 2D node using the current _snapNodeMaterial, so it
		/// must run after that field is assigned.
		/// </summary>
		private IGeometryNode<Vector2> Marker(Vector2[] points, params IndexPolyline[] lines)
		{
			return Nodes.Helper.Node2D(new Math.LinearAlgebra.Geometry.D2.PolylineMesh(points, lines), _snapNodeMaterial);
		}

		#region Properties
		public ISnapParameters<V> SnapParameters
		{
			get { return _snapParameters; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, "SnapParameters");
				_snapParameters = value;
			}
		}

		public IGeometryNode<Vector2> SnapNode
		{
			get { return _snapNode; }
			// Notifies only when the reference changes. The callback pushes the node to the host
			// while subscribed, then stores it.
			private set { SetValue("SnapNode", !ReferenceEquals(value, _snapNode), value, _snapNode, v => { if (Observable != null) { Observable.SnapNode = v; } _snapNode = value; }); }
		}

		public SnapPointType EnabledSnapTypes
		{
			get { return _enabledSnapTypes; }
			set
			{
				// The early return avoids a notification. Setting None while subscribed hides the
				// marker at once, while other values leave the current marker until the next
				// update.
				if (value == _enabledSnapTypes) { return; }
				SetValue("EnabledSnapTypes", value, ref _enabledSnapTypes);
				if (value == SnapPointType.None && Observable != null) { RemoveSnapNode(); }
			}
		}

		public SnapperSettings<V> Settings
		{
			get { return _settings; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, "Settings");
				// Null is rejected, and a notification is raised only for a different instance.
				SetValue("Settings", !ReferenceEquals(value, _settings), value, ref _settings);
			}
		}

		public Func<ISceneNode<V>, Int32> SceneNodeIndexGetter
		{
			get { return _sceneNodeIndexGetter; }
			set { SetValue("SceneNodeIndexGetter", _sceneNodeIndexGetter != value, value, ref _sceneNodeIndexGetter); }
		}

		public Double MinDepthDifference
		{
			get { return _minDepthDiference; }
			set { SetValue("MinDepthDifference", _minDepthDiference != value, value, ref _minDepthDiference); }
		}

		public Boolean OneAxisConstraint
		{
			get { return _oneAxisConstraint; }
			set { SetValue("OneAxisConstraint", _oneAxisConstraint != value, value, ref _oneAxisConstraint); }
		}

		public Boolean UpdateHighlightedNodesOnMouseMove { get; set; } = false;
		
		/// <summary>
		/// Get or sets the matrix for transforming the snap result to local space.
		/// </summary>
		public ITransformation<V, Double> LocalSpaceTransformation { get; set; }

		/// <summary>
		/// Assigns the material to the field and to all six markers, with no null check and no
		/// change notification.
		/// </summary>
		public SurfaceMaterial<Vector2> SnapNodeMaterial
		{
			get { return _snapNodeMaterial; }
			set
			{
				_snapNodeMaterial = value;
				CornerSnapNode.Material = value;
				CenterSnapNode.Material = value;
				GridSnapNode.Material = value;
				IntersectionSnapNode.Material = value;
				EdgeSnapNode.Material = value;
				EdgePointSnapNode.Material = value;
			}
		}

		/// <summary>
		/// Written by both the press and release handlers, so it holds the world cursor position
		/// from the latest left-button event of either kind.
		/// </summary>
		public V MouseUpCursorPositionInWorld
		{
			get { return _mouseUpCursorPositionInWorld; }
			set { _mouseUpCursorPositionInWorld = value; }
		}

		public override String Name
		{
			get { return "Snapper"; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Re-runs snapping at the last recorded position, bypassing the equality check in Update.
		/// </summary>
		public void UpdateFromOldCursorPosition()
		{
			this.Update(_previousPosition, true);
		}

		/// <summary>
		/// Returns early when disabled, or when the position is unchanged and skipCheck is false.
		/// </summary>
		public void Update(Vector2 cursorPostion, Boolean skipCheck = false)
		{
			if (!IsEnabled) { return; }
			if (cursorPostion == _previousPosition && !skipCheck) { return; }
			// The position is stored before DoOnMouseMove, so a call that throws is still not
			// repeated for the same position.
			_previousPosition = cursorPostion;
			// Shift is polled on every update, so the constraint matches the key state even if a
			// key event was missed.
			OneAxisConstraint = NavigationService.Current.IsKeyDown(MVVMKey.Shift);
			try
			{
				DoOnMouseMove(cursorPostion);
			}
			catch (Exception ex)
			{
				// Exceptions are logged, not rethrown, so a failing subclass does not break the
				// host's event dispatch.
				ApplicationLog.Instance.AddException(ex);
			}
		}
		protected abstract void DoOnMouseMove(Vector2 point);

		/// <summary>
		/// Clears whole flag groups from a copy of the value. For example, All with both switches
		/// true returns All without any IsWorkingPlane or IsSceneNode bits.
		/// </summary>
		protected static SnapPointType SetupSnapPointType(SnapPointType enabledSnapTypes, Boolean removeWorkingPlaneSnapTypes, Boolean removeSceneNodeSnapTypes)
		{
			if (removeWorkingPlaneSnapTypes) { enabledSnapTypes &= ~SnapPointType.IsWorkingPlane; }
			if (removeSceneNodeSnapTypes) { enabledSnapTypes &= ~SnapPointType.IsSceneNode; }
			return enabledSnapTypes;
		}

		protected override void DoSubscribe(ISceneViewerHost<V> observable)
		{
			observable.PropertyChanged += OnObservablePropertyChanged;
			observable.SceneViewerMouseLeftButtonDown += OnMouseLeftButtonUpOrDown;
			observable.SceneViewerMouseLeftButtonUp += OnMouseLeftButtonUpOrDown;
			observable.SceneViewerKeyDown += OnKeyDown;
			observable.SceneViewerKeyUp += OnKeyUp;

			// Marker geometry is kept out of the mesh cache while subscribed, and DoUnsubscribe
			// re-enables it. Both lists must name the same six markers.
			MeshCacheBase.DisableCacheForGeometry(GridSnapNode.Geometry);
			MeshCacheBase.DisableCacheForGeometry(IntersectionSnapNode.Geometry);
			MeshCacheBase.DisableCacheForGeometry(CornerSnapNode.Geometry);
			MeshCacheBase.DisableCacheForGeometry(CenterSnapNode.Geometry);
			MeshCacheBase.DisableCacheForGeometry(EdgeSnapNode.Geometry);
			MeshCacheBase.DisableCacheForGeometry(EdgePointSnapNode.Geometry);
		}

		protected override void DoUnsubscribe(ISceneViewerHost<V> observable)
		{
			observable.PropertyChanged -= OnObservablePropertyChanged;
			observable.SceneViewerMouseLeftButtonUp -= OnMouseLeftButtonUpOrDown;
			observable.SceneViewerMouseLeftButtonDown -= OnMouseLeftButtonUpOrDown;
			observable.SceneViewerKeyDown -= OnKeyDown;
			observable.SceneViewerKeyUp -= OnKeyUp;

			MeshCacheBase.EnableCacheForGeometry(GridSnapNode.Geometry);
			MeshCacheBase.EnableCacheForGeometry(IntersectionSnapNode.Geometry);
			MeshCacheBase.EnableCacheForGeometry(CornerSnapNode.Geometry);
			MeshCacheBase.EnableCacheForGeometry(CenterSnapNode.Geometry);
			MeshCacheBase.EnableCacheForGeometry(EdgeSnapNode.Geometry);
			MeshCacheBase.EnableCacheForGeometry(EdgePointSnapNode.Geometry);
		}

		/// <summary>
		/// The first matching test wins, so order sets priority. For example, a type carrying both
		/// Grid and Intersection shows the grid diamond, and GridNode or SceneNodeCenter beats
		/// every other flag. No match removes the marker.
		/// </summary>
		protected void AddSnapNode(SnapPointType snapPointType)
		{
			if (snapPointType.HasFlag(SnapPointType.GridNode) || snapPointType.HasFlag(SnapPointType.SceneNodeCenter)) { SnapNode = CenterSnapNode; return; }
			if (snapPointType.HasFlag(SnapPointType.Grid) || snapPointType.HasFlag(SnapPointType.Parallel)) { SnapNode = GridSnapNode; return; }
			if (snapPointType.HasFlag(SnapPointType.Intersection)) { SnapNode = IntersectionSnapNode; return; }
			if (snapPointType.HasFlag(SnapPointType.SceneNodeCorner) || snapPointType.HasFlag(SnapPointType.WPCorner)) { SnapNode = CornerSnapNode; return; }
			if (snapPointType.HasFlag(SnapPointType.SceneNodeEdgeOnParallel)) { SnapNode = EdgeSnapNode; return; }
			if (snapPointType.HasFlag(SnapPointType.SceneNodeEdge)) { SnapNode = EdgePointSnapNode; return; }
			else { RemoveSnapNode(); }
		}

		protected void RemoveSnapNode()
		{
			SnapNode = null;
		}

		protected void SetHighlightedNodes(ISceneNode<V> highlightedNode)
		{
			// Does nothing when disabled by the flag or when not subscribed. A null node clears
			// every highlight one by one.
			if (!UpdateHighlightedNodesOnMouseMove || Observable == null) { return; }
			var sceneManager = Observable.SceneManager;
			if (highlightedNode == null)
			{
				sceneManager.HighlightedNodes.ClearOneByOne();
				return;
			}
			var selector = Observable.Observers.OfType<Selector<V>>().FirstOrDefault();
			// ProcessNodes may replace the node through ref, using the first Selector's predicate
			// and the scene manager's traversal predicates. The use-parent predicate is passed
			// only while Control is up.
			Selector<V>.ProcessNodes(ref highlightedNode,
				sceneManager.SelectedNodes,
				selector?.SceneNodePredicate,
				sceneManager.NodeTranversalStartPredicate,
				sceneManager.NodeTranversalEndPredicate,
				!NavigationService.Current.IsKeyDown(MVVMKey.Control)
					? sceneManager.NodeTranversalUseParentPredicate
					: null);

			//if selector observer has selected items
			//leave that to selector
			if (selector != null && selector.BoxSelectionState != BoxSelectionMode.None) { return; }

			// While any enabled node-factory observer exists, highlights are left unchanged.
			for (int i = 0; i < Observable.Observers.Count; i++)
			{
				var observer = Observable.Observers[i] as ISceneNodeFactory<V>;
				if (observer != null && observer.IsEnabled) { return; }
			}
			var highlightedNodes = sceneManager.HighlightedNodes;
			// A single entry is replaced in place, so the list never passes through empty.
			if (highlightedNodes.Count == 1)
			{
				if (!ReferenceEquals(highlightedNodes[0], highlightedNode))
				{
					highlightedNodes[0] = highlightedNode;
				}
			}
			else
			{
				// Otherwise every other entry is removed back to front so indices stay valid, then
				// the node is added if absent. For example, [A, B, C] with B becomes [B], and []
				// with B becomes [B].
				for (int i = highlightedNodes.Count - 1; i >= 0; i--)
				{
					if (!ReferenceEquals(highlightedNodes[i], highlightedNode))
					{
						highlightedNodes.RemoveAt(i);
					}
				}
				highlightedNodes.AddNotContained(highlightedNode);
			}
		}

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();
			// Disabling hides the marker. Re-enabling shows nothing until the next update.
			if (!IsEnabled) { RemoveSnapNode(); }
		}
		#endregion

		#region Event handlers
		private void OnObservablePropertyChanged(Object sender, EventArgs e)
		{
			// Only the unsnapped viewport cursor position triggers snapping; other property
			// changes are ignored.
			if (Common.Events.Helper.SinglePropertyName(e) == "CursorPositionOnViewportWithoutSnap")
			{
				Update(Observable.CursorPositionOnViewportWithoutSnap);
			}
		}

		private void OnMouseLeftButtonUpOrDown(Object sender, EventArgs e)
		{
			MouseUpCursorPositionInWorld = Observable.CursorPositionInWorld;
		}

		/// <summary>
		/// The Shift handlers keep OneAxisConstraint current between mouse moves.
		/// </summary>
		private void OnKeyUp(Object sender, ValueEventArgs<MVVMKey> e)
		{
			if (e.Value == MVVMKey.Shift)
			{
				OneAxisConstraint = false;
			}
		}

		private void OnKeyDown(Object sender, ValueEventArgs<MVVMKey> e)
		{
			if (e.Value == MVVMKey.Shift)
			{
				OneAxisConstraint = true;
			}
		}

		#endregion
	}
}
