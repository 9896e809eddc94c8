/*
 * Builds polylines interactively through a state machine. The first confirmed point sets the
 * node's translation and seeds two local points at the origin. After that, cursor moves rewrite
 * the last point, and OnEnter or a mouse release appends a duplicate of it, which then follows the
 * cursor. Confirming the same spot twice, or reaching the end state without a new point node,
 * drops the trailing cursor-following point. Existing polylines are edited through manipulation
 * nodes matched to points by index. Points are inserted through AddPointState and removed by a
 * position search.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    /// <summary>
    /// Node builder for polylines.
    /// </summary>
    public class PolylineNodeFactory : GeometryNodeFactory<Polyline>
    {
        public PolylineNodeFactory()
        {
        }

        /// <inheritdoc />
        public override string Name => ResourceValue<string>.GetValue("Polyline");

        /// <inheritdoc />
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // The offered editor properties depend on the state: only a position while placing
                // the first point or an added point, and a distance plus a position while
                // appending further points.
                if (StateMachine.State == BeginState)
                {
                    yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
                else if (StateMachine.State == PointsState)
                {
                    yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector2>.DistanceProperty, null);
                    yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
                else if (StateMachine.State == AddPointState)
                {
                    yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        /// <inheritdoc />
        public override string Id => "Polyline";

        /// <inheritdoc />
        public override ITransformation<Vector2, double>? UpdateManipulatedNodeGeometry(
            ITransformation<Vector2, double>? inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Polyline geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            // The handle's origin in global space is mapped back into the polyline's local space,
            // so the point at the same index follows the handle. Indices line up because
            // CreateManipulationNodes makes one handle per point.
            var pos = manipulationNodes[changedNodeIndex].GlobalTransformation!.TransformPoint(Vector2.Zero);
            inverseGlobalTransformation?.TransformPoint(ref pos);
            geometry.Points[changedNodeIndex] = pos;
            // No transformation is returned; only the geometry is changed here.
            return null;
        }

        /// <inheritdoc />
        public override void OnEnter()
        {
            // The state from before base.OnEnter decides below whether a new cursor-following
            // point is started.
            var oldState = StateMachine.State;
            base.OnEnter();

            if (oldState == PointsState && IsEnabled && EditedGeometry.Points.Count > 0)
            {
                // Duplicating the last point gives the next segment a point for PointMoved to
                // drag, so [a, b] becomes [a, b, b].
                EditedGeometry.Points.Add(EditedGeometry.Points.Last());
            }
        }

        /// <inheritdoc />
        public override void OnBack()
        {
            // Removing the last point undoes one step, for example [a, b, c] becomes [a, b].
            var count = EditedGeometry.Points.Count;

            if (count > 0)
            {
                EditedGeometry.Points.RemoveAt(count - 1);
            }

            // With two or fewer points, at most the first confirmed point would be left without a
            // segment, so the list is emptied and base.OnBack handles the step back.
            if (count <= 2)
            {
                // 1 confirmed point + 1 point-following-cursor -> remove both points
                EditedGeometry.Points.Clear();
                base.OnBack();
            }
        }

        /// <inheritdoc />
        protected override void CreateManipulationNodes(ITransformation<Vector2, double>? globalTransformation,
            Polyline geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // Without a template no handles are created and the list stays as it was.
            if (ManipulationNodeTemplate == null)
            {
                return;
            }

            for (int i = 0; i < geometry.Points.Count; i++)
            {
                manipulationNodes.Add(
                    ManipulationNodeTemplate.CloneOrDefault(default(ISceneNode<Vector2>)));
            }
        }

        /// <inheritdoc />
        protected override string[] CreateStates()
        {
            // AddPointState is not listed here; it is entered only through
            // SetStateMachineToAddPoint in AddPoint.
            return new string[] { BeginState, PointsState, EndState };
        }

        /// <inheritdoc />
        protected override Polyline CreateGeometry()
        {
            return new Polyline();
        }

        /// <inheritdoc />
        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                // A fixed position, for example one set through an editor property, is not
                // overwritten by the cursor.
                if (!this.EditorData.IsPositionFixed)
                {
                    var pos = CursorPositionRelativeToCreatedNode();
                    this.EditorData.SetPosition(pos);
                }
            }
            else if (StateMachine.State == PointsState)
            {
                var geometry = EditedGeometry;
                var count = geometry.Points.Count;

                // With no points, for example after OnBack cleared them, the machine steps back
                // instead of writing to index -1.
                if (count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }

                if (!this.EditorData.IsPositionFixed)
                {
                    var pos = CursorPositionRelativeToCreatedNode();
                    this.EditorData.SetPosition(pos);
                    // EditorData keeps the position as computed, while the stored point is also
                    // mapped through the node's inverse transformation into the same space as the
                    // other points.
                    var invTrafo = EditedNode.InverseTransformation;
                    invTrafo?.TransformPoint(ref pos);
                    geometry.Points[count - 1] = pos;
                }
            }
            else if (StateMachine.State == AddPointState)
            {
                SetupNewPointManipulationNode(EditedGeometry.Points, true);

                if (!this.EditorData.IsPositionFixed)
                {
                    var pos = CursorPositionRelativeToCreatedNode();
                    this.EditorData.SetPosition(pos);
                }
            }
        }

        /// <inheritdoc />
        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // Returning false in PointsState keeps the machine there, so several points can be
            // confirmed one after another; other states advance as usual.
            return StateMachine.State != PointsState;
        }

        /// <inheritdoc />
        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                // start position is confirmed, from now on
                // we will just move / update the last point
                EditedGeometry.Points.Clear();
                // The node is translated to the first point, so that point becomes the local
                // origin. Two zero points are added: the confirmed one and the one that follows
                // the cursor.
                EditedNode.Transformation = MatrixD2.Translation(point);
                EditedGeometry.Points.Add(Vector2.Zero);
                EditedGeometry.Points.Add(Vector2.Zero);
            }
            else if (StateMachine.State == PointsState)
            {
                var geometry = EditedGeometry;
                var count = geometry.Points.Count;

                if (count == 0)
                {
                    StateMachine.MoveStateBackward();
                    return;
                }

                // The confirmed point is mapped into local space so it can be compared with the
                // stored points.
                var invTrafo = EditedNode.InverseTransformation;
                invTrafo?.TransformPoint(ref point);

                // A confirmation exactly at the previous point, such as a second click on the same
                // spot, ends the polyline. Otherwise the cursor point is fixed there and the
                // editor input is reset.
                if (geometry.Points[count - 2] != point)
                {
                    geometry.Points[count - 1] = point;
                    this.EditorData.Reset();
                }
                else
                {
                    StateMachine.MoveStateForward();
                }
            }
            else if (StateMachine.State == AddPointState)
            {
                AddNewPointToList(EditedGeometry.Points);
            }
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // Entering PointsState with an empty list moves straight on to the next state.
            if (newState == PointsState)
            {
                if (EditedGeometry.Points.Count == 0)
                {
                    StateMachine.MoveStateForward();
                }
            }
            else if (newState == ObservableWithStateMachine<Vector2>.EndState)
            {
                // Without a new point node, the trailing cursor-following point is dropped on
                // reaching the end: after a double click on b, [a, b, c] ends as [a, b].
                if (this.NewPointNode == null)
                {
                    var points = EditedGeometry?.Points;

                    if (!points.IsNullOrEmpty())
                    {
                        points!.RemoveAt(points!.Count - 1);
                    }
                }
            }

            // The base handler runs only after the point list has been adjusted.
            base.OnStateChanged(oldState, newState);
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[] { new FactoryMode("PolylineByPoints", Name) };
        }

        protected override string? GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            else if (state == PointsState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmNextPoint");
            }

            return null;
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double>? globalTransformation,
            Polyline geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // Handle positions are refreshed from the points by the shared helper, which also
            // supplies the return value.
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, geometry.Points);
        }

        protected override void OnSceneEditorLeftMouseUp()
        {
            var oldState = StateMachine.State;
            base.OnSceneEditorLeftMouseUp();

            // Mirrors OnEnter, so a mouse release that confirms a point in PointsState also starts
            // the next cursor-following point.
            if (oldState == PointsState && IsEnabled && EditedGeometry.Points.Count > 0)
            {
                EditedGeometry.Points.Add(EditedGeometry.Points.Last());
            }
        }

        protected override bool RemovePoint(SceneNodeFactory<Vector2>.SceneNodeData nodeData,
            ISceneNode<Vector2> manipulationNode)
        {
            // The handle's global origin is mapped into the polyline node's local space and
            // compared with a tolerance of 1e-12.
            var globalPosition = Vector2.Zero;
            manipulationNode.GlobalTransformation?.TransformPoint(ref globalPosition);
            var polyline = nodeData.Geometry as Polyline;
            nodeData.SceneNode.InverseGlobalTransformation?.TransformPoint(ref globalPosition);

            // The search runs from the end, so only the last matching point is removed, and false
            // is returned if none matches.
            for (int i = polyline!.Points.Count - 1; i >= 0; i--)
            {
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(polyline.Points[i], globalPosition, 1e-12))
                {
                    polyline.Points.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        protected override bool AddPoint(SceneNodeFactory<Vector2>.SceneNodeData nodeData,
            ISceneNode<Vector2> manipulationNode, object? parameter)
        {
            // The given node becomes the edited node and the machine switches to AddPointState,
            // where PointMoved and PointConfirmed take over. Success is always reported.
            this.EditedNode = nodeData.SceneNode;
            SetStateMachineToAddPoint(AddPointState);
            this.IsEnabled = true;
            return true;
        }
    }
}
