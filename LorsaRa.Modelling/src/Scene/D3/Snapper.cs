/*
 * Turns a 2D cursor position on the viewport into a 3D cursor position, a surface normal and a
 * snap type, and publishes them on Observable. On each mouse move, DoOnMouseMove casts a ray and
 * builds a small frustum around the cursor. FillNodesNearCursor collects the nodes inside that
 * frustum, and FillNodesToSnap picks snap candidates from them. Temporary working planes built
 * from planar faces near the cursor can be added to those candidates. TrySnap then chooses the
 * best snap point, and a second ray through the snapped viewport position finds the node under the
 * cursor for the normal and highlighting. The node lists are instance buffers that every move
 * clears and refills. Temporary working planes move between a pool and the scene root.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using System;
using System.Collections.Generic;
using System.Linq;
using M = System.Math;

namespace LorsaRa.Modelling.Scene.D3 {
    using CollectionsHelper = LorsaRa.Common.Collections.Helper;
    using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.Helper;
    using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
    using Plane = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane;
    using WorkingPlane = LorsaRa.Modelling.Scene.Nodes.D3.WorkingPlane;
    using WorkingPlaneGeometry = LorsaRa.Modelling.WorkingPlane.D3.Plane;

    /// <summary>
    /// Three-dimensional snapper whose per-move state lives in the list fields below; DoOnMouseMove
    /// resets them through ClearBuffers at the start of every move, and the temporary working plane
    /// lists persist across moves until their source nodes leave the cursor area or snapping is
    /// disabled.
    /// </summary>
    public class Snapper : Snapper<Vector3> {
        /// <summary>
        /// Corners of a square of side equal to the snap tolerance, centred on the cursor; they are
        /// filled in viewport coordinates and then transformed in place to world space on every
        /// move.
        /// </summary>
        Vector3[] _frustumBasePoints = new Vector3[4];
        /// <summary>
        /// Distance along the cursor ray used as the world position when nothing is snapped or hit;
        /// the constructor sets it to 10.
        /// </summary>
        double _maxCursorPositionInWorldDistance;
        bool _hitTestOnlyIncomingNormal;
        /// <summary>
        /// When true, the final cursor point is projected onto the main working plane after
        /// snapping.
        /// </summary>
        bool _projectOnWorkingPlane;

        /// <summary>
        /// Candidates handed to TrySnap: filtered nodes near the cursor plus any temporary working
        /// planes created during the same move.
        /// </summary>
        List<ISceneNode<Vector3>> _nodesToSnap;
        /// <summary>
        /// Nodes whose bounding boxes fall inside the cursor frustum; every later step (snap
        /// candidates, hit test, visibility and surface distance tests) reads from this list.
        /// </summary>
        List<ISceneNode<Vector3>> _nodesNearCursor;

        /// <summary>
        /// Map a scene node to a hit test result to retain that operation. Filled in DoOnMouseMove, throughout the logic.
        /// </summary>
        List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>> _nodesUnderCursor;

        /// <summary>
        /// To store intersections processing scene nodes in FindNodesUnderCursor
        /// </summary>
        List<PointIntersection<Vector3>> _intersectionsBuffer;

        /// <summary>
        /// _tmpWorkPlanes is a pool of detached temporary working plane nodes; _addedWorkingPlanes
        /// holds those currently attached to the scene root, each tagged with the node it was built
        /// from. Detaching a plane returns it to the pool, and GetTempWorkingPlane takes from the
        /// pool before allocating.
        /// </summary>
        List<WorkingPlane> _tmpWorkPlanes,
                           _addedWorkingPlanes;
        /// <summary>
        /// Rebuilt on each move from the cursor square and a back-depth point; used for the
        /// bounding box tests in FillNodesNearCursor and FillNodesToSnap.
        /// </summary>
        Frustum _planeFrustum;
        /// <summary>
        /// Any negative value disables the distance filter, because TrySnap applies it only when
        /// the value is zero or more.
        /// </summary>
        double _maxDistanceFromWorkingPlane;
        /// <summary>
        /// When false, TrySnap accepts snap points without casting an occlusion ray through them.
        /// </summary>
        bool _testSnapPointVisibility;

        /// <summary>
        /// Uses a default SnapperSettings instance.
        /// </summary>
        public Snapper() : this(new SnapperSettings()) {
        }

        /// <summary>
        /// Sets the defaults: fallback distance 10, no working plane distance limit, visibility
        /// testing on, and empty buffers.
        /// </summary>
        public Snapper(Modelling.Scene.SnapperSettings<Vector3> snapperSettings) : base(snapperSettings) {
            _maxCursorPositionInWorldDistance = 10;

            _tmpWorkPlanes = new List<WorkingPlane>();
            _addedWorkingPlanes = new List<WorkingPlane>();

            _nodesToSnap = new List<ISceneNode<Vector3>>();
            _nodesNearCursor = new List<ISceneNode<Vector3>>();
            _nodesUnderCursor = new List<KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>>();
            _intersectionsBuffer = new List<PointIntersection<Vector3>>();

            _maxDistanceFromWorkingPlane = -1;
            _testSnapPointVisibility = true;
        }

        /// <summary>
        /// Setters pass SetValue a flag telling whether the value actually changes. When this
        /// property is true, back-facing planar faces are not snap candidates, and intersections
        /// whose normal points along the ray are dropped from the hit test.
        /// </summary>
        public bool HitTestOnlyIncomingNormal {
            get => _hitTestOnlyIncomingNormal;
            set => SetValue(nameof(HitTestOnlyIncomingNormal), _hitTestOnlyIncomingNormal != value, value, ref _hitTestOnlyIncomingNormal);
        }

        /// <summary>
        /// The projection happens after snapping and hit testing, so a snapped point is also moved
        /// onto the working plane.
        /// </summary>
        public bool ProjectOnWorkingPlane {
            get => _projectOnWorkingPlane;
            set => SetValue(nameof(ProjectOnWorkingPlane), _projectOnWorkingPlane != value, value, ref _projectOnWorkingPlane);
        }

        public double MaxCursorPositionInWorldDistance {
            get => _maxCursorPositionInWorldDistance;
            set => SetValue(nameof(MaxCursorPositionInWorldDistance), _maxCursorPositionInWorldDistance != value, value, ref _maxCursorPositionInWorldDistance);
        }

        /// <summary>
        /// Returns null when the base settings object is not of this 3D SnapperSettings type,
        /// because of the `as` cast.
        /// </summary>
        public new SnapperSettings Settings {
            get => base.Settings as SnapperSettings;
            set => base.Settings = value;
        }

        /// <summary>
        /// Snap line node that produced the current snap; TrySnap makes it visible, and
        /// ClearBuffers hides it and resets this to null on the next move.
        /// </summary>
        public ISceneNode<Vector3> LineSnapNode { get; private set; }

        /// <summary>
        /// -1 for no limit
        /// </summary>
        public double MaxDistanceFromWorkingPlane {
            get => _maxDistanceFromWorkingPlane;
            set => SetValue(nameof(MaxDistanceFromWorkingPlane), _maxDistanceFromWorkingPlane != value, value, ref _maxDistanceFromWorkingPlane);
        }

        /// <summary>
        /// Checked in TrySnap before the occlusion test; view-border snap points skip the test
        /// whatever this is set to.
        /// </summary>
        public bool TestSnapPointVisibility {
            get => _testSnapPointVisibility;
            set => SetValue(nameof(TestSnapPointVisibility), _testSnapPointVisibility != value, value, ref _testSnapPointVisibility);
        }

        /// <summary>
        /// Moves the point into the plane's local space with the inverse global transformation,
        /// projects it with the plane geometry, then moves it back with the global transformation.
        /// A null transformation is skipped through the `?.` calls, so it acts as the identity.
        /// </summary>
        public static Vector3 DoProjectOnWorkingPlane(WorkingPlane<Vector3> workingPlane, Vector3 point) {
            ValidationHelper.ValidateNonNullArgument(workingPlane, nameof(workingPlane));

            workingPlane.InverseGlobalTransformation?.TransformPoint(ref point);
            point = workingPlane.Geometry.ProjectPointOnPlane(point);
            workingPlane.GlobalTransformation?.TransformPoint(ref point);
            return point;
        }

        /// <summary>
        /// Runs two ray casts: the first from the raw cursor for snapping, and the second from the
        /// possibly snapped viewport position, for the normal, the highlighted node and the
        /// fallback point.
        /// </summary>
        protected override void DoOnMouseMove(Vector2 cursorPositionOnViewportWithoutSnap) {
            Observable.CursorPositionOnViewportWithoutSnap = cursorPositionOnViewportWithoutSnap;
            // Clears the buffers before anything else, so that lists and the snap line from the
            // previous move cannot leak into this one.
            ClearBuffers();

            var renderWindow = Observable.CurrentRenderWindow;
            // Without a render window the method returns before updating the world position, so
            // only the unsnapped viewport position is refreshed.
            if (renderWindow == null) {
                return;
            }

            var settings = Settings;
            double snapTolerance = base.SnapParameters.Tolerance;
            double hitTestTolerance = base.SnapParameters.HitTestTolerance;

            ISceneNode<Vector3> onHighlighted = null;
            Vector2 cursorPositionOnViewport = cursorPositionOnViewportWithoutSnap;
            Vector3 rayStart, rayDirection;

            // A failed ray (an exception, or NaN values) clears state and removes the snap marker
            // rather than publishing a bogus position.
            if (!CreateRayFromViewportToWorld(renderWindow, cursorPositionOnViewportWithoutSnap, out rayStart, out rayDirection)) {
                ClearBuffers();
                RemoveSnapNode();
                return;
            }
            // A result of None skips the whole snapping block, and onPointType stays None.
            var snapPointType = SetupSnapPointType(EnabledSnapTypes, !settings.SnapToWorkingPlane, !settings.SnapToSceneNodes);

            // Example: with tolerance 10 and the cursor at (100, 200), the corners are (95, 205),
            // (105, 205), (105, 195) and (95, 195) at depth 0, in a consistent winding around the
            // square.
            double halfTolerance = snapTolerance / 2;
            _frustumBasePoints[0] = new Vector3(cursorPositionOnViewport.X1 - halfTolerance, cursorPositionOnViewport.X2 + halfTolerance, 0);
            _frustumBasePoints[1] = new Vector3(cursorPositionOnViewport.X1 + halfTolerance, cursorPositionOnViewport.X2 + halfTolerance, 0);
            _frustumBasePoints[2] = new Vector3(cursorPositionOnViewport.X1 + halfTolerance, cursorPositionOnViewport.X2 - halfTolerance, 0);
            _frustumBasePoints[3] = new Vector3(cursorPositionOnViewport.X1 - halfTolerance, cursorPositionOnViewport.X2 - halfTolerance, 0);

            // If ViewportToWorld is null the corners stay in viewport coordinates, because the
            // call is skipped.
            renderWindow.SceneViewer.ViewportToWorld?.TransformPoints(_frustumBasePoints);

            // The cursor point at viewport depth -1, together with the four depth-0 corners,
            // defines the frustum used for culling.
            var backDepthPoint = new Vector3(cursorPositionOnViewport, -1);
            renderWindow.SceneViewer.ViewportToWorld?.TransformPoint(ref backDepthPoint);

            Frustum.SetupFrustum(ref _planeFrustum, backDepthPoint, _frustumBasePoints);

            // The `as` cast yields null for any other hierarchy type; FillNodesNearCursor then
            // skips the hierarchy query and only scans the root children.
            FillNodesNearCursor(Observable.SceneManager.BoundingVolumeHierarchy as BoundingVolumeHierarchy<ISceneNode<Vector3>>, settings.IgnoredNodes, settings.HitTestSceneNodes, hitTestTolerance);
            // NaN marks "not found yet"; the check after the hit test replaces a NaN point with
            // the fallback point along the ray.
            Vector3 onNormal = Vector3.NaN;
            Vector3 onPoint = Vector3.NaN;

            SnapPointType onPointType = SnapPointType.None;
            if (snapPointType != SnapPointType.None) {
                FillNodesToSnap(rayDirection, HitTestOnlyIncomingNormal, _planeFrustum, hitTestTolerance, _nodesNearCursor, _nodesToSnap);

                // The main working plane's step is passed both to the temporary planes and to edge
                // snapping in TrySnap.
                var workingPlaneSnapPointsStep = Observable.WorkingPlane.Geometry.SnapPointsStep;

                // Temporary working planes are built only for polar snapping, and only when the
                // main plane is a plane geometry that does not use polar snap points itself.
                if ((snapPointType & SnapPointType.Polar) > 0 ||
                    (snapPointType & SnapPointType.IncompletePolar) > 0) {
                    if (Observable.WorkingPlane.Geometry is WorkingPlaneGeometry plane &&
                            !plane.UsePolarSnapPoints) {
                        // The main plane's coefficients are moved to world space so they can be
                        // compared with node planes, which ShouldCreateWorkingPlaneFromNode also
                        // transforms to world space.
                        var wpNormal = plane.Normal;
                        var wpD = plane.D;
                        ITransformation<Vector3, double> transfo = Observable.WorkingPlane.GlobalTransformation;
                        if (transfo != null) {
                            Plane.Transform(transfo, ref wpNormal, ref wpD);
                        }

                        // Each qualifying planar node gets at most one temporary plane, found by
                        // its Tag, across moves. A node that no longer qualifies has its tagged
                        // plane detached and returned to the pool.
                        foreach (var nodeNearCursor in _nodesNearCursor.OfType<IGeometryNode<Vector3>>()) {
                            var planarGeometry = nodeNearCursor.Geometry as IPlanarGeometry;
                            if (ShouldCreateWorkingPlaneFromNode(nodeNearCursor, wpNormal, wpD, HitTestOnlyIncomingNormal, rayStart, rayDirection)) {
                                if (!(_addedWorkingPlanes.Any(n => n.Tag == nodeNearCursor))) {
                                    // planarGeometry is not null here:
                                    // ShouldCreateWorkingPlaneFromNode returns false unless the
                                    // geometry is a valid ISurface. The plane takes the face's
                                    // local coefficients and the node's global transformation, so
                                    // it lies on the face in world space.
                                    var tmpPlane = CreateTmpPlane(planarGeometry.PlaneNormal, planarGeometry.PlaneD, workingPlaneSnapPointsStep, nodeNearCursor.GlobalTransformation);
                                    if (tmpPlane != null) {
                                        tmpPlane.Tag = nodeNearCursor;
                                        // Added to the candidates directly, because
                                        // FillNodesToSnap has already run for this move.
                                        _nodesToSnap.Add(tmpPlane);
                                        _addedWorkingPlanes.Add(tmpPlane);
                                        // Attaching it to the scene root lets FillNodesNearCursor
                                        // find it on later moves, since that method scans the
                                        // root's children.
                                        Observable.SceneManager.Root.Children.Add(tmpPlane);
                                    }
                                }
                            }
                            else {
                                // Iterates backwards so RemoveAt does not skip the next element.
                                for (int i = _addedWorkingPlanes.Count - 1; i >= 0; i--) {
                                    var addedWorkPlane = _addedWorkingPlanes[i];
                                    if (addedWorkPlane.Tag == nodeNearCursor) {
                                        _addedWorkingPlanes.RemoveAt(i);
                                        Observable.SceneManager.Root.Children.Remove(addedWorkPlane);
                                        _tmpWorkPlanes.Add(addedWorkPlane);
                                    }
                                }
                            }
                        }
                    }
                }

                // Detaches temporary planes whose source node is no longer near the cursor. This
                // runs whether or not polar snapping is enabled, so turning it off drains the
                // planes on the next move.
                for (int i = _addedWorkingPlanes.Count - 1; i >= 0; i--) {
                    var addedWorkPlane = _addedWorkingPlanes[i];
                    if (!_nodesNearCursor.Contains(addedWorkPlane.Tag as ISceneNode<Vector3>)) {
                        _addedWorkingPlanes.RemoveAt(i);
                        Observable.SceneManager.Root.Children.Remove(addedWorkPlane);
                        _tmpWorkPlanes.Add(addedWorkPlane);
                    }
                }

                // The main working plane is hidden while any temporary plane is attached.
                EnsureMainWorkingPlaneVisibility();

                // Returns the chosen snap type. On success it writes the snapped world point into
                // onPoint and the snapped viewport position into cursorPositionOnViewport;
                // otherwise the viewport position is the raw one.
                onPointType = TrySnap(
                                    renderWindow,
                                    Observable.SceneManager.SnapData,
                                    rayStart,
                                    rayDirection,
                                    cursorPositionOnViewportWithoutSnap,
                                    snapTolerance,
                                    hitTestTolerance,
                                    workingPlaneSnapPointsStep,
                                    snapPointType,
                                    Observable.WorkingPlane,
                                    ref onPoint,
                                    out cursorPositionOnViewport);
            }

            // Recasts the ray through the snapped viewport position, so the hit test and the
            // fallback point follow the snapped cursor. Without a snap this is the same ray as
            // before.
            if (!CreateRayFromViewportToWorld(renderWindow, cursorPositionOnViewport, out rayStart, out rayDirection)) {
                ClearBuffers();
                RemoveSnapNode();

                return;
            }

            // Cleared before FindNodesUnderCursor, which only appends.
            _nodesUnderCursor.Clear();
            FindNodesUnderCursor(rayStart, rayDirection, LineTypes.Line, HitTestOnlyIncomingNormal, hitTestTolerance, MinDepthDifference);

            // TrySnap labels snaps from factory manipulation nodes as IntersectionPoint, so in
            // that case only those nodes may provide the normal and the highlight.
            if (onPointType == SnapPointType.IntersectionPoint) {
                // Keeping only Factory manipulation nodes among the nodes under cursor
                CollectionsHelper.Remove(_nodesUnderCursor, (kvp) => !Helper.IsFactoryManipulationNode(kvp.Key));
            }


            // Sorting by the index getter decides the order in which ClosestNode sees the
            // candidates; with one candidate or fewer there is nothing to order.
            if (SceneNodeIndexGetter != null && _nodesUnderCursor.Count > 1) {
                _nodesUnderCursor.Sort((a, b) => SceneNodeIndexGetter(a.Key).CompareTo(SceneNodeIndexGetter(b.Key)));
            }
            if (_nodesUnderCursor.Count > 0) {
                KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>> foundNodeUnderCursor = default;
                // p is the closest node and intersection pair; foundNodeUnderCursor is filled by
                // reference and supplies the normal.
                var p = NodeHelper.ClosestNode(_nodesUnderCursor, rayStart, rayDirection, MinDepthDifference, ref foundNodeUnderCursor);

                if (foundNodeUnderCursor.Key != null) {
                    onNormal = foundNodeUnderCursor.Value.Normal;
                }
                else {
                    // This fallback normal comes from the working plane geometry without its
                    // global transformation.
                    onNormal = Observable.WorkingPlane.Geometry.Normal;
                }

                // A snapped point is kept; only an unsnapped cursor takes the hit point. In both
                // cases the normal comes from the surface under the cursor.
                if (onPointType == SnapPointType.None) {
                    onPoint = p.Value.Point;
                }

                // A working plane is never highlighted: it is removed from the list, and the
                // closest remaining node, if any, is highlighted instead.
                if (!(p.Key is WorkingPlane<Vector3>)) {
                    onHighlighted = p.Key;
                }
                else {
                    // if mouse Down, _nodeUnderCursor already contains onHightlighted node and array is not empty without the wp.
                    CollectionsHelper.Remove(_nodesUnderCursor, (i) => i.Key is WorkingPlane<Vector3>);
                    if (_nodesUnderCursor.Count > 0) {
                        p = NodeHelper.ClosestNode(_nodesUnderCursor, rayStart, rayDirection, MinDepthDifference, ref foundNodeUnderCursor);
                        onHighlighted = p.Key;
                    }
                    else {
                        onHighlighted = null;
                    }
                }
            }
            else {
                onHighlighted = null;
            }

            // When neither a snap nor a hit gave a point, the cursor sits at the fallback distance
            // along the ray with a normal facing back toward the viewer, and the snap type is
            // reset to None.
            if (onPoint.IsNaN()) {
                onPoint = GeometryHelper.LinePoint(MaxCursorPositionInWorldDistance, rayStart, rayDirection);
                onNormal = rayDirection.Negated;
                onPointType = SnapPointType.None;
            }

            if (ProjectOnWorkingPlane) {
                onPoint = DoProjectOnWorkingPlane(Observable.WorkingPlane, onPoint);
            }

            // Constrains movement from the last mouse-up point to one axis; the constraint is
            // skipped when snapping is disabled altogether.
            if (OneAxisConstraint && snapPointType != SnapPointType.None) {
                AxisAlignCursorPosition(this.LocalSpaceTransformation, this.MouseUpCursorPositionInWorld, onNormal, ref onPoint);
            }

            // Published only after projection and the axis constraint, so observers see the final
            // point.
            Observable.CursorPositionInWorld = onPoint;
            Observable.CursorPositionNormal = onNormal;
            Observable.CursorPositionOnViewport = cursorPositionOnViewport;

            // The snap marker is shown only for a real snap type.
            if (onPointType != SnapPointType.None) {
                AddSnapNode(onPointType);
            }
            else {
                RemoveSnapNode();
            }
            SetHighlightedNodes(onHighlighted);
        }

        /// <summary>
        /// Changing the enabled snap types detaches every temporary plane, since they depend on
        /// polar snapping being enabled.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null) {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(EnabledSnapTypes)) {
                RemoveAllAddedWorkingPlanes();
            }
        }

        /// <summary>
        /// Disabling the snapper detaches the temporary planes and restores the main plane's
        /// visibility.
        /// </summary>
        protected override void OnIsEnabledChanged() {
            base.OnIsEnabledChanged();

            if (!IsEnabled) {
                RemoveAllAddedWorkingPlanes();
            }
        }

        /// <summary>
        /// Empties every per-move buffer, and hides and forgets the snap line shown by the previous
        /// snap.
        /// </summary>
        private void ClearBuffers() {
            _nodesToSnap.Clear();
            _nodesNearCursor.Clear();
            _nodesUnderCursor.Clear();
            _intersectionsBuffer.Clear();

            if (LineSnapNode != null) {
                LineSnapNode.IsVisible = false;
                LineSnapNode = null;
            }
        }

        /// <summary>
        /// Sorts near nodes into snap candidates. Working planes pass straight through. Geometry
        /// nodes pass unless hitTestOnlyIncomingNormal rejects a back-facing planar face. Groups
        /// contribute each geometry node from AllChildren whose bounding box lies in the frustum.
        /// Any other node kind is ignored.
        /// </summary>
        private static void FillNodesToSnap(Vector3 rayDirection, bool hitTestOnlyIncomingNormal, Frustum planeFrustum, double tolerance, List<ISceneNode<Vector3>> nodesNearCursor, List<ISceneNode<Vector3>> nodesToSnap) {
            nodesToSnap.Clear();

            for (int i = 0; i < nodesNearCursor.Count; i++) {
                var node = nodesNearCursor[i];

                //adding working planes directly to nodes to snap, they don't need further selection based on boundingboxes
                if (node is WorkingPlane<Vector3>) {
                    nodesToSnap.Add(node);
                    continue;
                }

                // Add geometry nodes matching, if enabled, the normal-dependent criterion to nodesToSnap
                if (node is IGeometryNode<Vector3> gNode) {
                    IPlanarGeometry planarGeom = gNode.Geometry as IPlanarGeometry;
                    if (planarGeom != null && hitTestOnlyIncomingNormal && !IsNormalIncoming(planarGeom, gNode.GlobalTransformation, rayDirection)) {
                        continue;
                    }
                    nodesToSnap.Add(node as IGeometryNode<Vector3>);
                    continue;
                }
                
                // Add groupNode's geometry nodes lying in the frustum as nodesToSnap
                if (node is GroupNode<Vector3>) {
                    // The group's own bounding box passed the frustum test as a whole, so each
                    // child is tested again with the same tolerance.
                    foreach (var groupedNode in (node as GroupNode<Vector3>).AllChildren()) {
                        if (groupedNode is IGeometryNode<Vector3> gNodeInGroup) {
                            if (gNodeInGroup.GlobalBoundingBox is IPlaneIntersectable gIntersectable && planeFrustum.Contains(gIntersectable, tolerance)) {
                                nodesToSnap.Add(gNodeInGroup);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a plane from the pool, or creates one, and sets the face's local plane
        /// coefficients and snap step. The node's global transformation becomes the plane's own
        /// transformation, so world placement matches the face.
        /// </summary>
        private WorkingPlane CreateTmpPlane(Vector3 planeNormal, double planeD, double workingPlaneSnapPointsStep, ITransformation<Vector3, double> globalTransformation) {
            GetTempWorkingPlane(out WorkingPlaneGeometry plane, out WorkingPlane wpNode);

            plane.Normal = planeNormal;
            plane.D = planeD;
            plane.SnapPointsStep = workingPlaneSnapPointsStep;

            wpNode.Transformation = globalTransformation;

            return wpNode;
        }

        /// <summary>
        /// Pops the most recently pooled plane (last in, first out), or creates a new geometry and
        /// node pair when the pool is empty.
        /// </summary>
        private void GetTempWorkingPlane(out WorkingPlaneGeometry plane, out WorkingPlane planeNode) {
            if (_tmpWorkPlanes.Count == 0) {
                plane = new WorkingPlaneGeometry();
                planeNode = new WorkingPlane(plane);
                return;
            }

            int i = _tmpWorkPlanes.Count - 1;
            planeNode = _tmpWorkPlanes[i];
            _tmpWorkPlanes.RemoveAt(i);
            plane = planeNode.Geometry as WorkingPlaneGeometry;
        }

        /// <summary>
        /// Returns true when the face's world-space normal points against the ray, meaning the face
        /// looks toward the viewer. Non-surface or invalid geometry returns false. The geometry's
        /// own transformation is combined with the node's through Prepend before the normal is
        /// transformed as a vector. Example: normal (0,0,1) with ray (0,0,-1) gives dot -1, so
        /// true; a perpendicular normal gives dot 0, so false.
        /// </summary>
        private static bool IsNormalIncoming(IPlanarGeometry planarGeometry, ITransformation<Vector3, double> globalTransformation, Vector3 rayDirection) {
            if (planarGeometry == null || !(planarGeometry is ISurface<Vector3>) || !(planarGeometry as ISurface<Vector3>).IsValidSurface) {
                return false;
            }

            if (planarGeometry is IGeometryWithTransformation<Vector3>) {
                var transformation = (planarGeometry as IGeometryWithTransformation<Vector3>).Transformation;
                if (transformation != null) {
                    if (globalTransformation != null)
                        globalTransformation = globalTransformation.Prepend(transformation);
                    else
                        globalTransformation = transformation;
                }
            }

            Vector3 normal = planarGeometry.PlaneNormal;

            globalTransformation?.TransformVector(ref normal);

            if (normal.DotProduct(rayDirection) >= 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gathers nodes from two sources. The first is the bounding volume hierarchy, queried only
        /// when scene nodes are hit-tested and the hierarchy exists. The second is the direct
        /// children of the scene root other than the Scene node; temporary working planes and snap
        /// lines live there.
        /// </summary>
        private void FillNodesNearCursor(BoundingVolumeHierarchy<ISceneNode<Vector3>> bvh, HashSet<ISceneNode<Vector3>> ignoredNodes, bool hitTestSceneNodes, double tolerance) {
            _nodesNearCursor.Clear();

            Predicate<ISceneNode<Vector3>> hitTestPredicate = Settings.HitTestPredicate;
            if (hitTestSceneNodes && bvh != null) {
                // The hierarchy query is followed by a backwards filter that drops disabled,
                // hidden and ignored nodes, nodes rejected by the settings predicate, and nodes
                // whose box corners are not contained in the frustum.
                bvh.AddIntersectables(_nodesNearCursor, _planeFrustum, tolerance);

                for (int i = _nodesNearCursor.Count - 1; i >= 0; i--) {
                    var node = _nodesNearCursor[i];
                    if (!node.IsEnabledInStructure || !node.IsVisibleInStructure() || ignoredNodes.Contains(node) ||
                         (hitTestPredicate != null && !hitTestPredicate(node)) ||
                         !_planeFrustum.Contains(node.GlobalBoundingBox.MinCorner, node.GlobalBoundingBox.MaxCorner, tolerance)) {

                        _nodesNearCursor.RemoveAt(i);
                    }
                }
            }

            foreach (var node in Observable.SceneManager.Root.Children) {
                // Hidden root children are still admitted when they carry the snap line property
                // and scene nodes are hit-tested, so a hidden snap line can still be snapped to.
                if (node != Observable.SceneManager.Scene && node.IsEnabledInStructure && !ignoredNodes.Contains(node)) {
                    if (node.IsVisibleInStructure() ||      // Visible node
                        (hitTestSceneNodes && CollectionsHelper.Value<bool>(node, NodeHelper.IsSnapLineProperty)))  // Only snap lines that are below the bvh
                    {
                        if (node.GlobalBoundingBox is IPlaneIntersectable nodeBBox && _planeFrustum.Contains(nodeBBox, tolerance)) {
                            _nodesNearCursor.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each visible near node, intersects the ray with it and appends the single closest
        /// intersection to _nodesUnderCursor, paired with the node. Nodes without an intersectable
        /// are skipped.
        /// </summary>
        private void FindNodesUnderCursor(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, bool hitTestOnlyIncomingNormal, double tolerance, double minDepthDifference) {
            for (int i = 0; i < _nodesNearCursor.Count; i++) {
                var searchNode = _nodesNearCursor[i];

                if (!searchNode.IsVisibleInStructure()) {
                    continue;
                }

                var intersectable = searchNode.GetIntersectable();

                if (intersectable != null) {
                    _intersectionsBuffer.Clear();

                    int closestPointIndex;

                    // Working plane normals are flipped to point against the ray. Example: with
                    // ray (0,0,-1), normal (0,0,-1) gives dot 1 and becomes (0,0,1); normal
                    // (0,0,1) is kept.
                    if (searchNode is WorkingPlane<Vector3>) {
                        // Working plane is hit during OnMouseMove, from
                        // outside the plane but facing it.
                        // As such, using line intersections, as the box around it is not finite (infinite in XY,Z=0)
                        intersectable.IntersectionPoints(_intersectionsBuffer, lineStart, lineDirection, lineType, tolerance);

                        // Intersections normals are reversed for WorkingPlane node (for calcs using rayIn)
                        //set normals to rayOut for WP intersection to get the right value
                        for (int j = 0; j < _intersectionsBuffer.Count; j++) {
                            if (_intersectionsBuffer[j].Normal.DotProduct(lineDirection) > 0) {
                                _intersectionsBuffer[j] = new PointIntersection<Vector3>(_intersectionsBuffer[j].Point, _intersectionsBuffer[j].Normal.Negated);
                            }
                        }
                    }
                    else {
                        //Search nodes can have closed boundaries, direct intersection is clearer
                        intersectable.IntersectionPoints(_intersectionsBuffer, lineStart, lineDirection, lineType, tolerance);
                        // Drops back-facing hits only. Zero or NaN normals are kept because they
                        // carry no facing information.
                        if (hitTestOnlyIncomingNormal) {
                            for (int j = _intersectionsBuffer.Count - 1; j >= 0; j--) {
                                var normal = _intersectionsBuffer[j].Normal;
                                if (!normal.IsZero && !normal.IsNaN() && normal.DotProduct(lineDirection) >= 0)
                                    _intersectionsBuffer.RemoveAt(j);
                            }
                        }
                    }

                    //Add closest point if there is any
                    if (_intersectionsBuffer.Count > 0) {
                        // The closest point is measured from the ray start, with
                        // minDepthDifference passed through to NodeHelper.
                        closestPointIndex = NodeHelper.IndexOfClosestPoint(_intersectionsBuffer, lineStart, minDepthDifference);
                        _nodesUnderCursor.Add(new KeyValuePair<ISceneNode<Vector3>, PointIntersection<Vector3>>(searchNode, _intersectionsBuffer[closestPointIndex]));
                    }
                }
            }

            // Leaves the shared buffer empty for the visibility and surface distance helpers.
            _intersectionsBuffer.Clear();
        }

        /// <summary>
        /// Scores each candidate's snap point and returns the best one's type, writing its world
        /// and viewport positions. Selection: the first acceptable point wins. A point of the same
        /// type replaces it when it is nearer the surface under the cursor or nearer the cursor on
        /// screen. A type with a larger enum value replaces it whatever the distance. With no
        /// acceptable point, the viewport position stays unsnapped and the world position is left
        /// untouched.
        /// </summary>
        private SnapPointType TrySnap(RenderWindow<Vector3> renderWindow, Dictionary<ISceneNode<Vector3>, SnapData<Vector3>> sceneSnapData, Vector3 rayStart, Vector3 rayDirection, Vector2 cursorPositionOnViewportWithoutSnap, double tolerance, double hitTestTolerance, double workingPlaneSnapPointsStep, SnapPointType enabledSnapPointType, WorkingPlane<Vector3> wp, ref Vector3 cursorPositionInWorld, out Vector2 cursorPositionOnViewport) {
            SnapParameters<Vector3> snapParams = new SnapParameters<Vector3>();
            snapParams.Tolerance = tolerance;
            snapParams.HitTestTolerance = hitTestTolerance;
            snapParams.CursorPosition = cursorPositionOnViewportWithoutSnap;
            snapParams.RayStart = rayStart;
            snapParams.RayDirection = rayDirection;
            snapParams.WorldToViewport = renderWindow.SceneViewer.WorldToViewport;

            SnapData<Vector3> snapData;
            var p = new SnapPoint<Vector3>();
            var curP = new SnapPoint<Vector3>();
            // Only non-working-plane winners set this. If a working plane wins first it stays at
            // MaxValue, so a later same-type node point whose distance is 0 replaces it.
            double curPFromSurface = double.MaxValue;
            ISceneNode<Vector3> curNodeFromPoint = null;
            // Ortho surface distances are computed only when the main working plane geometry is a
            // Plane.
            var plane = Observable.WorkingPlane?.Geometry as Plane;

            // Trying to get snapPoint from firstHit nodes
            for (int i = 0; i < _nodesToSnap.Count; i++) {
                var node = _nodesToSnap[i];
                if (node is WorkingPlane<Vector3>) {
                    if (!(node as WorkingPlane<Vector3>).GetSnapPoint(snapParams, ref p)) {
                        continue;
                    }
                }
                else {
                    if (!sceneSnapData.TryGetValue(node, out snapData)) {
                        continue;
                    }
                    // Snap data is stored in node space, and this transformation carries it to
                    // world space.
                    snapParams.ToWorldTransformation = node.GlobalTransformation;

                    // Corners take priority; edges are tried only when no corner is within
                    // tolerance.
                    if (!SnapPoint<Vector3>.GetSnapCorner(snapData.Corners, snapParams, ref p)) {
                        if (!SnapPoint<Vector3>.GetSnapPoint(snapData.Edges, workingPlaneSnapPointsStep, snapParams, ref p)) {
                            continue;
                        }
                        // If snapline, no polar point on it, but standard intersection.
                        // Only polar points on snapline displayed as small circle
                        if (CollectionsHelper.Value<bool>(node, NodeHelper.IsSnapLineProperty) && p.Type == SnapPointType.Intersection) {
                            p.Type = SnapPointType.Line;
                        }
                    }

                    // If we're from a Factory manipulation node, register it as Substructure type
                    if (Helper.IsFactoryManipulationNode(node)) {
                        p.Type = SnapPointType.IntersectionPoint;
                    }
                }

                if (enabledSnapPointType.HasFlag(p.Type)) {
                    if (MaxDistanceFromWorkingPlane >= 0) {
                        // Test whether or not the snappoint isn't too far from the working plane
                        if (DoProjectOnWorkingPlane(wp, p.WorldPosition).DistanceSquared(p.WorldPosition) > MaxDistanceFromWorkingPlane * MaxDistanceFromWorkingPlane + hitTestTolerance) {
                            continue;
                        }
                    }
                    bool visibilityOk;
                    // View-border points are accepted without an occlusion test.
                    if (p.Type.HasFlag(SnapPointType.ViewBorder)) {
                        visibilityOk = true;
                    }
                    else if (!TestSnapPointVisibility) {
                        visibilityOk = true; // This snapper does not require visibility testing
                    }
                    else {
                        visibilityOk = IsSnapPointVisible(renderWindow, _nodesNearCursor, _intersectionsBuffer, node, p.WorldPosition, p.OnViewportPosition, hitTestTolerance);
                    }
                    if (visibilityOk) {
                        double distanceFromSurface = 0;

                        // If we are in ortho mode, compute the distance to surface,
                        // it will be used to prefer snap points on surface closer to the eye
                        bool isCameraOrtho = renderWindow.SceneViewer.Camera is LorsaRa.Modelling.Scene.Nodes.D3.OrthographicCameraNode;
                        if (plane != null && isCameraOrtho) {
                            distanceFromSurface = SnapPointDistanceFromSurfaceUnderCursor(renderWindow, _nodesNearCursor, _intersectionsBuffer, p.WorldPosition, p.OnViewportPosition, hitTestTolerance);
                        }

                        if (curP.Type == SnapPointType.None) {
                            curP = p;
                            curNodeFromPoint = node;
                            if (!(node is WorkingPlane<Vector3>)) {
                                // No WP is used to test distance
                                curPFromSurface = distanceFromSurface;
                            }
                        }
                        else if (curP.Type == p.Type) {
                            if (distanceFromSurface < curPFromSurface || SnapPoint<Vector3>.IsFirstCloserToCursor(cursorPositionOnViewportWithoutSnap, p.OnViewportPosition, curP.OnViewportPosition)) {
                                curP = p;
                                curNodeFromPoint = node;
                                if (!(node is WorkingPlane<Vector3>)) {
                                    // No WP is used to test distance
                                    curPFromSurface = distanceFromSurface;
                                }
                            }
                        }
                        else if (p.Type > curP.Type) {
                            curP = p;
                            curNodeFromPoint = node;
                            if (!(node is WorkingPlane<Vector3>)) {
                                // No WP is used to test distance
                                curPFromSurface = distanceFromSurface;
                            }
                        }
                    }
                }
            }

            // A winning snap line is shown and recorded so that ClearBuffers can hide it on the
            // next move.
            if (curP.Type != SnapPointType.None) {
                if (CollectionsHelper.Value<bool>(curNodeFromPoint, NodeHelper.IsSnapLineProperty)) {
                    curNodeFromPoint.IsVisible = true;
                    LineSnapNode = curNodeFromPoint;
                }

                cursorPositionOnViewport = curP.OnViewportPosition;
                cursorPositionInWorld = curP.WorldPosition;
                return curP.Type;
            }

            cursorPositionOnViewport = cursorPositionOnViewportWithoutSnap;
            return SnapPointType.None;
        }

        /// <summary>
        /// Casts a ray through the snap point's viewport position and reports it hidden if any near
        /// node has a front-facing hit closer than 99% of the squared distance to the point.
        /// Working planes are skipped unless the point came from one. In ortho views, nodes
        /// manipulated by the snapping node's factory are skipped. If the ray cannot be created,
        /// the point counts as visible.
        /// </summary>
        private static bool IsSnapPointVisible(RenderWindow<Vector3> renderWindow, List<ISceneNode<Vector3>> nodesNearCursor, List<PointIntersection<Vector3>> intersectionsBuffer,
                                               ISceneNode<Vector3> node, Vector3 snapPointWorldPosition, Vector2 snapPointOnViewportPosition, double tolerance) {
            bool nodeIsWorkingPlane = node is WorkingPlane<Vector3>;

            if (CreateRayFromViewportToWorld(renderWindow, snapPointOnViewportPosition, out var rayStart, out var rayDirection)) {
                double pointHitPlaneDistanceSquared = rayStart.DistanceSquared(snapPointWorldPosition);
                SceneNodeFactory<Vector3> factory = null;

                if (renderWindow.SceneViewer.Camera is OrthographicCameraNode) {
                    factory = node.DP.Value<SceneNodeFactory<Vector3>>(SceneNodeFactory<Vector3>.SceneNodeFactoryProperty);
                }
                for (int i = 0; i < nodesNearCursor.Count; i++) {

                    //don't search for node from points on WP, from ortho cam
                    if (nodesNearCursor[i] is WorkingPlane<Vector3> && !nodeIsWorkingPlane) {
                        continue;
                    }
                    bool nodeIsManipulationNode = factory != null && factory.ManipulatedNodes.Contains(nodesNearCursor[i]);
                    if (nodeIsManipulationNode) {
                        continue;
                    }

                    var intersectable = nodesNearCursor[i].GetIntersectable();
                    if (intersectable != null) {
                        intersectionsBuffer.Clear();
                        intersectable.IntersectionPoints(intersectionsBuffer, rayStart, rayDirection, LineTypes.Line, tolerance);

                        for (int j = 0; j < intersectionsBuffer.Count; j++) {
                            PointIntersection<Vector3> intersection = intersectionsBuffer[j];
                            if (!intersection.Normal.IsZero &&
                                !intersection.Normal.IsNaN() &&
                                intersection.Normal.DotProduct(rayDirection) <= 0 &&
                                intersection.Point.DistanceSquared(rayStart) < pointHitPlaneDistanceSquared * 0.99) {

                                intersectionsBuffer.Clear();
                                return false;
                            }
                        }
                    }
                }
            }
            intersectionsBuffer.Clear();
            return true;
        }

        /// <summary>
        /// Gathers all intersections of the ray through the snap point with the near nodes, keeps
        /// the front-facing one nearest the ray start, and returns its distance to the snap point.
        /// It returns +infinity when there is no such hit or the ray fails. Example: nearest hit
        /// (0,0,5) and snap point (0,0,2) give squared distance 9, so the result is 3.
        /// </summary>
        private static double SnapPointDistanceFromSurfaceUnderCursor(RenderWindow<Vector3> renderWindow, List<ISceneNode<Vector3>> nodesNearCursor,
                                                                      List<PointIntersection<Vector3>> intersectionsBuffer, Vector3 snapPointWorldPosition,
                                                                      Vector2 snapPointOnViewportPosition, double tolerance) {
            double distance = double.PositiveInfinity;

            if (!CreateRayFromViewportToWorld(renderWindow, snapPointOnViewportPosition, out var rayStart, out var rayDirection)) {
                return distance;
            }

            intersectionsBuffer.Clear();

            // The buffer is cleared once before the loop, so hits from every node accumulate
            // together.
            for (int i = 0; i < nodesNearCursor.Count; i++) {
                var intersectable = nodesNearCursor[i].GetIntersectable();
                if (intersectable != null) {
                    intersectable.IntersectionPoints(intersectionsBuffer, rayStart, rayDirection, LineTypes.Line, tolerance);
                }
            }

            double? curSquaredDist = double.MaxValue;
            for (int i = 0; i < intersectionsBuffer.Count; i++) {
                PointIntersection<Vector3> intersection = intersectionsBuffer[i];
                if (!intersection.Normal.IsZero && !intersection.Normal.IsNaN() && intersection.Normal.DotProduct(rayDirection) <= 0) {
                    double? squaredDist = intersection.Point.DistanceSquared(rayStart);
                    if (squaredDist < curSquaredDist) {
                        distance = intersection.Point.DistanceSquared(snapPointWorldPosition);
                        curSquaredDist = squaredDist;
                    }
                }
            }

            intersectionsBuffer.Clear();

            if (!double.IsPositiveInfinity(distance)) {
                return M.Sqrt(distance);
            }

            return distance;
        }

        /// <summary>
        /// Builds a world ray through a viewport point. For a perspective camera, the start is
        /// moved onto the plane through the camera position perpendicular to the ray. Any exception
        /// yields zero vectors and false; NaN components also give false.
        /// </summary>
        private static bool CreateRayFromViewportToWorld(RenderWindow<Vector3> renderWindow, Vector2 cursorPositionOnviewport, out Vector3 rayStart, out Vector3 rayDirection) {
            // Get ray from viewport
            try {
                Helper.RayFromViewportToWorld(renderWindow.SceneViewer.ViewportToWorld, cursorPositionOnviewport, out rayStart, out rayDirection);

                if (renderWindow.SceneViewer.Camera is PerspectiveCameraNode camera) {
                    Helper.RayFromViewportToWorld(renderWindow.SceneViewer.ViewportToWorld, cursorPositionOnviewport, out rayStart, out rayDirection);
                    double d = Plane.DistanceFromOrigin(camera.Position, rayDirection.Normalized);
                    rayStart = Plane.ProjectPointOnPlane(rayDirection, d, rayStart);
                }
            }
            catch {
                rayStart = Vector3.Zero;
                rayDirection = Vector3.Zero;

                return false;
            }

            if (rayStart.IsNaN() || rayDirection.IsNaN()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether a near planar face deserves a temporary working plane. It excludes
        /// working planes and non-surface geometry, and the main plane itself (normals within dot
        /// 0.99, about 8.1 degrees for unit normals, and D within 1e-4). Back-facing faces are
        /// excluded in incoming-only mode, as are parallel faces whose hit lies beyond the main
        /// plane along the ray. Finally the ray must actually hit the face within 1e-6.
        /// </summary>
        private static bool ShouldCreateWorkingPlaneFromNode(IGeometryNode<Vector3> nodeNearCursor, Vector3 workingPlaneNormal, double workingPlaneD, bool hitTestOnlyIncomingNormal, Vector3 rayStart, Vector3 rayDirection) {
            var nodePlanarGeom = nodeNearCursor.Geometry as IPlanarGeometry;

            // Exclude self
            if (nodeNearCursor == null || nodeNearCursor is WorkingPlane<Vector3>) {
                return false;
            }

            // Exclude non-ISurface geometries
            if (!(nodePlanarGeom is ISurface<Vector3>) || !(nodePlanarGeom as ISurface<Vector3>).IsValidSurface) {
                return false;
            }

            // Compute globalPlaneNormal
            var nodeTransfo = nodeNearCursor.GlobalTransformation;
            var globalPlaneNormal = nodePlanarGeom.PlaneNormal;
            var globalPlaneD = nodePlanarGeom.PlaneD;

            if (nodeTransfo != null) {
                Plane.Transform(nodeTransfo, ref globalPlaneNormal, ref globalPlaneD);
            }

            // If the planes are (nearly) identical, exclude the node
            bool planesAreColinear = globalPlaneNormal.DotProduct(workingPlaneNormal) > 0.99;
            // Parallel and with the same offset means the same plane as the main working plane,
            // which already provides snap points.
            if (planesAreColinear && DoubleHelper.Equal(globalPlaneD, workingPlaneD, 1e-4)) {
                return false;
            }

            // If only hit test incoming faces, exclude node if it hits facing opposite to cam
            if (hitTestOnlyIncomingNormal && globalPlaneNormal.DotProduct(rayDirection) >= 0) {
                return false;
            }

            // Exclude nodes whose plane is colinear with the WP and lies behind it
            if (planesAreColinear) {
                // Test whether node intersection occurs on another plane, in front of the working plane
                var pi1 = Vector3.NaN;
                var pi2 = Vector3.NaN;
                var hitGlobalPlane = Plane.IntersectionPoint(globalPlaneNormal, globalPlaneD, rayStart, rayDirection, LineTypes.Line, 1e-4, ref pi1);
                var hitWPPlane = Plane.IntersectionPoint(workingPlaneNormal, workingPlaneD, rayStart, rayDirection, LineTypes.Line, 1e-4, ref pi2);

                // pi1 is the face plane hit and pi2 the main plane hit; a face farther from the
                // ray start than the main plane is behind it and is skipped.
                if (hitGlobalPlane && hitWPPlane && pi1.DistanceSquared(rayStart) > pi2.DistanceSquared(rayStart)) {
                    return false;
                }
            }

            // Exclude geometry that isn't hit (normal computation must be done before since we might need normal in case
            //  of HitTestOnlyIncomingNormal mode
            var intersectable = nodeNearCursor.Intersectable;
            if (intersectable == null || !intersectable.Intersects(rayStart, rayDirection, LineTypes.Line, 1e-6)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Constrains the displacement from the mouse-up point to its dominant axis in local space.
        /// If the normal is not axis-aligned, the displacement is first rotated so the normal maps
        /// onto its dominant axis, and rotated back afterwards. Example with no transforms and
        /// normal (0,0,1): d = (3,4,0) has norm 5 and dominant index 1, so d2 = (0,5,0), then
        /// Product is applied with the cosine between d and d2, here 0.8.
        /// </summary>
        private void AxisAlignCursorPosition(ITransformation<Vector3, double> localSpaceTransformation, Vector3 mouseUpCursorPositionInWorld, Vector3 cursorPositionNormal, ref Vector3 cursorPositionInWorld) {
            // Without a mouse-up point there is no origin to constrain from.
            if (mouseUpCursorPositionInWorld.IsNaN()) {
                return;
            }

            bool normalIsEmpty = cursorPositionNormal.IsZero || cursorPositionNormal.IsNaN();

            Vector3 d = cursorPositionInWorld - mouseUpCursorPositionInWorld;
            if (d.IsZero) {
                return; // we need to do nothing
            }

            var d2 = d;

            if (localSpaceTransformation != null) {
                var invLocalSpaceTransformation = localSpaceTransformation.Inverse;
                invLocalSpaceTransformation.TransformVector(ref d2);
                // The normal is brought into the same local space as the displacement so that the
                // rotation below matches.
                invLocalSpaceTransformation.TransformVector(ref cursorPositionNormal);
            }

            ITransformation<Vector3, double> normalToAxisRotationTransfo = null;

            if (!normalIsEmpty && !cursorPositionNormal.IsAxisAligned(1e-9)) {
                Vector3 axisParallelNormal = cursorPositionNormal;
                // The target axis gets +1 whatever the component's sign. Example: normal
                // (0.1,-0.9,0.2) has index 1 and maps to (0,1,0).
                int alignIdx = cursorPositionNormal.AbsMaxComponentIndex;
                for (int i = 0; i < 3; i++) {
                    if (i == alignIdx) {
                        axisParallelNormal[i] = 1;
                    }
                    else {
                        axisParallelNormal[i] = 0;
                    }
                }

                normalToAxisRotationTransfo = MatrixD3.Rotation(cursorPositionNormal, axisParallelNormal, Vector3.Zero);
                normalToAxisRotationTransfo.TransformVector(ref d2);
            }

            double norm = d2.Norm;
            int axisIndex = d2.AbsMaxComponentIndex;
            for (int i = 0; i < 3; i++) {
                if (i == axisIndex) {
                    // Keeps the dominant component's sign but gives it the full length of d2,
                    // zeroing the other components.
                    d2[i] = M.Sign(d2[i]) * norm;
                } else {
                    d2[i] = 0;
                }
            }

            if (!TypeHelper.IsNull(normalToAxisRotationTransfo)) {
                normalToAxisRotationTransfo.Inverse.TransformVector(ref d2);
            }

            if (localSpaceTransformation != null) {
                localSpaceTransformation.TransformVector(ref d2);
            }

            d2.Product(d.Normalized.DotProduct(d2.Normalized));
            cursorPositionInWorld = mouseUpCursorPositionInWorld + d2;
        }

        /// <summary>
        /// Detaches every temporary plane from the scene root when a scene manager exists, returns
        /// them all to the pool, and restores the main plane's visibility.
        /// </summary>
        void RemoveAllAddedWorkingPlanes() {
            if (Observable?.SceneManager != null) {
                foreach (var item in _addedWorkingPlanes) {
                    Observable.SceneManager.Root.Children.Remove(item);
                }
            }
            _tmpWorkPlanes.AddRange(_addedWorkingPlanes);
            _addedWorkingPlanes.Clear();

            EnsureMainWorkingPlaneVisibility();
        }

        /// <summary>
        /// Hides the main working plane while temporary planes are attached and shows it otherwise;
        /// it does nothing when there is no main plane.
        /// </summary>
        private void EnsureMainWorkingPlaneVisibility() {
            var mainWP = Observable?.WorkingPlane;
            if (mainWP == null) {
                return;
            }

            if (_addedWorkingPlanes.Count > 0) {
                mainWP.IsVisible = false;
            }
            else {
                mainWP.IsVisible = true;
            }
        }
    }
}
