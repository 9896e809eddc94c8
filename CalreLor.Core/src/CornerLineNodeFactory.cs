/*
 * Implements a drawing tool that places an L-shaped corner polyline. The cursor shows a small red
 * L in the current Corner orientation. On each confirmed click, the tool searches along the L's
 * vertical and horizontal arms for the nearest endpoint of an axis-aligned segment on other
 * geometry, or an ellipse's point at ±half height, and joins those endpoints through the click
 * point. Before that, it cuts the geometry node under the cursor at the click, splitting a
 * polyline into a clone where needed. On mouse moves, UpdatePreviewNode runs the same search into
 * a separate preview polyline and shows the part that would be cut as a red line, without changing
 * the node. Tab, caught on the owning WPF window, cycles the orientation, which redraws cursor and
 * preview through DoOnPropertyChanged; the shared _nodes and _points lists are buffers the static
 * search helpers clear before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF;
using LorsaRa.Products;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using CalreLor.Core.Project;
using D2Polyline = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline;
using D2Factories = LorsaRa.Modelling.Scene.D2.Factories;
using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.Helper;
using LinearAlgebraHelper = LorsaRa.Math.LinearAlgebra.Helper;
using NodesHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using CommonHelper = LorsaRa.Common.Helper;

namespace CalreLor.Core
{
    /// <summary>
    /// Derives from the polyline geometry factory, so EditedGeometry is the D2Polyline being drawn
    /// and the base state machine runs through the states given by CreateStates.
    /// </summary>
    public class CornerLineNodeFactory: D2Factories.GeometryNodeFactory<D2Polyline>
    {
        /// <summary>
        /// RotateCorner steps through these by numeric value and wraps 3 back to 0, so the order
        /// TopRight, BottomRight, BottomLeft, TopLeft is significant.
        /// </summary>
        public enum CornerOrientation
        {
            TopRight = 0,
            BottomRight = 1,
            BottomLeft = 2,
            TopLeft = 3
        }

        /// <summary>
        /// Serves both as the squared minimal segment length in AddSegment and as the tolerance for
        /// the BVH queries, bounding checks and curve tests; CutNode and SetupPolyline use their
        /// own thresholds instead.
        /// </summary>
        public const double MinimalSegmentLengthSquared = 1e-6;
        /// <summary>
        /// Name of the middle state from CreateStates; OnStateChanged and OnSceneEditorLeftMouseUp
        /// key their behaviour on it.
        /// </summary>
        public static readonly string CornerState = "Corner";

        /// <summary>
        /// Backing field for Corner; it starts as TopRight and is reset to TopRight whenever the
        /// tool is disabled.
        /// </summary>
        private CornerOrientation _corner;

        /// <summary>
        /// Cursor node that was active before this tool was enabled; it is restored on disable so
        /// the L cursor does not stay behind.
        /// </summary>
        private ISceneNode<Vector2> _tmpCursorNode;
        /// <summary>
        /// Preview polyline that exists under the scene root only while the tool is enabled; when
        /// it is null, UpdatePreviewNode does nothing.
        /// </summary>
        private GeometryNode<D2Polyline> _connectionPreviewNode;
        /// <summary>
        /// Red line showing the part of the node under the cursor that a click would remove; at
        /// most one exists, because AddSegmentCutPreview removes the previous one first.
        /// </summary>
        private GeometryNode<Line> _cutPreviewNode;

        /// <summary>
        /// Reusable buffers for the BVH query and the candidate points; the static helpers clear
        /// them on entry and exit, so they hold nothing between calls.
        /// </summary>
        private readonly List<ISceneNode<Vector2>> _nodes;
        private readonly List<Vector2> _points;

        public CornerLineNodeFactory()
        {
            _nodes = new List<ISceneNode<Vector2>>();
            _points = new List<Vector2>();

            // Hook the base factory calls with a node and the scene manager: a polyline whose
            // geometry is not a valid curve is detached and removed from the selected and
            // highlighted sets. The cast requires the node to be a GeometryNode<D2Polyline>.
            RemoveNodeFromEditor = (sceneNode, sceneManager) =>
            {
                if (sceneNode == null)
                {
                    return;
                }

                if (!(sceneNode as GeometryNode<D2Polyline>)!.Geometry.IsValidCurve)
                {
                    NodesHelper.RemoveFromParent(sceneNode);
                    sceneManager.SelectedNodes.Remove(sceneNode);
                    sceneManager.HighlightedNodes.Remove(sceneNode);
                }
            };
        }

        public override string Name => ResourceValue<string>.GetValue("CornerLine");

        /// <summary>
        /// Only the position sub-property of the editor data is offered.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return ObservableWithStateMachine<Vector2>.EditorDataProperty.SubProperty(EditorData<Vector2>.PositionProperty);
            }
        }

        public CornerOrientation Corner
        {
            get => _corner;
            // SetValue receives whether the value actually changed; DoOnPropertyChanged below
            // reacts to this property's name by rebuilding cursor and preview.
            set => base.SetValue(nameof(Corner), _corner != value, value, ref _corner);
        }

        public GeometryNode<D2Polyline> ConnectionPreviewNode => _connectionPreviewNode;

        public GeometryNode<Line> CutPreviewNode => _cutPreviewNode;

        public override string Id => "CornerLine";

        /// <summary>
        /// Returns null without touching the geometry; CreateManipulationNodes adds no handles and
        /// UpdateManipulationNodes returns false, so corner lines have no manipulation handles.
        /// </summary>
        public override ITransformation<Vector2, double>? UpdateManipulatedNodeGeometry(
            ITransformation<Vector2, double>? inverseGlobalTransformation, ITransformation<Vector2, double>? transformation,
            D2Polyline geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            return null;
        }

        /// <summary>
        /// Stepping back is unsupported: OnCanBack returns false and OnBack does nothing.
        /// </summary>
        public override void OnBack()
        {

        }

        public override bool OnCanBack() => false;

        /// <summary>
        /// Advances Corner to the next enum value, wrapping after TopLeft: TopLeft is 3, 3 + 1 = 4
        /// exceeds 3, so it becomes 0, TopRight.
        /// </summary>
        public void RotateCorner()
        {
            var cornerValue = (int)(Corner + 1);
            Corner = (CornerOrientation)(cornerValue > 3 ? 0 : cornerValue);
        }

        /// <summary>
        /// Returns the candidate point nearest to center from all geometry along the infinite line
        /// through center in direction, or NaN if there is none. Nodes are skipped when they are
        /// page-border children, are the intersected node itself, share a GroupNode parent with it,
        /// lack a bounding box, or lie outside the page border box when one is given.
        /// </summary>
        public static Vector2 FindClosestPoint(ISceneNode<Vector2>? intersectedNode, IBoundingBox<Vector2>? pageBorderNodeBounding,
                                               List<ISceneNode<Vector2>> nodesBuffer, List<Vector2> pointsBuffer,
                                               BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2> bvh, Vector2 center, Vector2 direction)
        {
            
            // get the nodes
            nodesBuffer.Clear();
            pointsBuffer.Clear();
            // LineTypes.Line collects nodes on both sides of center. Points behind the cursor
            // can therefore also be returned if they are the closest.
            bvh.AddIntersectables(nodesBuffer, ref center, ref direction, LineTypes.Line, MinimalSegmentLengthSquared);
            // NaN is the "nothing found" value that SetupPolyline checks with IsNaN.
            var result = Vector2.NaN;
            // Children are expanded so geometry nested inside hit nodes is tested too, not only
            // the top-level BVH hits.
            foreach (var node in nodesBuffer.SelectMany(n => n.ThisAndAllChildren()).OfType<IGeometryNode<Vector2>>())
            {
                if (node.Parent is PageBorderNode || intersectedNode == node)
                {
                    continue;
                }
                    
                // Siblings of the node under the cursor inside the same group are ignored, so they
                // cannot supply endpoints for the corner.
                if (intersectedNode?.Parent == node.Parent && node.Parent is GroupNode)
                {
                    continue;
                }
                    
                // check bounding of node and pageBorderNodeBounding
                var nodeBounding = node.GlobalBoundingBox;
                if (nodeBounding == null)
                {
                    continue;
                }

                // Limits candidates to the page whose border contains the click; with no such
                // page, every node with a bounding box qualifies.
                if (pageBorderNodeBounding != null && !pageBorderNodeBounding.Intersects(nodeBounding, MinimalSegmentLengthSquared))
                {
                    continue;
                }

                AddPoints(node, pointsBuffer, direction, center);
            }

            if (pointsBuffer.Count > 0)
            {
                // The line query is two-sided, so ClosestTo chooses among points on both sides of
                // center.
                result = pointsBuffer.ClosestTo(center);
            }
                
            pointsBuffer.Clear();
            nodesBuffer.Clear();
            return result;
        }

        /// <summary>
        /// Appends to points the endpoints of editedNode's geometry that lie on the line through
        /// point along direction, in global coordinates. The line is moved into the node's local
        /// frame first. Only the points appended by this call, counted from oldPointsCount, are
        /// transformed back, so entries already in the list keep their coordinates.
        /// </summary>
        public static void AddPoints(IGeometryNode<Vector2> editedNode, List<Vector2> points, Vector2 direction, Vector2 point)
        {
            var pointTransformation = editedNode.GlobalTransformation;
            pointTransformation?.Inverse.TransformLine(ref point, ref direction);
            var tolerance = MinimalSegmentLengthSquared;
            var oldPointsCount = points.Count;
            switch (editedNode.Geometry)
            {
                case Line line:
                {
                    if (line.Type == LineTypes.Segment)
                    {
                        AddSegment(points, line.Start, line.End, point, direction, tolerance);
                    }
                    break;
                }

                case D2Polyline polyline:
                {
                    // Only the end segments are examined, so interior vertices never become
                    // candidates; a two-vertex polyline has a single segment, which is why the
                    // last segment is added only when Count exceeds 2.
                    if (polyline.Points.Count > 1)
                    {
                        AddSegment(points, polyline.Points[0], polyline.Points[1], point, direction, tolerance);
                    }
                        
                    if (polyline.Points.Count > 2)
                    {
                        var n = polyline.Points.Count;
                        AddSegment(points, polyline.Points[n - 1], polyline.Points[n - 2], point, direction, tolerance);
                    }

                    break;
                }

                case PolylineMesh mesh:
                {
                    // Mesh geometry has its own transformation, so the line is moved one level
                    // further in, and new points go back out through the mesh transformation
                    // before the global one below.
                    mesh.Transformation?.Inverse.TransformLine(ref point, ref direction);
                    // Each index polyline is handled like a D2Polyline: only its first and last
                    // segments are tested.
                    foreach (var childIndex in mesh.ChildrenIndexes)
                    {
                        if (childIndex.Data.Count > 1)
                        {
                            AddSegment(points, mesh.Points[childIndex.Data[0]], mesh.Points[childIndex.Data[1]], point, direction, tolerance);
                        }
                        
                        if (childIndex.Data.Count > 2)
                        {
                            var n = childIndex.Data.Count;
                            AddSegment(points, mesh.Points[childIndex.Data[n - 1]], mesh.Points[childIndex.Data[n - 2]], point, direction, tolerance);
                        }
                    }

                    if (mesh.Transformation != null)
                    {
                        LinearAlgebraHelper.TransformPoints(points, mesh.Transformation, oldPointsCount, points.Count - oldPointsCount);
                    }

                    break;
                }

                // Only the two points at ±half height on the ellipse's own vertical axis are
                // candidates, each kept if it lies on the query line.
                case Ellipse ellipse:
                {
                    ellipse.Transformation?.Inverse.TransformLine(ref point, ref direction);
                    var major = new Vector2(0, ellipse.HalfSize.Height);
                    var minor = new Vector2(0, -ellipse.HalfSize.Height);
                    if (GeometryHelper.LineContains(major, point, direction, LineTypes.Line, tolerance))
                    {
                        points.Add(major);
                    }

                    if (GeometryHelper.LineContains(minor, point, direction, LineTypes.Line, tolerance))
                    {
                        points.Add(minor);
                    }

                    if (ellipse.Transformation != null)
                    {
                        LinearAlgebraHelper.TransformPoints(points, ellipse.Transformation, oldPointsCount, points.Count - oldPointsCount);
                    }

                    break;
                }

            }
            
            // transform new points to canvas
            if (pointTransformation != null)
            {
                LinearAlgebraHelper.TransformPoints(points, pointTransformation, oldPointsCount, points.Count - oldPointsCount);
            }
        }

        /// <summary>
        /// Returns the first geometry node whose intersectable contains the cursor within
        /// tolerance, or null. Nodes below an ancestor tagged with a Product, and page-border
        /// children, are skipped. When several nodes overlap, the order of the BVH results decides
        /// which one wins; the buffer is cleared on both exits.
        /// </summary>
        public static IGeometryNode<Vector2>? FindNodeUnderCursor(BoundingVolumeHierarchy<ISceneNode<Vector2>, Vector2> bvh, List<ISceneNode<Vector2>> nodesBuffer, Vector2 cursorPosition)
        {
            // get the nodes
            nodesBuffer.Clear();
            bvh.AddIntersectables(nodesBuffer, ref cursorPosition, MinimalSegmentLengthSquared);
            foreach (var node in nodesBuffer.SelectMany(n => n.ThisAndAllChildren()).OfType<IGeometryNode<Vector2>>())
            {
                if (node.FindParent(n => (n as ISceneNode<Vector2>)!.Tag is Product) != null || node.Parent is PageBorderNode)
                {
                    continue;
                }

                // find first geometry node intersected
                var intersectable = node.Intersectable;
                // The BVH hit only means the bounding volume matched; the node's own intersectable
                // confirms the cursor is on the geometry.
                if (intersectable == null || !intersectable.Intersects(cursorPosition, MinimalSegmentLengthSquared))
                {
                    continue;
                }
                    
                nodesBuffer.Clear();
                return node;
            }
                
            nodesBuffer.Clear();
            return null;
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double>? globalTransformation, D2Polyline geometry,
                                                        List<ISceneNode<Vector2>> manipulationNodes)
        {

        }

        /// <summary>
        /// MoveStateForwardAfterPointConfirmed returns false, so SetupPolyline and StartNewPolyline
        /// advance this machine themselves.
        /// </summary>
        protected override string[] CreateStates()
        {
            return new[]
            {
                ObservableWithStateMachine<Vector2>.BeginState,
                CornerState,
                ObservableWithStateMachine<Vector2>.EndState
            };
        }

        protected override D2Polyline CreateGeometry()
        {
            return new D2Polyline();
        }

        /// <summary>
        /// Keeps the editor position in the created node's frame and rebuilds the preview on every
        /// move.
        /// </summary>
        protected override void PointMoved()
        {
            EditorData!.SetPosition(CursorPositionRelativeToCreatedNode());
            UpdatePreviewNode();
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            return false;
        }

        /// <summary>
        /// Cuts the node under the cursor first and then builds the corner from the confirmed
        /// point. The same node goes to SetupPolyline, where FindClosestPoint skips it and
        /// CheckClosesPoint drops any hit on its curve.
        /// </summary>
        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);
            if (EditedGeometry == null)
            {
                return;
            }

            // directions[0] is the vertical arm and directions[1] the horizontal arm for the
            // current Corner.
            var directions = GetDirections(Corner);
            var intersectedNodeGlobal = FindNodeUnderCursor(Observable!.SceneManager.BoundingVolumeHierarchy, _nodes, Observable.CursorPositionInWorld);
            CutNode(intersectedNodeGlobal, Observable.CursorPositionInWorld, directions);

            // setup polyline
            SetupPolyline(point, EditedGeometry.Points, directions, intersectedNodeGlobal, true);
        }

        /// <summary>
        /// Draws, without changing the node, the part that CutNode would remove from it. directions
        /// is copied before transforming because the caller reuses the global array. For a
        /// polyline, every segment containing the point calls AddSegmentCutPreview, which replaces
        /// the previous preview, so only the last match stays visible.
        /// </summary>
        private void AddNodeCutPreview(Vector2 point, Vector2[] directions, IGeometryNode<Vector2>? intersectedNode)
        {
            if (intersectedNode == null)
            {
                return;
            }

            var transformation = intersectedNode.InverseGlobalTransformation;
            if (transformation != null)
            {
                directions = directions.ToArray();
                LinearAlgebraHelper.TransformVectors(directions, transformation);
                transformation.TransformPoint(ref point);
            }

            switch (intersectedNode.Geometry)
            {
                case Line line:
                {
                    if (line.Type == LineTypes.Segment)
                    {
                        AddSegmentCutPreview(point, directions, line.Start, line.End, intersectedNode.Transformation);

                    }
                    break;
                }

                case D2Polyline polyline:
                {
                    for (var i = 0; i < polyline.Points.Count - 1; i++)
                    {
                        var start = polyline.Points[i];
                        var end = polyline.Points[i + 1];
                        // The 0.001 tolerance matches CutNode, so the preview and the actual cut
                        // pick the same segments.
                        if (!GeometryHelper.LineContains(point, start, end - start, LineTypes.Segment, 0.001))
                        {
                            continue;
                        }
                        
                        AddSegmentCutPreview(point, directions, start, end, intersectedNode.Transformation);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// When CutLineStart is true the start side is kept, so the red line runs from end to
        /// point; otherwise it runs from start to point. Example: segment (0,0)-(10,0), click
        /// (4,0), TopRight: E1 is chosen, (0,0)-(4,0) dotted with E1 gives -4, so the preview is
        /// (0,0)-(4,0).
        /// </summary>
        private void AddSegmentCutPreview(Vector2 point, Vector2[] directions, Vector2 lineStart, Vector2 lineEnd, ITransformation<Vector2, double>? lineTransformation)
        {
            RemoveCutPreviewNode();
            var curveMaterial = new CurveMaterial<Vector2>(3, new ColorBrush(Colors.Red), null, Core.Helper.MeshParameters2D);
            
            // cut connected line
            if (CutLineStart(lineStart, lineEnd, directions, point))
            {
                _cutPreviewNode = new Line(lineEnd, point).Node2D(curveMaterial);
            }
            else
            {
                _cutPreviewNode = new Line(lineStart, point).Node2D(curveMaterial);
            }
            // The line was built in the node's local coordinates, so it takes the node's
            // transformation.
            _cutPreviewNode.Transformation = lineTransformation;
            Observable!.SceneManager.Root.Children.Add(_cutPreviewNode);
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // An empty polyline never stays in CornerState: the machine is advanced again
            // immediately.
            if (newState == CornerState && EditedGeometry!.Points.Count == 0)
            {
                StateMachine.MoveStateForward();
            }

            base.OnStateChanged(oldState, newState);
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[]{new FactoryMode("LPolylineByPoints", Name)};
        }

        protected override string GetMessage(string state)
        {
            // Every state shows the same message.
            return ResourceValue<string>.GetValue("CornerLineMessage");
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double>? globalTransformation, D2Polyline geometry,
                                                        List<ISceneNode<Vector2>> manipulationNodes)
        {
            return false;
        }

        protected override void OnSceneEditorLeftMouseUp()
        {
            // The state is read before the base handler, which may change it. A copy of the last
            // point is appended only when the release started in CornerState with points present.
            var oldState = StateMachine.State;
            base.OnSceneEditorLeftMouseUp();
            if (oldState != CornerState || !IsEnabled || EditedGeometry!.Points.Count <= 0)
            {
                return;
            }

            EditedGeometry.Points.Add(EditedGeometry.Points.Last());
        }

        /// <summary>
        /// Enabling saves the current cursor, adds the preview polyline under the root and installs
        /// the L cursor. Disabling resets Corner while the preview still exists, so any cut preview
        /// redrawn by that change is removed by RemoveCutPreviewNode afterwards. It then restores
        /// the saved cursor and detaches the preview.
        /// </summary>
        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();
            if (IsEnabled)
            {
                _tmpCursorNode = Observable!.CursorNode;
                var previewMaterial = Core.Helper.CreateCurvePreviewMaterial();
                _connectionPreviewNode = new GeometryNode<D2Polyline>(new D2Polyline(), previewMaterial);
                Observable!.SceneManager.Root.Children.Add(_connectionPreviewNode);
                SetCursorNode();
            }
            else
            {
                Corner = CornerOrientation.TopRight;
                Observable!.CursorNode = _tmpCursorNode;
                RemoveCutPreviewNode();
                if (_connectionPreviewNode != null)
                {
                    Observable!.SceneManager.Root.Children.Remove(_connectionPreviewNode);
                }

                _connectionPreviewNode = null;
            }
        }

        /// <summary>
        /// Only Corner changes matter here: cursor and preview are rebuilt for the new orientation.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object? newValue = null, object? oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName != nameof(Corner))
            {
                return;
            }

            SetCursorNode();
            UpdatePreviewNode();
        }

        /// <summary>
        /// PreviewKeyDown on the containing Window tunnels before focused controls see the key, so
        /// Tab rotates the corner wherever focus is. If no window is found, no handler is attached;
        /// DoUnsubscribe detaches the same handler.
        /// </summary>
        protected override void DoSubscribe(ISceneViewerHost<Vector2>? observable)
        {
            base.DoSubscribe(observable);
            var mainWindow = (observable!.CurrentRenderWindow?.Host as UIElement)?.FindParent<Window>();
            if (mainWindow != null)
            {
                mainWindow.PreviewKeyDown += OnKeyDown;
            }
        }

        protected override void DoUnsubscribe(ISceneViewerHost<Vector2>? observable)
        {
            base.DoUnsubscribe(observable);
            var mainWindow = (observable!.CurrentRenderWindow?.Host as UIElement)?.FindParent<Window>();
            if (mainWindow != null)
            {
                mainWindow.PreviewKeyDown -= OnKeyDown;
            }
        }

        /// <summary>
        /// Marking Tab handled stops WPF from also moving keyboard focus.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                return;
            }

            RotateCorner();
            e.Handled = true;
        }

        /// <summary>
        /// Draws a 0.004-unit L at the cursor origin (vertical arm end, corner, horizontal arm
        /// end), pointing the same way as GetDirections for the current Corner. It does nothing
        /// while disabled, which covers the Corner reset done on disable.
        /// </summary>
        private void SetCursorNode()
        {
            if (Observable == null || !IsEnabled)
            {
                return;
            }

            var cornerLinesPoints = new List<Vector2>(3);
            switch (Corner)
            {
                case CornerOrientation.TopRight:
                    cornerLinesPoints.Add(new Vector2(0, 0.004));
                    cornerLinesPoints.Add(new Vector2(0, 0));
                    cornerLinesPoints.Add(new Vector2(0.004, 0));
                    break;
                case CornerOrientation.BottomRight:
                    cornerLinesPoints.Add(new Vector2(0, -0.004));
                    cornerLinesPoints.Add(new Vector2(0, 0));
                    cornerLinesPoints.Add(new Vector2(0.004, 0));
                    break;
                case CornerOrientation.BottomLeft:
                    cornerLinesPoints.Add(new Vector2(0, -0.004));
                    cornerLinesPoints.Add(new Vector2(0, 0));
                    cornerLinesPoints.Add(new Vector2(-0.004, 0));
                    break;
                case CornerOrientation.TopLeft:
                    cornerLinesPoints.Add(new Vector2(0, 0.004));
                    cornerLinesPoints.Add(new Vector2(0, 0));
                    cornerLinesPoints.Add(new Vector2(-0.004, 0));
                    break;
                default:
                    throw new InvalidOperationException($"Unknown corner type: {Corner}");
            }

            var curveMaterial = new CurveMaterial<Vector2>(2, new ColorBrush(Colors.Red), null, Core.Helper.MeshParameters2D);
            Observable.CursorNode = new PolylineMesh(cornerLinesPoints, new[] {new IndexPolyline(0, 1, 2)}).Node2D(curveMaterial);
        }

        /// <summary>
        /// Detaches and forgets the cut preview; calling it with no preview is harmless.
        /// </summary>
        private void RemoveCutPreviewNode()
        {
            if (_cutPreviewNode != null)
            {
                Observable!.SceneManager.Root.Children.Remove(_cutPreviewNode);
                _cutPreviewNode = null;
            }
        }

        /// <summary>
        /// Rebuilds the preview from scratch: the old cut preview is removed, a new one is drawn
        /// for the node under the cursor, and the preview list is cleared before SetupPolyline
        /// fills it. With the list empty and pointWasConfirmed false, SetupPolyline never starts a
        /// new polyline or advances the state machine here.
        /// </summary>
        private void UpdatePreviewNode()
        {
            if (_connectionPreviewNode == null)
            {
                return;
            }

            RemoveCutPreviewNode();
            var directions = GetDirections(Corner);
            var intersectedNodeGlobal = FindNodeUnderCursor(Observable!.SceneManager.BoundingVolumeHierarchy, _nodes, Observable.CursorPositionInWorld);
            AddNodeCutPreview(Observable.CursorPositionInWorld, directions, intersectedNodeGlobal);
            _connectionPreviewNode.Geometry.Points.Clear();
            SetupPolyline(Observable.CursorPositionInWorld, _connectionPreviewNode.Geometry.Points, directions, intersectedNodeGlobal, false);
        }

        /// <summary>
        /// Searches both arms from center, discards hits on the intersected node's own curve, and
        /// appends firstClosest, center, secondClosest, or only the one hit and center when a
        /// single arm finds something. If neither arm finds a point, nothing is added and the state
        /// machine does not move.
        /// </summary>
        private void SetupPolyline(Vector2 center, IList<Vector2> polylinePoints, Vector2[] directions,
                                   ISceneNode<Vector2>? intersectedNode, bool pointWasConfirmed)
        {
            var firstClosest = Vector2.NaN;
            var secondClosest = Vector2.NaN;


            // get the nodes
            var nodeGlobalBounding = Observable!.SceneManager.Scene.Children.OfType<PageBorderNode>().Select(n => n.GlobalBoundingBox).
                                                 FirstOrDefault(b => b.Intersects(center, MinimalSegmentLengthSquared));

            // get first and second
            for (var i = 0; i < directions.Length; i++)
            {
                // Index 0 receives the vertical-arm hit and index 1 the horizontal-arm hit, in the
                // order GetDirections returns them.
                if (i == 0)
                {
                    firstClosest = FindClosestPoint(intersectedNode, nodeGlobalBounding, _nodes, _points, Observable!.SceneManager.BoundingVolumeHierarchy, center, directions[i]);
                }
                else
                {
                    secondClosest = FindClosestPoint(intersectedNode, nodeGlobalBounding, _nodes, _points, Observable!.SceneManager.BoundingVolumeHierarchy, center, directions[i]);
                }
            }

            // check with intersected node
            var intersectable = intersectedNode.GetIntersectable();
            // Hits lying on the intersected node's curve are reset to NaN and count as not found.
            if (intersectable != null)
            {
                // check closest point vs curve contains
                CheckClosesPoint(intersectable, ref firstClosest);
                CheckClosesPoint(intersectable, ref secondClosest);
            }

            // create polyline
            if (!firstClosest.IsNaN() && !secondClosest.IsNaN())
            {
                // If the polyline already ends at secondClosest, the pair is swapped so the new
                // corner continues from that end; if it ends anywhere other than firstClosest, a
                // fresh polyline is started. Example: last point (5,0), center (0,0), hits (0,3)
                // and (5,0): the swap appends (5,0), (0,0), (0,3).
                if (polylinePoints.Count > 0 && polylinePoints.Last().DistanceSquared(secondClosest) < MinimalSegmentLengthSquared)
                {
                    // swap directions
                    CommonHelper.Swap(ref firstClosest, ref secondClosest);
                }
                else if (polylinePoints.Count > 0 && polylinePoints.Last().DistanceSquared(firstClosest) > MinimalSegmentLengthSquared)
                {
                    // Reassigned because StartNewPolyline returns the point list of the geometry
                    // being edited after it advances the state machine.
                    polylinePoints = StartNewPolyline(polylinePoints);
                }

                polylinePoints.Add(firstClosest);
                polylinePoints.Add(center);
                polylinePoints.Add(secondClosest);

                // Only a confirmed corner advances the state machine two steps; preview calls just
                // fill the preview list.
                if (pointWasConfirmed)
                {
                    StateMachine.MoveStateForward();
                    StateMachine.MoveStateForward();
                }
                
                Observable.SceneManager.RegenerateBVHIfSuppressed();
                return;
            }

            // use first valid point
            var firstValid = firstClosest.IsNaN() ? secondClosest : firstClosest;
            if (!firstValid.IsNaN())
            {
                // The 1e-12 threshold is far tighter than MinimalSegmentLengthSquared, so only a
                // practically identical point counts as the current end; in that case the hit is
                // not added again and the segment continues from it.
                if (pointWasConfirmed && polylinePoints.Count > 0 && polylinePoints.Last().DistanceSquared(firstValid) > 1e-12)
                {
                    polylinePoints = StartNewPolyline(polylinePoints);
                }

                if (polylinePoints.Count == 0 || (polylinePoints.Last().DistanceSquared(firstValid) > 1e-12))
                {
                    polylinePoints.Add(firstValid);
                }

                polylinePoints.Add(center);
                if (pointWasConfirmed)
                {
                    StateMachine.MoveStateForward();
                    StateMachine.MoveStateForward();
                }
                
                Observable.SceneManager.RegenerateBVHIfSuppressed();
            }
        }

        /// <summary>
        /// Points on the curve become NaN; NaN inputs are left as they are.
        /// </summary>
        private static void CheckClosesPoint(IIntersectable<Vector2> intersectable, ref Vector2 firstClosest)
        {
            if (!firstClosest.IsNaN() && intersectable.CurveContains(firstClosest, MinimalSegmentLengthSquared))
            {
                firstClosest = Vector2.NaN;
            }
        }

        /// <summary>
        /// Appends a copy of the last point, advances the state machine two steps, re-enables
        /// EditedNode and returns EditedGeometry's point list as read after those steps. Callers
        /// must continue with the returned list, not the one they passed in.
        /// </summary>
        private IList<Vector2> StartNewPolyline(IList<Vector2> polylinePoints)
        {
            polylinePoints.Add(polylinePoints.Last());
            StateMachine.MoveStateForward();
            StateMachine.MoveStateForward();
            EditedNode!.IsEnabled = true;
            polylinePoints = EditedGeometry!.Points;
            return polylinePoints;
        }

        /// <summary>
        /// The first entry is always ±E2 (vertical arm) and the second ±E1 (horizontal arm), with
        /// signs following the corner name; for example, BottomLeft gives -E2 and -E1.
        /// </summary>
        private static Vector2[] GetDirections(CornerOrientation corner)
        {
            switch (corner)
            {
                case CornerOrientation.TopRight:
                    return new[]{ Vector2.E2, Vector2.E1 };
                case CornerOrientation.BottomRight:
                    return new[]{ Vector2.E2Negated, Vector2.E1 };
                case CornerOrientation.BottomLeft:
                    return new[]{ Vector2.E2Negated, Vector2.E1Negated };
                case CornerOrientation.TopLeft:
                    return new[]{ Vector2.E2, Vector2.E1Negated };
                default:
                    throw new InvalidOperationException($"Unknown corner type: {corner}");
            }
        }

        /// <summary>
        /// Adds the endpoints of a segment that lie on the query line. Segments are ignored when
        /// their squared length is below 1e-6, when they are not axis-aligned, or when they pass
        /// through point itself. Example: segment (2,0)-(2,5), point (0,0), direction E1: (2,0)
        /// lies on the x axis and is added, (2,5) does not and is not.
        /// </summary>
        private static void AddSegment(List<Vector2> points, Vector2 lineStart, Vector2 lineEnd, Vector2 point, Vector2 direction, double tolerance)
        {
            var lineDirection = lineEnd - lineStart;
            if (lineDirection.NormSquared < MinimalSegmentLengthSquared)
            {
                return;
            }
            
            if (!lineDirection.IsAxisAligned(tolerance))
            {
                return;
            }

            if (GeometryHelper.LineContains(point, lineStart, lineDirection, LineTypes.Segment, tolerance))
            {
                return;
            }
            
            if (GeometryHelper.LineContains(lineStart, point, direction, LineTypes.Line, tolerance))
            {
                points.Add(lineStart);
            }

            if (GeometryHelper.LineContains(lineEnd, point, direction, LineTypes.Line, tolerance))
            {
                points.Add(lineEnd);
            }
        }

        /// <summary>
        /// Chooses the arm direction nearly parallel to the segment (|cos| above 0.9, within about
        /// 26 degrees), or else the other arm. Returns true when lineStart lies ahead of point
        /// along that direction, meaning the start side is kept.
        /// </summary>
        private static bool CutLineStart(Vector2 lineStart, Vector2 lineEnd, Vector2[] directions, Vector2 point)
        {
            var dirCompare = Math.Abs(directions[0].DotProduct((lineEnd - lineStart).Normalized)) > 0.9 ? directions[0] : directions[1];
            return (lineStart - point).DotProduct(dirCompare) > 0;
        }

        /// <summary>
        /// Changes the node under the click in place, keeping the side the chosen arm points to. A
        /// Line segment is shortened to end at the click. For a polyline, the first segment
        /// containing the point is split; the vertices beyond the cut on the dropped side move into
        /// a clone added to the same parent when at least two remain. Example: vertices A,B,C,D cut
        /// on B–C (i = 1): the clone gets C,D when the start side is kept, otherwise A,B.
        /// </summary>
        private static void CutNode(IGeometryNode<Vector2>? sceneNode, Vector2 point, Vector2[] directions)
        {
            if (sceneNode == null)
            {
                return;
            }

            var transformation = sceneNode.InverseGlobalTransformation;
            if (transformation != null)
            {
                // Copied so the caller's directions stay in global coordinates for SetupPolyline.
                directions = directions.ToArray();
                LinearAlgebraHelper.TransformVectors(directions, transformation);
                transformation.TransformPoint(ref point);
            }
           
            switch (sceneNode.Geometry)
            {
                case Line line:
                {
                    if (line.Type == LineTypes.Segment)
                    {
                        var start = line.Start;
                        var end = line.End;
                        if (CutLineStart(start, end, directions, point))
                        {
                            line.End = point;
                        }
                        else
                        {
                            var lineEnd = line.End;
                            line.Start = point;
                            line.End = lineEnd;
                        }
                    }
                    break;
                }
                case D2Polyline polyline:
                {
                    for (var i = 0; i < polyline.Points.Count - 1; i++)
                    {
                        var start = polyline.Points[i];
                        var end = polyline.Points[i + 1];
                        if (!GeometryHelper.LineContains(point, start, end - start, LineTypes.Segment, 0.001))
                        {
                            continue;
                        }
                        
                        // cut connected line
                        if (CutLineStart(start, end, directions, point))
                        {
                            // cut polyline 
                            var newPoints = polyline.Points.Skip(i + 1).ToArray();
                            if (newPoints.Length > 1)
                            {
                                var additionalPolyline = sceneNode.CloneOrDefault();
                                (additionalPolyline!.Geometry as D2Polyline)!.Points.Clear();
                                (additionalPolyline!.Geometry as D2Polyline)!.Points.Add(newPoints);
                                sceneNode.Parent!.Children.Add(additionalPolyline);
                            }
                            polyline.Points.RemoveToEnd(i + 1);
                            polyline.Points.Add(point);
                        }
                        else
                        {
                            // cut polyline 
                            var newPoints = polyline.Points.Take(i + 1).ToArray();
                            if (newPoints.Length > 1)
                            {
                                var additionalPolyline = sceneNode.CloneOrDefault();
                                (additionalPolyline!.Geometry as D2Polyline)!.Points.Clear();
                                (additionalPolyline!.Geometry as D2Polyline)!.Points.Add(newPoints);
                                sceneNode.Parent!.Children.Add(additionalPolyline);
                            }
                            polyline.Points.RemoveToStart(i - 1);
                            polyline.Points[0] = point;
                        }

                        // A polyline left with fewer than two points is not a curve, so the node
                        // is removed outright.
                        if (polyline.Points.Count < 2)
                        {
                            // invalid polyline
                            NodesHelper.RemoveFromParent(sceneNode);
                            return;
                        }

                        // Only the first segment containing the point is cut.
                        break;
                    }

                    break;
                }
            }
        }
    }
}
