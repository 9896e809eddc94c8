/*
 * Builds an extruded polygon interactively, in four states: Begin, Points, Height and End. Begin
 * places the edited node at the first confirmed point and seeds the outline with two vertices at
 * its origin; the last vertex then follows the cursor as a rubber-band point. In Points, each
 * confirm fixes that vertex, and a mouse-up or re-entry appends a copy to track the next one.
 * Confirming the previous vertex again ends the outline and moves to Height. Entering Height drops
 * the trailing copy and builds a working plane, and UpdateHeight measures the extrusion from the
 * cursor. _polygon, _plane and _flipped are shared across these handlers and reset on state
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Annotations;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    public class ExtrudedGeometryPointNodeFactory : GeometryNodeFactory<ExtrudedGeometryPoint>
    {
        /// <summary>
        /// Set when a point is confirmed on top of the last fixed vertex, so
        /// MoveStateForwardAfterPointConfirmed lets Points advance to Height.
        /// </summary>
        private bool _moveStateForward;

        /// <summary>
        /// Tracks whether the outline is currently flipped relative to its entered order, so
        /// leaving Height for Points can flip it back.
        /// </summary>
        private bool _flipped;

        /// <summary>
        /// Cached plane of the outline, built lazily by TryCreatePlane and cleared on Begin or when
        /// backing out leaves a near-zero area.
        /// </summary>
        private Plane _plane;

        /// <summary>
        /// The outline under construction, in the edited node's local space; it is also the base of
        /// the geometry returned by CreateGeometry.
        /// </summary>
        private Polygon _polygon;

        /// <summary>
        /// Reused by ProjectPointToPlane for intersection results, so each cursor move does not
        /// allocate a new list.
        /// </summary>
        [NotNull]
        private readonly List<PointIntersection<Vector3>> _intersectionsBuffer = new List<PointIntersection<Vector3>>();

        /// <summary>
        /// Outline middle in node space; UpdateHeight measures cursor offsets from it.
        /// </summary>
        private Vector3 _nonTransformedExtrusionOrigin;

        /// <summary>
        /// The same middle carried through the edited node's transformation, used to place the
        /// height working plane.
        /// </summary>
        private Vector3 _extrusionOrigin;

        public ExtrudedGeometryPointNodeFactory()
        {
        }

        public override string Name
        {
            get { return ResourceValue<string>.GetValue("ExtrudedGeometry") + "point"; }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Only editor inputs that apply to the current step are offered; End yields
                // nothing.
                if (StateMachine.State == BeginState)
                {
                    yield return ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(
                        EditorData<Vector3>.PositionProperty);
                }
                else if (StateMachine.State == PointsState)
                {
                    yield return ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(
                        EditorData<Vector3>.DistanceProperty);
                    yield return ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(
                        EditorData<Vector3>.PositionProperty);
                }
                else if (StateMachine.State == HeightState)
                {
                    yield return ObservableWithStateMachine<Vector3>.EditorDataProperty.SubProperty(
                        EditorData<Vector3>.HeightProperty);
                }
            }
        }

        public override string Id
        {
            get { return "ExtrudedGeometryPoint"; }
        }

        /// <summary>
        /// Forwards edits of the outline handles to the first observing factory that can edit the
        /// base outline, and returns its result. Only the first half of the nodes, the visible base
        /// handles, are handled; any other index, or no suitable factory, yields null.
        /// </summary>
        public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
            ITransformation<Vector3, double> inverseGlobalTransformation,
            ITransformation<Vector3, double> transformation,
            ExtrudedGeometryPoint geometry,
            List<ISceneNode<Vector3>> manipulationNodes,
            int changedNodeIndex)
        {
            var polygonFactory = Observable.Observers.OfType<IGeometryNodeFactory<Vector3>>()
                .FirstOrDefault(f => f.CanEditGeometry(geometry.Base));
            if (TypeHelper.IsNull(polygonFactory))
            {
                return null;
            }

            // Example with 8 nodes: indices 0 to 3 are base handles, so index 5 is ignored.
            if (changedNodeIndex < manipulationNodes.Count/2)
            {
                if (!geometry.Flipped)
                {
                    // When the geometry is not flipped, the base handles are reversed and the
                    // index mirrored: with 4 handles, index 1 becomes 4 - 1 - 1 = 2. When flipped,
                    // the list and index are passed on unchanged.
                    manipulationNodes = manipulationNodes.Take(manipulationNodes.Count/2).ToList();
                    manipulationNodes.Reverse();
                    changedNodeIndex = manipulationNodes.Count - 1 - changedNodeIndex;
                }

                // The geometry's own transformation is appended to the inverse so the delegate
                // receives coordinates in the base outline's space.
                if (geometry.HasTransformation)
                {
                    if (inverseGlobalTransformation != null)
                    {
                        inverseGlobalTransformation = inverseGlobalTransformation.Append(
                            geometry.Transformation.Inverse);
                    }
                    else
                    {
                        inverseGlobalTransformation = geometry.Transformation.Inverse;
                    }
                }

                return polygonFactory.UpdateManipulatedNodeGeometry(inverseGlobalTransformation, transformation,
                    geometry.Base, manipulationNodes, changedNodeIndex);
            }

            return null;
        }

        /// <summary>
        /// Adds two handles per outline vertex: a visible set for the base, then a hidden set of
        /// equal size. UpdateManipulatedNodeGeometry relies on that half split. Nothing is added
        /// without a template or a Polygon base.
        /// </summary>
        protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
            ExtrudedGeometryPoint geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            if (ManipulationNodeTemplate == null)
            {
                return;
            }

            var polygon = geometry.Base as Polygon;
            if (polygon == null)
            {
                return;
            }
            var pointsCount = polygon.Points.Count;
            for (var i = 0; i < pointsCount; i++)
            {
                manipulationNodes.Add(LorsaRa.Common.Helper.CloneOrDefault(ManipulationNodeTemplate));
            }

            for (var i = 0; i < pointsCount; i++)
            {
                var node = LorsaRa.Common.Helper.CloneOrDefault(ManipulationNodeTemplate);
                node.IsVisible = false;
                manipulationNodes.Add(node);
            }
        }

        protected override string[] CreateStates()
        {
            return new[] {BeginState, PointsState, HeightState, EndState};
        }

        /// <summary>
        /// Keeps the new outline in _polygon so every state handler edits the same instance the
        /// geometry holds.
        /// </summary>
        protected override ExtrudedGeometryPoint CreateGeometry()
        {
            _polygon = new Polygon();
            return new ExtrudedGeometryPoint(_polygon, 0);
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
                // Without a seeded first vertex there is no rubber-band point to move, so the step
                // is undone.
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }

                if (!EditorData.IsPositionFixed)
                {
                    var point = CursorPositionInEditedNodeSpace();
                    // Once three vertices are fixed, the cursor point is pulled onto the outline's
                    // plane so the outline stays planar.
                    point = ProjectPointToPlane(point);

                    _polygon.Points[_polygon.Points.Count - 1] = point;
                    EditorData.SetPosition(point);
                }
            }
            else if (StateMachine.State == HeightState)
            {
                UpdateHeight();
            }
        }

        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);

            // The first point becomes the node's translation, so vertices are stored relative to
            // it; the two zero vertices are the fixed first vertex and the moving one.
            if (StateMachine.State == BeginState)
            {
                _polygon.Points.Clear();

                EditedNode.Transformation = MatrixD3.Translation(point);

                _polygon.Points.Add(Vector3.Zero);
                _polygon.Points.Add(Vector3.Zero);
                return;
            }
            if (StateMachine.State == PointsState)
            {
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }

                var newPoint = point;

                if (IsPointValid(newPoint))
                {
                    // Points[Count - 2] is the last fixed vertex; confirming the same position
                    // again finishes the outline instead of adding a zero-length edge.
                    if (_polygon.Points[_polygon.Points.Count - 2] == newPoint)
                    {
                        _moveStateForward = true;
                    }
                    else
                    {
                        _polygon.Points[_polygon.Points.Count - 1] = newPoint;
                        // Clears typed distance or position so the next vertex starts
                        // unconstrained.
                        EditorData.Reset();
                    }
                }
                return;
            }
            if (StateMachine.State == HeightState)
            {
                UpdateHeight();
            }
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // Going back from Height undoes its setup: working plane removed, height zeroed, any
            // flip reverted, and a rubber-band copy of the last vertex restored.
            if (oldState == HeightState)
            {
                Helper.RemoveHeightExtrusionWorkingPlane(this);

                if (newState == PointsState)
                {
                    EditedGeometry.Height = 0;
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
                // Entering Points with an empty outline skips straight ahead.
                if (_polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateForward();
                }
            }
            else if (newState == HeightState)
            {
                if (_polygon.Points.Count > 0)
                {
                    // Drops the rubber-band copy, which duplicates the last fixed vertex once the
                    // outline is finished.
                    _polygon.Points.RemoveAt(_polygon.Points.Count - 1);
                }
                _nonTransformedExtrusionOrigin = _extrusionOrigin = _polygon.Middle;

                // The outline is flipped when its normal faces away from the viewer, so dragging
                // toward the viewer gives a positive height.
                if (!FaceToCamera())
                {
                    _flipped = !_flipped;
                    _polygon.Flip();
                }

                var normal = _polygon.PlaneNormal;

                // Origin and normal are taken into the parent space before building the working
                // plane; the untransformed origin stays for UpdateHeight.
                if (EditedNode.Transformation != null)
                {
                    EditedNode.Transformation.TransformPoint(ref _extrusionOrigin);
                    EditedNode.Transformation.TransformVector(ref normal);
                }

                Helper.PrepareHeightExtrusionWorkingPlane(this, _extrusionOrigin, normal);
            }
            base.OnStateChanged(oldState, newState);
        }

        /// <summary>
        /// The working plane is also removed when the factory stops observing the host, not only
        /// when leaving Height.
        /// </summary>
        protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
        {
            Helper.RemoveHeightExtrusionWorkingPlane(this);
            base.DoUnsubscribe(observable);
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[]
            {
                new FactoryMode(
                    "PrismPoint",
                    Name,
                    null)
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
            // Every state except Points advances on each confirm; Points waits for the finishing
            // confirm.
            return StateMachine.State != PointsState || _moveStateForward;
        }

        public override void OnEnter()
        {
            // The state before base handling is kept so a fresh rubber-band vertex is added only
            // after confirming a vertex within Points. A Begin confirm already seeded one.
            var oldState = StateMachine.State;
            base.OnEnter();
            if (oldState != BeginState)
            {
                if (StateMachine.State == PointsState)
                {
                    if (IsEnabled)
                    {
                        _polygon.Points.Add(_polygon.Points.Last());
                    }
                }
            }
        }

        /// <summary>
        /// Outside Height, Back removes the newest vertex, or the first one while _flipped is set.
        /// With two or fewer vertices before removal, the outline is cleared and the state steps
        /// back.
        /// </summary>
        public override void OnBack()
        {
            if (StateMachine.State == HeightState)
            {
                base.OnBack();
            }
            else
            {
                var pointsCount = _polygon.Points.Count;
                if (pointsCount > 0)
                {
                    if (_flipped)
                    {
                        _polygon.Points.RemoveAt(0);
                    }
                    else
                    {
                        _polygon.Points.RemoveAt(_polygon.Points.Count - 1);
                    }
                    // A near-zero area means the remaining vertices no longer define a plane, so
                    // the cached one is dropped and rebuilt later.
                    if (_polygon.Area < 1e-6)
                    {
                        _plane = null;
                    }
                }

                if (pointsCount <= 2)
                {
                    _polygon.Points.Clear();
                    base.OnBack();
                }
            }
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
            ExtrudedGeometryPoint geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            var polygon = geometry.Base as Polygon;
            if (polygon == null)
            {
                return false;
            }
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, polygon.Points);
        }

        /// <summary>
        /// Besides the base checks, an outline whose segments intersect within 1e-12 is rejected.
        /// </summary>
        protected override bool IsNodeValid(ISceneNode<Vector3> sceneNode)
        {
            if (!base.IsNodeValid(sceneNode))
            {
                return false;
            }

            return !_polygon.Points.SegmentsIntersects(true, 1e-12);
        }

        /// <summary>
        /// Same rubber-band rule as OnEnter, applied after the mouse-up handling in the base class.
        /// </summary>
        protected override void OnSceneEditorLeftMouseUp()
        {
            var oldState = StateMachine.State;
            base.OnSceneEditorLeftMouseUp();
            if (oldState != BeginState)
            {
                if (StateMachine.State == PointsState)
                {
                    if (IsEnabled)
                    {
                        _polygon.Points.Add(_polygon.Points.Last());
                    }
                }
            }
        }

        /// <summary>
        /// Maps the outline normal through the node's global transformation and the viewer's
        /// world-to-viewport transform; a negative third component counts as facing the camera.
        /// </summary>
        private bool FaceToCamera()
        {
            var planeNormal = _polygon.PlaneNormal;
            var geometryGlobalTransformation = EditedNode.GlobalTransformation;
            if (geometryGlobalTransformation != null)
            {
                geometryGlobalTransformation.TransformVector(ref planeNormal);
            }
            Observable.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformVector(
                ref planeNormal);
            return (planeNormal.X3 < 0);
        }

        private void UpdateHeight()
        {
            // A typed height is made non-negative, so entering -2 gives a height of 2 without
            // flipping.
            if (EditorData.IsHeightFixed)
            {
                var height = EditorData.Height;
                height = System.Math.Abs(height);
                EditedGeometry.Height = height;
                EditorData.SetHeight(height);
            }
            else
            {
                // A dragged height is the distance from the cursor to the untransformed outline
                // middle, measured along the outline normal, so it is negative on the other side.
                var vec = CursorPositionInEditedNodeSpace() - _nonTransformedExtrusionOrigin;
                if (!vec.IsZero)
                {
                    var planeNormal = _polygon.PlaneNormal;
                    // Projection onto the normal: offset (0,0,3) with normal (0,0,2) gives 3 * 2 /
                    // 2 = 3.
                    var height = vec.DotProduct(planeNormal) / planeNormal.Norm;
                    // Changes within 1e-12 of the current height are ignored, so repeated cursor
                    // events do not reset the data.
                    if (!DoubleHelper.Equal(height, EditedGeometry.Height,
                        1e-12))
                    {
                        // Crossing to the other side clamps the height to 0, flips the outline so
                        // its normal points toward the cursor, and rebuilds the working plane with
                        // the new normal. Further dragging then gives positive heights.
                        if (height <= 1e-12)
                        {
                            height = 0;
                            _polygon.Flip();
                            _flipped = !_flipped;

                            Helper.RemoveHeightExtrusionWorkingPlane(this);

                            var normal = _polygon.PlaneNormal;

                            var editedNodeGlobalTransformation = EditedNode.Transformation;
                            if (editedNodeGlobalTransformation != null)
                            {
                                editedNodeGlobalTransformation.TransformVector(ref normal);
                            }

                            Helper.PrepareHeightExtrusionWorkingPlane(this, _extrusionOrigin,
                                normal);
                        }
                        EditedGeometry.Height = height;
                        EditorData.SetHeight(height);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cursor point unchanged until three vertices are fixed (four with the
        /// rubber-band point), when no plane exists, or when the cursor normal is almost parallel
        /// to the plane normal.
        /// </summary>
        private Vector3 ProjectPointToPlane(Vector3 point)
        {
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

            var cursorPositionNormal = Observable.CursorPositionNormal;

            var vector = cursorPositionNormal.CrossProduct(_plane.Normal);
            if (vector.NormSquared > 1e-6)
            {
                // This direction is perpendicular to the cursor normal and lies in the span of
                // both normals; the point is slid along it until it meets the plane.
                var normal = vector.CrossProduct(cursorPositionNormal);

                _intersectionsBuffer.Clear();
                _plane.CreateIntersectable(null).IntersectionPoints(_intersectionsBuffer, point, normal, LineTypes.Line, 0);
                return _intersectionsBuffer.First().Point;
            }
            return point;
        }

        /// <summary>
        /// A confirmed point is accepted when the outline has no plane yet or the point lies within
        /// 1e-6 of it.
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
            return System.Math.Abs(Plane.PointDistance(_plane.Normal, _plane.D, point)) <= 1e-6;
        }

        /// <summary>
        /// A plane is built only from an outline with area above 1e-6, since collinear vertices
        /// give no usable normal.
        /// </summary>
        private void TryCreatePlane()
        {
            if (!TypeHelper.IsNull(_polygon) && _polygon.Area > 1e-6)
            {
                _plane = new Plane(_polygon.PlaneNormal, _polygon.PlaneD);
            }
        }
    }
}
