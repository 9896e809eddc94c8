/*
 * Builds an extruded prism shape interactively and edits existing ones through handles. A state
 * machine drives creation: the user places a first point, then further outline points, then drags
 * out a height. PointMoved previews the current step, PointConfirmed commits it, and
 * OnStateChanged reshapes the polygon when the state changes. In PointsState the polygon keeps a
 * trailing vertex that follows the cursor; entering PointsState adds it and entering HeightState
 * removes it. Editing the outline is handed to whichever observing factory can edit the base, and
 * this class adds a final handle for the height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data.Attributes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    [DataExportable(Identifier = "ExtrudedGeometryVector")]
    [DataImportable]
    public class ExtrudedGeometryVectorNodeFactory : GeometryNodeFactory<ExtrudedGeometryVector>
    {
        /// <summary>
        /// Set when a confirmed point repeats the previous fixed vertex, which is the signal to
        /// leave PointsState; cleared on entering BeginState and on returning from HeightState.
        /// </summary>
        private bool _moveStateForward;
        /// <summary>
        /// Tracks whether the polygon's winding is currently reversed, toggled with every Flip, so
        /// that returning from HeightState can flip it back.
        /// </summary>
        private bool _flipped;
        /// <summary>
        /// Plane of the outline, created only once the polygon has area above 1e-6 and used to keep
        /// later points coplanar; null until then, and reset when removing points makes the area
        /// too small.
        /// </summary>
        private Plane _plane;
        private Polygon _polygon;
        /// <summary>
        /// Extrusion origin in edited-node local space, used to measure the height;
        /// _extrusionOrigin is the same point after the node transformation and positions the
        /// working plane.
        /// </summary>
        private Vector3 _nonTransformedExtrusionOrigin;
        private Vector3 _extrusionOrigin;
        /// <summary>
        /// Reused for every plane intersection query and cleared before each one.
        /// </summary>
        private List<PointIntersection<Vector3>> _intersectionsBuffer = new List<PointIntersection<Vector3>>();

        public override string Name
        {
            get { return ResourceValue<string>.GetValue("ExtrudedGeometry"); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // The exposed editor properties depend on the state: position while placing a
                // point, distance and position while drawing the outline, height while extruding.
                if (StateMachine.State == BeginState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty, null);
                }
                else if (StateMachine.State == PointsState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector3>.DistanceProperty, null);
                    yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty, null);
                }
                else if (StateMachine.State == HeightState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector3>.HeightProperty, null);
                }
                else if (StateMachine.State == AddPointState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty, null);
                }
            }
        }
        
        public override string Id
        {
            get { return "ExtrudedGeometryVector"; }
        }

        public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(ITransformation<Vector3, double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation, ExtrudedGeometryVector geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
        {
            // The first observer that can edit the base does the work for outline handles; without
            // one nothing can be updated and null is returned.
            var baseRelatedGeometryFactory = Observable.Observers.OfType<IGeometryNodeFactory<Vector3>>().FirstOrDefault(f => f.CanEditGeometry(geometry.Base));
            if (baseRelatedGeometryFactory == null)
            {
                return null;
            }

            // CreateManipulationNodes appends the height handle last, so every earlier index
            // belongs to the base outline and is forwarded.
            if (changedNodeIndex < manipulationNodes.Count - 1)
            {
                // The base's own offset is folded into both transformations, or used alone when
                // they are null, so the base factory works in base-local coordinates.
                var baseTransformation = GetBaseTransformation(geometry);
                if (inverseGlobalTransformation != null)
                {
                    inverseGlobalTransformation = inverseGlobalTransformation.Append(baseTransformation.Inverse);
                }
                else
                {
                    inverseGlobalTransformation = baseTransformation.Inverse;
                }
                if (transformation != null)
                {
                    transformation = transformation.Append(baseTransformation);
                }
                else
                {
                    transformation = baseTransformation;
                }

                return baseRelatedGeometryFactory.UpdateManipulatedNodeGeometry(inverseGlobalTransformation, transformation, geometry.Base, manipulationNodes, changedNodeIndex);
            }

            // Height handle: the new height is the distance from the handle's world position to
            // the bottom-face middle. For example, a middle at (0,0,0) and a handle at (0,0,3)
            // give height 3. Distance is never negative, so the height stays non-negative.
            var manipulationNodePosition = manipulationNodes[changedNodeIndex].GlobalTransformation.ToMatrixD3().Offset;
            var origin = geometry.Bottom.Middle;
            if (inverseGlobalTransformation != null)
            {
                // The origin is mapped to world space by inverting the inverse transformation; if
                // that inverse is null it stays in local coordinates.
                inverseGlobalTransformation.Inverse?.TransformPoint(ref origin);
            }

            geometry.Height = manipulationNodePosition.Distance(origin);
            return null;
        }

        public override void OnEnter()
        {
            // The state is captured before base.OnEnter so that only a move into PointsState from
            // another state appends a new moving vertex. From BeginState, PointConfirmed has
            // already added both vertices.
            var oldState = StateMachine.State;
            base.OnEnter();
            if (oldState != BeginState && StateMachine.State == PointsState && IsEnabled)
            {
                _polygon.Points.Add(_polygon.Points.Last());
            }
        }
        
        public override void OnBack()
        {
            // Stepping back out of the height step is left entirely to the base.
            if (StateMachine.State == HeightState)
            {
                base.OnBack();
                return;
            }
            var count = _polygon.Points.Count;
            if (count > 0)
            {
                // While _flipped is set the first vertex is removed, otherwise the last one.
                if (_flipped)
                {
                    _polygon.Points.RemoveAt(0);
                }
                else
                {
                    _polygon.Points.RemoveAt(_polygon.Points.Count - 1);
                }
                // A shrunken outline may no longer define a plane, so it is dropped and rebuilt
                // later by TryCreatePlane.
                if (_polygon.Area < 1e-6)
                {
                    _plane = null;
                }
            }
            // With two or fewer vertices before removal only the first point and the moving vertex
            // were left, so the outline is cleared and the base steps back.
            if (count <= 2)
            {
                _polygon.Points.Clear();
                base.OnBack();
            }
        }

        public override bool OnCanFinish()
        {
            // While drawing, finishing is allowed only when the base currently forms a valid
            // surface.
            if (StateMachine.State == PointsState)
            {
                var surface = ((ExtrudedGeometry)EditedGeometry)?.Base;
                return surface != null && surface.IsValidSurface;
            }
            return base.OnCanFinish();
        }

        protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, ExtrudedGeometryVector geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            // Handles are created only when both a base factory and a template exist. The base
            // factory makes the outline handles, and one cloned handle for the height is appended
            // last.
            var baseRelatedGeometryFactory = Observable.Observers.OfType<IGeometryNodeFactory<Vector3>>().FirstOrDefault(f => f.CanEditGeometry(geometry.Base));
            if (baseRelatedGeometryFactory == null || ManipulationNodeTemplate == null)
            {
                return;
            }

            baseRelatedGeometryFactory.CreateManipulationNodes(globalTransformation, geometry.Bottom, manipulationNodes);
            manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault(null));
        }

        protected override string[] CreateStates()
        {
            // This order defines forward and backward moves; AddPointState is not part of it and
            // is entered only through SetStateMachineToAddPoint.
            return new[] { BeginState, PointsState, HeightState, EndState };
        }
        
        protected override ExtrudedGeometryVector CreateGeometry()
        {
            // A fresh polygon is created for each new shape, starting with zero height.
            _polygon = new Polygon();
            return new ExtrudedGeometryVector(_polygon, 0d, false);
        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var position = CursorPositionRelativeToCreatedNode();
                    EditorData.SetPosition(position);
                }
            }
            else if (StateMachine.State == PointsState)
            {
                // PointsState cannot work without vertices, so it steps back instead of editing.
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }
                if (!EditorData.IsPositionFixed)
                {
                    // The moving last vertex follows the cursor in node space, projected onto the
                    // outline plane once one exists.
                    var position = CursorPositionInEditedNodeSpace();
                    position = ProjectPointToPlane(position);
                    _polygon.Points[_polygon.Points.Count - 1] = position;
                    EditorData.SetPosition(position);
                }
            }
            else if (StateMachine.State == HeightState)
            {
                UpdateHeight();
            }
            else if (StateMachine.State == AddPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var position = CursorPositionRelativeToCreatedNode();
                    EditorData.SetPosition(position);
                }

                // In AddPointState the preview handle for the new vertex is repositioned on every
                // move.
                SetupNewPointManipulationNode(_polygon.Points, true);
            }
        }

        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);
            // The node is moved to the clicked point, so the outline starts at the local origin
            // with two zero vertices: the first fixed point and the moving one.
            if (StateMachine.State == BeginState)
            {
                _polygon.Points.Clear();
                EditedNode.Transformation = MatrixD3.Translation(point);
                _polygon.Points.Add(Vector3.Zero);
                _polygon.Points.Add(Vector3.Zero);
            }
            else if (StateMachine.State == PointsState)
            {
                // Points that fail IsPointValid are ignored and the state stays unchanged.
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }

                var newPoint = point;
                if (IsPointValid(newPoint))
                {
                    // Clicking the same place twice ends the outline. Example: with [A, B, B]
                    // after confirming B, clicking B again finds Points[Count-2] equal to B and
                    // sets _moveStateForward instead of replacing the vertex.
                    if (_polygon.Points[_polygon.Points.Count - 2] != newPoint)
                    {
                        _polygon.Points[_polygon.Points.Count - 1] = newPoint;
                        EditorData.Reset();
                    }
                    else
                    {
                        _moveStateForward = true;
                    }
                }
            }
            else if (StateMachine.State == HeightState)
            {
                UpdateHeight();
            }
            else if (StateMachine.State == AddPointState)
            {
                AddNewPointToList(_polygon.Points);
            }
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // Leaving the height step always removes the working plane. Going back to PointsState
            // also zeroes the height, restores the drawn winding and re-adds the moving vertex.
            if (oldState == HeightState)
            {
                this.RemoveHeightExtrusionWorkingPlane();
                
                if (newState == PointsState)
                {
                    EditedGeometry.Height = 0d;
                    _moveStateForward = false;
                    if (_flipped)
                    {
                        _polygon.Flip();
                        _flipped = false;
                    }

                    if (_polygon.Points.Count > 0)
                    {
                        _polygon.Points.Add(_polygon.Points.Last());
                    }
                }
            }

            if (newState == BeginState)
            {
                _moveStateForward = false;
                _flipped = false;
                _plane = null;
            }
            else if (newState == PointsState)
            {
                // PointsState with no points cannot take input, so the state machine goes back at
                // once.
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                }
            }
            else if (newState == HeightState)
            {
                // The moving vertex is removed, and the last fixed vertex becomes the extrusion
                // origin.
                if (_polygon.Points.Count > 0)
                {
                    _polygon.Points.RemoveAt(_polygon.Points.Count - 1);
                }
                _nonTransformedExtrusionOrigin = _extrusionOrigin = _polygon.Points.Last();
                // The polygon is flipped when the normal's viewport third component is not
                // negative, so the extrusion normal is chosen relative to the current view.
                if (!FaceToCamera())
                {
                    _flipped = !_flipped;
                    _polygon.Flip();
                }

                var normal = _polygon.PlaneNormal;
                // Origin and normal are transformed together by the node transformation before the
                // working plane is built.
                EditedNode.Transformation?.TransformLine(ref _extrusionOrigin, ref normal);
                this.PrepareHeightExtrusionWorkingPlane(_extrusionOrigin, normal);
            }
            
            // The base runs last so it sees the polygon already adjusted.
            base.OnStateChanged(oldState, newState);
        }

        protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
        {
            // The working plane is removed before detaching so it is not left in the host.
            this.RemoveHeightExtrusionWorkingPlane();
            base.DoUnsubscribe(observable);
        }
        
        protected override FactoryMode[] CreateFactoryModes()
        {
            return new []
            {
                new FactoryMode("Prism", Name, null)
            };
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            if (state == PointsState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmNextPoint");
            }
            if (state == HeightState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmHeight");
            }
            return null;
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // Every confirmation advances the state except in PointsState, where only the
            // repeated-point click does.
            return StateMachine.State != PointsState || _moveStateForward;
        }

        protected override bool RemovePoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode)
        {
            // The handle's world position is its local origin under its global transformation. It
            // is then mapped into the node's local space and matched against base vertices from
            // last to first with a 1e-9 tolerance; only the first match is removed.
            var point = Vector3.Zero;
            manipulationNode.GlobalTransformation?.TransformPoint(ref point);
            var polyline = (nodeData.Geometry as ExtrudedGeometryVector).Base as PolylineBase;
            if (polyline == null)
            {
                return false;
            }
            nodeData.SceneNode.InverseGlobalTransformation?.TransformPoint(ref point);
            for (var i = polyline.Points.Count - 1; i >= 0; i--)
            {
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(polyline.Points[i], point, 1e-9))
                {
                    polyline.Points.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        protected override bool AddPoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode, object parameter)
        {
            // Adding points is supported only for polygon bases; any other base returns false.
            _polygon = (nodeData.Geometry as ExtrudedGeometryVector)?.Base as Polygon;
            if (_polygon == null)
            {
                return false;
            }

            EditedNode = nodeData.SceneNode;
            SetStateMachineToAddPoint(AddPointState);
            IsEnabled = true;
            // The plane is built from the polygon and moved into world space by the node's global
            // transformation, if there is one.
            _plane = new Plane(_polygon.PlaneNormal, _polygon.PlaneD);
            if (nodeData.SceneNode.GlobalTransformation != null)
            {
                _plane.Transform(nodeData.SceneNode.GlobalTransformation);
            }
            return true;
        }

        protected override bool IsNodeValid(ISceneNode<Vector3> sceneNode)
        {
            if (!base.IsNodeValid(sceneNode))
            {
                return false;
            }

            // Beyond the base checks, the outline is rejected when any of its segments intersect,
            // within a 1e-12 tolerance.
            return !_polygon.Points.SegmentsIntersects(true, 1e-12);
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation, ExtrudedGeometryVector geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            var baseRelatedGeometryFactory = Observable.Observers.OfType<IGeometryNodeFactory<Vector3>>().FirstOrDefault(f => f.CanEditGeometry(geometry.Base));
            if (baseRelatedGeometryFactory == null)
            {
                return false;
            }

            var gt = globalTransformation;
            var t = GetBaseTransformation(geometry);
            // The base offset is combined with the global transformation, or used alone when that
            // is null.
            gt = gt?.Prepend(t) ?? t;

            // Every node but the last goes to the base factory; the last is the height handle.
            var nodesToUpdate = manipulationNodes.Take(manipulationNodes.Count - 1).ToList();
            var res = baseRelatedGeometryFactory.UpdateManipulationNodes(gt, geometry.Base, nodesToUpdate);
            if (res)
            {
                // The height handle sits at the top-face middle, and its movement is constrained
                // along the top normal in world space.
                var topMiddle = geometry.Top.Middle;
                globalTransformation?.TransformPoint(ref topMiddle);
                var newNode = manipulationNodes.Last();
                newNode.Transformation = MatrixD3.Translation(topMiddle);
                var planeNormal = geometry.Top.PlaneNormal;
                globalTransformation?.TransformVector(ref planeNormal);
                newNode.SetValue(LorsaRa.Modelling.Scene.Nodes.Helper.ManipulationPointMoveConstraintD3Property, planeNormal);
            }
            return res;
        }
        
        /// <summary>
        /// For bidirectional shapes the base is shifted back by half the extrusion vector. For
        /// example, a vector of (0,0,4) adds a translation of (0,0,-2).
        /// </summary>
        public static ITransformation<Vector3, double> GetBaseTransformation(ExtrudedGeometryVector geometry)
        {
            var res = geometry.Transformation.ToMatrixD3();
            if (geometry.Bidirectional)
            {
                res.Append(MatrixD3.Translation(geometry.ExtrusionVector / -2d));
            }

            return res;
        }

        /// <summary>
        /// The geometry transformation is combined with a rotation built from the bottom plane
        /// normal, followed by a translation of PlaneD along the third axis.
        /// </summary>
        public static ITransformation<Vector3, double> GetBaseTransformation2(ExtrudedGeometryVector geometry)
        {
            var res = geometry.Transformation.ToMatrixD3();
            var planeNormal = geometry.Bottom.PlaneNormal;
            var planeD = geometry.Bottom.PlaneD;
            var t = MatrixD3.RotationFromE2(planeNormal);
            t.Translate(new Vector3(0d, 0d, planeD));
            res.Append(t);
            return res;
        }

        protected override void OnSceneEditorLeftMouseUp()
        {
            // This mirrors OnEnter: entering PointsState on mouse-up from a state other than
            // BeginState appends a moving vertex.
            var oldState = StateMachine.State;
            base.OnSceneEditorLeftMouseUp();
            if (oldState != BeginState && StateMachine.State == PointsState && IsEnabled)
            {
                _polygon.Points.Add(_polygon.Points.Last());
            }
        }

        /// <summary>
        /// The outline normal is taken to world space and then to viewport space; true when its
        /// third component is negative.
        /// </summary>
        private bool FaceToCamera()
        {
            var normal = _polygon.PlaneNormal;
            EditedNode.GlobalTransformation?.TransformVector(ref normal);
            Observable.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformVector(ref normal);
            return normal.X3 < 0d;
        }

        private void UpdateHeight()
        {
            // A typed height is used as its absolute value, so an entry of -2 becomes 2 and is
            // written back to the editor.
            double actualHeight;
            if (EditorData.IsHeightFixed)
            {
                actualHeight = EditorData.Height;
                actualHeight = System.Math.Abs(actualHeight);
                EditedGeometry.Height = actualHeight;
                EditorData.SetHeight(actualHeight);
                return;
            }

            // Height is the distance from the cursor to the extrusion origin along the outline
            // normal, in edited-node space, so it is negative on the other side.
            var height = CursorPositionInEditedNodeSpace() - _nonTransformedExtrusionOrigin;
            if (!height.IsZero)
            {
                var planeNormal = _polygon.PlaneNormal;
                // The offset is projected onto the normal. Example: normal (0,0,2) and offset
                // (1,0,3) give a dot product of 6, divided by norm 2, so the height is 3.
                var norm = height.DotProduct(planeNormal) / planeNormal.Norm;
                if (!norm.Equal(EditedGeometry.Height, 1e-12d))
                {
                    // If the cursor crosses to the other side, the height is clamped to zero and
                    // the polygon flipped. The working plane is rebuilt with the new normal, so
                    // later moves measure positive heights on that side.
                    if (norm <= 1e-12)
                    {
                        norm = 0d;
                        _polygon.Flip();
                        _flipped = !_flipped;
                        this.RemoveHeightExtrusionWorkingPlane();
                        var normal = _polygon.PlaneNormal;
                        EditedNode.Transformation?.TransformVector(ref normal);
                        this.PrepareHeightExtrusionWorkingPlane(_extrusionOrigin, normal);
                    }

                    EditedGeometry.Height = norm;
                    EditorData.SetHeight(norm);
                }
            }
        }

        private Vector3 ProjectPointToPlane(Vector3 point)
        {
            // With three or fewer vertices, counting the moving one, no plane is used yet.
            if (_polygon.Points.Count <= 3)
            {
                return point;
            }

            if (TypeHelper.IsNull(_plane))
            {
                TryCreatePlane();
            }

            if (TypeHelper.IsNull(_plane))
            {
                return point;
            }

            // Direction = (c × n) × c, which is the part of the plane normal perpendicular to the
            // cursor ray c. The point moves along that line onto the plane. If the ray is nearly
            // parallel to the normal (squared norm ≤ 1e-6), the point is returned unchanged.
            var cursorDir = Observable.CursorPositionNormal;
            var normal = cursorDir.CrossProduct(_plane.Normal);
            if (normal.NormSquared > 1e-6)
            {
                var direction = normal.CrossProduct(cursorDir);
                _intersectionsBuffer.Clear();
                _plane.CreateIntersectable(null).IntersectionPoints(_intersectionsBuffer, point, direction, LineTypes.Line, 0);
                return _intersectionsBuffer.First().Point;
            }

            return point;
        }

        /// <summary>
        /// The same thresholds as ProjectPointToPlane apply: points are accepted until a plane
        /// exists, then only if they lie within 1e-6 of it.
        /// </summary>
        private bool IsPointValid(Vector3 point)
        {
            if (_polygon.Points.Count <= 3)
            {
                return true;
            }

            if (TypeHelper.IsNull(_plane))
            {
                TryCreatePlane();
            }

            if (TypeHelper.IsNull(_plane))
            {
                return true;
            }

            var distance = Plane.PointDistance(_plane.Normal, _plane.D, point);
            return System.Math.Abs(distance) <= 1e-6;
        }

        private void TryCreatePlane()
        {
            // Degenerate outlines with area of 1e-6 or less leave _plane null.
            if (!TypeHelper.IsNull(_polygon) && _polygon.Area > 1e-6)
            {
                _plane = new Plane(_polygon.PlaneNormal, _polygon.PlaneD);
            }
        }
    }
}
